/*
 * Runs and grades a scenario in which the tester sends an illegal Specific Request packet
 * (Illegal_SRQ_RPR) after its Configuration packet. The transmitter is expected to end the power
 * signal within 28 ms. ExecuteTestcase stores one capture, and ValidateTest grades that first
 * capture outside manual mode through the two-argument overload. The overload locates the
 * negotiation phase, the SRQ packet and the preceding identification and configuration phase. From
 * these it grades packet order (Subtest1), T_terminate (Subtest2) and the configuration packet
 * contents (Subtest3).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_015 : QiDataModel.QITestCases.iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        #region Properties.
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        #endregion

        public TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_015()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The service is started and stopped whether or not the case is selected; only the
        /// stimulus and capture depend on selection. Returns false.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool RetVal = false;
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> Data = new List<byte>();
                // Encodes the illegal SRQ scenario into the byte list that StartTestCase_V_1_3
                // sends with test number 18 on the TPR_1A coil.
                Data = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_SRQ_RPR);
                ObjComm.StartTestCase_V_1_3(18, CoilType.TPR_1A, SectionID.BModel1, false, true, Data);
                ObjComm.Pol_UserInteractions(TestAction.DetachObject, CoilType.TPR_1A);
                // A pause between detaching and placing the receiver.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PlacefullfaradCapcitor, CoilType.TPR_1A);
                // Waits for the Configuration and SRQ events from AddStatusMsgs, starting from the
                // tester's current firmware message count and passing 180 as the time limit.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),ComplianceSubtestEnum.NONE));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return RetVal;
        }

        /// <summary>
        /// In manual mode nothing is graded and false is returned. Otherwise the result is whatever
        /// the overload returns.
        /// </summary>
        public bool ValidateTest()
        {
            bool RetVal = false;

            if (!ModuleHelper.IsManualMode)
            {
                // Reads qIvalidationhelpers[0], so ExecuteTestcase must have stored a capture
                // first.
                RetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            return RetVal;

        }
        /// <summary>
        /// Subtests are added only when reached. A missing negotiation phase or SRQ packet adds
        /// only Subtest1, as INCOMPLETE. A missing identification phase or configuration packet
        /// adds only Subtest3, as INCOMPLETE. Returns false on every path.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool RetVal = false;

            try
            {
                #region SubTest.
                QITestResult Subtest1 = new QITestResult("TD_8_2_18 : Verify Specific Request  packet", 1);
                QITestResult Subtest2 = new QITestResult("TD_8_2_18 : Measure T_terminate", 2);
                QITestResult Subtest3 = new QITestResult("TD_8_2_18 : Verify Configuration Packet", 3);
                #endregion


                double magneticFieldDetachTime = 0;
                // Despite the variable name, this looks for a Negotiation_Phase; its index later
                // bounds the searches for the earlier and later phases.
                QIPhaseControl phaseControlPowerTransfer = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 1);
                if (phaseControlPowerTransfer != null)
                {
                    QIMsg SRQData = ObjComm.objhelper.GetExpectedPacketfromPhase(phaseControlPowerTransfer, MsgType.SpecificRequest, 1);
                    if (SRQData != null)
                    {
                        // Searches backwards from the negotiation phase's index for the
                        // identification and configuration phase, the one holding the
                        // Configuration packet.
                        QIPhaseControl phaseControlIdAndCFG = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.IdAndConfiguration, phaseControlPowerTransfer.index);
                        if (phaseControlIdAndCFG != null)
                        {
                            QIMsg ConfigPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(phaseControlIdAndCFG, MsgType.Configuration, 1);
                            if (ConfigPacket != null)
                            {
                                // Takes the packet immediately following the Configuration packet
                                // in the capture. Subtest1 passes only if its type equals the SRQ
                                // packet's type.
                                QIMsg ObjExpected = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, ConfigPacket, true);
                                if (ObjExpected.msgType == SRQData.msgType)
                                {
                                    Subtest1.UpdateTestResult(TestResult.PASS);
                                    Subtest1.UpdateTestDesc("SRQ packet is send next after to CFG packet");
                                    qITest.AddTest(Subtest1);
                                }
                                else
                                {
                                    Subtest1.UpdateTestResult(TestResult.FAIL);
                                    Subtest1.UpdateTestDesc("SRQ packet is not send next after to CFG packet, Verify the setup and rerun");
                                    qITest.AddTest(Subtest1);
                                }

                                // The ActivePingRpr phase is searched from the negotiation phase's
                                // index, so only a ping after the illegal SRQ counts as the
                                // transmitter ending the power signal.
                                QIPhaseControl ActivePingPhaseRpr = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ActivePingRpr, phaseControlPowerTransfer.index, 1);
                                if (ActivePingPhaseRpr != null)
                                {
                                    QIMsg RecognitionPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(ActivePingPhaseRpr, MsgType.Recognition, 1);
                                    // T_terminate is the gap from the end of the SRQ packet to the
                                    // start of the Recognition packet. If there is no Recognition
                                    // packet, MaxValue forces the fallback measurement below.
                                    magneticFieldDetachTime = RecognitionPacket != null ? RecognitionPacket.dStartTime - SRQData.dStopTime : double.MaxValue;
                                    // For example, SRQ ending at 1.000 s and Recognition starting
                                    // at 1.020 s gives 20 ms, which passes the 28 ms limit.
                                    if (magneticFieldDetachTime <= 28E-3)
                                    {
                                        Subtest2.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(magneticFieldDetachTime));
                                        Subtest2.UpdateTestResult(TestResult.PASS);
                                        qITest.AddTest(Subtest2);
                                    }
                                    else
                                    {
                                        // Fallback: if the logged voltage at the end of the SRQ
                                        // packet is above zero, the end of power is taken from the
                                        // logged IUtn crossover time searched from that instant.
                                        double DUTiUtn = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)LoggingDataType.LoggedVout, SRQData.dStopTime, 0.00001);
                                        double IFOD = FWAppObj.FWHost.RTDataManager.GetpeaktoPeakCrossoverTime((int)LoggingDataType.LoggedIUtn, SRQData.dStopTime, 0.2, 1, false);
                                        if (DUTiUtn > 0)
                                        {
                                            // For example, a crossover at 1.035 s after an SRQ
                                            // stop at 1.000 s gives 35 ms, which exceeds 28 ms and
                                            // fails.
                                            magneticFieldDetachTime = IFOD - SRQData.dStopTime;
                                            if (magneticFieldDetachTime > 28E-3)
                                            {
                                                Subtest2.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(magneticFieldDetachTime));
                                                Subtest2.UpdateTestResult(TestResult.FAIL);
                                                qITest.AddTest(Subtest2);
                                            }
                                            else
                                            {
                                                Subtest2.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(magneticFieldDetachTime));
                                                Subtest2.UpdateTestResult(TestResult.PASS);
                                                qITest.AddTest(Subtest2);
                                            }
                                        }
                                        else
                                        {
                                            // A voltage of zero or less at the SRQ stop means
                                            // power had already dropped, so T_terminate is
                                            // recorded as 0 and passes.
                                            magneticFieldDetachTime = 0;
                                            Subtest2.UpdateTestDesc("Coil Voltage dropped < 200mW before transmitting illegal packet");
                                            Subtest2.UpdateTestResult(TestResult.PASS);
                                            qITest.AddTest(Subtest2);
                                        }
                                    }
                                }
                                else
                                {
                                    // No ping phase after negotiation means the end of power could
                                    // not be timed, and this counts as FAIL.
                                    Subtest2.UpdateTestDesc("Unable to measure T_terminate, DUT failed to detach");
                                    Subtest2.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(Subtest2);
                                }

                                // The helper receives Subtest3 and the Configuration packet and
                                // sets the outcome; Subtest3 is added afterwards whatever it
                                // decides.
                                ObjComm.objhelper.VerifyConfigurationPacket(Subtest3, ConfigPacket);
                                qITest.AddTest(Subtest3);
                            }
                            else
                            {
                                Subtest3.UpdateTestResult(TestResult.INCOMPLETE);
                                Subtest3.UpdateTestDesc("Tester unable to send CFG packet, verify the set up and rerun.");
                                qITest.AddTest(Subtest3); 
                            }
                        }
                        else
                        {
                            Subtest3.UpdateTestResult(TestResult.INCOMPLETE);
                            Subtest3.UpdateTestDesc("BSUT unable to enter into Identification and configuration phase, Verify the setup and rerun");
                            qITest.AddTest(Subtest3);
                        }
                    }
                    else
                    {
                        Subtest1.UpdateTestResult(TestResult.INCOMPLETE);
                        Subtest1.UpdateTestDesc("Tester unable to send SRQ data packet");
                        qITest.AddTest(Subtest1);
                    }
                }
                else
                {
                    Subtest1.UpdateTestResult(TestResult.INCOMPLETE);
                    Subtest1.UpdateTestDesc("Tester unable to send SRQ data packet,Verify the setup and rerun");
                    qITest.AddTest(Subtest1);
                }
            }
            catch (Exception ex)
            {
                // The log line starts with the test id, so errors from different test cases can be
                // told apart.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, this.testCase.TestId + "--> ValidateTest()" + ex);
            }
            return RetVal;
        }

        /// <summary>
        /// Lists the two events the execution waits for, in order: the Configuration packet, then
        /// the Specific Request packet.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusElements = new List<StatusMessageElement>();

            StatusMessageElement ObjStatusMessageElement = new StatusMessageElement(MsgType.Configuration, false, 1);
            ObjStatusMessageElement.strReceivedExpData = "Tester sent Configuration packet.";
            ObjStatusMessageElement.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            statusElements.Add(ObjStatusMessageElement);

            StatusMessageElement ObjStatusMessageElementSRQ = new StatusMessageElement(MsgType.SpecificRequest, false, 2);
            ObjStatusMessageElementSRQ.strReceivedExpData = "Tester sent Specific Request data packet.";
            ObjStatusMessageElementSRQ.strNotreceivedExpData = "Tester yet to send Specific Request data packet, please adjust the coil!";
            statusElements.Add(ObjStatusMessageElementSRQ);
            
            // The expected count comes from the list itself, so it stays at 2 unless elements are
            // added.
            return new StatusMessage(statusElements, statusElements.Count);
        }
    }
}
