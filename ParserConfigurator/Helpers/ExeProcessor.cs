using System;
using System.Diagnostics;
using System.Reflection;

namespace ParserConfigurator.Helpers
{
    /// <summary>
    /// Запуск исполняемого файла конфигуратора.
    /// </summary>
    public static class ExeProcessor
    {
        /// <summary>
        /// Запускает ещё один экземпляр конфигуратора; false, если запустить не удалось.
        /// </summary>
        public static bool StartConfigurator()
        {
            try
            {
                return Process.Start(Assembly.GetEntryAssembly().Location) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
