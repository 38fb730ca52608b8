/*
 * Runs one check for a Proprietary/8 packet on a large fixed-powered coil. ExecuteTestcase decodes
 * the PROP_8 test-case entry into a payload, appends bytes from UpdatePayload for the Prop8 type,
 * and drives the tester through start, a short wait and stop. The captured messages are stored in
 * a QIvalidationhelper. ValidateTest, called later, passes the first stored helper to Validate812
 * for Prop8, and that call sets the verdict on the test's result object. The service is started
 * and stopped on every ExecuteTestcase call.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_040 : iTestCase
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

        /// <summary>
        /// Filled by ExecuteTestcase; an empty list makes ValidateTest report INVALID_TEST.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_040()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool returnvar = false;

            // Runs outside the selection check, like the closing Stop_Service call.
            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> XIDpayload = new List<byte>();
                // The empty list is discarded in favour of the list EnumDecodeV_1_3 returns for
                // PROP_8.
                XIDpayload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.PROP_8);
                // Appends the UpdatePayload bytes for the Prop8 type after the decoded bytes.
                XIDpayload.AddRange(ObjComm.objhelper.UpdatePayload(Convert.ToByte(MsgType.Prop8)));

                ObjComm.StartTestCase_V_1_3(2, CoilType.LargeFixedPowered, SectionID.Section_Init_Comm, false, true, XIDpayload);
                ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.LargeFixedPowered);
                ObjComm.WaitFor(500, null);
                ObjComm.Pol_UserInteractions(TestAction.Stop, CoilType.LargeFixedPowered);
                // Waits for messages, with AddStatusMsgs() describing the expected Proprietary/8
                // packet.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // One helper is added per run, and validation reads just the first.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), TeldeVio.ComplianceSubtestEnum.NONE, CoilType.LargeFixedPowered));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString());

            return returnvar;
        }

        public bool ValidateTest()
        {
            bool returnvar = false;

            // Manual mode skips validation and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    returnvar = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    // Reapplies the result that Validate812 left on the result object.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Without captured messages, as when the case was not selected, the test is
                    // set to INVALID_TEST with a rerun hint.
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
                QITestResult qITestXID = new QITestResult("TD_8_1_2 : Verify Proprietary/8 packet");
                QITestResult qITestTermination = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);
                double PingFreq = 0;

                // Validate812 checks the captured messages for the Prop8 type and records the
                // outcome on the test's result object.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.Prop8);
            }
            catch (Exception e)
            {
                // Validation exceptions are logged at INFO with the test id and swallowed.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + " --> " + "ValidateTest()" + e);
            }

            return returnvar;
        }

        public StatusMessage AddStatusMsgs()
        {
            // A single status element for the Proprietary/8 packet supplies the received and
            // yet-to-send texts.
            List<StatusMessageElement> SectionMessages = new List<StatusMessageElement>();

            StatusMessageElement SME = new StatusMessageElement(MsgType.Prop8);

            SME.strReceivedExpData = "Tester sent Proprietary/8 packet.";
            SME.strNotreceivedExpData = "Tester yet to send Proprietary/8 packet!";
            SectionMessages.Add(SME);

            return new StatusMessage(SectionMessages, 1);
        }
    }
}
