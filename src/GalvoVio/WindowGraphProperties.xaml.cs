using System;
using System.Collections.Generic;
using System.Windows;
using GalvoVio.Brilato;

namespace GalvoVio
{
    /// <summary>
    /// Position of a subband in AppSettings_Graph_Draw.SubbandProperties.
    /// </summary>
    public enum SubbandNumber
    {
        LEFT = 0,
        RIGHT = 1
    }

    /// <summary>
    /// Modal editor of one graph subband. The given subband is edited in place by the
    /// GraphSubbandProperties control, so callers pass a copy and keep it only when ShowDialog
    /// returns true.
    /// </summary>
    public partial class WindowGraphProperties : Window
    {
        public WindowGraphProperties(GraphSettings_Subband data, List<BrilatoDevice_CustomParam> custom)
        {
            InitializeComponent();
            graphSubbandProperties.Data = data;
            graphSubbandProperties.Custom = custom;
            graphSubbandProperties.Init();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // The control has already shown why a value was refused, so the dialog just stays open.
            if (graphSubbandProperties.GetValues())
            {
                DialogResult = true;
            }
        }
    }
}
