/*
 * Holds a logic name and a list of LookupPair entries for configuration.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.Utils
{
    /// <summary>
    /// 用于在 Spring.NET 中配置 LookupValue 的类。<br/>
    /// 一般情况下，此类在初始化完成之后会被丢弃。<br/>
    /// </summary>
    [ContentProperty("Values")]
    public class LookupType
    {
        private string mLogicName;
        
        public string LogicName 
        {
            get { return mLogicName; }
            set
            {
                // A null value throws NullReferenceException at value.Length; an empty name or one
                // containing '/' throws FormatException and keeps the old name.
                if (value.Length == 0)
                    throw new FormatException("[LookupValue] LogicName 不能为空");

                if (value.IndexOf('/') != -1)
                    throw new FormatException(
                        string.Format("[LookupValue] LogicName '{0}' 中不能有'/'", value));

                mLogicName = value;
            }
        }

        /// <summary>
        /// The list is created once and has no setter, so callers add pairs to it rather than
        /// replace it.
        /// </summary>
        private readonly IList<LookupPair> mValues = new List<LookupPair>();

        public IList<LookupPair> Values
        {
            get { return mValues; }
        }
    }
}
