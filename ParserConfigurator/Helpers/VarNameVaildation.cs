using System;
using System.Globalization;
using System.Windows.Controls;
using SmdrParserPlugin.Data;
using ParserConfigurator.Properties;

namespace ParserConfigurator.Helpers
{
    /// <summary>
    /// Класс для проверки правильности заданного имени переменной
    /// </summary>
    internal class VarNameVaildation : ValidationRule
    {
        /// <summary>
        /// Only Empty is rejected. Every other field passes.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                // Unboxing fails for null or any value that is not a VarNameEnum, which is
                // reported as a format error rather than an empty one.
                var varName = (VarNameEnum)value;
                switch (varName)
                {
                    /*Не задано значение имени тега*/
                    case VarNameEnum.Empty:
                        return new ValidationResult(false, Resources.EmptyError);
                }
            }
            catch (Exception)
            {
                return new ValidationResult(false, Resources.FormatError);
            }

            return new ValidationResult(true, null);
        }
    }
}
