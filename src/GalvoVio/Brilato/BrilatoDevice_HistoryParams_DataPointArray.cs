/*
 * Keeps a fixed-capacity ring buffer of history samples that are allocated once and then
 * overwritten in place. Add copies an incoming sample into the slot at m_index, advances that
 * index, and counts samples until the pool is full. After that, m_loop marks that the oldest
 * sample sits at m_index. GetAt maps a logical position, where 0 is the oldest stored sample, onto
 * a physical slot using m_index and m_loop. Alloc grows the pool and reorders the kept samples
 * oldest-first. Each method that reads or changes the buffer takes the private _sync lock, so the
 * counters and slots change together.
 */
using System;
using System.Collections.Generic;
using CommonNamespace;

namespace GalvoVio.Brilato
{
    public class BrilatoDevice_HistoryParams_DataPointArray
	{
		// Основные поля
        BrilatoDevice_HistoryParams_DataPoint[] m_array;
		/// <summary>
		/// Number of valid samples, from 0 up to m_array.Length.
		/// </summary>
		int m_length;
		/// <summary>
		/// Slot that the next Add writes into.
		/// </summary>
		int m_index;
		/// <summary>
		/// 0 while samples sit in order in slots 0 to m_length-1. It becomes 1 once an Add
		/// overwrites a slot in a full pool, and from then on the oldest sample is at m_index.
		/// </summary>
		int m_loop;
        /// <summary>
        /// Every sample is built from this one list, so all samples share one channel layout and
        /// CopyFrom between them lines up.
        /// </summary>
        List<BrilatoDevice_CustomParam> _customParams;

        // OBJECT SYNC **********************************************
        private Object _sync = new Object();
        // ********************************************** OBJECT SYNC

        public BrilatoDevice_HistoryParams_DataPointArray(List<BrilatoDevice_CustomParam> customParams)
        {
            // Only the reference is kept. Samples created by a later Alloc use the list as it is
            // at that time.
            _customParams = customParams;
            // Выделить память по умолчанию.
            Alloc(100);
		}

        /// <summary>
        /// Only grows. A request no larger than the current capacity does nothing, and on growth
        /// the stored samples are copied oldest-first and m_index is set just past the newest.
        /// </summary>
        public void Alloc(int points)
        {
            BrilatoDevice_HistoryParams_DataPoint[] newArray;
            lock (_sync)
            {
                if (m_array == null)
                {
                    // Создать новый пул
                    m_array = new BrilatoDevice_HistoryParams_DataPoint[points];
                    if (m_array != null)
                    {
                        // All slots are created up front, so Add only copies into existing objects
                        // and never allocates.
                        for (int i = 0; i < points; i++)
                        {
                            m_array[i] = new BrilatoDevice_HistoryParams_DataPoint(_customParams);
                        }
                    }
                    m_length = 0;
                    m_index = 0;
                }
                else if (points > m_array.Length)
                {
                    // Выделить новый пул памяти большей длины
                    newArray = new BrilatoDevice_HistoryParams_DataPoint[points];
                    if (newArray != null)
                    {
                        for (int i = 0; i < points; i++)
                        {
                            newArray[i] = new BrilatoDevice_HistoryParams_DataPoint(_customParams);
                            if (i < m_length)
                            {
                                // With m_loop 1, capacity 3 and m_index 1, i = 0, 1, 2 reads slots
                                // 1, 2, 0, so the new array holds the samples oldest-first.
                                newArray[i].CopyFrom(m_array[m_loop == 0 ? i : (m_index + i) % m_length]);
                            }
                        }
                        m_array = newArray;
                        // The kept samples now fill slots 0 to m_length-1 in order. The next write
                        // goes right after them, and the buffer counts as not wrapped.
                        m_index = m_length;
                        m_loop = 0;
                    }
                    else
                    {
                        m_length = 0;
                        m_index = 0;
                    }
                }
            }
        }

		public void Clear()
		{
            lock (_sync)
            {
                // Only the counters reset. The sample objects and their old values stay in place
                // until later Adds overwrite them.
                m_length = 0;
                m_index = 0;
                m_loop = 0;
            }
		}

        // Добавляет в кольцевой буфер. Копирует данные в него из val.
		public void Add(BrilatoDevice_HistoryParams_DataPoint val)
		{
            lock (_sync)
            {
                // An empty pool, as after a first Alloc(0), makes Add do nothing. The contents of
                // val are copied into the stored sample, so the caller may reuse val afterwards.
                if (m_array != null && m_array.Length > 0)
                {
                    // Добавляем в кольцевой буфер
                    m_array[m_index].CopyFrom(val);
                    // Common.GetNextIdx supplies the next write slot within 0 to Length-1.
                    m_index = Common.GetNextIdx(m_index, 0, m_array.Length - 1);
                    if (m_length < m_array.Length)
                    {
                        m_length += 1;
                    }
                    else
                    {
                        // Reached only when the pool was already full, so this write replaced the
                        // oldest sample.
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
                if (m_array != null)
                {
                    // Reports the allocated capacity, which can be larger than the count from
                    // GetCount.
                    len = m_array.Length;
                }
                else
                {
                    len = 0;
                }
            }
            return len;
        }

        // Strongly-typed
        public BrilatoDevice_HistoryParams_DataPoint GetAt(int i)
        {
            // Stays null when i is not below m_length, so callers must check the result.
            BrilatoDevice_HistoryParams_DataPoint ret = null;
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
                        // With m_length 3 and m_index 1, i = 0 gives slot 1, and i = 2 gives
                        // 1+2-3, which is slot 0. The result is the stored object itself, not a
                        // copy, so a later Add that reaches that slot changes what the caller
                        // holds.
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
