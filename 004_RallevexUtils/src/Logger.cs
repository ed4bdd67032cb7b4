using System.Diagnostics;

using Rallevex.Utils.Logging;

namespace Rallevex.Utils
{
    /// <summary>
    /// 日志模块。可参照 log4net
    /// </summary>
    public struct Logger
    {
        /// <summary>
        /// Module name sent with every record; a default Logger carries null here.
        /// </summary>
        private readonly string mModule;

        /// <summary>
        /// 日志的构造函数。<br/>
        /// Module 的名字尽量短，可以是一个逻辑组 (HTTP)，或者一个对象 (TASK)。<br/>
        /// 不要让module的名字里面出现 '[' ']' 等特殊字符。<br/>
        /// 字符越多，记日志越慢，文件占用越大。<br/>
        /// </summary>
        public Logger(string module)
        {
            mModule = module;
        }

        /// <summary>
        /// 打印一条日志，级别是 Debug。<br/>
        /// Debug 用于记录方便调试的冗余信息。<br/>
        /// </summary>
        [Conditional("DEBUG")]
        public void Debug(string msg)
        {
            // Conditional removes calls to Debug, including evaluation of the message argument,
            // from callers compiled without DEBUG.
            Log.New(mModule, LogLevel.Debug, msg);
        }

        /// <summary>
        /// 打印一条日志，级别是 Info。<br/>
        /// Info 用于记录关键的程序逻辑。<br/>
        /// </summary>
        public void Info(string msg)
        {
            // Like the other levels, this is recorded only after Log.Init; before that, the call
            // does nothing.
            Log.New(mModule, LogLevel.Info, msg);
        }

        /// <summary>
        /// 打印一条日志，级别是 Warning。<br/>
        /// Warning 是有问题，但可忽略的错误。<br/>
        /// 例如访问数据库超时，下次可以自动解决。<br/>
        /// </summary>
        public void Warning(string msg)
        {
            Log.New(mModule, LogLevel.Warning, msg);
        }

        /// <summary>
        /// 打印一条日志，级别是 Error。<br/>
        /// Error 是错误，但不致于让整个程序退出<br/>
        /// 例如数据库访问错误，内存分配失败。<br/>
        /// </summary>
        public void Error(string msg)
        {
            Log.New(mModule, LogLevel.Error, msg);
        }

        /// <summary>
        /// 打印一条日志，级别是 Fail。<br/>
        /// Fail 代表一个无法挽救的错误。<br/>
        /// 比如当前程序的配置、状态不正确。<br/>
        /// </summary>
        public void Fail(string msg)
        {
            Log.New(mModule, LogLevel.Fail, msg);
        }
    }
}
