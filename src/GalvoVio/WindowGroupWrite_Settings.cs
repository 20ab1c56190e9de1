using System.Windows;
using System.Windows.Controls;
using CommonNamespace;

namespace GalvoVio {
  /// <summary>
  /// Stores the values last entered for group writing, together with a nested set of integer write
  /// options, and reads or writes them through Serializer. The constructor fills every field, so a
  /// new instance always has a non-null WriteSettings. The nested class can reset its options to
  /// zero, copy them from another instance, or mark which of them differ between two other
  /// instances.
  /// </summary>
  public class WindowGroupWrite_Settings {
    public ushort LastDeviceType;
    public string LastClasses;
    public float LastDu;
    public float LastMaxFlow;
    public uint LastSerial;
    public uint LastEml;
    public string LastManufOrder = "";
    public WindowGroupWrite_Settings_Write WriteSettings;

    public WindowGroupWrite_Settings() {
      // Defaults used when nothing has been saved: device type 0x1701, DU 50, maximum flow 72,
      // with serial, EML and text fields empty or zero.
      LastDeviceType = 0x1701;
      LastClasses = "";
      LastDu = 50;
      LastMaxFlow = 72;
      LastSerial = 0;
      LastEml = 0;
      LastManufOrder = "";
      WriteSettings = new WindowGroupWrite_Settings_Write();
    }

    public static WindowGroupWrite_Settings Load(string filename) {
      return (WindowGroupWrite_Settings)Serializer.Load(typeof(WindowGroupWrite_Settings), filename);
    }

    public bool Save(string filename) {
      return Serializer.Save(this, filename);
    }

    public class WindowGroupWrite_Settings_Write {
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
      public int Interface;
      public int Manufacturer;
      public int Renewed;
      public int Length;
      public int Package;
      public int MagnetDiagnostics;
      public int EmptyPipeDiagnostics;
      public int PROOption;

      public WindowGroupWrite_Settings_Write() {
        // Zeros all 18 option fields so a new instance starts from a known state.
        Clear();
      }

      public void Clear() {
        Joining = 0;
        Purpose = 0;
        TempClass = 0;
        PMax = 0;
        Protection = 0;
        Electrodes = 0;
        Modification = 0;
        MagnetSystem = 0;
        HardName = 0;
        Repaired = 0;
        Interface = 0;
        Manufacturer = 0;
        Renewed = 0;
        Length = 0;
        Package = 0;
        MagnetDiagnostics = 0;
        EmptyPipeDiagnostics = 0;
        PROOption = 0;
      }

      /// <summary>
      /// Copies every field from src; when skipMagnetAndEmptyPipe is true, MagnetDiagnostics and
      /// EmptyPipeDiagnostics keep their current values while the other 16 are still copied,
      /// PROOption included.
      /// </summary>
      public void CopyFrom(WindowGroupWrite_Settings_Write src, bool skipMagnetAndEmptyPipe) {
        Joining = src.Joining;
        Purpose = src.Purpose;
        TempClass = src.TempClass;
        PMax = src.PMax;
        Protection = src.Protection;
        Electrodes = src.Electrodes;
        Modification = src.Modification;
        MagnetSystem = src.MagnetSystem;
        HardName = src.HardName;
        Repaired = src.Repaired;
        Interface = src.Interface;
        Manufacturer = src.Manufacturer;
        Renewed = src.Renewed;
        Length = src.Length;
        Package = src.Package;
        if (!skipMagnetAndEmptyPipe) {
          MagnetDiagnostics = src.MagnetDiagnostics;
          EmptyPipeDiagnostics = src.EmptyPipeDiagnostics;
        }
        PROOption = src.PROOption;

      }

      /// <summary>
      /// Compares src1 with src2 field by field. For the first 15 fields a difference sets the
      /// field to 1 and equality keeps its current value: with Joining 5 and both sources holding
      /// 2, Joining stays 5. The last three fields become 0 when equal and 1 when they differ,
      /// whatever they held before.
      /// </summary>
      public void GetComparison(WindowGroupWrite_Settings_Write src1, WindowGroupWrite_Settings_Write src2) {
        Joining = (src1.Joining == src2.Joining) ? Joining : 1;
        Purpose = (src1.Purpose == src2.Purpose) ? Purpose : 1;
        TempClass = (src1.TempClass == src2.TempClass) ? TempClass : 1;
        PMax = (src1.PMax == src2.PMax) ? PMax : 1;
        Protection = (src1.Protection == src2.Protection) ? Protection : 1;
        Electrodes = (src1.Electrodes == src2.Electrodes) ? Electrodes : 1;
        Modification = (src1.Modification == src2.Modification) ? Modification : 1;
        MagnetSystem = (src1.MagnetSystem == src2.MagnetSystem) ? MagnetSystem : 1;
        HardName = (src1.HardName == src2.HardName) ? HardName : 1;
        Repaired = (src1.Repaired == src2.Repaired) ? Repaired : 1;
        Interface = (src1.Interface == src2.Interface) ? Interface : 1;
        Manufacturer = (src1.Manufacturer == src2.Manufacturer) ? Manufacturer : 1;
        Renewed = (src1.Renewed == src2.Renewed) ? Renewed : 1;
        Length = (src1.Length == src2.Length) ? Length : 1;
        Package = (src1.Package == src2.Package) ? Package : 1;
        MagnetDiagnostics = (src1.MagnetDiagnostics == src2.MagnetDiagnostics) ? 0 : 1;
        EmptyPipeDiagnostics = (src1.EmptyPipeDiagnostics == src2.EmptyPipeDiagnostics) ? 0 : 1;
        PROOption = (src1.PROOption == src2.PROOption) ? 0 : 1;
      }
    }
  }
}
