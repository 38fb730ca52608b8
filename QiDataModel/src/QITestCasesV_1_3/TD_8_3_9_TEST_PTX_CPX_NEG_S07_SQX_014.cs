/*
 * Drives one tester run in which the device under test receives a specific-request packet with
 * request value 245 right after configuration, then grades what was captured. ExecuteTestcase
 * builds the packet bytes and passes them to the tester object. It then prompts the operator to
 * place and remove the receiver, waits for the SRQ, and stores the captured messages in
 * qIvalidationhelpers. ValidateTest later reads the first stored capture and writes subtests into
 * the test case's result object. The caller must assign testCase before either method runs, and
 * ExecuteTestcase must run first for any subtest to appear.
 */
using System;
using System.Collections.Generic;
using TelroTra;
using TeldeVio;
using System.Windows.Forms;
using AppFrameWork;
using QiDataModel.QITestCases;
namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Same test as the 0xF4 case, but sends and expects request value 0xF5 (245).
    /// </summary>
    internal class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_014 : iTestCase
    {


        #region Collection of TestCases

        #region Global Variables
        /// <summary>
        /// Tester link taken in the constructor; every send, wait and decode here goes through it
        /// via the ObjComm property, whose setter can replace it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Holds the test id and the result object; nothing in this class assigns it, so testCase
        /// must be set before ExecuteTestcase or ValidateTest, or the first TestId access throws a
        /// NullReferenceException.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures added by ExecuteTestcase, one per selected run; the list starts empty so
        /// ValidateTest can tell that nothing was captured.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Properties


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
        /// <summary>
        /// Replacing this list through the setter changes what ValidateTest grades, because it
        /// reads element 0 of whatever list is here.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        #endregion

        #region Constructor

        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_014()
        {

            // The tester object is fetched at construction, so ObjComm is usable before testCase
            // is assigned.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();

        }


        #endregion


        #region Methods

        public bool ExecuteTestcase()
        {
            bool iReturn = false;
            // Start_Service and Stop_Service run under the test id even when the test is not
            // selected, so an unselected test still opens and closes the service without sending
            // anything.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // An unselected test skips the exchange and leaves qIvalidationhelpers empty, which
            // ValidateTest, outside manual mode, reports as Fail_NoResponse.
            if (testCase.TestResultObject.m_IsSelected)
            {

                // The empty list made here is replaced on the next line by the header bytes
                // returned for the SRQ entry.
                List<byte> iErrorBytes = new List<byte>();
                iErrorBytes = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                // 0xF5 is 245 decimal, which ValidateTest matches; keep both in step.
                iErrorBytes.Add(0xF5);
                // getrandomData(1) is indexed at 0, so it must return at least one byte;
                // ValidateTest never checks this byte's value.
                iErrorBytes.Add(ObjComm.objhelper.getrandomData(1)[0]);
                // The prepared bytes go in as proprietary data, so the tester sends them in place
                // of its usual packet after configuration.
                ObjComm.StartTestCase_V_1_3(9, CoilType.TX, SectionID.New, true, true, iErrorBytes);
                // The receiver prompt on the RX coil comes first, then WaitFor(500), then the
                // removal prompt on the TX coil; the wait for the SRQ starts only after both
                // prompts.
                ObjComm.Pol_UserInteractions(TestAction.Adjustment_PlaceRx, CoilType.RX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveObject, CoilType.TX);
                // Waits up to one minute for the SRQ; even after a timeout the capture is stored
                // for validation.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // ValidateTest reads only index 0 of this list.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX));

            }
            // Runs whether or not the test was selected, after any capture has been stored.
            ObjComm.Stop_Service(testCase.TestId.ToString());
            // Always false; the outcome lives in TestResultObject.
            return iReturn;
        }
        /// <summary>
        /// Returns the two-argument overload's result, which that overload leaves false, so every
        /// path here returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool iReturn = false;

            // In manual mode the method returns false at once without touching the result object.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is graded, even if ExecuteTestcase ran more than once
                    // on this instance.
                    iReturn = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result object's own overall result through UpdateTestResult
                    // once the subtests have been added to it.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);

                }
                else
                {
                    // With no capture at all the test fails with a fixed message and gets no
                    // subtests.
                    testCase.TestResultObject.UpdateTestResult(TestResult.Fail_NoResponse);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");

                }
            }


            return iReturn;
        }

        /// <summary>
        /// Builds the SRQ subtest and, when a matching packet exists, the response subtest for
        /// request value 245.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Never set to true, so every call returns false; the outcome is written into qITest
            // only.
            bool Result = false;
            try
            {
                // Both subtests are created up front as numbers 1 and 2, but iResponse is attached
                // only when a matching SRQ is found.
                QITestResult iSRQX = new QITestResult("TD_8_3_9 : Verify Specific Request/Prop packet", 1);
                QITestResult iResponse = new QITestResult("TD_8_3_9 : Verify the Response of Specific Request/Prop packet", 2);

                QIMsg iMsg = null;
                // List.FindAll keeps capture order, so the first qualifying SRQ in the loop is the
                // first one in the capture.
                List<QIMsg> iMsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.SpecificRequest);


                foreach (QIMsg Msg in iMsgs)
                {
                    // The match uses DecodedVal of the request field, while the pass text below
                    // prints ParamValue in hex.
                    QIMsgElement iele = ObjComm.objhelper.GetQIdecodedElement(Msg.iMsgElements, MsgDecodedEnum.srq_req_value);
                    if (iele.DecodedVal == 245)
                    {
                        // Looks up the CFGep message of category OUI_0x000857 before this SRQ's
                        // iMsgInd; a null result means none was found.
                        QIMsg iPrevMsg_Cfgavg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFGep, MsgCategory.OUI_0x000857, 0, Msg.iMsgInd);
                        // Only an SRQ with a CFG packet before it counts as sent right after
                        // configuration.
                        if (iPrevMsg_Cfgavg != null && iPrevMsg_Cfgavg.msgType == MsgType.CFGep)
                        {
                            iMsg = Msg;
                            break;
                        }
                    }
                }
                // Without a qualifying SRQ, control goes to the else branch, which reports only
                // subtest 1, as failed.
                if (iMsg != null)
                {
                    QIMsgElement iele = ObjComm.objhelper.GetQIdecodedElement(iMsg.iMsgElements, MsgDecodedEnum.srq_req_value);
                    // Always true here, since the loop selected a message with this same value.
                    if (iele.DecodedVal == 245)
                    {
                        iSRQX.UpdateTestResult(TestResult.PASS);
                        // If ParamValue is 245, the text reads "0xF5", followed by the SRQ start
                        // time formatted in seconds.
                        iSRQX.UpdateTestDesc("Tester sent SRQ/prop data packet with request field as 0x" + iele.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(iMsg.dStartTime, Units.SECONDS));
                    }
                    else
                    {
                        iSRQX.UpdateTestResult(TestResult.Fail_NoResponse);
                        iSRQX.UpdateTestDesc("Tester unable to send SRQ/prop data packet");
                    }
                    // Ties subtest 1 to the SRQ's global packet index and its start and stop
                    // times.
                    ModuleHelper.Map_TestResult_Index_Timing(iSRQX, iMsg.GlobalPktIndex, iMsg.dStartTime, iMsg.dStopTime);

                    // Repeats the CFGep lookup the loop already made for this same message, so the
                    // "sent next immediate" text is the one written.
                    QIMsg iPrevcfgavg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFGep, MsgCategory.OUI_0x000857, 0, iMsg.iMsgInd);
                    if (iPrevcfgavg.msgType == MsgType.CFGep) iSRQX.UpdateTestDesc("SRQ/prop data packet is sent next immediate to CFG/ep packet");
                    else iSRQX.UpdateTestDesc("SRQ/prop data packet is not sent next immediate to CFG/ep packet");
                    // Subtest 1 is added before the response is examined, so it stays in qITest
                    // even if a later step throws.
                    qITest.AddTest(iSRQX);


                    // Always true here, because the enclosing branch already requires iMsg.
                    if (iMsg != null)
                    {
                        // Looks up the reply to iMsg in the same capture, passing
                        // pt_invalid_request_0D; the reply's msgType sets the grade below.
                        QIMsg iPrevMsg_Response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, iMsg, MsgDecodedEnum.pt_invalid_request_0D);

                        if (iPrevMsg_Response != null)
                        {
                            // NAK is the expected rejection; the three listed alternatives rate
                            // only a warning.
                            if (iPrevMsg_Response.msgType == MsgType.PTnack)
                                iResponse.UpdateTestResult(TestResult.PASS);
                            else if (iPrevMsg_Response.msgType == MsgType.PTunknownPkt || iPrevMsg_Response.msgType == MsgType.PTinvalidRsp || iPrevMsg_Response.msgType == MsgType.CPTiNACK)
                                iResponse.UpdateTestResult(TestResult.WARNING);
                            else
                                iResponse.UpdateTestResult(TestResult.Fail_NoResponse);

                            // The description names the reply's message type whatever grade it
                            // got, for example PTnack on a pass.
                            iResponse.UpdateTestDesc("Response for SRQ/prop packet is " + iPrevMsg_Response.msgType.ToString());
                            ModuleHelper.Map_TestResult_Index_Timing(iResponse, iPrevMsg_Response.GlobalPktIndex, iPrevMsg_Response.dStartTime, iPrevMsg_Response.dStopTime);
                        }
                        else
                        {
                            // No reply at all fails subtest 2 with a setup hint.
                            iResponse.UpdateTestResult(TestResult.Fail_NoResponse);
                            iResponse.UpdateTestDesc("No response was generated for SRQ/prop packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        iResponse.UpdateTestDesc("Tester unable to send SRQ/prop packet ,Verify the setup and rerun");
                        iResponse.UpdateTestResult(TestResult.Fail_NoResponse);
                    }



                    // Subtest 2 is added after subtest 1, so qITest receives them in the order 1
                    // then 2.
                    qITest.AddTest(iResponse);
                }
                else
                {
                    // Covers both a capture with no SRQ of value 245 and one whose SRQs lack a
                    // CFGep before them; both give the same text.
                    iSRQX.UpdateTestDesc("Tester unable to send SRQ/prop data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
                    iSRQX.UpdateTestResult(TestResult.Fail_NoResponse);
                    qITest.AddTest(iSRQX);
                }

            }
            catch (Exception ex)
            {
                // Any exception in the lookups is logged with the test id and not rethrown;
                // subtests already added stay in qITest, and the method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, testCase.TestId + "  --> ValidateTest()" + ex);
            }

            return Result;
        }
        /// <summary>
        /// Builds the wait condition that ExecuteTestcase passes to waitforvalidMsgs: one
        /// SpecificRequest element plus the prompt texts for the received and not-yet-received
        /// cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> uielements = new List<StatusMessageElement>();
            StatusMessageElement ele = new StatusMessageElement(MsgType.SpecificRequest, false, 1);
            ele.strReceivedExpData = "Tester sent SRQ/Prop data packet.";
            ele.strNotreceivedExpData = "Tester yet to send SRQ/Prop data packet, please adjust the coil!";
            uielements.Add(ele);
            return new StatusMessage(uielements, 1);

        }
        #endregion

        #endregion
    }
}
