/*
 * Holds the process-wide settings that every NamedValue query reads. Init installs them once, and
 * the Settings property is how the rest of the class reaches them.
 */
using System;
using Rallevex.Utils.Collections;
using System.Collections.Generic;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.Utils
{
    public static partial class NamedValue
    {
        private static INamedValueSettings mSettings;

        /// <summary>
        /// 必须最先被初始化
        /// </summary>
        /// <param name="settings">NamedValue的参数设定,比如"命名项目加载期",可以考虑用BeinLoadAttribute标识类</param>
        public static void Init(INamedValueSettings settings)
        {
            PCheck.IsNotNullA(settings, "settings");
            // Under DEBUG, a second Init without a Reset in between fails here.
            PCheck.IsNull(mSettings, "NamedValue已经被初始化了");
            mSettings = settings;
            // Reset clears mSettings, which is what lets Init run again; it is handed to
            // ResetUtil.Add.
            ResetUtil.Add(Reset);
        }        

        private static INamedValueSettings Settings
        {
            get
            {
                // Under DEBUG, reading before Init throws ParameterCheckException instead of
                // returning null.
                PCheck.IsNotNull(mSettings, "NamedValue还没有初始化");
                return mSettings;
            }
        }

        public static IEnumerable<Type> GetIdTypes()
        {
            return Settings.GetIdTypes();
        }

        private static void Reset()
        {
            mSettings = null;
        }
    }
}
