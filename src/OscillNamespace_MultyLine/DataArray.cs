/*
 * Keeps a fixed-capacity buffer of PointsData that Add fills and GetAt reads back in order, with
 * every access guarded by one lock. Alloc must run before Add has any effect. Add copies values
 * into preallocated slots. Once the buffer is full, a flag makes GetAt start reading at the next
 * write position.
 */
using System;
using CommonNamespace;

namespace OscillNamespace_MultyLine
{
    class DataArray
    {
        /// <summary>
        /// Slots are created once in Alloc and reused; Add overwrites their contents with CopyFrom
        /// instead of storing the passed object.
        /// </summary>
        PointsData[] m_array;
        int m_length;
        int m_index;
        /// <summary>
        /// Set to 1 when an Add arrives with the count already at capacity, switching GetAt to
        /// reads offset by m_index.
        /// </summary>
        int m_loop;
        private Object _sync = new Object();

        public DataArray()
        {
        }

        public void Alloc(int points)
        {
            lock (_sync)
            {
                m_length = 0;
                m_index = 0;

                if ((m_array = new PointsData[points]) != null)
                {
                    for (int i = 0; i < points; i++)
                    {
                        m_array[i] = new PointsData();
                    }
                }
            }
        }

        public void Clear()
        {
            lock(_sync)
            {
                m_length = 0;
                m_index = 0;
                m_loop = 0;
            }
        }

        public void Add(PointsData val)
        {
            lock (_sync)
            {
                if((m_array != null) && (m_array.Length > 0))
                {
                    m_array[m_index].CopyFrom(val);
                    // Moves the write position within the range 0 to Length-1 through
                    // Common.GetNextIdx.
                    m_index = Common.GetNextIdx(m_index, 0, m_array.Length-1);
                    // The count stops growing at capacity, so a full buffer keeps reporting Length
                    // from GetCount.
                    if (m_length < m_array.Length)
                    {
                        m_length++;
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
            lock(_sync)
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
                if(m_array != null)
                {
                    len = m_array.Length;
                }
                else
                {
                    len = 0;
                }
            }
            return len;
        }

        public PointsData GetAt(int i)
        {
            PointsData data = null;
            lock(_sync)
            {
                // Any index at or past the current count returns null.
                if (i < m_length)
                {
                    // With the loop flag set, reading starts at m_index. For a full buffer of 4
                    // with m_index 1, i=0 reads slot 1 and i=3 reads slot 4-4=0.
                    if (m_loop == 0)
                    {
                        data = m_array[i];
                    }
                    else if (m_index + i < m_length)
                    {
                        data = m_array[m_index + i];
                    }
                    else
                    {
                        data = m_array[m_index + i - m_length];
                    }
                }
            }
            // The returned object is the stored slot itself, so a later Add can change its
            // contents.
            return data;
        }
    }
}
