using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using CommonNamespace;
using GalvoVio;
using Xunit;

namespace GalvoVio.Tests
{
    /// <summary>
    /// Common pieces under jobs 4, 5, 12, 15 and the start: value lists of device parameters,
    /// number text in both program languages, the application and key-server settings files and
    /// the permitted-versions file.
    /// </summary>
    public class CommonTests
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "galvo-common-" + Guid.NewGuid().ToString("N"));

        // A file in a folder that does not exist yet, as on the first start.
        private string TempPath(string folder, string name)
        {
            return Path.Combine(Path.Combine(_root, folder), name);
        }

        private void DeleteDir(string path)
        {
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        // Jobs 4/5: a read register value is shown by its label in the program's value list; a
        // value not in the list, or of another type than the register's, is not found (the device
        // view then shows "unexpected #").
        [Theory]
        [InlineData((ushort)25, 2, "25")]
        [InlineData((ushort)33, -1, null)]
        [InlineData((uint)25, -1, null)]
        public void ListDescriptor_FindsValueAndLabel(object value, int expectedIndex, string expectedLabel)
        {
            ListDescriptor du = GalvoVio.Brilato.BrilatoDevice_Lists.Get().DU;

            int i = du.Find(value);

            Assert.Equal(expectedIndex, i);
            if (i != -1)
            {
                Assert.Equal(expectedLabel, du.GetValueDisplay(i));
                Assert.Equal(value, du.GetValueInternal(i));
            }
        }

        // A flag list: any non-zero register value is the "on" entry, zero the "off" one.
        [Theory]
        [InlineData(0u, 0)]
        [InlineData(1u, 1)]
        [InlineData(0x98765432u, 1)]
        public void ListDescriptorBoolean_ZeroAndNonZero(uint value, int expectedIndex)
        {
            Assert.Equal(expectedIndex, GalvoVio.Brilato.BrilatoDevice_Lists.Get().TestOnOff.Find(value));
        }

        private static void InCulture(string name, Action action)
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
                action();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        // Text is written in the program language and read back with either separator, so a
        // data file saved in one language opens in the other.
        [Theory]
        [InlineData("ru-RU", "1,50", "0,1234567890")]
        [InlineData("en-US", "1.50", "0.1234567890")]
        public void FloatFormatter_BothLanguages(string culture, string expectedF2, string expectedF10)
        {
            InCulture(culture, () =>
            {
                Assert.Equal(expectedF2, FloatFormatter.Set(1.5f, "F2"));
                Assert.Equal(expectedF10, FloatFormatter.SetD(0.123456789, "F10"));
                Assert.Equal(2.25f, FloatFormatter.Get("2,25"));
                Assert.Equal(2.25f, FloatFormatter.Get("2.25"));
                Assert.Equal(-0.125, FloatFormatter.GetD("-0,125"));
                Assert.Equal(-0.125, FloatFormatter.GetD("-0.125"));
                Assert.Equal(12.5f, FloatFormatter.Get(FloatFormatter.Set(12.5f)));
                Assert.Equal(0.1234567890, FloatFormatter.GetD(FloatFormatter.SetD(0.123456789, "F10")));
            });
        }

        [Theory]
        [InlineData("ru-RU", "abc")]
        [InlineData("en-US", "")]
        [InlineData("en-US", "1.2.3")]
        public void FloatFormatter_BadNumber_Throws(string culture, string text)
        {
            InCulture(culture, () =>
            {
                Assert.Throws<FormatException>(() => FloatFormatter.Get(text));
                Assert.Throws<FormatException>(() => FloatFormatter.GetD(text));
            });
        }

        // Start: the key-server settings file is read; the program writes defaults when it is
        // missing or unreadable, and the server key stays off by default.
        [Fact]
        public void AuthorizationKeySettings_SavedAndLoadedBack()
        {
            string path = TempPath("Params", "AuthorizationServerKey.txt");
            try
            {
                AuthorizationKeySettings settings = new AuthorizationKeySettings();
                settings.IpAddress = "192.0.2.7";
                settings.IpPort = 10006;
                settings.UseServerKey = 1;
                Assert.True(settings.Save(path));

                AuthorizationKeySettings loaded = AuthorizationKeySettings.Load(path);
                Assert.NotNull(loaded);
                Assert.Equal("192.0.2.7", loaded.IpAddress);
                Assert.Equal(10006, loaded.IpPort);
                Assert.Equal(1, loaded.UseServerKey);
            }
            finally
            {
                DeleteDir(path);
            }
        }

        // Job 15: the application settings (readout period, history depth, graph font among the
        // rest) are written and read back equal.
        [Fact]
        public void AppSettings_SavedAndLoadedBack()
        {
            string path = TempPath("Exe", "appsettings.txt");
            try
            {
                AppSettings settings = new AppSettings();
                settings.Common.ReadoutTout = 250;
                settings.Common.HistoryDepth = 4321;
                string family = FontFamily.GenericSansSerif.Name;
                settings.Graph.GraphSettings.GraphSettings.Layout.MinMaxFont = new Font(family, 12.5f, FontStyle.Bold);
                Assert.False(settings.Equals(new AppSettings()));

                Assert.True(settings.Save(path));
                AppSettings loaded = AppSettings.Load(path);

                Assert.NotNull(loaded);
                Assert.Equal(250, loaded.Common.ReadoutTout);
                Assert.Equal(4321, loaded.Common.HistoryDepth);
                Font font = loaded.Graph.GraphSettings.GraphSettings.Layout.MinMaxFont;
                Assert.Equal(family, font.FontFamily.Name);
                Assert.Equal(12.5f, font.Size);
                Assert.Equal(FontStyle.Bold, font.Style);
                Assert.True(settings.Equals(loaded));

                // CopyFrom into the settings the windows hold brings the loaded values in.
                AppSettings held = new AppSettings();
                held.CopyFrom(loaded);
                Assert.True(held.Equals(settings));
            }
            finally
            {
                DeleteDir(path);
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<AppSettings><Common><ReadoutTout>fast</ReadoutTout></Common></AppSettings>")]
        [InlineData("")]
        public void AppSettings_MissingOrBrokenFile_LoadsNull(string content)
        {
            string path = TempPath("Exe", "appsettings.txt");
            try
            {
                if (content != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, content);
                }
                Assert.Null(AppSettings.Load(path));
            }
            finally
            {
                DeleteDir(path);
            }
        }

        // Start / job 5: the permitted-versions file is read line by line; lines without a device
        // type or a version, or with a bad number, are skipped.
        [Fact]
        public void VersionsPermittedProvider_LoadsVersionsFile()
        {
            string path = TempPath("Manuf", "versions.txt");
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllLines(path, new string[] {
                    "DEVTYPE=5901;VERSION=T3 v1.05;PURPOSE=ПРО учёт;METER=12;BRAIN=7",
                    "",
                    "DEVTYPE=1234; VERSION=2.0",
                    "VERSION=3.0",
                    "DEVTYPE=1234",
                    "DEVTYPE=70000;VERSION=4.0",
                    "DEVTYPE=1234;VERSION=5.0;METER=x",
                });

                List<VersionsPermitted> list = new List<VersionsPermitted>();
                VersionsPermittedProvider.Load(path, list);

                Assert.Equal(2, list.Count);
                Assert.Equal(5901, list[0].DeviceType);
                Assert.Equal("T3 v1.05", list[0].SoftwareVersion);
                Assert.Equal("ПРО учёт", list[0].Purpose);
                Assert.Equal(12, list[0].BoardMeterVersion);
                Assert.Equal(7, list[0].BoardBrainVersion);
                Assert.Equal(1234, list[1].DeviceType);
                Assert.Equal("2.0", list[1].SoftwareVersion);
                Assert.Equal("", list[1].Purpose);
                Assert.Equal(0, list[1].BoardMeterVersion);

                List<VersionsPermitted> none = new List<VersionsPermitted>();
                VersionsPermittedProvider.Load(path + ".missing", none);
                Assert.Empty(none);
            }
            finally
            {
                DeleteDir(path);
            }
        }
    }
}
