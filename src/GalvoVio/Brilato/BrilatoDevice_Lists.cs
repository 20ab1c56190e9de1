/*
 * Builds, once per process, the fixed lists of choices used for device settings, each pairing a
 * display key with a raw value of type ushort, uint or double. Get creates the single instance on
 * its first call and returns that same instance afterwards. The private constructor fills every
 * list; the null check around each block is always true there, because all fields start as null.
 * Several lists reuse the same key with different values, such as the Yes key for A5A5 and
 * ZeroDouble.
 */
using System;
using CommonNamespace;

namespace GalvoVio.Brilato {
  class BrilatoDevice_Lists {
    /// <summary>
    /// Holds the one shared instance; it stays null until Get is first called.
    /// </summary>
    private static BrilatoDevice_Lists _this = null;

    public ListDescriptor_Boolean OnOff = null;
    public ListDescriptor_Boolean YesNo = null;
    public ListDescriptor DU = null;
    public ListDescriptor OutputType = null;
    public ListDescriptor Classes = null;
    public ListDescriptor Nakachka = null;
    public ListDescriptor_Boolean TestOnOff = null;
    public ListDescriptor Modifications = null;
    public ListDescriptor CharsAfterDotI_SV = null;
    public ListDescriptor NetAddress = null;
    /// <summary>
    /// Off holds a single Off entry, so it offers no choice besides 0.
    /// </summary>
    public ListDescriptor_Boolean Off = null;
    public ListDescriptor A5A5 = null;
    public ListDescriptor FilterTaps = null;
    public ListDescriptor T3ResetCauseWCH = null;
    public ListDescriptor T3UdiffCompensation = null;
    public ListDescriptor T3SoftwareReset = null;
    public ListDescriptor ZeroDouble = null;

    private BrilatoDevice_Lists() {
      if (Off == null) {
        Off = new ListDescriptor_Boolean(false);
        Off.Add("BrilatoDevice_Lists_OnOff_Off", (ushort)0);
      }
      if (A5A5 == null) {
        A5A5 = new ListDescriptor(false);
        // A single-entry list whose only value is the 16-bit pattern 0xA5A5.
        A5A5.Add("BrilatoDevice_Lists_YesNo_Yes", (ushort)0xA5A5);
      }
      if (ZeroDouble == null) {
        ZeroDouble = new ListDescriptor(false);
        // The value here is a double, unlike most lists, which hold ushort values.
        ZeroDouble.Add("BrilatoDevice_Lists_YesNo_Yes", 0.0);
      }
      if (OnOff == null) {
        OnOff = new ListDescriptor_Boolean(false);
        OnOff.Add("BrilatoDevice_Lists_OnOff_Off", (ushort)0);
        OnOff.Add("BrilatoDevice_Lists_OnOff_On", (ushort)1);
      }
      if (YesNo == null) {
        YesNo = new ListDescriptor_Boolean(false);
        YesNo.Add("BrilatoDevice_Lists_YesNo_No", (ushort)0);
        YesNo.Add("BrilatoDevice_Lists_YesNo_Yes", (ushort)1);
      }
      if (DU == null) {
        // Keys are the decimal text of their own value, from 15 to 400.
        DU = new ListDescriptor(true);
        DU.Add("15", (ushort)15);
        DU.Add("20", (ushort)20);
        DU.Add("25", (ushort)25);
        DU.Add("32", (ushort)32);
        DU.Add("40", (ushort)40);
        DU.Add("50", (ushort)50);
        DU.Add("65", (ushort)65);
        DU.Add("80", (ushort)80);
        DU.Add("100", (ushort)100);
        DU.Add("150", (ushort)150);
        DU.Add("200", (ushort)200);
        DU.Add("300", (ushort)300);
        DU.Add("400", (ushort)400);
      }
      if (OutputType == null) {
        OutputType = new ListDescriptor(false);
        // Each Inverse entry's value equals its Direct partner plus 0x80, for example 0x0060 and
        // 0x00E0.
        OutputType.Add("BrilatoDevice_OutputType_BidirectionalFlowDirectSignal", (ushort)0x0060);
        OutputType.Add("BrilatoDevice_OutputType_BidirectionalFlowInverseSignal", (ushort)0x00E0);
        OutputType.Add("BrilatoDevice_OutputType_DirectFlowDirectSignal", (ushort)0x0020);
        OutputType.Add("BrilatoDevice_OutputType_DirectFlowInverseSignal", (ushort)0x00A0);
        OutputType.Add("BrilatoDevice_OutputType_ReverseFlowDirectSignal", (ushort)0x0040);
        OutputType.Add("BrilatoDevice_OutputType_ReverseFlowInverseSignal", (ushort)0x00C0);
        OutputType.Add("BrilatoDevice_OutputType_ComparatorDirectSignal", (ushort)0x0001);
        OutputType.Add("BrilatoDevice_OutputType_ComparatorInverseSignal", (ushort)0x0081);
        OutputType.Add("BrilatoDevice_OutputType_ErrorDirectSignal", (ushort)0x0002);
        OutputType.Add("BrilatoDevice_OutputType_ErrorInverseSignal", (ushort)0x0082);
        OutputType.Add("BrilatoDevice_OutputType_Telemetry", (ushort)0x0003);
      }
      if (Classes == null) {
        Classes = new ListDescriptor(true);
        // The single-character keys use their ASCII codes as values, space being 0x20 and A being
        // 0x41.
        Classes.Add(" ", (ushort)0x20);
        Classes.Add("A", (ushort)0x41);
        Classes.Add("B", (ushort)0x42);
        Classes.Add("C", (ushort)0x43);
        Classes.Add("K02", (ushort)0x0220);
        Classes.Add("K05", (ushort)0x0520);
        Classes.Add("K11", (ushort)0x0B20);
        Classes.Add("K12", (ushort)0x0C20);
        Classes.Add("K14", (ushort)0x0E20);
        Classes.Add("K24", (ushort)0x1820);
        Classes.Add("K26", (ushort)0x1A20);
        Classes.Add("K210", (ushort)0xD220);
        Classes.Add("A1", (ushort)0x0141);
        Classes.Add("B1", (ushort)0x0142);
        Classes.Add("C1", (ushort)0x0143);
      }
      if (Nakachka == null) {
        Nakachka = new ListDescriptor(true);
        // The first loop adds 14 entries, 40 to 300 in steps of 20; the second adds 18 more, 340
        // to 1020 in steps of 40, giving 32 in all.
        for (int a = 40; a <= 300; a += 20) {
          Nakachka.Add(String.Format("{0}", a), (ushort)a);
        }

        for (int a = 340; a <= 1020; a += 40) {
          Nakachka.Add(String.Format("{0}", a), (ushort)a);
        }
      }
      if (TestOnOff == null) {
        TestOnOff = new ListDescriptor_Boolean(false);
        // Values here are uint, and On is the 32-bit constant 0x98765432 rather than 1.
        TestOnOff.Add("BrilatoDevice_Lists_OnOff_Off", (uint)0);
        TestOnOff.Add("BrilatoDevice_Lists_OnOff_On", (uint)0x98765432);
      }
      if (Modifications == null) {
        Modifications = new ListDescriptor(false);
        Modifications.Add("BrilatoDevice_Lists_Modification_WithIndicator", (ushort)0);
        // The misspelt key is kept as is, since it is the text used to refer to this entry.
        Modifications.Add("BrilatoDevice_Lists_Modification_WithotIndicator", (ushort)1);
      }
      if (CharsAfterDotI_SV == null) {
        CharsAfterDotI_SV = new ListDescriptor(true);
        CharsAfterDotI_SV.Add("0", (ushort)0);
        CharsAfterDotI_SV.Add("1", (ushort)1);
        CharsAfterDotI_SV.Add("2", (ushort)2);
        CharsAfterDotI_SV.Add("3", (ushort)3);
      }
      if (NetAddress == null) {
        NetAddress = new ListDescriptor();
        // 256 entries, keys "0" to "255" with equal values.
        for (int a = 0; a < 256; a++) {
          NetAddress.Add(String.Format("{0}", a), (ushort)a);
        }
      }
      if (FilterTaps == null) {
        FilterTaps = new ListDescriptor();
        // Seven entries, 1 to 7.
        for (int a = 1; a <= 7; a++) {
          FilterTaps.Add(String.Format("{0}", a), (ushort)a);
        }
      }
      if (T3ResetCauseWCH == null) {
        T3ResetCauseWCH = new ListDescriptor(true);
        T3ResetCauseWCH.Add("Reset to zero", (uint)0);
      }
      if (T3UdiffCompensation == null) {
        T3UdiffCompensation = new ListDescriptor(true);
        T3UdiffCompensation.Add("Off", (ushort)0);
        T3UdiffCompensation.Add("dADC<x", (ushort)1);
        T3UdiffCompensation.Add("On", (ushort)2);
      }
      if (T3SoftwareReset == null) {
        T3SoftwareReset = new ListDescriptor(true);
        // The entry for value 0 has an empty key.
        T3SoftwareReset.Add("", (ushort)0);
        T3SoftwareReset.Add("Reset meter board", (ushort)1);
        T3SoftwareReset.Add("Reset brain board", (ushort)2);
        T3SoftwareReset.Add("Reset both boards", (ushort)3);
      }
    }

    /// <summary>
    /// Creates the instance lazily on the first call; later calls return the stored one, so all
    /// callers share the same list objects.
    /// </summary>
    internal static BrilatoDevice_Lists Get() {
      if (_this == null) {
        return (_this = new BrilatoDevice_Lists());
      }
      return _this;
    }
  }
}
