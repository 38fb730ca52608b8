/*
 * Captures a scope waveform of frequency-modulated communication on coil MPT4_CoilB3 and grades it
 * with the same three limits as the TD_7_2_1 case. ExecuteTestcase runs only for the EPP profile
 * when potentialPower, cast to int, is at least 7. The test must also be selected and the scope
 * connected. Execution arms a single acquisition, sets the configuration-packet trigger, drives
 * coil placement and field-on, waits for the configuration message, and saves the waveform path in
 * outloaction. ValidateTest measures that file and adds three sub-results, so it depends on
 * ExecuteTestcase having run on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;


namespace QiDataModel.QITestCases
{
    public class TD_7_2_2_MP_TX_COM_MOD_TC1a_Frequency_Modulation : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Holds the waveform path between execution and validation. An empty value fails
        /// File.Exists, which sends validation to the UNKNOWN branch.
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
        public TD_7_2_2_MP_TX_COM_MOD_TC1a_Frequency_Modulation()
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
            // The power check compares after an int cast. Any profile other than EPP, or a cast
            // value below 7, is marked NA, and validation then adds nothing.
            if (QIHelper._dutProfile == DutProfile.EPP  && (int)ModuleHelper.potentialPower >= 7)
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // With no scope connection the user is only notified; no service runs and no
                    // path is set.
                    if (ScopeControl.ScopeConnectionStatus)
                    {
                        CoilType testcoil = CoilType.MPT4_CoilB3;

                        // Selects the test coil before the service starts; the field-on below uses
                        // the same coil.
                        m_ObjComm.objTester.CoilSelection(testcoil, true);
                        m_ObjComm.Start_Service(testObj.TestId, null, false, (int)ComplianceSubtestEnum.TC1_FrequencyModulation);
                        
                        // Single acquisition is armed and waited on before the trigger is set for
                        // Configuration packets with EchoPwrControl.
                        m_ObjComm.ScopeObj.RunSingle();
                        m_ObjComm.ScopeObj.Wait();
                        m_ObjComm.objTester.PicoScopepacketTrigger(false, MsgType.Configuration, false, GeneralRequest.EchoPwrControl, SpecificRequest._Null, 0x00);
                        m_ObjComm.StartTestCase_V_1_3(1, testcoil, SectionID.PWR_Control, true, true, null, false, -1, true, 0, false);
                        m_ObjComm.Pol_UserInteractions(TestAction.CoilPlacement, CoilType.NONE, true, true);
                        m_ObjComm.Pol_UserInteractions(TestAction.FieldON, testcoil, true, false);
                        // Waits for the Configuration message defined in AddStatusMsgs, using the
                        // five-minute timing parameter.
                        m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._5_MinutesDelay, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, testcoil));
                        // Blocks until the user confirms the capture, giving them the chance to
                        // re-place the coil first.
                        FWAppObj.FWHost.ShowMessage("Verify scope acquired signal or not, if not yet acquired, remove and place the coil again.\n once captured click OK", null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, (List<string>)null, false);
                        // On a failed save, the user copies the file manually and the path is set
                        // to DirSignalPath + TestId + ".wfm". For TestId "T2" this gives
                        // DirSignalPath + "T2.wfm".
                        if (!m_ObjComm.ScopeObj.SaveSignal("1", testCase.TestId, out outloaction))
                        {
                            FWAppObj.FWHost.ShowMessage("Unable to Copy scope waveform automatically,\n please copy scope waveform file manually from scope Location \"C:\\brivatra\\grlqiC3\" to PC location \"" + FWAppObj.FWHost.AppDataFolder + "SignalFiles\" once copied click Ok", null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, (List<string>)null, false);
                            outloaction = ModuleHelper.DirSignalPath + testCase.TestId + ".wfm";
                        }
                        m_ObjComm.ScopeObj.Wait();
                        // The trigger is switched to MSG_CFG_RSP once the capture is done, before
                        // the service stops.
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
            
            // Returns the initial false on every path; the outcome is carried by
            // testObj.TestResultObject.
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
                // Skips NA tests. Otherwise the three sub-results are always appended, with
                // measured values or UNKNOWN.
                if (testObj.TestResultObject.TestResult != TestResult.NA)
                {
                    QITestResult qITest = new QITestResult("TD_7_2_2 : Difference of the average cycle lengths", 1);
                    QITestResult qITest1 = new QITestResult("TD_7_2_2 : standard deviation of f_op", 2);
                    QITestResult qITest2 = new QITestResult("TD_7_2_2 : standard deviation of f_mod", 3);

                    if (System.IO.File.Exists(outloaction))
                    {
                        QISignalLane SignalLane = new QISignalLane();
                        SignalLane.ReadSignal(outloaction);
                        // Edge crossings over the full buffer, between the signal's high and low
                        // values, feed the modulation measurement.
                        SignalLane.UpdateEdgeCrossings(SignalLane.m_Signal.HighValue, SignalLane.m_Signal.LowValue, 0, SignalLane.m_Signal.DataChunkBuffer.Length);
                        double timing = 0;
                        double standarddeviationF_op = 0;
                        double standarddeviationF_mod = 0;
                        SignalLane.GetFrequencyModulationDepth(-15, out timing, out standarddeviationF_op, out standarddeviationF_mod);
                        // Negated before the range check: a returned 50.0 becomes -50.0 and
                        // passes; 70.0 becomes -70.0 and fails the -63.25 bound.
                        timing = -timing;
                        if (timing >= -63.25 && timing <= -30.25)
                            qITest.UpdateTestResult(TestResult.PASS);
                        else
                            qITest.UpdateTestResult(TestResult.FAIL);
                        qITest.UpdateTestDesc("Difference of the average cycle lengths is :" + timing.ToString("#0.0#") + "ns, Limit: [-63.25 ns ≤ 𝑇1 − 𝑇2 ≤ -30.25 ns]");

                        // Inclusive limit: 8.0 passes and anything above fails, as with the f_mod
                        // check.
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
                        if (testCase.TestResultObject.TestResult != TestResult.NA)
                        {
                            // The file is missing, so all three are UNKNOWN; only the f_mod entry
                            // carries the explanatory description.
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
                // Logged and swallowed; an exception before the AddTest calls leaves the test with
                // none of the three sub-results.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return bResult;
            
        }


        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _StatusMsg = new List<StatusMessageElement>();
            // Expects one Configuration message with all values validated; the strings are the
            // prompts shown while it is received or still missing.
            StatusMessageElement _StatusMessageElement = new StatusMessageElement(MsgType.Configuration, false, 1, MsgDecodedEnum.AllValuesValidated);
            _StatusMessageElement.strReceivedExpData = "Tester Sent Configuration Message";
            _StatusMessageElement.strNotreceivedExpData = "Tester yet to Send Configuration Message, please adjust the coil !";
            _StatusMsg.Add(_StatusMessageElement);

            return new StatusMessage(_StatusMsg, 1);
        }
    }
}
