using System;
using System.IO;
using System.Windows;
using SmdrCommon.Helpers;

namespace ParserConfigurator.Helpers
{
    /// <summary>
    /// Выбранный для SMDR-анализатора парсер: тип парсера и файл конфигурации.
    /// </summary>
    public class ConfigParameters
    {
        public string SmdrType { get; set; }

        public string FileName { get; set; }
    }

    /// <summary>
    /// Хранит параметры анализатора в xml-файле рядом с программой.
    /// </summary>
    public class ConfigManager
    {
        private const string PARAMETERS_FILE = "ConfigParameters.xml";

        private static readonly ConfigManager m_instance = new ConfigManager();

        private readonly string m_path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PARAMETERS_FILE);

        private ConfigManager()
        {
            ConfigParameters = XmlProcessor.GetObject<ConfigParameters>(m_path) ?? new ConfigParameters();
        }

        public static ConfigManager Instance
        {
            get { return m_instance; }
        }

        public ConfigParameters ConfigParameters { get; private set; }

        public void SaveParameters()
        {
            XmlProcessor.CreateXml(ConfigParameters, m_path);
        }

        /// <summary>
        /// Сохраняет параметры, запускает конфигуратор заново и закрывает текущий экземпляр.
        /// </summary>
        public void SaveParametersAndRestart()
        {
            SaveParameters();
            ExeProcessor.StartConfigurator();
            Application.Current.Shutdown();
        }
    }
}
