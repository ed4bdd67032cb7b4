/*
 * Supplies the script's built-in functions as static methods, each tagged with a Function
 * attribute that holds a script name and a description, with LogicName on each parameter. The
 * aggregate functions walk every cell of a Calc.Matrix with ForeachXY and keep only the cells that
 * TypeMarshal.TryAsNumber reads as numbers, so text and empty cells are skipped.
 */
using System;
using System.Collections;
using Rallevex.Utils.Collections;
using Rallevex.Utils;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    internal static class BuiltinFunction
    {

        [Function("LEN", "获取文本的长度")]
        public static int Len([LogicName("文本")] string val)
        {
            return val.Length;
        }

        [Function("IF", "条件函数，第一个参数为条件，第二个参数为真值，第三个条件为假值")]
        public static object IF([LogicName("条件")] bool cond
            , [LogicName("真值")] object truePart
            , [LogicName("假值")] object falsePart)
        {
            // Both branches arrive as values that are already computed, so IF picks a result but
            // does not stop the other argument from being evaluated.
            if (cond) return truePart;
            else return falsePart;
        }

        [Function("TODAY", "返回当天的日期")]
        public static DateTime Today()
        {
            return DateTime.Today;
        }

        [Function("NOW", "返回当前日期和时间")]
        public static DateTime Now()
        {
            return DateTime.Now;
        }

        [Function("MAX", "获取一段区域内的最大值，区域内的空单元格被忽略")]
        public static object Max([LogicName("区域")]Calc.Matrix m)
        {
            // decimal.MinValue is both the start of the running maximum and the marker for no
            // number found. For cells 3, "x", 7 the text is skipped and r ends at 7.
            decimal r = decimal.MinValue;
            m.ForeachXY(delegate(int x, int y)
            {
                decimal val;
                if (TypeMarshal.TryAsNumber(m[x, y], out val))
                {
                    if (r < val)
                        r = val;
                }
            });
            // If r still holds the start value, no cell was numeric, so an area that is all empty
            // or all text gives null instead of a number.
            if (r == decimal.MinValue)
                return null;
            else
                return r;
        }

        [Function("MIN", "获取一段区域内的最小值，区域内的空单元格被忽略")]
        public static object Min([LogicName("区域")]Calc.Matrix m)
        {
            decimal r = decimal.MaxValue;
            m.ForeachXY(delegate(int x, int y)
            {
                decimal val;
                if (TypeMarshal.TryAsNumber(m[x, y], out val))
                {
                    if (r > val)
                    {
                        r = val;
                    }
                }
            });
            // As in MAX, when no cell is numeric the start value remains and the result is null.
            if (r == decimal.MaxValue)
                return null;
            else
                return r;
        }

        [Function("SUM", "获取一段区域内的合计")]
        public static decimal Sum([LogicName("区域")]Calc.Matrix m)
        {
            // Unlike MAX and MIN, an area with no numeric cells sums to 0, not null.
            decimal r = 0;
            m.ForeachXY(delegate(int x, int y)
            {
                decimal val;
                if (TypeMarshal.TryAsNumber(m[x, y], out val))
                {
                    r += val;
                }
            });
            return r;
        }

        [Function("AVERAGE", "获取一段区域内的平均值，区域内的空单元格被忽略")]
        public static decimal Avg([LogicName("区域")]Calc.Matrix m)
        {
            decimal sum = 0;
            // count tracks only the numeric cells, so cells 2, empty, 4 give 6 / 2 = 3 and blanks
            // do not lower the average.
            int count = 0;
            m.ForeachXY(delegate(int x, int y)
            {
                decimal val;
                if (TypeMarshal.TryAsNumber(m[x, y], out val))
                {
                    sum += val;
                    ++count;
                }
            });
            return sum / count;
        }

        [Function("DATE", "通过年，月，日创建日期")]
        public static DateTime Date([LogicName("年")]int y
            , [LogicName("月")]int m, [LogicName("日")]int d)
        {
            // The DateTime constructor rejects values such as month 13 with
            // ArgumentOutOfRangeException, which derives from ArgumentException. It is rethrown as
            // a FunctionError that names the three inputs.
            try
            {
                return new DateTime(y, m, d);
            }
            catch(ArgumentException)
            {
                throw new ExecutionException(ErrorCode.FunctionError, "'" + y + ", " + m + ", "
                    + d + "'不是合法的日期");
            }
        }

        [Function("NIL", "空值")]
        public static object Nil()
        {
            return null;
        }

        [Function("TRUE", "逻辑真")]
        public static bool True()
        {
            return true;
        }

        [Function("FALSE", "逻辑假")]
        public static bool False()
        {
            return false;
        }

        [Function("DATEDIFF", "计算‘开始日期’与‘结束日期’之间的天数")]
        public static int DateDiff([LogicName("开始日期")]DateTime x, [LogicName("结束日期")]DateTime y)
        {
            // Taking .Date on both sides drops the time of day, so 23:00 one day to 01:00 the next
            // counts as 1. An end before the start gives a negative count.
            return (int)(y.Date - x.Date).TotalDays;
        }

        [Function("range", "返回[0..'长度']的数组")]
        public static IList Range([LogicName("长度")]int max)
        {
            // range(3) returns the int array 0, 1, 2, and range(0) returns an empty array.
            int[] r = new int[max];
            for (int i = 0; i < max; ++i)
            {
                r[i] = i;
            }
            return r;
        }

        [Function("FORMAT", "格式化字符串")]
        public static string Format([LogicName("格式字符串")]string fmt, [LogicName("参数")]IList args)
        {
            // String.Format takes an object array, so the list is copied into one. {0} binds to
            // the list's first item, so FORMAT("{0}-{1}", [1, 2]) gives "1-2".
            object[] x = new object[args.Count];
            args.CopyTo(x, 0);
            return String.Format(fmt, x);
        }

        [Function("ROUND", "四舍五入")]
        public static decimal Round([LogicName("数值")]decimal val, [LogicName("位数")]int digit)
        {
            return MathUtil.Round(val, digit);
        }

        [Function("CELLING", "向上舍入")]
        public static decimal Celling([LogicName("数值")]decimal val)
        {
            // Rounds toward positive infinity, so 1.2 becomes 2 and -1.5 becomes -1.
            return decimal.Ceiling(val);
        }

        [Function("FLOOR", "向下舍入")]
        public static decimal Floor([LogicName("数值")]decimal val)
        {
            // Rounds toward negative infinity, so 1.8 becomes 1 and -1.5 becomes -2.
            return decimal.Floor(val);
        }
    }
}
