/*
 * Declares one member that receives a configuration name.
 */
namespace Rallevex.Utils.Configuration
{
    public interface IConfigurationItemRef
    {
        void Init(string configName);
    }
}
