/*
 * Holds the state a script runs against: a global variable dictionary, custom functions by name, a
 * variable store tied to this runner, and the reference libraries handed to the statement parser.
 * Execute parses a script and runs it against this runner; a ReturnException that escapes ends the
 * script without error. Check only parses, on a new runner with no reference libraries, so a bad
 * script throws without running.
 */
using System.Collections.Generic;
using Rallevex.EnterpriseServices.SimpleScript.Statements;
using Rallevex.Utils;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    public class Runner
    {
        private readonly string[] mRefLibs;
        private readonly IDictionary<string, object> mGlobal = new VarDictionary();

        private readonly IDictionary<string, CustomFunction> mCustomFunctions =
            new LazyDictionary<string, CustomFunction, Dictionary<string, CustomFunction>>();

        private readonly VarStore mVarStore;

        public Runner(params string[] reflibs)
        {
            mRefLibs = reflibs;
            mVarStore = new VarStore(this);
        }

        public IDictionary<string, object> Global
        {
            get { return mGlobal; }
        }

        internal VarStore VarStore
        {
            get { return mVarStore; }
        }

        private IStatement Parse(string script)
        {
            return StatParser.Parse(script, mRefLibs);
        }

        public void Execute(string script)
        {
            try
            {
                Parse(script).Execute(this);
            }
            catch (ReturnException)
            {
            }
        }

        public static void Check(string script)
        {
            new Runner().Parse(script);
        }

        /// <summary>
        /// Finds only functions registered through DefFunction on this runner.
        /// </summary>
        internal bool TryGetFunction(string name, out CustomFunction result)
        {
            return mCustomFunctions.TryGetValue(name, out result);
        }

        private IDictionary<string, CustomFunction> CustomFunctions
        {
            get { return mCustomFunctions; }
        }

        internal void DefFunction(CustomFunction function)
        {
            // A later def of the same name replaces the earlier one.
            CustomFunctions[function.Name] = function;
        }
    }
}
