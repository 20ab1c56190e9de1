/*
 * Keeps a fixed table pairing class labels with 16-bit codes and offers lookups in both
 * directions, plus a wrapper that exposes the labels as a ListDescriptor.
 * BrilatoDevicePrecClassInt stores the pairs in two parallel lists filled in the same order, so
 * position i in one belongs to position i in the other. BrilatoDevicePrecClass builds its
 * descriptor from those labels in table order and forwards code conversions to the table. Lookups
 * are linear, exact and case-sensitive, and each miss returns a sentinel rather than throwing.
 */
using System;
using System.Collections.Generic;

using CommonNamespace;

namespace GalvoVio.Brilato
{
    class BrilatoDevicePrecClassInt
    {
        /// <summary>
        /// Parallel to intValue: both lists must gain entries together and in the same order, or
        /// every pairing after the change shifts.
        /// </summary>
        List<string> strValue;
        List<ushort> intValue;

        public BrilatoDevicePrecClassInt()
        {
            strValue = new List<string>();
            intValue = new List<ushort>();

            strValue.Add(" "); intValue.Add(0x0020);
            strValue.Add("A"); intValue.Add(0x0041);
            strValue.Add("B"); intValue.Add(0x0042);
            strValue.Add("C"); intValue.Add(0x0043);
            strValue.Add("K02"); intValue.Add(0x0220);
            strValue.Add("K05"); intValue.Add(0x0520);
            strValue.Add("K11"); intValue.Add(0x0B20);
            strValue.Add("K12"); intValue.Add(0x0C20);
            strValue.Add("K14"); intValue.Add(0x0E20);
            strValue.Add("K24"); intValue.Add(0x1820);
            strValue.Add("K26"); intValue.Add(0x1A20);
            strValue.Add("K210"); intValue.Add(0xD220);
            strValue.Add("A1"); intValue.Add(0x0141);
            strValue.Add("B1"); intValue.Add(0x0142);
            strValue.Add("C1"); intValue.Add(0x0143);
        }

        public int GetCount()
        {
            return strValue.Count;
        }

        public string GetStrValue(int index)
        {
            if (index >= 0 && index < strValue.Count)
            {
                return strValue[index];
            }

            return null;
        }

        /// <summary>
        /// An out-of-range index returns 0x0020, the same code as the blank label at index 0, so a
        /// bad index cannot be told apart from that entry.
        /// </summary>
        public ushort GetUShortValue(int index)
        {
            if (index >= 0 && index < intValue.Count)
            {
                return intValue[index];
            }

            return 0x0020;
        }

        public ushort GetUShortValueByStrClass(string cl)
        {
            int i;
            // The first exact match wins. Example: "K11" gives 0x0B20, while "k11" or null matches
            // nothing and gives 0xFFFF.
            ushort res = 0xFFFF;  // "undefined"
            for (i = 0; i < strValue.Count; i++)
            {
                if (strValue[i].Equals(cl))
                {
                    res = intValue[i];
                    break;
                }
            }

            return res;
        }

        public string GetStrValueByUShortClass(ushort cl)
        {
            int i;
            // An unlisted code, for example the 0xFFFF returned by a failed label lookup, maps to
            // "unknown".
            string res = "unknown";
            for (i = 0; i < intValue.Count; i++)
            {
                if (intValue[i] == cl)
                {
                    res = strValue[i];
                    break;
                }
            }

            return res;
        }
    }//BrilatoDevicePrecClassInt

    class BrilatoDevicePrecClass
    {
        ListDescriptor m_listClass;
        BrilatoDevicePrecClassInt m_values;

        public BrilatoDevicePrecClass()
        {
            m_listClass = new ListDescriptor();
            m_values = new BrilatoDevicePrecClassInt();

            int i;
            for (i = 0; i < m_values.GetCount(); i++)
            {
                string tmpstr = m_values.GetStrValue(i);
                // Each label is passed for both arguments, so the descriptor's display value is
                // the label itself, which FindClassIndex compares against.
                m_listClass.Add(tmpstr, tmpstr);
            }
        }

        public ListDescriptor ListClass
        {
            get { return m_listClass; }
        }

        /// <summary>
        /// Returns the first position whose display value equals cl exactly, or -1 when none does.
        /// The descriptor was filled in table order, one entry per label.
        /// </summary>
        public int FindClassIndex(string cl)
        {
            int i;
            int result = -1;
            for (i = 0; i < m_listClass.GetLength(); i++)
            {
                if (m_listClass.GetValueDisplay(i).Equals(cl))
                {
                    result = i;
                    break;
                }
            }

            return result;
        }

        public string GetDefaultClass()
        {
            // "A" is in the table, so GetUShortValue(GetDefaultClass()) always finds a real code
            // rather than 0xFFFF.
            return "A";
        }

        public ushort GetUShortValue(string cl)
        {
            return m_values.GetUShortValueByStrClass(cl);
        }

        public string GetStrValue(ushort cl)
        {
            return m_values.GetStrValueByUShortClass(cl);
        }
    }//BrilatoDevicePrecClass
}
