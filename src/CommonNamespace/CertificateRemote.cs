/*
 * Holds a remote-client certificate record and moves it between XML files and a flat byte layout.
 * The layout is eight 32-bit header fields, then an embedded Certificate, then a
 * ConstCryptSize-byte crypt block. Clear sets defaults and allocates the nested Certificate and
 * array, which CopyFrom and FromBuffer then fill in place. ToBuffer and FromBuffer walk the same
 * field order. Both pass the certificate bytes through Certificate.MaskType2, so the embedded
 * certificate is stored masked while the header and crypt block are not.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.IO;


namespace CommonNamespace
{
    [Serializable()]
    [XmlType()]
    //Сертификат удаленного клиента
    public class CertificateRemote
    {
        //Ключ сертификата
        public const uint ConstCertRemoteKey = 0xA6DC432E;

        //Размер в байтах криптованного блока
        public const int ConstCryptSize = 32;

        //Ключ сертификата
        private UInt32 _certRemoteKey;
        //Размер в байтах всей структуры сертификата - для совместимости всех версий 
        private int _certSize;
        //Размер в байтах криптованного блока
        private int _cryptDataLength;
        //Часовой пояс
        private int _timeZone;
        //Тип устройства
        private UInt32 _devType;
        //Серийный номер устройства
        private UInt32 _devSerial;
        //Резерв
        private UInt32 _res1;
        //Резерв
        private UInt32 _res2;
        //Сертификат действия для remote клиента
        private Certificate _cert;
        //Криптованный сжатый блок
        private Byte[] _cryptArray;

        /// <summary>
        /// Counts 32 header bytes (16 plus the four trailing 4s), the certificate and the 32-byte
        /// crypt block. With a Certificate.Size of N the total is N + 64.
        /// </summary>
        public static int Size
        {
            get
            {
                return 16 +                         //Размер постоянной части
                       Certificate.Size +           //Сертификат
                       ConstCryptSize +             //Массив крипта
                       4 + 4 + 4 + 4;
            }
        }

        public CertificateRemote()
        {
            Clear();
        }

        //Ключ сертификата
        public UInt32 CertRemoteKey
        {
            get
            {
                return _certRemoteKey;
            }
            set
            {
                _certRemoteKey = value;
            }
        }

        //Размер в байтах всей структуры сертификата - для совместимости всех версий 
        public int CertSize
        {
            get
            {
                return _certSize;
            }
            set
            {
                _certSize = value;
            }
        }

        //Размер в байтах криптованного блока
        public int CryptDataLength
        {
            get
            {
                return _cryptDataLength;
            }
            set
            {
                _cryptDataLength = value;
            }
        }

        //Часовой пояс
        public int TimeZone
        {
            get
            {
                return _timeZone;
            }
            set
            {
                _timeZone = value;
            }
        }

        //Тип устройства
        public UInt32 DevType
        {
            get
            {
                return _devType;
            }
            set
            {
                _devType = value;
            }
        }

        //серийный номер устройства
        public UInt32 DevSerial
        {
            get
            {
                return _devSerial;
            }
            set
            {
                _devSerial = value;
            }
        }

        //Резерв
        public UInt32 Res1
        {
            get
            {
                return _res1;
            }
            set
            {
                _res1 = value;
            }
        }

        //Резерв
        public UInt32 Res2
        {
            get
            {
                return _res2;
            }
            set
            {
                _res2 = value;
            }
        }

        //Прочитать сертификат
        public Certificate Cert
        {
            get
            {
                return _cert;
            }
            set
            {
                _cert = value;
            }
        }

        //Криптованный сжатый блок
        public Byte[] CryptArray
        {
            get
            {
                return _cryptArray;
            }
            set
            {
                _cryptArray = value;
            }
        }

        //Очистить содержание полей 
        public void Clear()
        {
            _certRemoteKey = CertificateRemote.ConstCertRemoteKey;
            // The header size field defaults to the embedded Certificate.Size, not to this
            // record's own Size.
            _certSize = Certificate.Size; // чтобы клонирование по умолчанию давало правильный размер структуры
            _cryptDataLength = ConstCryptSize;
            _timeZone = 3; // GMT+3 - т. е. московское время
            // тип, серийный номер и резерв обнулены
            _devType = 0;
            _devSerial = 0;
            _res1 = 0;
            _res2 = 0;

            // Clear allocates fresh objects here, so references previously returned by Cert or
            // CryptArray no longer point at this record's data.
            _cert = new Certificate("", 0);
            _cryptArray = new byte[ConstCryptSize];
        }

        public static CertificateRemote Load(string filename)
        {
            CertificateRemote loadCfg = (CertificateRemote)Serializer.Load(typeof(CertificateRemote), filename);
            return loadCfg;
        }

        public bool Save(string filename)
        {
            return Serializer.Save(this, filename);
        }

        /// <summary>
        /// Copies into the already allocated _cert and _cryptArray rather than sharing the source's
        /// objects. src's crypt array must not be longer than this one, or Array.Copy throws.
        /// </summary>
        public void CopyFrom(CertificateRemote src)
        {
            _certRemoteKey = src._certRemoteKey;
            _certSize = src._certSize;
            _cryptDataLength = src._cryptDataLength;
            _timeZone = src._timeZone;
            _devType = src._devType;
            _devSerial = src._devSerial;
            _res1 = src._res1;
            _res2 = src._res2;

            _cert.CopyFrom(src._cert);
            Array.Copy(src._cryptArray, 0, _cryptArray, 0, src._cryptArray.Length);
        }

        /// <summary>
        /// Overloads rather than overrides object.Equals. Every field is checked, and a single
        /// mismatch makes it false. The crypt arrays are compared over this instance's array
        /// length, so cmp's array must be at least that long.
        /// </summary>
        public bool Equals(CertificateRemote cmp)
        {
            int nFailsCount = 0;

            if (_certRemoteKey != cmp._certRemoteKey)
                nFailsCount++;
            if (_certSize != cmp._certSize)
                nFailsCount++;
            if (_cryptDataLength != cmp._cryptDataLength)
                nFailsCount++;
            if (_timeZone != cmp._timeZone)
                nFailsCount++;
            if (_devType != cmp._devType)
                nFailsCount++;
            if (_devSerial != cmp._devSerial)
                nFailsCount++;
            if (_res1 != cmp._res1)
                nFailsCount++;
            if (_res2 != cmp._res2)
                nFailsCount++;

            if (!_cert.Equals(cmp._cert))
                nFailsCount++;

            if (!Common.CompareArrays(_cryptArray, 0, cmp._cryptArray, 0, _cryptArray.Length))
                nFailsCount++;

            return nFailsCount == 0;
        }

        /// <summary>
        /// Конвертация структуры в байтовый массив
        /// </summary>
        /// <param name="buffer">буфер</param>
        /// <param name="offset">смещение</param>
        /// <returns></returns>
        public int ToBuffer(byte[] buffer, int offset)
        {
            // dstOffset is relative to offset. Each helper receives it by ref and must advance it
            // so the next field lands right after the previous one.
            int dstOffset = 0;

            try
            {
                Common.UInt32ToBuffer(_certRemoteKey, buffer, offset + dstOffset, ref dstOffset);
                Common.Int32ToBuffer(_certSize, buffer, offset + dstOffset, ref dstOffset);
                Common.Int32ToBuffer(_cryptDataLength, buffer, offset + dstOffset, ref dstOffset);
                Common.Int32ToBuffer(_timeZone, buffer, offset + dstOffset, ref dstOffset);
                Common.UInt32ToBuffer(_devType, buffer, offset + dstOffset, ref dstOffset);
                Common.UInt32ToBuffer(_devSerial, buffer, offset + dstOffset, ref dstOffset);
                Common.UInt32ToBuffer(_res1, buffer, offset + dstOffset, ref dstOffset);
                Common.UInt32ToBuffer(_res2, buffer, offset + dstOffset, ref dstOffset);

                // certOffset is the number of bytes the certificate wrote. The mask is then
                // applied in place over exactly that span of the output buffer.
                int certOffset = _cert.ToBuffer(buffer, offset + dstOffset);
                Certificate.MaskType2(buffer, offset + dstOffset, certOffset);
                dstOffset += certOffset;

                // The full array is written whatever _cryptDataLength says, so the block always
                // takes ConstCryptSize bytes when the array is the default size.
                Array.Copy(_cryptArray, 0, buffer, offset + dstOffset, _cryptArray.Length);
                dstOffset += _cryptArray.Length;
            }
            catch (Exception)
            {
            }

            // Exceptions are swallowed, so a short buffer yields a smaller count instead of an
            // error; callers can compare the result with Size.
            return dstOffset;
        }

        /// <summary>
        /// Загрузка конфигурации
        /// </summary>
        /// <param name="buffer">буфер</param>
        /// <param name="offset">смещение</param>
        /// <returns></returns>
        public int FromBuffer(byte[] buffer, int offset)
        {
            int srcOffset = 0;

            try
            {
                // The certificate bytes are copied into their own buffer so unmasking does not
                // alter the caller's buffer.
                byte[] certBuffer = new byte[Certificate.Size];
                _certRemoteKey = BitConverter.ToUInt32(buffer, offset + srcOffset);
                // Marshal.SizeOf of an int or uint is 4, so each header field advances the
                // position by 4 bytes.
                srcOffset += Marshal.SizeOf(_certRemoteKey);
                _certSize = BitConverter.ToInt32(buffer, offset + srcOffset);
                srcOffset += Marshal.SizeOf(_certSize);
                _cryptDataLength = BitConverter.ToInt32(buffer, offset + srcOffset);
                srcOffset += Marshal.SizeOf(_cryptDataLength);
                _timeZone = BitConverter.ToInt32(buffer, offset + srcOffset);
                srcOffset += Marshal.SizeOf(_timeZone);
                _devType = BitConverter.ToUInt32(buffer, offset + srcOffset);
                srcOffset += Marshal.SizeOf(_devType);
                _devSerial = BitConverter.ToUInt32(buffer, offset + srcOffset);
                srcOffset += Marshal.SizeOf(_devSerial);
                _res1 = BitConverter.ToUInt32(buffer, offset + srcOffset);
                srcOffset += Marshal.SizeOf(_res1);
                _res2 = BitConverter.ToUInt32(buffer, offset + srcOffset);
                srcOffset += Marshal.SizeOf(_res2);

                Array.Copy(buffer, offset + srcOffset, certBuffer, 0, certBuffer.Length);
                Certificate.MaskType2(certBuffer, 0, certBuffer.Length);
                _cert.FromBuffer(certBuffer, 0);
                srcOffset += certBuffer.Length;

                // Clearing first means that when the stored length is below 32, the tail of the
                // block reads as zeros. A length above the array size throws inside Array.Copy,
                // and the exception is swallowed.
                Array.Clear(_cryptArray, 0, _cryptArray.Length);
                Array.Copy(buffer, offset + srcOffset, _cryptArray, 0, _cryptDataLength);
                // Advances by the full array length rather than _cryptDataLength, matching the
                // fixed-size block that ToBuffer writes.
                srcOffset += _cryptArray.Length;
            }
            catch (Exception)
            {
            }

            return srcOffset;
        }

        /// <summary>
        /// Produces Size random bytes, four at a time from random Int32 values. It writes them to a
        /// fixed local file as hex text, 16 values per line, for pasting into a byte table. If Size
        /// is not a multiple of 4, the last bytes stay zero.
        /// </summary>
        void GenerateMask()
        {
            int i;
            int nSize = 0;
            string sStr = "";
            Random rnd = new Random();

            byte[] mask = new byte[CertificateRemote.Size];

            for (i = 0; i < CertificateRemote.Size / 4; i++)
            {
                int temp;
                temp = rnd.Next(Int32.MinValue, Int32.MaxValue);
                Common.Int32ToBuffer(temp, mask, nSize, ref nSize);
            }


            for (i = 0; i < CertificateRemote.Size; i++)
            {
                sStr += string.Format("0x{0}, ", mask[i].ToString("X2"));
                if ((i + 1) % 16 == 0)
                    sStr += "\r\n";
            }

            File.WriteAllText("D:\\txt2.txt", sStr);

        }

        /// <summary>
        /// XORs each byte with the matching Mask byte, so applying it twice restores the input.
        /// Only the first min(Mask.Length, length) bytes are touched.
        /// </summary>
        internal static void MaskType(byte[] buffer, int offset, int length)
        {
            for (int i = 0; i < Math.Min(CertificateRemote.Mask.Length, length); i++)
                buffer[offset + i] = (byte)(buffer[offset + i] ^ CertificateRemote.Mask[i]);
        }

        /// <summary>
        /// Public, static and shared by every instance, so MaskType covers at most 256 bytes of any
        /// buffer.
        /// </summary>
        public static byte[] Mask = new byte[256];
    }
}
