/*
 * DQL operators: comparisons, arithmetic, logic, parentheses, and the word operators Is, Like, In,
 * Case and Contains.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Dql {
    enum Operator {
        Equal,
        InEqual,
        Greater,
        Less,
        GreaterOrEqual,
        LessOrEqual,
        Plus,
        Sub,
        Mul,
        Div,
        And,
        Or,
        Not,
        ParenLeft,
        ParenRight,
        Is,
        Like,
        In,
        Case,
        Contains
    }
}
