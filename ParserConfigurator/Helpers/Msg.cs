/*
 * Thin wrappers over MessageBox.Show that fix the buttons and icon for each kind of message. Only
 * Ask reports the user's choice; Warn and Error ignore the result.
 */
using System.Windows;

namespace ParserConfigurator.Helpers
{
    /// <summary>
    /// Окна сообщений конфигуратора.
    /// </summary>
    public static class Msg
    {
        /// <summary>
        /// Вопрос пользователю; true, если ответ "Да".
        /// </summary>
        public static bool Ask(string _text, string _caption)
        {
            // Any result other than Yes, including No, gives false.
            return MessageBox.Show(_text, _caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// A single OK button with a warning icon; the call blocks until the box is closed.
        /// </summary>
        public static void Warn(string _text, string _caption)
        {
            MessageBox.Show(_text, _caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void Error(string _text, string _caption)
        {
            MessageBox.Show(_text, _caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
