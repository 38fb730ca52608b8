/*
 * Runs the illegal WPID/hi packet test case. ExecuteTestcase makes the tester send a configuration
 * packet and then the illegal packet during the in-band power section, and it saves the capture in
 * qIvalidationhelpers. ValidateTest grades the first saved capture into three sub-results: the
 * packet's values, T_terminate and the configuration packet. Execution must come first, since an
 * empty list leads validation to report FAIL_To_Capture. Throughout this file, the packet under
 * test is looked up as MsgType.EndPowerTransfer: in the wait list, in the phase search and for the
 * length used when no in-band phase exists.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_006 : iTestCase
    {
        /// <summary>
        /// Tester connection fetched in the constructor and used by every tester call below.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures appended by ExecuteTestcase; ValidateTest uses only the first one.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;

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

        public TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_006()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            // Never set to true; outcomes live on testCase.TestResultObject.
            bool bRes = false;
            ObjComm.Start_Service(testCase.TestId, null, false);

            // When the case is not selected, nothing is captured but the service is still started
            // and stopped.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> lilleegalByes = new List<byte>();
                // Takes the injected bytes from the Illegal_WPID_HI entry, discarding the empty
                // list created on the line above.
                lilleegalByes = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_WPID_HI);
                // Starts the tester on Power_InBand with the primary coil and the bytes to inject.
                ObjComm.StartTestCase_V_1_3(17, CoilType.PRIMARY_COIL, SectionID.Power_InBand, false, true, lilleegalByes, false);
                ObjComm.Pol_UserInteractions(TestAction.StartPower_Without_SignalReset, CoilType.PRIMARY_COIL);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Wait_For_Signal_Strength, CoilType.PRIMARY_COIL);
                // Waits, within the one-minute timing parameter, for the two packets named by
                // AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Keeps the collected messages as the single input for validation.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_COIL));
            }
            ObjComm.Stop_Service(testCase.TestId, null, false);
            return bRes;
        }
        public bool ValidateTest()
        {
            bool bRes = false;
            // Manual mode leaves the result untouched and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is graded; the result object's current result is then
                    // passed back through UpdateTestResult.
                    bRes = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL_To_Capture);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
        
            return bRes;
        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRes = false;
            try
            {

                // Sub-results 1 to 3. Each branch below adds only those it reaches, so an early
                // miss leaves later ones out of qITest.
                QITestResult testValidation = new QITestResult("TD_8_2_17 : Verify WPID/hi packet", 1);
                QITestResult TestValidation1 = new QITestResult("TD_8_2_17 : Measure T_terminate", 2);
                QITestResult TestValidation2 = new QITestResult("TD_8_2_17 : Verify Configuration Packet", 3);
               
                double Tterm = 0;
                // Finds the first in-band power phase from index 0. Without one, grading goes to
                // ValidateIllegalPacketsTermination_Neg.
                QIPhaseControl power_tx_qiPhaseControl1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_InBand, 0, 1, MsgType.CommonMsgs);
                if (power_tx_qiPhaseControl1 != null)
                {
                    // Takes the first EndPowerTransfer-typed packet in the in-band phase as the
                    // packet under test.
                    QIMsg pkt81 = ObjComm.objhelper.GetExpectedPacketfromPhase(power_tx_qiPhaseControl1, MsgType.EndPowerTransfer, 1);
                    if (pkt81 != null)
                    {
                        // Finds the identification phase relative to the in-band phase's index;
                        // its configuration packet anchors the adjacency check.
                        QIPhaseControl idn_qiPhaseControl = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification, power_tx_qiPhaseControl1.index);

                        if (idn_qiPhaseControl != null)
                        {
                            QIMsg idnPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(idn_qiPhaseControl, MsgType.Configuration, 1);
                            if (idnPkt != null)
                            {
                                QIMsgElement mfgcode_wpid = ObjComm.objhelper.GetQIdecodedElement(pkt81.iMsgElements, MsgDecodedEnum.MFGCode_WPID);
                                QIMsgElement serialnumber_wpid = ObjComm.objhelper.GetQIdecodedElement(pkt81.iMsgElements, MsgDecodedEnum.SerialNumber_WPID);
                                // Both decoded parameters must equal the fixed values 2330273 and
                                // 21446 for MANUAL. Either branch writes two texts: the first
                                // parameter with the packet's start time formatted in ms, and the
                                // second parameter.
                                if (mfgcode_wpid.ParamValue == 2330273
                                    && serialnumber_wpid.ParamValue == 21446)
                                {
                                    testValidation.UpdateTestResult(TestResult.MANUAL);
                                    testValidation.UpdateTestDesc("Tester sent WPID data packet is " + mfgcode_wpid.ParamValue.ToString() +
                                        " at " + ModuleHelper.FormatTime((pkt81.dStartTime), Units.MS));
                                     testValidation.UpdateTestDesc("Tester sent WPID packet With CRC value " + serialnumber_wpid.ParamValue.ToString());

                                }
                                else
                                {
                                    testValidation.UpdateTestResult(TestResult.FAIL_To_Capture);
                                    testValidation.UpdateTestDesc("Tester sent WPID data packet is " + mfgcode_wpid.ParamValue.ToString() +
                                       " at " + ModuleHelper.FormatTime((pkt81.dStartTime), Units.MS));
                                    testValidation.UpdateTestDesc("Tester sent WPID packet With CRC value " + serialnumber_wpid.ParamValue.ToString());
                                }
                                // Gets the helper's message adjacent to the configuration packet
                                // and maps its index and timing onto sub-result 1. A null result
                                // throws and is handled in the catch block.
                                QIMsg cfgPkt = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, idnPkt, true, MsgDecodedEnum.tempEnm);
                                ModuleHelper.Map_TestResult_Index_Timing(testValidation, cfgPkt.GlobalPktIndex, cfgPkt.dStartTime, cfgPkt.dStopTime);
                                // MANUAL is restored only when the adjacent message has the tested
                                // packet's type and both values matched. With a value mismatch,
                                // FAIL_To_Capture stays even though the text reports adjacency.
                                if (cfgPkt.msgType == pkt81.msgType)
                                {
                                    if (mfgcode_wpid.ParamValue == 2330273 && serialnumber_wpid.ParamValue == 21446)
                                        testValidation.UpdateTestResult(TestResult.MANUAL);
                                    testValidation.UpdateTestDesc("WPID packet is sent next immediate to CFG packet");
                                    qITest.AddTest(testValidation);
                                }
                                else
                                {
                                    // A different adjacent message type overrides any earlier
                                    // MANUAL.
                                    testValidation.UpdateTestResult(TestResult.FAIL_To_Capture);
                                    testValidation.UpdateTestDesc("WPID packet is not sent next immediate to CFG packet, Verify the setup and rerun");
                                    qITest.AddTest(testValidation);
                                }
                                // Finds the first power transfer phase after the in-band one;
                                // GetT_terminate fills sub-result 2 from its end power packet and
                                // the tested packet.
                                QIPhaseControl power_tx_qiPhaseControl2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, power_tx_qiPhaseControl1.index, 1, MsgType.CommonMsgs);
                                if (power_tx_qiPhaseControl2 != null)
                                {

                                    QIMsg endPowerPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(power_tx_qiPhaseControl2, MsgType.EndPowerTransfer, 1);
                                    ObjComm.objhelper.GetT_terminate(TestValidation1, endPowerPkt, pkt81);
                                    qITest.AddTest(TestValidation1);
                                }
                                else
                                {
                                    // Without a later power transfer phase, sub-result 2 fails and
                                    // no time is measured.
                                    TestValidation1.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                    TestValidation1.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(TestValidation1);
                                }

                                // BSUT should be in config mode.
                                ObjComm.objhelper.VerifyConfigurationPacket(TestValidation2, idnPkt, -1, -1, 0);
                                qITest.AddTest(TestValidation2);
                            }
                            else
                            {
                                // With no configuration packet, only sub-result 3 is recorded, as
                                // FAIL_To_Capture.
                                TestValidation2.UpdateTestResult(TestResult.FAIL_To_Capture);
                                TestValidation2.UpdateTestDesc("Tester unable to send CFG packet , verify the set up and rerun.");
                                qITest.AddTest(TestValidation2);
                            }

                        }
                        else
                        {
                            // With no identification phase before the in-band phase, only
                            // sub-result 3 is recorded.
                            TestValidation2.UpdateTestResult(TestResult.FAIL_To_Capture);
                            TestValidation2.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                            qITest.AddTest(TestValidation2);
                        }
                    }
                    else
                    {
                        // The in-band phase has no packet of that type, so only sub-result 1 is
                        // recorded.
                        testValidation.UpdateTestResult(TestResult.FAIL_To_Capture);
                        testValidation.UpdateTestDesc("Tester unable to send WPID/hi data packet");
                        qITest.AddTest(testValidation);
                    }
                }
                else
                {
                    // Without an in-band phase, sub-result 1 is judged using the EndPowerTransfer
                    // message length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(testValidation, qIvalidationhelper,
                            EnumHelper.GetMsgLengthfromEnum(MsgType.EndPowerTransfer));
                    qITest.AddTest(testValidation);

                }

            }
            catch (Exception ex)
            {
                // Logs any exception with the test id. Sub-results not yet added are dropped and
                // false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex?.ToString());
            }

            return bRes;
        }

        /// <summary>
        /// Lists what the capture waits for: configuration (order 1), then an
        /// EndPowerTransfer-typed packet (order 2) whose texts name WPID/hi. Each entry has a text
        /// for when the packet arrives and a prompt for while it is missing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> Elments = new List<StatusMessageElement>();
            StatusMessageElement currentsElement = new StatusMessageElement(MsgType.Configuration, false, 1, MsgDecodedEnum.tempEnm);
            currentsElement.strReceivedExpData = "Tester sent Configuration packet.";
            currentsElement.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            Elments.Add(currentsElement);
            StatusMessageElement currentElment = new StatusMessageElement(MsgType.EndPowerTransfer, false, 2, MsgDecodedEnum.tempEnm);
            currentElment.strReceivedExpData = "Tester sent WPID/hi data packet.";
            currentElment.strNotreceivedExpData = "Tester yet to send WPID/hi data packet, please adjust the coil!";
            Elments.Add(currentElment);
            return new StatusMessage(Elments, 2);
        }

    }
}
