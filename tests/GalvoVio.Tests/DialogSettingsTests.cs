using System;
using System.IO;
using GalvoVio;
using Xunit;

namespace GalvoVio.Tests
{
    /// <summary>
    /// Job 7: the current output window keeps its port, HART address, modem kind and flow range in
    /// Settings\Exe\currentout.txt, writes it before every operation and reads it back at start.
    /// </summary>
    public class DialogSettingsTests
    {
        [Fact]
        public void CurrentOutputSettings_SavedAndLoadedBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "galvo-currentout-" + Guid.NewGuid().ToString("N"));
            // Save creates the missing Settings\Exe folder, as on the first start.
            string path = Path.Combine(Path.Combine(dir, "Exe"), "currentout.txt");
            try
            {
                WindowCategoriesCurrentOutput_Settings settings = new WindowCategoriesCurrentOutput_Settings();
                settings.CommPortName = "COM7";
                settings.HartAddr = 5;
                settings.HartModemOwen = true;
                settings.Qmin = -12.5f;
                settings.Qmax = 250.25f;

                Assert.True(settings.Save(path));

                WindowCategoriesCurrentOutput_Settings loaded = WindowCategoriesCurrentOutput_Settings.Load(path);
                Assert.NotNull(loaded);
                Assert.Equal("COM7", loaded.CommPortName);
                Assert.Equal(5, loaded.HartAddr);
                Assert.True(loaded.HartModemOwen);
                Assert.Equal(-12.5f, loaded.Qmin);
                Assert.Equal(250.25f, loaded.Qmax);
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CurrentOutputSettings_MissingFile_LoadsNull()
        {
            // The window then creates defaults and writes them at once.
            string path = Path.Combine(Path.GetTempPath(), "galvo-missing-" + Guid.NewGuid().ToString("N") + ".txt");
            Assert.Null(WindowCategoriesCurrentOutput_Settings.Load(path));
        }
    }
}
