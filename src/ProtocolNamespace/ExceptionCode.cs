namespace ProtocolNamespace
{
    /// <summary>
    /// Modbus exception codes the device answers with (byte 2 of an exception reply, see
    /// ModbusProtocol.CommonAnalyse).
    /// </summary>
    internal enum ExceptionCode : byte
    {
        /// <summary>
        /// No register at the address: illegal data address.
        /// </summary>
        ME_NOT_EXIST = ModbusProtocol.illegal_data_address,

        /// <summary>
        /// More data than the register holds: illegal data value.
        /// </summary>
        TOO_MUCH_DATA = ModbusProtocol.illegal_data_value
    }
}
