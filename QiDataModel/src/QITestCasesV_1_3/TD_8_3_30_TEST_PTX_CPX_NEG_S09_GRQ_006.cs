/*
 * Starts tester test case 30 in the GRQ section with the byte 0x03 appended to the encoded GRQ
 * selector, captures the traffic, and grades it in two sub-tests. The validating overload looks
 * for a General Request whose decoded PT is 3, the same number appended in ExecuteTestcase, and
 * which follows a Specific Request whose PT decodes to 2. It then checks that the reply to that
 * GRQ is a CE8 packet. Verdicts are written to the test case's result object, and the bool returns
 * stay false.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;


namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// TD 8-3-30 LPP GRQ: Verify GRQ packet support - PRx, PTx, CPx, CPx+
    /// </summary>
    internal class TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_006 : iTestCase
    {

        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// testCase is not set here and must be assigned before ExecuteTestcase or ValidateTest
        /// dereference it.
        /// </summary>
        public TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_006()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }



        public bool ExecuteTestcase()
        {
            bool IsSuccess = false;

            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The empty list is replaced at once by EnumDecodeV_1_3's result; the 0x03
                // appended after it is the PT value the validation searches for, so the two must
                // change together.
                List<byte> extra = new List<byte>();

                extra = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.GRQ, -1);

                extra.Add(0x03);

                ObjComm.StartTestCase_V_1_3(30, CoilType.DUT_4_POINT_COIL, SectionID.S09_GRQ, false, true,extra);

                // Coil placement prompt, a WaitFor(500) pause, then a continue-power prompt, in
                // that order, before capture starts.
                ObjComm.Pol_UserInteractions(TestAction.DutCoilNonStandardDistance, CoilType.REF_COIL, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.ContinuePower, CoilType.DUT_4_POINT_COIL, true, true);

                // Waits for the single GRQ prompt from AddStatusMsgs, bounded by the two-minute
                // timing parameter; the stored messages become the helper read at index 0.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.DUT_4_POINT_COIL));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return IsSuccess;
        }

        /// <summary>
        /// Runs only outside manual mode; with no stored capture the case becomes UNKNOWN
        /// unconditionally, even if it already reads PASS.
        /// </summary>
        public bool ValidateTest()
        {
            bool isSuccess = false;

            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    isSuccess = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.UNKNOWN);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return isSuccess;

        }


        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {

            bool IsSuccess = false;
            try
            {
                QITestResult qiTestSec1 = new QITestResult("TD_8_3_30 : Verify GRQ packet", 1);
                QITestResult qiTestSec2 = new QITestResult("TD_8_3_30 : Verify Response of GRQ packet", 2);

                QIMsg msgGRQ = null;

                // Scans every General Request in capture order and keeps the first whose PT is 3
                // and whose earlier RP8-category Specific Request has PT 2. Example: with GRQs
                // decoding to PT 4 then PT 3, the PT 4 one is skipped and the PT 3 one is chosen
                // only if its prior SRQ decodes to 2.
                List<QIMsg> listofMsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.GeneralRequest);

                foreach (QIMsg msg in listofMsgs)
                {
                    				QIMsgElement encoded_PT_ele= ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements,MsgDecodedEnum.PT);

                    if (encoded_PT_ele.DecodedVal==3)
                    {
                        QIMsg prevRP8 = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.SpecificRequest, MsgCategory.RP8Msg,0, msg.iMsgInd);
                        // A null lookup compares as not equal here, so a GRQ with no earlier SRQ
                        // is skipped rather than throwing.
                        if (prevRP8?.msgType == MsgType.SpecificRequest)
                        {
                          QIMsgElement  encodedRP8_PT_ele = ObjComm.objhelper.GetQIdecodedElement(prevRP8.iMsgElements, MsgDecodedEnum.PT);
                            if (encodedRP8_PT_ele?.DecodedVal == 2)
                            {
                                msgGRQ = msg;
                                break;
                            }

                        }
                    }
                }
                // A found GRQ gives PASS with its start time; the SRQ lookup is repeated only to
                // choose the description. Not found gives UNKNOWN.
                if (msgGRQ != null)
                {
                    qiTestSec1.UpdateTestResult(TestResult.PASS);
                    qiTestSec1.UpdateTestDesc("Tester sent GRQ data packet at " + ModuleHelper.FormatTime(msgGRQ.dStartTime, Units.SEC));

                    QIMsg prevRP8 = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.SpecificRequest, MsgCategory.RP8Msg,0, msgGRQ.iMsgInd);
                    if (prevRP8.msgType == MsgType.SpecificRequest)
                        qiTestSec1.UpdateTestDesc("GRQ data packet is sent next immediate to SRQ/rpr packet");
                    else
                        qiTestSec1.UpdateTestDesc("GRQ data packet is not sent next immediate to SRQ/rpr packet");

                    ModuleHelper.Map_TestResult_Index_Timing(qiTestSec1, msgGRQ.GlobalPktIndex, msgGRQ.dStartTime, msgGRQ.dStopTime);
                    qITest.AddTest(qiTestSec1);
                }
                else
                {
                    qiTestSec1.UpdateTestDesc("Tester unable to send GRQ data packet next immediate to SRQ/rpr packet, Verfy the setup and rerun.");
                    qiTestSec1.UpdateTestResult(TestResult.UNKNOWN);
                    qITest.AddTest(qiTestSec1);
                }
                // Sub-test 2 is added only when a GRQ was found: a reply of CE8 type passes, any
                // other type fails, and no reply is UNKNOWN.
                if (msgGRQ != null)
                {
                    QIMsg responseToGRQ = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, msgGRQ, MsgDecodedEnum.MsgInfoStatus);
                    if (responseToGRQ!=null)
                    {
                        //Check if CE8
                        if (responseToGRQ.msgType == QIMsgBasic.CE8Msg.msgType)
                            qiTestSec2.UpdateTestResult(TestResult.PASS);
                        else
                            qiTestSec2.UpdateTestResult(TestResult.FAIL);
                        qiTestSec2.UpdateTestDesc("Response for GRQ packet is " + responseToGRQ.msgType);
                         ModuleHelper.Map_TestResult_Index_Timing(qiTestSec2, responseToGRQ.GlobalPktIndex, responseToGRQ.dStartTime, responseToGRQ.dStopTime);
                    }
                    else
                    {
                        qiTestSec2.UpdateTestResult(TestResult.UNKNOWN);
                        qiTestSec2.UpdateTestDesc("No response was generated for GRQ packet");
                    }
                    qITest.AddTest(qiTestSec2);
                }

            }
            catch (Exception ex)
            {
                // Exceptions are only logged with the test case enum; sub-tests added before the
                // failure remain on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.CreateTestCaseConsoleMessage, testCase.TestCaseEnum + " --> ValidateTest()" + ex);
            }
            return IsSuccess;

        }

        /// <summary>
        /// One prompt for the General Request; the 1 given to StatusMessage matches that single
        /// element.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> listmsg = new List<StatusMessageElement>();

            StatusMessageElement statusMsg1 = new StatusMessageElement(MsgType.GeneralRequest, false, 1, MsgDecodedEnum.MsgInfoStatus);
            statusMsg1.strReceivedExpData = "Tester sent GRQ/null data packet.";
            statusMsg1.strNotreceivedExpData = "Tester yet to send GRQ/null data packet, please adjust the coil!";
            listmsg.Add(statusMsg1);


            return new StatusMessage(listmsg, 1);

        }
    }
}
