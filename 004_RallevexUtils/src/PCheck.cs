/*
 * Provides argument and state checks that all end in Fail throwing ParameterCheckException. Every
 * public check is marked Conditional("DEBUG") except the two obsolete EIsNotNull methods, so call
 * sites compiled without DEBUG drop the call together with the evaluation of its arguments, and
 * nothing in those arguments should have side effects. The overloads funnel into one another:
 * format versions apply String.Format, then call the message version, which tests the condition
 * and calls Fail. The debugger attributes keep the debugger from stepping into these helpers.
 */
using System;
using System.Diagnostics;

namespace Rallevex.Utils
{
    public static class PCheck
    {
        #region Assert

        [DebuggerStepThroughAttribute]
        [Conditional("DEBUG")]
        [DebuggerNonUserCodeAttribute]
        [DebuggerHiddenAttribute]
        public static void Assert(bool expr) { PCheck.IsTrue(expr); }
        [DebuggerStepThroughAttribute]
        [DebuggerNonUserCodeAttribute]
        [DebuggerHiddenAttribute]
        [Conditional("DEBUG")]
        public static void Assert(this bool expr, string msg) { PCheck.IsTrue(expr, msg); }

        [DebuggerHiddenAttribute]
        [DebuggerNonUserCodeAttribute]
        [Conditional("DEBUG")]
        [DebuggerStepThroughAttribute]
        public static void Assert(bool expr, string format, params object[] args)
        {
            PCheck.IsTrue(expr, format, args);
        }
        #endregion

        #region IsTrue

        [DebuggerHiddenAttribute]
        [DebuggerNonUserCodeAttribute]
        [Conditional("DEBUG")]
        [DebuggerStepThroughAttribute]
        public static void IsTrue(bool expr)
        {
            IsTrue(expr, "期望表达式为true，实际为false");
        }

        [DebuggerNonUserCodeAttribute]
        [DebuggerHiddenAttribute]
        [Conditional("DEBUG")]
        [DebuggerStepThroughAttribute]
        public static void IsTrue(bool expr, string msg)
        {
            if (!expr) Fail(msg);
        }

        [DebuggerStepThroughAttribute]
        [DebuggerNonUserCodeAttribute]
        [DebuggerHiddenAttribute]
        [Conditional("DEBUG")]
        public static void IsTrue(bool expr, string msgFormat, params object[] args)
        {
            // String.Format runs before the test, so the message is formatted even when the check
            // passes.
            IsTrue(expr, String.Format(msgFormat, args));
        }
        #endregion

        #region IsFalse

        [DebuggerStepThroughAttribute]
        [Conditional("DEBUG")]
        [DebuggerHiddenAttribute]
        [DebuggerNonUserCodeAttribute]
        public static void IsFalse(bool expr)
        {
            IsFalse(expr, "期望表达式为false，实际为true");
        }

        [DebuggerHiddenAttribute]
        [DebuggerNonUserCodeAttribute]
        [Conditional("DEBUG")]
        [DebuggerStepThroughAttribute]
        public static void IsFalse(bool expr, string msg)
        {
            if (expr) Fail(msg);
        }

        [DebuggerHiddenAttribute]
        [DebuggerNonUserCodeAttribute]
        [Conditional("DEBUG")]
        [DebuggerStepThroughAttribute]
        public static void IsFalse(bool expr, string msgFormat, params object[] args)
        {
            IsFalse(expr, String.Format(msgFormat, args));
        }

        #endregion

        #region IsNotNull/IsNull

        /// <summary>
        /// Not conditional: callers always get obj back, and the null check inside runs only if
        /// this library is built with DEBUG.
        /// </summary>
        [Obsolete("Will delete soon")]
        public static T EIsNotNull<T>(this T obj) where T : class
        {
            IsNotNull(obj);
            return obj;
        }

        [DebuggerStepThroughAttribute]
        [Conditional("DEBUG")]
        [DebuggerHiddenAttribute]
        [DebuggerNonUserCodeAttribute]
        public static void IsNotNull(object obj)
        {
            IsNotNull(obj, "期望表达式不为null，实际为null");
        }

        [Obsolete("Will delete soon")]
        public static T EIsNotNull<T>(this T obj, string msg) where T : class
        {
            IsNotNull(obj, msg);
            return obj;
        }

        [DebuggerStepThroughAttribute]
        [DebuggerNonUserCodeAttribute]
        [Conditional("DEBUG")]
        [DebuggerHiddenAttribute]
        public static void IsNotNull(object obj, string msg)
        {
            if (obj == null) Fail(msg);
        }

        [DebuggerStepThroughAttribute]
        [DebuggerNonUserCodeAttribute]
        [DebuggerHiddenAttribute]
        [Conditional("DEBUG")]
        public static void IsNotNull(object obj, string msgFormat, params object[] args)
        {
            IsNotNull(obj, String.Format(msgFormat, args));
        }

        [DebuggerStepThroughAttribute]
        [DebuggerNonUserCodeAttribute]
        [DebuggerHiddenAttribute]
        [Conditional("DEBUG")]
        public static void IsNull(object obj)
        {
            // The empty message makes CombineMessage return only the built-in text.
            IsNull(obj, String.Empty);
        }

        [Conditional("DEBUG")]
        [DebuggerNonUserCodeAttribute]
        [DebuggerStepThroughAttribute]
        [DebuggerHiddenAttribute]
        public static void IsNull(object obj, string msg)
        {
            if (obj != null)
            {
                // The message names the runtime type of the object that was found.
                string innerMessage = "期望表达式为null，实际为" + obj.GetType().Name;
                Fail(CombineMessage(innerMessage, msg));
            }
        }

        [DebuggerHiddenAttribute]
        [Conditional("DEBUG")]
        [DebuggerStepThroughAttribute]
        [DebuggerNonUserCodeAttribute]
        public static void IsNull(object obj, string msgFormat, params object[] args)
        {
            IsNull(obj, String.Format(msgFormat, args));
        }

        #endregion

        private static string CombineMessage(string innerMessage, string customMsg)
        {
            // The caller's message comes first with the built-in text on the next line; an empty
            // caller message leaves just the built-in text.
            if (customMsg.Length == 0) return innerMessage;
            return customMsg + Environment.NewLine + innerMessage;
        }

        #region Fail

        [DebuggerHiddenAttribute]
        [DebuggerNonUserCodeAttribute]
        [Conditional("DEBUG")]
        [DebuggerStepThroughAttribute]
        public static void Fail()
        {
            Fail(String.Empty);
        }

        [Conditional("DEBUG")]
        [DebuggerHiddenAttribute]
        [DebuggerNonUserCodeAttribute]
        [DebuggerStepThroughAttribute]
        public static void Fail(string msg)
        {
            // Every failing check ends here, so ParameterCheckException is the one exception type
            // these checks throw.
            throw new ParameterCheckException(msg);
        }

        [DebuggerStepThroughAttribute]
        [DebuggerNonUserCodeAttribute]
        [Conditional("DEBUG")]
        [DebuggerHiddenAttribute]
        public static void Fail(string msgFormat, params object[] args)
        {
            Fail(String.Format(msgFormat, args));
        }
        #endregion        

        #region Verify

        [DebuggerNonUserCodeAttribute]
        [Conditional("DEBUG")]
        [DebuggerStepThroughAttribute]
        [DebuggerHiddenAttribute]
        public static void UnknownEnumValue<T>(T value)
        {
            // The type name and the value are filled into the message through the format overload
            // of Fail.
            Fail("不认识的枚举'{0}'值：{1}", typeof(T).Name, value);
        }

        [DebuggerHiddenAttribute]
        [Conditional("DEBUG")]
        [DebuggerStepThroughAttribute]
        [DebuggerNonUserCodeAttribute]
        public static void IsNotNullA(this object obj, string argument)
        {
            // An extension on object, so an argument can be checked as arg.IsNotNullA("arg").
            if (obj == null) { Fail(String.Format("参数'{0}'不能为null", argument)); }
        }
        #endregion
    }
}
