/*
 * Drives the tester to send an illegal SRQ/gp packet and checks how the base station reacts.
 * ExecuteTestcase decodes the Illegal_SRQ_GP payload and starts the case with it between
 * Start_Service and Stop_Service. It then guides coil adjustment, waits up to one minute for the
 * SpecificRequest status message, and stores the capture in qIvalidationhelpers. ValidateTest
 * reads the first stored capture. If a power transfer phase exists, it grades the SRQ packet and
 * then measures T_terminate from that packet to the EOS in the following timeout phase. Otherwise
 * it hands the capture to ValidateIllegalPacketsTermination_CFG.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_011 : iTestCase
    {
        /// <summary>
        /// Case details set by the caller. TestId and TestResultObject are read without a null
        /// check, so this must be assigned before ExecuteTestcase or ValidateTest.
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
        /// Gets one capture per selected ExecuteTestcase run. Validation only reads the first.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_011()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // The empty list lets ValidateTest report INVALID through its Count check when no
            // capture was stored.
            _qivalidation = new List<QIvalidationhelper>();
        }       

        public bool ExecuteTestcase()
        {
            // Never reassigned, so ExecuteTestcase always returns false.
            bool retval = false;
            // Start and stop run whatever the selection state, so an unselected case opens and
            // closes the service without capturing.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> payload = new List<byte>();
                // The payload decoded for Illegal_SRQ_GP is what StartTestCase_V_1_3 receives as
                // its extra argument below.
                payload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_SRQ_GP);
                ObjComm.StartTestCase_V_1_3(8, CoilType.SPECIAL_CEILING_CENTERED, SectionID.Rectifier, false, true, payload);
                ObjComm.Pol_UserInteractions(TestAction.AdjustCoil, CoilType.SPECIAL_CEILING_CENTERED, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.StopAdjustingCoil, CoilType.SPECIAL_CEILING_CENTERED, true, true);
                // Waits for the SpecificRequest status element, with the one-minute delay as the
                // limit. The return value is ignored, so the capture is stored either way.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.SPECIAL_CEILING_CENTERED));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return retval;
        }

        public bool ValidateTest()
        {
            bool retval = false;
            // In manual mode nothing is validated or updated, and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first captured helper is checked, and the overload always returns
                    // false.
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result the result object already holds, after sub-tests were
                    // added.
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

        /// <summary>
        /// Sub-results go into qITest. retVal is never set, so the return is always false.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;

            #region Unexpected Q&As
            try
            {
                QITestResult qiSRQGP = new QITestResult("TD_8_2_8 : Verify SRQ/gp packet", 1);
                QITestResult qiTerminate = new QITestResult("TD_8_2_8 : Measure T_terminate", 2);
                // Looks for the first power transfer phase. If there is none, the final branch
                // judges the capture by the SpecificRequest message length instead.
                QIPhaseControl qIPTPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 1, MsgType.QI_Header);
                if (qIPTPhase != null)
                {
                    QIMsg srq = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPTPhase, MsgType.SpecificRequest, 1);
                    if (srq != null)
                    {
                        // Records the SRQ packet's global index and start and stop times on the
                        // SRQ sub-result.
                        ModuleHelper.Map_TestResult_Index_Timing(qiSRQGP, srq.GlobalPktIndex, srq.dStartTime, srq.dStopTime);
                        QIMsgElement srqparam = ObjComm.objhelper.GetQIdecodedElement(srq.iMsgElements, MsgDecodedEnum.ReservedSrqbit07);
                        // Only a decoded ReservedSrqbit07 value of exactly 0x1 passes. Any other
                        // value is INVALID, not FAIL. Both descriptions print ParamValue in
                        // uppercase hex, so an integer 10 reads 0xA.
                        if (srqparam.DecodedVal == 0x1)
                        {
                            qiSRQGP.UpdateTestResult(TestResult.PASS);
                            qiSRQGP.UpdateTestDesc("Tester sent SRQ data packet with request as 0x" + srqparam.ParamValue.ToString("X") + "at " + ModuleHelper.FormatTime(srq.dStartTime, Units.MILLI) + "");
                        }
                        else
                        {
                            qiSRQGP.UpdateTestResult(TestResult.INVALID);
                            qiSRQGP.UpdateTestDesc("Tester sent SRQ data packet with request as 0x" + srqparam.ParamValue.ToString("X"));
                        }                       
                        qITest.AddTest(qiSRQGP);
                       
                        // The power transfer phase's index is passed where the first search passed
                        // 0, which ties this timeout-phase search to that phase.
                        QIPhaseControl qIptoPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PowerTransfer_TimeOut, qIPTPhase.index, 1, MsgType.QI_Header);
                        if (qIptoPhase != null)
                        {
                            QIMsg eos = ObjComm.objhelper.GetExpectedPacketfromPhase(qIptoPhase, MsgType.EOS, 1);
                            // GetT_terminate takes the first EOS in the timeout phase and the SRQ
                            // packet, and writes the T_terminate measurement into qiTerminate.
                            ObjComm.objhelper.GetT_terminate(qiTerminate, eos, srq);
                            qITest.AddTest(qiTerminate);
                        }
                        else
                        {
                            //if not, BSUT has no timeout,Tterminate> 28ms,fail.
                            qiTerminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            // No timeout phase means no detach was seen, which is recorded as
                            // FAIL.
                            qiTerminate.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qiTerminate);
                            
                        }
                    }
                    else
                    {
                        // A power transfer phase with no SRQ packet is marked INVALID, and no
                        // T_terminate sub-result is added.
                        qiSRQGP.UpdateTestResult(TestResult.INVALID);
                        qiSRQGP.UpdateTestDesc("Tester unable to send SRQ/gp packet,Verify the setup and rerun");
                        qITest.AddTest(qiSRQGP);
                    }
                }
                else
                {
                    // Without a power transfer phase, ValidateIllegalPacketsTermination_CFG judges
                    // termination using the SpecificRequest message length from EnumHelper.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qiSRQGP, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.SpecificRequest));
                    qITest.AddTest(qiSRQGP);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id and swallowed. Sub-results added earlier
                // remain in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_LOG, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return retVal;
            #endregion

        }

        /// <summary>
        /// A single SpecificRequest element, with the texts shown while waitforvalidMsgs waits for
        /// it.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMsgLst = new List<StatusMessageElement>();
            StatusMessageElement messages = new StatusMessageElement(MsgType.SpecificRequest);
            messages.strReceivedExpData = "Tester sent SRQ/gp data packet.";
            messages.strNotreceivedExpData = "Tester yet to send SRQ/gp data packet, please adjust the coil!";
            StatusMsgLst.Add(messages);

            return new StatusMessage(StatusMsgLst, 1);
        }
    }
}
