using System.Configuration;

namespace Telbeno.Zalsatia.Common
{
    /// <summary>
    /// The settings of the add-in: the appSettings of the library's own settings file,
    /// Telbeno.Zalsatia.ClientProxy.dll.config beside the dll.
    /// </summary>
    public class TelbenoConfiguration
    {
        private static readonly TelbenoConfiguration _instance = new TelbenoConfiguration();

        private readonly KeyValueConfigurationCollection _settings =
            ConfigurationManager.OpenExeConfiguration(typeof(TelbenoConfiguration).Assembly.Location).AppSettings.Settings;

        public static TelbenoConfiguration TelbenoConfigurationInstance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The value of a setting, or null where the file has none.
        /// </summary>
        public string GetSingleValue(string key)
        {
            KeyValueConfigurationElement setting = _settings[key];
            return setting == null ? null : setting.Value;
        }
    }
}
