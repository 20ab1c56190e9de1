// Stand-in written from its callers in WindowCategoriesExtraRawData.xaml.cs: one raw ADC
// sample and the ring buffer the window keeps them in (same API as
// BrilatoDevice_HistoryParams_DataPointArray).
using System;
using CommonNamespace;

namespace GalvoVio
{
    /// <summary>
    /// One sample of the extra raw-data window: a raw ADC reading plus the graph marks.
    /// </summary>
    class ExtraRawDataSample
    {
        public int ADC;

        public bool Label1;
        public bool Label2;
        public bool NotValid;

        public void CopyFrom(ExtraRawDataSample src)
        {
            ADC = src.ADC;
            Label1 = src.Label1;
            Label2 = src.Label2;
            NotValid = src.NotValid;
        }
    }

    /// <summary>
    /// Ring buffer of samples: m_index is the next slot to write, m_length the number of filled
    /// slots, and m_loop is set once a write has overwritten old data.
    /// </summary>
    class ExtraRawData_DataPointArray
    {
        ExtraRawDataSample[] m_array;
        int m_length;
        int m_index;
        int m_loop;

        private Object _sync = new Object();

        public ExtraRawData_DataPointArray()
        {
            Alloc(100);
        }

        /// <summary>
        /// Only grows. A request no larger than the current capacity does nothing, and on growth
        /// the first m_length slots are copied by position while m_index is kept.
        /// </summary>
        public void Alloc(int points)
        {
            ExtraRawDataSample[] newArray;
            lock (_sync)
            {
                if (m_array == null)
                {
                    m_array = new ExtraRawDataSample[points];
                    for (int i = 0; i < points; i++)
                    {
                        m_array[i] = new ExtraRawDataSample();
                    }
                    m_length = 0;
                    m_index = 0;
                }
                else if (points > m_array.Length)
                {
                    newArray = new ExtraRawDataSample[points];
                    for (int i = 0; i < points; i++)
                    {
                        newArray[i] = new ExtraRawDataSample();
                        if (i < m_length)
                        {
                            newArray[i].CopyFrom(m_array[i]);
                        }
                    }
                    m_array = newArray;
                }
            }
        }

        public void Clear()
        {
            lock (_sync)
            {
                m_length = 0;
                m_index = 0;
                m_loop = 0;
            }
        }

        /// <summary>
        /// Copies val into the next slot, so the caller may reuse its object.
        /// </summary>
        public void Add(ExtraRawDataSample val)
        {
            lock (_sync)
            {
                if (m_array != null && m_array.Length > 0)
                {
                    m_array[m_index].CopyFrom(val);
                    m_index = Common.GetNextIdx(m_index, 0, m_array.Length - 1);
                    if (m_length < m_array.Length)
                    {
                        m_length += 1;
                    }
                    else
                    {
                        m_loop = 1;
                    }
                }
            }
        }

        public int GetCount()
        {
            int len;
            lock (_sync)
            {
                len = m_length;
            }
            return len;
        }

        public int GetMaxPoints()
        {
            int len;
            lock (_sync)
            {
                len = (m_array != null) ? m_array.Length : 0;
            }
            return len;
        }

        /// <summary>
        /// i counts from the oldest sample; null when i is not below the count.
        /// </summary>
        public ExtraRawDataSample GetAt(int i)
        {
            ExtraRawDataSample ret = null;
            lock (_sync)
            {
                if (i < m_length)
                {
                    if (m_loop == 0)
                    {
                        ret = m_array[i];
                    }
                    else
                    {
                        if (m_index + i < m_length)
                        {
                            ret = m_array[m_index + i];
                        }
                        else
                        {
                            ret = m_array[m_index + i - m_length];
                        }
                    }
                }
            }
            return ret;
        }
    }
}
