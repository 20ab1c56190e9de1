/*
 * Works DBFlowmeter against a live database. Each test opens its own connection, takes a fresh
 * random serial so rows left by other runs do not match, and seeds a device row where the method
 * expects one. It then calls one DBFlowmeter method and checks the affected tables with
 * parameterized scalar queries on that same connection. Seeding and checking go straight through
 * MySqlCommand, so they do not depend on the code being tested.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using GalvoVio.DB;
using Xunit;

namespace GalvoVio.Tests
{
    /// <summary>
    /// Device records in the production database, against the MariaDB server of .ci/run loaded with
    /// src/GalvoVio/DB/schema.sql (GALVO_DB_HOST, _PORT, _USER, _PASSWORD; default 127.0.0.1:3306,
    /// galvo/galvo). The windows call these methods through DBFlowmeterEx, whose constructor takes
    /// a MainWindow that Mono cannot load, so the tests use the DBFlowmeter it derives from. Every
    /// device row is seeded first: a serial without a row takes the not-found text of
    /// StringProvider, which needs App.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// An unset variable and an empty one both fall back to the default.
        /// </summary>
        static string Env(string name, string def)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return String.IsNullOrEmpty(value) ? def : value;
        }

        static DBFlowmeter OpenDb()
        {
            string err = "";
            DBFlowmeter db = new DBFlowmeter();
            // The open must succeed before the column query, which runs on this connection and
            // fills aDevicesColumns for later history copies.
            Assert.Equal(DBFlowmeter.tCode.mysql_ok, db.Open(Env("GALVO_DB_HOST", "127.0.0.1"), Env("GALVO_DB_PORT", "3306"),
                Env("GALVO_DB_USER", "galvo"), Env("GALVO_DB_PASSWORD", "galvo"), ref err));
            // As WindowGroupWrite does before writing: the history copy lists these columns.
            Assert.Equal(DBFlowmeter.tCode.mysql_ok, db.GetColumnsOfTable(db.aDevicesColumns, db._brilatodatabase, db._adevices, ref err));
            return db;
        }

        static uint NewSerial()
        {
            // Next returns 100000000 up to int.MaxValue - 1, so the serial always fits a uint, and
            // serial + 1 cannot overflow.
            return (uint)new Random().Next(100000000, int.MaxValue);
        }

        static object Query(DBFlowmeter db, string sql, uint serial)
        {
            using (MySqlCommand cmd = new MySqlCommand(sql, db.Connection))
            {
                cmd.Parameters.AddWithValue("@serial", serial);
                // ExecuteScalar gives the first column of the first row: null when no row matches
                // and DBNull.Value for a SQL NULL, which the status test relies on.
                return cmd.ExecuteScalar();
            }
        }

        static long SeedDevice(DBFlowmeter db, uint serial)
        {
            using (MySqlCommand cmd = new MySqlCommand("INSERT INTO `brilato`.`adevices` SET `serial`=@serial, `comment`='seeded';", db.Connection))
            {
                cmd.Parameters.AddWithValue("@serial", serial);
                cmd.ExecuteNonQuery();
                // LastInsertedId is the auto-increment id of the seeded row, used to check that
                // later writes reuse it.
                return cmd.LastInsertedId;
            }
        }

        [Fact]
        public void DeviceRecordWrittenIsReadBackAsLastOfSerial()
        {
            string err = "";
            long id = 0;
            uint serial = NewSerial();
            DBFlowmeter db = OpenDb();
            long seeded = SeedDevice(db, serial);

            DBFlowmeterRecBin rec = new DBFlowmeterRecBin();
            rec.m_serial = serial;
            rec.m_flowmax = 25.5f;
            rec.m_k = 1.25f;
            rec.m_worktime = 123456789012;
            rec.m_class = "B";
            rec.m_strversion = "2.17";
            rec.m_datetime = new DBDate(2026, 3, 5, 9, 4, 0);
            // The write returns the id of the existing row in id, and the test expects no second
            // row to be inserted.
            Assert.Equal(DBFlowmeter.tCode.mysql_ok, db.DevicesRecord_Write(ref id, rec, null, ref err));

            DBFlowmeterRecBin back = new DBFlowmeterRecBin();
            Assert.Equal(DBFlowmeter.tCode.mysql_ok, db.DevicesRecord_GetLast(serial, back, ref err));
            // Matching the seeded id shows that DevicesRecord_Write updated the seeded row rather
            // than adding one.
            Assert.Equal(seeded, id);
            Assert.Equal((uint)seeded, back.m_id);
            Assert.Equal(25.5f, back.m_flowmax);
            Assert.Equal(1.25f, back.m_k);
            // 123456789012 is larger than 4294967295, so this proves work time survives the round
            // trip as a 64-bit value.
            Assert.Equal(123456789012UL, back.m_worktime);
            Assert.Equal("B", back.m_class);
            Assert.Equal("2.17", back.m_strversion);
            // DBDate prints as day.month.year hours:minutes:seconds with two-digit fields, so
            // minute 4 reads back as "04".
            Assert.Equal("05.03.2026 09:04:00", back.m_datetime.ToString());
            // The changed readings overwrite the row in place after a copy of its old state.
            Assert.Equal(1L, Convert.ToInt64(Query(db, "SELECT COUNT(*) FROM `brilato`.`adevices` WHERE `serial`=@serial", serial)));
            // Exactly one history row shows that a single write copies the old state once.
            Assert.Equal(1L, Convert.ToInt64(Query(db, "SELECT COUNT(*) FROM `brilato`.`ahistory` WHERE `serial`=@serial", serial)));
        }

        [Fact]
        public void StatusChangeKeepsThePreviousRowInHistory()
        {
            string err = "";
            uint serial = NewSerial();
            DBFlowmeter db = OpenDb();
            SeedDevice(db, serial);

            DBFlowmeterFields fields = new DBFlowmeterFields();
            // Each m_b flag marks its field for writing; fields whose flag is left false are not
            // expected to change.
            fields.m_bPacked = true;
            fields.m_Packed = true;
            fields.m_bVerified = true;
            fields.m_Verified = DBFlowmeter.POVERKA_STATUS_POVEREN;
            fields.m_bComment = true;
            fields.m_Comment = "Произведен";
            Assert.Equal(DBFlowmeter.tCode.mysql_ok, db.DevicesRecord_WriteFields(serial, fields, true, ref err));

            // The history row keeps the seeded comment and a NULL packed, which is the row's state
            // before the change.
            Assert.Equal("seeded", Query(db, "SELECT `comment` FROM `brilato`.`ahistory` WHERE `serial`=@serial", serial));
            Assert.Equal(DBNull.Value, Query(db, "SELECT `packed` FROM `brilato`.`ahistory` WHERE `serial`=@serial", serial));
            Assert.Equal("Произведен", Query(db, "SELECT `comment` FROM `brilato`.`adevices` WHERE `serial`=@serial", serial));
            Assert.Equal(1, Convert.ToInt32(Query(db, "SELECT `verified` FROM `brilato`.`adevices` WHERE `serial`=@serial", serial)));
            // verify is not given in fields, yet the test expects it filled once the verification
            // status is written.
            Assert.NotEqual(DBNull.Value, Query(db, "SELECT `verify` FROM `brilato`.`adevices` WHERE `serial`=@serial", serial));
            Assert.NotEqual(DBNull.Value, Query(db, "SELECT `packed` FROM `brilato`.`adevices` WHERE `serial`=@serial", serial));
        }

        [Fact]
        public void GroupWriteOptionsAreTheColumnEnumInOrder()
        {
            string err = "";
            List<string> items = new List<string>();
            DBFlowmeter db = OpenDb();

            // As WindowGroupWrite.UpdateOneEnumDescriptor fills its interface combo; item 0 is the default.
            Assert.Equal(DBFlowmeter.tCode.mysql_ok, db.GetEnumValues(db._brilatodatabase, db._adevices,
                DBFlowmeter.StrDevicesColNames[(int)DBFlowmeter.tDevices.interface_e], items, ref err));

            // The items follow the column's declared enum order after the empty default, not
            // alphabetical order.
            Assert.Equal(new[] { "", "ЛИН", "ТОКОВЫЙ", "RS-485" }, items);
        }

        [Fact]
        public void RenewedSerialIsStored()
        {
            string err = "";
            uint serial = NewSerial();
            DBFlowmeter db = OpenDb();

            // Type RENEWED_TYPE_0 is expected to be stored as 0, which the query below filters on.
            Assert.Equal(DBFlowmeter.tCode.mysql_ok, db.AddRenewedRecordInt(serial, serial + 1, DBFlowmeter.RENEWED_TYPE_0, ref err));

            Assert.Equal(serial + 1, Convert.ToUInt32(Query(db, "SELECT `newserial` FROM `brilato`.`renewed` WHERE `serial`=@serial AND `type`=0", serial)));
        }

        [Fact]
        public void CRMRecordLinksSerialToManufacturingOrder()
        {
            string err = "";
            DBFlowmeterFieldsCRM fields = new DBFlowmeterFieldsCRM();
            fields.m_Serial = NewSerial();
            fields.m_ManufOrder = "ЗП-17/2";
            DBFlowmeter db = OpenDb();

            Assert.Equal(DBFlowmeter.tCode.mysql_ok, db.AddCRMMainRecordInt(fields, ref err));

            Assert.Equal("ЗП-17/2", Query(db, "SELECT `manuf_order` FROM `brilato`.`crm_main` WHERE `serial`=@serial", fields.m_Serial));
            // created is never set in fields, yet it must be non-null, so the insert fills it on
            // its own.
            Assert.NotEqual(DBNull.Value, Query(db, "SELECT `created` FROM `brilato`.`crm_main` WHERE `serial`=@serial", fields.m_Serial));
        }
    }
}
