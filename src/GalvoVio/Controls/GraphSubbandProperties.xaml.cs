/*
 * A WPF control that edits one GraphSettings_Subband: its data source, scale type, minimum,
 * maximum and deviation. The caller sets Data, and optionally Custom, before calling Init. Init
 * fills the two combo boxes and the text boxes from Data. GetValues writes the user's choices back
 * into that same Data object. It returns false after showing a message when a selection is missing
 * or a value fails.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using GalvoVio.Brilato;
using CommonNamespace;

namespace GalvoVio.Controls
{
    public partial class GraphSubbandProperties : UserControl
    {
        private GraphSettings_Subband _data;
        /// <summary>
        /// Custom parameters whose non-empty names are offered as extra data sources after the
        /// built-in ones.
        /// </summary>
        private List<BrilatoDevice_CustomParam> _custom;

        public delegate void SetDefaultsDelegate(object properties);
        public SetDefaultsDelegate OnSetDefaults = null;

        /// <summary>
        /// These hold the combo items built by Init, so the selected item can be set by reference.
        /// </summary>
        private List<WindowGraphProperties_ComboSource> _comboDataSource;
        private List<WindowGraphProperties_ComboScale> _comboDataScale;

        public GraphSettings_Subband Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }
        public List<BrilatoDevice_CustomParam> Custom
        {
            get
            {
                return _custom;
            }
            set
            {
                _custom = value;
            }
        }

        public GraphSubbandProperties()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows a warning box whose caption is the localized exception title.
        /// </summary>
        private void ShowExceptionMessageBox(string msg)
        {
            MessageBox.Show(msg, (String)StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        private void ShowInformationMessageBox(string msg)
        {
            MessageBox.Show(msg, (String)StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Information);
        }
        /// <summary>
        /// Builds the "parameter not chosen" text with the parameter name in quotes after it.
        /// </summary>
        private string FormatNotChosenMessage(string parameter)
        {
            return String.Format("{0} (\"{1}\")", StringProvider.GetString("AppSettings_ParameterNotChosen"), parameter);
        }

        /// <summary>
        /// A null Data makes the matching below throw. That error is shown in a message box, and
        /// the controls stay partly filled.
        /// </summary>
        internal void Init()
        {
            try
            {
                int i;
                int indexToSelect = -1;

                _comboDataSource = new List<WindowGraphProperties_ComboSource>();
                // Adds one entry for each built-in source value below Size, each with an empty
                // name.
                for (i = 0; i < (int)BrilatoDevice_HistoryParams_Regular.tDataSource.Size; i++)
                {
                    BrilatoDevice_HistoryParams_Regular regular = new BrilatoDevice_HistoryParams_Regular();
                    regular.Type = (BrilatoDevice_HistoryParams_Regular.tDataSource)i;
                    regular.Name = "";
                    _comboDataSource.Add(new WindowGraphProperties_ComboSource(regular));
                }
                if (_custom != null)
                {
                    for (i = 0; i < _custom.Count; i++)
                    {
                        if (!_custom[i].Name.Equals(""))
                        {
                            BrilatoDevice_HistoryParams_Regular regular = new BrilatoDevice_HistoryParams_Regular();
                            // Custom entries use Size as their type, which marks them as custom.
                            // Entries with an empty name are skipped.
                            regular.Type = BrilatoDevice_HistoryParams_Regular.tDataSource.Size;
                            regular.Name = _custom[i].Name;
                            _comboDataSource.Add(new WindowGraphProperties_ComboSource(regular));
                        }
                    }
                }

                indexToSelect = -1;
                comboBoxDataSource.Items.Clear();
                for (i = 0; i < _comboDataSource.Count; i++)
                {
                    comboBoxDataSource.Items.Add(_comboDataSource[i]);
                    // A built-in type in Data (below Size) is matched by Type. A custom type (Size
                    // or above) is matched by Name. Only the first match is kept. If nothing
                    // matches, the combo is left unselected.
                    if ((indexToSelect == -1) &&
                        (((int)_data.DataSource.Type < (int)BrilatoDevice_HistoryParams_Regular.tDataSource.Size) && (_comboDataSource[i].Data.Type == _data.DataSource.Type) ||
                        ((int)_data.DataSource.Type >= (int)BrilatoDevice_HistoryParams_Regular.tDataSource.Size) && _data.DataSource.Name.Equals(_comboDataSource[i].Data.Name)))
                    {
                        indexToSelect = i;
                    }
                }
                if (indexToSelect != -1)
                {
                    comboBoxDataSource.SelectedItem = _comboDataSource[indexToSelect];
                }

                indexToSelect = -1;
                comboBoxScale.Items.Clear();
                _comboDataScale = new List<WindowGraphProperties_ComboScale>();
                // Adds one item for each scale value below Size and selects the one equal to
                // Data.Scale.
                for (i = 0; i < (int)GraphSettings_Subband.tScale.Size; i++)
                {
                    WindowGraphProperties_ComboScale scale = new WindowGraphProperties_ComboScale((GraphSettings_Subband.tScale)i);
                    _comboDataScale.Add(scale);
                    comboBoxScale.Items.Add(scale);

                    if (scale.Data == _data.Scale)
                    {
                        indexToSelect = i;
                    }
                }
                if (indexToSelect != -1)
                {
                    comboBoxScale.SelectedItem = _comboDataScale[indexToSelect];
                }

                // Values are shown with two decimals in F2 format; for example, 3.14159 shows as
                // "3.14".
                textBoxMinValue.Text = FloatFormatter.Set(_data.MinValue, "F2");
                textBoxMaxValue.Text = FloatFormatter.Set(_data.MaxValue, "F2");
                textBoxDeviation.Text = FloatFormatter.Set(_data.Deviation, "F2");
            }
            catch (Exception ex)
            {
                ShowExceptionMessageBox(ex.Message);
            }
        }

        internal bool GetValues()
        {
            // A missing Data returns false without any message.
            if (_data == null) return false;

            try
            {
                if (comboBoxDataSource.SelectedItem != null)
                {
                    // The selection is written into the existing DataSource through CopyFrom, and
                    // the reference is not replaced. The checks run in order, so if a later check
                    // fails, the fields set before it keep their new values.
                    _data.DataSource.CopyFrom(((WindowGraphProperties_ComboSource)comboBoxDataSource.SelectedItem).Data);
                }
                else
                {
                    ShowInformationMessageBox(FormatNotChosenMessage(StringProvider.GetString("GraphPropertiesDlg_DataSource")));
                    return false;
                }

                if (comboBoxScale.SelectedItem != null)
                {
                    _data.Scale = ((WindowGraphProperties_ComboScale)comboBoxScale.SelectedItem).Data;
                }
                else
                {
                    ShowInformationMessageBox(FormatNotChosenMessage(StringProvider.GetString("GraphPropertiesDlg_ScaleType")));
                    return false;
                }

                // If parsing a box throws, the exception box is shown and false is returned.
                // Fields parsed before it stay updated.
                _data.MinValue = FloatFormatter.Get(textBoxMinValue.Text);
                _data.MaxValue = FloatFormatter.Get(textBoxMaxValue.Text);
                _data.Deviation = FloatFormatter.Get(textBoxDeviation.Text);
            }
            catch (Exception ex)
            {
                ShowExceptionMessageBox(ex.Message);
                return false;
            }

            return true;
        }

        private class WindowGraphProperties_ComboSource
        {
            private BrilatoDevice_HistoryParams_Regular _data;
            public BrilatoDevice_HistoryParams_Regular Data
            {
                get
                {
                    return _data;
                }
            }
            internal WindowGraphProperties_ComboSource(BrilatoDevice_HistoryParams_Regular data)
            {
                _data = data;
            }
            /// <summary>
            /// Built-in types map to localized names. Custom entries (type Size) show their own
            /// name, or "error" if that name is empty.
            /// </summary>
            public override string ToString()
            {
                switch (_data.Type)
                {
                    case BrilatoDevice_HistoryParams_Regular.tDataSource.None:
                        return StringProvider.GetString("GraphPropertiesDlg_DataSource_None");
                    case BrilatoDevice_HistoryParams_Regular.tDataSource.Discharge:
                        return StringProvider.GetString("GraphPropertiesDlg_DataSource_Discharge");
                    case BrilatoDevice_HistoryParams_Regular.tDataSource.ADC:
                        return StringProvider.GetString("GraphPropertiesDlg_DataSource_ADC");
                    case BrilatoDevice_HistoryParams_Regular.tDataSource.InductorCurrent:
                        return StringProvider.GetString("GraphPropertiesDlg_DataSource_InductorCurrent");
                    case BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon1:
                        return StringProvider.GetString("GraphPropertiesDlg_DataSource_Etalon1");
                    case BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon2:
                        return StringProvider.GetString("GraphPropertiesDlg_DataSource_Etalon2");
                    case BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon3:
                        return StringProvider.GetString("GraphPropertiesDlg_DataSource_Etalon3");
                    case BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon4:
                        return StringProvider.GetString("GraphPropertiesDlg_DataSource_Etalon4");
                    default:
                        if (!_data.Name.Equals(""))
                        {
                            return _data.Name;
                        }
                        return "error";
                }
            }
        }

        private class WindowGraphProperties_ComboScale
        {
            private GraphSettings_Subband.tScale _data;
            public GraphSettings_Subband.tScale Data
            {
                get
                {
                    return _data;
                }
            }
            internal WindowGraphProperties_ComboScale(GraphSettings_Subband.tScale data)
            {
                _data = data;
            }
            /// <summary>
            /// Each scale value maps to a localized caption. Any other value shows "error".
            /// </summary>
            public override string ToString()
            {
                switch (_data)
                {
                    case GraphSettings_Subband.tScale.Auto:
                        return StringProvider.GetString("GraphProperties_CurveScaleMinMax");
                    case GraphSettings_Subband.tScale.Fixed:
                        return StringProvider.GetString("GraphProperties_CurveScaleFixed");
                    case GraphSettings_Subband.tScale.Average:
                        return StringProvider.GetString("GraphProperties_CurveScaleAverage");
                    default:
                        return "error";
                }
            }
        }
    }
}
