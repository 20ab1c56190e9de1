/*
 * Checks two file formats the device code reads: the ParametersDev.txt register list and the saved
 * logger list. Each test gets its own temporary folder, made in the constructor and removed in
 * Dispose, because xUnit builds a fresh instance for every test and disposes it afterwards.
 * LoadCustomParams writes the given lines to a file there and hands the path to
 * BrilatoDevice_CustomParamsProvider.Load, and the register tests inspect what it keeps. The
 * logger test saves into a folder path that does not exist yet and compares what Load gives back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalvoVio;
using GalvoVio.Brilato;
using Xunit;

namespace GalvoVio.Tests
{
    // BrilatoDevice and BrilatoDevice_DataSaver hold fields of WPF types (MainWindow, Window), so
    // they cannot load under Mono; their HART builders/checks and the data file parser are not
    // reachable here. These tests cover the user registers (ParametersDev.txt) and the saved
    // logger list, which the device polls and logs.
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// The "N" Guid format gives 32 hex digits without dashes, so each instance gets a folder
        /// name of its own.
        /// </summary>
        private readonly string _dir;

        public DeviceTests()
        {
            _dir = Path.Combine(Path.GetTempPath(), "galvo_device_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Errors are swallowed so that a file still held open cannot fail a test that has
            // already passed; the cost is a leftover temporary folder.
            try { Directory.Delete(_dir, true); } catch (Exception) { }
        }

        private List<BrilatoDevice_CustomParam> LoadCustomParams(params string[] lines)
        {
            string path = Path.Combine(_dir, "ParametersDev.txt");
            File.WriteAllLines(path, lines);
            List<BrilatoDevice_CustomParam> list = new List<BrilatoDevice_CustomParam>();
            // Load fills the list it is given instead of returning one, so the helper creates it
            // empty and returns it.
            BrilatoDevice_CustomParamsProvider.Load(path, list);
            return list;
        }

        [Fact]
        public void CustomParamsFile_LinesBecomeRegisters()
        {
            List<BrilatoDevice_CustomParam> list = LoadCustomParams(
                "PARAM=Flow ADDRESS=1200 TYPE=DOUBLE ACCESS=RW LOG=1 ACCESSLEVEL=2 UPDATE=1 TAB=3",
                "PARAM=Skipped ADDRESS=1300 TYPE=USHORT ACCESS=RO IGNORE=1",
                "PARAM=Odd ADDRESS=1400 TYPE=BYTE ACCESS=RO");

            // Three lines go in and two come out: the IGNORE=1 line is dropped.
            Assert.Equal(2, list.Count);

            BrilatoDevice_CustomParam flow = list[0];
            Assert.Equal("Flow", flow.Name);
            Assert.Equal((ushort)1200, flow.Addr);
            Assert.Equal(BrilatoDevice_CustomParam.fValueType.Double, flow.Type);
            // Size counts registers: 4 for DOUBLE here, and the address theory below relies on a
            // FLOAT taking 2.
            Assert.Equal(4, flow.Size);
            Assert.Equal(BrilatoDevice_CustomParam.tAccess.ReadWrite, flow.Access);
            Assert.True(flow.Log);
            Assert.Equal((ushort)2, flow.AccessLevel);
            Assert.True(flow.Update);
            Assert.Equal((ushort)3, flow.Tab);
            // Number is the 1-based position among the kept lines.
            Assert.Equal(1, flow.Number);

            // An unknown type is read as SLONG; the ignored line takes no number.
            BrilatoDevice_CustomParam odd = list[1];
            Assert.Equal("Odd", odd.Name);
            Assert.Equal(BrilatoDevice_CustomParam.fValueType.SLong, odd.Type);
            Assert.Equal(2, odd.Size);
            Assert.Equal(BrilatoDevice_CustomParam.tAccess.ReadOnly, odd.Access);
            // LOG and UPDATE are absent from this line, so they read as false.
            Assert.False(odd.Log);
            Assert.False(odd.Update);
            Assert.Equal(2, odd.Number);
        }

        /// <summary>
        /// The last two cases bracket the end of the 16-bit address space: a two-register FLOAT at
        /// 65534 covers 65534 and 65535 and is kept, while one at 65535 would need register 65536
        /// and is dropped.
        /// </summary>
        [Theory]
        [InlineData("ADDRESS=100 TYPE=FLOAT ACCESS=RO", false)]             // no name
        [InlineData("PARAM=A ADDRESS=100 ACCESS=RO", false)]                // no type
        [InlineData("PARAM=A ADDRESS=100 TYPE=FLOAT", false)]               // no access
        [InlineData("PARAM=A ADDRESS=100 TYPE=FLOAT ACCESS=XX", false)]     // unknown access
        [InlineData("PARAM=A ADDRESS=65535 TYPE=FLOAT ACCESS=RO", false)]   // runs past the register map
        [InlineData("PARAM=A ADDRESS=65534 TYPE=FLOAT ACCESS=RO", true)]    // ends on the last register
        public void CustomParamsFile_IncompleteLinesAreDropped(string line, bool kept)
        {
            // Each case loads a single line, so the count is 1 when the line is kept and 0 when it
            // is dropped.
            Assert.Equal(kept ? 1 : 0, LoadCustomParams(line).Count);
        }

        [Fact]
        public void LoggerList_SavedFileReadsBack()
        {
            // Settings and Exe do not exist under the test folder, so a true result from Save
            // shows that it creates the missing folders.
            string path = Path.Combine(_dir, "Settings", "Exe", "logger.txt");
            BrilatoDevice_LoggerListSaved saved = new BrilatoDevice_LoggerListSaved();

            BrilatoDevice_LoggerListSavedItem regular = new BrilatoDevice_LoggerListSavedItem();
            regular.PublicType = BrilatoDevice_ParamsDescr.Param.tPublicType.Summator1;
            regular.Addr = 40;
            regular.Name = "Summator1";
            regular.ValType = BrilatoDevice_LoggerListSavedItem.fValueType.Double;
            regular.ByteLength = 8;
            saved.Array.Add(regular);

            BrilatoDevice_LoggerListSavedItem custom = new BrilatoDevice_LoggerListSavedItem();
            custom.Custom = true;
            custom.Addr = 1200;
            custom.Name = "Flow";
            custom.ValType = BrilatoDevice_LoggerListSavedItem.fValueType.Float;
            custom.ByteLength = 4;
            saved.Array.Add(custom);

            Assert.True(saved.Save(path));
            BrilatoDevice_LoggerListSaved loaded = BrilatoDevice_LoggerListSaved.Load(path);

            Assert.NotNull(loaded);
            Assert.Equal(2, loaded.Array.Count);
            // For the regular item only the type, flag and length are checked after loading; its
            // Addr and Name are not.
            Assert.Equal(BrilatoDevice_ParamsDescr.Param.tPublicType.Summator1, loaded.Array[0].PublicType);
            Assert.False(loaded.Array[0].Custom);
            Assert.Equal(BrilatoDevice_LoggerListSavedItem.fValueType.Double, loaded.Array[0].ValType);
            Assert.Equal(8, loaded.Array[0].ByteLength);
            Assert.True(loaded.Array[1].Custom);
            Assert.Equal((ushort)1200, loaded.Array[1].Addr);
            Assert.Equal("Flow", loaded.Array[1].Name);
            // The custom item never had PublicType set, yet the test expects tPublicType.Size
            // after the round trip.
            Assert.Equal(BrilatoDevice_ParamsDescr.Param.tPublicType.Size, loaded.Array[1].PublicType);
        }
    }
}
