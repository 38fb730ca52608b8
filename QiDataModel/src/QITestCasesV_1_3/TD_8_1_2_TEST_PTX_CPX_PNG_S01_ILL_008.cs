/*
 * Runs an illegal-packet case in which the tester sends an ADT_1e header followed by one random
 * byte on a 24.0 mm coil, then cycles power. It waits for the ADT/1e packet to appear and stores
 * the captured messages in a QIvalidationhelper. ValidateTest() hands the first stored helper to
 * Validate812, which records the result in testCase.TestResultObject. testCase must be assigned
 * before use, and ExecuteTestcase must run before ValidateTest.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;


namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_008 : QITestCases.iTestCase
    {
        #region Local_Variable_Declarations

        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        /// <summary>
        /// Overwritten on every selected run with fresh random bytes, so its contents reflect only
        /// the last run.
        /// </summary>
        private System.Collections.Generic.List<byte> payload = new System.Collections.Generic.List<byte>();

        #endregion
        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_008()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool IsAbort = false;

            // Start_Service and Stop_Service always pair up for this TestId, whether or not the
            // case is selected.
            m_ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                // getrandomData(1) yields the one random byte mentioned below. With the header
                // added, the list sent holds two bytes, for example ADT_1e followed by 0x5A.
                payload  = m_ObjComm.objhelper.getrandomData(1);
                 List<byte> list = new List<byte>();

                // Send 1 byte random data.
                list.Add((byte)MsgType.ADT_1e);
                list.AddRange(payload);

                // The two-byte header-plus-random list is the payload here, not the field on its
                // own.
                m_ObjComm.StartTestCase_V_1_3(
                    2,
                    CoilType.Coil_24_0mm,
                    SectionID.Section_7,
                    false,
                    true,
                    list,
                    false,
                    -1,
                    true, 0, false, false);
                
                m_ObjComm.Pol_UserInteractions(TeldeVio.TestAction.TA_StartPower, CoilType.Coil_24_0mm, true, true);

                m_ObjComm.WaitFor(500);
                m_ObjComm.Pol_UserInteractions(TeldeVio.TestAction.TA_StopPower, CoilType.Coil_24_0mm, true, true);
                // Power runs for 500 before being stopped. The capture is taken only after
                // waitforvalidMsgs returns, at the latest after the one-minute timing parameter.
                m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._1_MinutesDelay, m_ObjComm.iFWmsupdateCount,AddStatusMsgs());
                // A new helper is added on each selected run, but ValidateTest uses only index 0.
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
                    // Re-applies the TestResult the validator left on the same object through
                    // UpdateTestResult.
                    IsAbort = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means nothing was captured (case not selected or not
                    // executed), so the result is SKIPPED instead of FAIL.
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

                QITestResult qITest1 = new QITestResult("TD_8_1_2 : Verify Auxiliary Data Transport 1 Even packet");
                QITestResult qITest2 = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);
                double MeasuredValue = 0;

                // Validate812 is told to look for an ADT_1e packet and is given -1 where the DSR
                // case passes 0xFF. Exceptions are logged, and the method returns false.
                m_ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.ADT_1e, -1, MsgDecodedEnum.DC_PINGREQUEST);

            }
            catch (Exception exp) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + exp); }

            return retvalue;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lqiStatus = new List<StatusMessageElement>();
            // This is the one expected element: the ADT_1e packet, with the texts for the received
            // and not-yet-received states.
            StatusMessageElement qiStatus = new StatusMessageElement(MsgType.ADT_1e, false, 1, MsgDecodedEnum.DC_PINGREQUEST);
            qiStatus.strReceivedExpData = "Tester sent ADT/1e packet.";
            qiStatus.strNotreceivedExpData = "Tester yet to send ADT/1e packet!";
            lqiStatus.Add(qiStatus);
            return new StatusMessage(lqiStatus, 1);
        }

    }
}
