/*
 * A plain container of 18 integer values, each paired with a bool field of the same name prefixed
 * by b. It can be reset, copied from another instance, and saved to or loaded from a file through
 * CommonNamespace.Serializer.
 */
using System.Windows;
using System.Xml.Serialization;

namespace GalvoVio
{
    public class WindowChangeDBData_Data
    {
        /// <summary>
        /// Each integer has a bool partner further down, Joining with bJoining and so on; Clear and
        /// CopyFrom handle every one of them as a separate field.
        /// </summary>
        public int Joining;
        public int Purpose;
        public int TempClass;
        public int PMax;
        public int Protection;
        public int Electrodes;
        public int Modification;
        public int MagnetSystem;
        public int HardName;
        public int Repaired;
        public int Calibrated;
        public int Verified;
        public int Packed;
        public int Interface;
        public int Manufacturer;
        public int Length;
        public int StateRegister;
        public int Package;
        public bool bJoining;
        public bool bPurpose;
        public bool bTempClass;
        public bool bPMax;
        public bool bProtection;
        public bool bElectrodes;
        public bool bModification;
        public bool bMagnetSystem;
        public bool bHardName;
        public bool bRepaired;
        public bool bCalibrated;
        public bool bVerified;
        public bool bPacked;
        public bool bInterface;
        public bool bManufacturer;
        public bool bLength;
        public bool bStateRegister;
        public bool bPackage;

        /// <summary>
        /// Calls Clear, which sets the same zero and false values the fields already default to.
        /// </summary>
        public WindowChangeDBData_Data()
        {
            Clear();
        }

        /// <summary>
        /// Resets all 36 fields to zero or false so an existing instance can be reused.
        /// </summary>
        public void Clear()
        {
             Joining=0;
             Purpose=0;
             TempClass=0;
             PMax=0;
             Protection=0;
             Electrodes=0;
             Modification=0;
             MagnetSystem=0;
             HardName=0;
             Repaired=0;
             Calibrated=0;
             Verified=0;
             Packed=0;
             Interface=0;
             Manufacturer=0;
             Length=0;
             StateRegister=0;
             Package=0;
             bJoining=false;
             bPurpose=false;
             bTempClass=false;
             bPMax=false;
             bProtection=false;
             bElectrodes=false;
             bModification=false;
             bMagnetSystem=false;
             bHardName=false;
             bRepaired=false;
             bCalibrated=false;
             bVerified=false;
             bPacked=false;
             bInterface=false;
             bManufacturer=false;
             bLength=false;
             bStateRegister=false;
             bPackage=false;
        }

        /// <summary>
        /// Copies each of the 36 fields by value, so later changes to src do not reach this
        /// instance; a null src throws NullReferenceException before any field is copied.
        /// </summary>
        public void CopyFrom(WindowChangeDBData_Data src)
        {
            Joining = src.Joining;
             Purpose= src.Purpose;
             TempClass= src.TempClass;
             PMax= src.PMax;
             Protection= src.Protection;
             Electrodes= src.Electrodes;
             Modification= src.Modification;
             MagnetSystem= src.MagnetSystem;
             HardName= src.HardName;
             Repaired= src.Repaired;
             Calibrated= src.Calibrated;
             Verified= src.Verified;
             Packed= src.Packed;
             Interface= src.Interface;
             Manufacturer= src.Manufacturer;
             Length= src.Length;
             StateRegister= src.StateRegister;
             Package= src.Package;
             bJoining= src.bJoining;
             bPurpose= src.bPurpose;
             bTempClass= src.bTempClass;
             bPMax= src.bPMax;
             bProtection= src.bProtection;
             bElectrodes= src.bElectrodes;
             bModification= src.bModification;
             bMagnetSystem= src.bMagnetSystem;
             bHardName= src.bHardName;
             bRepaired= src.bRepaired;
             bCalibrated= src.bCalibrated;
             bVerified= src.bVerified;
             bPacked= src.bPacked;
             bInterface= src.bInterface;
             bManufacturer= src.bManufacturer;
             bLength= src.bLength;
             bStateRegister= src.bStateRegister;
             bPackage= src.bPackage;
        }

        /// <summary>
        /// Casts whatever Serializer.Load returns for this type and file; a null result comes back
        /// as null, and an object of another type throws InvalidCastException.
        /// </summary>
        public static WindowChangeDBData_Data Load(string filename)
        {
            var ret = (WindowChangeDBData_Data)CommonNamespace.Serializer.Load(typeof(WindowChangeDBData_Data),filename);
            return ret;
        }

        /// <summary>
        /// Returns the result Serializer.Save reports for writing this instance to filename.
        /// </summary>
        public bool Save(string filename)
        {
            return CommonNamespace.Serializer.Save(this, filename);
        }
    }
}
