/*
 * Holds a zero-initialised 131072-byte buffer and a lock object. Clear zeroes the buffer while
 * holding the same object that Sync exposes, so other code can serialise with it by locking Sync.
 */
using System;

namespace GalvoVio.Brilato
{
    class BrilatoDevice_MemoryMap
    {
        private byte[] _memoryMap = new byte[131072];
        public byte[] MemoryMap
        {
            get { return _memoryMap; }
        }

        private Object _sync = new Object();
        public Object Sync
        {
            get { return _sync; }
        }

        /// <summary>
        /// Очистка карты памяти
        /// </summary>
        public void Clear()
        {
            lock (_sync)
            {
                Array.Clear(_memoryMap, 0, _memoryMap.Length);
            }
        }
    }
}
