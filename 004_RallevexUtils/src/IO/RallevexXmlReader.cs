/*
 * Wraps an XmlReader so callers can read typed attributes of the current element and walk lists of
 * child elements. The constructor moves to the first element. Required attributes go through
 * AsString, which throws RallevexLibException naming the element when one is missing. The optional
 * overloads return a default instead. Values are converted with XmlConvert, so they must use XML
 * lexical forms rather than the current culture's. ParseItems drives a caller-supplied parser over
 * the children of the current element, and Dispose closes the wrapped reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Rallevex.Utils.Collections;

namespace Rallevex.Utils.IO
{
    public class RallevexXmlReader : IDisposable
    {
        public RallevexXmlReader(XmlReader reader)
        {
            mReader = reader;
            // Steps past the XML declaration, comments and whitespace so that attribute lookups
            // start on the root element.
            while (mReader.NodeType != XmlNodeType.Element)
            {
                mReader.Read();
            }
        }

        /// <summary>
        /// Yields null when the current node has no such attribute; AsString and the defaulting
        /// overloads rely on that null.
        /// </summary>
        public string this[string attrName]
        {
            get
            {
                return mReader[attrName];
            }
        }

        public string AsString(string attrName)
        {
            var ret = this[attrName];
            if (ret == null)
                throw new RallevexLibException("'" + mReader.Name + "'上不能省略'" + attrName + "'属性");

            return ret;
        }

        public T AsEnum<T>(string attrName)
            where T : struct
        {
            // Enum.Parse here is case-sensitive and also accepts numeric strings and
            // comma-separated flag names; a name not defined in T throws ArgumentException.
            return (T)Enum.Parse(typeof(T), AsString(attrName));
        }

        public decimal AsDecimal(string attrName)
        {
            return XmlConvert.ToDecimal(AsString(attrName));
        }

        public int AsInt32(string attrName)
        {
            return XmlConvert.ToInt32(AsString(attrName));
        }

        /// <summary>
        /// Only a missing attribute gives defaultValue; a present value that is not a valid integer
        /// still throws FormatException.
        /// </summary>
        public int AsInt32(string attrName, int defaultValue)
        {
            var value = this[attrName];
            if (value == null)
                return defaultValue;
            else
                return XmlConvert.ToInt32(value);
        }

        public byte AsByte(string attrName)
        {
            return XmlConvert.ToByte(AsString(attrName));
        }

        public bool AsBoolean(string attrName)
        {
            // XmlConvert.ToBoolean accepts only "true", "false", "1" and "0", so "True" throws.
            return XmlConvert.ToBoolean(AsString(attrName));
        }

        public bool AsBoolean(string attrName, bool defaultValue)
        {
            var value = mReader[attrName];
            if (value == null)
                return defaultValue;
            else
                return XmlConvert.ToBoolean(value);
        }

        public bool Read()
        {
            return mReader.Read();
        }

        public XmlNodeType NodeType
        {
            get
            {
                return mReader.NodeType;
            }
        }

        public string LocalName
        {
            get
            {
                return mReader.LocalName;
            }
        }

        public void Skip()
        {
            mReader.Skip();
        }

        public bool IsEmptyElement
        {
            get
            {
                return mReader.IsEmptyElement;
            }
        }

        /// <summary>
        /// Reads a container such as &lt;list&gt;&lt;a/&gt;&lt;b/&gt;&lt;/list&gt;: Read moves onto
        /// &lt;a/&gt;, and func must consume one whole item and leave the reader on the next
        /// sibling or the end tag, or the loop sees the same element again. An empty container
        /// yields CollectionUtil.GetNullList instead of a new list.
        /// </summary>
        public IList<TItem> ParseItems<TItem>(Func<RallevexXmlReader, TItem> func)
        {
            IList<TItem> ret;
            if (IsEmptyElement)
            {
                ret = CollectionUtil.GetNullList<TItem>();
            }
            else
            {
                Read();
                ret = new List<TItem>();
                while (NodeType == XmlNodeType.Element)
                {
                    ret.Add(func(this));
                }
            }

            // Skip moves past the end tag or the empty element, so the caller continues with the
            // node after the container.
            Skip();

            return ret;
        }

        public string NamespaceURI
        {
            get
            {
                return mReader.NamespaceURI;
            }
        }

        public void Dispose()
        {
            mReader.Close();
        }

        readonly XmlReader mReader;
    }
}
