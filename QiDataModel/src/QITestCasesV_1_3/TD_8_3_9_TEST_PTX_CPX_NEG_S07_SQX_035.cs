/*
 * Runs and grades one test case. It drives the tester to send a WPID/lo configuration packet built
 * from the Illegal_WPID_LO payload, records the message traffic, and then checks that traffic.
 * ExecuteTestcase must run first, because it fills qIvalidationhelpers with captured messages.
 * ValidateTest then reads the first capture, finds the qualifying configuration packet and the
 * response to it, and writes one or two sub-results into the test result. AddStatusMsgs supplies
 * the operator prompts used while the capture waits.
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
    /// Each instance holds its own capture list, so validation only sees messages recorded by this
    /// object's ExecuteTestcase.
    /// </summary>
    internal class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_035 : iTestCase
    {
        #region Variable

        /// <summary>
        /// Set in the constructor from GetTesterCommCfgObject; every tester call and message helper
        /// below goes through this object.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase with at most one helper per run; ValidateTest reads only index
        /// 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion

        #region Property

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
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_035()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Starts empty so ValidateTest can tell "nothing captured" (Count 0) apart from a real
            // capture.
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The service is started before the selection check and stopped after it, so an unselected
        /// test still opens and closes the service without sending anything.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {

                #region SQX_035

                List<byte> payload = new List<byte>();
                // The payload is produced from the enum by the comm object and passed unchanged to
                // StartTestCase_V_1_3 below.
                payload = ObjComm.EnumDecodeV_1_3 (AdditionalTestcasesEnum_V_1_3.Illegal_WPID_LO);
                ObjComm.StartTestCase_V_1_3(9, CoilType.Ping, SectionID.Alligator, false,true,
                    payload, false, -1, true,0,false,false);
                // The coil is moved from the receiver to the test coil, held for 500 ms, then
                // moved back to the Ping coil, all before message collection begins.
                ObjComm.Pol_UserInteractions(TestAction.AdjustCoilForRxToTestCoil, CoilType.PRIMARY, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.AdjustCoilForTestToRxCoil, CoilType.Ping, true, true);
                // Blocks until the expected status messages arrive or the one-minute delay
                // elapses; AddStatusMsgs supplies the prompt shown to the operator meanwhile.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Whatever messages were collected are stored, even when the wait ended on
                // timeout; ValidateTest judges them afterwards.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Ping));
                #endregion

            }
            ObjComm.Stop_Service(testCase.TestId);
            return bRetVal;
        }

        public bool ValidateTest()
        {
            bool bResult = false;
            // In manual mode nothing is graded here and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is validated; the sub-results are added into the same
                    // TestResultObject that is then passed to UpdateTestResult.
                    bResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means ExecuteTestcase never stored a capture, so the test
                    // fails with a setup hint.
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
            // Any exception inside the checks is logged and the sub-results added so far stay in
            // qITest.
            try
            {
                #region TD_8_3_9 

                QITestResult qtest_1 = new QITestResult("TD_8_3_9 : Verify WPID/lo packet", 1);
                QITestResult qtest_2 = new QITestResult("TD_8_3_9 : Verify the Response of WPID/lo packet", 2);
                QIMsg sQIMsg_1 = null;
                // Candidates are all configuration messages in capture order; the first one that
                // matches wins.
                var Listcfg = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.Configuration);
                foreach (QIMsg _QIMsg in Listcfg)
                {
                    //Check WPID/lo validation for GID and DID
                    QIMsgElement wpidlogid = ObjComm.objhelper.GetQIdecodedElement(_QIMsg.iMsgElements, MsgDecodedEnum.WPID_LOGID);
                    QIMsgElement wpidlodid = ObjComm.objhelper.GetQIdecodedElement(_QIMsg.iMsgElements, MsgDecodedEnum.WPID_LODID);
                    // A cfg packet lacking these decoded elements leaves the element null here;
                    // such a packet is skipped.
                    if ((wpidlogid?.ParamValue == 0x236321) && (wpidlodid?.ParamValue == 0x53CE))
                    {
                        // The packet counts only if the search back from its index finds an ep
                        // command message, so a matching WPID/lo packet without a preceding CFG/ep
                        // is passed over.
                        QIMsg QImsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.ep, MsgCategory.cmd,
                            0, _QIMsg.iMsgInd);
                        if (QImsg?.msgType == MsgType.ep)
                        {
                            sQIMsg_1 = _QIMsg;
                            break;
                        }
                    }
                }
                // A null here means no configuration packet had both expected values with an ep
                // command before it; only qtest_1 is then added, as FAIL.
                if (sQIMsg_1 != null)
                {
                    qtest_1.UpdateTestDesc("Tester sent WPID/lo data packet at " + ModuleHelper.FormatTime(sQIMsg_1.dStartTime, Units.MS));

                    QIMsg qIMsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.ep, MsgCategory.cmd,
                            0, sQIMsg_1.iMsgInd);

                    // The same backward search as during selection is repeated here for the
                    // description, so it finds the ep message that qualified the packet.
                    if (qIMsg.msgType == MsgType.ep)
                        qtest_1.UpdateTestDesc("WPID/lo data packet is sent next immediate to CFG/ep packet");
                    else
                        qtest_1.UpdateTestDesc("WPID/lo data packet is not sent next immediate to CFG/ep packet");

                    // Links the sub-result to the packet's global index and start/stop times for
                    // display.
                    ModuleHelper.Map_TestResult_Index_Timing(qtest_1, sQIMsg_1.GlobalPktIndex, sQIMsg_1.dStartTime, sQIMsg_1.dStopTime);

                    if (sQIMsg_1?.msgType == MsgType.Configuration)
                    {
                        QIMsgElement wpidlogid = ObjComm.objhelper.GetQIdecodedElement(sQIMsg_1.iMsgElements, MsgDecodedEnum.WPID_LOGID);
                        QIMsgElement wpidlodid = ObjComm.objhelper.GetQIdecodedElement(sQIMsg_1.iMsgElements, MsgDecodedEnum.WPID_LODID);
                        // This repeats the value check made during selection on the same packet,
                        // and so decides PASS or FAIL for qtest_1.
                        if ((wpidlogid.ParamValue == 0x236321) && (wpidlodid.ParamValue == 0x53CE))
                        {
                            qtest_1.UpdateTestResult(TestResult.PASS);
                            qtest_1.UpdateTestDesc("Tester sent WPID data packet is 0x" + wpidlogid.ParamValue.ToString("X") +
                                " at " + ModuleHelper.FormatTime(sQIMsg_1.dStartTime, Units.MS));
                            qtest_1.UpdateTestDesc("Tester sent WPID packet with CRC value 0x" + wpidlodid.ParamValue.ToString("X"));
                        }
                        else
                        {
                            qtest_1.UpdateTestResult(TestResult.FAIL);
                            qtest_1.UpdateTestDesc("Tester sent WPID data packet is 0x" + wpidlogid.ParamValue.ToString("X") +
                                " at " + ModuleHelper.FormatTime(sQIMsg_1.dStartTime, Units.MS));
                            qtest_1.UpdateTestDesc("Tester sent WPID packet With CRC value 0x" + wpidlodid.ParamValue.ToString("X"));
                        }
                    }
                    // qtest_1 is recorded before the response check, so it survives even if the
                    // response lookup fails.
                    qITest.AddTest(qtest_1);

                    if (sQIMsg_1 != null)
                    {
                        //Check Response for WPID/LO
                        QIMsg response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, sQIMsg_1,
                            MsgDecodedEnum.MsgValue);
                        if (response != null)
                        {
                            // Idle or type4 replies pass; ACK or NAK pass with a warning; any
                            // other message type fails.
                            if (response.msgType == MsgType.idle || response.msgType == MsgType.type4)
                                qtest_2.UpdateTestResult(TestResult.PASS);
                            else if (response.msgType == MsgType.ACK || response.msgType == MsgType.NAK)
                                qtest_2.UpdateTestResult(TestResult.PassedWithWarning);
                            else
                                qtest_2.UpdateTestResult(TestResult.FAIL);
                            qtest_2.UpdateTestDesc("Response for WPID/lo packet is " + response.msgType);
                            ModuleHelper.Map_TestResult_Index_Timing(qtest_2, response.GlobalPktIndex, response.dStartTime, response.dStopTime);
                        }
                        else
                        {
                            // No reply found after the packet fails qtest_2 with a setup hint.
                            qtest_2.UpdateTestResult(TestResult.FAIL);
                            qtest_2.UpdateTestDesc("No response was generated for WPID/lo packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        qtest_2.UpdateTestDesc("Tester unable to send WPID/lo packet ,Verify the setup and rerun");
                        qtest_2.UpdateTestResult(TestResult.FAIL);
                    }
                    qITest.AddTest(qtest_2);
                }
                else
                {
                    // Reached when the selection loop found no qualifying packet; qtest_2 is not
                    // added in this case.
                    qtest_1.UpdateTestDesc("Tester unable to send WPID/lo data packet next immediate to CFG/ep packet, " +
                        "Verfy the setup and rerun.");
                    qtest_1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qtest_1);
                }
                #endregion
            }
            catch (Exception exp)
            {
                // The exception text goes to the debug log together with the test id.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "  --> ValidateTest()" + exp);
            }

            return bRetVal;
        }

        /// <summary>
        /// Builds the prompt list for waitforvalidMsgs: one element keyed on Configuration messages
        /// decoded by MsgValue. It carries one text for when the expected packet is received and
        /// one for when it is not.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> List_StatusMessageElement = new List<StatusMessageElement>();

            StatusMessageElement statusMsg = new StatusMessageElement(MsgType.Configuration, false, 1, MsgDecodedEnum.MsgValue,
                null);

            string strStatusMessage = "";

            strStatusMessage = "Tester sent WPID/lo data packet.";
            
            statusMsg.strReceivedExpData = strStatusMessage;
            
            strStatusMessage = "Tester yet to send WPID/lo data packet, please adjust the coil!";

            statusMsg.strNotreceivedExpData = strStatusMessage;

            List_StatusMessageElement.Add(statusMsg);

            // The count of 1 matches the single element added above.
            return new StatusMessage(List_StatusMessageElement, 1);

        }

        #endregion

    }
}
