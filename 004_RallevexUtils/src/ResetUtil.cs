using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Rallevex.Utils
{
  public static class ResetUtil
  {
    /// <summary>
    /// Runs and clears any hooks left from a previous run.
    /// </summary>
    public static void Init()
    {
      Reset();
    }

    /// <summary>
    /// Hooks run last-added first; all run even if some throw, and the first exception is rethrown
    /// at the end.
    /// </summary>
    public static void Reset()
    {
      Exception lastException = null;
      while (Stack.Count != 0)
      {
        try
        {
          Stack.Pop()();
        }
        catch (Exception e)
        {
          if (lastException == null)
          {
            lastException = e;
          }
        }
      }

      if (lastException != null)
        throw lastException;
    }

    /// <summary>
    /// Calls compile away outside DEBUG builds, so no hooks are ever registered there. Requests
    /// served at the same time call it, hence the lock.
    /// </summary>
    [Conditional("DEBUG")]
    public static void Add(Action func)
    {
      // A delegate already on the stack is not added again, so it runs at most once per Reset.
      lock (Stack)
      {
        if (!Stack.Contains(func))
        {
          Stack.Push(func);
        }
      }
    }

    private static readonly Stack<Action> Stack = new Stack<Action>();
  }
}
