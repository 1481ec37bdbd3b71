using System.Configuration;

namespace SmdrParserPlugin.Properties
{
    /// <summary>
    /// Настройки плагина, хранимые в пользовательском конфиге.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings m_default = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return m_default; }
        }

        /// <summary>
        /// Папка с xml-конфигурациями парсера.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue(@"..\XmlParserConfigs")]
        public string XmlParserConfigsFolder
        {
            get { return (string)this["XmlParserConfigsFolder"]; }
            set { this["XmlParserConfigsFolder"] = value; }
        }
    }
}
