/*
 * Runs and judges a negotiation test in which the tester injects an ADT/1e packet, then reads the
 * captured traffic to see how the unit under test ends the exchange. ExecuteTestcase drives the
 * rig: it builds the ADT/1e payload, starts the V1.3 setup, asks the operator to swap coils and
 * stores the capture in qIvalidationhelpers. ValidateTest() must run afterwards; it passes the
 * first stored helper to the two-argument overload. That overload finds the negotiation phase and
 * adds up to four sub-results to the test's result object: ADT sent, consecutive ADT timing,
 * T_terminate and SRQ/GP presence. AddStatusMsgs supplies the operator prompts used while the run
 * waits for the ADT packet.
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
    /// DefineADTP-1e Packet 
    /// Confirm iL terminates PTP communications. 
    /// Inject ADTP-1e packet (to facilitate iL termination of all PTP msg exchange with current unit).
    /// </summary>
    class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_006 : iTestCase
    {
        #region private member variables
        /// <summary>
        /// private member variable to hold the test case details
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Set through testCase before ExecuteTestcase or ValidateTest runs; both methods
        /// dereference it without a null check.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one helper per run, but ValidateTest reads only index 0, so a
        /// second execution without clearing leaves the first capture in use.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion
        #region Constructor for the class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_006 to initialize the member variables
        /// <summary>
        /// Constructor for the class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_006 to initialize the member variables
        /// </summary>
        public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_006()
        {
            // The communication object is fetched once here; the ObjComm setter can replace it
            // later.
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
        /// Public getter and setter over _qivalidation; setting it to null makes ValidateTest throw
        /// when it reads Count.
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
            // Start_Service and Stop_Service bracket the run under the test id; Stop_Service is
            // reached whether or not the test is selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // An unselected test does no hardware steps and adds no helper, so outside manual mode
            // ValidateTest reports it as NC.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The payload begins with the ADT/1e message-type byte, followed by the bytes the
                // helper generates for that type.
                List<byte> payload = new List<byte>() { (byte)MsgType.ADT_1e };
                payload.AddRange(ObjComm.objhelper.UpdatePayload((int)MsgType.ADT_1e));
                // Clears the previous test's state before the new setup is started.
                ObjComm.objTester.ClearPrevTestCase();
                //Test Setup - S6
                ObjComm.StartTestCase_V_1_3(5, CoilType.PRIMARY, SectionID._7_3_OO_Power_Control, false, false, payload);
                // The packet-to-packet gap is set to 78 minus the configured ADT packet length, so
                // a longer packet leaves a shorter gap.
                ObjComm.objTester.Configurable_PacketTOPacket_timing(78 - (int)ObjComm.QITimingParameters.ADT_1_Pkt_length);
                //Test Step: 2 - Remove S from T
                ObjComm.Pol_UserInteractions(TestAction.RemoveCoil, CoilType.SECONDARY);
                ObjComm.WaitFor(500);
                //Test Step: 3 - Place T on S
                ObjComm.Pol_UserInteractions(TestAction.Placecoil, CoilType.PRIMARY);
                // Waits, bounded by the one-minute delay parameter, while showing the ADT/1e
                // prompts from AddStatusMsgs to the operator.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Snapshots the messages captured so far into a new helper tagged with the primary
                // coil; ValidateTest inspects this helper.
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
            // In manual mode nothing is evaluated or written to the result, and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first captured helper is validated.
                    blRetvalue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // After the sub-tests are added, the result object's own TestResult is passed
                    // back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty helper list means nothing was captured (for example, the test was
                    // not selected), and this is reported as NC.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NC);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return blRetvalue;
        }
        /// <summary>
        /// To verify the Auxiliary Data Transport/1e packet
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // No path sets this to true; outcomes are carried only by the sub-results added to
            // qITest.
            bool blRetvalue = false;
            try
            {
                // The sub-results are numbered 1 to 4, but when the ADT packet is found they are
                // added in the order 1, 4, 2, 3.
                QITestResult qITestResult1 = new QITestResult("TD_8_3_5 : Verify Auxiliary Data Transport/1e packet", 1);
                QITestResult qITestResult2 = new QITestResult("TD_8_3_5 : Measure T_terminate", 2);
                QITestResult qITestResult3 = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", 3);
                QITestResult qITestResult4 = new QITestResult("TD_8_3_5 : Verify timing of consecutive ADT packets", 4);

                double dADTpkttime = 0;
                QIMsg qimsg_ADTpacket = null;
                // Finds the negotiation phase in the capture; if there is none, the final else
                // adds only sub-result 1, as NC.
                QIPhaseControl qIPhaseControlpacket = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.S03_NEG, 0, 0, MsgType.UNDEFINED);
                if (qIPhaseControlpacket != null)
                {
                    qimsg_ADTpacket = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControlpacket, MsgType.ADT_1e, 1);
                    if (qimsg_ADTpacket != null)
                    {
                        qITestResult1.UpdateTestResult(TestResult.PASS);
                        qITestResult1.UpdateTestDesc("Tester sent ADT/1e packet at " + ModuleHelper.FormatTime(qimsg_ADTpacket.dStartTime, Units.MS));
                        ModuleHelper.Map_TestResult_Index_Timing(qITestResult1, qimsg_ADTpacket.GlobalPktIndex, qimsg_ADTpacket.dStartTime,
                            qimsg_ADTpacket.dStartTime);
                        qITest.AddTest(qITestResult1);
                        //Time difference between two consecutive Auxiliary Data Transport packets
                        List<QIMsg> ADTpackets = qIPhaseControlpacket.qIMsgs.FindAll(x => x.msgType == MsgType.ADT_1e);
                        if (ADTpackets.Count > 0)
                        {
                            // T_terminate is measured from the last ADT/1e packet in the
                            // negotiation phase, while sub-result 4 is anchored on the first one.
                            qimsg_ADTpacket = ADTpackets.Last();
                            ModuleHelper.Map_TestResult_Index_Timing(qITestResult4, ADTpackets.First().GlobalPktIndex, ADTpackets.First().dStartTime
                                , ADTpackets.First().dStartTime);
                        }
                        else
                            qimsg_ADTpacket = null;
                        // The description and timing check run even if ADTpackets is empty; the
                        // limits 60 and 20 go to the helper unchanged.
                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(qITestResult4, ADTpackets);
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(qITestResult4, ADTpackets, 60, 20);
                        qITest.AddTest(qITestResult4);
                        //time T_terminate: transmission of ADT packet to commence communications
                        QIPhaseControl qIPhaseControlpacket1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.S04_POW_TELDENO, qIPhaseControlpacket.index, 1, MsgType.UNDEFINED);
                        // Takes the first power-control-ready packet from the power phase that the
                        // helper finds relative to the negotiation phase's index.
                        QIMsg qimsg_loadmodulation = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControlpacket1, MsgType.PWRCNTRLREADY, 1);
                        if (qimsg_loadmodulation != null)
                        {
                            // GetT_terminate fills sub-result 2 from the last ADT packet and this
                            // power-control-ready packet.
                            ObjComm.objhelper.GetT_terminate(qITestResult2, qimsg_loadmodulation, qimsg_ADTpacket);
                            // Searches back from the power-control-ready packet's index for the
                            // previous Configuration packet of category PRx.
                            QIMsg qimsg_CFGpacket = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.PRx, 0, qimsg_loadmodulation.iMsgInd);
                            // If no configuration packet is found, the difference is null, the
                            // comparison below is false, and the T_terminate result stands.
                            double? dDetachTime = qimsg_loadmodulation.dStartTime - qimsg_CFGpacket?.dStartTime;
                            // Example: a CFG packet at 10 and power-control-ready at 75 give 65,
                            // which is over 60, so sub-result 2 becomes NC with both packets
                            // mapped.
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

                    // Looks for the identification phase before the negotiation phase; this runs
                    // whether or not the ADT packet was found.
                    QIPhaseControl qIPhaseControlpacket2 = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.S01_IDENT, qIPhaseControlpacket.index);
                    if (qIPhaseControlpacket2 != null)
                    {
                        List<QIMsg> qimsg_SRQ_GP_Datapackets = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhaseControlpacket2.qIMsgs, MsgType.SrqGPData_2o);
                        QIMsg qimsg_SRQ_GP_Datapackets_PTU_OR_POT = null;
                        foreach (QIMsg msg in qimsg_SRQ_GP_Datapackets)
                        {
                            QIMsgElement pDataTrans = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.Parameter80_1_Byte_2_Bit_0);
                            // The first SRQ/GP data packet whose decoded element equals 1 is kept
                            // and the search stops; a null element would throw, be logged by the
                            // catch, and leave this sub-result unadded.
                            if (pDataTrans.DecodedVal == 1)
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
                            // Finding such a packet gives NC; its description and timing were
                            // already set inside the loop.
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
                        // If there is no earlier identification phase, the result is a pass.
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
                // Exceptions are only logged; sub-results added before the throw stay on qITest,
                // and false is returned.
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
            // Holds one expected element, the ADT/1e packet, with the operator text for when it
            // has and has not yet arrived.
            StatusMessageElement statusMessageElemen1 = new StatusMessageElement(MsgType.ADT_1e, false, 1);
            statusMessageElemen1.strReceivedExpData = "Tester sent ADT/1e data packet.";
            statusMessageElemen1.strNotreceivedExpData = "Tester yet to send ADT/1e data packet, please adjust the coil!";
            statusMessageElements.Add(statusMessageElemen1);
            StatusMessage statusMessage = new StatusMessage(statusMessageElements, 1);
            return statusMessage;
        }

    }
}
