/*
 * Runs a background polling thread for the frequency meter. Connect and Disconnect only set a
 * lock-guarded flag, and the thread loop opens or closes the socket to match it and calls
 * ReadCounters once per readout period. Opening the socket and each read run under the main
 * manager's ExchangeSync lock, so they never overlap other code that takes that lock. StartThread
 * must run before Connect has any effect, and StopThread sets the quit flag, closes the socket and
 * waits for the loop to end. Settings changes reach each channel through
 * SetFrequencymeterProperties.
 */
using System;
using System.Threading;
using System.Net.Sockets;

using CommonNamespace;
using GalvoVio.Source;

namespace GalvoVio.Frequencymeter
{
    /// <summary>
    /// Класс чтения счетчиков с частотомера
    /// </summary>
    internal class FrequencymeterEx : Frequencymeter
    {
        #region Fields

        #region Управление потоком

        /// <summary>
        /// Объект управления потоком
        /// </summary>
        private Thread _thread = null;

        /// <summary>
        /// Объект синхронизации команд
        /// </summary>
        private object _cmdSync = new object();

        /// <summary>
        /// Команда подключиться
        /// </summary>
        private bool _connectCmd = false;

        /// <summary>
        /// Флаг выхода
        /// </summary>
        private bool _quit = false;

        #endregion

        #region Параметры частотомера

        /// <summary>
        /// Период опроса счетчиков
        /// </summary>
        public int ReadoutPeriod
        {
            get { return _readoutPeriod; }
            set { _readoutPeriod = value; }
        }

        /// <summary>
        /// Период опроса счетчиков
        /// </summary>
        private int _readoutPeriod = 1000;

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Конструктор, инициализирует журнал регистрации
        /// </summary>
        public FrequencymeterEx(ILogger logger)
            : base(logger)
        {
        }

        /// <summary>
        /// Деструктор
        /// </summary>
        ~FrequencymeterEx()
        {
            // The finalizer stops the polling thread only if one is still recorded.
            if (_thread != null)
                StopThread();
        }

        #endregion

        #region Управление потоком

        /// <summary>
        /// Запуск потока
        /// </summary>
        internal bool OnStart()
        {
            return StartThread();
        }

        /// <summary>
        /// Остановка потока
        /// </summary>
        internal bool OnStop()
        {
            return StopThread();
        }

        /// <summary>
        /// Запуск потока на выполнение
        /// </summary>
        internal bool StartThread()
        {
            // Restarting first stops any previous thread, so two loops never poll the same socket.
            if (_thread != null)
                StopThread();

            _quit = false;
            if ((_thread = new Thread(new ThreadStart(ThreadProcess))) != null)
            {
                _thread.Start();
                // The short pause gives the new thread time to begin before the caller continues.
                Thread.Sleep(10);
            }

            return (_thread != null);
        }

        /// <summary>
        /// Останов потока на выполнение
        /// </summary>
        internal bool StopThread()
        {
            // Grace period of 3.5 seconds for the loop to leave on its own.
            TimeSpan tout = new TimeSpan(0, 0, 0, 3, 500);
            DateTime ts;

            // The quit flag is set before the socket is closed, so the loop breaks at its next
            // check instead of reopening the connection while Connect is still requested.
            _quit = true;
            try { CloseSocket(); }
            catch (Exception) { }

            Thread.Sleep(100);

            try
            {
                try
                {
                    ts = DateTime.Now;
                    while (true)
                    {
                        // Polls every 10 ms until the thread has ended or the 3.5 second limit has
                        // passed.
                        if ((!_thread.IsAlive) || ((DateTime.Now - ts) >= tout))
                            break;

                        Thread.Sleep(10);
                    }
                }
                catch (Exception) { }
            }
            catch (Exception) { }

            try
            {
                try
                {
                    // The thread is aborted only if it outlived the grace period; the finally
                    // block clears _thread in every case, so StartThread and the finalizer then
                    // see no running thread.
                    if (_thread.IsAlive)
                    {
                        _thread.Abort();
                        _thread.Join(1000);
                    }
                }
                catch (Exception) { }
                finally { _thread = null; }
            }
            catch (Exception) { }

            return true;
        }

        #endregion

        #region Управление соединением

        /// <summary>
        /// Подключиться
        /// </summary>
        internal bool Connect()
        {
            lock (_cmdSync)
            {
                // This only records the request; the thread opens the connection on its next pass,
                // so a true result does not mean the device is connected.
                _connectCmd = true;
            }
            return true;
        }

        /// <summary>
        /// Отключиться
        /// </summary>
        internal bool Disconnect()
        {
            lock (_cmdSync)
            {
                _connectCmd = false;
            }
            return true;
        }

        #endregion

        #region Обработка команд

        /// <summary>
        /// Основная функция потока
        /// </summary>
        private void ThreadProcess()
        {
            AppSettings appSettings = InterParameters.MainWnd.AppSettings;
            bool connectCmd;
            // Starting from tick zero makes the first read happen on the first pass after the
            // connection is made.
            DateTime exchangeTS = new DateTime(0), ts;
            int tout;

            Thread.Sleep(10);
            while (true)
            {
                if (_quit) break;
                // When the application is closing, the loop returns at once without closing the
                // socket.
                if (GlobalData.Get().IsClosed) return;

                lock (_cmdSync)
                {
                    connectCmd = _connectCmd;
                }

                if (connectCmd)
                {
                    // Установление соединения
                    if (!IsConnected)
                    {
                        lock (InterParameters.MainManager.ExchangeSync)
                        {
                            // GetConnect is called only if the socket opened; if not, the next
                            // pass tries again.
                            if (OpenSocket())
                                GetConnect();
                        }
                    }

                    if (IsConnected)
                    {
                        ts = DateTime.Now;

                        // Periods below 100 ms are replaced by 500 ms, e.g. 50 gives 500 while
                        // 1000 stays 1000.
                        tout = _readoutPeriod < 100 ? 500 : _readoutPeriod;
                        if ((ts - exchangeTS).TotalMilliseconds >= tout)
                        {
                            // The timestamp is taken before the read, so the period is measured
                            // between read starts, not from the end of the previous read.
                            exchangeTS = ts;
                            lock (InterParameters.MainManager.ExchangeSync)
                            {
                                // A failed read closes the socket, and the next pass sees
                                // IsConnected false and reconnects.
                                if (!ReadCounters())
                                    CloseSocket();
                            }
                        }
                        else
                            Thread.Sleep(10);
                    }
                }
                else
                {
                    // After Disconnect the socket is closed here, and the loop keeps idling in 100
                    // ms steps until Connect or quit.
                    if (IsConnected)
                        CloseSocket();
                    Thread.Sleep(100);
                }
            }
        }
        #endregion

        #region EventHandlers

        /// <summary>
        /// Обработка сообщения об изменении настроек
        /// </summary>
        public void OnAppSettingsChangedHandler(object sender, EventArgs e)
        {
            try
            {
                // Only event arguments of exactly the InterParameters type trigger an update; any
                // exception while applying settings is swallowed.
                if (e.GetType() == typeof(InterParameters))
                {
                    SetFrequencymeterProperties();
                }
            }
            catch (Exception) { }
        }

        #endregion

        #region Установка параметров счетчика

        /// <summary>
        /// Импортировать настройки прибора
        /// </summary>
        internal void SetFrequencymeterProperties()
        {
            AppSettings appSettings = InterParameters.MainWnd.AppSettings;
            // Channels are set on the manager's frequency meter instance, not necessarily on this
            // object.
            FrequencymeterEx frequencymeter = InterParameters.MainManager.Frequencymeter;
            double kWeight;
            int chan, channelIndex;
            string ip;
            float maxError;
            uint maxSamples;

            // The polling thread reads this period on its next pass, so the new value applies
            // without a restart.
            _readoutPeriod = appSettings.Common.ReadoutTout;
            // Only channels present on both sides are set up, e.g. 4 device channels and 2
            // configured ones set channels 0 and 1.
            for (channelIndex = 0; channelIndex < Math.Min(frequencymeter.Channels.Length, appSettings.EtalonFlow.Channels.Length); channelIndex++)
            {
                ip = appSettings.EtalonFlow.Channels[channelIndex].Ipaddress;
                kWeight = appSettings.EtalonFlow.Channels[channelIndex].Kweight;
                chan = appSettings.EtalonFlow.Channels[channelIndex].Chanel;
                // Error limit and sample count come from common settings and are the same for
                // every channel.
                maxError = appSettings.EtalonFlow.MaxCalculationError;
                maxSamples = (uint)appSettings.EtalonFlow.MaxSamplesCnt;

                frequencymeter.Channels[channelIndex].Init(ip, chan, kWeight, maxError, maxSamples);
            }
        }

        #endregion
    }
}
