/*
 * Token kinds for a small expression parser, including parentheses, binary operators and a null
 * parameter.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.XDQueries {
    enum TokenType {
        Const,
        LeftParenthesis,
        RightParenthesis,
        BinOperator,
        Identifier,
        End,
        Comma,
        ParamNull
    }
}
