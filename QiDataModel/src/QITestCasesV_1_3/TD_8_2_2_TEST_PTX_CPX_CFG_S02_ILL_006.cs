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
    internal class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_006 : iTestCase
    {
        #region Private Data Members
        /// <summary>
        /// Same layout as the other illegal-packet tests; only the packet type, phase and expected
        /// value differ.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_006()
        {
            // We do not need to use the singleton for this test since all the settings are 
            // done in the default config.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bRes = false;
            // Start the communications service.
            ObjComm.Start_Service(testCase.TestId.ToString(), null);
            // An unselected test runs the service but stores no capture, so ValidateTest reports
            // Not_Tested.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> Messages = new List<byte>();
                //For Illegal Packet- Enter <MsgType>_<NameOfTheErrorFollowedByNumericsOftheError> -Rx format
                //IF WE DEFINE MORE THAN ONE ILLEGAL PACKET FOR EACH MESSAGE THEN WE HAVE TO ENTER DIFFERENT SEVEN NUMERICS -Tx-> Illegal->MsgType->xxx_000xxx-Rx
                Messages = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_PCH);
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
                // Stored even when the message wait ends on timeout; gaps show up later as missing
                // phases or packets.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.ACU));
            }

            // Stop the communications service.
            ObjComm.Stop_Service(testCase.TestId.ToString());
            // Always false; callers read the result from TestResultObject.
            return bRes;
        }

        /// <summary>
        /// Validates the test.
        /// </summary>
        /// <returns>true, if the validation passed; otherwise, false.</returns>
        public bool ValidateTest()
        {
            bool bRes = false;
                // Manual mode skips automatic judging entirely.
                if (!ModuleHelper.IsManualMode)
                {
                    if (qIvalidationhelpers.Count > 0)
                    {
                        // Only the first capture is validated.
                        bRes = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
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
            // Exceptions are logged and swallowed; sub-tests added before the throw remain.
            try
            {
                // Create Test Result objects.
                QITestResult verifyTest1 = new QITestResult("TD_8_2_2 : Verify Illegal PCH packet", 1);
                QITestResult verifyTest2 = new QITestResult("TD_8_2_2 : Measure T_terminate");
                // Not read anywhere in this method.
                double maxFinalResponseTime = 0;

                // The illegal PCH is looked up in the negotiation phase, unlike RP8/CHS
                // (spec-dependent) and GRQ (positioning).
                var phases =ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Phase_Negotiation, 0,0, MsgType.ILLMSG);
                if (phases != null)
                {
                    var PCHmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(phases, TeldeVio.MsgType.PowerControlHoldOff, 0);
                    if (PCHmsg != null)
                    {
                        var iData = ObjComm.objhelper.GetQIdecodedElement(PCHmsg.iMsgElements, TeldeVio.MsgDecodedEnum.PCHTime);
                        ModuleHelper.Map_TestResult_Index_Timing(verifyTest1, PCHmsg.GlobalPktIndex, PCHmsg.dStartTime, PCHmsg.dStopTime);
                        // 10 is 0x0A, the PCH time carried by the illegal packet; compared through
                        // ParamValue, not DecodedVal.
                        if (iData.ParamValue == 10)
                        {
                            verifyTest1.UpdateTestResult(AppFrameWork.TestResult.PASS);
                            verifyTest1.UpdateTestDesc("Tester sent PCH data packet with PCH time as 0x0A at "+ModuleHelper.FormatTime(PCHmsg.dStartTime));
                            qITest.AddTest(verifyTest1);
                        }
                        else
                        {
                            verifyTest1.UpdateTestResult(AppFrameWork.TestResult.NOT_TESTED);
                            verifyTest1.UpdateTestDesc("Tester unable to send PCH data packet with PCH time as 0x0A at "+ModuleHelper.FormatTime(PCHmsg.dStartTime));
                            qITest.AddTest(verifyTest1);
                        }

                        // Only a power-transfer phase found at or after the illegal phase index is
                        // used for the detach.
                        var expectedDeEnergizeState = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Phase_PTX_PowerTransfer, phases.index, 1, MsgType.ILLMSG);

                        if (expectedDeEnergizeState != null)
                        {
                            var DetachMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(expectedDeEnergizeState, MsgType.SignalStrength, 1);
                            // T_terminate runs from the illegal PCH packet to the detach signal.
                            ObjComm.objhelper.GetT_terminate(verifyTest2, DetachMsg, PCHmsg);
                            qITest.AddTest(verifyTest2);
                        }
                        else
                        {
                            // No detach phase at all is reported as Failed against the charger.
                            verifyTest2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            verifyTest2.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                            qITest.AddTest(verifyTest2);
                        }
                    }
                    else
                    {
                        verifyTest1.UpdateTestResult(AppFrameWork.TestResult.NOT_TESTED);
                        verifyTest1.UpdateTestDesc("Tester unable to send PCH data packet,Verify the set up and re run");
                        qITest.AddTest(verifyTest1);
                    }
                }
                else
                {
                    // With no negotiation phase found, termination is checked by PCH message
                    // length instead.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(verifyTest1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.PowerControlHoldOff));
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
            // The count of 1 means a single PCH packet is expected in the capture.
            StatusMessageElement _sp_PCH = new StatusMessageElement(TeldeVio.MsgType.PowerControlHoldOff, false, 1, MsgDecodedEnum.IllegalPacketInfo)
            {
                strReceivedExpData = "Tester sent PCH data packet.",
                strNotreceivedExpData = "Tester yet to send PCH data packet, please adjust the coil!"
            };

            StatusMessageElement.Add(_sp_PCH);

            return new StatusMessage(StatusMessageElement, 1);

        }
    }
}
