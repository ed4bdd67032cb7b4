/*
 * Enforces a single running instance by owning a named mutex for the lifetime of the object.
 * Construction throws SingleInstanceException if the name already exists, and Dispose closes the
 * handle.
 */
using System;
using System.Threading;

namespace Rallevex.Utils
{
    /// <summary>
    /// 检查进程是否只运行一个实例, 使用C# using语句管理.
    /// </summary>
    public sealed class SingleInstance : IDisposable {
        readonly Mutex mLock;
        readonly string mUniqueName;

        /// <summary>
        /// 如果系统中已经存在使用相同名称初始化的实例，则初始化失败.
        /// </summary>
        public SingleInstance(string uniqueName) {
            PCheck.IsNotNullA(uniqueName, "uniqueName");
            mUniqueName = uniqueName;
            bool isCreatedNew;
            mLock = new Mutex(true, MutexName, out isCreatedNew);
            // If the mutex already existed, its handle is closed before throwing, so the failed
            // attempt holds nothing.
            if (!isCreatedNew) {
                mLock.Close();
                throw new SingleInstanceException();
            }
        }

        string MutexName {
            get {
                // On Windows NT the Global\ prefix places the mutex in the namespace shared by all
                // sessions.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    return "Global\\" + mUniqueName;
                else
                    return mUniqueName;
            }
        }

        #region Dispose

        public void Dispose() {
            mLock.Close();
        }
        #endregion
    }
}
