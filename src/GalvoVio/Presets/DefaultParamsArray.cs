/*
 * Loads a table of device presets from a tab-separated text file in code page 1251 and answers
 * lookups over it. Each non-empty line becomes one DefaultParams, with fields mapped to properties
 * by column position; a header line whose first field is "№" is skipped. A record is kept only
 * when its DevType is non-zero and every field up to the end of the line or the first empty field
 * parsed. Progress and errors go to the main window's monitor when service logging is enabled. The
 * lookup methods scan the loaded list by device type, Du, class string and MaxFlow.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using GalvoVio.Source;

namespace GalvoVio.Presets
{
    /// <summary>
    /// Описывает массив дефолтных параметров
    /// </summary>
    class DefaultParamsArray
    {
        /// <summary>
        /// Backing list exposed by Array; LoadInt fills it in file order and the lookups scan it in
        /// that order.
        /// </summary>
        List<DefaultParams> _array;
        internal List<DefaultParams> Array { get { return _array; } }

        /// <summary>
        /// Конструктор
        /// </summary>
        public DefaultParamsArray()
        {
            _array = new List<DefaultParams>();
        }

        /// <summary>
        /// Загружает массив предустановок из файла
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        /// <returns>Массив предустановок</returns>
        public static DefaultParamsArray Load(String path, MainWindow mainWindow)
        {
            // Returns null when the file is missing, holds no valid records or cannot be read, so
            // callers get null rather than an empty array.
            return LoadInt(path, mainWindow);
        }

        /// <summary>
        /// Загрузка из файла
        /// </summary>
        /// <param name="path">путь</param>
        /// <param name="mainWindow">извещение в окно монитора</param>
        /// <returns>массив параметров</returns>
        private static DefaultParamsArray LoadInt(String path, MainWindow mainWindow)
        {
            int i = 0;
            int idx = 0;
            int cnt = 0;
            String str = "";
            String newstr = "";
            String delim = ("\t");
            DefaultParamsArray theArray = null;
            List<DefaultParams> dpa = new List<DefaultParams>();
            // Logging is read once per load; a null mainWindow also silences every message.
            bool logging = GalvoVio.DataExchanger.Get().EnableServiceLog;
            // The current culture's decimal separator is substituted for commas in float columns,
            // because float.Parse follows the current culture.
            string separator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            if (logging && mainWindow != null)
            {
                mainWindow.AddLineToMonitor(string.Format("Чтение файла начальных предустановок из \"{0}\""
                    , path));
                mainWindow.AddLineToMonitor(string.Format("Системный разделитель \"{0}\""
                    , separator));
            }

            try
            {

                if (System.IO.File.Exists(path))
                {
                    // Decoded with code page 1251, which the header test for "№" relies on.
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(path, Encoding.GetEncoding(1251)))
                    {
                        while ((newstr = sr.ReadLine()) != null)
                        {
                            DefaultParams dp;

                            // Blank lines are skipped without creating a record.
                            if (!newstr.Equals(""))
                            {
                                dp = new DefaultParams();

                                // cnt is the zero-based column index and selects the property set
                                // in the switch below.
                                cnt = 0;
                                // Consumes one tab-separated field per pass; the loop ends at the
                                // end of the line, at an empty field, at a header marker, or on
                                // the first parse error.
                                while (true)
                                {
                                    try
                                    {
                                        // All fields have been consumed: the record is stored only
                                        // if a non-zero device type was parsed.
                                        if (newstr.Equals(""))
                                        {
                                            if (dp.DevType != 0)
                                                dpa.Add(dp);

                                            break;
                                        }

                                        // Splits off the text before the next tab and removes it
                                        // together with the tab; e.g. "3\t12\tA" yields "3" and
                                        // leaves "12\tA", then "12", then "A" with nothing left.
                                        if ((idx = newstr.IndexOf(delim, 0)) != -1)
                                        {
                                            str = newstr.Substring(0, idx);
                                            newstr = newstr.Remove(0, idx + 1);
                                        }
                                        else
                                        {
                                            str = newstr;
                                            newstr = ("");
                                        }

                                        // A first field of "№" marks a header row, which is
                                        // dropped whole.
                                        if (str.Equals("№") && cnt == 0)
                                            break;

                                        // An empty field, such as one between two adjacent tabs,
                                        // closes the record early: what was parsed so far is kept
                                        // if DevType is non-zero, and the remaining columns are
                                        // ignored.
                                        if (str.Equals(""))
                                        {
                                            if (dp.DevType != 0)
                                                dpa.Add(dp);

                                            break;
                                        }

                                        // Column order is fixed: 0 is No, 1 DevType, 2 StrDevType,
                                        // 3 Du, and so on through 37; reordering the file's
                                        // columns requires reordering these cases.
                                        switch (cnt)
                                        {
                                            case 0:
                                                dp.No = int.Parse(str);
                                                break;
                                            case 1:
                                                dp.DevType = int.Parse(str);
                                                break;
                                            case 2:
                                                dp.StrDevType = str;
                                                break;
                                            case 3:
                                                // e.g. with a "." culture separator, "1,5" becomes
                                                // "1.5" and parses as 1.5; with a "," separator the
                                                // text stays unchanged.
                                                str = str.Replace(",", separator);
                                                dp.Du = float.Parse(str);
                                                break;
                                            case 4:
                                                dp.SetDu = int.Parse(str);
                                                break;
                                            case 5:
                                                str = str.Replace(",", separator);
                                                dp.MaxFlow = float.Parse(str);
                                                break;
                                            case 6:
                                                dp.SetMaxFlow = int.Parse(str);
                                                break;
                                            case 7:
                                                dp.StrClass = str;
                                                break;
                                            case 8:
                                                str = str.Replace(",", separator);
                                                dp.KWeight = float.Parse(str);
                                                break;
                                            case 9:
                                                dp.SetKWeight = int.Parse(str);
                                                break;
                                            case 10:
                                                str = str.Replace(",", separator);
                                                dp.Zone = float.Parse(str);
                                                break;
                                            case 11:
                                                dp.SetZone = int.Parse(str);
                                                break;
                                            case 12:
                                                dp.Nakachka = int.Parse(str);
                                                break;
                                            case 13:
                                                dp.SetNakachka = int.Parse(str);
                                                break;
                                            case 14:
                                                dp.F1 = int.Parse(str);
                                                break;
                                            case 15:
                                                dp.SetF1 = int.Parse(str);
                                                break;
                                            case 16:
                                                dp.F2 = int.Parse(str);
                                                break;
                                            case 17:
                                                dp.SetF2 = int.Parse(str);
                                                break;
                                            case 18:
                                                str = str.Replace(",", separator);
                                                dp.U1 = float.Parse(str);
                                                break;
                                            case 19:
                                                str = str.Replace(",", separator);
                                                dp.Q1 = float.Parse(str);
                                                break;
                                            case 20:
                                                str = str.Replace(",", separator);
                                                dp.U2 = float.Parse(str);
                                                break;
                                            case 21:
                                                str = str.Replace(",", separator);
                                                dp.Q2 = float.Parse(str);
                                                break;
                                            case 22:
                                                dp.ResetCalibr = int.Parse(str);
                                                break;
                                            case 23:
                                                str = str.Replace(",", separator);
                                                dp.Zero = float.Parse(str);
                                                break;
                                            case 24:
                                                dp.SetZero = int.Parse(str);
                                                break;
                                            case 25:
                                                dp.Properties = int.Parse(str);
                                                break;
                                            case 26:
                                                dp.SetProperties = int.Parse(str);
                                                break;
                                            case 27:
                                                str = str.Replace(",", separator);
                                                dp.BatCapacity = float.Parse(str);
                                                break;
                                            case 28:
                                                dp.SetBatCapacity = int.Parse(str);
                                                break;
                                            case 29:
                                                str = str.Replace(",", separator);
                                                dp.Divider = float.Parse(str);
                                                break;
                                            case 30:
                                                dp.ResetClass = int.Parse(str);
                                                break;
                                            case 31:
                                                dp.SetRTC = int.Parse(str);
                                                break;
                                            case 32:
                                                dp.SetSerial = int.Parse(str);
                                                break;
                                            case 33:
                                                dp.Method = int.Parse(str);
                                                break;
                                            case 34:
                                                dp.MeasPeriodBat = int.Parse(str);
                                                break;
                                            case 35:
                                                dp.SetMeasPeriodBat = int.Parse(str);
                                                break;
                                            case 36:
                                                dp.IntegrateFiltered = int.Parse(str);
                                                break;
                                            case 37:
                                                dp.SetIntegrateFiltered = int.Parse(str);
                                                break;
                                            // Columns past 37 are consumed but ignored.
                                            default:
                                                break;
                                        }
                                    }
                                    catch (Exception exp)
                                    {
                                        // A parse failure abandons the whole line: dp is never
                                        // added, so one bad cell drops the record, and the failing
                                        // column index and text are logged.
                                        if (logging && mainWindow != null)
                                        {
                                            mainWindow.AddLineToMonitor(string.Format("Столбец {0}, строка \"{1}\": {2}"
                                                , cnt, str, exp.Message));
                                        }

                                        break;
                                    }

                                    // Advanced only after a field succeeds, so the logged column
                                    // index is the one that failed.
                                    cnt++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A missing file is only logged; with no records collected, the method then
                    // returns null.
                    if (logging && mainWindow != null)
                    {
                        mainWindow.AddLineToMonitor(string.Format("Отсутствует файл начальных предустановок \"{0}\""
                            , path));
                    }
                }

                if (logging && mainWindow != null)
                {
                    mainWindow.AddLineToMonitor(string.Format("Найдено {0} записей в файле"
                        , dpa.Count));
                }

                // With zero records the result stays null rather than an empty array.
                if (dpa.Count > 0)
                {
                    theArray = new DefaultParamsArray();
                    for (i = 0; i < dpa.Count; i++)
                        theArray.Array.Add(dpa[i]);
                }
            }
            catch (Exception exp)
            {
                // Any exception outside the per-field handler, such as a read error, discards
                // everything parsed so far.
                if (logging && mainWindow != null)
                {
                    mainWindow.AddLineToMonitor(exp.Message);
                }

                theArray = null;
            }

            return theArray;
        }

        /// <summary>
        /// Поиск параметров для конкретного типа устройства, диаметра, макс. расхода и класса точности
        /// </summary>
        /// <param name="devtype">тип устройства</param>
        /// <param name="classPrec">класс точности строковый описатель</param>
        /// <param name="du">диаметр</param>
        /// <param name="maxflow">максимальный расход</param>
        /// <returns>параметры</returns>
        internal DefaultParams FindDefaultsByDevTypeDuMaxFlowAndClass(int devtype, string classPrec, int du, float maxflow)
        {
            int i;
            string c = "";
            DefaultParams dp = null;
            // A null classPrec throws here; an empty or single-space class returns null without
            // searching.
            if (!classPrec.Equals("") && !classPrec.Equals(" "))
            {
                List<DefaultParams> dpa = new List<DefaultParams>();          //здесь будут хорошие кандидаты
                for (i = 0; i < _array.Count; i++)
                {
                    // Du is a float compared for exact equality with the integer du, so only
                    // whole-number Du values can match.
                    if (_array[i].DevType == devtype &&
                        _array[i].Du == du)
                    {
                        // Only the first character of classPrec is used, and the entry matches if
                        // that character appears anywhere in its StrClass; e.g. class "B2" matches
                        // StrClass "A,B".
                        c = classPrec.Substring(0, 1);
                        if (c.Length > 0 &&
                            _array[i].StrClass.IndexOf(c) != -1)
                        {
                            dpa.Add(_array[i]);
                        }
                    }
                }

                if (dpa.Count > 0)
                {
                    dp = dpa[0];
                    for (i = 1; i < dpa.Count; i++)
                    {
                        // The candidate whose MaxFlow is closest to maxflow wins, and ties keep
                        // the earlier one; e.g. MaxFlow values 10, 25 and 40 against 30 give
                        // distances 20, 5 and 10, so the 25 entry is returned.
                        if (Math.Abs(dpa[i].MaxFlow - maxflow) < Math.Abs(dp.MaxFlow - maxflow))
                            dp = dpa[i];
                    }
                }
            }

            // Null when no entry matches on device type, Du and class.
            return dp;
        }

        /// <summary>
        /// Получить список поддерживаемых расходов для конкретного диаметра
        /// </summary>
        /// <param name="devtype">тип устройства</param>
        /// <param name="du">диаметр</param>
        /// <param name="classPrec">класс точности конструктивный</param>
        /// <param name="list">возвращаемый через параметр результат</param>
        internal void GetMaxFlowsByDu(int devtype, int du, string classPrec, List<float> list)
        {
            int i, j;
            string s = "";
            string s1 = "";
            // A null list makes the method do nothing; otherwise the list's prior contents are
            // discarded.
            if (list != null)
            {
                list.Clear();
                for (i = 0; i < _array.Count; i++)
                {
                    if (_array[i].DevType == devtype
                    && _array[i].Du == du)
                    {
                        // Linear search for the same MaxFlow already in the list, using exact
                        // float equality; j reaching list.Count means the value is new.
                        for (j = 0; j < list.Count; j++)
                        {
                            if (list[j] == _array[i].MaxFlow)
                                break;
                        }

                        if (j == list.Count)
                        {
                            // This class filter differs from
                            // FindDefaultsByDevTypeDuMaxFlowAndClass: here the first characters of
                            // both strings must be equal, and the entry passes unfiltered if
                            // either class is empty or a single space.
                            if (!classPrec.Equals("") && !classPrec.Equals(" "))
                            {
                                s = classPrec.Substring(0, 1);
                                if (!_array[i].StrClass.Equals("") && !_array[i].StrClass.Equals(" "))
                                {
                                    s1 = _array[i].StrClass.Substring(0, 1);
                                    if (!s.Equals(s1))
                                    {
                                        // The skip comes after the duplicate check, so a later
                                        // entry with the same MaxFlow and a matching class can
                                        // still add the value.
                                        continue;
                                    }
                                }
                            }

                            // Values are added in file order, not sorted.
                            list.Add(_array[i].MaxFlow);
                        }
                    }
                }
            }
        }
    }
}
