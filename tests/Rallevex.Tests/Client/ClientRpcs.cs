/*
 * Server-side RPC methods that the client tests call, one for each kind of value the client must
 * map: scalars, dates, lists, dictionaries, tuples, money, lookup values, entity keys, named
 * values, tables, RPC objects and DMO collections. ClientPoint and ClientLine are the RpcObject
 * types whose metadata the client fetches from the server. Changes reads back a collection the
 * client has edited and reports its change groups. Whoami and Fail end in server errors so that
 * error codes and messages can be checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AuthStandIn;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DataForm;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.JsonRpc;
using Rallevex.Tests.Utils;
using Rallevex.Utils;

namespace Rallevex.Tests.Client
{
    /// <summary>Served at /Rallevex/Tests/Client/ClientRpcs/..., called through the 003 client.</summary>
    [Rpc]
    public static class ClientRpcs
    {
        [Rpc]
        public static int Add(int a, int b)
        {
            return a + b;
        }

        [Rpc]
        public static string Concat(string a, string b)
        {
            return a + b;
        }

        [Rpc]
        public static DateTime AddDays(DateTime date, int days)
        {
            return date.AddDays(days);
        }

        [Rpc]
        public static List<int> Range(int start, int count)
        {
            return Enumerable.Range(start, count).ToList();
        }

        [Rpc]
        public static Dictionary<string, List<int>> Parity(List<int> values)
        {
            // Each value is keyed by its parity, so {1,2,3} gives "odd" → [1,3] and "even" → [2];
            // a parity with no values gets no key at all.
            return values.GroupBy(x => x % 2 == 0 ? "even" : "odd").ToDictionary(x => x.Key, x => x.ToList());
        }

        [Rpc]
        public static Tuple<int, string> Measure(string text)
        {
            // The tuple pairs the length with the upper-cased text, so "abc" gives (3, "ABC").
            return Tuple.Create(text.Length, text.ToUpperInvariant());
        }

        [Rpc]
        public static Money<MoneyTests.Rmb> Half(Money<MoneyTests.Rmb> amount)
        {
            // The money is cast to decimal, halved, and the decimal result is converted back to
            // Money on return: 7.5 becomes 3.75.
            return (decimal)amount / 2;
        }

        [Rpc]
        public static LookupValue NextLookup(LookupValue value)
        {
            // The type ID is kept and only the index is raised by one; the cast back to ushort is
            // needed because the sum is an int.
            return new LookupValue(value.TypeID, (ushort)(value.Index + 1));
        }

        [Rpc]
        public static EntityKey NextKey(EntityKey key)
        {
            // The key is advanced through its Int64 form, so the whole 64-bit value grows by one.
            return EntityKey.FromInt64(key.ToInt64() + 1);
        }

        [Rpc]
        public static NamedValue<NamedValueLookupTests.Color> NextColor(NamedValue<NamedValueLookupTests.Color> color)
        {
            // The value is raised by one and the short converts back to a NamedValue of the same
            // enum type.
            return (short)(color.Value + 1);
        }

        [Rpc]
        public static DFDataTable Stock(List<string> items)
        {
            DFDataTable table = new DFDataTable();
            table.Columns.Add(new DFCustomDataColumn("Item", typeof(string)));
            table.Columns.Add(new DFCustomDataColumn("Qty", typeof(int)));
            for (int i = 0; i < items.Count; i++)
            {
                // Each row pairs the item text with its 1-based position, so ["nut","bolt"] gives
                // rows (nut,1) and (bolt,2).
                table.Rows.NewRow(new object[] { items[i], i + 1 });
            }
            return table;
        }

        [Rpc]
        public static ClientPoint Move(ClientPoint point, int dx)
        {
            // The point the server received is changed in place and sent back, so Name travels
            // through unchanged.
            point.X += dx;
            return point;
        }

        /// <summary>Two loaded lines, Qty 1 and 2.</summary>
        [Rpc]
        public static DmoCollection<ClientLine> Lines()
        {
            // AddLoaded puts both lines in as loaded items rather than new ones, so later edits on
            // the client show up as modified or deleted.
            DmoCollection<ClientLine> lines = new DmoCollection<ClientLine>();
            ((IDmoList)lines).AddLoaded(new ClientLine { Qty = 1 });
            ((IDmoList)lines).AddLoaded(new ClientLine { Qty = 2 });
            return lines;
        }

        /// <summary>The Qty of each line by the change group it came in.</summary>
        [Rpc]
        public static string Changes(DmoCollection<ClientLine> lines)
        {
            IDmoList list = lines;
            // Each group is listed as comma-joined Qty values, and "all" covers the items still in
            // the list.
            return "new " + Qtys(list.GetNewObjects()) + "; modified " + Qtys(list.GetModifedObjects())
                + "; deleted " + Qtys(list.GetDeletedObjects()) + "; all " + Qtys(list);
        }

        private static string Qtys(System.Collections.IEnumerable lines)
        {
            return string.Join(",", lines.Cast<ClientLine>().Select(x => x.Qty));
        }

        /// <summary>The signed-in user; 401 (in the JSON reply) when nobody is signed in.</summary>
        [Rpc]
        public static string Whoami()
        {
            if (Auth.User == null)
            {
                // A 401 RequestFormatException is thrown instead of returning null, so the client
                // sees an error code.
                throw new RequestFormatException(401);
            }
            return Auth.User;
        }

        [Rpc]
        public static void Fail(string message)
        {
            // The exception's message is what the client is expected to receive, under code 500.
            throw new InvalidOperationException(message);
        }
    }

    /// <summary>
    /// Properties of this RpcObject type are what the server meta lists for ClientPoint, which the
    /// client uses to build and send points.
    /// </summary>
    [RpcObject]
    public sealed class ClientPoint
    {
        public int X { get; set; }
        public string Name { get; set; }
    }

    [RpcObject]
    public sealed class ClientLine
    {
        public int Qty { get; set; }
    }
}
