/*
 * Expression node that reads a named variable at run time, from the runner's global store when it
 * is flagged global and from its variable store otherwise.
 */
using System.Collections.Generic;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// 变量引用
    /// </summary>
    internal sealed class VarRef : IExpression
    {
        /// <summary>
        /// 创建变量引用
        /// </summary>
        /// <param name="varName">变量名</param>
        public VarRef(string varName) : this(varName, false)
        {
        }


        /// <summary>
        /// 创建变量引用
        /// </summary>
        /// <param name="varName">变量名</param>
        /// <param name="global">变量存放在全局</param>
        public VarRef(string varName, bool global)
        {
            mIsGlobal = global;
            mVarName = varName;
        }

        /// <summary>
        /// 变量是否定义到全局
        /// </summary>
        public bool IsGlobal
        {
            get { return mIsGlobal; }
        }

        /// <summary>
        /// 变量名
        /// </summary>
        /// <remarks>
        /// 不保证大小写。
        /// 内部可以默认变量名已被修剪（trim）
        /// </remarks>
        public string VarName
        {
            get { return mVarName; }
        }

        public override string ToString()
        {
            return VarName;
        }

        public object Compute(Runner runner)
        {
            try
            {
                // The flag fixed at construction chooses exactly one store, and a global reference
                // never falls back to the local store or the reverse, so a name missing from the
                // chosen store is an error.
                if (IsGlobal)
                {
                    return runner.Global[VarName];
                }
                return runner.VarStore[VarName];
            }
            catch (KeyNotFoundException ex)
            {
                // A missing name that surfaces as KeyNotFoundException from either store is
                // reported as VarNotDefined, and the original exception is kept as the inner
                // exception.
                throw new ExecutionException(ErrorCode.VarNotDefined, "'" + VarName + "'没有定义", ex);
            }
        }

        private readonly bool mIsGlobal;
        private readonly string mVarName;
    }
}
