/*
 * Script error codes with explicit numbers 0 through 8, so their values stay fixed even if entries
 * are reordered.
 */
namespace Rallevex.EnterpriseServices.SimpleScript {
    public enum ErrorCode {
        DivideByZero = 0,
        FuncNotExists = 1,
        ParseError=2,
        MisParameterCount = 3,
        VarNotDefined = 4,
        FunctionError=5,
        ErrorStatement = 6,
        InvalidCellrefParameter=7,
        RequireList = 8
    }
}
