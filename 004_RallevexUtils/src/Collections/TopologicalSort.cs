/*
 * Orders records so that a record comes after the records it depends on. The worklist starts from
 * records that nothing depends on. Sort runs Visit and then projects each record's Data. Visit
 * empties every DependsOn list it walks, so sorting changes the records passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rallevex.Utils.Collections
{
    public static class TopologicalSort
    {
        public static IEnumerable<T> Sort<T>(IEnumerable<TopologicalRec<T>> recs)
        {
            var result = new List<TopologicalRec<T>>();
            Visit(recs, result);
            return result.Select(x => x.Data);
        }

        private static void Visit<T>(IEnumerable<TopologicalRec<T>> recs, List<TopologicalRec<T>> result)
        {
            var noIncomings = recs.Where(r => NoIncoming(recs, r));
            var s = noIncomings.ToList();
            while (s.Count != 0)
            {
                var n = s[0];
                s.RemoveAt(0);
                // Inserting at the front reverses the walk order. If A depends on B, A is taken
                // first and B second, so the result is B, A.
                result.Insert(0, n);
                // foreach node m with an edge e from n to m do
                foreach (var m in n.DependsOn.ToList())
                {
                    // remove edge e from the graph
                    n.DependsOn.Remove(m);
                    if (NoIncoming(recs, m))
                        s.Add(m);
                }
            }
        }

        private static bool NoIncoming<T>(IEnumerable<TopologicalRec<T>> recs, TopologicalRec<T> r)
        {
            return recs.All(x => !x.DependsOn.Contains(r));
        }
    }
}
