/*
 * Runs the illegal FOD compliance case and grades it. ExecuteTestcase hands the tester bytes
 * decoded from Illegal_FOD_QF, prompts a primary-coil lower and raise, waits for a FODStatus
 * packet and appends the capture to qIvalidationhelpers. ValidateTest takes the first capture,
 * finds the FODStatus packet in the Negotiation_Phase, compares its data field to 57 and measures
 * T_terminate from a DATA_RPP packet in a Coil_Disconnect_Time phase. Validation depends on the
 * list that ExecuteTestcase fills, so the two calls must share one instance in that order.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System.Collections.Generic;
using System;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_015 : iTestCase
    {
        /// <summary>
        /// Tester link from the constructor; all Start, Stop, prompt and capture calls use it
        /// through ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Read for TestId and TestResultObject by both execution and validation, so it must be set
        /// through testCase first.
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
        /// Filled by ExecuteTestcase, one entry per selected run; ValidateTest reads entry 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return (_qivalidation); }
            set { _qivalidation = value; }

        }



        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_015()
        {
            // A null here, from the as cast failing, would surface at the first ObjComm call in
            // ExecuteTestcase.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject()
                        as QI_TesterCommCfg;
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion



        /// <summary>
        /// The service is started and stopped even when the case is not selected; only the selected
        /// path captures messages, and the result is false either way.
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
                List<Byte> data = new List<Byte>();
                data = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_FOD_QF);
                // Same start call as the other cases in this group, except the data argument
                // carries the Illegal_FOD_QF bytes.
                ObjComm.StartTestCase_V_1_3(2, CoilType.PRIMARY, SectionID._10_Legacy_Proprietary, false, true, data, false
                                            , -1, true, 0, false, false);
                // The coil prompts complete before the wait for the FODStatus packet described by
                // AddStatusMsgs begins.
                ObjComm.Pol_UserInteractions(TestAction.LowerCoil, CoilType.PRIMARY);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RaiseCoil, CoilType.PRIMARY);

                //waitforvalidpacket
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay,
                        ObjComm.iFWmsupdateCount, AddStatusMsgs());

                //Capture the packets
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY));
            }


            // Pairs with Start_Service and runs on both the selected and unselected paths.
            ObjComm.Stop_Service(testObj.TestId.ToString(), null);
            /**************test function end***************/
            return (b_isExecDone);
        }

        /// <summary>
        /// Manual mode skips grading entirely; with nothing captured the case becomes AlarmMsg with
        /// a re-run hint.
        /// </summary>
        public bool ValidateTest()
        {
            bool b_isValidDone = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    b_isValidDone = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Reapplies the result object's own TestResult once the sub-checks are
                    // attached.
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
        /// Builds a FOD packet check and a T_terminate check; which of them reach qITest depends on
        /// whether the phase and the packet are found.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool b_isValidDone = false;
            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_2_2 : Verify FOD packet", 1);
                QITestResult qITest2 = new QITestResult("TD_8_2_2 : Measure T_terminate");
                double T_Terminate = 0.0;
                #region query phase only in phase4

                QIPhaseControl hostAck_ind_digital = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0, MsgType.DATA_UNKNOWN);
                if (hostAck_ind_digital != null)
                {
                    // Despite its name, this variable holds the first FODStatus packet of the
                    // negotiation phase.
                    QIMsg SRQgeneralPurposePacket = ObjComm.objhelper.GetExpectedPacketfromPhase(hostAck_ind_digital, MsgType.FODStatus, 0);
                    if (SRQgeneralPurposePacket != null)
                    {
                        // Reads the FOD data field that decides the grade.
                        QIMsgElement status = ObjComm.objhelper.GetQIdecodedElement(SRQgeneralPurposePacket.iMsgElements, MsgDecodedEnum.FOD_STATUS_PACKET_DATA_FIELD);
                        ModuleHelper.Map_TestResult_Index_Timing(qITest1, SRQgeneralPurposePacket.GlobalPktIndex, SRQgeneralPurposePacket.dStartTime, SRQgeneralPurposePacket.dStopTime);
                        
                        // 57 is the decimal value that the message text gives as 0x39; a
                        // DecodedVal of 57 passes, any other gives AlarmMsg, with ParamValue shown
                        // in hex.
                        if (status.DecodedVal == 57)
                        {
                            qITest1.UpdateTestResult(TestResult.PASS);
                            qITest1.UpdateTestDesc($"Tester sent FOD data packet with support data as 0x{status.ParamValue.ToString("X")}");
                            qITest.AddTest(qITest1);
                        }
                        else
                        {
                            qITest1.UpdateTestResult(TestResult.AlarmMsg);
                            qITest1.UpdateTestDesc($"Tester sent FOD data packet with support data as 0x{status.ParamValue.ToString("X")}, expecetd is 0x39");
                            qITest.AddTest(qITest1);
                        }

                       

                        // Now check for the packetobserved
                        QIPhaseControl hostQi_Disconnect = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Coil_Disconnect_Time
                                                , hostAck_ind_digital.index, 1, MsgType.DATA_UNKNOWN);
                        if (hostQi_Disconnect != null)
                        {
                            // The FODStatus packet and the DATA_RPP packet at position 1 of the
                            // disconnect phase are the two end points handed to GetT_terminate.
                            QIMsg qi_digital_ping = ObjComm.objhelper.GetExpectedPacketfromPhase(hostQi_Disconnect, MsgType.DATA_RPP, 1);
                            // Calculate Tterminate here
                            ObjComm.objhelper.GetT_terminate(qITest2, qi_digital_ping, SRQgeneralPurposePacket);
                            qITest.AddTest(qITest2);
                        }
                        else
                        {
                            // Without a disconnect phase the T_terminate entry is added as FAIL,
                            // so the case still shows two sub-results.
                            qITest2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            qITest2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qITest2);
                        }
                    }
                    else
                    {
                        // Packet missing: only the FOD entry is added, as AlarmMsg, and no
                        // T_terminate check runs.
                        qITest1.UpdateTestResult(TestResult.AlarmMsg);
                        qITest1.UpdateTestDesc("Tester failed to send FOD packet,Verify the setup and rerun");
                        qITest.AddTest(qITest1);
                    }
                }
                else
                {
                    // Fallback when no Negotiation_Phase exists, using the FODStatus message
                    // length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(qITest1, qIvalidationhelper
                                                                            , EnumHelper.GetMsgLengthfromEnum(MsgType.FODStatus));
                    qITest.AddTest(qITest1);
                }
                #endregion
            }

            catch (Exception ex)
            {
                // The exception is logged with the test id; qITest keeps whatever sub-results were
                // added before it.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.MsgLog, $"{testCase.TestId} --> {"ValidateTest()"}{ex}");
            }

            return (b_isValidDone);

        }



        /// <summary>
        /// One status element for FODStatus; its texts prompt the operator to adjust the coil until
        /// that packet arrives.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> SetsMsgs = new List<StatusMessageElement>();

            SetsMsgs.Add(new StatusMessageElement(MsgType.FODStatus, false, 1, MsgDecodedEnum.PACKET_DATA_LEN_DEC)
            {
                strReceivedExpData = $"Tester sent FOD status data packet.",
                strNotreceivedExpData = $"Tester yet to send FOD status data packet, please adjust the coil!"

            });

            return (new StatusMessage(SetsMsgs, 0x01));
        }

    }
}
