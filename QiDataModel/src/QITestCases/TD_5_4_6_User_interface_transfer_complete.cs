/*
 * Runs and grades the transfer-complete user-interface check: during power transfer the tester
 * sends an End Power Transfer packet and the BSUT must reach removal detection within 3 seconds.
 * ExecuteTestcase drives the shared tester connection through start, placement, confirmation and a
 * wait for both a data packet and the End Power Transfer packet, then stores the capture tagged
 * Test_28. ValidateTest turns a skip into a warning, an empty capture into a warning on the whole
 * test result, and otherwise calls ValidateSubtest1. That method finds the power transfer phase,
 * reads the End Power Transfer packet from it, locates the following removal detection phase and
 * times the gap to its complete packet.
 */
using System;
using AppFrameWork;
using System.Collections.Generic;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// TD_5_4_6_User_interface_transfer_complete class implementation
    /// </summary>
    public class TD_5_4_6_User_interface_transfer_complete : iTestCase
    {
        /// <summary>
        /// Tester connection used by every step; filled in the constructor and replaceable through
        /// ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captured message sets, one per ExecuteTestcase run; ValidateSubtest1 reads only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// gets or sets testCase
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
        /// <summary>
        /// gets or sets ObjComm
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return m_ObjComm;
            }
            set
            {
                m_ObjComm = value;
            }
        }
        /// <summary>
        /// gets or sets qIvalidationhelpers
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// constructor
        /// </summary>
        public TD_5_4_6_User_interface_transfer_complete()
        {
            // The connection and list are ready after construction; testCase must still be
            // assigned before the test methods are called.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Execute the current test based on the current setting.
        /// </summary>
        /// <returns>
        /// true for success and false otherwise
        /// </returns>
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            // Perform the test, either using device or simulation file.
            if (testCase.TestResultObject.TestList.Count > 0)
            {
                // Only the first entry's selection flag gates the run; an empty or unselected list
                // stores no capture.
                if (testCase.TestResultObject.TestList[0].m_IsSelected)
                {
                    ObjComm.Start_Service(testCase.TestId);
                    // The order matters: service start, test case start, placement, confirmation,
                    // wait, capture, then service stop after the messages are read.
                    ObjComm.StartTestCase(36, (int)CoilType.PTXDefaultCoil, (CoilType)CoilType.PTXDefaultCoil, false, true);
                    ObjComm.Pol_UserInteractions(TestAction.PlaceCorrectly, CoilType.PTXDefaultCoil);
                    ObjComm.Pol_UserInteractions(TestAction.Confirm, CoilType.PTXDefaultCoil);
                    // Waits for both expected messages from AddStatusMsgs, passing the
                    // three-minute delay.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, 0, AddStatusMsgs());
                    // A set skip flag marks the first subtest SKIPPED; ValidateTest later turns it
                    // into WARNING.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", 1);
                    }
                    // The capture is stored even for a skipped run, which is why ValidateTest
                    // checks for SKIPPED before grading.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_28));

                    ObjComm.Stop_Service(testCase.TestId);


                }
            }
            return retVal;
        }
        /// <summary>
        /// Validate the current test.
        /// </summary>
        /// <returns>
        /// return true for success false otherwise
        /// </returns>
        public bool ValidateTest()
        {
            bool retVal = false;
            QITestResult eachSubtest;

            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The lookup sits inside the capture check; if no entry carries Test_28, Find
                    // returns null and the next line throws, which the catch logs.
                    eachSubtest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_28);


                    if (eachSubtest.TestResult == TestResult.SKIPPED)
                    {
                        eachSubtest.TestResult = TestResult.WARNING;
                    }
                    else
                    {
                        ValidateSubtest1(eachSubtest);
                    }
                }
                else
                {
                    // Unlike the skip path, an empty capture marks the whole TestResultObject
                    // rather than the Test_28 subtest.
                    testCase.TestResultObject.UpdateTestResult(TestResult.WARNING);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            catch (Exception ex)
            {
                Host objhost = FWAppObj.FWHost;
                objhost.WriteToDebugLogger(DebugModeType.ERROR, "5.4.6 : ValidateTest()" + ex);
            }

            return retVal;
        }

        /// <summary>
        /// validate the test details
        /// </summary>
        /// <param name="testobj">
        /// current test object
        /// </param>
        /// <returns>
        /// returns true for success false otherwise
        /// </returns>
        public bool ValidateSubtest1(QITestResult testobj)
        {
            bool retVal = false;

            try
            {



                // Three subtests are built with order numbers 3, 1 and 2; they are added as (1.a),
                // (1.b), then (2), which matches those numbers.
                QITestResult Test5_4_6_3_2 = new QITestResult("5.4.6(2): Verify Tcomplete after sending End Power Transfer Packet", 3);


                QITestResult Test5_4_6_3_1 = new QITestResult("5.4.6(1.a): Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V)", 1);

                QITestResult Test5_4_6_3_1b = new QITestResult("5.4.6(1.b): Transmitting End Power Transfer Packet with End Power Transfer Code ", 2);

                QIMsg objPacketEnd = null;

                QIMsg objPacketcomplete = null;

                // Looks for a power transfer phase in the first capture from index 0 with the
                // five-second wait setting.
                QIPhaseControl qiPTC = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, (int)QI_TestECOSetting.Wait_5Seconds);

                if (qiPTC != null)
                {

                    // The End Power Transfer packet is taken from inside the power transfer phase;
                    // its stop time is the start of the Tcomplete interval.
                    objPacketEnd = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qiPTC, MsgType.EndPowerTransfer);

                    // qiPTC now holds the removal detection phase, searched from the power
                    // transfer phase's index with the no-wait setting; null means the BSUT never
                    // reached it.
                    qiPTC = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.RemovalDetection, qiPTC.index, (int)QI_TestECOSetting.Wait_NoWaitPending);

                    
                    
                    // Grades subtest (1.b) from the End Power Transfer packet, passing 1 as the
                    // last argument.
                    m_ObjComm.objhelper.VerifyEndPowerTransferPacket(Test5_4_6_3_1b, objPacketEnd, 1);

                    // Regulation at 4.2 V is graded from the whole first capture, not only the
                    // phase found above.
                    if (m_ObjComm.objhelper.ValidateBSUT_PTC(Test5_4_6_3_1, qIvalidationhelpers[0].QIPhaseControl, 4.2, 2))
                        Test5_4_6_3_1.UpdateTestResult(TestResult.PASS);
                    else
                        Test5_4_6_3_1.UpdateTestResult(TestResult.FAIL);

                    testobj.AddTest(Test5_4_6_3_1);
                    testobj.AddTest(Test5_4_6_3_1b);

                    // Tcomplete is measured only when a removal detection phase follows; otherwise
                    // subtest (2) fails.
                    if (qiPTC != null)
                    {
                        objPacketcomplete = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qiPTC, MsgType.RxCompletePacket);
                        // Tcomplete is the complete packet's start minus the End Power Transfer
                        // packet's stop, in seconds; for example an end packet stopping at 10.2
                        // and a complete packet starting at 12.5 give 2.3. If either packet lookup
                        // yields null, this line throws and the catch leaves subtest (2) unadded.
                        double Tcmp = objPacketcomplete.dStartTime - objPacketEnd.dStopTime;
                        // The limit is inclusive: exactly 3.0 seconds passes, 3.01 fails.
                        if (Tcmp <= 3.0)
                            Test5_4_6_3_2.UpdateTestResult(TestResult.PASS);
                        else
                            Test5_4_6_3_2.UpdateTestResult(TestResult.FAIL);
                        // The description records the measured value formatted in seconds beside
                        // the limit, for both PASS and FAIL.
                        Test5_4_6_3_2.UpdateTestDesc("BSUT measured Tcomplete : " + ModuleHelper.FormatTime(Tcmp, Units.time_SEC) + " , Limit [tcomplete<3S]");
                    }
                    else
                    {
                        Test5_4_6_3_2.UpdateTestResult(TestResult.FAIL);
                        Test5_4_6_3_2.UpdateTestDesc("DUT could not terminate Power after END power transfer Packet");
                    }
                    testobj.AddTest(Test5_4_6_3_2);
                }

                else
                {
                    // Without a power transfer phase only subtest (1.a) is recorded, as WARNING
                    // rather than FAIL.
                    Test5_4_6_3_1.UpdateTestResult(TestResult.WARNING);
                    Test5_4_6_3_1.UpdateTestDesc("Tester could not enter into power transfer phase , verify the setup and re-run.");
                    testobj.AddTest(Test5_4_6_3_1);

                }


            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed; subtests added before the failure remain on
                // testobj.
                Host objhost = FWAppObj.FWHost;
                objhost.WriteToDebugLogger(DebugModeType.ERROR, "5.4.6 : ValidateTest()" + ex);
            }

            return retVal;

        }
        /// <summary>
        /// Gets the Status message
        /// </summary>
        /// <returns> Returns status message </returns>
		public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> QIstatusmsg = new List<StatusMessageElement>();

            // First prompt, position 1: an RxDataPacket showing that communication with the BSUT
            // is established.
            StatusMessageElement QIstatus = new StatusMessageElement(MsgType.RxDataPacket, false, 1);
            QIstatus.strReceivedExpData = "Tester established Communication with BSUT.";
            QIstatus.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            QIstatusmsg.Add(QIstatus);

            // Second prompt, position 2: the End Power Transfer packet the tester must send before
            // the wait can finish.
            StatusMessageElement QIstatus1 = new StatusMessageElement(MsgType.EndPowerTransfer, false, 2);
            QIstatus1.strReceivedExpData = "Tester sent End Power Transfer Packet.";
            QIstatus1.strNotreceivedExpData = "Tester not yet sent End Power Transfer Packet, please adjust the coil!";
            QIstatusmsg.Add(QIstatus1);

            // The count 2 matches the two elements added.
            return new StatusMessage(QIstatusmsg, 2);
        }

    }


}
