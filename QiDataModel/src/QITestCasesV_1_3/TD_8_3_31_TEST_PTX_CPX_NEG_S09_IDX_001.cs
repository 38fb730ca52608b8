/*
 * Runs and checks the TD_8_3_31 negotiation-phase case. ExecuteTestcase performs two coil actions
 * on the tester, waits until the status message built by AddStatusMsgs is met, and stores the
 * captured messages as one QIvalidationhelper. ValidateTest then takes the first stored capture
 * and, in automatic mode only, adds four sub-results to the test's result object. These cover the
 * negotiation phase found through a GRQ data message with value 48, the absence of a GRQ with
 * value 49, the presence of the value-48 GRQ, and the version and manufacturer fields of its
 * response. The tester connection and the capture list are set up in the constructor and shared by
 * both steps, so ExecuteTestcase has to run before ValidateTest.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using static TeldeVio.QIHelper;
using static QiDataModel.QITestCases.iTestCase;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_3_31_TEST_PTX_CPX_NEG_S09_IDX_001 : QITestCases.iTestCase
    {
        /// <summary>
        /// Tester connection used for every service, user interaction and message lookup; the
        /// constructor fills it from GetTesterCommCfgObject(false), and the ObjComm setter can
        /// replace it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures appended by ExecuteTestcase, one per selected run; ValidateTest reads only the
        /// entry at index 0, so a second run adds an entry that is not validated.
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
        public TD_8_3_31_TEST_PTX_CPX_NEG_S09_IDX_001()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            this._qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Stop_Service is reached whether or not the test is selected; when it is not selected,
        /// only the service start and stop happen and nothing is captured.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool success = false;
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.StartTestCase_V_1_3(31, CoilType.TAC, SectionID.SS_9);
                // WaitFor(500) separates the oscillator-coil action from the following TAC pick-up
                // action.
                ObjComm.Pol_UserInteractions(TestAction.move_coil_from_tac_position_away_from_ptx_cut_across_tac_for_time_greater_thanequal_to_2sec, CoilType.Oscillator);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.position_pick_up_away_from_ptx_cutacross_tac_for_2sec, CoilType.TAC);
                // Waits through waitforvalidMsgs, using the current iFWmsupdateCount and the
                // expectation from AddStatusMsgs, before Getupdatedmsgs supplies the capture,
                // which is tagged with ComplianceSubtestEnum.NONE and the TAC coil.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TAC));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return success;
        }

        /// <summary>
        /// Returns false and changes nothing in manual mode. In automatic mode with no capture, the
        /// whole test becomes INCONCLUSIVE with a rerun hint. Otherwise the first capture is
        /// validated, and then the result object's current TestResult is passed back through
        /// UpdateTestResult after the sub-results have been added.
        /// </summary>
        public bool ValidateTest()
        {
            bool success = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    success = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCONCLUSIVE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }


            }
            return success;
        }

        /// <summary>
        /// Sub-results 2 to 5 are appended to qITest only as far as the packets allow. Without the
        /// negotiation phase, only result 2 is added, as INCONCLUSIVE. Without the value-48 GRQ,
        /// results 2 to 4 are added. Result 5 is added only when that GRQ is present. An exception
        /// is logged with the test id, and sub-results added before it stay in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool success = false;
            try
            {
                QITestResult Neg_qIphaseTest = new QITestResult("TD_8_3_31 : Verify Negotiation phase", 2);
                QITestResult GRQ_cap_Test = new QITestResult("TD_8_3_31 : Verify GRQ/cap packet", 3);
                QITestResult GRQ_ID_Test = new QITestResult("TD_8_3_31 : Verify GRQ/id packet", 4);
                QITestResult GRQ_ID_Response_Test = new QITestResult("TD_8_3_31 : Verify Response of GRQ/id packet", 5);

                // Locates the negotiation phase in the capture by a GRQ data message with value
                // 48; null means the capture has no such phase.
                QIPhaseControl neg_QIPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.Data, 48, MsgDecodedEnum.message_type__GRQ, false);
                if (neg_QIPhase != null)
                {
                    Neg_qIphaseTest.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(Neg_qIphaseTest);
                    List<QIMsg> sc_GRQ_ID_pkt = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(neg_QIPhase.qIMsgs, MsgType.Data);
                    // Within the phase, 49 selects the packet reported as GRQ/cap and 48 the one
                    // reported as GRQ/id.
                    QIMsg getcappkt = ObjComm.objhelper.GetExpectedQIMessage(neg_QIPhase.qIMsgs, MsgType.Data, MsgDecodedEnum.message_type__GRQ, 49);
                    QIMsg getIDpkt = ObjComm.objhelper.GetExpectedQIMessage(neg_QIPhase.qIMsgs, MsgType.Data, MsgDecodedEnum.message_type__GRQ, 48);
                    // A GRQ/cap packet in this run makes result 3 INCONCLUSIVE, with its time and
                    // packet index mapped; its absence is a PASS.
                    if (getcappkt != null)
                    {
                        GRQ_cap_Test.UpdateTestResult(TestResult.INCONCLUSIVE);
                        GRQ_cap_Test.UpdateTestDesc("GRQ/cap data packet is observed at " + ModuleHelper.FormatTime(getcappkt.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(GRQ_cap_Test, getcappkt.GlobalPktIndex, getcappkt.dStartTime, getcappkt.dStopTime);

                    }
                    else
                    {
                        GRQ_cap_Test.UpdateTestResult(TestResult.PASS);
                        GRQ_cap_Test.UpdateTestDesc("No GRQ_cap data packet is observed.");
                    }
                    qITest.AddTest(GRQ_cap_Test);
                    if (getIDpkt != null)
                    {
                        GRQ_ID_Test.UpdateTestDesc("GRQ/id data packet is observed at " + ModuleHelper.FormatTime(getIDpkt.dStartTime));
                        GRQ_ID_Test.UpdateTestResult(TestResult.PASS);
                        ModuleHelper.Map_TestResult_Index_Timing(GRQ_ID_Test, getIDpkt.GlobalPktIndex, getIDpkt.dStartTime, getIDpkt.dStopTime);
                        qITest.AddTest(GRQ_ID_Test);
                        // The response is searched in the whole capture, not only in the
                        // negotiation phase, relative to the GRQ/id packet.
                        QIMsg SCCnfpacket = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, getIDpkt, MsgDecodedEnum.message_type_power_transfer_command);
                        if (SCCnfpacket != null)
                        {
                            // Result 5 is updated in turn by the message type check and then by
                            // the major version, minor version and manufacturer code checks, each
                            // call writing to the same result object.
                            if (SCCnfpacket.msgType == MsgType.CPT)
                                GRQ_ID_Response_Test.UpdateTestResult(TestResult.PASS);
                            else
                                GRQ_ID_Response_Test.UpdateTestResult(TestResult.FAIL);
                            // The majorVersion variable is reused below for the minor_version and
                            // PTMC elements.
                            QIMsgElement majorVersion = ObjComm.objhelper.GetQIdecodedElement(SCCnfpacket.iMsgElements, MsgDecodedEnum.major_version);
                            if (majorVersion.ParamValue == (int)(1))
                                GRQ_ID_Response_Test.UpdateTestResult(TestResult.PASS);
                            else
                                GRQ_ID_Response_Test.UpdateTestResult(TestResult.FAIL);
                            GRQ_ID_Response_Test.UpdateTestDesc("Major version of Power Transmitter identification packet is " + majorVersion.DecodedVal + " Expected is 1");
                            majorVersion = ObjComm.objhelper.GetQIdecodedElement(SCCnfpacket.iMsgElements, MsgDecodedEnum.minor_version);
                            if (majorVersion.ParamValue == (int)(3))
                                GRQ_ID_Response_Test.UpdateTestResult(TestResult.PASS);
                            else
                                GRQ_ID_Response_Test.UpdateTestResult(TestResult.FAIL);
                            GRQ_ID_Response_Test.UpdateTestDesc("Minor version of Power Transmitter identification packet is " + majorVersion.DecodedVal + " Expected is 3");
                            majorVersion = ObjComm.objhelper.GetQIdecodedElement(SCCnfpacket.iMsgElements, MsgDecodedEnum.PTMC);
                            if (QIHelper.objgetCap.manufacturerCode != "")
                            {
                                // Removes any "0x" prefix and parses the SDF code as hex; for
                                // example, "0x1A" gives 26, which must equal the decoded PTMC
                                // ParamValue.
                                Int32 lExpectedPTMC = Convert.ToInt32(QIHelper.objgetCap.manufacturerCode.Replace("0x", ""), 16);
                                if (lExpectedPTMC == (int)(majorVersion.ParamValue))
                                {
                                    GRQ_ID_Response_Test.UpdateTestResult(TestResult.PASS);
                                    // DecodedVal is shown in lowercase hex without leading zeros,
                                    // so 26 appears as 0x1a.
                                    GRQ_ID_Response_Test.UpdateTestDesc("Manufacturer code of Power Transmitter identification packet is 0x" + Convert.ToUInt16(majorVersion.DecodedVal).ToString("x") + " mentioned in SDF data");
                                }
                                else
                                {
                                    GRQ_ID_Response_Test.UpdateTestResult(TestResult.FAIL);
                                    GRQ_ID_Response_Test.UpdateTestDesc("Manufacturer code of Power Transmitter identification packet is 0x" + Convert.ToUInt16(majorVersion.DecodedVal).ToString("x") + " not mentioned in SDF data");
                                }
                                ModuleHelper.Map_TestResult_Index_Timing(GRQ_ID_Response_Test, SCCnfpacket.GlobalPktIndex, SCCnfpacket.dStartTime, SCCnfpacket.dStopTime);
                            }
                            else
                            {
                                // With no manufacturer code in the SDF data, result 5 ends
                                // INCONCLUSIVE, and no packet timing is mapped for it.
                                GRQ_ID_Response_Test.UpdateTestResult(TestResult.INCONCLUSIVE);
                                GRQ_ID_Response_Test.UpdateTestDesc("PTMC field is empty in SDF, Verify and Rerun testcase");

                            }
                            qITest.AddTest(GRQ_ID_Response_Test);
                        }
                        else
                        {
                            GRQ_ID_Response_Test.UpdateTestResult(TestResult.INCONCLUSIVE);
                            GRQ_ID_Response_Test.UpdateTestDesc("No response is logged for GRQ_id packet, Verify the setup and rerun.");
                            qITest.AddTest(GRQ_ID_Response_Test);
                        }
                    }
                    else
                    {
                        GRQ_ID_Test.UpdateTestResult(TestResult.INCONCLUSIVE);
                        GRQ_ID_Test.UpdateTestDesc("Could not find GRQ/id packet");
                        qITest.AddTest(GRQ_ID_Test);
                    }
                }
                else
                {
                    // No negotiation phase with the value-48 GRQ was found, so results 3 to 5 are
                    // never added.
                    Neg_qIphaseTest.UpdateTestResult(TestResult.INCONCLUSIVE);
                    Neg_qIphaseTest.UpdateTestDesc("Could not find GRQ/id packet");
                    qITest.AddTest(Neg_qIphaseTest);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return success;
        }

        /// <summary>
        /// Builds what waitforvalidMsgs in ExecuteTestcase waits for: one expected Data element
        /// keyed on message_type_power_transfer_command, with one text for when it is seen and
        /// another for while it is still awaited.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstfoundmsgs = new List<StatusMessageElement>();
            StatusMessageElement SCGRQnull = new StatusMessageElement(MsgType.Data, false, 1, MsgDecodedEnum.message_type_power_transfer_command);
            SCGRQnull.strReceivedExpData = "Tester sent GRQ/ID data packet.";
            SCGRQnull.strNotreceivedExpData = "Tester yet to send GRQ/ID data packet, please adjust the coil!";
            lstfoundmsgs.Add(SCGRQnull);
            return new StatusMessage(lstfoundmsgs, 1);
        }
    }
}
