// Stand-in for the legacy MongoDB C# driver 1.x (see MongoServer.cs).

namespace MongoDB.Driver
{
    /// <summary>
    /// Whether writes wait for the server's answer. Writes here are applied at once, so it changes
    /// nothing.
    /// </summary>
    public sealed class SafeMode
    {
        public static readonly SafeMode False = new SafeMode();

        SafeMode()
        {
        }
    }
}
