/*
 * Holds the application's settings as a tree of plain objects rooted at AppSettings, which owns
 * one instance each of the Common, Graph, EtalonFlow, Calibration, ConnectionList,
 * ChosenCommunicationSettings and Manufacturer sections. Each class here sets its defaults in a
 * parameterless constructor and has CopyFrom and Equals methods that recurse into its children, so
 * copying or comparing the root walks the whole tree. CopyFrom writes into the child objects the
 * target already holds instead of replacing them, except in the connection arrays, whose elements
 * are rebuilt. Load and Save pass the whole root to Serializer.
 */
namespace GalvoVio {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    //
    using Communications;
    using CommonNamespace;
    using OscillNamespace;

    /// <summary>
    /// Calibration parameters: the mode, the number of samples to average, the Etalon
    /// frequencymeter index, two Etalon constant points, three thresholds and two flags.
    /// </summary>
    public class AppSettings_Calibration {
        /// <summary>
        /// Size is numerically 3, the count of the members declared before it.
        /// </summary>
        public enum tCalibrationType {
            Zero = 0,
            Top,
            Bottom,
            Size
        }
        private tCalibrationType _calibrationType;
        private int _averageSamplesCnt;
        private int _etalonFrequencymeter;
        private float _etalonConstLowerPoint;
        private float _etalonConstUpperPoint;
        private bool _useEtalonConst;
        private int _thresholdZero;
        private int _thresholdTop;
        private int _thresholdBottom;
        private bool _ask4EtalonEveryTime;
        public tCalibrationType CalibrationType { get { return _calibrationType; } set { _calibrationType = value; } }
        public int AverageSamplesCnt { get { return _averageSamplesCnt; } set { _averageSamplesCnt = value; } }
        public int EtalonFrequencymeter { get { return _etalonFrequencymeter; } set { _etalonFrequencymeter = value; } }
        public float EtalonConstLowerPoint { get { return _etalonConstLowerPoint; } set { _etalonConstLowerPoint = value; } }
        public float EtalonConstUpperPoint { get { return _etalonConstUpperPoint; } set { _etalonConstUpperPoint = value; } }
        public bool UseEtalonConst { get { return _useEtalonConst; } set { _useEtalonConst = value; } }
        public int ThresholdZero { get { return _thresholdZero; } set { _thresholdZero = value; } }
        public int ThresholdTop { get { return _thresholdTop; } set { _thresholdTop = value; } }
        public int ThresholdBottom { get { return _thresholdBottom; } set { _thresholdBottom = value; } }
        public bool Ask4EtalonEveryTime { get { return _ask4EtalonEveryTime; } set { _ask4EtalonEveryTime = value; } }
        public AppSettings_Calibration() {
            // default values
            _etalonConstLowerPoint = 0.5f;
            _etalonConstUpperPoint = 10.0f;
            _useEtalonConst = true;
            _averageSamplesCnt = 100;
            _etalonFrequencymeter = 0;
            _calibrationType = tCalibrationType.Zero;
            _thresholdZero = 100;
            _thresholdTop = 500000;
            _thresholdBottom = 5000;
            _ask4EtalonEveryTime = false;
        }

        /// <summary>
        /// Copies all ten fields one by one; src must not be null, because its fields are read
        /// directly.
        /// </summary>
        public void CopyFrom(AppSettings_Calibration src) {
            _etalonConstLowerPoint = src._etalonConstLowerPoint;
            _etalonConstUpperPoint = src._etalonConstUpperPoint;
            _useEtalonConst = src._useEtalonConst;
            _averageSamplesCnt = src._averageSamplesCnt;
            _etalonFrequencymeter = src._etalonFrequencymeter;
            _calibrationType = src._calibrationType;
            _thresholdZero = src._thresholdZero;
            _thresholdTop = src._thresholdTop;
            _thresholdBottom = src._thresholdBottom;
            _ask4EtalonEveryTime = src._ask4EtalonEveryTime;
        }

        /// <summary>
        /// Counts mismatching fields instead of returning at the first one, then reports equal only
        /// when the count is zero. Floats are compared exactly, so 0.5f and 0.50001f differ. This
        /// is an overload, not an override of object.Equals, so collections using default equality
        /// do not call it.
        /// </summary>
        public bool Equals(AppSettings_Calibration cmp) {
            int diff = 0;
            if (_etalonConstLowerPoint != cmp._etalonConstLowerPoint) diff++;
            if (_etalonConstUpperPoint != cmp._etalonConstUpperPoint) diff++;
            if (_useEtalonConst != cmp._useEtalonConst) diff++;
            if (_averageSamplesCnt != cmp._averageSamplesCnt) diff++;
            if (_etalonFrequencymeter != cmp._etalonFrequencymeter) diff++;
            if (_calibrationType != cmp._calibrationType) diff++;
            if (_thresholdZero != cmp._thresholdZero) diff++;
            if (_thresholdTop != cmp._thresholdTop) diff++;
            if (_thresholdBottom != cmp._thresholdBottom) diff++;
            if (_ask4EtalonEveryTime != cmp._ask4EtalonEveryTime) diff++;
            return diff == 0;
        }
    }

    /* --------------------------------------------------------------------------------*/

    public class AppSettings_Manufacturer {
        private string _T3CommPort;

        public string T3CommPort { get { return _T3CommPort; } set { _T3CommPort = value; } }
        public AppSettings_Manufacturer() {
            // default values
            _T3CommPort = "COM1";
        }

        public void CopyFrom(AppSettings_Manufacturer src) {
            _T3CommPort = src._T3CommPort;
        }

        /// <summary>
        /// string.Equals is ordinal and case-sensitive, so "COM1" and "com1" differ. A null port on
        /// cmp just compares unequal, but a null port on this instance throws
        /// NullReferenceException.
        /// </summary>
        public bool Equals(AppSettings_Manufacturer cmp) {
            int diff = 0;

            if (_T3CommPort.Equals(cmp._T3CommPort) == false) diff++;

            return diff == 0;
        }
    }

    /* --------------------------------------------------------------------------------*/
    public class AppSettings_EtalonFlow_Chanel {
        /// <summary>
        /// This is a static field rather than a const, so changing it at run time changes the
        /// default channel of every instance created afterwards.
        /// </summary>
        public static int MAX_FREQUENCYMETER_CHANNEL = 16;
        private string _ipaddress;
        private double _kweight;
        private int _chanel;
        public string Ipaddress { get { return _ipaddress; } set { _ipaddress = value; } }
        public double Kweight { get { return _kweight; } set { _kweight = value; } }
        public int Chanel { get { return _chanel; } set { _chanel = value; } }
        public AppSettings_EtalonFlow_Chanel() {
            _ipaddress = "0.0.0.0";
            _kweight = 1.0;
            _chanel = MAX_FREQUENCYMETER_CHANNEL;
        }
        public void CopyFrom(AppSettings_EtalonFlow_Chanel src) {
            _ipaddress = src._ipaddress;
            _kweight = src._kweight;
            _chanel = src._chanel;
        }
        /// <summary>
        /// The weight is a double compared exactly, and a null address on this instance throws.
        /// </summary>
        public bool Equals(AppSettings_EtalonFlow_Chanel cmp) {
            int diff = 0;

            if (_ipaddress.Equals(cmp._ipaddress) == false) diff++;
            if (_kweight != cmp._kweight) diff++;
            if (_chanel != cmp._chanel) diff++;

            return diff == 0;
        }
    }

    /* --------------------------------------------------------------------------------*/

    public class AppSettings_EtalonFlow {
        /// <summary>
        /// Sets the length of the channel array built by the constructor. Like the static channel
        /// limit above, it is read only at construction time.
        /// </summary>
        public static int MAX_FREQUENCYMETERS_CNT = 4;
        private bool _readoutFlowmeter;
        private AppSettings_EtalonFlow_Chanel[] _channels;
        private float _maxCalculationError;
        private int _maxSamplesCnt;
        public bool ReadoutFlowmeter { get { return _readoutFlowmeter; } set { _readoutFlowmeter = value; } }
        public AppSettings_EtalonFlow_Chanel[] Channels { get { return _channels; } set { _channels = value; } }
        public float MaxCalculationError { get { return _maxCalculationError; } set { _maxCalculationError = value; } }
        public int MaxSamplesCnt { get { return _maxSamplesCnt; } set { _maxSamplesCnt = value; } }
        public AppSettings_EtalonFlow() {
            // default values
            _readoutFlowmeter = false;
            // Fills every slot with a default channel, so CopyFrom and Equals can call into each
            // element without null checks.
            _channels = new AppSettings_EtalonFlow_Chanel[MAX_FREQUENCYMETERS_CNT];
            for (int i = 0; i < _channels.Length; ++i) {
                _channels[i] = new AppSettings_EtalonFlow_Chanel();
            }
            _maxCalculationError = 1.0f;
            _maxSamplesCnt = 100;
        }
        public void CopyFrom(AppSettings_EtalonFlow src) {
            _readoutFlowmeter = src._readoutFlowmeter;
            // The loop runs to this instance's array length and copies into the existing channel
            // objects. src must have at least that many non-null channels, or indexing throws.
            for (int i = 0; i < _channels.Length; ++i) {
                _channels[i].CopyFrom(src._channels[i]);
            }
            _maxCalculationError = src._maxCalculationError;
            _maxSamplesCnt = src._maxSamplesCnt;
        }
        public bool Equals(AppSettings_EtalonFlow cmp) {
            int diff = 0;
            int i;

            if (_readoutFlowmeter != cmp._readoutFlowmeter) diff++;
            // Each differing channel adds one to the count, so two changed channels give diff 2
            // and the result is false, the same as for one.
            for (i = 0; i < _channels.Length; ++i) {
                if (_channels[i].Equals(cmp._channels[i]) == false) diff++;
            }
            if (_maxCalculationError != cmp._maxCalculationError) diff++;
            if (_maxSamplesCnt != cmp._maxSamplesCnt) diff++;

            return diff == 0;
        }
    }

    /* --------------------------------------------------------------------------------*/
    public class GraphSettings_Subband {
        /// <summary>
        /// Size is numerically 3, the count of the scale modes before it.
        /// </summary>
        public enum tScale {
            Auto = 0,
            Fixed,
            Average,
            Size
        };
        private Brilato.BrilatoDevice_HistoryParams_Regular _dataSource;
        private tScale _scale;
        public float MinValue;
        public float MaxValue;
        public float Deviation;
        public Brilato.BrilatoDevice_HistoryParams_Regular DataSource { get { return _dataSource; } set { _dataSource = value; } }
        public tScale Scale { get { return _scale; } set { _scale = value; } }

        /// <summary>
        /// Internal, so only code in this assembly can create a subband. It starts on the Discharge
        /// data source with an empty name, auto scale, a range of -1000 to 1000 and a deviation of
        /// 2.
        /// </summary>
        internal GraphSettings_Subband() {
            _dataSource = new Brilato.BrilatoDevice_HistoryParams_Regular();
            _dataSource.Type = Brilato.BrilatoDevice_HistoryParams_Regular.tDataSource.Discharge;
            _dataSource.Name = "";
            _scale = tScale.Auto;
            MinValue = -1000;
            MaxValue = 1000; ;
            Deviation = 2;
        }

        /// <summary>
        /// DataSource is copied into this instance's existing data source object through its own
        /// CopyFrom, so both DataSource objects must be non-null.
        /// </summary>
        public void CopyFrom(GraphSettings_Subband src) {
            this.DataSource.CopyFrom(src.DataSource);
            this.Scale = src.Scale;
            this.MinValue = src.MinValue;
            this.MaxValue = src.MaxValue;
            this.Deviation = src.Deviation;
        }
        public bool Equals(GraphSettings_Subband cmp) {
            int diff = 0;

            if (_dataSource.Equals(cmp._dataSource) == false) diff++;
            if (_scale != cmp._scale) diff++;
            if (MinValue != cmp.MinValue) diff++;
            if (MaxValue != cmp.MaxValue) diff++;
            if (Deviation != cmp.Deviation) diff++;
            return diff == 0;
        }
    }
    /* --------------------------------------------------------------------------------*/

    public class AppSettings_Graph_Draw {
        private GraphSettings _graphSettings;
        private GraphSettings_Subband[] _subbandProperties;
        public GraphSettings GraphSettings { get { return _graphSettings; } set { _graphSettings = value; } }
        public GraphSettings_Subband[] SubbandProperties { get { return _subbandProperties; } set { _subbandProperties = value; } }
        public AppSettings_Graph_Draw() {
            // default values
            _graphSettings = new GraphSettings();
            // Creates exactly two subbands, each filled in, so CopyFrom and Equals can index slots
            // 0 and 1 directly.
            _subbandProperties = new GraphSettings_Subband[2];
            for (int i = 0; i < _subbandProperties.Length; ++i)
                _subbandProperties[i] = new GraphSettings_Subband();
        }

        /// <summary>
        /// Copies into the existing GraphSettings and subband objects. src must hold at least as
        /// many subbands as this instance.
        /// </summary>
        public void CopyFrom(AppSettings_Graph_Draw src) {
            this._graphSettings.CopyFrom(src._graphSettings);
            for (int i = 0; i < _subbandProperties.Length; ++i)
                this._subbandProperties[i].CopyFrom(src._subbandProperties[i]);
        }
        public bool Equals(AppSettings_Graph_Draw cmp) {
            int diff = 0, i;
            if (this._graphSettings.Equals(cmp._graphSettings) == false) diff++;
            for (i = 0; i < _subbandProperties.Length; ++i)
                if (this._subbandProperties[i].Equals(cmp._subbandProperties[i]) == false) diff++;

            return diff == 0;
        }
    }

    public class AppSettings_Graph {
        private int _pointsOnGraph;
        private AppSettings_Graph_Draw _graphSettingsEx;
        public int PointsOnGraph { get { return _pointsOnGraph; } set { _pointsOnGraph = value; } }
        public AppSettings_Graph_Draw GraphSettings { get { return _graphSettingsEx; } set { _graphSettingsEx = value; } }
        /// <summary>
        /// Defaults to 25 * 10 = 250 points and a fresh draw section.
        /// </summary>
        public AppSettings_Graph() {
            // default values
            PointsOnGraph = 25 * 10;
            _graphSettingsEx = new AppSettings_Graph_Draw();
        }
        public void CopyFrom(AppSettings_Graph src) {
            this.PointsOnGraph = src.PointsOnGraph;
            this._graphSettingsEx.CopyFrom(src._graphSettingsEx);
        }
        public bool Equals(AppSettings_Graph cmp) {
            int diff = 0;
            if (this.PointsOnGraph != cmp.PointsOnGraph) diff++;
            if (this._graphSettingsEx.Equals(cmp._graphSettingsEx) == false) diff++;

            return diff == 0;
        }
    }

    public class AppSettings_ConnectionArray {
        List<CommunicationSettings> _array;
        public List<CommunicationSettings> Array { get { return _array; } set { _array = value; } }
        public AppSettings_ConnectionArray() {
            _array = new List<CommunicationSettings>();
        }
        /// <summary>
        /// Clears the list and adds a new CommunicationSettings for each source entry, so later
        /// edits to src's entries do not reach this list. An empty src leaves this list empty.
        /// </summary>
        public void CopyFrom(AppSettings_ConnectionArray src) {
            _array.Clear();
            for (int i = 0; i < src.Array.Count; ++i) {
                CommunicationSettings p = new CommunicationSettings();
                p.CopyFrom(src.Array[i] as CommunicationSettings);
                _array.Add(p);
            }
        }
        public bool Equals(AppSettings_ConnectionArray cmp) {
            int diff = 0;
            int i;
            // A count mismatch adds one difference, and only the shared prefix is compared element
            // by element to stay in range. For counts 3 and 2: diff becomes 1, then items 0 and 1
            // are compared.
            int minSize = Math.Min(this._array.Count, cmp._array.Count);
            if (this._array.Count != cmp._array.Count) diff++;
            for (i = 0; i < minSize; ++i) {
                if (this._array[i].Equals(cmp._array[i]) == false) diff++;
            }
            return diff == 0;
        }
    }

    /// <summary>
    /// Keeps separate connection lists for direct, modem and IP network connections. Each list is
    /// copied and compared on its own.
    /// </summary>
    public class AppSettings_ConnectionList {
        private AppSettings_ConnectionArray _directArray;
        private AppSettings_ConnectionArray _modemArray;
        private AppSettings_ConnectionArray _ipnetArray;
        public AppSettings_ConnectionArray DirectArray { get { return _directArray; } set { _directArray = value; } }
        public AppSettings_ConnectionArray ModemArray { get { return _modemArray; } set { _modemArray = value; } }
        public AppSettings_ConnectionArray IpNetArray { get { return _ipnetArray; } set { _ipnetArray = value; } }
        public AppSettings_ConnectionList() {
            _directArray = new AppSettings_ConnectionArray();
            _modemArray = new AppSettings_ConnectionArray();
            _ipnetArray = new AppSettings_ConnectionArray();
        }

        public void CopyFrom(AppSettings_ConnectionList src) {
            this._directArray.CopyFrom(src._directArray);
            this._modemArray.CopyFrom(src._modemArray);
            this._ipnetArray.CopyFrom(src._ipnetArray);
        }
        public bool Equals(AppSettings_ConnectionList cmp) {
            int diff = 0;
            if (this._directArray.Equals(cmp._directArray) == false) diff++; ;
            if (this._modemArray.Equals(cmp._modemArray) == false) diff++; ;
            if (this._ipnetArray.Equals(cmp._ipnetArray) == false) diff++; ;
            return diff == 0;
        }
    }

    /// <summary>
    /// Device polling: ReadoutTout is the period of the readout cycle and of the graph timer in
    /// milliseconds; HistoryDepth is the number of samples kept for the graphs.
    /// </summary>
    public class AppSettings_Common {
        private int _readoutTout;
        private int _historyDepth;
        public int ReadoutTout { get { return _readoutTout; } set { _readoutTout = value; } }
        public int HistoryDepth { get { return _historyDepth; } set { _historyDepth = value; } }
        public AppSettings_Common() {
            // default values
            _readoutTout = 1000;
            _historyDepth = 1000;
        }
        public void CopyFrom(AppSettings_Common src) {
            _readoutTout = src._readoutTout;
            _historyDepth = src._historyDepth;
        }
        public bool Equals(AppSettings_Common cmp) {
            int diff = 0;
            if (_readoutTout != cmp._readoutTout) diff++;
            if (_historyDepth != cmp._historyDepth) diff++;
            return diff == 0;
        }
    }

    /* --------------------------------------------------------------------------------*/

    public class AppSettings {
        private AppSettings_Common _common;
        private AppSettings_Graph _graph;
        private AppSettings_EtalonFlow _etalonFlow;
        private AppSettings_Calibration _calibration;
        private AppSettings_ConnectionList _connectionList;
        private CommunicationSettings _chosenCommunicationSettings;
        private AppSettings_Manufacturer _manufacturer;
        public AppSettings_Common Common { get { return _common; } set { _common = value; } }
        public AppSettings_Graph Graph { get { return _graph; } set { _graph = value; } }
        public AppSettings_EtalonFlow EtalonFlow { get { return this._etalonFlow; } set { this._etalonFlow = value; } }
        public AppSettings_Calibration Calibration { get { return this._calibration; } set { this._calibration = value; } }
        public AppSettings_ConnectionList ConnectionList { get { return _connectionList; } set { _connectionList = value; } }
        public CommunicationSettings ChosenCommunicationSettings { get { return this._chosenCommunicationSettings; } set { this._chosenCommunicationSettings = value; } }
        public AppSettings_Manufacturer Manufacturer { get { return this._manufacturer; } set { this._manufacturer = value; } }
        /// <summary>
        /// Builds every section, so no property is null on a fresh instance, and CopyFrom and
        /// Equals can rely on it.
        /// </summary>
        public AppSettings() {
            _common = new AppSettings_Common();
            _graph = new AppSettings_Graph();
            _etalonFlow = new AppSettings_EtalonFlow();
            _calibration = new AppSettings_Calibration();
            _connectionList = new AppSettings_ConnectionList();
            _chosenCommunicationSettings = new CommunicationSettings();
            _manufacturer = new AppSettings_Manufacturer();
        }

        /// <summary>
        /// Each section is copied into the sub-object this instance already owns. References to
        /// Common, Graph and the other sections taken earlier stay valid and see the new values.
        /// </summary>
        public void CopyFrom(AppSettings src) {
            this._common.CopyFrom(src._common);
            this._graph.CopyFrom(src._graph);
            this._etalonFlow.CopyFrom(src._etalonFlow);
            this._calibration.CopyFrom(src._calibration);
            this._connectionList.CopyFrom(src._connectionList);
            // Reads src through its property, which returns the same field the other lines read
            // directly.
            this._chosenCommunicationSettings.CopyFrom(src.ChosenCommunicationSettings);
            this._manufacturer.CopyFrom(src._manufacturer);
        }
        /// <summary>
        /// Each section contributes at most one to the count, and the result is true only if all
        /// seven sections match.
        /// </summary>
        public bool Equals(AppSettings cmp) {
            int diff = 0;
            if (this._common.Equals(cmp._common) == false) diff++;
            if (this._graph.Equals(cmp._graph) == false) diff++;
            if (this._etalonFlow.Equals(cmp._etalonFlow) == false) diff++;
            if (this._calibration.Equals(cmp._calibration) == false) diff++;
            if (this._connectionList.Equals(cmp._connectionList) == false) diff++;
            if (this._chosenCommunicationSettings.Equals(cmp.ChosenCommunicationSettings) == false) diff++;
            if (this._manufacturer.Equals(cmp._manufacturer) == false) diff++;
            return diff == 0;
        }

        /// <summary>
        /// Casts whatever Serializer.Load returns: null comes back as null, and an object of
        /// another type throws InvalidCastException.
        /// </summary>
        public static AppSettings Load(string filename) {
            return (AppSettings)Serializer.Load(typeof(AppSettings), filename);
        }
        /// <summary>
        /// Returns Serializer.Save's result unchanged.
        /// </summary>
        public bool Save(string filename) {
            return Serializer.Save(this, filename);
        }
    }
}
