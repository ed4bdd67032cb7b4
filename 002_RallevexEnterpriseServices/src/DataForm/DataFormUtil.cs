namespace Rallevex.EnterpriseServices.DataForm
{
    /// <summary>
    /// Keeps logic names and prompts as they are: nothing in this code base supplies resource
    /// strings for them.
    /// </summary>
    public static class DataFormUtil
    {
        public static string ProcessResString(string str)
        {
            return str;
        }
    }
}
