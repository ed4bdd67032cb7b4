/*
 * Keeps an entry's data in a field and lets the data be built lazily: a stored Func<object> runs
 * on first read and its result replaces it. Data that implements INeedErtPath gets this entry's
 * full path.
 */
using System;

namespace Rallevex.EnterpriseServices.Ert {
    internal class SolidEntry : Entry {
        object mData;

        public SolidEntry(string name, Entry parent, object data, string type)
            : base(name, parent, type) {
            // The base constructor has already set name and parent by this point, so Fullname in
            // SetData is available.
            SetData(data);
        }
        public sealed override object Data {
            get {
                var init = this.mData as Func<object>;
                // Only one level is resolved per read: if init returns another Func<object>, the
                // next read runs that one.
                if (init != null) { SetData(init()); }
                return this.mData;
            }
        }

        public sealed override void SetData(object newData) {
            this.mData = newData;
            // keep ErtPath of data in sync 
            var n = newData as INeedErtPath;
            if (n != null) n.ErtPath = this.Fullname;
        }
    }
}
