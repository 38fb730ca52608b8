/*
 * Runs one test in which the tester sends proprietary packets whose payload is the decoded PROP_20
 * bytes followed by 20 zero bytes, then grades the captured traffic. ExecuteTestcase must run
 * first. It starts the service, has the operator place and then lift the BSUT, waits for the
 * status packets from AddStatusMsgs, and stores the capture as one QIvalidationhelper.
 * ValidateTest reads only the first helper. It looks for the Prop packet directly in the Power
 * Transfer phase, then checks four ReceivedPower–Sa–Prop sequences and the BSUT's reply to each.
 * The qIvalidationhelpers list is the only state the two steps share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase must be set before ExecuteTestcase or ValidateTest runs, since both dereference it
    /// and it starts as null.
    /// </summary>
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_035 : iTestCase
    {
        #region implementation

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

        #region Private members
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_035()
        {
            // An empty helper list is what ValidateTest reports as a failed capture.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion 

        #region Public Methods
        /// <summary>
        /// To execute the test case associated with proprietary message (0xE2).
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool status = false;
            // Paired with Stop_Service after the if block, which runs whether or not the test is
            // selected.
            ObjComm.Start_Service(testObj.TestId, null, false, 95);

            // When the test is not selected, nothing is captured and a later automatic validation
            // records FAIL.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> lstProprietaryBytes = new List<byte>();

                lstProprietaryBytes = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.PROP_20, -1);

                // Pads the payload with 20 zero bytes after the decoded PROP_20 bytes; a decode of
                // n bytes gives n + 20.
                for (int dataindex = 0; dataindex < 20; dataindex++)
                {
                    lstProprietaryBytes.Add(0x00);
                }

                CoilType testCoil = CoilType.EPPCoil;

                ObjComm.StartTestCase_V_1_3(
                         0x3,
                        testCoil,
                        SectionID.None,
                        true,   //--> it is a continuous mode..
                        true,   //--> Yes , it is a propreitary test
                        lstProprietaryBytes);

                //initial - PTx
                ObjComm.Pol_UserInteractions(TestAction.PlaceBSUT, CoilType.BPPCoil);

                // Separates placement on the BPP coil from the lift for the EPP coil, so capture
                // starts only after both operator steps.
                ObjComm.WaitFor(500);

                // Replacing For Validation
                ObjComm.Pol_UserInteractions(TestAction.LiftBSUT, testCoil);

                // Blocks until the AddStatusMsgs packets are seen or the two-minute delay ends;
                // the capture is read only afterwards.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay,
                    ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Appended per run, but only index 0 is ever validated.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, testCoil));
            }

            ObjComm.Stop_Service(testObj.TestId, null, false);
            return status;
        }

        /// <summary>
        /// To validate the TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_035 Testcase.
        /// </summary>
        public bool ValidateTest()
        {
            bool status = false;

            // Manual mode skips grading and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    status = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");

                }
            }

            return status;
        }

        /// <summary>
        /// Power Transfer phase, then the Prop packet within it, then four sequence-and-response
        /// checks. Any earlier failure ends the chain with one FAIL sub-result.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool status = false;

            try
            {
                //Test1: Verify that the test system enters into PT phase
                QITestResult test1 = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                //Test2: Verify that the test system receives the proprietary message at PT phase
                QITestResult test2 = new QITestResult("TD_8_4_3 : Verify Proprietary 0xE2 Packet", 2);
                //Test3: Verify that the BSUT generates RP/0 CE PROP sequence in PT1 phase.
                QITestResult test3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                //Test4:Verify Response to Proprietary Packet
                QITestResult test4 = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0xE2 Packet", 4);

                QIPhaseControl PTPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0,
                    MsgType.CcReqTimeout);

                if (PTPhase != null)
                {
                    test1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(test1);

                    // Unlike the 0x18 case, no DT phase is searched; the Prop packet must be found
                    // in the Power Transfer phase itself.
                    QIMsg expPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(PTPhase, MsgType.Prop, 1);

                    if (expPacket != null)
                    {
                        test2.UpdateTestResult(TestResult.PASS);
                        test2.UpdateTestDesc("Tester sent Proprietary packet at " + ModuleHelper.FormatTime(expPacket.dStartTime, Units.MS));
                        ModuleHelper.Map_TestResult_Index_Timing(test2, expPacket.GlobalPktIndex, expPacket.dStartTime, expPacket.dStopTime);
                        qITest.AddTest(test2);



                        // Expected order ReceivedPower, Sa, Prop; a full match returns exactly
                        // these 3 messages.
                        List<MsgType> lstMsgType = new List<MsgType>() { MsgType.ReceivedPower, MsgType.Sa, MsgType.Prop };

                        List<MsgType> dupseqPacket = null;

                        // Each of the four passes adds a test3 and, when a Prop packet was in the
                        // sequence, a test4.
                        for (int index = 0; index < 4; index++)
                        {
                            List<QIMsg> seqPacket = ObjComm.objhelper.GetQImsgSequencefromList(PTPhase.qIMsgs, lstMsgType, out dupseqPacket, index, true);

                            // Resetting test4 to null stops the previous pass's response result
                            // from being added again.
                            test3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                            test4 = null;

                            // A null result compares as not equal to 3 and goes to the FAIL
                            // branch.
                            if (seqPacket?.Count == lstMsgType.Count)
                            {
                                // verify PT packet =0 ; 
                                if (seqPacket[0].msgType == MsgType.ReceivedPower)
                                {
                                    QIMsgElement msgElement = ObjComm.objhelper.GetQIdecodedElement(seqPacket[0].iMsgElements, MsgDecodedEnum.PowerTransmittingElementID);
                                    // Timing is mapped only when the value is 0 (RP/0). A null
                                    // element throws, and the catch ends the remaining checks.
                                    if (msgElement.ParamValue == 0)
                                    {
                                        test3.UpdateTestResult(TestResult.PASS);
                                        test3.UpdateTestDesc("Tester sent RP/0 in the sequence, at " + ModuleHelper.FormatTime(seqPacket.First().dStartTime, Units.MS));
                                        ModuleHelper.Map_TestResult_Index_Timing(test3, seqPacket.First().GlobalPktIndex, seqPacket.First().dStartTime, seqPacket.First().dStopTime);
                                    }
                                    else
                                    {
                                        test3.UpdateTestResult(TestResult.FAIL);
                                        test3.UpdateTestDesc("Tester sent RP/" + msgElement.DecodedVal +
                                            " in the sequence, at " + ModuleHelper.FormatTime(seqPacket.First().dStartTime, Units.MS));
                                    }
                                }

                                // Runs after the RP/0 check, so its result and description replace
                                // those just set.
                                if (dupseqPacket.Count > 1)
                                {
                                    test3.UpdateTestResult(TestResult.FAIL);
                                    test3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE PROP");
                                }
                                else
                                {
                                    test3.UpdateTestResult(TestResult.PASS);
                                    test3.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE PROP for at " + ModuleHelper.FormatTime(seqPacket.First().dStartTime, Units.MS));
                                    ModuleHelper.Map_TestResult_Index_Timing(test3, seqPacket.First().GlobalPktIndex, seqPacket.First().dStartTime, seqPacket.First().dStopTime);

                                }


                                QIMsg proppacket = seqPacket.Find(x => x.msgType == MsgType.Prop);

                                if (proppacket != null)
                                {
                                    // The reply to the Prop packet is searched in the Power
                                    // Transfer phase messages.
                                    QIMsg expResponsePacket = ObjComm.objhelper.GetQImessageResponse(PTPhase.qIMsgs, proppacket, MsgDecodedEnum.RequestedMessageTypeValue);

                                    test4 = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0xE2 Packet", 4);

                                    if (expResponsePacket != null)
                                    {
                                        // ACK gives PASS and NAK gives WARN. Another reply type
                                        // keeps the constructed result but still records its type
                                        // and time.
                                        if (expResponsePacket.msgType == MsgType.ACK || expResponsePacket.msgType == MsgType.ACK)
                                            test4.UpdateTestResult(TestResult.PASS);
                                        else if (expResponsePacket.msgType == MsgType.NAK || expResponsePacket.msgType == MsgType.NAK)
                                            test4.UpdateTestResult(TestResult.WARN);

                                        test4.UpdateTestDesc("BSUT generated " + expResponsePacket.msgType.ToString() +
                                                " response for PROP packet at " + ModuleHelper.FormatTime(expResponsePacket.dStartTime, Units.MS));
                                        ModuleHelper.Map_TestResult_Index_Timing(test4, expResponsePacket.GlobalPktIndex, expResponsePacket.dStartTime, expResponsePacket.dStopTime);
                                    }
                                    else
                                    {
                                        // Without a reply, the Prop packet's own start time is
                                        // reported.
                                        test4.UpdateTestResult(TestResult.FAIL);
                                        test4.UpdateTestDesc("No Response is observed for PROP packet" +
                                        " at " + ModuleHelper.FormatTime(proppacket.dStartTime, Units.MS));
                                    }
                                }

                            }
                            else
                            {
                                test3.UpdateTestResult(TestResult.FAIL);
                                // index + 1 turns the zero-based pass into a count starting at 1.
                                test3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE PROP for " + (index + 1) + " time.");
                            }
                            qITest.AddTest(test3);
                            // test4 is only added when a response check was made for this
                            // occurrence.
                            if (test4 != null)
                                qITest.AddTest(test4);
                        }

                    }
                    else
                    {
                        // No Prop packet was found in the Power Transfer phase, so the sequence
                        // checks are skipped.
                        test2.UpdateTestResult(TestResult.FAIL);
                        test2.UpdateTestDesc("Tester failed to send PROP packet.");
                        qITest.AddTest(test2);
                    }


                }
                else
                {
                    test1.UpdateTestResult(TestResult.FAIL);
                    test1.UpdateTestDesc("BSUT could not enter into Power Transfer Phase.");
                    qITest.AddTest(test1);
                }
            }
            catch (Exception exc)
            {
                // Sub-results added before the exception remain in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR,
                 testCase.TestId + "--> ValidateTest()" + exc);
            }


            return status;
        }

        /// <summary>
        /// Adding Status Msgs to get packet processing correctly..
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            // Builds the two packets waitforvalidMsgs waits for, Sa and Prop, with their received
            // and not-yet-received texts. The 2 given to StatusMessage matches the element count.
            List<StatusMessageElement> stsMsgElements = new List<StatusMessageElement>();

            StatusMessageElement sts0 = new StatusMessageElement(MsgType.Sa, false,
                1, MsgDecodedEnum.RequestedMessageTypeValue);

            sts0.strReceivedExpData = "Tester establishes Communication with BSUT.";
            sts0.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            stsMsgElements.Add(sts0);

            StatusMessageElement sts1 = new StatusMessageElement(MsgType.Prop, false,
                2, MsgDecodedEnum.RequestedMessageTypeValue);

            sts1.strReceivedExpData = "Tester sent Prop 0xE2 data packet.";
            sts1.strNotreceivedExpData = "Tester yet to send Prop 0xE2, please adjust the coil!";
            stsMsgElements.Add(sts1);

            StatusMessage stsmsg = new StatusMessage(stsMsgElements, 2);

            return stsmsg;

        }

        #endregion



    }


}
