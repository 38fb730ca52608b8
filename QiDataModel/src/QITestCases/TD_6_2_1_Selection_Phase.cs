/*
 * Runs one power-selection check in two stages that share the qIvalidationhelpers list.
 * ExecuteTestcase opens the tester service and, only when the case is selected, starts the
 * standard-coil sequence. It then requests the ready, 2W PPS power change and power transfer
 * interactions in that order, waits for the progress expectations built by AddStatusMsgs, and
 * stores one snapshot of the captured messages. ValidateTest must run afterwards: it reads the
 * first snapshot and appends sub-results for the power change, 4.2V regulation, the 16, 8 and 3.5
 * ohm load switches, and the End Power Transfer packets. Both stages dereference testCase, so it
 * has to be assigned beforehand.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCases
{
    /// <summary>
    ///   TD/6.2.1 - Power Selection 
    ///  This test ensures that BSUT and TPR are in agreement about the power level during the power transfer phase.
    ///  Pass criteria
    /// •	The BSUT shall not be connected with a load achieving a rectified voltage of 8V (>10W) or less
    ///   i.e. Load Powers (16Ω=4V, 8Ω=5.7V, 3.5Ω = 8.5V)
    ///   Note : PTC packets identify 5W capacity uSb2.5w PPS, but at the time of testing identified the same as 2.5W by App.
    /// </summary>

    class TD_6_2_1_Selection_Phase : iTestCase
    {
        /// <summary>
        /// Tester communication object taken from GetTesterCommCfgObject(false) in the constructor;
        /// the code reaches it both through this field and through ObjComm, which return the same
        /// reference.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be set before ExecuteTestcase or either ValidateTest overload runs, since they read
        /// TestId and TestResultObject from it without a null check.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        private TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// Filled by ExecuteTestcase with one entry per selected run; ValidateTest only reads index
        /// 0, so any later entries do not affect the verdict.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        /// <summary>
        /// Creates an empty capture list so that ValidateTest sees Count == 0, and reports INVALID,
        /// if ExecuteTestcase captured nothing.
        /// </summary>
        public TD_6_2_1_Selection_Phase()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Start_Service and Stop_Service bracket the run even when the case is not selected; in
        /// that case nothing is captured and the list stays empty.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool breturn = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null);
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                // Selects the standard coil and the INT_OPER_SUB section for this run; the
                // interactions below use the same coil type.
                ObjComm.StartTestCase_V_1_3(1, CoilType.STANDARD, SectionID.INT_OPER_SUB);
                ObjComm.Pol_UserInteractions(TestAction.READY_FOR_WPT, CoilType.STANDARD);
                // The power change request comes before power transfer is entered; ValidateTest
                // later looks for the firmware assertion tagged CHG_PWR_TO_2WPPS, so changing this
                // action changes what sub-test 1 can find.
                ObjComm.Pol_UserInteractions(TestAction.CHG_PWR_TO_2WPPS, CoilType.STANDARD, false);
                ObjComm.Pol_UserInteractions(TestAction.ENTERED_INTO_PWR_TRANSFER, CoilType.STANDARD);
                // Blocks until the status expectations from AddStatusMsgs are met or the wait
                // ends, counting from the current firmware message update count, so only messages
                // produced after this point are tracked.
                ObjComm.waitforvalidMsgs(600, 860, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Snapshots every message captured during the run into one helper; the firmware
                // assertions, phase control data, decoded packets and raw messages that
                // ValidateTest reads all come from here.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.STANDARD));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null);
            return breturn;
        }
        /// <summary>
        /// Automatic validation is skipped entirely in manual mode. Otherwise the overload fills
        /// the test result object with sub-tests, and then the object's own aggregate result is
        /// written back through UpdateTestResult.
        /// </summary>
        public bool ValidateTest()
        {
            bool breturn = false;
            if (!ModuleHelper.IsManualMode)
            {
                ValidateTest(testCase.TestResultObject);
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            return breturn;
        }
        /// <summary>
        /// Appends sub-results to qITest in execution order. Any exception is written to the debug
        /// log and swallowed, so sub-tests added before the exception remain in the result.
        /// </summary>
        public bool ValidateTest(QITestResult qITest)
        {
            bool breturn = false;
            try
            {
                // With no capture, the test case's own result object is marked INVALID, not the
                // qITest argument.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult subTest1 = new QITestResult("TD_6_2_1 :Configure BSUT to draw 2.5W Power ", 1);
                    QIMsg appcode = null;
                    double VoutMax = 4.1;
                    double VoutMin = 4.3;

                    // A missing power change assertion marks sub-test 1 INVALID instead of FAIL,
                    // because it points to the setup rather than to the device. Validation
                    // continues either way.
                    AssersionMsg Expmsg = ObjComm.objhelper.GetFWAssertionMsg(qIvalidationhelpers[0].FWassersionMsgs, TestAction.CHG_PWR_TO_2WPPS);
                    if (Expmsg != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(subTest1, Expmsg.GlobalPktIndex, Expmsg.dStartTime,Expmsg.dStopTime);
                        subTest1.UpdateTestResult(TestResult.PASS);
                        subTest1.UpdateTestDesc("BSUT set to draw power from 2.5W USB power Supply.");
                    }
                    else
                    {
                        subTest1.UpdateTestResult(TestResult.INVALID_TEST_RESULT);
                        subTest1.UpdateTestDesc("BSUT could not set to draw power from 2.5W USB power Supply.verify setup and re-run.");
                    }
                    qITest.AddTest(subTest1);

                    QITestResult subTest2 = new QITestResult("TD_6_2_1 : Establish Communication with BSUT and Regulate Vr(4.2V)", 2);
                    // Regulation to the 4.2V target gates everything after it. When
                    // ValidateBSUT_PTC returns false, only sub-test 2 is recorded and the load,
                    // End Power Transfer and count checks are not added.
                    if (m_ObjComm.objhelper.ValidateBSUT_PTC(subTest2, qIvalidationhelpers[0].QIPhaseControl, 4.2, 2, false))
                    {
                        qITest.AddTest(subTest2);

                        QITestResult subTest3 = new QITestResult("TD_6_2_1 : Set TPR to 16ohms Load", 3);
                        // Finds the firmware assertion for switching to a 16 ohm NON_COMM load.
                        // Its iMsgInd is the starting point for the control-error lookup, and its
                        // start time labels the recorded load measurement.
                        AssersionMsg SetTo16Ohms = ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 16, EloadMode.NON_COMM, -1);
                        if (ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 16, EloadMode.NON_COMM, -1) != null)
                        {
                                // The stop time of the control-error message found after the 16
                                // ohm switch anchors both analog samples and the result timing.
                                appcode = m_ObjComm.objhelper.GetControlErrormsgwithvalue0(qIvalidationhelpers[0].allmgs, SetTo16Ohms.iMsgInd);
                                if (appcode != null)
                                {
                                    // Averages channel 3, reported as voltage, and channel 2,
                                    // reported as current, at the control-error stop time plus 5,
                                    // using a window of 1. For example, 4.2 and 0.5 give a power
                                    // of 2.1, printed as "2.1w" by the "#0.##" format.
                                    double voltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, appcode.dStopTime + 5, 1);
                                    double current = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, appcode.dStopTime + 5, 1);
                                    ModuleHelper.Map_TestResult_Index_Timing(subTest3, appcode.GlobalPktIndex, appcode.dStopTime + 5, appcode.dStopTime + 5);
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load_Resistance", SetTo16Ohms.dStartTime.ToString(), "16", Measurement_Unit.UNIT_OHM));
                                    // Both branches pass; the 0.2 threshold only decides whether
                                    // the description carries the measured power.
                                    if (voltage > 0.2)
                                    {
                                        subTest3.UpdateTestResult(TestResult.PASS);
                                        subTest3.UpdateTestDesc("TPR Switched its load to 16ohms. Measured power is :" + (voltage * current).ToString("#0.##") + "w ");
                                    }
                                    else
                                    {
                                        subTest3.UpdateTestResult(TestResult.PASS);
                                    }
                                }
                                else
                                {
                                    // A missing control-error message is treated as a device FAIL,
                                    // whereas a missing load assertion below is INVALID.
                                    subTest3.UpdateTestResult(TestResult.FAIL);
                                    subTest3.UpdateTestDesc("Tester not received expected Voltage, Control Error value is neither 0 nor 1.");
                                }
                        }
                        else
                        {
                            subTest3.UpdateTestResult(TestResult.INVALID_TEST_RESULT);
                            subTest3.UpdateTestDesc("TPR could not switched its load to 16ohms.verify setup and re-run.");
                        }
                        qITest.AddTest(subTest3);

                        QITestResult subTest4 = new QITestResult("TD_6_2_1 : Set TPR to 8ohms Load", 4);
                        AssersionMsg SetTo8Ohms = ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 8, EloadMode.NON_COMM, -1);
                        // The 8 ohm step passes on the presence of the load assertion alone; no
                        // analog sample is taken, and the result is timed at the assertion stop
                        // time plus 5.
                        if (SetTo8Ohms != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(subTest4, SetTo8Ohms.GlobalPktIndex, SetTo8Ohms.dStopTime + 5, SetTo8Ohms.dStopTime + 5);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load_Resistance", SetTo8Ohms.dStartTime.ToString(), "8", Measurement_Unit.UNIT_OHM));
                            subTest4.UpdateTestResult(TestResult.PASS);
                            subTest4.UpdateTestDesc("TPR Switched its load to 8ohms.");
                        }
                        else
                        {
                            subTest4.UpdateTestResult(TestResult.INVALID_TEST_RESULT);
                            subTest4.UpdateTestDesc("TPR could not switched its load to 8ohms.verify setup and re-run.");
                        }
                        qITest.AddTest(subTest4);

                        QITestResult subTest6 = new QITestResult("TD_6_2_1 : Set TPR to 3.5ohms Load", 4);
                        AssersionMsg SetTo3P5 = ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 3.5, EloadMode.NON_COMM, -1);
                        // Handled the same way as the 8 ohm step, using 3.5 ohms.
                        if (SetTo3P5 != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(subTest6, SetTo3P5.GlobalPktIndex, SetTo3P5.dStopTime + 5, SetTo3P5.dStopTime + 5);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load_Resistance", SetTo3P5.dStartTime.ToString(), "3.5", Measurement_Unit.UNIT_OHM));
                            subTest6.UpdateTestResult(TestResult.PASS);
                            subTest6.UpdateTestDesc("TPR Switched its load to 3.5ohms.");
                        }
                        else
                        {
                            subTest6.UpdateTestResult(TestResult.INVALID_TEST_RESULT);
                            subTest6.UpdateTestDesc("TPR could not switched its load to 3.5ohms.verify setup and re-run.");
                        }
                        qITest.AddTest(subTest6);

                        QITestResult subTest10 = new QITestResult("TD_6_2_1 : Verify End Power Transfer Packet", 5);
                        // Searches the decoded packet list for an End Power Transfer data packet.
                        // If none is found, validation ends at the early return below.
                        QIMsg EPT = ObjComm.objhelper.GetQImessage(qIvalidationhelpers[0].qIMsgs, true, MsgType.EndPowerTransfer, MsgCategory.DATA_PACKET, 0, 0);
                        if (EPT != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(subTest10, EPT.GlobalPktIndex, EPT.dStartTime, EPT.dStopTime);
                            QIMsgElement ec = ObjComm.objhelper.GetQIdecodedElement(EPT.iMsgElements, MsgDecodedEnum.END_POWER_TRANSFER);
                            // Only a decoded End Power Transfer code of 8 passes; the description
                            // calls this 0x08, No Response. Any other code, or a missing element,
                            // is INVALID.
                            if (ec != null && ec.ParamValue == 8)
                            {
                                subTest10.UpdateTestResult(TestResult.PASS);
                                subTest10.UpdateTestDesc("TPR sent End Power transfer packet.");
                            }
                            else
                            {
                                subTest10.UpdateTestResult(TestResult.INVALID_TEST_RESULT);
                                subTest10.UpdateTestDesc("TPR Could not set 0x08(No Response) on End Power transfer packet.");
                            }
                        }
                        else
                        {
                            subTest10.UpdateTestResult(TestResult.INVALID_TEST_RESULT);
                            subTest10.UpdateTestDesc("TPR could not send End Power transfer packet.verify setup and re-run.");
                            qITest.AddTest(subTest10);
                            // Returns before sub-test 11, so the count check is not recorded when
                            // no End Power Transfer packet exists.
                            return false;
                        }
                        qITest.AddTest(subTest10);

                        QITestResult subTest11 = new QITestResult("TD_6_2_1 : Verify Power transmitter refrain entering Power transfer Phase", 5);
                        int Tempcnt = 0;
                        // For each End Power Transfer packet with a successor, compares the
                        // successor's raw message type with 4066 and sets a pass or fail note.
                        // Each later match overwrites the earlier one.
                        for (int i = 0; i < qIvalidationhelpers[0].qIMsgs.Count; i++)
                        {
                            if (qIvalidationhelpers[0].qIMsgs[i].msgType == MsgType.EndPowerTransfer)
                            {
                                Tempcnt++;
                                if (i + 1 < qIvalidationhelpers[0].qIMsgs.Count)
                                {
                                    if (!((int)qIvalidationhelpers[0].qIMsgs[i + 1].msgType == 4066))
                                    {
                                        subTest11.UpdateTestResult(TestResult.FAIL);
                                        subTest11.UpdateTestDesc("BSUT failed to detach after sending EPT/nr");
                                    }
                                    else
                                    {
                                        subTest11.UpdateTestResult(TestResult.PASS);
                                        subTest11.UpdateTestDesc("BSUT detached after sending EPT/nr at " + ModuleHelper.FormatTime(qIvalidationhelpers[0].qIMsgs[i + 1].dStartTime));
                                    }
                                }
                            }
                        }
                        // The count decides the final result and description, replacing any note
                        // set in the loop. Tempcnt is at least 1 here because the same list held
                        // the End Power Transfer packet found above; for example, 4 packets give
                        // FAIL with "4 times" and 3 give PASS.
                        if (Tempcnt > 3)
                        {
                            subTest11.UpdateTestResult(TestResult.FAIL);
                            subTest11.UpdateTestDesc("BSUT entered into Power transfer Phase for " + Tempcnt.ToString("##") + " times");

                        }
                        else
                        {
                            subTest11.UpdateTestResult(TestResult.PASS);
                            subTest11.UpdateTestDesc("BSUT entered into Power transfer Phase for " + Tempcnt.ToString("##") + " times");
                        }
                        qITest.AddTest(subTest11);
                    }
                    else
                        qITest.AddTest(subTest2);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID_TEST_RESULT);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Exceptions, "TD_6_2_1_Selection_phase -> ValidateTest() " + ex);
            }

            return breturn;
        }

        /// <summary>
        /// Builds the progress expectations used by waitforvalidMsgs. The message-type entries
        /// report communication and End Power Transfer progress; the NotDefined entries carry
        /// EloadinOhms, so they track the 16, 8 and 3.5 ohm load changes instead of a packet type.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> collection = new List<StatusMessageElement>();
            StatusMessageElement elementVListTst = new StatusMessageElement(MsgType.ControlError, false, 2);
            elementVListTst.strReceivedExpData = "Tester establishes Communication with BSUT.";
            elementVListTst.strNotreceivedExpData = "Tester yet to establishes Communication with BSUT, please adjust the coil!";
            collection.Add(elementVListTst);

            StatusMessageElement elementVListTst1 = new StatusMessageElement(MsgType.NotDefined, true, 3);
            elementVListTst1.EloadinOhms = 16;
            elementVListTst1.strReceivedExpData = "Tester draws Load of 16 ohms.";
            collection.Add(elementVListTst1);

            StatusMessageElement elementVListTst2 = new StatusMessageElement(MsgType.NotDefined, true, 4);
            elementVListTst2.EloadinOhms = 8;
            elementVListTst2.strReceivedExpData = "Tester draws Load of 8 ohms.";
            collection.Add(elementVListTst2);

            StatusMessageElement elementVListTst3 = new StatusMessageElement(MsgType.NotDefined, true, 4);
            elementVListTst3.EloadinOhms = 3.5;
            elementVListTst3.strReceivedExpData = "Tester draws Load of 3.5 ohms.";
            collection.Add(elementVListTst3);

            // Also carries the prompt telling the operator to keep the receiver on the device
            // after End Power Transfer.
            StatusMessageElement elementVListTst4 = new StatusMessageElement(MsgType.EndPowerTransfer, false, 7);
            elementVListTst4.strReceivedExpData = "Tester Sent End of power message, Do not remove TPR#1A from BSUT atleast 10mins.";
            elementVListTst4.strNotreceivedExpData = "Tester yet to send End of power message!";
            collection.Add(elementVListTst4);

            return new StatusMessage(collection, 7);
        }
    }
}
