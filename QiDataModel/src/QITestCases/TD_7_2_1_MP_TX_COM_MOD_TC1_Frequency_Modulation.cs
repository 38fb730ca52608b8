/*
 * Captures a scope waveform of the tester's frequency-modulated communication on coil MPT2_CoilA5
 * and grades it against three limits. ExecuteTestcase runs only for EPP or BPP profiles when the
 * test is selected and the scope is connected. It arms a single scope acquisition, sets the packet
 * trigger, drives coil placement and field-on, waits for the configuration message, then saves the
 * waveform and keeps its path. ValidateTest reads that file, computes the cycle-length difference
 * and two standard deviations, and adds three sub-results. The saved path is the only state
 * carried from execution to validation, so both must run on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;




namespace QiDataModel.QITestCases
{
    public class TD_7_2_1_MP_TX_COM_MOD_TC1_Frequency_Modulation : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Path of the saved waveform. It stays empty until ExecuteTestcase saves or assigns a
        /// path, and File.Exists returns false for an empty string, so validation then reports
        /// UNKNOWN.
        /// </summary>
        string outloaction = "";

        #region Properties Section


        //variables to get the test case ID and value using getter and setter function
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion
        /// <summary>
        /// Constructor: does the required intializations for the private variables
        /// </summary>
        public TD_7_2_1_MP_TX_COM_MOD_TC1_Frequency_Modulation()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
            
        }

        /// <summary>
        /// Public method to excute the test case: captures the scope waveform and saves it for validation
        /// </summary>

        public Boolean ExecuteTestcase()
        {
            Boolean bResult = false; 
            // Any other profile is marked NA here, and ValidateTest checks for NA to skip adding
            // sub-results entirely.
            if ( QIHelper._dutProfile == DutProfile.EPP|| QIHelper._dutProfile == DutProfile.BPP)
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // Without a scope connection only a message is shown: no service is started
                    // and the path stays empty, which leads to UNKNOWN sub-results.
                    if (ScopeControl.ScopeConnectionStatus)
                    {
                        CoilType testcoil = CoilType.MPT2_CoilA5;
                        
                        // The coil is selected before the service starts, and the same coil is
                        // used for the field-on below.
                        m_ObjComm.objTester.CoilSelection(testcoil, true);
                        m_ObjComm.Start_Service(testObj.TestId, null, false, (int)ComplianceSubtestEnum.TC1_FrequencyModulation);
                        // The scope is put into single acquisition and waited on before the packet
                        // trigger is set for Configuration messages with EchoPwrControl.
                        m_ObjComm.ScopeObj.RunSingle();
                        m_ObjComm.ScopeObj.Wait();
                        m_ObjComm.objTester.PicoScopepacketTrigger(false, MsgType.Configuration, false, GeneralRequest.EchoPwrControl, SpecificRequest._Null, 0x00);
                        m_ObjComm.StartTestCase_V_1_3(1, testcoil, SectionID.PWR_Control, true, true, null, false, -1, true, 0, false);
                        m_ObjComm.Pol_UserInteractions(TestAction.CoilPlacement, CoilType.NONE, true, true);
                        m_ObjComm.Pol_UserInteractions(TestAction.FieldON, testcoil, true, false);
                        // Waits for the configuration message described by AddStatusMsgs, using
                        // the five-minute timing parameter.
                        m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._5_MinutesDelay, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, testcoil));
                        // Blocks until the user confirms the scope captured the signal; they may
                        // re-place the coil first.
                        FWAppObj.FWHost.ShowMessage("Verify scope acquired signal or not, if not yet acquired, remove and place the coil again.\n once captured click OK", null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, (List<string>)null, false);
                        // SaveSignal returns the path through outloaction. On failure the user
                        // copies the file by hand, and the path becomes DirSignalPath + TestId +
                        // ".wfm"; for TestId "T1" that is DirSignalPath + "T1.wfm", which
                        // validation then checks with File.Exists.
                        if (!m_ObjComm.ScopeObj.SaveSignal("1", testCase.TestId, out outloaction))
                        {
                            FWAppObj.FWHost.ShowMessage("Unable to Copy scope waveform automatically,\n please copy scope waveform file manually from scope Location \"C:\\brivatra\\grlqiC3\" to PC location \"" + FWAppObj.FWHost.AppDataFolder + "SignalFiles\" once copied click Ok", null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, (List<string>)null, false);
                            outloaction = ModuleHelper.DirSignalPath + testCase.TestId + ".wfm";
                        }
                        m_ObjComm.ScopeObj.Wait();
                        // After the capture, the packet trigger is switched to MSG_CFG_RSP before
                        // the service is stopped.
                        m_ObjComm.objTester.PicoScopepacketTrigger(false, MsgType.MSG_CFG_RSP, false, GeneralRequest.EchoPwrControl, SpecificRequest._Null, 0x00);
                        m_ObjComm.Stop_Service(testObj.TestId, null, false);
                    }
                    else
                    {
                        FWAppObj.FWHost.ShowMessage("Unable to Connect Tek Scope, Please verify Setup and make sure to install tekvisa software in testing PC and in Scope turn ON TekVisa LAN Server control then Try again.", null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, (List<string>)null, false);
                    }
                }
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is applicable to EPP with PTx having potential load power <15W or EPP5 BSUT's.");
            }
            
            // Returns the initial false; results are only written to the test result object.
            return bResult;
        }

        /// <summary>
        /// Validation of the Test 
        /// </summary>

        public Boolean ValidateTest()
        {
            Boolean bResult = false;
            try
            {
                // NA tests get no sub-results; otherwise all three are added at the end of this
                // block, whether or not the file was found.
                if (testObj.TestResultObject.TestResult != TestResult.NA)
                {
                    QITestResult qITest = new QITestResult("TD_7_2_1 : Difference of the average cycle lengths", 1);
                    QITestResult qITest1 = new QITestResult("TD_7_2_1 : standard deviation of f_op", 2);
                    QITestResult qITest2 = new QITestResult("TD_7_2_1 : standard deviation of f_mod", 3);

                    if (System.IO.File.Exists(outloaction))
                    {
                        QISignalLane SignalLane = new QISignalLane();
                        SignalLane.ReadSignal(outloaction);
                        // Edge crossings are computed over the whole sample buffer between the
                        // signal's high and low values, as input to the modulation measurement.
                        SignalLane.UpdateEdgeCrossings(SignalLane.m_Signal.HighValue, SignalLane.m_Signal.LowValue, 0, SignalLane.m_Signal.DataChunkBuffer.Length);
                        double timing = 0;
                        double standarddeviationF_op = 0;
                        double standarddeviationF_mod = 0;
                        SignalLane.GetFrequencyModulationDepth(-15, out timing, out standarddeviationF_op, out standarddeviationF_mod);
                        // The sign is flipped before the range check. Example: a returned 45.0
                        // becomes -45.0, inside [-63.25, -30.25], so PASS; 25.0 becomes -25.0, so
                        // FAIL.
                        timing = -timing;
                        if(timing>= -63.25 && timing <= -30.25)
                            qITest.UpdateTestResult(TestResult.PASS);
                        else
                            qITest.UpdateTestResult(TestResult.FAIL);
                        qITest.UpdateTestDesc("Difference of the average cycle lengths is :" + timing.ToString("#0.0#") + "ns, Limit: [-63.25 ns ≤ 𝑇1 − 𝑇2 ≤ -30.25 ns]");

                        // The limit is inclusive: 8.0 passes and 8.01 fails; the f_mod check below
                        // uses the same rule.
                        if (standarddeviationF_op <= 8)
                            qITest1.UpdateTestResult(TestResult.PASS);
                        else
                            qITest1.UpdateTestResult(TestResult.FAIL);
                        qITest1.UpdateTestDesc("standard deviation of f_op is :" + standarddeviationF_op.ToString("#0.0#") + "ns Limit :[<=8ns]");

                        if (standarddeviationF_mod <= 8)
                            qITest2.UpdateTestResult(TestResult.PASS);
                        else
                            qITest2.UpdateTestResult(TestResult.FAIL);
                        qITest2.UpdateTestDesc("standard deviation of f_mod is :" + standarddeviationF_mod.ToString("#0.0#") + "ns Limit :[<=8ns]");
                    }
                    else
                    {
                        if(testCase.TestResultObject.TestResult != TestResult.NA)
                        {
                            // All three are UNKNOWN, but only the f_mod sub-result gets the
                            // missing-capture description.
                            qITest.UpdateTestResult(TestResult.UNKNOWN);
                            qITest1.UpdateTestResult(TestResult.UNKNOWN);
                            qITest2.UpdateTestResult(TestResult.UNKNOWN);
                            qITest2.UpdateTestDesc("Unable to find Scope captures, please verify setup and check once.");
                        }
                    }

                    testObj.TestResultObject.AddTest(qITest);
                    testObj.TestResultObject.AddTest(qITest1);
                    testObj.TestResultObject.AddTest(qITest2);
                }

                
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. Because the AddTest calls come last, a
                // failure while reading or measuring the signal adds none of the three
                // sub-results.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return bResult;
            
        }


        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _StatusMsg = new List<StatusMessageElement>();
            // A single expected element: a Configuration message with all values validated, plus
            // the prompts shown while it is received or still missing.
            StatusMessageElement _StatusMessageElement = new StatusMessageElement(MsgType.Configuration, false, 1, MsgDecodedEnum.AllValuesValidated);
            _StatusMessageElement.strReceivedExpData = "Tester Sent Configuration Message";
            _StatusMessageElement.strNotreceivedExpData = "Tester yet to Send Configuration Message, please adjust the coil !";
            _StatusMsg.Add(_StatusMessageElement);

            return new StatusMessage(_StatusMsg, 1);
        }
    }
}
