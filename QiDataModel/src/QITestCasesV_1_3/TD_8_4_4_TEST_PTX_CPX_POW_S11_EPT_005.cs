/*
 * Runs one tester scenario and then grades the capture. ExecuteTestcase loops a single packet with
 * payload byte 0x4. It starts the case, prompts for power removal and then for keeping power,
 * waits on the status elements from AddStatusMsgs, and stores the captured messages in
 * qIvalidationhelpers. ValidateTest grades the first stored capture and adds three sub-results to
 * the case's result object: the end-power-transfer reason, the timing of consecutive
 * end-power-transfer packets, and T-terminate against the next configuration packet.
 * ExecuteTestcase must come first, since an empty capture list makes validation report FAIL.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TeldeVio;
using AppFrameWork;
using System.Windows.Forms;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// This Test Execute commands to Test Tester TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_005
    /// </summary>
    class TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_005 : iTestCase
    {
        #region - Defining Reference Local Variables -

        /// <summary>
        /// Declares object of type QI_TesterCommCfg
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Access of type QI_TesterCommCfg
        /// </summary>
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }

        /// <summary>
        /// Declares object of TestCaseDetails
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Access of type testcasedetails
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        /// <summary>
        /// ExecuteTestcase adds one entry per selected run and ValidateTest reads only index 0, so
        /// extra runs on the same instance leave ungraded entries.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #endregion

        /// <summary>
        /// Initialization block
        /// </summary>
        public TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_005()
        {
            // initialization of required environment
          
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // An empty list, rather than null, lets ValidateTest's Count check detect that nothing
            // was captured.
            this._qivalidation = new List<QIvalidationhelper>();
        }

       
        
        /// <summary>
        /// Method that processes execute command of this test
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret = false;
            // Start_Service and Stop_Service enclose each call, even when the case is not selected
            // and nothing is sent.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> packets = new List<QiPacket>();
                // The single looped packet carries payload byte 0x4, the value ValidateTest
                // expects in the decoded REASON field of the end-power-transfer packet.
                QiPacket pkt = new QiPacket(5, 0, 2, 0, false, false);
                pkt.payload = new List<byte>() { 0x4 };
                pkt.PreambleCount = 0;
                packets.Add(pkt);
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.Normal, packets);
                ObjComm.StartTestCase_V_1_3((int)MsgType.PT, CoilType.Primary_Cell, (TeldeVio.SectionID)(S11Table_Codes.EPT___Reason_Unknown));
                // The operator is asked to remove power, WaitFor(500) runs, and the operator is
                // then asked to keep power; ValidateTest later looks for the configuration packet
                // of the identification phase that follows.
                ObjComm.Pol_UserInteractions(TestAction.RemovePower, CoilType.Primary_Cell, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.DoNotRemovePower, CoilType.Primary_Cell, true, true);
                // Waits on the status elements from AddStatusMsgs, passing 10 and the one-minute
                // delay setting, before the capture is collected.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The messages from Getupdatedmsgs are stored with no compliance subtest and the
                // primary cell coil; ValidateTest grades this entry.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),ComplianceSubtestEnum.NONE,CoilType.Primary_Cell));
               
                
            }
            ObjComm.Stop_Service(testCase.TestId);

            return ret;
        } 

        /// <summary>
        /// This method is used validate the test case result
        /// </summary>
        /// <returns>boolean</returns>
        public bool ValidateTest()
        {
            bool ret = false;
            // In manual mode no grading happens: the result object is untouched and false is
            // returned.
            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means nothing was captured, because ExecuteTestcase was not run or
                // the case was not selected, and it is reported as FAIL with a setup hint.
                if (qIvalidationhelpers.Count > 0)
                {
                    ret = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result object's current TestResult through UpdateTestResult
                    // once the sub-results are in it.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return ret;
        }
        /// <summary>
        /// Adds sub-results to qITest in the order EPT reason (1), consecutive EPT timing (3), then
        /// T-terminate (2). A missing phase or packet stops the chain with the first sub-result as
        /// FAIL, and later checks are skipped. An exception is logged and sets qITest to FAIL.
        /// </summary>
        public bool ValidateTest(QITestResult qITest,QIvalidationhelper qIvalidationhelper)
        {
            bool ret = false;
            
            try{

                QITestResult TPEF6 = new QITestResult("TD_8_4_4 : Verify EPT/ov packet", 1);
                QITestResult TPEF7 = new QITestResult("TD_8_4_4 : Verify T-terminate", 2);
                QITestResult TPEF8 = new QITestResult("TD_8_4_4 : Measure timing of EPT/ov packet", 3);
                // Finds the power-transfer phase that holds an end-power-transfer message; without
                // it, only the first sub-result is added, as FAIL.
                QIPhaseControl qIdata = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 5, MsgType.EndPowerTransfer);
                if (qIdata != null)
                {
                    // The phase must contain a power control hold-off packet before the
                    // end-power-transfer packet is checked; otherwise the first sub-result fails.
                    QIMsg QItest = ObjComm.objhelper.GetExpectedPacketfromPhase(qIdata, MsgType.PowerControlHoldOff, 1);
                    if (QItest != null)
                    {
                        // This packet's index and start/stop times go onto the first sub-result
                        // whether the reason check passes or not.
                        QIMsg QIvalid = ObjComm.objhelper.GetExpectedPacketfromPhase(qIdata, MsgType.EndPowerTransfer, 0);
                        if(QIvalid!=null)
                        {
                            QIMsgElement qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(QIvalid.iMsgElements, MsgDecodedEnum.REASON);
                            ModuleHelper.Map_TestResult_Index_Timing(TPEF6, QIvalid.GlobalPktIndex, QIvalid.dStartTime, QIvalid.dStopTime);
                            // PASS only for a decoded REASON of 4, the payload byte sent in
                            // ExecuteTestcase; any other value fails, and the packet's start time
                            // is put in the description.
                            if (qIMsgElement.ParamValue == 4)
                            {
                                TPEF6.UpdateTestResult(TestResult.PASS);
                                TPEF6.UpdateTestDesc("Tester sent EPT/ov data packet at " + ModuleHelper.FormatTime(QIvalid.dStartTime, Units.MS));
                            }
                            else
                            {
                                TPEF6.UpdateTestResult(TestResult.FAIL);
                                TPEF6.UpdateTestDesc("Tester unable to send EPT/ov data packet at " + ModuleHelper.FormatTime(QIvalid.dStartTime, Units.MS));
                            }

                            qITest.AddTest(TPEF6);
                            
                            // All end-power-transfer messages in the phase go to the timing check,
                            // and QIvalid is reset to the last one so T-terminate starts from it;
                            // two such messages give "Tester sent 2 consecutive EPT packets."
                            List<QIMsg> qIMsgs = qIdata.qIMsgs.FindAll(x => x.msgType == MsgType.EndPowerTransfer);
                            if (qIMsgs.Count > 0)
                                QIvalid = qIMsgs.Last();
                            else
                                QIvalid = null;
                            TPEF8.UpdateTestDesc("Tester sent "+qIMsgs.Count.ToString()+" consecutive EPT packets.");
                            // ValidateConsecutivePacketTiming sets the third sub-result's verdict
                            // from the list and the values 5000 and 3000.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(TPEF8, qIMsgs, 5000, 3000);//RangeSpecificDelayInMilliseconds

                            qITest.AddTest(TPEF8);
                            // Looks for the identification phase with a configuration packet,
                            // given the index of the power-transfer phase above; if it is not
                            // found, T-terminate fails.
                            QIPhaseControl qIPhasecnt = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ID, qIdata.index, (int)IDPhaseTables_TestCodes.CFG, MsgTypes.CFG);
                            if (qIPhasecnt != null)
                            {
                                QIMsg QItest2 = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhasecnt, MsgType.Configuration, 1);
                                // GetT_terminate sets the T-terminate verdict from the
                                // configuration packet and the last end-power-transfer packet; the
                                // following check can only change it to FAIL.
                                ObjComm.objhelper.GetT_terminate(TPEF7, QItest2, QIvalid);
                                // Looks through the whole capture for an earlier CED message of
                                // the TEST category, before the configuration packet's message
                                // index.
                                QIMsg presCEDdetach = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CED, MsgCategory.TEST, 0, QItest2.iMsgInd);
                                var time = QItest2.dStartTime;
                                double? QItestTimestamp = presCEDdetach?.dStartTime; // Using nullable double
                                // The gap between that CED message and the start of the
                                // configuration packet, or null if no CED message was found.
                                var calc = QItestTimestamp.HasValue ? (time - QItestTimestamp.GetValueOrDefault()) : (double?)null; // Using nullable double
                                double range = 60;
                                // FAIL only if a gap exists and is over 60. For example, a
                                // configuration start of 200 against a CED start of 120 gives 80
                                // and fails, while a gap of 30 or no CED message keeps
                                // GetT_terminate's verdict.
                                if (calc.GetValueOrDefault() > range && calc != null)
                                {
                                    TPEF7.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                    TPEF7.UpdateTestResult(TestResult.FAIL);
                                    if (presCEDdetach != null)
                                        ModuleHelper.Map_TestResult_Index_Timing(TPEF7, QItest2.GlobalPktIndex, QItest2.dStartTime, presCEDdetach.dStartTime);
                                    
                                }
                                qITest.AddTest(TPEF7);

                            }
                            else
                            {
                                TPEF7.UpdateTestDesc("BSUT didn't removed power signal");
                                TPEF7.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(TPEF7);
                            }
                        }
                        else
                        {

                            TPEF6.UpdateTestResult(TestResult.FAIL);
                            TPEF6.UpdateTestDesc("Tester unable to send EPT packets , verify the setup and re run");//EPT Message is not Recieved
                            qITest.AddTest(TPEF6);
                        }
                    }
                    else
                    {
                        TPEF6.UpdateTestDesc("Tester unable to send EPT packets,Verify the setup and re run");//EPT Message is not Recieved //No Packets is sent from Tester Verify Harness
                        TPEF6.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(TPEF6);
                    }


                }
                else
                {
                    TPEF6.UpdateTestDesc("Tester unable to send EPT packets , verify the setup and re run");//EPT Message is not Recieved
                    TPEF6.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(TPEF6); 
                }
                 
            }
            catch (Exception ex)
            {
                // The exception is logged and the result is set to FAIL; sub-results added before
                // it stay in qITest, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, testCase.TestId + "--> ValidateTest()" + ex.ToString());
                qITest.UpdateTestResult(TestResult.FAIL);
                qITest.UpdateTestDesc("Could not validate captured messages, verify setup and re-run");

            }
            return ret;
        }
        /// <summary>
        /// Builds the two elements waitforvalidMsgs watches while capturing, power control hold-off
        /// then end-power-transfer, each with received and not-yet-received texts.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> msgs = new List<StatusMessageElement>();
            // Monitoring Pinging and PT

            StatusMessageElement m1 = new StatusMessageElement(MsgType.PowerControlHoldOff, false, 1);
            m1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            m1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            msgs.Add(m1);
            StatusMessageElement m3 = new StatusMessageElement(MsgType.EndPowerTransfer, false, 2);
            m3.strReceivedExpData = "Tester sent EPT/ov data packet.";
            m3.strNotreceivedExpData = "Tester yet to send EPT/ov, please adjust the coil!";
            msgs.Add(m3);

            StatusMessage statusMsg = new StatusMessage(msgs, 2);
            return statusMsg;
        }

        
    }
}
