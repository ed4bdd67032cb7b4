/*
 * Keeps a name-keyed set of configuration items, fills their values from a parsed NutFile and
 * writes them back to one. Load stores the file's raw key/value strings in mRawValues and converts
 * them into each registered item, and items added afterwards through Add are filled from the same
 * strings at once. Switched items collect every key shaped name$switchVar$switchValue into a
 * per-switch-value store, while plain items take the single key equal to their name. Pinned items
 * are the ones the reset action registered by Default puts back into the emptied collection with a
 * null value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text.RegularExpressions;

using Rallevex.Utils.Collections;
using Rallevex.Utils.IO;

using Action=System.Action;

namespace Rallevex.Utils.Configuration
{
    public class ConfigurationCenter : IEnumerable<BaseConfigurationItem>
    {
        /// <summary>
        /// Only Add with pin set to true appends here, and nothing in this class removes from it,
        /// so pinned items outlive every reset of Default.
        /// </summary>
        private readonly IList<BaseConfigurationItem> pinedItems = new List<BaseConfigurationItem>(); 

        private readonly ConfigurationItemCollection Items = new ConfigurationItemCollection();

        #region IEnumerable<BaseConfigurationItem> Members

        public IEnumerator<BaseConfigurationItem> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// 在删除Items 或者 重载配置文件时，所有Pin住的东西都需要重新拿到配置文件种配置值！Pin用来指定为程序挂载提供的ConfigurationItem项，可以通过变量(以及其他方式) 持续使用而不断更新，但却能持续数据
        /// </summary>
        public void Add(BaseConfigurationItem item, bool pin = false, bool allowOverwrite = false)
        {
            // With allowOverwrite, an item of the same name is replaced instead of refused.
            if (allowOverwrite && Items.Contains(item.Name))
            {
                // Removing first lets the following Items.Add succeed; otherwise the catch below
                // turns the ArgumentException from Items.Add into the duplicate-name error.
                Items.Remove(item.Name);
            }
            try
            {
                Items.Add(item);
                // 重置的时候，会再次读取配置文件。。。此时Items集合update.不过也同样引起pinner的麻烦事
                if (mRawValues != null)
                {
                    // Once Load has run, a late-added item is filled from the strings already read
                    // instead of staying empty; before any Load mRawValues is null and the item
                    // keeps its current value.
                    RestoreItemValue(item);
                }
            } 
            catch (ArgumentException)
            {
                throw new RallevexLibException("[Configuration] 配置项'{0}'已存在", item.Name);
            }
            if (pin)
            {
                // Pinning follows a successful add, so a rejected duplicate is never pinned.
                pinedItems.Add(item);
            }
        }
        /// <summary>
        /// 当被要求挂载的配置项目项跟最初的项目不一致的时候，抛出异常
        /// </summary>
        internal void Update(BaseConfigurationItem item)
        {
            if (Items.Contains(item.Name))
            {
                // The existing item's Equals decides; for ConfigurationItem that means same name
                // and data type, with values ignored.
                if (!this[item.Name].Equals(item))
                {
                    throw new RallevexLibException("[Configuration] 配置项'{0}'重复定义，但是两者并不一致", item.Name);
                }
            }
            else
            {
                Add(item);
            }
        }
        public BaseConfigurationItem this[string name]
        {
            get
            {
                try
                {
                    return Items[name];
                }
                catch (KeyNotFoundException)
                {
                    // Rethrown as the same exception type so callers can still catch
                    // KeyNotFoundException, now with the missing name in the message.
                    throw new KeyNotFoundException(string.Format("[Configuration] 找不到配置项'{0}'", name));
                }
            }
        }
        public event Action Changed;
        public void RaiseChanged()
        {
            // Locking on this instance keeps two RaiseChanged calls from running the handlers at
            // the same time.
            lock (this)
            {
                Extension.ESafeCall(Changed);
            }
        }

        public static ConfigurationCenter Default
        {
            get
            {
                // Every read of Default hands ResetUtil another callback; when one runs, it
                // empties the collection, drops all Changed handlers and re-adds each pinned item
                // with a null value through Items.Add directly, so RestoreItemValue is not called
                // and mRawValues is left as it was.
                ResetUtil.Add(() =>
                                  {
                                      mDefault.Items.Clear();
                                      mDefault.Changed = null;
                                      // 手动重置Action,用来注销各个Configuration中的事件
                                      foreach (BaseConfigurationItem item in mDefault.pinedItems)
                                      {
                                          item.Value = null;
                                          mDefault.Items.Add(item);
                                      }
                                  });
                return mDefault;
            }
        }

        public void Load(string filename)
        {
            var nut = NutFile.Parse(FS.OpenReader(filename), filename);
            LoadValues(nut.ToDictionary(x => x.Key, x => x.Value));
        }

        public void Save(string filename)
        {
            // Starts from the file's own parsed contents and changes only the keys of registered
            // items before writing the whole file back.
            var nut = NutFile.Parse(FS.OpenReader(filename), filename);
            // write out
            foreach (BaseConfigurationItem item in this)
            {
                if (IsSwitched(item))
                {
                    var sItem = (SwitchedConfigurationItem) item;
                    foreach (var pair in sItem.AllValues)
                    {
                        // Example: item Timeout with switch variable Mode and stored key Fast is
                        // written as Timeout$Mode$Fast, the shape SwitchedItemNamePattern reads
                        // back.
                        var name = item.Name + "$" + sItem.SwitchVarName + "$" + pair.Key;
                        WriteValue(nut, name, item.DataType, pair.Value);
                    }
                } else
                {
                    WriteValue(nut, item.Name, item.DataType, item.Value);
                }
            }
            // dump
            nut.Write(FS.OpenWriter(filename));
        }

        private static void WriteValue(NutFile f, string name, ItemDataType itemType, object value)
        {
            if (value != null)
            {
                f.SetRaw(name, NutToConverters.GetByType(itemType.ToType())(value));
            } else
            {
                // A null value deletes the key, so an item cleared in memory is absent from the
                // saved file and reads back as null on the next Load.
                f.Remove(name);
            }
        }

        private Dictionary<string, string> mRawValues;
        private void LoadValues(Dictionary<string, string> rawValues)
        {
            // Replaces rather than merges the strings of any earlier load; Add keeps reading from
            // this dictionary for later items.
            mRawValues = rawValues;
            foreach (BaseConfigurationItem item in this)
            {
                RestoreItemValue(item);
            }
        }

        private void RestoreItemValue(BaseConfigurationItem item)
        {
            if (IsSwitched(item))
            {
                // Switched keys are only read here and stay in mRawValues, unlike the plain branch
                // below.
                var switchedItem = (SwitchedConfigurationItem)item;
                var dict = new Dictionary<string, object>();
                foreach (var pair in mRawValues)
                {
                    if (pair.Key.StartsWith(item.Name))
                    {
                        // For key Timeout$Mode$Fast and item Timeout the remainder is $Mode$Fast,
                        // giving group 1 Mode and group 2 Fast.
                        var m = SwitchedItemNamePattern.Match(pair.Key.Substring(item.Name.Length));
                        if (m.Success)
                        {
                            // Keys written under another switch variable name are skipped, so
                            // renaming the switch variable hides values saved under the old one.
                            if (m.Groups[1].Value != switchedItem.SwitchVarName) continue;
                            // 符合
                            // 注意: 当前所有值均是字符串类型
                            var value = ReadByType(pair.Value, item.DataType);
                            // Keyed by the switch value text; a later raw key with the same switch
                            // value overwrites an earlier one.
                            dict[m.Groups[2].Value] = value;
                        }
                    }
                }
                // 只有当SwitchVar值得类型本身支持ToString的时候才可以这样切换
                switchedItem.SetStore(dict);
            } else
            {
                // The key is taken out of mRawValues after reading, so a second restore of the
                // same name, such as re-adding it with allowOverwrite, finds nothing and sets
                // null.
                var i = mRawValues.Get(item.Name);
                // 如果值不存在，则取null
                item.Value = ReadByType(i, item.DataType);
                // remove this key
                mRawValues.Remove(item.Name);
            }
        }

        private static readonly ConfigurationCenter mDefault = new ConfigurationCenter();

        /// <summary>
        /// Anchored right after the item name, so "PortSsl$Env$Dev" is not taken for item "Port".
        /// Group 1 is the switch variable name, made of word characters. Group 2 is the switch
        /// value, which runs up to whitespace or '='.
        /// </summary>
        private static readonly Regex SwitchedItemNamePattern = new Regex(@"^\$([\w\d]+)\$([^\s=]+)", RegexOptions.Compiled);

        #region readers

        private static object ReadByType(string raw, ItemDataType itemDataType)
        {
            if (raw == null)
            {
                return null;
            }
            // Only non-null strings reach the converter chosen by the item's data type, which is
            // how a missing key ends as a null value.
            return NutFromConverters.GetByType(itemDataType.ToType())(raw);
        }

        #endregion

        #region helpers

        private static bool IsSwitched(BaseConfigurationItem item)
        {
            // DataType is a flag set; the IsSwitched bit marks items that must be
            // SwitchedConfigurationItem, which the casts in Save and RestoreItemValue rely on.
            return (item.DataType & ItemDataType.IsSwitched) != 0;
        }

        #endregion
    }
}
