/*
 * Defines the routed UI commands that the menus and page buttons bind to, each created once as a
 * static readonly field with display text, a name, this class as owner and one keyboard shortcut.
 * The commands carry no behaviour of their own: a window or control that registers a
 * CommandBinding for one of them supplies the Executed and CanExecute handlers. The shortcut
 * raises the command on the focused element, and it routes up the element tree to that binding.
 */
using System.Windows;
using System.Windows.Input;

namespace GalvoVio
{
    /// <summary>
    /// Every field is set when the class is first used and never replaced, so bindings and menu
    /// items all refer to the same instances. Shortcuts must stay unique: F1 through F12 are each
    /// taken by exactly one command here, so a new command needs a key combination with modifiers.
    /// </summary>
    public static class CustomCommands
    {
        // File Menu
        public static readonly RoutedUICommand ExitApp =
            new RoutedUICommand("ExitApp (text)", "ExitApp (name)", typeof(CustomCommands),
            new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.X, ModifierKeys.Control) }));

        // Connection Menu
        public static readonly RoutedUICommand Connect =
            new RoutedUICommand("Connect (text)", "Connect (name)", typeof(CustomCommands),
            new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.F5) }));

        // View Menu
        public static readonly RoutedUICommand AppSettings =
            new RoutedUICommand("AppSettings (text)", "AppSettings (name)", typeof(CustomCommands),
            new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.F2) }));

        /// <summary>
        /// A MenuItem whose Command is one of these and that has no Header of its own shows the
        /// command's Text, such as this "(text)" string, and shows the first key gesture, here F9,
        /// as its shortcut text.
        /// </summary>
        public static readonly RoutedUICommand DiagnosticsSetup =
            new RoutedUICommand("DiagnosticsSetup (text)", "DiagnosticsSetup (name)", typeof(CustomCommands),
            new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.F9) }));

        public static readonly RoutedUICommand ResetAccessLevel =
            new RoutedUICommand("ResetAccessLevel (text)", "ResetAccessLevel (name)", typeof(CustomCommands),
            new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.F10) }));

        public static readonly RoutedUICommand NewUserPassword =
            new RoutedUICommand("NewUserPassword (text)", "NewUserPassword (name)", typeof(CustomCommands),
            new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.F11) }) );

        // Help Menu
        public static readonly RoutedUICommand HelpAbout =
            new RoutedUICommand("HelpAbout (text)", "HelpAbout (name)", typeof(CustomCommands),
            new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.F12) }));

        public static readonly RoutedUICommand HelpContent =
            new RoutedUICommand("HelpContent (text)", "HelpContent (name)", typeof(CustomCommands),
            new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.F1) }));

        // Page Buttons
        public static readonly RoutedUICommand ResetGraph =
            new RoutedUICommand("ResetGraph (text)", "ResetGraph (name)", typeof(CustomCommands),
            new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.F8) }));

        /// <summary>
        /// Page-button commands use the same shortcut scheme as the menus, so F4 works wherever
        /// focus sits inside an element tree that has a binding for this command.
        /// </summary>
        public static readonly RoutedUICommand ConnectionList =
            new RoutedUICommand("ConnectionList (text)", "ConnectionList (name)", typeof(CustomCommands),
            new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.F4) }));

        /// <summary>
        /// The two modifiers are combined as flags, so Ctrl and Shift must both be held with S,
        /// which keeps this apart from plain Ctrl+S.
        /// </summary>
        public static readonly RoutedUICommand DataSave =
            new RoutedUICommand("DataSave (text)", "DataSave (name)", typeof(CustomCommands),
            new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift) }));

        public static readonly RoutedUICommand DataOpenAndWrite =
            new RoutedUICommand("DataOpenAndWrite (text)", "DataOpenAndWrite (name)", typeof(CustomCommands),
            new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.O, ModifierKeys.Control | ModifierKeys.Shift) }));

        public static readonly RoutedUICommand GraphSettings =
            new RoutedUICommand("GraphSettings (text)", "GraphSettings (name)", typeof(CustomCommands),
            new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.F7) }));

        public static readonly RoutedUICommand LoggerList =
            new RoutedUICommand("LoggerList (text)", "LoggerList (name)", typeof(CustomCommands),
            new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.F3) }));

        public static readonly RoutedUICommand RestoreInitialBattery =
            new RoutedUICommand("NewUserPassword (text)", "NewUserPassword (name)", typeof(CustomCommands),
            new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.F6) }));
    }
}
