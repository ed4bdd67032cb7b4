using Rallevex.EnterpriseServices.SimpleScript.Statements;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// A function defined by the script with "def". A call runs the body in a fresh scope that
    /// holds only the arguments; outer variables are reached through "global".
    /// </summary>
    internal sealed class CustomFunction
    {
        private readonly string mName;
        private readonly string[] mArgs;
        private readonly IStatement mBody;

        public CustomFunction(string name, string[] args, IStatement body)
        {
            mName = name;
            mArgs = args;
            mBody = body;
        }

        public string Name
        {
            get { return mName; }
        }

        /// <summary>
        /// The arguments are computed in the caller's scope; a body that ends without "return"
        /// gives nil.
        /// </summary>
        public object Invoke(Runner runner, FunctionCallExpr call)
        {
            if (call.KeywordParameters.Count > 0)
            {
                throw new ExecutionException(ErrorCode.FunctionError, "函数'" + Name + "'不支持Keyword参数。");
            }
            if (call.Parameters.Length != mArgs.Length)
            {
                throw new ExecutionException(ErrorCode.MisParameterCount, "'" + Name + "'期望" + mArgs.Length
                    + "个参数，实际" + call.Parameters.Length + "个参数。");
            }

            object[] values = new object[mArgs.Length];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = call.Parameters[i].Compute(runner);
            }

            runner.VarStore.Push();
            try
            {
                for (int i = 0; i < values.Length; i++)
                {
                    runner.VarStore[mArgs[i]] = values[i];
                }
                mBody.Execute(runner);
                return null;
            }
            catch (ReturnException ex)
            {
                return ex.Value;
            }
            finally
            {
                runner.VarStore.Pop();
            }
        }
    }
}
