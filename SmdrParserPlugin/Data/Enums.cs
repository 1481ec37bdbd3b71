using System;

namespace SmdrParserPlugin.Data
{
    /// <summary>
    /// The Common group is parsed for every record. The other groups are chosen by the direction
    /// value.
    /// </summary>
    [Serializable]
    public enum FieldsTypeEnum
    {
        /// <summary>
        /// Общие для каждого направления параметры.
        /// </summary>
        Common,
        /// <summary>
        /// Только для направления являющегося входящим звонком.
        /// </summary>
        Income,
        /// <summary>
        /// Только для направления являющегося исходящим звонком.
        /// </summary>
        Outgoing,
        /// <summary>
        /// Только для направления являющегося информированием.
        /// </summary>
        Info
    }

    /// <summary>
    /// Типы ошибок парсинга
    /// </summary>
    public enum ParserError
    {
        /// <summary>
        /// Пустая
        /// </summary>
        Empty,
        /// <summary>
        /// Длина строки не совпадает с длиной SMDR.
        /// </summary>
        WrongLength,
        /// <summary>
        /// Позиция параметра несоответствует позиции в SMDR-строке.
        /// </summary>
        WrongPosition,
        /// <summary>
        /// Не найден индекс направления.
        /// </summary>
        EmptyDirection,
        /// <summary>
        /// Неверный формат даты в СМДР в момент парсинга,
        /// </summary>
        WrongFormat,
        /// <summary>
        /// Параметр не определен если тип звонка - информирование.
        /// </summary>
        InfoField,
        /// <summary>
        /// Неизвестная ошибка.
        /// </summary>
        UnknownError
    }

    [Serializable]
    public enum ParserTypeEnum
    {
        /// <summary>
        /// Fixed fields use Position and Length in characters plus the record shift. Delimited
        /// fields use Position as a piece index after splitting.
        /// </summary>
        FixedPosition,
        Delimited
    }

    [Serializable]
    public enum ValTypeEnum
    {
        num,
        str,
        /// <summary>
        /// This marks a delimited field whose sub-fields in VarsArray are read by fixed position.
        /// </summary>
        coll,
        date
    }
}
