/*
 * Runs one Qi test case in two phases that share the qIvalidationhelpers list. ExecuteTestcase
 * sends a tester Specific Request packet carrying request byte 0xF4 and one random byte, issues
 * two operator interactions, waits for a status condition, and stores the captured messages.
 * ValidateTest reads only the first stored capture. It finds the earliest Specific Request with
 * request value 244 that has a preceding CFG/ep packet, then grades the receiver's reply into up
 * to two subresults. Execution must come first, or validation reports no response.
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
    internal class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_013 : iTestCase
    {


        #region Collection of TestCases

        #region Global Variables
        /// <summary>
        /// Obtained once in the constructor, this object carries every send, wait and decode call
        /// used by both phases.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Each run of ExecuteTestcase appends one capture here. Only index 0 is validated, and an
        /// empty list counts as nothing captured.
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
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        #endregion

        #region Constructor

        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_013()
        {

            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();

        }


        #endregion


        #region Methods

        public bool ExecuteTestcase()
        {
            bool iReturn = false;
            // Start_Service and Stop_Service bracket the run with the test id, and Stop_Service
            // runs whether or not the case is selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // An unselected case sends and captures nothing, so the list stays empty and automatic
            // validation reports Fail_NoResponse.
            if (testCase.TestResultObject.m_IsSelected)
            {

                List<byte> iErrorBytes = new List<byte>();
                // The packet bytes are the decoded SRQ bytes, then 0xF4, then one random byte, for
                // example [SRQ bytes…, 0xF4, r].
                iErrorBytes = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                iErrorBytes.Add(0xF4);
                iErrorBytes.Add(ObjComm.objhelper.getrandomData(1)[0]);
                ObjComm.StartTestCase_V_1_3(9, CoilType.TX, SectionID.New, true, true, iErrorBytes);
                ObjComm.Pol_UserInteractions(TestAction.Adjustment_PlaceRx, CoilType.RX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveObject, CoilType.TX);
                // Blocks until the status condition from AddStatusMsgs is met or the one-minute
                // delay passes, and only then snapshots the messages.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The capture is tagged with the NONE subtest and the TX coil, and validation
                // reads its qIMsgs.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX));

            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return iReturn;
        }
        public bool ValidateTest()
        {
            bool iReturn = false;

            // In manual mode nothing is graded here and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload adds the subresults to the object, and its own current
                    // TestResult is then passed back to UpdateTestResult.
                    iReturn = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);

                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.Fail_NoResponse);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");

                }
            }


            return iReturn;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool Result = false;
            try
            {
                // Two subresults are built: 1 for the request packet itself and 2 for the
                // receiver's reply to it.
                QITestResult iSRQX = new QITestResult("TD_8_3_9 : Verify Specific Request/Prop packet", 1);
                QITestResult iResponse = new QITestResult("TD_8_3_9 : Verify the Response of Specific Request/Prop packet", 2);

                QIMsg iMsg = null;
                // Only Specific Request messages are searched, in captured order.
                List<QIMsg> iMsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.SpecificRequest);


                // Selects the first Specific Request whose request value decodes to 244, the 0xF4
                // sent during execution, and that has a preceding CFG/ep message found through
                // GetPrevQImessage. The break keeps the earliest match.
                foreach (QIMsg Msg in iMsgs)
                {
                    QIMsgElement iele = ObjComm.objhelper.GetQIdecodedElement(Msg.iMsgElements, MsgDecodedEnum.srq_req_value);
                    if (iele.DecodedVal == 244)
                    {
                        QIMsg iPrevMsg_Cfgavg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFGep, MsgCategory.OUI_0x000857, 0, Msg.iMsgInd);
                        if (iPrevMsg_Cfgavg != null && iPrevMsg_Cfgavg.msgType == MsgType.CFGep)
                        {
                            iMsg = Msg;
                            break;
                        }
                    }
                }
                if (iMsg != null)
                {
                    QIMsgElement iele = ObjComm.objhelper.GetQIdecodedElement(iMsg.iMsgElements, MsgDecodedEnum.srq_req_value);
                    if (iele.DecodedVal == 244)
                    {
                        iSRQX.UpdateTestResult(TestResult.PASS);
                        // ParamValue is printed in hex, so a value of 244 reads as "0xF4" in the
                        // description.
                        iSRQX.UpdateTestDesc("Tester sent SRQ/prop data packet with request field as 0x" + iele.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(iMsg.dStartTime, Units.SECONDS));
                    }
                    else
                    {
                        iSRQX.UpdateTestResult(TestResult.Fail_NoResponse);
                        iSRQX.UpdateTestDesc("Tester unable to send SRQ/prop data packet");
                    }
                    // Links the subresult to the packet's global index and start and stop times.
                    ModuleHelper.Map_TestResult_Index_Timing(iSRQX, iMsg.GlobalPktIndex, iMsg.dStartTime, iMsg.dStopTime);

                    QIMsg iPrevcfgavg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFGep, MsgCategory.OUI_0x000857, 0, iMsg.iMsgInd);
                    if (iPrevcfgavg.msgType == MsgType.CFGep) iSRQX.UpdateTestDesc("SRQ/prop data packet is sent next immediate to CFG/ep packet");
                    else iSRQX.UpdateTestDesc("SRQ/prop data packet is not sent next immediate to CFG/ep packet");
                    qITest.AddTest(iSRQX);


                    if (iMsg != null)
                    {
                        // Looks up the message answering iMsg, and pt_invalid_request_0D is passed
                        // as the decoded element for that lookup.
                        QIMsg iPrevMsg_Response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, iMsg, MsgDecodedEnum.pt_invalid_request_0D);

                        if (iPrevMsg_Response != null)
                        {
                            // PTnack passes. PTunknownPkt, PTinvalidRsp and CPTiNACK grade as
                            // WARNING, and any other reply type fails.
                            if (iPrevMsg_Response.msgType == MsgType.PTnack)
                                iResponse.UpdateTestResult(TestResult.PASS);
                            else if (iPrevMsg_Response.msgType == MsgType.PTunknownPkt || iPrevMsg_Response.msgType == MsgType.PTinvalidRsp || iPrevMsg_Response.msgType == MsgType.CPTiNACK)
                                iResponse.UpdateTestResult(TestResult.WARNING);
                            else
                                iResponse.UpdateTestResult(TestResult.Fail_NoResponse);

                            iResponse.UpdateTestDesc("Response for SRQ/prop packet is " + iPrevMsg_Response.msgType.ToString());
                            ModuleHelper.Map_TestResult_Index_Timing(iResponse, iPrevMsg_Response.GlobalPktIndex, iPrevMsg_Response.dStartTime, iPrevMsg_Response.dStopTime);
                        }
                        else
                        {
                            iResponse.UpdateTestResult(TestResult.Fail_NoResponse);
                            iResponse.UpdateTestDesc("No response was generated for SRQ/prop packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        iResponse.UpdateTestDesc("Tester unable to send SRQ/prop packet ,Verify the setup and rerun");
                        iResponse.UpdateTestResult(TestResult.Fail_NoResponse);
                    }



                    // The response subresult is added only when a qualifying request was found.
                    // Otherwise only the failed request subresult is added.
                    qITest.AddTest(iResponse);
                }
                else
                {
                    iSRQX.UpdateTestDesc("Tester unable to send SRQ/prop data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
                    iSRQX.UpdateTestResult(TestResult.Fail_NoResponse);
                    qITest.AddTest(iSRQX);
                }

            }
            catch (Exception ex)
            {
                // The exception is logged with the test id, and any subresults added before it
                // stay in qITest while Result is returned as false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, testCase.TestId + "  --> ValidateTest()" + ex);
            }

            return Result;
        }
        /// <summary>
        /// Builds the condition waited on during capture: a single element keyed on
        /// SpecificRequest, with messages for the received and not-yet-received cases.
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
