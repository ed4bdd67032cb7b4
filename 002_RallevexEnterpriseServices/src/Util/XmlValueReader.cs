/*
 * Reads one literal value from an XML element whose name gives its type and whose value attribute
 * holds the text, converted with XmlConvert, a TypeConverter or a hex parser. Read converts first
 * and then skips the element, so attributes are read while the reader is still on it.
 * ValuePreHandle lets a subclass supply the value before the attribute is read, as DQValueReader
 * does with parameters.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.Util
{
    class XmlValueReader
    {
        private const string NULL = "null";

        public XmlValueReader(XmlReader reader)
        {
            mReader = reader;
        }

        public object  Read()
        {
            object result = doRead();
            mReader.Skip();
            return result;
        }

        private object doRead()
        {
            // True, False and Null need no attribute. String and Value use doParseValue, so their
            // text "null" is not turned into null.
            switch (mReader.LocalName)
            {
            case "Byte":
                return doParse( x => XmlConvert.ToByte( x ) );
            case "Int16":
                return doParse( x => XmlConvert.ToInt16( x ) );
            case "Int32":
                return doParse( x => XmlConvert.ToInt32( x ) );
            case "Int64":
                return doParse( x => XmlConvert.ToInt64( x ) );
            case "Single":
                return doParse( x => XmlConvert.ToSingle( x ) );
            case "Double":
                return doParse( x => XmlConvert.ToDouble( x ) );
            case "Decimal":
                return doParse( x => XmlConvert.ToDecimal( x ) );
            case "Guid":
                return doParse( x => XmlConvert.ToGuid( x ) );
            case "True":
                return true;
            case "False":
                return false;
            case "Bool":
                return doParse( x => XmlConvert.ToBoolean( x ) );
            case "Null":
                return null;
            case "ByteArray":
                return doParse<byte[]>(ParseHex);
            case "String":
                return doParseValue<string>(x => x);
            case "Value":
                return doParseValue<object>(ConvertByTypeConverter);
            case "Money":
                return doParse<object>(ConvertToMoney);
            case "NamedValue":
                return doParse<object>(ConvertToNamedValue);
            }
            throw new RallevexLibException( "不认识的表达式标记'" + mReader.LocalName +
                "' 相关Xml: " + mReader.ReadOuterXml() );
        }

        /// <summary>
        /// On a missing attribute the message includes ReadOuterXml, which also moves the reader
        /// past the element.
        /// </summary>
        protected string RequiredAttr(string attrName)
        {
            string val = mReader.GetAttribute(attrName);
            if (val == null)
                throw new RallevexLibException("缺少" + attrName + " xml属性，相关xml: "
                    + mReader.ReadOuterXml());
            return val;
        }

        private string Value()
        {
            return RequiredAttr("value");
        }

        protected virtual bool  ValuePreHandle<T>(Func<string, T> func, out object val)
        {
            val = null;
            return false;
        }

        private object  doParse<T>(Func<string, T> func)
        {
            object value;
            if (ValuePreHandle(func, out value))
                return value;
            string val = Value();
            // The literal text "null", compared case-sensitively, gives null for numeric, Guid,
            // Bool, ByteArray, Money and NamedValue elements; "NULL" is passed on to the
            // converter.
            if (val == NULL)
            {
                return null;
            }
            else
            {
                return func(val);
            }
        }

        private object doParseValue<T>(Func<string, T> func)
        {
            object value;
            if (ValuePreHandle(func, out value))
                return value;
            return func(Value());
        }

        /// <summary>
        /// Pads an odd-length string with a leading space, which HexNumber parsing accepts as
        /// leading white space: "ABC" becomes " ABC" and gives 0x0A, 0xBC. An empty string gives an
        /// empty array.
        /// </summary>
        protected static byte[]  ParseHex(string s)
        {
            if (s.Length % 2 != 0)
                s = ' ' + s; // 补左空格
            byte[] result = new byte[ s.Length / 2 ];
            for (int i = 0; i < result.Length; ++i)
                result[i] = byte.Parse( s.Substring( i*2, 2 ), NumberStyles.HexNumber,
                    CultureInfo.InvariantCulture );
            return result;
        }

        private Type  GetType(string attrName)
        {
            string type = RequiredAttr(attrName);
            // Type.GetType returns null rather than throwing when the type is not found, hence the
            // explicit check.
            Type cs = Type.GetType( type );
            if (cs == null)
                throw new RallevexLibException("无法加载类型" + type);
            return cs;
        }

        private object ConvertByTypeConverter(string s)
        {
            Type cs = GetType("type");
            TypeConverter converter = TypeDescriptor.GetConverter( cs );
            if (converter == null)
                throw new RallevexLibException("类型" + cs.FullName + "没有定义TypeConverter");
            // The text is converted with the invariant culture, so culture-dependent values must
            // be written in invariant form.
            return converter.ConvertFromInvariantString( s );
        }

        /// <summary>
        /// The idType attribute names a type that is passed to Money.Create along with the decimal
        /// value; NamedValue does the same with a 16-bit integer.
        /// </summary>
        private object  ConvertToMoney(string s)
        {
            return Money.Create(GetType("idType"), XmlConvert.ToDecimal( s ));
        }

        private object  ConvertToNamedValue(string s)
        {
            return NamedValue.Create(GetType("idType"), XmlConvert.ToInt16( s ));
        }
        #region data members

        private readonly XmlReader mReader;

        #endregion data members

    }
}
