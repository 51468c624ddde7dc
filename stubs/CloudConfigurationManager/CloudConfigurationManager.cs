// Stand-in for Microsoft.WindowsAzure.CloudConfigurationManager (package
// Microsoft.WindowsAzure.ConfigurationManager, not served here): settings come from appSettings.
using System.Configuration;

namespace Microsoft.WindowsAzure
{
    public static class CloudConfigurationManager
    {
        /// <summary>
        /// The appSettings value of the name, or null when the setting is absent.
        /// </summary>
        public static string GetSetting(string name)
        {
            return ConfigurationManager.AppSettings[name];
        }
    }
}
