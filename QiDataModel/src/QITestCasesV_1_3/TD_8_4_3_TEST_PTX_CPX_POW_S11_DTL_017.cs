/*
 * Runs one Qi power-transfer compliance case built around an ADT_56 packet, which the titles and
 * descriptions call ADT/5e. ExecuteTestcase sends the tester a byte list led by the ADT_56 type,
 * requests a signal loss and then a removal, and keeps the captured messages in a validation
 * helper. ValidateTest grades the first kept helper. It records whether a PTX phase holds ADT_56
 * and whether the packet was found, then for four occurrences checks the ReceivedPower,
 * ControlError, ADT_56 sequence and the reply to its ADT_56. The automatic ValidateTest depends on
 * an earlier ExecuteTestcase, the only place the helper list is filled.
 */
using AppFrameWork;
using TeldeVio;
using Newtonsoft.Json;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Both ExecuteTestcase and ValidateTest read testCase.TestId and testCase.TestResultObject, so
    /// the framework must assign testCase before calling either.
    /// </summary>
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_017 : iTestCase
    {
        #region Private Properties
        /// <summary>
        /// Obtained in the constructor; starting and stopping the service, driving the tester and
        /// searching captured packets all go through this object.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Receives one helper per selected ExecuteTestcase run; ValidateTest grades only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Overwritten on each run by the payload built for ADT_56.
        /// </summary>
        private List<byte> payload = new List<byte>();
        #endregion
        #region Public Propertis
        // Test case Details to be set for every test case by FW.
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
            get
            {
                return m_ObjComm;
            }
            set
            {
                m_ObjComm = value;
            }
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

        #region Public Functions
        /// <summary>
        /// Construtor for the test case
        /// </summary>
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_017()
        {
            // Both fields are ready once construction ends, so the methods use them directly
            // unless a caller assigns null through the properties.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// ExecuteTestcase.
        /// </summary>
        /// <returns>Always false.</returns>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            // Start_Service and Stop_Service sit outside the selection check, so an unselected
            // case still starts and stops the service without sending anything.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The payload for the ADT_56 type; the two statements below prefix it with the
                // type byte, giving [type byte, payload bytes...].
                payload = ObjComm.objhelper.UpdatePayload((int)MsgType.ADT_56);


                List<byte> lByte = new List<byte>() { (byte)MsgType.ADT_56 };
                lByte.AddRange(payload);

                CoilType currentCoil = CoilType.PTX;

                // Starts the tester on the PTX coil in the battery-charging section with those
                // bytes; the 3 and the two true flags are passed unchanged.
                ObjComm.StartTestCase_V_1_3(3, currentCoil, SectionID.SID_BATTERY_CHARGING, true, true, lByte);
                // Signal loss is requested first, then removal after WaitFor(500).
                ObjComm.Pol_UserInteractions(TestAction.SignalLoss, currentCoil);

                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction.Remove, currentCoil);
                // Waits for the capture, bounded by the two-minute delay from the timing
                // parameters, while AddStatusMsgs reports whether ControlError and ADT_56 have
                // appeared.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The captured messages are stored with no compliance subtest and the PTX coil, so
                // ValidateTest can locate the PTX phase in them.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),ComplianceSubtestEnum.NONE,currentCoil));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return bRetVal;
        }

        /// <summary>
        /// Returns false and checks nothing in manual mode. In automatic mode it grades the first
        /// helper, or records FAIL with a re-run hint when the list is empty, for example after a
        /// run in which the case was not selected.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // After the overload has added its subtests, the object's own TestResult is
                    // passed back to UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Fucntion to validate the captured messages of the power transfer phase.
        /// </summary>
        /// <param name="qITest"> Main QI Test result. </param>
        /// <param name="qIvalidationhelper"> Helper class object. </param>
        /// <returns> Always false. </returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            try
            {
                // Titles carry order numbers 1 to 4. The loop replaces subtests 3 and 4 with
                // per-occurrence instances, so the two created here never reach qITest.
                QITestResult qIPTX = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult qIPPTXsubtest2 = new QITestResult("TD_8_4_3 : Verify ADT/5e Packet", 2);
                QITestResult qIPTXsubtest3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult qIPTXsubtest4 = new QITestResult("TD_8_4_3 : Verify Response of ADT/5e Packet", 4);

                // Only after a PTX phase containing ADT_56 is confirmed does GetMaxPhaseMsgs
                // supply the phase used for every later search.
                QIPhaseControl PTXPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.PTX, MsgType.ADT_56);
                if (PTXPhaseControl != null)
                {
                    PTXPhaseControl = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.PTX, MsgType.ADT_56);
                    qIPTX.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qIPTX);

                    QIMsg mainPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(PTXPhaseControl, MsgType.ADT_56);
                    if (mainPacket != null)
                    {
                        qIPPTXsubtest2.UpdateTestResult(TestResult.PASS);
                        qIPPTXsubtest2.UpdateTestDesc("Tester sent ADT/5e packet at " + ModuleHelper.FormatTime(mainPacket.dStartTime), -1);
                        ModuleHelper.Map_TestResult_Index_Timing(qIPPTXsubtest2, mainPacket.GlobalPktIndex, mainPacket.dStartTime, mainPacket.dStopTime);
                        qITest.AddTest(qIPPTXsubtest2);
                        // One inserted sequence must contain exactly these three message types,
                        // since the count check below compares against this list.
                        List<MsgType> expPacketSequnce = new List<MsgType>() { MsgType.ReceivedPower, MsgType.ControlError, MsgType.ADT_56 };
                        List<MsgType> notRecvdPktSeq;
                        // Four occurrences are examined, with index i given to the search and i +
                        // 1 to nthDescription, so the last pass (i = 3) is titled with
                        // nthDescription(4).
                        for (int i = 0; i < 4; i++)
                        {
                            // notRecvdPktSeq receives the expected types not found for this
                            // occurrence; a null return fails the ?. count comparison.
                            List<QIMsg> reqPackets = ObjComm.objhelper.GetQImsgSequencefromList(PTXPhaseControl.qIMsgs, expPacketSequnce, out notRecvdPktSeq, i);
                            qIPTXsubtest3 = new QITestResult("TD_8_4_3 : Verify " + ModuleHelper.nthDescription(i + 1) + " Inserted Packet sequence", 3);
                            qIPTXsubtest4 = new QITestResult("TD_8_4_3 : Verify Response of " + ModuleHelper.nthDescription(i + 1) + " ADT/5e Packet", 4);
                            // A null list or one without exactly three messages fails both
                            // subtests of this occurrence and skips its reply search.
                            if (reqPackets?.Count == expPacketSequnce.Count)
                            {
                                // If ReceivedPower leads the sequence, a decoded RP value of 0
                                // gives PASS; otherwise FAIL, with the decoded value written into
                                // the description.
                                if (reqPackets[0].msgType == MsgType.ReceivedPower)
                                {
                                    QIMsgElement RP0DecodedElement = ObjComm.objhelper.GetQIdecodedElement(reqPackets[0].iMsgElements, MsgDecodedEnum.mDecRPSpec);
                                    ModuleHelper.Map_TestResult_Index_Timing(qIPTXsubtest3, reqPackets[0].GlobalPktIndex, reqPackets[0].dStartTime, reqPackets[0].dStopTime);
                                    if (RP0DecodedElement.ParamValue == 0)
                                    {
                                        qIPTXsubtest3.UpdateTestResult(TestResult.PASS);
                                        qIPTXsubtest3.UpdateTestDesc("Tester sent RP/0 in the sequence, at " + ModuleHelper.FormatTime(reqPackets.First().dStartTime), -1);
                                    }
                                    else
                                    {
                                        qIPTXsubtest3.UpdateTestResult(TestResult.FAIL);
                                        qIPTXsubtest3.UpdateTestDesc("Tester sent RP/" + RP0DecodedElement.DecodedVal.ToString() + " in the sequence, at " + ModuleHelper.FormatTime(reqPackets.First().dStartTime), -1);
                                    }
                                }


                                // Further grading of subtest 3: more than one missing expected
                                // type gives FAIL, while zero or one gives PASS with the first
                                // packet's timing.
                                if (notRecvdPktSeq.Count > 1)
                                {
                                    qIPTXsubtest3.UpdateTestResult(TestResult.FAIL);
                                    qIPTXsubtest3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/5e", -1);
                                }
                                else
                                {
                                    qIPTXsubtest3.UpdateTestResult(TestResult.PASS);
                                    qIPTXsubtest3.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADT/5e at " + ModuleHelper.FormatTime(reqPackets.First().dStartTime), -1);
                                    ModuleHelper.Map_TestResult_Index_Timing(qIPTXsubtest3, reqPackets[0].GlobalPktIndex, reqPackets.First().dStartTime, reqPackets.First().dStopTime);
                                }

                                // The sequence's ADT_56 is the packet whose reply is graded;
                                // without it, subtest 4 gets no result from this loop before being
                                // added.
                                QIMsg mainPack = reqPackets.Find(x => x.msgType == MsgType.ADT_56);
                                if (mainPack != null)
                                {
                                    // Searches the whole phase message list for the reply to this
                                    // ADT_56.
                                    QIMsg mainPackResPacket = ObjComm.objhelper.GetQImessageResponse(PTXPhaseControl.qIMsgs, mainPack, MsgDecodedEnum.mDecControlErrorSpec);
                                    if (mainPackResPacket != null)
                                    {
                                        // PASS for LEAVE_CHK_2 or LOC_NPr and INFO for LEAVE_CHK_3
                                        // or RENEG_CHK_2; other reply types get no result here,
                                        // but their type and timing are still written.
                                        if (mainPackResPacket.msgType == MsgType.LEAVE_CHK_2 || mainPackResPacket.msgType == MsgType.LOC_NPr)
                                            qIPTXsubtest4.UpdateTestResult(TestResult.PASS);
                                        else if (mainPackResPacket.msgType == MsgType.LEAVE_CHK_3 || mainPackResPacket.msgType == MsgType.RENEG_CHK_2)
                                            qIPTXsubtest4.UpdateTestResult(TestResult.INFO);

                                        qIPTXsubtest4.UpdateTestDesc("BSUT generated " + mainPackResPacket.msgType.ToString() + " response for ADT/5e packetat at" + ModuleHelper.FormatTime(mainPackResPacket.dStartTime), -1);
                                        ModuleHelper.Map_TestResult_Index_Timing(qIPTXsubtest4, mainPackResPacket.GlobalPktIndex, mainPackResPacket.dStartTime, mainPackResPacket.dStopTime);
                                    }
                                    else
                                    {
                                        qIPTXsubtest4.UpdateTestResult(TestResult.FAIL);
                                        qIPTXsubtest4.UpdateTestDesc("No Response is observed for ADT/5e packet at " + ModuleHelper.FormatTime(mainPack.dStartTime), -1);
                                    }
                                }
                            }
                            else
                            {
                                qIPTXsubtest3.UpdateTestResult(TestResult.FAIL);
                                qIPTXsubtest3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/5e for " + ModuleHelper.nthDescription(i + 1) + " time.", -1);
                                qIPTXsubtest4.UpdateTestResult(TestResult.FAIL);
                            }
                            // Each pass adds its two subtests, so a complete run adds eight
                            // subtests after the first two.
                            qITest.AddTest(qIPTXsubtest3);
                            qITest.AddTest(qIPTXsubtest4);
                        }
                    }
                    else
                    {
                        // Reached when GetExpectedPacketfromPhase returns no ADT_56; the loop does
                        // not run, and subtest 2 is the last one added.
                        qIPPTXsubtest2.UpdateTestResult(TestResult.FAIL);
                        qIPPTXsubtest2.UpdateTestDesc("Tester unable to send ADT/5e data packet.", -1);
                        qITest.AddTest(qIPPTXsubtest2);
                    }
                }
                else
                {
                    // If no PTX phase containing ADT_56 was found, subtest 1 is the only one
                    // added, with FAIL.
                    qIPTX.UpdateTestResult(TestResult.FAIL);
                    qIPTX.UpdateTestDesc("Tester unable to send ADT/5e data packet.", -1);
                    qITest.AddTest(qIPTX);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged under the test id and validation stops; subtests already
                // on qITest remain, and the method returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.CommandDetails, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return retVal;
        }
        #endregion

        /// <summary>
        /// Lists what the wait in ExecuteTestcase watches for: ControlError with order 1, then
        /// ADT_56 with order 2, each with received and not-received texts for the operator.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lStatusElements = new List<StatusMessageElement>();
            StatusMessageElement statusAck = new StatusMessageElement(MsgType.ControlError, false, 1);
            statusAck.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusAck.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lStatusElements.Add(statusAck);
            StatusMessageElement statusCEADT5e = new StatusMessageElement(MsgType.ADT_56, false, 2);
            statusCEADT5e.strReceivedExpData = "Tester sent ADT/5e data packet.";
            statusCEADT5e.strNotreceivedExpData = "Tester yet to send ADT/5e, please adjust the coil!";

            lStatusElements.Add(statusCEADT5e);
            // The 2 passed with the list equals the number of elements added.
            return new StatusMessage(lStatusElements, 2);
        }
    }

}
