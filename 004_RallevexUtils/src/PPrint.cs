/*
 * Pretty-prints any object by picking a formatting delegate for its runtime type. Null prints as
 * null. An IPPrintable object is replaced by its printable form, which is then printed in turn.
 * Any other value goes to the delegate Scanner returns, built from methods marked with the adapter
 * attributes. Scanner wraps each typed adapter in emitted code so that all of them share the
 * (object, width, indent) delegate shape.
 */
using System;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Reflection.Emit;
using Rallevex.Utils.Internal;
using Rallevex.Utils.Reflection;

namespace Rallevex.Utils
{
  public static class PPrint
  {
    public static string ToString(object val, int width = 80)
    {
      // The public entry point starts at column 0 and adds a trailing newline only to multi-line
      // text.
      return SmartAppendNewLine(ToString(val, width, 0));
    }

    internal static string ToString(object val, int width, int indent)
    {
      if (val == null)
      {
        return "null";
      }

      var printable = val as IPPrintable;
      if (printable != null)
      {
        return PPrint.ToString(printable.ToPPrintable(), width, indent);
      }

      var printer = GetPPrinter(val.GetType());

      return printer(val, width, indent);
    }

    /// <summary>
    /// Each argument is pretty-printed at width 80 before string.Format sees it, so every
    /// placeholder receives the formatted text; a multi-line argument keeps its trailing newline.
    /// </summary>
    public static string Format(string format, params object[] args)
    {
      args = args
          .Select(x => PPrint.ToString(x, 80))
          .ToArray();

      return string.Format(format, args);
    }

    private static Func<object, int, int, string> GetPPrinter(Type type)
    {
      return (Func<object, int, int, string>)Scanner.Default.GetAdapter(type);
    }

    private static string SmartAppendNewLine(string s)
    {
      if (s.Contains("\n"))
      {
        return s + Environment.NewLine;
      }

      return s;
    }

    private sealed class Scanner : AdapterMethodScanner
    {
      private Scanner()
          : base(
            typeof(PPrintAdapterClassAttribute),
            typeof(PPrintAdapterAttribute),
            new Func<object, int, int, string>(DefaultPPrint),
            new Func<object, int, int, string>(Internal.PPrintAdapters.PPrintArray))
      {
      }

      /// <summary>
      /// Emits a method that unboxes or casts argument 0 to the adapter's parameter type, passes
      /// width and indent on, and returns the adapter's string. Tying it to the adapter's module
      /// lets it call into the internal adapter class.
      /// </summary>
      protected override Delegate CreateAdapter(System.Reflection.MethodInfo method, Type parameterType)
      {
        var module = method.DeclaringType.Module;

        var meth = new DynamicMethod(
            "",
            typeof(string),
            new Type[] { typeof(object), typeof(int), typeof(int) },
            module);

        var gen = meth.GetILGenerator();

        gen.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);

        EmitUtil.UnboxOrCast(gen, parameterType);

        gen.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
        gen.Emit(System.Reflection.Emit.OpCodes.Ldarg_2);
        gen.Emit(System.Reflection.Emit.OpCodes.Call, method);
        gen.Emit(System.Reflection.Emit.OpCodes.Ret);

        return meth.CreateDelegate(typeof(Func<object, int, int, string>));
      }

      /// <summary>
      /// The emitted call depends on this shape: the value, two ints, and a string result.
      /// </summary>
      protected override void ValidAdapter(System.Reflection.MethodInfo method)
      {
        var parameters = method.GetParameters ();

        Contract.Assert(parameters.Length == 3);
        Contract.Assert(parameters[1].ParameterType == typeof(int));
        Contract.Assert(parameters[2].ParameterType == typeof(int));
        Contract.Assert(method.ReturnType == typeof(string));
      }

      private static string DefaultPPrint(object val, int width, int indent)
      {
        return string.Format(CultureInfo.InvariantCulture, "{0}", val);
      }

      public static readonly Scanner Default = new Scanner();
    }
  }
}
