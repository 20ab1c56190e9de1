/*
 * Holds one lazily built table that describes each device parameter by address, value type, byte
 * length, access flags and string-resource key, and answers lookups into it. The nested Param type
 * carries one descriptor. Its constructors chain down to the four-argument form, which fills
 * defaults that the longer forms then overwrite. Get() creates the single instance on first call.
 * Its private constructor fills the table in a fixed order and calls BrilatoDevice_Lists.Get() for
 * entries whose values come from a ListDescriptor. Callers then read entries by index, by public
 * type or by address; several addresses carry more than one descriptor, so address lookups return
 * the first one added unless the caller passes the descriptors already handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using CommonNamespace;

namespace GalvoVio.Brilato
    {
    /// <summary>
    /// The constructor is private, so instances come only from Get(), and every caller shares the
    /// same table.
    /// </summary>
    public class BrilatoDevice_ParamsDescr
        {
        #region Params description

        /// <summary>
        /// Describes one parameter: where it sits (Addr), how its bytes are read (ValueType,
        /// Length), which access flags it carries (Access), which meaning it has (PublicType) and
        /// how it is shown (StrName, List, DateTimeType).
        /// </summary>
        public class Param
            {
            /// <summary>
            /// Says how the bytes of a value are read, together with Length. The table sets Length
            /// from Marshal.SizeOf for numbers (USHORT and SSHORT 2, ULONG 4, FLOAT 4, DOUBLE 8)
            /// and to an explicit byte count for CHARARRAY.
            /// </summary>
            public enum tValueType
                {
                USHORT,
                SSHORT,
                ULONG,
                SLONG,
                FLOAT,
                DOUBLE,
                CHARARRAY
                }

            /// <summary>
            /// Byte sizes of the authorization block: a 16-byte array plus a 4-byte part.
            /// </summary>
            public const int AUTORIZATION_ARRAY_SIZE = 16;
            public const int AUTORIZATION_TIME_SIZE = 4;
            /// <summary>
            /// Sums to 16 + 4 = 20. The AuthorizationArray entry at address 201 writes the same sum
            /// out for its Length.
            /// </summary>
            public const int AUTORIZATION_STRUCT_SIZE = AUTORIZATION_TIME_SIZE + AUTORIZATION_ARRAY_SIZE;

            /// <summary>
            /// Names a parameter by meaning rather than by address; several pairs of members share
            /// one address in the table. Members are numbered from 0 in declaration order, so
            /// inserting one before Size shifts the numeric value of every later member, Size
            /// included.
            /// </summary>
            public enum tPublicType
                {
                DeviceType, SoftwareVersion, HardwareVersion, SoftwareCRC, SoftwareVersionInt,
                StatusRegister, ACoef, BCoef, SoftwareVersionNonMetrologic, VersionTextInfo,
                CharsAfterDotA, CharsAfterDotB, CharsAfterDotI, HardwareStatus, NamurMaskedValue,
                Discharge, ErrorCodeOld, IntergalPlus, IntergalMinus, Summator1,
                Summator2, Summator3, NarabotkaTime, AdcCode, NarabotkaTimeError,
                WaterResist, AdcCodeNotFiltered, CoilInductivity, CoilCurrent, CoilResistance,
                CoilTemperature, CoilCurrentDuringCalibr, PowerVoltage, AccessLevel, AuthorizationArray,
                UserPassword, Q1, U1, Q2, U2, Zero, RTCCorrectionLimit,
                RTCCorrectionValue, ComparatorF1, ComparatorF2, NetAddress, MeasuringPeriodBattery,
                MeasuringPeriodExtPower, MagnitSensitivityThreshold, F1Type, F2Type, ImpulseWeight,
                ImpulseWeightTemporary, Test500HzStart, DU, Nakachka, Class,
                MaxFlowFloat, MaxFlowInt, SerialNumber, CutoffThreshold, RTCBcd,
                RTCBin, MagnitZero, FilterConst, FilterConstT3, FilterRateLimit, FilterRateLimitT3,
                ADCImitation, DischargeImitation, NamurImitation, MotherboardId,
                DiagnosticFlags, ExtScreens, DeviceModification, BatteryCapacityInitial,
                BatteryCapacityCurrent, BatteryCapacitySetCmd, NoDischargeThreshold,
                BreakoutThreshold, LeakageThresholdMaxFlow, LeakageThresholdTime,
                BatteryWarningLevel, BatteryAlarmLevel, BatteryWarningLevelProc,
                ShortcircuitThreshold, DirtThreshold, NoWaterThreshold, ZeroValuesMagnit,

                DiagnosticsNamurNonMasked, DiagnosticsNamurMasked, DiagnosticsMaskOff,
                DiagnosticsMaskM, DiagnosticsMaskS, DiagnosticsMaskC, DiagnosticsMaskF,
                DiagnosticsMaskOutputF1, DiagnosticsMaskOutputF2,

                InductorCurrent, InductorAndMeasurementTurnOff, 
                ShortcircuitAdc, IntegrateFiltered, IntegrateFilteredT3, ManufactureNameText, 
                ModelNameText, ArchiveType, PROOption, 
                
                WaterResist1, WaterResist2, 
                Conductivity, CutoffThresholdMS, 
                MassFlow, Velocity, 
                
                FilterDeadTime,
                ImitationStatusRegister,
                SoftwareVersionBoardMeter,
                SoftwareVersionBoardBrain,
                FrequencyTest,
                StoreUserSettings,
                RestoreUserSettings,
                ConductivityWhileCalibr,
                NoWaterThresholdInConductivityUnits,
                ConductivityFilterTau,
                ImpulseFilterExtraOption,
                SetCurrent,
                ImpulseOutMaxFreq,
                TechArchPeriod,
                T3SoftwareResetMeter,
                T3Udiff_Vx6,
                T3Udiff_mV,
                T3FlushADCQueue,
                T3MCUTemperature,
                DampingFilterTaps,
                T3ResetCauseWCH,
                T3SampleAndHoldReloadCnt,
                T3UdiffCompensation,
                T3SoftwareReset,
                T3OutputCurrent,
                T3DischargeImitationBrain,
                T3DischargeFilteredBrain,
                T3DumpingFilterBrain,
                T3DumpingFilterTapsBrain,
                T3DischargeZeroingBrain,
                T3CoefKBrain,
                T3CoefBBrain,
                T3VolatileOptionAtFactory,
                T3ZeroingMeter,
                MaxFlowFloatT3,
                F1TypeT3,
                SetSummator3,
                ComparatorF1T3,
                
                /// <summary>
                /// Last member and not a real parameter. The four-argument Param constructor uses
                /// it to mark descriptors without a public type. No table entry uses it, so
                /// GetParam(tPublicType.Size) returns null on the shared table.
                /// </summary>
                Size
                }

            /// <summary>
            /// Access requirements as bit flags, combined with | in the table (keyaccess |
            /// buttonaccess is 6). readonlyaccess is 0xFF, so it also has the pass, key and button
            /// bits set. A HasFlag or mask test for any of those succeeds on a read-only entry too,
            /// and only an equality test singles it out.
            /// </summary>
            [Flags]
            public enum tAccess
                {
                /// <summary>
                /// Zero, so a bit test cannot detect it: x &amp; freeaccess is always 0 and
                /// HasFlag(freeaccess) is always true. Compare with == instead.
                /// </summary>
                freeaccess = 0,
                passaccess = 1,
                keyaccess = 2,
                buttonaccess = 4,
                readonlyaccess = 0xFF
                }

            /// <summary>
            /// Marks character entries whose bytes hold a date, a time or both. In the table only
            /// the two 6-byte RTC entries use DateTime; every other entry keeps None.
            /// </summary>
            public enum tDateTime
                {
                None,
                Date,
                Time,
                DateTime
                }

            /// <summary>
            /// Six single-bit flags, 0x01 through 0x20, that can be OR-ed together. Any combination
            /// fits in the low byte.
            /// </summary>
            [Flags]
            public enum tImitationStatus
                {
                F = 0x0001,
                ADCCode = 0x0002,
                Q = 0x0004,
                NAMUR = 0x0008,
                INDUCTOR = 0x0010,
                ADCInputs = 0x0020
                }

            /// <summary>
            /// The four-argument constructor assigns every backing field, and every other
            /// constructor reaches it through chaining.
            /// </summary>
            tPublicType _publicType;
            ushort _addr;
            tAccess _access;
            tValueType _valueType;
            /// <summary>
            /// Size of the value in bytes, not a count of addresses. For example, a FLOAT entry has
            /// 4 and the VersionTextInfo text has 40.
            /// </summary>
            Int32 _length;
            /// <summary>
            /// A resource key rather than display text; ToString passes it through
            /// StringProvider.GetString. It is not derived from the public type, and several keys
            /// differ from their member's name.
            /// </summary>
            string _strname;
            /// <summary>
            /// Optional ListDescriptor taken from BrilatoDevice_Lists. It stays null for entries
            /// built without one.
            /// </summary>
            ListDescriptor _list;
            tDateTime _dateTimeType;

            /// <summary>
            /// Setters write straight to the fields. The table hands out its own instances, so a
            /// change made through these properties is seen by every later lookup.
            /// </summary>
            public tPublicType PublicType { get { return _publicType; } set { _publicType = value; } }
            public ushort Addr { get { return _addr; } set { _addr = value; } }
            public tAccess Access { get { return _access; } set { _access = value; } }
            public tValueType ValueType { get { return _valueType; } set { _valueType = value; } }
            public Int32 Length { get { return _length; } set { _length = value; } }
            public string StrName { get { return _strname; } set { _strname = value; } }
            public ListDescriptor List { get { return _list; } set { _list = value; } }
            public tDateTime DateTimeType { get { return _dateTimeType; } set { _dateTimeType = value; } }

            /// <summary>
            /// Adds a ListDescriptor to the six-argument form. The chained constructor runs first,
            /// so _list replaces the null it set.
            /// </summary>
            public Param(ushort addr, tPublicType publicType, tValueType valueType, tAccess access, Int32 length, string strname, ListDescriptor list)
                    : this(addr, publicType, valueType, access, length, strname)
                {
                _list = list;
                }

            /// <summary>
            /// Adds a date/time kind. The chained constructor sets None first, and this body
            /// overwrites it.
            /// </summary>
            public Param(ushort addr, tPublicType publicType, tValueType valueType, tAccess access, Int32 length, string strname, tDateTime dateTimeType)
                    : this(addr, publicType, valueType, access, length, strname)
                {
                _dateTimeType = dateTimeType;
                }

            /// <summary>
            /// Sets both the list and the date/time kind after the six-argument chain has set their
            /// defaults.
            /// </summary>
            public Param(ushort addr, tPublicType publicType, tValueType valueType, tAccess access, Int32 length, string strname, ListDescriptor list, tDateTime dateTimeType)
                : this(addr, publicType, valueType, access, length, strname)
                {
                _dateTimeType = dateTimeType;
                _list = list;
                }

            /// <summary>
            /// Main form used by the table. It sets address, value type, access and length through
            /// the four-argument constructor, then replaces that constructor's default public type
            /// and key.
            /// </summary>
            public Param(ushort addr, tPublicType publicType, tValueType valueType, tAccess access, Int32 length, string strname)
                    : this(addr, valueType, access, length)
                {
                _publicType = publicType;
                _strname = strname;
                }
            
            /// <summary>
            /// Base constructor that every other one reaches. An entry built with it alone gets
            /// public type Size, the key "debug param", no list and no date/time kind.
            /// </summary>
            public Param(ushort addr, tValueType valueType, tAccess access, Int32 length)
                {
                _addr = addr;
                _valueType = valueType;
                _access = access;
                _length = length;

                _publicType = tPublicType.Size;
                _strname = "debug param";
                _list = null;
                _dateTimeType = tDateTime.None;
                }

            /// <summary>
            /// Builds a one-line summary. The name is the text StringProvider.GetString gives for
            /// the key, not the key itself. Enum fields go through Enum.ToString, so because of the
            /// Flags attribute an access of keyaccess | buttonaccess prints as "keyaccess,
            /// buttonaccess", while 0xFF prints as readonlyaccess.
            /// </summary>
            public override string ToString()
                {
                string retstr = string.Format(@"Name=""{0}""; address={1}; length={2}; access={3}; valueType={4} public type={5}",
                                            StringProvider.GetString(_strname), _addr.ToString(), _length.ToString(),
                                            _access.ToString(), _valueType.ToString(), _publicType.ToString());
                return retstr;
                }
            }
        #endregion

        /// <summary>
        /// Descriptor table, filled once by the private constructor in the order of the Add calls.
        /// That order fixes the indexes seen by GetKnownParam and decides which descriptor wins
        /// when several share an address.
        /// </summary>
        List<Param> _params;

        /// <summary>
        /// Counts every descriptor, including each alias at a shared address. It serves as the
        /// exclusive upper bound for GetKnownParam.
        /// </summary>
        public Int32 GetKnownParamCnt()
            {
            return _params.Count;
            }

        /// <summary>
        /// Index-based access for callers that walk the whole table. Out-of-range indexes,
        /// negatives included, return null instead of throwing; for example, an index equal to the
        /// count returns null.
        /// </summary>
        public Param GetKnownParam(int index)
            {
            if (index >= 0 && index < GetKnownParamCnt())
                {
                return _params[index];
                }
            return null;
            }

        /// <summary>
        /// Linear scan that returns the first descriptor whose public type matches, or null when
        /// none does. Enum members without a table entry, such as Size, yield null.
        /// </summary>
        public Param GetParam(Param.tPublicType type)
            {
            for (int i = 0; i < _params.Count; i++)
                {
                if (_params[i].PublicType == type)
                    {
                    return _params[i];
                    }
                }

            return null;
            }

        /// <summary>
        /// Returns the first descriptor added at this address, or null. Where addresses are shared,
        /// the Add order decides: 5 gives SoftwareVersionInt rather than SoftwareVersionBoardMeter,
        /// 420 gives ComparatorF1T3 rather than ComparatorF1, and 500 gives F1TypeT3 rather than
        /// F1Type. Reordering those Add calls changes what this returns.
        /// </summary>
        public Param GetParam(ushort addr)
            {
            for (int i = 0; i < _params.Count; i++)
                {
                if (_params[i].Addr == addr)
                    {
                    return _params[i];
                    }
                }

            return null;
            }

        /// <summary>
        /// Walks the descriptors at one address in table order and skips those the caller lists in
        /// handled, so repeated calls enumerate every alias. Trace for 104: with handled empty it
        /// returns IntergalPlus, with [IntergalPlus] it returns Summator1, and with both it returns
        /// null. handled must be non-null whenever the address exists in the table, because its
        /// Count is read at the first match.
        /// </summary>
        public Param GetParam(ushort addr, List<Param> handled)
            {
            for (int i = 0; i < _params.Count; i++)
                {
                if (_params[i].Addr == addr)
                    {
                    // j is declared outside the loop so that its final value shows whether the
                    // inner search broke early.
                    int j = 0;
                    for (; j < handled.Count; j++)
                        {
                        // A handled entry matches only when both address and public type agree, so
                        // the same public type listed at another address does not hide this one.
                        if (_params[i].Addr == handled[j].Addr && _params[i].PublicType == handled[j].PublicType)
                            {
                            break;
                            }
                        }
                    // j reached Count, so there was no break and this descriptor is not in
                    // handled. An empty handled list gives j == 0 == Count, so the first match is
                    // returned.
                    if (j == handled.Count)
                        {
                        return _params[i];
                        }
                    }
                }

            return null;
            }

        /// <summary>
        /// The single shared instance, created by Get and not reassigned afterwards.
        /// </summary>
        static BrilatoDevice_ParamsDescr _this;

        /// <summary>
        /// The first call runs the private constructor, which builds the whole table; every later
        /// call returns that same object.
        /// </summary>
        public static BrilatoDevice_ParamsDescr Get()
            {
            if (_this == null)
                {
                _this = new BrilatoDevice_ParamsDescr();
                }

            return _this;
            }

        /// <summary>
        /// Builds the table. Marshal.SizeOf gives the unmanaged sizes: 2 for ushort, 4 for uint and
        /// float, and 8 for double. ULONG entries therefore get a length of 4.
        /// </summary>
        private BrilatoDevice_ParamsDescr()
            {
            int ushortSize = Marshal.SizeOf(typeof(ushort));
            int longSize = Marshal.SizeOf(typeof(uint));
            int floatSize = Marshal.SizeOf(typeof(float));
            int doubleSize = Marshal.SizeOf(typeof(double));

            if (_params == null)
                {
                _params = new List<Param>();

                // Each entry passes address, public type, value type, access, length and resource
                // key. Entries with a list or a date/time kind use the longer overloads.
                _params.Add(new Param(0, Param.tPublicType.DeviceType, Param.tValueType.USHORT, Param.tAccess.readonlyaccess, ushortSize, "BrilatoParameters_DeviceType"));

                _params.Add(new Param(1, Param.tPublicType.SoftwareVersion, Param.tValueType.USHORT, Param.tAccess.readonlyaccess, ushortSize, "BrilatoParameters_SoftwareVersion"));
                _params.Add(new Param(2, Param.tPublicType.HardwareVersion, Param.tValueType.USHORT, Param.tAccess.readonlyaccess, ushortSize, "BrilatoParameters_HardwareVersion"));
                _params.Add(new Param(4, Param.tPublicType.SoftwareCRC, Param.tValueType.USHORT, Param.tAccess.readonlyaccess, ushortSize, "BrilatoParameters_SoftwareCRC"));
                _params.Add(new Param(5, Param.tPublicType.SoftwareVersionInt, Param.tValueType.USHORT, Param.tAccess.readonlyaccess, ushortSize, "BrilatoParameters_SoftwareVersionInt"));
                // Shares address 5 with SoftwareVersionInt, which is added just before it.
                // GetParam(ushort) returns that earlier entry, and this one is reached by public
                // type or through the handled overload.
                _params.Add(new Param(5, Param.tPublicType.SoftwareVersionBoardMeter, Param.tValueType.USHORT, Param.tAccess.readonlyaccess, ushortSize, "BrilatoParameters_SoftwareVersionBoardMeter"));
                _params.Add(new Param(6, Param.tPublicType.StatusRegister, Param.tValueType.USHORT, Param.tAccess.readonlyaccess, ushortSize, "BrilatoParameters_StatusRegister"));
                // ACoef at 7 and BCoef at 9 are two apart for 4-byte floats, while the ushort
                // entries before them step by one. Many neighbouring entries follow this spacing,
                // and the doubles at 104 and 108 are four apart.
                _params.Add(new Param(7, Param.tPublicType.ACoef, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_ACoef"));
                _params.Add(new Param(9, Param.tPublicType.BCoef, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_BCoef"));
                _params.Add(new Param(11, Param.tPublicType.SoftwareVersionNonMetrologic, Param.tValueType.USHORT, Param.tAccess.readonlyaccess, ushortSize, "BrilatoParameters_SoftwareVersionNonMetrologic"));
                _params.Add(new Param(14, Param.tPublicType.SoftwareVersionBoardBrain, Param.tValueType.USHORT, Param.tAccess.readonlyaccess, ushortSize, "BrilatoParameters_SoftwareVersionBoardBrain"));

                // Character lengths are explicit byte counts. This text is 40 bytes, as are the
                // two name texts at 50 and 70.
                _params.Add(new Param(20, Param.tPublicType.VersionTextInfo, Param.tValueType.CHARARRAY, Param.tAccess.readonlyaccess, 40, "BrilatoParameters_VersionTextInfo"));

                _params.Add(new Param(40, Param.tPublicType.CharsAfterDotA, Param.tValueType.USHORT, Param.tAccess.readonlyaccess, ushortSize, "BrilatoParameters_CharsAfterDotA"));
                _params.Add(new Param(41, Param.tPublicType.CharsAfterDotB, Param.tValueType.USHORT, Param.tAccess.readonlyaccess, ushortSize, "BrilatoParameters_CharsAfterDotB"));
                // Building this table calls BrilatoDevice_Lists.Get(), so the lists singleton is
                // created no later than this one.
                _params.Add(new Param(42, Param.tPublicType.CharsAfterDotI, Param.tValueType.USHORT, Param.tAccess.readonlyaccess, ushortSize, "BrilatoParameters_CharsAfterDotI", BrilatoDevice_Lists.Get().CharsAfterDotI_SV));
                _params.Add(new Param(50, Param.tPublicType.ManufactureNameText, Param.tValueType.CHARARRAY, Param.tAccess.readonlyaccess, 40, "BrilatoParameters_ManufactureText"));
                _params.Add(new Param(70, Param.tPublicType.ModelNameText, Param.tValueType.CHARARRAY, Param.tAccess.readonlyaccess, 40, "BrilatoParameters_ModelText"));

                _params.Add(new Param(96, Param.tPublicType.HardwareStatus, Param.tValueType.ULONG, Param.tAccess.readonlyaccess, longSize, "BrilatoParameters_HardwareStatus"));
                _params.Add(new Param(98, Param.tPublicType.NamurMaskedValue, Param.tValueType.ULONG, Param.tAccess.readonlyaccess, longSize, "BrilatoParameters_NamurMaskedValue"));
                _params.Add(new Param(100, Param.tPublicType.Discharge, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_Discharge"));
                _params.Add(new Param(102, Param.tPublicType.ErrorCodeOld, Param.tValueType.ULONG, Param.tAccess.readonlyaccess, longSize, "BrilatoParameters_ErrorCodeOld"));
                _params.Add(new Param(104, Param.tPublicType.IntergalPlus, Param.tValueType.DOUBLE, Param.tAccess.readonlyaccess, doubleSize, "BrilatoParameters_IntergalPlus"));
                // Summator1 shares 104 with IntergalPlus, as Summator2 shares 108 with
                // IntergalMinus. Each pair has the same type and length but a different public
                // type and key.
                _params.Add(new Param(104, Param.tPublicType.Summator1, Param.tValueType.DOUBLE, Param.tAccess.readonlyaccess, doubleSize, "BrilatoParameters_Summator1"));
                _params.Add(new Param(108, Param.tPublicType.IntergalMinus, Param.tValueType.DOUBLE, Param.tAccess.readonlyaccess, doubleSize, "BrilatoParameters_IntergalMinus"));
                _params.Add(new Param(108, Param.tPublicType.Summator2, Param.tValueType.DOUBLE, Param.tAccess.readonlyaccess, doubleSize, "BrilatoParameters_Summator2"));
                _params.Add(new Param(112, Param.tPublicType.NarabotkaTime, Param.tValueType.ULONG, Param.tAccess.readonlyaccess, longSize, "BrilatoParameters_NarabotkaTime"));
                _params.Add(new Param(114, Param.tPublicType.AdcCode, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_AdcCode"));
                _params.Add(new Param(116, Param.tPublicType.NarabotkaTimeError, Param.tValueType.ULONG, Param.tAccess.readonlyaccess, longSize, "BrilatoParameters_NarabotkaTimeError"));
                _params.Add(new Param(118, Param.tPublicType.WaterResist, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_WaterResist"));
                _params.Add(new Param(120, Param.tPublicType.WaterResist1, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_WaterResist1"));
                _params.Add(new Param(122, Param.tPublicType.WaterResist2, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_WaterResist2"));
                _params.Add(new Param(124, Param.tPublicType.AdcCodeNotFiltered, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_AdcCodeNotFiltered"));
                _params.Add(new Param(126, Param.tPublicType.CoilInductivity, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_CoilInductivity"));
                _params.Add(new Param(128, Param.tPublicType.CoilCurrent, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_CoilCurrent"));
                _params.Add(new Param(132, Param.tPublicType.CoilResistance, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_CoilResistance"));
                _params.Add(new Param(134, Param.tPublicType.PowerVoltage, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_PowerVoltage"));
                _params.Add(new Param(158, Param.tPublicType.CoilTemperature, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_CoilTemperature"));
                // A signed 16-bit value. Its length uses ushortSize, which equals the size of
                // short (2), so the byte count matches SSHORT.
                _params.Add(new Param(160, Param.tPublicType.T3MCUTemperature, Param.tValueType.SSHORT, Param.tAccess.readonlyaccess, ushortSize, "BrilatoParameters_T3MCUTemperature"));
                _params.Add(new Param(170, Param.tPublicType.MassFlow, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_MassFlow"));
                _params.Add(new Param(172, Param.tPublicType.Velocity, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_Velocity"));
                // Summator3 and SetSummator3 share 174 with the same double type and pass access.
                // Only SetSummator3 carries a list, ZeroDouble from BrilatoDevice_Lists.
                _params.Add(new Param(174, Param.tPublicType.Summator3, Param.tValueType.DOUBLE, Param.tAccess.passaccess, doubleSize, "BrilatoParameters_Summator3"));
                _params.Add(new Param(174, Param.tPublicType.SetSummator3, Param.tValueType.DOUBLE, Param.tAccess.passaccess, doubleSize, "BrilatoParameters_SetSummator3", BrilatoDevice_Lists.Get().ZeroDouble));

                // Out of address order: 470 sits before the 200 group. Nothing here sorts the
                // table, so position only affects indexes and the winner at a shared address, and
                // no other entry uses 470.
                _params.Add(new Param(470, Param.tPublicType.CoilCurrentDuringCalibr, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_CoilCurrentDuringCalibr"));
                // AccessLevel and the authorization block below are freeaccess (0), so they carry
                // no access bits.
                _params.Add(new Param(200, Param.tPublicType.AccessLevel, Param.tValueType.USHORT, Param.tAccess.freeaccess, ushortSize, "BrilatoParameters_AccessLevel"));
                // Length is written as the sum of the two constants, the same 20 as
                // AUTORIZATION_STRUCT_SIZE.
                _params.Add(new Param(201, Param.tPublicType.AuthorizationArray, Param.tValueType.CHARARRAY, Param.tAccess.freeaccess, Param.AUTORIZATION_ARRAY_SIZE + Param.AUTORIZATION_TIME_SIZE, "BrilatoParameters_AuthorizationArray"));
                _params.Add(new Param(220, Param.tPublicType.UserPassword, Param.tValueType.CHARARRAY, Param.tAccess.passaccess, 8, "BrilatoParameters_UserPassword"));

                // Q1 through U2 and Zero use buttonaccess alone (4).
                _params.Add(new Param(300, Param.tPublicType.Q1, Param.tValueType.FLOAT, Param.tAccess.buttonaccess, floatSize, "BrilatoParameters_Q1"));
                _params.Add(new Param(310, Param.tPublicType.U1, Param.tValueType.FLOAT, Param.tAccess.buttonaccess, floatSize, "BrilatoParameters_U1"));
                _params.Add(new Param(320, Param.tPublicType.Q2, Param.tValueType.FLOAT, Param.tAccess.buttonaccess, floatSize, "BrilatoParameters_Q2"));
                _params.Add(new Param(330, Param.tPublicType.U2, Param.tValueType.FLOAT, Param.tAccess.buttonaccess, floatSize, "BrilatoParameters_U2"));
                _params.Add(new Param(400, Param.tPublicType.Zero, Param.tValueType.FLOAT, Param.tAccess.buttonaccess, floatSize, "BrilatoParameters_Zero"));

                // The limit is read-only, while the correction value at 411 is writable with pass
                // access; both are signed 16-bit.
                _params.Add(new Param(410, Param.tPublicType.RTCCorrectionLimit, Param.tValueType.SSHORT, Param.tAccess.readonlyaccess, Marshal.SizeOf(typeof(short)), "BrilatoParameters_RTCCorrectionLimit"));
                _params.Add(new Param(411, Param.tPublicType.RTCCorrectionValue, Param.tValueType.SSHORT, Param.tAccess.passaccess, Marshal.SizeOf(typeof(short)), "BrilatoParameters_RTCCorrectionValue"));

                // ComparatorF1T3 is added before ComparatorF1 at the same address, so
                // GetParam(420) returns the T3 entry. The same T3-first order holds at 500.
                _params.Add(new Param(420, Param.tPublicType.ComparatorF1T3, Param.tValueType.FLOAT, Param.tAccess.passaccess, floatSize, "BrilatoParameters_ComparatorF1T3"));
                _params.Add(new Param(420, Param.tPublicType.ComparatorF1, Param.tValueType.FLOAT, Param.tAccess.passaccess, floatSize, "BrilatoParameters_ComparatorF1"));
                _params.Add(new Param(430, Param.tPublicType.ComparatorF2, Param.tValueType.FLOAT, Param.tAccess.passaccess, floatSize, "BrilatoParameters_ComparatorF2"));
                _params.Add(new Param(440, Param.tPublicType.NetAddress, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoParameters_NetAddress", BrilatoDevice_Lists.Get().NetAddress));
                // keyaccess | buttonaccess combines to 6, so a test for either bit succeeds.
                _params.Add(new Param(450, Param.tPublicType.MeasuringPeriodBattery, Param.tValueType.USHORT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, ushortSize, "BrilatoParameters_MeasuringPeriodBattery"));
                _params.Add(new Param(454, Param.tPublicType.MeasuringPeriodExtPower, Param.tValueType.USHORT, Param.tAccess.keyaccess, ushortSize, "BrilatoParameters_MeasuringPeriodExtPower"));
                _params.Add(new Param(460, Param.tPublicType.MagnitSensitivityThreshold, Param.tValueType.USHORT, Param.tAccess.keyaccess, ushortSize, "BrilatoParameters_MagnitSensitivityThreshold"));
                // Both F1 type entries and F2Type draw their values from the same OutputType list.
                _params.Add(new Param(500, Param.tPublicType.F1TypeT3, Param.tValueType.USHORT, Param.tAccess.keyaccess, ushortSize, "BrilatoParameters_F1TypeT3", BrilatoDevice_Lists.Get().OutputType));
                _params.Add(new Param(500, Param.tPublicType.F1Type, Param.tValueType.USHORT, Param.tAccess.keyaccess, ushortSize, "BrilatoParameters_F1Type", BrilatoDevice_Lists.Get().OutputType));
                _params.Add(new Param(510, Param.tPublicType.F2Type, Param.tValueType.USHORT, Param.tAccess.keyaccess, ushortSize, "BrilatoParameters_F2Type", BrilatoDevice_Lists.Get().OutputType));
                _params.Add(new Param(520, Param.tPublicType.ImpulseWeight, Param.tValueType.FLOAT, Param.tAccess.keyaccess, floatSize, "BrilatoParameters_ImpulseWeight"));
                _params.Add(new Param(528, Param.tPublicType.ImpulseWeightTemporary, Param.tValueType.FLOAT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, floatSize, "BrilatoParameters_ImpulseWeightTemporary"));
                // Test500HzStart (button access) and FrequencyTest (pass access) share 530 and the
                // OnOff list. Address lookup returns Test500HzStart, the earlier of the two.
                _params.Add(new Param(530, Param.tPublicType.Test500HzStart, Param.tValueType.USHORT, Param.tAccess.buttonaccess, ushortSize, "BrilatoParameters_Test500HzStart", BrilatoDevice_Lists.Get().OnOff));
                _params.Add(new Param(530, Param.tPublicType.FrequencyTest, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoParameters_FrequencyTest", BrilatoDevice_Lists.Get().OnOff));
                _params.Add(new Param(540, Param.tPublicType.DU, Param.tValueType.USHORT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, ushortSize, "BrilatoParameters_DU", BrilatoDevice_Lists.Get().DU));
                _params.Add(new Param(544, Param.tPublicType.Nakachka, Param.tValueType.USHORT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, ushortSize, "BrilatoParameters_Nakachka", BrilatoDevice_Lists.Get().Nakachka));
                _params.Add(new Param(548, Param.tPublicType.PROOption, Param.tValueType.USHORT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, ushortSize, "BrilatoParameters_PROOption", BrilatoDevice_Lists.Get().OnOff));
                _params.Add(new Param(550, Param.tPublicType.Class, Param.tValueType.USHORT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, ushortSize, "BrilatoParameters_Class", BrilatoDevice_Lists.Get().Classes));
                // Here MaxFlowFloat comes before MaxFlowFloatT3, the reverse of the T3-first order
                // at 420 and 500, so GetParam(554) returns the non-T3 entry.
                _params.Add(new Param(554, Param.tPublicType.MaxFlowFloat, Param.tValueType.FLOAT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, floatSize, "BrilatoParameters_MaxFlowFloat"));
                _params.Add(new Param(554, Param.tPublicType.MaxFlowFloatT3, Param.tValueType.FLOAT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, floatSize, "BrilatoParameters_MaxFlowFloatT3"));
                _params.Add(new Param(560, Param.tPublicType.MaxFlowInt, Param.tValueType.USHORT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, ushortSize, "BrilatoParameters_MaxFlowInt"));
                _params.Add(new Param(570, Param.tPublicType.SerialNumber, Param.tValueType.ULONG, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, longSize, "BrilatoParameters_SerialNumber"));

                _params.Add(new Param(580, Param.tPublicType.CutoffThreshold, Param.tValueType.FLOAT, Param.tAccess.keyaccess, floatSize, "BrilatoParameters_CutoffThreshold"));
                _params.Add(new Param(584, Param.tPublicType.CutoffThresholdMS, Param.tValueType.FLOAT, Param.tAccess.keyaccess, floatSize, "BrilatoParameters_CutoffThresholdMS"));

                // RTCBcd and RTCBin are the only entries with a date/time kind; each is a 6-byte
                // character field marked DateTime.
                _params.Add(new Param(590, Param.tPublicType.RTCBcd, Param.tValueType.CHARARRAY, Param.tAccess.keyaccess, 6, "BrilatoParameters_RTCBcd", Param.tDateTime.DateTime));
                _params.Add(new Param(595, Param.tPublicType.RTCBin, Param.tValueType.CHARARRAY, Param.tAccess.keyaccess, 6, "BrilatoParameters_RTCBin", Param.tDateTime.DateTime));
                _params.Add(new Param(600, Param.tPublicType.MagnitZero, Param.tValueType.FLOAT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, floatSize, "BrilatoParameters_MagnitZero"));
                _params.Add(new Param(610, Param.tPublicType.FilterConst, Param.tValueType.USHORT, Param.tAccess.keyaccess, ushortSize, "BrilatoParameters_FilterConst"));
                // Both 610 and 612 put the non-T3 entry first, so address lookup returns
                // FilterConst and FilterRateLimit.
                _params.Add(new Param(610, Param.tPublicType.FilterConstT3, Param.tValueType.USHORT, Param.tAccess.keyaccess, ushortSize, "BrilatoParameters_FilterConstT3"));
                _params.Add(new Param(612, Param.tPublicType.FilterRateLimit, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoParameters_FilterRateLimit"));
                _params.Add(new Param(612, Param.tPublicType.FilterRateLimitT3, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoParameters_FilterRateLimitT3"));
                _params.Add(new Param(614, Param.tPublicType.FilterDeadTime, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoParameters_FilterDeadTime"));
                // This key uses the BrilatoDevice_ prefix, not BrilatoParameters_. It must stay as
                // written to match its string resource.
                _params.Add(new Param(618, Param.tPublicType.ImpulseFilterExtraOption, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoDevice_ImpulseFilterExtraOption", BrilatoDevice_Lists.Get().OnOff));
                _params.Add(new Param(620, Param.tPublicType.ADCImitation, Param.tValueType.FLOAT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, floatSize, "BrilatoParameters_ADCImitation"));
                _params.Add(new Param(624, Param.tPublicType.ImitationStatusRegister, Param.tValueType.USHORT, Param.tAccess.buttonaccess, ushortSize, "BrilatoParameters_ImitationStatusRegister"));
                // Like ImpulseFilterExtraOption, this key uses the BrilatoDevice_ prefix, as do
                // the entries at 722, 724, 732, 753, 756, 60109 and 60124. Its FilterTaps list is
                // reused by T3DumpingFilterTapsBrain at 9002.
                _params.Add(new Param(626, Param.tPublicType.DampingFilterTaps, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoDevice_DampingFilterTaps", BrilatoDevice_Lists.Get().FilterTaps));
                _params.Add(new Param(630, Param.tPublicType.DischargeImitation, Param.tValueType.FLOAT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, floatSize, "BrilatoParameters_DischargeImitation"));
                _params.Add(new Param(640, Param.tPublicType.NamurImitation, Param.tValueType.ULONG, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, longSize, "BrilatoParameters_NamurImitation"));
                _params.Add(new Param(650, Param.tPublicType.MotherboardId, Param.tValueType.ULONG, Param.tAccess.readonlyaccess, longSize, "BrilatoParameters_MotherboardId"));
                _params.Add(new Param(660, Param.tPublicType.DiagnosticFlags, Param.tValueType.ULONG, Param.tAccess.keyaccess, longSize, "BrilatoParameters_DiagnosticFlags"));
                _params.Add(new Param(670, Param.tPublicType.ExtScreens, Param.tValueType.USHORT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, ushortSize, "BrilatoParameters_ExtScreens"));
                _params.Add(new Param(675, Param.tPublicType.TechArchPeriod, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoParameters_TechArchPeriod"));
                _params.Add(new Param(678, Param.tPublicType.ArchiveType, Param.tValueType.USHORT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, ushortSize, "BrilatoParameters_ArchiveType"));
                _params.Add(new Param(680, Param.tPublicType.DeviceModification, Param.tValueType.USHORT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, ushortSize, "BrilatoParameters_DeviceModification", BrilatoDevice_Lists.Get().Modifications));
                _params.Add(new Param(683, Param.tPublicType.BatteryCapacityInitial, Param.tValueType.FLOAT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, floatSize, "BrilatoParameters_BatteryCapacityInitial"));
                _params.Add(new Param(685, Param.tPublicType.BatteryCapacityCurrent, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_BatteryCapacityCurrent"));
                _params.Add(new Param(687, Param.tPublicType.BatteryCapacitySetCmd, Param.tValueType.USHORT, Param.tAccess.keyaccess, ushortSize, "BrilatoParameters_BatteryCapacitySetCmd"));
                _params.Add(new Param(690, Param.tPublicType.NoDischargeThreshold, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoParameters_NoDischargeThreshold"));
                _params.Add(new Param(692, Param.tPublicType.BreakoutThreshold, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoParameters_BreakoutThreshold"));
                _params.Add(new Param(694, Param.tPublicType.LeakageThresholdMaxFlow, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoParameters_LeakageThresholdMaxFlow"));
                _params.Add(new Param(696, Param.tPublicType.LeakageThresholdTime, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoParameters_LeakageThresholdTime"));
                _params.Add(new Param(700, Param.tPublicType.BatteryWarningLevel, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoParameters_BatteryWarningLevel"));
                _params.Add(new Param(702, Param.tPublicType.BatteryAlarmLevel, Param.tValueType.USHORT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, ushortSize, "BrilatoParameters_BatteryAlarmLevel"));
                _params.Add(new Param(704, Param.tPublicType.BatteryWarningLevelProc, Param.tValueType.USHORT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, ushortSize, "BrilatoParameters_BatteryWarningLevelProc"));
                _params.Add(new Param(710, Param.tPublicType.ShortcircuitThreshold, Param.tValueType.FLOAT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, floatSize, "BrilatoParameters_ShortcircuitThreshold"));
                _params.Add(new Param(713, Param.tPublicType.DirtThreshold, Param.tValueType.FLOAT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, floatSize, "BrilatoParameters_DirtThreshold"));
                _params.Add(new Param(716, Param.tPublicType.NoWaterThreshold, Param.tValueType.FLOAT, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, floatSize, "BrilatoParameters_NoWaterThreshold"));
                _params.Add(new Param(720, Param.tPublicType.ZeroValuesMagnit, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoParameters_ZeroValuesMagnit", BrilatoDevice_Lists.Get().YesNo));
                _params.Add(new Param(722, Param.tPublicType.ConductivityFilterTau, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoDevice_ConductivityFilterTau"));
                _params.Add(new Param(724, Param.tPublicType.ConductivityWhileCalibr, Param.tValueType.FLOAT, Param.tAccess.keyaccess, floatSize, "BrilatoDevice_ConductivityWhileCalibr"));

                // IntegrateFiltered and IntegrateFilteredT3 share 730 and the YesNo list. Address
                // lookup returns the non-T3 entry.
                _params.Add(new Param(730, Param.tPublicType.IntegrateFiltered, Param.tValueType.USHORT, Param.tAccess.keyaccess, ushortSize, "BrilatoParameters_IntegrateFiltered", BrilatoDevice_Lists.Get().YesNo));
                _params.Add(new Param(730, Param.tPublicType.IntegrateFilteredT3, Param.tValueType.USHORT, Param.tAccess.keyaccess, ushortSize, "BrilatoParameters_IntegrateFilteredT3", BrilatoDevice_Lists.Get().YesNo));

                _params.Add(new Param(732, Param.tPublicType.NoWaterThresholdInConductivityUnits, Param.tValueType.FLOAT, Param.tAccess.passaccess, floatSize, "BrilatoDevice_NoWaterThresholdInConductivityUnits"));

                _params.Add(new Param(753, Param.tPublicType.ImpulseOutMaxFreq, Param.tValueType.FLOAT, Param.tAccess.passaccess, floatSize, "BrilatoDevice_ImpulseOutMaxFreq"));

                _params.Add(new Param(756, Param.tPublicType.SetCurrent, Param.tValueType.USHORT, Param.tAccess.keyaccess, ushortSize, "BrilatoDevice_SetCurrent"));

                _params.Add(new Param(900, Param.tPublicType.DiagnosticsNamurNonMasked, Param.tValueType.ULONG, Param.tAccess.readonlyaccess, longSize, "BrilatoParameters_DiagnosticsNamurNonMasked"));
                _params.Add(new Param(902, Param.tPublicType.DiagnosticsNamurMasked, Param.tValueType.ULONG, Param.tAccess.readonlyaccess, longSize, "BrilatoParameters_DiagnosticsNamurMasked"));

                _params.Add(new Param(920, Param.tPublicType.DiagnosticsMaskOff, Param.tValueType.ULONG, Param.tAccess.passaccess, longSize, "BrilatoParameters_DiagnosticsMaskOff"));
                _params.Add(new Param(923, Param.tPublicType.DiagnosticsMaskM, Param.tValueType.ULONG, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, longSize, "BrilatoParameters_DiagnosticsMaskM"));
                _params.Add(new Param(926, Param.tPublicType.DiagnosticsMaskS, Param.tValueType.ULONG, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, longSize, "BrilatoParameters_DiagnosticsMaskS"));
                _params.Add(new Param(929, Param.tPublicType.DiagnosticsMaskC, Param.tValueType.ULONG, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, longSize, "BrilatoParameters_DiagnosticsMaskC"));
                _params.Add(new Param(932, Param.tPublicType.DiagnosticsMaskF, Param.tValueType.ULONG, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, longSize, "BrilatoParameters_DiagnosticsMaskF"));
                _params.Add(new Param(935, Param.tPublicType.DiagnosticsMaskOutputF1, Param.tValueType.ULONG, Param.tAccess.passaccess, longSize, "BrilatoParameters_DiagnosticsMaskOutputF1"));
                _params.Add(new Param(938, Param.tPublicType.DiagnosticsMaskOutputF2, Param.tValueType.ULONG, Param.tAccess.passaccess, longSize, "BrilatoParameters_DiagnosticsMaskOutputF2"));

                _params.Add(new Param(1000, Param.tPublicType.InductorCurrent, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_InductorCurrent"));

                _params.Add(new Param(1002, Param.tPublicType.Conductivity, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_Conductivity"));

                // Keys need not match the public type: this key names T3ClientOrFactoryMeter, and
                // the next entry's key names T3DischargeZeroingMeter. The lookups in this class
                // use public type or address, never the key.
                _params.Add(new Param(1010, Param.tPublicType.T3VolatileOptionAtFactory, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoParameters_T3ClientOrFactoryMeter", BrilatoDevice_Lists.Get().OnOff));
                _params.Add(new Param(1011, Param.tPublicType.T3ZeroingMeter, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoParameters_T3DischargeZeroingMeter"));

                // Two 4-byte ULONG entries whose values come from the TestOnOff list.
                _params.Add(new Param(1020, Param.tPublicType.InductorAndMeasurementTurnOff, Param.tValueType.ULONG, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, longSize, "BrilatoParameters_InductorAndMeasurementTurnOff", BrilatoDevice_Lists.Get().TestOnOff));
                _params.Add(new Param(1030, Param.tPublicType.ShortcircuitAdc, Param.tValueType.ULONG, Param.tAccess.keyaccess | Param.tAccess.buttonaccess, longSize, "BrilatoParameters_ShortcircuitAdc", BrilatoDevice_Lists.Get().TestOnOff));

                // T3UdiffCompensation is freeaccess, as is T3ResetCauseWCH at 60106.
                _params.Add(new Param(1519, Param.tPublicType.T3UdiffCompensation, Param.tValueType.USHORT, Param.tAccess.freeaccess, ushortSize, "BrilatoParameters_T3UdiffCompensation", BrilatoDevice_Lists.Get().T3UdiffCompensation));
                _params.Add(new Param(3014, Param.tPublicType.T3Udiff_mV, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_T3Udiff_mV"));
                _params.Add(new Param(3016, Param.tPublicType.T3SampleAndHoldReloadCnt, Param.tValueType.ULONG, Param.tAccess.readonlyaccess, longSize, "BrilatoParameters_T3SampleHoldReloadCnt"));

                // From here addresses are not ascending: the 600xx group follows 29999 and comes
                // before the 9000 group, and within that group 60124 precedes 60109. None of these
                // addresses is shared, so their order only affects indexes. Every address must fit
                // in a ushort (0 to 65535), and the highest used is 60126.
                _params.Add(new Param(29999, Param.tPublicType.T3FlushADCQueue, Param.tValueType.USHORT, Param.tAccess.buttonaccess, ushortSize, "BrilatoParameters_T3FlushADCQueue", BrilatoDevice_Lists.Get().YesNo));

                // Store and Restore both use the A5A5 list. Store needs only button access, while
                // Restore needs pass access.
                _params.Add(new Param(60124, Param.tPublicType.StoreUserSettings, Param.tValueType.USHORT, Param.tAccess.buttonaccess, ushortSize, "BrilatoDevice_StoreUserSettings", BrilatoDevice_Lists.Get().A5A5));
                _params.Add(new Param(60109, Param.tPublicType.RestoreUserSettings, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoDevice_RestoreUserSettings", BrilatoDevice_Lists.Get().A5A5));

                _params.Add(new Param(60106, Param.tPublicType.T3ResetCauseWCH, Param.tValueType.ULONG, Param.tAccess.freeaccess, longSize, "BrilatoParameters_T3ResetCause", BrilatoDevice_Lists.Get().T3ResetCauseWCH));

                _params.Add(new Param(60121, Param.tPublicType.T3Udiff_Vx6, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_T3Udiff_Vx6"));

                _params.Add(new Param(60126, Param.tPublicType.T3SoftwareResetMeter, Param.tValueType.USHORT, Param.tAccess.buttonaccess, ushortSize, "BrilatoParameters_T3SoftwareResetMeter", BrilatoDevice_Lists.Get().YesNo));

                // Entries for the 9000 group. Discharge, coefficient and output-current values
                // here are read-only, while the filter and zeroing settings take pass access.
                _params.Add(new Param(9000, Param.tPublicType.T3DumpingFilterBrain, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoParameters_T3DumpingFilterBrain"));
                _params.Add(new Param(9002, Param.tPublicType.T3DumpingFilterTapsBrain, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoParameters_T3DumpingFilterTapsBrain", BrilatoDevice_Lists.Get().FilterTaps));
                _params.Add(new Param(9016, Param.tPublicType.T3DischargeZeroingBrain, Param.tValueType.USHORT, Param.tAccess.passaccess, ushortSize, "BrilatoParameters_T3DischargeZeroingBrain"));
                _params.Add(new Param(9018, Param.tPublicType.T3DischargeFilteredBrain, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_T3DischargeFilteredBrain"));
                _params.Add(new Param(9020, Param.tPublicType.T3DischargeImitationBrain, Param.tValueType.FLOAT, Param.tAccess.buttonaccess, floatSize, "BrilatoParameters_T3DischargeImitationBrain"));
                _params.Add(new Param(9024, Param.tPublicType.T3CoefKBrain, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_T3CoefKBrain"));
                _params.Add(new Param(9028, Param.tPublicType.T3CoefBBrain, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_T3CoefBBrain"));
                // T3SoftwareReset uses its own T3SoftwareReset list and button access.
                _params.Add(new Param(9031, Param.tPublicType.T3SoftwareReset, Param.tValueType.USHORT, Param.tAccess.buttonaccess, ushortSize, "BrilatoParameters_T3SoftwareReset", BrilatoDevice_Lists.Get().T3SoftwareReset));
                _params.Add(new Param(9032, Param.tPublicType.T3OutputCurrent, Param.tValueType.FLOAT, Param.tAccess.readonlyaccess, floatSize, "BrilatoParameters_T3OutputCurrent"));
                }
            }
        }
    }
