/*
 * A WPF control for editing a frequency meter's IP address, weight coefficient and channel. The
 * channel combo is filled once in the constructor. Reading a property turns the control's text or
 * selection into a value, with -1 or NaN standing for "nothing usable".
 */
using System.Windows;
using System.Windows.Controls;

using CommonNamespace;

namespace GalvoVio.Controls
{
    public partial class FrequencymeterProperties : UserControl
    {
        public string IpAddress
        {
            get { return textBoxIp.Text; }
            set { textBoxIp.Text = value; }
        }
        public double KWeight
        {
            get
            {
                // An empty box reads as 0. Text that FloatFormatter.GetD cannot parse reads as
                // NaN.
                try
                {
                    if (!textBoxKWeight.Text.Equals(""))
                    {
                        return FloatFormatter.GetD(textBoxKWeight.Text);
                    }

                    return 0;
                }
                catch (System.Exception) { return double.NaN; }
            }
            set
            {
                // NaN is written as an empty box, so reading it back gives 0 and not NaN.
                if (!double.IsNaN(value))
                {
                    textBoxKWeight.Text = FloatFormatter.SetD(value);
                }
                else
                {
                    textBoxKWeight.Text = "";
                }
            }
        }
        public int Channel
        {
            get
            {
                // Returns -1 when nothing is selected or the selected item is not a channel entry.
                if (comboChannel.SelectedIndex == -1) return -1;
                if (comboChannel.SelectedItem.GetType() == typeof(ComboBoxEtalonFlow_Chanel))
                {
                    return ((ComboBoxEtalonFlow_Chanel)comboChannel.SelectedItem).Chanel;
                }

                return -1;
            }
            set
            {
                int i;
                // Selects the first entry whose channel matches. If the loop ends without a match,
                // i equals Count and the selection is cleared.
                for (i = 0; i < comboChannel.Items.Count; i++)
                {
                    if (comboChannel.Items[i].GetType() == typeof(ComboBoxEtalonFlow_Chanel) &&
                        ((ComboBoxEtalonFlow_Chanel)comboChannel.Items[i]).Chanel == value)
                    {
                        comboChannel.SelectedItem = comboChannel.Items[i];
                        break;
                    }
                }
                if (i == comboChannel.Items.Count)
                {
                    comboChannel.SelectedItem = null;
                }
            }
        }

        public FrequencymeterProperties()
        {
            InitializeComponent();

            comboChannel.Items.Clear();
            // The loop runs up to MAX_FREQUENCYMETER_CHANNEL inclusive, so there is one extra
            // entry. With a maximum of 4, entries 0..3 show as 1..4, and entry 4 shows the
            // localized "No" string.
            for (int i = 0; i < AppSettings_EtalonFlow_Chanel.MAX_FREQUENCYMETER_CHANNEL + 1; i++)
            {
                comboChannel.Items.Add(new ComboBoxEtalonFlow_Chanel(i));
            }
        }

        private class ComboBoxEtalonFlow_Chanel
        {
            private int _chanel;
            public int Chanel
            {
                get
                {
                    return _chanel;
                }
                set
                {
                    _chanel = value;
                }
            }
            public ComboBoxEtalonFlow_Chanel(int chanel)
            {
                _chanel = chanel;
            }
            /// <summary>
            /// Channels are shown one-based, and any channel at or above the maximum shows the "No"
            /// text.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0}", (_chanel >= AppSettings_EtalonFlow_Chanel.MAX_FREQUENCYMETER_CHANNEL) ? StringProvider.GetString(StringProvider.No) : (_chanel + 1).ToString());
            }
        }
    }
}
