using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using CommonNamespace;

namespace GalvoVio {
    /// <summary>
    /// Starts the program: the string table of the default language, the splash, then MainWindow.
    /// Each language in Languages has its string table Resources/Lang/&lt;name&gt;.xaml.
    /// </summary>
    public partial class App : Application {
        private const string LangFolder = "Resources/Lang/";

        private static readonly List<CultureInfo> _languages = new List<CultureInfo>() {
            new CultureInfo( "ru-RU" ),
            new CultureInfo( "en-US" )
        };
        private static CultureInfo _language = _languages[0];
        // Texts of the current language. Replaced as a whole, so worker threads read it without a lock.
        private static volatile Dictionary<string, string> _strings;
        private static readonly string _startupPath = Path.GetDirectoryName( typeof( App ).Assembly.Location );
        private static readonly uint _appId = (uint)new Random().Next( int.MinValue, int.MaxValue );

        public static event EventHandler LanguageChanged;

        /// <summary>
        /// Program folder, without a trailing backslash.
        /// </summary>
        public static string StartupPath {
            get { return _startupPath; }
        }

        public static Window Splash { get; private set; }

        /// <summary>
        /// Languages[0] is the default one.
        /// </summary>
        public static List<CultureInfo> Languages {
            get { return _languages; }
        }

        /// <summary>
        /// Setting it merges the language's string table into the application resources, so every
        /// DynamicResource text follows, and raises LanguageChanged.
        /// </summary>
        public static CultureInfo Language {
            get { return _language; }
            set {
                if ( value == null ) throw new ArgumentNullException( "value" );
                if ( value.Equals( _language ) && _strings != null ) return;

                ResourceDictionary dict = new ResourceDictionary();
                dict.Source = new Uri( String.Format( "/GalvoVio;component/{0}{1}.xaml", LangFolder, value.Name ), UriKind.Relative );

                Dictionary<string, string> strings = new Dictionary<string, string>();
                foreach ( object key in dict.Keys ) {
                    strings[(string)key] = dict[key] as string;
                }

                Collection<ResourceDictionary> merged = Current.Resources.MergedDictionaries;
                ResourceDictionary old = null;
                foreach ( ResourceDictionary d in merged ) {
                    if ( d.Source != null && d.Source.OriginalString.Contains( LangFolder ) ) {
                        old = d;
                        break;
                    }
                }
                if ( old != null ) {
                    merged[merged.IndexOf( old )] = dict;
                } else {
                    merged.Add( dict );
                }

                Thread.CurrentThread.CurrentUICulture = value;
                Thread.CurrentThread.CurrentCulture = value;
                _language = value;
                _strings = strings;

                EventHandler handler = LanguageChanged;
                if ( handler != null ) {
                    handler( Current, EventArgs.Empty );
                }
            }
        }

        /// <summary>
        /// Text of the tag in the current language; the tag itself when the table has no such text.
        /// Callable from any thread.
        /// </summary>
        public static string GetString( string tag ) {
            Dictionary<string, string> strings = _strings;
            string text;
            if ( strings != null && strings.TryGetValue( tag, out text ) && text != null ) {
                return text;
            }
            return tag;
        }

        public static string GetAppName() {
            return StringProvider.GetString( StringProvider.AppName );
        }

        public static string GetAppVersion() {
            return StringProvider.GetString( StringProvider.AppVersion );
        }

        /// <summary>
        /// Software Id: drawn once per start, so a device can tell the requests of this run from
        /// those of an earlier one.
        /// </summary>
        public static uint GetAppId() {
            return _appId;
        }

        protected override void OnStartup( StartupEventArgs e ) {
            base.OnStartup( e );

            Language = Languages[0];

            Splash = new Window() {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = new TextBlock() {
                    Text = GetAppName() + Environment.NewLine + GetAppVersion(),
                    FontSize = 16,
                    Margin = new Thickness( 40, 30, 40, 30 )
                }
            };
            Splash.Show();
            // Lets the splash paint before the main window is built.
            Dispatcher.Invoke( DispatcherPriority.Render, new Action( delegate { } ) );

            GalvoVio.MainWindow window = new GalvoVio.MainWindow();
            // A second instance closes itself in its constructor; only the instance that holds the
            // lock makes itself the application's main window. Window_Loaded closes the splash.
            if ( MainWindow == window ) {
                window.Show();
            }
        }
    }
}
