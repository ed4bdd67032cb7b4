/*
 * Lexical tokens of the DQL parser: an abstract base holding a token type and source location,
 * with static factories that create each kind of token. EolToken and EofToken carry nothing but
 * their type and location.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
    internal abstract class Token
    {
        private readonly TokenType mType;
        private readonly Location mLocation;

        protected Token(TokenType type, Location location)
        {
            mType = type;
            mLocation = location;
        }

        public TokenType Type
        {
            get { return mType; }
        }

        public Location Location
        {
            get { return mLocation; }
        }

        /// <summary>
        /// Each factory forwards its arguments to the matching subclass constructor.
        /// </summary>
        public static InstanceValueToken InstanceValue(object val, Location location)
        {
            return new InstanceValueToken(val, location);
        }

        public static IdentifierToken Identifier(string val, Location location)
        {
            return new IdentifierToken(val, location);
        }

        public static KeywordToken Keyword(Keyword key, Location location)
        {
            return new KeywordToken(key, location);
        }

        public static SymbolToken Symbol(Symbol symbol, Location location)
        {
            return new SymbolToken(symbol, location);
        }

        public static OperatorToken Operator(Operator @operator, Location location)
        {
            return new OperatorToken(@operator, location);
        }

        public static ParamToken Param(string param, Location location)
        {
            return new ParamToken(param, location);
        }

        public static EolToken Eol(Location location)
        {
            return new EolToken(location);
        }

        /// <summary>
        /// Unlike the other factories, this one is declared to return the base Token, so callers
        /// need a cast to reach EofToken.
        /// </summary>
        public static Token Eof(Location location)
        {
            return new EofToken(location);
        }
    }

    internal class EofToken : Token
    {
        /// <summary>
        /// EofToken is not sealed, unlike EolToken, so other token classes may derive from it.
        /// </summary>
        public EofToken(Location location)
            : base(TokenType.Eof, location)
        {
        }
    }

    internal sealed class EolToken : Token
    {
        public EolToken(Location location)
            : base(TokenType.Eol, location)
        {
        }
    }
}
