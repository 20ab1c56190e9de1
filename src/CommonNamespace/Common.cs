/*
 * Static helpers for code that moves binary data to and from Win32 and native structures: reading
 * the system tick counter, reversing byte order in place, marshalling structures to and from byte
 * arrays, writing numbers into buffers while adding to a running length, and converting
 * fixed-width zero-terminated code page 1251 strings. The rest formats buffers and uint lists as
 * text, parses such text back, and steps indexes around a range. The methods share no state and
 * each works only on its arguments. Most catch their own exceptions and report failure through the
 * return value (null, 0, false, "unknown" or an empty string), so callers must check results
 * rather than rely on exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;


namespace CommonNamespace
{


    class Common
    {
        [DllImport("MSVCRT.DLL", SetLastError = true)]
        static extern uint time(uint dest);
        public const int IDLE = 1;
        /// <summary>
        /// All 32 bits set, the same value as uint.MaxValue.
        /// </summary>
        public static uint EMPTY_UINT = 0xFFFFFFFF;



        [DllImport("kernel32.dll")]
        static extern UInt32 GetTickCount();

        /// <summary>
        /// GetTickCount returns milliseconds since the system started as a 32-bit value, so the
        /// result wraps back to zero after about 49.7 days of uptime.
        /// </summary>
        public static UInt32 GetMillisecondsSinceSysRestart()
        {
            return GetTickCount();
        }

        /// <summary>
        /// Swaps bytes pairwise from both ends of the range toward the middle, so with odd lengths
        /// the middle byte stays put; for offset 2 and length 4 it swaps [2] with [5] and [3] with
        /// [4]. It can switch the byte order of values written by the BitConverter helpers below.
        /// </summary>
        static public void ReverseBytes(byte[] buffer, int offset, int length)
        {
            for (int i = 0; i < length / 2; i++)
            {
            	byte b = buffer[offset + length - i - 1];
            	buffer[offset + length - i - 1] = buffer[offset + i];
            	buffer[offset + i] = b;
			}
		}

        /// <summary>
        /// Reads an embedded manifest resource of the executing assembly as text, so the name must
        /// be the full manifest resource name; an empty string comes back when the resource is
        /// absent or reading fails.
        /// </summary>
        static public string GetStringResource(string resource, ILogger logger)
        {
            string str = "";
            try
            {
                using (System.IO.Stream fstream1 = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
                {
                    // GetManifestResourceStream gives null for an unknown name, in which case
                    // nothing is read and the result stays empty.
                    if (fstream1 != null)
                    {
                        using (System.IO.StreamReader r = new System.IO.StreamReader(fstream1))
                        {
                            str = r.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is swallowed either way; it is only reported when a logger is
                // supplied.
                if (logger != null)
                {
                    logger.OnException(ILoggerDescription.ExceptionSource.CommonFunctions, System.Reflection.MethodBase.GetCurrentMethod().ToString() + " : " + exc.Message);
                }
            }
            return str;
        }

		/// <summary>
        /// Gets next index in arrays repetition.
		/// </summary>
        static public int GetNextIdx(int Idx, int min, int max)
        {
            // Steps forward with wraparound, treating max as the last valid index: with min 0 and
            // max 3, index 1 gives 2 and index 3 gives 0. Any index above max also goes to min.
            if(Idx >= max)
                Idx = min;
            else
                Idx++;
            return Idx;
        }

		/// <summary>
        /// Gets previous index in arrays repetition.
		/// </summary>
        static public int GetPrevIdx(int Idx, int min, int max)
        {
            // Steps backward with wraparound: with min 0 and max 3, index 0 gives 3 and index 2
            // gives 1. Any index below min also goes to max.
            if (Idx <= min)
                Idx = max;
            else
                Idx--;
            return Idx;
        }



        /// <summary>
        /// Copies exactly Marshal.SizeOf(type) bytes starting at offset into unmanaged memory and
        /// builds the structure from them; outlength receives that size so the caller can advance
        /// past the consumed bytes. On any failure, including too few bytes after offset, it
        /// returns null with outlength 0.
        /// </summary>
        static public Object ByteArrayToStructure(byte[] buffer, int offset, System.Type type, ref int outlength)
        {
            int size;
            IntPtr pread = IntPtr.Zero;
            Object theObject = null;
            outlength = 0;
            try
            {
                size = Marshal.SizeOf(type);
                pread = Marshal.AllocHGlobal(size);
                Marshal.Copy(buffer, offset, pread, size);
                theObject = Marshal.PtrToStructure(pread, type);
                Marshal.FreeHGlobal(pread);
                outlength = size;
            }
            catch (Exception e)
            {
            }
            return theObject;
        }

        /// <summary>
        /// Inverse of ByteArrayToStructure: the structure is marshalled into fresh unmanaged
        /// memory, then copied into buffer at offset. outlength is the byte count written, or 0 if
        /// anything throws, so the buffer must have room for Marshal.SizeOf bytes after offset.
        /// </summary>
        static public void StructureToByteArray(Object structure, byte[] buffer, int offset, ref int outlength)
        {
            int size;
            IntPtr pwrite = IntPtr.Zero;
            outlength = 0;
            try
            {
                size = Marshal.SizeOf(structure.GetType());
                pwrite = Marshal.AllocHGlobal(size);
                // fDeleteOld is false because the freshly allocated block holds no earlier
                // structure whose references would need releasing.
                Marshal.StructureToPtr(structure, pwrite, false);
                Marshal.Copy(pwrite, buffer, offset, size);
                Marshal.FreeHGlobal(pwrite);
                outlength = size;
            }
            catch (Exception e)
            {
            }
        }
        
        /// <summary>
        /// BitConverter writes in the machine's byte order, little-endian on x86. len is added to,
        /// not set, so a caller can keep one running length across several writes; with len 0,
        /// writing a UInt16 then a UInt32 at offsets 0 and 2 leaves len at 6. The Int16, UInt32,
        /// Int32, float and double variants below work the same way.
        /// </summary>
        static public void UInt16ToBuffer(UInt16 val, byte[] buffer, int offset, ref int len)
                {
                    byte[] tempBuff = BitConverter.GetBytes(val);
                    Array.Copy(tempBuff, 0, buffer, offset, tempBuff.Length);
                    len += tempBuff.Length;
                }

        static public void Int16ToBuffer(Int16 val, byte[] buffer, int offset, ref int len)
        {
            byte[] tempBuff = BitConverter.GetBytes(val);
            Array.Copy(tempBuff, 0, buffer, offset, tempBuff.Length);
            len += tempBuff.Length;
        }

        static public void UInt32ToBuffer(UInt32 val, byte[] buffer, int offset, ref int len)
        {
            byte[] tempBuff = BitConverter.GetBytes(val);
            Array.Copy(tempBuff, 0, buffer, offset, tempBuff.Length);
            len += tempBuff.Length;
        }

        static public void Int32ToBuffer(Int32 val, byte[] buffer, int offset, ref int len)
        {
            byte[] tempBuff = BitConverter.GetBytes(val);
            Array.Copy(tempBuff, 0, buffer, offset, tempBuff.Length);
            len += tempBuff.Length;
        }

        static public void FloatToBuffer(float val, byte[] buffer, int offset, ref int len)
        {
            byte[] tempBuff = BitConverter.GetBytes(val);
            Array.Copy(tempBuff, 0, buffer, offset, tempBuff.Length);
            len += tempBuff.Length;
        }
 
        static public void DoubleToBuffer(double val, byte[] buffer, int offset, ref int len)
        {
            byte[] tempBuff = BitConverter.GetBytes(val);
            Array.Copy(tempBuff, 0, buffer, offset, tempBuff.Length);
            len += tempBuff.Length;
        }
		
		/// <summary>
        /// Finds nearest twocomplement value (by modulo 2) greater or equal to current.
		/// </summary>
		/// <param name="x">current size (don't must be greater than 2^30)</param>
        /// <returns>twocomplement size (modulo 2)</returns>
        static public int TwoComplement(int x){
            // Rounds up to the next even number: 5 gives 6 and 4 stays 4. For negatives x % 2 is
            // -1, so -3 gives -4.
            return (x + (x % 2));
		}
		
		/// <summary>
		/// Length 0 yields true without touching either array; any index past the end of either
		/// array is caught and reported as false.
		/// </summary>
		static public bool IsArrayEquals(byte[] a1, int offset1, byte[] a2, int offset2, int length)
		{
			try{
				for(int i = 0; i < length; i++)
					if(a1[offset1 + i] != a2[offset2 + i])
						return false;
			}catch(Exception e)
			{
				return false;
			}
			return true;
		}

        /// <summary>
        /// Only elements whose exact runtime type is float or double are checked; other numeric
        /// types and nulls are left untouched, and NaN is replaced in place by -1000000.
        /// </summary>
        public static void ReplaceNanInObjectArray(object[] array)
        {
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i] != null)
                    {
                        if (array[i].GetType() == typeof(float))
                        {
                            if (float.IsNaN((float)array[i]))
                                array[i] = -1000000.0f;
                        }
                        else if (array[i].GetType() == typeof(double))
                        {
                            if (double.IsNaN((double)array[i]))
                                array[i] = -1000000.0f;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Converts an UInt32 array to string with array items separated by string separator.
        /// </summary>
        /// <param name="array">UInt32 array.</param>
        /// <param name="separator">Separator string.</param>
        /// <returns>String that represents UInt32 array.</returns>
        static public string UIntArrayToString(List<UInt32> array, string separator)
        {
            // The separator goes only between items: [1, 2, 3] with "," gives "1,2,3", and an
            // empty list gives an empty string.
            StringBuilder builder = new StringBuilder();
            int i;
            for (i = 0; i < array.Count; i++)
            {
                builder.Append(array[i]);
                if (i < array.Count - 1)
                    builder.Append(separator);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Converts a string to UInt32 array with array items separated by string separator.
        /// </summary>
        /// <param name="str">String that represents UInt32 array with items separated by separator string.</param>
        /// <param name="array">UInt32 array result.</param>
        /// <param name="separator">Separator string.</param>
        static public void StringToUIntArray(string str, List<UInt32> array, string separator)
        {
            int prev_index = 0;
            int index = -1;
            int strlen = str.Length;
            // The list is cleared first, so it holds only values parsed from this string.
            array.Clear();
            try
            {
                while (true)
                {
                    index = str.IndexOf(separator, prev_index);
                    if (index == -1)
                        break;
                    // Empty pieces from adjacent or leading separators are skipped: "1,,2," with
                    // "," gives [1, 2].
                    if (index - prev_index > 0)
                    {
                        array.Add(uint.Parse(str.Substring(prev_index, index - prev_index)));
                    }
                    prev_index = index + separator.Length;
                }
                // Whatever follows the last separator is the final item.
                if(strlen - prev_index > 0)
                    array.Add(uint.Parse(str.Substring(prev_index, strlen - prev_index)));
            }
            catch (Exception e)
            {
                // A piece that uint.Parse rejects stops parsing, and the values added before it
                // remain in the list.
                string msg = e.Message;
            }
        }



        /// <summary>
        /// Gets a hex string representation of buffer with buffer content separated by space symbols.
        /// </summary>
        /// <param name="header">Header to be printed before buffer (can be empty/null).</param>
        /// <param name="buffer">The buffer data to print.</param>
        /// <param name="offset">Position in the buffer where data printing starts.</param>
        /// <param name="count">Number of bytes to print.</param>
        /// <param name="isOut">Not used.</param>
        /// <returns>Hex string buffer representation.</returns>
        static public string ShowHexBuffer(string header, byte[] buffer, int offset, int count, bool isOut)
        {
            int i;
            // Count is padded to three digits and each byte becomes two uppercase hex digits:
            // header "RX" with bytes 0x0A and 0xFF gives "RX 002 bytes: 0A FF".
            string str = string.Format("{0} {1} bytes:", header, count.ToString("D3"));
            for (i = 0; i < count; i++)
            {
                str += string.Format(" {0}", buffer[offset + i].ToString("X2"));
            }
            return str;
        }
        
        static public string GetStringFromByteArray(byte[] srcarray, int index, int maxlength)
        {
            int i;
            int len = 0;
            try
            {
                // The extra byte past maxlength stays zero, so the terminator search always stops
                // and len never exceeds maxlength even when all copied bytes are non-zero.
                byte[] temparray = new byte[maxlength + 1];

                //Clear temp array for gurantee that last byte is zero
                Array.Clear(temparray, 0, temparray.Length);


                //Copy string bytes from source byte array
                Array.Copy(srcarray, index, temparray, 0, maxlength);

                //Search of zero-terminator
                for (i = 0; i < temparray.Length; i++)
                {
                    if (temparray[i] == 0)
                        break;
                    else
                        len++;
                }
                // Only the bytes before the first zero are decoded: bytes 'A', 'B', 0, 'C' with
                // maxlength 4 give "AB". null is returned when fewer than maxlength bytes follow
                // index.
                return System.Text.Encoding.GetEncoding(1251).GetString(temparray, 0, len);
            }
            catch(Exception e)
            {
                return null;
            }
        }


        /// <summary>
        /// Writes at most maxlength - 1 bytes and zeroes the whole field, so the stored string
        /// always ends with a zero byte; "HELLO" with maxlength 4 stores "HEL" plus a zero and
        /// returns 3. The return value excludes the terminator.
        /// </summary>
        static public int PutStringToByteArray(string str, byte[] buffer, int offset, int maxlength)
        {
            int i;
            int len = 0;
            byte[] temparray = System.Text.Encoding.GetEncoding(1251).GetBytes(str);

            try
            {
                //Clear target area for gurantee that last byte is zero
                for(i = 0; i < maxlength; i++)
                    buffer[offset + i] = 0;

                if (temparray != null)
                {
                    // With maxlength 0 this gives -1, Array.Copy throws, and 0 is returned.
                    len = Math.Min(temparray.Length, maxlength - 1);
                    Array.Copy(temparray, 0, buffer, offset, len);
                }
            }
            catch (Exception e)
            {
                // Part of the field may already have been zeroed when this is reached.
                return 0;
            }
            return len;
        }
		
		
		/// <summary>
        /// This function compares two byte arrays one by one, returns false if difference was found
		/// </summary>
        static public bool CompareArrays(byte[] ar1, int offset1, byte[] ar2, int offset2, int length)
        {
            // Same rules as IsArrayEquals: zero length gives true and out-of-range access gives
            // false.
            try
            {
                for(int i = 0; i < length; i++)
                {
                    if(ar1[offset1 + i] != ar2[offset2 + i])
                        return false;
                }
            }
            catch(Exception e)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets current method name inside some object.
        /// </summary>
        /// <param name="o">Object instance (can be null).</param>
        /// <returns>Current method name.</returns>
        static public string GetCurrentMethodName(Object o)
        {
            try
            {
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
                // Frame 0 is this method itself, so frame 1 is the method that called it, and that
                // caller's name is what is returned.
                System.Diagnostics.StackFrame sf = st.GetFrame(1);
                if(o != null)
                    return o.GetType().ToString() + "." + sf.GetMethod().Name;
                return sf.GetMethod().Name;
            }
            catch(Exception e)
            {
                return "unknown";
            }
        }

        }
}
