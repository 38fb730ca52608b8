/*
 * Runs a negotiation-phase test in which the tester sends one packet of a reserved type, picked at
 * random on each run, and checks how the receiver answers it. ExecuteTestcase picks the type and
 * builds the payload from it. It then drives the user through power on and off, waits for that
 * packet and stores the captured log. ValidateTest looks for the reserved packet preceded by a
 * SpecificRequest whose Parm_Static_1 decodes to 2, then judges the reply to it. The chosen type
 * is held in the reserved field, so ExecuteTestcase must run on a selected test before
 * AddStatusMsgs or ValidateTest read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_3_22_TEST_PTX_CPX_NEG_S08_RNP_001:iTestCase
    {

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
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Each selected run appends one helper, and ValidateTest reads only element 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Starts empty, and reserved.First() throws InvalidOperationException until
        /// ExecuteTestcase fills it. Only the first entry is ever used.
        /// </summary>
        List<MsgType> reserved = new List<MsgType>();
        /// <summary>
        /// Fetches the comm config from QI_TesterCommCfg's static getter and creates the empty
        /// capture list.
        /// </summary>
        public TD_8_3_22_TEST_PTX_CPX_NEG_S08_RNP_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Returns false on every path. Start_Service and Stop_Service run even when the test is
        /// not selected, and then no helper is stored.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool blnretValue = false;
            ObjComm.Start_Service(testCase.TestId);


            if (testCase.TestResultObject.m_IsSelected)
            {

                // The pick is made fresh on each selected run and overwrites the field.
                reserved = ObjComm.objhelper.getRandomReservedPacket();
                // The tester payload is the type byte first, then the bytes UpdatePayload returns
                // for that type. It is passed as the last argument to StartTestCase_V_1_3 for test
                // 22.
                List<byte> payload = new List<byte>();
                payload.Add((byte)reserved.First());
                payload.AddRange(ObjComm.objhelper.UpdatePayload((byte)reserved.First()));
                //Tester configs for test case
                ObjComm.StartTestCase_V_1_3(22, CoilType.PTC_CPC, SectionID.Negotiation_S08, false, true,payload);

                //asks user to place item A on the base pad
                ObjComm.Pol_UserInteractions(TestAction.PowerON, CoilType.PRC, true);

                //turn on Power
                ObjComm.WaitFor(500);


                //Start the test
                //asks the user to follow the presented instruction
                ObjComm.Pol_UserInteractions(TestAction.PowerOFF, CoilType.PTC_CPC, true);

                //Do not change any setting - just logs the packets, so delay programmed based on the Phase Time out value
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());


                // adds the QI specific log messages..
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTC_CPC));
            }
            //Publish  all the messages, save and close all the open files...
            ObjComm.Stop_Service(testCase.TestId);
            return blnretValue;

        }

        /// <summary>
        /// Skipped in manual mode. Otherwise it validates the first stored capture, or sets NA with
        /// a setup hint when nothing was captured.
        /// </summary>
        public bool ValidateTest()
        {
            bool blnRetvalue = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    blnRetvalue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return blnRetvalue;
        }
        /// <summary>
        /// Adds one entry, NA, when no suitable reserved packet is found, and two entries
        /// otherwise. Exceptions, including First() on an empty reserved list, are logged and
        /// swallowed, and the method returns false either way.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool blnRetValue = false;
            try
            {
                QITestResult qi = new QITestResult("TD_8_3_22 : Verify Reserved packet", 1);
                QITestResult response = new QITestResult("TD_8_3_22 : Verify Response of Reserved packet", 2);
                QIMsg mReserved = null;
                // Collects every captured message whose type equals the chosen reserved type, in
                // capture order.
                List<QIMsg> reservedMsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType.Equals(reserved.First()));
                // 1.1 Verify the Reserved packet follows eventual RPR request packet in Negotiation Phase
                foreach (QIMsg item in reservedMsgs)
                {
                    QIMsg prevQIMsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.SpecificRequest, MsgCategory.I, 0, item.iMsgInd);
                    if (prevQIMsg.msgType == MsgType.SpecificRequest)
                    {
                        QIMsgElement qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(prevQIMsg.iMsgElements, MsgDecodedEnum.Parm_Static_1);
                        if (qIMsgElement?.DecodedVal == 2)
                        {
                            mReserved = item;
                            break;
                        }
                    }
                }

                if (mReserved != null)
                {
                    qi.UpdateTestResult(TestResult.PASS);
                    qi.UpdateTestDesc("Tester sent Reserved data packet at " + ModuleHelper.FormatTime(mReserved.dStartTime));
                    // Repeats the lookup from the loop, here only to choose the wording of the
                    // extra description.
                    QIMsg prevQIMsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.SpecificRequest, MsgCategory.I, 0, mReserved.iMsgInd);
                    if (prevQIMsg.msgType == MsgType.SpecificRequest)
                        qi.UpdateTestDesc("Reserved data packet is sent next immediate to SRQ/rpr packet");
                    else
                        qi.UpdateTestDesc("Reserved data packet is not sent next immediate to SRQ/rpr packet");
                    ModuleHelper.Map_TestResult_Index_Timing(qi, mReserved.GlobalPktIndex, mReserved.dStartTime, mReserved.dStopTime);
                    qITest.AddTest(qi);

                    //1.2.Ensure that PRU always under any circumstance response to the Reserved packets with ACK or NAK.
                    QIMsg response1 = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, mReserved, MsgDecodedEnum.Parm_Free_2);
                    // NAK passes; Unknown, ACK or CRP fail; any other reply type is NA. The type
                    // name and packet timing are recorded in every case.
                    if (response1 != null)
                    {
                        if (response1.msgType == MsgType.NAK)
                            response.UpdateTestResult(TestResult.PASS);
                        else if ((response1.msgType == MsgType.Unknown) || (response1.msgType == MsgType.ACK) || (response1.msgType == MsgType.CRP))
                            response.UpdateTestResult(TestResult.FAIL);
                        else
                        response.UpdateTestResult(TestResult.NA);
                        response.UpdateTestDesc("Response for Reserved packet is " + response1.msgType.ToString());
                        ModuleHelper.Map_TestResult_Index_Timing(response, response1.GlobalPktIndex, response1.dStartTime, response1.dStopTime);

                    }
                    else
                    {
                        response.UpdateTestResult(TestResult.NA);
                        response.UpdateTestDesc("No response was generated for Reserved packet, verify the setup and rerun");
                    }
                    qITest.AddTest(response);
                }
                else
                {
                    // No candidate met the SpecificRequest rule, so only the first entry is added
                    // and the reply check never runs.
                    qi.UpdateTestDesc("Could not find Reserved data packet next immediate to SRQ/rpr packet");
                    qi.UpdateTestResult(TestResult.NA);
                    qITest.AddTest(qi);
                }
            }
            catch (Exception ex)
            {
                // Writes to the framework debug log at ERROR level with the test id.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return blnRetValue;
        }
        /// <summary>
        /// Builds the watch list for waitforvalidMsgs: one element for the chosen reserved type,
        /// with the count 1 passed to StatusMessage to match. It reads reserved.First(), so it
        /// works only after the random pick in ExecuteTestcase.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> s = new List<StatusMessageElement>();

            //Addes the messages for the RND0 TO RND6 Type messages
            StatusMessageElement msgElement = new StatusMessageElement(reserved.First(), false, 1, MsgDecodedEnum.Parm_Free_2);
            msgElement.strReceivedExpData = string.Format("Tester sent {0} data packet.", reserved.First());
            msgElement.strNotreceivedExpData = string.Format("Tester yet to send {0} data packet, please adjust the coil!", reserved.First());
            s.Add(msgElement);

            StatusMessage statusMsg = new StatusMessage(s, 1);
            return statusMsg;
        }
    }
}
