/*
 * A log window that appends text from any thread, keeps its size and position in a settings file,
 * and hides instead of closing. The constructor loads the settings, creating and saving defaults
 * when loading yields null, and applies them. Only after that does it set _isInited, so the size
 * and location events raised while the settings are applied do not write back half-applied values.
 * A close is cancelled and turned into hiding until Kill sets _isClose. AddLine marshals to the UI
 * thread and trims the text box once its text grows past MaxTextLength.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace GalvoVio
{
    /// <summary>
    /// Interaction logic for MonitorWindow.xaml
    /// </summary>
    public partial class MonitorWindow : Window
    {
        /// <summary>
        /// Set only by Kill; while false, Window_Closing cancels the close and AddLine keeps
        /// accepting text.
        /// </summary>
        bool _isClose = false;
        bool _isInited = false;
        CommonNamespace.MonitorSettings _monitorSettings;
        int _linesCnt;

        bool _myIsVisible;
        public bool MyIsVisible
        {
            get { return _myIsVisible; }
            set { _myIsVisible = value; }
        }

        /// <summary>
        /// Character count at which AddLine trims the oldest text.
        /// </summary>
        const int MaxTextLength = 512000;

        string _workFolder = "";
        int _linesCntMax = 5000;

        public MonitorWindow()
        {
            // Must be set before ReStoreMonitorSettings runs, because the settings path is built
            // from it.
            _workFolder = App.StartupPath;

            InitializeComponent();

            if ((_monitorSettings = ReStoreMonitorSettings()) == null)
            {
                _monitorSettings = new CommonNamespace.MonitorSettings();
                StoreMonitorSettings(_monitorSettings);
            }
            
            InitWindowData();

            _isInited = true; 
        }

        #region Сохранение положения окна в программно независимом файле

        /// <summary>
        /// Папка с параметрами выполняемого файла
        /// </summary>
        public string FOLDER_Settings
        {
            // For a startup folder F, the settings file resolves to
            // F\Settings\Exe\monitorsettings.txt.
            get { return _workFolder + @"\Settings"; }
        }
        public string FOLDER_Settings_Exe
        {
            get { return FOLDER_Settings + @"\Exe"; }
        }

        /// <summary>
        /// Файл с настройками монитора
        /// </summary>
        public string PATH_MonitorSettings
        {
            get { return FOLDER_Settings_Exe + @"\monitorsettings.txt"; }
        }

        public CommonNamespace.MonitorSettings ReStoreMonitorSettings()
        {
            CommonNamespace.MonitorSettings monitorSettings = null;

            // A null result makes the constructor create and store default settings.
            monitorSettings = CommonNamespace.MonitorSettings.Load(PATH_MonitorSettings);

            return monitorSettings;
        }

        public void StoreMonitorSettings(CommonNamespace.MonitorSettings monitorSettings)
        {
            monitorSettings.Save(PATH_MonitorSettings);
        }

        #endregion

        #region Обработчики событий

        private void InitWindowData()
        {
            if (_monitorSettings != null)
            {
                this.Width = _monitorSettings.Width;
                this.Height = _monitorSettings.Height;
                this.Left = _monitorSettings.XPos;
                this.Top = _monitorSettings.YPos;

                // The window shows itself from the constructor only when the stored Visible flag
                // is set.
                if (_monitorSettings.Visible)
                    this.Show();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_isClose)
            {
                OnPositionChanged(false);
                // Unless Kill started the close, the current geometry is saved with Visible false
                // and the close is cancelled, so the same instance can be shown again.
                e.Cancel = true;

                this.Hide();

            }
        }

        private void OnPositionChanged(bool IsVisible)
        {
            // Skipped until the constructor finishes, so the events fired by InitWindowData's
            // property assignments do not store partly applied values.
            if (_isInited)
            {
                _monitorSettings.Width = this.Width;
                _monitorSettings.Height = this.Height;
                _monitorSettings.XPos = this.Left;
                _monitorSettings.YPos = this.Top;
                _monitorSettings.Visible = IsVisible;

                StoreMonitorSettings(_monitorSettings);
            }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Location and size changes are saved at once, and each event writes the file.
            OnPositionChanged(this.IsVisible);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnPositionChanged(this.IsVisible);
        }

        #endregion

        /// <summary>
        /// Закрыть окно монитора
        /// </summary>
        public void Kill()
        {
            // The flag must be set before Close so that Window_Closing lets the close through.
            _isClose = true;
            this.Close();
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only becoming visible is saved here; Window_Closing records Visible as false when a
            // close hides the window.
            if (this.IsVisible)
                OnPositionChanged(this.IsVisible);

            _myIsVisible = this.IsVisible;
        }


        /// <summary>
        /// Добавление новой строки
        /// </summary>
        /// <param name="str"></param>
        public void AddLine(string str)
        {
            try
            {
                if (!_isClose)
                {
                    // On the UI thread the text is handled directly; otherwise the call re-enters
                    // AddLine through the dispatcher.
                    if (this.Dispatcher.CheckAccess())
                    {
                        int l;
                        int resetIndex = -1;

                        try
                        {

                            // str is appended as given, so callers supply their own line breaks.
                            textBox.AppendText(str);

                            l = textBox.Text.Length;
                            if (l >= MaxTextLength)
                            {
                                int moveSize = 384000;
                                // Searches for a line break from index 128000 (512000 - 384000)
                                // onward so the cut falls on a line boundary; e.g. a
                                // 512010-character text with a break at 128050 loses its first
                                // 128052 characters, leaving 383958.
                                resetIndex = textBox.Text.IndexOf("\r\n", MaxTextLength - moveSize);
                                if (resetIndex != -1)
                                {
                                    int resetSize = resetIndex + "\r\n".Length;
                                    textBox.Text = textBox.Text.Remove(0, resetSize);
                                }
                                else
                                {
                                    // With no line break after that point, exactly the first
                                    // 128000 characters are dropped.
                                    textBox.Text = textBox.Text.Remove(0, MaxTextLength - moveSize);
                                }
                            }

                            textBox.ScrollToEnd();
                        }
                        catch (Exception exp)
                        {
                            // Any failure while appending or trimming replaces the whole log with
                            // the error message.
                            textBox.Text = exp.Message + "\r\n";
                            _linesCnt = 1;
                        }
                    }
                    else
                    {
                        if (this.IsInitialized && !_isClose)
                        {
                            // Invoke is synchronous, so the calling thread waits until the UI
                            // thread has appended the text.
                            this.Dispatcher.Invoke(new AddLineDelegate(AddLine), new object[] { str });
                        }

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private delegate void AddLineDelegate(string str);

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            textBox.Text = "";
            // Clearing the log from the menu also resets the line counter.
            _linesCnt = 0;
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();


                dlg.Filter = string.Format("{0}(*.txt)|*.txt", "Logs");
                // A new dialog's InitialDirectory is empty, so the dialog opens in the startup
                // folder.
                if (dlg.InitialDirectory == "")
                    dlg.InitialDirectory = App.StartupPath;

                if (dlg.ShowDialog().Value)
                {
                    // Writes the full current log text and overwrites any existing file of that
                    // name.
                    System.IO.File.WriteAllText(dlg.FileName, textBox.Text);
                }
            }
            catch (Exception exp)
            {
                // Any failure, such as a path that cannot be written, is reported in a warning box
                // instead of propagating.
                System.Windows.MessageBox.Show(exp.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"),
                                                   MessageBoxButton.OK,
                                                       MessageBoxImage.Warning);
            }

        }
    }
}
