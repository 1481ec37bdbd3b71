/*
 * Defines the plug-in's user-scoped settings: the layout folder and the SMTP server, port and
 * addresses used to mail a layout. A single synchronized instance is shared through Default, so a
 * value changed in one place, a test included, is seen everywhere in the process. Each property
 * reads and writes the settings indexer under its own name, and the attribute gives the value used
 * when the user config has none.
 */
using System.Configuration;

namespace SmdrParserPlugin.Properties
{
    /// <summary>
    /// Настройки плагина, хранимые в пользовательском конфиге.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns the same instance with synchronized access, which is why the cast
        /// back to Settings holds.
        /// </summary>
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
            // The indexer key must equal the property name, because the setting's attributes are
            // found through that name and an unknown key throws.
            get { return (string)this["XmlParserConfigsFolder"]; }
            set { this["XmlParserConfigsFolder"] = value; }
        }

        /// <summary>
        /// SMTP-сервер для отправки конфигураций.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("localhost")]
        public string SmtpServer
        {
            // Tests point this at localhost.
            get { return (string)this["SmtpServer"]; }
            set { this["SmtpServer"] = value; }
        }

        /// <summary>
        /// The default string "25" is converted to int by the settings system; tests replace it
        /// with the port of a local listener.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("25")]
        public int SmtpPort
        {
            // An unboxing cast, so the stored value must already be an int.
            get { return (int)this["SmtpPort"]; }
            set { this["SmtpPort"] = value; }
        }

        /// <summary>
        /// Адрес отправителя письма с конфигурацией.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("smdr-configurator@localhost")]
        public string MailFrom
        {
            get { return (string)this["MailFrom"]; }
            set { this["MailFrom"] = value; }
        }

        /// <summary>
        /// Адрес получателя письма с конфигурацией.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("smdr-support@localhost")]
        public string MailTo
        {
            // Read by the mail test to check the RCPT TO command.
            get { return (string)this["MailTo"]; }
            set { this["MailTo"] = value; }
        }
    }
}
