/*
 * Records a scope waveform during a tester run and then grades frequency modulation from the saved
 * file. Only EPP_BPP devices whose potential power, cast to int, is 7 or more are run; any other
 * device is marked NA. ExecuteTestcase uses the TPR_MP1B coil and arms the scope before
 * power-cycling. After the user confirms the capture, it saves the waveform path into outloaction.
 * ValidateTest later opens that file, derives a cycle-length difference and two standard
 * deviations, and adds three graded sub-tests, so it depends on ExecuteTestcase having set the
 * path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using QiDataModel;
using TeldeVio;
using System.Windows.Forms;
using System.IO;

namespace QiDataModel.QITestCases
{
    public class TD_7_2_4_MP_TX_COM_MOD_TC2a_Frequency_Modulation : iTestCase
    {
        #region Local Variables
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Stays empty unless a save or the manual-copy fallback sets it. An empty path fails
        /// File.Exists and leads to Review in ValidateTest.
        /// </summary>
        private String outloaction = "";
        #endregion

        #region Public Variables
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #endregion

        public TD_7_2_4_MP_TX_COM_MOD_TC2a_Frequency_Modulation()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region Interface Implementation
        public bool ExecuteTestcase()
        {
            bool blRes = false;
            // The cast truncates, so a potential power of 6.9 becomes 6, is below 7, and takes the
            // NA branch.
            if (QIHelper._dutProfile == DutProfile.EPP_BPP && !((int)ModuleHelper.potentialPower < 7))
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    if (ScopeControl.ScopeConnectionStatus)
                    {
                        CoilType coilType = CoilType.TPR_MP1B;
                        // The coil is selected and the service started before the scope is armed.
                        // The packet trigger is set to Configuration before the test case starts.
                        ObjComm.objTester.CoilSelection(coilType);
                        ObjComm.Start_Service(testObj.TestId, null, false, 95);
                        ObjComm.ScopeObj.RunSingle();
                        ObjComm.ScopeObj.Wait();
                        ObjComm.objTester.PicoScopepacketTrigger(false, MsgType.Configuration);
                        ObjComm.StartTestCase_V_1_3(2, coilType, SectionID.Section_6, true, true, null, false, -1, true, 0);

                        // Power-off names TPR_1A, while power-on names the TPR_MP1B coil selected
                        // above.
                        ObjComm.Pol_UserInteractions(TestAction.PowerOff, CoilType.TPR_1A, true, true);
                        ObjComm.Pol_UserInteractions(TestAction.PowerOn, coilType, true, false);
                        // Waits on the single Configuration entry from AddStatusMsgs and passes
                        // the five-minute timing parameter.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                        qIvalidationhelpers.Add((new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType)));
                        // The user confirms the scope has acquired the signal before SaveSignal
                        // runs.
                        FWAppObj.FWHost.ShowMessage("Verify scope acquired signal or not, if not yet acquired, remove and place the coil again.\n once captured click OK", null, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);

                        // When saving fails, the user copies the file manually. The expected path
                        // is then DirSignalPath, then TestId, then ".wfm".
                        if (!ObjComm.ScopeObj.SaveSignal("1", testCase.TestId, out outloaction))
                        {
                            FWAppObj.FWHost.ShowMessage("Unable to Copy scope waveform automatically,\n please copy scope waveform file manually from scope Location \"C:\\brivatra\\grlqiC3\" to PC location \"" + FWAppObj.FWHost.AppDataFolder + "SignalFiles\" once copied click Ok", null, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                            outloaction = ModuleHelper.DirSignalPath + testCase.TestId + ".wfm";
                        }
                        ObjComm.ScopeObj.Wait();
                        // The trigger reset to NONE and Stop_Service happen only on this
                        // connected-scope path. No try block surrounds them, so an exception
                        // earlier in them skips both calls.
                        ObjComm.objTester.PicoScopepacketTrigger(false, MsgType.NONE);
                        ObjComm.Stop_Service(testObj.TestId);

                    }
                    else
                    {
                        // No capture happens and the path keeps its previous value.
                        FWAppObj.FWHost.ShowMessage("Unable to Connect Tek Scope, Please verify Setup and make sure to install tekvisa software in testing PC and in Scope turn ON TekVisa LAN Server control then Try again.", null, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                    }
                }
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is applicable to EPP with PTx having potential load power <15W or EPP5 BSUT's.");
            }
            return blRes;
        }

        /// <summary>
        /// Not run when the result is already NA. All three sub-tests are added whether or not
        /// the waveform file exists.
        /// </summary>
        public bool ValidateTest()
        {
            bool blRes = false;
            try
            {
                if (!(testObj.TestResultObject.TestResult == TestResult.NA))
                {
                    QITestResult qITestResult_TOT = new QITestResult("TD_7_2_4 : Difference of the average cycle lengths", 1);
                    QITestResult qITestResult_fOP = new QITestResult("TD_7_2_4 : standard deviation of f_op", 2);
                    QITestResult qITestResult_Fmod = new QITestResult("TD_7_2_4 : standard deviation of f_mod", 3);
                    #region Scope code
                    // An empty or missing path sends all three sub-tests to Review.
                    if (File.Exists(outloaction))
                    {
                        QISignalLane LaneObj = new QISignalLane();
                        LaneObj.ReadSignal(outloaction, 45);
                        // Crossings use the signal's own high and low values over the whole
                        // buffer, and must be computed before GetFrequencyModulationDepth reads
                        // them.
                        LaneObj.UpdateEdgeCrossings(LaneObj.m_Signal.HighValue, LaneObj.m_Signal.LowValue, 0, LaneObj.m_Signal.DataChunkBuffer.Length);
                        double dCycleDiffTime, dfop, dfmod;
                        LaneObj.GetFrequencyModulationDepth(125, out dCycleDiffTime, out dfop, out dfmod);
                        // Inclusive limits: a difference of 249 or 282 passes, and 248.9 fails.
                        // For each standard deviation, 20 passes and 20.01 fails.
                        if (dCycleDiffTime >= 249 && dCycleDiffTime <= 282)
                            qITestResult_TOT.UpdateTestResult(TestResult.PASS);
                        else
                            qITestResult_TOT.UpdateTestResult(TestResult.FAIL);
                        // The "#0.0#" format prints 265 as 265.0 and 3.456 as 3.46.
                        qITestResult_TOT.UpdateTestDesc("Difference of the average cycle lengths is :" + dCycleDiffTime.ToString("#0.0#") + "ns, Limit: [249 ns ≤ 𝑇1 − 𝑇2 ≤ 282 ns]");
                        if (dfop <= 20)
                            qITestResult_fOP.UpdateTestResult(TestResult.PASS);
                        else
                            qITestResult_fOP.UpdateTestResult(TestResult.FAIL);
                        qITestResult_fOP.UpdateTestDesc("standard deviation of f_op is :" + dfop.ToString("#0.0#") + "ns Limit :[<=20ns]");
                        if (dfmod <= 20)
                            qITestResult_Fmod.UpdateTestResult(TestResult.PASS);
                        else
                            qITestResult_Fmod.UpdateTestResult(TestResult.FAIL);
                        qITestResult_Fmod.UpdateTestDesc("standard deviation of f_mod is :" + dfmod.ToString("#0.0#") + "ns Limit :[<=20ns]");
                    }
                    else
                    {
                        // Always true here, because the enclosing check excludes NA. The Review
                        // text is set only on f_mod.
                        if (!(testCase.TestResultObject.TestResult == TestResult.NA))
                        {
                            qITestResult_TOT.UpdateTestResult(TestResult.Review);
                            qITestResult_fOP.UpdateTestResult(TestResult.Review);
                            qITestResult_Fmod.UpdateTestResult(TestResult.Review);
                            qITestResult_Fmod.UpdateTestDesc("Unable to find Scope captures, please verify setup and check once.");
                        }
                    }
                    #endregion
                    // Added with indices 1, 2, 3 on both branches. If an exception is thrown
                    // first, none are added and the catch only logs.
                    testObj.TestResultObject.AddTest(qITestResult_TOT);
                    testObj.TestResultObject.AddTest(qITestResult_fOP);
                    testObj.TestResultObject.AddTest(qITestResult_Fmod);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testObj.TestId + " -> ValidateTest()" + ex);
            }
            return blRes;
        }
        #endregion


        /// <summary>
        /// Builds the status list waitforvalidMsgs watches: one Configuration entry with text for
        /// sent and not yet sent. The count 1 matches that single entry.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> ss = new List<StatusMessageElement>();
            StatusMessageElement stm1 = new StatusMessageElement(MsgType.Configuration, false, 1, MsgDecodedEnum.UnWanted_Value);
            stm1.strReceivedExpData = "Tester Sent Configuration Message";
            stm1.strNotreceivedExpData = "Tester yet to Send Configuration Message, please adjust the coil !";
            ss.Add(stm1);
            StatusMessage QRcdmsgs = new StatusMessage(ss, 1);
            return QRcdmsgs;
        }
    }
}
