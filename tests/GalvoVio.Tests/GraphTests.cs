/*
 * Exercises the plotting controls and the raw-data pipeline. The drawing tests set up a control,
 * feed it 40 points, render it off screen with Draw and count exact-colour pixels with
 * CountPixels, judging a curve drawn when more than 40 pixels match. The history test pushes 104
 * samples into a wrap-around buffer and grows it before the last one. The analyser tests feed
 * OnTick phase-tagged readings and capture the results through the _callOnTick delegate, check
 * Seconds2Readings, and step FilterPulse by hand. The last test round-trips three saved settings
 * objects through a temporary Exe folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using GalvoVio;
using GalvoVio.Brilato;
using OscillNamespace_MultyLine;
using Xunit;
using Analyser = GalvoVio.RawDataAnalyser.RawDataAnalyser;
using RawAdcValue = GalvoVio.Brilato.BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue;

namespace GalvoVio.Tests
{
    /// <summary>
    /// Job 4 (the WinForms Oscill of the Measurement category) and the raw-data windows
    /// (Oscill_MultyLine, RawDataAnalyser and their saved settings).
    /// </summary>
    public class GraphTests
    {
        // Values sit in the upper part of the 0..100 range: under Mono the plot buffer is not
        // shifted to the plot area, so low values fall below the buffer.
        private static CurveDataProperties Curve(Color color, bool enable)
        {
            // Only Enable and Color differ between calls, so pixel counts can tell the curves
            // apart by colour alone.
            CurveDataProperties prop = new CurveDataProperties();
            prop.Enable = enable;
            prop.Color = color;
            prop.Width = 2;
            prop.Current = false;
            prop.Legend = false;
            return prop;
        }

        /// <summary>
        /// Only R, G and B are compared. A pixel read back from a bitmap never equals a named
        /// colour such as Color.Lime, because Color equality also compares the name. Alpha is left
        /// out.
        /// </summary>
        private static int CountPixels(Bitmap bmp, Color color)
        {
            int n = 0;
            for (int x = 0; x < bmp.Width; x++)
                for (int y = 0; y < bmp.Height; y++)
                {
                    Color p = bmp.GetPixel(x, y);
                    if (p.R == color.R && p.G == color.G && p.B == color.B) n++;
                }
            return n;
        }

        private static Bitmap Draw(System.Windows.Forms.Control control)
        {
            Bitmap bmp = new Bitmap(control.Width, control.Height);
            // DrawToBitmap renders the control without showing it; the bitmap takes the Size that
            // each test sets first.
            control.DrawToBitmap(bmp, new Rectangle(0, 0, control.Width, control.Height));
            return bmp;
        }

        [Fact]
        public void Oscill_EnabledCurveIsDrawnInItsColour_DisabledCurveIsNot()
        {
            using (OscillNamespace.Oscill oscill = new OscillNamespace.Oscill())
            {
                oscill.Size = new Size(400, 200);
                // Drops the demo curves the control draws at construction.
                oscill.Clear();
                oscill.MaxPoints = 50;
                oscill.SetGroupMinMaxValue(0, 0, 100);
                // Both calls are expected to return true, so group 0 must accept curve indices 0
                // and 1.
                Assert.True(oscill.SetCurveProperties(0, 0, Curve(Color.Lime, true)));
                Assert.True(oscill.SetCurveProperties(0, 1, Curve(Color.Magenta, false)));

                // Only values[0] is filled, matching group 0 configured above; values[1] keeps its
                // defaults.
                PointsData[] values = { new PointsData(), new PointsData() };
                for (int i = 0; i < 40; i++)
                {
                    // The lime curve steps through 70 to 79 and repeats, so its line has slopes
                    // and covers many pixels. The magenta curve sits flat at 85, above that band.
                    values[0].GetData(0).Val = 70 + (i % 10);
                    values[0].GetData(1).Val = 85;
                    Assert.True(oscill.AddPoint(values, true));
                }

                using (Bitmap bmp = Draw(oscill))
                {
                    Assert.True(CountPixels(bmp, Color.Lime) > 40);
                    // The disabled curve still gets a value at every point, so zero magenta pixels
                    // shows that Enable = false stops it from being drawn.
                    Assert.Equal(0, CountPixels(bmp, Color.Magenta));
                }
            }
        }

        [Fact]
        public void OscillMultyLine_DrawsEachCurveInItsOwnColour()
        {
            Color[] colors = { Color.Lime, Color.Magenta, Color.Cyan };
            using (Oscill_MultyLine oscill = new Oscill_MultyLine())
            {
                oscill.Size = new Size(400, 200);
                oscill.Clear();
                oscill.MaxPoints = 50;
                oscill.SetGroupMinMaxValue(0, 0, 100);
                for (int c = 0; c < colors.Length; c++)
                {
                    Assert.True(oscill.SetCurveProperties(0, c, Curve(colors[c], true)));
                }

                PointsData[] values = { new PointsData(), new PointsData() };
                for (int i = 0; i < 40; i++)
                {
                    for (int c = 0; c < colors.Length; c++)
                    {
                        // Curve c gets 60 + 12c plus 0 to 2, which gives the bands 60–62, 72–74
                        // and 84–86. These bands never overlap, so no curve paints over another.
                        values[0].GetData(c).Val = 60 + 12 * c + (i % 3);
                    }
                    Assert.True(oscill.AddPoint(values, true));
                }

                using (Bitmap bmp = Draw(oscill))
                {
                    foreach (Color color in colors)
                    {
                        // The colour name becomes the failure message and names the curve that was
                        // not drawn.
                        Assert.True(CountPixels(bmp, color) > 40, color.Name);
                    }
                }
            }
        }

        // Job 12: more points on the graph once the history has wrapped keeps the samples in
        // order, and the next sample goes after the newest.
        [Fact]
        public void History_GrowingAfterWrap_KeepsSamplesOldestFirst()
        {
            BrilatoDevice_HistoryParams_DataPointArray history = new BrilatoDevice_HistoryParams_DataPointArray(null);
            BrilatoDevice_HistoryParams_DataPoint point = new BrilatoDevice_HistoryParams_DataPoint(null);
            // Samples 0 to 103 are added, 104 in all, with Alloc(200) called just before the last
            // one.
            for (int i = 0; i <= 103; i++)
            {
                if (i == 103)
                    history.Alloc(200);
                // The same point object is reused with a new tag in KnownParams[1]; the expected
                // values require each Add to keep that sample's own value.
                point.KnownParams[1].Value = i;
                history.Add(point);
            }
            // Trace: values 3 to 102 before the grow mean the buffer had kept the newest 100 of
            // samples 0 to 102. Alloc(200) keeps those in order, and sample 103 lands after them,
            // giving 101 entries, oldest first.
            Assert.Equal(101, history.GetCount());
            for (int i = 0; i < 101; i++)
                Assert.Equal(i + 3, history.GetAt(i).KnownParams[1].Value);
        }

        /// <summary>
        /// Raw readings come in phases of 13: E, A, B. After a B reading the analyser starts on the
        /// next E; once two cycles are buffered, each new cycle gives 26 outputs of B - A, the first
        /// 13 corrected by +1/3 and the next 13 by -2/3 of the E change between cycles.
        /// </summary>
        [Fact]
        public void RawDataAnalyser_PhaseCycles_ReachTickCallbackAsCorrectedDifference()
        {
            Analyser analyser = new Analyser("");
            List<int> dADC = new List<int>();
            List<int> average = new List<int>();
            // Only the difference and the average filter output are recorded; the other seven
            // arguments are ignored.
            analyser._callOnTick = (d, analysed, avg, pulse, exp, smart, special, second, simulation) =>
            {
                dADC.Add(d);
                average.Add(avg);
            };

            analyser.OnTick(new RawAdcValue(0, RawAdcValue.tPhase.B));
            // Three cycles of 39 readings each, 13 per phase; only E changes, rising by 30 in the
            // third cycle.
            int[] ePhase = { 1000, 1000, 1030 };
            foreach (int e in ePhase)
            {
                for (int k = 0; k < 13; k++) analyser.OnTick(new RawAdcValue(e, RawAdcValue.tPhase.E));
                for (int k = 0; k < 13; k++) analyser.OnTick(new RawAdcValue(3000, RawAdcValue.tPhase.A));
                for (int k = 0; k < 13; k++) analyser.OnTick(new RawAdcValue(3500, RawAdcValue.tPhase.B));
            }

            // Trace: the first cycle only fills the buffer, so there are 2 × 26 = 52 outputs. In
            // cycle two E is unchanged, so all 26 outputs are 3500 − 3000 = 500. In cycle three E
            // rises by 30: the first 13 get 500 + 30/3 = 510 and the next 13 get 500 − 2·30/3 =
            // 480.
            Assert.Equal(52, dADC.Count);
            for (int i = 0; i < 26; i++) Assert.Equal(500, dADC[i]);
            for (int i = 26; i < 39; i++) Assert.Equal(510, dADC[i]);
            for (int i = 39; i < 52; i++) Assert.Equal(480, dADC[i]);
            // The average filter of a steady difference stays on it.
            Assert.Equal(500, average[25]);
        }

        [Theory]
        [InlineData(2.5f, 364)]
        [InlineData(1.0f, 156)]
        [InlineData(0.5f, 78)]
        [InlineData(0.1f, 26)]
        [InlineData(0.0f, 0)]
        public void RawDataAnalyser_Seconds2Readings_RoundsUpToWholeCycles(float seconds, int readings)
        {
            // Worked values: 1.0 s gives 156 readings and 0.5 s exactly half of that, 78; 0.1 s
            // gives 26, and 0.0 gives 0 rather than a whole cycle.
            Assert.Equal(readings, Analyser.Seconds2Readings(seconds));
        }

        /// <summary>
        /// The pulse filter cuts a step to RateLimitProc percent of the previous value, but never
        /// below RateLimitMin.
        /// </summary>
        [Theory]
        [InlineData(10500, 10000, 10100)] // 0.5 % of 10000 is 50, raised to the floor of 100
        [InlineData(10050, 10000, 10050)] // within the limit: passes
        [InlineData(9000, 10000, 9900)]   // downward step
        [InlineData(60000, 50000, 50250)] // 0.5 % of 50000 is 250, above the floor
        public void FilterPulse_LimitsStep(int input, int previous, int expected)
        {
            // Each case uses a fresh filter, so no state from an earlier step reaches Filter; the
            // previous output comes in as an argument.
            Analyser.FilterPulse filter = new Analyser.FilterPulse();
            filter.RateLimitProc = 0.5f;
            filter.RateLimitMin = 100;
            Assert.Equal(expected, filter.Filter(input, previous));
        }

        [Fact]
        public void FilterPulse_AfterDeadPeriodOfCuts_LetsTheStepThrough()
        {
            Analyser.FilterPulse filter = new Analyser.FilterPulse();
            filter.RateLimitProc = 0.5f;
            filter.RateLimitMin = 100;
            filter.DeadPeriod = 0.1f; // 26 readings

            int output = 0;
            // Trace: the output starts at 0, and each call is cut to a step of 100, because 0.5 %
            // of any output up to 2500 is at most 12.5, below the floor. After 26 cuts, one
            // DeadPeriod's worth, the output is 2600.
            for (int i = 1; i <= 26; i++)
            {
                output = filter.Filter(10000, output);
                Assert.Equal(100 * i, output);
            }
            // The 27th call passes the full 10000, so the filter counts consecutive cuts across
            // calls and is expected to stop cutting once they span the dead period.
            Assert.Equal(10000, filter.Filter(10000, output));
        }

        [Fact]
        public void RawDataSettings_SavedAndLoadedBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "galvo-rawdata-" + Guid.NewGuid().ToString("N"));
            // Exe does not exist under the fresh folder, so the first Save must create it; all
            // three files share it.
            string exe = Path.Combine(dir, "Exe");
            try
            {
                WindowCategoriesRawData_FilterSettings filter = new WindowCategoriesRawData_FilterSettings();
                filter.RawData_AverageFilter_TimeConstant = 1.5f;
                filter.RawData_PulseFilter_RateLimitMin = 250;
                filter.RawData_ExpFilter_Taps = 3;
                filter.FilePath2Analyse = "C:\\data\\raw.xls";
                Assert.True(filter.Save(Path.Combine(exe, "rawDataFilterParams.txt")));

                WindowCategoriesRawData_ViewSettings view = new WindowCategoriesRawData_ViewSettings();
                view.Scale = GraphSettings_Subband.tScale.Average;
                view.Deviation = 7.5f;
                view.PointsOnGraph = 600;
                view.ShowSmartFiltered = false;
                Assert.True(view.Save(Path.Combine(exe, "rawDataViewParams.txt")));

                WindowCategoriesExtraRawData_ViewSettings extraView = new WindowCategoriesExtraRawData_ViewSettings();
                extraView.Scale = GraphSettings_Subband.tScale.Fixed;
                extraView.MaxValue = 4000;
                Assert.True(extraView.Save(Path.Combine(exe, "ExtraRawDataViewParams.txt")));

                WindowCategoriesRawData_FilterSettings filter2 = WindowCategoriesRawData_FilterSettings.Load(Path.Combine(exe, "rawDataFilterParams.txt"));
                Assert.Equal(1.5f, filter2.RawData_AverageFilter_TimeConstant);
                Assert.Equal(250u, filter2.RawData_PulseFilter_RateLimitMin);
                Assert.Equal(3u, filter2.RawData_ExpFilter_Taps);
                // This value is never set here, and the test pins it to 0.5 after the round trip.
                Assert.Equal(0.5f, filter2.RawData_ExpFilter_TimeConstant);
                Assert.Equal("C:\\data\\raw.xls", filter2.FilePath2Analyse);

                WindowCategoriesRawData_ViewSettings view2 = WindowCategoriesRawData_ViewSettings.Load(Path.Combine(exe, "rawDataViewParams.txt"));
                Assert.Equal(GraphSettings_Subband.tScale.Average, view2.Scale);
                Assert.Equal(7.5f, view2.Deviation);
                Assert.Equal(600, view2.PointsOnGraph);
                Assert.False(view2.ShowSmartFiltered);
                // ShowADC is never set either, and it is expected to be true after loading.
                Assert.True(view2.ShowADC);

                WindowCategoriesExtraRawData_ViewSettings extraView2 = WindowCategoriesExtraRawData_ViewSettings.Load(Path.Combine(exe, "ExtraRawDataViewParams.txt"));
                Assert.Equal(GraphSettings_Subband.tScale.Fixed, extraView2.Scale);
                Assert.Equal(4000f, extraView2.MaxValue);
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
