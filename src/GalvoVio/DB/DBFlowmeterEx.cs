using System;
using System.Collections.Generic;
using System.Windows;

using CommonNamespace;

namespace GalvoVio.DB
{
    /// <summary>
    /// DBFlowmeter connected through DBTunesSimple. Setting Tunes opens the connection and shows a
    /// failure in a message box of the main window; null closes it. Connection stays null when
    /// the open failed or m_useDb is false.
    /// </summary>
    class DBFlowmeterEx : DBFlowmeter
    {
        private MainWindow _mainWindow = null;
        private DBTunesSimple _tunes = null;

        internal DBFlowmeterEx(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }

        internal DBTunesSimple Tunes
        {
            get
            {
                return _tunes;
            }
            set
            {
                string strerror = "";
                SetTunes(value, ref strerror, true);
            }
        }

        /// <summary>
        /// Closes any open connection, then opens one with the new settings when they are not
        /// null and m_useDb is set. strerror receives the open error; with showerror it is also
        /// shown to the user.
        /// </summary>
        internal tCode SetTunes(DBTunesSimple tunes, ref string strerror, bool showerror)
        {
            tCode rval = tCode.mysql_ok;

            _tunes = tunes;
            Close(ref strerror);

            if (tunes != null && tunes.m_useDb)
            {
                if ((rval = Open(tunes.m_ipaddress, tunes.m_ipport, tunes.m_username, tunes.m_password, ref strerror)) != tCode.mysql_ok)
                {
                    if (showerror)
                        ShowError(strerror);
                }
            }

            return rval;
        }

        private void ShowError(string strerror)
        {
            _mainWindow.MyMessageBox(strerror, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        internal tCode GetColumnsOfTable(List<string> columns, string database, string table)
        {
            string strerror = "";
            return GetColumnsOfTable(columns, database, table, ref strerror);
        }

        internal tCode GetEnumValues(string db, string table, string field, List<string> data)
        {
            string strerror = "";
            return GetEnumValues(db, table, field, data, ref strerror);
        }

        internal tCode DevicesRecord_Write(DBFlowmeterRecBin rec, DBFlowmeterFields fields, ref string strerror)
        {
            long id = 0;
            return DevicesRecord_Write(ref id, rec, fields, ref strerror);
        }

        internal tCode AddRenewedRecord(uint serial, uint newserial, uint type, ref string strerror)
        {
            return AddRenewedRecordInt(serial, newserial, type, ref strerror);
        }

        internal tCode AddCRMMainRecord(DBFlowmeterFieldsCRM fields, ref string strerror)
        {
            return AddCRMMainRecordInt(fields, ref strerror);
        }
    }
}
