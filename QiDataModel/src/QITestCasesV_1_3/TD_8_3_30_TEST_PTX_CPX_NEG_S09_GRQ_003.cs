/*
 * Runs a negative test on the PTX coil in section SD09. It appends request code 49 to the decoded
 * GRQ payload, starts the tester with it, cycles the coil out and back in, and keeps the captured
 * message log. ExecuteTestcase must run first, since it fills the qIvalidationhelpers list that
 * ValidateTest reads. Validation picks the first general request with code 49 whose earlier
 * QOCR2PR_PHM_ILC_TM application packet decodes to 2, records that as sub result 1, then grades
 * the type of its reply as sub result 2. AddStatusMsgs supplies the condition the capture waits
 * for.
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
    /// Variant that sends a request with code 49, labelled cap. Unlike the other variants, it
    /// expects a general response packet rather than a NACK as the reply.
    /// </summary>
    class TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_003 : iTestCase
    {
        #region Private data memebers
        /// <summary>
        /// Tester communication object fetched in the constructor; every send, wait and message
        /// lookup in this class goes through it, and the ObjComm setter can replace it before a
        /// run.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Supplied through testCase; ExecuteTestcase and ValidateTest read its TestId, selection
        /// flag and result object, so it must be set before either runs.
        /// </summary>
        private TestCaseDetails testObj = null;
        #region Test data variables

        /// <summary>
        /// Captured message sets, one appended per selected run of ExecuteTestcase; ValidateTest
        /// reads only the entry at index 0.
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
        public TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_003()
        {

            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Created here so ExecuteTestcase can append to it without a null check.
            _qivalidation = new List<QIvalidationhelper>();
        }


        /// <summary>
        /// Sends the request and captures traffic but grades nothing; grading is left to
        /// ValidateTest, and retVal is returned still false.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            // Start_Service and the Stop_Service below use the same test id string, and the stop
            // runs even when the test is not selected, so the pair stays balanced.
            this.ObjComm.Start_Service(testCase.TestId.ToString());

            // When the test is not selected nothing is sent or captured, the list stays empty, and
            // a later automatic ValidateTest records NORESULT.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> messages = new List<byte>();
                // The empty list allocated above is replaced by the decoded GRQ bytes, which form
                // the start of the payload.
                messages = this.ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.GRQ);
                // Request code 49 is appended to the payload; the search below must use the same
                // value.
                messages.Add(49);

                // The payload handed over here is the decoded GRQ bytes followed by code 49,
                // together with the coil, section and flags.
                this.ObjComm.StartTestCase_V_1_3(30, CoilType.COIL_PTX, SectionID.SD09, false, true, messages);
                // The inserted coil is removed first and the PTX coil goes in only after the
                // WaitFor pause, so the capture below covers traffic after a fresh insertion.
                this.ObjComm.Pol_UserInteractions(TestAction.TA_REMOVE, CoilType.COIL_INSERTED);
                this.ObjComm.WaitFor(500);
                this.ObjComm.Pol_UserInteractions(TestAction.TA_INSERT, CoilType.COIL_PTX);
                // Blocks until one general request is seen or the two-minute limit runs out.
                this.ObjComm.waitforvalidMsgs(10, this.ObjComm.QITimingParameters._2_MinutesDelay, this.ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The capture is stored whether or not the wait ended on a match, tagged with no
                // compliance subtest and the PTX coil; a second run on the same instance adds an
                // entry that ValidateTest does not read.
                qIvalidationhelpers.Add(new QIvalidationhelper(this.ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_PTX));
            }
            this.ObjComm.Stop_Service(testCase.TestId.ToString());
            return retVal;


        }

        /// <summary>
        /// Grades the first capture only when manual mode is off; in manual mode the result object
        /// is left untouched and false is returned.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;

            if (!ModuleHelper.IsManualMode)
            {

                // With no captured set, the overall result is set to no result.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Sub results are added to the test's own result object, after which its
                    // current TestResult is passed back through UpdateTestResult.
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
        /// Builds two numbered sub results on qITest: 1 for locating the code-49 request after a
        /// code-2 packet, 2 for the type of its reply. Sub result 2 is added only when the request
        /// is found.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            try
            {
                QITestResult qITestResult_1, qITestResult_2;
                qITestResult_1 = new QITestResult("TD_8_3_30 : Verify GRQ/cap packet", 1);
                qITestResult_2 = new QITestResult("TD_8_3_30 : Verify Response of GRQ/cap packet", 2);
                QIMsg qIMsg = null;
                //4.5.1.4_1
                List<QIMsg> tempQImsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.GeneralRequestTM);
                // Candidates are scanned in capture order, and the loop breaks on the first that
                // meets both conditions, so later matches are ignored.
                foreach (QIMsg qMsg in tempQImsgs)
                {
                    QIMsgElement qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(qMsg.iMsgElements, MsgDecodedEnum.GeneralRequestCodeD1);
                    // Requests with any other code are skipped, even if one precedes a valid
                    // match.
                    if (qIMsgElement.DecodedVal == 49)
                    {
                        // Looks back from this request's iMsgInd for an earlier application packet
                        // of type QOCR2PR_PHM_ILC_TM.
                        QIMsg qIMsg1 = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.QOCR2PR_PHM_ILC_TM, MsgCategory.APP, 0, qMsg.iMsgInd);
                        // A missing result, or one of another type, drops this candidate and the
                        // loop moves to the next request.
                        if (qIMsg1 != null && qIMsg1.msgType == MsgType.QOCR2PR_PHM_ILC_TM)
                        {
                            // The code is read from the earlier packet with the same
                            // GeneralRequestCodeD1 element used for the request itself.
                            QIMsgElement qIMsgElement1 = ObjComm.objhelper.GetQIdecodedElement(qIMsg1.iMsgElements, MsgDecodedEnum.GeneralRequestCodeD1);
                            // The preceding packet must carry code 2, the same rule used by the
                            // other variants.
                            if (qIMsgElement1 != null && qIMsgElement1.DecodedVal == 2)
                            {
                                qIMsg = qMsg;
                                break;
                            }
                        }
                    }
                }
                // Example: requests coded 2, 49 and 49, where only the third follows a code-2
                // packet, leave qIMsg on the third; the first fails the code check and the second
                // the preceding-packet check.
                if (qIMsg != null)
                {
                    qITestResult_1.UpdateTestResult(TestResult.PASS);
                    // The description carries the request's start time, formatted by FormatTime in
                    // Units._time.
                    qITestResult_1.UpdateTestDesc("Tester sent GRQ/cap data packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units._time));

                    QIMsg qIMsg1 = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.QOCR2PR_PHM_ILC_TM, MsgCategory.APP, 0, qIMsg.iMsgInd);
                    // This is a repeat of the loop lookup, so the "not sent next" text is never
                    // reached for a found packet.
                    if (qIMsg1.msgType == MsgType.QOCR2PR_PHM_ILC_TM)
                    {
                        qITestResult_1.UpdateTestDesc("GRQ/cap data packet is sent next immediate to SRQ/rpr packet");
                    }
                    else
                        qITestResult_1.UpdateTestDesc("GRQ/cap data packet is not sent next immediate to SRQ/rpr packet");
                    // Sub result 1 is tied to the request packet's global index and its start and
                    // stop times.
                    ModuleHelper.Map_TestResult_Index_Timing(qITestResult_1, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);
                    qITest.AddTest(qITestResult_1);

                    //4.5.1.4_2
                    if (qIMsg != null)
                    {
                        // The reply is looked up from the found request using the
                        // GeneralResponseRepD1 element.
                        QIMsg qIMsgResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qIMsg, MsgDecodedEnum.GeneralResponseRepD1);
                        if (qIMsgResponse != null)
                        {
                            // Pass requires a general response packet, not a NACK; any other type
                            // fails.
                            if (qIMsgResponse.msgType == MsgType.GeneralResponseTM)
                                qITestResult_2.UpdateTestResult(TestResult.PASS);
                            else
                                qITestResult_2.UpdateTestResult(TestResult.FAIL);
                            // The actual reply type is written even on FAIL, so the log shows what
                            // came back in place of a general response.
                            qITestResult_2.UpdateTestDesc("Response for GRQ/cap packet is " + qIMsgResponse.msgType.ToString());
                            // Sub result 2 points at the reply packet, not at the request.
                            ModuleHelper.Map_TestResult_Index_Timing(qITestResult_2, qIMsgResponse.GlobalPktIndex, qIMsgResponse.dStartTime, qIMsgResponse.dStopTime);
                        }
                        else
                        {
                            // No reply at all gives NORESULT rather than FAIL.
                            qITestResult_2.UpdateTestResult(TestResult.NORESULT);
                            qITestResult_2.UpdateTestDesc("No response was generated for GRQ/cap packet");
                        }
                    }
                    else
                    {
                        qITestResult_2.UpdateTestDesc("Tester unable to send GRQ/cap packet ,Verify the setup and rerun");
                        qITestResult_2.UpdateTestResult(TestResult.NORESULT);
                    }
                    // Added after sub result 1, so the two appear in qITest in order 1, 2.
                    qITest.AddTest(qITestResult_2);
                }
                else
                {
                    // With no qualifying request only sub result 1 is added, as NORESULT, and the
                    // reply is never checked.
                    qITestResult_1.UpdateTestDesc("Tester unable to send GRQ/cap data packet next immediate to SRQ/rpr packet, Verfy the setup and rerun.");
                    qITestResult_1.UpdateTestResult(TestResult.NORESULT);
                    qITest.AddTest(qITestResult_1);
                    retVal = false;
                }
            }
            catch (Exception Ex)
            {

                // Any exception leaves only the sub results already added, and returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + Ex);
            }

            return retVal;
        }

        /// <summary>
        /// This function builds the status message expected while waiting for the GRQ/cap packet
        /// </summary>

        public StatusMessage AddStatusMsgs()
        {
            // Builds the single wait element handed to waitforvalidMsgs in ExecuteTestcase: a
            // GeneralRequestTM packet paired with the GeneralResponseRepD1 element.
            List<StatusMessageElement> statusmsgs = new List<StatusMessageElement>();
            // Same wait condition as the other variants; only the status texts differ.
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.GeneralRequestTM, false, 1, MsgDecodedEnum.GeneralResponseRepD1);

            // The two texts differ only by received state; both name GRQ/CAP to match the code-49
            // request sent.
            statusMessageElement.strReceivedExpData = "Tester sent GRQ/CAP data packet.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to send GRQ/CAP data packet, please adjust the coil!";
            statusmsgs.Add(statusMessageElement);


            return new StatusMessage(statusmsgs, 1);
        }
    }


    #endregion //class methods
}
