/*
 * Checks that an extended power profile device keeps the rectified voltage near 7.5 V after two
 * minutes in power transfer. ExecuteTestcase marks other profiles as passed and not applicable, or
 * captures messages for the two-minute delay plus 20 and stores them in qIvalidationhelpers.
 * ValidateTest turns a skipped run into INCOMPLETE, and an empty capture into NOT_TESTED unless
 * the case already passed. Otherwise it calls ValidateSubtest4 with the first capture, which finds
 * a power transfer phase longer than 119.5 s, samples voltage after its packets, and records a
 * measurement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using System.Windows.Forms;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// TD_5_4_1_Test_23d_EPP
    /// </summary>
    public class TD_5_4_1_Test_23d_EPP : iTestCase
    {
        QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Id of the test which you are using. 
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        public TD_5_4_1_Test_23d_EPP()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();

        }
        public bool ExecuteTestcase()
        {
            bool indexdfg = false;
            // The profile check comes before the selection check, so an unselected EPP case still
            // starts and stops the service but stores no capture.
            if (QIHelper._dutProfile == DutProfile.EXTENDED_POWER_PROFILE)
            {
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.Start_Service(testObj.TestId);
                CoilType coil = CoilType.ReferenceCoilMP_B16;
                if (testCase.TestResultObject.m_IsSelected)
                {
                    string strmsg = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase," + Environment.NewLine;
                    ObjComm.objTester.UpdatepowerProfile(false,false);
                    ObjComm.objTester.StartTestCase(11, 4, CoilType.ReferenceCoilMP_B16, true, false, true);
                    ObjComm.Pol_UserInteractions(TestAction.Power_Transfer, CoilType.REF_COIL);
                    ObjComm.WaitFor(500);
                    // In manual mode the operator confirms power transfer in a message box;
                    // otherwise the tester issues the perpetual transmit action itself.
                    if (ModuleHelper.IsManualMode)
                    { FWAppObj.FWHost.ShowMessage(strmsg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false); }
                    else
                        ObjComm.Pol_UserInteractions(TestAction.PTX_Perpetual_TX, CoilType.ReferenceCoilMP_B16);
                    // Waits for up to the two-minute delay plus 20, using AddStatusMsgs_D for the
                    // operator status text.
                    ObjComm.waitforvalidMsgs(10, (ObjComm.QITimingParameters._2_MinutesDelay + 20), ObjComm.iFWmsupdateCount, AddStatusMsgs_D());
                    // A skip sets SKIPPED, but the capture is still stored below, so ValidateTest
                    // sees a non-empty list and turns SKIPPED into INCOMPLETE.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                    }
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.ReferenceCoilMP_B16));
                }
                ObjComm.Stop_Service(testObj.TestId);
            }
            else
            {
                // Non-EPP devices get PASS with a not-applicable text; ValidateTest then finds no
                // capture and keeps this PASS.
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
                
            }
            
            return indexdfg;

        }
        public bool ValidateTest()
        {
            bool indexgcfgh = false;
            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult testres = testCase.TestResultObject;
                    if (testres.TestResult == TestResult.SKIPPED)
                        testres.TestResult = TestResult.INCOMPLETE;
                    else
                        ValidateSubtest4(testres, qIvalidationhelpers[0]);
                }
                else
                {
                    // Only a non-PASS result is overwritten, which leaves the not-applicable PASS
                    // from ExecuteTestcase in place.
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.NOT_TESTED);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                    }
                }
            }
            catch (Exception)
            {
                
            }
            // Exceptions from validation are discarded here without logging, and false is
            // returned.
            return indexgcfgh;
        }

        public bool ValidateSubtest4(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool indexreturn = false;
            QITestResult TestResult1 = new QITestResult("TD 5_4_1_#23(d)_EPP : Establish_Communication_with_BSUT_and_Regulate_Vr(7.5V) ", 1);
            QITestResult TestResult2 = new QITestResult("TD 5_4_1_#23(d)_EPP : Measure rectified voltage Vr(7.5v) after 2 minutes of placing the coil ", 2);
            // Without any power transfer phase, TestResult1 is added as constructed.
            QIPhaseControl ptcvalidator = m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.PTC, 0, 10, MsgType.RecTransInfo);
            if (ptcvalidator != null)
            {
                QIPhaseControl ReqPhase = null;
                // Among power transfer phases, the last one whose first and last messages are more
                // than 119.5 s apart is kept, since each match overwrites ReqPhase; a phase
                // spanning 119.0 s is ignored.
                var ptclist = QiPktData.QIPhaseControl.FindAll(x => x.PhaseType == Phase_Type.PTC);
                foreach (var item in ptclist)
                {
                    if (item.qIMsgs.Last().dStartTime - item.qIMsgs.First().dStartTime > 119.5)
                        ReqPhase = item;
                }
                if (ReqPhase != null)
                {
                    double actualvalue = 0;
                    List<QIMsg> measureparam = ReqPhase.qIMsgs;
                    QIMsg measurepackets = null;
                    // Walks the chosen phase in order, sampling only after messages more than
                    // 119.5 s past its first message; the first sample within 7.35 to 7.65 stops
                    // the walk.
                    for (int i = 0; i < measureparam.Count; i++)
                    {
                        if (measureparam[i].dStartTime - measureparam.First().dStartTime > 119.5)
                        {
                            // actualvalue keeps the last sample taken, so a failure reports the
                            // most recent out-of-range reading, e.g. 7.70 after a run of high
                            // readings.
                            actualvalue = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, measureparam[i].dStopTime + 0.1, 0.02);
                            if (actualvalue >= 7.35 && actualvalue <= 7.65)
                            {
                                measurepackets = measureparam[i]; break;
                            }
                        }
                    }
                    if (measureparam?.Count > 0)
                    {
                        if (measurepackets == null)
                        {
                            // A reading of exactly zero counts as no measurement and gives
                            // NOT_TESTED instead of FAIL.
                            if (actualvalue != 0)
                            {
                                TestResult2.UpdateTestResult(TestResult.FAIL);
                                TestResult2.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to 7.5V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(actualvalue) + " Limits [7.35V ~7.65V]");
                            }
                            else
                            {
                                TestResult2.UpdateTestResult(TestResult.NOT_TESTED);
                                TestResult2.UpdateTestDesc("Tester unable to measure rectified voltage after 2 minutes");
                            }
                        }
                        else
                        {
                            TestResult2.UpdateTestResult(TestResult.PASS);
                            TestResult2.UpdateTestDesc("TPR regulated Rectified voltage Vr to 7.5V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(actualvalue) + " Limits [7.35V ~ 7.65V] , Measured at : " + ModuleHelper.FormatTime(measurepackets.dStopTime + 0.01));
                            // Links the pass to the matching packet's index and to a time 0.01
                            // after its stop time.
                            ModuleHelper.Map_TestResult_Index_Timing(TestResult2, measurepackets.GlobalPktIndex, measurepackets.dStopTime + 0.01, measurepackets.dStopTime + 0.01);
                        }
                        // The measurement is recorded even without a passing packet; then the
                        // null-propagated time converts to an empty string.
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", (measurepackets?.dStopTime + 0.01).ToString(), actualvalue.ToString(), Measurement_Unit.V, ""));
                    }
                    else
                    {
                        TestResult2.UpdateTestDesc("BSUT could not regulate voltage and control error value were not in limits");
                        TestResult2.UpdateTestResult(TestResult.FAIL);
                    }
                    // Only TestResult2 is added on this path; TestResult1 is added only when the
                    // two-minute phase or any power transfer phase is missing.
                    testobj.AddTest(TestResult2);
                }
                else
                {
                    TestResult1.UpdateTestDesc("BSUT failed to stay in Power Transfer Phase for atleast 2mins, verify the setup and rerun.");
                    TestResult1.UpdateTestResult(TestResult.NOT_TESTED);
                    testobj.AddTest(TestResult1);
                }

            }
            else
            {
                testobj.AddTest(TestResult1);
            }
            return indexreturn;
        }



        /// <summary>
        /// Builds a status message with one element watching control error packets, with texts for
        /// received and not yet received; ExecuteTestcase passes it to its wait.
        /// </summary>
        public StatusMessage AddStatusMsgs_D()
        {
            List<StatusMessageElement> status = new List<StatusMessageElement>();
            StatusMessageElement StatusMessage = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.FODFWAssertedMsg);
            StatusMessage.strReceivedExpData = "Tester established Communication with BSUT, Monitor Power Signal For 120S.";
            StatusMessage.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            status.Add(StatusMessage);// adding status to the list
            return new StatusMessage(status, 1);
        }
    }
}
