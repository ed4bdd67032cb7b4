using System;
using System.Globalization;
using Rallevex.Utils;

namespace Rallevex.Drawing {
	/// <summary>
	/// A length: a number and its unit. Immutable.
	/// </summary>
	public struct Unit
	{
		private readonly decimal mValue;
		private readonly UnitType mType;

		public Unit(decimal value, UnitType type) {
			mValue = value;
			mType = type;
		}

		public decimal Value { get { return mValue; } }

		public UnitType Type { get { return mType; } }

		/// <summary>
		/// Reads a number with an optional suffix: "px" (also no suffix), "pt", "mm" or "cm", e.g. "20" or "1.5cm".
		/// </summary>
		public static Unit Parse(string s) {
			string text = s.Trim().ToLowerInvariant();
			UnitType type = UnitType.Pixel;
			// The suffixes stand in the order of the UnitType members.
			string[] suffixes = { "px", "pt", "mm", "cm" };
			for (int i = 0; i < suffixes.Length; i++) {
				if (text.EndsWith(suffixes[i], StringComparison.Ordinal)) {
					type = (UnitType)i;
					text = text.Substring(0, text.Length - 2);
					break;
				}
			}
			decimal value;
			if (!decimal.TryParse(text, NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo, out value))
				throw new RallevexLibException("'" + s + "'不是正确的长度。");
			return new Unit(value, type);
		}
	}
}
