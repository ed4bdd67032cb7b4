/*
 * A lexer token of type Value that carries a literal; the constructor passes the raw value through
 * TypeMarshal.Normalize and keeps only the normalized result.
 */
using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    internal sealed class ValueToken : Token
    {
        public ValueToken(object val, Location location)
            : base(TokenType.Value, location)
        {
            mValue = TypeMarshal.Normalize(val);
        }
        public object Value
        {
            get { return mValue; }
        }
        readonly object mValue;
    }
}
