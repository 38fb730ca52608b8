/*
 * Runs one check for a Proprietary/7 packet on a large fixed-powered coil. ExecuteTestcase builds
 * the packet type byte plus seven random bytes, drives the tester through start, a brief wait and
 * stop, and captures the messages into a QIvalidationhelper. ValidateTest then passes the first
 * captured helper to Validate812 for the Proprietary/7 type, and that call sets the verdict on the
 * test's result object. The service is started and stopped on each ExecuteTestcase call regardless
 * of selection.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_038 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        private TestCaseDetails testObj = null;

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Stores the seven random bytes of the latest selected run.
        /// </summary>
        private List<byte> payload = new List<byte>();
        /// <summary>
        /// An empty helper list at construction means ValidateTest reports INVALID_TEST until a run
        /// captures messages.
        /// </summary>
        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_038()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool returnvar = false;

            // Sits outside the selection check and pairs with Stop_Service at the end of the
            // method.
            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                // Seven random bytes follow the type byte, giving an eight-byte payload.
                payload = ObjComm.objhelper.getrandomData(7);
                List<byte> XIDpayload = new List<byte>();
                XIDpayload.Add(Convert.ToByte(MsgType.PropietaryTransport7));
                XIDpayload.AddRange(payload);

                ObjComm.StartTestCase_V_1_3(2, CoilType.LargeFixedPowered, SectionID.Section_Init_Comm, false, true, XIDpayload);
                ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.LargeFixedPowered);
                ObjComm.WaitFor(500, null);
                ObjComm.Pol_UserInteractions(TestAction.Stop, CoilType.LargeFixedPowered);
                // Waits for messages, supplying the Proprietary/7 status list from
                // AddStatusMsgs().
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Adds one helper per run; only the first is validated.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), TeldeVio.ComplianceSubtestEnum.NONE, CoilType.LargeFixedPowered));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString());

            return returnvar;
        }

        public bool ValidateTest()
        {
            bool returnvar = false;

            // Manual mode bypasses validation and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    returnvar = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    // Reapplies the TestResult that Validate812 left on the result object.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No helper, as when the case was not selected, leads to INVALID_TEST and a
                    // rerun hint.
                    testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.INVALID_TEST);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);
                }
            }
            return returnvar;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool returnvar = false;

            try
            {
                QITestResult qITestXID = new QITestResult("TD_8_1_2 : Verify Proprietary/7 packet");
                QITestResult qITestTermination = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);
                double PingFreq = 0;

                // Validate812 checks the captured messages for the Proprietary/7 type and writes
                // the result to the test's result object.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.PropietaryTransport7);
            }
            catch (Exception e)
            {
                // Exceptions are logged at INFO with the test id and swallowed.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + " --> " + "ValidateTest()" + e);
            }

            return returnvar;
        }

        public StatusMessage AddStatusMsgs()
        {
            // A single status element for the Proprietary/7 packet carries the received and
            // not-received texts.
            List<StatusMessageElement> SectionMessages = new List<StatusMessageElement>();

            StatusMessageElement SME = new StatusMessageElement(MsgType.PropietaryTransport7);

            SME.strReceivedExpData = "Tester sent Proprietary/7 packet.";
            SME.strNotreceivedExpData = "Tester yet to send Proprietary/7 packet!";
            SectionMessages.Add(SME);

            return new StatusMessage(SectionMessages, 1);
        }
    }
}
