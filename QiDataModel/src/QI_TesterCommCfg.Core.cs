using AppFrameWork;
using TelroTra;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace QiDataModel
{
    /// <summary>
    /// The core part of the link between a test case and the controller: the shared instance, the
    /// controller, the data streamer, the helpers and the per-test counters that the other parts
    /// read and update.
    /// </summary>
    public partial class QI_TesterCommCfg
    {
        #region Shared objects and per-test state

        private static QI_TesterCommCfg m_TesterCommCfg = null;

        public QI_Helper objhelper = null;
        public Qi_Controller objTester = null;
        public DataStreamService m_StrmSrv = null;
        public QIProtocolTimeParams QITimingParameters = null;
        public ScopeControl ScopeObj = null;
        public Testinformation QiTestInfo = new Testinformation();
        public List<Measurement> m_MeasurementObj = new List<Measurement>();
        /// <summary>
        /// Authentication sample data (.dat files of SampleFiles\Authentication), by file name.
        /// </summary>
        public Dictionary<string, List<byte>> AuthenticationFiles = new Dictionary<string, List<byte>>();

        /// <summary>
        /// Index into the assertion list where the assertions of the running test start.
        /// </summary>
        public int iFWmsupdateCount = 0;
        /// <summary>
        /// Index into the Qi message list from which the current wait reads.
        /// </summary>
        public int iQImsgCount = 0;
        public int QImsgCount = 0;
        public int AllmsgCount = 0;
        public int FWassertionsCount = 0;
        public int iFinishedSteps = 0;
        public int itotalstepIDs = 0;
        public string m_testID = "";
        public bool IsStreamerStopped = true;
        public QIPktData QIlastpacket = null;
        public static int IPhaseIndex = 0;
        /// <summary>
        /// Sub-sample ratio of the low-speed ADC in the FPGA, handed to the streamer.
        /// </summary>
        public double LSADC_FPGA_SUB_SAMPLE = 50;
        /// <summary>
        /// Milliseconds the streamer keeps reading after a stop request.
        /// </summary>
        public int m_StopServiceDelay = 500;
        public int m_iProtCapStartInd = -1;
        /// <summary>
        /// The certification mode whose tests are running (its display name).
        /// </summary>
        public string QIappActiveCTS = "";

        #endregion

        private QI_TesterCommCfg()
        {
            objhelper = new QI_Helper();
            objTester = new Qi_Controller();
            m_StrmSrv = DataStreamService.getDatastreamerServiceObj(false);
            QITimingParameters = new QIProtocolTimeParams();
            ScopeObj = new ScopeControl();
        }

        /// <summary>
        /// The one link object shared by the engine and all test cases. With isNewInstance true a
        /// fresh one replaces it (the engine does this once at start-up).
        /// </summary>
        public static QI_TesterCommCfg GetTesterCommCfgObject(bool isNewInstance = false)
        {
            if (m_TesterCommCfg == null || isNewInstance)
                m_TesterCommCfg = new QI_TesterCommCfg();
            return m_TesterCommCfg;
        }

        /// <summary>
        /// Drops the scope connection and starts over with a new scope object, so a new scope IP
        /// address is used at the next search.
        /// </summary>
        public void ResetScopeControl()
        {
            try
            {
                if (ScopeObj != null && ScopeControl.ScopeConnectionStatus)
                    ScopeObj.Disconnect();
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "QI_TesterCommCfg -> ResetScopeControl()" + ex);
            }
            ScopeObj = new ScopeControl();
        }

        /// <summary>
        /// The operator step behind each user interaction of a test: when the coil connected to the
        /// controller is not the one the test needs, the operator is asked to connect it (Cancel
        /// stops the test as a coil mismatch); then, with EnableTrigger, the controller is told
        /// that the user event is handled so the test section goes on. Returns false when the test
        /// must not go on.
        /// </summary>
        public bool Pol_UserActions(CoilType coiltype, bool IsPopReq = true, bool EnableTrigger = true)
        {
            bool ret = true;
            try
            {
                if (IsPopReq && coiltype != QIHelper.connectedCoilType && UpdateCoilMismatchPopup(coiltype) != DialogResult.OK)
                {
                    DialogResult res = FWAppObj.FWHost.ShowMessage("Connected coil is " + QIHelper.connectedCoilType.ToString() + ", this test needs " + coiltype.ToString() +
                        ". Connect it and click OK, or click Cancel to stop the test case.", ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                    if (res != DialogResult.OK)
                    {
                        QIHelper.stopTestCase_CoilDetectionMismatch = true;
                        return false;
                    }
                }
                if (EnableTrigger)
                    objTester.TestControlUserEventhandled();
            }
            catch (Exception ex)
            {
                ret = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "QI_TesterCommCfg -> Pol_UserActions()" + ex);
            }
            return ret;
        }

        /// <summary>
        /// The wait of a test case: after iInitTimeoutSecs it polls the controller's assertions
        /// until the test reports PASSED once, the skip button is pressed, the pass cap is reached
        /// or iEstTimeSecs have gone by. Progress is shown from statusmsgdatalst. The outcome is
        /// read from the captured messages, not from the return value, which is always false.
        /// </summary>
        public bool waitforvalidMsgs(int iInitTimeoutSecs, int iEstTimeSecs, int iPrevIndex = 0, StatusMessage statusmsgdatalst = null)
        {
            bool bRet = false;
            try
            {
                UpdateStatus("");

                if (ModuleHelper.ForceStoptestCase)
                    return bRet;
                if (TeldeVio.QIHelper.stopTestCase_CoilDetectionMismatch == true)
                    return bRet;

                int iRetrycounts = 0;
                int iExpectntestRes = 1;
                int Timeout = 1000;

                if (statusmsgdatalst != null)
                {
                    iFinishedSteps = 0;
                    itotalstepIDs = statusmsgdatalst.TotalnumberofSteps;
                }

                List<AssersionMsg> AssertionMsgList = GetupdatedAssertionmsgs(iPrevIndex);
                WaitFor(iInitTimeoutSecs * Timeout, AssertionMsgList, true, 0, statusmsgdatalst, true);

                int stoploop = 0;
                System.Timers.Timer timer = new System.Timers.Timer(Math.Max(1, iEstTimeSecs - iInitTimeoutSecs) * Timeout);
                timer.AutoReset = false;
                timer.Elapsed += delegate (object s, ElapsedEventArgs args)
                {
                    stoploop = 1;
                };
                timer.Start();

                while (stoploop == 0)
                {
                    if (statusmsgdatalst != null)
                        validateStatusMsgs(statusmsgdatalst.StatWindowElements);

                    if (ModuleHelper.IsSkip_testCase || ModuleHelper.ForceStoptestCase)
                        break;

                    WaitFor(100, AssertionMsgList, true, 0, null, true);
                    AssertionMsgList = GetupdatedAssertionmsgs(iPrevIndex);

                    List<AssersionMsg> iCnt = AssertionMsgList.FindAll(x => x.testStatus == TestStatus.PASSED);
                    if (iCnt.Count == iExpectntestRes)
                    {
                        UpdatetestCurrentStep("Test: " + QIHelper.CurrentTestID + ": Ended");
                        Thread.Sleep(1000);
                        UpdateStatus("‼ BSUT received expected message");
                        break;
                    }
                    WaitFor(100, AssertionMsgList, true, 0, null, true);

                    iRetrycounts++;
                    if (iRetrycounts > (iEstTimeSecs * Timeout) / 180)
                    {
                        UpdateStatus("‼ BSUT Could not able to get expected message, re-run this test case again.");
                        break;
                    }
                }
                timer.Stop();
            }
            catch (Exception ex)
            {
                bRet = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PD_TesterCommCfg -> waitforvalidMsgs()" + ex.ToString());
            }
            return bRet;
        }

        /// <summary>
        /// The wait of the end-power-transfer tests (8.4.44): they measure how long the transmitter
        /// stays off after the tester's EPT, so the wait does not end at the test's PASSED
        /// assertion but only when the transmitter pings again after that EPT, on skip, or after
        /// waitseconds. Always returns false.
        /// </summary>
        public bool waitforvalidMsgs_8_4_44Testcases(int passthreshold, int waitseconds, int updateCounter = 0, StatusMessage statusMessage = null)
        {
            bool bRet = false;
            try
            {
                UpdateStatus("");
                if (ModuleHelper.ForceStoptestCase || QIHelper.stopTestCase_CoilDetectionMismatch)
                    return bRet;

                int Timeout = 1000;
                if (statusMessage != null)
                {
                    iFinishedSteps = 0;
                    itotalstepIDs = statusMessage.TotalnumberofSteps;
                }

                List<AssersionMsg> AssertionMsgList = GetupdatedAssertionmsgs(updateCounter);
                WaitFor(passthreshold * Timeout, AssertionMsgList, true, 0, statusMessage, true);

                int stoploop = 0;
                System.Timers.Timer timer = new System.Timers.Timer(Math.Max(1, waitseconds - passthreshold) * Timeout);
                timer.AutoReset = false;
                timer.Elapsed += delegate (object s, ElapsedEventArgs args)
                {
                    stoploop = 1;
                };
                timer.Start();

                while (stoploop == 0)
                {
                    if (statusMessage != null)
                        validateStatusMsgs(statusMessage.StatWindowElements);
                    if (ModuleHelper.IsSkip_testCase || ModuleHelper.ForceStoptestCase)
                        break;

                    WaitFor(200, AssertionMsgList, true, 0, null, true);
                    AssertionMsgList = GetupdatedAssertionmsgs(updateCounter);

                    List<QIMsg> qiMsgs = GetupdatedQImsgs(iQImsgCount);
                    QIMsg ept = qiMsgs.Find(x => x.IsTesterMsg && x.msgType == MsgType.EndPowerTransfer);
                    if (ept != null && qiMsgs.Find(x => !x.IsTesterMsg && x.dStartTime > ept.dStopTime) != null)
                    {
                        UpdateStatus("‼ BSUT pinged again after the End Power Transfer packet");
                        break;
                    }
                }
                timer.Stop();
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PD_TesterCommCfg -> waitforvalidMsgs_8_4_44Testcases()" + ex.ToString());
            }
            return bRet;
        }

        /// <summary>
        /// The wait of the over-voltage tests (5.4.10): the tester keeps sending positive control
        /// errors after the load step. Ends without a repeat when the test reports PASSED, when
        /// requiredCEcount positive control errors were sent, on skip or after iEstTimeSecs.
        /// When the transmitter restarts power transfer (a new ping) before that, the capture of
        /// this attempt is closed under testId + attempt and true is returned, so that the caller
        /// runs the sequence again.
        /// </summary>
        public bool waitforvalidMsgs_5_4_10(int iInitTimeoutSecs, int iEstTimeSecs, int iPrevIndex, int requiredCEcount, StatusMessage statusmsgdatalst, string testId, int attempt)
        {
            bool bRepeat = false;
            try
            {
                UpdateStatus("");
                if (ModuleHelper.ForceStoptestCase || QIHelper.stopTestCase_CoilDetectionMismatch)
                    return false;

                int Timeout = 1000;
                if (statusmsgdatalst != null)
                {
                    iFinishedSteps = 0;
                    itotalstepIDs = statusmsgdatalst.TotalnumberofSteps;
                }

                List<AssersionMsg> AssertionMsgList = GetupdatedAssertionmsgs(iPrevIndex);
                WaitFor(iInitTimeoutSecs * Timeout, AssertionMsgList, true, 0, statusmsgdatalst, true);
                int startPings = GetValidPingcount(GetupdatedQImsgs());

                int stoploop = 0;
                System.Timers.Timer timer = new System.Timers.Timer(Math.Max(1, iEstTimeSecs - iInitTimeoutSecs) * Timeout);
                timer.AutoReset = false;
                timer.Elapsed += delegate (object s, ElapsedEventArgs args)
                {
                    stoploop = 1;
                };
                timer.Start();

                while (stoploop == 0)
                {
                    if (statusmsgdatalst != null)
                        validateStatusMsgs(statusmsgdatalst.StatWindowElements);
                    if (ModuleHelper.IsSkip_testCase || ModuleHelper.ForceStoptestCase)
                        break;

                    WaitFor(200, AssertionMsgList, true, 0, null, true);
                    AssertionMsgList = GetupdatedAssertionmsgs(iPrevIndex);
                    if (AssertionMsgList.Find(x => x.testStatus == TestStatus.PASSED) != null)
                        break;

                    List<QIMsg> qiMsgs = GetupdatedQImsgs();
                    int positiveCE = qiMsgs.Count(x => x.IsTesterMsg && x.msgType == MsgType.ControlError &&
                        objhelper.GetQIdecodedElement(x.iMsgElements, MsgDecodedEnum.MsgDecoded_ControlError)?.DecodedVal > 0);
                    if (positiveCE >= requiredCEcount)
                        break;

                    if (GetValidPingcount(qiMsgs) > startPings)
                    {
                        UpdateStatus("‼ BSUT restarted power transfer, the sequence is run again.");
                        Stop_Service(testId + attempt.ToString());
                        bRepeat = true;
                        break;
                    }
                }
                timer.Stop();
            }
            catch (Exception ex)
            {
                bRepeat = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PD_TesterCommCfg -> waitforvalidMsgs_5_4_10()" + ex.ToString());
            }
            return bRepeat;
        }
    }

    /// <summary>
    /// Time limits and waits used by the test cases (QI_TesterCommCfg.QITimingParameters). The
    /// waits handed to waitforvalidMsgs are in seconds, WaitFor waits in milliseconds, Qi timing
    /// limits in seconds (the unit of the capture times), and packet lengths in milliseconds on
    /// the wire: 2 kbit/s, 11 bits a byte, header, message and checksum, no preamble; the message
    /// size follows from the header byte as the Qi specification sets it.
    /// </summary>
    public class QIProtocolTimeParams
    {
        public int _10seconds = 10;
        public int _30SecondsDelay = 30;
        public int _1_MinutesDelay = 60;
        public int _2_MinutesDelay = 120;
        public int _3_MinutesDelay = 180;
        public int _3MinutesDelay = 180;
        public int _5_MinutesDelay = 300;
        public int _10_MinutesDelay = 600;
        public int _15_MinutesDelay = 900;
        public int _1_HourDelay = 3600;
        public int _1_Hour_10_Minutes_Delay = 4200;
        public int _1_Hour_30_Minutes_Delay = 5400;
        public int _500_Milliseconds = 500;

        public const double _1ms = 0.001;
        public const double _40ms = 0.040;

        /// <summary>
        /// Time from the end of a packet to the start of the transmitter's response.
        /// </summary>
        public double t_Response_min = 0.003;
        public double t_Response_max = 0.010;
        /// <summary>
        /// Time within which the transmitter removes power after a packet it must end on.
        /// </summary>
        public double t_Terminate = 0.028;
        public double t_Negotiate = 0.010;
        /// <summary>
        /// Longest calibration step: from the response to SRQ/en to the ACK of the last RP/2.
        /// </summary>
        public double t_Calibrate = 1.0;
        /// <summary>
        /// Reference quality factor the tester reports in its FOD status packets (the QF value
        /// the engine restores after each run).
        /// </summary>
        public double Quality_factor = 20;

        public double SS_Pkt_length = PacketLength(0x01);
        public double EPT_Pkt_length = PacketLength(0x02);
        public double CE_Pkt_length = PacketLength(0x03);
        public double RP8_Pkt_length = PacketLength(0x04);
        public double CHS_Pkt_length = PacketLength(0x05);
        public double PCH_Pkt_length = PacketLength(0x06);
        public double GRQ_Pkt_length = PacketLength(0x07);
        public double NEGO_Pkt_length = PacketLength(0x09);
        public double DSR_Pkt_length = PacketLength(0x15);
        public double SRQ_Pkt_length = PacketLength(0x20);
        public double FOD_Pkt_length = PacketLength(0x22);
        public double ADC_Pkt_length = PacketLength(0x25);
        public double RP24_Pkt_length = PacketLength(0x31);
        public double CFG_Pkt_length = PacketLength(0x51);
        public double WPID_MSB_Pkt_length = PacketLength(0x54);
        public double WPID_LSB_Pkt_length = PacketLength(0x55);
        public double ID_Pkt_length = PacketLength(0x71);
        public double XID_Pkt_length = PacketLength(0x81);
        public double ADT_1_Pkt_length = PacketLength(0x16);
        public double ADT_2_Pkt_length = PacketLength(0x26);
        public double ADT_3_Pkt_length = PacketLength(0x36);
        public double ADT_4_Pkt_length = PacketLength(0x46);
        public double ADT_5_Pkt_length = PacketLength(0x56);
        public double ADT_6_Pkt_length = PacketLength(0x66);
        public double ADT_7_Pkt_length = PacketLength(0x76);
        public double Prop_18_Pkt_length = PacketLength(0x18);
        public double Prop_19_Pkt_length = PacketLength(0x19);
        public double Prop_28_Pkt_length = PacketLength(0x28);
        public double Prop_29_Pkt_length = PacketLength(0x29);
        public double Prop_38_Pkt_length = PacketLength(0x38);
        public double Prop_48_Pkt_length = PacketLength(0x48);
        public double Prop_58_Pkt_length = PacketLength(0x58);
        public double Prop_68_Pkt_length = PacketLength(0x68);
        public double Prop_78_Pkt_length = PacketLength(0x78);
        public double Prop_84_Pkt_length = PacketLength(0x84);
        public double Prop_A4_Pkt_length = PacketLength(0xA4);
        public double Prop_C4_Pkt_length = PacketLength(0xC4);
        public double Prop_E2_Pkt_length = PacketLength(0xE2);

        /// <summary>
        /// Message size from the header: 1 byte below 0x20, 2 + (h - 0x20) / 16 up to 0x7F,
        /// 8 + (h - 0x80) / 8 up to 0xDF, 20 + (h - 0xE0) / 4 above; plus header and checksum,
        /// 11 bits each at 0.5 ms: header 0x01 gives 16.5 ms.
        /// </summary>
        public static double PacketLength(int header)
        {
            int size;
            if (header < 0x20)
                size = 1;
            else if (header < 0x80)
                size = 2 + (header - 0x20) / 16;
            else if (header < 0xE0)
                size = 8 + (header - 0x80) / 8;
            else
                size = 20 + (header - 0xE0) / 4;
            return (size + 2) * 11 * 0.5;
        }
    }
}
