/*
 * Runs one GRQ compliance check with a PTX coil. ExecuteTestcase starts the tester with a GRQ
 * request and has the user reseat the coil. It then waits for the status message that
 * AddStatusMsgs builds and stores the captured messages in qIvalidationhelpers. ValidateTest must
 * run afterwards, because it reads that list: it looks for a GRQ request with code 2 that follows
 * a QOCR2PR_PHM_ILC_TM message, and records whether the request was sent and whether the reply was
 * a NACK. Exceptions during validation are logged rather than rethrown.
 */
using AppFrameWork;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_005 : iTestCase
    {
        #region Private data memebers
        /// <summary>
        /// Tester communication object, obtained once in the constructor; every tester call in this
        /// class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        #region Test data variables

        /// <summary>
        /// Captured message sets; ExecuteTestcase appends one entry per selected run, and
        /// ValidateTest reads only the first entry.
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
        public TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_005()
        {

            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }


        public bool ExecuteTestcase()
        {
            bool retVal = false;
            // Start_Service and Stop_Service bracket the run with the test id; Stop_Service runs
            // even when the test is not selected.
            this.ObjComm.Start_Service(testCase.TestId.ToString());

            // An unselected test adds no helper, so a later non-manual ValidateTest reports
            // NORESULT.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> messages = new List<byte>();
                // The request bytes are the GRQ enum decoding followed by 2, the same value that
                // validation later requires in GeneralRequestCodeD1.
                messages = this.ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.GRQ);
                messages.Add(2);

                this.ObjComm.StartTestCase_V_1_3(30, CoilType.COIL_PTX, SectionID.SD09, false, true, messages);
                // The inserted coil is removed and, after WaitFor(500), the PTX coil is inserted,
                // so capture covers a fresh placement.
                this.ObjComm.Pol_UserInteractions(TestAction.TA_REMOVE, CoilType.COIL_INSERTED);
                this.ObjComm.WaitFor(500);
                this.ObjComm.Pol_UserInteractions(TestAction.TA_INSERT, CoilType.COIL_PTX);
                // Waits for the GRQ status built by AddStatusMsgs, bounded by the two-minute
                // timing parameter; 10 and iFWmsupdateCount are passed as they stand.
                this.ObjComm.waitforvalidMsgs(10, this.ObjComm.QITimingParameters._2_MinutesDelay, this.ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Snapshots the messages collected so far, tagged with subtest NONE and coil PTX,
                // for ValidateTest.
                qIvalidationhelpers.Add(new QIvalidationhelper(this.ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_PTX));
            }
            this.ObjComm.Stop_Service(testCase.TestId.ToString());
            return retVal;


        }

        public bool ValidateTest()
        {
            bool retVal = false;

            // In manual mode nothing is updated and false is returned.
            if (!ModuleHelper.IsManualMode)
            {

                if (qIvalidationhelpers.Count > 0)
                {
                    // The overall result is written back with its own TestResult only after the
                    // subresults have been added by the overload.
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
                foreach (QIMsg qMsg in tempQImsgs)
                {
                    QIMsgElement qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(qMsg.iMsgElements, MsgDecodedEnum.GeneralRequestCodeD1);
                    // A candidate qualifies only if its request code is 2 and the previous APP
                    // message of type QOCR2PR_PHM_ILC_TM before its index also decodes code 2. For
                    // example, if the first GRQ has code 2 but its predecessor has code 1, the
                    // loop moves on to the next GRQ.
                    if (qIMsgElement.DecodedVal == 2)
                    {
                        QIMsg qIMsg1 = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.QOCR2PR_PHM_ILC_TM, MsgCategory.APP, 0, qMsg.iMsgInd);
                        if (qIMsg1 != null && qIMsg1.msgType == MsgType.QOCR2PR_PHM_ILC_TM)
                        {
                            QIMsgElement qIMsgElement1 = ObjComm.objhelper.GetQIdecodedElement(qIMsg1.iMsgElements, MsgDecodedEnum.GeneralRequestCodeD1);
                            if (qIMsgElement1 != null && qIMsgElement1.DecodedVal == 2)
                            {
                                qIMsg = qMsg;
                                break;
                            }
                        }
                    }
                }
                if (qIMsg != null)
                {
                    qITestResult_1.UpdateTestResult(TestResult.PASS);
                    qITestResult_1.UpdateTestDesc("Tester sent GRQ data packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units._time));

                    // The previous message is looked up again so the description reports whether
                    // it is of the expected type.
                    QIMsg qIMsg1 = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.QOCR2PR_PHM_ILC_TM, MsgCategory.APP, 0, qIMsg.iMsgInd);
                    if (qIMsg1.msgType == MsgType.QOCR2PR_PHM_ILC_TM)
                    {
                        qITestResult_1.UpdateTestDesc("GRQ data packet is sent next immediate to SRQ/rpr packet");
                    }
                    else
                        qITestResult_1.UpdateTestDesc("GRQ data packet is not sent next immediate to SRQ/rpr packet");
                    // Links the subresult to the packet's global index and start/stop times for
                    // display.
                    ModuleHelper.Map_TestResult_Index_Timing(qITestResult_1, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);
                    qITest.AddTest(qITestResult_1);

                    //4.5.1.4_2
                    if (qIMsg != null)
                    {
                        // The reply is located through GeneralResponseRepD1 relative to the chosen
                        // request. A GeneralResponseNACK counts as PASS and any other reply type
                        // as FAIL.
                        QIMsg qIMsgResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qIMsg, MsgDecodedEnum.GeneralResponseRepD1);
                        if (qIMsgResponse != null)
                        {
                            if (qIMsgResponse.msgType == MsgType.GeneralResponseNACK)
                                qITestResult_2.UpdateTestResult(TestResult.PASS);
                            else
                                qITestResult_2.UpdateTestResult(TestResult.FAIL);
                            qITestResult_2.UpdateTestDesc("Response for GRQ packet is " + qIMsgResponse.msgType.ToString());
                            ModuleHelper.Map_TestResult_Index_Timing(qITestResult_2, qIMsgResponse.GlobalPktIndex, qIMsgResponse.dStartTime, qIMsgResponse.dStopTime);
                        }
                        else
                        {
                            // A missing reply yields NORESULT rather than FAIL.
                            qITestResult_2.UpdateTestResult(TestResult.NORESULT);
                            qITestResult_2.UpdateTestDesc("No response was generated for GRQ packet");
                        }
                    }
                    else
                    {
                        qITestResult_2.UpdateTestDesc("Tester unable to send GRQ packet ,Verify the setup and rerun");
                        qITestResult_2.UpdateTestResult(TestResult.NORESULT);
                    }
                    qITest.AddTest(qITestResult_2);
                }
                else
                {
                    // When no qualifying GRQ exists, only subresult 1 is added, marked NORESULT;
                    // subresult 2 is never recorded.
                    qITestResult_1.UpdateTestDesc("Tester unable to send GRQ data packet next immediate to SRQ/rpr packet, Verfy the setup and rerun.");
                    qITestResult_1.UpdateTestResult(TestResult.NORESULT);
                    qITest.AddTest(qITestResult_1);
                    retVal = false;
                }
            }
            catch (Exception Ex)
            {

                // Any subresults added before the exception stay on qITest, and retVal is returned
                // unchanged.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + Ex);
            }

            return retVal;
        }

        /// <summary>
        /// This function builds the status message expected while waiting for the GRQ packet
        /// </summary>

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusmsgs = new List<StatusMessageElement>();
            // A single element expects a GeneralRequestTM keyed on GeneralResponseRepD1; the texts
            // below are shown while waiting and once it arrives.
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.GeneralRequestTM, false, 1, MsgDecodedEnum.GeneralResponseRepD1);

            statusMessageElement.strReceivedExpData = "Tester sent GRQ/null data packet.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to send GRQ/null data packet, please adjust the coil!";
            statusmsgs.Add(statusMessageElement);


            // The element list and count are handed to waitforvalidMsgs in ExecuteTestcase.
            return new StatusMessage(statusmsgs, 1);
        }
    }


    #endregion //class methods
}
