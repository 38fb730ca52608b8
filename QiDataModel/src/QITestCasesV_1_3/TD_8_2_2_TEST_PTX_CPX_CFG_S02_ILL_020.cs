/*
 * Runs a proprietary-packet compliance case whose payload is built at run time and grades the
 * result. ExecuteTestcase asks the helper for a payload, prefixes 0x29 to it, starts the tester
 * with those bytes, prompts a primary-coil lower and raise, waits for a SYS_SPEC_PROP_CPX_CFG
 * packet and stores the capture in qIvalidationhelpers. ValidateTest finds that packet in the
 * Digital_Selection phase of the first capture, passes on its presence, and measures T_terminate
 * against a DATA_RPP packet in a Coil_Disconnect_Time phase. ExecuteTestcase must run before
 * ValidateTest on the same instance.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_020 : iTestCase
    {
        /// <summary>
        /// Tester link from the constructor, used through ObjComm by both execution and validation.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Assigned through testCase; its TestId names the service session and its TestResultObject
        /// collects the grades.
        /// </summary>
        private TestCaseDetails testObj = null;

        #region Parameters..,.
        public TestCaseDetails testCase
        {
            get { return (testObj); }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm
        {
            get { return (m_ObjComm); }
            set { m_ObjComm = value; }
        }
        #endregion

        /// <summary>
        /// Filled by ExecuteTestcase; ValidateTest grades element 0 only.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return (_qivalidation); }
            set { _qivalidation = value; }

        }

        /// <summary>
        /// Instance field overwritten by each selected ExecuteTestcase with the helper's payload.
        /// </summary>
        List<byte> payload = new List<byte>();

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_020()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject()
                        as QI_TesterCommCfg;
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion



        /// <summary>
        /// Starts and stops the service around the run; payload building, coil prompts and capture
        /// happen only when the case is selected, and false is returned.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool b_isExecDone = false;



            // Startservice
            ObjComm.Start_Service
                        (
                            testObj.TestId.ToString(), null
                        );

            /****************test function start***********************/

            if (testCase.TestResultObject.m_IsSelected)
            {
                // The helper builds the payload from the same 0x29 value that is placed in front
                // of it below.
                payload = ObjComm.objhelper.UpdatePayload(0x29);

                // Frame order is 0x29 first, then the payload; for a payload of two bytes A and B,
                // srq is 0x29, A, B.
                List<Byte> srq = new List<Byte> { 0x29 };
                srq.AddRange(payload);



                // Starts the case on the primary coil under SectionID._10_Legacy_Proprietary with
                // srq as its data argument.
                ObjComm.StartTestCase_V_1_3(2, CoilType.PRIMARY, SectionID._10_Legacy_Proprietary, false, true, srq, false, -1, true, 0, false, false);


                // The prompts complete before waitforvalidMsgs waits for the SYS_SPEC_PROP_CPX_CFG
                // packet listed by AddStatusMsgs.
                ObjComm.Pol_UserInteractions(TestAction.LowerCoil, CoilType.PRIMARY);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RaiseCoil, CoilType.PRIMARY);



                //waitforvalidpacket
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay,
                        ObjComm.iFWmsupdateCount, AddStatusMsgs());

                //Capture the packets
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY));
            }


            // Runs on both paths so every Start_Service is matched.
            ObjComm.Stop_Service(testObj.TestId.ToString(), null);
            /**************test function end***************/
            return (b_isExecDone);
        }

        /// <summary>
        /// Manual mode skips grading; an empty capture list marks the case AlarmMsg with a re-run
        /// hint.
        /// </summary>
        public bool ValidateTest()
        {
            bool b_isValidDone = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    b_isValidDone = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.AlarmMsg);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return (b_isValidDone);
        }
        /// <summary>
        /// The packet sub-check passes on presence alone; T_terminate is added only when the packet
        /// was found.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool b_isValidDone = false;
            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_2_2 : Verify Proprietary 2 Odd packet", 1);
                QITestResult qITest2 = new QITestResult("TD_8_2_2 : Measure T_terminate");
                double T_Terminate = 0.0;
                //---------Payload verification------------


                //get hold of Start packetphase
                QIPhaseControl hostStartPacketPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Digital_Selection, 0, 0, MsgType.DATA_UNKNOWN);
                if (hostStartPacketPhase != null)
                {
                    // First SYS_SPEC_PROP_CPX_CFG packet of that phase, the end point later used
                    // for T_terminate.
                    QIMsg prop_2o = ObjComm.objhelper.GetExpectedPacketfromPhase(hostStartPacketPhase, MsgType.SYS_SPEC_PROP_CPX_CFG, 0);
                    if (prop_2o != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qITest1, prop_2o.GlobalPktIndex, prop_2o.dStartTime, prop_2o.dStopTime);
                        qITest1.UpdateTestResult(TestResult.PASS);
                        qITest1.UpdateTestDesc($"Tester sent Prop/2o packet at {ModuleHelper.FormatTime(prop_2o.dStartTime)}");
                        qITest.AddTest(qITest1);

                        // Now check for the packetobserved
                        QIPhaseControl hostQi_Disconnect = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Coil_Disconnect_Time
                                                , hostStartPacketPhase.index, 1, MsgType.DATA_UNKNOWN);
                        if (hostQi_Disconnect != null)
                        {
                            // DATA_RPP at position 1 of the disconnect phase is timed against the
                            // proprietary packet.
                            QIMsg qi_digital_ping = ObjComm.objhelper.GetExpectedPacketfromPhase(hostQi_Disconnect, MsgType.DATA_RPP, 1);
                            // Calculate Tterminate here
                            ObjComm.objhelper.GetT_terminate(qITest2, qi_digital_ping, prop_2o);
                            qITest.AddTest(qITest2);
                        }
                        else
                        {
                            // Missing disconnect phase yields a FAIL T_terminate entry with a
                            // fixed text.
                            qITest2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            qITest2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qITest2);
                        }
                    }
                    else
                    {
                        // No proprietary packet in the phase: an AlarmMsg packet entry is added
                        // and timing is skipped.
                        qITest1.UpdateTestResult(TestResult.AlarmMsg);
                        qITest1.UpdateTestDesc("Tester failed to send Proprietary packet,Verify the setup and rerun");
                        qITest.AddTest(qITest1);
                    }
                }
                else
                {
                    // No Digital_Selection phase: falls back to the illegal-termination check
                    // using the SYS_SPEC_PROP_CPX_CFG message length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(qITest1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.SYS_SPEC_PROP_CPX_CFG));
                    qITest.AddTest(qITest1);
                }
            }

            catch (Exception ex)
            {
                // Any exception stops the checks and is only written to the debug log.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.MsgLog, $"{testCase.TestId} --> {"ValidateTest()"}{ex}");
            }

            return (b_isValidDone);

        }



        /// <summary>
        /// Declares the one packet the capture wait expects, with the operator texts for received
        /// and not-yet-received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> SetsMsgs = new List<StatusMessageElement>();

            SetsMsgs.Add(new StatusMessageElement(MsgType.SYS_SPEC_PROP_CPX_CFG, false, 1, MsgDecodedEnum.PACKET_DATA_LEN_DEC)
            {
                strReceivedExpData = $"Tester sent Prop/2o data packet.",
                strNotreceivedExpData = $"Tester yet to send Prop/2o data packet, please adjust the coil!"

            });

            return (new StatusMessage(SetsMsgs, 0x01));
        }

    }
}
