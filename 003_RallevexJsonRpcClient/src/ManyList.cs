/*
 * Keeps a one-to-many list of RpcObject items of a single RPC type and tracks changes since the
 * last AcceptChanges. Every insert, replace, remove and clear passes through the overridden
 * Collection hooks, which record items as new or deleted. GetChanges splits the list into new,
 * deleted, modified and unmodified items. AcceptChanges resets the tracking and each item's own
 * change baseline.
 */
namespace Rallevex.JsonRpc.Client {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>一对多列表类型</summary>
    public sealed class ManyList : Collection<RpcObject>, IHasRpcTypeString {
        private readonly string mItemType;
        /// <summary>
        /// Items added since the last AcceptChanges; membership tests use RpcObject reference
        /// identity.
        /// </summary>
        private readonly List<RpcObject> mNewItems = new List<RpcObject>();
        /// <summary>
        /// Items removed since the last AcceptChanges that were not themselves new.
        /// </summary>
        private readonly List<RpcObject> mDeletedItems = new List<RpcObject>();

        public ManyList(string itemType) {
            mItemType = itemType;
        }

        internal bool Modified {
            get {
                return !(mNewItems.IsEmpty()
                    && mDeletedItems.IsEmpty())
                    || HasChanged()
                    ;
            }
        }
        
        private bool HasChanged() {
            // New items are skipped because they already count as changes through mNewItems.
            return this.Where(x=>!mNewItems.Contains(x))
                .Any(x=>x.Modified)
                ;
        }

        internal ChangedSet GetChanges() {
            var unchanged = new List<RpcObject>(Count);
            var changed = new List<RpcObject>();
            foreach (var x in this) {
                if (!mNewItems.Contains(x)) {
                    if (x.Modified) {
                        changed.Add(x);
                    }
                    else {
                        unchanged.Add(x);
                    }
                }
            }
            // News and Deleted are the live tracking lists, not copies, so the set must be used
            // before AcceptChanges clears them.
            return new ChangedSet(
                news: mNewItems, deleted: mDeletedItems,
                changed: changed, unchanged: unchanged
                );
        }

        internal sealed class ChangedSet
        {
            public readonly IEnumerable<RpcObject> News;
            public readonly IEnumerable<RpcObject> Deleted;
            public readonly IEnumerable<RpcObject> Changed;
            public readonly IEnumerable<RpcObject> Unchanged;

            internal ChangedSet(IEnumerable<RpcObject> news, IEnumerable<RpcObject> deleted
                , IEnumerable<RpcObject> changed, IEnumerable<RpcObject> unchanged)
            {
                News = news;
                Deleted = deleted;
                Changed = changed;
                Unchanged = unchanged;
            }

        }
        
        internal void AcceptChanges() {
            mNewItems.Clear();
            mDeletedItems.Clear();

            // 遍历每一项，并执行其内部的接受变更操作
            this.ForEach(x => x.AcceptChanges());
        }

        protected override void InsertItem(int index, RpcObject item) {
            // Checks run before base.InsertItem, so the duplicate check sees the list without the
            // item.
            OnNewItem(item);
            base.InsertItem(index,item);
        }

        protected override void SetItem(int index, RpcObject item) {
            OnRemoveItem(this[index]);
            OnNewItem(item);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index) {
            var item = this[index];
            OnRemoveItem(item);
            base.RemoveItem(index);
        }

        protected override void ClearItems() {
            this.ForEach(OnRemoveItem);
            base.ClearItems();
        }

        private void OnRemoveItem(RpcObject item) {
            // Removing an item that was added since the last AcceptChanges just cancels its
            // addition; otherwise the item is recorded as deleted.
            if(!mNewItems.Remove(item)) {
                mDeletedItems.Add(item);          
            }
        }

        private void OnNewItem(RpcObject item){
            CheckNewItem(item);

            // Re-adding a deleted item cancels the deletion instead of marking it new. For
            // example, removing loaded item A and then adding it back leaves both tracking lists
            // empty, so Modified then depends only on A's own slots.
            if (!this.mDeletedItems.Remove(item)){
                this.mNewItems.Add(item);
            }
        }

        private void CheckNewItem(RpcObject item) {
            DoNotAllowNullValue(item);
            this.CheckItemType(item);
            this.ItemNotDuplicate(item);
        }

        private static void DoNotAllowNullValue(RpcObject item) {
            if(item == null) {
                throw new ArgumentException("Add null value to ManyList is not allowed.");
            }
        }

        private void CheckItemType(RpcObject item) {
            // The item's type string must equal the list's item type exactly, by ordinal
            // comparison.
            if(item.mRpcType != this.mItemType) {
                var msg = "Wrong item '{0}' added to ManyList '{1}'";
                msg = string.Format(msg, item.Meta.Name, this.mItemType);
                throw new ArgumentException(msg);
            }
        }

        private void ItemNotDuplicate(RpcObject item) {
            if(this.Contains(item)) {
                throw new ArgumentException("Item already in list, can not add duplicate item to ManyList");
            }
        }

        string IHasRpcTypeString.TypeString {
            get {
                // For example, item type Order gives onetomany(Order).
                return "onetomany(" + this.mItemType + ")";
            }
        }

        Protocol IHasRpcTypeString.Protocol {
            get {
                return Protocol.Zero; // ManyList is only for Pro0
            }
        }
    }
}
