/*
 * Turns a stream of raw ADC readings tagged with phases E, A and B into filtered difference
 * values, and logs each stage to tab-separated files. OnTick waits for a B reading and then the
 * first E reading after it. From then on it numbers every reading within its phase run and copies
 * it into a 78-slot window that holds two cycles of 13 E, 13 A and 13 B readings. When a cycle
 * ends it fits a line to each phase block; once two cycles are buffered it forms 26
 * drift-corrected B−A differences, runs each through FilterCascade (average, rate limiter,
 * exponential filter and the adaptive FilterSmart) and hands the results to the _callOnTick
 * delegate. OnStart opens fresh logs and resets the sync, CheckSettings re-reads the filter
 * settings from DataExchanger on every reading, and TestAlgo replays a recorded file through the
 * same path.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;

using CommonNamespace;

using GalvoVio.Brilato;

namespace GalvoVio.RawDataAnalyser
{
    /// <summary>
    /// Holds the sync state, the reading window, the filter chain and the open log files for one
    /// reading stream; OnStart, OnTick and TestAlgo all work on this shared state.
    /// </summary>
    class RawDataAnalyser
    {
        /// <summary>
        /// Receives one emitted value per call. OnTick passes the corrected difference, the
        /// validated difference, the cascade's average and pulse outputs, FilterSmart's short-term
        /// prediction in the ExpFiltered slot, FilterSmart's output, FilterSmart's rate-limited
        /// input as Special, true on every 144th value as Second, and whether the call comes from a
        /// TestAlgo replay.
        /// </summary>
        public delegate void OnTickDelegate(int dADC, int dADCanalysed, int AverageFiltered, int PulseFiltered, int ExpFiltered, int SmartFiltered, int Special, bool Second, bool simulation);

        /// <summary>
        /// Converts a duration to a reading count at 26 readings per 180 ms, rounded up to a whole
        /// multiple of 26. For example 2.5 s gives 2500·26/180 = 361, which rounds up to 364, and 1
        /// s gives 144, which rounds up to 156. Zero seconds gives zero, which leaves any buffer
        /// sized from it with no slots.
        /// </summary>
        internal static int Seconds2Readings(float seconds)
        {
            int reading;
            int timeFrame = 26;
            int freq = 180;
            // The float product is truncated to int, so 0.1 s gives 14 rather than 14.44.
            reading = (int)(seconds * 1000 * timeFrame / freq);
            // Rounds up to the next multiple of 26: the integer division drops any remainder, and
            // one more block of 26 is added when a remainder existed. So 14 becomes 0 + 26 = 26,
            // while an exact multiple such as 52 stays 52.
            reading = reading / timeFrame * timeFrame + (reading % timeFrame != 0 ? timeFrame : 0);
            return reading;
        }

        /// <summary>
        /// Root under which GetLogPath looks for a free per-session folder; set once by the
        /// constructor.
        /// </summary>
        private string _workFolder = "";
        const string _folder = "RawData";
        /// <summary>
        /// Live log files opened by OnStart and closed by OnStop. A null field means that stream is
        /// not logged, and every write checks for it.
        /// </summary>
        private LogFile _logFileAnalysedRaw;
        private LogFile _logFileAnalysedPhases;
        private LogFile _logFileAnalysedMeasurments;
        private LogFile _logFileAnalysedABPhases;
        /// <summary>
        /// Folder each live log was opened in, written back by StartLog.
        /// </summary>
        private string _logFileRawAnalysedPath;
        private string _logFileAnalysedPhasesPath;
        private string _logFileAnalysedMeasurmaentsPath;
        private string _logFileAnalysedABPhasesPath;
        /// <summary>
        /// Working copy of the newest reading. Its phase name drives the sync in OnTick; after sync
        /// its counters advance on every reading before a copy goes into _phasesData.
        /// </summary>
        private RawDataElement _data = new RawDataElement();
        private Fifo_RawDataElement _phasesAB;
        /// <summary>
        /// Sliding window of the last 78 readings. OnTick indexes it backwards from Count in blocks
        /// of 13, so its contents must follow that E, A, B cadence for the analysis to line up.
        /// </summary>
        private Fifo_RawDataElement _phasesData;
        private RawDataElementEx _dataCurr = new RawDataElementEx();
        private RawDataElementEx _dataPrev = new RawDataElementEx();
        private FilterCascade _filterCascade;
        /// <summary>
        /// Validity flags and failure counters used by the measurement passes; OnTick resets all
        /// six at sync.
        /// </summary>
        private bool _dEinvalid = false;
        private bool _dAinvalid = false;
        private bool _dBinvalid = false;
        private int _dEinvalidCnt = 0;
        private int _dAinvalidCnt = 0;
        private int _dBinvalidCnt = 0;
        /// <summary>
        /// Counts callback invocations; TestAlgo resets it before a replay.
        /// </summary>
        private int _onTickCnt;

        /// <summary>
        /// Readings per phase block. Buffer sizes and every index into _phasesData are multiples of
        /// it.
        /// </summary>
        private const int _phaseMeasurments = 13;
        private const int _phaseDurationMS = 60;
        /// <summary>
        /// Phases per cycle (E, A and B); with two cycles kept, the window has 13·3·2 = 78 slots.
        /// </summary>
        private const int _phaseCountInCycle = 3;
        /// <summary>
        /// Number of cycles kept in the window and also the number of measurement passes per
        /// analysis; each pass yields 13 values.
        /// </summary>
        private const int _phaseCountActive = 2;

        /// <summary>
        /// One buffered reading: its phase, its index within the current phase run, its index since
        /// sync, the raw ADC value, and the line fit (slope A, intercept B and relative slope
        /// AngleProc) that the phase analysis writes onto every reading of its block.
        /// </summary>
        internal class RawDataElement
        {
            public BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue.tPhase PhaseName;
            public int PhaseNumber;
            public long PhaseTotalNumber;
            public int ADC;

            public float A;
            public float B;
            public float AngleProc;

            public RawDataElement()
            {
                Clear();
            }

            /// <summary>
            /// Copies every field, so the FIFO keeps its own objects and the caller can keep
            /// reusing one instance such as _data.
            /// </summary>
            internal void CopyFrom(RawDataElement src)
            {
                PhaseName = src.PhaseName;
                PhaseNumber = src.PhaseNumber;
                PhaseTotalNumber = src.PhaseTotalNumber;
                ADC = src.ADC;
                A = src.A;
                B = src.B;
                AngleProc = src.AngleProc;
            }

            /// <summary>
            /// Resets to phase U with both counters at -1, so the first increment after sync
            /// numbers the first reading 0; phase U is also the state the sync in OnTick starts
            /// from.
            /// </summary>
            internal void Clear()
            {
                PhaseName = BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue.tPhase.U;
                PhaseNumber = -1;
                PhaseTotalNumber = -1;
                ADC = 0;
                A = 0;
                B = 0;
                AngleProc = 0;
            }

            /// <summary>
            /// Used at sync to start from a known phase with both counters at -1.
            /// </summary>
            internal void Clear(BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue.tPhase phaseName)
            {
                Clear();
                PhaseName = phaseName;
            }

        }

        /// <summary>
        /// Per-position results of one measurement pass: the drift of each phase between two cycles
        /// (dE, dA, dB) with percentages relative to the older cycle, the raw B−A difference dADC,
        /// its drift-corrected value and the value finally emitted.
        /// </summary>
        internal class RawDataElementEx
        {
            internal float dE;
            internal float dE_err;
            internal float dA;
            internal float dA_err;
            internal float dB;
            internal float dB_err;
            internal float dADC;
            internal float dADC_corr;
            internal float dADC_output;
            internal bool dEinvalid;
            internal int dEinvalidCnt;
            internal bool dAinvalid;
            internal int dAinvalidCnt;
            internal bool dBinvalid;
            internal int dBinvalidCnt;

            public RawDataElementEx()
            {
                Clear();
            }

            internal void Clear()
            {
                dE = 0;
                dE_err = 0;
                dA = 0;
                dA_err = 0;
                dB = 0;
                dB_err = 0;
                dADC = 0;
                dADC_corr = 0;
                dADC_output = 0;
                dEinvalid = false;
                dEinvalidCnt = 0;
                dAinvalid = false;
                dAinvalidCnt = 0;
                dBinvalid = false;
                dBinvalidCnt = 0;
            }

            internal void CopyFrom(RawDataElementEx src)
            {
                dE = src.dE;
                dE_err = src.dE_err;
                dA = src.dA;
                dA_err = src.dA_err;
                dB = src.dB;
                dB_err = src.dB_err;
                dADC = src.dADC;
                dADC_corr = src.dADC_corr;
                dADC_output = src.dADC_output;
                dEinvalid = src.dEinvalid;
                dEinvalidCnt = src.dEinvalidCnt;
                dAinvalid = src.dAinvalid;
                dAinvalidCnt = src.dAinvalidCnt;
                dBinvalid = src.dBinvalid;
                dBinvalidCnt = src.dBinvalidCnt;
            }

        }

        /// <summary>
        /// Fixed-capacity window ordered from the oldest at index 0 to the newest at Count-1. It
        /// owns its element objects and fills them by copy, so GetData returns a live reference
        /// that callers may write into.
        /// </summary>
        internal class Fifo_RawDataElement
        {
            /// <summary>
            /// Stays at -1 until the constructor sets Size to 1, so the first Size assignment
            /// always allocates.
            /// </summary>
            private int _size = -1;
            private RawDataElement[] _array;
            private int _count = 0;

            internal int Count
            {
                get { return _count; }
            }

            public Fifo_RawDataElement()
            {
                Size = 1;
            }

            /// <summary>
            /// Reallocating keeps data: on growth each old slot is copied to the same index and
            /// Count is kept; on shrink the newest min(Count, value) elements are kept and moved to
            /// the front. Example: Count 5 holding 1 to 5 shrunk to 3 keeps 3, 4 and 5 with Count
            /// 3.
            /// </summary>
            internal int Size
            {
                get { return _size; }
                set
                {
                    // Reallocates only when the capacity changes, so assigning the same size again
                    // leaves the contents alone.
                    if ((_size != value) || (_array == null))
                    {
                        int i;
                        RawDataElement[] arr = new RawDataElement[value];
                        for (i = 0; i < value; i++)
                        {
                            arr[i] = new RawDataElement();
                        }
                        if (_array != null)
                        {
                            if (value > _size)
                            {
                                for (i = 0; i < _size; i++)
                                {
                                    arr[i].CopyFrom(_array[i]);
                                }
                            }
                            else
                            {
                                // Skips the oldest elements so that the newest ones fit; a
                                // negative offset means every existing element fits and is clamped
                                // to 0.
                                int offset = _count - value;
                                if (offset < 0) { offset = 0; }
                                for (i = 0; i < Math.Min(_count, value); i++)
                                {
                                    arr[i].CopyFrom(_array[offset + i]);
                                }
                                if (_count > value)
                                {
                                    _count = value;
                                }
                            }
                        }
                        else
                        {
                            // The first allocation starts empty.
                            _count = 0;
                        }
                        _array = arr;
                        _size = value;
                    }
                }
            }

            /// <summary>
            /// Appends while there is room. When full, every element shifts one slot toward the
            /// front, dropping the oldest, and the new one is written last; each add to a full
            /// window costs Size-1 copies, 77 for the phase window.
            /// </summary>
            internal void Add(RawDataElement data)
            {
                int i;
                if (_count < _size)
                {
                    _array[_count].CopyFrom(data);
                    _count++;
                }
                else
                {
                    for (i = 1; i < _size; i++)
                    {
                        _array[i - 1].CopyFrom(_array[i]);
                    }
                    _array[_size - 1].CopyFrom(data);
                }
            }

            /// <summary>
            /// Only the array's own bounds are checked: indexes between Count and Size return stale
            /// or default slots rather than failing.
            /// </summary>
            internal RawDataElement GetData(int index)
            {
                return _array[index];
            }

            /// <summary>
            /// Only resets Count; the old objects stay and are overwritten by later adds.
            /// </summary>
            internal void Clear()
            {
                _count = 0;
            }
        }

        /// <summary>
        /// Integer version of the same window, with sums and averages over the newest values.
        /// </summary>
        internal class Fifo_SInt32
        {
            private int _size = -1;
            private int[] _array;
            private int _count = 0;

            internal int Count
            {
                get { return _count; }
            }

            public Fifo_SInt32()
            {
                Size = 1;
            }

            internal int Size
            {
                get { return _size; }
                set
                {
                    // Same reallocation rules as the element window: growth keeps every slot at
                    // its index, shrinking keeps the newest values.
                    if ((_size != value) || (_array == null))
                    {
                        int i, offset;
                        int[] arr = new int[value];
                        if (_array != null)
                        {
                            if (value > _size)
                            {
                                for (i = 0; i < _size; i++)
                                {
                                    arr[i] = _array[i];
                                }
                            }
                            else
                            {
                                offset = _count - value;
                                if (offset < 0) { offset = 0; }
                                for (i = 0; i < Math.Min(_count, value); i++)
                                {
                                    arr[i] = _array[offset + i];
                                }
                                if (_count > value)
                                {
                                    _count = value;
                                }
                            }
                        }
                        else
                        {
                            _count = 0;
                        }
                        _array = arr;
                        _size = value;
                    }
                }
            }

            internal void Add(int data)
            {
                int i;
                if (_count < _size)
                {
                    _array[_count] = data;
                    _count++;
                }
                else
                {
                    for (i = 1; i < _size; i++)
                    {
                        _array[i - 1] = _array[i];
                    }
                    _array[_size - 1] = data;
                }
            }

            internal int GetData(int index)
            {
                return _array[index];
            }

            internal void Clear()
            {
                _count = 0;
            }

            /// <summary>
            /// Sums the newest min(Count, length) values, walking back from Count-1, in a long so
            /// that thousands of int readings do not overflow. Example: 10, 20 and 30 with length 2
            /// give 50.
            /// </summary>
            internal long GetSumm(int length)
            {
                int i, v, startIndex, endIndex;
                long summ = 0;

                endIndex = Math.Min(_count, length);
                startIndex = _count;
                if (endIndex > 0)
                {
                    for (i = 0; i < endIndex; i++)
                    {
                        v = _array[startIndex - 1];
                        summ += (long)v;
                        startIndex--;
                    }
                }
                return summ;
            }

            /// <summary>
            /// Integer mean of the newest min(Count, length) values, truncated toward zero. With no
            /// values the long division by zero throws, so callers need at least one value and a
            /// positive length.
            /// </summary>
            internal int GetAverage(int length)
            {
                int L = Math.Min(_count, length);
                return (int)(GetSumm(L) / (long)L);
            }
        }

        /// <summary>
        /// Float version of the same window, used for averaging relative trends.
        /// </summary>
        internal class Fifo_Float
        {
            private int _size = -1;
            private float[] _array;
            private int _count = 0;

            internal int Count
            {
                get { return _count; }
            }

            public Fifo_Float()
            {
                Size = 1;
            }

            internal int Size
            {
                get { return _size; }
                set
                {
                    // Same reallocation rules as the integer window.
                    if ((_size != value) || (_array == null))
                    {
                        int i, offset;
                        float[] arr = new float[value];
                        if (_array != null)
                        {
                            if (value > _size)
                            {
                                for (i = 0; i < _size; i++)
                                {
                                    arr[i] = _array[i];
                                }
                            }
                            else
                            {
                                offset = _count - value;
                                if (offset < 0) { offset = 0; }
                                for (i = 0; i < Math.Min(_count, value); i++)
                                {
                                    arr[i] = _array[offset + i];
                                }
                                if (_count > value)
                                {
                                    _count = value;
                                }
                            }
                        }
                        else
                        {
                            _count = 0;
                        }
                        _array = arr;
                        _size = value;
                    }
                }
            }

            internal void Add(float data)
            {
                int i;
                if (_count < _size)
                {
                    _array[_count] = data;
                    _count++;
                }
                else
                {
                    for (i = 1; i < _size; i++)
                    {
                        _array[i - 1] = _array[i];
                    }
                    _array[_size - 1] = data;
                }
            }

            internal float GetData(int index)
            {
                return _array[index];
            }

            internal void Clear()
            {
                _count = 0;
            }

            /// <summary>
            /// Sums the newest min(Count, length) values in a double.
            /// </summary>
            internal double GetSumm(int length)
            {
                int i, startIndex, endIndex;
                float v;
                double summ = 0;

                endIndex = Math.Min(_count, length);
                startIndex = _count;
                if (endIndex > 0)
                {
                    for (i = 0; i < endIndex; i++)
                    {
                        v = _array[startIndex - 1];
                        summ += (double)v;
                        startIndex--;
                    }
                }
                return summ;
            }

            /// <summary>
            /// Float mean of the newest values; with none it computes 0/0 in floating point and
            /// returns NaN instead of throwing.
            /// </summary>
            internal float GetAverage(int length)
            {
                int L = Math.Min(_count, length);
                return (float)(GetSumm(L) / (float)L);
            }
        }

        /// <summary>
        /// Moving average over a window of Seconds2Readings(TimeConstant) readings; until the
        /// window fills, the mean covers only the readings held so far.
        /// </summary>
        internal class FilterAverage
        {
            private Fifo_SInt32 _data;
            private float _timeConstant;
            
            public float TimeConstant
            {
                get { return _timeConstant; }
                // Every assignment resizes the window and keeps the newest readings: 2.5 s gives
                // 364 readings and 1 s gives 156. A time constant of 0 gives a zero-slot window,
                // which is why FilterCascade checks Readings2Average or the time constant before
                // adding.
                set
                {
                    _timeConstant = value;
                    _data.Size = Seconds2Readings(_timeConstant);
                }
            }

            /// <summary>
            /// Window capacity, not the number of readings held; GetCount gives the latter.
            /// </summary>
            public int Readings2Average
            {
                get { return _data.Size; }
            }

            public FilterAverage()
            {
                _data = new Fifo_SInt32();
                TimeConstant = 2.5f;
            }

            internal void Add(int data)
            {
                _data.Add(data);
            }

            internal void Clear()
            {
                _data.Clear();
            }

            /// <summary>
            /// Mean of all held readings, summed in a long and truncated toward zero (readings 3
            /// and 4 give 3); returns 0 when empty rather than dividing.
            /// </summary>
            internal int GetAverage()
            {
                int i, average;
                long sum = 0;
                if (_data.Count > 0)
                {
                    for (i = 0; i < _data.Count; i++)
                    {
                        sum += _data.GetData(i);
                    }
                    average = (int)(sum / _data.Count);
                    return average;
                }
                return 0;
            }

            internal int GetCount()
            {
                return _data.Count;
            }
        }

        /// <summary>
        /// Float moving average that FilterSmart uses to average relative trends.
        /// </summary>
        internal class FilterAverageFloat
        {
            private Fifo_Float _data;
            private float _timeConstant;

            public float TimeConstant
            {
                get { return _timeConstant; }
                set
                {
                    // Resizes only on a real change. The field starts at 0, so a first assignment
                    // of 0 would keep the one-slot buffer made by the Fifo_Float constructor.
                    if (_timeConstant != value)
                    {
                        _timeConstant = value;
                        _data.Size = Seconds2Readings(_timeConstant);
                    }
                }
            }

            public int Readings2Average
            {
                get { return _data.Size; }
            }

            public FilterAverageFloat()
            {
                _data = new Fifo_Float();
                TimeConstant = 2.5f;
            }

            internal void Add(float data)
            {
                _data.Add(data);
            }

            internal void Clear()
            {
                _data.Clear();
            }

            /// <summary>
            /// Sum of all held values in a double; 0 when empty.
            /// </summary>
            internal double GetSumm()
            {
                int i;
                double sum = 0;
                if (_data.Count > 0)
                {
                    for (i = 0; i < _data.Count; i++)
                    {
                        sum += _data.GetData(i);
                    }
                    return sum;
                }
                return 0;
            }

            internal float GetAverage()
            {
                double sum = 0;
                if (_data.Count > 0)
                {
                    sum = GetSumm();
                    sum /= _data.Count;
                    return (float)sum;
                }
                return 0;
            }

            internal int GetCount()
            {
                return _data.Count;
            }
        }

        /// <summary>
        /// Slew-rate limiter. A step larger than a threshold is replaced by a move of exactly that
        /// threshold, for up to DeadPeriodCycles consecutive calls in one direction; after that the
        /// input passes through, so a lasting level change is accepted.
        /// </summary>
        internal class FilterPulse
        {
            /// <summary>
            /// Consecutive limited calls upward and downward. A limited call in one direction
            /// clears the other counter, and a small step clears both.
            /// </summary>
            private int _deadPeriodCyclesPos;
            private int _deadPeriodCyclesNeg;

            /// <summary>
            /// Threshold as a percentage of |previous|; 0 turns this limiter off.
            /// </summary>
            private float _rateLimitProc;
            /// <summary>
            /// Lower bound on the threshold in counts, so values near zero are still limited.
            /// </summary>
            private uint _rateLimitMin;
            /// <summary>
            /// DeadPeriod converted to readings; 0 means the limit applies with no time bound.
            /// </summary>
            private int _deadPeriodCycles;
            private float _deadPeriod;

            public float RateLimitProc
            {
                get
                {
                    return _rateLimitProc;
                }
                set
                {
                    _rateLimitProc = value;
                }
            }

            public uint RateLimitMin
            {
                get
                {
                    return _rateLimitMin;
                }
                set
                {
                    _rateLimitMin = value;
                }
            }

            public int DeadPeriodCycles
            {
                get
                {
                    return _deadPeriodCycles;
                }
            }

            public float DeadPeriod
            {
                get
                {
                    return _deadPeriod;
                }
                // Also sets the cycle count: 0.5 s becomes 78 readings.
                set
                {
                    _deadPeriod = value;
                    _deadPeriodCycles = Seconds2Readings(value);
                }
            }

            public FilterPulse()
            {
                RateLimitProc = 0.1f;
                RateLimitMin = 100;
                DeadPeriod = 0.5f;
            }

            /// <summary>
            /// Example: previous 10000 and RateLimitProc 0.5 give 50, raised to the minimum 100.
            /// Input 10500 returns 10100; with the last output fed back as previous it climbs by
            /// 100 per call until the gap is no longer above 100, and then 10500 passes unchanged.
            /// </summary>
            internal int Filter(int input, int previous)
            {
                int diff = input - previous;
                int retValue;
                int point;

                // The (int) cast truncates the percentage toward zero before the minimum is
                // applied.
                point = (int)(Math.Abs(previous) * _rateLimitProc / 100.0f);
                if (point < _rateLimitMin)
                {
                    point = (int)_rateLimitMin;
                }

                // Limits only when the step exceeds the threshold and the limiter is enabled; a
                // step exactly equal to point passes.
                if ((Math.Abs(diff) > point) && (_rateLimitProc > 0))
                {
                    // Positive impulse
                    if (diff > point)
                    {
                        // Limits while the dead period has not run out, or always when
                        // DeadPeriodCycles is 0, in which case the counters are left alone.
                        if ((_deadPeriodCyclesPos < _deadPeriodCycles) || (_deadPeriodCycles == 0))
                        {
                            retValue = previous + point;
                            if (_deadPeriodCycles != 0)
                            {
                                _deadPeriodCyclesNeg = 0;
                                _deadPeriodCyclesPos++;
                            }
                        }
                        else
                        {
                            // The dead period is spent. The counter stays at its limit, so later
                            // large steps in this direction keep passing until a small step or a
                            // limit in the opposite direction resets it.
                            retValue = input;
                        }
                    }
                    // Negative impulse
                    else
                    {
                        if ((_deadPeriodCyclesNeg < _deadPeriodCycles) || (_deadPeriodCycles == 0))
                        {
                            retValue = previous - point;
                            if (_deadPeriodCycles != 0)
                            {
                                _deadPeriodCyclesPos = 0;
                                _deadPeriodCyclesNeg++;
                            }
                        }
                        else
                        {
                            retValue = input;
                        }
                    }
                }
                else
                {
                    // A small step ends any run and restarts both dead periods.
                    _deadPeriodCyclesPos = 0;
                    _deadPeriodCyclesNeg = 0;
                    retValue = input;
                }
                return retValue;
            }

            /// <summary>
            /// Restarts the dead periods; the settings are kept.
            /// </summary>
            internal void Clear()
            {
                _deadPeriodCyclesPos = 0;
                _deadPeriodCyclesNeg = 0;
            }

        }

        /// <summary>
        /// Same limiter as FilterPulse, with two differences: there is no RateLimitProc &gt; 0
        /// gate, so the 100-count minimum always applies, and once the dead period has run out it
        /// returns an exponential average of the input instead of the raw input.
        /// </summary>
        internal class FilterPulse2
        {
            private int _deadPeriodCyclesPos;
            private int _deadPeriodCyclesNeg;

            private FilterExp _filter;

            private int _filteredValue;
            private float _rateLimitProc;
            private uint _rateLimitMin;
            private int _deadPeriodCycles;
            private float _deadPeriod;

            public float RateLimitProc
            {
                get
                {
                    return _rateLimitProc;
                }
                set
                {
                    _rateLimitProc = value;
                }
            }

            public uint RateLimitMin
            {
                get
                {
                    return _rateLimitMin;
                }
                set
                {
                    _rateLimitMin = value;
                }
            }

            public int DeadPeriodCycles
            {
                get
                {
                    return _deadPeriodCycles;
                }
            }

            public float DeadPeriod
            {
                get
                {
                    return _deadPeriod;
                }
                set
                {
                    // Changes both the dead period and the inner filter's time constant, and only
                    // on a real change. The field starts at 0, so the constructor's 0.5 s takes
                    // effect.
                    if (_deadPeriod != value)
                    {
                        _deadPeriod = value;
                        _deadPeriodCycles = Seconds2Readings(value);
                        _filter.TimeConstant = value;
                    }
                }
            }

            public FilterPulse2()
            {
                _filter = new FilterExp();
                RateLimitProc = 0.1f;
                RateLimitMin = 100;
                DeadPeriod = 0.5f;
            }

            internal int Filter(int input, int previous)
            {
                int diff = input - previous;
                int retValue;
                int point;

                point = (int)(Math.Abs(previous) * _rateLimitProc / 100.0f);
                if (point < _rateLimitMin)
                {
                    point = (int)_rateLimitMin;
                }

                // The inner filter is fed on every call, not only while limiting, so its value is
                // current when the dead period ends.
                _filteredValue = _filter.Filter(input);

                if (Math.Abs(diff) > point)
                {
                    // Positive impulse
                    if (diff > point)
                    {
                        if ((_deadPeriodCyclesPos < _deadPeriodCycles) || (_deadPeriodCycles == 0))
                        {
                            retValue = previous + point;
                            if (_deadPeriodCycles != 0)
                            {
                                _deadPeriodCyclesNeg = 0;
                                _deadPeriodCyclesPos++;
                            }
                        }
                        else
                        {
                            retValue = _filteredValue;
                        }
                    }
                    // Negative impulse
                    else
                    {
                        if ((_deadPeriodCyclesNeg < _deadPeriodCycles) || (_deadPeriodCycles == 0))
                        {
                            retValue = previous - point;
                            if (_deadPeriodCycles != 0)
                            {
                                _deadPeriodCyclesPos = 0;
                                _deadPeriodCyclesNeg++;
                            }
                        }
                        else
                        {
                            retValue = _filteredValue;
                        }
                    }
                }
                else
                {
                    _deadPeriodCyclesPos = 0;
                    _deadPeriodCyclesNeg = 0;
                    retValue = input;
                }
                return retValue;
            }

            internal void Clear()
            {
                _deadPeriodCyclesPos = 0;
                _deadPeriodCyclesNeg = 0;
            }

        }

        /// <summary>
        /// Limiter with FilterPulse's branches and no RateLimitProc &gt; 0 gate; once the dead
        /// period is spent the raw input passes. FilterSmart uses it with its previous final output
        /// as the reference.
        /// </summary>
        internal class FilterPulse3
        {
            private int _deadPeriodCyclesPos;
            private int _deadPeriodCyclesNeg;

            private FilterExp _filter;

            private int _filteredValue;
            private float _rateLimitProc;
            private uint _rateLimitMin;
            private int _deadPeriodCycles;
            private float _deadPeriod;

            public float RateLimitProc
            {
                get
                {
                    return _rateLimitProc;
                }
                set
                {
                    _rateLimitProc = value;
                }
            }

            public uint RateLimitMin
            {
                get
                {
                    return _rateLimitMin;
                }
                set
                {
                    _rateLimitMin = value;
                }
            }

            public int DeadPeriodCycles
            {
                get
                {
                    return _deadPeriodCycles;
                }
            }

            public float DeadPeriod
            {
                get
                {
                    return _deadPeriod;
                }
                set
                {
                    if (_deadPeriod != value)
                    {
                        _deadPeriod = value;
                        _deadPeriodCycles = Seconds2Readings(value);
                        _filter.TimeConstant = value;
                    }
                }
            }

            public FilterPulse3()
            {
                _filter = new FilterExp();
                RateLimitProc = 0.1f;
                RateLimitMin = 100;
                DeadPeriod = 0.5f;
            }

            /// <summary>
            /// Example with the settings FilterSmart applies: RateLimitProc 1500/156 ≈ 9.6 and
            /// previous 10000 give a threshold of 961, so input 12000 returns 10961 on each of up
            /// to 78 consecutive calls.
            /// </summary>
            internal int Filter(int input, int previous, int suggested)
            {
                int diff = input - previous;
                int retValue;
                int point;

                point = (int)(Math.Abs(previous) * _rateLimitProc / 100.0f);
                if (point < _rateLimitMin)
                {
                    point = (int)_rateLimitMin;
                }

                _filter.TimeConstant = 0.1f;
                _filteredValue = _filter.Filter(input);

                if (Math.Abs(diff) > point)
                {
                    // Positive impulse
                    if (diff > point)
                    {
                        if ((_deadPeriodCyclesPos < _deadPeriodCycles) || (_deadPeriodCycles == 0))
                        {
                            retValue = previous + point;
                            if (_deadPeriodCycles != 0)
                            {
                                _deadPeriodCyclesNeg = 0;
                                _deadPeriodCyclesPos++;
                            }
                        }
                        else
                        {
                            retValue = input;
                        }
                    }
                    // Negative impulse
                    else
                    {
                        if ((_deadPeriodCyclesNeg < _deadPeriodCycles) || (_deadPeriodCycles == 0))
                        {
                            retValue = previous - point;
                            if (_deadPeriodCycles != 0)
                            {
                                _deadPeriodCyclesPos = 0;
                                _deadPeriodCyclesNeg++;
                            }
                        }
                        else
                        {
                            retValue = input;
                        }
                    }
                }
                else
                {
                    _deadPeriodCyclesPos = 0;
                    _deadPeriodCyclesNeg = 0;
                    retValue = input;
                }
                return retValue;
            }

            internal void Clear()
            {
                _deadPeriodCyclesPos = 0;
                _deadPeriodCyclesNeg = 0;
            }

        }

        /// <summary>
        /// Chain of up to seven first-order low-pass stages on integers. Each stage moves its
        /// stored value a fraction alpha toward its input and passes the result to the next stage.
        /// </summary>
        internal class FilterExp
        {
            const int MaxTaps = 7;
            const float MinTimeConstant = 0.01f;
            /// <summary>
            /// Reading rate used when turning a time constant into alpha.
            /// </summary>
            const float MeasFrequency = 144;

            /// <summary>
            /// Stage states; only the first Taps entries are used.
            /// </summary>
            private int[] _tapValues = new int[MaxTaps];
            /// <summary>
            /// False until the first Filter call after construction or Clear. That call seeds every
            /// stage with the input, so the output starts at the input rather than climbing from
            /// zero.
            /// </summary>
            private bool _started;
            private float _alpha;
            private float _timeConstant;
            private uint _taps;
            
            public float Alpha
            {
                get
                {
                    return _alpha;
                }
            }

            public float TimeConstant
            {
                get
                {
                    return _timeConstant;
                }
                // alpha = Taps / (TimeConstant·144), clamped to [0.000001, 0.99]. With one tap,
                // 0.5 s gives 1/72 ≈ 0.0139, 0.1 s about 0.069 and 10 s about 0.00069. The stored
                // value is kept as given, but alpha is computed from at least 0.01 s, which gives
                // about 0.69 with one tap.
                set
                {
                    float timeConstant = _timeConstant = value;
                    if (timeConstant < MinTimeConstant) { timeConstant = MinTimeConstant; };
                    _alpha = 1.0f / (timeConstant * MeasFrequency) * (float)_taps;
                    if (_alpha < 0.000001f) { _alpha = 0.000001f; }
                    if (_alpha > 0.99f) { _alpha = 0.99f; }
                }
            }

            public uint Taps
            {
                get
                {
                    return _taps;
                }
                // Clamps to 1..7 and re-applies the current time constant so alpha is recomputed
                // for the new stage count; with the same time constant, more stages each take a
                // proportionally larger step.
                set
                {
                    _taps = value;
                    if (_taps < 1) { _taps = 1; }
                    if (_taps >= MaxTaps) { _taps = MaxTaps; }
                    TimeConstant = TimeConstant;
                }
            }

            /// <summary>
            /// Taps is set first because the TimeConstant setter multiplies by _taps; with _taps
            /// still 0, alpha would fall to the 0.000001 floor.
            /// </summary>
            public FilterExp()
            {
                Taps = 1;
                TimeConstant = 0.5f;
            }

            /// <summary>
            /// Only marks the filter as unstarted. The next Filter call reseeds every stage from
            /// its input, which is how callers jump the filter to a chosen value.
            /// </summary>
            internal void Clear()
            {
                _started = false;
            }

            /// <summary>
            /// A stored time constant of 0 or less passes the input through. Each stage is
            /// truncated to int, so with alpha 1/1440 a stage at 1000 rises only once the input
            /// exceeds it by more than 1440: 2441 gives 1001, while 2400 leaves it at 1000.
            /// </summary>
            internal int Filter(int input)
            {
                int i;

                if (_timeConstant > 0)
                {
                    if (!_started)
                    {
                        for (i = 0; i < _taps; i++)
                        {
                            _tapValues[i] = input;
                        }
                        _started = true;
                    }

                    for (i = 0; i < _taps; i++)
                    {
                        _tapValues[i] = (int)(_tapValues[i] + _alpha * (input - _tapValues[i]));
                        // The stage's new value becomes the input of the next stage and, after the
                        // last stage, the result.
                        input = _tapValues[i];
                    }
                }
                return input;
            }

        }

        /// <summary>
        /// Fixed 29-tap FIR filter whose coefficients are symmetric about index 14, so it gives the
        /// same result whichever end of the window holds the newest sample.
        /// </summary>
        internal class FilterLowPass15Hz25Hz
        {
            static double[] coefArray = {
0.0,                    0.000113031166097896,  0.000423643238802535,  0.000481393933115044,  -0.000689449011230631,
-0.004057519571767926, -0.00935333533638922,  -0.013697896767986164, -0.011327520388743368,  0.004507541282177947,
0.03769672035005076,    0.08542489062005365,   0.13704229294920903,   0.17722569072561678,    0.19242103362198706,
0.17722569072561678,    0.13704229294920908,   0.08542489062005366,   0.03769672035005077,    0.00450754128217795,
-0.011327520388743373, -0.013697896767986172, -0.009353335336389238, -0.004057519571767929,  -0.000689449011230631,
0.000481393933115044,   0.000423643238802534,  0.000113031166097897,  0.0};

            /// <summary>
            /// Length the caller's window should have; FilterSmart sizes its FIR buffer from it.
            /// </summary>
            public static int Size
            {
                get { return coefArray.Length; }
            }

            public FilterLowPass15Hz25Hz()
            {
            }

            /// <summary>
            /// Dot product of the window with the coefficients over the shorter of the two lengths;
            /// a shorter window simply leaves out the trailing coefficients.
            /// </summary>
            static public float Filter(float[] input)
            {
                int i;
                double sum = 0;
                for (i = 0; i < Math.Min(coefArray.Length, input.Length); i++)
                {
                    sum += input[i] * coefArray[i];
                }
                return (float)sum;
            }

        }

        /// <summary>
        /// Adaptive smoother for the emitted measurement. A short-term line fit clamps outliers,
        /// then a pre-filter and a rate limiter follow, and a long-term line fit chooses the time
        /// constant of the final exponential filter: slow while the trend is flat, fast while it
        /// moves. Intermediate values go into FilterSmart_OutData for display and logging.
        /// </summary>
        internal class FilterSmart
        {
            const float _longTermRelTrendProc = 5.0f;
            const float _shortTermRelTrendProc = 5.0f;

            private FilterExp _filterExp;
            private FilterExp _filterPreExp;
            private FilterAverage _filterAverage;
            private FilterAverageFloat _filterLongTermTrendApproval;
            private FilterAverageFloat _filterShortTermTrendApproval;
            private FilterExp _filterExp4RelTrend;
            private FilterExp _filter4Noise;
            private FilterPulse3 _filterPulse;

            /// <summary>
            /// Seconds covered by the long and short windows; their setters resize the FIFOs.
            /// </summary>
            private float _longTimeConstant;
            private float _shortTimeConstant;

            /// <summary>
            /// False after Clear; the next call seeds the output fields from its input.
            /// </summary>
            private bool _started;
            /// <summary>
            /// Set once the averaging pre-filter has filled; until then FilterAlt returns the plain
            /// average.
            /// </summary>
            private bool _enableExpFilter;

            /// <summary>
            /// Fast-to-slow state for FilterAlt. Both counters start at -1 and are pre-incremented,
            /// so with both limits at 1 the switch takes three consecutive confirmed calls.
            /// </summary>
            private int _fast2slowDelay = -1;
            private int _fast2slowDelayValue = 1;

            private int _fast2slowTimer = -1;
            private int _fast2slowTimerValue = 1;

            private int _100ms_counter;
            private int _totalCounter;
            private int _noTrendCnt;
            /// <summary>
            /// Consecutive inputs the short-term check has clamped; after 78 of them (half of
            /// _1s_readings) the raw input is let through.
            /// </summary>
            private int _impulseCnt;
            /// <summary>
            /// FilterAlt's prediction state: calls in a row inside the pulse band, the slope it
            /// extrapolates with, and the running extrapolated value.
            /// </summary>
            private int _coefsStableCnt;
            private float _coefA4Prediction;
            private float _coefB4Prediction;
            private float _outputPredicted;

            /// <summary>
            /// _longTermData and _shortTermData hold the values each path fits lines to;
            /// _longTermOutput keeps recent final outputs for the noise estimate.
            /// </summary>
            private Fifo_SInt32 _longTermData;
            private Fifo_SInt32 _shortTermData;
            private Fifo_SInt32 _longTermOutput;

            /// <summary>
            /// Sliding window for the FIR filter, sized to its 29 coefficients. It starts at zeros
            /// and Clear does not reset it.
            /// </summary>
            private float[] _firDataArray;


            /// <summary>
            /// Results of the latest Filter call, read by FilterCascade and OnTick. The A fields
            /// are slopes per reading from LinearRegressionHandler, and the B fields are the fitted
            /// line's value at the oldest reading of the window.
            /// </summary>
            internal class FilterSmart_OutData
            {
                public float longterm_A; // Multiplied by _longTermData.Length
                public float longterm_B;
                public float longterm_RelTrend;
                public bool longterm_Settled;
                public bool longterm_SettledApproved;
                public float longterm_SettledCnt;

                public float longterm_MSD_value;
                public float longterm_MSD_noise;
                public float longterm_MSD_average;
                public float longterm_MSD_noiseF;
                public float longterm_Average;

                public float shortterm_A; // Multiplied by _shortTermData.Length
                public float shortterm_B;
                public float shortterm_RelTrend;
                public float shortterm_RelTrendF;
                public float shortterm_RelTrendA;
                public bool shortterm_Settled;
                public bool shortterm_SettledApproved;
                public float shortterm_SettledCnt;

                public float shortterm_MSD_value;
                public float shortterm_MSD_noise;
                public float shortterm_MSD_average;

                public float shortterm_Predicted;

                public float timeConstant;
                public float inputAfterPulseFilter;
                public float outputNoise;
                public float output;
                public float firOutput;
                public bool slowMode;

                public FilterSmart_OutData()
                {
                    Clear();
                }

                /// <summary>
                /// Resets only the trend, settled and mode fields and the output; the deviation,
                /// noise, prediction and FIR fields keep their last values.
                /// </summary>
                internal void Clear()
                {
                    longterm_A = 0;
                    longterm_B = 0;
                    longterm_RelTrend = 0;
                    longterm_Settled = false;
                    longterm_SettledApproved = false;
                    shortterm_A = 0;
                    shortterm_B = 0;
                    shortterm_RelTrend = 0;
                    shortterm_Settled = false;
                    shortterm_SettledApproved = false;
                    timeConstant = 0;
                    output = 0;
                    slowMode = false;
                }

            }

            public float LongTermTimeConstant
            {
                get
                {
                    return _longTimeConstant;
                }
                // Clamped to at least 1 s; 15 s gives a window of 2184 readings.
                set
                {
                    _longTimeConstant = value;
                    if (_longTimeConstant < 1.0f) { _longTimeConstant = 1.0f; }
                    _longTermData.Size = Seconds2Readings(_longTimeConstant);
                }
            }

            public float ShortTermTimeConstant
            {
                get
                {
                    return _shortTimeConstant;
                }
                // Clamped to at least 0.1 s, which is 26 readings.
                set
                {
                    _shortTimeConstant = value;
                    if (_shortTimeConstant < 0.1f) { _shortTimeConstant = 0.1f; }
                    _shortTermData.Size = Seconds2Readings(_shortTimeConstant);
                }
            }

            /// <summary>
            /// Field initialisers run before the constructor body: 0.1 s is 26 readings and 1 s is
            /// 156. They are floats, so _1s_readings / 2 is 78.0 and products such as 156·0.5 are
            /// cast back to int where a length is needed.
            /// </summary>
            private float _100ms_readings = Seconds2Readings(0.1f);
            private float _1s_readings = Seconds2Readings(1);
            /// <summary>
            /// Fast and slow time constants between which FilterAlt moves the final exponential
            /// filter.
            /// </summary>
            private float _expFilterTimeConstant = 0.5f;
            private float _expFilterTimeConstantSlow = 10;

            /// <summary>
            /// Both windows start at 15 s (2184 readings); the closing Clear puts every stateful
            /// part into its unstarted state.
            /// </summary>
            public FilterSmart()
            {
                _firDataArray = new float[FilterLowPass15Hz25Hz.Size];

                _longTermData = new Fifo_SInt32();
                _shortTermData = new Fifo_SInt32();
                _longTermOutput = new Fifo_SInt32();
                
                LongTermTimeConstant = 15.0f;
                ShortTermTimeConstant = 15.0f;

                _filterPreExp = new FilterExp();
                _filterPreExp.TimeConstant = 0.5f;
                _filterExp = new FilterExp();
                _filterExp.TimeConstant = _expFilterTimeConstant;

                _filterLongTermTrendApproval = new FilterAverageFloat();
                _filterLongTermTrendApproval.TimeConstant = 2.0f;
                _filterShortTermTrendApproval = new FilterAverageFloat();
                _filterShortTermTrendApproval.TimeConstant = 1.5f;
                _filterExp4RelTrend = new FilterExp(); // для сглаживания относительного тренда
                _filterExp4RelTrend.TimeConstant = 0.1f;

                _filterAverage = new FilterAverage();
                _filterAverage.TimeConstant = 1f;

                _filterPulse = new FilterPulse3();
                // These limiter settings are replaced on the first FilterNew call, which sets a
                // 0.5 s dead period and 1500/156 percent.
                _filterPulse.DeadPeriod = 0.1f;
                _filterPulse.RateLimitProc = 15;

                _filter4Noise = new FilterExp(); // для сглаживания шума от еще одного фильтра
                _filter4Noise.TimeConstant = 10;

                Clear();
            }

            /// <summary>
            /// Restarts the smoothing: the averaging pre-filter and the exponential filters reseed,
            /// the short and long windows empty and the fast-to-slow state resets. The pulse
            /// limiter, the output window and the FIR window are left as they are.
            /// </summary>
            internal void Clear()
            {
                _started = false;
                _enableExpFilter = false;
                _filterExp.Clear();
                _filterExp4RelTrend.Clear();
                _filterLongTermTrendApproval.Clear();
                _filterShortTermTrendApproval.Clear();
                _filterAverage.Clear();
                _filter4Noise.Clear();
                _100ms_counter = 0;
                _fast2slowDelay = -1;
                _fast2slowTimer = -1;
                _totalCounter = 0;
                _coefA4Prediction = 0;
                _shortTermData.Clear();
                _longTermData.Clear();
                _filterPreExp.Clear();
                _noTrendCnt = 0;
            }

            /// <summary>
            /// Dispatches to FilterNew.
            /// </summary>
            internal int Filter(int input, FilterSmart_OutData outdata)
            {
                return FilterNew(input, outdata); // FilterNew, FilterAlt
            }

            /// <summary>
            /// Per call: slide the FIR window, run the averaging pre-filter, fit a line to the last
            /// 78 short-term values to clamp outliers, pre-filter and rate-limit the result against
            /// the previous output, fit a line to the last 780 long-term values, and choose the
            /// final filter's time constant from that fit's relative trend.
            /// </summary>
            internal int FilterNew(int input, FilterSmart_OutData outdata)
            {
                int i;
                // Условия входа в фильтр
                float e_LongTermDataRelTrendLimit = 30.0f;
                float e_GreyZoneLowLimit = 100.0f;
                float e_TimeConstantHigh = 15.0f;
                float e_TimeConstantLow = 0.1f;
                // Ограничение предсказания
                float e_PredictionLimitProc = 100;
                float pp, relTrend, timeConstant, avg;
                // short term
                float shortTermB;
                int v, length;
                int out_B;
                float msdValue = 0, noise = 0, average = 0;
                // fir filter
                for (i = 1; i < _firDataArray.Length; i++)
                {
                    _firDataArray[i - 1] = _firDataArray[i];
                }
                // The newest sample goes at the end; the symmetric coefficients make the order
                // irrelevant.
                _firDataArray[_firDataArray.Length - 1] = input;
                outdata.firOutput = FilterLowPass15Hz25Hz.Filter(_firDataArray);
                //
                _totalCounter++;
                if (!_started)
                {
                    _started = true;
                    outdata.Clear();
                    outdata.output = input; // Seeding 1st output
                    outdata.inputAfterPulseFilter = input; // Seeding 1st output
                    _coefsStableCnt = 0;
                    _coefA4Prediction = 0;
                    _coefB4Prediction = input;
                    _impulseCnt = 0;
                }

                // Предварительный фильтр для усреднения без обратной свзяи
                if ((_filterAverage.GetCount() == _filterAverage.Readings2Average - 1) && (!_enableExpFilter))
                {
                    // Runs once per start, on the reading that fills the window. With a 1 s time
                    // constant the window is 156 readings, so at count 155 the reading is added to
                    // fill it, _filterExp is cleared and fed the average so its next output
                    // continues from that average, and the noise filter is reseeded.
                    _filterAverage.Add(input); // Enforce average filter run-up
                    _filterExp.Clear();
                    // Transition: average -> exp
                    _filterExp.Filter(_filterAverage.GetAverage()); // Actualizing filter to average value to prevent impulsing
                    _enableExpFilter = true;
                    _filter4Noise.Clear(); // reseed
                }
                else
                {
                    // Once full, the window keeps Count at 156, so the transition above cannot
                    // fire again until Clear empties it.
                    _filterAverage.Add(input);
                }

                // short term fast
                ////////////////////////////////////////
                avg = 0.5f;
                // (int)(156·0.5) = 78 readings.
                length = (int)(_1s_readings * avg);
                // Fits the 78 newest values already in _shortTermData, before the current input is
                // added; A is the slope per reading and B the value at the oldest of them.
                LinearRegressionHandler.Calculate(_shortTermData, length, ref outdata.shortterm_A, ref outdata.shortterm_B);

                // B + A·78 extrapolates one step past the newest stored value (x = 77), that is,
                // to the position of the current input.
                shortTermB = outdata.shortterm_B + outdata.shortterm_A * length; // Absolute height in the end of TC
                // This short-term relTrend is overwritten by the long-term one below.
                relTrend = outdata.shortterm_A * length / outdata.shortterm_B * 100;

                // Sample standard deviation of the same 78 values, used as the band for the
                // outlier test.
                MeanSquareDiviationHandler.Calculate(_shortTermData, length, ref outdata.shortterm_MSD_value, ref outdata.shortterm_MSD_noise, ref outdata.shortterm_MSD_average);

                // Check input
                if ((_impulseCnt < _1s_readings / 2) && (input > shortTermB + outdata.shortterm_MSD_value * 3))
                {
                    // An input more than three deviations above the extrapolation is replaced by
                    // the extrapolation plus one deviation: prediction 10000 with deviation 50
                    // turns 10200 into 10050. Clamping stops after 78 consecutive clamps, so a
                    // lasting step gets through.
                    out_B = (int)(shortTermB + outdata.shortterm_MSD_value * 1);
                    _impulseCnt++;
                }
                else if ((_impulseCnt < _1s_readings / 2) && (input < shortTermB - outdata.shortterm_MSD_value * 3))
                {
                    out_B = (int)(shortTermB - outdata.shortterm_MSD_value * 1);
                    _impulseCnt++;
                }
                else
                {
                    // Inside the band the input is kept and the clamp run ends.
                    out_B = input;
                    _impulseCnt = 0;
                }

                outdata.shortterm_Predicted = out_B;
                // The clamped value, not the raw input, enters the short-term history, so a single
                // spike does not widen the next band.
                _shortTermData.Add(out_B); // Running short term filter with data added
                input = out_B;

                // long term slow
                ////////////////////////////////////////
                // Предварительный фильтр
                v = input;
                // alpha 1/28.8 ≈ 0.035; the setter recomputes it on every call.
                _filterPreExp.TimeConstant = 0.2f;
                v = _filterPreExp.Filter(v);

                // The limit becomes 1500/156 ≈ 9.6 % of the previous output, at least 100 counts.
                // The 0.5 s dead period is 78 readings and is applied only on the first call,
                // because the setter acts only on a change.
                e_PredictionLimitProc = 1500;
                _filterPulse.DeadPeriod = 0.5f;
                _filterPulse.RateLimitProc = e_PredictionLimitProc / _1s_readings; // экспериментальное значение
                // Rate-limits the pre-filtered value against the previous final output, so the
                // long-term path moves by at most about 9.6 % per reading for up to 78 readings in
                // a row.
                outdata.inputAfterPulseFilter = _filterPulse.Filter(v, (int)outdata.output, v);
                v = (int)(outdata.inputAfterPulseFilter);

                // Added before the fit, so the long-term fit includes the current value.
                _longTermData.Add(v); // Running long term filter with and PreExp filtered data added

                avg = 5.0f;
                // (int)(156·5) = 780 readings; the 2184-slot window holds more than that.
                length = (int)(_1s_readings * avg);
                LinearRegressionHandler.Calculate(_longTermData, length, ref outdata.longterm_A, ref outdata.longterm_B);

                shortTermB = outdata.longterm_B + outdata.longterm_A * length; // Absolute height in the end of TC
                // Percentage change over the 780 readings relative to the fitted starting value: a
                // slope of 0.1 per reading on a start of 10000 gives 0.1·780/10000·100 = 0.78.
                relTrend = outdata.longterm_A * length / outdata.longterm_B * 100;

                MeanSquareDiviationHandler.Calculate(_longTermData, length, ref outdata.longterm_MSD_value, ref outdata.longterm_MSD_noise, ref outdata.longterm_MSD_average);

                _filterExp4RelTrend.TimeConstant = 0.1f;
                // Cast to int before smoothing, and the filter returns an int, so pp below is a
                // whole number; 0.78 becomes 0.
                relTrend = _filterExp4RelTrend.Filter((int)relTrend);

                // Because pp is whole, pp 0 selects 15 s, pp 1 lies in the grey zone and gives 0.1
                // + 14.9·(1.5−1)/1.4 ≈ 5.42 s, and pp 2 or more selects 0.1 s.
                e_LongTermDataRelTrendLimit = 0.1f;
                e_GreyZoneLowLimit = 1.5f;    // Зона между фильтрами
                e_TimeConstantLow = 0.1f;
                e_TimeConstantHigh = 15.0f;
                pp = Math.Abs(relTrend);
                if (pp < e_GreyZoneLowLimit)
                {
                    if (pp > e_LongTermDataRelTrendLimit)
                    {
                        // Linear blend from 15 s at the lower limit down to 0.1 s at the upper
                        // limit of the grey zone.
                        timeConstant = e_TimeConstantLow + (e_TimeConstantHigh - e_TimeConstantLow) * (e_GreyZoneLowLimit - pp) / (e_GreyZoneLowLimit - e_LongTermDataRelTrendLimit);
                    }
                    else
                    {
                        timeConstant = e_TimeConstantHigh;
                    }
                }
                else
                {
                    timeConstant = e_TimeConstantLow;
                }
                _filterExp.TimeConstant = timeConstant;
                // 15 s gives alpha 1/2160 and 0.1 s gives about 0.069.
                outdata.output = _filterExp.Filter(v);

                // Noise post filter
                _longTermOutput.Size = Seconds2Readings(5);
                // The output window is resized to 728 readings (5 s) on every call, which changes
                // nothing after the first call. The deviation uses min(728, 780) values, and
                // outputNoise is that deviation as a percentage of their mean.
                _longTermOutput.Add((int)outdata.output);
                MeanSquareDiviationHandler.Calculate(_longTermOutput, length, ref msdValue, ref noise, ref average);
                outdata.outputNoise = noise;

                // outdata.output already holds the filter's int result, so the cast loses nothing.
                return (int)(outdata.output);
            }

            /// <summary>
            /// Variant of FilterNew with a prediction-based pulse check and a fast/slow switch
            /// driven by the long-term trend compared with its noise.
            /// </summary>
            internal int FilterAlt(int input, FilterSmart_OutData outdata)
            {
                bool longTrendConfirm;
                float seed = 0;

                _totalCounter++;
                if (!_started)
                {
                    _started = true;
                    outdata.Clear();
                    outdata.output = input; // Seeding 1st output
                    outdata.inputAfterPulseFilter = input; // Seeding 1st output
                    _coefsStableCnt = 0;
                    _coefA4Prediction = 0;
                    _coefB4Prediction = input;
                }

                // Предварительный фильтр для усреднения без обратной свзяи
                if ((_filterAverage.GetCount() == _filterAverage.Readings2Average - 1) && (!_enableExpFilter))
                {
                    _filterAverage.Add(input); // Enforce average filter run-up
                    _filterExp.Clear();
                    // Transition: average -> exp
                    _filterExp.Filter(_filterAverage.GetAverage()); // Actualizing filter to average value to prevent impulsing
                    _enableExpFilter = true;
                    _filter4Noise.Clear(); // reseed
                }
                else
                {
                    _filterAverage.Add(input);
                }

                // Коррекция импульсов

                outdata.shortterm_Predicted = outdata.shortterm_B + outdata.shortterm_A;
                // Compares the input with the previous call's short-term intercept plus one slope
                // step; the band is 15 % of the previous output's magnitude.
                float diff = input - outdata.shortterm_Predicted;
                float pointDiff = Math.Abs(outdata.output) * (15.0f / 100.0f);

                if (Math.Abs(diff) > pointDiff)
                {
                    // Outside the band, the extrapolated value advances by the adopted slope on
                    // each call and is used in place of the input.
                    _coefsStableCnt = 0;
                    _outputPredicted += _coefA4Prediction;
                    seed = _outputPredicted;
                }
                else
                {
                    // Inside the band, the extrapolation restarts from the current output, and
                    // after ten calls in a row inside the band the latest short-term slope is
                    // adopted for later extrapolation.
                    _outputPredicted = outdata.output;
                    if (_coefsStableCnt < 10)
                    {
                        _coefsStableCnt++;
                    }
                    else
                    {
                        _coefA4Prediction = outdata.shortterm_A;
                    }
                    seed = input;
                }
                outdata.inputAfterPulseFilter = seed;


                // Длинный фильтр
                ////////////////////////////////////////
                _longTermData.Add(input);
                // Fits all held values; the relative trend multiplies the per-reading slope by the
                // window capacity (Size), not by Count.
                LinearRegressionHandler.Calculate(_longTermData, _longTermData.Count, ref outdata.longterm_A, ref outdata.longterm_B);
                outdata.longterm_RelTrend = (outdata.longterm_A * _longTermData.Size) / outdata.longterm_B * 100;
                MeanSquareDiviationHandler.Calculate(_longTermData, _longTermData.Count, ref outdata.longterm_MSD_value, ref outdata.longterm_MSD_noise, ref outdata.longterm_MSD_average);
                // Scaled by 1000 so that the integer filter keeps three decimals, then scaled
                // back.
                outdata.longterm_MSD_noiseF = _filter4Noise.Filter((int)(outdata.longterm_MSD_noise * 1000)) / 1000.0f;
                outdata.longterm_Average = _longTermData.GetAverage(_longTermData.Count);

                // Короткий фильтр
                ////////////////////////////////////////
                _shortTermData.Add(input);
                LinearRegressionHandler.Calculate(_shortTermData, _shortTermData.Count, ref outdata.shortterm_A, ref outdata.shortterm_B);
                MeanSquareDiviationHandler.Calculate(_shortTermData, _shortTermData.Count, ref outdata.shortterm_MSD_value, ref outdata.shortterm_MSD_noise, ref outdata.shortterm_MSD_average);
                outdata.shortterm_RelTrend = outdata.shortterm_A * _shortTermData.Size / outdata.shortterm_B * 100;
                outdata.shortterm_RelTrendF = _filterExp4RelTrend.Filter((int)(outdata.shortterm_RelTrend * 1000)) / 1000.0f;
                _filterShortTermTrendApproval.Add(outdata.shortterm_RelTrend);
                outdata.shortterm_RelTrendA = _filterShortTermTrendApproval.GetAverage();

                // Анализ тренда для переключения в медленный режим
                ////////////////////////////////////////
                longTrendConfirm = Math.Abs(outdata.longterm_RelTrend) < ((Math.Min(15.0f, Math.Abs(outdata.longterm_MSD_noise)) / 1.0f));
                if (!(longTrendConfirm))
                {
                    bool b = outdata.slowMode;
                    outdata.slowMode = false;
                }

                if (!(outdata.slowMode))
                { // fast, режим быстрой фильтрации, работают оба фильтра
                    // Trace with both limits at 1: the first confirmed call takes the delay to 0
                    // and stays at 0.5 s; the second takes the delay to 1 and the timer to 0,
                    // still 0.5 s; the third takes the timer to 1, switches to 10 s and sets slow
                    // mode.
                    if (longTrendConfirm)
                    {
                        // разбор полетов - проверяем стабилизацию короткого фильтра
                        if ((++_fast2slowDelay) < _fast2slowDelayValue)
                        { // Первоначальная задержка вхождения в медленный режим
                            outdata.timeConstant = _expFilterTimeConstant;
                            outdata.shortterm_SettledApproved = false;
                        }
                        else
                        {
                            {
                                outdata.shortterm_SettledApproved = true;
                                if ((++_fast2slowTimer) < _fast2slowTimerValue)
                                {
                                    outdata.timeConstant = _expFilterTimeConstant + (_expFilterTimeConstantSlow - _expFilterTimeConstant) / _fast2slowTimerValue * _fast2slowTimer;
                                }
                                else
                                {
                                    outdata.timeConstant = _expFilterTimeConstantSlow;
                                    outdata.slowMode = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // An unconfirmed trend restarts the countdown.
                        outdata.timeConstant = _expFilterTimeConstant;
                        outdata.shortterm_SettledApproved = false;
                        _fast2slowDelay = -1; // Reset delay to slow feedback transition
                        _fast2slowTimer = -1; // Reset delay to slow feedback transition
                    }
                }
                else
                {
                    outdata.timeConstant = _expFilterTimeConstantSlow; // Redundant statement but clearly illustrates slow filter level
                    // In slow mode the counters stay reset, so after one failed confirmation the
                    // filter is fast again and needs three more confirmed calls.
                    outdata.shortterm_SettledApproved = false;
                    _fast2slowDelay = -1; // Enforce quick feedback reaction - Reset delay to slow feedback transition
                    _fast2slowTimer = -1; // Reset delay to slow feedback transition
                }
                _filterExp.TimeConstant = outdata.timeConstant;

                // Финальный выход
                if (!_enableExpFilter)
                {
                    // Until the averaging window has filled, the output is the plain average.
                    outdata.output = _filterAverage.GetAverage();
                }
                else
                {
                    // After that the exponential filter runs on seed, which is the input or,
                    // during a pulse, the extrapolated value.
                    outdata.output = _filterExp.Filter((int)seed);
                }
                return (int)outdata.output;
            }

            /// <summary>
            /// Least-squares line fit over the newest values of a FIFO, with x = 0 at the oldest
            /// value used.
            /// </summary>
            internal class LinearRegressionHandler
            {
                public LinearRegressionHandler()
                {
                }

                /// <summary>
                /// Example: newest values 10, 12 and 14 give n = 3, Σx = 3, Σy = 36, Σx² = 5 and
                /// Σxy = 40, so A = (40 − 36)/(5 − 3) = 2 and B = 12 − 2·1 = 10. One value gives A
                /// = 0 and B = that value; no values give 0 and 0.
                /// </summary>
                internal static void Calculate(Fifo_SInt32 _data, int length, ref float A, ref float B)
                {
                    int i, val, startIndex, endIndex, cnt;

                    double sumX = 0, sumY = 0, sumXsq = 0, sumYsq = 0, sumXY = 0;
                    double avgX, avgY;

                    endIndex = Math.Min(_data.Count, length);
                    // The fitted run starts endIndex values before the end.
                    startIndex = _data.Count - endIndex;
                    if (endIndex > 0)
                    {
                        for (i = 0; i < endIndex; i++)
                        {
                            cnt = i;
                            val = _data.GetData(startIndex + i);
                            sumX += cnt;
                            sumY += val;
                            sumXsq += cnt * cnt;
                            sumYsq += val * val;
                            sumXY += val * cnt;
                        } 
                        avgX = sumX / endIndex;
                        avgY = sumY / endIndex;

                        double Kn = (sumXY - sumX * sumY / endIndex);
                        double Kd = (sumXsq - sumX * sumX / endIndex);
                        // Kd is zero only when fewer than two points are used.
                        if (Kd != 0)
                        {
                            A = (float)(Kn / Kd);
                            B = (float)(avgY - A * avgX);
                        }
                        else
                        {
                            A = 0;
                            B = (float)avgY;
                        }
                    }
                    else
                    {
                        A = 0;
                        B = 0;
                    }
                }

                /// <summary>
                /// Float overload: it walks backwards from the newest value but gives it x = n − 1,
                /// so the positions match the integer overload.
                /// </summary>
                internal static void Calculate(Fifo_Float _data, int length, ref float A, ref float B)
                {
                    int i, startIndex, endIndex, cnt;
                    double sumX = 0, sumY = 0, sumXsq = 0, sumYsq = 0, sumXY = 0;
                    double avgX, avgY;
                    float val;

                    endIndex = Math.Min(_data.Count, length);
                    startIndex = _data.Count;
                    if (endIndex > 0)
                    {
                        i = 0;
                        while (i < endIndex)
                        {
                            cnt = endIndex - i - 1;
                            val = _data.GetData(startIndex - 1);
                            sumX += cnt;
                            sumY += val;
                            sumXsq += cnt * cnt;
                            sumYsq += val * val;
                            sumXY += val * cnt;
                            i++;
                            startIndex--;
                        }
                        avgX = sumX / endIndex;
                        avgY = sumY / endIndex;

                        double Kn = (sumXY - sumX * sumY / endIndex);
                        double Kd = (sumXsq - sumX * sumX / endIndex);
                        if (Kd != 0)
                        {
                            A = (float)(Kn / Kd);
                            B = (float)(avgY - A * avgX);
                        }
                        else
                        {
                            A = 0;
                            B = (float)avgY;
                        }
                    }
                    else
                    {
                        A = 0;
                        B = 0;
                    }
                }
            }

            /// <summary>
            /// Sample standard deviation, with an n − 1 divisor, of the newest min(Count, length)
            /// values, plus that deviation as a percentage of the mean and the mean itself.
            /// </summary>
            internal class MeanSquareDiviationHandler
            {
                public MeanSquareDiviationHandler()
                {
                }

                /// <summary>
                /// Example: 9 and 11 give mean 10, squared deviations 1 + 1 = 2, sqrt(2/1) ≈ 1.41
                /// and noise ≈ 14.1 %. With fewer than two values all three outputs are 0; a mean
                /// of 0 makes noise infinite or NaN.
                /// </summary>
                internal static void Calculate(Fifo_SInt32 _data, int length, ref float msd, ref float noise, ref float average)
                {
                    int i, endIndex, startIndex;
                    double sum = 0, value, mean;

                    endIndex = Math.Min(_data.Count, length);
                    if (endIndex > 1)
                    {
                        sum = 0;
                        startIndex = _data.Count;
                        for (i = 0; i < endIndex; i++)
                        {
                            sum += _data.GetData(startIndex - 1);
                            startIndex--;
                        }
                        // Two passes: first the mean, then the squared deviations from it.
                        mean = sum / endIndex;
                        sum = 0;
                        startIndex = _data.Count;
                        for (i = 0; i < endIndex; i++)
                        {
                            value = _data.GetData(startIndex - 1) - mean;
                            value *= value;
                            sum += value;
                            startIndex--;
                        }

                        msd = (float)Math.Sqrt(sum / (endIndex - 1));
                        noise = (float)Math.Abs(msd / mean * 100.0);
                        average = (float)mean;
                    }
                    else
                    {
                        msd = 0;
                        noise = 0;
                        average = 0;
                    }
                }
            }

        }

        /// <summary>
        /// Runs one value through three independent branches (moving average, optionally
        /// pre-averaged rate limiter, optionally pre-averaged exponential filter), each starting
        /// from the raw input, and runs FilterSmart on a second input. Results are read through the
        /// Output properties.
        /// </summary>
        internal class FilterCascade
        {
            private bool _started;

            private FilterPulse _filterPulse;
            private FilterAverage _filterPulsePrefilter;

            private FilterExp _filterExp;
            private FilterAverage _filterExpPrefilter;

            private FilterAverage _filterAverage;

            private FilterSmart _filterSmart;
            private FilterSmart.FilterSmart_OutData _filterSmartOutData;

            /// <summary>
            /// Latest result of each branch; the pulse branch feeds its own previous output back as
            /// the limiter's reference.
            /// </summary>
            private int _output;
            private int _outputAverage;
            private int _outputPulse;
            private int _outputExp;

            public int Output
            {
                get
                {
                    return _output;
                }
            }

            public int OutputAverage
            {
                get
                {
                    return _outputAverage;
                }
            }

            public int OutputPulse
            {
                get
                {
                    return _outputPulse;
                }
            }

            public int OutputExp
            {
                get
                {
                    return _outputExp;
                }
            }

            public int OutputSmart
            {
                get
                {
                    return (int)_filterSmartOutData.output;
                }
            }

            public FilterSmart.FilterSmart_OutData FilterSmartOutData
            {
                get
                {
                    return _filterSmartOutData;
                }
            }

            public float AverageFilter_TimeConstant
            {
                get
                {
                    return _filterAverage.TimeConstant;
                }
                set
                {
                    _filterAverage.TimeConstant = value;
                }
            }

            public float PulseFilter_RateLimitProc
            {
                get
                {
                    return _filterPulse.RateLimitProc;
                }
                set
                {
                    _filterPulse.RateLimitProc = value;
                }
            }

            public uint PulseFilter_RateLimitMin
            {
                get
                {
                    return _filterPulse.RateLimitMin;
                }
                set
                {
                    _filterPulse.RateLimitMin = value;
                }
            }

            /// <summary>
            /// The getter returns the dead period in readings, not the seconds last set: 0.5 s
            /// reads back as 78.
            /// </summary>
            public float PulseFilter_DeadPeriod
            {
                get
                {
                    return _filterPulse.DeadPeriodCycles;
                }
                set
                {
                    _filterPulse.DeadPeriod = value;
                }
            }

            /// <summary>
            /// Time constant of the averaging pre-filter in front of the limiter; 0 gives a
            /// zero-slot window, and the limiter then works on the raw input.
            /// </summary>
            public float PulseFilter_Prefilter
            {
                get
                {
                    return _filterPulsePrefilter.TimeConstant;
                }
                set
                {
                    _filterPulsePrefilter.TimeConstant = value;
                }
            }

            /// <summary>
            /// Time constant of the averaging pre-filter in front of the exponential filter; 0
            /// bypasses it in the same way.
            /// </summary>
            public float ExpFilter_Prefilter
            {
                get
                {
                    return _filterExpPrefilter.TimeConstant;
                }
                set
                {
                    _filterExpPrefilter.TimeConstant = value;
                }
            }

            public float ExpFilter_TimeConstant
            {
                get
                {
                    return _filterExp.TimeConstant;
                }
                set
                {
                    _filterExp.TimeConstant = value;
                }
            }

            public uint ExpFilter_Taps
            {
                get
                {
                    return _filterExp.Taps;
                }
                set
                {
                    _filterExp.Taps = value;
                }
            }

            /// <summary>
            /// These defaults are replaced by the RawDataAnalyser constructor and then by
            /// CheckSettings.
            /// </summary>
            public FilterCascade()
            {
                _filterAverage = new FilterAverage();

                _filterPulse = new FilterPulse();
                _filterPulsePrefilter = new FilterAverage();

                _filterExp = new FilterExp();
                _filterExpPrefilter = new FilterAverage();

                _filterSmart = new FilterSmart();

                AverageFilter_TimeConstant = 2.5f;
                PulseFilter_RateLimitProc = 0.1f;
                PulseFilter_RateLimitMin = 100;
                PulseFilter_DeadPeriod = 0.5f;
                PulseFilter_Prefilter = 0.5f;
                ExpFilter_Prefilter = 0.1f;
                ExpFilter_TimeConstant = 1.0f;
                ExpFilter_Taps = 1;
                _filterSmartOutData = new FilterSmart.FilterSmart_OutData();
            }

            /// <summary>
            /// Returns 0 and sets Output to 0; the results are read from OutputAverage,
            /// OutputPulse, OutputExp and OutputSmart.
            /// </summary>
            internal int Filter(int input, int inputAnalysed)
            {
                int preFiltered, remainFiltering;
                bool pulseStarted = true;
                bool expStarted = true;

                // The first call after Clear seeds all outputs with the input, so the limiter's
                // first reference is the first reading.
                if (!_started)
                {
                    _started = true;
                    _outputAverage = input;
                    _outputPulse = input;
                    _outputExp = input;
                    _output = input;
                }

                // Average filter includes data storage
                if (_filterAverage.TimeConstant != 0)
                {
                    // Bypassed only with a time constant of exactly 0; otherwise the mean covers
                    // the readings so far until the window is full.
                    _filterAverage.Add(input);
                    _outputAverage = _filterAverage.GetAverage();
                }
                else
                {
                    _outputAverage = input;
                }

                // Pulse filter preprocess branch
                if (PulseFilter_RateLimitProc != 0)
                {
                    // Pulse filter preprocess
                    if (_filterPulsePrefilter.Readings2Average != 0)
                    {
                        // While the pre-filter window is filling, pulseStarted stays false and its
                        // average passes through unlimited, so the limiter starts on a full
                        // average.
                        _filterPulsePrefilter.Add(input);
                        remainFiltering = _filterPulsePrefilter.GetAverage();
                        if (_filterPulsePrefilter.GetCount() < _filterPulsePrefilter.Readings2Average)
                        {
                            pulseStarted = false;
                        }
                    }
                    else
                    {
                        remainFiltering = input;
                    }
                    // Pulse filter part
                    if (pulseStarted)
                    {
                        // Compared with this branch's previous output, not with the previous
                        // input.
                        preFiltered = _filterPulse.Filter(remainFiltering, _outputPulse);
                    }
                    else
                    {
                        preFiltered = remainFiltering;
                    }
                }
                else
                {
                    preFiltered = input;
                }
                _outputPulse = preFiltered;

                // Exponential filter preprocess branch
                if (ExpFilter_TimeConstant != 0)
                {
                    if (_filterExpPrefilter.Readings2Average != 0)
                    {
                        // As in the pulse branch, the exponential filter starts only once its
                        // pre-filter window is full; before that the pre-filter average passes
                        // through.
                        _filterExpPrefilter.Add(input);
                        remainFiltering = _filterExpPrefilter.GetAverage();
                        if (_filterExpPrefilter.GetCount() < _filterExpPrefilter.Readings2Average)
                        {
                            expStarted = false;
                        }
                    }
                    else
                    {
                        remainFiltering = input;
                    }

                    // Exponential filter part
                    if (expStarted)
                    {
                        preFiltered = _filterExp.Filter(remainFiltering);
                    }
                    else
                    {
                        preFiltered = remainFiltering;
                    }
                }
                else
                {
                    preFiltered = input;
                }
                _outputExp = preFiltered;

                // FilterSmart gets the second argument, the validated value, independently of the
                // three branches above.
                _filterSmart.Filter(inputAnalysed, _filterSmartOutData);

                _output = 0;

                return 0;
            }

            /// <summary>
            /// Resets the limiter, the pre-filters, the exponential filter and FilterSmart, and the
            /// outputs reseed on the next call; the main average window is not cleared.
            /// </summary>
            internal void Clear()
            {
                _filterPulse.Clear();
                _filterPulsePrefilter.Clear();
                _filterExp.Clear();
                _filterExpPrefilter.Clear();
                _started = false;
                _filterSmart.Clear();
                _filterSmartOutData.Clear();
            }


        }

        private Fifo_SInt32 _longTermEData = new Fifo_SInt32();

        /// <summary>
        /// False until OnTick has seen a B reading followed by an E reading; only then are readings
        /// numbered and buffered.
        /// </summary>
        private bool _ready = false;

        /// <summary>
        /// Callback for each emitted value. When it is null the filter chain is not run, and the
        /// measurement log repeats the last filter state.
        /// </summary>
        public OnTickDelegate _callOnTick;

        /// <summary>
        /// _analysedDataTotalCounter counts emitted values and drives the once-per-144 Second flag,
        /// _analysedDataLocalCounter counts readings since the last phase analysis, and
        /// _rawDataTotalCounter numbers raw log lines.
        /// </summary>
        private uint _analysedPhasesTotalCounter = 0;
        private uint _analysedDataLocalCounter = 0;
        private uint _analysedDataTotalCounter = 0;
        private uint _rawDataTotalCounter = 0;

        /// <summary>
        /// Per-position results of the current pass (13 entries), the last accepted outputs that
        /// are restored when a pass is rejected, and the old E readings stored on pass 0.
        /// </summary>
        private RawDataElementEx[] _phasesCurrData;
        private int[] _phasesPrevData;
        private int[] _phasesEPhaseData;

        /// <summary>
        /// Sets the buffers and filter defaults, then resets the sync so the first OnTick starts
        /// waiting for a B reading.
        /// </summary>
        public RawDataAnalyser(string workFolder)
        {
            _longTermEData.Size = Seconds2Readings(3.0f);
            _workFolder = workFolder;

            _phasesAB = new Fifo_RawDataElement();
            _phasesAB.Size = _phaseMeasurments * _phaseCountActive;
            
            _phasesData = new Fifo_RawDataElement();
            // 78 slots: 13 readings × 3 phases × 2 cycles.
            _phasesData.Size = _phaseMeasurments * _phaseCountInCycle * _phaseCountActive;

            _filterCascade = new FilterCascade();

            _filterCascade.AverageFilter_TimeConstant = 2.5f;

            // 0.5 % of |previous|; below 20000 counts the 100-count minimum decides.
            _filterCascade.PulseFilter_RateLimitProc = 0.5f;
            _filterCascade.PulseFilter_RateLimitMin = 100;
            _filterCascade.PulseFilter_DeadPeriod = 0.5f;  // сек
            // 0 s gives a zero-slot pre-filter window, which FilterCascade.Filter bypasses.
            _filterCascade.PulseFilter_Prefilter = 0.0f;

            _filterCascade.ExpFilter_Prefilter = 0.0f;

            _filterCascade.ExpFilter_TimeConstant = 0.5f;
            _filterCascade.ExpFilter_Taps = 1;

            _phasesPrevData = new int[_phaseMeasurments];
            _phasesEPhaseData = new int[_phaseMeasurments];
            _phasesCurrData = new RawDataElementEx[_phaseMeasurments];
            for (int i = 0; i < _phasesCurrData.Length; i++ )
            {
                _phasesCurrData[i] = new RawDataElementEx();
            }

            _analysedDataTotalCounter = 0;

            ClearBeforeAnalyse();
        }

        /// <summary>
        /// Returns the first non-existing folder under the work folder's RawData subfolder whose
        /// name is the current year, month and day followed by _S001 up to _S1000, or null when all
        /// 1000 exist. It only checks existence and creates nothing; an exception on one candidate
        /// moves on to the next.
        /// </summary>
        private string GetLogPath()
        {
            int i;
            string path = "";
            string folder = _folder;
            DateTime d = DateTime.Now;
            for (i = 0; i < 1000; i++)
            {
                try
                {
                    path = string.Format("{0}\\{1}\\{2}{3}{4}_S{5}", _workFolder, folder, d.Year.ToString("D2"), d.Month.ToString("D2"), d.Day.ToString("D2"), (i + 1).ToString("D3"));
                    if (!System.IO.Directory.Exists(path))
                    {
                        return path;
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Reports the folder back through logPath and opens a new LogFile named fileName with
        /// extension xls in it.
        /// </summary>
        private void StartLog(string folder, ref string logPath, ref LogFile file, string fileName)
        {
            logPath = folder;

            file = new LogFile(logPath, fileName, "xls", 30000);
            if (file != null)
            {
                file.Open();
            }
        }

        /// <summary>
        /// Closing sets the caller's reference to null through ref, which is how the null checks in
        /// OnTick learn that logging stopped. If Close throws, the exception is dropped and the
        /// reference is kept.
        /// </summary>
        private void StopLog(ref LogFile file)
        {
            try
            {
                if (file != null)
                {
                    file.Close();
                    file = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Order: close previous logs, open four logs in a new session folder (none if GetLogPath
        /// found no free name), load the current settings, then reset the sync and filter state so
        /// the next reading starts a fresh sync.
        /// </summary>
        internal void OnStart()
        {
            OnStop();
            string path = GetLogPath();
            if (path != null)
            {
                StartLog(path, ref _logFileRawAnalysedPath, ref _logFileAnalysedRaw, "analysedRawdata");
                StartLog(path, ref _logFileAnalysedPhasesPath, ref _logFileAnalysedPhases, "analysedPhases");
                StartLog(path, ref _logFileAnalysedMeasurmaentsPath, ref _logFileAnalysedMeasurments, "analysedMeasurments");
                StartLog(path, ref _logFileAnalysedABPhasesPath, ref _logFileAnalysedABPhases, "analysedABPhases");
            }
            CheckSettings();
            ClearBeforeAnalyse();
        }

        /// <summary>
        /// Closes the four live logs; the analysis state is kept.
        /// </summary>
        internal void OnStop()
        {
            StopLog(ref _logFileAnalysedRaw);
            StopLog(ref _logFileAnalysedPhases);
            StopLog(ref _logFileAnalysedMeasurments);
            StopLog(ref _logFileAnalysedABPhases);
        }

        /// <summary>
        /// Pulls each filter setting from the shared DataExchanger and assigns it only when it
        /// differs from the current value. It is called on every reading, so changes apply while
        /// data is flowing.
        /// </summary>
        private void CheckSettings()
        {
            DataExchanger _de = DataExchanger.Get();
            if (_filterCascade.AverageFilter_TimeConstant != _de.RawData_AverageFilter_TimeConstant)
            {
                _filterCascade.AverageFilter_TimeConstant = _de.RawData_AverageFilter_TimeConstant;
            }

            if (_filterCascade.PulseFilter_RateLimitProc != _de.RawData_PulseFilter_RateLimitProc)
            {
                _filterCascade.PulseFilter_RateLimitProc = _de.RawData_PulseFilter_RateLimitProc;
            }

            if (_filterCascade.PulseFilter_RateLimitMin != _de.RawData_PulseFilter_RateLimitMin)
            {
                _filterCascade.PulseFilter_RateLimitMin = _de.RawData_PulseFilter_RateLimitMin;
            }

            if (_filterCascade.PulseFilter_DeadPeriod != _de.RawData_PulseFilter_DeadPeriod)
            {
                _filterCascade.PulseFilter_DeadPeriod = _de.RawData_PulseFilter_DeadPeriod;
            }

            if (_filterCascade.PulseFilter_Prefilter != _de.RawData_PulseFilter_Prefilter)
            {
                _filterCascade.PulseFilter_Prefilter = _de.RawData_PulseFilter_Prefilter;
            }

            if (_filterCascade.ExpFilter_Prefilter != _de.RawData_ExpFilter_Prefilter)
            {
                _filterCascade.ExpFilter_Prefilter = _de.RawData_ExpFilter_Prefilter;
            }

            if (_filterCascade.ExpFilter_TimeConstant != _de.RawData_ExpFilter_TimeConstant)
            {
                _filterCascade.ExpFilter_TimeConstant = _de.RawData_ExpFilter_TimeConstant;
            }

            if (_filterCascade.ExpFilter_Taps != _de.RawData_ExpFilter_Taps)
            {
                _filterCascade.ExpFilter_Taps = _de.RawData_ExpFilter_Taps;
            }
        }

        /// <summary>
        /// Puts _data back to phase U so OnTick restarts its sync, and clears the cascade;
        /// _phasesData itself is emptied later, at the moment of sync.
        /// </summary>
        private void ClearBeforeAnalyse()
        {
            _data.Clear();
            _phasesAB.Clear();
            _filterCascade.Clear();
            _rawDataTotalCounter = 0;
            _analysedDataTotalCounter = 0;
            _analysedDataLocalCounter = 0;
            _analysedPhasesTotalCounter = 0;
            _ready = false;
        }

        /// <summary>
        /// Replays the file named by the RawData_FilePath2Analyse setting through OnTick with
        /// simulation set, writing four logs into the application's startup folder. Local LogFile
        /// variables are passed in, so the live log fields are not touched. Any exception ends the
        /// replay with a message box, and a file that fails to load or holds no readings ends it
        /// without a message.
        /// </summary>
        internal void TestAlgo()
        {
            int i;
            string logPath = "";
            string path = "";
            string logPath1 = App.StartupPath;
            string errorMessage = "";
            BrilatoDevice_RawAdcArray adcArray = new BrilatoDevice_RawAdcArray();

            _onTickCnt = 0;
            try
            {
                DataExchanger _de = DataExchanger.Get();
                logPath = _de.RawData_FilePath2Analyse;

                if (!System.IO.File.Exists(logPath))
                {
                    MessageBox.Show("File doesn't exist!", StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (adcArray.LoadFromFile(logPath, ref errorMessage))
                {
                    if (adcArray.Array.Count > 0)
                    {
                        LogFile logFileAnalysedRaw = null;
                        LogFile logFileAnalysedPhases = null;
                        LogFile logFileAnalysedMeasurments = null;
                        LogFile logFileABPhases = null;

                        // path only receives the folder back; all four logs go into logPath1.
                        StartLog(logPath1, ref path,  ref logFileAnalysedRaw, "analysedRawdata");
                        StartLog(logPath1, ref path, ref logFileAnalysedPhases, "analysedPhases");
                        StartLog(logPath1, ref path, ref logFileAnalysedMeasurments, "analysedMeasurments");
                        StartLog(logPath1, ref path, ref logFileABPhases, "analysedABPhases");

                        // Resets the sync and filters so the replay starts as a new stream.
                        ClearBeforeAnalyse();
                        for (i = 0; i < adcArray.Array.Count; i++)
                        {
                            OnTick(adcArray.Array[i], logFileAnalysedRaw, logFileAnalysedPhases, logFileAnalysedMeasurments, logFileABPhases, true);
                        }

                        StopLog(ref logFileAnalysedMeasurments);
                        StopLog(ref logFileAnalysedPhases);
                        StopLog(ref logFileAnalysedRaw);
                        StopLog(ref logFileABPhases);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Runs only the raw logging, sync and buffering part of OnTick, without phase analysis,
        /// filtering or callbacks, and without resetting the validity flags at sync.
        /// </summary>
        internal void OnTick2(BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue data)
        {
            string data2log = "";

            CheckSettings();

            if (_logFileAnalysedRaw != null)
            { 
                if (_logFileAnalysedRaw.RecCnt == 0)
                {
                    _logFileAnalysedRaw.AddLine(data2log = string.Format("{0}\t{1}\t{2}\t\r\n", "N", "ADC", "Phase"));
                }
                data2log = string.Format("{0}\t{1}\t{2}\t\r\n", _rawDataTotalCounter, data.AdcValue, data.Phase.ToString());
			    _logFileAnalysedRaw.AddLine(data2log);
                _rawDataTotalCounter++;
            }

            if (!_ready)
            {
                if (_data.PhaseName == BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue.tPhase.U)
                {
                    // Preparations
                    if (data.Phase == BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue.tPhase.B)
                    {
                        _data.PhaseName = data.Phase;
                    }
                }
                else if (_data.PhaseName != data.Phase)
                {
                    if (data.Phase == BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue.tPhase.E)
                    {
                        // Start!
                        _data.Clear(data.Phase);
                        _dataCurr.Clear();
                        _dataPrev.Clear();
                        _phasesData.Clear();
                        _analysedPhasesTotalCounter = 0;
                        _analysedDataTotalCounter = 0;
                        _analysedDataLocalCounter = 0;
                        _ready = true;
                    }
                }
            }

            if (_ready)
            {
                if (_data.PhaseName != data.Phase)
                {
                    _data.PhaseNumber = -1;
                }
                _data.ADC = data.AdcValue;
                _data.PhaseName = data.Phase;
                _data.PhaseTotalNumber++;
                _data.PhaseNumber++;
                _phasesData.Add(_data);
            }
        }



        /// <summary>
        /// Live entry point: uses the log files opened by OnStart and marks results as not
        /// simulated.
        /// </summary>
        internal void OnTick(BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue data)
        {
            OnTick(data, _logFileAnalysedRaw, _logFileAnalysedPhases, _logFileAnalysedMeasurments, _logFileAnalysedABPhases, false);
        }

        /// <summary>
        /// Per reading: re-read settings, log the raw value, advance the sync, then number and
        /// buffer the reading. When a cycle has just ended it analyses the cycle's phases and, once
        /// two cycles are buffered, emits 26 measurement values.
        /// </summary>
        internal void OnTick(BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue data, LogFile logFileAnalysedRaw, LogFile logFileAnalysedPhases, LogFile logFileAnalysedMeasurments, LogFile logFileABPhases, bool simulation)
        {
            int i;
            string data2log = "";
            bool secondMark = false;

            CheckSettings();

            // Writes the header line only while the log is still empty.
            if (logFileAnalysedRaw != null)
            {
                if (logFileAnalysedRaw.RecCnt == 0)
                {
                    logFileAnalysedRaw.AddLine(data2log = string.Format("{0}\t{1}\t{2}\t\r\n", "N", "ADC", "Phase"));
                }
                data2log = string.Format("{0}\t{1}\t{2}\t\r\n", _rawDataTotalCounter, data.AdcValue, data.Phase.ToString());
                logFileAnalysedRaw.AddLine(data2log);
                // Counts only logged readings.
                _rawDataTotalCounter++;
            }

            if (!_ready)
            {
                // Sync, step 1: after a reset _data is in phase U, and the first B reading moves
                // it to B.
                if (_data.PhaseName == BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue.tPhase.U)
                {
                    // Preparations
                    if (data.Phase == BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue.tPhase.B)
                    {
                        _data.PhaseName = data.Phase;
                    }
                }
                else if (_data.PhaseName != data.Phase)
                {
                    // Sync, step 2: the first E reading after that starts the analysis; readings
                    // of other phases are ignored meanwhile.
                    if (data.Phase == BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue.tPhase.E)
                    {
                        // Start!
                        _data.Clear(data.Phase);
                        // The counters are now -1, and this same reading falls through to the
                        // block below, which numbers it 0 within its phase and 0 overall.
                        _dataCurr.Clear();
                        _dataPrev.Clear();
                        _phasesData.Clear();
                        _analysedDataTotalCounter = 0;
                        _analysedPhasesTotalCounter = 0;
                         _analysedDataTotalCounter = 0;
                        _analysedDataLocalCounter = 0;
                        _dEinvalid = false;
                        _dAinvalid = false;
                        _dBinvalid = false;
                        _dEinvalidCnt = 0;
                        _dAinvalidCnt = 0;
                        _dBinvalidCnt = 0;
                       _ready = true;
                    }
                }
            }

            if (_ready)
            {
                // A phase change restarts the per-phase number: -1 followed by the increment gives
                // 0.
                if (_data.PhaseName != data.Phase)
                {
                    _data.PhaseNumber = -1;
                }
                _data.ADC = data.AdcValue;
                _data.PhaseName = data.Phase;
                _data.PhaseTotalNumber++;
                _data.PhaseNumber++;
                // Copied into the window; once full, the 78-slot window drops its oldest reading.
                _phasesData.Add(_data);

            
                // Phases analysing block
                {
                    // Counts readings since the last analysis.
                    _analysedDataLocalCounter++;
                    // Find/wait for phases breakups - to make analyze late, till cycle end and enough data collect
                    if (_phasesData.Count >= _phasesData.Size / 2)
                    {
                        RawDataElement rda = _phasesData.GetData(_phasesData.Count - 1);
                        // Analysis runs only when the newest reading is the 13th (number 12) of a
                        // B run and exactly 39 readings have arrived since the last analysis. This
                        // requires 13 readings per phase in E, A, B order; after sync the first
                        // cycle meets it at its 39th reading.
                        if ((rda.PhaseNumber == _phaseMeasurments - 1) && (rda.PhaseName == BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue.tPhase.B) && (_analysedDataLocalCounter == _phasesData.Size / 2))
                        {
                            data2log = "";
                            string data2log_MainHeader = "";
                            _analysedDataLocalCounter = 0;
                            float A = 0, B = 0;
                            float aCoef;
                            // Holds up to 13 readings of one phase block for the fit.
                            Fifo_SInt32 _timeXfifo = new Fifo_SInt32();
                            _timeXfifo.Size = _phaseMeasurments;
                            BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue.tPhase _currPhase = BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue.tPhase.U;
                            // The blocks are taken 39, 26 and 13 readings back from the end: E,
                            // then A, then B.
                            for (i = 0; i < _phaseCountInCycle; i++)
                            { 
                                switch (i)
                                {
                                    case 0:
                                        _currPhase = BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue.tPhase.E;
                                        break;
                                    case 1:
                                        _currPhase = BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue.tPhase.A;
                                        break;
                                    case 2:
                                        _currPhase = BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue.tPhase.B;
                                        break;
                                    default:
                                        _currPhase = BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue.tPhase.U;
                                        break;
                                }

                                // Phases analizes
                                _timeXfifo.Clear();
                                for (int k = 0; k < _phaseMeasurments; k++)
                                {
                                    // Only readings whose phase and number match the expected slot
                                    // enter the fit; mismatched ones are skipped.
                                    rda = _phasesData.GetData(_phasesData.Count - (_phaseCountInCycle - i) * _phaseMeasurments + k);
                                    if ((rda.PhaseName == _currPhase) && (rda.PhaseNumber == k))
                                    {
                                        _timeXfifo.Add(rda.ADC);
                                    }
                                }
                                // Gives the slope per reading and the value at the block's first
                                // reading.
                                FilterSmart.LinearRegressionHandler.Calculate(_timeXfifo, _timeXfifo.Count, ref A, ref B);
                                // Relative slope over the block in percent: ADC rising from 1000
                                // by 2 per reading gives A = 2, B = 1000 and 2·13/1000·100 = 2.6.
                                aCoef = A * _timeXfifo.Count / B * 100;
                                for (int k = 0; k < _phaseMeasurments; k++)
                                {
                                    rda = _phasesData.GetData(_phasesData.Count - (_phaseCountInCycle - i) * _phaseMeasurments + k);
                                    // GetData returns the buffered objects themselves, so these
                                    // writes update every reading of the block in place, including
                                    // skipped ones.
                                    rda.A = A;
                                    rda.B = B;
                                    rda.AngleProc = aCoef;
                                }

                                if (logFileAnalysedPhases != null)
                                {
                                    if (logFileAnalysedPhases.RecCnt == 0)
                                    {
                                        data2log_MainHeader = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\r\n",
                                            "PhaseAnalysedNumber", "Total", "Phase", "PhaseN", "ADC", "k", "b", "angle");
                                        logFileAnalysedPhases.AddLine(data2log_MainHeader);
                                    }
                                    // Logs the block's first reading together with the block's
                                    // fit.
                                    rda = _phasesData.GetData(_phasesData.Count - (_phaseCountInCycle - i) * _phaseMeasurments);
                                    data2log = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\r\n",
                                        _analysedPhasesTotalCounter, rda.PhaseTotalNumber, rda.PhaseName, rda.PhaseNumber, rda.ADC, A.ToString("F3"), B.ToString("F3"), aCoef.ToString("F3"));
                                    logFileAnalysedPhases.AddLine(data2log);
                                }
                                _analysedPhasesTotalCounter++;
                            }

                            // Measurments analisys
                            if (_phasesData.Count == _phasesData.Size)
                            {
                                // Reached only once the window is full, that is, from the second
                                // analysis on. Indexes 0–38 hold the old cycle and 39–77 the new
                                // one.
                                int pass;
                                {
                                    // Two passes over the 13 positions; each pass emits 13 values,
                                    // so 26 values are emitted per cycle.
                                    for (pass = 0; pass < _phaseCountActive; pass++)
                                    {
                                        int invalid = 0;
                                        for (i = 0; i < _phaseMeasurments; i++)
                                        {
                                            RawDataElementEx curr = _phasesCurrData[i];
                                            // For position i the old E, A and B readings sit at i,
                                            // 13+i and 26+i, and the new ones at 39+i, 52+i and
                                            // 65+i.
                                            RawDataElement rdeOld = _phasesData.GetData(_phasesData.Count - 2 * (_phaseMeasurments * _phaseCountInCycle) + i);
                                            RawDataElement rdaOld = _phasesData.GetData(_phasesData.Count - 2 * (_phaseMeasurments * _phaseCountInCycle) + i + _phaseMeasurments);
                                            RawDataElement rdbOld = _phasesData.GetData(_phasesData.Count - 2 * (_phaseMeasurments * _phaseCountInCycle) + i + 2 * _phaseMeasurments);
                                            RawDataElement rdeNew = _phasesData.GetData(_phasesData.Count - (_phaseMeasurments * _phaseCountInCycle) + i);
                                            RawDataElement rdaNew = _phasesData.GetData(_phasesData.Count - (_phaseMeasurments * _phaseCountInCycle) + i + _phaseMeasurments);
                                            RawDataElement rdbNew = _phasesData.GetData(_phasesData.Count - _phaseMeasurments + i);

                                            if ((pass == 0) && (logFileABPhases != null))
                                            {
                                                if (logFileABPhases.RecCnt == 0)
                                                {
                                                    data2log = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\r\n",
                                                        "E", "A", "B", "ADC", "Ne", "Na", "Nb");
                                                    logFileABPhases.AddLine(data2log);
                                                }
                                                data2log = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\r\n",
                                                    rdeNew.ADC, rdaNew.ADC, rdbNew.ADC, rdaNew.ADC - rdbNew.ADC, rdeNew.PhaseTotalNumber, rdaNew.PhaseTotalNumber, rdbNew.PhaseTotalNumber);
                                                logFileABPhases.AddLine(data2log);

                                            }

                                            if (pass == 0)
                                            {
                                                _phasesEPhaseData[i] = rdeOld.ADC;
                                            }
                                            // Drift of E between the two cycles, used to correct
                                            // the B−A difference.
                                            curr.dE = (rdeNew.ADC - rdeOld.ADC);
                                            curr.dE_err = (curr.dE / (float)rdeOld.ADC) * 100.0f;
                                            // Pass 0 uses B and A of the old cycle; pass 1 uses
                                            // the new B with the old A.
                                            curr.dADC = (pass == 0) ? rdbOld.ADC - rdaOld.ADC : rdbNew.ADC - rdaOld.ADC;
                                            // Example: old A 1000, old B 1300, new B 1330, and E
                                            // going from 500 to 530 (dE 30). Pass 0 gives 300 +
                                            // 30/3 = 310 and pass 1 gives 330 − 30·2/3 = 310.
                                            curr.dADC_corr = (pass == 0) ? curr.dADC + curr.dE * (100.0f / 300.0f) : curr.dADC - curr.dE * (200.0f / 300.0f);
                                            curr.dA = (rdaNew.ADC - rdaOld.ADC);
                                            curr.dA_err = (curr.dA / (float)rdaOld.ADC) * 100.0f;
                                            curr.dB = (rdbNew.ADC - rdbOld.ADC);
                                            curr.dB_err = (curr.dB / (float)rdbOld.ADC) * 100.0f;
                                            _dAinvalid = (pass == 0) ? (Math.Abs(rdaOld.AngleProc - rdbOld.AngleProc) > 100) : (Math.Abs(rdaNew.AngleProc - rdbOld.AngleProc) > 100);
                                            _dAinvalid = false;
                                            _dBinvalid = false;

                                            // When no flag is set, the corrected difference
                                            // becomes the emitted value and the failure counters
                                            // restart.
                                            if ((!_dEinvalid) && (!_dAinvalid) && (!_dBinvalid))
                                            {
                                                curr.dADC_output = curr.dADC_corr;
                                                {
                                                    _dEinvalidCnt = 0;
                                                    _dAinvalidCnt = 0;
                                                    _dBinvalidCnt = 0;
                                                }
                                            }
                                            else
                                            {
                                                // Any flagged position marks the whole pass as
                                                // rejected.
                                                invalid++;
                                                if (_dEinvalid)
                                                {
                                                    _dEinvalidCnt++;
                                                }
                                                if (_dAinvalid)
                                                {
                                                    _dAinvalidCnt++;
                                                }
                                                if (_dBinvalid)
                                                {
                                                    _dAinvalidCnt++;
                                                }
                                            }
                                        }

                                        if (invalid == 0)
                                        {
                                            // A clean pass is remembered, truncated to int, as the
                                            // fallback values.
                                            for (i = 0; i < _phaseMeasurments; i++)
                                            {
                                                _phasesPrevData[i] = (int)(_phasesCurrData[i].dADC_output);
                                            }
                                        }
                                        else
                                        {
                                            // A pass with any flagged position emits the last
                                            // clean pass's values for all 13 positions instead.
                                            for (i = 0; i < _phaseMeasurments; i++)
                                            {
                                                _phasesCurrData[i].dADC_output = _phasesPrevData[i];
                                            }
                                        }

                                        for (i = 0; i < _phaseMeasurments; i++)
                                        {
                                            RawDataElementEx curr = _phasesCurrData[i];
                                            // True on every 144th emitted value counted from sync;
                                            // it becomes the Second flag and a 5000 marker in the
                                            // log.
                                            secondMark = ((_analysedDataTotalCounter % 144) == 0);
                                            if (_callOnTick != null)
                                            {
                                                // The cascade's return value is not used; its
                                                // results are read through properties.
                                                _filterCascade.Filter((int)curr.dADC_corr, (int)curr.dADC_output);
                                                // Вывод данных на экран
                                                _callOnTick((int)(curr.dADC_corr),
                                                    (int)(curr.dADC_output),
                                                    _filterCascade.OutputAverage,
                                                    _filterCascade.OutputPulse,
                                                    (int)_filterCascade.FilterSmartOutData.shortterm_Predicted,
                                                    _filterCascade.OutputSmart,
                                                    (int)_filterCascade.FilterSmartOutData.inputAfterPulseFilter,
                                                    secondMark,
                                                    simulation);
                                                _onTickCnt++;
                                            }

                                            if (logFileAnalysedMeasurments != null)
                                            {
                                                if (logFileAnalysedMeasurments.RecCnt == 0)
                                                {
                                                    string d = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}\t{14}\t{15}\t{16}\t{17}\t{18}\t{19}\t{20}\t{21}\t{22}\r\n",
                                                                "dADC", "dADC_corr", "dADC_output", "Smart", "StK", "LtK", "StB", "LtB", "StTrend", "StTrendA", "StMSDValue", "StMSDNoise", "StPred", "LtAverage", "LtTrend", "LtMSDValue", "LtMSDNoise", "AfterPulse", "mode", "TimeConstant", "OutNoise", "Fir", "Sec");
                                                    logFileAnalysedMeasurments.AddLine(d);
                                                }
                                                data2log = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}\t{14}\t{15}\t{16}\t{17}\t{18}\t{19}\t{20}\t{21}\t{22}\r\n",
                                                    curr.dADC, 
                                                    curr.dADC_corr,
                                                    curr.dADC_output,
                                                    _filterCascade.OutputSmart, 
                                                    _filterCascade.FilterSmartOutData.shortterm_A, 
                                                    _filterCascade.FilterSmartOutData.longterm_A, 
                                                    _filterCascade.FilterSmartOutData.shortterm_B, 
                                                    _filterCascade.FilterSmartOutData.longterm_B, 
                                                    _filterCascade.FilterSmartOutData.shortterm_RelTrend, 
                                                    _filterCascade.FilterSmartOutData.shortterm_RelTrendA, 
                                                    _filterCascade.FilterSmartOutData.shortterm_MSD_value, 
                                                    _filterCascade.FilterSmartOutData.shortterm_MSD_noise, 
                                                    _filterCascade.FilterSmartOutData.shortterm_Predicted, 
                                                    _filterCascade.FilterSmartOutData.longterm_Average,
                                                    _filterCascade.FilterSmartOutData.longterm_RelTrend, 
                                                    _filterCascade.FilterSmartOutData.longterm_MSD_value, 
                                                    _filterCascade.FilterSmartOutData.longterm_MSD_noise, 
                                                    _filterCascade.FilterSmartOutData.inputAfterPulseFilter,
                                                    _filterCascade.FilterSmartOutData.slowMode, 
                                                    _filterCascade.FilterSmartOutData.timeConstant, 
                                                    _filterCascade.FilterSmartOutData.outputNoise, 
                                                    _filterCascade.FilterSmartOutData.firOutput, 
                                                    (secondMark ? 5000 : 0));
                                                logFileAnalysedMeasurments.AddLine(data2log);
                                            }
                                            // Counts every emitted value, whether or not a
                                            // callback is set.
                                            _analysedDataTotalCounter++;
                                        }
                                    }
                                }
                            }
                        }

                    }
                }

            }
        }
    }
}
