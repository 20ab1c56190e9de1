using System;
using CommonNamespace;

namespace GalvoVio
{
    /// <summary>
    /// One sample of the raw-data window: the ADC delta and the filter outputs that
    /// RawDataAnalyser hands to its tick callback, plus the graph marks.
    /// </summary>
    class RawDataSample : IRawSample<RawDataSample>
    {
        public int ADCdelta;
        public int AverageFiltered;
        public int PulseFiltered;
        public int ExpFiltered;
        public int SmartFiltered;
        public int Special;

        public bool Label1;
        public bool Label2;
        public bool NotValid;

        public void CopyFrom(RawDataSample src)
        {
            ADCdelta = src.ADCdelta;
            AverageFiltered = src.AverageFiltered;
            PulseFiltered = src.PulseFiltered;
            ExpFiltered = src.ExpFiltered;
            SmartFiltered = src.SmartFiltered;
            Special = src.Special;
            Label1 = src.Label1;
            Label2 = src.Label2;
            NotValid = src.NotValid;
        }
    }

    class RawData_DataPointArray : RawSampleArray<RawDataSample>
    {
    }

    /// <summary>
    /// A sample that the ring buffer copies into its own slots.
    /// </summary>
    interface IRawSample<T>
    {
        void CopyFrom(T src);
    }

    /// <summary>
    /// Ring buffer of samples: m_index is the next slot to write, m_length the number of filled
    /// slots, and m_loop is set once a write has overwritten old data.
    /// </summary>
    class RawSampleArray<T> where T : class, IRawSample<T>, new()
    {
        T[] m_array;
        int m_length;
        int m_index;
        int m_loop;

        private Object _sync = new Object();

        public RawSampleArray()
        {
            Alloc(100);
        }

        /// <summary>
        /// Only grows. A request no larger than the current capacity does nothing, and on growth
        /// the stored samples are copied oldest-first and m_index is set just past the newest.
        /// </summary>
        public void Alloc(int points)
        {
            T[] newArray;
            lock (_sync)
            {
                if (m_array == null)
                {
                    m_array = new T[points];
                    for (int i = 0; i < points; i++)
                    {
                        m_array[i] = new T();
                    }
                    m_length = 0;
                    m_index = 0;
                }
                else if (points > m_array.Length)
                {
                    newArray = new T[points];
                    for (int i = 0; i < points; i++)
                    {
                        newArray[i] = new T();
                        if (i < m_length)
                        {
                            newArray[i].CopyFrom(m_array[m_loop == 0 ? i : (m_index + i) % m_length]);
                        }
                    }
                    m_array = newArray;
                    m_index = m_length;
                    m_loop = 0;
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
        public void Add(T val)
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
        public T GetAt(int i)
        {
            T ret = null;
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
