/*
 * Holds metadata for a one-to-many property of a domain type. Everything is read once in the
 * constructor from the property's OneToManyAttribute.
 */
using System.Collections.Generic;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DmoInfos {
    public class OneToManyFieldInfo {
        private readonly IPropertyDesc mPropDesc;
        private readonly DmoInfo mDetailInfo;
        private readonly IEnumerable<JoinCondition> mJoinConditions;
        private readonly string mSortProperty;
        private readonly bool mIsDesc;

        /// <summary>
        /// The property must carry a OneToManyAttribute, and that attribute must implement
        /// IJoinableFieldMapAttribute for the cast to succeed. The join conditions are built from
        /// both the owning type and the property.
        /// </summary>
        public OneToManyFieldInfo(ITypeDesc owner, IPropertyDesc propDesc) {
            mPropDesc = propDesc;
            var attr = propDesc.GetAttribute<OneToManyAttribute>();
            mDetailInfo = DmoInfo.Get(attr.DetailDmoType);
            mJoinConditions = ((IJoinableFieldMapAttribute)attr).GetJoinConditions(owner, propDesc);
            mSortProperty = attr.SortProperty;
            mIsDesc = attr.IsDesc;
        }

        public IDmoList GetValue(object dmoObject) {
            // The property's value must be an IDmoList or null, or the cast throws.
            return (IDmoList)mPropDesc.GetValue(dmoObject);
        }

        public string Name {
            get { return mPropDesc.Name; }
        }

        public DmoInfo DetailInfo {
            get { return mDetailInfo; }
        }

        public IEnumerable<JoinCondition> JoinConditions {
            get { return mJoinConditions; }
        }

        public string SortProperty {
            get { return mSortProperty; }
        }

        public bool IsDesc {
            get {
                return mIsDesc;
            }
        }
    }
}
