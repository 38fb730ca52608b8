/*
 * Carries out the same negotiation test as its ADT/1e counterpart, but the tester injects an
 * ADT/1o packet and all checks look for that type. ExecuteTestcase sets up the V1.3 run with the
 * ADT/1o payload, guides the operator through removing the secondary and placing the primary, and
 * saves the captured messages as a helper. ValidateTest() is the entry point after execution and
 * delegates the first saved helper to the overload. The overload judges the negotiation, power and
 * identification phases and appends up to four numbered sub-results to the test's result object.
 * AddStatusMsgs provides the ADT/1o waiting prompts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QiDataModel.QITestCases;
using TeldeVio;
using AppFrameWork;
using System.Windows.Forms;
namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Define  FFh ,ADTP-1o  Packet.it Should be transmitted by the tester 1minute  after correctly decoding addfFF08 configuration packet
    /// </summary>
    class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_007 : iTestCase
    {
        #region private member variables
        /// <summary>
        /// private member variable to hold the test case details
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Assigned by the caller through testCase; both ExecuteTestcase and ValidateTest use it
        /// without checking for null.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Grows by one helper per execution; validation reads only the first entry.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion
        #region Constructor for the class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_007 to initialize the member variables
        /// <summary>
        /// Constructor for the class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_007 to initialize the member variables
        /// </summary>
        public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_007()
        {
            // The constructor gets the tester communication object; ObjComm can swap it
            // afterwards.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region public member variables
        /// <summary>
        /// Implements the TestCase property of this interface
        /// </summary>
        /// <value>sets/gets the testCase property</value>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        /// <summary>
        /// Implements the TestConfiguration class object, used to Handle the TesterConfiguration Module/GenericApp
        /// </summary>
        /// <value>sets/gets the ObjComm property</value>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Public accessors over _qivalidation; a null assignment would make ValidateTest fail on
        /// Count.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion
        /// <summary>
        /// ExecuteTestcase
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool blRetVal = false;
            // The service is started for this test id and stopped below on both the selected and
            // the unselected path.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // When the test is not selected, no setup runs and no helper is stored, which later
            // yields NC.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The message-type byte for ADT/1o comes first, and the helper-generated payload
                // bytes for that type follow.
                List<byte> payload = new List<byte>() { (byte)MsgType.ADT_1o };
                payload.AddRange(ObjComm.objhelper.UpdatePayload((int)MsgType.ADT_1o));
                // Previous test state is cleared before StartTestCase_V_1_3 configures the new
                // run.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.StartTestCase_V_1_3(5, CoilType.PRIMARY, SectionID._7_3_OO_Power_Control, false, false, payload);

                // The gap between packets is 78 less the ADT packet length parameter; for example,
                // a length of 20 would give 58.
                ObjComm.objTester.Configurable_PacketTOPacket_timing(78 - (int)ObjComm.QITimingParameters.ADT_1_Pkt_length);
                ObjComm.Pol_UserInteractions(TestAction.RemoveCoil, CoilType.SECONDARY);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Placecoil, CoilType.PRIMARY);
                // Waits under the one-minute delay parameter while the ADT/1o prompts from
                // AddStatusMsgs guide the operator.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The messages gathered up to this point become the helper that validation works
                // on.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return blRetVal;
        }

        /// <summary>
        /// Validate
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool blRetvalue = false;
            // Manual mode skips evaluation entirely and leaves the result object untouched.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only qIvalidationhelpers[0] is checked, even if several runs were stored.
                    blRetvalue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The current TestResult of the result object is written back through
                    // UpdateTestResult once the sub-results exist.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No stored helper is reported as NC with a prompt to check the setup.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NC);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return blRetvalue;
        }
        /// <summary>
        /// To verify the Auxiliary Data Transport/1o packet
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Stays false on every path; the verdict is expressed through the sub-results on
            // qITest.
            bool blRetvalue = false;
            try
            {
                // When the ADT packet is present, the sub-results are added as 1, 4, 2, 3 rather
                // than in numeric order.
                QITestResult qITestResult1 = new QITestResult("TD_8_3_5 : Verify Auxiliary Data Transport/1o packet", 1);
                QITestResult qITestResult2 = new QITestResult("TD_8_3_5 : Measure T_terminate", 2);
                QITestResult qITestResult3 = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", 3);
                QITestResult qITestResult4 = new QITestResult("TD_8_3_5 : Verify timing of consecutive ADT packets", 4);

                double dADTpkttime = 0;
                QIMsg qimsg_ADTpacket = null;
                // Without a negotiation phase, only sub-result 1 is recorded, as NC, in the outer
                // else.
                QIPhaseControl qIPhaseControlpacket = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.S03_NEG, 0, 0, MsgType.UNDEFINED);
                if (qIPhaseControlpacket != null)
                {
                    qimsg_ADTpacket = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControlpacket, MsgType.ADT_1o, 1);
                    if (qimsg_ADTpacket != null)
                    {
                        qITestResult1.UpdateTestResult(TestResult.PASS);
                        qITestResult1.UpdateTestDesc("Tester sent ADT/1o packet at " + ModuleHelper.FormatTime(qimsg_ADTpacket.dStartTime, Units.MS));
                        ModuleHelper.Map_TestResult_Index_Timing(qITestResult1, qimsg_ADTpacket.GlobalPktIndex, qimsg_ADTpacket.dStartTime,
                            qimsg_ADTpacket.dStartTime);
                        qITest.AddTest(qITestResult1);
                        //Time difference between two consecutive Auxiliary Data Transport packets
                        List<QIMsg> ADTpackets = qIPhaseControlpacket.qIMsgs.FindAll(x => x.msgType == MsgType.ADT_1o);
                        if (ADTpackets.Count > 0)
                        {
                            // The last ADT/1o packet becomes the reference for T_terminate; the
                            // first one anchors the consecutive-timing result.
                            qimsg_ADTpacket = ADTpackets.Last();
                            ModuleHelper.Map_TestResult_Index_Timing(qITestResult4, ADTpackets.First().GlobalPktIndex, ADTpackets.First().dStartTime
                                ,ADTpackets.First().dStartTime);
                        }
                        else
                            qimsg_ADTpacket = null;
                        // These two helper calls run even with an empty list; 60 and 20 are passed
                        // through as given.
                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(qITestResult4, ADTpackets);
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(qITestResult4, ADTpackets, 60, 20);
                        qITest.AddTest(qITestResult4);
                        //time T_terminate: transmission of ADT packet to commence communications
                        QIPhaseControl qIPhaseControlpacket1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.S04_POW_TELDENO, qIPhaseControlpacket.index, 1, MsgType.UNDEFINED);
                        // The power-control-ready packet is taken from the power phase located
                        // relative to the negotiation phase index.
                        QIMsg qimsg_loadmodulation = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControlpacket1, MsgType.PWRCNTRLREADY, 1);
                        if (qimsg_loadmodulation != null)
                        {
                            // Sub-result 2 is computed by GetT_terminate from the last ADT packet
                            // and the power-control-ready packet.
                            ObjComm.objhelper.GetT_terminate(qITestResult2, qimsg_loadmodulation, qimsg_ADTpacket);
                            // Walks back from the power-control-ready packet for the nearest
                            // earlier PRx Configuration packet.
                            QIMsg qimsg_CFGpacket = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.PRx, 0, qimsg_loadmodulation.iMsgInd);
                            // A missing configuration packet makes this null, so the check below
                            // fails and the T_terminate outcome is kept.
                            double? dDetachTime = qimsg_loadmodulation.dStartTime - qimsg_CFGpacket?.dStartTime;
                            // Example: CFG at 5 and power-control-ready at 70 give 65, which is
                            // above 60, so sub-result 2 is replaced by NC and mapped to both
                            // packets.
                            if (dDetachTime > 60)
                            {
                                qITestResult2.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                qITestResult2.UpdateTestResult(TestResult.NC);
                                ModuleHelper.Map_TestResult_Index_Timing(qITestResult2, qimsg_loadmodulation.GlobalPktIndex, qimsg_loadmodulation.dStartTime,
                                    qimsg_CFGpacket.dStartTime);
                            }
                        }
                        else
                        {
                            // No power phase after negotiation, or none with a power-control
                            // ready packet.
                            qITestResult2.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms");
                            qITestResult2.UpdateTestResult(TestResult.FAIL);
                        }
                        qITest.AddTest(qITestResult2);
                    }
                    else
                    {
                        qITestResult1.UpdateTestResult(TestResult.NC);
                        qITestResult1.UpdateTestDesc("Tester unable to send Auxiliary Data Transport packet ,Verify the setup and rerun");
                        qITest.AddTest(qITestResult1);
                    }

                    // The identification phase before negotiation is checked even when the ADT
                    // packet was not found.
                    QIPhaseControl qIPhaseControlpacket2 = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.S01_IDENT, qIPhaseControlpacket.index);
                    if (qIPhaseControlpacket2 != null)
                    {
                        List<QIMsg> qimsg_SRQ_GP_Datapackets = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhaseControlpacket2.qIMsgs, MsgType.SrqGPData_2o);
                        QIMsg qimsg_SRQ_GP_Datapackets_PTU_OR_POT = null;
                        foreach (QIMsg msg in qimsg_SRQ_GP_Datapackets)
                        {
                            QIMsgElement pDataTrans = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.Parameter80_1_Byte_2_Bit_0);
                            // The loop stops at the first SRQ/GP data packet whose decoded element
                            // is 1; a null element throws, and the catch then skips sub-result 3.
                            if(pDataTrans.DecodedVal ==1 )
                            {
                                qimsg_SRQ_GP_Datapackets_PTU_OR_POT = msg;
                                qITestResult3.UpdateTestDesc("Tester sent SRQ/gp data packet at " + ModuleHelper.FormatTime(qimsg_SRQ_GP_Datapackets_PTU_OR_POT.dStartTime, Units.MS));
                                ModuleHelper.Map_TestResult_Index_Timing(qITestResult3, qimsg_SRQ_GP_Datapackets_PTU_OR_POT.GlobalPktIndex, qimsg_SRQ_GP_Datapackets_PTU_OR_POT.dStartTime,
                                qimsg_SRQ_GP_Datapackets_PTU_OR_POT.dStartTime);
                                break;
                            }
                        }
                        if (qimsg_SRQ_GP_Datapackets_PTU_OR_POT != null)
                        {
                            // A matching packet means NC; the description and timing come from the
                            // loop above.
                            qITestResult3.UpdateTestResult(TestResult.NC);
                        }
                        else
                        {
                            qITestResult3.UpdateTestResult(TestResult.PASS);
                            qITestResult3.UpdateTestDesc("SRQ/GP packet is replaced with ADT packet");
                        }
                    }
                    else
                    {
                        // The absence of an earlier identification phase counts as a pass.
                        qITestResult3.UpdateTestResult(TestResult.PASS);
                        qITestResult3.UpdateTestDesc("Tester havent send SRQ/GP data packet.");
                    }
                    qITest.AddTest(qITestResult3);
                }
                else
                {
                    qITestResult1.UpdateTestResult(TestResult.NC);
                    qITestResult1.UpdateTestDesc("Tester unable to send Auxiliary Data Transport packet ,Verify the setup and rerun");
                    qITest.AddTest(qITestResult1);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged only; whatever sub-results were already added remain, and the
                // method returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LINKDETECT, testCase.TestId.ToString() + "--> ValidateTest()" + ex);
            }
            return blRetvalue;
        }

        /// <summary>
        /// To Add Status messages
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            // A single expected element for ADT/1o, carrying the operator messages for received
            // and not yet received.
            StatusMessageElement statusMessageElemen1 = new StatusMessageElement(MsgType.ADT_1o, false, 1);
            statusMessageElemen1.strReceivedExpData = "Tester sent ADT/1o data packet.";
            statusMessageElemen1.strNotreceivedExpData = "Tester yet to send ADT/1o data packet, please adjust the coil!";
            statusMessageElements.Add(statusMessageElemen1);
            StatusMessage statusMessage = new StatusMessage(statusMessageElements,1);
            return statusMessage;
        }

    }
}
