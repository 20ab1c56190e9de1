/*
 * Holds, in one process-wide instance, option flags and raw-data filter parameters that callers
 * read and write through Get. The instance is created on the first Get call. The constructor
 * repeats the field initializers' values and also zeroes the two prefilter fields that have none.
 */
using System;
using System.Xml.Serialization;
using GalvoVio.Brilato;
using GalvoVio.Presets;

namespace GalvoVio
{
    class DataExchanger
    {
        #region Singleton

        /// <summary>
        /// Stays null until the first Get call creates the instance; every later call returns that
        /// same object.
        /// </summary>
        private static DataExchanger _this = null;

        //private constructor to avoid client applications to use constructor
        private DataExchanger()
        {
            // Field initializers run before this body, so values assigned here win if the two ever
            // differ.
            _isT3with485 = false;
            _dontMakeConnection = false;
            _dontReadCurrentParams = false;
            _dontReadDebugParams = false;
            _readT3ADCQueue = false;
            _invertDTRRTS = false;

            RawData_AverageFilter_TimeConstant = 2.5f;

            RawData_PulseFilter_RateLimitProc = 0.5f;
            RawData_PulseFilter_RateLimitMin = 100;
            RawData_PulseFilter_DeadPeriod = 0.5f;
            RawData_PulseFilter_Prefilter = 0.0f;

            RawData_ExpFilter_Prefilter = 0.0f;
            RawData_ExpFilter_TimeConstant = 500.0f / 1000.0f; // 0.5 s 
            RawData_ExpFilter_Taps = 1;

            RawData_FilePath2Analyse = "";
        }
        internal static DataExchanger Get()
        {
            if (_this == null)
            {
                _this = new DataExchanger();
            }
            return _this;
        }
        #endregion

        #region Public
        private bool _isT3with485;
        public bool IsT3with485
        {
            get
            {
                return _isT3with485;
            }
            set
            {
                _isT3with485 = value;
            }
        }

        private bool _dontMakeConnection;
        public bool DontMakeConnection
        {
            get
            {
                return _dontMakeConnection;
            }
            set
            {
                _dontMakeConnection = value;
            }
        }
        private bool _dontReadCurrentParams;
        public bool DontReadCurrentParams
        {
            get
            {
                return _dontReadCurrentParams;
            }
            set
            {
                _dontReadCurrentParams = value;
            }
        }

        private bool _dontReadDebugParams;
        public bool DontReadDebugParams
        {
            get
            {
                return _dontReadDebugParams;
            }
            set
            {
                _dontReadDebugParams = value;
            }
        }

        private bool _readT3ADCQueue;
        public bool ReadT3ADCQueue
        {
            get
            {
                return _readT3ADCQueue;
            }
            set
            {
                _readT3ADCQueue = value;
            }
        }

        
        private bool _invertDTRRTS;
        public bool InvertDTRRTS
        {
            get
            {
                return _invertDTRRTS;
            }
            set
            {
                _invertDTRRTS = value;
            }
        }

        

        
        /// <summary>
        /// Enable service logging
        /// </summary>
        private bool _enableServiceLog;
        /// <summary>
        /// Read-only from outside. This class never assigns the backing field, so it reads false.
        /// </summary>
        public bool EnableServiceLog
        {
            get
            {
                return _enableServiceLog;
            }
        }

        /// <summary>
        /// Public mutable fields. Any caller holding the instance can change them, and the change
        /// is seen by every other caller.
        /// </summary>
        public float RawData_AverageFilter_TimeConstant = 2.5f;

        public float RawData_PulseFilter_RateLimitProc = 0.5f;
        public UInt32 RawData_PulseFilter_RateLimitMin = 100;
        public float RawData_PulseFilter_DeadPeriod = 0.5f;
        public float RawData_PulseFilter_Prefilter;

        public float RawData_ExpFilter_Prefilter;
        public float RawData_ExpFilter_TimeConstant = 500.0f / 1000.0f; // 0.5 s 
        public UInt32 RawData_ExpFilter_Taps = 1;

        public string RawData_FilePath2Analyse = "";
        #endregion
    }
}
