/*
 * Writes a device's known parameters to a text file, one line per parameter, and reads such a file
 * back so that its values can be reviewed and queued for writing. Save is static and reads live
 * values from the device's data and clock. Open stores the window, logger, inter-parameters and
 * device in fields, parses the file into a list, and shows a modal dialog with that list. The
 * dialog gets OnWriteDelegate as its write callback, which relies on those stored fields.
 * OnWriteDelegate turns the edited values into typed objects and assigns them to the device's
 * Params4Write.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using CommonNamespace;

namespace GalvoVio.Brilato
{
    /// <summary>
    /// Has no state of its own across calls except the fields set by Open, so a fresh instance must
    /// go through Open before its write callback is used.
    /// </summary>
    class BrilatoDevice_DataSaver
    {
        /// <summary>
        /// Field order in a saved line; Size is not a field but the count of fields, used to size
        /// arrays and end loops.
        /// </summary>
        enum tField { Address, ValueType, ValueLength, Value, Name, Size };
        /// <summary>
        /// Indexed by tField, so the order must match the enum; there are five names and no entry
        /// for Size.
        /// </summary>
        static string[] FieldNames = new string[] { "ADDRESS", "VALUE_TYPE", "VALUE_LENGTH", "VALUE", "NAME" };
        //-----------------------------------------------------
        Source.InterParameters _interParameters;
        /// <summary>
        /// Set by Open; OnWriteDelegate does nothing when it is still null.
        /// </summary>
        BrilatoDevice _brilatoDevice;
        ILogger _logger;
        /// <summary>
        /// Used by OnWriteDelegate to decide whether an unknown address is reported; a null window
        /// silences that message.
        /// </summary>
        Window _wnd;
        //-----------------------------------------------------
        public BrilatoDevice_DataSaver()
        {
        }
        //-----------------------------------------------------
        public static void Save(string path, BrilatoDevice brilatoDevice, ILogger logger)
        {
            // The initial columnWidth value is replaced before each padding loop, so only the
            // per-field widths set below matter.
            int i, j,
                columnWidth = 45;
            string strOut = "",
                   str = "",
                   aux = "";
            // Lines are collected here and written in one call at the end, so an exception part
            // way leaves any existing file untouched.
            StringBuilder strbldrOut = new StringBuilder();
            BrilatoDevice_ParamsDescr descr = BrilatoDevice_ParamsDescr.Get();
            BrilatoDevice_ParamsDescr.Param param = null;
            BrilatoDevice_Data data = brilatoDevice.Data;
            try
            {                
                // Walks every known parameter by index; null entries are skipped without output.
                for (i = 0; i < descr.GetKnownParamCnt(); i++)
                {
                    if ((param = descr.GetKnownParam(i)) != null)
                    {
                        switch (param.PublicType)
                        {
                            // Access levels, authorization arrays and user passwords are never
                            // written to the file.
                            case BrilatoDevice_ParamsDescr.Param.tPublicType.AccessLevel:
                            case BrilatoDevice_ParamsDescr.Param.tPublicType.AuthorizationArray:
                            case BrilatoDevice_ParamsDescr.Param.tPublicType.UserPassword:
                                continue;
                            default:
                                // Each line is rebuilt from empty, so the separator check before
                                // the first field never adds a leading space.
                                strOut = "";
                                // The address is zero padded to five digits, so address 12 becomes
                                // ADDRESS="00012".
                                str = string.Format("{0}=\"{1}\"", FieldNames[0], param.Addr.ToString("D5"));
                                if (!strOut.Equals(""))
                                    strOut += " ";
                                strOut += str;
                                // Pads the field to a fixed column: ADDRESS="00012" is 15
                                // characters, so 5 spaces follow it, and then one separator space
                                // before the next field.
                                columnWidth = 20;
                                for (j = str.Length; j < columnWidth; j++)
                                    strOut += " ";
                                //-----
                                aux = "";
                                // Value types without a case here leave aux empty, giving
                                // VALUE_TYPE="", and ParseFile later drops such a line because it
                                // requires that field.
                                switch (param.ValueType)
                                {
                                    case BrilatoDevice_ParamsDescr.Param.tValueType.USHORT:
                                        aux = "USHORT";
                                        break;
                                    case BrilatoDevice_ParamsDescr.Param.tValueType.SSHORT:
                                        aux = "SSHORT";
                                        break;
                                    case BrilatoDevice_ParamsDescr.Param.tValueType.ULONG:
                                        aux = "ULONG";
                                        break;
                                    case BrilatoDevice_ParamsDescr.Param.tValueType.SLONG:
                                        aux = "SLONG";
                                        break;
                                    case BrilatoDevice_ParamsDescr.Param.tValueType.FLOAT:
                                        aux = "FLOAT";
                                        break;
                                    case BrilatoDevice_ParamsDescr.Param.tValueType.DOUBLE:
                                        aux = "DOUBLE";
                                        break;
                                    case BrilatoDevice_ParamsDescr.Param.tValueType.CHARARRAY:
                                        aux = "CHARARRAY";
                                        break;
                                }
                                str = string.Format("{0}=\"{1}\"", FieldNames[1], aux);
                                if (!strOut.Equals(""))
                                    strOut += " ";
                                strOut += str;
                                columnWidth = 30;
                                for (j = str.Length; j < columnWidth; j++)
                                    strOut += " ";
                                //-----
                                str = string.Format("{0}=\"{1}\"", FieldNames[2], param.Length.ToString("D3"));
                                if (!strOut.Equals(""))
                                    strOut += " ";
                                strOut += str;
                                columnWidth = 30;
                                for (j = str.Length; j < columnWidth; j++)
                                    strOut += " ";
                                //-----
                                aux = "";
                                switch (param.PublicType)
                                {
                                    // Clock parameters are read through the device's clock getters
                                    // rather than from the data map.
                                    case BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd:
                                    case BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBin:
                                        DateTime dt = DateTime.MinValue;
                                        if (param.PublicType == BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd)
                                            dt = brilatoDevice.GetRTCBcd();
                                        else
                                            dt = brilatoDevice.GetRTCBin();
                                        // MinValue is written as "---" and MaxValue as an all-zero
                                        // date text; any other value is written day.month.year
                                        // hour:minute:second with two-digit padding, which leaves
                                        // a four-digit year unchanged.
                                        if (dt == DateTime.MinValue)
                                            aux = "---";
                                        else if (dt == DateTime.MaxValue)
                                            aux = "00.00.0000 00:00:00";
                                        else
                                            aux = string.Format("{0}.{1}.{2} {3}:{4}:{5}",
                                                dt.Day.ToString("D2"), dt.Month.ToString("D2"), dt.Year.ToString("D2"),
                                                dt.Hour.ToString("D2"), dt.Minute.ToString("D2"), dt.Second.ToString("D2"));
                                        break;
                                    default:
                                        switch (param.ValueType)
                                        {
                                            case BrilatoDevice_ParamsDescr.Param.tValueType.USHORT:
                                                // Each numeric type is read from the data map at the
                                                // parameter's address and printed with its default
                                                // ToString.
                                                ushort u16 = data.GetUInt16(param.Addr);
                                                aux = u16.ToString();
                                                break;
                                            case BrilatoDevice_ParamsDescr.Param.tValueType.SSHORT:
                                                short s16 = data.GetSInt16(param.Addr);
                                                aux = s16.ToString();
                                                break;
                                            case BrilatoDevice_ParamsDescr.Param.tValueType.ULONG:
                                                uint u32 = data.GetUInt32(param.Addr);
                                                aux = u32.ToString();
                                                break;
                                            case BrilatoDevice_ParamsDescr.Param.tValueType.SLONG:
                                                int s32 = data.GetSInt32(param.Addr);
                                                aux = s32.ToString();
                                                break;
                                            case BrilatoDevice_ParamsDescr.Param.tValueType.FLOAT:
                                                // Floats are formatted with five decimals and
                                                // doubles with ten, through FloatFormatter.
                                                aux = FloatFormatter.Set(data.GetFloat(param.Addr), "F5");
                                                break;
                                            case BrilatoDevice_ParamsDescr.Param.tValueType.DOUBLE:
                                                aux = FloatFormatter.SetD(data.GetDouble(param.Addr), "F10");
                                                break;
                                            case BrilatoDevice_ParamsDescr.Param.tValueType.CHARARRAY:
                                                // The memory map is locked while the bytes are read,
                                                // so the text is not taken from a buffer that is
                                                // being updated under the same lock.
                                                lock (brilatoDevice.Data.MemoryMap.Sync)
                                                {
                                                    // The address is doubled to get the byte offset, and
                                                    // param.Length is passed as the count to read.
                                                    aux = Common.GetStringFromByteArray(data.MemoryMap.MemoryMap, param.Addr * 2, param.Length);
                                                }
                                                // A null result is written as VALUE="" so the line
                                                // keeps all five fields.
                                                if (aux == null) aux = "";
                                                break;
                                        }
                                        break;
                                }
                                str = string.Format("{0}=\"{1}\"", FieldNames[3], aux);
                                if (!strOut.Equals(""))
                                    strOut += " ";
                                strOut += str;
                                // The value column is padded to 40 characters; a longer value just
                                // pushes the NAME field right, since padding never truncates.
                                columnWidth = 40;
                                for (j = str.Length; j < columnWidth; j++)
                                    strOut += " ";
                                //-----
                                str = string.Format("{0}=\"{1}\"", FieldNames[4], BrilatoDevice.GetStrParameterName(param));
                                if (!strOut.Equals(""))
                                    strOut += " ";
                                strOut += str;
                                //-----
                                strOut += "\r\n";
                                //-----
                                strbldrOut.Append(strOut);
                                break;
                        }
                    }
                }
                // Overwrites any existing file at path.
                File.WriteAllText(path, strbldrOut.ToString());
            }
            catch (Exception ex)
            {
                // Any failure, including one from reading a value or writing the file, is reported
                // only through the logger and is silently dropped when the logger is null.
                if (logger != null)
                    logger.OnException(ILoggerDescription.ExceptionSource.MainManager, ex.Message);
            }
        }
        //-----------------------------------------------------
        public void Open(string path, Window wnd, Source.InterParameters interParameters, BrilatoDevice brilatoDevice, ILogger logger)
        {
            // Filled by ParseFile and shown in the dialog; parametrListToWrite is passed to
            // ShowParamsDlg but not used by it.
            List<WindowBrilatoDataViewParams.WindowBrilatoDataViewParams_Param> parametrList = new List<WindowBrilatoDataViewParams.WindowBrilatoDataViewParams_Param>();
            List<WindowBrilatoDataViewParams.WindowBrilatoDataViewParams_Param> parametrListToWrite = new List<WindowBrilatoDataViewParams.WindowBrilatoDataViewParams_Param>();
            try
            {
                // These fields must be set before the dialog opens, because the write callback
                // reads them.
                _wnd = wnd;
                _logger = logger;
                _interParameters = interParameters;
                _brilatoDevice = brilatoDevice;
                ParseFile(path, parametrList);
                ShowParamsDlg(wnd, parametrList, parametrListToWrite);
            }
            catch (Exception ex)
            {
                if (logger != null)
                    logger.OnException(ILoggerDescription.ExceptionSource.MainManager, ex.Message);
            }
        }
        //-----------------------------------------------------
        private void ShowParamsDlg(Window wnd, List<WindowBrilatoDataViewParams.WindowBrilatoDataViewParams_Param> paramListIn, List<WindowBrilatoDataViewParams.WindowBrilatoDataViewParams_Param> paramListOut)
        {
            int i;
            // The dialog receives the parsed list, the inter-parameters and OnWriteDelegate as its
            // write callback.
            WindowBrilatoDataViewParams wndParametrs = new WindowBrilatoDataViewParams(paramListIn, _interParameters, new WindowBrilatoDataViewParams.OnWriteDelegate(OnWriteDelegate));
            if (wndParametrs != null)
            {
                wndParametrs.Owner = wnd;
                // ShowDialog blocks until the dialog closes; its result does not change anything
                // here.
                bool? dialogResult = wndParametrs.ShowDialog();
                i = dialogResult.Value ? 0 : 0;
            }
        }
        //-----------------------------------------------------
        private void ParseFile(string path, List<WindowBrilatoDataViewParams.WindowBrilatoDataViewParams_Param> paramListOut)
        {
            try
            {
                // The list is cleared first, so a missing or unreadable file yields an empty list
                // rather than stale entries.
                paramListOut.Clear();
                if (File.Exists(path))
                {
                    try
                    {
                        int i, idx1 = -1, idx2 = -1, li = 0;
                        string inStr = "", inStrField = "";
                        tField field = tField.Size;
                        // Holds one text value per field for the current line, reset to empty at
                        // the start of each line.
                        string[] strVals = new string[(int)tField.Size];
                        using (StreamReader reader = new StreamReader(path))
                        {
                            while ((inStr = reader.ReadLine()) != null)
                            {
                                for (i = 0; i < (int)tField.Size; i++)
                                    strVals[i] = "";
                                //---------------------
                                while (inStr.Length > 0)
                                {
                                    inStrField = "";
                                    // Field names are tried in enum order and the first one found
                                    // anywhere in the rest of the line wins, so a field placed
                                    // before ADDRESS is cut away with the text ahead of ADDRESS.
                                    for (i = 0; i < (int)tField.Size; i++)
                                    {
                                        if ((idx1 = inStr.IndexOf(string.Format("{0}=\"", FieldNames[i]))) != -1)
                                        {
                                            li = FieldNames[i].Length;
                                            field = (tField)i;
                                            break;
                                        }
                                    }
                                    if (i >= (int)tField.Size)
                                        break;
                                    // Removes everything up to and including the opening quote;
                                    // for ADDRESS="00012" NAME="x", idx1 is 0 and li is 7, so 9
                                    // characters go, leaving 00012" NAME="x".
                                    inStr = inStr.Remove(0, idx1 + li + 2);
                                    if ((idx2 = inStr.IndexOf("\"", 0)) == -1)
                                        break;
                                    // The value runs to the next quote, so in the example idx2 is
                                    // 5 and the value is 00012; a value containing a quote is cut
                                    // at that quote.
                                    inStrField = inStr.Substring(0, idx2);
                                    inStr = inStr.Remove(0, idx2 + 1);
                                    //-----------
                                    strVals[(int)field] = inStrField;
                                }
                                // A line is kept only when address, value type and length are all
                                // present; value and name may be empty.
                                if (!strVals[0].Equals("") &&
                                    !strVals[1].Equals("") &&
                                    !strVals[2].Equals(""))
                                {
                                    try
                                    {
                                        // Entries are numbered from 1 in file order; address and
                                        // length must parse as integers, otherwise the line is
                                        // skipped without any message.
                                        WindowBrilatoDataViewParams.WindowBrilatoDataViewParams_Param param =
                                            new WindowBrilatoDataViewParams.WindowBrilatoDataViewParams_Param(
                                                paramListOut.Count + 1, int.Parse(strVals[0]), strVals[1],
                                                int.Parse(strVals[2]), strVals[3], strVals[4]);
                                        paramListOut.Add(param);
                                    }
                                    catch (Exception) { }
                                    //-----
                                }
                            }
                        }
                    }
                    catch (Exception) { }
                    //---
                }
            }
            catch (Exception) { }
        }
        //-----------------------------------------------------
        private void OnWriteDelegate(List<WindowBrilatoDataViewParams.WindowBrilatoDataViewParams_Param> paramlist)
        {
            int i, j, k = 0;
            object o;
            DateTime dt;
            BrilatoDevice_ParamsDescr.Param descr;
            WindowBrilatoDataViewParams.WindowBrilatoDataViewParams_Param param;
            // Collects every converted value; it replaces the device's Params4Write at the end
            // even if nothing was converted.
            BrilatoDevice.BrilatoDevice_WriteDataParams pdWriteDataParams =
                    new BrilatoDevice.BrilatoDevice_WriteDataParams();
            if (_brilatoDevice != null)
            {
                // For this one device type code, the parameters listed in tPT are moved to the
                // front of the list in that order before anything is converted.
                if (_brilatoDevice.GetDeviceType() == 5901)
                {
                    k = 0;
                    BrilatoDevice_ParamsDescr.Param.tPublicType[] tPT = { BrilatoDevice_ParamsDescr.Param.tPublicType.DU, BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowInt, BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloat, BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloatT3, BrilatoDevice_ParamsDescr.Param.tPublicType.Nakachka };
                    for (int m = 0; m < tPT.Length; m++)
                    {                        
                        // Looks up the descriptor for each listed public type and matches entries
                        // by address.
                        descr = _brilatoDevice.Data.GetParam(tPT[m]);
                        for (i = 0; i < paramlist.Count; i++)
                        {
                            param = paramlist[i];
                            if (param != null)
                                if (param.Addr == descr.Addr)
                                {
                                    // Moves the matching entry to position k, which is never past
                                    // i, so entries already checked may shift but none ahead of i
                                    // is skipped.
                                    paramlist.Remove(param);
                                    paramlist.Insert(k, param);
                                    k++;
                                }
                        }
                    }
                }
                //-----
                for (i = 0; i < paramlist.Count; i++)
                {
                    param = paramlist[i];
                    if (param != null)
                    {
                        // The address from the file is cast to ushort to look up the descriptor;
                        // entries whose address has no descriptor are not queued.
                        if ((descr = _brilatoDevice.Data.GetParam((ushort)param.Addr)) != null)
                        {
                            // Read-only parameters are skipped silently, even if the file gives
                            // them a value.
                            if (descr.Access != BrilatoDevice_ParamsDescr.Param.tAccess.readonlyaccess)
                            {
                                try
                                {
                                    o = null;
                                    switch (descr.PublicType)
                                    {
                                        case BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd:
                                        case BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBin:
                                            try
                                            {
                                                // Clock values are parsed with DateTime.Parse and
                                                // turned into the device's BCD or binary clock byte
                                                // layout.
                                                dt = DateTime.Parse(param.Value);
                                                if (descr.PublicType == BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd)
                                                    o = BrilatoDevice.MakeRTCBcdArray(dt);
                                                else
                                                    o = BrilatoDevice.MakeRTCBinArray(dt);
                                            }
                                            catch (Exception)
                                            {
                                                // When the text does not parse as a date, a zeroed
                                                // array of the parameter's length is queued instead,
                                                // so the clock parameter is still written.
                                                o = new byte[descr.Length];
                                                for (j = 0; j < ((byte[])o).Length; j++) ((byte[])o)[j] = 0;
                                            }
                                            break;
                                        default:
                                            // Every other public type is converted by value type;
                                            // a null result means nothing is queued for that
                                            // entry.
                                            o = ConvertStandartTypes(param, descr);
                                            break;
                                    }
                                    if (o != null)
                                        pdWriteDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(descr, o));
                                }
                                catch (Exception ex)
                                {
                                    // A failed conversion is shown in a message box and only that
                                    // entry is skipped; the loop goes on with the rest.
                                    MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
                                }
                            }
                        }
                        else if (_wnd != null)
                        {
                            // Reported only when a window was given to Open.
                            MessageBox.Show(string.Format("{0} - {1}!", param.Name, StringProvider.GetString("ParameterNotFound")), StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
                // The whole batch is handed to the device in one assignment, after every entry has
                // been processed.
                _brilatoDevice.Params4Write = pdWriteDataParams;
            }
        }
        //-----------------------------------------------------
        private object ConvertStandartTypes(WindowBrilatoDataViewParams.WindowBrilatoDataViewParams_Param p, BrilatoDevice_ParamsDescr.Param descr)
        {
            byte[] ba, a;
            object o = null;
            switch (descr.ValueType)
            {
                case BrilatoDevice_ParamsDescr.Param.tValueType.USHORT:
                    // Numeric parsing throws on text that is not a number or is out of range, for
                    // example 70000 for USHORT.
                    o = ushort.Parse(p.Value);
                    break;
                case BrilatoDevice_ParamsDescr.Param.tValueType.SSHORT:
                    o = short.Parse(p.Value);
                    break;
                case BrilatoDevice_ParamsDescr.Param.tValueType.ULONG:
                    o = uint.Parse(p.Value);
                    break;
                case BrilatoDevice_ParamsDescr.Param.tValueType.SLONG:
                    o = int.Parse(p.Value);
                    break;
                case BrilatoDevice_ParamsDescr.Param.tValueType.FLOAT:
                    // Float and double text goes through FloatFormatter, matching the formatter
                    // used by Save.
                    o = FloatFormatter.Get(p.Value);
                    break;
                case BrilatoDevice_ParamsDescr.Param.tValueType.DOUBLE:
                    o = FloatFormatter.GetD(p.Value);
                    break;
                case BrilatoDevice_ParamsDescr.Param.tValueType.CHARARRAY:
                    // The result is always exactly descr.Length bytes; for a length of 4, "AB"
                    // gives 41 42 00 00, and longer text is cut to 4 bytes.
                    o = ba = new byte[descr.Length];
                    // Encoding.ASCII replaces characters outside ASCII with '?', so such
                    // characters are stored as that byte.
                    a = Encoding.ASCII.GetBytes(p.Value);
                    if (ba != null && a != null && a.Length > 0)
                    {
                        Array.Copy(a, 0, ba, 0, Math.Min(ba.Length, a.Length));
                    }
                    break;
                default:
                    // An unhandled value type leaves o null, so the caller queues nothing for that
                    // entry.
                    MessageBox.Show(string.Format("{0} (ValueType - {1})", StringProvider.GetString("fUnexpectedState"),
                        descr.ValueType.ToString(), StringProvider.GetString("MessageBoxes_Exception"),
                        MessageBoxButton.OK, MessageBoxImage.Warning));
                    break;
            }
            return o;
        }
        //-----------------------------------------------------
        // class end..
    }
}
