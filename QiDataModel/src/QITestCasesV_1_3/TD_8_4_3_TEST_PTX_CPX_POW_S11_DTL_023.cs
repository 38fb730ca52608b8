/*
 * Runs one test in which the tester sends proprietary 0x18 packets over an EPP coil in continuous
 * mode, then grades the captured traffic. ExecuteTestcase must run first. It starts the service,
 * has the operator place and then lift the BSUT, waits for the status packets listed by
 * AddStatusMsgs, and stores the capture as one QIvalidationhelper. ValidateTest then reads only
 * the first stored helper and adds sub-results to the test case's result object. These cover the
 * Power Transfer phase, the proprietary packet, the ReceivedPower–Sa–proprietary sequence and the
 * BSUT's reply to it. The qIvalidationhelpers list is the only state the two steps share.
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
    /// testCase must be set before either ExecuteTestcase or ValidateTest runs, because both
    /// dereference it and it starts as null.
    /// </summary>
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_023 : iTestCase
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

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_023()
        {
            // Both members are filled here so the test methods can use them without null checks;
            // an empty list is what ValidateTest reports as a failed capture.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion 

        #region Public Methods
        /// <summary>
        /// To execute the test case associated with proprietary message (0x18).
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool status = false;
            // Started here and stopped after the if block, so the service is stopped whether or
            // not the test is selected.
            ObjComm.Start_Service(testObj.TestId, null, false, 95);

            // An unselected test captures nothing, so a later automatic ValidateTest finds no
            // helper and records FAIL.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> lstProprietaryBytes = new List<byte>();

                // The proprietary payload is taken entirely from the decoded Illegal_PROP_1e
                // entry, replacing the empty list created above.
                lstProprietaryBytes = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_PROP_1e,
             -1);

                CoilType testCoil = CoilType.EPPCoil;

                // The first true flag selects continuous mode, and the decoded payload is passed
                // last; 0x3 and SectionID.None are passed as they stand.
                ObjComm.StartTestCase_V_1_3(
                         0x3,
                        testCoil,
                        SectionID.None,
                        true,   //--> it is a continuous mode..
                        true,
                        lstProprietaryBytes);


                //initial - PTx
                ObjComm.Pol_UserInteractions(TestAction.PlaceBSUT, CoilType.BPPCoil);

                // The BSUT is first placed on the BPP coil and, after this wait, lifted for the
                // EPP coil, so capture begins only after both operator steps.
                ObjComm.WaitFor(500);
                // Replacing For Validation
                ObjComm.Pol_UserInteractions(TestAction.LiftBSUT, testCoil);

                // Blocks until the status packets from AddStatusMsgs are seen or the two-minute
                // delay passes; the capture is read only after this returns.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay,
                    ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Each run appends one helper, but ValidateTest reads only index 0, so later runs
                // on the same instance are not graded.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, testCoil));

            }

            ObjComm.Stop_Service(testObj.TestId, null, false);
            return status;
        }

        /// <summary>
        /// To validate the TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_023 Testcase.
        /// </summary>
        public bool ValidateTest()
        {
            bool IsPass = false;

            // In manual mode nothing is graded and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    IsPass = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result object's overall TestResult back to UpdateTestResult once
                    // the sub-tests have been added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");

                }

            }

            return IsPass;
        }

        /// <summary>
        /// Checks run in a fixed chain: Power Transfer phase, then a DT phase anchored to it, then
        /// the proprietary packet in that DT phase, then four sequence-and-response checks in the
        /// Power Transfer phase. Each failure ends the chain with one FAIL sub-result.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool status = false;

            try
            {
                //Test1: Verify that the test system enters into PT phase
                QITestResult test1 = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                //Test2: Verify that the test system receives the proprietary message at PT phase
                QITestResult test2 = new QITestResult("TD_8_4_3 : Verify Proprietary 0x18 Packet", 2);
                //Test3: Verify that the BSUT generates RP/0 CE PROP sequence in PT1 phase.
                QITestResult test3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                //Test4:Verify Response to Ilegal Proprietary Packet.
                QITestResult test4 = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0x18 Packet", 4);

                QIPhaseControl PTPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0,
                    MsgType.CcReqTimeout);

                if (PTPhase != null)
                {
                    test1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(test1);

                    // PTPhase.index ties the DT lookup to the Power Transfer phase just found.
                    QIPhaseControl DTPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.DT, PTPhase.index, 0,
                        MsgType.CcReqTimeout);

                    if (DTPhase != null)
                    {
                        QIMsg expPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(DTPhase, MsgType.Proprietary_0x18, 1);

                        if (expPacket != null)
                        {
                            test2.UpdateTestResult(TestResult.PASS);
                            test2.UpdateTestDesc("Tester sent Proprietary packet at " + ModuleHelper.FormatTime(expPacket.dStartTime, Units.MS));
                            ModuleHelper.Map_TestResult_Index_Timing(test2, expPacket.GlobalPktIndex, expPacket.dStartTime, expPacket.dStopTime);
                            qITest.AddTest(test2);
                            
                            // The order ReceivedPower, Sa, Proprietary_0x18 is the expected
                            // sequence, and its count of 3 is what a full match must return.
                            List<MsgType> lstMsgType = new List<MsgType>() { MsgType.ReceivedPower, MsgType.Sa, MsgType.Proprietary_0x18 };

                            List<MsgType> dupseqPacket = null;

                            // Four occurrences are checked, and each pass adds its own test3 and
                            // possibly a test4, so up to eight sub-results come from this loop.
                            for (int index = 0; index < 4; index++)
                            {
                               
                                // The sequence and, below, the response are looked for in the
                                // Power Transfer phase's messages, not in the DT phase.
                                List<QIMsg> seqPacket = ObjComm.objhelper.GetQImsgSequencefromList(PTPhase.qIMsgs, lstMsgType, out dupseqPacket, index, true);

                                // A fresh test3 and a null test4 per pass keep one occurrence's
                                // results from being added again for the next.
                                test3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                                test4 = null;


                                // A null seqPacket makes the left side null, which never equals 3,
                                // so a missing sequence lands in the FAIL branch.
                                if (seqPacket?.Count == lstMsgType.Count)
                                {

                                    // verify PT packet =0 ; 
                                    if (seqPacket[0].msgType == MsgType.ReceivedPower)
                                    {
                                        QIMsgElement msgElement = ObjComm.objhelper.GetQIdecodedElement(seqPacket[0].iMsgElements, MsgDecodedEnum.PowerTransmittingElementID);
                                        ModuleHelper.Map_TestResult_Index_Timing(test3, seqPacket[0].GlobalPktIndex, seqPacket[0].dStartTime, seqPacket[0].dStopTime);
                                        // ParamValue 0 means RP/0. A null element here throws, and
                                        // the catch below ends all remaining checks.
                                        if (msgElement.ParamValue == 0)
                                        {
                                            test3.UpdateTestResult(TestResult.PASS);
                                            test3.UpdateTestDesc("Tester sent RP/0 in the sequence, at " + ModuleHelper.FormatTime(seqPacket.First().dStartTime, Units.MS));
                                        }
                                        else
                                        {
                                            test3.UpdateTestResult(TestResult.FAIL);
                                            test3.UpdateTestDesc("Tester sent RP/" + msgElement.DecodedVal +
                                                " in the sequence, at " + ModuleHelper.FormatTime(seqPacket.First().dStartTime, Units.MS));
                                        }

                                    }

                                    // This check runs after the RP/0 check, so its PASS or FAIL
                                    // and description replace those set above.
                                    if (dupseqPacket.Count > 1)
                                    {
                                        test3.UpdateTestResult(TestResult.FAIL);
                                        test3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE PROP");
                                    }
                                    else
                                    {
                                        test3.UpdateTestResult(TestResult.PASS);
                                        test3.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE PROP" +
                                            " at " + ModuleHelper.FormatTime(seqPacket.First().dStartTime, Units.MS));
                                        ModuleHelper.Map_TestResult_Index_Timing(test3, seqPacket.First().GlobalPktIndex, seqPacket.First().dStartTime, seqPacket.First().dStopTime);

                                    }


                                    QIMsg proppacket = seqPacket.Find(x => x.msgType == MsgType.Proprietary_0x18);

                                    if (proppacket != null)
                                    {
                                        // The reply is looked up after the proprietary packet,
                                        // using the RequestedMessageTypeValue element.
                                        QIMsg expResponsePacket = ObjComm.objhelper.GetQImessageResponse(PTPhase.qIMsgs, proppacket, MsgDecodedEnum.RequestedMessageTypeValue);
                                        test4 = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0x18 Packet", 4);

                                        if (expResponsePacket != null)
                                        {
                                            // ACK gives PASS and NAK gives WARN. Any other reply
                                            // keeps test4's result as constructed, but its type
                                            // and time are still written.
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
                                            // The failure time is taken from the proprietary
                                            // packet because there is no reply to time.
                                            test4.UpdateTestResult(TestResult.FAIL);
                                            test4.UpdateTestDesc("No Response is observed for PROP packet"
                                            + " at " + ModuleHelper.FormatTime(proppacket.dStartTime, Units.MS));
                                        }
                                    }



                                }
                                else
                                {
                                    // The text reports index + 1, so the first occurrence reads "1
                                    // time".
                                    test3.UpdateTestResult(TestResult.FAIL);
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
                            // The DT phase exists but holds no proprietary packet.
                            test2.UpdateTestResult(TestResult.FAIL);
                            test2.UpdateTestDesc("Tester failed to send PROP packet.");
                            qITest.AddTest(test2);
                        }

                    }
                    else
                    {
                        // No DT phase follows the Power Transfer phase, so the packet check cannot
                        // run.
                        test2.UpdateTestResult(TestResult.FAIL);
                        test2.UpdateTestDesc("Tester failed to send Proprietary packet.");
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
                // Sub-results added before the exception stay in qITest; only the remaining checks
                // are skipped.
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
            // Lists the two packets that waitforvalidMsgs watches for, each with the texts for
            // received and not yet received. The 2 passed to StatusMessage equals the number of
            // elements added.
            List<StatusMessageElement> stsMsgElements = new List<StatusMessageElement>();

            StatusMessageElement sts0 = new StatusMessageElement(MsgType.Sa, false,
                1, MsgDecodedEnum.RequestedMessageTypeValue);

            sts0.strReceivedExpData = "Tester establishes Communication with BSUT.";
            sts0.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            stsMsgElements.Add(sts0);

            StatusMessageElement sts1 = new StatusMessageElement(MsgType.Proprietary_0x18, false,
                2, MsgDecodedEnum.RequestedMessageTypeValue);

            sts1.strReceivedExpData = "Tester sent Prop 0x18 data packet.";
            sts1.strNotreceivedExpData = "Tester yet to send Prop 0x18, please adjust the coil!";
            stsMsgElements.Add(sts1);

            StatusMessage stsmsg = new StatusMessage(stsMsgElements, 2);

            return stsmsg;

        }

        #endregion

    }
}
