/*
 * Configuration item that keeps one value per switch value. Reading or writing Value first reads
 * the string variable named by SwitchVarName from Config.Current and uses it as the key into a
 * private store. The data type always carries the IsSwitched flag. AllValues exposes every stored
 * pair, and SetStore swaps in a whole store at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Rallevex.Utils.Collections;

namespace Rallevex.Utils.Configuration
{
    /// <summary>
    /// 值需要根据切换值读取不同的<see cref="ConfigurationItem"/>的配置项。
    /// </summary>
    public sealed class SwitchedConfigurationItem : BaseConfigurationItem
    {
        /// <summary>
        /// Matches any whitespace character or an equals sign anywhere in a switch value.
        /// </summary>
        private static readonly Regex SwitchedValueFormat = new Regex(@"\s|=", RegexOptions.Compiled);

        private readonly string mSwitchVar;


        public SwitchedConfigurationItem(string name, ItemDataType type, string switchVarName) : this(name, type, switchVarName, null, null, Enumerable.Empty<IMetadata>()) { }

        /// <summary> private 存储，键是切换值。</summary>
        private Dictionary<string, object> mStore = new Dictionary<string, object>();

        public SwitchedConfigurationItem(string name, ItemDataType type, string switchVarName, Type enumType, string logicName, IEnumerable<IMetadata> metadatas)
            : base(name, AddIsSwitchedFlag(type), enumType, logicName, metadatas)
        {
            mSwitchVar = switchVarName;
        }

        public override object Value
        {
            get
            {
                // 读取出来此项配置
                // 得到切换变量值
                // 得到此项配置在切换变量值下的值
                return mStore.Get(SwitchValue, null);
            }
            set
            {
                // Writing affects only the entry for the current switch value; entries for other
                // switch values stay as they are.
                mStore[SwitchValue] = value;
            }
        }

        public string SwitchVarName { get { return mSwitchVar; } }

        public IEnumerable<KeyValuePair<string, object>> AllValues { get { return mStore; } }

        private string SwitchValue
        {
            get
            {
                var swiVal = Config.Current[SwitchVarName];
                PCheck.Assert(swiVal is string, "SwitchedConfigurationItem: Switch value must be string. {0}/{1}", SwitchVarName, swiVal);
                var va = (string)swiVal;
                // A switch value such as prod is accepted, while prod east or a=b throws
                // FormatException.
                if (SwitchedValueFormat.IsMatch(va))
                    throw new FormatException(string.Format("SwitchedConfigurationItem: Bad switch value, '{0}'/'{1}'",
                        SwitchVarName, swiVal));
                return va;
            }
        }

        /// <summary>
        /// 为<paramref name="dataType"/>添加SwitchedHashtable标志
        /// </summary>
        private static ItemDataType AddIsSwitchedFlag(ItemDataType dataType)
        {
            return dataType | ItemDataType.IsSwitched;
        }

        // 仅供序列化后的反序列化过程调用

        internal void SetStore(Dictionary<string, object> store)
        {
            // Replaces the store reference rather than copying entries, so the caller's dictionary
            // becomes the live store.
            mStore = store;
        }
    }
}
