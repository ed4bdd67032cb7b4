/*
 * Supports building DQL select columns and checking function calls. ColumnGenerator pairs an
 * expression with a column name and prompt, then turns them into a select column by building the
 * expression against a DqlContext. DqlBuildException is the error type for build failures. Func
 * keeps a sorted table of function names with the argument counts each accepts. Non-field columns
 * get their names from one static counter shared by all generators.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.Json;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
    internal sealed class ColumnGenerator
    {
        private readonly IExpression mExpr;
        private readonly string mName;
        private readonly string mPrompt;

        /// <summary>
        /// Shared across all instances and incremented with Interlocked, so generators on different
        /// threads still get distinct generated names.
        /// </summary>
        private static int mIndexer;

        public ColumnGenerator(IExpression expression, string prompt)
        {
            mExpr = expression;

            bool isField;

            // A field reference keeps its field name as the column name and keeps the given
            // prompt, even when that prompt is null; any other expression falls back to its
            // generated name when no prompt is given.
            mName = GetAutoName(expression, out isField);

            if (isField)
                mPrompt = prompt;
            else
                mPrompt = prompt ?? mName;
        }

        public IExpression Expr
        {
            get { return mExpr; }
        }

        public string Name
        {
            get { return mName; }
        }

        public string Prompt
        {
            get { return mPrompt; }
        }

        private static string GetAutoName(IExpression expression, out bool isField)
        {
            var fieldRef = expression as FieldRef;
            if (fieldRef != null)
            {
                isField = true;
                return fieldRef.Field;
            }
            else
            {
                // Registers a callback with ResetUtil that sets the counter back to zero; this
                // happens on every non-field call, not once.
                ResetUtil.Add(() => mIndexer = 0);

                isField = false;

                // With the counter at 0, the first computed column is named "col_1" and the next
                // "col_2".
                return String.Concat("col_", Interlocked.Increment(ref mIndexer));
            }
        }

        public IDQSelectColumn Build(DqlContext context)
        {
            var dqExpr = mExpr.Build(context);

            return new DQSelectColumnImpl(dqExpr, mName, mPrompt);
        }
    }

    [Serializable]
    public sealed class DqlBuildException : Exception
    {
        public DqlBuildException() { }

        public DqlBuildException(string message) : base(message) { }

        public DqlBuildException(string message, Exception inner) : base(message, inner) { }

        private DqlBuildException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    internal abstract class Func
    {
        private readonly string mName;

        protected Func(string name)
        {
            mName = name;
        }

        public string Name
        {
            get { return mName; }
        }

        private static IList<KeyValuePair<string, int>> BuildFuncSignatures()
        {
            // A function may appear more than once, one entry per allowed argument count; "count"
            // accepts either 0 or 1 argument.
            var items = new List<KeyValuePair<string, int>>
            { 
                new KeyValuePair<string, int>("count", 0),
                new KeyValuePair<string, int>("count", 1),
                new KeyValuePair<string, int>("max", 1),
                new KeyValuePair<string, int>("min", 1),
                new KeyValuePair<string, int>("avg", 1),
                new KeyValuePair<string, int>("sum", 1),
                new KeyValuePair<string, int>("nullifzero", 1),
                new KeyValuePair<string, int>("len", 1),
                new KeyValuePair<string, int>("datediff", 2),
                new KeyValuePair<string, int>("datetochar", 2),
                new KeyValuePair<string, int>("ifnull", 2),
                new KeyValuePair<string, int>("substr", 3)
            };

            // Sorted with the parser's comparer, the same one used for lookups in
            // GetFuncAllowedParams.
            items.Sort((x, y) => ParserBase.Comparor.Compare(x.Key, y.Key));

            items.TrimExcess();

            return items;
        }

        private static readonly IList<KeyValuePair<string, int>> mFuncSignatures = BuildFuncSignatures();

        /// <summary>
        /// Yields every allowed argument count for the name, such as 0 and 1 for "count", and
        /// yields nothing for an unknown name; the filter runs each time the result is enumerated.
        /// </summary>
        public static IEnumerable<int> GetFuncAllowedParams(string funcName)
        {
            return
                mFuncSignatures
                    .Where(x => ParserBase.Comparor.Equals(x.Key, funcName))
                    .Select(x => x.Value)
                ;
        }
    }
}
