/*
 * Holds one preset of default device parameters. Most values are paired with an int field whose
 * name is the same value name prefixed with "Set". U1, Q1, U2, Q2 and Divider have no such
 * partner. The constructor calls Clear, so a new instance starts with zero numbers and empty
 * strings, and Clear can reset an instance for reuse.
 */
using GalvoVio.Brilato;

namespace GalvoVio.Presets
{
    class DefaultParams
    {
        public int No;
        public int DevType;
        public string StrDevType;
        public float Du;
        public int SetDu;
        public float MaxFlow;
        public int SetMaxFlow;
        public string StrClass;
        public float KWeight;
        public int SetKWeight;
        public float Zone;
        public int SetZone;
        public int Nakachka;
        public int SetNakachka;
        public int F1;
        public int SetF1;
        public int F2;
        public int SetF2;
        public float U1;
        public float Q1;
        public float U2;
        public float Q2;
        public int ResetCalibr;
        public float Zero;
        public int SetZero;
        public int Properties;
        public int SetProperties;
        public float BatCapacity;
        public int SetBatCapacity;
        public float Divider;
        public int ResetClass;
        public int SetRTC;
        public int SetSerial;
        public int Method;
        public int SetMeasPeriodBat;
        public int MeasPeriodBat;
        public int SetIntegrateFiltered;
        public int IntegrateFiltered;
        public DefaultParams()
        {
            Clear();
        }
        /// <summary>
        /// Resets every field. Strings become empty rather than null, so callers can use them
        /// without null checks.
        /// </summary>
        public void Clear()
        {
            No=0;
            DevType=0;
            StrDevType = "";
            Du=0.0f;
            SetDu=0;
            MaxFlow=0.0f;
            SetMaxFlow=0;
            StrClass = "";
            // The int literal 0 converts implicitly to the float 0.0.
            KWeight = 0;
            SetKWeight=0;
            Zone=0.0f;
            SetZone=0;
            Nakachka=0;
            SetNakachka=0;
            F1=0;
            SetF1 = 0;
            F2=0;
            SetF2=0;
            U1 = 0.0f;
            Q1 = 0.0f;
            U2 = 0.0f;
            Q2 = 0.0f;
            ResetCalibr = 0;
            Zero = 0.0f;
            SetZero = 0;
            Properties = 0;
            SetProperties = 0;
            BatCapacity = 0.0f;
            SetBatCapacity = 0;
            Divider = 0.0f;
            ResetClass = 0;
            SetRTC = 0;
            SetSerial = 0;
            Method = 0;
            SetMeasPeriodBat = 0;
            MeasPeriodBat = 0;
            SetIntegrateFiltered = 0;
            IntegrateFiltered = 0;
        }
    }
}
