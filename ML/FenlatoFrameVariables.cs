/*
 * Holds process-wide shared state for the instrument program in static fields that any caller can
 * read or write. This state covers connection settings, BERT and DSO frequency defaults,
 * per-channel arrays of eight entries and a single ML_Wrapper instance. The class also serves as a
 * static event hub: callers raise a notification through an On… or Update method, and every
 * subscribed handler runs synchronously on the caller's thread. Three raisers keep a per-event
 * flag, so a handler that raises the same event again is ignored instead of recursing. The BERT
 * line-rate start and complete raisers also switch loading mode on and off once their handlers
 * return.
 */
using System;
using System.Collections.Generic;

namespace ML
{
    public static class FenlatoFrameVariables
    {
        #region BertStatratComplete event
        public delegate void BertInitStartHandler();
        public static event EventHandler OnScopeChannelsUpdate;

        public delegate void BertInitStopHandler();

        #endregion

        /// <summary>
        /// ML_Wrapper locks on this object in Connect, AccessBoardRegister and Disconnect, so
        /// native calls made from different threads never overlap.
        /// </summary>
        public static object ConnectionLockMonitor = new object();

        public static ML_Wrapper TDA_Wrapper = new ML_Wrapper();
        public static bool IsFPGABased = false;
        public static bool IsUsingPresets = false;
        public static double Fin_BERT = 50;
        public static double Fout_BERT = 250;
        public static double Fin_DSO = 156.25;
        public static double Fout_DSO = 55;
        public static int Board_Id = -1;
        public static int Board_Model_Number = -1;
        public static UC_Instrument_Connect_Interface UC_Instrument_Connect_Interface;
        public static int GuiPresetIndex = 0xC;
        public static bool isTimeDomainAnalyserGui = false;
        public static string IP = "172.16.101.12";
        public static double BERT_line_rate;
        public static double BERT_clock_out;
        public static bool BER_FECMode = false;
        public static int[] THDTxRateFactor = new int[8] { 1, 1, 1, 1, 1, 1, 1, 1 };
        public static int[] THD_Channels = new int[8] { -1, -1, -1, -1, -1, -1, -1, -1 };
        public static THDChannel THD_ChanIdx = THDChannel.Unsupported;
        public static int[] PatternLength = new int[8] { 127, 127, 127, 127, 127, 127, 127, 127 };
        public static SignalCoding BERT_SignalCoding = SignalCoding.NRZ;


        public static List<int> scopeChannels = new List<int>();

        /// <summary>
        /// Passes null sender and args, so subscribers must read scopeChannels themselves to see
        /// the new list.
        /// </summary>
        public static void UpdateScopeChannel()
        {
            OnScopeChannelsUpdate?.Invoke(null, null);
        }

        private static Si5436Mode _Si5436Mode;
        /// <summary>
        /// When a connect control is registered, the getter refreshes the cached field from it on
        /// the control's dispatcher thread, and Invoke blocks until that finishes. Without a
        /// control, the getter returns the last value set.
        /// </summary>
        public static Si5436Mode Si5436Mode
        {
            //! Use invoke to handle the case where DSO mode was opened directly
            get
            {
                if (UC_Instrument_Connect_Interface != null )
                    UC_Instrument_Connect_Interface.Dispatcher.Invoke(new Action(() => { _Si5436Mode = UC_Instrument_Connect_Interface.Si5436Mode; }));
                return _Si5436Mode;
            }
            set
            {
                // The cached field is written first, so the getter can still return the value when
                // no control is registered.
                _Si5436Mode = value;
                //! Use invoke to handle the case where DSO mode was opened directly
                if(UC_Instrument_Connect_Interface != null)
                    UC_Instrument_Connect_Interface.Dispatcher.Invoke(new Action(() => { UC_Instrument_Connect_Interface.Si5436Mode = value; }));
            }
        }

        /// <summary>
        /// This is true only while DsoLoopbackConnectNeedsBertReset handlers are running, so code
        /// that applies a BERT line rate can tell it was started from that path.
        /// </summary>
        public static bool IsBertApplyLineRateInitiatedFromDSO { get => IsExecutingDsoLoopbackConnectNeedsBertReset; }

        // Need Bert reset
        public static event EventHandler DsoLoopbackConnectNeedsBertReset;
        private static bool IsExecutingDsoLoopbackConnectNeedsBertReset = false;
        public static void OnDsoLoopbackConnectNeedsBertReset()
        {
            // Nothing happens when there are no subscribers or when this is a nested call from
            // inside a handler. The flag is cleared after the handlers return.
            if (DsoLoopbackConnectNeedsBertReset != null && IsExecutingDsoLoopbackConnectNeedsBertReset == false)
            {
                IsExecutingDsoLoopbackConnectNeedsBertReset = true;
                DsoLoopbackConnectNeedsBertReset(null, null);
                IsExecutingDsoLoopbackConnectNeedsBertReset = false;
            }
        }

        // Need BER Tester line rate
        public static event EventHandler BertLineRateStarting;
        private static bool IsExecutingBertLineRateStarting = false;
        private static bool IsExecutingBertLineRateComplete = false;

        public static void OnBertLineRateStarting()
        {
            if (BertLineRateStarting != null && IsExecutingBertLineRateStarting == false)
            {
                IsExecutingBertLineRateStarting = true;
                BertLineRateStarting(null, null);
                IsExecutingBertLineRateStarting = false;
                // Loading mode is entered only after the starting handlers return, and only if the
                // event actually fired.
                EnterLoadingMode();
            }
        }
        public static event EventHandler BertLineRateComplete;
        public static void OnBertLineRateComplete()
        {
            if (BertLineRateComplete != null && IsExecutingBertLineRateComplete == false)
            {
                IsExecutingBertLineRateComplete = true;
                BertLineRateComplete(null, null);
                IsExecutingBertLineRateComplete = false;
                // Loading mode is left only if the complete event actually fired, so a raise with
                // no subscribers leaves loading mode as it was.
                ExitLoadingMode();
            }
        }

        public static event EventHandler DsoLoopbackConnectNeedsPatternReset;
        public static void OnDsoLoopbackConnectNeedsPatternReset()
        {
            // Unlike the BERT reset and line-rate raisers, this one has no flag, so a handler that
            // raises it again recurses.
            if(DsoLoopbackConnectNeedsPatternReset != null)
            {
                DsoLoopbackConnectNeedsPatternReset(null, null);
            }
        }

        #region TX Optimization

        public delegate void OptimizationTxHandler(bool is7taps, List<int> channels);
        public static event OptimizationTxHandler OnTxOptimization;

        public static void OnTxOptimizationStart(bool is7taps, List<int> channels)
        {
            OnTxOptimization?.Invoke(is7taps, channels);
        }

        #endregion

        #region Eye Capture

        /// <summary>
        /// Because this is a struct whose lists are references, copying an EyeInfo shares the same
        /// xvalues, yvalues and ffeTaps lists rather than duplicating them.
        /// </summary>
        public struct EyeInfo
        {
            public List<double> xvalues;
            public List<double> yvalues;
            public double crossingX;
            public List<double> ffeTaps;
        }

        public delegate void EyeCaptureHandler(List<EyeInfo> eyeInfo);
        public static event EyeCaptureHandler OnEyeCapture;

        public static void OnEyeCaptureUpdate(List<EyeInfo> eyeInfo)
        {
            OnEyeCapture?.Invoke(eyeInfo);
        }

        #endregion

        #region Enter&Exit Loading Mode

        /// <summary>
        /// The parameterless BertInitStartHandler delegate is reused for both the enter and exit
        /// events.
        /// </summary>
        public static event BertInitStartHandler OnLoadModeEnter;

        public static void EnterLoadingMode()
        {
            OnLoadModeEnter?.Invoke();
        }

        public static event BertInitStartHandler OnLoadModeExit;

        public static void ExitLoadingMode()
        {
            OnLoadModeExit?.Invoke();
        }

        #endregion
    }
}
