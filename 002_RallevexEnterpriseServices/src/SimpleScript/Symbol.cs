/*
 * Lists the SimpleScript token symbols: operators, comparisons, brackets, keywords, plus Error and
 * Eof markers.
 */
namespace Rallevex.EnterpriseServices.SimpleScript
{
  internal enum Symbol
  {
    Assign,
    Plus, Mul, Div, Sub,
    ParenOpen, ParenClose,
    If,
    End,
    Else,

    Equal, InEqual, GreaterThan, GreaterOrEqual, LessThan, LessOrEqual,
    And, Or, Not,

    Comma,
    Error,

    BracketOpen,
    BracketClose,
    Dot,

    For,
    In,
    Break,
    Continue,

    Nil,
    Elif,

    Eof,
    Colon,
    CurlyOpen,
    CurlyClose,

    Import,
    Def,
    Return,
    Global,


    /// <summary>
    /// Max is last and unnumbered, so its integer value equals the count of symbols declared before
    /// it.
    /// </summary>
    Max,
  }
}
