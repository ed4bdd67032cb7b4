namespace Rallevex.Utils
{
    public static class ILookupSettingsExtension
    {
        /// <summary>
        /// Called by the LookupValue and LookupSet resets. Nothing in this version keeps state
        /// here, so there is nothing to clear.
        /// </summary>
        public static void Reset()
        {
        }
    }
}
