/*
 * The DQL reserved words, from Select through Limit and Offset.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Dql {
    enum Keyword {
        /// <summary>
        /// Nak is zero, so a default Keyword is Nak rather than Select.
        /// </summary>
        Nak,
        Select,
        From,
        Where,
        Order,
        By,
        Union,
        As,
        Asc,
        Desc,
        Having,
        Left,
        Right,
        Outer,
        Join,
        On,
        Group,
        When,
        Then,
        Else,
        End,
        Distinct,
        Limit,
        Offset
    }
}
