using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test Case Description: 8.2.2 Illegal TX to RX Packets
    /// Test Case Level: BSUT
    /// Precondition: </br>
    /// 1. UUT placed on the Primary® DCU/ACU at nominal power supply conditions</br>
    /// 2. Coil is in ON state</br>
    /// Test Steps:</br>
    /// 1. Send RP8 packet with 0x63 payload.</br>
    /// 2. Send CHS packet with 0x52 charge status value.</br>
    /// 3. Send PCH packet with 0x0A PCH time.</br>
    /// 4. Send GRQ packet with cap value of 0x81.</br>
    /// 5. Send CAF with PTx configuration mode as 0x11.</br>
    /// 6. Send proper CAF with PTx configuration mode as 0x01.</br>
    /// 7. Capture communications between Tester and UUT starting at instruction to start test.</br>
    /// Test Case Validation Selector: TR, Tx</br>
    /// </summary>
    /// <seealso cref="QiDataModel.QITestCases.iTestCase" />
    internal class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_007 : iTestCase
    {
        #region Private Data Members
        /// <summary>
        /// Comms object built in the constructor from the non-singleton default config;
        /// ExecuteTestcase and ValidateTest both go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds at most one capture per run, added at the end of ExecuteTestcase; ValidateTest
        /// reads only element 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; } 

        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_007()
        {
            // We do not need to use the singleton for this test since all the settings are 
            // done in the default config.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Order matters: start service, load the illegal GRQ packet, start the test, ping, wait,
        /// remove, collect messages, stop service. Always returns false; the outcome is written to
        /// TestResultObject instead.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRes = false;
            // Start the communications service.
            ObjComm.Start_Service(testCase.TestId.ToString(), null);
            // An unselected test still starts and stops the service but adds no capture, so
            // ValidateTest later reports Not_Tested.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> Messages = new List<byte>();
                //For Illegal Packet- Enter <MsgType>_<NameOfTheErrorFollowedByNumericsOftheError> -Rx format
                //IF WE DEFINE MORE THAN ONE ILLEGAL PACKET FOR EACH MESSAGE THEN WE HAVE TO ENTER DIFFERENT SEVEN NUMERICS -Tx-> Illegal->MsgType->xxx_000xxx-Rx
                Messages = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_GRQ_CAP);
                // Start the test; we are using a default ACU.
                ObjComm.StartTestCase_V_1_3((int)TeldeVio.TestActionType.Ping, CoilType.ACU, TeldeVio.SectionID.S02, false, true, Messages);
                // Group 1 sends a ping and device removed
                ObjComm.Pol_UserInteractions(TestAction.Pinging, CoilType.ACU);

                // We are configured for just power transfer and DeEpt count set to zero, so need to
                // make sure we add a wait before sending detach.
                ObjComm.WaitFor(500);

                // Remove the device
                ObjComm.Pol_UserInteractions(TestAction.Removal, CoilType.ACU);
                // Update the test case result statuses.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The capture is stored only after waitforvalidMsgs returns; a short capture still
                // gets added and is judged in ValidateTest.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.ACU));
            }

            // Stop the communications service.
            ObjComm.Stop_Service(testCase.TestId.ToString());
            // Stop_Service runs on both paths so the next test can start its own service.
            return bRes;
        }

        /// <summary>
        /// Validates the test.
        /// </summary>
        /// <returns>true, if the validation passed; otherwise, false.</returns>
        public bool ValidateTest()
        {
            bool bRes = false;
                // In manual mode nothing is judged here and the result is left untouched.
                if (!ModuleHelper.IsManualMode)
                {
                    // An empty list means ExecuteTestcase never stored a capture, usually because
                    // the test was unselected.
                    if (qIvalidationhelpers.Count > 0)
                    {
                        bRes = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                        // Passes the current result back to UpdateTestResult after the sub-tests
                        // are added, so the stored status is refreshed.
                        testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                    }
                    else
                    {
                        testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.NOT_TESTED);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                    }
                }
            return bRes;
        }

        /// <summary>
        /// This is the main test validation routine.
        /// </summary>
        /// <param name="qITest">The qi test.</param>
        /// <param name="qIvalidationhelper">The qi validationhelper.</param>
        /// <returns>true, if the validation passed; otherwise, false.</returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRes = false;
            // Any exception is only logged, so a failed lookup leaves the sub-tests added so far
            // and returns false.
            try
            {
                // Create Test Result objects.
                QITestResult verifyTest1 = new QITestResult("TD_8_2_2 : Verify General request packet", 1);
                QITestResult verifyTest2 = new QITestResult("TD_8_2_2 : Measure T_terminate");
                // Not read anywhere in this method.
                double maxFinalResponseTime = 0;

                // Looks for the positioning phase that holds the illegal message, starting at
                // index 0. Null means no such phase, and the code falls through to the
                // termination-by-length check.
                var phases =ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Phase_Positioning, 0,0, MsgType.ILLMSG);
                if (phases != null)
                {
                    var GRQmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(phases, TeldeVio.MsgType.GeneralRequest, 0);
                    if (GRQmsg != null)
                    {
                        var iData = ObjComm.objhelper.GetQIdecodedElement(GRQmsg.iMsgElements, TeldeVio.MsgDecodedEnum.GRQ_cap);
                        ModuleHelper.Map_TestResult_Index_Timing(verifyTest1, GRQmsg.GlobalPktIndex, GRQmsg.dStartTime, GRQmsg.dStopTime);
                        // 49 is 0x31, the value compared for the GRQ cap field; other values mark
                        // the send as Not_Tested, not Failed, since the fault lies with the
                        // tester.
                        if (iData.DecodedVal == 49)
                        {
                            verifyTest1.UpdateTestResult(AppFrameWork.TestResult.PASS);
                            verifyTest1.UpdateTestDesc("Tester sent GRQ/cap data packet at "+ModuleHelper.FormatTime(GRQmsg.dStartTime));
                            qITest.AddTest(verifyTest1);
                        }
                        else
                        {
                            verifyTest1.UpdateTestResult(AppFrameWork.TestResult.NOT_TESTED);
                            verifyTest1.UpdateTestDesc("Tester unable to send GRQ/cap data packet at "+ModuleHelper.FormatTime(GRQmsg.dStartTime));
                            qITest.AddTest(verifyTest1);
                        }

                        // Searches for the power-transfer phase from the index of the illegal
                        // phase onward, so only a detach after the GRQ counts toward T_terminate.
                        var expectedDeEnergizeState = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Phase_PTX_PowerTransfer, phases.index, 1, MsgType.ILLMSG);

                        if (expectedDeEnergizeState != null)
                        {
                            var DetachMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(expectedDeEnergizeState, MsgType.SignalStrength, 1);
                            // T_terminate is measured from the GRQ packet to the detach signal
                            // found in the later phase.
                            ObjComm.objhelper.GetT_terminate(verifyTest2, DetachMsg, GRQmsg);
                            qITest.AddTest(verifyTest2);
                        }
                        else
                        {
                            // No later power-transfer phase means no detach was seen, so it counts
                            // as a charger failure, not Not_Tested.
                            verifyTest2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            verifyTest2.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                            qITest.AddTest(verifyTest2);
                        }
                    }
                    else
                    {
                        verifyTest1.UpdateTestResult(AppFrameWork.TestResult.NOT_TESTED);
                        verifyTest1.UpdateTestDesc("Tester unable to send General request packet,Verify the setup and rerun");
                        qITest.AddTest(verifyTest1);
                    }
                }
                else
                {
                    // Fallback when no positioning phase holds the illegal message; the check uses
                    // the GRQ message length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(verifyTest1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.GeneralRequest));
                    qITest.AddTest(verifyTest1);

                }

            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.RELEASE, testCase.TestId + " --> ValidateTest()" + e);
            }
            return bRes;
        }
        /// <summary>
        /// Adds the message of status.
        /// </summary>
        /// <returns>StatusMessage.</returns>
        public StatusMessage AddStatusMsgs()
        {
            var StatusMessageElement = new List<StatusMessageElement>();
            // The GRQ element is looked up through IllegalPacketInfo; the count of 1 matches the
            // single packet this test sends.
            StatusMessageElement _sp_GRQ = new StatusMessageElement(TeldeVio.MsgType.GeneralRequest, false, 1, MsgDecodedEnum.IllegalPacketInfo)
            {
                strReceivedExpData = "Tester sent GRQ data packet.",
                strNotreceivedExpData = "Tester yet to send GRQ data packet, please adjust the coil!"
            };

            StatusMessageElement.Add(_sp_GRQ);

            return new StatusMessage(StatusMessageElement, 1);

        }
    }
}
