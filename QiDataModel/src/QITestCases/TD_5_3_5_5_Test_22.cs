/*
 * Runs an End Power Transfer test on the QI15_DPM1 coil and grades the captured message stream.
 * ExecuteTestcase starts the service and digital ping and places the coil. It then either lets the
 * user measure with the scope (manual mode) or waits for the End Power Transfer status message,
 * and stores all messages in one helper. ValidateSubtest1 walks the recorded phases in order:
 * digital ping, identification and configuration, power transfer, then load removal. Each lookup
 * starts from the index of the phase before it. Tendpower is measured from the End Power Transfer
 * packet's stop time to the stop time of the first load-removal packet.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    ///5.3.5.5. Test_22 : End Power Transfer
    /// </summary>
    public class TD_5_3_5_5_Test_22 : iTestCase
    {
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

        private QI_TesterCommCfg m_ObjComm = null;

        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        public TD_5_3_5_5_Test_22()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Executes Test
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool result = false;
            // An unselected test adds no helper, so ValidateTest reports E_UnexpectedBehavior for
            // it.
            if (testCase.TestResultObject.m_IsSelected)
            {
                ////TD_5_3_5_5_Test_22: Provide an End Power Transfer packet having:
                //// – End Power Transfer Code “No Error”
                string userMessage = "Monitor Picoscope application and measure  𝑡endpower from the last edge in the End Power Transfer Packet to detach.," + Environment.NewLine + "Update Measured values.";
                //// Test start service routinge
                ObjComm.Start_Service(testObj.TestId, null, false, 95);

                /////select a coil
                ObjComm.StartTestCase(25, 1, CoilType.QI15_DPM1, false, true, true);

                //// Start and stop beacon
                ObjComm.Pol_UserInteractions(TestAction.START_DIGALPING, CoilType.QI15_DPM1);

                //// wait for pwrtx phase
                ObjComm.WaitFor(500);

                ////end power transfer is expected
                ObjComm.Pol_UserInteractions(TestAction.PLACE_COIL, CoilType.QI15_DPM1);
                // Manual mode only shows the measurement instructions. Automatic mode waits up to
                // three minutes for the status entry built by AddStatusMsgs.
                if (ModuleHelper.IsManualMode)
                {
                    FWAppObj.FWHost.ShowMessage(userMessage, testObj.TestCaseEnum.ToString());
                }
                else
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // The skip flag marks SKIPPED but messages are still collected and the service
                // stopped; ValidateTest converts SKIPPED to E_Aborted.
                if (ModuleHelper.IsSkip_testCase)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                }

                // Messages are stored even for a skipped run; ValidateTest decides from the result
                // whether to grade them.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.QI15_DPM1));
                 
                
                //// Test stop service routinge
                ObjComm.Stop_Service(testObj.TestId, null, false);
            }

            return result;
        }

        /// <summary>
        /// /// validates Test case result fucntion
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            // To Update test result.
            bool result = false;
            if (qIvalidationhelpers.Count > 0)
            {
                QITestResult compresult = testCase.TestResultObject;
                if (compresult.TestResult == TestResult.SKIPPED)
                    compresult.TestResult = TestResult.E_Aborted;
                else
                    ValidateSubtest1(compresult, qIvalidationhelpers[0]);
            }
            else
            {
                // An empty helper list always yields E_UnexpectedBehavior here, whatever result
                // was set before.
                testCase.TestResultObject.UpdateTestResult(TestResult.E_UnexpectedBehavior);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }
            return result;
        }

        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool result = false;
            // to update optional test results
            QITestResult itest4 = new QITestResult("TD 5_3_5_5 : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult itest2 = new QITestResult("TD 5_3_5_5 : 11 bit Preamble checking", 2);
            QITestResult itest5 = new QITestResult("TD 5_3_5_5 : Signal strenth packet as first packet", 3);
            QITestResult itest6 = new QITestResult("TD 5_3_5_5 : Verify Identification packet", 4);
            QITestResult itest7 = new QITestResult("TD 5_3_5_5 : Verify Configuration packet", 5);
            QITestResult itest3 = new QITestResult("TD 5_3_5_5 : Verifying timing parameters Tstart between packets", 6);
            QITestResult itest = new QITestResult("TD 5_3_5_5 : Verify End power transfer packet", 7);
            QITestResult itest1 = new QITestResult("TD 5_3_5_5 : Measure Tendpower ", 8);

            QIMsg PwrMsg = null;
            QIMsg PingMsg = null;
            QIMsg PwrphaseEndMsg = null;
            // Finds the first power-transfer phase from index 0; null means the transmitter never
            // reached power transfer, and only the End Power Transfer subtest is reported.
            QIPhaseControl phaseControl = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.E_PowerTransferPHASE, 0, 1, MsgType.ANY_POWER);
            if (phaseControl != null)
            {
                // Steps back to the digital ping phase before that power transfer. Its index
                // becomes the starting point for the identification and configuration lookup, so
                // the phases are found in order.
                phaseControl = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.E_Digital_Ping_PHASE, phaseControl.index);
                PingMsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(phaseControl, MsgType.SignalStrength, 1);
                // The 40 ms value matches the subtest title for when the tester message starts
                // after digital ping.
                m_ObjComm.objhelper.ValidatepingPhase(itest4, phaseControl, 40, 0.25);
                testobj.AddTest(itest4);

                // Passes only when a Signal Strength packet is found in the ping phase.
                if (PingMsg != null)
                    itest5.UpdateTestResult(TestResult.PASS);
                else
                {
                    itest5.UpdateTestResult(TestResult.E_UnexpectedBehavior);
                    itest5.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                }
                testobj.AddTest(itest5);
                phaseControl = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.E_Identification_ConfigurationPHASE, phaseControl.index, 0, MsgType.ANY_POWER);
                // The 11 matches the preamble length named in the subtest title.
                m_ObjComm.objhelper.ValidatePreamble(itest2, phaseControl, 11);
                testobj.AddTest(itest2);

                List<MsgType> PackettoValidate = new List<MsgType> { MsgType.Identification, MsgType.Configuration };
                // The identification and configuration packet checks are added only when the phase
                // validation returns true, while the timing subtest is always added.
                if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(itest3, phaseControl, PackettoValidate, 15, false, 0.25))
                {
                    QIMsg IdenMsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(phaseControl, MsgType.Identification, 1);
                    QIMsg CnfigMsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(phaseControl, MsgType.Configuration, 1);
                    m_ObjComm.objhelper.VerifyIdentificationPacket(itest6, IdenMsg, 0);
                    m_ObjComm.objhelper.VerifyConfigurationPacket(itest7, CnfigMsg, 0, 0);
                    testobj.AddTest(itest6);
                    testobj.AddTest(itest7);
                }
                testobj.AddTest(itest3);

                // Searches for power transfer after the identification and configuration phase,
                // then takes the first End Power Transfer packet in it.
                phaseControl = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.E_PowerTransferPHASE, phaseControl.index, 0, MsgType.ANY_POWER);
                PwrMsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(phaseControl, MsgType.EndPowerTransfer, 1);
                m_ObjComm.objhelper.VerifyEndPowerTransferPacket(itest, PwrMsg, 0);
                testobj.AddTest(itest);
                // The first packet of any type in the next load-removal phase marks the end of the
                // Tendpower interval.
                phaseControl = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.E_LoadRemovalPHASE, phaseControl.index, 0, MsgType.ANY_POWER);
                PwrphaseEndMsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(phaseControl, MsgType.ANY_PACKET, 1);
                // Stop times are compared against 0.028 and formatted as milliseconds. For
                // example, 1.020 minus 1.000 gives 0.020, which is within the 28 ms limit and
                // passes, while a difference of 0.030 fails.
                double tendpwr = (PwrphaseEndMsg.dStopTime - PwrMsg.dStopTime);
                if (tendpwr <= 0.028)
                {
                    itest1.UpdateTestResult(TestResult.PASS);
                    itest1.UpdateTestDesc("Measured Tendpower value is: " + ModuleHelper.FormatTime(tendpwr, Units.MILLISECOND) + ", Limit : <=28mS");
                }
                else
                {
                    itest1.UpdateTestResult(TestResult.FAIL);
                    itest1.UpdateTestDesc("Tendpower is greater than 28ms, measured value is " + ModuleHelper.FormatTime(tendpwr, Units.MILLISECOND));
                }
                testobj.AddTest(itest1);

            }
            else
            {
                itest.UpdateTestResult(TestResult.E_UnexpectedBehavior);
                itest.UpdateTestDesc("BSUT could not enter into Power Transfer Phase, Verify the setup and re-run again.");
                testobj.AddTest(itest);
            }
            return result;

        }
        /// <summary>
        /// This function is used to add Status message expected data
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // A single expected entry, an End Power Transfer packet. The texts are shown while
            // waiting depending on whether it has arrived yet.
            List<StatusMessageElement> m = new List<StatusMessageElement>();
            StatusMessageElement m1 = new StatusMessageElement(MsgType.EndPowerTransfer, false, 2, MsgDecodedEnum.UNDECODED);
            m1.strReceivedExpData = "Tester sent End_Power_Transfer Message";
            m1.strNotreceivedExpData = "Tester yet to send End_Power_Transfer message, please adjust the coil !";
            m.Add(m1);
            return new StatusMessage(m, 4);
        }
    }
}
