using System;

namespace GalvoVio.DB
{
    /// <summary>
    /// Connection settings of the production database. Address and port are held as text, as in
    /// WindowGroupWrite_DBSettings. With m_useDb false no connection is opened.
    /// </summary>
    public class DBTunesSimple
    {
        public string m_ipaddress = "";
        public string m_ipport = "";
        public string m_username = "";
        public string m_password = "";
        public bool m_useDb = false;

        public DBTunesSimple()
        {
        }
    }
}
