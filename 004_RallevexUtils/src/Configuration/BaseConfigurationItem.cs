/*
 * Holds the fixed description of one configuration item: its validated name, display name, data
 * type with the mapped .NET type, an optional type for choice items, and metadata, while
 * subclasses decide how the value itself is stored. The constructor checks the name and works out
 * the logic name and .NET type once. ValidValueType then tests a candidate value against that type
 * and against the list flag.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;


namespace Rallevex.Utils.Configuration
{
    
    public abstract class BaseConfigurationItem
    {
        /// <summary>
        ///     对应的名称
        /// </summary>
        private readonly string mName;

        /// <summary>
        ///     对应的逻辑名称
        /// </summary>
        private readonly string mLogicName;

        /// <summary>
        ///     对应的类型
        /// </summary>
        private readonly Type mDotnetType;

        /// <summary>
        ///     配置项类型
        /// </summary>
        private readonly ItemDataType mDataType;

        /// <summary>
        ///     如果是一个Choose类型, 那么此成员表示对应的布尔值
        /// </summary>
        private readonly Type _supposeToChoose;

        /// <summary>
        ///     配置项Metadata
        /// </summary>
        private readonly IEnumerable<IMetadata> mMetadatas;

        /// <summary>
        ///     配置项Value
        /// </summary>
        public abstract object Value { get; set; }

        /// <summary>
        ///     构造
        /// </summary>
        protected BaseConfigurationItem(string name,  ItemDataType type,  Type enumType, string logicName, IEnumerable<IMetadata> metadatas)
        {
            // CheckName runs first, so a bad name throws before any field is assigned.
            mName = CheckName(name);
            // A null logic name falls back to the checked name; for example, name "db.host" with
            // no logic name gives LogicName "db.host".
            mLogicName = logicName ?? mName;
            mDataType = type;
            // The .NET type is derived once here, and both DotnetType and ValidValueType read this
            // stored result.
            mDotnetType = ItemDataTypeUtil.ToType(type);
            _supposeToChoose = enumType;
            mMetadatas = metadatas;
        }

        /// <summary>
        ///     检查名称的合法性
        /// </summary>
        private static string CheckName(string name)
        {
            // Empty names are rejected, as is any name with a character outside the allowed set;
            // "cache-size" passes, while "cache size" fails on the space.
            if(name.Length == 0 || name.Any(x => !IsValidChar(x)))
                throw new RallevexLibException("[Configuration] 配置项名称'{0}'格式格式不正确", name);
            return name;
        }

        /// <summary>
        ///     检查字符是否在合法范围之内
        /// </summary>
        private static bool IsValidChar(char ch)
        {
            // Only ASCII letters, digits, '.', '-' and '_' count, so accented or non-Latin letters
            // make a name invalid.
            return (ch >= 'a' && ch <= 'z') ||
                   (ch >= 'A' && ch <= 'Z') ||
                   (ch >= '0' && ch <= '9') ||
                   ch == '.' || ch == '-' || ch == '_';
        }

        /// <summary>
        ///     获取配置项名称
        /// </summary>
        public string Name
        {
            get { return mName; }
        }

        /// <summary>
        ///     配置项的别名名称
        /// </summary>
        public string LogicName
        {
            get { return mLogicName; }
        }

        /// <summary>
        ///     获取对应的.net类型
        /// </summary>
        public Type DotnetType
        {
            get { return mDotnetType; }
        }

        /// <summary>
        ///     获取配置项类型
        /// </summary>
        public ItemDataType DataType
        {
            get { return mDataType; }

        }

        /// <summary>
        ///     此配置项如果与一个布尔值相对应,那么这个布尔值是多少，null表示适合所有布尔值
        /// </summary>
        public Type SupposeToChoose
        {
            get { return _supposeToChoose; }
        }

        /// <summary>
        ///     配置项值是否为空
        /// </summary>
        public bool HasValue
        {
            // Reads the abstract Value getter on each call, so the result follows whatever the
            // subclass currently stores.
            get { return Value != null; }
        }
        
        /// <summary>
        ///     获取配置项对应的Metadata
        /// </summary>
        public IEnumerable<IMetadata> Metadatas
        {
            get { return mMetadatas; }
        }

        /// <summary>
        ///     检查值类型
        /// </summary>
        internal void ValidValueType(object value)
        {
            // The value must not be null, since GetType is called on it directly.
            Type valType = value.GetType();
            // IsAssignableFrom also accepts types derived from the mapped type.
            if(!DotnetType.IsAssignableFrom(valType))
                throw new RallevexLibException("[Configuration] 配置项'{0}'只接受{1}类型, 值: {2}" ,
                                            Name, DataType, value);
            // IsList is tested as a bit mask, so any data type carrying that flag also demands an
            // array at runtime.
            if((DataType&ItemDataType.IsList) == ItemDataType.IsList && !valType.IsArray)
                throw new RallevexLibException("[Configuration] 配置项'{0}'只接受数组类型, 值: {1}", Name, value);
        }
    }

}
