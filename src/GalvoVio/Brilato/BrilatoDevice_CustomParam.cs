using System;

namespace GalvoVio.Brilato
{
    /// <summary>
    /// A user register from Settings\Dev\ParametersDev.txt, read by BrilatoDevice_CustomParamsProvider.Load.
    /// Size is in registers; Type and Access stay Size until the line sets them.
    /// </summary>
    public class BrilatoDevice_CustomParam
    {
        public enum fValueType { UShort, SShort, ULong, SLong, Float, Double, Size }

        public enum tAccess { ReadOnly, ReadWrite, Size }

        public string Name = "";
        public ushort Addr;
        public fValueType Type = fValueType.Size;
        public int Size;
        public tAccess Access = tAccess.Size;
        public bool Log;
        public ushort AccessLevel;
        public bool Update;
        public ushort Tab;
        public bool Ignore;
        public int Number;
    }
}
