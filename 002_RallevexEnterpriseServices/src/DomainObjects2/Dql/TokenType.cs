/*
 * The kinds of DQL token, including end-of-line and end-of-file markers.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Dql {
    enum TokenType {
        InstanceValue,
        Identifier,
        Keyword,
        Symbol,
        Operator,
        Param,
        Eol,
        Eof
    }
}
