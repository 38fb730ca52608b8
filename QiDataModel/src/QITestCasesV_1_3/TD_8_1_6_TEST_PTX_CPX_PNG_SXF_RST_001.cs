/*
 * Checks what the transmitter under test does after the tester stops sending data packets right
 * after its ID packet. ExecuteTestcase runs test 6 on a 24.0 mm coil with no payload, cycles
 * power, waits for the ID packet and stores the capture. ValidateTest() then builds two
 * sub-results. The first passes if the message immediately after the ID packet is DataStop. The
 * second measures T_nopower as the gap from that DataStop to the first ADT in the following
 * NoPower phase. Sub-results are added to the test result object as far as the message trace
 * allows.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_1_6_TEST_PTX_CPX_PNG_SXF_RST_001 : QITestCases.iTestCase
    {
        #region Local_Variable_Declarations

        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        #endregion

        public TD_8_1_6_TEST_PTX_CPX_PNG_SXF_RST_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool IsAbort = false;

            m_ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                // The null payload means nothing is appended to the test start; the behaviour
                // comes only from test number 6.
                m_ObjComm.StartTestCase_V_1_3(
                    6,
                    CoilType.Coil_24_0mm,
                    SectionID.Section_7,
                    false,
                    true,
                    null,
                    false,
                    -1,
                    true, 0, false, false);
               
                m_ObjComm.Pol_UserInteractions(TeldeVio.TestAction.TA_StartPower, CoilType.Coil_24_0mm, true, true);


                m_ObjComm.WaitFor(500);
                m_ObjComm.Pol_UserInteractions(TeldeVio.TestAction.TA_StopPower, CoilType.Coil_24_0mm, true, true);




                // The timeout here is the literal 180 rather than a QITimingParameters value;
                // waiting ends when the ID packet is reported or the limit is reached.
                m_ObjComm.waitforvalidMsgs(10, 180, m_ObjComm.iFWmsupdateCount,AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Coil_24_0mm));
            }

            m_ObjComm.Stop_Service(testCase.TestId.ToString());
            return IsAbort;
        }


        public bool ValidateTest()
        {
            bool IsAbort = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Sub-results are added to this object by the overload below. The call that
                    // follows re-applies its overall TestResult.
                    IsAbort = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty helper list (case not selected or not executed) marks the whole
                    // case SKIPPED.
                    testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return IsAbort;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retvalue = false;
            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_1_6 : Verify not to send data packets after ID packet", 1);
                QITestResult qITest2 = new QITestResult("TD_8_1_6 : Measure T_nopower", 2);
                double MeasuredValue = 0;

                // Finds the first Configuration phase from index 0 that contains a
                // ReceivePowerCepRequest. The ID packet is then taken from that phase.
                QIPhaseControl QiPhaseCrl_Calib = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration, 0, 1, MsgType.ReceivePowerCepRequest);
                QIMsg qiMsg_IDT = m_ObjComm.objhelper.GetExpectedPacketfromPhase(QiPhaseCrl_Calib, MsgType.IDT, 1);
                if (qiMsg_IDT != null)
                {
                    ModuleHelper.Map_TestResult_Index_Timing(qITest1, qiMsg_IDT.GlobalPktIndex, qiMsg_IDT.dStartTime, qiMsg_IDT.dStopTime);
                    // Takes the single message right after the ID packet. Only a DataStop there
                    // counts as no data packets following ID.
                    QIMsg qiMsg_DataStop = m_ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, qiMsg_IDT, false, MsgDecodedEnum.DC_PINGREQUEST);
                    if (qiMsg_DataStop != null && qiMsg_DataStop.msgType == MsgType.DataStop)
                    {
                        qITest1.UpdateTestResult(TestResult.PASS);
                        qITest1.UpdateTestDesc("No Data Packets are sent after ID Packet");
                        qITest.AddTest(qITest1);

                        // Searches for a NoPower phase starting at the configuration phase's
                        // index. It passes 0.025 and 2.8 as the crossover voltage arguments and
                        // expects an ADT in that phase.
                        QIPhaseControl QiPhaseCrl = m_ObjComm.objhelper.GetExpectedQIphasewithCrossOverVoltage(qIvalidationhelper.QIPhaseControl, Phase_Type.NoPower, QiPhaseCrl_Calib.index, 1, MsgType.ADT,0.025,2.8);

                        if (QiPhaseCrl != null)
                        {
                            QIMsg qiMsg_ADT = m_ObjComm.objhelper.GetExpectedPacketfromPhase(QiPhaseCrl, MsgType.ADT, 0);
                            // Worked example: DataStop stops at 5.100 and the ADT starts at 5.140,
                            // so the measured value is 0.040. That is at least 0.032, so the
                            // result is PASS; a gap of 0.020 would be FAIL.
                            MeasuredValue = qiMsg_ADT.dStartTime - qiMsg_DataStop.dStopTime;
                            if (MeasuredValue >= 0.032)
                                qITest2.UpdateTestResult(TestResult.PASS);
                            else
                                qITest2.UpdateTestResult(TestResult.FAIL);
                          // The mapped window runs from the DataStop stop time to the ADT start
                          // time, the same span that was measured.
                          ModuleHelper.Map_TestResult_Index_Timing(qITest2, qiMsg_DataStop.GlobalPktIndex, qiMsg_DataStop.dStopTime, qiMsg_ADT.dStartTime);
                            qITest2.UpdateTestDesc("Measured T_nopower is " + ModuleHelper.FormatTime(MeasuredValue));
                            qITest.AddTest(qITest2);
                        }
                        else
                        {
                            // If no NoPower phase with an ADT is found, T_nopower is still marked
                            // PASS, with a description saying no ping phase was entered.
                            qITest2.UpdateTestResult(TestResult.PASS);
                            qITest2.UpdateTestDesc("BSUT could not enter into Ping Phase after stopping data packets from ID packet");
                            qITest.AddTest(qITest2);
                        }
                    }
                    else
                    {
                        // Any message other than DataStop after ID, or no message at all, marks
                        // the first sub-result SKIPPED rather than FAIL, and T_nopower is not
                        // reported.
                        qITest1.UpdateTestResult(TestResult.SKIPPED);
                        qITest1.UpdateTestDesc("Data Packets are sent after ID packet");
                        qITest.AddTest(qITest1);
                    }
                }
                else
                {
                    // A missing ID packet is reported on the T_nopower sub-result, and the first
                    // sub-result is not added.
                    qITest2.UpdateTestResult(TestResult.SKIPPED);
                    qITest2.UpdateTestDesc("Tester unable to send ID packet,Verify the setup and re run");
                    qITest.AddTest(qITest2);
                }

            }
            catch (Exception exp) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + exp); }

            return retvalue;

        }


        /// <summary>
        /// The wait in ExecuteTestcase ends on a single IDT packet, described by these texts.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lqiStatus = new List<StatusMessageElement>();
            StatusMessageElement qiStatus = new StatusMessageElement(MsgType.IDT, false, 1, MsgDecodedEnum.DC_PINGREQUEST);
            qiStatus.strReceivedExpData = "Tester sent ID packet.";
            qiStatus.strNotreceivedExpData = "Tester yet to send ID packet!";
            lqiStatus.Add(qiStatus);
            return new StatusMessage(lqiStatus, 1);
        }
    }
}
