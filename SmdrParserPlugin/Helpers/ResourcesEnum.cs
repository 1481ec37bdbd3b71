/*
 * Holds the constant texts the plug-in shows: field labels, call-type group names, parse error
 * messages and a duration format. Because they are const, the values are compiled into every
 * caller, so callers must be rebuilt when a text changes. Parsed results are compared against
 * these exact strings: the incoming Direction row's Result equals Income, and a field lying beyond
 * the record shows WrongPosition as its Result.
 */
namespace SmdrParserPlugin.Helpers
{
    /// <summary>
    /// Тексты, которые плагин показывает в конфигураторе: подписи полей (с двоеточием),
    /// названия групп, сообщения об ошибках и формат длительности.
    /// </summary>
    public static class ResourcesEnum
    {
        #region Подписи полей

        /// <summary>
        /// Field labels end with a colon, while Choose has none and is the prompt for picking a
        /// field.
        /// </summary>
        public const string Direction = "Направление:";
        public const string Duration = "Длительность:";
        public const string EndDate = "Дата окончания:";
        public const string StartDate = "Дата начала:";
        public const string EndTime = "Время окончания:";
        public const string StartTime = "Время начала:";
        /// <summary>
        /// The name IternalLine is spelled the same as the matching key in the configurator's
        /// resources.
        /// </summary>
        public const string IternalLine = "Внутренняя линия:";
        public const string FarNumber = "Внешний номер:";
        public const string NearNumber = "Внутренний номер:";
        public const string Collection = "Коллекция:";
        public const string Transfer = "Переадресация:";
        public const string PositionShift = "Смещение позиции:";
        public const string TotalDuration = "Общая длительность:";
        public const string Choose = "Выберите поле";

        #endregion

        #region Группы полей

        /// <summary>
        /// Names of the field groups by call type; the Direction row of a matched group takes this
        /// text as its result.
        /// </summary>
        public const string Common = "Общие";
        public const string Income = "Входящий";
        public const string Outgoing = "Исходящий";
        public const string Info = "Информирование";

        #endregion

        #region Ошибки разбора

        /// <summary>
        /// These texts are placed in a field's result when it cannot be read, and the field is
        /// marked as an error.
        /// </summary>
        public const string UnknownError = "Неизвестная ошибка";
        public const string WrongLength = "Поле выходит за конец строки";
        public const string WrongPosition = "Позиция за пределами строки";
        public const string EmptyDirection = "Направление не найдено";
        public const string WrongFormat = "Неверный формат";
        public const string InfoMessage = "Поле не задано";

        #endregion

        /// <summary>
        /// Label for the length of the test string.
        /// </summary>
        public const string TestPackageLength = "Длина тестовой строки";
        public const string DateFromNow = "по времени получения";

        /// <summary>
        /// Формат TimeSpan для длительности разговора.
        /// </summary>
        public const string DurationTime = @"hh\:mm\:ss";
    }
}
