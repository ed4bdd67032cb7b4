/*
 * Turns a prompt string into its resolved resource string.
 */
namespace Rallevex.EnterpriseServices.DataForm {
    public interface IDataFormSettings {
        string ResolveResource(string prompt);
    }
}
