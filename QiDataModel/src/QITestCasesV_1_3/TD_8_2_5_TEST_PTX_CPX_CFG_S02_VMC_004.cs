/*
 * Tests with a random version byte. ExecuteTestcase builds an eight-byte payload of 0x71, one
 * random byte kept in MajorMinor, a random PRMC and four random bytes, then loads the tester, has
 * the operator cycle the low-power coil and waits for a Configuration packet. The capture is
 * stored, and ValidateTest grades the first stored one. Grading checks the configuration packet in
 * the ping phase, compares the identification packet's version fields with the two nibbles of the
 * saved random byte, and rates the PRMC chosen earlier. Both MajorMinor and mancode are set only
 * by ExecuteTestcase, so it must run before validation.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_5_TEST_PTX_CPX_CFG_S02_VMC_004 : iTestCase
    {
        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest, which use it without a null
        /// check.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// One helper is added per selected run, and only the first is graded.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        /// <summary>
        /// Set in ExecuteTestcase and read in validation; it stays 0 if the case was not selected.
        /// </summary>
        uint mancode = 0;
        /// <summary>
        /// Holds the one random byte sent second in the payload; it is empty until a selected run
        /// fills it.
        /// </summary>
        List<byte> MajorMinor = new List<byte>();
        public TD_8_2_5_TEST_PTX_CPX_CFG_S02_VMC_004()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Returns false on every path; results are written later by ValidateTest.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret = false;
            this.ObjComm.Start_Service(this.testCase.TestId.ToString());
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                List<byte> data = new List<byte> { 0x71 };
                // The list is kept so validation can derive the expected version values from the
                // same byte that was sent.
                MajorMinor = this.ObjComm.objhelper.getrandomData(1);
                data.AddRange(MajorMinor);
                mancode = ModuleHelper.GetRandomPRMC();
                // High byte first, for example 0xBEEF adds 0xBE and then 0xEF.
                data.Add(Convert.ToByte((mancode >> 8) & 0x00FF));
                data.Add(Convert.ToByte((mancode & 0x00FF)));
                List<byte> randdata = this.ObjComm.objhelper.getrandomData(4);
                // Only the first of the four random bytes has its top bit cleared, so 0x9C becomes
                // 0x1C.
                randdata[0] = (byte)(randdata[0] & 0x7f);
                data.AddRange(randdata);
                this.ObjComm.StartTestCase_V_1_3(5, CoilType.COIL_LOW_POWER, SectionID.PTx_identification, false, true, data);
                // The coil is removed and then placed again after a pause, before the message wait
                // starts.
                this.ObjComm.Pol_UserInteractions(TestAction.COIL_REMOVE, CoilType.COIL_LOW_POWER);
                this.ObjComm.WaitFor(500);
                this.ObjComm.Pol_UserInteractions(TestAction.COIL_PLACE, CoilType.COIL_LOW_POWER);
                // AddStatusMsgs supplies the packet to wait for and the operator texts.
                this.ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // This helper holds the captured messages that ValidateTest grades.
                this.qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_LOW_POWER));
            }
            // Also runs for an unselected case, which leaves the helper list empty.
            this.ObjComm.Stop_Service(this.testCase.TestId.ToString());
            return ret;
        }

        /// <summary>
        /// No effect in manual mode. An empty capture list gives NORESULT with a rerun hint.
        /// </summary>
        public bool ValidateTest()
        {
            bool ret = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    ret = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the aggregated TestResult back through UpdateTestResult once the
                    // sub-results have been added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NORESULT);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }

            }
            return ret;
        }

        /// <summary>
        /// Returns false on every path. A thrown exception is only logged with the test id, and
        /// sub-results added before it stay.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool ret = false;
            try
            {
                QITestResult testpacketresult = new QITestResult("TD_8_2_5 : Verify configuration packet", 1);
                QITestResult testPMidVresult = new QITestResult("TD_8_2_5 : Verify major and minor version", 2);
                QITestResult testprmc_result = new QITestResult("TD_8_2_5 : Verify Manufacturer code", 3);
                // Without a ping phase only a configuration FAIL is recorded.
                QIPhaseControl PhaseObj = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Ping_Phase, 0, 2, MsgType.PWROUT_CTRL);
                if (PhaseObj != null)
                {
                    QIMsg configpacket = ObjComm.objhelper.GetExpectedPacketfromPhase(PhaseObj, MsgType.Configuration, 1);
                    if (configpacket != null)
                    {
                        // Records where the Configuration packet sits in the capture: its global
                        // index and start and stop times.
                        ModuleHelper.Map_TestResult_Index_Timing(testpacketresult, configpacket.GlobalPktIndex, configpacket.dStartTime, configpacket.dStopTime);
                        testpacketresult.UpdateTestResult(TestResult.PASS);
                        testpacketresult.UpdateTestDesc("Tester sent Configuration packet at " + ModuleHelper.FormatTime(configpacket.dStartTime, Units.uSEC));
                        qITest.AddTest(testpacketresult);
                    }
                    else
                    {
                        testpacketresult.UpdateTestResult(TestResult.FAIL);
                        testpacketresult.UpdateTestDesc("Tester failed to send Configuration packet");
                        qITest.AddTest(testpacketresult);

                    }
                    // Searched independently of the Configuration packet result.
                    QIMsg idpacket = ObjComm.objhelper.GetExpectedPacketfromPhase(PhaseObj, MsgType.Identification, 1);
                    if (idpacket != null)
                    {
                        // Example: a sent byte of 0x35 gives 0x5 from the low nibble and 0x3 from
                        // the high nibble. MajorMinor must already hold that byte; on an empty
                        // list First() throws, and the catch only logs it.
                        ObjComm.objhelper.VerifyIdentificationPacket(testPMidVresult, idpacket, -1, (MajorMinor.First() & 0x0f), ((MajorMinor.First() >> 4) & 0x0f), 0x00);
                        qITest.AddTest(testPMidVresult);
                        // Only the chosen value decides: 0x00, 0x24, 0xCACA and 0xFFFF give
                        // NORESULT, and any other value gives PASS.
                        if ((mancode == 0x00 || mancode == 0x24 || mancode == 0xCACA) || mancode == 0xFFFF)
                            testprmc_result.UpdateTestResult(TestResult.NORESULT);

                        else
                            testprmc_result.UpdateTestResult(TestResult.PASS);
                        // Values up to 255 are shown with an extra 00, so 0x4C becomes 0x004C,
                        // while 0x4C4C is shown as is.
                        if (mancode > 255)
                            testprmc_result.UpdateTestDesc("Tester set PRMC field is 0x" + mancode.ToString("X").ToUpper());
                        else
                            testprmc_result.UpdateTestDesc("Tester set PRMC field is 0x00" + mancode.ToString("X").ToUpper());
                        qITest.AddTest(testprmc_result);
                    }
                    else
                    {
                        // With no ID packet the version result is NORESULT, and the PRMC result is
                        // skipped.
                        testPMidVresult.UpdateTestResult(TestResult.NORESULT);
                        testPMidVresult.UpdateTestDesc("Tester failed to send ID packet, Verify the setup and rerun");
                        qITest.AddTest(testPMidVresult);
                    }
                }
                else
                {
                    testpacketresult.UpdateTestResult(TestResult.FAIL);
                    testpacketresult.UpdateTestDesc("Tester failed to send configuration packet,verify the setup and rerun");
                    qITest.AddTest(testpacketresult);
                }
            }
            catch (Exception E)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + E);
            }
            return ret;
        }

        /// <summary>
        /// Builds the single-entry wait list for the Configuration packet, with one text for when
        /// it is received and one for while it is awaited.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstTemp = new List<StatusMessageElement>();
            StatusMessageElement temp_1 = new StatusMessageElement(MsgType.Configuration);
            temp_1.strReceivedExpData = "Tester sent Configuration data packet.";
            temp_1.strNotreceivedExpData = "Tester yet to send Configuration data packet, please adjust the coil!";
            lstTemp.Add(temp_1);
            return new StatusMessage(lstTemp, 1);
        }

    }
}
