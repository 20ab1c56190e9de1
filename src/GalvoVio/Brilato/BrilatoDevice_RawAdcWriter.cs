/*
 * Keeps a private copy of a raw ADC sample array and a write cursor, and hands the samples out one
 * at a time as encoded uint values. NewSession copies a source array and rewinds the cursor. Clear
 * only rewinds it. GetNext encodes the item at the cursor and advances it. Busy stays true while
 * items remain. GetItemsCnt2Write reports how many items from the cursor make up the next batch.
 */
using System;

namespace GalvoVio.Brilato
{
    class BrilatoDevice_RawAdcWriter
    {
        private BrilatoDevice_RawAdcArrayCashed _array;
        private int _indexWrite;

        internal BrilatoDevice_RawAdcArrayCashed Array
        {
            get
            {
                return _array;
            }
        }
        public BrilatoDevice_RawAdcWriter()
        {
            _array = new BrilatoDevice_RawAdcArrayCashed();
            _indexWrite = 0;
        }
        internal void Clear()
        {
            _indexWrite = 0;
        }
        internal void NewSession(BrilatoDevice_RawAdcArrayCashed src)
        {
            _array.CopyFrom(src);
            _indexWrite = 0;
        }
        internal int GetLength()
        {
            return _array.Length;
        }
        internal bool Busy
        {
            get
            {
                return _indexWrite < GetLength();
            }
        }
        internal int GetItemsCnt2Write()
        {
            int ix;
            int rv = 0;
            int state = 0;

            try
            {
                // Counts a run of E-phase items, then any non-E items, and stops at the first E
                // that follows a non-E. For example, phases E,E,X,X,E,X give 4. Any exception is
                // swallowed and the count reached so far is returned.
                for (ix = _indexWrite; ix < GetLength(); ix++)
                {
                    if (_array.Array[ix].Phase == BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue.tPhase.E)
                    {
                        if (state == 0)
                        {
                            state++;
                            rv++;
                        }
                        else if (state == 1)
                        {
                            rv++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        state = 2;
                        rv++;
                    }
                }
            }
            catch (Exception) { }

            return rv;
        }
        internal uint GetNext()
        {
            uint var;

            // When the cursor is out of range the UNK value is encoded instead. The cursor
            // advances in both cases.
            try
            {
                var = BrilatoDevice_RawAdc.Code(_array.Array[_indexWrite]);
            }
            catch (Exception)
            {
                var = BrilatoDevice_RawAdc.Code(BrilatoDevice_RawAdc.UNK);
            }

            _indexWrite++;
            return var;
        }
    }
}
