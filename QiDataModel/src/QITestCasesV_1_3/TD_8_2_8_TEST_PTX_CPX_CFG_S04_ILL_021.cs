/*
 * Runs one tester sequence and checks the captured traffic for a wireless power ID packet with
 * fixed identification and CRC values, plus a T_terminate measurement. ExecuteTestcase gets its
 * extended ID list from EnumDecodeV_1_3(Illegal_WPID_HI) rather than building a payload. It starts
 * the tester on coil A10mm, section S4, runs a coil remove-and-place cycle, and stores the
 * captured messages as a QIvalidationhelper. ValidateTest reads that stored list afterwards, so
 * ExecuteTestcase must run first. The two-argument overload searches the termination phase,
 * compares the decoded fields and adds up to two numbered sub-results. AddStatusMsgs provides the
 * prompt for the WPID wait.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using AppFrameWork;
using TeldeVio;
using TelroTra;
using QiDataModel.QITestCases;
using System.Xml.Linq;


namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase is read by both ExecuteTestcase and ValidateTest, so it must be assigned before
    /// either.
    /// </summary>
    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_021 : iTestCase

    {
        #region Properties
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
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


        #endregion

        #region Start of the constructor
        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_021()
        {
            // Because the helper list starts empty, ValidateTest gives UNDEFINED unless a selected
            // run stored a capture.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion


        public bool ExecuteTestcase()
        {
            bool retValue = false;
            // Start_Service and Stop_Service bracket the run by test id. Stop_Service is reached
            // even when the case is unselected.
            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> EXID_p = new List<byte>();
                // The empty list from the previous line is replaced by the bytes from
                // EnumDecodeV_1_3(Illegal_WPID_HI). No payload field is involved.
                EXID_p = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_WPID_HI);
                ObjComm.StartTestCase_V_1_3((int)timer.No_Timeout, CoilType.A10mm, SectionID.S4, false, true, EXID_p, false, -1, true, (int)delay.NO_DELAY);
                // Remove prompt, WaitFor(500), then place prompt. The message wait starts only
                // after the coil is back.
                ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.A10mm, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Place, CoilType.A10mm, true, true);
                ObjComm.waitforvalidMsgs((int)GeneralTimeout.OneSec, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Messages are read after waitforvalidMsgs returns. Each selected run appends a
                // helper.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.A10mm));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return retValue;
        }

        public bool ValidateTest()
        {
            bool retValue = false;
            // Manual mode skips validation and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the helper at index 0 is validated. The parent's TestResult is then
                    // passed back through UpdateTestResult.
                    retValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Nothing captured leads to UNDEFINED with a re-run hint, not FAIL.
                    testCase.TestResultObject.UpdateTestResult(TestResult.UNDEFINED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retValue;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retValue = false;
            try
            {
                // qit1 (index 1) covers the WPID packet contents and qit2 (index 2) the
                // T_terminate timing.
                QITestResult qit1 = new QITestResult("TD_8_2_8 : Verify WPID/hi packet", 1);
                QITestResult qit2 = new QITestResult("TD_8_2_8 : Measure T_terminate", 2);
                double T_Terminate = 0;
                // This case looks in the termination phase, with arguments 0 and 1, rather than
                // the demodulation phase.
                QIPhaseControl qphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TERMINATION_PHASE, 0, 1, MsgType.QI_VALIDATION_CFG);
                if (qphase != null)
                {
                    // The packet requested from that phase is WirelessPowerIDPacketMSB.
                    QIMsg qimsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qphase, MsgType.WirelessPowerIDPacketMSB, 1);

                    if (qimsg != null)
                    {

                        // The IDENTIFICATION and CRC fields are pulled from the packet's decoded
                        // element list by enum.
                        QIMsgElement id = ObjComm.objhelper.GetQIdecodedElement(qimsg.iMsgElements, MsgDecodedEnum.IDENTIFICATION);
                        QIMsgElement crc = ObjComm.objhelper.GetQIdecodedElement(qimsg.iMsgElements, MsgDecodedEnum.CRC);

                        ModuleHelper.Map_TestResult_Index_Timing(qit1, qimsg.GlobalPktIndex, qimsg.dStartTime, qimsg.dStopTime);
                        // ManualPass requires both fields to equal the fixed constants. Any other
                        // pair, including one matching field, gives UNDEFINED. Both branches log
                        // the same two values.
                        if (id.ParamValue == 2330273 && crc.ParamValue == 21446)
                        {
                            qit1.UpdateTestResult(TestResult.ManualPass);
                            // ToString("X") prints the value in hexadecimal after the 0x prefix,
                            // so a ParamValue of 255 would appear as 0xFF.
                            qit1.UpdateTestDesc("Tester sent WPID data packet is 0x" + id.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(qimsg.dStartTime), -1);
                            qit1.UpdateTestDesc("Tester sent WPID packet With CRC value 0x" + crc.ParamValue.ToString("X"), -1);
                        }
                        else
                        {
                            qit1.UpdateTestResult(TestResult.UNDEFINED);
                            qit1.UpdateTestDesc("Tester sent WPID data packet is 0x" + id.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(qimsg.dStartTime), -1);
                            qit1.UpdateTestDesc("Tester sent WPID packet With CRC value 0x" + crc.ParamValue.ToString("X"), -1);
                        }
                        qITest.AddTest(qit1);

                        // The parameter configuration phase is searched using the termination
                        // phase's index as the starting argument.
                        QIPhaseControl qphase1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PARAMETER_CONFIGURATION_PHASE, qphase.index, 1, MsgType.QI_VALIDATION_CFG);
                        if (qphase1 != null)
                        {
                            QIMsg qimsg1 = ObjComm.objhelper.GetExpectedPacketfromPhase(qphase1, MsgType.PROPRIETARY1_ACK, 1);
                            // qit2 is filled from the PROPRIETARY1_ACK message and the WPID
                            // message. qimsg1 is passed as returned, even if null.
                            ObjComm.objhelper.GetT_terminate(qit2, qimsg1, qimsg);

                            qITest.AddTest(qit2);
                        }
                        else
                        {
                            // With no parameter configuration phase after it, qit2 is set to FAIL.
                            qit2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            qit2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qit2);
                        }
                    }
                    else
                    {
                        // When the phase has no WirelessPowerIDPacketMSB packet, only qit1 is
                        // added, as UNDEFINED.
                        qit1.UpdateTestResult(TestResult.UNDEFINED);
                        qit1.UpdateTestDesc("Tester unable to send WPID/hi packet,Verify the setup and rerun", -1);
                        qITest.AddTest(qit1);
                    }
                }
                else
                {
                    // With no termination phase, the fallback judges termination using the
                    // WirelessPowerIDPacketLSB message length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qit1, qIvalidationhelper, (MsgType.WirelessPowerIDPacketLSB).GetMsgLengthfromEnum());
                    qITest.AddTest(qit1);
                }

            }
            catch (Exception e)
            {
                // Exceptions are logged with the test id and swallowed. Sub-results added before
                // the throw stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, testCase.TestId + " --> ValidateTest()" + e);
            }
            return retValue;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> message = new List<StatusMessageElement>();
            // The single status element is keyed to WirelessPowerIDPacketLSB and carries WPID/lo
            // texts. It is wrapped in a StatusMessage with the value 1.
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.WirelessPowerIDPacketLSB);
            statusMessageElement.strReceivedExpData = "Tester sent WPID/lo data packet.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to send WPID/lo data packet, please adjust the coil!";
            message.Add(statusMessageElement);

            return new StatusMessage(message, 1);
        }

    }
}
