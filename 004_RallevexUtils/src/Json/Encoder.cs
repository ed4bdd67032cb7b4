/*
 * Writes .NET values to a TextWriter as JSON text in the shapes Decoder reads back. Encode(Object)
 * picks an overload from the value's TypeCode and runtime type. Arrays, lists and dictionaries
 * call back into it for each element, and DoEncodeList places the commas. DateTime becomes a
 * \/datetime(seconds)\/ string and Decimal always carries a decimal point, so Decoder returns them
 * as DateTime and Decimal. Values of other types go to the overridable OnDefault, and its result
 * is encoded in their place.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Rallevex.Utils.Json
{
    public class Encoder
    {
        // Regular expression for Encoding strings
        private static readonly Regex ESCAPE = new Regex(@"[\x00-\x1f\\\""\b\f\n\r\t]");

        // Regular expression dictionary for matching the expression above
        private static readonly Dictionary<Char, String> ESCAPE_DCT = CreateEscapeDct();

        // Datetime representation of UTC time 1970/1/1 00:00
        private static readonly DateTime DateTimeEpoch = new DateTime(1970, 1, 1);

        // Underlying text writer
        private readonly TextWriter mWriter;

        /// <summary>
        /// Output goes straight to writer as each value is visited. The encoder never flushes or
        /// closes it.
        /// </summary>
        public Encoder(TextWriter writer)
        {
            mWriter = writer;
        }

        // Entry point for encoding any objects
        // Refer to json.org to see convention for Encoding
        public void Encode(Object val)
        {
            // Empty
            switch (Convert.GetTypeCode(val))
            {
                // Convert.GetTypeCode returns Empty for a null reference, so null writes the
                // literal null.
                case TypeCode.Empty:
                    mWriter.Write("null");
                    break;
                // Integer
                case TypeCode.Int32:
                    Encode((Int32)val);
                    break;
                // Long
                case TypeCode.Int64:
                    Encode((Int64)val);
                    break;
                // Boolean
                case TypeCode.Boolean:
                    Encode((Boolean)val);
                    break;
                // String
                case TypeCode.String:
                    Encode((String)val);
                    break;
                // DateTime
                case TypeCode.DateTime:
                    Encode((DateTime)val);
                    break;
                // Decimal
                case TypeCode.Decimal:
                    Encode((Decimal)val);
                    break;
                // For all object
                case TypeCode.Object:
                    {
                        // These three checks come before the fallback. Other collections,
                        // including lists or dictionaries with other type arguments, go to
                        // OnDefault.
                        if (val is Object[])
                        {
                            Encode((Object[])val);
                            break;
                        }
                        if (val is List<Object>)
                        {
                            Encode((List<Object>)val);
                            break;
                        }
                        if (val is Dictionary<String, Object>)
                        {
                            Encode((Dictionary<String, Object>)val);
                            break;
                        }
                        // The value OnDefault returns goes back through Encode(Object), so it may
                        // be any supported type.
                        Encode(OnDefault(val));
                        break;
                    }
                // Else
                default:
                    {
                        // Reached by types such as Double, Int16 or Char, which have no overload
                        // here.
                        Encode(OnDefault(val));
                        break;
                    }
            }
        }

        public void Encode(Int32 val)
        {
            mWriter.Write(val);
        }

        public void Encode(Int64 val)
        {
            mWriter.Write(val);
        }

        public void Encode(Decimal val)
        {
            String str = val.ToString(CultureInfo.InvariantCulture);
            mWriter.Write(str);

            // Adds a decimal point when ToString gives none, so 5m is written as 5.0 while 1.50m
            // stays 1.50. Decoder's fraction group then reads both back as Decimal.
            if (str.IndexOf('.') == -1)
            {
                mWriter.Write(".0");
            }
        }

        public void Encode(Boolean val)
        {
            mWriter.Write(val ? "true" : "false");
        }

        public void Encode(String val)
        {
            mWriter.Write('"');
            mWriter.Write(ESCAPE.Replace(val, x => ESCAPE_DCT[x.Groups[0].Value[0]]));
            mWriter.Write('"');
        }

        public void Encode(Object[] val)
        {
            EncodeList(val);
        }

        public void Encode(List<Object> val)
        {
            EncodeList(val);
        }

        
        public void Encode(Dictionary<String, Object> val)
        {
            mWriter.Write('{');
            // Each key goes through the String overload and each value through Encode(Object).
            // Pairs are written in the dictionary's enumeration order, for example
            // {"a":1,"b":true}.
            DoEncodeList(val, pair
                => {
                Encode(pair.Key);
                mWriter.Write(':');
                Encode(pair.Value);
            });
            mWriter.Write('}');
        }

        /// <summary>
        /// TotalSeconds is formatted invariantly, so one and a half seconds after the epoch gives
        /// \/datetime(1.5)\/. Encode(String) then doubles each backslash in the output, and
        /// Decoder's escape handling removes the doubling again.
        /// </summary>
        public void Encode(DateTime val)
        {
            // Encode as string datetime(seconds since epoch)
            Encode(String.Format(CultureInfo.InvariantCulture, "\\/datetime({0})\\/", (val - DateTimeEpoch).TotalSeconds));
        }

        /// <summary>
        /// The default throws NotSupportedException. An override can return a supported value to
        /// encode instead.
        /// </summary>
        protected virtual Object OnDefault(Object val)
        {
            throw new NotSupportedException(PPrint.Format("{0} not support json encoding", val));
        }

        private void EncodeList(IEnumerable<Object> val)
        {
            mWriter.Write('[');
            // Encode binds here to the Encode(Object) overload, because an Action<Object> is
            // required.
            DoEncodeList(val, Encode);
            mWriter.Write(']');
        }

        // Do encode list
        private void DoEncodeList<T>(IEnumerable<T> val, Action<T> itemEncode)
        {
            // first suppresses the comma before the opening item. Three items give a,b,c and an
            // empty sequence writes nothing between the brackets.
            Boolean first = true;

            foreach (T i in val)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    mWriter.Write(',');
                }
                itemEncode(i);
            }
        }

        private static Dictionary<Char, String> CreateEscapeDct()
        {
            Dictionary<Char, String> dict = new Dictionary<Char, String>();
            dict['\\'] = @"\\";
            dict['\"'] = "\\\"";
            dict['\b'] = @"\b";
            dict['\f'] = @"\f";
            dict['\n'] = @"\n";
            dict['\r'] = @"\r";
            dict['\t'] = @"\t";

            for (int i = 0; i < 0x20; i++)
            {
                if (!dict.ContainsKey((Char)i))
                {
                    dict[(Char)i] = String.Format("\\u{0:x4}", i);
                }
            }
            return dict;
        }
    }
}
