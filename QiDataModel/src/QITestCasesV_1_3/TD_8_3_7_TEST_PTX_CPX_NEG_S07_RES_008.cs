/*
 * Runs one tester session that sends an SRQ packet followed by the bytes 0x05 and 0xC1, then
 * checks the negotiation phase, the SRQ/rep packet and the reply to it. ExecuteTestcase starts the
 * service and, only when the test is selected, builds the bytes, starts test 7, has the user
 * remove and replace the coil, and waits for the APT_LPT_REQ condition from AddStatusMsgs. It then
 * stores the capture as one QIvalidationhelper. ValidateTest runs afterwards on the first stored
 * helper. It works through three steps, and each later step needs the earlier one to have found
 * its message. Every step uses the communication object obtained in the constructor.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase has to be assigned before use, since both public test methods read TestId,
    /// TestResultObject or TestCaseEnum from it.
    /// </summary>
    class TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_008 : iTestCase
    {
        #region Properties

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

        /// <summary>
        /// Replaced in the constructor by GetTesterCommCfgObject(false).
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One helper is added per selected run, and validation reads only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_008
        /// </summary>
        public TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_008()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);

            //to store the validation helper, gets the required messages from the devicce
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Methods

        /// <summary>
        /// To execute the TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_008
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool result = false;
            /// 1. Initial procedure
            /// 2. Start test
            /// 3. Put Tester in the well-defined free-space
            /// 4. Run the Driver 
            /// 5. Get new Active Tx
            /// 6. Acquire QI Packets
            /// 7. Stop Test
            /// 8. Data analysis:Validate the Test
            /// 9. Clean up procedure

            ObjComm.Start_Service(testCase.TestId.ToString());

            // An unselected test stores no helper, which leads ValidateTest outside manual mode to
            // the incomplete-capture message.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                List<byte> ADQIPkt = new List<byte>();

                // The list returned for SRQ replaces the empty one. 0x05 and then 0xC1 are
                // appended, and that order is the order they have in the list passed on below.
                ADQIPkt = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);

                ADQIPkt.Add(0x05);

                ADQIPkt.Add(0xC1);

                // Passes test number 7 with STANDARD and Section_9, after both bytes have been
                // appended.
                ObjComm.StartTestCase_V_1_3(7, CoilType.STANDARD, SectionID.Section_9, false, true, ADQIPkt);

                /// Do the comple POL
                ObjComm.Pol_UserInteractions(TestAction.Remove_right, CoilType.A5);

                // The 500 pause sits between removing the coil as A5 and replacing it as STANDARD,
                // and the steps must keep this order.
                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction.Replace_right, CoilType.STANDARD);

                // Blocks until an APT_LPT_REQ with Attributes_xmit_power_target is seen, or until
                // the limit given by the literal 180 is reached.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // The capture is stored tagged with NONE and STANDARD, for ValidateTest to read
                // back at index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.STANDARD));
            }
            // Runs on both paths, so that the session opened by Start_Service is always ended.
            ObjComm.Stop_Service(testCase.TestId.ToString());

            return result;
        }

        /// <summary>
        /// To validate the TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_008
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool result = false;
            // Manual mode skips validation entirely and writes nothing to the result object.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The overload adds its sub-results first. The object's overall TestResult is
                    // then passed back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.UserDefined);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return result;
        }

        /// <summary>
        /// Validates the TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_008 testcase
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                // Three sub-results in order: negotiation (1), SRQ packet (2) and response (3).
                // Which of them get added depends on how far the search gets.
                QITestResult testNeg = new QITestResult("TD_8_3_7 : Verify Negotiation Phase", 1);

                QITestResult SRQqIData = new QITestResult("TD_8_3_7 : Verify SRQ packet", 2);

                QITestResult SRQPData = new QITestResult("TD_8_3_7 : Verify the Response of SRQ packet", 3);

                // Looks for a Negotiation phase holding an APT_LPT_REQ with
                // Attributes_xmit_power_target. Without one, only testNeg is added, as
                // UserDefined, and no packet checks run.
                QIPhaseControl qIPCNeg = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.APT_LPT_REQ, 1, MsgDecodedEnum.Attributes_xmit_power_target);

                if (qIPCNeg != null)
                {
                    testNeg.UpdateTestResult(TestResult.PASS);

                    qITest.AddTest(testNeg);

                    QIMsg qI0 = null;
                    QIMsg SRQqi = null;

                    // Within that phase, picks an APT_LPT_REQ whose DI_Additional_Type is 2. It
                    // anchors the search for the SRQ/rep packet.
                    qI0 = ObjComm.objhelper.GetExpectedQIMessage(qIPCNeg.qIMsgs, MsgType.APT_LPT_REQ, MsgDecodedEnum.DI_Additional_Type, 2);

                    if (qI0 != null)
                    {
                        // GetImmediateQImsg is called with true next to qI0. The message it
                        // returns must be an APT_LPT_REQ and must decode DI_Additional_Type to 5
                        // to count as the SRQ/rep packet.
                        QIMsg qIMinus1 = ObjComm.objhelper.GetImmediateQImsg(qIPCNeg.qIMsgs, qI0, true, MsgDecodedEnum.DI_Additional_Type);

                        if (qIMinus1 != null && qIMinus1.msgType == MsgType.APT_LPT_REQ)
                        {
                            QIMsgElement SRQtype = ObjComm.objhelper.GetQIdecodedElement(qIMinus1.iMsgElements, MsgDecodedEnum.DI_Additional_Type);

                            // For example, a neighbouring message that decodes to 5 becomes SRQqi
                            // and passes. One that decodes to 3 leaves SRQqi null, so both this
                            // check and the response check end as UserDefined.
                            if (SRQtype.DecodedVal == 5)
                            {
                                SRQqi = qIMinus1;

                                // PASS is set before VerifySpecificRequest receives the same
                                // result object along with 5, 3 and 1.
                                SRQqIData.UpdateTestResult(TestResult.PASS);

                                /// VerifySpecificRequest
                                ObjComm.objhelper.VerifySpecificRequest(SRQqIData, SRQqi, 5, 3, 1);

                                SRQqIData.UpdateTestDesc("Tester sent SRQ/rep data packet at " + ModuleHelper.FormatTime(SRQqi.dStartTime));
                                SRQqIData.UpdateTestDesc("SRQ/rep is sent next immediate to SRQ/rpr packet");
                                ModuleHelper.Map_TestResult_Index_Timing(SRQqIData, SRQqi.GlobalPktIndex, SRQqi.dStartTime, SRQqi.dStartTime);
                            }
                            else
                            {
                                SRQqIData.UpdateTestResult(TestResult.UserDefined);
                                SRQqIData.UpdateTestDesc("SRQ/rep is not sent next immediate to SRQ/rpr packet");
                            }
                        }
                        else
                        {
                            SRQqIData.UpdateTestResult(TestResult.UserDefined);
                            SRQqIData.UpdateTestDesc("SRQ/rep is not sent next immediate to SRQ/rpr packet");
                        }

                        // SRQqIData is added once qI0 exists, whatever branch above set its
                        // result.
                        qITest.AddTest(SRQqIData);

                        // SRQqi is set only in the value-5 branch, so any adjacency failure leads
                        // to the UserDefined response entry.
                        if (SRQqi != null)
                        {
                            // Looks up the reply to the SRQ/rep packet in the full capture, not
                            // just the negotiation phase, using the Status element.
                            QIMsg qR_SRQrsp = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, SRQqi, MsgDecodedEnum.Status);

                            #region Verify SRQ packet Response
                            if (qR_SRQrsp != null)
                            {
                                // optPT and countPT pass, while emptyPT and ResPrgPT fail. Any
                                // other reply type sets no result here, but the description and
                                // timing are still added.
                                if (qR_SRQrsp.msgType == MsgType.SRQ_RSP_optPT || qR_SRQrsp.msgType == MsgType.SRQ_RSP_countPT)
                                    SRQPData.UpdateTestResult(TestResult.PASS);
                                else if (qR_SRQrsp.msgType == MsgType.SRQ_RSP_emptyPT || qR_SRQrsp.msgType == MsgType.SRQ_RSP_ResPrgPT)
                                    SRQPData.UpdateTestResult(TestResult.FAIL);

                                SRQPData.UpdateTestDesc("Response for SRQ/rep packet is " + qR_SRQrsp.msgType.ToString());
                                ModuleHelper.Map_TestResult_Index_Timing(SRQPData, qR_SRQrsp.GlobalPktIndex, qR_SRQrsp.dStartTime, qR_SRQrsp.dStartTime);
                            }
                            else
                            {
                                SRQPData.UpdateTestResult(TestResult.UserDefined);
                                SRQPData.UpdateTestDesc("No response was generated for SRQ/rep packet, verify the setup and rerun");
                            }
                            #endregion
                        }
                        else
                        {
                            SRQPData.UpdateTestDesc("Tester unable to send SRQ/rep packet ,Verify the setup and rerun");
                            SRQPData.UpdateTestResult(TestResult.UserDefined);
                        }
                        qITest.AddTest(SRQPData);
                    }
                    else
                    {
                        // When no DI_Additional_Type 2 message is found, SRQqIData is added as
                        // UserDefined and SRQPData is never added.
                        SRQqIData.UpdateTestDesc("Tester unable to send Specific request packet,Verify the set up and rerun");
                        SRQqIData.UpdateTestResult(TestResult.UserDefined);
                        qITest.AddTest(SRQqIData);
                    }
                }
                else
                {
                    testNeg.UpdateTestDesc("BSUT could not enter into negotiation Phase with expected packet,Verify the setup and rerun");
                    testNeg.UpdateTestResult(TestResult.UserDefined);
                    qITest.AddTest(testNeg);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the test enum and not rethrown. Sub-results added
                // before it remain on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + ex);
            }
            return result;
        }

        /// <summary>
        /// To add Status messages
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> messageElements = new List<StatusMessageElement>();

            // The single wait element: an APT_LPT_REQ keyed on Attributes_xmit_power_target, the
            // same message type and element the negotiation search in ValidateTest looks for.
            StatusMessageElement SRQrepQI = new StatusMessageElement(MsgType.APT_LPT_REQ, false, 1, MsgDecodedEnum.Attributes_xmit_power_target);

            SRQrepQI.strReceivedExpData = "Tester sent SRQ/RePing data packet.";

            SRQrepQI.strNotreceivedExpData = "Tester yet to send SRQ/Reping data packet, please adjust the coil!";

            messageElements.Add(SRQrepQI);

            return new StatusMessage(messageElements, 1);
        }
       #endregion
    }
}
