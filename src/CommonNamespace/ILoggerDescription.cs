namespace CommonNamespace
{
    /// <summary>
    /// Holds only nested enums. The class has no access modifier, so it is internal, and these
    /// public enums are usable only inside this assembly.
    /// </summary>
    class ILoggerDescription
    {
        #region Enums
        /// <summary>
        /// Состояние подключения
        /// </summary>
        public enum ConnectionStatus
        {
            /// <summary>
            /// Не подсоединен
            /// </summary>
            disconnected,

            /// <summary>
            /// Подключен, но не выполнена авторизация
            /// </summary>
            connected,

            /// <summary>
            /// На линии присутствует хотябы 1 порт
            /// </summary>
            paired,

            /// <summary>
            /// для подсчёта длины перечисления
            /// </summary>
            size
        }
       
        /// <summary>
        /// Тип ошибки обмена
        /// </summary>
        public enum TypeError
        {
            /// <summary>
            /// Value 0, so an unassigned TypeError field defaults to no_error.
            /// </summary>
            no_error,
            timeout_error,
            commerror_error,
            logicerror_error,
            /// <summary>
            /// Not an error kind. Kept last so its value equals the number of entries before it
            /// (4), like ConnectionStatus.size.
            /// </summary>
            size_error
        }

        /// <summary>
        /// Источник ошибки
        /// </summary>
        public enum ExceptionSource
        {
            /// <summary>
            /// Общие вспомогательные функции
            /// </summary>
            CommonFunctions,

            /// <summary>
            /// Канальный уровень
            /// </summary>
            CommunicationChannel,

            /// <summary>
            /// Протокол обмена
            /// </summary>
            ModbusProtocol,

            /// <summary>
            /// Главный менеджер
            /// </summary>
            MainManager
        }
        #endregion
    }
}
