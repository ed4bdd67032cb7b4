/*
 * Marks a method parameter as the receiver of keyword arguments and records the allowed keyword
 * names. Create builds the argument marshal for that parameter.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class KeywordParameterAttribute : ArgMarshalAttributeBase
    {
        private readonly string[] mKeywords;

        public KeywordParameterAttribute(params string[] keys)
        {
            mKeywords = keys;
        }

        public string[] GetKeywords()
        {
            return mKeywords;
        }

        internal static KeywordParameterAttribute GetAttr(ParameterInfo p)
        {
            // A missing attribute fails the PCheck assertion; otherwise the first attribute found
            // is returned.
            var attrs = (KeywordParameterAttribute[])p.GetCustomAttributes(typeof(KeywordParameterAttribute), false);
            PCheck.Assert(attrs.Length > 0, "参数{0}需要标记为KeywordParameterAttribute", p.Name);
            return attrs[0];
        }

        internal override IArgMarshal Create(ParameterInfo param)
        {
            // Only parameter types that pass the IsAssignableFrom check against
            // IDictionary<string, object> get a KeywordArgMarshal. Any other type fails through
            // PCheck.Fail and then an exception.
            if (Type<IDictionary<string, object>>.V.IsAssignableFrom(param.ParameterType))
            {
                return new KeywordArgMarshal(param);
            }
            else
            {
                PCheck.Fail("KeyWord参数不支持" + param.ParameterType.FullName + "类型");
                throw new RallevexLibException("Internal error: B1939075-3833-469d-AF05-9BD8D895405D");
            }
        }
    }       
}
