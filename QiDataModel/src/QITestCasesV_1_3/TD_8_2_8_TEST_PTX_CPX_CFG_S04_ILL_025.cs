/*
 * Runs a compliance case in which the tester sends an ADT/6e packet on coil L12 and the unit's
 * termination is then judged from the capture. ExecuteTestcase builds Data as header 0x66 followed
 * by UpdatePayload(102), drives the coil and power prompts, and stores the capture in
 * qIvalidationhelpers. ValidateTest() reads the first stored helper and reports packet presence as
 * sub-test 1 and T_terminate as sub-test 2 onto the case's result object. Without a
 * coil-adjustment phase it runs an illegal-packet termination check based on the ADT_66 length
 * instead.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_025 : iTestCase
    {
        #region global declaration
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be set before execution or validation, since both read TestId and TestResultObject
        /// through it.
        /// </summary>
        public TestCaseDetails testCase
        {

            get
            {
                return testObj;
            }
            set
            {
                testObj = value;
            }
        }

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// Shared hand-off list: ExecuteTestcase appends to it and ValidateTest reads only its
        /// first entry.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Holds the bytes from UpdatePayload(102), replaced on each selected run.
        /// </summary>
        List<byte> payload = new List<byte>();
        #endregion


        #region TestCaseExecution
        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_025()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// The service is opened and closed under the TestId even when the case is not selected.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRet = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                // 102 decimal is 0x66, the same value as the header byte that precedes the payload
                // in Data.
                payload =ObjComm.objhelper.UpdatePayload(102);  //ADT/6e
                List<byte> Data = new List<byte>() { 0x66 };
                Data.AddRange(payload);
                // Starts the tester on coil L12 with the header-plus-payload bytes; the coil
                // matches the prompts and the helper.
                ObjComm.StartTestCase_V_1_3(8, CoilType.COIL_L12_V_1_3, SectionID.Section_8Watt_5_8_2, false, true, Data);
                // The coil prompt comes first and the power prompt follows after a 500 wait.
                ObjComm.Pol_UserInteractions(TestAction.Adjust_Coil_x, CoilType.COIL_L12_V_1_3, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Activate_Power_Supply_x, CoilType.COIL_L12_V_1_3, true);
                // Waits for ADT_66 to be reported, using the status texts from AddStatusMsgs and
                // the one-minute parameter.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_L12_V_1_3));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bRet;
        }
        /// <summary>
        /// Skipped entirely in manual mode; with no capture the case is marked INCOMPLETE and a
        /// re-run is suggested.
        /// </summary>
        public bool ValidateTest()
        {
            bool bResult = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bResult;
        }
        /// <summary>
        /// Exceptions are logged at INFO and not rethrown; sub-tests added before the throw remain.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bResult = false;
            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_2_8 : Verify ADT/6e packet", 1);
                QITestResult qITest2 = new QITestResult("TD_8_2_8 : Measure T_terminate", 2);

                // ADT_66 is looked for in the coil-adjustment phase.
                QIPhaseControl QiPhase3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Adjust_Coil_Phase_1_3);
                if (QiPhase3 != null)
                {
                    QIMsg qimsg =ObjComm.objhelper.GetExpectedPacketfromPhase(QiPhase3, MsgType.ADT_66);    //ADT/6e
                    if (qimsg != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qITest1, qimsg.GlobalPktIndex, qimsg.dStartTime, qimsg.dStopTime);
                        // PASS needs only that the packet exists in that phase; no decoded field
                        // is compared.
                        qITest1.UpdateTestResult(TestResult.PASS);
                        qITest1.UpdateTestDesc("Tester sent ADT/6e data packet at " + ModuleHelper.FormatTime(qimsg.dStartTime));
                        qITest.AddTest(qITest1);
                        // The index of the phase holding the packet is passed so the termination
                        // phase is found relative to it.
                        QIPhaseControl testQiPhase5 =ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Verify_Termination_Phase, QiPhase3.index);
                        if (testQiPhase5 != null)
                        {
                            QIMsg qimsg1 =ObjComm.objhelper.GetExpectedPacketfromPhase(testQiPhase5, MsgType.Observed_PRU_Stable_2_1);
                            ObjComm.objhelper.GetT_terminate(qITest2, qimsg1, qimsg); //Measure Tterminate
                            qITest.AddTest(qITest2);
                        }
                        else
                        {
                            // When no termination phase exists, sub-test 2 is recorded as FAIL
                            // with a fixed text.
                            qITest2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            qITest2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qITest2);
                        }
                    }
                    else
                    {
                        // No sent packet gives INCOMPLETE for sub-test 1 only.
                        qITest1.UpdateTestResult(TestResult.INCOMPLETE);
                        qITest1.UpdateTestDesc("Tester unable to send ADT/6e packet,Verify the setup and rerun");
                        qITest.AddTest(qITest1);
                    }
                }
                else //ValdiateIllegal Packet Behaviour
                {
                    // The fallback uses the ADT_66 message length, and only sub-test 1 is added.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qITest1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_66));
                    qITest.AddTest(qITest1);
                }                
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bResult;
        }
        /// <summary>
        /// Returns a status set with a single expected element, ADT_66, for waitforvalidMsgs to
        /// track.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMessage = new List<StatusMessageElement>();
            StatusMessageElement ChargePumpdata = new StatusMessageElement(MsgType.ADT_66, false, 1);
            ChargePumpdata.strReceivedExpData = "Tester sent ADT/6e data packet.";
            ChargePumpdata.strNotreceivedExpData = "Tester yet to send ADT/6e data packet, please adjust the coil!";
            StatusMessage.Add(ChargePumpdata);
            return new StatusMessage(StatusMessage, 1);
        }
        #endregion 
    }
}
