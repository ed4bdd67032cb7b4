/*
 * Implements the script's list members over IList: a constructor, mutators, length and indexing. A
 * ThisArg parameter receives the list the member is called on, and the other parameters take the
 * call's arguments in order.
 */
using System.Collections;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Metaclass with class members
    /// </summary>
    internal static class ListMethods
    {
        /// <summary>
        /// List(items): a new list holding a copy of the items.
        /// </summary>
        public static IList Ctor1(IEnumerable items)
        {
            // The items are copied into a new ArrayList, so later changes to the source do not
            // reach the new list.
            var result = new ArrayList();
            foreach (object x in items)
            {
                result.Add(x);
            }
            return result;
        }

        public static void Append([ThisArg]IList self, object item)
        {
            self.Add(item);
        }

        public static void Extend([ThisArg]IList self, IEnumerable items)
        {
            foreach (object x in items)
            {
                self.Add(x);
            }
        }

        public static void RemoveAt([ThisArg]IList self, int index)
        {
            self.RemoveAt(index);
        }

        public static void Insert([ThisArg]IList self, int index, object item)
        {
            self.Insert(index, item);
        }

        public static int GetLength([ThisArg]IList self)
        {
            return self.Count;
        }

        /// <summary>
        /// A longer length appends nils; a shorter one drops items from the end.
        /// </summary>
        public static void SetLength([ThisArg]IList self, int length)
        {
            // A list of 2 given length 4 gets two nils appended, and given length 1 loses its last
            // item; only one of the two loops does any work.
            while (self.Count < length)
            {
                self.Add(null);
            }
            while (self.Count > length)
            {
                self.RemoveAt(self.Count - 1);
            }
        }

        public static object Index_Getter([ThisArg]IList self, int index)
        {
            // The index is passed unchanged to the IList indexer, so its range rules are those of
            // the list.
            return self[index];
        }

        public static void Index_Setter([ThisArg]IList self, int index, object value)
        {
            self[index] = value;
        }
    }
}
