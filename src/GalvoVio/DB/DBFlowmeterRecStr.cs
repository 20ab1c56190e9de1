/*
 * Holds one flowmeter record with every value as text, filled in by Convert from a
 * DBFlowmeterRecBin. Convert reads each source field and assigns its text form: whole values
 * through ToString, fractional values through FloatFormatter.SetD with a fixed-point format
 * string, date values through DBDate.DateToString, and string fields copied as they are. A new
 * instance has empty strings in its first group of fields and null in the rest, so it holds no
 * record data until Convert has run.
 */
using CommonNamespace;
using System;
namespace GalvoVio.DB
{
    class DBFlowmeterRecStr
    {
        /// <summary>
        /// Fields from here through m_service start out as empty strings, so reading them before
        /// Convert gives an empty value rather than null.
        /// </summary>
        public string m_id = "";
        public string m_serial = "";
        public string m_devtype = "";
        public string m_plataid = "";
        public string m_flowmax = "";
        public string m_flowcut = "";
        public string m_current = "";
        public string m_err = "";
        public string m_softverfix = "";
        public string m_crcfix = "";
        public string m_du = "";
        public string m_class = "";
        public string m_k = "";
        public string m_b = "";
        public string m_hardver = "";
        public string m_softverreal = "";
        public string m_statusreg = "";
        public string m_softverbrain = "";
        public string m_strversion = "";
        public string m_integralplus = "";
        public string m_integralminus = "";
        public string m_worktime = "";
        public string m_zero = "";
        public string m_netaddr = "";
        public string m_out1type = "";
        public string m_out2type = "";
        public string m_cmp1 = "";
        public string m_cmp2 = "";
        public string m_weightimp = "";
        public string m_datetime = "";
        public string m_createtime = "";
        public string m_modifytime = "";
        public string m_verified = "";
        public string m_calibr = "";
        public string m_verify = "";
        public string m_packed = "";
        public string m_shipped = "";
        public string m_location = "";
        public string m_produced = "";
        public string m_comment = "";
        public string m_type = "";
        public string m_nopowerunit = "";
        public string m_tempclass = "";
        public string m_pmax = "";
        public string m_protection = "";
        public string m_electrode = "";
        public string m_hard_name = "";
        public string m_service = "";
        /// <summary>
        /// Fields from here to the end have no initializer and stay null until Convert assigns
        /// them.
        /// </summary>
        public string m_joining_e;
        public string m_purpose_e;
        public string m_magnsys_e;
        public string m_modification_e;
        public string m_tempclass_e;
        public string m_pmax_e;
        public string m_protection_e;
        public string m_electrode_e;
        public string m_interface_e;
        public string m_manufacturer_e;
        public string m_length;
        public string m_stateregister_e;
        public string m_rev_nonmetrologic;
        public string m_package_e;


        /// <summary>
        /// Leaves every field at its initializer; the record carries data only after Convert is
        /// called.
        /// </summary>
        public DBFlowmeterRecStr()
        {

        }

        /// <summary>
        /// Assigns every field of this record from src, so a second call replaces all earlier
        /// values. src must not be null, because the first member access would throw
        /// NullReferenceException.
        /// </summary>
        internal void Convert(DBFlowmeterRecBin src)
        {
            m_id = src.m_id.ToString();
            m_serial = src.m_serial.ToString();
            m_devtype = src.m_devtype.ToString();
            m_plataid = src.m_plataid.ToString();
            // The format string fixes the decimal places for each quantity: F2 for maximum flow,
            // F7 for cutoff and the k and b coefficients, F1 for current, and F5 for the
            // integrals, zero, cmp values and pulse weight. F2 is the .NET fixed-point specifier
            // with two decimals, as in 1.5 shown as "1.50".
            m_flowmax = FloatFormatter.SetD(src.m_flowmax, "F2");
            m_flowcut = FloatFormatter.SetD(src.m_flowcut, "F7");
            m_current = FloatFormatter.SetD(src.m_current, "F1");
            m_err = src.m_err.ToString();
            m_softverfix = src.m_softverfix.ToString();
            m_crcfix = src.m_crcfix.ToString();
            m_du = src.m_du.ToString();
            // m_class is copied without conversion, as are m_strversion, m_comment, m_hard_name
            // and every _e field, so a null source value stays null here.
            m_class = src.m_class;
            m_k = FloatFormatter.SetD(src.m_k, "F7");
            m_b = FloatFormatter.SetD(src.m_b, "F7");
            m_hardver = src.m_hardver.ToString();
            m_softverreal = src.m_softverreal.ToString();
            m_statusreg = src.m_statusreg.ToString();
            m_softverbrain = src.m_softverbrain.ToString();
            m_strversion = src.m_strversion;
            m_integralplus = FloatFormatter.SetD(src.m_integralplus, "F5");
            m_integralminus = FloatFormatter.SetD(src.m_integralminus, "F5");
            m_worktime = src.m_worktime.ToString();
            m_zero = FloatFormatter.SetD(src.m_zero, "F5");
            m_netaddr = src.m_netaddr.ToString();
            m_out1type = src.m_out1type.ToString();
            m_out2type = src.m_out2type.ToString();
            m_cmp1 = FloatFormatter.SetD(src.m_cmp1, "F5");
            m_cmp2 = FloatFormatter.SetD(src.m_cmp2, "F5");
            m_weightimp = FloatFormatter.SetD(src.m_weightimp, "F5");
            // Date values go through DBDate.DateToString, so their text form comes from that
            // helper and not from default ToString.
            m_datetime = DBDate.DateToString(src.m_datetime);
            m_createtime = DBDate.DateToString(src.m_createtime);
            m_modifytime = DBDate.DateToString(src.m_modifytime);
            m_verified = src.m_verified.ToString();
            m_calibr = DBDate.DateToString(src.m_calibr);
            m_verify = DBDate.DateToString(src.m_verify);
            m_packed = DBDate.DateToString(src.m_packed);
            m_shipped = DBDate.DateToString(src.m_shipped);
            m_produced = DBDate.DateToString(src.m_produced);
            m_location = src.m_location.ToString();
            m_comment = src.m_comment;
            m_type = src.m_type.ToString();
            m_nopowerunit = src.m_nopowerunit.ToString();
            m_tempclass = src.m_tempclass.ToString();
            m_pmax = src.m_pmax.ToString();
            m_protection = src.m_protection.ToString();
            m_electrode = src.m_electrode.ToString();
            m_hard_name = src.m_hard_name;
            m_service = src.m_service.ToString();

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
            // m_length and m_rev_nonmetrologic are the only fields in this last group turned into
            // text with ToString; the others are copied directly.
            m_length = src.m_length.ToString();
            m_stateregister_e = src.m_stateregister_e;
            m_rev_nonmetrologic = src.m_rev_nonmetrologic.ToString();
            m_package_e = src.m_package_e;
        }
    }
}
