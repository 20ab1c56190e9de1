using System;
using System.Windows;

using System.Xml.Serialization;

namespace GalvoVio
{
    /// <summary>
    /// View settings of the extra raw-data window, saved to ExtraRawDataViewParams.txt: the left
    /// scale and the number of points on the graph.
    /// </summary>
    public class WindowCategoriesExtraRawData_ViewSettings
    {
        public GraphSettings_Subband.tScale Scale;
        public float MaxValue;
        public float MinValue;
        public float Deviation;
        public int PointsOnGraph;

        public WindowCategoriesExtraRawData_ViewSettings()
        {
            Scale = GraphSettings_Subband.tScale.Auto;
            MaxValue = 1000;
            MinValue = -1000;
            Deviation = 2;
            PointsOnGraph = 1000;
        }

        public static WindowCategoriesExtraRawData_ViewSettings Load(string filename)
        {
            return (WindowCategoriesExtraRawData_ViewSettings)CommonNamespace.Serializer.Load(typeof(WindowCategoriesExtraRawData_ViewSettings), filename);
        }

        public bool Save(string filename)
        {
            return CommonNamespace.Serializer.Save(this, filename);
        }
    }
}
