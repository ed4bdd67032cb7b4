/*
 * Serves as the serializable base for data-form columns: it holds a column's name, type
 * descriptor, prompt, data kind, extension properties and formatting callbacks, and reads the
 * column's value out of a row. SetOwner must be called with the owning table before Owner or
 * DFInfo are used. For display, ToDisplayString fetches the value through the row's column
 * indexer. It then chooses OnFormatSum for sum rows, otherwise OnFormat, otherwise DefaultFormat.
 */
using System;
using System.Collections.Generic;
using Rallevex.Utils;
using Rallevex.Utils.Collections;
using Rallevex.Utils.TypeDescs;

// ReSharper disable CheckNamespace


namespace Rallevex.EnterpriseServices.DataForm
{
    /// <summary>
    /// Derived classes must also implement IDFDataColumn, because GetValue casts this instance to
    /// that interface and the cast throws InvalidCastException otherwise.
    /// </summary>
    [Serializable]
    public abstract class DFDataColumnBase
    {
        private DFDataTable mOwner;
        private readonly string mName;
        private readonly ITypeDesc mFieldType;
        private string mPrompt;
        private string mDataKind;
        private readonly IDictionary<string, object> mExtProperties;
        private bool mEnableNullInputUI;
        private Func<object, string> mOnFormat;
        private Func<object, string> mOnFormatSum;

        protected DFDataColumnBase(string name, Type columnType, IDictionary<string, object> extProperties)
        {
            mName = name;
            mFieldType = TypeDesc.Get(columnType);

            // A missing dictionary is replaced with an empty one so ExtProperties is never null; a
            // supplied one is passed through ECopyOnWrite.
            if (extProperties == null)
                mExtProperties = new LazyDictionary<string, object, Dictionary<string, object>>();
            else
                mExtProperties = extProperties.ECopyOnWrite();
        }

        protected static DFDataRow OwnerAsDataRow(object owner)
        {
            // Callers may pass any object as owner, so the type is checked here before the
            // explicit cast.
            PCheck.Assert(owner is DFDataRow, "Internal error: 86234557-83c5-4571-b099-c4d4b001ba7a");
            return (DFDataRow)owner;
        }

        public object GetValue(object owner)
        {
            return OwnerAsDataRow(owner)[(IDFDataColumn)this];
        }

        protected DFDataTable Owner
        {
            get
            {
                // This check fails until SetOwner has assigned a table.
                PCheck.IsNotNull(mOwner, "Internal error: 5a99e163-242b-4849-a86f-5e60571c9b7b");
                return mOwner;
            }
        }

        public void SetOwner(DFDataTable owner)
        {
            mOwner = owner;
        }

        public IDFInfo DFInfo { get { return Owner.Columns; } }

        public bool IsExtProperty { get { return false; } }

        public string Name
        {
            get { return mName; }
        }

        public ITypeDesc FieldType
        {
            get { return mFieldType; }
        }

        protected virtual string DefaultPrompt
        {
            get { return Name; }
        }

        public string Prompt
        {
            // A null override falls back to DefaultPrompt, which is Name unless a subclass changes
            // it; assigning null restores that default.
            get { return mPrompt ?? DefaultPrompt; }
            set { mPrompt = value; }
        }

        protected virtual string DefaultDataKind
        {
            get { return string.Empty; }
        }

        public string DataKind
        {
            // A null override falls back to DefaultDataKind, an empty string in this base class.
            get { return mDataKind ?? DefaultDataKind; }
            set { mDataKind = value; }
        }

        public bool EnableNullInputUI
        {
            get { return mEnableNullInputUI; }
            set { mEnableNullInputUI = value; }
        }

        public IDictionary<string, object> ExtProperties
        {
            get { return mExtProperties; }
        }

        public Func<object, string> OnFormat
        {
            get { return mOnFormat; }
            set { mOnFormat = value; }
        }

        public Func<object, string> OnFormatSum
        {
            get { return mOnFormatSum; }
            set { mOnFormatSum = value; }
        }

        protected virtual Func<object, string> DefaultFormat
        {
            get
            {
                return DefaultDisplayFormater.Default.ToDisplay;
            }
        }

        public string ValueToDisplayString(object fieldValue)
        {
            // When OnFormat is set it replaces the default formatter entirely.
            if (OnFormat != null)
                return OnFormat(fieldValue);
            else
                return DefaultFormat(fieldValue);
        }

        public string ToDisplayString(object owner)
        {
            // A sum row without OnFormatSum, or any other row, falls through to
            // ValueToDisplayString, so OnFormat still applies there.
            if (OnFormatSum != null && owner is DFSumDataRow)
                return OnFormatSum(GetValue(owner));
            else
                return ValueToDisplayString(GetValue(owner));
        }
    }
}
