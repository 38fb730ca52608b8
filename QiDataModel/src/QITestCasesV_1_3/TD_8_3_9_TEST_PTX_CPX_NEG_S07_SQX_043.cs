/*
 * Runs a reserved-packet test against the tester and judges the captured traffic afterwards.
 * ExecuteTestcase starts a capture and passes the tester a packet made of 0x20, the bytes from
 * getRandomSrqRequest and one random byte. It then prompts the operator, waits for that packet to
 * appear, and stores the capture as a QIvalidationhelper. ValidateTest takes the first stored
 * helper, finds the first matching packet that follows a received CFG/ep packet, and records
 * whether it was sent and how it was answered. ReservedHeader links the two steps, so
 * ExecuteTestcase must fill it before AddStatusMsgs or validation read it.
 */
using System.Collections.Generic;
using System;

using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_043 : iTestCase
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

        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Empty until ExecuteTestcase adds the getRandomSrqRequest bytes; AddStatusMsgs and
        /// ValidateTest read only index 0, which throws ArgumentOutOfRangeException while the list
        /// is empty.
        /// </summary>
        List<Byte> ReservedHeader = new List<Byte>();


        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_043()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// The returned flag stays false; the run's outcome is the helper added to
        /// qIvalidationhelpers, or no helper when the test is not selected, which ValidateTest
        /// turns into ERROR.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;

            //Start the capture.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            if (testCase.TestResultObject.m_IsSelected)
            {
                // Example: if getRandomSrqRequest returns {0x5A} and Next returns 17, the packet
                // is {0x20, 0x5A, 0x11}.
                var reserved_Packet = new List<byte>() { 0x20 };
                ReservedHeader.AddRange(ObjComm.objhelper.getRandomSrqRequest(1, true));
                reserved_Packet.AddRange(ReservedHeader);
                var randomData = new Random();
                // The upper bound 255 is exclusive, so the last byte is 0 to 254 and the cast
                // never wraps.
                reserved_Packet.Add((byte)randomData.Next(0, 255));
                // The packet is handed to the tester before the operator prompts below.
                ObjComm.StartTestCase_V_1_3(9, CoilType.REDUCED_POWER, SectionID.reserved, false, true, reserved_Packet);

                ObjComm.Pol_UserInteractions(TestAction.SelectPtx, CoilType.Full_Power); //select higher power PTX Coil
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Place, CoilType.REDUCED_POWER);
                // Waits for the element AddStatusMsgs builds, bounded by the _1_MinutesDelay
                // timing parameter; it reads ReservedHeader[0], so this call must stay after the
                // AddRange above.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The capture is stored whether or not the wait saw the packet; a missing packet
                // then shows up as ERROR in sub-result 1.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.REDUCED_POWER));
            }

            //Stop the capture.
            ObjComm.Stop_Service(testCase.TestId.ToString());

            return result;
        }

        /// <summary>
        /// Skipped in manual mode, where the result object is left untouched; otherwise only the
        /// first helper is checked, and an empty list is reported as ERROR.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;

            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    //Need to pass the qIvalidationhelper to validate the testcase.
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    //No valid messages or capture for the testcase execution, please verify the setup and retry.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }

            return result;
        }

        /// <summary>
        /// Always returns false; outcomes are recorded as sub-results on qITest, and any exception
        /// is logged and swallowed, keeping only the sub-results added before it.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;

            try
            {
                // create a subResult item inside the qITest
                QITestResult tdResult1 = new QITestResult("TD_8_3_9 : Verify Reserved packet", 1); //SubResult#1

                //Step 3: Verify Reserved packet was sent by tester next to the CFG/ep packet.
                QITestResult tdResultSub2 = new QITestResult("TD_8_3_9 : Verify the Response of Reserved packet", 2);//SubResult#2

                QIMsg reservedMsg1 = null;
                // Candidates are responsive legacy data packets whose decoded header equals
                // ReservedHeader[0]; the first one preceded by a received CFG/ep packet is taken
                // and the loop stops.
                var resQImsg = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.RESPONSIVE_LEGACY_DATA_PACKET);
                foreach (var item in resQImsg)
                {
                    var Header = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.RESPONSIVE_LEGACY_DATA_HEADER);
                    if (Header.DecodedVal == ReservedHeader[0])
                    {
                        // Looks back from the candidate's index for a received CFG/ep packet; a
                        // null result or any other type rejects the candidate.
                        var prevQImsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFG_Packet_ep, MsgCategory.RECEIVED, 0, item.iMsgInd);
                        if ((prevQImsg != null) && (prevQImsg.msgType == MsgType.CFG_Packet_ep))
                        {
                            reservedMsg1 = item;
                            break;
                        }
                    }
                }

                if (reservedMsg1 != null)
                {
                    tdResult1.UpdateTestResult(TestResult.PASS);
                    tdResult1.UpdateTestDesc("Tester sent Reserved data packet at " + ModuleHelper.FormatTime(reservedMsg1.dStartTime, Units.SECONDS), -1);

                    //verify validation parameter
                    var prevQImsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFG_Packet_ep, MsgCategory.RECEIVED, 0, reservedMsg1.iMsgInd);
                    if (prevQImsg.msgType == MsgType.CFG_Packet_ep)
                        tdResult1.UpdateTestDesc("Reserved data packet is sent next immediate to CFG/ep packet", -1);
                    else
                        tdResult1.UpdateTestDesc("Reserved data packet is not sent next immediate to CFG/ep packet", -1);
                    // Links sub-result 1 to the packet's global index and its start and stop
                    // times.
                    ModuleHelper.Map_TestResult_Index_Timing(tdResult1, reservedMsg1.GlobalPktIndex, reservedMsg1.dStartTime, reservedMsg1.dStopTime);
                    qITest.AddTest(tdResult1);

                    //Step 5: Monitor the system response to the Reserved Packet
                    if (reservedMsg1 != null)
                    { //SubStep 5.1
                        var promptqMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, reservedMsg1, MsgDecodedEnum.Response_type);
                        if (promptqMsg != null)
                        {
                            // ACK gives PASS; NAK and the optional ACK or NACK give INFORMATIVE;
                            // any other response type gives ERROR.
                            if (promptqMsg.msgType == MsgType.ACK)
                                tdResultSub2.UpdateTestResult(TestResult.PASS);
                            else if (promptqMsg.msgType == MsgType.NAK || promptqMsg.msgType == MsgType.MsgACK_Optional || promptqMsg.msgType == MsgType.MsgNACK_Optional)
                                tdResultSub2.UpdateTestResult(TestResult.INFORMATIVE);
                            else
                                tdResultSub2.UpdateTestResult(TestResult.ERROR);

                            tdResultSub2.UpdateTestDesc("Response for Reserved packet is " + promptqMsg.msgType.ToString(), -1);

                            ModuleHelper.Map_TestResult_Index_Timing(tdResultSub2, promptqMsg.GlobalPktIndex, promptqMsg.dStartTime, promptqMsg.dStopTime);
                        }
                        else
                        {
                            tdResultSub2.UpdateTestResult(TestResult.ERROR);
                            tdResultSub2.UpdateTestDesc("No response was generated for Reserved packet, verify the setup and rerun", -1);
                        }
                    }
                    else
                    { //SubStep 5.3
                        tdResultSub2.UpdateTestDesc("Tester unable to send Reserved packet ,Verify the setup and rerun", -1);
                        tdResultSub2.UpdateTestResult(TestResult.ERROR);
                    }
                    qITest.AddTest(tdResultSub2);
                }
                else
                {
                    // Without a matching packet only sub-result 1 is added, as ERROR; the response
                    // sub-result is never added.
                    tdResult1.UpdateTestDesc("Tester unable to send Reserved data packet next immediate to CFG/ep packet, Verfy the setup and rerun.", -1);
                    tdResult1.UpdateTestResult(TestResult.ERROR);
                    qITest.AddTest(tdResult1);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return result;
        }

        /// <summary>
        /// Builds the wait condition for one responsive legacy data packet with header
        /// ReservedHeader[0]; call it only after ExecuteTestcase has filled ReservedHeader.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            //Expected Reserved data packet from tester
            var QiMsgs = new List<StatusMessageElement>();
            var statusMessageElem = new StatusMessageElement(MsgType.RESPONSIVE_LEGACY_DATA_PACKET, false, 1, MsgDecodedEnum.RESPONSIVE_LEGACY_DATA_HEADER, ReservedHeader[0]);
            statusMessageElem.strReceivedExpData = "Tester sent Reserved data packet.";
            statusMessageElem.strNotreceivedExpData = "Tester yet to send Reserved data packet, please adjust the coil!";
            QiMsgs.Add(statusMessageElem);

            var MStatusMsg2 = new StatusMessage(QiMsgs, 1);

            return MStatusMsg2;
        }
    }
}
