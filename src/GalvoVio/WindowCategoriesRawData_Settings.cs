using System;
using System.Windows;

using System.Xml.Serialization;

using OscillNamespace;

namespace GalvoVio
{
    /// <summary>
    /// Filter settings of the raw-data window, saved to rawDataFilterParams.txt. The defaults are
    /// the ones DataExchanger starts with.
    /// </summary>
    public class WindowCategoriesRawData_FilterSettings
    {
        public float RawData_AverageFilter_TimeConstant;

        public float RawData_PulseFilter_RateLimitProc;
        public UInt32 RawData_PulseFilter_RateLimitMin;
        public float RawData_PulseFilter_DeadPeriod;
        public float RawData_PulseFilter_Prefilter;

        public float RawData_ExpFilter_Prefilter;
        public float RawData_ExpFilter_TimeConstant;
        public UInt32 RawData_ExpFilter_Taps;

        public string FilePath2Analyse;

        public WindowCategoriesRawData_FilterSettings()
        {
            RawData_AverageFilter_TimeConstant = 2.5f;

            RawData_PulseFilter_RateLimitProc = 0.5f;
            RawData_PulseFilter_RateLimitMin = 100;
            RawData_PulseFilter_DeadPeriod = 0.5f;
            RawData_PulseFilter_Prefilter = 0.0f;

            RawData_ExpFilter_Prefilter = 0.0f;
            RawData_ExpFilter_TimeConstant = 500.0f / 1000.0f; // 0.5 s
            RawData_ExpFilter_Taps = 1;

            FilePath2Analyse = "";
        }

        public static WindowCategoriesRawData_FilterSettings Load(string filename)
        {
            return (WindowCategoriesRawData_FilterSettings)CommonNamespace.Serializer.Load(typeof(WindowCategoriesRawData_FilterSettings), filename);
        }

        public bool Save(string filename)
        {
            return CommonNamespace.Serializer.Save(this, filename);
        }
    }

    /// <summary>
    /// View settings of the raw-data window, saved to rawDataViewParams.txt: the left scale, the
    /// number of points on the graph and which of the six curves are shown.
    /// </summary>
    public class WindowCategoriesRawData_ViewSettings
    {
        public GraphSettings_Subband.tScale Scale;
        public float MaxValue;
        public float MinValue;
        public float Deviation;
        public int PointsOnGraph;

        public bool ShowADC;
        public bool ShowAverage;
        public bool ShowPulseFiltered;
        public bool ShowDampFiltered;
        public bool ShowSmartFiltered;
        public bool ShowSpecial;

        public WindowCategoriesRawData_ViewSettings()
        {
            Scale = GraphSettings_Subband.tScale.Auto;
            MaxValue = 1000;
            MinValue = -1000;
            Deviation = 2;
            PointsOnGraph = 1000;

            ShowADC = true;
            ShowAverage = true;
            ShowPulseFiltered = true;
            ShowDampFiltered = true;
            ShowSmartFiltered = true;
            ShowSpecial = true;
        }

        public static WindowCategoriesRawData_ViewSettings Load(string filename)
        {
            return (WindowCategoriesRawData_ViewSettings)CommonNamespace.Serializer.Load(typeof(WindowCategoriesRawData_ViewSettings), filename);
        }

        public bool Save(string filename)
        {
            return CommonNamespace.Serializer.Save(this, filename);
        }
    }

    /// <summary>
    /// The main graph settings with six curves on the left of the layout, one for each curve of
    /// WindowCategoriesRawData.tGraph.
    /// </summary>
    class RawDataGraphDraw : AppSettings_Graph_Draw
    {
        private const int LEFT_CURVES_CNT = 6;

        public RawDataGraphDraw()
        {
            GraphPropertiesLayout layout = GraphSettings.Layout;

            layout.PropL = new CurvePropertiesLayout[LEFT_CURVES_CNT];
            for (int i = 0; i < layout.PropL.Length; i++)
            {
                layout.PropL[i] = new CurvePropertiesLayout();
            }
            // Gives the six left curves their own colours from the layout palette.
            layout.SetDefaults();
        }
    }
}
