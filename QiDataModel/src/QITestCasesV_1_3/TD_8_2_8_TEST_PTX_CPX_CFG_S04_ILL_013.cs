/*
 * Drives the tester to send an illegal ADC/auth packet and checks the base station's reaction.
 * ExecuteTestcase decodes the Illegal_ADC_AUTH payload and starts the case with it between
 * Start_Service and Stop_Service. It then guides coil adjustment, waits up to one minute for an
 * AuxiliaryDataControl status message, and stores the capture. ValidateTest takes the first stored
 * capture. If a ping-phase match exists, it checks the ADC packet found there and measures
 * T_terminate to the EOS in the following timeout phase. If not, it falls back to
 * ValidateIllegalPacketsTermination_CFG with the AuxiliaryDataControl message length.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_013 : iTestCase
    {
        /// <summary>
        /// Case details set by the caller. They are read without null checks in both
        /// ExecuteTestcase and ValidateTest.
        /// </summary>
        TestCaseDetails testObj = null;
    
        private QI_TesterCommCfg m_ObjComm = null;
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

        /// <summary>
        /// One capture per selected run is appended. Only index 0 is validated.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_013()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // An empty list, not null, lets ValidateTest report INVALID through its Count check
            // when nothing was captured.
            _qivalidation = new List<QIvalidationhelper>();
        }       

        public bool ExecuteTestcase()
        {
            // Never reassigned, so ExecuteTestcase always returns false.
            bool retval = false;
            // Service start and stop bracket the run whether or not the case is selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> payload = new List<byte>();
                // The payload decoded for Illegal_ADC_AUTH is passed to StartTestCase_V_1_3 below.
                payload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_ADC_AUTH);
                ObjComm.StartTestCase_V_1_3(8, CoilType.SPECIAL_CEILING_CENTERED, SectionID.Rectifier, false, true, payload);
                ObjComm.Pol_UserInteractions(TestAction.AdjustCoil, CoilType.SPECIAL_CEILING_CENTERED, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.StopAdjustingCoil, CoilType.SPECIAL_CEILING_CENTERED, true, true);
                // The wait's result is ignored, so the capture is stored whether or not the ADC
                // status message arrived within one minute.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.SPECIAL_CEILING_CENTERED));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return retval;
        }

        public bool ValidateTest()
        {
            bool retval = false;
            // Manual mode skips validation and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is validated. The overload always returns false.
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retval;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // retVal is never set, so the result is always false. The sub-results in qITest hold
            // the verdict.
            bool retVal = false;

            #region Unexpected Q&As
            try
            {
                QITestResult qiValidateCmds = new QITestResult("TD_8_2_8 : Verify ADC/auth packet", 1);
                QITestResult qiTerminate = new QITestResult("TD_8_2_8 : Measure T_terminate", 2);
                // Despite its name, qIPTPhase holds the first Ping_Phase match here, not a power
                // transfer phase.
                QIPhaseControl qIPTPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Ping_Phase, 0, 1, MsgType.QI_Header);
                if (qIPTPhase != null)
                {
                    QIMsg adc = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPTPhase, MsgType.AuxiliaryDataControl, 1);
                    if (adc != null)
                    {
                        // Records the ADC packet's global index and start and stop times on the
                        // sub-result.
                        ModuleHelper.Map_TestResult_Index_Timing(qiValidateCmds, adc.GlobalPktIndex, adc.dStartTime, adc.dStopTime);
                        // VerifyADCPacket runs with 2 and 16 as its expected-value arguments. The
                        // sub-result is then set to PASS whenever an ADC packet was found.
                        ObjComm.objhelper.VerifyADCPacket(qiValidateCmds, adc, 2, 16);
                        qiValidateCmds.UpdateTestResult(TestResult.PASS);
                        qiValidateCmds.UpdateTestDesc("Tester sent ADC/auth data packet at " + ModuleHelper.FormatTime(adc.dStartTime, Units.MILLI) + "");
                        qITest.AddTest(qiValidateCmds);
                        
                        // The ping-phase match's index is passed where the first search passed 0,
                        // tying the timeout-phase search to that phase.
                        QIPhaseControl qIptoPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PowerTransfer_TimeOut, qIPTPhase.index, 1, MsgType.QI_Header);
                        if (qIptoPhase != null)
                        {
                            QIMsg eos = ObjComm.objhelper.GetExpectedPacketfromPhase(qIptoPhase, MsgType.EOS, 1);
                            // GetT_terminate measures from the ADC packet to the first EOS in the
                            // timeout phase and writes the result into qiTerminate.
                            ObjComm.objhelper.GetT_terminate(qiTerminate, eos, adc);
                            qITest.AddTest(qiTerminate);
                        }
                        else
                        {
                            //if not, BSUT has no timeout,Tterminate> 28ms,fail.
                            qiTerminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            // A missing timeout phase means no detach was seen, which is recorded
                            // as FAIL.
                            qiTerminate.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qiTerminate);

                        }
                    }
                    else
                    {
                        // A ping-phase match without an ADC packet is INVALID, and no T_terminate
                        // sub-result is added.
                        qiValidateCmds.UpdateTestResult(TestResult.INVALID);
                        qiValidateCmds.UpdateTestDesc("Tester unable to send ADC/auth packet,Verify the setup and rerun");
                        qITest.AddTest(qiValidateCmds);
                    }
                }
                else
                {
                    // With no ping-phase match, ValidateIllegalPacketsTermination_CFG judges the
                    // capture using the AuxiliaryDataControl message length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qiValidateCmds, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.AuxiliaryDataControl));
                    qITest.AddTest(qiValidateCmds);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id and swallowed. Sub-results already added
                // stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_LOG, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return retVal;
            #endregion

        }

        /// <summary>
        /// One AuxiliaryDataControl element, with the texts shown while waitforvalidMsgs waits for
        /// it.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMsgLst = new List<StatusMessageElement>();
            StatusMessageElement messages = new StatusMessageElement(MsgType.AuxiliaryDataControl);
            messages.strReceivedExpData = "Tester sent ADC/auth data packet.";
            messages.strNotreceivedExpData = "Tester yet to send ADC/auth data packet, please adjust the coil!";
            StatusMsgLst.Add(messages);

            return new StatusMessage(StatusMsgLst, 1);
        }
    }
}
