/*
 * Runs an illegal-response case: it starts a 24.0 mm coil test with a payload decoded from
 * Illegal_DSR_ACK and cycles power. It waits until the tester reports a Data Stream Response
 * packet, then stores the captured messages in a QIvalidationhelper. ValidateTest() later passes
 * the first stored helper to Validate812, which writes the verdict into testCase.TestResultObject.
 * testCase must be set before either method runs, and ExecuteTestcase must run before
 * ValidateTest.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;


namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_007 : QITestCases.iTestCase
    {
        #region Local_Variable_Declarations

        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        
        /// <summary>
        /// Gets one helper per selected run of ExecuteTestcase. ValidateTest reads only element 0,
        /// so after repeated runs the first capture is the one judged.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        #endregion
        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_007()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool IsAbort = false;

            // Start_Service and Stop_Service bracket every call for this TestId. Stop_Service runs
            // even when the case is not selected, so the two stay paired.
            m_ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> payload = new List<byte>();

                // The bytes sent come from EnumDecodeV_1_3 for Illegal_DSR_ACK. The empty list
                // made just above is replaced, not filled.
                payload = m_ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_DSR_ACK);

                m_ObjComm.StartTestCase_V_1_3(
                    2,
                    CoilType.Coil_24_0mm,
                    SectionID.Section_7,
                    false,
                    true,
                    payload,
                    false,
                    -1,
                    true,0,false,false);
                
                m_ObjComm.Pol_UserInteractions(TeldeVio.TestAction.TA_StartPower, CoilType.Coil_24_0mm, true, true);

                // Power stays on for WaitFor(500) and is then stopped. After that the method
                // blocks in waitforvalidMsgs, up to the one-minute timing parameter, before
                // reading the capture.
                m_ObjComm.WaitFor(500);
                m_ObjComm.Pol_UserInteractions(TeldeVio.TestAction.TA_StopPower, CoilType.Coil_24_0mm, true, true);
                m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._1_MinutesDelay, m_ObjComm.iFWmsupdateCount,AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Coil_24_0mm));
            }

            m_ObjComm.Stop_Service(testCase.TestId.ToString());
            return IsAbort;
        }


        public bool ValidateTest()
        {
            bool IsAbort = false;
            // In manual mode no automatic verdict is set and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    IsAbort = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // The list is empty when the case was not selected or ExecuteTestcase never
                    // ran, so the result is marked SKIPPED rather than judged.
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
               
                QITestResult qITest1 = new QITestResult("TD_8_1_2 : Verify Data Stream Response packet");
                QITestResult qITest2 = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);
                double MeasuredValue = 0;

                // Validate812 writes into testCase.TestResultObject, the same object
                // ValidateTest() passes in as qITest. An exception is only logged, and retvalue
                // stays false.
                m_ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.DataStreamResponse, 0xFF,MsgDecodedEnum.DSR_ACK);

            }
            catch (Exception exp) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + exp); }

            return retvalue;
        }
 
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lqiStatus = new List<StatusMessageElement>();
            // This is the single packet waitforvalidMsgs watches for: a DataStreamResponse, with
            // its received and not-received texts.
            StatusMessageElement qiStatus = new StatusMessageElement(MsgType.DataStreamResponse, false, 1, MsgDecodedEnum.DC_PINGREQUEST);
            qiStatus.strReceivedExpData = "Tester sent DSR packet.";
            qiStatus.strNotreceivedExpData = "Tester yet to send DSR packet!";
            lqiStatus.Add(qiStatus);
            return new StatusMessage(lqiStatus, 1);
        }
    }
}
