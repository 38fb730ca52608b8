/*
 * Runs an illegal-packet check: the tester sends one randomly chosen reserved packet to the unit
 * under test, and the code then judges how the unit responds. ExecuteTestcase stores the chosen
 * packet in the randomPacket field, builds custom data from it, drives the capture and keeps the
 * captured messages as a QIvalidationhelper. ValidateTest later reads that helper and the same
 * field, so ExecuteTestcase must run first. AddStatusMsgs also reads the field, and
 * ExecuteTestcase calls it only after the field is filled. Outcomes are recorded as up to three
 * numbered sub-results on the test case's QITestResult: the reserved packet itself, the Ext bit
 * field of the Identification packet, and T_terminate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using QiDataModel;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Class for Illegal reserved packet TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_048
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_048 : iTestCase
    {
        /// <summary>
        /// Gets or sets the TestCase
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Gets or Sets the iTesterComms Instance
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Returns the Exptected Validation packets
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// Tester connection fetched in the constructor; every service, capture and helper call
        /// below goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Holds the reserved packet type chosen in ExecuteTestcase. ValidateTest and AddStatusMsgs
        /// call First() on it, which throws on this initial empty list if ExecuteTestcase has not
        /// filled it.
        /// </summary>
        private List<MsgType> randomPacket = new List<MsgType>();
        /// <summary>
        /// Default Constructor
        /// </summary>
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_048()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

        }
        /// <summary>
        ///  Executes the Test Case
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool result = false;
            // Start_Service and Stop_Service bracket the method whether or not the test is
            // selected. When it is not selected, no helper is added and ValidateTest later reports
            // FAIL_TestCouldNotExecute.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> customData = new List<byte>();
                // Only one reserved packet type is requested. Its byte value becomes the first
                // byte of customData, and the bytes from UpdatePayload follow it directly, with no
                // length byte in between.
                randomPacket = ObjComm.objhelper.getRandomReservedPacket(1);//take random packet
                customData.Add((byte)randomPacket.First());
                customData.AddRange(ObjComm.objhelper.UpdatePayload((byte)randomPacket.First()));

                ObjComm.StartTestCase_V_1_3((int)QITestCases.testCaseType.Other, CoilType.PTX, SectionID.TEST_PTX_CPX_CFG_S04_OPT_001, false, true, customData, false, -1, true, 0, false, false);
                ObjComm.Pol_UserInteractions(TestAction.TestStart, CoilType.PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.TestStop, CoilType.PTX);
                // Waits for the capture while AddStatusMsgs tells the operator whether the
                // reserved packet has been seen; only after this are the updated messages wrapped
                // in a helper.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return result;
        }

        /// <summary>
        /// Validates the Test Case
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool result = false;
            //Validate the testcase only if Manualmode is false
            if (!ModuleHelper.IsManualMode)
            {
                // Only the first captured helper is validated. An empty list means ExecuteTestcase
                // captured nothing, for example because the test case was not selected.
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result object's current TestResult back through UpdateTestResult
                    // once the sub-results have been added to it.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL_TestCouldNotExecute);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return result;
        }

        #region MyRegion
        /// <summary>
        /// Validates the test
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                QITestResult testresultReserved = new QITestResult("TD_8_2_6 : Verify Reserved packet", 1);
                QITestResult testresultExt = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult testresultTterminate = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);
                double t_terminate = 0;
                // Looks for the third Communication phase in the capture. The reserved packet is
                // expected there, and this phase's index later anchors the search for the
                // detachment phase.
                QIPhaseControl _qIphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,
                                  Phase_Type.Communication, 0, (int)Phase_Index.Third, MsgType.RSI);
                if (_qIphase != null)
                {
                    // The packet is searched for by the exact type chosen in ExecuteTestcase, so
                    // it must not be changed between the two calls.
                    QIMsg _qImsgreserved = ObjComm.objhelper.GetExpectedPacketfromPhase(_qIphase, randomPacket.First());
                    if (_qImsgreserved != null)
                    {
                        //Validation
                        ModuleHelper.Map_TestResult_Index_Timing(testresultReserved, _qImsgreserved.GlobalPktIndex, _qImsgreserved.dStartTime,
                            _qImsgreserved.dStopTime);
                        // Finding the reserved packet is enough for sub-test 1 to pass; its index
                        // and start and stop times are mapped onto the result first for display.
                        testresultReserved.UpdateTestResult(TestResult.PASS);
                        testresultReserved.UpdateTestDesc("Tester sent Reserved data packet at " + ModuleHelper.FormatTime(_qImsgreserved.dStartTime, Units.Milli_Seconds));
                        qITest.AddTest(testresultReserved);

                        //Verification of Identification Packet
                        QIMsg _qiMsgidification = ObjComm.objhelper.GetExpectedPacketfromPhase(_qIphase, MsgType.Identification);
                        // Sub-test 2 checks the Ext bit field of the Identification packet taken
                        // from the same Communication phase.
                        ObjComm.objhelper.VerifyIdentificationPacket(testresultExt, _qiMsgidification, (int)CoilType.PTX);
                        qITest.AddTest(testresultExt);
                        //Verification of Tterminate
                        QIPhaseControl _qIphaseDetachment = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,
                          Phase_Type.Detachment, _qIphase.index, 1, MsgType.RSI);
                        if (_qIphaseDetachment != null)
                        {
                            QIMsg _qImsgEPT = ObjComm.objhelper.GetExpectedPacketfromPhase(_qIphaseDetachment, MsgType.EndPowerTransfer);
                            // GetT_terminate receives both the End Power Transfer packet and the
                            // reserved packet and fills sub-test 3 from them.
                            ObjComm.objhelper.GetT_terminate(testresultTterminate, _qImsgEPT, _qImsgreserved);
                            qITest.AddTest(testresultTterminate);
                        }
                        else
                        {
                            testresultTterminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            testresultTterminate.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(testresultTterminate);
                        }
                    }
                    else
                    {
                        //Failed to send Reserved data in Communication Phase
                        testresultReserved.UpdateTestResult(TestResult.FAIL_TestCouldNotExecute);
                        testresultReserved.UpdateTestDesc("Tester unable to send Reserved packet, Verify the setup and rerun");
                        qITest.AddTest(testresultReserved);
                    }
                }

                //Validation for otherscenarios
                else
                {
                    // No third Communication phase: a shared termination check is used instead,
                    // given the expected message length that is looked up from the chosen packet's
                    // enum value.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(testresultReserved, qIvalidationhelper,
                    EnumHelper.GetMsgLengthfromEnum(randomPacket.First()));
                    qITest.AddTest(testresultReserved);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including First() on an empty randomPacket, ends validation and
                // is only logged. Sub-results already added to qITest stay there.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_LOG, this.testCase.TestId + "--> ValidateTest()" + ex);
            }
            return result;
        }
        #endregion
        /// <summary>
        /// Add To Status Messages
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();

            // A single expected-message entry at position 1 for the reserved packet; the operator
            // texts use the enum's description of that packet type.
            StatusMessageElement smsg1 = new StatusMessageElement(randomPacket.First(),
                    false, 1, MsgDecodedEnum.Default);
            smsg1.strReceivedExpData = "Tester sent " + randomPacket.First().GetEnumDescription() + " data packet.";
            smsg1.strNotreceivedExpData = "Tester yet to send " + randomPacket.First().GetEnumDescription() + " data packet, please adjust the coil!";
            statusMessageElements.Add(smsg1);
            return new StatusMessage(statusMessageElements, 1);
        }
    }
}
