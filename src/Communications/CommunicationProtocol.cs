/*
 * Frames outgoing requests for Modbus RTU, Modbus ASCII, Modbus TCP, a byte-stuffed ppp framing
 * and Modbus carried inside HART peer-to-peer frames, sends them over a CommunicationChannel, and
 * waits for and unpacks the reply. Transaction drives each exchange. PrepareBuffer turns the
 * caller's bytes into a wire frame in the private _buf staging buffers, and the channel writes it.
 * The read loop then keeps appending to _buf.RxBuffer until the matching AnalizeBuffer_* method
 * finds a complete, checksum-valid reply and copies its payload into the caller's RxBuffer. _buf,
 * TransactionId and the HART address and command fields are instance state shared by the framing
 * and parsing sides, so exchanges on one instance must not overlap.
 */
using System;
using System.Text;
using CommonNamespace;

namespace Communications
{
    internal class CommunicationProtocol
    {
        /// <summary>
        /// Byte-stuffing markers for the ppp framing: frames open with START and close with END.
        /// Any payload byte equal to a marker or below LESS is sent as REPLACE followed by the byte
        /// XORed with MASK.
        /// </summary>
        private const byte MARKER_PPP_START = 0x7e;
        private const byte MARKER_PPP_END = 0x7f;
        private const byte MARKER_PPP_ESC = 0x7d;
        private const byte MARKER_PPP_LESS  = 0x20;
        private const byte MARKER_PPP_REPLACE = 0x7d;
        private const byte MARKER_PPP_MASK = 0x20;

        /// <summary>
        /// Modbus ASCII frame delimiters: a colon opens the frame and CR LF closes it.
        /// </summary>
        private const byte MARKER_ASCII_START = 0x3a;
        private const byte MARKER_ASCII_END1 = 0x0d;
        private const byte MARKER_ASCII_END2 = 0x0a;

        /// <summary>
        /// HART framing bytes: 0xFF preamble bytes precede each frame. PRIMARY_MEMBER masks the
        /// first long-address byte in CompareLongHARTAddr so its top two bits are ignored.
        /// </summary>
        private const byte MARKER_HART_PREABMLE = 0xFF;
        private const byte MARKER_HART_PRIMARY_MEMBER = 0x3F;
        private CommunicationChannel _channel;
        internal CommunicationChannel Channel { get { return _channel; } }
        /// <summary>
        /// One-byte scratch array that lets the ASCII checksum go through the same byte-to-hex
        /// conversion as the payload; only index 0 is used.
        /// </summary>
        private byte[] _fixBuffer = new byte[2];
        /// <summary>
        /// Staging buffers for the wire frame (TxBuffer) and the raw accumulated reply (RxBuffer);
        /// the caller's Buffers object only sees the unframed request and the unpacked answer.
        /// </summary>
        private Buffers _buf;
        /// <summary>
        /// When true, RTU replies are only accepted once their length matches what the request's
        /// function code predicts; nothing in this class sets it to false.
        /// </summary>
        private bool _ctrlRtuLogic = true;
        /// <summary>
        /// Modbus TCP transaction identifier. PrepareBuffer increments it before each TCP frame,
        /// wrapping from 65535 to 0, and AnalizeBuffer_ModbusTCP accepts only a reply carrying the
        /// same value.
        /// </summary>
        public ushort TransactionId = 0;

        /// <summary>
        /// Five-byte HART long address. It is written after the master delimiter of each request
        /// and compared, first byte masked, against the address in each reply.
        /// </summary>
        public byte[] HartLongAddress = new byte[5];
        /// <summary>
        /// Command byte placed after the address in HART requests; a reply is only accepted if it
        /// carries the same byte.
        /// </summary>
        public byte ModbusOverHartFunc { get { return _modbusOverHartFunc; } set { _modbusOverHartFunc = value; } }
        private byte _modbusOverHartFunc = CommunicationParams.HART_BRILATO_FUNCTION_LEGAL;


        /// <summary>
        /// The channel is kept for the object's lifetime and supplies connection state, reads and
        /// writes, the stop flag and the logger.
        /// </summary>
        public CommunicationProtocol(CommunicationChannel channel)
        {
            _buf = new Buffers();
            _channel = channel;
        }

        internal ILogger Logger{get{return _channel.Logger;}}

        /// <summary>
        /// Sends one request from bufPar.TxBuffer/TxLength and waits up to msTimeout milliseconds
        /// for its reply. On success, bufPar.RxBuffer/RxLength hold the unpacked answer. Otherwise
        /// it returns timeout_error when time runs out, commerror_error for a closed or stopped
        /// channel, or the channel's own error, setting strLastError on most failure paths.
        /// </summary>
        public ILoggerDescription.TypeError Transaction(Buffers bufPar, /* length - in TxBuffer */
            int msTimeout, 
            CommunicationParams.tProtocol protoType,
            ref string strLastError/* length of answer - in RxBuffer */)
        {
            int i;
            int nBytesRead = 0;
            int nLenAnswer = 0;
            ILoggerDescription.TypeError res = ILoggerDescription.TypeError.no_error;
            DateTime dtStart = DateTime.Now;
            TimeSpan quantum;
            bool b_has_answer = false;
            bool b_has_timed_out = false;
            bool needEchoCheck=true;

            if (!_channel.Connected)
            {
                strLastError = String.Format("{0} : {1}", _channel.StrName, StringProvider.GetString("CommunicationChannel_Closed"));
                res = ILoggerDescription.TypeError.commerror_error;
                return res;
            }
            // Discard any leftover bytes from an earlier exchange, so echo removal and frame
            // parsing start at offset 0.
            _buf.RxLength = 0;
            try
            {
                // A framing failure (unknown type or an exception) returns before anything is
                // written.
                if ((res = PrepareBuffer(protoType, bufPar, ref strLastError)) != ILoggerDescription.TypeError.no_error)
                    return res;


                if ((res = _channel.WriteData(_buf.TxBuffer, _buf.TxLength)) != ILoggerDescription.TypeError.no_error)
                {
                    strLastError = _channel.GetStrLastError();
                    return res;
                }

                // для UART RT конвертора - отключаем проверку на проверку эха.
                switch (protoType)
                {
                    // A normal reply to function 6 has the same bytes as the request, so echo
                    // stripping would delete the real answer. For RTU the framed TxBuffer still
                    // starts with address and function code, so byte 1 is read there.
                    case CommunicationParams.tProtocol.modbusrtu:
                    case CommunicationParams.tProtocol.modbusrtuddd:
                        if (_buf.TxBuffer[1] == 6)
                            needEchoCheck = false;
                        break;
                    // The same holds for TCP and ASCII framing; byte 1 of the caller's payload is
                    // the function code there.
                    case CommunicationParams.tProtocol.modbustcp:
                    case CommunicationParams.tProtocol.modbusascii:
                        if (bufPar.TxBuffer[1] == 6)
                            needEchoCheck = false;
                        break;
                }

                b_has_timed_out = false;
                // The timeout clock starts only after the write has completed, so msTimeout covers
                // waiting for the reply.
                dtStart = DateTime.Now;
                while (true)
                {

                    // Each pass re-checks the overall deadline. With msTimeout 500, the loop ends
                    // once 500 ms have passed since the write, however many reads returned
                    // nothing.
                    quantum = DateTime.Now - dtStart;
                    // A stop request from the channel ends the exchange as a communication error
                    // without setting strLastError.
                    if (_channel.Stop)
                    {
                        res = ILoggerDescription.TypeError.commerror_error;
                        break;
                    }
                    if (quantum.TotalMilliseconds >= msTimeout)
                    {
                        // The elapsed-time message is only composed and reported when no read in
                        // this exchange has itself returned timeout_error.
                        if (!b_has_timed_out)
                        {
                            strLastError = String.Format("{0} : {1} [{2}/{3}]", _channel.StrName, StringProvider.GetString("fOperationTimeElapsed"), quantum.TotalMilliseconds, msTimeout);
                            _channel.NotifyInformation(strLastError);
                        }
                        res = ILoggerDescription.TypeError.timeout_error;
                        break;
                    }

                    // Each read appends at offset RxLength, so partial chunks accumulate in
                    // _buf.RxBuffer until a full frame is there.
                    switch ( res=_channel.ReadData(_buf.RxBuffer, _buf.RxLength, ref nBytesRead, msTimeout))
                    {
                        case (ILoggerDescription.TypeError.no_error):
                            _buf.RxLength += nBytesRead;
                            // Обработка эха под RTU
                            if (needEchoCheck)
                            {
                                // Echo removal needs at least as many received bytes as were sent;
                                // shorter data goes straight to frame analysis.
                                if (_buf.RxLength >= _buf.TxLength)
                                {
                                    for (i = 0; i < _buf.TxLength; i++)
                                    {
                                        if (_buf.TxBuffer[i] != _buf.RxBuffer[i])
                                            break;
                                    }
                                    // Если эхо найдено - удалить его из буфера входящих
                                    if (i == _buf.TxLength)
                                    {
                                        _channel.NotifyInformation(String.Format("{0} : {1} [1]", _channel.StrName, StringProvider.GetString("fEchoReceived")));
                                        if (_buf.RxLength >= _buf.TxLength)
                                        {
                                            // Example: 8 bytes sent and 13 received with a
                                            // matching 8-byte prefix leaves 5 bytes, shifted to
                                            // the front of the buffer.
                                            _buf.RxLength = _buf.RxLength - _buf.TxLength;
                                            Array.Copy(_buf.RxBuffer, _buf.TxLength, _buf.RxBuffer, 0, _buf.RxLength);
                                        }
                                    }

                                    // Если данных сейчас не хватает(_buf.RxLength == 0) - выйти по таймауту и ждать окончания эхо
                                    if (_buf.RxLength == 0)
                                    {
                                        _channel.NotifyInformation(String.Format("{0} : {1} [1]", _channel.StrName, StringProvider.GetString("fWaiting4Data")));
                                        // res is overwritten on the next pass, so this only marks
                                        // that no reply is available yet while the loop pauses 1
                                        // ms and reads again.
                                        res = ILoggerDescription.TypeError.timeout_error; // try to read a bit latet on
                                        System.Threading.Thread.Sleep(1);
                                        continue;
                                    }
                                }
                            }

                            // The analyzer parses _buf.RxBuffer and writes the unpacked payload
                            // into bufPar.RxBuffer. An incomplete frame, bad checksum or analysis
                            // exception leaves b_has_answer false, so the loop keeps reading until
                            // the deadline; only the read result can end it early.
                            if ((res = AnalizeBuffer(protoType, bufPar.RxBuffer, ref nLenAnswer, ref strLastError)) == ILoggerDescription.TypeError.no_error)
                            {
                                bufPar.RxLength = nLenAnswer;
                                b_has_answer = true;
                            }
                                
                            // nLenAnswer can be updated by an analyzer that then rejects the
                            // frame, since the ASCII one decodes before checking, so this length
                            // may belong to an attempt that was not accepted.
                            bufPar.RxLength = nLenAnswer;
                            break;
                        // A read timeout is not final: it is recorded and the loop retries until
                        // the overall deadline.
                        case (ILoggerDescription.TypeError.timeout_error):
                            b_has_timed_out = true;
                            System.Threading.Thread.Sleep(1);
                            continue;
                        // Channel-level errors end the exchange at once, taking the message from
                        // the channel.
                        case (ILoggerDescription.TypeError.commerror_error):
                            strLastError = _channel.GetStrLastError();
                            return res;
                        case (ILoggerDescription.TypeError.logicerror_error):
                            strLastError = _channel.GetStrLastError();
                            return res;
                        default:
                            strLastError = _channel.GetStrLastError();
                            return res;
                    }
                    // Without an accepted reply the loop pauses 1 ms and reads again.
                    if (b_has_answer)
                        break;
                    System.Threading.Thread.Sleep(1);
                }
            }
            catch (Exception e)
            {
                // Any exception inside the exchange becomes logicerror_error carrying the
                // exception text.
                strLastError = e.Message;
                res = ILoggerDescription.TypeError.logicerror_error;
                return res;
            }
            
            return res;
        }

        /// <summary>
        /// Builds the wire frame for protoType from bufPar.TxBuffer into _buf.TxBuffer and sets
        /// _buf.TxLength. bufPar.TxLength counts two trailing checksum bytes: they are sent as
        /// given for modbusrtu and ppp, overwritten with a computed CRC for modbusrtuddd and HART,
        /// replaced by a one-byte checksum for ASCII and dropped for TCP. It returns
        /// logicerror_error with a message for an unknown type or any exception, such as a frame
        /// that runs past the staging array.
        /// </summary>
        private ILoggerDescription.TypeError PrepareBuffer(CommunicationParams.tProtocol protoType, Buffers bufPar, ref string strLastError)
        {
            int i;
            byte checkSumm = 0;
            ushort checkSummUs = 0;
            ushort dataSize = 0;
            
            ILoggerDescription.TypeError res = ILoggerDescription.TypeError.no_error;

            _buf.TxLength = 0;
            try
            {
                switch (protoType)
                {
                    case (CommunicationParams.tProtocol.modbusrtu):
                    case (CommunicationParams.tProtocol.modbusrtuddd):
                        Array.Copy(bufPar.TxBuffer, 0, _buf.TxBuffer, 0, bufPar.TxLength);
                        _buf.TxLength = bufPar.TxLength;
                        if (protoType == CommunicationParams.tProtocol.modbusrtuddd)
                        {
                            // The CRC covers all but the last two bytes and is stored low byte
                            // first in those two; the zero check yields zero bytes either way.
                            checkSummUs = CheckSumm.Crc16DDD(_buf.TxBuffer, _buf.TxLength - 2);
                            _buf.TxBuffer[_buf.TxLength - 2 + 0] = (byte)(checkSummUs > 0 ? (checkSummUs & 0x00FF) : 0);
                            _buf.TxBuffer[_buf.TxLength - 2 + 1] = (byte)(checkSummUs > 0 ? ((checkSummUs & 0xFF00) >> 8) : 0);
                        }
                        break;
                    case (CommunicationParams.tProtocol.modbusascii):
                        // Only the low byte of the checksum over the payload, without its two
                        // trailing bytes, is sent; it goes through _fixBuffer so it is hex-encoded
                        // like the data.
                        checkSummUs = CheckSumm.Crc(bufPar.TxBuffer, bufPar.TxLength - 2);
                        _fixBuffer[0] = (byte)checkSummUs;
                        _buf.TxBuffer[_buf.TxLength] = MARKER_ASCII_START;
                        _buf.TxLength += 1;
                        // Example: TxLength 8 gives a colon, 6 bytes as 12 characters, 2 checksum
                        // characters and CR LF, 17 bytes in all.
                        for (i = 0; i < bufPar.TxLength - 2; i++)
                        {
                            CodeConverter.BinByteToAsciiByte(bufPar.TxBuffer, i, _buf.TxBuffer, _buf.TxLength);
                            _buf.TxLength += 2;
                        }
                        CodeConverter.BinByteToAsciiByte(_fixBuffer, 0, _buf.TxBuffer, _buf.TxLength);
                        _buf.TxLength += 2;
                        _buf.TxBuffer[_buf.TxLength] = MARKER_ASCII_END1;
                        _buf.TxLength += 1;
                        _buf.TxBuffer[_buf.TxLength] = MARKER_ASCII_END2;
                        _buf.TxLength += 1;
                        break;
                    case (CommunicationParams.tProtocol.modbustcp):
                        // Incremented before use, so the first TCP request carries 1, and
                        // AnalizeBuffer_ModbusTCP compares the reply against this value.
                        TransactionId++;
                        // The header carries the transaction id and a length field, both
                        // big-endian, with a zero protocol identifier between them. The length is
                        // the payload without its two trailing bytes. Example: TxLength 8 gives
                        // dataSize 6 and a 12-byte frame.
                        dataSize = (ushort)(bufPar.TxLength - 2);
                        _buf.TxBuffer[_buf.TxLength] = (byte)((TransactionId >> 8)); _buf.TxLength += 1;
                        _buf.TxBuffer[_buf.TxLength] = (byte)(TransactionId); _buf.TxLength += 1;
                        _buf.TxBuffer[_buf.TxLength] = 0x00; _buf.TxLength += 1;
                        _buf.TxBuffer[_buf.TxLength] = 0x00; _buf.TxLength += 1;
                        _buf.TxBuffer[_buf.TxLength] = (byte)((dataSize >> 8)); _buf.TxLength += 1;
                        _buf.TxBuffer[_buf.TxLength] = (byte)(dataSize); _buf.TxLength += 1;
                        Array.Copy(bufPar.TxBuffer, 0, _buf.TxBuffer, _buf.TxLength, dataSize);
                        _buf.TxLength += dataSize;
                        break;
                    case (CommunicationParams.tProtocol.ppp):
                        _buf.TxBuffer[_buf.TxLength] = MARKER_PPP_START;
                        _buf.TxLength += 1;

                        // Example: payload byte 0x7E is sent as 0x7D 0x5E and 0x05 as 0x7D 0x25;
                        // other bytes pass unchanged, so a frame grows by one byte per escaped
                        // byte plus the two markers.
                        for (i = 0; i < bufPar.TxLength; i++)
                        {
                            if ((bufPar.TxBuffer[i] == MARKER_PPP_START) || (bufPar.TxBuffer[i] == MARKER_PPP_END) || (bufPar.TxBuffer[i] == MARKER_PPP_ESC) || (bufPar.TxBuffer[i] < MARKER_PPP_LESS))
                            {
                                _buf.TxBuffer[_buf.TxLength] = MARKER_PPP_REPLACE;
                                _buf.TxLength += 1;
                                _buf.TxBuffer[_buf.TxLength] = (byte)(bufPar.TxBuffer[i] ^ MARKER_PPP_MASK);
                                _buf.TxLength += 1;
                            }
                            else
                            {
                                _buf.TxBuffer[_buf.TxLength] = bufPar.TxBuffer[i];
                                _buf.TxLength += 1;
                            }
                        }
                        _buf.TxBuffer[_buf.TxLength] = MARKER_PPP_END;
                        _buf.TxLength += 1;
                        break;
                    case (CommunicationParams.tProtocol.hart_peer_to_peer):
                    case CommunicationParams.tProtocol.hart_peer_to_peer_owen:
                        checkSumm = 0;
                        // The CRC is written into the caller's own TxBuffer, so after the call
                        // bufPar holds the completed inner frame that is then wrapped.
                        checkSummUs = CheckSumm.Crc16(bufPar.TxBuffer, bufPar.TxLength - 2);
                        bufPar.TxBuffer[bufPar.TxLength - 2 + 0] = (byte)checkSummUs;
                        bufPar.TxBuffer[bufPar.TxLength - 2 + 1] = (byte)(checkSummUs >> 8);
                        _buf.TxLength = 0;

                        // Hart MASTER PACKET development:
                        // Предамбула не в первый раз откусывает два первых байта 0xFF,
                        // если мы выставим только один, то будет работать при первом коннекте, 
                        // второй и последующие коннекты возможны только после Communication->ReOpen. Так лучше.
                        for (i = 0; i < 5; i++)
                        {
                            _buf.TxBuffer[_buf.TxLength] = MARKER_HART_PREABMLE;
                            _buf.TxLength += 1;
                        }
                        // After the preamble come the master delimiter, the five address bytes,
                        // the command byte, a byte count equal to bufPar.TxLength truncated to a
                        // byte, the inner frame and an XOR checksum.
                        _buf.TxBuffer[_buf.TxLength] = CommunicationParams.HART_MASTER;
                        _buf.TxLength += 1;
                        Array.Copy(HartLongAddress, 0, _buf.TxBuffer, _buf.TxLength, HartLongAddress.Length);
                        _buf.TxLength += HartLongAddress.Length;
                        _buf.TxBuffer[_buf.TxLength] = _modbusOverHartFunc;
                        _buf.TxLength += 1;
                        _buf.TxBuffer[_buf.TxLength] = (byte)bufPar.TxLength;
                        _buf.TxLength += 1;
                        Array.Copy(bufPar.TxBuffer, 0, _buf.TxBuffer, _buf.TxLength, bufPar.TxLength);
                        _buf.TxLength += bufPar.TxLength;

                        // The XOR covers every byte after the five preambles, from delimiter to
                        // last payload byte. Example: an 8-byte inner frame makes 21 bytes before
                        // the checksum, with the XOR over indices 5 to 20 and the checksum at
                        // index 21.
                        checkSumm = 0;
                        for (i = 0; i < _buf.TxLength - 5; i++)
                        {
                            checkSumm ^= _buf.TxBuffer[5 + i];
                        }
                        _buf.TxBuffer[_buf.TxLength] = checkSumm;
                        _buf.TxLength += 1;
                        break;

                    default:
                        strLastError = StringProvider.GetString("UnknownProtocolType");
                        res = ILoggerDescription.TypeError.logicerror_error;
                        break;
                }
            }
            catch (Exception e)
            {
                strLastError = e.Message;
                res = ILoggerDescription.TypeError.logicerror_error;
            }
            
            return res;
        }

        /// <summary>
        /// Routes the accumulated reply in _buf.RxBuffer to the protocol's parser, which writes the
        /// payload into buffer and its length into nBytesRead. Here timeout_error means not
        /// complete or not valid yet, and parser exceptions become logicerror_error. Both HART
        /// types are parsed with the plain RTU CRC.
        /// </summary>
        private ILoggerDescription.TypeError AnalizeBuffer(CommunicationParams.tProtocol protoType, 
            byte[] buffer, ref int nBytesRead,  ref string strLastError)
        {
            ILoggerDescription.TypeError res = ILoggerDescription.TypeError.timeout_error;
            try
            {
                switch (protoType)
                {
                    case (CommunicationParams.tProtocol.modbusrtu):
                    case (CommunicationParams.tProtocol.modbusrtuddd):
                        res = AnalizeBuffer_ModbusRTU(buffer, ref nBytesRead, ref strLastError, protoType == CommunicationParams.tProtocol.modbusrtuddd);
                        break;
                    case (CommunicationParams.tProtocol.modbusascii):
                        res = AnalizeBuffer_ModbusASCII(buffer, ref nBytesRead, ref strLastError);
                        break;
                    case (CommunicationParams.tProtocol.modbustcp):
                        res = AnalizeBuffer_ModbusTCP(buffer, ref nBytesRead, ref strLastError);
                        break;
                    case (CommunicationParams.tProtocol.ppp):
                        res = AnalizeBuffer_PPP(buffer, ref nBytesRead, ref strLastError);
                        break;
                    case (CommunicationParams.tProtocol.hart_peer_to_peer):
                    case (CommunicationParams.tProtocol.hart_peer_to_peer_owen):
                        res = AnalizeBuffer_HartP2P(buffer, ref nBytesRead, ref strLastError, false);
                        break;
                    default:
                        strLastError = StringProvider.GetString("UnknownProtocolType");
                        res = ILoggerDescription.TypeError.logicerror_error;
                        break;
                }
            }
            catch (Exception e)
            { 
                strLastError=e.Message;
                res = ILoggerDescription.TypeError.logicerror_error;
            }

            return res;
        }

        /// <summary>
        /// Accepts the accumulated reply once two checks pass. Its CRC over all but the last two
        /// bytes must match those two bytes read with BitConverter. While _ctrlRtuLogic is true,
        /// its length must also fit the request's function code from _buf.TxBuffer[1]. A mismatch
        /// returns timeout_error so Transaction keeps reading; the accepted frame is copied with
        /// address and CRC bytes included.
        /// </summary>
        private ILoggerDescription.TypeError AnalizeBuffer_ModbusRTU(byte[] buffer, ref int nBytesRead, ref string strLastError, bool rtuddd)
        {
            bool bMsgCompleted = false;
            ushort checkSumR;
            ushort checkSumP;
            ushort nRegs;
            ILoggerDescription.TypeError res = ILoggerDescription.TypeError.timeout_error;

            // Five bytes is the shortest reply checked: address, function, exception code and two
            // CRC bytes.
            if (_buf.RxLength >= 5)
            {
                //*** проверка чексуммы
                if (!rtuddd)
                {
                    checkSumR = CheckSumm.Crc16(_buf.RxBuffer, _buf.RxLength - 2);
                }
                else
                {
                    checkSumR = CheckSumm.Crc16DDD(_buf.RxBuffer, _buf.RxLength - 2);
                }
                checkSumP = BitConverter.ToUInt16(_buf.RxBuffer, _buf.RxLength - 2);
                //*** в случае ошибки - или доприем, или ошибка - продолжаем в цикле
                if (checkSumR != checkSumP)
                {
                }
                else
                {
                    //*** в случае спец действия - возвращаем все, что пришло, в случае ошибки - начинаем сначала.
                    if (_ctrlRtuLogic == false)
                    {
                        res = ILoggerDescription.TypeError.no_error;
                        Array.Copy(_buf.RxBuffer, 0, buffer, 0, _buf.RxLength);
                        nBytesRead = _buf.RxLength;
                    }
                    else
                    {
                        // On the HART path _buf.TxBuffer holds the HART frame, whose byte 1 is a
                        // preamble byte, so the default case applies and any CRC-valid frame
                        // completes.
                        switch (_buf.TxBuffer[1])
                        {
                            case 0x03:
                            case 0x04:
                                // An exception reply, with 0x80 set in the function byte, is
                                // complete at any length. Otherwise the register count comes from
                                // request bytes 4-5, big-endian. Example: 10 registers expect
                                // 10*2+5 = 25 bytes: address, function, byte count, 20 data bytes
                                // and CRC.
                                if ((_buf.RxBuffer[1] & 0x80) > 0)
                                    bMsgCompleted = true;
                                else
                                {
                                    nRegs = (ushort)(_buf.TxBuffer[4] << 8);
                                    nRegs += _buf.TxBuffer[5];
                                    if (_buf.RxLength == nRegs * 2 + 5)
                                        bMsgCompleted = true;
                                }
                                break;
                            case 0x06:
                            case 0x10:
                                if ((_buf.RxBuffer[1] & 0x80) > 0)
                                    bMsgCompleted = true;
                                else
                                {
                                    // A normal reply to these functions is 8 bytes: address,
                                    // function, two 2-byte fields and CRC.
                                    if (_buf.RxLength == 8)
                                        bMsgCompleted = true;
                                }
                                break;
                            case 0x48:
                                // Request bytes 12-13 must reappear as reply bytes 4-5 before
                                // length is checked. A register count of 0 expects 8 bytes,
                                // otherwise count*2+8, so 3 registers expect 14.
                                if (_buf.TxBuffer[12] == _buf.RxBuffer[4] && _buf.TxBuffer[13] == _buf.RxBuffer[5])
                                {
                                    if ((_buf.RxBuffer[1] & 0x80) > 0)
                                        bMsgCompleted = true;
                                    else
                                    {
                                        nRegs = (ushort)(_buf.TxBuffer[4] << 8);
                                        nRegs += _buf.TxBuffer[5];
                                        if (nRegs == 0)
                                        {
                                            if (_buf.RxLength == 8)
                                                bMsgCompleted = true;
                                        }
                                        else if (_buf.RxLength == nRegs * 2 + 8)
                                        bMsgCompleted = true;
                                    }
                                }
                                break;
                            default:
                                // Function codes not listed are complete as soon as the CRC
                                // matches.
                                bMsgCompleted = true;
                                break;
                        }

                        if (bMsgCompleted)
                        {
                            res = ILoggerDescription.TypeError.no_error;
                            Array.Copy(_buf.RxBuffer, 0, buffer, 0, _buf.RxLength);
                            nBytesRead = _buf.RxLength;
                        }
                    }
                }
                
            }
            return res;
        }

        /// <summary>
        /// Hex-decodes the characters between colon and CR LF directly into buffer. It accepts the
        /// frame when the checksum over all decoded bytes but the last equals that last byte;
        /// nBytesRead counts the checksum byte too.
        /// </summary>
        private ILoggerDescription.TypeError AnalizeBuffer_ModbusASCII(byte[] buffer, ref int nBytesRead, ref string strLastError)
        {
            int i;
            int currState = 0;
            int idxStart = -1;
            int idxEnd = -1; 
            int nContentSize = 0; ushort checkSummR;
            ushort checkSummP;
            ILoggerDescription.TypeError res = ILoggerDescription.TypeError.timeout_error;

            if (_buf.RxLength >= 5)
            {
                // State 1 follows a colon, 2 a CR after it, 3 an LF after that. A later colon
                // restarts at 1 and moves idxStart, while CR or LF out of order are skipped, so
                // the frame used starts at the last colon and must already have its CR LF.
                for (i = 0; i < _buf.RxLength; i++)
                {
                    switch (_buf.RxBuffer[i])
                    {
                        case (MARKER_ASCII_END1):
                            if (currState != 1)
                                continue;
                            currState = 2;
                            break;
                        case (MARKER_ASCII_END2):
                            if (currState != 2)
                                continue;
                            currState = 3;
                            idxEnd = i;
                            break;
                        case (MARKER_ASCII_START):
                            currState = 1;
                            idxStart = i;
                            break;
                    }
                }
                if ((currState == 3) && (idxStart != -1) && (idxEnd != -1) && (idxEnd > idxStart))
                {
                    //*** Jump to content
                    //*** разбираемся с контентом
                    //*** -1 на 2 ASCII_DATA_END, +1 на один текущего символа последнегоKont'a, + MARKER_ASCII_START
                    nContentSize = idxEnd - idxStart - 2;
                    // для ASCII нужно убрать знак задания старта и конца
                    // преобразовать []ASCII -> []BIN
                    nBytesRead=0;
                    // Example: colon at 0, 14 hex characters, CR at 15 and LF at 16 give
                    // nContentSize 14 and 7 decoded bytes, the seventh being the checksum.
                    for(i=0;i<nContentSize;i+=2)
                    {
                        CodeConverter.AsciiByteToBinByte(_buf.RxBuffer, idxStart + 1 + i, buffer, nBytesRead);
                        nBytesRead+=1;
                    }
                    
                    // The result of Crc is compared with a single byte, matching the one checksum
                    // byte PrepareBuffer sends.
                    checkSummR = CheckSumm.Crc(buffer, nBytesRead-1);
                    checkSummP = buffer[nBytesRead-1];
                    if (checkSummR == checkSummP)
                        res = ILoggerDescription.TypeError.no_error;
                }
                  
            }
            return res;
        }

        /// <summary>
        /// Waits for the 6-byte header plus the length it announces. It accepts the reply only if
        /// its transaction id equals the last id sent, copying the bytes after the header into
        /// buffer. The protocol identifier bytes are not checked and no checksum is involved.
        /// </summary>
        private ILoggerDescription.TypeError AnalizeBuffer_ModbusTCP(byte[] buffer, ref int nBytesRead, ref string strLastError)
        {
            ushort transactionId;
            ushort dataSize;
            ILoggerDescription.TypeError res = ILoggerDescription.TypeError.timeout_error;

            if (_buf.RxLength >= 6)
            {
                transactionId = (ushort)((_buf.RxBuffer[0] << 8) + _buf.RxBuffer[1]);
                dataSize = (ushort)((_buf.RxBuffer[4] << 8) + _buf.RxBuffer[5]);
                // Example: a header length of 6 needs 12 bytes received; a reply with another id
                // leaves timeout_error and more reading.
                if (_buf.RxLength >= (6 + dataSize))
                {
                    if (transactionId == TransactionId)
                    {
                        res = ILoggerDescription.TypeError.no_error;
                        Array.Copy(_buf.RxBuffer, 6, buffer, 0, dataSize);
                        nBytesRead = dataSize;
                    }
                }

            }
            return res;
        }

        /// <summary>
        /// Unescapes the bytes between a start and an end marker into buffer. It accepts the frame
        /// when CRC16 over all but the last two decoded bytes equals those two bytes; nBytesRead
        /// includes the two CRC bytes.
        /// </summary>
        private ILoggerDescription.TypeError AnalizeBuffer_PPP(byte[] buffer, ref int nBytesRead, ref string strLastError)
        {
            int i;
            int currState = 0;
            int idxStart = -1;
            int idxEnd = -1;
            int nContentSize = 0;
            ushort checkSummR;
            ushort checkSummP;
            ILoggerDescription.TypeError res = ILoggerDescription.TypeError.timeout_error;

            if (_buf.RxLength > 3)
            {
                // A later start marker moves idxStart and resets the state, and an end marker only
                // counts right after a start, so the frame used begins at the last start marker
                // and ends at the first end marker after it.
                for (i = 0; i < _buf.RxLength; i++)
                {
                    switch (_buf.RxBuffer[i])
                    {
                        case (MARKER_PPP_START):
                            currState = 1;
                            idxStart = i;
                            break;
                        case (MARKER_PPP_END) :
                            if (currState != 1)
                                continue;
                            currState = 2;
                            idxEnd = i;
                            break;
                    }
                }
                if ((currState == 2) && (idxStart != -1) && (idxEnd != -1) && (idxEnd > idxStart))
                {
                    //*** Jump to content
                    //*** разбираемся с контентом
                    //*** -1 на 2 END_MARKER, +1 на один текущего символа последнего KONTa
                    nContentSize = idxEnd - idxStart - 1;
                    nBytesRead = 0;
                    for (i=0;i<nContentSize;i++)
                    {
                        // An escape byte is consumed together with the next one, so 0x7D 0x5E
                        // decodes to 0x7E; the extra i++ skips the escaped byte.
                        if (_buf.RxBuffer[idxStart + 1 + i] == MARKER_PPP_ESC)
                        {
                            buffer[nBytesRead] = (byte)(_buf.RxBuffer[idxStart + 1 + i + 1] ^ MARKER_PPP_MASK);
                            nBytesRead++;
                            i++;
                        }
                        else
                        {
                            buffer[nBytesRead] = _buf.RxBuffer[idxStart + 1 + i];
                            nBytesRead++;
                        }
                    }
                    checkSummR = CheckSumm.Crc16(buffer, nBytesRead - 2);
                    checkSummP = BitConverter.ToUInt16(buffer, nBytesRead - 2);
                    if (checkSummR == checkSummP)
                        res = ILoggerDescription.TypeError.no_error;
                }

            }
            return res;
        }

        /// <summary>
        /// Looks for three preamble bytes followed by the slave delimiter and checks the reply's
        /// address, command byte and XOR checksum. It then strips the HART wrapper and the first
        /// two content bytes and hands what remains to AnalizeBuffer_ModbusRTU in place of the raw
        /// reply. Every mismatch or missing byte returns timeout_error so Transaction keeps
        /// reading.
        /// </summary>
        private ILoggerDescription.TypeError AnalizeBuffer_HartP2P(byte[] buffer, ref int nBytesRead, ref string strLastError, bool rtuddd)
        {
            int i;
            int idxContent = -1;
            int contentLength;
            int nNextByteIdx;
            byte[] nextBytes;
            ILoggerDescription.TypeError res = ILoggerDescription.TypeError.timeout_error;

            byte[] slavePattern;
            slavePattern = new byte[4] { MARKER_HART_PREABMLE, MARKER_HART_PREABMLE, MARKER_HART_PREABMLE, CommunicationParams.HART_SLAVE };

            byte checkSumm;

            // Nine bytes is the smallest amount checked: the four-byte pattern plus five more.
            if (_buf.RxLength >= (slavePattern.Length + 5))
            {
                // ищем заголовок slave-пакета,
                // сразу после него начинается необходимый нам контент
                for (i = 0; i < _buf.RxLength - slavePattern.Length + 1; i++)
                {
                    // обнаружили, что есть slave-пакет
                    if (CommonNamespace.Common.CompareArrays(slavePattern, 0, _buf.RxBuffer, i, slavePattern.Length))
                    {
                        // idxContent points at the delimiter byte, the last of the pattern; the
                        // address starts right after it.
                        idxContent = i + slavePattern.Length - 1;
                        break;
                    }
                }
                // если найден slave-пакет
                if (idxContent != -1)
                {
                    nNextByteIdx = idxContent + 1;
                    // The first address byte is compared with its top two bits masked off.
                    if (CompareLongHARTAddr(HartLongAddress, 0, _buf.RxBuffer, nNextByteIdx, HartLongAddress.Length))
                    {
                        nNextByteIdx += HartLongAddress.Length;
                        // проверка на ID
                        if (_buf.RxBuffer[nNextByteIdx] == _modbusOverHartFunc)
                        {
                            nNextByteIdx++;
                            contentLength = _buf.RxBuffer[nNextByteIdx];
                            nNextByteIdx++;

                            // The offset 8 spans delimiter, five address bytes, command and count,
                            // and the checksum byte sits at idxContent + 8 + contentLength, so the
                            // whole frame must already be received. Example: contentLength 10
                            // needs 19 bytes from the delimiter on.
                            if (((idxContent + 8 + contentLength + 1) <= _buf.RxLength))
                            {
                                // xor
                                checkSumm = 0;
                                // The XOR runs from the delimiter through the last content byte.
                                for (i = 0; i < 8 + contentLength; i++)
                                {
                                    checkSumm ^= _buf.RxBuffer[idxContent + i];
                                }

                                if (checkSumm == _buf.RxBuffer[idxContent + 8 + contentLength])
                                {
                                    // перепись HART контента  в _buf.RxBuffer
                                    if (contentLength > 2)
                                    {
                                        nextBytes = new byte[contentLength-2];
                                        Array.Copy(_buf.RxBuffer, idxContent + 8 + 2, nextBytes, 0, nextBytes.Length);
                                        Array.Copy(nextBytes, 0, _buf.RxBuffer, 0, nextBytes.Length);
                                        _buf.RxLength = nextBytes.Length;

                                    }
                                    //*** Unchanged kernel
                                    return AnalizeBuffer_ModbusRTU(buffer, ref nBytesRead, ref strLastError, rtuddd); 
                                }
                            }
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Compares length bytes of two addresses, masking the first with 0x3F so its top two bits
        /// are ignored: 0x92 and 0x12 both give 0x12 and match. Any exception, such as an index
        /// past an array's end, yields false instead of propagating.
        /// </summary>
        public static bool CompareLongHARTAddr(byte[] ar1, int offset1, byte[] ar2, int offset2, int length)
        {
            byte msk;

            try
            {
                for (int i = 0; i < length; i++)
                {
                    msk = (byte)((i == 0) ? MARKER_HART_PRIMARY_MEMBER : 0xFF);
                    if ((ar1[offset1 + i] & msk) != (ar2[offset2 + i] & msk))
                        return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
