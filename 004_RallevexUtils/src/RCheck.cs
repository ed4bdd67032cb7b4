/*
 * Runtime checks that throw RuntimeCheckException when a condition, a null test or a non-null test
 * fails. Assert forwards to True. The format overloads run string.Format before testing, so the
 * message is built, and a bad format throws, even when the check passes. DebuggerHidden keeps the
 * debugger from stepping into these methods.
 */
using System.Diagnostics;

namespace Rallevex.Utils
{
  public static class RCheck
  {
    [DebuggerHidden]
    public static void Assert(bool expr)
    {
      True(expr);
    }

    [DebuggerHidden]
    public static void Assert(bool expr, string message)
    {
      True(expr, message);
    }

    [DebuggerHidden]
    public static void Assert(bool expr, string format, params object[] args)
    {
      True(expr, format, args);
    }

    [DebuggerHidden]
    public static void True(bool expr, string message = RuntimeCheckFailed)
    {
      if (!expr)
      {
        Fail(message);
      }
    }

    [DebuggerHidden]
    public static void True(bool expr, string format, params object[] args)
    {
      True(expr, string.Format(format, args));
    }

    [DebuggerHidden]
    public static void False(bool expr, string message = RuntimeCheckFailed)
    {
      if (expr)
      {
        Fail(message);
      }
    }

    [DebuggerHidden]
    public static void False(bool expr, string format, params object[] args)
    {
      False(expr, string.Format(format, args));
    }

    [DebuggerHidden]
    public static void Null(object expr, string message = RuntimeCheckFailed)
    {
      if (expr != null)
      {
        Fail(message);
      }
    }

    [DebuggerHidden]
    public static void Null(object expr, string fmt, params object[] args)
    {
      Null(expr, string.Format(fmt, args));
    }

    [DebuggerHidden]
    public static void NotNull(object expr, string message = RuntimeCheckFailed)
    {
      if (expr == null)
      {
        Fail(message);
      }
    }

    [DebuggerHidden]
    public static void NotNull(object expr, string fmt, params object[] args)
    {
      NotNull(expr, string.Format(fmt, args));
    }

    /// <summary>
    /// Throws every time it is called; without a message it uses the generic text below.
    /// </summary>
    public static void Fail(string message = RuntimeCheckFailed)
    {
      throw new RuntimeCheckException(message);
    }

    private const string RuntimeCheckFailed = "Runtime check failed";
  }
}
