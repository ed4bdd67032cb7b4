/*
 * Registers each named-value id type in the ERT tree at its type path, with the Type as data and
 * entry type "untyped". NamedValueRpcs later reads these entries, so Scan must run before those
 * calls.
 */
using Rallevex.EnterpriseServices.Ert;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.JsonRpc {
    public sealed class NamedValueScanner {
        public static void Scan() {
            foreach (var item in NamedValue.GetIdTypes()) {
                var ertPath = ErtHelper.GetErtPathForType(item);
                Entry.CreateEntry(
                    ertPath,
                    Entry.CurrentRoot,
                    item,
                    "untyped"
                    );
            }
        }
    }
}
