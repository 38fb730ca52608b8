/*
 * Sends the decoded GRQ payload with request code 1 on the PTX coil in section SD09, cycles the
 * coil, and keeps the captured message log for grading. ExecuteTestcase must run before
 * ValidateTest, because the capture list that ValidateTest reads is filled only there. Grading
 * finds the first general request with code 1 whose earlier QOCR2PR_PHM_ILC_TM application packet
 * decodes to 2, then classifies the reply to that request. AddStatusMsgs defines what the capture
 * waits for.
 */
using AppFrameWork;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Same sequence as the code-2 case, but the request sent and searched for carries code 1,
    /// while the preceding packet must still carry code 2. The expected reply is a NACK.
    /// </summary>
    class TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_004 : iTestCase
    {
        #region Private data memebers
        /// <summary>
        /// Communication object fetched in the constructor; all tester calls and message lookups
        /// use it, and the ObjComm setter lets another be assigned before a run.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be assigned through testCase before use; it supplies the test id, the selection
        /// flag and the result object that collects the grades.
        /// </summary>
        private TestCaseDetails testObj = null;
        #region Test data variables

        /// <summary>
        /// Each selected run of ExecuteTestcase appends one capture set here for ValidateTest to
        /// read.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        #endregion // Test data variables
        #endregion //private data memebers
        public TestCaseDetails testCase
        {
            get { return this.testObj; }
            set { this.testObj = value; }
        }


        #region class properties
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }



        #endregion //class properties

        #region class methods

        /// <summary> Common constructor</summary>
        public TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_004()
        {

            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Created up front so ExecuteTestcase can call Add without first checking for null.
            _qivalidation = new List<QIvalidationhelper>();
        }


        /// <summary>
        /// Drives the tester and stores the capture; grading happens separately in ValidateTest,
        /// and the returned value stays false.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            // Start_Service and the Stop_Service at the end share the test id, and the stop runs
            // whether or not the test is selected.
            this.ObjComm.Start_Service(testCase.TestId.ToString());

            // An unselected test skips sending and capture, leaving the list empty so automatic
            // validation reports NORESULT.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> messages = new List<byte>();
                // The decoded GRQ bytes replace the empty list and lead the payload.
                messages = this.ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.GRQ);
                // Request code 1 is appended to the decoded payload; the check below must use the
                // same value.
                messages.Add(1);

                // The payload handed over here is the decoded GRQ bytes, then code 1.
                this.ObjComm.StartTestCase_V_1_3(30, CoilType.COIL_PTX, SectionID.SD09, false, true, messages);
                // The coil is taken out, the WaitFor pause elapses, and only then the PTX coil
                // goes in, so capture starts after a fresh insertion.
                this.ObjComm.Pol_UserInteractions(TestAction.TA_REMOVE, CoilType.COIL_INSERTED);
                this.ObjComm.WaitFor(500);
                this.ObjComm.Pol_UserInteractions(TestAction.TA_INSERT, CoilType.COIL_PTX);
                // Blocks until the expected packet is seen or the two-minute limit runs out.
                this.ObjComm.waitforvalidMsgs(10, this.ObjComm.QITimingParameters._2_MinutesDelay, this.ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The capture is stored whether or not the wait above ended on a match, tagged
                // with no compliance subtest and the PTX coil.
                qIvalidationhelpers.Add(new QIvalidationhelper(this.ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_PTX));
            }
            this.ObjComm.Stop_Service(testCase.TestId.ToString());
            return retVal;


        }

        /// <summary>
        /// Grades automatically only when manual mode is off; otherwise it leaves the result object
        /// unchanged and returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;

            if (!ModuleHelper.IsManualMode)
            {

                // Only the first captured set is validated.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Adds the sub results to the test's result object, then feeds its current
                    // TestResult back through UpdateTestResult.
                    retVal = this.ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NORESULT);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return retVal;
        }


        /// <summary>
        /// Produces sub result 1 for finding the request and, only when one is found, sub result 2
        /// for the reply type; both are added to qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            try
            {
                QITestResult qITestResult_1, qITestResult_2;
                qITestResult_1 = new QITestResult("TD_8_3_30 : Verify GRQ packet", 1);
                qITestResult_2 = new QITestResult("TD_8_3_30 : Verify Response of GRQ packet", 2);
                QIMsg qIMsg = null;
                //4.5.1.4_1
                List<QIMsg> tempQImsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.GeneralRequestTM);
                // Requests are visited in capture order, and break stops the scan at the first
                // qualifying one.
                foreach (QIMsg qMsg in tempQImsgs)
                {
                    QIMsgElement qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(qMsg.iMsgElements, MsgDecodedEnum.GeneralRequestCodeD1);
                    // The search value must match the code appended in ExecuteTestcase.
                    if (qIMsgElement.DecodedVal == 1)
                    {
                        // Looks back from this request's iMsgInd for an earlier application packet
                        // of type QOCR2PR_PHM_ILC_TM.
                        QIMsg qIMsg1 = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.QOCR2PR_PHM_ILC_TM, MsgCategory.APP, 0, qMsg.iMsgInd);
                        // No such packet, or one of another type, rejects this request and the
                        // scan continues.
                        if (qIMsg1 != null && qIMsg1.msgType == MsgType.QOCR2PR_PHM_ILC_TM)
                        {
                            // Decodes the same GeneralRequestCodeD1 element from the earlier
                            // packet.
                            QIMsgElement qIMsgElement1 = ObjComm.objhelper.GetQIdecodedElement(qIMsg1.iMsgElements, MsgDecodedEnum.GeneralRequestCodeD1);
                            // The preceding packet is checked for code 2, not 1.
                            if (qIMsgElement1 != null && qIMsgElement1.DecodedVal == 2)
                            {
                                qIMsg = qMsg;
                                break;
                            }
                        }
                    }
                }
                // Example: requests coded 2, 1 and 1, with only the last one after a code-2
                // packet, leave qIMsg on that last request; the other two are skipped.
                if (qIMsg != null)
                {
                    qITestResult_1.UpdateTestResult(TestResult.PASS);
                    // The request's start time goes into the text through FormatTime with
                    // Units._time.
                    qITestResult_1.UpdateTestDesc("Tester sent GRQ data packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units._time));

                    QIMsg qIMsg1 = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.QOCR2PR_PHM_ILC_TM, MsgCategory.APP, 0, qIMsg.iMsgInd);
                    // For a found packet this always holds, since the same lookup matched in the
                    // loop.
                    if (qIMsg1.msgType == MsgType.QOCR2PR_PHM_ILC_TM)
                    {
                        qITestResult_1.UpdateTestDesc("GRQ data packet is sent next immediate to SRQ/rpr packet");
                    }
                    else
                        qITestResult_1.UpdateTestDesc("GRQ data packet is not sent next immediate to SRQ/rpr packet");
                    // Links sub result 1 to the request's global packet index and its start and
                    // stop times.
                    ModuleHelper.Map_TestResult_Index_Timing(qITestResult_1, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);
                    qITest.AddTest(qITestResult_1);

                    //4.5.1.4_2
                    if (qIMsg != null)
                    {
                        // Finds the reply to the matched request through the GeneralResponseRepD1
                        // element.
                        QIMsg qIMsgResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qIMsg, MsgDecodedEnum.GeneralResponseRepD1);
                        if (qIMsgResponse != null)
                        {
                            // Only a NACK passes; any other reply type fails, and no reply gives
                            // no result.
                            if (qIMsgResponse.msgType == MsgType.GeneralResponseNACK)
                                qITestResult_2.UpdateTestResult(TestResult.PASS);
                            else
                                qITestResult_2.UpdateTestResult(TestResult.FAIL);
                            // The reply type is recorded whatever the grade, so a FAIL shows which
                            // type arrived.
                            qITestResult_2.UpdateTestDesc("Response for GRQ packet is " + qIMsgResponse.msgType.ToString());
                            // The timing and index here come from the reply, not from the request.
                            ModuleHelper.Map_TestResult_Index_Timing(qITestResult_2, qIMsgResponse.GlobalPktIndex, qIMsgResponse.dStartTime, qIMsgResponse.dStopTime);
                        }
                        else
                        {
                            qITestResult_2.UpdateTestResult(TestResult.NORESULT);
                            qITestResult_2.UpdateTestDesc("No response was generated for GRQ packet.");
                        }
                    }
                    else
                    {
                        qITestResult_2.UpdateTestDesc("Tester unable to send GRQ packet ,Verify the setup and rerun");
                        qITestResult_2.UpdateTestResult(TestResult.NORESULT);
                    }
                    // Sub result 2 follows sub result 1 in qITest.
                    qITest.AddTest(qITestResult_2);
                }
                else
                {
                    // With no qualifying request only sub result 1 is added, with NORESULT, and
                    // the reply check never runs.
                    qITestResult_1.UpdateTestDesc("Tester unable to send GRQ data packet next immediate to SRQ/rpr packet, Verfy the setup and rerun.");
                    qITestResult_1.UpdateTestResult(TestResult.NORESULT);
                    qITest.AddTest(qITestResult_1);
                    retVal = false;
                }
            }
            catch (Exception Ex)
            {

                // Exceptions are logged and swallowed, so the method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + Ex);
            }

            return retVal;
        }

        /// <summary>
        /// This function builds the status message expected while waiting for the GRQ packet
        /// </summary>

        public StatusMessage AddStatusMsgs()
        {
            // Builds the single wait element passed to waitforvalidMsgs: a GeneralRequestTM packet
            // paired with the GeneralResponseRepD1 element.
            List<StatusMessageElement> statusmsgs = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.GeneralRequestTM, false, 1, MsgDecodedEnum.GeneralResponseRepD1);
            // Status texts for the seen and not-yet-seen states of the awaited request.
            statusMessageElement.strReceivedExpData = "Tester sent GRQ/null data packet.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to send GRQ/null data packet, please adjust the coil!";
            statusmsgs.Add(statusMessageElement);


            return new StatusMessage(statusmsgs, 1);
        }
    }


    #endregion //class methods
}
