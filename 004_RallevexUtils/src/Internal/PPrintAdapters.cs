/*
 * Formats values as C#-like literal text: type names, escaped strings and chars, numbers with
 * literal suffixes, and bracketed lists, arrays and dictionaries. Collections are rendered once on
 * a single line with Printer. When that text is longer than width, they are rendered again with
 * BlockPrinter, which breaks after each separator. Elements are formatted through PPrint.ToString
 * at the printer's current column, so nested collections make the same one-line or block choice
 * for themselves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Rallevex.Utils.Collections;

namespace Rallevex.Utils.Internal
{
  [PPrintAdapterClass]
  internal static class PPrintAdapters
  {
    /// <summary>
    /// Array types recurse on the element type and nullable types on their underlying type, so a
    /// Nullable&lt;int&gt; array prints as int?[]. Width and indent are not used.
    /// </summary>
    [PPrintAdapter(Inherited = true)]
    public static string PPrintType(Type t, int width = 0, int indent = 0)
    {
      if (t.IsArray)
      {
        return PPrintArrayType(t);
      }

      if (ReflectionUtil.IsNullableType(t))
      {
        return PPrintNullableType(t);
      }

      return PPrintPrimitiveType(t);
    }

    /// <summary>
    /// GetArrayRank gives the dimension count, and the brackets hold one comma fewer: rank 1 gives
    /// [], rank 3 gives [,,].
    /// </summary>
    private static string PPrintArrayType(Type type)
    {
      var rank = type.GetArrayRank();
      return PPrintType(type.GetElementType()) +
          "[" + new string(',', rank - 1) + "]";
    }

    private static string PPrintNullableType(Type type)
    {
      return PPrintType(type.GetGenericArguments()[0]) + "?";
    }

    private static string PPrintPrimitiveType(Type val)
    {
      // GetTypeCode reports an enum as its underlying integer code, so enums are forced to Object.
      // That sends them to the default branch and prints their type name.
      switch (val.IsEnum ? TypeCode.Object : Type.GetTypeCode(val))
      {
        case TypeCode.Boolean:
          return "bool";
        case TypeCode.Byte:
          return "byte";
        case TypeCode.Int16:
          return "short";
        case TypeCode.Int32:
          return "int";
        case TypeCode.Int64:
          return "long";
        case TypeCode.Single:
          return "float";
        case TypeCode.Double:
          return "double";
        case TypeCode.Decimal:
          return "decimal";
        case TypeCode.String:
          return "string";
        default:
          return val.ToString();
      }
    }

    [PPrintAdapter]
    public static string PPrintString(string s, int width = 0, int indent = 0)
    {
      // Each CR, LF, backslash, double quote or tab that matches is replaced by its escape. The
      // double quote is handled here because PPrintChar returns it unchanged. Single quotes are
      // not in the pattern, so they stay unescaped inside strings.
      var regex = new Regex(@"[\r\n\\""\t]", RegexOptions.Multiline);
      return "\"" + regex.Replace(s, x =>
      {
        var c = s[x.Index];
        if (c == '\"')
          return "\\\"";

        return PPrintChar(c);
      }) + "\"";
    }

    [PPrintAdapter]
    public static string PPrintDateTime(DateTime val, int width = 0, int indent = 0)
    {
      // A value whose time of day is exactly midnight prints as year/month/day only; any other
      // time adds a 24-hour time. The invariant culture keeps the separators the same on every
      // machine.
      string format = val.TimeOfDay == TimeSpan.Zero ? "yyyy/M/d" : "yyyy/M/d HH:mm:ss";
      return val.ToString(format, CultureInfo.InvariantCulture);
    }

    [PPrintAdapter]
    public static string PPrintChar(char val, int width, int indent)
    {
      return "'" + PPrintChar(val) + "'";
    }

    /// <summary>
    /// The numeric adapters add the C# literal suffix to the plain ToString result: a long 5 prints
    /// as 5L and a decimal 1.5 as 1.5m.
    /// </summary>
    [PPrintAdapter]
    public static string PPrintUInt32(UInt32 val, int width, int indent)
    {
      return val.ToString() + "u";
    }

    [PPrintAdapter]
    public static string PPrintInt64(Int64 val, int width, int indent)
    {
      return val.ToString() + "L";
    }

    [PPrintAdapter]
    public static string PPrintUInt64(UInt64 val, int width, int indent)
    {
      return val.ToString() + "uL";
    }

    [PPrintAdapter]
    public static string PPrintSingle(Single val, int width, int indent)
    {
      return val.ToString() + "f";
    }

    [PPrintAdapter]
    public static string PPrintDouble(Double val, int width, int indent)
    {
      return val.ToString() + "d";
    }

    [PPrintAdapter]
    public static string PPrintDecimal(Decimal val, int width, int indent)
    {
      return val.ToString() + "m";
    }

    [PPrintAdapter]
    public static string PPrintList<T>(List<T> list, int width, int indent)
    {
      return PPrintIList(list, width, indent);
    }

    [PPrintAdapter]
    public static string PPrintDictionary<K, V>(Dictionary<K, V> dict, int width, int indent)
    {
      // The length test counts the whole text, so any one-line result longer than width is
      // rendered again in block form, starting at column indent.
      var res = DoPPrintDictionary(dict, new Printer(), width);
      if (res.Length > width)
      {
        res = DoPPrintDictionary(dict, new BlockPrinter(indent), width);
      }

      return res;
    }

    [PPrintAdapter]
    public static string PPrintObservableCollection<T>(ObservableCollection<T> list, int width, int indent)
    {
      return PPrintIList(list, width, indent);
    }

    internal static string PPrintArray(object arr, int width, int indent)
    {
      var a = (Array)arr;

      // Only one-dimensional arrays are handled. The element type name is put before the bracket
      // list, so an int array holding 1 and 2 prints as int[1, 2]. The block form starts counting
      // columns from the length of that prefix, not from indent.
      Contract.Assert(a.Rank == 1);

      var map = PPrint.ToString(a.GetType().GetElementType());
      var res = map + DoPPrintList(a, new Printer(), width);
      if (res.Length > width)
      {
        res = map + DoPPrintList(a, new BlockPrinter(map.Length), width);
      }

      return res;
    }

    private static string PPrintIList<T>(IEnumerable<T> list, int width, int indent)
    {
      var res = DoPPrintList(list, new Printer(), width);
      if (res.Length > width)
      {
        res = DoPPrintList(list, new BlockPrinter(indent), width);
      }

      return res;
    }

    /// <summary>
    /// Entries print as key:value with no space between them. The key and the value are each
    /// formatted at the printer's current column, so a multi-line value lines up under its own
    /// start.
    /// </summary>
    private static string DoPPrintDictionary<K, V>(Dictionary<K, V> dict, Printer printer, int width)
    {
      printer.BeginBlock("{");

      bool first = true;
      foreach (var kv in dict)
      {
        if (first)
        {
          first = false;
        }
        else
        {
          printer.ItemSep();
        }

        printer.Append(PPrint.ToString(kv.Key, width, printer.X));
        printer.Append(":");
        printer.Append(PPrint.ToString(kv.Value, width, printer.X));
      }

      printer.EndBlock("}");

      return printer.ToString();
    }

    /// <summary>
    /// The loop works over the non-generic IEnumerable, so arrays and typed lists share it. Empty
    /// input gives just the two brackets, and the first flag places a separator only between items.
    /// </summary>
    private static string DoPPrintList(System.Collections.IEnumerable list, Printer printer, int width)
    {
      printer.BeginBlock("[");

      bool first = true;
      foreach (var e in list)
      {
        if (first)
        {
          first = false;
        }
        else
        {
          printer.ItemSep();
        }

        printer.Append(PPrint.ToString(e, width, printer.X));
      }

      printer.EndBlock("]");

      return printer.ToString();
    }

    /// <summary>
    /// Escapes a single quote, backslash, CR, tab and LF. Any other character, including the double
    /// quote, is returned unchanged.
    /// </summary>
    private static string PPrintChar(char val)
    {
      switch (val)
      {
        case '\'': return @"\'";
        case '\\': return @"\\";
        case '\r': return @"\r";
        case '\t': return @"\t";
        case '\n': return @"\n";
      }

      return val.ToString();
    }

    /// <summary>
    /// Collects the output and tracks x, the column reached so far. Callers pass x down as the
    /// indent for nested values. The column grows by the full length of each appended string.
    /// </summary>
    private class Printer
    {
      public void Append(string s)
      {
        mSB.Append(s);
        x += s.Length;
      }

      public virtual void BeginBlock(string s)
      {
        Append(s);
      }

      public void EndBlock(string s)
      {
        Append(s);
      }

      public virtual void ItemSep()
      {
        Append(", ");
      }

      public int X
      {
        get { return x; }
      }

      protected int x;
      protected readonly StringBuilder mSB = new StringBuilder();

      public override string ToString()
      {
        return mSB.ToString();
      }
    }

    /// <summary>
    /// Each separator ends the line, and the next item starts at the column just after the opening
    /// bracket. Example: starting at column 4, the [ moves mIndent to 5, so the second item follows
    /// a comma, a line break and five spaces. The closing bracket stays on the last item's line.
    /// </summary>
    private sealed class BlockPrinter : Printer
    {
      private int mIndent;

      public BlockPrinter(int indent)
      {
        // The first line is not padded; x starts at indent because the caller's text is taken to
        // fill the columns before it.
        x = mIndent = indent;
      }

      public override void BeginBlock(string s)
      {
        Append(s);
        Indent();
      }

      private void NewLine(string s)
      {
        mSB.AppendLine(s);
        mSB.Append(new string(' ', mIndent));
        x = mIndent;
      }

      private void Indent()
      {
        mIndent = x;
      }

      public override void ItemSep()
      {
        NewLine(",");
      }
    }
  }
}
