using System;
using System.Windows;
using System.Windows.Controls;
using GalvoVio.Brilato;
using CommonNamespace;

namespace GalvoVio
{
    /// <summary>
    /// Interaction logic for WindowPiterflowDiagnostics.xaml
    /// </summary>
    public partial class WindowPiterflowDiagnostics : Window
    {
        private bool _service;
        private BrilatoDiagnosticsItem.BrilatoDiagnosticsItem_Data _data;
        /// <summary>
        /// The rows edit this copy; OK copies it back into _data, Cancel drops it.
        /// </summary>
        private BrilatoDiagnosticsItem.BrilatoDiagnosticsItem_Data _edit;
        private BrilatoDevice_Version _version;

        /// <summary>
        /// One BrilatoDiagnosticsItem row per NAMUR descriptor of the device: the T3 list for a T3,
        /// the SW list for any other device.
        /// </summary>
        internal WindowPiterflowDiagnostics(string title, bool service, BrilatoDiagnosticsItem.BrilatoDiagnosticsItem_Data data, BrilatoDevice_Version version)
        {
            InitializeComponent();
            _data = data;
            _service = service;
            _version = version;
            this.Title = title;
            _edit = new BrilatoDiagnosticsItem.BrilatoDiagnosticsItem_Data();
            CopyData(_data, _edit);
            SetData();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            CopyData(_edit, _data);
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private static void CopyData(BrilatoDiagnosticsItem.BrilatoDiagnosticsItem_Data src, BrilatoDiagnosticsItem.BrilatoDiagnosticsItem_Data dst)
        {
            dst.NamurCfg_Off = src.NamurCfg_Off;
            dst.NamurCfg_F = src.NamurCfg_F;
            dst.NamurCfg_F1 = src.NamurCfg_F1;
            dst.NamurCfg_F2 = src.NamurCfg_F2;
            dst.NamurCfg_M = src.NamurCfg_M;
            dst.NamurCfg_S = src.NamurCfg_S;
            dst.NamurCfg_C = src.NamurCfg_C;
        }

        private void SetData()
        {
            try
            {
                BrilatoDevice_Diagnostics diagnostics = new BrilatoDevice_Diagnostics();
                bool isT3 = (_version.DeviceType == (ushort)BrilatoDevice_Version.tDeviceType.BRILATO_T3);
                int count = isT3 ? diagnostics.GetNamurDescriptT3Cnt() : diagnostics.GetNamurDescriptSWCnt();

                stackPanelItems.Children.Clear();
                for (int i = 0; i < count; i++)
                {
                    BrilatoDevice_Diagnostics.BrilatoDevice_Diagnostics_NamurDescr descr =
                        isT3 ? diagnostics.GetNamurDescriptItemT3(i) : diagnostics.GetNamurDescriptItemSW(i);
                    if (descr != null)
                    {
                        stackPanelItems.Children.Add(new BrilatoDiagnosticsItem(descr, _edit, _service));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
