/*
 * Enumerates the SimpleScript token kinds and the kinds of value a variable can hold.
 */
namespace Rallevex.EnterpriseServices.SimpleScript
{
  enum TokenType
  {
    Identifier,
    Symbol,
    CellRef,
    MatrixRef,
    Value,
  }

  enum VarType
  {
    Nil, Number, Bool, String, DateTime, Matrix, Error, Object
  }
}
