using System;

namespace GalvoVio.DB
{
    /// <summary>
    /// Record of the crm_main table: a serial number and the manufacturing order it was made for.
    /// m_Id is the row id; the table gives it, so it is not written.
    /// </summary>
    public class DBFlowmeterFieldsCRM
    {
        public uint m_Id;
        public uint m_Serial;
        public string m_ManufOrder = "";

        public DBFlowmeterFieldsCRM()
        {
        }
    }
}
