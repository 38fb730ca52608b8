/*
 * Runs one Identification-packet check against the tester on a large fixed-powered coil.
 * ExecuteTestcase builds an Identification payload from a random two-byte code and four random
 * bytes, then drives the tester through start, a short wait and stop. It captures the updated
 * messages into a QIvalidationhelper. ValidateTest must run afterwards: it takes the first
 * captured helper and lets Validate812 write the verdict onto the test's result object. The tester
 * service is started and stopped on every ExecuteTestcase call, whether or not the case is
 * selected.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using TelroTra;
using QiDataModel.QITestCases;
using QiDataModel;
using System.Xml.Serialization;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_035 : iTestCase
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
        /// Holds the random code drawn in the latest selected run and is overwritten on each one.
        /// </summary>
        private uint mancode = 0;

        /// <summary>
        /// Gets the tester communication object from the static factory and starts with an empty
        /// helper list, so ValidateTest sees Count 0 until ExecuteTestcase has captured messages.
        /// </summary>
        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_035()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool returnvar = false;

            // Start_Service and the Stop_Service call at the end sit outside the selection check,
            // so they stay paired on every call.
            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                // Payload order is message type, 0x13, code high byte, code low byte, then four
                // random bytes: eight bytes in all.
                List<byte> XIDpayload = new List<byte>()
                { Convert.ToByte(MsgType.Identification), 0x13 };
                mancode = ModuleHelper.GetRandomPRMC();
                // Splits the code high byte first: for mancode 0x1234 this adds 0x12, then the
                // next line adds 0x34; any bits above 16 are dropped by the masks.
                XIDpayload.Add((byte)((mancode >> 8) & 0xFF));
                XIDpayload.Add((byte)((mancode) & 0xFF));
                XIDpayload.AddRange(ObjComm.objhelper.getrandomData(4));

                ObjComm.StartTestCase_V_1_3(2, CoilType.LargeFixedPowered, SectionID.Section_Init_Comm, false, true, XIDpayload);
                ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.LargeFixedPowered);
                ObjComm.WaitFor(500, null);
                ObjComm.Pol_UserInteractions(TestAction.Stop, CoilType.LargeFixedPowered);
                // Waits for messages, passing AddStatusMsgs() as the description of the expected
                // Identification packet.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Each run appends one helper, but ValidateTest reads only index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), TeldeVio.ComplianceSubtestEnum.NONE, CoilType.LargeFixedPowered));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString());

            return returnvar;
        }

        public bool ValidateTest()
        {
            bool returnvar = false;

            // In manual mode nothing is validated or updated, and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    returnvar = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    // Reapplies through UpdateTestResult the result that Validate812 left on
                    // TestResultObject.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means ExecuteTestcase captured nothing, for example because
                    // the case was not selected, so the result becomes INVALID_TEST with a rerun
                    // hint.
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
                QITestResult qITestXID = new QITestResult("TD_8_1_2 : Verify Identification packet");
                QITestResult qITestTermination = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);
                double PingFreq = 0;

                // Validate812 checks the captured messages for an Identification packet, taking
                // 0x03 and MsgDecodedEnum.Pass as extra inputs, and records the outcome on
                // testCase.TestResultObject.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.Identification, 0x03, MsgDecodedEnum.Pass);
            }
            catch (Exception e)
            {
                // Exceptions are logged at INFO with the test id and not rethrown.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + " --> " + "ValidateTest()" + e);
            }

            return returnvar;
        }

        /// <summary>
        /// Builds a one-element status list whose texts are shown once the Identification packet is
        /// received or while it is still missing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> SectionMessages = new List<StatusMessageElement>();

            StatusMessageElement SME = new StatusMessageElement(MsgType.Identification);

            SME.strReceivedExpData = "Tester sent ID packet.";
            SME.strNotreceivedExpData = "Tester yet to send ID packet!";
            SectionMessages.Add(SME);

            return new StatusMessage(SectionMessages, 1);
        }
    }
}
