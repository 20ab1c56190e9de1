/*
 * Holds one flowmeter record in typed form. Convert fills it from a DBFlowmeterRecStr, whose
 * values are strings: integers go through Int32/UInt32/UInt64.Parse, reals through FloatFormatter,
 * dates through DBDate.StringToDate, and text fields are copied as they are. IsEquals compares two
 * converted records field by field and returns false at the first difference. It leaves out some
 * fields: the id, current, error code, integrals, work time, every date, m_verified, location,
 * comment and the ints m_type through m_electrode. Of the status register it compares only bit 0.
 */
using System;
using CommonNamespace;

namespace GalvoVio.DB
{
    /// <summary>
    /// Класс для отображения записи о расходомере в базе данных.
    /// </summary>
    public class DBFlowmeterRecBin
    {
        public UInt32  m_id        = 0;
        public UInt32  m_serial    = 0;
        public UInt32  m_devtype   = 0;
        public UInt32  m_plataid   = 0;
        public float m_flowmax = 0;
        public float m_flowcut = 0;
        public float m_current = 0;
        public UInt32  m_err       = 0;
        public Int32 m_softverfix = 0;
        public Int32 m_crcfix     = 0;
        public Int32 m_du         = 0;
        public string m_class   = "";
        public float m_k = 0;
        public float m_b = 0;
        public Int32 m_hardver    = 0;
        public Int32 m_softverreal= 0;
        public string m_strversion = "";
        public DBDate m_datetime   = new DBDate();
        public Int32 m_statusreg  = 0;
        public Int32 m_softverbrain = 0;
        public Double m_integralplus  = 0;
        public Double m_integralminus = 0;
        public UInt64 m_worktime = 0;
        public float m_zero = 0;
        public Int32 m_netaddr = 0;
        public Int32 m_out1type   = 0;
        public Int32 m_out2type   = 0;
        public float m_cmp1 = 0;
        public float m_cmp2 = 0;
        public float m_weightimp = 0;
        public DBDate m_createtime = new DBDate();
        public DBDate m_modifytime = new DBDate();
        public Int32 m_verified   = 0;
        public DBDate m_calibr     = new DBDate();
        public DBDate m_verify     = new DBDate();
        public DBDate m_packed     = new DBDate();
        public DBDate m_shipped    = new DBDate();
        public Int32 m_location   = 0;
        public DBDate m_produced   = new DBDate();
        public string m_comment    = "";
        public Int32 m_type       = 0;
        public Int32 m_nopowerunit= 0;
        public Int32 m_tempclass  = 0;
        public Int32 m_pmax       = 0;
        public Int32 m_protection = 0;
        public Int32 m_electrode  = 0;

        /// <summary>
        /// Except for m_hard_name, the fields from here on have no initializer, so the strings are
        /// null and the numbers 0 until Convert runs. IsEquals calls Equals on several of these
        /// strings, which needs them to be non-null on this record.
        /// </summary>
        public string m_hard_name = "";
        public UInt32 m_service;
        public string  m_joining_e;
        public string  m_purpose_e;
        public string  m_magnsys_e;
        public string  m_modification_e;
        public string m_tempclass_e;
        public string m_pmax_e;
        public string  m_protection_e;
        public string  m_electrode_e;
        public string  m_interface_e;
        public string  m_manufacturer_e;
        public Int32 m_length;
        public string  m_stateregister_e;
        public string  m_package_e;
        public Int32 m_rev_nonmetrologic;

        /// <summary>
        /// Конструктор.
        /// </summary>
        public DBFlowmeterRecBin()
        {
        }

        /// <summary>
        /// Конвертировать класс в рабочий вариант.
        /// </summary>
        /// <param name="src">Класс для конвертирования.</param>
        internal void Convert(DBFlowmeterRecStr src)
        {
            // Each Parse throws on null, non-numeric or out-of-range text, for example "-1" into a
            // UInt32, and it reads numbers in the current culture's format. If one throws, the
            // fields already assigned keep their new values and the rest keep their old ones.
            m_id        = UInt32.Parse(src.m_id);
            m_serial    = UInt32.Parse(src.m_serial);
            m_devtype   = UInt32.Parse(src.m_devtype);
            m_plataid   = UInt32.Parse(src.m_plataid);
            m_flowmax = FloatFormatter.Get(src.m_flowmax);
            m_flowcut = FloatFormatter.Get(src.m_flowcut);
            m_current = FloatFormatter.Get(src.m_current);
            m_err       = UInt32.Parse(src.m_err);
            m_softverfix= Int32.Parse(src.m_softverfix);
            m_crcfix    = Int32.Parse(src.m_crcfix);
            m_du        = Int32.Parse(src.m_du);
            // ToString on a string returns that same string, so a null src.m_class throws
            // NullReferenceException here; the m_strversion copy below behaves the same way.
            m_class     = src.m_class.ToString();
            m_k = FloatFormatter.Get(src.m_k);
            m_b = FloatFormatter.Get(src.m_b);
            m_hardver   = Int32.Parse(src.m_hardver);
            m_softverreal= Int32.Parse(src.m_softverreal);
            m_statusreg  = Int32.Parse(src.m_statusreg);
            m_softverbrain = Int32.Parse(src.m_softverbrain);
            m_strversion= src.m_strversion.ToString();
            m_integralplus = FloatFormatter.GetD(src.m_integralplus);
            m_integralminus = FloatFormatter.GetD(src.m_integralminus);
            m_worktime  = UInt64.Parse(src.m_worktime);
            m_zero = FloatFormatter.Get(src.m_zero);
            m_netaddr   = Int32.Parse(src.m_netaddr);
            m_out1type  = Int32.Parse(src.m_out1type);
            m_out2type  = Int32.Parse(src.m_out2type);
            m_cmp1 = FloatFormatter.Get(src.m_cmp1);
            m_cmp2 = FloatFormatter.Get(src.m_cmp2);
            m_weightimp = FloatFormatter.Get(src.m_weightimp);
            // The DBDate objects returned by StringToDate replace the ones created by the field
            // initializers.
            m_datetime      = DBDate.StringToDate(src.m_datetime);
            m_createtime    = DBDate.StringToDate(src.m_createtime);
            m_modifytime    = DBDate.StringToDate(src.m_modifytime);
            m_verified      = Int32.Parse(src.m_verified);
            m_calibr        = DBDate.StringToDate(src.m_calibr);
            m_verify        = DBDate.StringToDate(src.m_verify);
            m_packed        = DBDate.StringToDate(src.m_packed);
            m_shipped       = DBDate.StringToDate(src.m_shipped);
            m_produced      = DBDate.StringToDate(src.m_produced);
            m_location = Int32.Parse(src.m_location);
            // The comment and the _e strings are copied as they are, null included.
            m_comment   = src.m_comment;
            m_type      = Int32.Parse(src.m_type);
            m_nopowerunit = Int32.Parse(src.m_nopowerunit);
            m_tempclass = Int32.Parse(src.m_tempclass);
            m_pmax      = Int32.Parse(src.m_pmax);
            m_protection= Int32.Parse(src.m_protection);
            m_electrode = Int32.Parse(src.m_electrode);
            m_hard_name = src.m_hard_name;
            m_service   = UInt32.Parse(src.m_service);
            m_joining_e = src.m_joining_e;
            m_purpose_e = src.m_purpose_e;
            m_magnsys_e = src.m_magnsys_e;
            m_modification_e = src.m_modification_e;
            m_tempclass_e = src.m_tempclass_e;
            m_pmax_e = src.m_pmax_e;
            m_protection_e = src.m_protection_e;
            m_electrode_e = src.m_electrode_e;
            m_interface_e = src.m_interface_e;
            m_manufacturer_e = src.m_manufacturer_e;
            m_length = Int32.Parse(src.m_length);
            m_stateregister_e = src.m_stateregister_e;
            m_rev_nonmetrologic = Int32.Parse(src.m_rev_nonmetrologic);
            m_package_e = src.m_package_e;
        }

        /// <summary>
        /// Сравнивает две записи (в рабочем формате) бин-формата.
        /// </summary>
        /// <param name="cmp">Другая запись бин-формата.</param>
        /// <returns>true - если записи равны, false - если разные.</returns>
        internal bool IsEquals(DBFlowmeterRecBin cmp)
        {
            // cmp must not be null. Floats are compared for exact equality, so a tiny rounding
            // difference counts as a change, and a NaN field never equals itself.
            if (this.m_serial != cmp.m_serial) return false;
            if (this.m_devtype != cmp.m_devtype) return false;
            if (this.m_plataid != cmp.m_plataid) return false;
            if (this.m_flowmax != cmp.m_flowmax) return false;
            if (this.m_flowcut != cmp.m_flowcut) return false;
            if (this.m_softverfix != cmp.m_softverfix) return false;
            if (this.m_crcfix != cmp.m_crcfix) return false;
            if (this.m_du != cmp.m_du) return false;
            // An empty string and a single space count as the same class. For this "" and cmp " ",
            // the second clause is false, the block is skipped and the check passes. For "A" and
            // "", all four clauses hold, and the plain comparison returns false.
            if (!(this.m_class == "" && cmp.m_class == "") &&
                !(this.m_class == ""  && cmp.m_class == " ") &&
                !(this.m_class == " " && cmp.m_class == "") &&
                !(this.m_class == " "  && cmp.m_class == " "))
            {
                if (this.m_class != cmp.m_class) return false;
            }
            if (this.m_k != cmp.m_k) return false;
            if (this.m_b != cmp.m_b) return false;
            if (this.m_hardver    != cmp.m_hardver) return false;
            if (this.m_softverreal!= cmp.m_softverreal) return false;
            // The == operator compares strings by ordinal value and accepts null on either side,
            // unlike the Equals calls below.
            if (this.m_strversion != cmp.m_strversion) return false;
            if (this.m_zero != cmp.m_zero) return false;
            if (this.m_netaddr    != cmp.m_netaddr) return false;
            if (this.m_out1type   != cmp.m_out1type) return false;
            if (this.m_out2type   != cmp.m_out2type) return false;
            if (this.m_cmp1 != cmp.m_cmp1) return false;
            if (this.m_cmp2 != cmp.m_cmp2) return false;
            if (this.m_weightimp != cmp.m_weightimp) return false;
            // Only bit 0 counts: 0x03 and 0x01 match because both give 1, while 0x02 and 0x03
            // differ (0 against 1).
            if ((this.m_statusreg & 0x01) != (cmp.m_statusreg & 0x01)) return false;
            if (this.m_softverbrain != cmp.m_softverbrain) return false;

            if (this.m_service != cmp.m_service) return false;
            // Equals is called on this record's string, so that string must be non-null; a null on
            // the cmp side counts as a difference.
            if (!(this.m_hard_name.Equals(cmp.m_hard_name))) return false;
            if (!(this.m_joining_e.Equals(cmp.m_joining_e))) return false;
            if (!(this.m_purpose_e.Equals(cmp.m_purpose_e))) return false;
            if (!(this.m_magnsys_e.Equals(cmp.m_magnsys_e))) return false;
            if (!(this.m_modification_e.Equals(cmp.m_modification_e))) return false;
            if (!(this.m_tempclass_e.Equals(cmp.m_tempclass_e))) return false;
            if (!(this.m_pmax_e.Equals(cmp.m_pmax_e))) return false;
            if (!(this.m_protection_e.Equals(cmp.m_protection_e))) return false;
            if (!(this.m_electrode_e.Equals(cmp.m_electrode_e))) return false;
            if (!(this.m_interface_e.Equals(cmp.m_interface_e))) return false;
            if (!(this.m_manufacturer_e.Equals(cmp.m_manufacturer_e))) return false;
            if (this.m_length != cmp.m_length) return false;
            if (this.m_rev_nonmetrologic != cmp.m_rev_nonmetrologic) return false;
            if (!(this.m_stateregister_e.Equals(cmp.m_stateregister_e))) return false;
            if (!(this.m_package_e.Equals(cmp.m_package_e))) return false;

            // Reached only when every compared field matched.
            return true;
        }
    }
}
