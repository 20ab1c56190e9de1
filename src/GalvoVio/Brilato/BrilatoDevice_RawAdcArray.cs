/*
 * Loads tab-separated ADC samples from a text file into a list, and keeps a lock-guarded buffer of
 * samples that can be filled from such a list or drained from another buffer. LoadFromFile reads
 * Windows-1251 text, fixes the column layout from the first non-empty line and turns each complete
 * line into a sample. The buffer class reuses its sample objects across refills and records in
 * Length how many leading entries are current, so readers must stop at Length rather than at the
 * list's Count. CopyFrom moves data from one buffer into another and resets the source's Length to
 * 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace GalvoVio.Brilato
{
    class BrilatoDevice_RawAdcArray
    {
        /// <summary>
        /// Samples in file order; the list is cleared at the start of any load that finds the file.
        /// </summary>
        List<BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue> _array;

        public List<BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue> Array
        {
            get { return _array; }
        }
        public BrilatoDevice_RawAdcArray()
        {
            _array = new List<BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue>();
        }
        /// <summary>
        /// Returns true both when the file is missing, leaving the list as it was, and when reading
        /// finishes. It returns false with the exception message in strerror only when opening or
        /// reading throws, and the list then keeps whatever lines were added before the failure.
        /// </summary>
        public bool LoadFromFile(string path, ref string strerror)
        {
            int n = 0;
            int tmppos;
            string curval = "";
            string str = "";
            string strtmp = "";
            string delimeter = "\t";
            int columnslen = 0;
            BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue v;
            try
            {
                if (System.IO.File.Exists(path))
                {
                    using (StreamReader reader = new System.IO.StreamReader(path, System.Text.Encoding.GetEncoding(1251)))
                    {
                        _array.Clear();
                        while ((str = reader.ReadLine()) != null)
                        {
                            if (!str.Equals(""))
                            {
                                // The column count is taken once, from the first non-empty line,
                                // and governs every later line: each tab adds one and a non-empty
                                // remainder adds one more, so "5\t120\tB" gives 3 and "120\t"
                                // gives 1.
                                if (columnslen == 0)
                                {
                                    try
                                    {
                                        strtmp = str;
                                        while (true)
                                        {
                                            if ((tmppos = strtmp.IndexOf(delimeter, 0)) == -1)
                                            {
                                                if ((tmppos = strtmp.IndexOf("\r\n", 0)) == -1) 
                                                    break;
                                            }
                                            strtmp = strtmp.Remove(0, tmppos+1);
                                            columnslen++;
                                        }
                                        if (!strtmp.Equals(""))
                                            columnslen++;
                                    }
                                    catch (Exception)
                                    {
                                        // This break leaves the line-reading loop, so a failure
                                        // while counting columns ends the whole load, not just
                                        // this line.
                                        break;
                                    }
                                }
                                v = new BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue();
                                // Each pass takes the next tab-separated field, and i counts the
                                // fields taken so far. The sample is added only when the line runs
                                // out after at least columnslen fields, so short lines are dropped
                                // and extra fields are ignored.
                                for (int i = 0; ; i++)
                                {
                                    try
                                    {
                                        if (str.Equals(""))
                                        {
                                            if (i >= columnslen) _array.Add(v);
                                            break;
                                        }
                                        if ((tmppos = str.IndexOf(delimeter, 0)) != -1) { curval = str.Substring(0, tmppos); str = str.Remove(0, tmppos + 1); }
                                        else { curval = str; str = ""; }
                                        // Two columns mean reading and phase, with Number taken
                                        // from a running counter; three columns mean number,
                                        // reading and phase. With any other count no field is
                                        // parsed, so each long-enough line adds a default sample
                                        // with reading 0, phase A and Number 0.
                                        if (columnslen == 2)
                                        {
                                            switch (i)
                                            {
                                                // The counter advances as soon as the reading
                                                // parses, even if the line is later dropped for
                                                // having too few fields, so stored Numbers can skip
                                                // values.
                                                case (0): v.AdcValue = Int32.Parse(curval); v.Number = n++; break;
                                                case (1): v.Phase = BrilatoDevice_RawAdc.DecodePhase(curval); break;
                                                default: break;
                                            }
                                        }
                                        else
                                            if (columnslen == 3)
                                            {
                                                switch (i)
                                                {
                                                    case (0): v.Number = int.Parse(curval); break;
                                                    case (1): v.AdcValue = Int32.Parse(curval); break;
                                                    case (2): v.Phase = BrilatoDevice_RawAdc.DecodePhase(curval); break;
                                                    default: break;
                                                }
                                            }
                                    }
                                    catch (Exception)
                                    {
                                        // A field that fails to parse abandons its line: the
                                        // partly filled sample is not added, and reading goes on
                                        // with the next line.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception x)
            {
                strerror = x.Message;
                return false;
            }
        }
    }

    /// <summary>
    /// Load and CopyFrom change the buffer while holding Sync, and code that reads Array alongside
    /// them should hold Sync too and read only the first Length entries.
    /// </summary>
    class BrilatoDevice_RawAdcArrayCashed
    {
        int _length;
        /// <summary>
        /// Длина записанного в буфер массива. Не путать с Array.Length. 
        /// Записанный массив меньше чем Array(Array всегда больше)
        /// </summary>
        public int Length
        {
            get { return _length; }
            set { _length = value; }
        }

        List<BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue> _array;
        internal List<BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue> Array
        {
            get { return _array; }
        }

        object _sync = new object();
        public object Sync
        {
            get { return _sync; }
        }
        public BrilatoDevice_RawAdcArrayCashed()
        {
            _array = new List<BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue>();
        }
        /// <summary>
        /// Overwrites existing entries in place and appends only past the current Count, so the
        /// list never shrinks and entries beyond Length keep older data. Only reading and phase are
        /// copied: reused entries keep their old Number and appended ones have 0. An empty source
        /// leaves Length at 0.
        /// </summary>
        internal void Load(BrilatoDevice_RawAdcArray src)
        {
            lock (_sync)
            {
                _length = 0;
                for (int i = 0; i < src.Array.Count; i++)
                {
                    if (i < _array.Count)
                    {
                        _array[i].AdcValue = src.Array[i].AdcValue;
                        _array[i].Phase = src.Array[i].Phase;
                    }
                    else
                    {
                        _array.Add(new BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue(src.Array[i].AdcValue, src.Array[i].Phase));
                    }
                    _length++;
                }
            }
            return;
        }
        /// <summary>
        /// Копирует содержимое из другого массива
        /// </summary>
        /// <param name="src">Массив источник.</param>
        internal void CopyFrom(BrilatoDevice_RawAdcArrayCashed src)
        {
            // Takes the source's lock first and this buffer's lock second, then copies src.Length
            // entries the same way Load does.
            lock (src.Sync)
            {
                lock (_sync)
                {
                    _length = 0;
                    for (int i = 0; i < src.Length; i++)
                    {
                        if (i < _array.Count)
                        {
                            _array[i].AdcValue = src._array[i].AdcValue;
                            _array[i].Phase = src._array[i].Phase;
                        }
                        else
                        {
                            _array.Add(new BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue(src._array[i].AdcValue, src._array[i].Phase));
                        }
                        _length++;
                    }
                    // The source is marked empty while both locks are still held, so a reader of
                    // src that waits on its Sync finds no current entries once the copy is done.
                    src.Length = 0;
                }
            }
        }
    }
}
