/*
 * Builds, sends and checks Modbus request frames for register reads (0x03/0x04), single and
 * multiple register writes (0x06/0x10), and the extended functions 0x14 and 0x48. The entry
 * methods ReadModbus_03_04, WriteModbus_10, WriteModbus_06, ReadWriteModbus_48 and ReadModbus_14
 * split a request into chunks that fit one frame, fill a ModbusProtocolParams object per chunk and
 * pass it to Transaction. Transaction picks the matching CreateModbus_* builder to write the frame
 * into the shared Buffers TxBuffer and sends it through the CommunicationProtocol, retrying on
 * timeout. It then calls CommonAnalyse, which checks the reply in RxBuffer against the request
 * still held in TxBuffer. On success, read data is copied into the caller's array under the
 * caller's lock and byte-swapped per register, while progress and failures go to the channel's
 * logger and failures also fill strLastError and errorcode.
 */
using System;
using Communications;

namespace ProtocolNamespace
{
    // класс реализует протокол Modbus

    class ModbusProtocol
    {
        #region CONSTS

        // константы - функции
        public const Byte FUNCTION_03 = 0x03;		// чтение регистров хранения
        public const Byte FUNCTION_04 = 0x04;		// чтение входных регистров
        public const Byte FUNCTION_06 = 0x06;		// запись 1 регистра
        public const Byte FUNCTION_10 = 0x10;		// запись N регистров
        public const Byte FUNCTION_14 = 0x14;		// чтение номера последнего успешно записанного параметра конфигурации BUR/записи/чтения отдельного параметра конфигурации BUR
        public const Byte FUNCTION_48 = 0x48;		// чтение следующего блока перемнных/переход по ссылке/запись в буфер входных переменных/выдача сенсорной квитанции/запись/чтения отдельного параметра конфигурации BUR

        // константы - сервиса 0x48
        public const UInt16 SERVICE_READ_0X48_REGISTERS = 4;		// константа - код сервиса - чтение следующего блока переменных
        public const UInt16 SERVICE_WRITE_0X48_REGISTERS = 8;		// константа - код сервиса - запись буфера входных переменных

        /// <summary>
        /// GetMaxRegsEnabled uses this as the byte budget for one frame when it works out how many
        /// registers fit in a single request or reply.
        /// </summary>
        public const UInt16 DEFAULT_MODBUS_SIZE = 256;				// максимально допустимый размер пакета, определяемый документом по протоколу модбаса

        // константы - возможные ошибки
        public const Byte no_error = 0x00;
        public const Byte illegal_function = 0x01;					// недопустимый код функции
        public const Byte illegal_data_address = 0x02;				// недопустимый адрес данных
        public const Byte illegal_data_value = 0x03;				// назначенный тип файла не соответствует принятой функции приложения
        public const Byte slave_device_failure = 0x04;				// запрос не может быть выполнен по причине ошибки в сегменте памяти
        public const Byte acknowledge = 0x05;						// подттвеерждение приемки программы (ответ на запрос в файлах)
        public const Byte slave_device_busy = 0x06;					// подчиненное устройство занято выполнением другой загрузки программы
        public const Byte empty1 = 0x07;							// пусто
        public const Byte memory_parity_error = 0x08;				// ошибка контроля паритета в файле
        public const Byte empty2 = 0x09;							// пусто
        public const Byte gateway_path_anavalible = 0x0A;			// шлюз перегружен или неправильно сконфигурирован
        public const Byte gateway_target_device_failure_to_responde = 0x0B;     // целевое устройство недоступно

        #endregion // CONSTS

        #region MODBUS PROTOCOL PARAMETERS
        /// <summary>
        /// The high bit of the function byte marks a device exception reply, and CommonAnalyse
        /// tests RxBuffer[1] against the same 0x80 mask; the constant is also stored into errorcode
        /// for faults detected on this side.
        /// </summary>
        public const Byte error_modbus = 0x80;
        #endregion // MODBUS PROTOCOL PARAMETERS

        #region INTERNAL FUNCTIONS

        // функция возвращает максимальное количество регистров, определяемое протоколом (стандартным модбасом или другим)
        public static UInt16 GetMaxRegsEnabled( CommunicationParams.tProtocol protoType, bool write )
        {
            // The frame budget starts at the 256-byte Modbus limit, and the two HART peer-to-peer
            // protocol types lower it to 228 bytes before the per-frame overhead is taken off.
            UInt16 ret_size = DEFAULT_MODBUS_SIZE;

            if ( protoType == CommunicationParams.tProtocol.hart_peer_to_peer ||
                 protoType == CommunicationParams.tProtocol.hart_peer_to_peer_owen )
                ret_size = 228;
            // A write request carries the data, so the request framing is subtracted; a read
            // request is small, so the reply framing that wraps the returned data is subtracted
            // instead.
            if ( write )
            {
                    // Write overhead is 9 bytes (address, function, start address, register count,
                    // byte count, CRC), leaving (256 - 9) / 2 = 123 registers for plain Modbus and
                    // (228 - 9) / 2 = 109 for HART, with integer division dropping the odd byte.
                    return (UInt16)( ( ret_size - 1 /* адрес устройства*/ - 1 /* код функции */ - 2 /* адрес */ -2 /* число регистров */ -1 /* число байт */ - 2 /* контрольная сумма */ ) / 2 );
            }
            else
            {
                    // Read reply overhead is 5 bytes (address, function, byte count, CRC), leaving
                    // (256 - 5) / 2 = 125 registers for plain Modbus and (228 - 5) / 2 = 111 for
                    // HART.
                    return (UInt16)( ( ret_size - 1 /* адрес устройства*/ - 1 /* код функции */ - 1 /* число байт */  - 2 /* контрольная сумма */ ) / 2 );
            }
        } // GetMaxRegsEnabled

        // преобразует имя метода в читаемую строку
        internal static string GetMethodName( System.Reflection.MethodBase b )
        {
            // MethodBase.ToString yields the return type, a space, then the name and the parameter
            // types in parentheses, for example "Void Foo(Int32, System.String)".
            string r = b.ToString();
            int index;
            int index1;
            int index2;

            // Everything up to and including the first space is dropped, which removes the return
            // type and leaves "Foo(Int32, System.String)"; with no space the string is kept whole.
            index = r.IndexOf( " " );
            if ( index != -1 )
            {
                r = r.Remove( 0, index + 1 );
            }
            // Both parentheses must be present and in order before the parameter list is touched,
            // so a string without a parameter list passes through unchanged.
            index1 = r.IndexOf( "(" );
            index2 = r.IndexOf( ")" );
            if ( index1 != -1 && index2 != -1 &&
                 index2 > index1 )
            {
                // The text between the parentheses is removed, so "Foo(Int32, System.String)"
                // becomes "Foo()"; for an empty list index2 - index1 is 1 and nothing is removed.
                r = r.Remove( index1 + 1, ( index2 - index1 - 1 ) );
                if ( ( index2 - index1 ) > 1 )
                {
                    // The placeholder "..." goes in only when parameters were removed, giving
                    // "Foo(...)", while a method that had none keeps "Foo()".
                    r = r.Insert( index1 + 1, "..." );
                }
            }
            // The class name comes from a new instance's runtime type, which gives
            // "ModbusProtocol"; the result looks like "ModbusProtocol : Foo(...) : " and already
            // ends with the separator that NotifyException relies on when it appends the message.
            ModbusProtocol k = new ModbusProtocol();
            return k.GetType().Name + " : " + r + " : ";
        } // GetMethodName

        // регистрация исключения
        internal static void NotifyException( CommonNamespace.ILogger logger, string method, string exception )
        {
            // With no logger the exception is not reported anywhere; callers still get the error
            // through their return value and strLastError, so this helper never throws or returns
            // a result.
            if ( logger != null )
            {
                // слать информациюэ
                logger.OnException( CommonNamespace.ILoggerDescription.ExceptionSource.ModbusProtocol,
                                    method + exception );
            }
        } // NotifyException

        // регистрация информации
        internal static void NotifyInformation( CommonNamespace.ILogger logger, string strmessage )
        {
            // As in NotifyException, a null logger makes this a no-op, so the entry methods can
            // log chunk progress without checking for a logger themselves.
            if ( logger != null )
            {
                // слать информациюэ
                logger.OnInformation( CommonNamespace.ILoggerDescription.ExceptionSource.ModbusProtocol,
                                      strmessage );
            }
        } // NotifyInformation

        // возвращает ошибку
        // ModbusProtocol - 0 - все хорошо 
        // ModbusProtocol - 1 - таймаут после выполнения всех попыток
        // ModbusProtocol - 2 - логическая ошибка
        internal static CommonNamespace.ILoggerDescription.TypeError ReadModbus_03_04( CommunicationProtocol tp,
                                                                                       CommunicationParams.tProtocol protoType,
                                                                                       int repeatTimeoutMs,
                                                                                       int repeatCnt,
                                                                                       Buffers bufPar,
                                                                                       Byte netAddr,
                                                                                       Byte func,
                                                                                       UInt16 Addr,
                                                                                       UInt32 Regs,
                                                                                       Byte[] dest,
                                                                                       UInt32 destoffset,
                                                                                       ref Byte errorcode,
                                                                                       ModbusExtendErrors extErrors,
                                                                                       ref string strLastError,
                                                                                       Object sync )
        {
            // The three counters track the next start address, the size of the current chunk and
            // how many registers are still to read; the whole request is the caller's Regs.
            string str = "";
            // LastAddr is 32-bit so that adding chunk sizes never wraps here; it is narrowed to 16
            // bits only when placed in param.AddrR.
            UInt32 LastAddr = Addr;
            UInt32 ReadRegs = Regs;
            UInt32 RegsYet = Regs;
            CommonNamespace.ILoggerDescription.TypeError iRet = CommonNamespace.ILoggerDescription.TypeError.no_error;
            // The read limit is 125 registers per frame for plain Modbus and 111 for the HART
            // variants, as worked out in GetMaxRegsEnabled.
            UInt16 MaxAvailableRegs = GetMaxRegsEnabled( protoType, false );
            // One params object is reused for every chunk; every field Transaction reads is set
            // again on each pass, so no value leaks from one chunk into the next.
            ModbusProtocolParams param = new ModbusProtocolParams();

            // With Regs equal to zero the loop body never runs and no_error is returned without
            // any traffic on the channel.
            while ( RegsYet > 0 )
            {
                // Stop and connection state are checked before each chunk; breaking out leaves
                // iRet as commerror_error, which the final return hands back, with strLastError
                // holding the reason.
                if ( tp.Channel.Stop )
                {
                    strLastError = CommonNamespace.StringProvider.GetString( "CommunicationChannel_Stop" );
                    iRet = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                    break;
                }
                if ( !tp.Channel.Connected )
                {
                    strLastError = String.Format( "{0} : {1}", tp.Channel.StrName, CommonNamespace.StringProvider.GetString( "CommunicationChannel_Closed" ) );
                    iRet = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                    break;
                }
                // Example for plain Modbus with Regs = 300: the chunks are 125, 125 and 50
                // registers, each sent as its own request.
                if ( RegsYet > MaxAvailableRegs )
                {
                    ReadRegs = MaxAvailableRegs;
                }
                else
                {
                    ReadRegs = RegsYet;
                }
                param.netAddr = netAddr;
                param.func = func;
                param.AddrR = (UInt16)( LastAddr );
                param.RegsR = ReadRegs;
                // The write-side fields are cleared because Transaction builds a 0x03/0x04 frame
                // only from the read fields.
                param.AddrW = 0;
                param.RegsW = 0;
                param.src = null;
                param.srcoffset = 0;
                param.dest = dest;
                // Each chunk lands after the bytes already filled: with destoffset 10 and Regs
                // 300, the second chunk starts at 10 + (300 - 175) * 2 = 260 in dest.
                param.destoffset = destoffset + ( ( Regs - RegsYet ) * 2 );
                param.bufPar = bufPar;
                param.tp = tp;
                param.protoType = protoType;
                param.repeatTimeoutMs = repeatTimeoutMs;
                param.repeatCnt = repeatCnt;
                // Transaction takes this object as a lock while it copies reply data into dest, so
                // other code that reads dest can hold the same lock to avoid seeing a half-written
                // chunk.
                param.RSync = sync;
                str = "";
                str += String.Format( "{0} {1} ({2} {3})",
                                      CommonNamespace.StringProvider.GetString( "ModbusInformation_ReadRegistersFromAddr" ), param.AddrR,
                                      CommonNamespace.StringProvider.GetString( "ModbusInformation_RegistersAmount" ), param.RegsR );

                // Each chunk is logged as an information message with its start address and
                // register count before it is sent.
                NotifyInformation( param.tp.Logger, str );

                // The first failing chunk ends the whole read and its error is returned at once;
                // data from chunks that already succeeded stays in dest.
                if ( ( iRet = Transaction( param, ref errorcode, extErrors, ref strLastError ) ) != CommonNamespace.ILoggerDescription.TypeError.no_error )
                {
                    return iRet;
                }

                // The address and the remaining count move forward only after a successful
                // transaction, so the loop ends exactly when every requested register has been
                // read.
                LastAddr += ReadRegs;
                RegsYet -= ReadRegs;
            }

            return iRet;
        } // ReadModbus_03_04

        // функция посылает в устройство указанный буфер
        // ModbusProtocol - 0 - все хорошо 
        // ModbusProtocol - 1 - таймаут после выполнения всех попыток
        // ModbusProtocol - 2 - логическая ошибка
        internal static CommonNamespace.ILoggerDescription.TypeError WriteModbus_10( CommunicationProtocol tp,
                                                                                      CommunicationParams.tProtocol protoType,
                                                                                      int repeatTimeoutMs,
                                                                                      int repeatCnt,
                                                                                      Buffers bufPar,
                                                                                      Byte netAddr,
                                                                                      Byte func,
                                                                                      UInt16 Addr,
                                                                                      UInt32 Regs,
                                                                                      Byte[] src,
                                                                                      UInt32 srcoffset,
                                                                                      ref Byte errorcode,
                                                                                      ModbusExtendErrors extErrors,
                                                                                      ref string strLastError,
                                                                                      Object sync )
        {
            // Same chunking scheme as ReadModbus_03_04, applied to the write side of
            // ModbusProtocolParams and to the source buffer.
            string str = "";
            UInt32 LastAddr = Addr;
            UInt32 WriteRegs = Regs;
            UInt32 RegsYet = Regs;
            CommonNamespace.ILoggerDescription.TypeError iRet = CommonNamespace.ILoggerDescription.TypeError.no_error;
            // The write limit is 123 registers per frame for plain Modbus and 109 for the HART
            // variants, two fewer than a read because the request also carries the start address,
            // register count and byte count.
            UInt16 MaxAvailableRegs = GetMaxRegsEnabled( protoType, true );
            ModbusProtocolParams param = new ModbusProtocolParams();
            // With Regs equal to zero nothing is sent and no_error is returned.
            while ( RegsYet > 0 )
            {
                // A stop request or a closed channel between chunks ends the write with
                // commerror_error; registers from earlier chunks have already been written on the
                // device.
                if ( tp.Channel.Stop )
                {
                    strLastError = CommonNamespace.StringProvider.GetString( "CommunicationChannel_Stop" );
                    iRet = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                    break;
                }
                if ( !tp.Channel.Connected )
                {
                    strLastError = String.Format( "{0} : {1}", tp.Channel.StrName, CommonNamespace.StringProvider.GetString( "CommunicationChannel_Closed" ) );
                    iRet = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                    break;
                }
                // Example for plain Modbus with Regs = 250: chunks of 123, 123 and 4 registers.
                if ( RegsYet > MaxAvailableRegs )
                {
                    WriteRegs = MaxAvailableRegs;
                }
                else
                {
                    WriteRegs = RegsYet;
                }

                param.netAddr = netAddr;
                param.func = func;
                // The read fields are cleared because a write function only uses AddrW, RegsW and
                // src when Transaction builds the frame.
                param.AddrR = 0;
                param.RegsR = 0;
                param.AddrW = (UInt16)( LastAddr );
                param.RegsW = WriteRegs;
                param.src = src;
                // The source offset advances by two bytes per register already sent: after a first
                // chunk of 123 registers the second starts at srcoffset + 246.
                param.srcoffset = srcoffset + ( ( Regs - RegsYet ) * 2 );
                param.dest = null;
                param.destoffset = 0;
                param.bufPar = bufPar;
                param.tp = tp;
                param.protoType = protoType;
                param.repeatTimeoutMs = repeatTimeoutMs;
                param.repeatCnt = repeatCnt;
                // The write path stores the caller's lock in WSync, whereas Transaction locks
                // RSync only when it copies read data into dest.
                param.WSync = sync;
                str = "";
                str += String.Format( "{0} {1} ({2} {3})",
                                      CommonNamespace.StringProvider.GetString( "ModbusInformation_WriteRegistersFromAddr" ), param.AddrW,
                                      CommonNamespace.StringProvider.GetString( "ModbusInformation_RegistersAmount" ), param.RegsW );

                NotifyInformation( param.tp.Logger, str );

                // A failed chunk returns at once, leaving later registers unwritten.
                if ( ( iRet = Transaction( param, ref errorcode, extErrors, ref strLastError ) ) != CommonNamespace.ILoggerDescription.TypeError.no_error )
                {
                    return iRet;
                }

                // The address and remaining count advance only after the device has acknowledged
                // the chunk.
                LastAddr += WriteRegs;
                RegsYet -= WriteRegs;
            }

            return iRet;
        }// WriteModbus_10

        // записывает один регистр
        // ModbusProtocol - 0 - все хорошо 
        // ModbusProtocol - 1 - таймаут после выполнения всех попыток
        // ModbusProtocol - 2 - логическая ошибка
        internal static CommonNamespace.ILoggerDescription.TypeError WriteModbus_06( CommunicationProtocol tp,
                                                                                      CommunicationParams.tProtocol protoType,
                                                                                      int repeatTimeoutMs,
                                                                                      int repeatCnt,
                                                                                      Buffers bufPar,
                                                                                      Byte netAddr,
                                                                                      Byte func,
                                                                                      UInt16 Addr,
                                                                                      UInt16 Reg2Write,  // значение для записи в регистр
                                                                                      UInt32 srcoffset,
                                                                                      ref Byte errorcode,
                                                                                      ModbusExtendErrors extErrors,
                                                                                      ref string strLastError,
                                                                                      Object sync )
        {
            // Exactly one register is written, so the loop below runs at most once: the limit from
            // GetMaxRegsEnabled can never be smaller than 1.
            UInt32 Regs = 1;
            // The value is stored low byte first in a two-byte buffer, the same per-register
            // layout that the frame builders expect in src; for Reg2Write = 0x1234 tmpBuf is
            // {0x34, 0x12}, and the builder swaps it so the wire carries 0x12 0x34.
            Byte[] tmpBuf = new Byte[] { (Byte)( Reg2Write % 256 ), (Byte)( ( Reg2Write >> 8 ) % 256 ) };
            string str = "";
            UInt32 LastAddr = Addr;
            UInt32 WriteRegs = Regs;
            UInt32 RegsYet = Regs;
            CommonNamespace.ILoggerDescription.TypeError iRet = CommonNamespace.ILoggerDescription.TypeError.no_error;
            // Computed for symmetry with the other writers; with Regs fixed at 1 the comparison
            // below always picks RegsYet.
            UInt16 MaxAvailableRegs = GetMaxRegsEnabled( protoType, true );
            ModbusProtocolParams param = new ModbusProtocolParams();

            // The Stop and connection checks run once before the single transaction; either one
            // returns commerror_error with nothing sent.
            while ( RegsYet > 0 )
            {
                if ( tp.Channel.Stop )
                {
                    strLastError = CommonNamespace.StringProvider.GetString( "CommunicationChannel_Stop" );
                    iRet = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                    break;
                }
                if ( !tp.Channel.Connected )
                {
                    strLastError = String.Format( "{0} : {1}", tp.Channel.StrName, CommonNamespace.StringProvider.GetString( "CommunicationChannel_Closed" ) );
                    iRet = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                    break;
                }
                if ( RegsYet > MaxAvailableRegs )
                {
                    WriteRegs = MaxAvailableRegs;
                }
                else
                {
                    WriteRegs = RegsYet;
                }
                param.netAddr = netAddr;
                // The function byte comes from the caller and Transaction dispatches on it, so
                // FUNCTION_06 builds the single-register frame while FUNCTION_10 would send the
                // same value as a one-register multiple write.
                param.func = func;
                param.AddrR = 0;
                param.RegsR = 0;
                param.AddrW = (UInt16)LastAddr;
                param.RegsW = WriteRegs;
                // The frame data comes from the local two-byte buffer, not from a caller array,
                // and the offset added to its index is the caller's srcoffset.
                param.src = tmpBuf;
                param.srcoffset = srcoffset + ( ( Regs - RegsYet ) * 2 );
                param.dest = null;
                param.destoffset = 0;
                param.bufPar = bufPar;
                param.tp = tp;
                param.protoType = protoType;
                param.repeatTimeoutMs = repeatTimeoutMs;
                param.repeatCnt = repeatCnt;
                param.WSync = sync;
                str = "";
                str += String.Format( "{0} {1} ({2} {3})",
                                      CommonNamespace.StringProvider.GetString( "ModbusInformation_WriteRegistersFromAddr" ), param.AddrW,
                                      CommonNamespace.StringProvider.GetString( "ModbusInformation_RegistersAmount" ), param.RegsW );

                NotifyInformation( param.tp.Logger, str );

                // The result of the single transaction is returned directly on failure; on success
                // the loop ends because RegsYet drops to zero.
                if ( ( iRet = Transaction( param, ref errorcode, extErrors, ref strLastError ) ) != CommonNamespace.ILoggerDescription.TypeError.no_error )
                {
                    return iRet;
                }

                LastAddr += WriteRegs;
                RegsYet -= WriteRegs;
            }

            return iRet;
        }// WriteModbus_06

        // записывает и считывает регистры
        // ModbusProtocol - 0 - все хорошо 
        // ModbusProtocol - 1 - таймаут после выполнения всех попыток
        // ModbusProtocol - 2 - логическая ошибка
        internal static CommonNamespace.ILoggerDescription.TypeError ReadWriteModbus_48( CommunicationProtocol tp,
                                                                                          CommunicationParams.tProtocol protoType,
                                                                                          int repeatTimeoutMs,
                                                                                          int repeatCnt,
                                                                                          Buffers bufPar,
                                                                                          Byte netAddr,
                                                                                          ref UInt16 transactionId,
                                                                                          UInt16 AddrR,
                                                                                          UInt32 RegsR,
                                                                                          Byte[] dest,
                                                                                          UInt32 destoffset,
                                                                                          UInt16 AddrW,
                                                                                          UInt32 RegsW,
                                                                                          Byte[] src,
                                                                                          ref Byte errorcode,
                                                                                          int extendedBufSize,
                                                                                          ModbusExtendErrors extErrors,
                                                                                          ref string strLastError,
                                                                                          Object sync )
        {
            // Reading and writing advance independently in the same loop: each request carries one
            // read chunk and one write chunk, and each side keeps its own address and remaining
            // count.
            string str = "";
            UInt32 LastAddrR = AddrR;
            UInt32 LastAddrW = AddrW;
            UInt32 ReadRegs = RegsR;
            UInt32 RegsYetR = RegsR;
            UInt32 WriteRegs = RegsW;
            UInt32 RegsYetW = RegsW;
            // The per-frame limit here comes from extendedBufSize rather than GetMaxRegsEnabled;
            // an extended buffer of 256 bytes gives 128 registers.
            UInt16 MaxAvailableRegs = (UInt16)( extendedBufSize / 2 );
            CommonNamespace.ILoggerDescription.TypeError iRet = CommonNamespace.ILoggerDescription.TypeError.no_error;

            ModbusProtocolParams param = new ModbusProtocolParams();
            // The loop runs while either side still has registers left, so when one side finishes
            // first the following requests carry a zero count for that side.
            while ( ( RegsYetR > 0 ) || ( RegsYetW > 0 ) )
            {
                // As in the other entry methods, a stop or a closed channel ends the exchange with
                // commerror_error before the next combined request.
                if ( tp.Channel.Stop )
                {
                    strLastError = CommonNamespace.StringProvider.GetString( "CommunicationChannel_Stop" );
                    iRet = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                    break;
                }
                if ( !tp.Channel.Connected )
                {
                    strLastError = String.Format( "{0} : {1}", tp.Channel.StrName, CommonNamespace.StringProvider.GetString( "CommunicationChannel_Closed" ) );
                    iRet = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                    break;
                }

                // Four registers of the frame are kept back on the read side; with 128 available a
                // chunk reads at most 124 registers.
                if ( RegsYetR > ( MaxAvailableRegs - 4 ) )
                {
                    ReadRegs = (UInt16)( MaxAvailableRegs - 4 );
                }
                else
                {
                    ReadRegs = RegsYetR;
                }
                // Eight registers are kept back on the write side; with 128 available a chunk
                // writes at most 120, so with RegsR = 300 and RegsW = 200 the passes read
                // 124/124/52 and write 120/80/0.
                if ( RegsYetW > ( MaxAvailableRegs - 8 ) )
                {
                    WriteRegs = (UInt16)( MaxAvailableRegs - 8 );
                }
                else
                {
                    WriteRegs = RegsYetW;
                }

                param.netAddr = netAddr;
                // The function is fixed here, so Transaction always routes this request to
                // CreateModbus_48 and, on success, copies read data from offset 6 of the reply.
                param.func = FUNCTION_48;
                param.AddrR = (UInt16)LastAddrR;
                param.RegsR = ReadRegs;
                param.AddrW = (UInt16)LastAddrW;
                param.RegsW = WriteRegs;
                param.src = src;
                // The write offset is measured from the start of src, since this method takes no
                // source offset: the second chunk above starts at byte 240.
                param.srcoffset = ( RegsW - RegsYetW ) * 2;
                param.dest = dest;
                // The read offset advances by two bytes per register already received, added to
                // the caller's destoffset.
                param.destoffset = destoffset + ( ( RegsR - RegsYetR ) * 2 );
                param.bufPar = bufPar;
                param.tp = tp;
                param.protoType = protoType;
                param.repeatTimeoutMs = repeatTimeoutMs;
                param.repeatCnt = repeatCnt;
                // The same lock object serves both directions because one transaction both
                // consumes src and fills dest.
                param.RSync = sync;
                param.WSync = sync;
                str = "";
                // The log line describes both halves of the combined request, joined with a
                // semicolon.
                str += String.Format( "{0} {1} ({2} {3})",
                                      CommonNamespace.StringProvider.GetString( "ModbusInformation_ReadRegistersFromAddr" ), param.AddrR,
                                      CommonNamespace.StringProvider.GetString( "ModbusInformation_RegistersAmount" ), param.RegsR );
                str += "; ";
                str += String.Format( "{0} {1} ({2} {3})",
                                      CommonNamespace.StringProvider.GetString( "ModbusInformation_WriteRegistersFromAddr" ), param.AddrW,
                                      CommonNamespace.StringProvider.GetString( "ModbusInformation_RegistersAmount" ), param.RegsW );

                NotifyInformation( param.tp.Logger, str );

                // Each transaction also increments the protocol object's TransactionId inside
                // CreateModbus_48, including on retries.
                if ( ( iRet = Transaction( param, ref errorcode, extErrors, ref strLastError ) ) != CommonNamespace.ILoggerDescription.TypeError.no_error )
                {
                    return iRet;
                }

                // Both sides advance by their own chunk size, which is zero for a side that has
                // already finished.
                LastAddrR += ReadRegs;
                RegsYetR -= ReadRegs;
                LastAddrW += WriteRegs;
                RegsYetW -= WriteRegs;
            }

            return iRet;
        }// ReadWriteModbus_48

        // Запрашивает конфигурационные параметры
        internal static CommonNamespace.ILoggerDescription.TypeError ReadModbus_14( CommunicationProtocol tp,
                                                                                      CommunicationParams.tProtocol protoType,
                                                                                      int repeatTimeoutMs,
                                                                                      int repeatCnt,
                                                                                      Buffers bufPar,
                                                                                      Byte netAddr,
                                                                                      UInt16 FileNo,
                                                                                      UInt16 RecNo,
                                                                                      UInt16 RecLen,
                                                                                      Byte[] dest,
                                                                                      ref Byte errorcode,
                                                                                      ModbusExtendErrors extErrors,
                                                                                      ref string strLastError,
                                                                                      Object sync )
        {
            CommonNamespace.ILoggerDescription.TypeError iRet = CommonNamespace.ILoggerDescription.TypeError.no_error;
            ModbusProtocolParams param = new ModbusProtocolParams();

            // This request is sent as a single transaction without chunking, after the same stop
            // and connection checks as the other entry methods.
            if ( tp.Channel.Stop )
            {
                strLastError = CommonNamespace.StringProvider.GetString( "CommunicationChannel_Stop" );
                return iRet = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            }
            if ( !tp.Channel.Connected )
            {
                strLastError = String.Format( "{0} : {1}", tp.Channel.StrName, CommonNamespace.StringProvider.GetString( "CommunicationChannel_Closed" ) );
                return iRet = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            }

            param.netAddr = netAddr;
            param.func = FUNCTION_14;
            // The file and record numbers are read only by CreateModbus_14, which places them in
            // the frame header.
            param.Fileno = FileNo;
            param.Recno = RecNo;
            // RecLen is carried in RegsR, so it is both the record length sent to the device and
            // the number of registers copied into dest after a successful reply (RecLen * 2
            // bytes).
            param.RegsR = RecLen;
            param.src = null;
            param.srcoffset = 0;
            param.dest = dest;
            // The reply is always copied to the start of dest, since there is no offset parameter.
            param.destoffset = 0;
            param.bufPar = bufPar;
            param.tp = tp;
            param.protoType = protoType;
            param.repeatTimeoutMs = repeatTimeoutMs;
            param.repeatCnt = repeatCnt;
            param.RSync = sync;

            // Either branch returns the result of Transaction.
            if ( ( iRet = Transaction( param, ref errorcode, extErrors, ref strLastError ) ) != CommonNamespace.ILoggerDescription.TypeError.no_error )
            {
                return iRet;
            }
            return iRet;
        }// ReadModbus_14

        // формирует буфер для запроса регистров
        // ModbusProtocol - возвращает результат формирования буфера. 0 - все хорошо. 
        // ModbusProtocol - 1 - неизвестная ошибка, 
        // ModbusProtocol - 2 - буфер не достаточного размера
        private static CommonNamespace.ILoggerDescription.TypeError CreateModbus_03_04( Byte netAddr,
                                                                                      Byte func,
                                                                                      UInt16 Addr,
                                                                                      UInt16 Regs,
                                                                                      Buffers bufPar,
                                                                                      CommonNamespace.ILogger ilogger )
        {
            // The result starts as no_error and changes only when building the frame throws.
            UInt16 CheckSumm = 0;
            CommonNamespace.ILoggerDescription.TypeError iRet = CommonNamespace.ILoggerDescription.TypeError.no_error;

            try
            {
                // TxLength is reset first and raised only once the fields are in place, so an
                // exception part way through leaves TxLength at zero rather than describing a
                // partial frame.
                bufPar.TxLength = 0;

                // Fields after the device address and function are written big-endian; for netAddr
                // 1, func 3, Addr 0x0010 and Regs 2 the frame is 01 03 00 10 00 02 followed by the
                // CRC, 8 bytes in all.
                bufPar.TxBuffer[0] = netAddr;
                /* device address */
                bufPar.TxBuffer[1] = func;
                /* function number */
                bufPar.TxBuffer[2] = (Byte)( Addr >> 8 );
                /* address */
                bufPar.TxBuffer[3] = (Byte)( Addr );
                /* address */
                bufPar.TxBuffer[4] = (Byte)( Regs >> 8 );
                /* regs count */
                bufPar.TxBuffer[5] = (Byte)( Regs );
                /* regs count */
                bufPar.TxLength = 6;
                // The CRC covers the first 6 bytes and is appended low byte first; CommonAnalyse
                // later reads the register count back out of TxBuffer[4] and TxBuffer[5] to work
                // out the expected reply length.
                CheckSumm = CommonNamespace.CheckSumm.Crc16( bufPar.TxBuffer, bufPar.TxLength );
                bufPar.TxBuffer[6] = (Byte)( CheckSumm );
                bufPar.TxBuffer[7] = (Byte)( CheckSumm >> 8 );
                bufPar.TxLength += 2;
            }
            catch ( Exception e )
            {
                // Any exception, such as an index beyond the end of TxBuffer, is logged under this
                // method's name and turned into logicerror_error, which Transaction returns
                // without retrying.
                NotifyException( ilogger,
                                 GetMethodName( System.Reflection.MethodBase.GetCurrentMethod() ),
                                 e.Message );
                iRet = CommonNamespace.ILoggerDescription.TypeError.logicerror_error;
            }

            return iRet;
        } // CreateModbus_03_04

        // Формирует буфер модбаса sample 16
        // ModbusProtocol - возвращает результат формирования буфера. 0 - все хорошо. 
        // ModbusProtocol - 1 - неизвестная ошибка, 
        // ModbusProtocol - 2 - буфер не достаточного размера
        private static CommonNamespace.ILoggerDescription.TypeError CreateModbus_10( Byte netAddr,
                                                                                       UInt16 AddrW,
                                                                                       UInt16 RegsW,
                                                                                       Byte[] src,
                                                                                       UInt32 srcoffset,
                                                                                       Buffers bufPar,
                                                                                       CommonNamespace.ILogger ilogger )
        {
            // The frame is a 7-byte header, then two bytes per register, then the CRC, so its
            // length is 9 + 2 * RegsW bytes: 255 for the plain Modbus limit of 123 registers.
            int i;
            UInt16 CheckSumm = 0;
            CommonNamespace.ILoggerDescription.TypeError iRet = CommonNamespace.ILoggerDescription.TypeError.no_error;

            try
            {
                bufPar.TxLength = 0;
                // The function code is fixed to 0x10 here regardless of what func the caller
                // passed; Transaction only calls this builder when func is FUNCTION_10.
                bufPar.TxBuffer[0] = netAddr;
                /* device address */
                bufPar.TxBuffer[1] = FUNCTION_10;
                /* function number */
                bufPar.TxBuffer[2] = (Byte)( AddrW >> 8 );
                /* address */
                bufPar.TxBuffer[3] = (Byte)( AddrW );
                /* address */
                bufPar.TxBuffer[4] = (Byte)( RegsW >> 8 );
                /* regs count */
                bufPar.TxBuffer[5] = (Byte)( RegsW );
                /* regs count */
                bufPar.TxBuffer[6] = (Byte)( RegsW * 2 );
                /* bytes count */
                bufPar.TxLength = 7;
                // Each register in src is stored low byte first and is swapped to big-endian on
                // the wire: src bytes {0x34, 0x12} are sent as 0x12 0x34.
                for ( i = 0; i < RegsW; i++ )
                {
                    bufPar.TxBuffer[bufPar.TxLength] = src[srcoffset + ( i * 2 ) + 1];
                    bufPar.TxBuffer[bufPar.TxLength + 1] = src[srcoffset + ( i * 2 )];
                    bufPar.TxLength += 2;
                }
                // The CRC covers the header and all data bytes and is placed directly after the
                // data, low byte first, after which TxLength counts the whole frame.
                CheckSumm = CommonNamespace.CheckSumm.Crc16( bufPar.TxBuffer, bufPar.TxLength );
                bufPar.TxBuffer[bufPar.TxLength] = (Byte)( CheckSumm );
                bufPar.TxBuffer[bufPar.TxLength + 1] = (Byte)( CheckSumm >> 8 );
                bufPar.TxLength += 2;
            }
            catch ( Exception e )
            {
                // Reading past the end of src or writing past TxBuffer raises an exception that
                // ends up here as logicerror_error.
                NotifyException( ilogger,
                                 GetMethodName( System.Reflection.MethodBase.GetCurrentMethod() ),
                                 e.Message );
                iRet = CommonNamespace.ILoggerDescription.TypeError.logicerror_error;
            }
            return iRet;
        } // CreateModbus_10

        // Формирует буфер модбаса sample 06
        // ModbusProtocol - возвращает результат формирования буфера. 0 - все хорошо. 
        // ModbusProtocol - 1 - неизвестная ошибка, 
        // ModbusProtocol - 2 - буфер не достаточного размера
        private static CommonNamespace.ILoggerDescription.TypeError CreateModbus_06( Byte netAddr,
                                                                                     UInt16 AddrW,
                                                                                     UInt16 RegsW,
                                                                                     Byte[] src,
                                                                                     UInt32 srcoffset,
                                                                                     Buffers bufPar,
                                                                                     CommonNamespace.ILogger ilogger )
        {
            // Unlike the 0x10 frame there is no count or byte-count field: the register value
            // follows the address directly.
            int i;
            UInt16 CheckSumm = 0;
            CommonNamespace.ILoggerDescription.TypeError iRet = CommonNamespace.ILoggerDescription.TypeError.no_error;

            try
            {
                bufPar.TxLength = 0;
                // The function code is fixed to 0x06 even though Transaction passes only the write
                // fields.
                bufPar.TxBuffer[0] = netAddr;
                /* device address */
                bufPar.TxBuffer[1] = FUNCTION_06;
                /* function number */
                bufPar.TxBuffer[2] = (Byte)( AddrW >> 8 );
                /* address */
                bufPar.TxBuffer[3] = (Byte)( AddrW );
                /* address */
                bufPar.TxLength = 4;
                // Data bytes start at offset 4; with RegsW = 1 the frame is device address,
                // function, two address bytes, two value bytes and two CRC bytes, 8 bytes in all,
                // and CommonAnalyse compares bytes 2 to 5 of the reply with it.
                for ( i = 0; i < RegsW; i++ )
                {
                    bufPar.TxBuffer[bufPar.TxLength] = src[srcoffset + ( i * 2 ) + 1];
                    bufPar.TxBuffer[bufPar.TxLength + 1] = src[srcoffset + ( i * 2 )];
                    bufPar.TxLength += 2;
                }
                // The CRC is appended low byte first after the value bytes.
                CheckSumm = CommonNamespace.CheckSumm.Crc16( bufPar.TxBuffer, bufPar.TxLength );
                bufPar.TxBuffer[bufPar.TxLength] = (Byte)( CheckSumm );
                bufPar.TxBuffer[bufPar.TxLength + 1] = (Byte)( CheckSumm >> 8 );
                bufPar.TxLength += 2;
            }
            catch ( Exception e )
            {
                NotifyException( ilogger, GetMethodName( System.Reflection.MethodBase.GetCurrentMethod() ), e.Message );
                iRet = CommonNamespace.ILoggerDescription.TypeError.logicerror_error;
            }
            return iRet;
        } // CreateModbus_06

        // Формирует буфер модбаса sample 48
        // ModbusProtocol - возвращает результат формирования буфера. 0 - все хорошо. 
        // ModbusProtocol - 1 - неизвестная ошибка, 
        // ModbusProtocol - 2 - буфер не достаточного размера
        private static CommonNamespace.ILoggerDescription.TypeError CreateModbus_48( Byte netAddr,
                                                                                      UInt16 AddrR,
                                                                                      UInt16 RegsR,
                                                                                      UInt16 AddrW,
                                                                                      UInt16 RegsW,
                                                                                      Byte[] src,
                                                                                      UInt32 srcoffset,
                                                                                      Buffers bufPar,
                                                                                      ref UInt16 transactionId,
                                                                                      CommonNamespace.ILogger ilogger )
        {
            // The frame is a 14-byte header, two bytes per written register, and the CRC, so its
            // length is 16 + 2 * RegsW: 256 bytes for 120 registers.
            int i;
            UInt16 CheckSumm = 0;
            CommonNamespace.ILoggerDescription.TypeError iRet = CommonNamespace.ILoggerDescription.TypeError.no_error;

            // The counter is incremented before the frame is built, so every call, including each
            // retry from Transaction, sends a new id; the UInt16 cast makes it wrap from 65535 to
            // 0.
            transactionId = (UInt16)( transactionId + 1 );
            try
            {
                bufPar.TxLength = 0;
                // Header layout, all big-endian: read address, read count, write address, write
                // count, a two-byte byte count and the two-byte transaction id.
                bufPar.TxBuffer[0] = netAddr;
                // device address
                bufPar.TxBuffer[1] = FUNCTION_48;
                // function number
                bufPar.TxBuffer[2] = (Byte)( AddrR >> 8 );
                // address
                bufPar.TxBuffer[3] = (Byte)( AddrR );
                // address
                bufPar.TxBuffer[4] = (Byte)( RegsR >> 8 );
                // regs count
                bufPar.TxBuffer[5] = (Byte)( RegsR );
                // regs count
                bufPar.TxBuffer[6] = (Byte)( AddrW >> 8 );
                // address
                bufPar.TxBuffer[7] = (Byte)( AddrW );
                // address
                bufPar.TxBuffer[8] = (Byte)( RegsW >> 8 );
                // regs count
                bufPar.TxBuffer[9] = (Byte)( RegsW );
                // regs count
                bufPar.TxBuffer[10] = (Byte)( RegsW * 2 >> 8 );
                // bytes count
                bufPar.TxBuffer[11] = (Byte)( RegsW * 2 );
                // bytes count
                bufPar.TxBuffer[12] = (Byte)( transactionId >> 8 );
                // transaction id
                bufPar.TxBuffer[13] = (Byte)( transactionId );
                // transaction id
                bufPar.TxLength = 14;
                // Write data is taken from src low byte first per register and sent high byte
                // first, as in CreateModbus_10.
                for ( i = 0; i < RegsW; i++ )
                {
                    bufPar.TxBuffer[bufPar.TxLength] = src[srcoffset + ( i * 2 ) + 1];
                    bufPar.TxBuffer[bufPar.TxLength + 1] = src[srcoffset + ( i * 2 )];
                    bufPar.TxLength += 2;
                }
                // The CRC covers the header and the data and is appended low byte first.
                CheckSumm = CommonNamespace.CheckSumm.Crc16( bufPar.TxBuffer, bufPar.TxLength );
                bufPar.TxBuffer[bufPar.TxLength] = (Byte)( CheckSumm );
                bufPar.TxBuffer[bufPar.TxLength + 1] = (Byte)( CheckSumm >> 8 );
                bufPar.TxLength += 2;
            }
            catch ( Exception e )
            {
                // A failure here still leaves transactionId incremented, because the increment
                // happens before the try block.
                NotifyException( ilogger, GetMethodName( System.Reflection.MethodBase.GetCurrentMethod() ), e.Message );
                iRet = CommonNamespace.ILoggerDescription.TypeError.logicerror_error;
            }
            return iRet;
        } // CreateModbus_48

        // формирует буфер для запроса регистров
        // ModbusProtocol - возвращает результат формирования буфера. 0 - все хорошо. 
        // ModbusProtocol - 1 - неизвестная ошибка, 
        // ModbusProtocol - 2 - буфер не достаточного размера
        private static CommonNamespace.ILoggerDescription.TypeError CreateModbus_14( Byte netAddr,
                                                                                       UInt16 fileno,
                                                                                       UInt16 recno,
                                                                                       UInt16 reclen,
                                                                                       Buffers bufPar,
                                                                                       CommonNamespace.ILogger ilogger )
        {
            // This frame has a fixed size of 12 bytes: 10 header bytes and the CRC.
            UInt16 CheckSumm = 0;
            CommonNamespace.ILoggerDescription.TypeError iRet = CommonNamespace.ILoggerDescription.TypeError.no_error;

            try
            {
                bufPar.TxLength = 0;
                // The file number, record number and record length follow in big-endian order
                // after the two fixed bytes at offsets 2 and 3.
                bufPar.TxBuffer[0] = netAddr;
                // device address
                bufPar.TxBuffer[1] = FUNCTION_14;
                // function number
                bufPar.TxBuffer[2] = 0x07;
                // RESV for future using
                bufPar.TxBuffer[3] = 0x06;
                // constant, length of the answer
                bufPar.TxBuffer[4] = (Byte)( fileno >> 8 );
                // file no
                bufPar.TxBuffer[5] = (Byte)( fileno );
                // file no
                bufPar.TxBuffer[6] = (Byte)( recno >> 8 );
                // rec no
                bufPar.TxBuffer[7] = (Byte)( recno );
                // rec no
                bufPar.TxBuffer[8] = (Byte)( reclen >> 8 );
                // rec len
                bufPar.TxBuffer[9] = (Byte)( reclen );
                // rec len
                bufPar.TxLength = 10;
                // The CRC covers the 10 header bytes.
                CheckSumm = CommonNamespace.CheckSumm.Crc16( bufPar.TxBuffer, bufPar.TxLength );
                bufPar.TxBuffer[10] = (Byte)( CheckSumm );
                bufPar.TxBuffer[11] = (Byte)( CheckSumm >> 8 );
                bufPar.TxLength += 2;
            }
            catch ( Exception e )
            {
                // Any exception while filling TxBuffer is logged and reported as logicerror_error.
                NotifyException( ilogger,
                                 GetMethodName( System.Reflection.MethodBase.GetCurrentMethod() ),
                                 e.Message );
                iRet = CommonNamespace.ILoggerDescription.TypeError.logicerror_error;
            }
            return iRet;
        } // CreateModbus_14

        // функция посылает в устройство указанный буфер
        // ModbusProtocol - 0 - все хорошо 
        // ModbusProtocol - 1 - таймаут после выполнения всех попыток
        // ModbusProtocol - 2 - логическая ошибка
        private static CommonNamespace.ILoggerDescription.TypeError Transaction( ModbusProtocolParams par,
                                                                                  ref Byte errorcode,
                                                                                  ModbusExtendErrors extErrors,
                                                                                  ref string strLastError )
        {
            // Coordinates one request: it builds the frame for par.func, sends it with retries on
            // timeout, checks the reply and, for read functions, copies the data into the caller's
            // buffer.
            CommonNamespace.ILoggerDescription.TypeError iRet = CommonNamespace.ILoggerDescription.TypeError.no_error;
            int j;
            bool RegsFilledAnyway = false;
            CommonNamespace.ILogger ilogger = par.tp.Logger;
            // The caller's timeout is raised to a floor of 5000 ms for the HART variants and 500
            // ms otherwise; a caller asking for 200 ms on plain Modbus gets 500 ms, while larger
            // values are kept.
            int MaxWaitTimeoutMs = par.repeatTimeoutMs;
            if ( ( par.protoType == CommunicationParams.tProtocol.hart_peer_to_peer ) ||
                 ( par.protoType == CommunicationParams.tProtocol.hart_peer_to_peer_owen ) )
            {
                // значение по умолчанию
                if ( MaxWaitTimeoutMs < 5000 )
                    MaxWaitTimeoutMs = 5000;
            }
            else
            {
                // значение по умолчанию
                if ( MaxWaitTimeoutMs < 500 )
                    MaxWaitTimeoutMs = 500;
            }

            // обнуляем возможную ошибку там
            strLastError = "";

            // All later steps run inside one try, so an exception anywhere, including in
            // Array.Copy, is logged and returned as logicerror_error.
            try
            {
                // Up to repeatCnt attempts are made, and only a timeout leads to another attempt.
                for ( j = 0; j < par.repeatCnt; j++ )
                {
                    // A stop request breaks out of the retry loop with commerror_error; since that
                    // is not no_error, the reply analysis after the loop is skipped and the error
                    // is returned.
                    if ( par.tp.Channel.Stop )
                    {
                        strLastError = CommonNamespace.StringProvider.GetString( "CommunicationChannel_Stop" );
                        iRet = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                        break;
                    }
                    // A closed channel returns commerror_error at once without trying again.
                    if ( !par.tp.Channel.Connected )
                    {
                        strLastError = String.Format( "{0} : {1}", par.tp.Channel.StrName, CommonNamespace.StringProvider.GetString( "CommunicationChannel_Closed" ) );
                        iRet = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                        return iRet;
                    }

                    // The frame is rebuilt on every attempt, which for 0x48 means each retry
                    // carries a new transaction id.
                    switch ( par.func )
                    {
                        case FUNCTION_03:
                        case FUNCTION_04:
                            {
                                if ( ( iRet = CreateModbus_03_04( par.netAddr,
                                                                   par.func,
                                                                   par.AddrR,
                                                                   (UInt16)par.RegsR,
                                                                   par.bufPar,
                                                                   ilogger ) ) != CommonNamespace.ILoggerDescription.TypeError.no_error )
                                {
                                    return iRet;
                                }
                                break;
                            }
                        case FUNCTION_06:
                            {
                                if ( ( iRet = CreateModbus_06( par.netAddr,
                                                                par.AddrW,
                                                                (UInt16)par.RegsW,
                                                                par.src,
                                                                par.srcoffset,
                                                                par.bufPar,
                                                                ilogger ) ) != CommonNamespace.ILoggerDescription.TypeError.no_error )
                                {
                                    return iRet;
                                }

                                break;
                            }
                        case FUNCTION_10:
                            {
                                if ( ( iRet = CreateModbus_10( par.netAddr,
                                                                par.AddrW,
                                                                (UInt16)par.RegsW,
                                                                par.src,
                                                                par.srcoffset,
                                                                par.bufPar,
                                                                ilogger ) ) != CommonNamespace.ILoggerDescription.TypeError.no_error )
                                {
                                    return iRet;
                                }

                                break;
                            }
                        case FUNCTION_14:
                            {
                                if ( ( iRet = CreateModbus_14( par.netAddr,
                                                                par.Fileno,
                                                                par.Recno,
                                                                (UInt16)par.RegsR,
                                                                par.bufPar,
                                                                ilogger ) ) != CommonNamespace.ILoggerDescription.TypeError.no_error )
                                {
                                    return iRet;
                                }
                                break;
                            }
                        case FUNCTION_48:
                            {
                                // The transaction id counter lives on the CommunicationProtocol
                                // object, so successive 0x48 requests over the same protocol
                                // instance keep numbering from where the last one stopped.
                                if ( ( iRet = CreateModbus_48( par.netAddr,
                                                                par.AddrR,
                                                                (UInt16)par.RegsR,
                                                                par.AddrW,
                                                                (UInt16)par.RegsW,
                                                                par.src,
                                                                par.srcoffset,
                                                                par.bufPar,
                                                                ref par.tp.TransactionId,
                                                                ilogger ) ) != CommonNamespace.ILoggerDescription.TypeError.no_error )
                                {
                                    return iRet;
                                }
                                break;
                            }
                        // An unsupported function code is reported without sending anything, with
                        // errorcode set to mark a local fault.
                        default:
                            strLastError = String.Format( "{0} (code 0x{1})", CommonNamespace.StringProvider.GetString( "ModbusException_IllegalFunction" ), par.func.ToString( "X2" ) );
                            NotifyException( ilogger,
                                             GetMethodName(System.Reflection.MethodBase.GetCurrentMethod() ),
                                             strLastError );
                            iRet = CommonNamespace.ILoggerDescription.TypeError.logicerror_error;
                            // errorcode error_modbus marks a fault found locally, not a code sent
                            // by the device.
                            errorcode = error_modbus;
                            return iRet;
                    }

                    // The protocol layer sends TxBuffer and leaves the reply in RxBuffer and
                    // RxLength; its return code decides whether to retry.
                    iRet = par.tp.Transaction( par.bufPar, MaxWaitTimeoutMs, par.protoType, ref strLastError );

                    switch ( iRet )
                    {
                        // On a timeout the loop moves on to the next attempt; if every attempt
                        // times out, timeout_error remains in iRet and is returned after the loop.
                        case CommonNamespace.ILoggerDescription.TypeError.timeout_error:
                            {
                                break;
                            }
                        case CommonNamespace.ILoggerDescription.TypeError.no_error:
                            {
                                // Setting j to repeatCnt ends the retry loop after this pass,
                                // since the loop increment then takes j past the limit.
                                j = par.repeatCnt;
                                break;
                            }
                        // A logic error, or any other code the protocol layer returns, ends the
                        // transaction at once without retrying.
                        case CommonNamespace.ILoggerDescription.TypeError.logicerror_error:
                        default:
                            {
                                return iRet;
                            }
                    }
                }

                // The reply is checked only after a successful exchange, so a timeout or stop
                // result reaches the caller unchanged.
                if ( iRet == CommonNamespace.ILoggerDescription.TypeError.no_error )
                {
                    // CommonAnalyse compares the reply with the request still held in TxBuffer;
                    // only when it passes is any data copied out.
                    if ( ( iRet = CommonAnalyse( par.protoType, par.bufPar, ref errorcode, ilogger, extErrors, ref strLastError ) ) == CommonNamespace.ILoggerDescription.TypeError.no_error )
                    {
                        switch ( par.func )
                        {
                            case FUNCTION_03:
                            case FUNCTION_04:
                                // For 0x03/0x04 the data starts at offset 3 of the reply, after
                                // the device address, the function and the byte-count byte; RegsR
                                // * 2 bytes are copied.
                                if ( par.RegsR > 0 )
                                {
                                    lock ( par.RSync )
                                    {
                                        System.Array.Copy( par.bufPar.RxBuffer,
                                                           3,
                                                           par.dest,
                                                           par.destoffset,
                                                           par.RegsR * 2
                                        );
                                        RegsFilledAnyway = true;
                                    }
                                }
                                break;
                            case FUNCTION_48:
                                // For 0x48 the data starts at offset 6 of the reply.
                                if ( par.RegsR > 0 )
                                {
                                    lock ( par.RSync )
                                    {
                                        System.Array.Copy( par.bufPar.RxBuffer,
                                                           ( 4 + 2 ),
                                                           par.dest,
                                                           par.destoffset,
                                                           par.RegsR * 2
                                        );
                                        RegsFilledAnyway = true;
                                    }
                                }
                                break;
                            case FUNCTION_14:
                                // For 0x14 the data starts at offset 5 of the reply, and RegsR
                                // holds the record length, so RecLen * 2 bytes are copied.
                                if ( par.RegsR > 0 )
                                {
                                    lock ( par.RSync )
                                    {
                                        System.Array.Copy( par.bufPar.RxBuffer,
                                                           ( 4 + 1 ),
                                                           par.dest,
                                                           par.destoffset,
                                                           par.RegsR * 2 );
                                        RegsFilledAnyway = true;
                                    }
                                }
                                break;
                            // Write functions return no data, so there is nothing to copy once the
                            // reply has passed the check.
                            case FUNCTION_06:
                            case FUNCTION_10:
                                break;
                            // This branch repeats the unsupported-function handling from the frame
                            // builder switch and returns before any byte swap.
                            default:
                                strLastError = String.Format( "{0} (code 0x{1})", CommonNamespace.StringProvider.GetString( "ModbusException_IllegalFunction" ), par.func.ToString( "X2" ) );
                                NotifyException( ilogger,
                                                 GetMethodName(System.Reflection.MethodBase.GetCurrentMethod() ),
                                                 strLastError );
                                iRet = CommonNamespace.ILoggerDescription.TypeError.logicerror_error;
                                errorcode = error_modbus;
                                return iRet;
                        }
                        // Each copied register is swapped from the big-endian wire order to low
                        // byte first: reply bytes 0x12 0x34 end up in dest as 0x34 0x12, the same
                        // layout the writers expect in src.
                        if ( RegsFilledAnyway )
                        {
                            // переставляем местами байты
                            for ( j = 0; j < par.RegsR; j++ )
                            {
                                Byte tmp = par.dest[par.destoffset + j * 2];
                                par.dest[par.destoffset + j * 2] = par.dest[par.destoffset + j * 2 + 1];
                                par.dest[par.destoffset + j * 2 + 1] = tmp;
                            }
                        }
                    }
                    else
                    {
                        // When the reply check fails, the reason CommonAnalyse placed in
                        // strLastError is logged under this method's name and the error is
                        // returned.
                        NotifyException( ilogger,
                                         GetMethodName( System.Reflection.MethodBase.GetCurrentMethod() ),
                                         strLastError );
                    }
                }
            }
            catch ( Exception e )
            {
                // Exceptions, such as an Array.Copy that would run past the end of dest, are
                // logged and turned into logicerror_error.
                NotifyException( ilogger,
                                 GetMethodName( System.Reflection.MethodBase.GetCurrentMethod() ),
                                 e.Message );
                iRet = CommonNamespace.ILoggerDescription.TypeError.logicerror_error;
            }

            return iRet;
        } // Transaction

        // функция производит разбор ответа
        // ModbusProtocol - 0 - все хорошо 
        // ModbusProtocol - 1 - ответ содержит указание на ошибку
        // ModbusProtocol - 2 - логическая ошибка
        private static CommonNamespace.ILoggerDescription.TypeError CommonAnalyse( CommunicationParams.tProtocol protoType,
                                                                                    Buffers bufPar,
                                                                                    ref Byte errorcode,
                                                                                    CommonNamespace.ILogger ilogger,
                                                                                    ModbusExtendErrors extErrors,
                                                                                    ref string strLastError )
        {
            string str = "";
            UInt16 RightAnswerRxLength = 0;
            // errorcode is cleared first, so a reply that passes every check leaves it at 0; the
            // error paths below set either the device's code or error_modbus.
            errorcode = 0;

            // ответ содержит указание на ошибку
            if ( ( bufPar.RxBuffer[1] & 0x80 ) != 0x0 )
            {
                // A 0x48 exception reply may carry its code in byte 3, used when byte 2 is zero;
                // every other function takes the code from byte 2.
                if ( ( bufPar.RxBuffer[1] & 0x7F ) != FUNCTION_48 )
                {
                    errorcode = bufPar.RxBuffer[2];
                }
                else
                {
                    if ( bufPar.RxBuffer[2] != 0x00 )
                    {
                        errorcode = bufPar.RxBuffer[2];
                    }
                    else
                    {
                        errorcode = bufPar.RxBuffer[3];
                    }
                }

                // Standard exception codes map to fixed message keys; a code of 0x00 still counts
                // as an error reply here, because the 0x80 flag was set.
                switch ( errorcode )
                {
                    case no_error:
                        str = CommonNamespace.StringProvider.GetString( "ModbusException_NoError" );
                        break;
                    case illegal_function:
                        str = CommonNamespace.StringProvider.GetString( "ModbusException_IllegalFunction" );
                        break;
                    case illegal_data_address:
                        str = CommonNamespace.StringProvider.GetString( "ModbusException_IllegalDataAddress" );
                        break;
                    case illegal_data_value:
                        str = CommonNamespace.StringProvider.GetString( "ModbusException_IllegalDataValue" );
                        break;
                    case slave_device_failure:
                        str = CommonNamespace.StringProvider.GetString( "ModbusException_SlaveDeviceFailure" );
                        break;
                    case acknowledge:
                        str = CommonNamespace.StringProvider.GetString( "ModbusException_Acknowledge" );
                        break;
                    case slave_device_busy:
                        str = CommonNamespace.StringProvider.GetString( "ModbusException_SlaveDeviceBusy" );
                        break;
                    case empty1:
                        str = CommonNamespace.StringProvider.GetString( "ModbusException_Empty1" );
                        break;
                    case memory_parity_error:
                        str = CommonNamespace.StringProvider.GetString( "ModbusException_MemoryParityError" );
                        break;
                    case empty2:
                        str = CommonNamespace.StringProvider.GetString( "ModbusException_Empty2" );
                        break;
                    case gateway_path_anavalible:
                        str = CommonNamespace.StringProvider.GetString( "ModbusException_GatewayPathAnavalible" );
                        break;
                    case gateway_target_device_failure_to_responde:
                        str = CommonNamespace.StringProvider.GetString( "ModbusException_GatewayTargetDeviceFailureToResponde" );
                        break;
                    // Codes outside the standard set are looked up in the caller's extended table,
                    // and the first matching entry's text is used; if none matches, or the match
                    // has empty text, the generic unknown-exception message is used.
                    default:
                        int i;
                        for ( i = 0; i < extErrors.Count; i++ )
                        {
                            if ( extErrors.GetCode( i ) == errorcode )
                            {
                                str = extErrors.GetStr( i );
                                break;
                            }
                        }
                        if ( str.Equals( "" ) )
                        {
                            str = CommonNamespace.StringProvider.GetString( "ModbusException_UnknownException" );
                        }
                        break;
                }

                // The message is stored with the code in hex, for example code 2 gives "... (code
                // 0x02)".
                if ( str != "" )
                {
                    strLastError = String.Format( "{0} (code 0x{1})", str, errorcode.ToString( "X2" ) );
                }

                // Every device exception reply is returned as logicerror_error, while errorcode
                // keeps the device's own code rather than error_modbus, so callers can tell the
                // two kinds of fault apart.
                return CommonNamespace.ILoggerDescription.TypeError.logicerror_error;
            }// ответ содержит указание на ошибку

            // The expected reply length is worked out from the request in TxBuffer, with CRC
            // framing assumed, and adjusted for ASCII and TCP further down.
            switch ( bufPar.RxBuffer[1] )
            {
                case FUNCTION_03:
                case FUNCTION_04:
                    {
                        // For reads the expected length is count * 2 + 5: for 10 registers that is
                        // 25 bytes (address, function, byte count, 20 data bytes, CRC).
                        RightAnswerRxLength = (UInt16)( ( bufPar.TxBuffer[4] << 8 ) | bufPar.TxBuffer[5] );
                        RightAnswerRxLength = (UInt16)( RightAnswerRxLength * 2 );
                        RightAnswerRxLength = (UInt16)( RightAnswerRxLength + 5 );
                        break;
                    }
                case FUNCTION_06:
                case FUNCTION_10:
                    {
                        // Replies to 0x06 and 0x10 must echo bytes 2 to 5 of the request: the
                        // address and the value for 0x06, the address and the register count for
                        // 0x10.
                        if ( ( bufPar.RxBuffer[2] != bufPar.TxBuffer[2] ) ||
                             ( bufPar.RxBuffer[3] != bufPar.TxBuffer[3] ) ||
                             ( bufPar.RxBuffer[4] != bufPar.TxBuffer[4] ) ||
                             ( bufPar.RxBuffer[5] != bufPar.TxBuffer[5] ) )
                        {
                            strLastError = String.Format( "{0} (function 0x{1})", CommonNamespace.StringProvider.GetString( "ModbusLogicError_WrongReplyFormat" ), bufPar.RxBuffer[1].ToString( "X2" ) );
                            errorcode = error_modbus;
                            return CommonNamespace.ILoggerDescription.TypeError.logicerror_error;
                        }

                        // A confirmed write reply is 8 bytes: address, function, four echoed bytes
                        // and the CRC.
                        RightAnswerRxLength = (UInt16)8;
                        break;
                    }
                case FUNCTION_14:
                case FUNCTION_48:
                    // For 0x48 request bytes 4 and 5 hold the read count, so 124 registers give
                    // 124 * 2 + 8 = 256 bytes; for 0x14 those bytes hold the file number, and the
                    // length check below is skipped for that function.
                    RightAnswerRxLength = (UInt16)( ( ( ( bufPar.TxBuffer[4] << 8 ) | bufPar.TxBuffer[5] ) * 2 ) + 6 + 2 );
                    break;
                default:
                    // A reply function outside the supported set is rejected before the length
                    // check.
                    strLastError = String.Format( "{0} (code 0x{1})", CommonNamespace.StringProvider.GetString( "ModbusException_IllegalFunction" ), bufPar.RxBuffer[1].ToString( "X2" ) );
                    errorcode = error_modbus;
                    return CommonNamespace.ILoggerDescription.TypeError.logicerror_error;
            }

            // проверка ответа
            // неизвестная функция в ответе
            if ( bufPar.RxBuffer[1] != bufPar.TxBuffer[1] )
            {
                // The reply passed the function switch above, but it must also answer the function
                // that was actually sent; for example, a 0x03 reply to a 0x04 request is rejected
                // here.
                strLastError = String.Format( "{0} (function 0x{1})", CommonNamespace.StringProvider.GetString( "ModbusLogicError_UnknownFunctionInReply" ), bufPar.RxBuffer[1].ToString( "X2" ) );
                errorcode = error_modbus;
                return CommonNamespace.ILoggerDescription.TypeError.logicerror_error;
            }

            if ( protoType == CommunicationParams.tProtocol.modbusascii )
            {
                // For Modbus ASCII the expected length is one byte shorter than the RTU figure.
                RightAnswerRxLength--;
            }
            else if ( protoType == CommunicationParams.tProtocol.modbustcp )
            {
                // Modbus TCP frames carry no CRC, so the two checksum bytes are taken off the
                // expected length.
                RightAnswerRxLength = (UInt16)( RightAnswerRxLength - 2 );
            }

            // не правильная длина в ответе
            if ( ( RightAnswerRxLength != bufPar.RxLength ) &&
                 ( bufPar.RxBuffer[1] != FUNCTION_14 )
            )
            {
                // Reached when the byte count differs for any function except 0x14, whose reply
                // length is not checked; the message gives both numbers, for example received 23
                // and expected 25.
                strLastError = String.Format( "{0} (received {1}, expected {2})", CommonNamespace.StringProvider.GetString( "ModbusLogicError_WrongNumberOfBytesReceived" ), bufPar.RxLength, RightAnswerRxLength );
                errorcode = error_modbus;
                return CommonNamespace.ILoggerDescription.TypeError.logicerror_error;
            }

            // Passing every check returns no_error with errorcode still 0, and Transaction then
            // copies any read data.
            return CommonNamespace.ILoggerDescription.TypeError.no_error;
        } // CommonAnalyse

        #endregion // INTERNAL FUNCTIONS
    } // ModbusProtocol
} // ProtocolNamespace
