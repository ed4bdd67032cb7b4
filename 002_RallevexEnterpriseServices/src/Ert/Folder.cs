/*
 * Marks an ERT entry that holds data and acts as a folder: it builds like any SolidEntry and
 * reports IsFolder as true.
 */
namespace Rallevex.EnterpriseServices.Ert {
    internal class Folder : SolidEntry {
        public Folder(string name, Entry parent, object data, string type)
            : base(name, parent, data, type) { }

        /// <summary>
        /// Folder Entry is Folder
        /// </summary>
        public override bool IsFolder { get { return true; } }
    }
}
