/*
 * An EventArgs that bundles state passed between parts of the application: the logger connection
 * status, a write-in-progress flag, and references to the main manager, the Main object and the
 * main window. It also carries a list of BrilatoDevice_WriteData items and the window that asked
 * for a write, together with an opaque context object.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CommonNamespace;
using static GalvoVio.Brilato.BrilatoDevice;

namespace GalvoVio.Source
{
    /// <summary>
    /// The properties do no validation, and every reference stays null until it is set.
    /// </summary>
    class InterParameters: EventArgs
    {
        ILoggerDescription.ConnectionStatus _connectionStatus;
        internal ILoggerDescription.ConnectionStatus ConnectionStatus
        {
            get { return _connectionStatus; }
            set { _connectionStatus = value; }
        }

        bool _writingActive;
        public bool WritingActive
        {
            get { return _writingActive; }
            set { _writingActive = value; }
        }

        MainManager _mainManager;
        internal MainManager MainManager
        {
            get { return _mainManager; }
            set { _mainManager = value; }
        }

        Main _main;
        internal Main Main
        {
            get { return _main; }
            set { _main = value; }
        }

        MainWindow _mainWnd;
        public MainWindow MainWnd
        {
            get { return _mainWnd; }
            set { _mainWnd = value; }
        }

        /// <summary>
        /// The getter returns the stored list itself, so changes made through WriteParamsLeft are
        /// seen by every holder of this instance.
        /// </summary>
        List<BrilatoDevice_WriteData> _writeParamsLeft;
        internal List<BrilatoDevice_WriteData> WriteParamsLeft
        {
            get { return _writeParamsLeft; }
            set { _writeParamsLeft = value; }
        }

        Window _params4WriteCaller; //окно параметров, которое просит выполнить запись в счетчик
        public Window Params4WriteCaller
        {
            get { return _params4WriteCaller; }
            set { _params4WriteCaller = value; }
        }

        /// <summary>
        /// Held as a plain object with no type checks, so the receiver has to cast it to whatever
        /// the caller stored.
        /// </summary>
        object _params4WriteCallerContext;
        public object Params4WriteCallerContext
        {
            get { return _params4WriteCallerContext; }
            set { _params4WriteCallerContext = value; }
        }
    }
}
