/*
 * Lists the string truncation options: None and FullChinese.
 */
namespace Rallevex.Utils
{
    public enum TruncStrOptions
    {
        None,
        FullChinese
    }
}
