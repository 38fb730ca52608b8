/*
 * Runs one negotiation test in which the tester sends a data list that starts with the WPID_HI
 * decoding, then the captured traffic is graded. ExecuteTestcase drives the tester and appends
 * what was captured to the shared qIvalidationhelpers list. ValidateTest must run after it,
 * because it grades only the first entry of that list. The two-argument ValidateTest finds a
 * control error phase and walks back to the negotiation and identification phases before it. It
 * then checks the Identification, WPID/hi and WPID/lo packets, their order and their replies, and
 * adds up to four step results to the caller's QITestResult. AddStatusMsgs lists the packets that
 * the capture wait looks for.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_3_14_TEST_PTX_CPX_NEG_S07_WID_003 : iTestCase
    {
        #region Members

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds captured runs. ExecuteTestcase appends one entry per selected run and ValidateTest
        /// reads only index 0, so a later run added without clearing the list is never graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase
        {
            get
            {
                return testObj;
            }
            set
            {
                testObj = value;
            }
        }

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set => m_ObjComm = value;
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation = value;
            }
        }

        #endregion

        #region Constructor
        public TD_8_3_14_TEST_PTX_CPX_NEG_S07_WID_003()
        {
            // Both fields are filled here, so ExecuteTestcase and ValidateTest can use them at
            // once; the public setters can still replace them before a run.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Public Methods

        public bool ExecuteTestcase()
        {
            bool result = false;
            // Start_Service and Stop_Service bracket the run with the same test id. Stop_Service
            // is reached whether or not the test is selected, but not if a call in between throws.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // Only a selected test talks to the tester. An unselected one adds nothing, so in
            // automatic mode ValidateTest reports INCOMPLETE unless the list already holds an
            // earlier run.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                ///*************************** ***  P155451-08-03-14-a-f60-4_1w.PassiveRX/TEST_PTX_CPX_NEG_S07_WID_*** *******************"
                ///*************************** Test Step 1*** *******************
                List<byte> data = new List<byte>();
                // The list returned by EnumDecodeV_1_3 for WPID_HI replaces the empty one created
                // above, and 13 fixed bytes are then appended to it.
                data = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.WPID_HI, -1);
                data.Add((byte)0x05);
                data.Add((byte)0x5E);
                data.Add((byte)0xF8);
                data.Add((byte)0x3A);
                data.Add((byte)0x59);
                data.Add((byte)0xB2);
                data.Add((byte)0x55);
                data.Add((byte)0x05);
                data.Add((byte)0x18);
                data.Add((byte)0xE2);
                data.Add((byte)0xBA);
                data.Add((byte)0x8B);
                data.Add((byte)0x8F);
                // The positional arguments, including the data list built above, are passed to
                // StartTestCase_V_1_3 unchanged; that method defines what they mean.
                ObjComm.StartTestCase_V_1_3
                          (
                          14,
                          CoilType.BSUT,
                          SectionID.Section_15,
                          false,
                          true,
                          data,
                          true,
                          2,
                          true);
                // The tester side is stopped, then WaitFor(500) runs before the BSUT side is
                // started, so the stop and the start are not sent back to back.
                ObjComm.Pol_UserInteractions(TestAction.TEST_STOP, CoilType.TESTER);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.TEST_START, CoilType.BSUT);
                // Waits through waitforvalidMsgs, passing 10, 180, the current iFWmsupdateCount
                // and the three packet expectations built by AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());


                // Whatever was captured is stored, even if the wait ended without every expected
                // packet. The two-argument ValidateTest decides later what is missing.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.BSUT));

                ///*************************** ***  P155451-08-03-14-a-f60-4_1w.PassiveRX/TEST_PTX_CPX_NEG_S07_WID_*** *******************"

            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return result;
        }

        public bool ValidateTest()
        {
            bool result = false;
            // In manual mode nothing is graded and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means no run was captured, so the whole test is set to INCOMPLETE
                // with a hint to check the setup.
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, (qIvalidationhelpers[0]));
                    // Applies the result already held on TestResultObject again through
                    // UpdateTestResult, after the step results have been added to it.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return result;
        }

        /// <summary>
        /// Grades one capture in four steps: tr1 for the control error, tr2 and tr3 for the WPID
        /// packets and their order, and tr4 for the replies. A step is added to qITest only when it
        /// is reached, so an early failure leaves the later steps out.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                QITestResult tr1 = new QITestResult("TD_8_3_14 : Verify Second Control error packet", 1);
                QITestResult tr2 = new QITestResult("TD_8_3_14 : Verify WPID/hi packet", 2);
                QITestResult tr3 = new QITestResult("TD_8_3_14 : Verify WPID/lo packet", 3);
                QITestResult tr4 = new QITestResult("TD_8_3_14 : Verify Response of WPID packets", 4);
                //****Test Step 2***
                QIPhaseControl negphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ERROR, 0, 2, MsgType.ControlError);

                if (negphase != null)
                {
                    tr1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(tr1);
                    //****Step 3***
                    QIPhaseControl previousnegphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.NEGOTIATION_PHASE, negphase.index);
                    if (previousnegphase != null)
                    {
                        QIPhaseControl previousidphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.IDPHASE, previousnegphase.index);

                        QIMsg packet;
                        packet = ObjComm.objhelper.GetExpectedPacketfromPhase(previousidphase, MsgType.Identification, 1);

                        QIMsg packet1 = ObjComm.objhelper.GetExpectedPacketfromPhase(previousnegphase, MsgType.CFG_WPID_hi, 1);

                        QIMsg packet2 = ObjComm.objhelper.GetExpectedPacketfromPhase(previousnegphase, MsgType.CFG_WPID_lo, 1);
                        // Checks run in the order Identification, WPID/hi, WPID/lo. The first
                        // missing packet sets its step to INCOMPLETE and ends grading, and a
                        // missing Identification packet is reported on tr2.
                        if (packet != null)
                        {
                            if (packet1 != null)
                            {
                                if (packet2 != null)
                                {
                                    List<MsgType> pkttypes = new List<MsgType>();
                                    // Searches the full capture from position 0 for
                                    // Identification, then WPID/hi, then WPID/lo. An empty
                                    // pkttypes afterwards is taken to mean the whole sequence was
                                    // found; any entry left in it makes both packet steps
                                    // INCOMPLETE.
                                    List<QIMsg> pktsequence = ObjComm.objhelper.GetQImsgSequencefromList(qIvalidationhelper.qIMsgs, new List<MsgType> { MsgType.Identification, MsgType.CFG_WPID_hi, MsgType.CFG_WPID_lo }, out pkttypes, 0);
                                    if (pkttypes.Count == 0)
                                    {
                                        // PASS is set before VerifyWPIDPacket runs, so it stays
                                        // PASS unless that call changes tr2 or tr3. The fixed
                                        // numbers are used inside that method, not here.
                                        tr2.UpdateTestResult(TestResult.PASS);
                                        tr3.UpdateTestResult(TestResult.PASS);
                                        ObjComm.objhelper.VerifyWPIDPacket(tr2, packet1, 6223930, 22962);
                                        ObjComm.objhelper.VerifyWPIDPacket(tr3, packet2, 1630906, 35727);
                                    }
                                    else
                                    {
                                        tr2.UpdateTestResult(TestResult.INCOMPLETE);
                                        tr3.UpdateTestResult(TestResult.INCOMPLETE);
                                        tr2.UpdateTestDesc("Tester unable to send the seqence of QImessages i.e, CFG WPID/hi WPID/lo");
                                        tr3.UpdateTestDesc("Tester unable to send the seqence of QImessages i.e, CFG WPID/hi WPID/lo");
                                    }
                                    qITest.AddTest(tr2);
                                    qITest.AddTest(tr3);
                                    //****Step 4***
                                    QIMsg response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, packet1, MsgDecodedEnum.ACK);
                                    if (response != null)
                                    {
                                        if (response.msgType == MsgType.ACK || response.msgType == MsgType.NAK)
                                            tr4.UpdateTestResult(TestResult.PASS);
                                        else
                                            tr4.UpdateTestResult(TestResult.FAIL);

                                        tr4.UpdateTestDesc("Response for WPID/hi packet is " + response.msgType.ToString());
                                        ModuleHelper.Map_TestResult_Index_Timing(tr4, response.GlobalPktIndex, response.dStartTime, response.dStopTime);
                                    }
                                    else
                                    {
                                        tr4.UpdateTestResult(TestResult.INCOMPLETE);
                                        tr4.UpdateTestDesc("No response is generated for WPID/hi packet");
                                    }
                                    // The WPID/lo response is judged on the same tr4 record after
                                    // the WPID/hi one. An ACK or NAK keeps the WPID/hi verdict, so
                                    // a WPID/hi packet left unanswered is not turned into PASS.
                                    QIMsg response1 = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, packet2, MsgDecodedEnum.ACK);
                                    if (response1 != null)
                                    {
                                        if (response1.msgType != MsgType.ACK && response1.msgType != MsgType.NAK)
                                            tr4.UpdateTestResult(TestResult.FAIL);

                                        tr4.UpdateTestDesc("Response for WPID/lo packet is " + response1.msgType.ToString());
                                    }
                                    else
                                    {
                                        // A missing WPID/lo reply sets INCOMPLETE, which replaces
                                        // the verdict left by the WPID/hi step, even FAIL.
                                        tr4.UpdateTestResult(TestResult.INCOMPLETE);
                                        tr4.UpdateTestDesc("No response is generated for WPID/lo packet");
                                    }
                                    qITest.AddTest(tr4);

                                }
                                else
                                {
                                    tr3.UpdateTestDesc("Tester unable to send WPID/lo packet ,Verify the setup and rerun");
                                    tr3.UpdateTestResult(TestResult.INCOMPLETE);
                                    qITest.AddTest(tr3);

                                }
                            }
                            else
                            {
                                tr2.UpdateTestDesc("Tester unable to send WPID/hi packet ,Verify the setup and rerun");
                                tr2.UpdateTestResult(TestResult.INCOMPLETE);
                                qITest.AddTest(tr2);
                            }
                        }
                        else
                        {
                            tr2.UpdateTestDesc("Tester unable to send CFG packet,Verify the setup and rerun");
                            tr2.UpdateTestResult(TestResult.INCOMPLETE);
                            qITest.AddTest(tr2);
                        }
                    }
                    else
                    {
                        tr1.UpdateTestDesc("BSUT could not enter into negotiation Phase with expected packets, Verify the setup and rerun");
                        tr1.UpdateTestResult(TestResult.INCOMPLETE);
                        qITest.AddTest(tr1);
                    }
                }
                else
                {
                    //****Step 2***
                    tr1.UpdateTestDesc("Tester failed to send atleast 2 CE packets,Verify the setup and rerun");
                    // A missing error phase is graded FAIL, not INCOMPLETE as in the later
                    // missing-packet branches.
                    tr1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(tr1);
                }
            }
            catch (Exception exp)
            {
                // An exception is only logged with the test enum. Steps already added to qITest
                // stay there and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.BASELINE, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + exp);
            }
            return result;
        }





        /// <summary>
        /// Lists the three packets the capture wait looks for: WPID_HI first, WPID_LO second and
        /// Identification third. Each has texts for when it has or has not been seen, and the
        /// StatusMessage is built with the count 3.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessages = new List<StatusMessageElement>();
            StatusMessageElement message = new StatusMessageElement(MsgType.CFG_WPID_hi, false, 1, MsgDecodedEnum.ACK);
            message.strReceivedExpData = "Tester sent WPID_HI data packet.";
            message.strNotreceivedExpData = "Tester yet to send WPID_HI data packet, please adjust the coil!";
            statusMessages.Add(message);
            StatusMessageElement message1 = new StatusMessageElement(MsgType.CFG_WPID_lo, false, 2, MsgDecodedEnum.ACK);
            message1.strReceivedExpData = "Tester sent WPID_LO data packet.";
            message1.strNotreceivedExpData = "Tester yet to send WPID_LO data packet, please adjust the coil!";
            statusMessages.Add(message1);
            StatusMessageElement message2 = new StatusMessageElement(MsgType.Identification, false, 3, MsgDecodedEnum.ACK);
            message2.strReceivedExpData = "Tester established communication with BSUT.";
            message2.strNotreceivedExpData = "Tester yet to establish communication with BSUT, please adjust the coil!";
            statusMessages.Add(message2);

            return new StatusMessage(statusMessages, 3);
        }
        #endregion
    }
}
