/*
 * Turns Base64 text into a byte array when Parse runs. The text comes either as the constructor
 * argument of the attribute form or as element content through the Base64 content property.
 */
using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DFXaml2.Extensions
{
	/// <summary>
	/// Base64 bytes, as "{x:ByteArray AQI=}" or as &lt;x:ByteArray&gt;AQI=&lt;/x:ByteArray&gt;.
	/// </summary>
	[ContentProperty("Base64")]
	internal sealed class ByteArrayExtension : ValueExtension
	{
		string mBase64 = String.Empty;

		public ByteArrayExtension()
		{
		}

		public ByteArrayExtension(string base64)
		{
			mBase64 = base64;
		}

		public string Base64
		{
			get { return mBase64; }
			set { mBase64 = value; }
		}

		public override object Parse(ParseContext context)
		{
			return Convert.FromBase64String(mBase64);
		}
	}
}
