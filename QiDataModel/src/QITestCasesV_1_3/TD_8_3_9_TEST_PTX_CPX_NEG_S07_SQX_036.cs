/*
 * Runs one compliance check that injects a proprietary packet and grades what happens.
 * ExecuteTestcase starts the tester service and, if the case is selected, builds the payload and
 * starts the V1.3 test on the ping coil. It then walks the operator through moving the coil away
 * and back, waits for the type5 packet described by AddStatusMsgs, and appends the captured
 * messages to the helper list before stopping the service. The parameterless ValidateTest must run
 * afterwards: outside manual mode it hands the first stored capture to the two-argument overload.
 * That overload finds the packet, grades it and the device's response as sub-tests 1 and 2, and
 * attaches them to the case result.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using QiDataModel;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Same flow as SQX_035 but injects a proprietary 0x58 packet, captured as type5.
    /// </summary>
    internal class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_036 : iTestCase
    {
        #region Variable

        /// <summary>
        /// Set in the constructor from GetTesterCommCfgObject; every tester, wait and
        /// message-helper call in this class goes through this object.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Written by ExecuteTestcase and read by ValidateTest; only index 0 is ever graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion

        #region Property

        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest runs, since both read TestId and
        /// TestResultObject from it.
        /// </summary>
        public TestCaseDetails testCase
        {
            get
            {
                return testObj;
            }
            set
            {
                testObj = value;
            }
        }

        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return m_ObjComm;
            }
            set
            {
                m_ObjComm = value;
            }
        }

        /// <summary>
        /// Replacing this list changes which captures ValidateTest sees; it is not reset between
        /// runs.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation = value;
            }
        }
        #endregion

        #region Method
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_036()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            // Started before the selection check and stopped at the end in both paths, so an
            // unselected case still opens and closes the service.
            ObjComm.Start_Service(testCase.TestId);
            // When the case is not selected nothing is appended, so a later automatic ValidateTest
            // takes the empty-list branch and fails the case.
            if (testCase.TestResultObject.m_IsSelected)
            {

                #region SQX_036

                // The header byte 0x58 is followed by the bytes UpdatePayload derives from it.
                List<byte> payload = new List<byte> { 0x58 };
                payload.AddRange(ObjComm.objhelper.UpdatePayload(0x58));
                // The literal arguments match those of SQX_035 and SQX_037; only the payload
                // differs between the three checks.
                ObjComm.StartTestCase_V_1_3(9, CoilType.Ping, SectionID.Alligator, false, true, payload,
                    false, -1, true,0,false,false);
                ObjComm.Pol_UserInteractions(TestAction.AdjustCoilForRxToTestCoil, CoilType.PRIMARY, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.AdjustCoilForTestToRxCoil, CoilType.Ping, true, true);
                // Blocks until the type5 packet from AddStatusMsgs arrives or the one-minute delay
                // runs out; the capture is stored either way.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Getupdatedmsgs is read only after the wait, so the helper holds whatever was
                // captured up to that point, even if the packet never came.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Ping));
                #endregion

            }
            ObjComm.Stop_Service(testCase.TestId);
            return bRetVal;
        }

        /// <summary>
        /// In manual mode nothing is graded and false is returned; the result object is left
        /// untouched.
        /// </summary>
        public bool ValidateTest()
        {
            bool bResult = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Reapplies the aggregate result after the sub-tests were added so the parent
                    // reflects their outcome.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bResult;
        }

        /// <summary>
        /// Method to validate particular test case result.
        /// </summary>
        /// <param name="qITest">Test result to update</param>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            try
            {
                #region TD_8_3_9 

                // Sub-test 2 is created up front but is attached only when a packet was found.
                QITestResult qtest_1 = new QITestResult("TD_8_3_9 : Verify Proprietary/5 packet", 1);
                QITestResult qtest_2 = new QITestResult("TD_8_3_9 : Verify the Response of Proprietary/5 packet", 2);
                QIMsg sQIMsg_1 = null;
                // Any type5 packet preceded by an ep command is accepted; its content is not
                // checked.
                var Listcfg = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.type5);
                foreach (QIMsg _QIMsg in Listcfg)
                {
                    // The loop keeps the first type5 packet in capture order whose lookup before
                    // its iMsgInd yields an ep command; a null lookup counts as no match through
                    // the ?. check.
                    QIMsg QImsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.ep, MsgCategory.cmd,
                        0, _QIMsg.iMsgInd);
                    if (QImsg?.msgType == MsgType.ep)
                    {
                        sQIMsg_1 = _QIMsg;
                        break;
                    }
                }

                if (sQIMsg_1 != null)
                {
                    // Sub-test 1 passes as soon as a type5 packet after ep is found; the ep text
                    // below cannot change that.
                    qtest_1.UpdateTestResult(TestResult.PASS);          
                    qtest_1.UpdateTestDesc("Tester sent Proprietary/5 data packet at " + ModuleHelper.FormatTime(sQIMsg_1.dStartTime, Units.MS));

                    // Repeats the lookup made in the loop, so for the chosen packet the ep text is
                    // the one added.
                    QIMsg qIMsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.ep, MsgCategory.cmd,
                            0, sQIMsg_1.iMsgInd);

                    if (qIMsg.msgType == MsgType.ep)
                        qtest_1.UpdateTestDesc("Proprietary/5 data packet is sent next immediate to CFG/ep packet");
                    else
                        qtest_1.UpdateTestDesc("Proprietary/5 data packet is not sent next immediate to CFG/ep packet");

                    // Ties sub-test 1 to the packet's global index and start and stop times for
                    // the report.
                    ModuleHelper.Map_TestResult_Index_Timing(qtest_1, sQIMsg_1.GlobalPktIndex, sQIMsg_1.dStartTime, sQIMsg_1.dStopTime);
                    qITest.AddTest(qtest_1);

                    if (sQIMsg_1 != null)
                    {
                        //Check Response for Proprietary 5
                        QIMsg response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, sQIMsg_1,
                            MsgDecodedEnum.MsgValue);
                        if (response != null)
                        {
                            // Unlike SQX_035, only type4 passes here; idle is downgraded to a
                            // warning with ack and nack.
                            if (response.msgType == MsgType.type4)
                                qtest_2.UpdateTestResult(TestResult.PASS);
                            else if (response.msgType == MsgType.ACK || response.msgType == MsgType.idle
                                || response.msgType == MsgType.NAK)
                                qtest_2.UpdateTestResult(TestResult.PassedWithWarning);
                            else
                                qtest_2.UpdateTestResult(TestResult.FAIL);

                            // The description is added after the result, so every branch that
                            // found a response names its type.
                            qtest_2.UpdateTestDesc("Response for Proprietary/5 packet is " + response.msgType);

                            ModuleHelper.Map_TestResult_Index_Timing(qtest_2, response.GlobalPktIndex, response.dStartTime, response.dStopTime);

                        }
                        else
                        {
                            // A missing response fails sub-test 2 while sub-test 1 keeps its pass.
                            qtest_2.UpdateTestResult(TestResult.FAIL);
                            qtest_2.UpdateTestDesc("No response was generated for Proprietary/5 packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        qtest_2.UpdateTestDesc("Tester unable to send Proprietary/5 packet ,Verify the setup and rerun");
                        qtest_2.UpdateTestResult(TestResult.FAIL);
                    }
                    qITest.AddTest(qtest_2);
                }
                else
                {
                    // With no qualifying packet only sub-test 1 is added, as a failure; sub-test 2
                    // never appears in the result.
                    qtest_1.UpdateTestDesc("Tester unable to send Proprietary/5 data packet next immediate to CFG/ep packet, " +
                        "Verfy the setup and rerun.");
                    qtest_1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qtest_1);
                }
                #endregion
            }
            catch (Exception exp)
            {
                // Any exception is only logged; sub-tests not yet passed to AddTest are dropped
                // and the method still returns.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + exp);
            }

            return bRetVal;
        }

        /// <summary>
        /// Waits for one type5 packet; the 0x58 in the text must match the header byte used in
        /// ExecuteTestcase.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> List_StatusMessageElement = new List<StatusMessageElement>();

            // Targets type5 packets; the expected count of one matches the single packet the
            // tester injects.
            StatusMessageElement statusMsg = new StatusMessageElement(MsgType.type5, false, 1, MsgDecodedEnum.MsgValue,
                null);

            string strStatusMessage = "";

            strStatusMessage = "Tester sent Proprietary 0x58 data packet.";

            statusMsg.strReceivedExpData = strStatusMessage;

            strStatusMessage = "Tester yet to send Proprietary 0x58 data packet, please adjust the coil!";

            statusMsg.strNotreceivedExpData = strStatusMessage;

            List_StatusMessageElement.Add(statusMsg);

            // Wraps the single element; waitforvalidMsgs in ExecuteTestcase uses it to decide when
            // to stop waiting and what the operator sees.
            return new StatusMessage(List_StatusMessageElement, 1);
        }

        #endregion


    }
}
