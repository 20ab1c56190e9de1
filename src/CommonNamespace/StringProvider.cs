using System;
using System.Windows;
using GalvoVio;


namespace CommonNamespace
{
	/// <summary>
	/// Each public member holds a lookup key, and GetString turns a key into localized text. The
	/// lookup uses the string value, not the member name, so renaming a member changes nothing at
	/// run time, while changing a value means the resource entry must change with it. Const values
	/// are copied into every place that uses them at compile time, so code that references a
	/// changed constant must be rebuilt to see the new key. The class has no access modifier, which
	/// makes it internal to its assembly. Declaration order and the section comments have no effect
	/// on lookups, so a new key can go in any section. Two members given the same value would share
	/// one translated text.
	/// </summary>
	class StringProvider
    {
		// Строки класса StringProvider, используемые при запуске, когда локализация ещё не выбрана

		public const string MainMenuLanguage = "MainMenuLanguage";

        // Информация о программе
		public const string AppName = "AppNameUserT";
		public const string AppDescr = "AppDescrRegular";
		public const string AppVersion = "AppVersionRegular";
		public const string AppCompany = "AppCompany";
		public const string AppCopyright = "AppCopyright";

        // Информация о утилите обновления прошивки
		public const string AppNameFirmwareUpdate = "AppNameFirmwareUpdate";
		/// <summary>
		/// The firmware update utility has its own name, description and version keys, separate
		/// from AppName, AppDescr and AppVersion.
		/// </summary>
		public const string AppFirmwareUpdateDescr = "AppFirmwareUpdateDescr";
		public const string AppFirmwareUpdateVersion = "AppFirmwareUpdateVersion";

		// Различные сообщения
		public const string About = "About";
		public const string GraphDrawing = "GraphDrawing";
		public const string GraphProperties = "GraphProperties";

		/// <summary>
		/// OperationCompleted and OperationFailed are general results. They are distinct from
		/// fSuccess and fFail and from Status_Success and Status_Failure, so each group can be
		/// worded differently.
		/// </summary>
		public const string OperationCompleted	= "OperationCompleted";
		public const string OperationFailed		= "OperationFailed";		// Выполнение последнего действия завершилось неудачей
		/// <summary>
		/// The two unknown type messages, one for the connection type and one for the protocol
		/// type.
		/// </summary>
		public const string UnknownConnectionType = "UnknownConnectionType";
		public const string UnknownProtocolType = "UnknownProtocolType";
		public const string ExitApplication		= "ExitApplication";		// Завершить работу приложения?

		// Бинарные сообщения об ошибках
		public const string ModbusException_UnknownException				= "ModbusException_UnknownException";				// Нераспознанная ошибка
		public const string ModbusException_NoError							= "ModbusException_NoError";						// Исключения нет
		public const string ModbusException_IllegalFunction					= "ModbusException_IllegalFunction";				// Недействительная функция
		public const string ModbusException_IllegalDataAddress				= "ModbusException_IllegalDataAddress";				// Недействительный адрес данных
		public const string ModbusException_IllegalDataValue				= "ModbusException_IllegalDataValue";				// Недействительное значение регистра
		public const string ModbusException_SlaveDeviceFailure				= "ModbusException_SlaveDeviceFailure";				// В ведомом устройстве произошла ошибка
		public const string ModbusException_Acknowledge						= "ModbusException_Acknowledge";					// Квитируется
		public const string ModbusException_SlaveDeviceBusy					= "ModbusException_SlaveDeviceBusy";				// Ведомое устройство занято
		/// <summary>
		/// In the Modbus numbering these names follow, this place is code 7, between
		/// SlaveDeviceBusy (6) and MemoryParityError (8). The key keeps that place although its
		/// name carries no meaning.
		/// </summary>
		public const string ModbusException_Empty1							= "ModbusException_Empty1";
		public const string ModbusException_MemoryParityError				= "ModbusException_MemoryParityError";				// Ошибка четности памяти
		/// <summary>
		/// In the same numbering this place is code 9, between MemoryParityError (8) and
		/// GatewayPathAnavalible (10). Like Empty1, it keeps the position.
		/// </summary>
		public const string ModbusException_Empty2							= "ModbusException_Empty2";
		/// <summary>
		/// The value is matched character for character, so the exact letters of "Anavalible" and
		/// "Responde" are part of the key. Editing the wording here without editing the resource
		/// entries makes the lookup miss.
		/// </summary>
		public const string ModbusException_GatewayPathAnavalible			= "ModbusException_GatewayPathAnavalible";			// Путь шлюза недоступен
		public const string ModbusException_GatewayTargetDeviceFailureToResponde = "ModbusException_GatewayTargetDeviceFailureToResponde";// Устройство получателя шлюза не отвечает

		// Логические ошибки при передачи данных по протоколу Modbus 
		public const string ModbusLogicError_UnknownFunction					= "ModbusLogicError_UnknownFunction";				// Неизвестная функция
		public const string ModbusLogicError_UnknownFunctionInReply			= "ModbusLogicError_UnknownFunctionInReply";		// Неизвестная функция в ответе
		public const string ModbusLogicError_WrongReplyFormat					= "ModbusLogicError_WrongReplyFormat";				// Неправильный формат ответа
		public const string ModbusLogicError_WrongNumberOfBytesReceived		= "ModbusLogicError_WrongNumberOfBytesReceived";	// Принято неправильное количество байт
		public const string ModbusLogicError_RS485OutOfOrder					= "ModbusLogicError_RS485OutOfOrder";				// RS485 контроллер не работает

		// Заголовки стандартных сообщений-бэкграундов
		public const string MessageBoxes_Exception				= "MessageBoxes_Exception";				// Возникла непредвиденная ситуация
		public const string MessageBoxes_Information			= "MessageBoxes_Information";			// Информация
		public const string MessageBoxes_Confirmation			= "MessageBoxes_Confirmation";			// Подтверждение
		public const string MessageBoxes_Error					= "MessageBoxes_Error";					// Ошибка

		// Надписи на кнопках
		public const string Commands_Connect				= "Commands_Connect";				// Подключить
		public const string Commands_Disconnect				= "Commands_Disconnect";			// Отключиться
		public const string Commands_DiagnosticsSetup		= "Commands_DiagnosticsSetup";		// Настройка системной диагностики
		public const string Commands_UserPasswordSetup		= "Commands_UserPasswordSetup";		// Установка пароля пользователя
        /// <summary>
        /// This key is "Commands_ResetAccesLevel", while the menu key below is
        /// "MenuItemActions_ResetAccessLevel". They are two separate entries, each matched letter
        /// for letter, so translating one does not change the other.
        /// </summary>
        public const string Commands_ResetAccesLevel        = "Commands_ResetAccesLevel";       // Сброс уровня доступа к значениям

		// Сообщения, возникающие при работе с COM-портом
        public const string SerialPortDoesntExist = "SerialPortDoesntExist"; // Указанный COM-порт не найден
        public const string UnableToOpenSerialPort = "UnableToOpenSerialPort"; // Не удается открыть указанный COM-порт

        // Позиции главного меню
		public const string MenuItemData					= "MenuItemData";					// Данные
		public const string MenuItemData_Clear				= "MenuItemData_Clear";				// Очистить
		public const string MenuItemData_SaveAs				= "MenuItemData_SaveAs";			// Сохранить как...

		public const string MenuItemFile					= "MenuItemFile";					// Файл
		public const string MenuItemFile_Exit				= "MenuItemFile_Exit";				// Выход

		/// <summary>
		/// View and its subitems Monitor and MonitorTitle: the menu text and the window title of
		/// the graph use separate keys.
		/// </summary>
		public const string MenuItemView					= "MenuItemView";					// Вид
		public const string MenuItemView_Monitor			= "MenuItemView_Monitor";			// График
		public const string MenuItemView_MonitorTitle		= "MenuItemView_MonitorTitle";		// График, заголовок

		public const string MenuItemActions					= "MenuItemActions";				// Команды
		public const string MenuItemActions_Connect			= "MenuItemActions_Connect";		// Соединить
		public const string MenuItemActions_DiagnosticsSetup= "MenuItemActions_DiagnosticsSetup";	// Настройка системной диагностики
		public const string MenuItemActions_ResetAccessLevel= "MenuItemActions_ResetAccessLevel";	// Сброс уровня доступа к значениям на заводской
		public const string MenuItemActions_NewUserPassword	= "MenuItemActions_NewUserPassword";// Установить пароль пользователя
        public const string MenuItemActions_RestoreInitialBattery = "MenuItemActions_RestoreInitialBattery";    // Установить начальную ёмкость аккумуляторных батарей

		public const string MenuItemGraphics				= "MenuItemGraphics";				// Графика
		public const string MenuItemGraphics_ParametersGraph	= "MenuItemGraphics_ParametersGraph";	// Параметры графика
		public const string MenuItemGraphics_ResetGraph			= "MenuItemGraphics_ResetGraph";		// Сбросить данные графика

		public const string MenuItemSettings					= "MenuItemSettings";				// Настройки
		public const string MenuItemSettings_Parameters			= "MenuItemSettings_Parameters";	// Настройки приложения
		public const string MenuItemSettings_ConnectionList		= "MenuItemSettings_ConnectionList";// Список соединений
		public const string MenuItemSettings_LoggerList			= "MenuItemSettings_LoggerList";	// Список регистраторов
		

		/// <summary>
		/// The PiterflowData menu key and its two subitems are separate from GroupWrite_ database
		/// keys.
		/// </summary>
		public const string MenuItemPiterflowData			= "MenuItemPiterflowData";			// В расходомер	
		public const string MenuItemPiterflowData_Save		= "MenuItemPiterflowData_Save";		// Сохранить в базу данных
		public const string MenuItemPiterflowData_OpenAndWrite = "MenuItemPiterflowData_OpenAndWrite"; // Считать из базы данных и записать в расходомер

		public const string MenuItemHelp					= "MenuItemHelp";			// Помощь
		public const string MenuItemHelp_About				= "MenuItemHelp_About";		// О программе
		public const string MenuItemHelp_QuickStart			= "MenuItemHelp_QuickStart";// Краткое руководство
		public const string MenuItemHelp_Content			= "MenuItemHelp_Content";	// Содержание

		// Сообщения, возникающие при работе с каналом связи
		public const string CommunicationChannel_Stop		= "CommunicationChannel_Stop";		// Фаза связи завершена
		/// <summary>
		/// The described texts stop mid-phrase, so this key's text is not a complete sentence when
		/// shown alone.
		/// </summary>
		public const string CommunicationChannel_OpenAttempt = "CommunicationChannel_OpenAttempt";// Попытка открытия соединения с
		public const string CommunicationChannel_SetDTR		= "CommunicationChannel_SetDTR";	// Недопустимоa величина аргумента SetDTR
		public const string CommunicationChannel_SetRTS		= "CommunicationChannel_SetRTS";	// Недопустимоa величина аргумента SetRTS
		public const string CommunicationChannel_Opened		= "CommunicationChannel_Opened";	// Связь с TReader 8 установлена
		public const string CommunicationChannel_Disconnect	= "CommunicationChannel_Disconnect";// Запрос на выход из режима связи с прибором
		public const string CommunicationChannel_Closed		= "CommunicationChannel_Closed";	// Связь с TReader 8 отключена

		// Тексты сообщений выполнения статусов
		public const string fSuccess		= "fSuccess";		// Операция завершена успешно
		public const string fFail			= "fFail";			// Ошибка выполнения операции
		public const string fTimeout		= "fTimeout";		// Время ожидания выполнения операции истекло
		public const string fInterrupt		= "fInterrupt";		// Операция была прервана
		public const string fUnexpectedState = "fUnexpectedState";	// Неизвестный код состояния COM-порта
		public const string fUnexpectedLength= "fUnexpectedLength";// Длина принятого сообщения не соответствует истинной
		public const string fOperationTimeElapsed="fOperationTimeElapsed";	// Время текущей выполняемой операции закончилось
		public const string fEchoReceived	= "fEchoReceived";	// Получено эхо-сообщение
		/// <summary>
		/// fWaiting4Data has no description comment, but it is a key like the rest of the group and
		/// resolves through the same lookup.
		/// </summary>
		public const string fWaiting4Data	= "fWaiting4Data";

		// Запросы 
		public const string Queries_GetVersion = "Queries_GetVersion";			// Запрос версии прошивки
		public const string Queries_GetAllParams		= "Queries_GetAllParams";		// Запрос всех (редактируемых и нередактируемых) параметров расходомера
		public const string Queries_GetMutableParams	= "Queries_GetMutableParams";	// Запрос редактируемых параметров расходомера
        public const string Queries_GetDebugParams      = "Queries_GetDebugParams";     // Запрос за параметрами ремональной прошивки
		public const string Queries_GetHartId			= "Queries_GetHartId";			// Запрос id ведомого HART-устройства
		public const string Queries_GetModbusOverHartFunction = "Queries_GetModbusOverHartFunction";		// Вызов функции протокола Modbus через HART-интерфейс
		public const string Queries_GetHartUniqueId		= "Queries_GetHartUniqueId";	// Запрос уникального идентификатора HART-устройства
		/// <summary>
		/// The three dynamic range keys for HART (GetQ3fromHART, SetDynamicRangeHART,
		/// GetDynamicRangeHART) are separate entries, each for one direction of the operation.
		/// </summary>
		public const string Queries_GetQ3fromHART		= "Queries_GetQ3fromHART";		// Запрос Qmin, Qmax и диапазона C/C по HART
		public const string Queries_SetDynamicRangeHART	= "Queries_SetDynamicRangeHART";// Запись запроса на установку диапазона Qmin, Qmax и C/C по HART
		public const string Queries_GetDynamicRangeHART	= "Queries_GetDynamicRangeHART";// Запись запроса на вычитывание диапазона Qmin, Qmax и C/C по HART
		// Сообщения, выводимые в строке состояния при изменении состояния связи с прибором
		public const string ConnectionStatus_DisconnectedFrom= "ConnectionStatus_DisconnectedFrom";	// Отключено от
		public const string ConnectionStatus_Disconnected	= "ConnectionStatus_Disconnected";	// Отключено
		public const string ConnectionStatus_Connected		= "ConnectionStatus_Connected";	// Подключено
		public const string ConnectionStatus_ConnectedTo	= "ConnectionStatus_ConnectedTo";	// Подключено к
		public const string ConnectionStatus_Paired			= "ConnectionStatus_Paired";		// Узнано
		public const string ConnectionStatus_PairedWith		= "ConnectionStatus_PairedWith";	// Узнано с

		// Описание назначения группы элементов окна Status
		public const string Status_Conection			= "Status_Conection";	// Соединение
		public const string Status_Success				= "Status_Success";		// Успешно
		public const string Status_Failure				= "Status_Failure";		// Неудача
		public const string Status_WriteExecute			= "Status_WriteExecute";		// Выполнена операция записи
		/// <summary>
		/// Status_WriteExecuteLeft is a separate key from Status_WriteExecute. Its short text is
		/// not a complete message on its own.
		/// </summary>
		public const string Status_WriteExecuteLeft		= "Status_WriteExecuteLeft";	// не

		// Сообщения в окне ModbusInformation
		public const string ModbusInformation_ReadRegistersFromAddr	= "ModbusInformation_ReadRegistersFromAddr"; // Чтение регистров с адреса
		public const string ModbusInformation_WriteRegistersFromAddr= "ModbusInformation_WriteRegistersFromAddr";// Запись регистров с адреса
		public const string ModbusInformation_RegistersAmount		= "ModbusInformation_RegistersAmount";		// Количество регистров	

		// Сообщения, возникающие при чтении и записи параметров
		public const string Messages_ReadParam			= "Messages_ReadParam";			// Прочитать параметры?
		public const string Messages_WriteParam			= "Messages_WriteParam";		// Записать параметры?
		public const string Messages_StartWriteParam	= "Messages_StartWriteParam";	// Запись параметров на прибор
		public const string Messages_EndWriteParam		= "Messages_EndWriteParam";		// Запись параметров успешно завершена
		public const string Messages_InsufficientAccess	= "Messages_InsufficientAccess"; // Недостаточный уровень доступа
		public const string Messages_ValueEquals		= "Messages_ValueEquals";		// Новое значение параметра равно старому
		public const string Messages_HardwareProtectMustBeRemoved="Messages_HardwareProtectMustBeRemoved"; // Аппаратная защита от записи на прибор должна быть отключена
		/// <summary>
		/// This key's described text ends with "Address = ". Whatever follows it is not part of the
		/// resource text.
		/// </summary>
		public const string Messages_ForTheParameterWithAddress="Messages_ForTheParameterWithAddress"; // Для параметра Address = 
		public const string Messages_ElectronicKeyNotFound	= "Messages_ElectronicKeyNotFound";	// Ключ электронной защиты не найден!
		public const string Messages_ElectronicKeyUsageFail	= "Messages_ElectronicKeyUsageFail"; // Ошибка обеспечения электронной защиты!
		public const string Messages_InvalidPassword		= "Messages_InvalidPassword";		// Неверный пользовательский пароль

		// Сообщения USB-ключа доступа к параметрам прибора
		public const string UsbAccessKey_NotFound			= "UsbAccessKey_NotFound";			// Ключ доступа к параметрам прибора не найден
		public const string UsbAccessKey_FailToOpenUSBConnection="UsbAccessKey_FailToOpenUSBConnection";	// Не удается открыть USB-соединение
		public const string UsbAccessKey_FailToWrite		= "UsbAccessKey_FailToWrite";	// Ошибка записи ключа. Операция будет прервана
		public const string UsbAccessKey_FoundSuccessfully	= "UsbAccessKey_FoundSuccessfully";	// Ключ успешно найден
		public const string UsbAccessKey_ReadInterrupted	= "UsbAccessKey_ReadInterrupted";	// Чтение ключа приостановлено
		public const string UsbAccessKey_ReadTimeout		= "UsbAccessKey_ReadTimeout";	// Истекло время ожидания ввода ключа
		public const string UsbAccessKey_ReadError			= "UsbAccessKey_ReadError";		// Ошибка чтения ключа

		// Заголовки различных устаревших окон
		public const string EnterValue					= "EnterValue";						// Введите значение
		public const string EnterPassword				= "EnterPassword";					// Введите пароль

		// Различные надписи при работе с окнами XxxxView
		public const string UserPassword				= "UserPassword";					// Пользовательский пароль
		public const string ConfirmUserPassword			= "ConfirmUserPassword";			// Подтвердите пользовательский пароль
		public const string CurrentPassword				= "CurrentPassword";				// Текущий пароль
		public const string NewPassword					= "NewPassword";					// Новый пароль
		public const string DiagnosticsSetup			= "DiagnosticsSetup";				// Настройка системной диагностики
		public const string LocalComputerTime			= "LocalComputerTime";				// Локальное время ПК

		// Настройки приложения ApplicationSettings
		public const string AppSettings_Parameters		= "AppSettings_Parameters";		// Настройки приложения
		public const string AppSettings_Common			= "AppSettings_Common";			// Общие
		public const string AppSettings_Connection		= "AppSettings_Connection";		// Соединение
		public const string AppSettings_Connection_Type			= "AppSettings_Connection_Type";			// Тип подключения
		public const string AppSettings_Connection_CommPort		= "AppSettings_Connection_CommPort";		// COM-порт
		public const string AppSettings_Connection_BaudRate		= "AppSettings_Connection_BaudRate";		// Скорость передачи, бит/с
		public const string AppSettings_Connection_IPAddr		= "AppSettings_Connection_IPAddr";			// IP адрес ESP
		public const string AppSettings_Connection_IPPort		= "AppSettings_Connection_IPPort";			// IP порт ESP
		public const string AppSettings_Connection_Phone		= "AppSettings_Connection_Phone";			// Номер телефона абонента
		public const string AppSettings_Connection_Protocol		= "AppSettings_Connection_Protocol";		// Протокол
		public const string AppSettings_Connection_ReadoutPeriod= "AppSettings_Connection_ReadoutPeriod";	// Период опроса, мсек.
		public const string AppSettings_Connection_HartAddress  = "AppSettings_Connection_HartAddress";	// Адрес ведомого HART-устройства
		/// <summary>
		/// The three connection type keys here (Direct, IpNet, Modem) are separate from the
		/// ConnectionListTab_ keys (Direct, Modem, IPNetwork). The settings page and the connection
		/// list tabs can be worded independently.
		/// </summary>
		public const string AppSettings_Connection_Type_Direct	= "AppSettings_Connection_Type_Direct";	// RS-232
		public const string AppSettings_Connection_Type_IpNet = "AppSettings_Connection_Type_IpNet";	// Сеть Ethernet
		public const string AppSettings_Connection_Type_Modem	= "AppSettings_Connection_Type_Modem";		// Модем
		public const string AppSettings_ParameterNotChosen		= "AppSettings_ParameterNotChosen";			// Параметр не выбран
		public const string AppSettings_Parameter				= "AppSettings_Parameter";					// Параметр
		public const string AppSettings_ShouldBeEqual			= "AppSettings_ShouldBeEqual";				// Должен быть равен
		public const string AppSettings_ShouldNotBeEqual		= "AppSettings_ShouldNotBeEqual";			// Не должен быть равен
		public const string AppSettings_Graph					= "AppSettings_Graph";						// График
		public const string AppSettings_Graph_MinHistoryDepth	= "AppSettings_Graph_MinHistoryDepth";		// Минимальная глубина истории, мин. 
		public const string AppSettings_Graph_PointsOnGraph		= "AppSettings_Graph_PointsOnGraph";		// Кол-во материалов на графике
		public const string AppSettings_Graph_Drawing			= "AppSettings_Graph_Drawing";				// Построение
		public const string AppSettings_Graph_LeftSubband		= "AppSettings_Graph_LeftSubband";			// Левая граница диапазона по оси Y
		public const string AppSettings_Graph_RightSubband		= "AppSettings_Graph_RightSubband";			// Правая граница диапазона по оси Y
		public const string AppSettings_EtalonFlow						= "AppSettings_EtalonFlow";							// Эталонный расход
		public const string AppSettings_EtalonFlow_Readout				= "AppSettings_EtalonFlow_Readout";					// Снятие показаний эталонного расхода
		/// <summary>
		/// The reading labels for the four reference flows are numbered 1 to 4. They are separate
		/// from the graph data source keys of the same numbers.
		/// </summary>
		public const string AppSettings_EtalonFlow_Etalon1				= "AppSettings_EtalonFlow_Etalon1";					// Показание 1-го эталонного расхода, л/ч
		public const string AppSettings_EtalonFlow_Etalon2				= "AppSettings_EtalonFlow_Etalon2";					// Показание 2-го эталонного расхода, л/ч
		public const string AppSettings_EtalonFlow_Etalon3				= "AppSettings_EtalonFlow_Etalon3";					// Показание 3-го эталонного расхода, л/ч
		public const string AppSettings_EtalonFlow_Etalon4				= "AppSettings_EtalonFlow_Etalon4";					// Показание 4-го эталонного расхода, л/ч
		/// <summary>
		/// The three frequency meter keys here share the prefix
		/// "AppSettings_EtalonFlow_Freuencymeter". The letters are part of each key, and the
		/// Frequencymeter_ section further down uses a different prefix for its own keys.
		/// </summary>
		public const string AppSettings_EtalonFlow_FreuencymeterIp		= "AppSettings_EtalonFlow_FreuencymeterIp";			// IP-адрес частотомера
		public const string AppSettings_EtalonFlow_FreuencymeterKWeight	= "AppSettings_EtalonFlow_FreuencymeterKWeight";	// Вес импульса частотомера		
        public const string AppSettings_EtalonFlow_FreuencymeterChannelNo = "AppSettings_EtalonFlow_FreuencymeterChannelNo"; // Номер канала частотомера для подсчета импульсов
		public const string AppSettings_EtalonFlow_EtalonCalculation	= "AppSettings_EtalonFlow_EtalonCalculation";	// Расчет эталонного расхода
		public const string AppSettings_EtalonFlow_CalculationMaxError	= "AppSettings_EtalonFlow_CalculationMaxError";	// Максимальная ошибка расчёта, %
		public const string AppSettings_EtalonFlow_CalculationMaxPoints	= "AppSettings_EtalonFlow_CalculationMaxPoints";// Максимальное кол-во точек при расчете
		public const string AppSettings_EtalonFlow_ConstantUsage = "AppSettings_EtalonFlow_ConstantUsage"; // Использование константы для расчета по минимальному/максимальному расходу
		public const string AppSettings_EtalonFlow_UseConstantLowPoint	= "AppSettings_EtalonFlow_UseConstantLowPoint";	// Использовать константу для низкого расхода
		public const string AppSettings_EtalonFlow_UseConstantHighPoint	= "AppSettings_EtalonFlow_UseConstantHighPoint";// Использовать константу для высокого расхода
		public const string AppSettings_EtalonFlow_Ask4ConstEveryTime = "AppSettings_EtalonFlow_Ask4ConstEveryTime"; // Запрашивать константу при каждом расчете
		public const string AppSettings_EtalonFlow_Ask4ConstEveryTime_Low = "AppSettings_EtalonFlow_Ask4ConstEveryTime_Low"; // ... при расчете по минимальному расходу
		public const string AppSettings_EtalonFlow_Ask4ConstEveryTime_High = "AppSettings_EtalonFlow_Ask4ConstEveryTime_High"; // ... при расчете по максимальному расходу
		/// <summary>
		/// The calibration settings labels, separate from the CalibrationProcess_ result messages.
		/// </summary>
		public const string AppSettings_Calibration						= "AppSettings_Calibration";							// Калибровка
		public const string AppSettings_Calibration_AverageSamplesCount	= "AppSettings_Calibration_AverageSamplesCount";		// Количество проб для усреднения, шт.
		public const string AppSettings_Calibration_UseConstant			= "AppSettings_Calibration_UseConstant";				// Использовать введенную константу
		public const string AppSettings_Calibration_UseFrequencymeter	= "AppSettings_Calibration_UseFrequencymeter";			// Использовать частотомер для сбора данных эталонного расхода
		public const string AppSettings_Calibration_EtalonFlow			= "AppSettings_Calibration_EtalonFlow";					// Эталонный расход, л/ч
		public const string AppSettings_Calibration_ConstantsEtalonDischarge = "AppSettings_Calibration_ConstantsEtalonDischarge"; // Введенная постоянная для эталонного расхода, л
		public const string AppSettings_Calibration_Average				= "AppSettings_Calibration_Average";					// Среднее
		public const string AppSettings_Calibration_ConstantsAdcCodes	= "AppSettings_Calibration_ConstantsAdcCodes";			// Коды с АЦП введеной постоянной
		public const string AppSettings_Calibration_ThresholdZero		= "AppSettings_Calibration_ThresholdZero";				// Порог перехода в ноль, %
		public const string AppSettings_Calibration_ThresholdBottom		= "AppSettings_Calibration_ThresholdBottom";			// Порог для расчета по минимальному расходу, %
		public const string AppSettings_Calibration_ThresholdTop		= "AppSettings_Calibration_ThresholdTop";				// Порог для расчета по максимальному расходу, %
		/// <summary>
		/// The manufacturer settings keys. T3CommPort is a label and holds no port name.
		/// </summary>
		public const string AppSettings_Manufacturer					= "AppSettings_Manufacturer";							// Производитель
		public const string AppSettings_Manufacturer_T3CommPort			= "AppSettings_Manufacturer_T3CommPort";				// COM-порт для связи по T3


		// Параметры Piterflow-прибора
		public const string PiterflowParameters_DeviceType		= "PiterflowParameters_DeviceType";		// Тип расходомера
		public const string PiterflowParameters_SoftwareVersion	= "PiterflowParameters_SoftwareVersion";// Версия прошивки
		public const string PiterflowParameters_SoftwareVersionBoardMeter = "PiterflowParameters_SoftwareVersionBoardMeter"; // Версия прошивки платы измерений
		/// <summary>
		/// The software version has three keys: one general, one for the measurement board
		/// (BoardMeter) and one for the computing board (BoardBrain).
		/// </summary>
		public const string PiterflowParameters_SoftwareVersionBoardBrain = "PiterflowParameters_SoftwareVersionBoardBrain"; // Версия прошивки платы вычислений
		public const string PiterflowParameters_HardwareVersion	= "PiterflowParameters_HardwareVersion";// Версия аппаратного исполнения
		public const string PiterflowParameters_SoftwareCRC		= "PiterflowParameters_SoftwareCRC";	// Контрольная сумма прошивки
		/// <summary>
		/// This key labels a version number stored as one integer. The key carries no number
		/// itself.
		/// </summary>
		public const string PiterflowParameters_SoftwareVersionInt= "PiterflowParameters_SoftwareVersionInt";	// Версия прошивки как одно число, получается при конкатенации старшей и младшей частей прошивки
		public const string PiterflowParameters_StatusRegister	= "PiterflowParameters_StatusRegister";	// Регистр состояния прибора
		public const string PiterflowParameters_ACoef			= "PiterflowParameters_ACoef";			// А-коэффициент
		public const string PiterflowParameters_BCoef			= "PiterflowParameters_BCoef";			// B-коэффициент
		public const string PiterflowParameters_SoftwareVersionNonMetrologic = "PiterflowParameters_SoftwareVersionNonMetrologic";// Версия неметрологической части прошивки
		public const string PiterflowParameters_VersionTextInfo	= "PiterflowParameters_VersionTextInfo";	// Текстовая информация из модуля Version
		public const string PiterflowParameters_CharsAfterDotA	= "PiterflowParameters_CharsAfterDotA";	// Кол-во символов после точки в A-коэффициенте
		public const string PiterflowParameters_CharsAfterDotB	= "PiterflowParameters_CharsAfterDotB";	// Кол-во символов после точки в B-коэффициенте
		public const string PiterflowParameters_CharsAfterDotI	= "PiterflowParameters_CharsAfterDotI";	// Первые две цифры серийного номера
		public const string PiterflowParameters_HardwareStatus	= "PiterflowParameters_HardwareStatus";	// Состояние выходов
		/// <summary>
		/// NamurMaskedValue is a different key from DiagnosticsNamurMasked and
		/// DiagnosticsNamurNonMasked further down.
		/// </summary>
		public const string PiterflowParameters_NamurMaskedValue= "PiterflowParameters_NamurMaskedValue";// Значение маски НАМУР
		public const string PiterflowParameters_Discharge		= "PiterflowParameters_Discharge";		// Мгновенный расход
		public const string PiterflowParameters_ErrorCodeOld	= "PiterflowParameters_ErrorCodeOld";	// Код ошибки без маски
		public const string PiterflowParameters_IntergalPlus	= "PiterflowParameters_IntergalPlus";	// Значение интеграла расхода в положительном направлении
		public const string PiterflowParameters_IntergalMinus	= "PiterflowParameters_IntergalMinus";	// Значение интеграла расхода в отрицательном направлении
		public const string PiterflowParameters_Summator1		= "PiterflowParameters_Summator1";		// Значение суммарного объёма в положительном направлении
		public const string PiterflowParameters_Summator2		= "PiterflowParameters_Summator2";		// Значение суммарного объёма в отрицательном направлении
		public const string PiterflowParameters_Summator3		= "PiterflowParameters_Summator3";		// Значение суммарного объёма в системном направлении
		public const string PiterflowParameters_SetSummator3	= "PiterflowParameters_SetSummator3";	// Узел для установки суммарного объёма в системном напрпавлении
		public const string PiterflowParameters_NarabotkaTime	= "PiterflowParameters_NarabotkaTime";	// Наработка
		public const string PiterflowParameters_AdcCode			= "PiterflowParameters_AdcCode";		// Код с АЦП
		public const string PiterflowParameters_NarabotkaTimeError = "PiterflowParameters_NarabotkaTimeError";// Таймаут при чтении наработки
		public const string PiterflowParameters_WaterResist		= "PiterflowParameters_WaterResist";	// Сопроитвление водной среды
		public const string PiterflowParameters_WaterResist1	= "PiterflowParameters_WaterResist1";	// Версия 1. Сопроитвление водной среды
		public const string PiterflowParameters_WaterResist2	= "PiterflowParameters_WaterResist2";	// Версия 2. Сопроитвление водной среды
		public const string PiterflowParameters_AdcCodeNotFiltered = "PiterflowParameters_AdcCodeNotFiltered";	// Код с АЦП до фильтрации
		public const string PiterflowParameters_CoilInductivity	= "PiterflowParameters_CoilInductivity";// Индуктивность катушки
		public const string PiterflowParameters_CoilCurrent		= "PiterflowParameters_CoilCurrent";	// Ток в катушке
		public const string PiterflowParameters_CoilResistance	= "PiterflowParameters_CoilResistance";	// Сопротивление катушки
		public const string PiterflowParameters_PowerVoltage	= "PiterflowParameters_PowerVoltage";	// Напряжение питания
		public const string PiterflowParameters_CoilTemperature	= "PiterflowParameters_CoilTemperature";// Температура катушки
		public const string PiterflowParameters_MassFlow		= "PiterflowParameters_MassFlow";		// Расход массовый
		public const string PiterflowParameters_Velocity		= "PiterflowParameters_Velocity";		// Скорость
		public const string PiterflowParameters_CoilCurrentDuringCalibr = "PiterflowParameters_CoilCurrentDuringCalibr";// Узел проверки индуктивности катушки во время калибровки прибора
		public const string PiterflowParameters_AccessLevel		= "PiterflowParameters_AccessLevel";	// Уровень доступа
		public const string PiterflowParameters_AuthorizationArray= "PiterflowParameters_AuthorizationArray";	// Массив авторизации
		public const string PiterflowParameters_UserPassword	= "PiterflowParameters_UserPassword";	// Пользовательский пароль
		public const string PiterflowParameters_ConfirmUserPassword = "PiterflowParameters_ConfirmUserPassword";// Подтверждение пользовательского пароля
		/// <summary>
		/// Q1 and U1, Q2 and U2 form two pairs of flow and voltage labels, each name a separate
		/// key.
		/// </summary>
		public const string PiterflowParameters_Q1				= "PiterflowParameters_Q1";				// Расход Q1
		public const string PiterflowParameters_U1				= "PiterflowParameters_U1";				// Напряжение U1
		public const string PiterflowParameters_Q2				= "PiterflowParameters_Q2";				// Расход Q2
		public const string PiterflowParameters_U2				= "PiterflowParameters_U2";				// Напряжение U2
		public const string PiterflowParameters_Zero			= "PiterflowParameters_Zero";			// Ноль расходомера
		/// <summary>
		/// The ranges in the two RTC correction comments describe the parameter values, not the
		/// keys. The keys carry no range.
		/// </summary>
		public const string PiterflowParameters_RTCCorrectionLimit	= "PiterflowParameters_RTCCorrectionLimit";		// Ограничительное число -127..128
		public const string PiterflowParameters_RTCCorrectionValue	= "PiterflowParameters_RTCCorrectionValue";		// Число, применяемое при корректировке хода часов -3906..3969
		public const string PiterflowParameters_ComparatorF1	= "PiterflowParameters_ComparatorF1";	// Порог срабатывания компаратора для появления ошибки №1
		public const string PiterflowParameters_ComparatorF2	= "PiterflowParameters_ComparatorF2";	// Порог срабатывания компаратора для появления ошибки №2
		public const string PiterflowParameters_ComparatorF1T3	= "PiterflowParameters_ComparatorF1T3";	// Порог срабатывания компаратора для появления ошибки №1 в Т3
		public const string PiterflowParameters_NetAddress		= "PiterflowParameters_NetAddress";		// Сетевой адрес
		public const string PiterflowParameters_MeasuringPeriodBattery = "PiterflowParameters_MeasuringPeriodBattery";	// Период измерений при питании от батарей
		public const string PiterflowParameters_MeasuringPeriodExtPower = "PiterflowParameters_MeasuringPeriodExtPower";	// Период измерений от внешнего питания
		public const string PiterflowParameters_MagnitSensitivityThreshold = "PiterflowParameters_MagnitSensitivityThreshold";// Порог величины магнитной чувствительности
		/// <summary>
		/// F1Type, F2Type and F1TypeT3 label parameters whose values are the
		/// PiterflowDevice_OutputType_ texts declared further down.
		/// </summary>
		public const string PiterflowParameters_F1Type			= "PiterflowParameters_F1Type";			// Тип выхода F1
		public const string PiterflowParameters_F2Type			= "PiterflowParameters_F2Type";			// Тип выхода F2
		public const string PiterflowParameters_F1TypeT3		= "PiterflowParameters_F1TypeT3";		// Тип выхода F1 для T3
		public const string PiterflowParameters_ImpulseWeight	= "PiterflowParameters_ImpulseWeight";	// Вес импульса
		public const string PiterflowParameters_ImpulseWeightTemporary = "PiterflowParameters_ImpulseWeightTemporary";	// Вес импульса - «без сохранения в EEPROM»
		public const string PiterflowParameters_Test500HzStart	= "PiterflowParameters_Test500HzStart";	// Тестовая последовательность импульсов 500Гц 
		public const string PiterflowParameters_FrequencyTest	= "PiterflowParameters_FrequencyTest";	// Синхросигнал
		public const string PiterflowParameters_DU				= "PiterflowParameters_DU";				// DU
		public const string PiterflowParameters_Nakachka		= "PiterflowParameters_Nakachka";		// Накачка
		public const string PiterflowParameters_Class			= "PiterflowParameters_Class";			// Класс
		/// <summary>
		/// MaxFlowFloat, MaxFlowFloatT3 and MaxFlowInt are three separate labels for the maximum
		/// flow.
		/// </summary>
		public const string PiterflowParameters_MaxFlowFloat	= "PiterflowParameters_MaxFlowFloat";	// Максимальный расход, с плав. точкой
		public const string PiterflowParameters_MaxFlowFloatT3	= "PiterflowParameters_MaxFlowFloatT3";	// Максимальный расход, с плав. точкой для T3
		public const string PiterflowParameters_MaxFlowInt		= "PiterflowParameters_MaxFlowInt";		// Максимальный расход integer
		public const string PiterflowParameters_SerialNumber	= "PiterflowParameters_SerialNumber";	// Серийный номер
		public const string PiterflowParameters_CutoffThreshold	= "PiterflowParameters_CutoffThreshold";// Пороговое значение толщины отсечения
		public const string PiterflowParameters_CutoffThresholdMS	= "PiterflowParameters_CutoffThresholdMS";	// Пороговое значение толщины отсечения для метода счета	
		public const string PiterflowParameters_RTCBcd			= "PiterflowParameters_RTCBcd";			// Часы реального времени в формате BCD
		public const string PiterflowParameters_RTCBin			= "PiterflowParameters_RTCBin";			// Часы реального времени в binary формате
		public const string PiterflowParameters_MagnitZero		= "PiterflowParameters_MagnitZero";		// Кол-во импульсов при команде Ноль
		/// <summary>
		/// The filter keys come in pairs, with and without the T3 suffix, each resolved
		/// independently.
		/// </summary>
		public const string PiterflowParameters_FilterConst		= "PiterflowParameters_FilterConst";	// Постоянная цифрового фильтра
		public const string PiterflowParameters_FilterConstT3	= "PiterflowParameters_FilterConstT3";	// Постоянная цифрового фильтра для T3
		public const string PiterflowParameters_FilterRateLimit	= "PiterflowParameters_FilterRateLimit";// Ограничения скорости в цифровом фильтре
		public const string PiterflowParameters_FilterRateLimitT3= "PiterflowParameters_FilterRateLimitT3";// Ограничения скорости в цифровом фильтре для Т3
		public const string PiterflowParameters_FilterDeadTime	= "PiterflowParameters_FilterDeadTime";	// Разрешение процесса усреднения
		public const string PiterflowParameters_ADCImitation	= "PiterflowParameters_ADCImitation";	// Имитация значения АЦП для проверки энкодера на цифровую верность
		public const string PiterflowParameters_ImitationStatusRegister = "PiterflowParameters_ImitationStatusRegister"; // Имитация регистра состояния прибора
		public const string PiterflowParameters_DischargeImitation	= "PiterflowParameters_DischargeImitation"; // Мимикрия требуемого расхода
		public const string PiterflowParameters_NamurImitation		= "PiterflowParameters_NamurImitation";	// Имитация кода ошибки Namur
		public const string PiterflowParameters_MotherboardId		= "PiterflowParameters_MotherboardId";	// Идентификатор материнской платы
		public const string PiterflowParameters_DiagnosticFlags	= "PiterflowParameters_DiagnosticFlags";// Управление режимом вывода и подавление сообщений об ошибках
		public const string PiterflowParameters_ExtScreens		= "PiterflowParameters_ExtScreens";		// Управление дополнительными экранами
		public const string PiterflowParameters_DeviceModification	= "PiterflowParameters_DeviceModification";	// Обозначение исполнения расходомера
		/// <summary>
		/// The initial and current battery capacity labels and the command to copy one into the
		/// other are three separate keys.
		/// </summary>
		public const string PiterflowParameters_BatteryCapacityInitial	= "PiterflowParameters_BatteryCapacityInitial";	// Емкость аккумуляторной батареи начальная, Вт*ч
		public const string PiterflowParameters_BatteryCapacityCurrent	= "PiterflowParameters_BatteryCapacityCurrent";	// Емкость аккумуляторной батареи текущая, Вт*ч
		public const string PiterflowParameters_BatteryCapacitySetCmd	= "PiterflowParameters_BatteryCapacitySetCmd";	// Функция перезаписи текущей емкости аккумуляторной батареи текущей данной начальной
		public const string PiterflowParameters_NoDischargeThreshold= "PiterflowParameters_NoDischargeThreshold";	// Порог отсутствия расхода, л/ч
		public const string PiterflowParameters_BreakoutThreshold	= "PiterflowParameters_BreakoutThreshold";	// Порог разрыва ЧЭ (первой катушки), Гц
		public const string PiterflowParameters_LeakageThresholdMaxFlow	= "PiterflowParameters_LeakageThresholdMaxFlow";	// Пороговый расход утечки, л/ч
		public const string PiterflowParameters_LeakageThresholdTime	= "PiterflowParameters_LeakageThresholdTime";	// Порог времени обнаружения протечки, ч
		public const string PiterflowParameters_BatteryWarningLevel	= "PiterflowParameters_BatteryWarningLevel";// Порог факта близкого разряда батареи, В
		public const string PiterflowParameters_BatteryAlarmLevel	= "PiterflowParameters_BatteryAlarmLevel";	// Порог факта разряда батареи, В
		public const string PiterflowParameters_BatteryWarningLevelProc	= "PiterflowParameters_BatteryWarningLevelProc";// Порог (%) факта близкого разряда батареи
		public const string PiterflowParameters_ShortcircuitThreshold	= "PiterflowParameters_ShortcircuitThreshold";// Порог замыкания катушек, Гц
		public const string PiterflowParameters_DirtThreshold		= "PiterflowParameters_DirtThreshold";	// Порог появления загрязнения трубки, Гц
		public const string PiterflowParameters_NoWaterThreshold	= "PiterflowParameters_NoWaterThreshold";	// Порог пустой трубки, Гц
		public const string PiterflowParameters_ZeroValuesMagnit	= "PiterflowParameters_ZeroValuesMagnit";	// Ноль по магнитной чувствительности, имп/(мВ/м)
		public const string PiterflowParameters_DiagnosticsNamurNonMasked	= "PiterflowParameters_DiagnosticsNamurNonMasked";	// Состояние Namur без маски
		public const string PiterflowParameters_DiagnosticsNamurMasked		= "PiterflowParameters_DiagnosticsNamurMasked";		// Состояние Namur c маской
		public const string PiterflowParameters_DiagnosticsMaskOff			= "PiterflowParameters_DiagnosticsMaskOff";			// Отключена
		/// <summary>
		/// The mask keys Off, M, S, C and F label the diagnostic mask choices. They are separate
		/// from the Tooltip_M, Tooltip_S and Tooltip_C keys further down, which word the same masks
		/// as hints.
		/// </summary>
		public const string PiterflowParameters_DiagnosticsMaskM			= "PiterflowParameters_DiagnosticsMaskM";			// Маска М
		public const string PiterflowParameters_DiagnosticsMaskS			= "PiterflowParameters_DiagnosticsMaskS";			// Маска S
		public const string PiterflowParameters_DiagnosticsMaskC			= "PiterflowParameters_DiagnosticsMaskC";			// Маска С
		public const string PiterflowParameters_DiagnosticsMaskF			= "PiterflowParameters_DiagnosticsMaskF";			// Маска F
		public const string PiterflowParameters_DiagnosticsMaskOutputF1		= "PiterflowParameters_DiagnosticsMaskOutputF1";	// Управление выходом 1 при наличии кода ошибки
		public const string PiterflowParameters_DiagnosticsMaskOutputF2		= "PiterflowParameters_DiagnosticsMaskOutputF2";	// Управление выходом 2 при наличии кода ошибки
		public const string PiterflowParameters_InductorCurrent		= "PiterflowParameters_InductorCurrent";			// Ток индуктора
		public const string PiterflowParameters_Conductivity		= "PiterflowParameters_Conductivity";				// Проводимость
		public const string PiterflowParameters_InductorAndMeasurementTurnOff	= "PiterflowParameters_InductorAndMeasurementTurnOff";	// Отключение индуктора и измерения расхода
		public const string PiterflowParameters_ShortcircuitAdc		= "PiterflowParameters_ShortcircuitAdc";			// АЦП-код, соответствующий порогу замыкания катушек
		public const string PiterflowParameters_IntegrateFiltered	= "PiterflowParameters_IntegrateFiltered";			// Интегралы по дискретам быстрого алгоритма решения ОП
		public const string PiterflowParameters_IntegrateFilteredT3	= "PiterflowParameters_IntegrateFilteredT3";		// Интегралы по дискретам медленного алгоритма решения ОП
		public const string PiterflowParameters_ManufactureText	= "PiterflowParameters_ManufactureText";			// Варианты текста к дате производства
		public const string PiterflowParameters_ModelText		= "PiterflowParameters_ModelText";					// Варианты текста модели
		public const string PiterflowParameters_ArchiveType		= "PiterflowParameters_ArchiveType";				// Длина, тип и шаг записи в энергонезависимый журнал
		/// <summary>
		/// This key and GroupWrite_PROOption further down both refer to the PRO option but are
		/// separate entries.
		/// </summary>
		public const string PiterflowParameters_PROOption		= "PiterflowParameters_PROOption";					// Опция манипулирования расходом для дозатора Пьезпемо


		// Размещение групп параметров по положениям в окне конфигурации/просмотра
		public const string Windows_Common_Piterflow							= "Windows_Common_Piterflow";						// Piterflow-расходомер
		public const string Windows_Common_NoConnection							= "Windows_Common_NoConnection";					// Нет соединения
		public const string Windows_Categories_Common							= "Windows_Categories_Common";						// Вкладка "Общие"
		public const string Windows_Categories_CommonMeasurement				= "Windows_Categories_CommonMeasurement";			// Вкладка "Измерения"
		public const string Windows_Categories_CommonStatus						= "Windows_Categories_CommonStatus";				// Группа состояния на вкладке "Общие"
		public const string Windows_Categories_UserCfg							= "Windows_Categories_UserCfg";						// Вкладка "Настройки пользователя"
		public const string Windows_Categories_UserCfgAdvanced					= "Windows_Categories_UserCfgAdvanced";				// Группа "Дополнительно" на вкладке "Настройки пользователя"
		public const string Windows_Categories_ServiceCfg						= "Windows_Categories_ServiceCfg";					// Вкладка "Настройки сервиса"
        public const string Windows_Categories_ServiceCfgAdvanced               = "Windows_Categories_ServiceCfgAdvanced";          // Группа "Дополнительно" на вкладке "Настройки сервиса"
        public const string Windows_Categories_ServiceCfgCalibration            = "Windows_Categories_ServiceCfgCalibration";       // Группа "Калибровка" на вкладке "Настройки сервиса"
        /// <summary>
        /// The value holds "ServiceCfgTests"; renaming it requires the resource entry to be renamed
        /// too.
        /// </summary>
        public const string Windows_Categories_ServiceCfgTests                 = "Windows_Categories_ServiceCfgTests";             // Группа "Тесты" на вкладке "Настройки сервиса"
		public const string Windows_Categories_ParametersLeft					= "Windows_Categories_ParametersLeft";				// Левая колонка
		public const string Windows_Categories_GroupWrite						= "Windows_Categories_GroupWrite";					// Групповая запись
		public const string Windows_Categories_DebugParameters					= "Windows_Categories_DebugParameters";				// Параметры отладки
		public const string Windows_Categories_HARTCalibration					= "Windows_Categories_HARTCalibration";				// Калибровка HART
		public const string Windows_Categories_RS485Setup						= "Windows_Categories_RS485Setup";					// Настройка межприборного интерфейса RS485
		public const string Windows_Categories_HARTFirmwareUpdate				= "Windows_Categories_HARTFirmwareUpdate";			// Обновление ПО HART-модуля
		public const string Windows_Categories_CurrentOutput					= "Windows_Categories_CurrentOutput";				// Вывод пропорционального  токового сигнала 
		public const string Windows_Categories_RawData							= "Windows_Categories_RawData";						// Данные с расходомера
		public const string Windows_Categories_ExtraRawData						= "Windows_Categories_ExtraRawData";				// Расширенные данные с расходомера
		public const string Windows_Categories_Common_Parameters				= "Windows_Categories_Common_Parameters";			// Параметры
		public const string Windows_Categories_Common_Values					= "Windows_Categories_Common_Values";				// Значения
		
		// Типы приборов 'Пьезус', назначаемые им в процессе производства
		public const string PiterflowDeviceType_Family	= "PiterflowDeviceType_Family"; //Семейство "Пьезус"
		public const string PiterflowDeviceType_RS		= "PiterflowDeviceType_RS";		// Пьезус-RS
		public const string PiterflowDeviceType_K		= "PiterflowDeviceType_K";		// Пьезус-К
		public const string PiterflowDeviceType_SV		= "PiterflowDeviceType_SV";		// Пьезус-СВ
		public const string PiterflowDeviceType_M		= "PiterflowDeviceType_M";		// Пьезус-М
		public const string PiterflowDeviceType_T1		= "PiterflowDeviceType_T1";		// Пьезус-T1
		public const string PiterflowDeviceType_T3		= "PiterflowDeviceType_T3";		// Пьезус-T3

		// Уровни доступа к приборам 'Пьезус'
		public const string PiterflowDevice_AccessLevel_None	= "PiterflowDevice_AccessLevel_None";	// Доступ к параметрам прибора не разрешен
		public const string PiterflowDevice_AccessLevel_Pass	= "PiterflowDevice_AccessLevel_Pass";	// Доступ разрешен по паролю
		public const string PiterflowDevice_AccessLevel_Key		= "PiterflowDevice_AccessLevel_Key";	// Доступ разрешен по ключу
		public const string PiterflowDevice_AccessLevel_Lock	= "PiterflowDevice_AccessLevel_Lock";	// Доступ разрешен аппаратно
		public const string PiterflowDevice_AccessLevel_Unkn	= "PiterflowDevice_AccessLevel_Unkn";	// Unknown

		// Вопросы, задаваемые пользователю
		public const string ConfigmationResetAccessLevel	= "ConfigmationResetAccessLevel";	// Для сброса к заводским значениями уровня доступа к приборам Пьезус перемкните контакты разъема X1 на плате ИП и нажмите ОК
		public const string PiterflowParameters_BatteryCapacityCurrentProc	= "PiterflowParameters_BatteryCapacityCurrentProc";	// Емкость аккумуляторной батареи текущая, %
		public const string PiterflowParameters_TimeCorrection	= "PiterflowParameters_TimeCorrection";	// Корректируемое время
		/// <summary>
		/// The time correction keys: correction value, units, available, needed.
		/// </summary>
		public const string PiterflowParameters_TimeCorrectionUnits	= "PiterflowParameters_TimeCorrectionUnits";// Единицы коррекции, с/месяц
		public const string PiterflowParameters_TimeCorrectionAvailable	= "PiterflowParameters_TimeCorrectionAvailable";	// Доступно
		public const string PiterflowParameters_TimeCorrectionNeeded	= "PiterflowParameters_TimeCorrectionNeeded";	// Необходимо

		/// <summary>
		/// The capacity number in the described text belongs to the resource text. The key holds no
		/// number.
		/// </summary>
		public const string ConfigmationRestoreInitialBattery	= "ConfigmationRestoreInitialBattery";// После перехода связи с блоком блок на значения емкости 1920Вт*ч 

		// Тексты, соответствующие значениям системных параметров
		public const string PiterflowDevice_Lists_YesNo_Yes				= "PiterflowDevice_Lists_YesNo_Yes";			// Да
		public const string PiterflowDevice_Lists_YesNo_No				= "PiterflowDevice_Lists_YesNo_No";			// Нет
		public const string PiterflowDevice_Lists_OnOff_On				= "PiterflowDevice_Lists_OnOff_On";			// Вкл
		public const string PiterflowDevice_Lists_OnOff_Off				= "PiterflowDevice_Lists_OnOff_Off";		// Выкл
		public const string PiterflowDevice_Values_None					= "PiterflowDevice_Values_None";			// Отсутствует

		// Сообщения, выводимые при операциях записи и считывания параметров в прибор
		public const string Messages_ValueNotEntered					= "Messages_ValueNotEntered";	// Значение параметра не введнено
		public const string Messages_ValueNotChosen						= "Messages_ValueNotChosen";	// Значение параметра не выбрано

		// Выводы прибора
		public const string PiterflowDevice_OutputType_BidirectionalFlowDirectSignal	= "PiterflowDevice_OutputType_BidirectionalFlowDirectSignal";	// В1+,П1+(С3,З3) Прямой («В+») двунаправ. рас. П+ ИМПУЛЬС
		public const string PiterflowDevice_OutputType_BidirectionalFlowInverseSignal	= "PiterflowDevice_OutputType_BidirectionalFlowInverseSignal";	// В1+,П1- Прямой («В+») двунаправ. рас. П- ИМПУЛЬС 
		public const string PiterflowDevice_OutputType_DirectFlowDirectSignal			= "PiterflowDevice_OutputType_DirectFlowDirectSignal";			// В1+ Прямой (П+,«В+») ИМПУЛЬС 
		public const string PiterflowDevice_OutputType_DirectFlowInverseSignal			= "PiterflowDevice_OutputType_DirectFlowInverseSignal";			// В1- Прямой (П-,«В-») ИМПУЛЬС 
		public const string PiterflowDevice_OutputType_ReverseFlowDirectSignal			= "PiterflowDevice_OutputType_ReverseFlowDirectSignal";			// В2+ Обратный (П=,«R-») ИМПУЛЬС 
		public const string PiterflowDevice_OutputType_ReverseFlowInverseSignal			= "PiterflowDevice_OutputType_ReverseFlowInverseSignal";		// В2-    Обратный (П=,«R+») ИМПУЛЬС 
		public const string PiterflowDevice_OutputType_ComparatorDirectSignal			= "PiterflowDevice_OutputType_ComparatorDirectSignal";			// П2+ КОМПАРАТОР 
		public const string PiterflowDevice_OutputType_ComparatorInverseSignal			= "PiterflowDevice_OutputType_ComparatorInverseSignal";			// П2- КОМПАРАТОР 
		public const string PiterflowDevice_OutputType_ErrorDirectSignal				= "PiterflowDevice_OutputType_ErrorDirectSignal";				// 1+ F 
		public const string PiterflowDevice_OutputType_ErrorInverseSignal				= "PiterflowDevice_OutputType_ErrorInverseSignal";				// 1- F 
		public const string PiterflowDevice_OutputType_Telemetry						= "PiterflowDevice_OutputType_Telemetry";						// ТЕЛЕМЕТРИЯ 

		// Биты регистров диагностики
		public const string PiterflowDevice_DiagnosticsNamur_b0			= "PiterflowDevice_DiagnosticsNamur_b0";	// Общая ошибка NAMUR 
		public const string PiterflowDevice_DiagnosticsNamur_b1			= "PiterflowDevice_DiagnosticsNamur_b1";	// Измерение в обратном направлении 
		public const string PiterflowDevice_DiagnosticsNamur_b2			= "PiterflowDevice_DiagnosticsNamur_b2";	// Измерения выведены из строя 
		public const string PiterflowDevice_DiagnosticsNamur_b3			= "PiterflowDevice_DiagnosticsNamur_b3";	// -3 рус/eng 
		public const string PiterflowDevice_DiagnosticsNamur_b4			= "PiterflowDevice_DiagnosticsNamur_b4";	// Разряд батареи
		public const string PiterflowDevice_DiagnosticsNamur_b5			= "PiterflowDevice_DiagnosticsNamur_b5";	// -5 рус/eng 
		public const string PiterflowDevice_DiagnosticsNamur_b6			= "PiterflowDevice_DiagnosticsNamur_b6";	// Замыкание катушек 
		public const string PiterflowDevice_DiagnosticsNamur_b7			= "PiterflowDevice_DiagnosticsNamur_b7";	// Критический разряд батареи 
		public const string PiterflowDevice_DiagnosticsNamur_b8			= "PiterflowDevice_DiagnosticsNamur_b8";	// Разрыв катушек 
		public const string PiterflowDevice_DiagnosticsNamur_b9			= "PiterflowDevice_DiagnosticsNamur_b9";	// Отсутствие воды в трубе 
		public const string PiterflowDevice_DiagnosticsNamur_b10		= "PiterflowDevice_DiagnosticsNamur_b10";	// Протечка 
		public const string PiterflowDevice_DiagnosticsNamur_b11		= "PiterflowDevice_DiagnosticsNamur_b11";	// ошибка блока ввода/вывода 
		public const string PiterflowDevice_DiagnosticsNamur_b12		= "PiterflowDevice_DiagnosticsNamur_b12";	// Ошибка коммуникаций 
		public const string PiterflowDevice_DiagnosticsNamur_b13		= "PiterflowDevice_DiagnosticsNamur_b13";	// Ошибка АЦП 
		public const string PiterflowDevice_DiagnosticsNamur_b14		= "PiterflowDevice_DiagnosticsNamur_b14";	// Ошибка ввода/вывода в МК 
		public const string PiterflowDevice_DiagnosticsNamur_b15		= "PiterflowDevice_DiagnosticsNamur_b15";	// Внутреннее паразитное напряжение 
		public const string PiterflowDevice_DiagnosticsNamur_b16		= "PiterflowDevice_DiagnosticsNamur_b16";	// Высокое напряжение 
		public const string PiterflowDevice_DiagnosticsNamur_b17		= "PiterflowDevice_DiagnosticsNamur_b17";	// Низкий расход 
		public const string PiterflowDevice_DiagnosticsNamur_b18		= "PiterflowDevice_DiagnosticsNamur_b18";	// Слабый сигнал 
		public const string PiterflowDevice_DiagnosticsNamur_b19		= "PiterflowDevice_DiagnosticsNamur_b19";	// Ошибка внешней памяти 
		public const string PiterflowDevice_DiagnosticsNamur_b20		= "PiterflowDevice_DiagnosticsNamur_b20";	// обнаружена шунтов  
		public const string PiterflowDevice_DiagnosticsNamur_b21		= "PiterflowDevice_DiagnosticsNamur_b21";	// Загрязнение трубки 
		public const string PiterflowDevice_DiagnosticsNamur_b22		= "PiterflowDevice_DiagnosticsNamur_b22";	// Ошибка прошивки 
		public const string PiterflowDevice_DiagnosticsNamur_b23		= "PiterflowDevice_DiagnosticsNamur_b23";	// Кипение жидкости в трубе 
		public const string PiterflowDevice_DiagnosticsNamur_b24		= "PiterflowDevice_DiagnosticsNamur_b24";	// Обнаружены внешние магнитные поля 
		public const string PiterflowDevice_DiagnosticsNamur_b25		= "PiterflowDevice_DiagnosticsNamur_b25";	// Пороговое время протечки превышено 
		public const string PiterflowDevice_DiagnosticsNamur_b26		= "PiterflowDevice_DiagnosticsNamur_b26";	// -26 рус/eng 
		public const string PiterflowDevice_DiagnosticsNamur_b27		= "PiterflowDevice_DiagnosticsNamur_b27";	// Ошибка HART 
		public const string PiterflowDevice_DiagnosticsNamur_b28		= "PiterflowDevice_DiagnosticsNamur_b28";	// встроенный тестер PIT-1v1 отправляет данные 
		public const string PiterflowDevice_DiagnosticsNamur_b29		= "PiterflowDevice_DiagnosticsNamur_b29";	// Ошибка пользовательских настроек 
		public const string PiterflowDevice_DiagnosticsNamur_b30		= "PiterflowDevice_DiagnosticsNamur_b30";	// -30 рус/eng 
		public const string PiterflowDevice_DiagnosticsNamur_b31		= "PiterflowDevice_DiagnosticsNamur_b31";	// -31 рус/eng 
		
		// Текст всплывающих подсказок по управлению маской на вкладке параметров диагностики
		public const string PiterflowDevice_DiagnosticsNamur_Tooltip_On				= "PiterflowDevice_DiagnosticsNamur_Tooltip_On";	// Вкл
		public const string PiterflowDevice_DiagnosticsNamur_Tooltip_Off			= "PiterflowDevice_DiagnosticsNamur_Tooltip_Off";	// Выкл
		public const string PiterflowDevice_DiagnosticsNamur_Tooltip_F1				= "PiterflowDevice_DiagnosticsNamur_Tooltip_F1";	// На ошибку F1
		public const string PiterflowDevice_DiagnosticsNamur_Tooltip_F2				= "PiterflowDevice_DiagnosticsNamur_Tooltip_F2";	// На ошибку F2
		public const string PiterflowDevice_DiagnosticsNamur_Tooltip_Fatal			= "PiterflowDevice_DiagnosticsNamur_Tooltip_Fatal";	// На ошибки F1, F2
		public const string PiterflowDevice_DiagnosticsNamur_Tooltip_M				= "PiterflowDevice_DiagnosticsNamur_Tooltip_M";		// На маску M
		public const string PiterflowDevice_DiagnosticsNamur_Tooltip_S				= "PiterflowDevice_DiagnosticsNamur_Tooltip_S";		// На маску S
		public const string PiterflowDevice_DiagnosticsNamur_Tooltip_C				= "PiterflowDevice_DiagnosticsNamur_Tooltip_C";		// На маску C
		public const string PiterflowDevice_DiagnosticsNamur_Names_On				= "PiterflowDevice_DiagnosticsNamur_Names_On";		// Вкл
		public const string PiterflowDevice_DiagnosticsNamur_Names_Off				= "PiterflowDevice_DiagnosticsNamur_Names_Off";		// Выкл
		/// <summary>
		/// StopIntegral is a label and does not change the integration itself.
		/// </summary>
		public const string PiterflowDevice_DiagnosticsNamur_Names_StopIntegral		= "PiterflowDevice_DiagnosticsNamur_Names_StopIntegral";	// Остановить интегрирование
		

		// Кнопки на панели инструментов
		public const string Toolbar_Connect						= "Toolbar_Connect";						// Подключить
		public const string Toolbar_Disconnect					= "Toolbar_Disconnect";						// Отключиться
		public const string Toolbar_AppSettings					= "Toolbar_AppSettings";					// Настройки Параметры
		public const string Toolbar_About						= "Toolbar_About";							// О программе
		/// <summary>
		/// From here to Toolbar_Reset the values drop the Toolbar_ prefix that the names carry. The
		/// lookup uses exactly "Zero", "Top", "Bottom", "Execute" and "Reset". These short keys are
		/// generic, so any other member later given one of these values would show the same text as
		/// the toolbar button.
		/// </summary>
		public const string Toolbar_Zero						= "Zero";			// Ноль
		public const string Toolbar_Top							= "Top";			// В
		public const string Toolbar_Bottom						= "Bottom";			// Н
		public const string Toolbar_Execute						= "Execute";		// Выполнить
		public const string Toolbar_Reset						= "Reset";
		// Всплывающие подсказки на кнопках панели инструментов
		public const string Toolbar_Tooltip_Connect						= "Toolbar_Tooltip_Connect";				// Соединиться с прибором
		public const string Toolbar_Tooltip_Disconnect					= "Toolbar_Tooltip_Disconnect";				// Отсоединиться от прибора
		public const string Toolbar_Tooltip_AppSettings					= "Toolbar_Tooltip_AppSettings";			// Настройки программы
		public const string Toolbar_Tooltip_Reset						= "Toolbar_Tooltip_Reset";					// Выполнить сброс прошивки
		public const string Toolbar_Tooltip_Execute						= "Toolbar_Tooltip_Execute";				// Выполнить работу всех параметров, разрешенных к записи
		public const string Toolbar_Tooltip_About						= "Toolbar_Tooltip_About";					// О программе

		// Авторизация по-новому
        public const string Authorization_FindAccessKey             = "Authorization_FindAccessKey";
        public const string Authorization_FindTechAccessKey        = "Authorization_FindTechAccessKey";
        
        public const string Authorization_FindServerKey             = "Authorization_FindServerKey";
        public const string Authorization_KeyFound                  = "Authorization_KeyFound";                 // Ключ был найден
        public const string Authorization_KeyNotFound               = "Authorization_KeyNotFound";              // Ключ не был найден
        public const string Authorization_ConnectToServer           = "Authorization_ConnectToServer";          // Попытка соединения с сервером
        public const string Authorization_ConnectedToServer         = "Authorization_ConnectedToServer";        // Успешное соединение с сервером
        public const string Authorization_DisconnectFromServer      = "Authorization_DisconnectFromServer";     // Разрыв связи с сервером
        
        /// <summary>
        /// Phase1..3 and Transaction1..3 are two separate numbered sets of three keys each. A phase
        /// number does not refer to the transaction with the same number.
        /// </summary>
        public const string Authorization_Phase1                    = "Authorization_Phase1";                   // Попытка определения имеющихся лицензий
        public const string Authorization_Phase2                    = "Authorization_Phase2";                   // Получение 2 и 3 этапа лицензии
        public const string Authorization_Phase3                    = "Authorization_Phase3";                   // Авторизация перед техчтением
        
        public const string Authorization_Transaction1              = "Authorization_Transaction1";             // Локальная авторизация
        public const string Authorization_Transaction2              = "Authorization_Transaction2";             // Авторизация по интернету
        public const string Authorization_Transaction3              = "Authorization_Transaction3";             // Авторизация перед техчтением

		// ElectronicKey -- устарело
		public const string ElectronicKey_ServerKeyWorkDisabled		= "ElectronicKey_ServerKeyWorkDisabled";
		public const string ElectronicKey_ServerKeyWasntFound		= "ElectronicKey_ServerKeyWasntFound";
		public const string ElectronicKey_InconsistentKeyDataSize	= "ElectronicKey_InconsistentKeyDataSize";
		public const string ElectronicKey_PeriodExpired				= "ElectronicKey_PeriodExpired";
		public const string ElectronicKey_ServerSideError			= "ElectronicKey_ServerSideError";
		public const string ElectronicKey_ServerNoConnection			= "ElectronicKey_ServerNoConnection";

		// Групповая запись
		public const string GroupWrite_ResetClass		= "GroupWrite_ResetClass";		// Сбросить класс и типоразмер
		/// <summary>
		/// The GroupWrite_ labels for fields of the group write form. Each field and each of its
		/// choices has its own key.
		/// </summary>
		public const string GroupWrite_SetDateTime		= "GroupWrite_SetDateTime";		// Коррекция часов
		public const string GroupWrite_SetSerialNumber	= "GroupWrite_SetSerialNumber";	// Установка серийного номера
		public const string GroupWrite_DeviceType		= "GroupWrite_DeviceType";		// Тип прибора
		public const string GroupWrite_Classes			= "GroupWrite_Classes";			// Классы
		public const string GroupWrite_DU				= "GroupWrite_DU";				// DU 
		public const string GroupWrite_MaxFlow			= "GroupWrite_MaxFlow";			// Макс. расход
		public const string GroupWrite_SerialNumber		= "GroupWrite_SerialNumber";	// Серийный номер
		public const string GroupWrite_RouteList		= "GroupWrite_RouteList";		// Маршрутный лист
		public const string GroupWrite_ManufOrder		= "GroupWrite_ManufOrder";		// Производственное задание
		public const string GroupWrite_Write			= "GroupWrite_Write";			// Записать
		public const string GroupWrite_Assemble			= "GroupWrite_Assemble";		// Собрать
		public const string GroupWrite_NoSelectedDefaultParameters = "GroupWrite_NoSelectedDefaultParameters";	// не заданы параметры по умолчанию
		/// <summary>
		/// WrittenToDBOnly and WrittenToDeviceOnly are separate keys even where their described
		/// texts agree.
		/// </summary>
		public const string GroupWrite_WrittenToDBOnly	= "GroupWrite_WrittenToDBOnly";	// Также будут выполнены записи
		public const string GroupWrite_WrittenToDeviceOnly	= "GroupWrite_WrittenToDeviceOnly";	// Также будут выполнены записи
		public const string GroupWrite_WrittenToDBOnly_DoesntInfluenceArticul	= "GroupWrite_WrittenToDBOnly_DoesntInfluenceArticul";	// не влияет на сборку арктикула
		public const string GroupWrite_WrittenToDBOnly_InfluencesArticul	= "GroupWrite_WrittenToDBOnly_InfluencesArticul";	// влияет на сборку арктикула
		public const string GroupWrite_Joining			= "GroupWrite_Joining";			// Тип присоединения
		public const string GroupWrite_Material			= "GroupWrite_Material";		// Материал измерительного преобразователя
		public const string GroupWrite_Channel			= "GroupWrite_Channel";			// Материал измерительного участка
		public const string GroupWrite_Purpose			= "GroupWrite_Purpose";			// Назначение
		public const string GroupWrite_Interface		= "GroupWrite_Interface";		// Интерфейс связи
		public const string GroupWrite_TempClass		= "GroupWrite_TempClass";		// Класс температуры
		public const string GroupWrite_PMax				= "GroupWrite_PMax";			// Наработка на отказ
		public const string GroupWrite_Protection		= "GroupWrite_Protection";		// Степень защиты от пыли и воды
		public const string GroupWrite_Electrodes		= "GroupWrite_Electrodes";		// Материал электродов
		public const string GroupWrite_Modification		= "GroupWrite_Modification";	// Исполнение
		public const string GroupWrite_MagnetSystem		= "GroupWrite_MagnetSystem";	// Тип магнитной системы
		public const string GroupWrite_HardName			= "GroupWrite_HardName";		// Типоразмер аппартной части
		public const string GroupWrite_Repaired			= "GroupWrite_Repaired";		// Ремонт
		public const string GroupWrite_Manufacturer		= "GroupWrite_Manufacturer";	// Производитель
		public const string GroupWrite_Renewed			= "GroupWrite_Renewed";			// Восстановлен
		public const string GroupWrite_Length			= "GroupWrite_Length";			// Строительная длина
		public const string GroupWrite_StateRegister	= "GroupWrite_StateRegister";	// Регистры состояния
		public const string GroupWrite_Package			= "GroupWrite_Package";			// Тара
		public const string GroupWrite_DiagnMagnet		= "GroupWrite_DiagnMagnet";		// Диагностика крепления магнита
		public const string GroupWrite_DiagnEmptyPipe	= "GroupWrite_DiagnEmptyPipe";	// Диагностика пустой трубы
		public const string GroupWrite_PROOption		= "GroupWrite_PROOption";		// Опция "ПРО"
		
		/// <summary>
		/// Keys for database status changes and deletes, separate from the GroupWrite_ field labels
		/// above.
		/// </summary>
		public const string GroupWrite_ChangeStatusDb	= "GroupWrite_ChangeStatusDb";// Сменить статус в БД
		public const string GroupWrite_ChangingStatusDb	= "GroupWrite_ChangingStatusDb";// Смена статуса в БД
		public const string GroupWrite_DeleteRecord		= "GroupWrite_DeleteRecord";// Удалить строку с прибором в БД
		public const string GroupWrite_DeleteSelectedRecords = "GroupWrite_DeleteSelectedRecords";// Удалить строки с выбранным значением температурного класса
		public const string GroupWrite_DeleteAllRecords	= "GroupWrite_DeleteAllRecords";// Удалить все строки с прибором в БД
		public const string GroupWrite_Calibrated		= "GroupWrite_Calibrated";		// Откалиброван
		public const string GroupWrite_Verified			= "GroupWrite_Verified";		// Верифирован
		public const string GroupWrite_Packed			= "GroupWrite_Packed";			// Упакован
		/// <summary>
		/// Three verified states: No, Yes and Yes (locally). Each is its own key.
		/// </summary>
		public const string GroupWrite_VerifiedValueNo	= "GroupWrite_VerifiedValueNo";	// Нет
		public const string GroupWrite_VerifiedValueYes	= "GroupWrite_VerifiedValueYes";// Да
		public const string GroupWrite_VerifiedValueLoc	= "GroupWrite_VerifiedValueLoc";// Да (локально)
		public const string GroupWrite_SelectAll			= "GroupWrite_SelectAll";		// Выделить всё
		public const string GroupWrite_DeselectAll		= "GroupWrite_DeselectAll";		// Снять выделение со всех
		public const string GroupWrite_ListIsEmpty		= "GroupWrite_ListIsEmpty";		// Список пуст

		/// <summary>
		/// The two modification choices are separate from GroupWrite_Modification, which labels the
		/// field.
		/// </summary>
		public const string PiterflowDevice_Lists_Modification_WithIndicator= "PiterflowDevice_Lists_Modification_WithIndicator";			// С индикатором
		public const string PiterflowDevice_Lists_Modification_WithotIndicator= "PiterflowDevice_Lists_Modification_WithotIndicator";		// Без индикатора

		/// <summary>
		/// The three joining types: sandwich, flange and coupling.
		/// </summary>
		public const string GroupWrite_Joining_Sandwich = "GroupWrite_Joining_Sandwich";		// Сэндвич
		public const string GroupWrite_Joining_Flanec = "GroupWrite_Joining_Flanec";			// Фланец
		public const string GroupWrite_Joining_Mufta = "GroupWrite_Joining_Mufta";			// Муфта

		/// <summary>
		/// The material keys carry the steel grade in the value; those letters and digits are part
		/// of the key.
		/// </summary>
		public const string GroupWrite_Material_StainlessSteel_20X13 = "GroupWrite_Material_StainlessSteel_20X13";			// Сталь нерж.,20Х13
		public const string GroupWrite_Material_Steel = "GroupWrite_Material_Steel";						// Сталь
		public const string GroupWrite_Material_StainlessSteelChemicalStab_20X18H10T = "GroupWrite_Material_StainlessSteelChemicalStab_20X18H10T";			// Сталь нержава, 20X18H10T

		/// <summary>
		/// The two channel material choices. Their prefix is GroupWrite_ChannelMaterial_, not
		/// GroupWrite_Channel_.
		/// </summary>
		public const string GroupWrite_ChannelMaterial_Plastic = "GroupWrite_ChannelMaterial_Plastic";			// Пластик
		public const string GroupWrite_ChannelMaterial_Ftoroplast = "GroupWrite_ChannelMaterial_Ftoroplast";			// Фторопласт

		/// <summary>
		/// The three purpose choices: Ordinary, PRO and PROA.
		/// </summary>
		public const string GroupWrite_Purpose_Ordinary = "GroupWrite_Purpose_Ordinary";			// Обычный
		public const string GroupWrite_Purpose_PRO = "GroupWrite_Purpose_PRO";					// Пьезо-Реле-Отсечка
		public const string GroupWrite_Purpose_PROA = "GroupWrite_Purpose_PROA";				// ПРО-Аммонизация

		/// <summary>
		/// The number or T-code in each name equals the class it labels; for example
		/// GroupWrite_TClass_150 is T150. Declaration order here is not numeric, and nothing in
		/// this file depends on that order.
		/// </summary>
		public const string GroupWrite_TClass_150 = "GroupWrite_TClass_150";					// T150
		public const string GroupWrite_TClass_30  = "GroupWrite_TClass_30";						// T30
		public const string GroupWrite_TClass_50  = "GroupWrite_TClass_50";						// T50
		public const string GroupWrite_TClass_70  = "GroupWrite_TClass_70";						// T70
		public const string GroupWrite_TClass_90  = "GroupWrite_TClass_90";						// T90
		public const string GroupWrite_TClass_130 = "GroupWrite_TClass_130";					// T130
		public const string GroupWrite_TClass_180 = "GroupWrite_TClass_180";					// T180
		public const string GroupWrite_TClass_T3  = "GroupWrite_TClass_T3";						// T3
		public const string GroupWrite_TClass_T4  = "GroupWrite_TClass_T4";						// T4
		public const string GroupWrite_TClass_T5  = "GroupWrite_TClass_T5";						// T5
		public const string GroupWrite_TClass_T6  = "GroupWrite_TClass_T6";						// T6

		/// <summary>
		/// The unit text is its own key, kept apart from the threshold labels 16, 25 and 40 that
		/// follow.
		/// </summary>
		public const string GroupWrite_PMax_Units = "GroupWrite_PMax_Units";					// млн.ч
		public const string GroupWrite_PMax_16 = "GroupWrite_PMax_16";							// >16
		public const string GroupWrite_PMax_25 = "GroupWrite_PMax_25";							// >25
		public const string GroupWrite_PMax_40 = "GroupWrite_PMax_40";							// >40

		/// <summary>
		/// The four protection keys are named after the IP ratings they label, IP65 through IP68.
		/// </summary>
		public const string GroupWrite_Protection_IP65 = "GroupWrite_Protection_IP65";			// IP65
		public const string GroupWrite_Protection_IP66 = "GroupWrite_Protection_IP66";			// IP66
		public const string GroupWrite_Protection_IP67 = "GroupWrite_Protection_IP67";			// IP67
		public const string GroupWrite_Protection_IP68 = "GroupWrite_Protection_IP68";			// IP68

		/// <summary>
		/// The three interface choices, each its own key.
		/// </summary>
		public const string GroupWrite_Interface_LIN = "GroupWrite_Interface_LIN";				// ЛИН
		public const string GroupWrite_Interface_Current = "GroupWrite_Interface_Current";			// ТОКОВЫЙ
		public const string GroupWrite_Interface_RS485 = "GroupWrite_Interface_RS485";			// RS-485

		/// <summary>
		/// The three electrode choices, named after their materials.
		/// </summary>
		public const string GroupWrite_Electrodes_Stainless316L = "GroupWrite_Electrodes_Stainless316L";	// Нерж. 316L
		public const string GroupWrite_Electrodes_Ti = "GroupWrite_Electrodes_Ti";			// Ti
		public const string GroupWrite_Electrodes_C276 = "GroupWrite_Electrodes_C276";			// C276
		
		/// <summary>
		/// Three mutually exclusive diagnostic choices for writing to the device: leave unchanged,
		/// disable, enable.
		/// </summary>
		public const string GroupWrite_WriteToDevice_DoNotChangeDiagnostics	= "GroupWrite_WriteToDevice_DoNotChangeDiagnostics";// Не менять настройки системной диагностики
		public const string GroupWrite_WriteToDevice_DisableDiagnostics		= "GroupWrite_WriteToDevice_DisableDiagnostics";	// Выключить системную диагностику у прибора
		public const string GroupWrite_WriteToDevice_EnableDiagnostics		= "GroupWrite_WriteToDevice_EnableDiagnostics";		// Включить системную диагностику у прибора

		/// <summary>
		/// The confirmation texts for the group write are kept apart from GroupWrite_Write, which
		/// labels the button.
		/// </summary>
		public const string GroupWrite_Write_Confirmation				= "GroupWrite_Write_Confirmation";				// Выполнение групповой записи
		public const string GroupWrite_Write_ConfirmationToValue		= "GroupWrite_Write_ConfirmationToValue";		// Групповая запись будет переведена в
		public const string GroupWrite_Write_ParameterNotSet			= "GroupWrite_Write_ParameterNotSet";			// Параметр не был задан
		public const string GroupWrite_Write_ConfirmWithoutWrite		= "GroupWrite_Write_ConfirmWithoutWrite";		// Выдать запись без производства записи

		// Device Driver for the modem:
		public const string PiterflowDeviceDriver_Name				= "PiterflowDeviceDriver_Name";			// Драйвер устройства

		// Сообщения, возникающие при обращении к базе данных
		public const string DataBase_OpenDataBaseError			= "DataBase_OpenDataBaseError";			// Ошибка БД. Не удалось открыть
		public const string DataBase_CloseDataBaseError			= "DataBase_CloseDataBaseError";		// Ошибка БД. Не удалось закрыть
		public const string DataBase_WorkDataBaseError			= "DataBase_WorkDataBaseError";			// Ошибка работы с БД
		public const string DataBase_CheckConnectionError		= "DataBase_CheckConnectionError";		// Ошибка БД. Связь не установлена
		public const string DataBase_DeviceRecordNotFound		= "DataBase_DeviceRecordNotFound";		// В БД нет записей для прибора с таким серийным номером
		public const string DataBase_DeviceRecordAlreadyExists	= "DataBase_DeviceRecordAlreadyExists";	// В БД уже содержится информация о приборе с таким серийным номером
		

		// Диалоговые элементы калбэков отладки
		public const string Common_ContinueOperation	= "Common_ContinueOperation";	// Продолжение
		public const string Common_CancelOperation		= "Common_CancelOperation";		// Отмена


		// Свойства кривых окна параметров графика
		public const string GraphProperties_CurveName	= "GraphProperties_CurveName";	// Имя кривой
		/// <summary>
		/// Each graph property has a name key and a matching Descr key. Keep the pairs together
		/// when adding a property so that both the label and its description resolve.
		/// </summary>
		public const string GraphProperties_CurveNameDescr= "GraphProperties_CurveNameDescr";		// Описание имени кривой
		public const string GraphProperties_CurveColor	= "GraphProperties_CurveColor";	// Цвет
		public const string GraphProperties_CurveColorDescr= "GraphProperties_CurveColorDescr";		// Описание цвета
		public const string GraphProperties_CurveCurrentValue	= "GraphProperties_CurveCurrentValue";	// Текущее значение
		public const string GraphProperties_CurveCurrentValueDescr= "GraphProperties_CurveCurrentValueDescr";		// Описание текущего значения
		public const string GraphProperties_CurveLegend	= "GraphProperties_CurveLegend";// Описание
		public const string GraphProperties_CurveLegendDescr= "GraphProperties_CurveLegendDescr";		// Описание описания :)
		public const string GraphProperties_CurveThickness	= "GraphProperties_CurveThickness";	// Жирность
		public const string GraphProperties_CurveThicknessDescr= "GraphProperties_CurveThicknessDescr";		// Описание жирности
		public const string GraphProperties_CurveOpacity	= "GraphProperties_CurveOpacity";	// Непрозрачность
		/// <summary>
		/// OpacityDescr has no description comment, but it pairs with GraphProperties_CurveOpacity
		/// like the other Descr keys.
		/// </summary>
		public const string GraphProperties_CurveOpacityDescr= "GraphProperties_CurveOpacityDescr";
		public const string GraphProperties_CurveTelegrammNumber	= "GraphProperties_CurveTelegrammNumber";// Номер телеграммы
		/// <summary>
		/// The 0-31 in this description and in the next Descr key bounds the telegram and parameter
		/// numbers entered in the graph dialog. The keys themselves hold no number.
		/// </summary>
		public const string GraphProperties_CurveTelegrammNumberDescr= "GraphProperties_CurveTelegrammNumberDescr";		// 0-31
		public const string GraphProperties_CurveParameterNumber	= "GraphProperties_CurveParameterNumber";// Номер параметра
		public const string GraphProperties_CurveParameterNumberDescr= "GraphProperties_CurveParameterNumberDescr";		// 0-31
		/// <summary>
		/// Each category heading of the graph properties (colors, fonts, curves, other) is its own
		/// key, separate from the properties under it.
		/// </summary>
		public const string GraphProperties_CurveParameterColorsCategory	= "GraphProperties_CurveParameterColorsCategory";	// Цвета
		public const string GraphProperties_CurveParameterHeaderTextColor	= "GraphProperties_CurveParameterHeaderTextColor";	// Цвет текста заголовка
		public const string GraphProperties_CurveParameterHeaderTextColorDescr= "GraphProperties_CurveParameterHeaderTextColorDescr";		// Текст
		public const string GraphProperties_CurveParameterMinMaxColor	= "GraphProperties_CurveParameterMinMaxColor";	// Цвет VMax и VMin
		public const string GraphProperties_CurveParameterMinMaxColorDescr= "GraphProperties_CurveParameterMinMaxColorDescr";		// Цвет VMax и VMin
		public const string GraphProperties_CurveParameterBgColor	= "GraphProperties_CurveParameterBgColor";	// Цвет фона графиков
		public const string GraphProperties_CurveParameterBgColorDescr= "GraphProperties_CurveParameterBgColorDescr";		// Цвет фона графиков
		public const string GraphProperties_CurveParameterGridColor	= "GraphProperties_CurveParameterGridColor";	// Цвет сетки
		public const string GraphProperties_CurveParameterGridColorDescr= "GraphProperties_CurveParameterGridColorDescr";		// Цвет сетки
		public const string GraphProperties_CurveParameterFontsCategory	= "GraphProperties_CurveParameterFontsCategory";	// Шрифты
		public const string GraphProperties_CurveParameterMinMaxFont	= "GraphProperties_CurveParameterMinMaxFont";// Шрифт VMax и VMin
		public const string GraphProperties_CurveParameterMinMaxFontDescr= "GraphProperties_CurveParameterMinMaxFontDescr";		// Шрифт VMax и VMin
		public const string GraphProperties_CurveParameterCurvesCategory	= "GraphProperties_CurveParameterCurvesCategory";	// Кривые
		public const string GraphProperties_CurveParameterCurvesLeft	= "GraphProperties_CurveParameterCurvesLeft";	// Левый график
		public const string GraphProperties_CurveParameterCurvesLeftDescr= "GraphProperties_CurveParameterCurvesLeftDescr";		// Описание левого графика
		public const string GraphProperties_CurveParameterCurvesRight	= "GraphProperties_CurveParameterCurvesRight";	// Правый график
		public const string GraphProperties_CurveParameterCurvesRightDescr= "GraphProperties_CurveParameterCurvesRightDescr";		// Описание правого графика
		public const string GraphProperties_CurveParameterOtherCategory	= "GraphProperties_CurveParameterOtherCategory";	// Прочее
		public const string GraphProperties_CurveParameterOtherCurrentWidth	= "GraphProperties_CurveParameterOtherCurrentWidth";	// Текущий параметр в пикселах
		public const string GraphProperties_CurveParameterOtherCurrentWidthDescr= "GraphProperties_CurveParameterOtherCurrentWidthDescr";		// Оранжевая вертикальная полоска справа
		public const string GraphProperties_CurveParameterOtherCurrentOpaque	= "GraphProperties_CurveParameterOtherCurrentOpaque";// Цвет текущего параметра
		/// <summary>
		/// The 0-255 describes the value range the dialog offers for this setting; the key itself
		/// holds no number.
		/// </summary>
		public const string GraphProperties_CurveParameterOtherCurrentOpaqueDescr= "GraphProperties_CurveParameterOtherCurrentOpaqueDescr";// 0-255
		public const string GraphProperties_CurveDefaultDischarge		= "GraphProperties_CurveDefaultDischarge";	// Расход маятника, л/ч	(x 10 имп/кВт*ч)
		// Значения для некоторых свойств кривых графиков
		public const string GraphProperties_CurveCurve	= "GraphProperties_CurveCurve";	// кривая
		public const string GraphProperties_CurveScaleMinMax	= "GraphProperties_CurveScaleMinMax";	// минимо макс
		public const string GraphProperties_CurveScaleFixed		= "GraphProperties_CurveScaleFixed";	// фиксированным
		public const string GraphProperties_CurveScaleAverage	= "GraphProperties_CurveScaleAverage";	// плавающим

		// Диалоговый элемент отладки GraphPropertiesDlg
		public const string GraphPropertiesDlg_DataSource			= "GraphPropertiesDlg_DataSource";		// Источник данных
		public const string GraphPropertiesDlg_ScaleType			= "GraphPropertiesDlg_ScaleType";		// Масштабирование
		public const string GraphPropertiesDlg_ScaleMin				= "GraphPropertiesDlg_ScaleMin";		// Мин
		public const string GraphPropertiesDlg_ScaleMax				= "GraphPropertiesDlg_ScaleMax";		// Макс
		public const string GraphPropertiesDlg_ScaleDeviation		= "GraphPropertiesDlg_ScaleDeviation";	// Отклонение
		public const string GraphPropertiesDlg_DataSource_None		= "GraphPropertiesDlg_DataSource_None";	// Нет
		public const string GraphPropertiesDlg_DataSource_Discharge	= "GraphPropertiesDlg_DataSource_Discharge";	// Мгновенный расход
		public const string GraphPropertiesDlg_DataSource_InductorCurrent	= "GraphPropertiesDlg_DataSource_InductorCurrent";	// Ток индуктора
		public const string GraphPropertiesDlg_DataSource_ADC		= "GraphPropertiesDlg_DataSource_ADC";	// Код АЦП
		/// <summary>
		/// The four reference flow data sources, Etalon1 through Etalon4, run parallel to the
		/// AppSettings_EtalonFlow_Etalon1 to Etalon4 reading keys but are separate entries.
		/// </summary>
		public const string GraphPropertiesDlg_DataSource_Etalon1	= "GraphPropertiesDlg_DataSource_Etalon1";	// Эталонный расход 1
		public const string GraphPropertiesDlg_DataSource_Etalon2	= "GraphPropertiesDlg_DataSource_Etalon2";	// Эталонный расход 2
		public const string GraphPropertiesDlg_DataSource_Etalon3	= "GraphPropertiesDlg_DataSource_Etalon3";	// Эталонный расход 3
		public const string GraphPropertiesDlg_DataSource_Etalon4	= "GraphPropertiesDlg_DataSource_Etalon4";	// Эталонный расход 4

		// Частотомер
		public const string Frequencymeter_StrName		= "Frequencymeter_StrName";		// Имя COM-порта
		public const string Frequencymeter_RS232Enable	= "Frequencymeter_RS232Enable";	// Снятие блокировки RS232
		public const string Frequencymeter_ReadVersion	= "Frequencymeter_ReadVersion";	// Чтение версии
		public const string Frequencymeter_WriteMask	= "Frequencymeter_WriteMask";	// Запись маски
		public const string Frequencymeter_ResetCounters= "Frequencymeter_ResetCounters";// Сброс счетчиков
		public const string Frequencymeter_CounterRead	= "Frequencymeter_CounterRead";	// Чтение счетчика

		// Сообщения результатов выполнения операций записи/чтения параметров
		public const string CalibrationProcess_NoneSamplesValid = "CalibrationProcess_NoneSamplesValid";		// Все результаты измерений признаны недействительными
		public const string CalibrationProcess_AllSamplesValid	= "CalibrationProcess_AllSamplesValid";			// Все результаты измерений признаны действительными
		public const string CalibrationProcess_ValidSamplesOutOf= "CalibrationProcess_ValidSamplesOutOf";		// действительных проб из
		public const string CalibrationProcess_InsufficientAccess = "CalibrationProcess_InsufficientAccess";	// недостаточный уровень доступа для записи
		public const string CalibrationProcess_AdcCodeWithEtalonFlow = "CalibrationProcess_AdcCodeWithEtalonFlow";	// Расчетное значение калибровочной константы по минимальному
		public const string CalibrationProcess_InsufficientNumberOfValidSamples= "CalibrationProcess_InsufficientNumberOfValidSamples";	// Недостаточное количество действительных проб

		// Элементы удаленной отладки
		public static string OK		= "OK";			// ОК
		public static string Cancel	= "Cancel";		// Отмена
		public static string Abort	= "Abort";		// Прервать
		public static string Retry	= "Retry";		// Повторить
		public static string Ignore	= "Ignore";		// Игнорировать
		public static string Yes	= "Yes";		// Да
		public static string No		= "No";			// Нет
		public static string Defaults = "Defaults"; // По умолчанию
		
		// Параметры отладки
		public const string DebugParams_No				= "DebugParams_No";				// Но
		public const string DebugParams_Name			= "DebugParams_Name";			// Имя
		public const string DebugParams_Value			= "DebugParams_Value";			// Значение
		public const string DebugParams_Address			= "DebugParams_Address";		// Адрес
		public const string DebugParams_Type			= "DebugParams_Type";			// Тип
		public const string DebugParams_Access			= "DebugParams_Access";			// Доступ
		public const string DebugParams_Update			= "DebugParams_Update";			// Обновить
        public const string DebugParams_Tab             = "DebugParams_Tab";            // Вкладка

		// Info
		public const string ApplicationLaunched	= "ApplicationLaunched";

		// Кнопки главного окна
		public const string Button_Add			= "Button_Add";				// Добавить
		public const string Button_Remove		= "Button_Remove";			// Удалить
		public const string Button_Properties	= "Button_Properties";		// Свойства
		public const string Button_Up			= "Button_Up";				// Вверх
		public const string Button_Down			= "Button_Down";			// Вниз
		public const string Button_RemoveAll	= "Button_RemoveAll";		// Очистить все

		// Сообщения элемента управления ControlConnection
		public const string ConnectionListTab_Direct	= "ConnectionListTab_Direct";	// Прямые
		public const string ConnectionListTab_Modem		= "ConnectionListTab_Modem";	// Модемные
		public const string ConnectionListTab_IPNetwork	= "ConnectionListTab_IPNetwork";// IP Network

		/// <summary>
		/// ConnectionListCtrl_ keys label list columns and actions. The ConnectionListCtrlProp_
		/// keys below label the properties page, so a name like Comment exists in both sets.
		/// </summary>
		public const string ConnectionListCtrl_Number	= "ConnectionListCtrl_Number";	// No
		public const string ConnectionListCtrl_Name		= "ConnectionListCtrl_Name";	// Имя
		public const string ConnectionListCtrl_Connection= "ConnectionListCtrl_Connection";// Соединение
		public const string ConnectionListCtrl_Address	= "ConnectionListCtrl_Address";// Адрес
		public const string ConnectionListCtrl_NetAddress	= "ConnectionListCtrl_NetAddress";// Сетевой адрес
		public const string ConnectionListCtrl_Comment	= "ConnectionListCtrl_Comment";	// Комментарий
		public const string ConnectionListCtrl_RemoveRecord	= "ConnectionListCtrl_RemoveRecord";// Удалить запись
		public const string ConnectionListCtrl_RemoveAll	= "ConnectionListCtrl_RemoveAll";// Очистить все
		public const string ConnectionListCtrl_Title	= "ConnectionListCtrl_Title";	// Список  соединений
		
		/// <summary>
		/// The property page keys repeat some column names (Name, Comment, NetAddr) under this
		/// prefix, so the two views can be worded independently.
		/// </summary>
		public const string ConnectionListCtrlProp_Common	= "ConnectionListCtrlProp_Common";	// Общие
		public const string ConnectionListCtrlProp_Connection= "ConnectionListCtrlProp_Connection";// Соединение
		public const string ConnectionListCtrlProp_Readout= "ConnectionListCtrlProp_Readout";// Опрос
		public const string ConnectionListCtrlProp_Name		= "ConnectionListCtrlProp_Name";// Имя
		public const string ConnectionListCtrlProp_NetAddr	= "ConnectionListCtrlProp_NetAddr";// Сетевой адрес
		public const string ConnectionListCtrlProp_Comment	= "ConnectionListCtrlProp_Comment";// Комментарий

		public const string ConnectionListCtrlProp_CommPort	= "ConnectionListCtrlProp_CommPort";	// COM-порт
		public const string ConnectionListCtrlProp_BaudRate	= "ConnectionListCtrlProp_BaudRate";// Скорость передачи
		public const string ConnectionListCtrlProp_Phone	= "ConnectionListCtrlProp_Phone";	// Телефонный номер
		public const string ConnectionListCtrlProp_Protocol	= "ConnectionListCtrlProp_Protocol";// Протокол
		public const string ConnectionListCtrlProp_IPAddr	= "ConnectionListCtrlProp_IPAddr";	// IP-адрес ESP
		public const string ConnectionListCtrlProp_IPPort	= "ConnectionListCtrlProp_IPPort";	// IP-порт ESP
		public const string ConnectionListCtrlProp_RepeatTout= "ConnectionListCtrlProp_RepeatTout";// Таймаут перед запросом
		public const string ConnectionListCtrlProp_RepeatCnt= "ConnectionListCtrlProp_RepeatCnt";// Кол-во повторений за один запрос
		public const string ConnectionListCtrlProp_ChooseRecord="ConnectionListCtrlProp_ChooseRecord";	// Выберите строку в списке для просмотра параметров соединения
		

		// Сообщения от SocketControllerClass 
		public const string SocketClass_SendDataError		= "SocketClass_SendDataError";		// Ошибка передачи данных
		public const string SocketClass_ReceiveDataError	= "SocketClass_ReceiveDataError";	// Ошибка приёма данных

		// Сообщения модема
		public const string ModemInitter_OperationComplete	= "ModemInitter_OperationComplete";	// Операция завершена
		public const string ModemInitter_ModemUnexpectedAnswer= "ModemInitter_ModemUnexpectedAnswer";	// Необходимое инициализации действие не может быть 
		public const string ModemInitter_ModemNotFound		= "ModemInitter_ModemNotFound";		// Модем не найден

		// Сообщения MainManager
		public const string MainManager_ConnectedDeviceNotPermited	= "MainManager_ConnectedDeviceNotPermited";// Подключено беразрешённое устройство
		public const string MainManager_VersionWasCopiedInClipboard	= "MainManager_VersionWasCopiedInClipboard";// Версия была скопирована в буфер обмена

		// Common elements
		public const string Common_CopyValueToClipboard		= "Common_CopyValueToClipboard";	// Скопировать в буфер обмена

		// Разное
		public const string Settings_DatabaseSettingsNeeded	= "Settings_DatabaseSettingsNeeded";	// Для этой операции необходимо настроить параметры подключения к БД.\n Нажать кнопку "Подключить"?
		public const string SelectAll	= "SelectAll";	// Выбрать всё


		// Диагностика системы
		public const string Write2Device				= "Write2Device";				// Записать на прибор
		public const string Close						= "Close";						// Закрыть
		public const string ParameterNotFound			= "ParameterNotFound";			// Параметр не найден
		public const string Show						= "Show";						// Показать


		// Пользовательский пароль
		public const string UserPasswordDoesntMatch		= "UserPasswordDoesntMatch";	// Пароли не совпадают

		public const string HART_ExecuteCalibration		= "HART_ExecuteCalibration";	// Выполнить калибровку?


		// Попытка получения авторизации можно выбрать, есть ли интернет-соединение,
		// заводится отдельное сообщение, если связь с сервером не установлена
		public const string TryToGetAuthorizationViaInternet	= "TryToGetAuthorizationViaInternet";
		public const string AuthorizationViaInternetFailed		= "AuthorizationViaInternetFailed";

		// Логгер
		public const string LoggerListTitle		= "LoggerListTitle";	// Список регистраторов
		/// <summary>
		/// The LoggerList_ column keys are separate from the ConnectionListCtrl_ columns even where
		/// the text is the same.
		/// </summary>
		public const string LoggerList_Number	= "LoggerList_Number";	// №
		public const string LoggerList_Star		= "LoggerList_Star";	// *
		public const string LoggerList_Name		= "LoggerList_Name";	// Имя
		public const string LoggerList_Addr		= "LoggerList_Addr";	// Адрес

		// Настройка RS485
		public const string Setup485_Group					= "Setup485_Group";					// Адаптер
		public const string Setup485_GroupDesc				= "Setup485_GroupDesc";				// Адаптер, на который распространяется управление RS485:
		public const string Setup485_GroupRead				= "Setup485_GroupRead";				// Чтение параметров соединения с адаптером

		/// <summary>
		/// The adapter's parameter labels. The baud rate unit is part of the resource text, not of
		/// the key.
		/// </summary>
		public const string Setup485_AdapterNetAddr			= "Setup485_AdapterNetAddr";		// Сетевой адрес
		public const string Setup485_AdapterBaudRate		= "Setup485_AdapterBaudRate";		// Скорость, Кбит/сек
		public const string Setup485_AdapterStopBits		= "Setup485_AdapterStopBits";		// Стоп-биты
		public const string Setup485_AdapterParityCtrl		= "Setup485_AdapterParityCtrl";		// Чётность
		public const string Setup485_AdapterSoftVer			= "Setup485_AdapterSoftVer";		// Версия прошивки

		public const string Setup485_ButtonRead				= "Setup485_ButtonRead";			// Считать
		public const string Setup485_ButtonWrite			= "Setup485_ButtonWrite";			// Записать
		public const string Setup485_ConnectionParameters2Write	= "Setup485_ConnectionParameters2Write";// Исходные параметры соединения для записи

		public const string Setup485_ConnectionParametersRead	= "Setup485_ConnectionParametersRead";	// Параметры, считанные с устройства
		/// <summary>
		/// ErrorCurrent and ErrorCurrentMode are separate keys, and the mode has its own State, On
		/// and Off keys below.
		/// </summary>
		public const string Setup485_ErrorCurrent			= "Setup485_ErrorCurrent";			// Токовая защита RS485, мА
		
		/// <summary>
		/// The RS485 adapter parity texts (No, Even, Odd) are used in the adapter setup only. The
		/// application settings have their own AppSettings_Connection_ParityCtrl_ keys.
		/// </summary>
		public const string Setup485_AdapterParityCtrl_No	= "Setup485_AdapterParityCtrl_No";	// Нет
		public const string Setup485_AdapterParityCtrl_Even	= "Setup485_AdapterParityCtrl_Even";// Чётность
		public const string Setup485_AdapterParityCtrl_Odd	= "Setup485_AdapterParityCtrl_Odd";	// Нечётность

		/// <summary>
		/// The adapter stop-bit texts (One, Two) are kept apart from
		/// AppSettings_Connection_StopBits_One and _Two.
		/// </summary>
		public const string Setup485_AdapterStopBits_One	= "Setup485_AdapterStopBits_One";	// Один
		public const string Setup485_AdapterStopBits_Two	= "Setup485_AdapterStopBits_Two";	// Два

		public const string Setup485_Interrupt				= "Setup485_Interrupt";				// Соединение с модулем RS-485 прервано. \nПроверьте соединение и режим работы RS-485
		public const string Setup485_ErrorCurrentMode		= "Setup485_ErrorCurrentMode";		// Режим выводов RS485

		/// <summary>
		/// The On and Off keys for the RS485 error current mode are separate from
		/// PiterflowDevice_Lists_OnOff_On and _Off.
		/// </summary>
		public const string Setup485_ErrorCurrentMode_State		= "Setup485_ErrorCurrentMode_State";		// RS485 в режиме обработки сбоев
		public const string Setup485_ErrorCurrentMode_On		= "Setup485_ErrorCurrentMode_On";			// Вкл
		public const string Setup485_ErrorCurrentMode_Off		= "Setup485_ErrorCurrentMode_Off";			// Выкл

        // Токовый выход
        public const string CurrentOutput = "CurrentOutput";                                       // Параметры токового выхода
        public const string CurrentOutputDesc = "CurrentOutputDesc";                               // Описание параметров токового выхода:

		// Обновление ПО HART-модуля
		public const string WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateFile			= "WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateFile";				// Файл обновления микропрограммы:
		public const string WindowCategoriesHARTFirmwareUpdate_Browse						= "WindowCategoriesHARTFirmwareUpdate_Browse";							// Обзор...
		public const string WindowCategoriesHARTFirmwareUpdate_UploadFirmware				= "WindowCategoriesHARTFirmwareUpdate_UploadFirmware";					// Загрузить в ОЗУ прошивку обновления 
		public const string WindowCategoriesHARTFirmwareUpdate_Update						= "WindowCategoriesHARTFirmwareUpdate_Update";							// Обновить
		public const string WindowCategoriesHARTFirmwareUpdate_Interrupt					= "WindowCategoriesHARTFirmwareUpdate_Interrupt";						// Прервать
		/// <summary>
		/// The HART firmware update texts share one long prefix. Every value repeats it in full
		/// because the lookup needs the complete key.
		/// </summary>
		public const string WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateFileNotFound	= "WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateFileNotFound";		// Файл обновления ПО HART-модуля не найден
		public const string WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateFilePathEmpty  = "WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateFilePathEmpty";		// Невозможно запустить обновление - не выбран файл обновления
		public const string WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateFileExceedsLimit = "WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateFileExceedsLimit";	// Файл обновления превышает ограничения по размеру
		public const string WindowCategoriesHARTFirmwareUpdate_ReadUniqueId					= "WindowCategoriesHARTFirmwareUpdate_ReadUniqueId";					// Вычитывание уникального идентификатора из прибора
		public const string WindowCategoriesHARTFirmwareUpdate_FailedToReadUniqueId			= "WindowCategoriesHARTFirmwareUpdate_FailedToReadUniqueId";			// ошибка вычитывания уникального идентификатора
		/// <summary>
		/// The two FailedToWriteDataChunk keys differ only in the Number suffix, and each resolves
		/// to its own text.
		/// </summary>
		public const string WindowCategoriesHARTFirmwareUpdate_FailedToWriteDataChunkNumber	= "WindowCategoriesHARTFirmwareUpdate_FailedToWriteDataChunkNumber";	// при передаче указателя данных обновления
		public const string WindowCategoriesHARTFirmwareUpdate_FailedToWriteDataChunk		= "WindowCategoriesHARTFirmwareUpdate_FailedToWriteDataChunk";			// при передаче данных обновления
		public const string WindowCategoriesHARTFirmwareUpdate_PreambleNotFound				= "WindowCategoriesHARTFirmwareUpdate_PreambleNotFound";				// преамбула не найдена
		public const string WindowCategoriesHARTFirmwareUpdate_ChecksumMismatch				= "WindowCategoriesHARTFirmwareUpdate_ChecksumMismatch";				// несовпадение контрольной суммы
		public const string WindowCategoriesHARTFirmwareUpdate_ByteMismatch					= "WindowCategoriesHARTFirmwareUpdate_ByteMismatch";					// несовпадение байта
		public const string WindowCategoriesHARTFirmwareUpdate_UniqueIdMismatch				= "WindowCategoriesHARTFirmwareUpdate_UniqueIdMismatch";				// Данный файл обновления ПО HART-модуля предназначен для обновления устройства с другим серийным номером
		/// <summary>
		/// The described text of FirmwareFilesGBL has the "description|pattern" form of a file
		/// dialog filter, so the pipe and pattern are part of the translated text.
		/// </summary>
		public const string WindowCategoriesHARTFirmwareUpdate_FirmwareFilesGBL				= "WindowCategoriesHARTFirmwareUpdate_FirmwareFilesGBL";				// Файлы обновления HART-модуля *.gbl|*.gbl
		public const string WindowCategoriesHARTFirmwareUpdate_FirmwareFilesBIN				= "WindowCategoriesHARTFirmwareUpdate_FirmwareFilesBIN";				// блок номер 
		public const string WindowCategoriesHARTFirmwareUpdate_WriteSectionNumber			= "WindowCategoriesHARTFirmwareUpdate_WriteSectionNumber";				// Запись номера секции данных обновления ПО
		public const string WindowCategoriesHARTFirmwareUpdate_WriteFirmwareData			= "WindowCategoriesHARTFirmwareUpdate_WriteFirmwareData";				// Запись параметра данных обновления ПО
		public const string WindowCategoriesHARTFirmwareUpdate_ReadFirmwareAvailable		= "WindowCategoriesHARTFirmwareUpdate_ReadFirmwareAvailable";			// Проверка возможности обновления ПО
		public const string WindowCategoriesHARTFirmwareUpdate_UpdateFirmwareCommand		= "WindowCategoriesHARTFirmwareUpdate_UpdateFirmwareCommand";			// Запись регситра команды перезагрузки для обновления ПО
		public const string WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateGroupDesc		= "WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateGroupDesc";			// Файл обновления:
		public const string WindowCategoriesHARTFirmwareUpdate_FirmwareUpdate				= "WindowCategoriesHARTFirmwareUpdate_FirmwareUpdate";					// Обновление ПО
		public const string WindowCategoriesHARTFirmwareUpdate_FirmwareUploadExecuting		= "WindowCategoriesHARTFirmwareUpdate_FirmwareUploadExecuting";			// Выполняется загрузка прошивки обновления
		public const string WindowCategoriesHARTFirmwareUpdate_FirmwareUploadCompleted		= "WindowCategoriesHARTFirmwareUpdate_FirmwareUploadCompleted";			// Загрузка прошивки обновления выполнена успешно
		public const string WindowCategoriesHARTFirmwareUpdate_FirmwareUploadFailed			= "WindowCategoriesHARTFirmwareUpdate_FirmwareUploadFailed";			// Невозможно записать прошивку обновления
		public const string WindowCategoriesHARTFirmwareUpdate_FirmwareUploadCancelled		= "WindowCategoriesHARTFirmwareUpdate_FirmwareUploadCancelled";			// Загрузка прошивки обновления прервана
		public const string WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateExecuting		= "WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateExecuting";			// ПО HART-модуля успешно обновлено в ОЗУ. Выполняется обновление во флеш-памяти
		public const string WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateCompleted		= "WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateCompleted";			// Операция обновления ПО HART-модуля завершена успешно. Обновление выполнено
		public const string WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateFailed			= "WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateFailed";			// Невозможно обновить ПО HART-модуля
		public const string WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateCancelled		= "WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateCancelled";			// Обновление ПО HART-модуля прервано
		public const string WindowCategoriesHARTFirmwareUpdate_Interface					= "WindowCategoriesHARTFirmwareUpdate_Interface";						// Интерфейс:
		/// <summary>
		/// Interface_Hart, Interface_HartOwen and Interface_RS485 are the three interface choices,
		/// each its own key.
		/// </summary>
		public const string WindowCategoriesHARTFirmwareUpdate_Interface_Hart				= "WindowCategoriesHARTFirmwareUpdate_Interface_Hart";					// HART (стандартная)
		public const string WindowCategoriesHARTFirmwareUpdate_Interface_HartOwen			= "WindowCategoriesHARTFirmwareUpdate_Interface_HartOwen";				// HART (OWEN)
		public const string WindowCategoriesHARTFirmwareUpdate_Interface_RS485				= "WindowCategoriesHARTFirmwareUpdate_Interface_RS485";					// RS485

		// Калибровка HART
		public const string WindowCategoriesHARTCalibration_Group			= "WindowCategoriesHARTCalibration_Group";			// Задание диапазона Qmin...Qmax ч/з HART
		public const string WindowCategoriesHARTCalibration_GroupPurpose	= "WindowCategoriesHARTCalibration_GroupPurpose";	// Диапазоны Qmin...Qmax, С/Ст, кВ/(л/с)

		// Сообщения об ошибке в операции записи для HART
		public const string OperationFailedOnHART			= "OperationFailedOnHART";			// ошибка при записи
		public const string FailedToGetHartId				= "FailedToGetHartId";				// Не удалось считать контрольную сумму ведомого HART-устройства
		public const string FailedToGetPreamble				= "FailedToGetPreamble";			// Не удалось считать преамбулу

		public const string HartCheckSummFailure			= "HartCheckSummFailure";			// Некорректная контрольная сумма
        /// <summary>
        /// The byte numbers in these names are zero-based; the comments count from one. Byte2 is
        /// described as the 3rd byte and Byte6 as the 7th.
        /// </summary>
        public const string HartBytes01Mismatch             = "HartBytes01Mismatch";            // Несоответствие первых двух байт ответа и команде
        public const string HartByte2Mismatch               = "HartByte2Mismatch";              // Несоответствие 3-го байта
        public const string HartByte3Mismatch               = "HartByte3Mismatch";              // Несоответствие 4-го байта
        public const string HartByte6Mismatch               = "HartByte6Mismatch";              // Несоответствие 7-го байта в запросе служебного параметра
        public const string HartByte7Mismatch               = "HartByte7Mismatch";              // Вычитанное и записанное значение служебного параметра не совпадают
        /// <summary>
        /// This key labels a checksum recount attempt and is separate from HartCheckSummFailure.
        /// </summary>
        public const string HartCheckSummRecalcAttempt      = "HartCheckSummRecalcAttempt";     // Делается попытка перепосчитать контрольную сумму и повторить операцию

		public const string EnteredValueShouldBeInRange		= "EnteredValueShouldBeInRange";	// Значение должно находиться в диапазоне

		// Software Id - для того, чтобы как-то различать новые и старые запросы в теле телеграммы
		public const string StringSoftwareId = "StringSoftwareId";

		/// <summary>
		/// The four update error keys (AccessDenied, InvalidUpdate, UnknownError, UpdateAbsent) are
		/// separate from the upload and update result keys above.
		/// </summary>
		public const string WindowCategoriesHARTFirmwareUpdate_AccessDenied		= "WindowCategoriesHARTFirmwareUpdate_AccessDenied";	// Код ошибки данных обновления - доступ запрещен
		public const string WindowCategoriesHARTFirmwareUpdate_InvalidUpdate	= "WindowCategoriesHARTFirmwareUpdate_InvalidUpdate";	// Код ошибки данных обновления - файл обновления не является обновлениие HART-модуля
		public const string WindowCategoriesHARTFirmwareUpdate_UnknownError		= "WindowCategoriesHARTFirmwareUpdate_UnknownError";	// Код ошибки данных обновления - неизвестная ошибка
		public const string WindowCategoriesHARTFirmwareUpdate_UpdateAbsent		= "WindowCategoriesHARTFirmwareUpdate_UpdateAbsent";	// Обновление не существует
		
		// Получение прошивки
		public const string WindowCategoriesHARTFirmwareUpdate_CurrentFirmware		= "WindowCategoriesHARTFirmwareUpdate_CurrentFirmware";		// Текущее ПО HART-модуля: версия
		public const string WindowCategoriesHARTFirmwareUpdate_Firmware4Update		= "WindowCategoriesHARTFirmwareUpdate_Firmware4Update";		// Прошивка для обновления: версия
		public const string WindowCategoriesHARTFirmwareUpdate_UpdateQuery			= "WindowCategoriesHARTFirmwareUpdate_UpdateQuery";			// Обновить программное обеспечение HART-модуля?
		public const string WindowCategoriesHARTFirmwareUpdate_FailedToUpdateFirmware= "WindowCategoriesHARTFirmwareUpdate_FailedToUpdateFirmware";	// Невозможно обновить ПО

		/// <summary>
		/// The RS485 check message is separate from the Setup485_ keys.
		/// </summary>
		public const string CheckingRS485 = "CheckingRS485";						// Проверяем доступность программного обеспечения RS-485

		/// <summary>
		/// The SpecificModbusErrors_ prefix keeps this key apart from the ModbusException_ and
		/// ModbusLogicError_ groups.
		/// </summary>
		public const string SpecificModbusErrors_UnsupportedDeviceFunction	= "SpecificModbusErrors_UnsupportedDeviceFunction";	// Unsupported Device function

		// Полезное в диалоге калибровки:
		public const string HARTCalibr_InvalidGMin = "HARTCalibr_InvalidGMin";									// Некорректное значение Qmin
		public const string HARTCalibr_InvalidGMax = "HARTCalibr_InvalidGMax";									// Некорректное значение Qmax
		public const string HARTCalibr_SetDynamicRangeSuccessfullyCompleted	= "HARTCalibr_SetDynamicRangeSuccessfullyCompleted";	// Установка диапазона Qmin, Qmax и выбор С/Ст по HART завершена успешно

		// WindowGroupCurrentOutput
		public const string CurrentOutput_ParametersRead		= "CurrentOutput_ParametersRead";		// Настройки токового выхода успешно считаны с прибора
		public const string CurrentOutput_ParametersWrite		= "CurrentOutput_ParametersWrite";		// Сохранение настроек токового выхода в базе данных
		public const string CurrentOutput_Qmin					= "CurrentOutput_Qmin";					// Qmin
		/// <summary>
		/// Qmin and Qmax for the current output are separate keys from the HARTCalibr_ Qmin and
		/// Qmax error keys.
		/// </summary>
		public const string CurrentOutput_Qmax					= "CurrentOutput_Qmax";					// Qmax
		public const string CurrentOutput_Write					= "CurrentOutput_Write";				// Записать
		public const string CurrentOutput_ReadingDynamicRange	= "CurrentOutput_ReadingDynamicRange";	// Загрузка диапазона Qmin-Qmax для токового выхода с прибора

		/// <summary>
		/// DischargeMeasureUnits has no description comment. Its text comes only from the resource
		/// entry of that name.
		/// </summary>
		public const string DischargeMeasureUnits				= "DischargeMeasureUnits";

		/// <summary>
		/// The two access view keys label the full and the limited parameter sets.
		/// </summary>
		public const string AllDeviceParameters = "AllDeviceParameters";	// Все параметры
		public const string AccessLimited       = "AccessLimited";		// Ограничен

		/// <summary>
		/// Seven imitation status keys, from None through ADCShort. Each labels one imitation mode
		/// for the device status.
		/// </summary>
		public const string PiterflowDevice_ImitationStatus_None= "PiterflowDevice_ImitationStatus_None";		// Нет
		public const string PiterflowDevice_ImitationStatus_F	= "PiterflowDevice_ImitationStatus_F";			// Ошибка
		public const string PiterflowDevice_ImitationStatus_ADC	= "PiterflowDevice_ImitationStatus_ADC";		// АЦП
		public const string PiterflowDevice_ImitationStatus_Q	= "PiterflowDevice_ImitationStatus_Q";			// Расход
		public const string PiterflowDevice_ImitationStatus_Namur=	"PiterflowDevice_ImitationStatus_Namur";		// #Диагностика по NAMUR
		public const string PiterflowDevice_ImitationStatus_Coil=	"PiterflowDevice_ImitationStatus_Coil";			// Индуктивность
		public const string PiterflowDevice_ImitationStatus_ADCShort="PiterflowDevice_ImitationStatus_ADCShort";	// Замыкание катушки (ДК)

		// Два наборных и один на запись параметра
		public const string PiterflowDevice_ClearInputBuffer		= "PiterflowDevice_ClearInputBuffer";	// Очистка входного буфера
		public const string PiterflowDevice_StoreUserSettings		= "PiterflowDevice_StoreUserSettings";	// Записать текущие параметры
		public const string PiterflowDevice_RestoreUserSettings		= "PiterflowDevice_RestoreUserSettings";// Восстановить сохраненные

		// Параметры сервиса
		public const string PiterflowDevice_ConductivityWhileCalibr	= "PiterflowDevice_ConductivityWhileCalibr";	// Проводимость воды при калибровке: 
		public const string PiterflowDevice_NoWaterThresholdInConductivityUnits	= "PiterflowDevice_NoWaterThresholdInConductivityUnits"; // Пороговое значение проводимости для определения отсутствия воды
		public const string PiterflowDevice_ConductivityFilterTau	= "PiterflowDevice_ConductivityFilterTau";		// Постоянная времени фильтра проводимости при измерении
		public const string PiterflowDevice_ImpulseFilterExtraOption= "PiterflowDevice_ImpulseFilterExtraOption";	// Дополнительный вариант фильтра кода, входящего в состав:
		public const string PiterflowDevice_SetCurrent				= "PiterflowDevice_SetCurrent";					// Установка тока

		// Сообщение о том, что подключен модем HART\Owen
		public const string CurrentOutput_HARTModemOwen			= "CurrentOutput_HARTModemOwen";				// Обнаружен HART-модем (OWEN)

		// WindowPiterflowDataShow - режим просмотра/редактирования данных с прибора
		public const string WindowPiterflowDataViewParams_ViewMode					= "WindowPiterflowDataViewParams_ViewMode";						// Режим просмотра:
		/// <summary>
		/// Three view mode choices and the ViewMode heading key above them, each resolved
		/// separately.
		/// </summary>
		public const string WindowPiterflowDataViewParams_ViewMode_WriteUserSettings= "WindowPiterflowDataViewParams_ViewMode_WriteUserSettings";	// Настроить расходомер
		public const string WindowPiterflowDataViewParams_ViewMode_CopyAllSettings	= "WindowPiterflowDataViewParams_ViewMode_CopyAllSettings";		// Скопировать все настройки
		public const string WindowPiterflowDataViewParams_ViewMode_AllParams	= "WindowPiterflowDataViewParams_ViewMode_AllParams";			// Всё в одной вкладке

		// Параметр ImpulseOutMaxFreq
		public const string PiterflowDevice_ImpulseOutMaxFreq	= "PiterflowDevice_ImpulseOutMaxFreq";			// Максимальная частота Q (выбирается из условия вывода в 80% от максимального)

		// StringProvider - как указывать настройки подключения
		public const string AppSettings_Connection_StopBits		= "AppSettings_Connection_StopBits";
		public const string AppSettings_Connection_ParityCtrl	= "AppSettings_Connection_ParityCtrl";

		/// <summary>
		/// The three parity choices (No, Even, Odd) match one to one the
		/// Setup485_AdapterParityCtrl_ values, but they are distinct keys.
		/// </summary>
		public const string AppSettings_Connection_ParityCtrl_No	= "AppSettings_Connection_ParityCtrl_No";
		public const string AppSettings_Connection_ParityCtrl_Even	= "AppSettings_Connection_ParityCtrl_Even";
		public const string AppSettings_Connection_ParityCtrl_Odd	= "AppSettings_Connection_ParityCtrl_Odd";
		
		/// <summary>
		/// The two stop-bit choices (One, Two) match the Setup485_AdapterStopBits_ values one to
		/// one, under separate keys.
		/// </summary>
		public const string AppSettings_Connection_StopBits_One	= "AppSettings_Connection_StopBits_One";
		public const string AppSettings_Connection_StopBits_Two	= "AppSettings_Connection_StopBits_Two";

		// Параметры Piterflow-прибора
		public const string PiterflowParameters_TechArchPeriod		= "PiterflowParameters_TechArchPeriod";		// Наработка (КП) на дискрету архива, мин
		/// <summary>
		/// T3SoftwareResetMeter and T3SoftwareReset are separate keys, one with the Meter suffix
		/// and one without.
		/// </summary>
		public const string PiterflowParameters_T3SoftwareResetMeter= "PiterflowParameters_T3SoftwareResetMeter";	// T3
		public const string PiterflowParameters_T3SoftwareReset		= "PiterflowParameters_T3SoftwareReset";		// Программный сброс.				
		public const string PiterflowParameters_T3Udiff_Vx6			= "PiterflowParameters_T3Udiff_Vx6";			// Udiff, условных единиц			
		public const string PiterflowParameters_T3Udiff_mV			= "PiterflowParameters_T3Udiff_mV";				// Udiff, милливольт
		public const string PiterflowParameters_T3FlushADCQueue		= "PiterflowParameters_T3FlushADCQueue";		// Очистить фифо				
		public const string PiterflowParameters_T3MCUTemperature	= "PiterflowParameters_T3MCUTemperature";		// Температура микроконтроллера		
		public const string PiterflowParameters_T3OutputCurrent		= "PiterflowParameters_T3OutputCurrent";		// Текущий токовый сигнал, мА		
		/// <summary>
		/// The Brain and Meter suffixes in this group are part of each key, so each board-specific
		/// parameter has its own entry.
		/// </summary>
		public const string PiterflowParameters_T3DischargeImitationBrain	= "PiterflowParameters_T3DischargeImitationBrain";	// Имитация требуемого расхода (плата ИВ)
		public const string PiterflowParameters_T3DischargeFilteredBrain	= "PiterflowParameters_T3DischargeFilteredBrain";	// Отфильтрованный расход (плата ИВ)
		public const string PiterflowParameters_T3DumpingFilterBrain= "PiterflowParameters_T3DumpingFilterBrain";	// Регулировка демпфера (в плате ИВ, %)		
		public const string PiterflowParameters_T3DumpingFilterTapsBrain = "PiterflowParameters_T3DumpingFilterTapsBrain";	//   В плате вычислений Порядок ФНЧ (ILI)		
		public const string PiterflowParameters_T3DischargeZeroingBrain= "PiterflowParameters_T3DischargeZeroingBrain";	// Расход на плате вычислений, помещенный в Ноль		
		public const string PiterflowParameters_T3CoefKBrain		= "PiterflowParameters_T3CoefKBrain";				// Коэффициент K (по относ. U-2), в плате вычислений		
		public const string PiterflowParameters_T3CoefBBrain= "PiterflowParameters_T3CoefBBrain";					// Коэффициент B, в плате вычислений		
		/// <summary>
		/// The Meter suffix here is part of the key, separate from T3DischargeZeroingBrain above.
		/// </summary>
		public const string PiterflowParameters_T3DischargeZeroingMeter	= "PiterflowParameters_T3DischargeZeroingMeter";	// Расход в Ноль (плата измерений)		
		public const string PiterflowParameters_T3ClientOrFactoryMeter	= "PiterflowParameters_T3ClientOrFactoryMeter";		// Заводская/клиентская зона (плата измерений)		
		/// <summary>
		/// This key has the PiterflowDevice_ prefix, while the related T3DumpingFilterTapsBrain
		/// above has the PiterflowParameters_ prefix. The two are different entries, and renaming
		/// either value means renaming its resource entry.
		/// </summary>
		public const string PiterflowDevice_DampingFilterTaps		= "PiterflowDevice_DampingFilterTaps";		// Порядок ФНЧ (ILI)
		public const string PiterflowParameters_T3ResetCause		= "PiterflowParameters_T3ResetCause";		// Вызов сброса			
		public const string PiterflowParameters_T3SampleHoldReloadCnt	= "PiterflowParameters_T3SampleHoldReloadCnt";	// Перезагрузка отсчетов SampleHold		
		public const string PiterflowParameters_T3UdiffCompensation	= "PiterflowParameters_T3UdiffCompensation";	// Компенсация Udiff	

		/// @brief Static function returning the localized string for the given tag.
		public static string GetString(string tag)
		{
			// Tag must not be null. Equals is called on the tag itself, so a null tag throws
			// NullReferenceException here instead of returning an empty text. The comparison is
			// ordinal, so only the zero-length string takes this branch. A tag of spaces or any
			// other non-empty text still goes to the lookup below.
			if (tag.Equals("")) {
				// An empty tag returns an empty text without a lookup. A caller can therefore pass
				// an empty key to mean "no text" and get an empty label.
				return "";
			}
			// The translation comes entirely from App.GetString. This method adds no caching,
			// fallback or formatting, so App.GetString alone decides what an unknown key produces.
			// The result is passed back unchanged.
			string text = App.GetString(tag);
			return text;
		}
	}
}
