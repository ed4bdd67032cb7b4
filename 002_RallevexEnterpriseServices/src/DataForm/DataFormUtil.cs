namespace Rallevex.EnterpriseServices.DataForm
{
    /// <summary>
    /// Resolves logic names and prompts through the settings given to Init; without them the text
    /// is kept as it is.
    /// </summary>
    public static class DataFormUtil
    {
        private static IDataFormSettings mSettings;

        public static void Init(IDataFormSettings settings)
        {
            mSettings = settings;
        }

        public static string ProcessResString(string str)
        {
            IDataFormSettings settings = mSettings;
            return settings == null ? str : settings.ResolveResource(str);
        }
    }
}
