/*
 * Holds a record of identifying numbers, an organization, a validity window, an endpoint and a
 * creation time, and converts it to and from a fixed 192-byte layout. The constructor stores a
 * default endpoint and then calls Clear, which calls MakeUniqueFields, so every new instance
 * starts with fresh numbers, a one-day window and the constructor's address and port. ToBuffer and
 * FromBuffer write and read the same field order, and each returns how many bytes it got through.
 * MaskType1 and MaskType2 XOR a region of a buffer against the static Mask1 or Mask2 arrays, and
 * Load and Save pass the object to Serializer.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace CommonNamespace
{
    public class Certificate
    {
        /// <summary>
        /// MakeUniqueFields writes this value into _certKey, so every freshly made or cleared
        /// instance carries it as its first four serialized bytes.
        /// </summary>
        public const uint ConstCertKey = 0x17A7DE12;

        /// <summary>
        /// Fixed byte widths of the organization and address slots in the serialized layout;
        /// strings are written into and read from exactly this many bytes.
        /// </summary>
        public const int ConstOrgaLen = 64;
        public const int ConstIPAdLen = 32;

        #region object params
        uint _certKey;
        uint _certNumber1;
        uint _certNumber2;
        uint _certNumber3;
        string _organization = "";
        DateTime _dateFrom;
        DateTime _dateTo;
        string _ipaddr;
        ushort _ipport;
        DateTime _dateCreate;
        /// <summary>
        /// Total of the layout: 16 bytes of numbers, 64 of organization, 12 of two dates, 32 of
        /// address, 2 of port, 6 of creation date and 60 of random padding, giving 192.
        /// </summary>
        public static int Size
        {
            get
            {
                return 192;
            }
        }
        public UInt32 CertKey
        {
            get { return _certKey; }
            set { _certKey = value; }
        }
        public UInt32 CertNumber1
        {
            get { return _certNumber1; }
            set { _certNumber1 = value; }
        }
        public UInt32 CertNumber2
        {
            get { return _certNumber2; }
            set { _certNumber2 = value; }
        }
        public UInt32 CertNumber3
        {
            get { return _certNumber3; }
            set { _certNumber3 = value; }
        }
        public string Organization
        {
            get { return _organization; }
            set { _organization = value; }
        }
        public DateTime DateFrom
        {
            get { return _dateFrom; }
            set { _dateFrom = value; }
        }
        public DateTime DateTo
        {
            get { return _dateTo; }
            set { _dateTo = value; }
        }
        public string IpAddr
        {
            get { return _ipaddr; }
            set { _ipaddr = value; }
        }
        public ushort IpPort
        {
            get { return _ipport; }
            set { _ipport = value; }
        }
        public DateTime DateCreate
        {
            get { return _dateCreate; }
            set { _dateCreate = value; }
        }
        #endregion

        #region private params
        string _ipaddrinit;
        ushort _ipportinit;
        #endregion

        /// <summary>
        /// The initial address and port are stored before Clear runs because Clear copies them into
        /// _ipaddr and _ipport.
        /// </summary>
        public Certificate(string ipaddr, ushort port)
        {
	        _ipaddrinit = ipaddr;
	        _ipportinit = port;
	        Clear();
        }

        public void MakeUniqueFields()
        {
	        _certKey = ConstCertKey;
	        // Number1 is the restart-relative millisecond count, Number2 the whole seconds since
	        // 1970-01-01, and Number3 their uint sum, which wraps past uint.MaxValue in an
	        // unchecked context.
	        _certNumber1 = Common.GetMillisecondsSinceSysRestart();
	        _certNumber2 = ((uint)DateTime.UtcNow.Subtract
		        (new DateTime(1970, 1, 1)).TotalSeconds);
	        _certNumber3 = _certNumber1 + _certNumber2;
	        _dateCreate = System.DateTime.Now;
        }

        public void Clear()
        {
	        MakeUniqueFields();
	        // For example, a counter of 123456 ms gives "ORG #0001E240", since X8 pads the hex to
	        // eight digits.
	        _organization = String.Format("ORG #{0}", 
		        Common.GetMillisecondsSinceSysRestart().ToString("X8"));
	        _dateFrom = DateTime.Today;
	        // The window runs from today's midnight to tomorrow's midnight, exactly one day.
	        _dateTo = DateTime.Today + (new TimeSpan(1,0,0,0));
	        _ipaddr = _ipaddrinit;
	        _ipport = _ipportinit;
        }

        public static Certificate Load(string filename)
        {
            // The cast throws InvalidCastException if Serializer returns another type, and yields
            // null if it returns null.
            Certificate cert = (Certificate)Serializer.Load(typeof(Certificate), filename);
            return cert;
        }

        public bool Save(string filename)
        {
	        return Serializer.Save(this, filename);
        }

        /// <summary>
        /// Copies the ten serialized fields only; the constructor's address and port stay as they
        /// were, so Clear on the copy restores this instance's own defaults.
        /// </summary>
        public void CopyFrom(Certificate src)
        {
	        _certKey = src._certKey;
	        _certNumber1 = src._certNumber1;
	        _certNumber2 = src._certNumber2;
	        _certNumber3 = src._certNumber3;
	        _organization = src._organization;
	        _dateFrom = src._dateFrom;
	        _dateTo = src._dateTo;
	        _ipaddr = src._ipaddr;
	        _ipport = src._ipport;
	        _dateCreate = src._dateCreate;
        }

        /// <summary>
        /// Counts mismatching fields and succeeds only on zero. Dates are compared field by field
        /// down to the second, ignoring milliseconds and DateTimeKind, which matches the precision
        /// kept by ToBuffer so a round-tripped instance compares equal. cmp, _organization and
        /// _ipaddr must be non-null.
        /// </summary>
        public bool Equals(Certificate cmp)
        {
	        int eq = 0;

	        if (_certKey != cmp._certKey)
		        eq++;
	        if (_certNumber1 != cmp._certNumber1)
		        eq++;
	        if (_certNumber2 != cmp._certNumber2)
		        eq++;
	        if (_certNumber3 != cmp._certNumber3)
		        eq++;
	        if (!_organization.Equals(cmp._organization))
		        eq++;

	        if (_dateFrom.Year != cmp._dateFrom.Year)
		        eq++;
	        if (_dateFrom.Month != cmp._dateFrom.Month)
		        eq++;
	        if (_dateFrom.Day != cmp._dateFrom.Day)
		        eq++;
	        if (_dateFrom.Hour != cmp._dateFrom.Hour)
		        eq++;
	        if (_dateFrom.Minute != cmp._dateFrom.Minute)
		        eq++;
	        if (_dateFrom.Second != cmp._dateFrom.Second)
		        eq++;

	        if (_dateTo.Year != cmp._dateTo.Year)
		        eq++;
	        if (_dateTo.Month != cmp._dateTo.Month)
		        eq++;
	        if (_dateTo.Day != cmp._dateTo.Day)
		        eq++;
	        if (_dateTo.Hour != cmp._dateTo.Hour)
		        eq++;
	        if (_dateTo.Minute != cmp._dateTo.Minute)
		        eq++;
	        if (_dateTo.Second != cmp._dateTo.Second)
		        eq++;

	        if (!_ipaddr.Equals(cmp._ipaddr))
		        eq++;
	        if (_ipport != cmp._ipport)
		        eq++;

	        if (_dateCreate.Year != cmp._dateCreate.Year)
		        eq++;
	        if (_dateCreate.Month != cmp._dateCreate.Month)
		        eq++;
	        if (_dateCreate.Day != cmp._dateCreate.Day)
		        eq++;
	        if (_dateCreate.Hour != cmp._dateCreate.Hour)
		        eq++;
	        if (_dateCreate.Minute != cmp._dateCreate.Minute)
		        eq++;
	        if (_dateCreate.Second != cmp._dateCreate.Second)
		        eq++;

	        return (eq == 0);
        }

        // placeholder mask values (192 bytes each)
        public static byte[] Mask1 = new byte[192];

        public static byte[] Mask2 = new byte[192];

        /// <summary>
        /// XORs the bytes from offset onward with the mask, at most min(mask length, length) of
        /// them; with length 200 only the first 192 bytes change. Applying the same mask twice
        /// restores the original bytes.
        /// </summary>
        internal static void MaskType1(byte[] buffer, int offset, int length)
        {
           for (int i = 0; i < Math.Min(Mask1.Length, length); i++)
                buffer[offset+i] = (byte)(buffer[offset + i] ^ Mask1[i]);
                
        }

         internal static void MaskType2(byte[] buffer, int offset, int length)
        {
           for (int i = 0; i < Math.Min(Mask2.Length, length); i++)
               buffer[offset+i] = (byte)(buffer[offset + i] ^ Mask2[i]);
        }

        /// <summary>
        /// Writes the layout described at Size starting at offset. Any exception, such as a buffer
        /// too short, is swallowed and the byte count reached so far is returned, so a result below
        /// Size signals an incomplete write.
        /// </summary>
        public int ToBuffer(byte[] buffer, int offset)
        {
	        int i; 
	        int pos = 0;

	        var rndgen = new Random();
	        try
	        {
		        Common.UInt32ToBuffer(_certKey, buffer, offset+pos, ref pos);
		        Common.UInt32ToBuffer(_certNumber1, buffer, offset+pos, ref pos);
		        Common.UInt32ToBuffer(_certNumber2, buffer, offset+pos, ref pos);
		        Common.UInt32ToBuffer(_certNumber3, buffer, offset+pos, ref pos);

		        Common.PutStringToByteArray(_organization, buffer, offset+pos, ConstOrgaLen);
		        pos += ConstOrgaLen;

		        // Years are stored as an offset from 2000 in one byte, so only years 2000 to 2255
		        // survive the round trip; 2025 is stored as 25.
		        buffer[offset + pos] = (byte)(_dateFrom.Year-2000); pos++;
		        buffer[offset + pos] = (byte)(_dateFrom.Month);     pos++;
		        buffer[offset + pos] = (byte)(_dateFrom.Day);       pos++;
		        buffer[offset + pos] = (byte)(_dateFrom.Hour);      pos++;
		        buffer[offset + pos] = (byte)(_dateFrom.Minute);    pos++;
		        buffer[offset + pos] = (byte)(_dateFrom.Second);    pos++;

		        buffer[offset + pos] = (byte)(_dateTo.Year-2000);   pos++;
		        buffer[offset + pos] = (byte)(_dateTo.Month);       pos++;
		        buffer[offset + pos] = (byte)(_dateTo.Day);         pos++;
		        buffer[offset + pos] = (byte)(_dateTo.Hour);        pos++;
		        buffer[offset + pos] = (byte)(_dateTo.Minute);      pos++;
		        buffer[offset + pos] = (byte)(_dateTo.Second);      pos++;

		        Common.PutStringToByteArray(_ipaddr,buffer,offset+pos,ConstIPAdLen);
		        pos += ConstIPAdLen;
		        Common.UInt16ToBuffer(_ipport,buffer,offset+pos,ref pos);

		        buffer[offset + pos] = (byte)(_dateCreate.Year-2000);pos++;
		        buffer[offset + pos] = (byte)(_dateCreate.Month);    pos++;
		        buffer[offset + pos] = (byte)(_dateCreate.Day);      pos++;
		        buffer[offset + pos] = (byte)(_dateCreate.Hour);     pos++;
		        buffer[offset + pos] = (byte)(_dateCreate.Minute);   pos++;
		        buffer[offset + pos] = (byte)(_dateCreate.Second);   pos++;

		        // Fills the last 60 bytes with 30 random values from 0 to 65534, padding the
		        // record to Size; FromBuffer reads and discards them.
		        for (i = 0; i < 30; i++)
			        Common.UInt16ToBuffer((ushort)rndgen.Next(0,0xFFFF),buffer,offset+pos,ref pos);

	        } catch (Exception ) { };

	        return pos;
        }

        /// <summary>
        /// Reads the ToBuffer layout from offset and returns the bytes consumed. Exceptions, such
        /// as a short buffer, are swallowed, leaving fields read so far updated and the rest
        /// unchanged.
        /// </summary>
        public int FromBuffer(byte[] buffer, int offset)
        {
	        int i; 
	        int pos = 0;
	        ushort u16v = 0;
	        byte[] v6b = new byte[6];

	        try
	        {
		        _certKey = BitConverter.ToUInt32(buffer, offset + pos); 
		        pos += Marshal.SizeOf(_certKey);
		        _certNumber1 = BitConverter.ToUInt32(buffer, offset + pos); 
		        pos += Marshal.SizeOf(_certNumber1);
		        _certNumber2 = BitConverter.ToUInt32(buffer, offset + pos); 
		        pos += Marshal.SizeOf(_certNumber2);
		        _certNumber3 = BitConverter.ToUInt32(buffer, offset + pos); 
		        pos += Marshal.SizeOf(_certNumber3);

		        _organization = Common.GetStringFromByteArray(buffer, offset + pos, ConstOrgaLen);
		        // A null string from the reader is turned into an empty one so Equals and later
		        // string use see a non-null value.
		        if (_organization == null) _organization = "";
		        pos += ConstOrgaLen;

		        i = 0;
		        while (i < v6b.Length)
		        {
			        v6b[i] = buffer[offset+pos];
			        pos++; i++;
		        }
		        try
		        {
			        // A byte combination that is not a valid date, such as month 0 or day 31 in
			        // April, makes the constructor throw, and the date falls back to
			        // DateTime.MinValue.
			        _dateFrom = new DateTime(v6b[0]+2000, v6b[1], v6b[2], v6b[3], v6b[4], v6b[5]);
		        }
		        catch (Exception)
		        {
			        _dateFrom = new DateTime(0L); 
		        };

		        i = 0;
		        while (i < v6b.Length)
		        {
			        v6b[i] = buffer[offset+pos];
			        pos++; i++;
		        }
		        try
		        {
			        _dateTo = new DateTime(v6b[0]+2000, v6b[1], v6b[2], v6b[3], v6b[4], v6b[5]);
		        }
		        catch (Exception )
		        {
			        _dateTo = new DateTime(0L); 
		        }

		        _ipaddr = Common.GetStringFromByteArray(buffer, offset + pos, ConstIPAdLen);
		        if (_ipaddr == null) _ipaddr = "";
		        pos += ConstIPAdLen;
		        _ipport = BitConverter.ToUInt16(buffer, offset + pos);
		        pos += Marshal.SizeOf(_ipport);

		        i = 0;
		        while (i < v6b.Length)
		        {
			        v6b[i] = buffer[offset+pos];
			        pos++; i++;
		        }
		        try
		        {
			        _dateCreate = new DateTime(v6b[0]+2000, v6b[1], v6b[2], v6b[3], v6b[4], v6b[5]);
		        }
		        catch (Exception )
		        {
			        _dateCreate = new DateTime(0L); 
		        }

		        // Only advances pos over the 60 padding bytes so the returned count matches Size.
		        for (i = 0; i < 30; i++)
		        {
                   u16v = BitConverter.ToUInt16(buffer, offset + pos);
			        pos += Marshal.SizeOf(u16v);
		        }

	        }
	        catch (Exception) { }


	        return pos;
        }

        /// <summary>
        /// Produces 192 random bytes from 48 Int32 values and writes them as hex text, for example
        /// "0x3F, ", with a line break after every 16 bytes, giving 12 lines. Random.Next excludes
        /// Int32.MaxValue as an upper bound.
        /// </summary>
        private void GenerateMask()
        {
	        int i, u32r;

	        int pos = 0;
	        string txt = "";

	        var rndgen = new Random();
	        var data = new byte[192];

	        for (i = 0; i < 192/4; i++)
	        {
		        u32r = rndgen.Next(Int32.MinValue, Int32.MaxValue);
		        Common.Int32ToBuffer(u32r,data,pos,ref pos);
	        }


	        for (i = 0; i < 192; i++)
            {
		        txt += String.Format("0x{0}, ", data[i].ToString("X2"));
		        
		        if ((i+1) % 16 == 0)
			        txt += "\r\n";
                
	        }

	        // The file is overwritten on each call.
	        File.WriteAllText(@"D:\txt.txt", txt);
        }

    }
}
