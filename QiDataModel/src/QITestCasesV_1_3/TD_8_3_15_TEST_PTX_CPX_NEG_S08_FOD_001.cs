/*
 * Runs one negotiation-phase test in which the tester is set up to send a series of FOD status
 * packets, then checks the logged traffic. ExecuteTestcase configures the tester and walks the
 * user through power on and off. It then waits for the packets listed by AddStatusMsgs and appends
 * the captured messages as a QIvalidationhelper. ValidateTest reads only the first captured helper
 * and records up to three sub-results on the test case's result object: the packet sequence, and
 * the replies to the second and third FOD packets. ExecuteTestcase must run first; without a
 * captured helper, validation marks the whole test NA.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_3_15_TEST_PTX_CPX_NEG_S08_FOD_001  : iTestCase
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

        /// <summary>
        /// Set by the constructor and reached by every step through the ObjComm property.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Each ExecuteTestcase run on a selected test appends one helper here, and ValidateTest
        /// reads only element 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;


        /// <summary>
        /// Fetches the tester comm config from QI_TesterCommCfg's static getter and starts with an
        /// empty capture list, so qIvalidationhelpers is not null before the first run.
        /// </summary>
        public TD_8_3_15_TEST_PTX_CPX_NEG_S08_FOD_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Drives the hardware side of the test and stores what was logged. It returns false on
        /// every path, so the outcome comes only from ValidateTest.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool blnretValue = false;
            // Start_Service and Stop_Service bracket the run and are called even when the test is
            // not selected; in that case nothing between them runs and no helper is added.
            ObjComm.Start_Service(testCase.TestId);
            // The steps inside must stay in this order. The tester is configured for test 15 with
            // a null payload before the user powers up. After the wait and the power-off prompt,
            // waitforvalidMsgs is handed the status list so it can watch for the three FOD
            // packets. Only after it returns are the messages from Getupdatedmsgs captured.
            if (testCase.TestResultObject.m_IsSelected)
            {
                //Tester configs for test case

                ObjComm.StartTestCase_V_1_3(15, CoilType.PTC_CPC, SectionID.Negotiation_S08, false, true, null);

                //asks user to place item A on the base pad
                ObjComm.Pol_UserInteractions(TestAction.PowerON, CoilType.PRC, true);

                //turn on Power
                ObjComm.WaitFor(500);

                //Start the test
                //asks the user to follow the presented instruction
                ObjComm.Pol_UserInteractions(TestAction.PowerOFF, CoilType.PTC_CPC, true);

                //Do not change any setting - just logs the packets, so delay programmed based on the Phase Time out value
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // adds the QI specific log messages..
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTC_CPC));
                     }

            //Publish  all the messages, save and close all the open files...
            ObjComm.Stop_Service(testCase.TestId);
            return blnretValue;

        }

        /// <summary>
        /// Entry point for judging the captured run. In manual mode it does nothing and returns
        /// false. Otherwise it validates against the first helper and passes the result object's
        /// own TestResult back into UpdateTestResult. With no helper it sets NA and a setup hint
        /// instead.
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
                    // Reached when ExecuteTestcase has not run on a selected test, since only that
                    // path adds a helper.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }

            return blnRetvalue;
        }

        /// <summary>
        /// Records sub-results 1 to 3 on qITest. The checks nest: a missing FOD phase, or a missing
        /// first, second or third FOD packet, adds one NA entry for that step and skips the rest.
        /// So qITest gets either one entry or three. Any exception is logged with the test id and
        /// swallowed, leaving whatever entries were already added; the return value stays false.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool blnRetValue = false;
            try
            {
                // The numbers 1, 2 and 3 passed here line up with the steps 1.1 to 1.3 that
                // follow.
                QITestResult result1 = new QITestResult("TD_8_3_15 : Verify the inserted sequence", 1);
                QITestResult result2 = new QITestResult("TD_8_3_15 : Verify the logged Response of FOD_02", 2);
                QITestResult result3 = new QITestResult("TD_8_3_15 : Verify the logged Response of FOD_03", 3);
                //1.1 : Verify the inserted sequence of FOD/rf - FOD/2- FOD/3 packets, the sequence begins from FOD/rf packet.

                // gets the QIPhase having required sequence of messages
                QIPhaseControl reportsavail = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.FODStatus, 3,  MsgDecodedEnum.FOD_Parm1);
                // Null means no Negotiation phase in the capture matched the request for FODStatus
                // packets with FOD_Parm1 and the count 3; only result1 is then added, as NA.
                if (reportsavail != null)
                {
                    QIMsg fod1 = null, fod2 = null, fod3 = null;
                    // All three lookups search only the matched phase's messages. The trailing 2
                    // and 3 select later FODStatus matches, and the first call leaves that
                    // argument out.
                    fod1 = ObjComm.objhelper.GetExpectedQIMessage(reportsavail.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.FOD_Parm1);
                    fod2 = ObjComm.objhelper.GetExpectedQIMessage(reportsavail.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.FOD_Parm1, 2);
                    fod3 = ObjComm.objhelper.GetExpectedQIMessage(reportsavail.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.FOD_Parm1, 3);

                    if (fod1 != null)
                    {
                        if (fod2 != null)
                        {
                            if (fod3 != null)
                            {
                                List<MsgType> lstmsg = new List<MsgType>();
                                
                                // Unlike the per-packet lookups, this sequence check runs over the
                                // whole capture, not just the matched phase. An empty out list
                                // counts as the three FODStatus packets being found in order. Any
                                // leftover entry makes result1 NA rather than FAIL.
                                List<QIMsg> fullsequence = ObjComm.objhelper.GetQImsgSequencefromList(qIvalidationhelper.qIMsgs, new List<MsgType>() { MsgType.FODStatus, MsgType.FODStatus, MsgType.FODStatus }, out lstmsg);
                                if (lstmsg.Count == 0)
                                {
                                    result1.UpdateTestResult(TestResult.PASS);
                                    result1.UpdateTestDesc("Tester sent the seqence of QImessages i.e, FOD/rf FOD2 FOD3");
                                }
                                else
                                {
                                    result1.UpdateTestResult(TestResult.NA);
                                    result1.UpdateTestDesc("Tester unable to send the seqence of QImessages i.e, FOD/rf FOD2 FOD3");
                                }
                                qITest.AddTest(result1);

                                //1.2 : Ensure that PRU always under any circumstance response to the FOD/2 packet with ACK or NAK

                                QIMsg responsefod2 = ObjComm.objhelper.GetQImessageResponse(reportsavail.qIMsgs, fod2, MsgDecodedEnum.Parm_Free_2);
                                // The reply is looked up within the phase using Parm_Free_2. NAK
                                // passes, and Unknown, ACK or CRP fail. Any other type sets no
                                // outcome here and only fills in the description and the packet
                                // timing.
                                if (responsefod2 != null)
                                {
                                    if (responsefod2.msgType == MsgType.NAK)
                                        result2.UpdateTestResult(TestResult.PASS);
                                    else if ((responsefod2.msgType == MsgType.Unknown) || (responsefod2.msgType == MsgType.ACK) || (responsefod2.msgType == MsgType.CRP))
                                        result2.UpdateTestResult(TestResult.FAIL);
                                       
                                    result2.UpdateTestDesc("Response for FOD/2 packet is " + responsefod2.msgType.ToString());
                                    ModuleHelper.Map_TestResult_Index_Timing(result2, responsefod2.GlobalPktIndex, responsefod2.dStartTime, responsefod2.dStopTime);
                                }
                                else
                                {
                                    result2.UpdateTestResult(TestResult.NA);
                                    result2.UpdateTestDesc("No response was generated for FOD/2 packet, verify the setup and rerun");
                                }
                                qITest.AddTest(result2);

                                //1.3 : Ensure that PRU always under any circumstance response to the FOD/3 packets with ACK or NAK

                                QIMsg responsefod3 = ObjComm.objhelper.GetQImessageResponse(reportsavail.qIMsgs, fod3, MsgDecodedEnum.Parm_Free_2);
                                // The same rule as for FOD/2, applied to the reply to the third
                                // packet.
                                if (responsefod3 != null)
                                {
                                    if (responsefod3.msgType == MsgType.NAK)
                                        result3.UpdateTestResult(TestResult.PASS);
                                    else if ((responsefod3.msgType == MsgType.Unknown) || (responsefod3.msgType == MsgType.ACK) || (responsefod3.msgType == MsgType.CRP))
                                        result3.UpdateTestResult(TestResult.FAIL);

                                    result3.UpdateTestDesc("Response for FOD/3 packet is " + responsefod3.msgType.ToString());
                                    ModuleHelper.Map_TestResult_Index_Timing(result3, responsefod3.GlobalPktIndex, responsefod3.dStartTime, responsefod3.dStopTime);
                                }
                                else
                                {
                                    result3.UpdateTestResult(TestResult.NA);
                                    result3.UpdateTestDesc("No response was generated for FOD/3 packet, verify the setup and rerun");
                                }
                                qITest.AddTest(result3);
                            }
                            else
                            {
                                // The phase and the first two packets were found but not the
                                // third, so only result3 is reported and results 1 and 2 are never
                                // added.
                                result3.UpdateTestResult(TestResult.NA);
                                result3.UpdateTestDesc("Tester unable to send FOD/3 packet,Verify the set up and rerun");
                                qITest.AddTest(result3);
                            }
                        }
                        else
                        {
                            // Only result2 is added; the sequence check and both reply checks are
                            // skipped.
                            result2.UpdateTestResult(TestResult.NA);
                            result2.UpdateTestDesc("Tester unable to send FOD/2 packet,Verify the set up and rerun");
                            qITest.AddTest(result2);
                        }
                    }
                    else
                    {
                        result1.UpdateTestResult(TestResult.NA);
                        result1.UpdateTestDesc("Tester unable to send FOD/1 packet,Verify the set up and rerun");
                        qITest.AddTest(result1);
                    }
                }
                else
                {
                    result1.UpdateTestResult(TestResult.NA);
                    result1.UpdateTestDesc("Tester unable to send sequnce of FOD/rf - FOD/2 - FOD/3 packets, Verify the setup and rerun");
                    qITest.AddTest(result1);
                }
            }

            catch (Exception ex)
            {
                // Writes to the framework debug log at ERROR level and stops the exception here,
                // so a failure midway leaves a partial set of entries in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return blnRetValue;
        }
        /// <summary>
        /// Builds the watch list that ExecuteTestcase hands to waitforvalidMsgs. It holds one
        /// element per FODStatus packet, numbered 1 to 3 through the third constructor argument,
        /// each with the text shown when that packet has or has not yet been seen.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> s = new List<StatusMessageElement>();


            StatusMessageElement msgElement = new StatusMessageElement(MsgType.FODStatus, false, 1, MsgDecodedEnum.Parm_Free_2);
            msgElement.strReceivedExpData = "Tester sent FOD/rf data packet.";
            msgElement.strNotreceivedExpData = "Tester yet to send FOD/rf data packet, please adjust the coil!";
            s.Add(msgElement);


            StatusMessageElement msgElement1 = new StatusMessageElement(MsgType.FODStatus, false, 2, MsgDecodedEnum.Parm_Free_2);
            msgElement1.strReceivedExpData = "Tester sent FOD/2 data packet.";
            msgElement1.strNotreceivedExpData = "Tester yet to send FOD/2 data packet, please adjust the coil!";
            s.Add(msgElement1);

            StatusMessageElement msgElement2 = new StatusMessageElement(MsgType.FODStatus, false, 3, MsgDecodedEnum.Parm_Free_2);
            msgElement2.strReceivedExpData = "Tester sent FOD/3 data packet";
            msgElement2.strNotreceivedExpData = "Tester yet send FOD/3 data packet, please adjust the coil!";
            s.Add(msgElement2);

            // The 3 matches the number of elements added to s, so adding or removing a packet
            // means changing both.
            StatusMessage statusMsg = new StatusMessage(s, 3);
            return statusMsg;
        }

    }
}
