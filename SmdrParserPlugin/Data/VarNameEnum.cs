namespace SmdrParserPlugin.Data
{
    /// <summary>
    /// Название переменных
    /// </summary>
    [System.Serializable]
    public enum VarNameEnum
    {
        /// <summary>
        /// Empty
        /// </summary>
        Empty = 0,

        /// <summary>
        /// Дата при ответе
        /// </summary>
        StartDate,

        /// <summary>
        /// Время при ответе
        /// </summary>
        StartTime,

        /// <summary>
        /// Дата при отбое
        /// </summary>
        EndDate,

        /// <summary>
        /// Время при отбое
        /// </summary>
        EndTime,

        /// <summary>
        /// Продолжительность
        /// </summary>
        Duration,

        /// <summary>
        /// Подлинный вызываемый номер
        /// </summary>
        FarNumber,

        /// <summary>
        /// Вызывающий номер, набираемый пользователем
        /// </summary>
        NearNumber,

        /// <summary>
        /// Внутренняя линия
        /// </summary>
        IternalLine,

        /// <summary>
        /// Направление
        /// </summary>
        Direction,

        /// <summary>
        /// Доступ к общим ресурсам
        /// </summary>
        Collection,

        /// <summary>
        /// Переадресация
        /// </summary>
        Transfer,

        /// <summary>
        /// Общая продолжительность
        /// </summary>
        TotalDuration,

        /// <summary>
        /// Смещение позиции
        /// </summary>
        PositionShift
    }
}
