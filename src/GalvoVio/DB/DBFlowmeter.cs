/*
 * Keeps one MySQL connection and uses it to read and write flowmeter device rows, plus a few
 * related tables. Open stores a connection string and opens it. Check reopens the connection when
 * needed, and nearly every query method calls Check first while holding the shared sync lock.
 * Device records pass through a string-typed DBFlowmeterRecStr that is converted to and from the
 * caller's DBFlowmeterRecBin. DevicesRecord_Write compares the incoming record with the newest row
 * for its serial. It then inserts a new row, archives the current row to the history table and
 * overwrites it, or only applies selected fields. Archiving copies the columns held in
 * aDevicesColumns, which this class never fills itself; callers populate it, for example by
 * passing it to GetColumnsOfTable.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

using System.ComponentModel;					// for Component
using System.ComponentModel.Design;				// for IComponent

using MySql.Data.MySqlClient;
using CommonNamespace;

namespace GalvoVio.DB
{
    /// <summary>
    /// Wraps a single shared MySqlConnection. Every method that touches it locks sync, and C# locks
    /// are reentrant, so public methods can call each other while already holding the lock.
    /// </summary>
    class DBFlowmeter
    {
        // calibr status
        public const int CALIBR_STATUS_EMPTY = -1;
        /// <summary>
        /// Read by DevicesRecord_WriteFields for fields.m_Calibr: -1 and CALIBR_STATUS_NO both
        /// store NULL in the calibr column, and any other value such as CALIBR_STATUS_YES stores
        /// the server's NOW().
        /// </summary>
        public const int CALIBR_STATUS_NO = 0;
        public const int CALIBR_STATUS_YES = 1;

        // verify status
        public const int POVERKA_STATUS_EMPTY = -1;
        /// <summary>
        /// Read by DevicesRecord_WriteFields for fields.m_Verified: -1 and 0 store NULL in the
        /// verify column, other values store NOW() or the supplied date, and the number itself is
        /// written to the verified column.
        /// </summary>
        public const int POVERKA_STATUS_NOTPOVERKA = 0;
        public const int POVERKA_STATUS_POVEREN = 1;
        public const int POVERKA_STATUS_POVEREN_SUSPENDED = 2;

        // packed status
        public const int PACKED_NO = 0;
        /// <summary>
        /// In DevicesRecord_WriteFields the packed and shipped states arrive as bools: true stores
        /// NOW() and false stores NULL.
        /// </summary>
        public const int PACKED_YES = 1;

        // shipped status
        public const int SHIPPED_NO = 0;
        public const int SHIPPED_YES = 1;

        // produced status
        public const int PRODUCED_NO = 0;
        /// <summary>
        /// The produced column is written from a DateTime in DevicesRecord_WriteFields, and a zero
        /// DateTime stores NULL.
        /// </summary>
        public const int PRODUCED_YES = 1;


        // renewed type
        public const uint RENEWED_TYPE_0 = 0;

        /// <summary>
        /// Result of every database call. mysql_notfound is returned only when a SELECT yields no
        /// rows, so callers can tell an absent record from a failed query.
        /// </summary>
        internal enum tCode
        {
            mysql_ok = 0,
            mysql_fail,
            mysql_notfound,
            mysql_size
        }

        /// <summary>
        /// Indexes into StrDevicesColNames, in the same order entry for entry; each column name is
        /// looked up as StrDevicesColNames[(int)tDevices.x]. size equals the array's entry count
        /// (63) and has no entry of its own.
        /// </summary>
        internal enum tDevices
        {
            id = 0,
            serial,
            device,
            hardware_id,
            flow_max,
            flow_cut,
            current,
            err,
            screen_rev,
            screen_src,
            screen_dn,
            screen_cls,
            verified,
            screen_k,
            screen_b,
            rev_hard,
            rev_soft,
            rev_soft_brain,
            rev_status,
            rev_text,
            total_p,
            total_n,
            total_m,
            cal_zero,
            net_addr,
            out_1,
            out_2,
            out_cmp1,
            out_cmp2,
            out_pulse,
            type,
            time,
            created,
            updated,
            calibr,
            verify,
            packed,
            shipped,
            location,
            comment,
            eml,
            nopowerunit,
            tempclass,
            pmax,
            protection,
            electrode,
            produced,
            hard_name,
            service,
            joining_e,
            purpose_e,
            magnsys_e,
            modification_e,
            tempclass_e,
            pmax_e,
            protection_e,
            electrode_e,
            interface_e,
            manufacturer_e,
            length,
            stateregister_e,
            rev_nonmetrologic,
            package_e,
            size
        }

        /// <summary>
        /// Column names of the devices table in tDevices order. The same strings serve as SQL
        /// identifiers, as parameter names in AddUpdateParam, and as the keys
        /// DevicesRecord_FillRecordInternal matches result columns against. Reordering this array
        /// without reordering tDevices silently writes values to the wrong columns.
        /// </summary>
        internal static string[] StrDevicesColNames = new string[]
        {
            "id",
            "serial",
            "device",
            "hardware_id",
            "flow_max",
            "flow_cut",
            "current",
            "err",
            "screen_rev",
            "screen_src",
            "screen_dn",
            "screen_cls",
            "verified",
            "screen_k",
            "screen_b",
            "rev_hard",
            "rev_soft",
            "rev_soft_brain",
            "rev_status",
            "rev_text",
            "total_p",
            "total_n",
            "total_m",
            "cal_zero",
            "net_addr",
            "out_1",
            "out_2",
            "out_cmp1",
            "out_cmp2",
            "out_pulse",
            "type",
            "time",
            "created",
            "updated",
            "calibr",
            "verify",
            "packed",
            "shipped",
            "location",
            "comment",
            "eml",
            "nopowerunit",
            "tempclass",
            "pmax",
            "protection",
            "electrode",
            "produced",
            "hard_name",
            "service",
            "joining_e",
            "purpose_e",
            "magnsys_e",
            "modification_e",
            "tempclass_e",
            "pmax_e",
            "protection_e",
            "electrode_e",
            "interface_e",
            "manufacturer_e",
            "length",
            "stateregister_e",
            "rev_nonmetrologic",
            "package"
        };

        /// <summary>
        /// Indexes into StrRenewedColNames, used by AddRenewedRecordInt; size is the entry count
        /// (4).
        /// </summary>
        internal enum tRenewed
        {
            id = 0,
            serial,
            newserial,
            type,
            size
        }

        /// <summary>
        /// Column names of the renewed table in tRenewed order.
        /// </summary>
        internal static string[] StrRenewedColNames = new string[]
        {
            "id",
            "serial",
            "newserial",
            "type"
        };

        /// <summary>
        /// Indexes into StrCRMMainColNames, used by AddCRMMainRecordInt; size is the entry count
        /// (4).
        /// </summary>
        internal enum tCRMMain
        {
            id = 0,
            serial,
            manuf_order,
            created,
            size
        }

        /// <summary>
        /// Column names of the crm_main table in tCRMMain order.
        /// </summary>
        internal static string[] StrCRMMainColNames = new string[]
        {
            "id",
            "serial",
            "manuf_order",
            "created"
        };

        /// <summary>
        /// Numbering starts at -1 for the empty state, so the first real location is 0 and
        /// SIZE_LOCATION (2) equals the number of real locations.
        /// </summary>
        public enum tLocation
        {
            EMPTY_LOCATION = -1,
            ASSEMBLY_LOCATION,
            OTK_LOCATION,
            SIZE_LOCATION
        }

        // member
        private const int commandtimeout = 60;

        /// <summary>
        /// The one live connection. It is null until Open succeeds and is set back to null by Close
        /// or by a failed Open; Check treats null as the cue to open again.
        /// </summary>
        private MySqlConnection conn = null;
        /// <summary>
        /// Exposes the 60-second limit applied to every MySqlCommand. MySqlCommand.CommandTimeout
        /// counts seconds.
        /// </summary>
        internal int CommandTimeout { get { return commandtimeout; } }

        /// <summary>
        /// Lock object guarding conn and every command built on it. Nested calls from the same
        /// thread re-enter it without blocking.
        /// </summary>
        private Object sync = new Object();
        /// <summary>
        /// Set by the first Open(ip, port, user, pass, ...) call so that Open(ref) and Check can
        /// reconnect without the credentials. It stays empty until then, so any earlier reconnect
        /// attempt fails.
        /// </summary>
        private string connstr = "";

        /// <summary>
        /// Schema and table names are inserted into generated SQL inside backticks. Being internal
        /// fields, they can be changed before queries run.
        /// </summary>
        internal string _brilatodatabase = "brilato";
        internal string _adevices = "adevices";
        internal string _ahistory = "ahistory";
        internal string _renewed = "renewed";
        internal string _crmmain = "crm_main";

        /// <summary>
        /// List of devices-table column names read by both copy methods to build matching INSERT
        /// ... SELECT column lists. The copy methods take whatever this list holds at call time.
        /// </summary>
        private List<string> _adevicescolumns = new List<string>();

        /// <summary>
        /// Does no work; no query can succeed until Open with credentials has stored a connection
        /// string.
        /// </summary>
        internal DBFlowmeter() 
        { 
        }

        /// <summary>
        /// Returns the shared connection, which may be null after Close or a failed Open. Using it
        /// outside the sync lock bypasses the serialization the other methods rely on.
        /// </summary>
        internal MySqlConnection Connection
        {
            get
            {
                return conn;
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy. Filling it, for example with
        /// GetColumnsOfTable(aDevicesColumns, ...), sets the columns the history copies use.
        /// </summary>
        internal List<string> aDevicesColumns
        {
            get
            {
                return _adevicescolumns;
            }
        }

        /// <summary>
        /// Parses a comma-separated list of integers into list, clearing it first. Each pass parses
        /// the text before the first comma and then drops that text together with its comma. For
        /// example, "3,14,7" yields 3, 14 and then 7. Int32.Parse accepts surrounding spaces, so
        /// "3, 14" also works. Any parse error, such as the empty piece in "1,,2", stops the loop
        /// silently and keeps the numbers read so far ([1]). A null str leaves list empty.
        /// </summary>
        internal static void GetIntListFromStr(string str, List<int> list)
        {
            int index = -1;
            string substr = "";

            list.Clear();

            try
            {
                while (true)
                {
                    // An empty remainder ends the loop, which also covers a trailing comma such as
                    // "5,".
                    if (str.Length == 0)
                        break;

                    if ((index = str.IndexOf(",")) == -1)
                    {
                        // With no comma left, the remainder is the last number.
                        list.Add(Int32.Parse(str));
                        break;
                    }

                    substr = str.Substring(0, index);
                    list.Add(Int32.Parse(substr));

                    // Removes the parsed number plus its comma, so for "3,14,7" the next pass sees
                    // "14,7".
                    str = str.Remove(0, index + 1);
                }
            }

            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds the connection string from the parts and opens it through Open(ref). It sets the
        /// cp1251 charset and TreatTinyAsBoolean=false, so TINYINT columns are read as numbers
        /// rather than bools. The string is kept in connstr for later reconnects.
        /// </summary>
        internal tCode Open(string ip, string port, string user, string pass, ref string strerror)
        {
            connstr = String.Format("Server={0};Port={1};Uid={2};Pwd={3};Charset=cp1251;TreatTinyAsBoolean=false;",
                ip, port, user, pass);
            return Open(ref strerror);
        }

        /// <summary>
        /// Opens a fresh connection from connstr, disposing any earlier one first so only one
        /// connection is held. On failure, conn is disposed and set to null and mysql_fail is
        /// returned. strerror then holds a localized message tagged #1 for a MySqlException or #2
        /// for any other exception; the other methods use the same tagging.
        /// </summary>
        internal tCode Open(ref string strerror)
        {
            tCode rval = tCode.mysql_fail;

            lock (sync)
            {
                try
                {
                    // Dispose releases the old connection before it is replaced, since Check may
                    // call Open while a broken connection is still referenced.
                    if (conn != null)
                        conn.Dispose();
                    conn = new MySqlConnection();
                    conn.ConnectionString = connstr;
                    // Throws when the server cannot be reached or the login is refused; both catch
                    // blocks handle that.
                    conn.Open();
                    rval = tCode.mysql_ok;
                }

                catch (MySqlException me)
                {
                    try
                    {
                        // Drops the unopened connection so Check sees null and tries a full Open
                        // next time. The inner try swallows any error from Dispose so the message
                        // below still gets set.
                        conn.Dispose();
                        conn = null;
                    }
                    catch (Exception ex)
                    {
                    }
                    strerror = String.Format("{0} (#1, Open): {1}", CommonNamespace.StringProvider.GetString("DataBase_OpenDataBaseError"), me.Message);
                    rval = tCode.mysql_fail;
                }

                catch (Exception ex)
                {
                    try
                    {
                        conn.Dispose();
                        conn = null;
                    }
                    catch (Exception ex2)
                    {
                    }
                    strerror = String.Format("{0} (#2, Open): {1}", CommonNamespace.StringProvider.GetString("DataBase_OpenDataBaseError"), ex.Message);
                    rval = tCode.mysql_fail;
                }
            }

            return rval;
        }

        /// <summary>
        /// Makes sure conn is usable before a query. It opens the connection when it is null, or
        /// closes and reopens it when its State is anything other than Open, such as Closed or
        /// Broken. It returns false with strerror set when reopening fails, and almost every query
        /// method returns mysql_fail at once in that case.
        /// </summary>
        internal bool Check(ref string strerror)
        {
            lock (sync)
            {
                try
                {
                    if (conn == null)
                    {
                        if (this.Open(ref strerror) != tCode.mysql_ok)
                            return false;
                    }
                    else
                    {
                        if (conn.State != System.Data.ConnectionState.Open)
                        {
                            // Close sets conn to null, so the following Open builds a new
                            // connection object instead of reusing the stale one.
                            this.Close(ref strerror);
                            if (this.Open(ref strerror) != tCode.mysql_ok)
                                return false;
                        }
                    }
                    return true;
                }

                catch (MySqlException me)
                {
                    strerror = String.Format("{0} (#1, Check): {1}", CommonNamespace.StringProvider.GetString("DataBase_CheckConnectionError"), me.Message);
                    return false;
                }

                catch (Exception ex)
                {
                    strerror = String.Format("{0} (#2, Check): {1}", CommonNamespace.StringProvider.GetString("DataBase_CheckConnectionError"), ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Closes conn if present. It returns false only when closing threw, with strerror
        /// describing the error.
        /// </summary>
        internal bool Close(ref string strerror)
        {
            bool rval = false;

            lock (sync)
            {
                try
                {
                    if (conn != null)
                        conn.Close();
                    rval = true;
                }

                catch (MySqlException me)
                {
                    strerror = String.Format("{0} (#1, Close): {1}", CommonNamespace.StringProvider.GetString("DataBase_CloseDataBaseError"), me.Message);
                    rval = false;
                }

                catch (Exception ex)
                {
                    strerror = String.Format("{0} (#2, Close): {1}", CommonNamespace.StringProvider.GetString("DataBase_CloseDataBaseError"), ex.Message);
                    rval = false;
                }

                // Runs after both the success and error paths, so conn is always null afterwards
                // and the next Check reopens it.
                conn = null;
            }

            return rval;
        }

        /// <summary>
        /// Fills columns with the column names of database.table using DESC, taking the first
        /// result field (the column name) from each row. The list is cleared before the connection
        /// check, so on failure it is left empty. An existing table with zero rows described still
        /// returns mysql_ok.
        /// </summary>
        internal tCode GetColumnsOfTable(List<string> columns, string database, string table, ref string strerror)
        {
            tCode rval = tCode.mysql_fail;

            // Both names are wrapped in backticks, so names with dashes or reserved words still
            // parse.
            string sql = String.Format("DESC `{0}`.`{1}`", database, table);

            MySqlCommand cmd = null;
            MySqlDataReader rdr = null;

            lock (sync)
            {
                try
                {
                    columns.Clear();

                    if (!Check(ref strerror))
                        return tCode.mysql_fail;

                    cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = commandtimeout;
                    rdr = cmd.ExecuteReader();

                    while (rdr.Read())
                    {
                        // Row order follows the table's column order, which is the order the copy
                        // methods use for their column lists.
                        columns.Add((string)rdr[0]);
                    }
                    rdr.Close();

                    rval = tCode.mysql_ok;
                }


                catch (MySqlException me)
                {
                    strerror = String.Format("{0} (#1, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"),
                        "GetColumnsOfTable", me.Message);
                    rval = tCode.mysql_fail;
                }

                catch (Exception ex)
                {
                    strerror = String.Format("{0} (#2, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"),
                        "GetColumnsOfTable", ex.Message);
                    rval = tCode.mysql_fail;
                }

                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                    if (rdr != null)
                        rdr.Dispose();
                }
            }
            return rval;
        }

        // device record operations //////////////////////////////////////////////
        internal tCode DevicesRecord_GetLast(uint serial, DBFlowmeterRecBin rec, ref string strerror)
        {
            // Loads the newest devices row for serial into rec. rec is first converted into a
            // string record, the query fills that record, and only on success is it converted
            // back. On notfound or failure, rec is never written from the query.
            tCode rval = tCode.mysql_fail;
            DBFlowmeterRecStr rs = null;

            lock (sync)
            {
                rs = new DBFlowmeterRecStr();
                // Seeding rs from rec means any column the result lacks keeps whatever
                // rs.Convert(rec) put there, because the fill step assigns only matched columns.
                rs.Convert(rec);

                if ((rval = DevicesRecord_GetLastInternal(serial, rs, ref strerror)) == tCode.mysql_ok)
                {
                    rec.Convert(rs);
                    rval = tCode.mysql_ok;
                }

                // Adds a localized not-found message naming the serial. Callers that treat
                // notfound as normal, such as DevicesRecord_Write, still receive this text in
                // strerror.
                if (rval == tCode.mysql_notfound)
                {
                    strerror = String.Format("{0} (serial №{1}), DevicesRecord_GetLast",
                        CommonNamespace.StringProvider.GetString("DataBase_DeviceRecordNotFound"), serial.ToString());
                }
            }

            return rval;
        }

        /// <summary>
        /// Creates a new devices row in two statements. An INSERT sets only serial to '0' and
        /// yields the auto-increment id through LastInsertedId. Then DevicesRecord_UpdateInternal
        /// writes every record column plus created and updated, because updatecreated is true. id
        /// is set before the update runs, so a failing update still leaves id pointing at the
        /// inserted row.
        /// </summary>
        private tCode DevicesRecord_WriteInternal(ref long id, DBFlowmeterRecStr rec, ref string strerror)
        {
            tCode rval = tCode.mysql_fail;

            string sql = "";

            MySqlCommand cmd = null;

            lock (sync)
            {
                try
                {
                    if (!Check(ref strerror))
                        return tCode.mysql_fail;

                    // Sets only one column; every other column takes its table default until the
                    // update step fills it.
                    sql = String.Format("INSERT INTO `{0}`.`{1}` SET `{2}`='{3}';", _brilatodatabase, _adevices,
                        DBFlowmeter.StrDevicesColNames[(int)DBFlowmeter.tDevices.serial],
                        "0");

                    cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = commandtimeout;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    // LastInsertedId is the key of the row this command just inserted, which the
                    // update below targets.
                    id = cmd.LastInsertedId;

                    rval = DevicesRecord_UpdateInternal(id, rec, true, ref strerror);
                }

                catch (MySqlException me)
                {
                    strerror = String.Format("{0} (#1, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "DevicesRecord_WriteInternal", 
                        me.Message);
                    rval = tCode.mysql_fail;
                }

                catch (Exception ex)
                {
                    strerror = String.Format("{0} (#2, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "DevicesRecord_WriteInternal",
                        ex.Message);
                    rval = tCode.mysql_fail;
                }

                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                }
            }
            return rval;
        }

        /// <summary>
        /// Saves a device record keyed by rec.m_serial and returns the devices row id in id. If no
        /// row exists, it inserts a new one and applies fields without archiving. If a row exists
        /// and the record differs, it archives the current row to history, overwrites it in place,
        /// and applies fields without a second archive. If the record is equal, it only applies
        /// fields, archiving first. id is set only when every step succeeds.
        /// </summary>
        internal tCode DevicesRecord_Write(ref long id, DBFlowmeterRecBin rec, DBFlowmeterFields fields, ref string strerror)
        { 
            // create means a new record version must be written; update means a devices row
            // already exists for this serial.
            bool create = true;
            bool update = true;

            long _id = 0;

            tCode rval = tCode.mysql_fail;

            DBFlowmeterRecBin last = null;
            DBFlowmeterRecStr rs = null;

            lock (sync)
            {
                last = new DBFlowmeterRecBin();
                rs = new DBFlowmeterRecStr();

                rs.Convert(rec);

                // mysql_notfound is expected for a new serial and only switches the path to
                // insert; any other result aborts with mysql_fail.
                rval = DevicesRecord_GetLast(rec.m_serial, last, ref strerror);
                if (rval != tCode.mysql_ok && rval != tCode.mysql_notfound)
                    return tCode.mysql_fail;
                if (rval == tCode.mysql_notfound)
                {
                    update = false;
                }
                else
                {
                    try
                    {
                        // Equal records need no new version, so only the field flags below may
                        // change the row.
                        if (rec.IsEquals(last))
                        {
                            create = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A comparison that throws is treated like equal, so no new version is
                        // written.
                        create = false;
                    }
                }

                if (create)
                {
                    if (update)
                    {
                        // Archiving must come before the overwrite, because the copy reads the
                        // current devices row by id. Reversing the two steps would archive the new
                        // data instead of the old.
                        if ((rval = DevicesRecord_CopyInternal(last.m_id, ref strerror)) != tCode.mysql_ok)
                            return rval;

                        // updatecreated is false, so the row keeps its original created time and
                        // only updated is refreshed.
                        if ((rval = DevicesRecord_UpdateInternal(last.m_id, rs, false, ref strerror)) != tCode.mysql_ok)
                            return rval;

                        _id = last.m_id;
                    }
                    else
                    {
                        // First record for this serial: _id receives the new auto-increment key.
                        if ((rval = DevicesRecord_WriteInternal(ref _id, rs, ref strerror)) != tCode.mysql_ok)
                            return rval;
                    }

                    if (fields != null)
                    {
                        // copyrec is false because the row was either just archived or just
                        // created, so a second history copy would duplicate it.
                        if ((rval = DevicesRecord_WriteFields(rec.m_serial, fields, false, ref strerror)) != tCode.mysql_ok)
                            return rval;
                    }
                }
                else
                {
                    if (update)
                    {
                        if (fields != null)
                        {
                            // copyrec is true because nothing was archived in this call, so the
                            // row goes to history before its fields change. When fields is null on
                            // this path, nothing is written and the existing id is returned.
                            if ((rval = DevicesRecord_WriteFields(rec.m_serial, fields, true, ref strerror)) != tCode.mysql_ok)
                                return rval;
                        }
                    }
                    _id = last.m_id;
                }

                id = _id;
            }

            return tCode.mysql_ok;
        }

        /// <summary>
        /// Updates only the columns whose m_bXxx flag is set, on the newest devices row for serial,
        /// optionally archiving that row first. The SET list is built in a fixed order and closed
        /// with updated=NOW(). With no flag set, no UPDATE runs and mysql_ok is returned. The
        /// history copy still happens when copyrec is true.
        /// </summary>
        internal tCode DevicesRecord_WriteFields(uint serial, DBFlowmeterFields fields, bool copyrec, ref string strerror)
        {
            int cnt = 0;

            tCode rval = tCode.mysql_fail;
            tCode rval2 = tCode.mysql_fail;

            DBFlowmeterRecBin last = null;

            string sql = "";
            string s = "";
            string value = "";

            MySqlCommand cmd = null;

            lock (sync)
            {
                last = new DBFlowmeterRecBin();
                // Requires an existing row; mysql_notfound from the lookup is returned to the
                // caller unchanged.
                if ((rval = DevicesRecord_GetLast(serial, last, ref strerror)) != tCode.mysql_ok)
                    return rval;

                if (copyrec)
                {
                    if ((rval = DevicesRecord_CopyInternal(last.m_id, ref strerror)) != tCode.mysql_ok)
                        return rval;
                }

                try
                {
                    if (!Check(ref strerror))
                        return tCode.mysql_fail;

                    // The command starts with empty text. Parameters are attached as clauses are
                    // built, and the full statement is assigned just before execution.
                    cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = commandtimeout;

                    // cnt counts clauses appended so far, and each block adds ', ' only after the
                    // first. For example, calibr = 1 with packed = false gives "`calibr`=NOW(),
                    // `packed`=NULL".
                    if (fields.m_bCalibr)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        // -1 and CALIBR_STATUS_NO both clear the date; every other value stamps
                        // the server's current time.
                        if (fields.m_Calibr == POVERKA_STATUS_EMPTY)
                        {
                            value = "NULL";
                        }
                        else if (fields.m_Calibr == CALIBR_STATUS_NO)
                        {
                            value = "NULL";
                        }
                        else
                        {
                            value = "NOW()";
                        }
                        s = String.Format("`{0}`={1}", StrDevicesColNames[(int)DBFlowmeter.tDevices.calibr], value);
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bVerified)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        if (fields.m_Verified == POVERKA_STATUS_EMPTY)
                        {
                            value = "NULL";
                        }
                        else if (fields.m_Verified == POVERKA_STATUS_NOTPOVERKA)
                        {
                            value = "NULL";
                        }
                        else
                        {
                            value = "NOW()";
                            // A zero DateTime (new DateTime(0)) keeps NOW(). Otherwise the date is
                            // written as a quoted literal, and a single-digit month or day has no
                            // leading zero, unlike the produced date below, which pads with D2.
                            if (fields.m_VerifyDate != new DateTime(0))
                            {
                                value = String.Format("'{0}-{1}-{2}'", fields.m_VerifyDate.Year, fields.m_VerifyDate.Month, fields.m_VerifyDate.Day);
                            }
                        }
                        s = String.Format("`{0}`={1}", StrDevicesColNames[(int)DBFlowmeter.tDevices.verify], value);
                        sql += s;
                        // The raw m_Verified number also goes into the verified column, so verify
                        // and verified change together in one statement.
                        s = String.Format(", `{0}`='{1}'", StrDevicesColNames[(int)DBFlowmeter.tDevices.verified], fields.m_Verified);
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bPacked)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        // Packed and shipped each store the server time when true and NULL when
                        // false; shipped below follows the same pattern.
                        if (fields.m_Packed)
                        {
                            value = "NOW()";
                        }
                        else
                        {
                            value = "NULL";
                        }
                        s = String.Format("`{0}`={1}", StrDevicesColNames[(int)DBFlowmeter.tDevices.packed], value);
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bShipped)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        if (fields.m_Shipped)
                        {
                            value = "NOW()";
                        }
                        else
                        {
                            value = "NULL";
                        }
                        s = String.Format("`{0}`={1}", StrDevicesColNames[(int)DBFlowmeter.tDevices.shipped], value);
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bProduced)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        // A zero DateTime stores NULL. Otherwise each part is padded to at least
                        // two digits with D2, so month 3 becomes "03" and a four-digit year is
                        // unchanged.
                        if (fields.m_Produced != new DateTime(0))
                        {
                            value = String.Format("'{0}-{1}-{2}'", fields.m_Produced.Year.ToString("D2"), fields.m_Produced.Month.ToString("D2"), fields.m_Produced.Day.ToString("D2"));
                        }
                        else
                        {
                            value = "NULL";
                        }
                        s = String.Format("`{0}`={1}", StrDevicesColNames[(int)DBFlowmeter.tDevices.produced], value);
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bLocation)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        // Free-form values go through named parameters. String.Format turns each
                        // into its ToString text, with null becoming an empty string. Quotes
                        // inside a comment or name therefore reach the server as data, not as SQL.
                        s = String.Format("`{0}`=@location", StrDevicesColNames[(int)DBFlowmeter.tDevices.location]);
                        cmd.Parameters.AddWithValue("@location", String.Format("{0}", fields.m_Location));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bChannelType)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@type", StrDevicesColNames[(int)DBFlowmeter.tDevices.type]);
                        // The m_bChannelType flag controls the type column; the field and column
                        // names differ.
                        cmd.Parameters.AddWithValue("@type", String.Format("{0}", fields.m_ChannelType));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bTempClass)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@tempclass", StrDevicesColNames[(int)DBFlowmeter.tDevices.tempclass]);
                        cmd.Parameters.AddWithValue("@tempclass", String.Format("{0}", fields.m_TempClass));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bPMax)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@pmax", StrDevicesColNames[(int)DBFlowmeter.tDevices.pmax]);
                        cmd.Parameters.AddWithValue("@pmax", String.Format("{0}", fields.m_PMax));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bProtection)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@protection", StrDevicesColNames[(int)DBFlowmeter.tDevices.protection]);
                        cmd.Parameters.AddWithValue("@protection", String.Format("{0}", fields.m_Protection));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bElectrode)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@electrode", StrDevicesColNames[(int)DBFlowmeter.tDevices.electrode]);
                        cmd.Parameters.AddWithValue("@electrode", String.Format("{0}", fields.m_Electrode));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bHardName)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@hard_name", StrDevicesColNames[(int)DBFlowmeter.tDevices.hard_name]);
                        cmd.Parameters.AddWithValue("@hard_name", String.Format("{0}", fields.m_HardName));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bService)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@service", StrDevicesColNames[(int)DBFlowmeter.tDevices.service]);
                        cmd.Parameters.AddWithValue("@service", String.Format("{0}", fields.m_Service));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bEml)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@eml", StrDevicesColNames[(int)DBFlowmeter.tDevices.eml]);
                        cmd.Parameters.AddWithValue("@eml", String.Format("{0}", fields.m_Eml));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bComment)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@comment", StrDevicesColNames[(int)DBFlowmeter.tDevices.comment]);
                        cmd.Parameters.AddWithValue("@comment", String.Format("{0}", fields.m_Comment));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bJoining_e)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@joining_e", StrDevicesColNames[(int)DBFlowmeter.tDevices.joining_e]);
                        cmd.Parameters.AddWithValue("@joining_e", String.Format("{0}", fields.m_Joining_e));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bPurpose_e)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@purpose_e", StrDevicesColNames[(int)DBFlowmeter.tDevices.purpose_e]);
                        cmd.Parameters.AddWithValue("@purpose_e", String.Format("{0}", fields.m_Purpose_e));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bMagnsys_e)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@magnsys_e", StrDevicesColNames[(int)DBFlowmeter.tDevices.magnsys_e]);
                        cmd.Parameters.AddWithValue("@magnsys_e", String.Format("{0}", fields.m_Magnsys_e));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bModification_e)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@modification_e", StrDevicesColNames[(int)DBFlowmeter.tDevices.modification_e]);
                        cmd.Parameters.AddWithValue("@modification_e", String.Format("{0}", fields.m_Modification_e));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bTempclass_e)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@tempclass_e", StrDevicesColNames[(int)DBFlowmeter.tDevices.tempclass_e]);
                        cmd.Parameters.AddWithValue("@tempclass_e", String.Format("{0}", fields.m_Tempclass_e));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bPmax_e)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@pmax_e", StrDevicesColNames[(int)DBFlowmeter.tDevices.pmax_e]);
                        cmd.Parameters.AddWithValue("@pmax_e", String.Format("{0}", fields.m_Pmax_e));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bProtection_e)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@protection_e", StrDevicesColNames[(int)DBFlowmeter.tDevices.protection_e]);
                        cmd.Parameters.AddWithValue("@protection_e", String.Format("{0}", fields.m_Protection_e));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bElectrode_e)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@electrode_e", StrDevicesColNames[(int)DBFlowmeter.tDevices.electrode_e]);
                        cmd.Parameters.AddWithValue("@electrode_e", String.Format("{0}", fields.m_Electrode_e));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bInterface_e)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@interface_e", StrDevicesColNames[(int)DBFlowmeter.tDevices.interface_e]);
                        cmd.Parameters.AddWithValue("@interface_e", String.Format("{0}", fields.m_Interface_e));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bManufacturer_e)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@manufacturer_e", StrDevicesColNames[(int)DBFlowmeter.tDevices.manufacturer_e]);
                        cmd.Parameters.AddWithValue("@manufacturer_e", String.Format("{0}", fields.m_Manufacturer_e));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bLength)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@length", StrDevicesColNames[(int)DBFlowmeter.tDevices.length]);
                        cmd.Parameters.AddWithValue("@length", String.Format("{0}", fields.m_Length));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bStateRegister_e)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@stateregister_e", StrDevicesColNames[(int)DBFlowmeter.tDevices.stateregister_e]);
                        cmd.Parameters.AddWithValue("@stateregister_e", String.Format("{0}", fields.m_StateRegister_e));
                        sql += s;
                        cnt++;
                    }

                    if (fields.m_bPackage_e)
                    {
                        if (cnt > 0)
                            sql += ", ";
                        s = String.Format("`{0}`=@package_e", StrDevicesColNames[(int)DBFlowmeter.tDevices.package_e]);
                        cmd.Parameters.AddWithValue("@package_e", String.Format("{0}", fields.m_Package_e));
                        sql += s;
                        cnt++;
                    }

                    // Reached only when at least one flag was set. The ', ' below separates
                    // updated=NOW() from the last field clause.
                    if (cnt > 0)
                    {
                        if (cnt > 0)
                            sql += ", ";

                        // updated is stamped only when a field actually changed, so a call with no
                        // flags leaves the timestamp as it was.
                        s = String.Format("`{0}`={1}", StrDevicesColNames[(int)DBFlowmeter.tDevices.updated], "NOW()");
                        sql += s;

                        if (sql.Length > 0)
                        {
                            if (sql.EndsWith(", "))
                            {
                                sql = sql.Remove(sql.Length - 2, 2);
                            }
                            else if (sql[sql.Length - 1] == ',')
                            {
                                sql = sql.Remove(sql.Length - 1, 1);
                            }
                        }

                        // The row is targeted by the id found above rather than by serial, so
                        // older rows sharing the serial stay untouched.
                        s = String.Format(" WHERE `{0}`.`{1}`='{2}';", _adevices, StrDevicesColNames[(int)DBFlowmeter.tDevices.id],
                            (long)last.m_id);
                        sql += s;

                        // The UPDATE prefix is prepended last because the SET list had to be built
                        // first.
                        sql = String.Format("UPDATE `{0}`.`{1}` SET ", _brilatodatabase, _adevices) + sql; 
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }

                    rval = tCode.mysql_ok;
                }

                catch (MySqlException me)
                {
                    strerror = String.Format("{0} (#1, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "DevicesRecord_WriteFields",
                        me.Message);
                    rval = tCode.mysql_fail;
                }

                catch (Exception ex)
                {
                    strerror = String.Format("{0} (#2, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "DevicesRecord_WriteFields",
                        ex.Message);
                    rval = tCode.mysql_fail;
                }

                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                }
            }
            return rval;
        }

        /// <summary>
        /// Overwrites the record columns of row id from the string record, one named parameter per
        /// column through AddUpdateParam. It always stamps updated, and also stamps created when
        /// updatecreated is true (a newly inserted row). Columns such as calibr, verify, location
        /// and the *_e fields are not touched here; DevicesRecord_WriteFields sets them.
        /// </summary>
        private tCode DevicesRecord_UpdateInternal(long id, DBFlowmeterRecStr rec, bool updatecreated,
            ref string strerror)
        {
            tCode rval = tCode.mysql_fail;

            string sql = "";
            string s = "";

            MySqlCommand cmd = null;

            lock (sync)
            {
                try
                {
                    if (!Check(ref strerror))
                        return tCode.mysql_fail;

                    // The command is created first so AddUpdateParam can attach parameters to it
                    // while the text is still being built.
                    cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = commandtimeout;

                    sql = String.Format("UPDATE `{0}`.`{1}` SET ", _brilatodatabase, _adevices);

                        // Each call returns "`column`=@column, ", so every clause carries its own
                        // trailing separator.
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.serial], rec.m_serial);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.device], rec.m_devtype);
                        // Record field names differ from column names, for example m_plataid to
                        // hardware_id and m_du to screen_dn. DevicesRecord_FillRecordInternal uses
                        // the same pairs in reverse, so a change to one mapping must be mirrored
                        // there.
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.hardware_id], rec.m_plataid);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.flow_max], rec.m_flowmax);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.flow_cut], rec.m_flowcut);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.current], rec.m_current);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.err], rec.m_err);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.screen_rev], rec.m_softverfix);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.screen_src], rec.m_crcfix);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.screen_dn], rec.m_du);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.screen_cls], rec.m_class);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.screen_k], rec.m_k);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.screen_b], rec.m_b);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.rev_hard], rec.m_hardver);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.rev_soft], rec.m_softverreal);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.rev_soft_brain], rec.m_softverbrain);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.rev_status], rec.m_statusreg);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.rev_text], rec.m_strversion);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.total_p], rec.m_integralplus);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.total_n], rec.m_integralminus);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.total_m], rec.m_worktime);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.cal_zero], rec.m_zero);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.net_addr], rec.m_netaddr);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.out_1], rec.m_out1type);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.out_2], rec.m_out2type);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.out_cmp1], rec.m_cmp1);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.out_cmp2], rec.m_cmp2);
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.out_pulse], rec.m_weightimp);
                        // The device's own timestamp goes to the time column as text; created and
                        // updated below use the server clock.
                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.time], rec.m_datetime);

                        sql += AddUpdateParam(cmd, StrDevicesColNames[(int)DBFlowmeter.tDevices.rev_nonmetrologic], rec.m_rev_nonmetrologic);

                        // Only a brand-new row gets created=NOW(); an overwrite keeps its first
                        // creation time.
                        if (updatecreated)
                        {
                            s = String.Format("`{0}`={1}, ", StrDevicesColNames[(int)DBFlowmeter.tDevices.created], "NOW()");
                            sql += s;
                        }
                        s = String.Format("`{0}`={1}, ", StrDevicesColNames[(int)DBFlowmeter.tDevices.updated], "NOW()");
                        sql += s;

                        // Every clause ends in ', ', so the last one leaves a separator behind.
                        // This strips it before WHERE is appended, so "... `updated`=NOW(), "
                        // becomes "... `updated`=NOW()".
                        if (sql.Length > 0)
                        {
                            if (sql.EndsWith(", "))
                            {
                                sql = sql.Remove(sql.Length - 2, 2);
                            }
                            else if (sql[sql.Length - 1] == ',')
                            {
                                sql = sql.Remove(sql.Length - 1, 1);
                            }
                        }

                        // The id is interpolated as a quoted string; MySQL compares it with the
                        // numeric key by converting it.
                        s = String.Format(" WHERE `{0}`.`{1}`='{2}';", _adevices, StrDevicesColNames[(int)DBFlowmeter.tDevices.id], 
                            id);
                        sql += s;

                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();

                        rval = tCode.mysql_ok;
                }

                catch (MySqlException me)
                {
                    strerror = String.Format("{0} (#1, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "DevicesRecord_UpdateInternal", 
                        me.Message);
                    rval = tCode.mysql_fail;
                }

                catch (Exception ex)
                {
                    strerror = String.Format("{0} (#2, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "DevicesRecord_UpdateInternal",
                        ex.Message);
                    rval = tCode.mysql_fail;
                }

                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                }
            }

            return rval;
        }

        private static string AddUpdateParam(MySqlCommand cmd, string column, object value)
        {
            string name = "@" + column;
            cmd.Parameters.AddWithValue(name, String.Format("{0}", value));
            return String.Format("`{0}`={1}, ", column, name);
        }

        /// <summary>
        /// Archives row id by copying it into the history table with INSERT ... SELECT. Both sides
        /// name the same columns, taken from _adevicescolumns without id, so the history row gets a
        /// new key of its own. Every listed column must exist in both tables. For example, columns
        /// id, serial, device give "(`serial`, `device`) SELECT `serial`, `device`".
        /// </summary>
        private tCode DevicesRecord_CopyInternal(long id, ref string strerror)
        {
            int i;

            tCode rval = tCode.mysql_fail;

            string sql = ""; ;
            string s = "";
            string allfields = "";

            MySqlCommand cmd = null;

            lock (sync)
            {
                try
                {
                    if (!Check(ref strerror))
                        return tCode.mysql_fail;

                    for (i = 0; i < _adevicescolumns.Count; i++)
                    {
                        // Leaving id out lets the history table assign its own auto-increment key
                        // instead of reusing the devices key.
                        if (_adevicescolumns[i] != DBFlowmeter.StrDevicesColNames[(int)DBFlowmeter.tDevices.id])
                        {
                            s = "`" + _adevicescolumns[i] + "`";
                            // Adds ', ' only between names, so the list never starts or ends with
                            // a separator.
                            if (allfields != "")
                            {
                                allfields += ", ";
                            }
                            allfields += s; 
                        }
                    }

                    // The server copies the row directly, so values never pass through the client
                    // and column types are kept exactly.
                    sql = String.Format("INSERT INTO `{0}`.`{1}` ({2}) SELECT {3} FROM `{4}`.`{5}` WHERE `{6}`='{7}';", 
                        _brilatodatabase, _ahistory, 
                        allfields,
                        allfields,
                        _brilatodatabase, _adevices,
                        DBFlowmeter.StrDevicesColNames[(int)DBFlowmeter.tDevices.id], id);

                    cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = commandtimeout;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    rval = tCode.mysql_ok;
                }

                catch (MySqlException me)
                {
                    strerror = String.Format("{0} (#1, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "DevicesRecord_CopyInternal",
                        me.Message);
                    rval = tCode.mysql_fail;
                }

                catch (Exception ex)
                {
                    strerror = String.Format("{0} (#2, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "DevicesRecord_CopyInternal",
                        ex.Message);
                    rval = tCode.mysql_fail;
                }

                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                }
            }

            return rval;
        }

        /// <summary>
        /// Selects the devices row with the largest id for serial, so "last" means the most
        /// recently inserted row, not the latest time value. With LIMIT 1, the fill step runs at
        /// most once.
        /// </summary>
        private tCode DevicesRecord_GetLastInternal(uint serial, DBFlowmeterRecStr rec, ref string strerror)
        {
            tCode rval = tCode.mysql_fail;

            string sql = "";

            MySqlCommand cmd = null;
            MySqlDataReader rdr = null;

            lock (sync)
            {
                try
                {
                    if (!Check(ref strerror))
                        return tCode.mysql_fail;

                    // The uint serial is interpolated as its decimal text, so no user text reaches
                    // this statement.
                    sql = String.Format("SELECT * FROM `{0}`.`{1}` WHERE `{2}`='{3}' ORDER BY `{4}` DESC LIMIT 1;", _brilatodatabase, _adevices,
                        DBFlowmeter.StrDevicesColNames[(int)DBFlowmeter.tDevices.serial], serial.ToString(),
                        DBFlowmeter.StrDevicesColNames[(int)DBFlowmeter.tDevices.id]);

                    cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = commandtimeout;
                    cmd.CommandText = sql;
                    rdr = cmd.ExecuteReader();

                    // HasRows is checked before reading, which decides between ok and notfound
                    // even when the fill step later fails.
                    rval = (rdr.HasRows) ? tCode.mysql_ok : tCode.mysql_notfound;

                    while (rdr.Read())
                        DevicesRecord_FillRecordInternal(rdr, rec, ref strerror);
                    rdr.Close();
                }

                catch (MySqlException me)
                {
                    strerror = String.Format("{0} (#1, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "DevicesRecord_GetLastInternal",
                        me.Message);
                    rval = tCode.mysql_fail;
                }

                catch (Exception ex)
                {
                    strerror = String.Format("{0} (#2, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "DevicesRecord_GetLastInternal",
                        ex.Message);
                    rval = tCode.mysql_fail;
                }

                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                    if (rdr != null)
                        rdr.Dispose();
                }
            }

            return rval;
        }

        /// <summary>
        /// Copies each column of the current reader row into rec as text, matching columns by name.
        /// Names with no branch, such as location, comment and eml, are skipped. Read errors on a
        /// name or value leave an empty string instead of stopping the loop.
        /// </summary>
        private tCode DevicesRecord_FillRecordInternal(MySqlDataReader rdr, DBFlowmeterRecStr rec, ref string strerror)
        {
            int i = 0;
            tCode rval = tCode.mysql_fail;

            string fname, fvalue;

            lock (sync)
            {
                try
                {
                    for (i = 0; i < rdr.FieldCount; i++)
                    {
                        fname = "";
                        fvalue = "";
                        // A failure to read the name leaves fname empty, which matches no branch,
                        // so that column is ignored.
                        try { fname = rdr.GetName(i); }
                        catch (Exception ex) { }
                        // Reads the value as text; if GetString throws, the field is assigned an
                        // empty string.
                        try { fvalue = rdr.GetString(i); }
                        catch (Exception ex) { }

                        // Branch order does not matter, since each column name appears at most
                        // once in a SELECT * result.
                        if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.id])
                        {
                            rec.m_id = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.serial])
                        {
                            rec.m_serial = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.device])
                        {
                            rec.m_devtype = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.hardware_id])
                        {
                            rec.m_plataid = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.flow_max])
                        {
                            rec.m_flowmax = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.flow_cut])
                        {
                            rec.m_flowcut = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.current])
                        {
                            rec.m_current = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.err])
                        {
                            rec.m_err = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.screen_rev])
                        {
                            rec.m_softverfix = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.screen_src])
                        {
                            rec.m_crcfix = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.screen_dn])
                        {
                            rec.m_du = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.screen_cls])
                        {
                            // An empty screen_cls becomes a single space, so this read never
                            // leaves m_class empty.
                            rec.m_class = fvalue != "" ? fvalue : " ";
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.verified])
                        {
                            rec.m_verified = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.screen_k])
                        {
                            rec.m_k = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.screen_b])
                        {
                            rec.m_b = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.rev_hard])
                        {
                            rec.m_hardver = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.rev_soft])
                        {
                            rec.m_softverreal = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.rev_soft_brain])
                        {
                            rec.m_softverbrain = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.rev_status])
                        {
                            rec.m_statusreg = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.rev_text])
                        {
                            rec.m_strversion = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.total_p])
                        {
                            rec.m_integralplus = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.total_n])
                        {
                            rec.m_integralminus = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.total_m])
                        {
                            rec.m_worktime = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.cal_zero])
                        {
                            rec.m_zero = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.net_addr])
                        {
                            rec.m_netaddr = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.out_1])
                        {
                            rec.m_out1type = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.out_2])
                        {
                            rec.m_out2type = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.out_cmp1])
                        {
                            rec.m_cmp1 = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.out_cmp2])
                        {
                            rec.m_cmp2 = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.out_pulse])
                        {
                            rec.m_weightimp = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.time])
                        {
                            rec.m_datetime = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.created])
                        {
                            // created and updated have no counterpart in
                            // DevicesRecord_UpdateInternal; they are read here but only written as
                            // NOW() there.
                            rec.m_createtime = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.updated])
                        {
                            rec.m_modifytime = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.calibr])
                        {
                            rec.m_calibr = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.verify])
                        {
                            rec.m_verify = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.packed])
                        {
                            rec.m_packed = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.shipped])
                        {
                            rec.m_shipped = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.type])
                        {
                            rec.m_type = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.nopowerunit])
                        {
                            rec.m_nopowerunit = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.tempclass])
                        {
                            rec.m_tempclass = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.pmax])
                        {
                            rec.m_pmax = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.protection])
                        {
                            rec.m_protection = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.electrode])
                        {
                            rec.m_electrode = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.produced])
                        {
                            rec.m_produced = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.hard_name])
                        {
                            rec.m_hard_name = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.service])
                        {
                            rec.m_service = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.joining_e])
                        {
                            rec.m_joining_e = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.purpose_e])
                        {
                            rec.m_purpose_e = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.magnsys_e])
                        {
                            rec.m_magnsys_e = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.modification_e])
                        {
                            rec.m_modification_e = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.tempclass_e])
                        {
                            rec.m_tempclass_e = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.pmax_e])
                        {
                            rec.m_pmax_e = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.protection_e])
                        {
                            rec.m_protection_e = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.electrode_e])
                        {
                            rec.m_electrode_e = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.interface_e])
                        {
                            rec.m_interface_e = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.manufacturer_e])
                        {
                            rec.m_manufacturer_e = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.length])
                        {
                            rec.m_length = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.stateregister_e])
                        {
                            rec.m_stateregister_e = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.rev_nonmetrologic])
                        {
                            rec.m_rev_nonmetrologic = fvalue;
                        }
                        else if (fname == StrDevicesColNames[(int)DBFlowmeter.tDevices.package_e])
                        {
                            rec.m_package_e = fvalue;
                        }
                    }

                    // mysql_ok means the loop finished, even if some columns read as empty
                    // strings.
                    rval = tCode.mysql_ok;
                }

                catch (MySqlException me)
                {
                    strerror = String.Format("{0} (#1, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "DevicesRecord_FillRecordInternal", 
                        me.Message);
                    rval = tCode.mysql_fail;
                }

                catch (Exception ex)
                {
                    strerror = String.Format("{0} (#2, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "DevicesRecord_FillRecordInternal",
                        ex.Message);
                    rval = tCode.mysql_fail;
                }
            }

            return rval;
        }

        /// <summary>
        /// Runs the caller's SQL text exactly as given and returns LastInsertedId through id. That
        /// value relates to an INSERT into a table with an auto-increment key; after other
        /// statements it does not identify a new row.
        /// </summary>
        internal tCode ExecuteNonQuery(ref long id, string sql, ref string strerror)
        {
            tCode rval = tCode.mysql_fail;

            MySqlCommand cmd = null;

            lock (sync)
            {
                try
                {
                    if (!Check(ref strerror))
                        return tCode.mysql_fail;

                    cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = commandtimeout;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                    id = cmd.LastInsertedId;

                    rval = tCode.mysql_ok;
                }

                catch (MySqlException me)
                {
                    strerror = String.Format("{0} (#1, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "ExecuteNonQuery",
                        me.Message);
                    rval = tCode.mysql_fail;
                }

                catch (Exception ex)
                {
                    strerror = String.Format("{0} (#2, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "ExecuteNonQuery",
                        ex.Message);
                    rval = tCode.mysql_fail;
                }

                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                }
            }

            return rval;
        }

        /// <summary>
        /// Replaces NaN entries with -1000000f. Only boxed values whose exact type is float or
        /// double are checked; nulls and other types, including nullable wrappers already unboxed
        /// to other types, stay as they are. A null array is ignored.
        /// </summary>
        internal static void ReplaceNanInObjectArray(object[] array)
        {
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i] != null)
                    {
                        // GetType() is compared exactly, so a NaN stored as any type other than
                        // float or double is left in place.
                        if (array[i].GetType() == typeof(float))
                        {
                            if (float.IsNaN((float)array[i]))
                            {
                                array[i] = -1000000f;
                            }
                        }
                        else if (array[i].GetType() == typeof(double))
                        {
                            if (double.IsNaN((double)array[i]))
                            {
                                array[i] = -1000000f;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same scan as ReplaceNanInObjectArray, but a NaN becomes null instead of a number.
        /// </summary>
        internal static void ReplaceNanNullInObjectArray(object[] array)
        {
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i] != null)
                    {
                        if (array[i].GetType() == typeof(float))
                        {
                            if (float.IsNaN((float)array[i]))
                            {
                                array[i] = null;
                            }
                        }
                        else if (array[i].GetType() == typeof(double))
                        {
                            if (double.IsNaN((double)array[i]))
                            {
                                array[i] = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the given query and reads count from any result column whose name contains "COUNT"
        /// (case-sensitive). For example, SELECT COUNT(*) FROM t names its column COUNT(*). count
        /// keeps its previous value when no row or no such column is returned. Returns
        /// mysql_notfound when there are no rows.
        /// </summary>
        internal tCode GetRecordsCount(string sql,
            ref int count, ref string strerror)
        {
            tCode rval = tCode.mysql_fail;

            MySqlCommand cmd = null;
            MySqlDataReader rdr = null;

            lock (sync)
            {
                try
                {
                    if (!Check(ref strerror))
                        return tCode.mysql_fail;

                    cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = commandtimeout;
                    cmd.CommandText = sql;
                    rdr = cmd.ExecuteReader();

                    rval = (rdr.HasRows) ? tCode.mysql_ok : tCode.mysql_notfound;

                    // The count from the last row read wins when the query returns several rows.
                    while (rdr.Read())
                        GetRecordsCount_FillInternal(rdr, ref count, ref strerror);
                    rdr.Close();
                }

                catch (MySqlException me)
                {
                    strerror = String.Format("{0} (#1, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "GetRecordsCount",
                        me.Message);
                    rval = tCode.mysql_fail;
                }

                catch (Exception ex)
                {
                    strerror = String.Format("{0} (#2, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "GetRecordsCount",
                        ex.Message);
                    rval = tCode.mysql_fail;
                }

                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                    if (rdr != null)
                        rdr.Dispose();
                }
            }
            return rval;
        }

        /// <summary>
        /// Scans the current row's columns; when several names contain "COUNT", the last one read
        /// sets count.
        /// </summary>
        private tCode GetRecordsCount_FillInternal(MySqlDataReader rdr, ref int count, ref string strerror)
        {
            int i = 0;
            tCode rval = tCode.mysql_fail;

            string fname, fvalue;

            lock (sync)
            {
                try
                {
                    for (i = 0; i < rdr.FieldCount; i++)
                    {
                        fname = "";
                        fvalue = "";
                        try { fname = rdr.GetName(i); }
                        catch (Exception ex) { }
                        try { fvalue = rdr.GetString(i); }
                        catch (Exception ex) { }

                        if (fname.IndexOf("COUNT") != -1)
                        {
                            // A value that is not an integer throws here and is caught below, so
                            // count is not changed for that column.
                            count = Int32.Parse(fvalue);
                        }
                    }

                    rval = tCode.mysql_ok;
                }

                catch (MySqlException me)
                {
                    strerror = String.Format("{0} (#1, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "GetRecordsCount_FillInternal",
                        me.Message);
                    rval = tCode.mysql_fail;
                }

                catch (Exception ex)
                {
                    strerror = String.Format("{0} (#2, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "GetRecordsCount_FillInternal",
                        ex.Message);
                    rval = tCode.mysql_fail;
                }
            }

            return rval;
        }

        /// <summary>
        /// Reads the COLUMN_TYPE of db.table.field from information_schema and appends each quoted
        /// item of an enum(...) definition to data. data is not cleared first. For example,
        /// "enum('a','b')" appends a and then b. Returns mysql_notfound when no such column exists.
        /// </summary>
        internal tCode GetEnumValues(string db, string table, string field, List<string> data,
            ref string strerror)
        {
            string sql;

            tCode rval = tCode.mysql_fail;

            MySqlCommand cmd = null;
            MySqlDataReader rdr = null;
            string data_s = "";
            string substr = "";
            int i1 = 0, i2 = 0;
            lock (sync)
            {
                try
                {
                    if (!Check(ref strerror))
                        return tCode.mysql_fail;

                    // Schema, table and column names are passed as parameters because they are
                    // compared as values here, not used as identifiers.
                    sql = "SELECT COLUMN_TYPE FROM information_schema.`COLUMNS` WHERE TABLE_SCHEMA=@db AND TABLE_NAME=@table AND COLUMN_NAME=@field";

                    cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = commandtimeout;
                    cmd.CommandText = sql;
                    cmd.Parameters.AddWithValue("@db", db);
                    cmd.Parameters.AddWithValue("@table", table);
                    cmd.Parameters.AddWithValue("@field", field);
                    rdr = cmd.ExecuteReader();

                    rval = (rdr.HasRows) ? tCode.mysql_ok : tCode.mysql_notfound;

                    while (rdr.Read())
                    {
                        {
                            string fname = "";
                            try { fname = rdr.GetName(0); }
                            catch (Exception ex) { }
                            // Only the last row read is kept, and a NULL or unreadable value
                            // leaves data_s empty, so nothing is parsed.
                            try { data_s = rdr.GetString(0); }
                            catch (Exception ex) { }
                        }
                    }

                    if (!data_s.Equals(""))
                    {
                        // enum('Не ПоверкА','ПОВЕРЕН','ПОВЕРЕН(ПРИОСТ)')
                        if ((i1 = data_s.IndexOf("(", 0)) != -1) 
                        {
                            if ((i2 = data_s.IndexOf(")", i1)) != -1)
                            {
                                // Keeps only the text inside the first pair of parentheses, so
                                // "enum('x','y')" becomes "'x','y'".
                                data_s = data_s.Substring(i1 + 1, i2 - i1 - 1);

                                while (true)
                                {
                                    // Each pass takes the next single-quoted item and removes it,
                                    // quotes included. After "'x'" is removed, ",'y'" remains and
                                    // the next pass finds y. The loop stops when fewer than two
                                    // quotes are left.
                                    if ((i1 = data_s.IndexOf("'", 0)) == -1)
                                        break;
                                    if ((i2 = data_s.IndexOf("'", i1+1)) == -1)
                                        break;
                                    substr = data_s.Substring(i1+1, i2-i1-1);
                                    data.Add(substr);

                                    data_s = data_s.Remove(i1, i2-i1+1);
                                }
                            }
                        }
                    }

                    rdr.Close();
                }

                catch (MySqlException me)
                {
                    strerror = String.Format("{0} (#1, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "GetRecordsCount",
                        me.Message);
                    rval = tCode.mysql_fail;
                }

                catch (Exception ex)
                {
                    strerror = String.Format("{0} (#2, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "GetRecordsCount",
                        ex.Message);
                    rval = tCode.mysql_fail;
                }

                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                    if (rdr != null)
                        rdr.Dispose();
                }
            }
            return rval;
        }

        /// <summary>
        /// Inserts one row into the renewed table linking serial to newserial with the given type
        /// code. All three values are unsigned integers interpolated as decimal text.
        /// </summary>
        internal tCode AddRenewedRecordInt(uint serial, uint newserial, uint type, ref string strerror)
        {
            tCode rval = tCode.mysql_fail;

            string sql = "";

            MySqlCommand cmd = null;

            lock (sync)
            {
                try
                {
                    if (!Check(ref strerror))
                        return tCode.mysql_fail;

                    sql = String.Format("INSERT INTO `{0}`.`{1}` SET `{2}`='{3}', `{4}`='{5}', `{6}`='{7}';", _brilatodatabase, _renewed,
                        DBFlowmeter.StrRenewedColNames[(int)DBFlowmeter.tRenewed.serial],
                        serial.ToString(),
                        DBFlowmeter.StrRenewedColNames[(int)DBFlowmeter.tRenewed.newserial],
                        newserial.ToString(),
                        DBFlowmeter.StrRenewedColNames[(int)DBFlowmeter.tRenewed.type],
                        type.ToString());

                    cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = commandtimeout;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    rval = tCode.mysql_ok;
                }

                catch (MySqlException me)
                {
                    strerror = String.Format("{0} (#1, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "AddRenewedRecord",
                        me.Message);
                    rval = tCode.mysql_fail;
                }

                catch (Exception ex)
                {
                    strerror = String.Format("{0} (#2, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "AddRenewedRecord",
                        ex.Message);
                    rval = tCode.mysql_fail;
                }

                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                }
            }

            return rval;
        }

        /// <summary>
        /// Inserts one crm_main row. The serial is interpolated as its ToString text, the
        /// manufacturing order goes through a parameter so any text is accepted, and created is set
        /// to the server's NOW().
        /// </summary>
        internal tCode AddCRMMainRecordInt(DBFlowmeterFieldsCRM fields, ref string strerror)
        {
            tCode rval = tCode.mysql_fail;

            string sql = "";

            MySqlCommand cmd = null;

            lock (sync)
            {
                try
                {
                    if (!Check(ref strerror))
                        return tCode.mysql_fail;

                    sql = String.Format("INSERT INTO `{0}`.`{1}` SET `{2}`='{3}', `{4}`=@manuf_order, `{5}`={6};", _brilatodatabase, _crmmain,
                        DBFlowmeter.StrCRMMainColNames[(int)DBFlowmeter.tCRMMain.serial],
                        fields.m_Serial.ToString(),
                        DBFlowmeter.StrCRMMainColNames[(int)DBFlowmeter.tCRMMain.manuf_order],
                        DBFlowmeter.StrCRMMainColNames[(int)DBFlowmeter.tCRMMain.created],
                        "NOW()");

                    cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = commandtimeout;
                    cmd.CommandText = sql;
                    // The order is stored as its ToString text, with null becoming an empty
                    // string.
                    cmd.Parameters.AddWithValue("@manuf_order", String.Format("{0}", fields.m_ManufOrder));
                    cmd.ExecuteNonQuery();

                    rval = tCode.mysql_ok;
                }

                catch (MySqlException me)
                {
                    strerror = String.Format("{0} (#1, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "AddCRMMainRecordInt",
                        me.Message);
                    rval = tCode.mysql_fail;
                }

                catch (Exception ex)
                {
                    strerror = String.Format("{0} (#2, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "AddCRMMainRecordInt",
                        ex.Message);
                    rval = tCode.mysql_fail;
                }

                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                }
            }

            return rval;
        }

        /// <summary>
        /// Restores a serial from history by inserting the history row with the largest id for that
        /// serial back into devices as a new row. It uses the same column list as
        /// DevicesRecord_CopyInternal, without id, so devices assigns a new key. With no history
        /// rows for the serial, nothing is inserted and mysql_ok is still returned.
        /// </summary>
        internal tCode DevicesRecord_CopyInternalFromHistory2Devices(long serial, ref string strerror)
        {
            int i;

            tCode rval = tCode.mysql_fail;

            string sql = ""; ;
            string s = "";
            string allfields = "";

            MySqlCommand cmd = null;

            lock (sync)
            {
                try
                {
                    if (!Check(ref strerror))
                        return tCode.mysql_fail;

                    // Built exactly as in DevicesRecord_CopyInternal, so both directions copy the
                    // same set of columns.
                    for (i = 0; i < _adevicescolumns.Count; i++)
                    {
                        if (_adevicescolumns[i] != DBFlowmeter.StrDevicesColNames[(int)DBFlowmeter.tDevices.id])
                        {
                            s = "`" + _adevicescolumns[i] + "`";
                            if (allfields != "")
                            {
                                allfields += ", ";
                            }
                            allfields += s;
                        }
                    }

                    // LIMIT 0,1 keeps just the first row after sorting by id descending, which is
                    // the newest archived version.
                    sql = String.Format("INSERT INTO `{0}`.`{1}` ({2}) SELECT {3} FROM `{4}`.`{5}` WHERE `{6}`='{7}' ORDER BY `{8}` DESC LIMIT 0,1;",
                        _brilatodatabase, _adevices, 
                        allfields,
                        allfields,
                        _brilatodatabase, _ahistory,
                        DBFlowmeter.StrDevicesColNames[(int)DBFlowmeter.tDevices.serial], serial,
                        DBFlowmeter.StrDevicesColNames[(int)DBFlowmeter.tDevices.id]);

                    cmd = new MySqlCommand(sql, conn);
                    cmd.CommandTimeout = commandtimeout;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    rval = tCode.mysql_ok;
                }

                catch (MySqlException me)
                {
                    strerror = String.Format("{0} (#1, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "DevicesRecord_CopyInternal",
                        me.Message);
                    rval = tCode.mysql_fail;
                }

                catch (Exception ex)
                {
                    strerror = String.Format("{0} (#2, {1}): {2}", CommonNamespace.StringProvider.GetString("DataBase_WorkDataBaseError"), "DevicesRecord_CopyInternal",
                        ex.Message);
                    rval = tCode.mysql_fail;
                }

                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                }
            }

            return rval;
        }
    }
}
