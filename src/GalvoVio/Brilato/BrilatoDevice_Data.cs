/*
 * Holds the state read from one device: a version record, a register memory map, a permission flag
 * and the last monitoring time. Parameter lookups copy a descriptor from the shared
 * BrilatoDevice_ParamsDescr table, then let CorrectAccess adjust the copy's access level by device
 * type, firmware version numbers and the PRO option. Changes therefore go to the copy and not to
 * the table entry. Typed getters read values out of the memory map under its Sync lock, treating
 * addresses as 16-bit register numbers.
 */
using System;
using System.Collections.Generic;

namespace GalvoVio.Brilato
{
    class BrilatoDevice_Data
    {
        private bool _devicePermitted;
        public bool DevicePermitted
        {
            get
            {
                return _devicePermitted;
            }
            set
            {
                _devicePermitted = value;
            }
        }

        private DateTime _lastMonitoringTime;
        public DateTime LastMonitoringTime
        {
            get
            {
                return _lastMonitoringTime;
            }
            set
            {
                _lastMonitoringTime = value;
            }
        }

        /// <summary>
        /// Has no setter. The object is created in the constructor and only cleared afterwards, so
        /// references that callers hold stay valid across Clear.
        /// </summary>
        private BrilatoDevice_Version _version;
        internal BrilatoDevice_Version Version
        {
            get
            {
                return _version;
            }
        }
        /// <summary>
        /// Also created once and cleared in place, for the same reason as the version record.
        /// </summary>
        private BrilatoDevice_MemoryMap _memoryMap=new BrilatoDevice_MemoryMap();
        public BrilatoDevice_MemoryMap MemoryMap
        {
            get
            {
                return _memoryMap;
            }
        }
        
        public BrilatoDevice_Data()
        {
            _version = new BrilatoDevice_Version();
        }
        
        public void Clear()
        {
            _version.Clear();
            _memoryMap.Clear();
            // new DateTime(0) equals DateTime.MinValue, midnight on 1 January 0001.
            _lastMonitoringTime = new DateTime(0);
            _devicePermitted = false;
        }

        /// <summary>
        /// Tests bit 0 of the status register. A status of 0x0005 gives true and 0x0004 gives
        /// false.
        /// </summary>
        public bool RTC_OnBoard()
        {
            return ((_version.StatusRegister & 1) != 0);
        }

        

        /// <summary>
        /// Returns null when the table has no entry for the type. Otherwise it builds a fresh Param
        /// that includes DateTimeType and applies access corrections using this device's stored
        /// identification.
        /// </summary>
        public BrilatoDevice_ParamsDescr.Param GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType publicType)
        {
            BrilatoDevice_ParamsDescr paramsDescr=BrilatoDevice_ParamsDescr.Get();
            BrilatoDevice_ParamsDescr.Param param=null;
            if ((param = paramsDescr.GetParam(publicType)) != null)
            {
                BrilatoDevice_ParamsDescr.Param result = new BrilatoDevice_ParamsDescr.Param(param.Addr, param.PublicType, param.ValueType, param.Access, param.Length, param.StrName, param.List, param.DateTimeType);
                CorrectAccessInt(result);
                return result;
            }
            return null;
        }
        /// <summary>
        /// Same as the lookup by type but keyed by register address. The copy is built with the
        /// constructor that takes no DateTimeType argument.
        /// </summary>
        public BrilatoDevice_ParamsDescr.Param GetParam(UInt16 addr)
        {
            BrilatoDevice_ParamsDescr paramsDescr = BrilatoDevice_ParamsDescr.Get();
            BrilatoDevice_ParamsDescr.Param param = null;
            if ((param = paramsDescr.GetParam(addr)) != null)
            {
                BrilatoDevice_ParamsDescr.Param result = new BrilatoDevice_ParamsDescr.Param(param.Addr, param.PublicType, param.ValueType, param.Access, param.Length, param.StrName, param.List);
                CorrectAccessInt(result);
                return result;
            }
            return null;
        }
        /// <summary>
        /// Needs no instance: the caller supplies every identification value, and the handled list
        /// is passed through to the table lookup.
        /// </summary>
        public static BrilatoDevice_ParamsDescr.Param GetParamStatic(UInt16 addr, UInt16 devtype, UInt16 softver, UInt16 softverint, UInt16 softverNonMetrological, bool isPro, string strVersion, List<BrilatoDevice_ParamsDescr.Param> handled)
        {
            BrilatoDevice_ParamsDescr paramsDescr = BrilatoDevice_ParamsDescr.Get();
            BrilatoDevice_ParamsDescr.Param param = null;
            if ((param = paramsDescr.GetParam(addr, handled)) != null)
            {
                BrilatoDevice_ParamsDescr.Param result = new BrilatoDevice_ParamsDescr.Param(param.Addr, param.PublicType, param.ValueType, param.Access, param.Length, param.StrName, param.List);
                CorrectAccess(result, devtype, softver, softverint, softverNonMetrological, isPro, strVersion);
                return result;
            }
            return null;
        }

        /// <summary>
        /// Takes identification from the stored version. IsBrilatoPRO reads the register map, so
        /// the result depends on what the map currently holds.
        /// </summary>
        private void CorrectAccessInt(BrilatoDevice_ParamsDescr.Param p)
        {
            UInt16 devtype, softver, softverint, softverNonMetrological;
            bool isPro;
            String strVersion;

            devtype = _version.DeviceType;
            softver = _version.SoftwareVersion;
            softverint = _version.SoftwareVersionInt;
            softverNonMetrological = _version.SoftwareVersionXX;
            isPro = this.IsBrilatoPRO();
            strVersion = _version.StrTextVers;
            
            CorrectAccess(p, devtype, softver, softverint, softverNonMetrological, isPro, strVersion);
        }
        /// <summary>
        /// Applies four passes in order: rules per parameter type, T3-only overrides, PRO rules for
        /// types 5889 and 5902, and a final T3 firmware pass. A pass using = replaces what earlier
        /// passes produced, while |= adds flags. For example, CutoffThreshold on a T3 with
        /// softverint at or above VERSION_INT_315 gets keyaccess in the first pass and passaccess
        /// in the second.
        /// </summary>
        public static void CorrectAccess(BrilatoDevice_ParamsDescr.Param param, UInt16 devtype, UInt16 softver, UInt16 softverint, UInt16 softverNonMetrological, bool isPro, string strVersion)
        {
            BrilatoDevice_Version.tGeneration generation = BrilatoDevice_Version.GetGeneration(devtype);
            bool isBrilatoPro;

            switch (param.PublicType)
            {
                case BrilatoDevice_ParamsDescr.Param.tPublicType.ExtScreens:
                    {
                        // A generation that is negative when read as Int16 leaves ExtScreens
                        // access unchanged.
                        if (((Int16)generation) < 0)
                        {
                            break;
                        }
                        param.Access |= BrilatoDevice_ParamsDescr.Param.tAccess.keyaccess;
                        param.Access |= BrilatoDevice_ParamsDescr.Param.tAccess.buttonaccess;
                    }
                    break;
                case BrilatoDevice_ParamsDescr.Param.tPublicType.Q1:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.U1:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.Q2:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.U2:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.Zero:
                    {
                        // On other devices, these calibration points gain key and button access
                        // only from software version 312. The T3 gains button access at any
                        // version.
                        if (devtype != (ushort)BrilatoDevice_Version.tDeviceType.BRILATO_T3)
                        {
                            if (softver < BrilatoDevice_Version.VERSION_312)
                            {
                                break;
                            }
                            param.Access |= BrilatoDevice_ParamsDescr.Param.tAccess.keyaccess;
                            param.Access |= BrilatoDevice_ParamsDescr.Param.tAccess.buttonaccess;
                        }
                        else
                        {
                            param.Access |= BrilatoDevice_ParamsDescr.Param.tAccess.buttonaccess;
                        }
                    }
                    break;
                case BrilatoDevice_ParamsDescr.Param.tPublicType.CharsAfterDotI:
                    {
                        // Applies only to types 5896 and 5897 and replaces access outright. The
                        // comparison is strict, so exactly VERSION_INT_316 still gets read-only.
                        if ((devtype != 5896)
                         && (devtype != 5897))
                        {
                            break;
                        }
                        if (softverint > BrilatoDevice_Version.VERSION_INT_316)
                        {
                            param.Access = BrilatoDevice_ParamsDescr.Param.tAccess.passaccess;
                        }
                        else
                        {
                            param.Access = BrilatoDevice_ParamsDescr.Param.tAccess.readonlyaccess;
                        }
                    }
                    break;
                case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticFlags:
                    {
                        // Button access is added only when softverint lies in the inclusive range
                        // VERSION_INT_312 to VERSION_INT_314.
                        if ((softverint < BrilatoDevice_Version.VERSION_INT_312) || (softverint > BrilatoDevice_Version.VERSION_INT_314))
                        {
                            break;
                        }
                        param.Access |= BrilatoDevice_ParamsDescr.Param.tAccess.buttonaccess;
                    }
                    break;
                case BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBin:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd:
                    {
                        // The break statements inside exit only this inner switch. Device types
                        // not listed here keep their access.
                        switch (devtype)
                        {
                            case 5896:
                            case 5897:
                                {
                                    // Types 5896 and 5897 decide using the non-metrological
                                    // version and the version string. The other group below
                                    // decides from softverint alone.
                                    if (!BrilatoDevice.BrilatoSV_HasRTCPassAccess(softverNonMetrological, strVersion))
                                    {
                                        break;
                                    }
                                    param.Access = BrilatoDevice_ParamsDescr.Param.tAccess.passaccess;
                                }
                                break;
                            case 5889:
                            case 5895:
                            case 5902:
                                {
                                    if (!BrilatoDevice.BrilatoRS_HasRTCPassAccess(softverint))
                                    {
                                        break;
                                    }
                                    param.Access = BrilatoDevice_ParamsDescr.Param.tAccess.passaccess;
                                }
                                break;
                        }
                    }
                    break;
                case BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThreshold:
                    {
                        // Replaces access with keyaccess from VERSION_INT_315 on, for every device
                        // type. A T3 may then be overridden below.
                        if (softverint >= BrilatoDevice_Version.VERSION_INT_315)
                        {
                            param.Access = BrilatoDevice_ParamsDescr.Param.tAccess.keyaccess;
                        }
                    }
                    break;
                case BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseWeightTemporary:
                    {
                        // Applies only to type 5896.
                        if (devtype != 5896)
                        {
                            break;
                        }
                        param.Access = BrilatoDevice_ParamsDescr.Param.tAccess.passaccess;
                    }
                    break;
            }

            // For the T3, these overrides replace access for the listed types whatever the
            // firmware version.
            if (devtype == (ushort)BrilatoDevice_Version.tDeviceType.BRILATO_T3)
            {
                switch (param.PublicType)
                {
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThreshold:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.F1Type:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.F2Type:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.FilterConst:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.FilterConstT3:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThresholdMS:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.F1TypeT3:
                        {
                            param.Access = BrilatoDevice_ParamsDescr.Param.tAccess.passaccess;
                        }
                        break;
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseWeight:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.Test500HzStart:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.DischargeImitation:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.ShortcircuitThreshold:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.DirtThreshold:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.NoWaterThreshold:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.FrequencyTest:
                        {
                            param.Access = BrilatoDevice_ParamsDescr.Param.tAccess.passaccess;
                        }
                        break;
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.Nakachka:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskM:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskS:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskC:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskF:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.InductorAndMeasurementTurnOff:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.ShortcircuitAdc:
                        {
                            param.Access = BrilatoDevice_ParamsDescr.Param.tAccess.buttonaccess;
                        }
                        break;
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.ArchiveType:
                        {
                            param.Access = BrilatoDevice_ParamsDescr.Param.tAccess.readonlyaccess;
                        }
                        break;
                }
            }

            switch(devtype)
            {
                case 5889:
                case 5902:
                    {
                        // Below VERSION_INT_3156 this pass changes nothing. From that version on,
                        // type 5902 always counts as PRO, while 5889 counts as PRO only when isPro
                        // is set.
                        if (softverint >= BrilatoDevice_Version.VERSION_INT_3156)
                        {
                            isBrilatoPro = false;
                            if (devtype == 5902)
                            {
                                isBrilatoPro = true;
                            }
                            else if (devtype == 5889)
                            {
                                isBrilatoPro = isPro;
                            }

                            if (isBrilatoPro)
                            {
                                switch (param.PublicType)
                                {
                                    case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticFlags:
                                    case BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThreshold:
                                    case BrilatoDevice_ParamsDescr.Param.tPublicType.F1Type:
                                    case BrilatoDevice_ParamsDescr.Param.tPublicType.F2Type:
                                    case BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseWeight:
                                    case BrilatoDevice_ParamsDescr.Param.tPublicType.FilterRateLimit:
                                    case BrilatoDevice_ParamsDescr.Param.tPublicType.FilterRateLimitT3:
                                        {
                                            param.Access = BrilatoDevice_ParamsDescr.Param.tAccess.passaccess;
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    break;
            }

            if (devtype == (ushort)BrilatoDevice_Version.tDeviceType.BRILATO_T3)
            {
                // From softverint 512, the keyaccess flag is removed unless access is read-only or
                // masking it with keyaccess gives freeaccess.
                if (softverint >= 512)
                {
                    if ((param.Access != BrilatoDevice_ParamsDescr.Param.tAccess.readonlyaccess) && ((param.Access & BrilatoDevice_ParamsDescr.Param.tAccess.keyaccess) != BrilatoDevice_ParamsDescr.Param.tAccess.freeaccess))
                    {
                        param.Access &= ~BrilatoDevice_ParamsDescr.Param.tAccess.keyaccess;
                    }
                }
                switch (param.PublicType)
                {
                    // This runs after the key-flag removal above. At softverint 512 or 513, the
                    // keyaccess assigned here therefore stays in place.
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.IntegrateFilteredT3:
                        {
                            if (softverint >= 514)
                            {
                                param.Access = BrilatoDevice_ParamsDescr.Param.tAccess.passaccess;
                            }
                            else
                            {
                                param.Access = BrilatoDevice_ParamsDescr.Param.tAccess.keyaccess;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the register mapped to PROOption. Any nonzero value counts as PRO. False is
        /// returned if the table has no such parameter or the register holds 0.
        /// </summary>
        public bool IsBrilatoPRO()
        {
            UInt16 proOption = 0;
            BrilatoDevice_ParamsDescr paramsDescr = BrilatoDevice_ParamsDescr.Get();
            BrilatoDevice_ParamsDescr.Param param = null;
            if ((param = paramsDescr.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.PROOption)) != null)
            {
                proOption = GetUInt16(param.Addr);
                if (proOption != 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The register address times 2 gives the byte offset, so address 10 reads bytes 20 and 21.
        /// BitConverter uses the machine's byte order, and an offset past the end of the map
        /// throws. Holding Sync means the bytes are not read while another holder of that lock is
        /// changing them.
        /// </summary>
        public UInt16 GetUInt16(UInt16 addr)
        {
            UInt16 res;
            lock (_memoryMap.Sync)
            {
                res = BitConverter.ToUInt16(_memoryMap.MemoryMap, addr * 2);
            }
            return res;
        }
        public Int16 GetSInt16(UInt16 addr)
        {
            Int16 res;
            lock (_memoryMap.Sync)
            {
                res = BitConverter.ToInt16(_memoryMap.MemoryMap, addr * 2);
            }
            return res;
        }
        /// <summary>
        /// A 32-bit value spans two consecutive registers: address 10 reads bytes 20 to 23. The
        /// double getter below spans four registers.
        /// </summary>
        public UInt32 GetUInt32(UInt16 addr)
        {
            UInt32 res;
            lock (_memoryMap.Sync)
            {
                res = BitConverter.ToUInt32(_memoryMap.MemoryMap, addr * 2);
            }
            return res;
        }
        public Int32 GetSInt32(UInt16 addr)
        {
            Int32 res;
            lock (_memoryMap.Sync)
            {
                res = BitConverter.ToInt32(_memoryMap.MemoryMap, addr * 2);
            }
            return res;
        }
        public float GetFloat(UInt16 addr)
        {
            float res;
            lock (_memoryMap.Sync)
            {
                res = BitConverter.ToSingle(_memoryMap.MemoryMap, addr * 2);
            }
            return res;
        }
        public Double GetDouble(UInt16 addr)
        {
            double res;
            lock (_memoryMap.Sync)
            {
                res = BitConverter.ToDouble(_memoryMap.MemoryMap, addr * 2);
            }
            return res;
        }
    }
}
