/*
 * Captures a scope waveform during a tester run and grades frequency modulation from that file.
 * ExecuteTestcase selects the coil and starts the service. It then arms a single scope
 * acquisition, sets the packet trigger to Configuration, power-cycles and waits on the status list
 * from AddStatusMsgs. After the user confirms the capture, it saves the waveform and keeps the
 * file path in outloaction. ValidateTest reads the file at that path, finds edge crossings, and
 * derives a cycle-length difference and two standard deviations, each graded against a fixed
 * limit. outloaction is the state the two methods share, so ExecuteTestcase must run first.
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
    public class TD_7_2_3_MP_TX_COM_MOD_TC2_Frequency_Modulation : iTestCase
    {
        #region Local Variables
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Set by SaveSignal, or built from DirSignalPath after a manual copy. It stays empty when
        /// the case is unselected or no scope is connected, so File.Exists fails in ValidateTest
        /// and all three sub-tests become Review.
        /// </summary>
        private String outloaction = "";
        #endregion

        #region Public Variables
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #endregion

        public TD_7_2_3_MP_TX_COM_MOD_TC2_Frequency_Modulation()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region Interface Implementation
        public bool ExecuteTestcase()
        {
            bool blRes = false;
            // Applies to EPP_BPP and EPP_Legacy_Coils with no power check; other profiles are
            // marked NA. With no scope connected the user is told, and ValidateTest later finds
            // no file and marks Review.
            if (QIHelper._dutProfile == DutProfile.EPP_BPP || QIHelper._dutProfile == DutProfile.EPP_Legacy_Coils)
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    if (ScopeControl.ScopeConnectionStatus)
                    {
                        CoilType coilType = CoilType.TPR_6;

                        // The scope is armed and the trigger set before the test case starts and
                        // the power cycle runs, so the acquisition is already waiting when the
                        // exchange restarts.
                        ObjComm.objTester.CoilSelection(coilType);
                        ObjComm.Start_Service(testObj.TestId, null, false, 95);
                        ObjComm.ScopeObj.RunSingle();
                        ObjComm.ScopeObj.Wait();
                        ObjComm.objTester.PicoScopepacketTrigger(false, MsgType.Configuration);
                        ObjComm.StartTestCase_V_1_3(2, coilType, SectionID.Section_6, true, true, null, false, -1, true, 0);

                        // Power-off names TPR_1A, while power-on names the selected TPR_6 coil.
                        ObjComm.Pol_UserInteractions(TestAction.PowerOff, CoilType.TPR_1A, true, true);
                        ObjComm.Pol_UserInteractions(TestAction.PowerOn, coilType, true, false);
                        // Waits on the single Configuration entry from AddStatusMsgs and passes
                        // the five-minute timing parameter.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                        qIvalidationhelpers.Add((new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType)));
                        // The user confirms the scope capture before SaveSignal runs, and may
                        // re-place the coil until it is captured.
                        FWAppObj.FWHost.ShowMessage("Verify scope acquired signal or not, if not yet acquired, remove and place the coil again.\n once captured click OK", null, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);

                        // When the automatic save fails, the user copies the file by hand. The
                        // path is then formed as DirSignalPath, then TestId, then ".wfm", and
                        // ValidateTest only checks that this file exists.
                        if (!ObjComm.ScopeObj.SaveSignal("1", testCase.TestId, out outloaction))
                        {
                            FWAppObj.FWHost.ShowMessage("Unable to Copy scope waveform automatically,\n please copy scope waveform file manually from scope Location \"C:\\brivatra\\grlqiC3\" to PC location \"" + FWAppObj.FWHost.AppDataFolder + "SignalFiles\" once copied click Ok", null, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                            outloaction = ModuleHelper.DirSignalPath + testCase.TestId + ".wfm";
                        }
                        ObjComm.ScopeObj.Wait();
                        // The trigger is reset to NONE and the service stopped only on this
                        // scope-connected path. No try block surrounds these steps, so an
                        // exception earlier in them skips both calls.
                        ObjComm.objTester.PicoScopepacketTrigger(false, MsgType.NONE);
                        ObjComm.Stop_Service(testObj.TestId);

                    }
                    else
                    {
                        // Nothing is captured here and outloaction stays as it was.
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
        /// Skipped when the result is already NA, which is how the not-applicable case is kept.
        /// All three sub-tests are always added, including when the file is missing.
        /// </summary>
        public bool ValidateTest()
        {
            bool blRes = false;
            try
            {
                if (!(testObj.TestResultObject.TestResult == TestResult.NA))
                {
                    QITestResult qITestResult_TOT = new QITestResult("TD_7_2_3 : Difference of the average cycle lengths", 1);
                    QITestResult qITestResult_fOP = new QITestResult("TD_7_2_3 : standard deviation of f_op", 2);
                    QITestResult qITestResult_Fmod = new QITestResult("TD_7_2_3 : standard deviation of f_mod", 3);
                    #region Scope code
                    // File.Exists is false for the empty default path, so a case that never
                    // captured ends up in the else branch.
                    if (File.Exists(outloaction))
                    {
                        QISignalLane LaneObj = new QISignalLane();
                        LaneObj.ReadSignal(outloaction, 45);
                        // Edge crossings are computed between the signal's own high and low values
                        // over the whole buffer, from 0 to its length, and the modulation figures
                        // are then derived from those crossings.
                        LaneObj.UpdateEdgeCrossings(LaneObj.m_Signal.HighValue, LaneObj.m_Signal.LowValue, 0, LaneObj.m_Signal.DataChunkBuffer.Length);
                        double dCycleDiffTime, dfop, dfmod;
                        LaneObj.GetFrequencyModulationDepth(125, out dCycleDiffTime, out dfop, out dfmod);
                        // Inclusive limits: 249 and 282 pass, 283 fails. Both standard deviations
                        // pass at 20 or below, so 20.0 passes and 20.01 fails.
                        if (dCycleDiffTime >= 249 && dCycleDiffTime <= 282)
                            qITestResult_TOT.UpdateTestResult(TestResult.PASS);
                        else
                            qITestResult_TOT.UpdateTestResult(TestResult.FAIL);
                        // The "#0.0#" format shows one or two decimals, so 265 prints as 265.0 and
                        // 3.456 as 3.46.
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
                        // This always holds here, because the outer check already excludes NA.
                        // Only the f_mod sub-test gets the description.
                        if (!(testCase.TestResultObject.TestResult == TestResult.NA))
                        {
                            qITestResult_TOT.UpdateTestResult(TestResult.Review);
                            qITestResult_fOP.UpdateTestResult(TestResult.Review);
                            qITestResult_Fmod.UpdateTestResult(TestResult.Review);
                            qITestResult_Fmod.UpdateTestDesc("Unable to find Scope captures, please verify setup and check once.");
                        }
                    }
                    #endregion
                    // All three are added in index order on both branches. An exception before
                    // this point means none are added, and the catch only logs.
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
        /// sent and not yet sent. The 1 passed to StatusMessage equals the number of entries.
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
