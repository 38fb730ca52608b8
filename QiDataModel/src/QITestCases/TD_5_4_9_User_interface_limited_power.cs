/*
 * Runs and grades a limited-power user-interface check for a base-profile transmitter under test.
 * ExecuteTestcase drives the tester through detach, a USB 2.5 W supply and placement of the
 * receiver. It then waits for the messages listed by AddStatusMsgs and stores the capture, tagged
 * Test_31, in qIvalidationhelpers. ValidateTest must run afterwards: it finds the matching result
 * entry and hands it to ValidateSubtest1. ValidateSubtest1 grades six subtests from the first
 * stored capture: the power supply, regulation, the 16, 8 and 3.5 ohm load steps, and the absence
 * of small control-error values once the 3.5 ohm load is applied.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_9_User_interface_limited_power : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds one capture per run of ExecuteTestcase; the validation methods read only index 0,
        /// so a second run adds an entry that is never graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #region Properties.
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        #endregion

        /// <summary>
        /// Takes the comm object from QI_TesterCommCfg.GetTesterCommCfgObject and starts with an
        /// empty capture list.
        /// </summary>
        public TD_5_4_9_User_interface_limited_power()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Only the first TestList entry decides whether anything runs, and only a BaseProfile DUT
        /// is exercised; any other profile is marked NA without starting the service. Returns false
        /// on every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool RetVal = false;
            // An empty TestList skips everything, including the NA marking.
            if (testCase.TestResultObject.TestList.Count > 0)
            {
                if (testCase.TestResultObject.TestList[0].m_IsSelected)
                {
                    if (QIHelper._dutProfile == DutProfile.BaseProfile)
                    {
                        // Start_Service and Stop_Service bracket the whole sequence for this
                        // TestId. The three interactions run in order, detach then USB supply then
                        // placement, all on the TPR_1A coil.
                        ObjComm.Start_Service(testCase.TestId);
                        ObjComm.StartTestCase(39, 1);
                        ObjComm.Pol_UserInteractions(TestAction.DetachObject, CoilType.TPR_1A);
                        ObjComm.Pol_UserInteractions(TestAction.WIRELESS_CHARGER_USB, CoilType.TPR_1A);
                        ObjComm.Pol_UserInteractions(TestAction.PlacefullfaradCapcitor, CoilType.TPR_1A);
                        // Blocks until the status messages built by AddStatusMsgs are seen or the
                        // five-minute delay from QITimingParameters runs out.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, 0, AddStatusMsgs());
                        // The skip flag is checked only after the wait. Even a skipped run still
                        // stores its capture below, so ValidateTest still finds a non-empty list.
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", 1);
                        }
                        // The Test_31 tag matches the subtest enum that ValidateTest uses to find
                        // the result entry to grade.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_31));
                        ObjComm.Stop_Service(testCase.TestId);
                    }
                    else
                    {
                        testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.NA);
                        testCase.TestResultObject.TestList[0].UpdateTestDesc("Test Case is not applicable to Extended Power Profile BSUT.", -1);
                    }
                }
            }
            return RetVal;
        }

        /// <summary>
        /// Does nothing if ExecuteTestcase stored no capture. Returns false on every path.
        /// </summary>
        public bool ValidateTest()
        {
            bool RetVal = false;

            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // List.Find returns null when no entry carries Test_31; reading TestResult
                    // then throws, and the catch below only logs it.
                    QITestResult testResult = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_31);
                    // A run marked SKIPPED during execution is reported as INCOMPLETE and is not
                    // graded further.
                    if (testResult.TestResult == TestResult.SKIPPED)
                        testResult.TestResult = TestResult.INCOMPLETE;
                    else
                        ValidateSubtest1(testResult);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "5.4.9: ValidateTest()" + ex);
            }
            return RetVal;
        }

        /// <summary>
        /// Builds six subtest results and adds them to testobj in order. It stops early when the
        /// power transfer phase is missing (subtest1 only) or when regulation at 4.2 V fails
        /// (subtest1 only, switched to FAIL). Returns false on every path.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj)
        {
            bool RetVal = false;

            try
            {
                #region subtests.
                QITestResult subtest1 = new QITestResult("5.4.9.4(1):Configure_BSUT_to_draw_2.5W_Power ", 1);
                QITestResult subtest2 = new QITestResult("5.4.9.4(2): Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V)", 2);
                QITestResult subtest3 = new QITestResult("5.4.9.4(3): Set_TPR_to_16ohms_Load", 3);
                QITestResult subtest4 = new QITestResult("5.4.9.4(4): Set_TPR_to 8ohms_Load", 4);
                QITestResult subtest5 = new QITestResult("5.4.9.4(4): Set_TPR_to_3.5ohms_Load", 5);
                QITestResult subtest6 = new QITestResult("5.4.9.4(5): Limited power indication for atleast 3 minutes", 6);
                #endregion

                // Every later check depends on a power transfer phase existing in the first
                // capture; without one, only subtest1 is reported, as INCOMPLETE.
                QIPhaseControl phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 10);
                if (phase != null)
                {
                    // Subtest1 passes only if the firmware logged a WIRELESS_CHARGER_USB
                    // assertion, the step ExecuteTestcase requested.
                    if (ObjComm.objhelper.GetFWAssertionMsg(qIvalidationhelpers[0].FWassersionMsgs, TestAction.WIRELESS_CHARGER_USB) != null)
                    {
                        subtest1.UpdateTestResult(TestResult.PASS);
                        subtest1.UpdateTestDesc("BSUT set to draw power from 2.5W USB power Supply.");
                    }
                    else
                    {
                        subtest1.UpdateTestResult(TestResult.FAIL);
                        subtest1.UpdateTestDesc("BSUT could not set to draw power from 2.5W USB power Supply.verify setup and re-run.");
                    }

                    // Subtest1 is added before the regulation check, so the FAIL set further down
                    // updates an entry that is already in testobj.
                    testobj.AddTest(subtest1);

                    // The helper gets subtest2, the captured phases, 4.2 and 2. Subtest2 is added
                    // only when it returns true; otherwise none of subtests 2 to 6 are added.
                    if (ObjComm.objhelper.ValidateBSUT_PTC(subtest2, qIvalidationhelpers[0].QIPhaseControl, 4.2, 2))
                    {
                        testobj.AddTest(subtest2);

                        #region Subtst3--
                        // Looks up the logged change of the electronic load to 16 ohms. The lookup
                        // is repeated in the condition, and ObjectedMsg1 supplies the timestamp.
                        AssersionMsg ObjectedMsg1 = ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 16, EloadMode.ChangedTo, -1);
                        if (ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 16, EloadMode.ChangedTo, -1) != null)
                        {
                            // Current and voltage are averaged around 0.1 s after the load-change
                            // message starts, with 0.05 passed as the window, so the reading
                            // reflects the new load.
                            double Iout = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)LoggingDataType.LoggedIout, ObjectedMsg1.dStartTime + 0.1, 0.05);
                            double Vout = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)LoggingDataType.LoggedVout, ObjectedMsg1.dStartTime + 0.1, 0.05);
                            // The current threshold only decides whether a description with the
                            // measured power and time is written; both branches record PASS. For
                            // example, Iout 0.25 A at Vout 4.0 V is reported as about 1 W.
                            if (Iout > 0.20)
                            {
                                subtest3.UpdateTestResult(TestResult.PASS);
                                subtest3.UpdateTestDesc("TPR_1A Switched its load to 16ohms. Measured power is :" + ModuleHelper.FormatPower(Iout * Vout, Units.Si) + "Measured time:" + ModuleHelper.FormatTime(ObjectedMsg1.dStartTime + 0.1));
                            }
                            else
                            {
                                subtest3.UpdateTestResult(TestResult.PASS);
                            }
                        }
                        else
                        {
                            // With no 16 ohm load message, the step cannot be judged and is
                            // reported INCOMPLETE rather than FAIL.
                            subtest3.UpdateTestResult(TestResult.INCOMPLETE);
                            subtest3.UpdateTestDesc("TPR_1A could not switched its load to 16ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(subtest3);
                        #endregion

                        #region Subtst4--
                        AssersionMsg ObjectedMsg2 = ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 8, EloadMode.ChangedTo, -1);
                        if (ObjectedMsg2 != null)
                        {
                            double Iout = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)LoggingDataType.LoggedIout, ObjectedMsg2.dStartTime + 0.1, 0.05);
                            double Vout = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)LoggingDataType.LoggedVout, ObjectedMsg2.dStartTime + 0.1, 0.05);
                            // Same scheme as the 16 ohm step, with a 0.4 A threshold for the
                            // description; both branches record PASS.
                            if (Iout > 0.4)
                            {
                                subtest4.UpdateTestResult(TestResult.PASS);
                                subtest4.UpdateTestDesc("TPR_1A Switched its load to 8ohms. Measured power is :" + ModuleHelper.FormatPower(Iout * Vout, Units.Si) + "Measured time:" + ModuleHelper.FormatTime(ObjectedMsg2.dStartTime + 0.1));
                            }
                            else
                            {

                                subtest4.UpdateTestResult(TestResult.PASS);
                            }
                        }
                        else
                        {
                            subtest4.UpdateTestResult(TestResult.INCOMPLETE);
                            subtest4.UpdateTestDesc("TPR_1A could not switched its load to 8ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(subtest4);
                        #endregion

                        #region Subtest5.
                        // The 3.5 ohm load message also anchors subtest6. The control-error scan
                        // starts at this message's index, so subtest6 is judged only when the
                        // message exists.
                        AssersionMsg ObjectedMsg3 = ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 3.5, EloadMode.ChangedTo, -1);
                        if (ObjectedMsg3 != null)
                        {
                            double Iout = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)LoggingDataType.LoggedIout, ObjectedMsg3.dStartTime + 0.1, 0.05);
                            double Vout = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)LoggingDataType.LoggedVout, ObjectedMsg3.dStartTime + 0.1, 0.05);
                            // The threshold here is 0.9 A. For example, 0.95 A at 4.1 V is
                            // reported as about 3.9 W, and the result is PASS either way.
                            if (Iout > 0.9)
                            {
                                subtest5.UpdateTestResult(TestResult.PASS);
                                subtest5.UpdateTestDesc("TPR_1A Switched its load to 3.5ohms. Measured power is :" + ModuleHelper.FormatPower(Iout * Vout, Units.Si) + "Measured time:" + ModuleHelper.FormatTime(ObjectedMsg3.dStartTime + 0.1));
                            }
                            else
                            {
                                subtest5.UpdateTestResult(TestResult.PASS);
                            }

                            #region Subtest6--
                            bool IsControlErrorPresent = false;
                            // Scans every captured message from the 3.5 ohm load change to the end
                            // of the capture, not a fixed time window.
                            for (int j = ObjectedMsg3.iMsgInd; j < qIvalidationhelpers[0].allmgs.Count; j++)
                            {
                                // Only decoded QI packets of type ControlError are checked, and
                                // only through their Control_error_value element.
                                if (qIvalidationhelpers[0].allmgs[j].msgCategory == MsgCategory.DecodedQiMsg)
                                {
                                    QIMsg narrowObj = (QIMsg)qIvalidationhelpers[0].allmgs[j];
                                    if (narrowObj.msgType == MsgType.ControlError)
                                    {
                                        QIMsgElement IsLimitedvalue = ObjComm.objhelper.GetQIdecodedElement(narrowObj.iMsgElements, MsgDecodedEnum.Control_error_value);
                                        if (IsLimitedvalue != null)
                                        {
                                            // The element value is cast to a byte and converted as
                                            // a two's complement value, so the comparison below
                                            // works on signed numbers.
                                            int decodedValue = QIHelper.ConvertTwosComplementByteToInteger((byte)IsLimitedvalue.ParamValue);
                                            // The first value of -1, 0 or 1 ends the scan and
                                            // fails subtest6. Larger magnitudes, such as 5 or -3,
                                            // leave it passing.
                                            if (decodedValue == 0 || decodedValue == 1 || decodedValue == -1)
                                            {
                                                IsControlErrorPresent = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            if (IsControlErrorPresent)
                            {
                                subtest6.UpdateTestResult(TestResult.FAIL);
                                subtest6.UpdateTestDesc("BSUT could not enabled limited Power, received Control Error value : 0,1,-1");
                            }
                            else
                                subtest6.UpdateTestResult(TestResult.PASS);
                            #endregion
                        }
                        else
                        {
                            // Without a 3.5 ohm load message, subtest5 is INCOMPLETE and subtest6
                            // is never evaluated, yet subtest6 is still added below with its
                            // initial state.
                            subtest5.UpdateTestResult(TestResult.INCOMPLETE);
                            subtest5.UpdateTestDesc("TPR_1A could not switched its load to 3.5ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(subtest5);
                        testobj.AddTest(subtest6);
                        #endregion   
                    }
                    else
                    {
                        // Only subtest1, already added, is changed here; subtest2 is not added on
                        // this path.
                        subtest1.UpdateTestResult(TestResult.FAIL);
                        subtest1.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 4.2V ");
                    }
                }
                else
                {
                    // Without a power transfer phase, no later subtest is built into testobj.
                    subtest1.UpdateTestResult(TestResult.INCOMPLETE);
                    subtest1.UpdateTestDesc("Tester could not enter into power transfer phase.");
                    testobj.AddTest(subtest1);
                }


            }
            catch (Exception ex)
            {
                // Errors are logged under the same "5.4.9: ValidateTest()" text as the outer
                // method, so log lines do not show which method failed.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "5.4.9: ValidateTest()" + ex);
            }
            return RetVal;
        }

        /// <summary>
        /// Lists four expected events in order: the first ControlError packet, then load changes to
        /// 16, 8 and 3.5 ohms. The last one tells the operator to watch for 180 s.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusElements = new List<StatusMessageElement>();
            StatusMessageElement ObjStatusMessageElement = new StatusMessageElement(MsgType.ControlError, false, 1);
            ObjStatusMessageElement.strReceivedExpData = "Tester established Communication with BSUT.";
            ObjStatusMessageElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusElements.Add(ObjStatusMessageElement);

            // The load steps use MsgType.Undefined_16, and EloadinOhms sets which load value the
            // element waits for.
            StatusMessageElement ObjStatusMessageElementload16 = new StatusMessageElement(MsgType.Undefined_16, true, 2);
            ObjStatusMessageElementload16.EloadinOhms = 16;
            ObjStatusMessageElementload16.strReceivedExpData = "Tester draws Load of 16 ohms.";
            statusElements.Add(ObjStatusMessageElementload16);

            StatusMessageElement ObjStatusMessageElementload8 = new StatusMessageElement(MsgType.Undefined_16, true, 3);
            ObjStatusMessageElementload8.EloadinOhms = 8;
            ObjStatusMessageElementload8.strReceivedExpData = "Tester draws Load of 8 ohms.";
            statusElements.Add(ObjStatusMessageElementload8);

            StatusMessageElement ObjStatusMessageElementload3_5 = new StatusMessageElement(MsgType.Undefined_16, true, 4);
            ObjStatusMessageElementload3_5.EloadinOhms = 3.5;
            ObjStatusMessageElementload3_5.strReceivedExpData = "Tester draws Load of 3.5 ohms, Monitor power Transfer State for 180S.";
            statusElements.Add(ObjStatusMessageElementload3_5);
            // The count of 4 passed to StatusMessage equals the number of elements added above.
            return new StatusMessage(statusElements, 4);
        }
    }
}
