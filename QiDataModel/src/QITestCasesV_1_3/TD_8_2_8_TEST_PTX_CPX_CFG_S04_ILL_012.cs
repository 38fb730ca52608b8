/*
 * Drives the tester to send an illegal FOD/qf packet and checks the base station's response.
 * ExecuteTestcase decodes the Illegal_FOD_QF payload and starts the case with it between
 * Start_Service and Stop_Service. It then guides coil adjustment, waits up to one minute for a
 * FODStatus status message, and stores the capture. ValidateTest takes the first stored capture.
 * If a power transfer phase exists, it grades the FOD packet's decoded status and measures
 * T_terminate to the EOS in the following timeout phase. If no power transfer phase exists, it
 * falls back to ValidateIllegalPacketsTermination_CFG with the FODStatus message length.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_012 : iTestCase
    {
        /// <summary>
        /// Case details set by the caller. Both ExecuteTestcase and ValidateTest dereference it
        /// directly, so it must be assigned first.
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
        /// One capture is added per selected run. ValidateTest reads index 0 only.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_012()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // An empty list, rather than null, lets ValidateTest reach its Count check and report
            // INVALID when nothing was captured.
            _qivalidation = new List<QIvalidationhelper>();
        }
        
        public bool ExecuteTestcase()
        {
            // Never reassigned, so ExecuteTestcase always returns false.
            bool retval = false;
            // The service is opened and closed even when the case is not selected. Only selected
            // cases capture messages.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> payload = new List<byte>();
                // The payload decoded for Illegal_FOD_QF is passed to StartTestCase_V_1_3 as its
                // extra argument.
                payload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_FOD_QF);
                ObjComm.StartTestCase_V_1_3(8, CoilType.SPECIAL_CEILING_CENTERED, SectionID.Rectifier, false, true, payload);
                ObjComm.Pol_UserInteractions(TestAction.AdjustCoil, CoilType.SPECIAL_CEILING_CENTERED, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.StopAdjustingCoil, CoilType.SPECIAL_CEILING_CENTERED, true, true);
                
                // The wait's return value is ignored, so whatever Getupdatedmsgs holds after the
                // one-minute limit or a match is stored.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.SPECIAL_CEILING_CENTERED));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return retval;
        }

        public bool ValidateTest()
        {
            bool retval = false;
            // Manual mode skips validation entirely and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is validated. The overload's return is always false.
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result the result object already holds, once the sub-tests
                    // have been added.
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
            // retVal is never set. The verdict is carried by the sub-results added to qITest.
            bool retVal = false;

            #region Unexpected Q&As
            try
            {
                QITestResult qifoddti = new QITestResult("TD_8_2_8 : Verify FOD/qf packet", 1);
                QITestResult qiTerminate = new QITestResult("TD_8_2_8 : Measure T_terminate", 2);
                // Finds the first power transfer phase. If none is found, the else branch at the
                // end judges termination instead.
                QIPhaseControl qIPTPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 1, MsgType.QI_Header);
                if (qIPTPhase != null)
                {
                    QIMsg qerr = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPTPhase, MsgType.FODStatus, 1);
                    if (qerr != null)
                    {
                        // Reads the decoded FODStatus element before the packet's index and timing
                        // are recorded on the sub-result.
                        QIMsgElement fodparam = ObjComm.objhelper.GetQIdecodedElement(qerr.iMsgElements, MsgDecodedEnum.FODStatus);
                        ModuleHelper.Map_TestResult_Index_Timing(qifoddti, qerr.GlobalPktIndex, qerr.dStartTime, qerr.dStopTime);
                        // Only a decoded value equal to 0x39 passes. Anything else is INVALID, not
                        // FAIL. ParamValue is printed in uppercase hex, so an integer 57 reads
                        // 0x39.
                        if (fodparam.DecodedVal == 0x39)
                        {
                            qifoddti.UpdateTestResult(TestResult.PASS);
                            qifoddti.UpdateTestDesc("Tester sent FOD data packet with payload as 0x" + fodparam.ParamValue.ToString("X") + "at " + ModuleHelper.FormatTime(qerr.dStartTime, Units.MILLI) + "");
                        }
                        else
                        {
                            qifoddti.UpdateTestResult(TestResult.INVALID);
                            qifoddti.UpdateTestDesc("Tester sent FOD data packet with payload as 0x" + fodparam.ParamValue.ToString("X"));
                        }
                        qITest.AddTest(qifoddti);
                        // Passing the power transfer phase's index, where the first search passed
                        // 0, ties this timeout-phase search to that phase.
                        QIPhaseControl qIptoPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PowerTransfer_TimeOut, qIPTPhase.index, 1, MsgType.QI_Header);
                        if (qIptoPhase != null)
                        {
                            QIMsg eos = ObjComm.objhelper.GetExpectedPacketfromPhase(qIptoPhase, MsgType.EOS, 1);
                            // T_terminate is measured by GetT_terminate from the FOD packet to the
                            // first EOS in the timeout phase, with the result written into
                            // qiTerminate.
                            ObjComm.objhelper.GetT_terminate(qiTerminate, eos, qerr);
                            qITest.AddTest(qiTerminate);
                        }
                        else
                        {
                            //if not, BSUT has no timeout,Tterminate> 28ms,fail.
                            qiTerminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            // No timeout phase means the base station was not seen to detach,
                            // which is recorded as FAIL.
                            qiTerminate.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qiTerminate);

                        }
                    }
                    else
                    {
                        // A power transfer phase without a FOD packet is INVALID, and no
                        // T_terminate sub-result is added.
                        qifoddti.UpdateTestResult(TestResult.INVALID);
                        qifoddti.UpdateTestDesc("Tester unable to send FOD packet,Verify the setup and rerun");
                        qITest.AddTest(qifoddti);
                    }
                }
                else
                {
                    // Without a power transfer phase, ValidateIllegalPacketsTermination_CFG judges
                    // the capture using the FODStatus message length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qifoddti, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.FODStatus));
                    qITest.AddTest(qifoddti);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id and swallowed. Sub-results added before
                // the exception stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_LOG, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return retVal;
            #endregion

        }

        /// <summary>
        /// Builds the status message waitforvalidMsgs watches for: one FODStatus element with
        /// received and not-received texts.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMsgLst = new List<StatusMessageElement>();
            StatusMessageElement messages = new StatusMessageElement(MsgType.FODStatus);
            messages.strReceivedExpData = "Tester sent FOD/qf data packet.";
            messages.strNotreceivedExpData = "Tester yet to send FOD/qf data packet, please adjust the coil!";
            StatusMsgLst.Add(messages);

            return new StatusMessage(StatusMsgLst, 1);
        }
    }
}
