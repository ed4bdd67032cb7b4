/*
 * Base of the tokenizer states. NextToken skips whitespace, returns an End token when input runs
 * out, and handles parentheses and commas itself before delegating to the current state. The
 * states are shared static singletons, so parsing progress lives in the machine's Code position
 * and current state.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.XDQueries
{
    using System;
    using System.Linq;

    /// <summary>
    /// Tokenizer state. Parentheses and commas are handled the same in every state; '(' and ',' reset
    /// it to Expression, and ')' to BinOperator, as after an operand. Anything else goes to the
    /// state's own doParse.
    /// </summary>
    internal abstract class TokenParserState
    {
        /// <summary>
        /// Expression is public as the state a parse starts in; the other states are reachable only
        /// from subclasses.
        /// </summary>
        public static readonly TokenParserState Expression = new ExpressionTokenState();
        protected static readonly TokenParserState Number = new NumberTokenState();
        protected static readonly TokenParserState String = new StringTokenState();
        protected static readonly TokenParserState BinOperator = new BinOperatorTokenState();
        protected static readonly TokenParserState Identifier = new IdentifierTokenState();
        protected static readonly TokenParserState Parameter = new ParameterTokenState();

        public Token NextToken(TokenParserMachine machine)
        {
            machine.Code.SkipWhiteSpaces();
            char c;
            // Returns End with null text when no character remains, and does so again on every
            // later call.
            if (!machine.Code.TryPeek(out c))
                return new Token(TokenType.End, null);
            if (c == '(')
            {
                // The character is consumed before switching, so the new state starts after it.
                machine.Code.Skip();
                machine.Switch(Expression);
                return new Token(TokenType.LeftParenthesis, "(");
            }
            if (c == ')')
            {
                machine.Code.Skip();
                machine.Switch(BinOperator);
                return new Token(TokenType.RightParenthesis, ")");
            }
            if (c == ',')
            {
                machine.Code.Skip();
                machine.Switch(Expression);
                return new Token(TokenType.Comma, ",");
            }

            // Reached with whitespace skipped and c still unconsumed, so doParse sees the token's
            // first character.
            return doParse(machine);
        }

        protected abstract Token doParse(TokenParserMachine machine);
    }
}
