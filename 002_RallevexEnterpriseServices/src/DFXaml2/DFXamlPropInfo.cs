/*
 * Wraps one reflected property with accessors built on first use: a setter, a getter, and a parser
 * that turns attribute text into the property's type. String properties take the text as is. Other
 * types need a TypeConverter that can convert from string, and that converter is used with the
 * invariant culture.
 */
using System;
using System.Reflection;
using Rallevex.Utils;
using Rallevex.Utils.ObjectManipulators;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	sealed class DFXamlPropInfo
	{
		private Action<object, object> mSetter;
		private readonly PropertyInfo mPropInfo;
		private Func<string, object> mParser;
		private readonly bool mIsReadOnly;
		private Func<object, object> mGetter;

		public DFXamlPropInfo(PropertyInfo info)
		{
			mPropInfo = info;
			mIsReadOnly = !info.CanWrite;
		}

		public void SetValue(object obj, object v)
		{
			Setter(obj, v);
		}

		private Action<object, object> Setter
		{
			get {
				if (mSetter == null)
				{
					mSetter = PropertyAccessorFactory.CreateSetter(mPropInfo);
				}
				return mSetter;
			}
		}

		public bool TryParse(string s, out object v)
		{
			// A leading {} escape is removed first, so "{}{x}" becomes "{x}"; the result is always
			// true, and a parse failure surfaces as the converter's exception.
			v = Parser(UnEscape(s));
			return true;
		}

		private Func<string, object> Parser
		{
			get {
				if (mParser == null)
				{
					mParser = doGetParser();
				}
				return mParser;
			}
		}

		public bool IsReadOnly
		{
			get { return mIsReadOnly; }
		}

		private Func<string, object> doGetParser()
		{
			if (mPropInfo.PropertyType == Type<string>.V)
				return (x) => x;

			var tc = Util.GetTypeConverter(mPropInfo.PropertyType);
			// This check runs when the parser is first built, so an unsupported type fails on its
			// first parse rather than when the wrapper is created.
			if (!tc.CanConvertFrom(Type<string>.V))
			{
				throw new RallevexLibException (
					string.Format("{0}的'{1}'属性('{2}'类型）的TypeConverter不支持ConvertFromInvariantString()",
					                mPropInfo.ReflectedType.FullName,
					                mPropInfo.Name,
					                mPropInfo.PropertyType.FullName)
				);
			}
			return tc.ConvertFromInvariantString;
		}

		private static string UnEscape (string s)
		{
			if (s.StartsWith ("{}")) {
				return s.Remove (0, "{}".Length);
			}
			return s;
		}

		private Func<object, object> Getter
		{
			get {
				if (mGetter == null)
				{
					mGetter = PropertyAccessorFactory.CreateGetter(mPropInfo);
				}
				return mGetter;
			}
		}
		
		public object GetValue(object o)
		{
			return Getter(o);
		}
	}
}
