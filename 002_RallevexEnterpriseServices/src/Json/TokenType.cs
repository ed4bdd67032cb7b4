namespace Rallevex.Json
{
    /// <summary>
    /// Kind of the token a ForwardReader stands on. None: before the first token and after the
    /// end of input.
    /// </summary>
    public enum TokenType
    {
        None,
        ObjectStart,
        ObjectEnd,
        ArrayStart,
        ArrayEnd,
        PropertyName,
        String,
        Number,
        Boolean,
        Null
    }
}
