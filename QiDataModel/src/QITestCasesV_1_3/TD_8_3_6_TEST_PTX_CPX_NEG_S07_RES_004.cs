/*
 * Exercises one FOD negotiation case on the tester and evaluates the captured traffic.
 * ExecuteTestcase sends FOD custom data ending in 0xFF and 0x39, resets the base station, starts
 * the Qi test and stores the captured messages once the AddStatusMsgs condition has been waited
 * on. ValidateTest() hands the first capture to the overload, which records sub-results for the
 * negotiation phase and for an FOD packet with third octet 3 immediately following a
 * received-power packet. A third sub-result, the BSUT's reply to that packet, passes only as a
 * power-loss message. testCase must be assigned and ExecuteTestcase run before validation.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// TD_8_3_6_TEST_PTX_CPX_NEG_S07_RES_004 : Verify that BSUT sends out FOD packet with command FOD/3 dd.
    /// </summary>
    class TD_8_3_6_TEST_PTX_CPX_NEG_S07_RES_004 : iTestCase
    {
        #region - Private Variables -

        /// <summary>
        /// Tester connection from GetTesterCommCfgObject(false); used to run the test and, through
        /// objhelper, to search the capture during validation.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        /// <summary>
        /// Must be assigned through testCase before ExecuteTestcase, which reads TestId and
        /// TestResultObject from it at once.
        /// </summary>
        private TestCaseDetails testObj = null;

        /// <summary>
        /// ExecuteTestcase appends a capture per selected run; validation uses only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion - End of Private Variables -

        #region - Public Properties -

        /// <summary>
        /// Represents the test case details
        /// </summary>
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


        #endregion - End of Public Properties -

        #region - Constructor -

        /// <summary>
        /// default constructor
        /// </summary>
        public TD_8_3_6_TEST_PTX_CPX_NEG_S07_RES_004()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Empty until ExecuteTestcase stores a capture; ValidateTest treats Count 0 as ERROR.
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion - End of Constructor -

        #region - Public Methods -


        /// <summary>
        /// Executes the actions on Test Case and Manual setup
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;
            // The service runs under this test's id until Stop_Service at the end, selected or
            // not.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // Unselected cases store nothing, which validation later reports as ERROR.
            if (testCase.TestResultObject.m_IsSelected)
            {

                List<byte> customdata = new List<byte>();
                // The FOD encoding is extended with 0xFF and 0x39; validation then matches raw
                // byte 0x39 to find the negotiation phase.
                customdata = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.FOD, -1);
                customdata.Add(0xFF);
                customdata.Add(0x39);
                // Class 6 is passed as the class byte and, cast, as the CoilType parameter, with
                // the section id and the custom data.
                ObjComm.StartTestCase_V_1_3((byte)PowerRxOperatingClasses.PowerRxClass6_19W_30W, (AppFrameWork.CoilType)PowerRxOperatingClasses.PowerRxClass6_19W_30W, SectionID.PTx_843_40_to_870_365W ,customData: customdata);
                // Reset on TPR_1A and Qi start on TPR_1F, separated by WaitFor(500); the capture
                // is tagged TPR_1F.
                ObjComm.Pol_UserInteractions(TestAction.ResetsBSS, CoilType.TPR_1A, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.StartQiTest, CoilType.TPR_1F, true);
                // Waits for the expected SpecificRequest defined in AddStatusMsgs, counting from
                // the current update count.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stores whatever was collected; content checks happen only in ValidateTest.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_1F));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return result;
        }


        /// <summary>
        /// validate the test case
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool result = false;

            // Nothing is evaluated in manual mode.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is judged; sub-results go into TestResultObject.
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The result object's current TestResult is set on it again after the
                    // sub-tests are appended.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached with no stored capture, such as when the case was not selected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return result;
        }

        #endregion - End of Public Methods -

        #region - Private Methods -

        /// <summary>
        /// validate the captured messages
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // A sub-result enters qITest only once its branch decides it; a missing negotiation
            // phase leaves only subtest 1, a missing ReceivedPower packet leaves subtests 1 and 2.
            bool result = false;
            try
            {
                //Creating subtest steps and initializing with test result
                QITestResult TestResult1 = new QITestResult("TD_8_3_6 : Verify Negotiation Phase", 1);
                QITestResult TestResult2 = new QITestResult("TD_8_3_6 : Verify FOD packet", 2);
                QITestResult TestResult3 = new QITestResult("TD_8_3_6 : Verify the Response of FOD packet", 3);

                //3) checking for FOD/3 packet
                QIPhaseControl NegotiationPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.SpecificRequest, 0x39, MsgDecodedEnum.RAW_MSG_BYTES, false);
                if (NegotiationPhase != null)
                {
                    TestResult1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(TestResult1);
                    //Verify FOD/3  Packet
                    QIMsg receivedExpIDpktSig = ObjComm.objhelper.GetExpectedQIMessage(NegotiationPhase.qIMsgs, MsgType.ReceivedPower, MsgDecodedEnum.sigStrength, 2);
                    QIMsg objFODpktSignal = null;
                    if (receivedExpIDpktSig != null)
                    {
                        // The FOD candidate is the message right next to that ReceivedPower packet
                        // and must be a SpecificRequest.
                        QIMsg SpecificReqpktSig = ObjComm.objhelper.GetImmediateQImsg(NegotiationPhase.qIMsgs, receivedExpIDpktSig, true, MsgDecodedEnum.sigStrength);
                        //ReceivedPowerPkt followed by SpecificReq
                        if ((SpecificReqpktSig != null) && SpecificReqpktSig.msgType == MsgType.SpecificRequest)
                        {
                            QIMsgElement third_octet = ObjComm.objhelper.GetQIdecodedElement(SpecificReqpktSig.iMsgElements, MsgDecodedEnum.FODThirdOctet);
                            QIMsgElement SecondOcte = ObjComm.objhelper.GetQIdecodedElement(SpecificReqpktSig.iMsgElements, MsgDecodedEnum.FirstOctet);

                            // Missing decoded elements count as a mismatch instead of throwing. A
                            // match needs FirstOctet 0x3F and FODThirdOctet 3; one decoding to
                            // 0x3F and 2, for example, marks subtest 2 ERROR, while a match gets
                            // descriptions and timing but no verdict here.
                            if ((third_octet != null) && (SecondOcte != null) && (third_octet.DecodedVal == 3) && (SecondOcte.DecodedVal == 0x3F))
                            {
                                //assigning FOD packet for further verification.
                                objFODpktSignal = SpecificReqpktSig;

                                // The payload reported is the third octet's ParamValue in hex,
                                // plus the start time in milliseconds.
                                TestResult2.UpdateTestDesc("Tester sent FOD/3 data packet with payload as 0x" + third_octet.ParamValue.ToString("X") + " observed at " + ModuleHelper.FormatTime(SpecificReqpktSig.dStartTime, Units.MILLI_SEC));
                                TestResult2.UpdateTestDesc("FOD/3 is sent next immediate to SRQ/rpr packet");
                                ModuleHelper.Map_TestResult_Index_Timing(TestResult2, objFODpktSignal.GlobalPktIndex, objFODpktSignal.dStartTime, objFODpktSignal.dStartTime);
                            }
                            else
                            {
                                TestResult2.UpdateTestResult(TestResult.ERROR);
                                TestResult2.UpdateTestDesc("FOD/3 is not sent next immediate to SRQ/rpr packet");
                            }

                        }
                        else //SpecificReq not found after SRQ/rpr
                        {
                            TestResult2.UpdateTestResult(TestResult.ERROR);
                            TestResult2.UpdateTestDesc("FOD/3 is not sent next immediate to SRQ/rpr packet");
                        }
                        qITest.AddTest(TestResult2);
                        //FOD/3 Timing etc

                        if (objFODpktSignal != null)
                        {
                            // Verify FOD packet
                            this.ObjComm.objhelper.VerifyFODPacket(TestResult2, objFODpktSignal, 0x3F, 3, 0x39);

                            // The reply is looked up across the whole capture, not only the
                            // negotiation phase.
                            QIMsg ResponseToFOD = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, objFODpktSignal, MsgDecodedEnum.MaximumPowerMessage);
                            if (ResponseToFOD != null)
                            {
                                // PowerLossMsg is the only passing reply; MaxPowerMsg, InValidPkt
                                // and FixedSlewReq fail, and other types are only described.
                                if (ResponseToFOD.msgType == MsgType.PowerLossMsg)
                                    TestResult3.UpdateTestResult(TestResult.PASS);
                                else if (ResponseToFOD.msgType == MsgType.MaxPowerMsg || ResponseToFOD.msgType == MsgType.InValidPkt || ResponseToFOD.msgType == MsgType.FixedSlewReq)
                                    TestResult3.UpdateTestResult(TestResult.FAIL);
                                TestResult3.UpdateTestDesc("Response for FOD packet is " + ResponseToFOD.msgType.ToString());
                                ModuleHelper.Map_TestResult_Index_Timing(TestResult3, ResponseToFOD.GlobalPktIndex, ResponseToFOD.dStartTime, ResponseToFOD.dStopTime);
                            }
                            else
                            {
                                //ResponseToFOD Not Found
                                //Inconclusive
                                TestResult3.UpdateTestResult(TestResult.ERROR);
                                TestResult3.UpdateTestDesc("No response was generated for FOD packet, verify the setup and rerun");

                            }
                        }
                        else
                        {
                            TestResult3.UpdateTestDesc("Tester unable to send FOD/3 packet ,Verify the setup and rerun");
                            TestResult3.UpdateTestResult(TestResult.ERROR);
                        }
                        qITest.AddTest(TestResult3);
                    }
                    else
                    {
                        TestResult2.UpdateTestDesc("Tester unable to send Specific request packet,Verify the set up and rerun");
                        TestResult2.UpdateTestResult(TestResult.ERROR);
                        qITest.AddTest(TestResult2);
                    }
                }
                else
                {
                    TestResult1.UpdateTestDesc("BSUT could not enter into negotiation Phase with expected packet,Verify the setup and rerun");
                    TestResult1.UpdateTestResult(TestResult.ERROR);
                    qITest.AddTest(TestResult1);
                }
            }
            catch (Exception ex)
            {
                // Sub-results added before an exception are kept; the exception is logged under
                // the TestCaseEnum name.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorMode, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + ex);
            }
            return result;
        }


        #endregion - End of Private Methods -


        /// <summary>
        /// Builds the one-element condition for waitforvalidMsgs: a SpecificRequest, with operator
        /// texts for received and not yet received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> smes = new List<StatusMessageElement>();
            StatusMessageElement sme = new StatusMessageElement(MsgType.SpecificRequest, false, 1, MsgDecodedEnum.MaximumPowerMessage);
            sme.strReceivedExpData = "Tester sent FOD data packet.";
            sme.strNotreceivedExpData = "Tester yet to send FOD data packet, please adjust the coil!";
            smes.Add(sme);
            return new StatusMessage(smes, 1);
        }
    }
}
