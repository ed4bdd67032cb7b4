/*
 * DQL punctuation tokens: comma, dot and semicolon.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Dql {
    enum Symbol {
        Comma,
        Dot,
        SemiColon
    }
}
