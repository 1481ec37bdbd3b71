/*
 * A WPF validation rule for a temporary-folder path. It casts the input to string and expands its
 * environment variables, then rejects the expanded text if it holds any character outside ASCII
 * letters, digits, space, backslash and the punctuation listed in the pattern.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace ParserConfigurator.Helpers
{
    /// <summary>
    /// Класс для проверки правильности заданного пути временного файла
    /// </summary>
    public class PathValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string path;
            try
            {
                // A non-string value makes the cast throw, and null makes
                // ExpandEnvironmentVariables throw ArgumentNullException, so both end in the
                // format error.
                path = Environment.ExpandEnvironmentVariables((string)value);
            }
            catch (Exception)
            {
                return new ValidationResult(false, "Неверный фомат данных!");
            }

            //Если путь не соответсвует паттерну вывести сообщение
            if (Regex.IsMatch(path, "[^a-zA-Z0-9'~\\\\.&@:?!()$#^ ]"))
            {
                return new ValidationResult(false, "При указании пути к папке временного хранения можно использовать только английские символы!");
            }

            return new ValidationResult(true, null);
        }
    }
}
