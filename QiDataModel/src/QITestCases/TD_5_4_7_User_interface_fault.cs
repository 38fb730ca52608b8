/*
 * Runs and grades the fault user-interface check: during power transfer the tester sends an End
 * Power Transfer packet and the BSUT must reach removal detection within 3 seconds, measured as
 * Tfault. ExecuteTestcase runs the shared tester connection through start, placement, confirmation
 * and a wait for a data packet and the End Power Transfer packet, then stores the capture tagged
 * Test_29. ValidateTest turns a skip into a warning, an empty capture into a warning on the whole
 * result, and otherwise calls ValidateSubtest1. That method finds the power transfer phase, grades
 * the End Power Transfer packet and regulation, then times the gap to the complete packet of the
 * following removal detection phase.
 */
using System;
using AppFrameWork;
using System.Collections.Generic;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// TD_5_4_7_User_interface_fault class implementation
    /// </summary>
    public class TD_5_4_7_User_interface_fault : iTestCase
    {
        /// <summary>
        /// Tester connection used by every step; set in the constructor and replaceable through
        /// ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captured message sets, one appended per run; ValidateSubtest1 reads only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// constructor
        /// </summary>
        public TD_5_4_7_User_interface_fault()
        {
            // After construction the connection and the list exist; testCase is left null until
            // the caller assigns it.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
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
                // Only the first list entry's selection flag gates the run; an empty list or
                // unselected first entry stores no capture.
                if (testCase.TestResultObject.TestList[0].m_IsSelected)
                {
                    ObjComm.Start_Service(testCase.TestId);
                    // Start_Service must precede StartTestCase and the operator prompts;
                    // Stop_Service runs last, after the capture is read.
                    ObjComm.StartTestCase(37, (int)CoilType.PTXDefaultCoil, (CoilType)CoilType.PTXDefaultCoil, false, true);
                    ObjComm.Pol_UserInteractions(TestAction.PlaceCorrectly, CoilType.PTXDefaultCoil);
                    ObjComm.Pol_UserInteractions(TestAction.Confirm, CoilType.PTXDefaultCoil);
                    // Waits for the two messages listed by AddStatusMsgs, passing the three-minute
                    // delay.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, 0, AddStatusMsgs());
                    // When the static skip flag is set, the first subtest becomes SKIPPED here and
                    // is turned into WARNING during validation.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", 1);
                    }
                    // The capture is stored whether or not the run was skipped.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_29));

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

                    // If no entry carries Test_29, Find returns null and the following dereference
                    // throws; the catch logs it and nothing is graded.
                    eachSubtest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_29);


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
                    // An empty capture marks the whole TestResultObject, not the Test_29 subtest.
                    testCase.TestResultObject.UpdateTestResult(TestResult.WARNING);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            catch (Exception ex)
            {
                Host objhost = FWAppObj.FWHost;
                objhost.WriteToDebugLogger(DebugModeType.ERROR, "5.4.7: ValidateTest()" + ex);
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


                // Subtests (1.a), (1.b) and (2) get order numbers 1, 2 and 3 and are added in that
                // order.
                QITestResult Test5_4_7_3_1 = new QITestResult("5.4.7.4(1.a): Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V)", 1);

                QITestResult Test5_4_7_3_1b = new QITestResult("5.4.7.4(1.b): Transmitting End Power Transfer Packet with End Power Transfer Code 0x02", 2);


                QITestResult Test5_4_7_3_2 = new QITestResult("5.4.7.4(2): Verify Tfault after sending End Power Transfer Packet", 3);

                QIMsg objPacketEnd = null;
                QIMsg objPacketfault = null;

                // Looks for a power transfer phase in the first capture from index 0 with the
                // five-second wait setting.
                QIPhaseControl qiPTC = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, (int)QI_TestECOSetting.Wait_5Seconds);

                if (qiPTC != null)
                {
                    // This packet's stop time is the start point of the Tfault interval.
                    objPacketEnd = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qiPTC, MsgType.EndPowerTransfer);

                    // The End Power Transfer packet is fetched a second time for grading subtest
                    // (1.b), passing 2 as the last argument.
                    m_ObjComm.objhelper.VerifyEndPowerTransferPacket(Test5_4_7_3_1b, ObjComm.objhelper.GetExpectedPacketfromPhase(qiPTC, MsgType.EndPowerTransfer), 2);

                    // qiPTC is replaced by the removal detection phase found after the power
                    // transfer phase's index, with no waiting; null when it is absent.
                    qiPTC = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.RemovalDetection, qiPTC.index, (int)QI_TestECOSetting.Wait_NoWaitPending);

                    // Regulation at 4.2 V is graded from the whole first capture.
                    if (m_ObjComm.objhelper.ValidateBSUT_PTC(Test5_4_7_3_1, qIvalidationhelpers[0].QIPhaseControl, 4.2, 2))
                        Test5_4_7_3_1.UpdateTestResult(TestResult.PASS);
                    else
                        Test5_4_7_3_1.UpdateTestResult(TestResult.FAIL);

                    // (1.a) and (1.b) are recorded before Tfault is computed, so they survive an
                    // exception in the timing step.
                    testobj.AddTest(Test5_4_7_3_1);
                    testobj.AddTest(Test5_4_7_3_1b);

                    // Tfault is measured only if the removal detection phase exists; otherwise
                    // subtest (2) fails.
                    if (qiPTC != null)
                    {
                        // The complete packet is read from the removal detection phase, not from
                        // the power transfer phase.
                        objPacketfault = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qiPTC, MsgType.RxCompletePacket);
                        // Tfault is the complete packet's start minus the End Power Transfer
                        // packet's stop; for example 20.0 minus 18.4 gives 1.6 seconds, a PASS. A
                        // null packet from either lookup makes this line throw, and subtest (2) is
                        // then never added.
                        double Tfault = objPacketfault.dStartTime - objPacketEnd.dStopTime;
                        // Inclusive limit: exactly 3.0 seconds passes.
                        if (Tfault <= 3.0)
                            Test5_4_7_3_2.UpdateTestResult(TestResult.PASS);
                        else
                            Test5_4_7_3_2.UpdateTestResult(TestResult.FAIL);
                        // The description shows the measured Tfault and both timestamps it was
                        // derived from, all formatted in seconds.
                        Test5_4_7_3_2.UpdateTestDesc(" BSUT measured Tfault  : " + ModuleHelper.FormatTime(Tfault, Units.time_SEC)
                            + " TObjectremoved(start) :  " + ModuleHelper.FormatTime(objPacketfault.dStartTime, Units.time_SEC) + " Tendpowertransfer(stop) : "
                            + ModuleHelper.FormatTime(objPacketEnd.dStopTime, Units.time_SEC));
                    }
                    else
                    {
                        Test5_4_7_3_2.UpdateTestResult(TestResult.FAIL);
                        Test5_4_7_3_2.UpdateTestDesc("DUT could not terminate Power after END power transfer Packet");
                    }
                    testobj.AddTest(Test5_4_7_3_2);
                }

                else
                {
                    // Without a power transfer phase only (1.a) is recorded, as WARNING.
                    Test5_4_7_3_1.UpdateTestResult(TestResult.WARNING);
                    Test5_4_7_3_1.UpdateTestDesc("Tester could not enter into power transfer phase , verify the setup and re-run.");
                    testobj.AddTest(Test5_4_7_3_1);

                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so ValidateTest completes normally.
                Host objhost = FWAppObj.FWHost;
                objhost.WriteToDebugLogger(DebugModeType.ERROR, "5.4.7: ValidateTest()" + ex);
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

            // First prompt, position 1: communication with the BSUT through an RxDataPacket.
            StatusMessageElement QIstatus = new StatusMessageElement(MsgType.RxDataPacket, false, 1);
            QIstatus.strReceivedExpData = "Tester established Communication with BSUT.";
            QIstatus.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            QIstatusmsg.Add(QIstatus);

            // Second prompt, position 2: the End Power Transfer packet sent by the tester.
            StatusMessageElement QIstatus1 = new StatusMessageElement(MsgType.EndPowerTransfer, false, 2);
            QIstatus1.strReceivedExpData = "Tester sent End Power Transfer Packet.";
            QIstatus1.strNotreceivedExpData = "Tester not yet sent End Power Transfer Packet, please adjust the coil!";
            QIstatusmsg.Add(QIstatus1);

            // The count 2 matches the two elements in the list.
            return new StatusMessage(QIstatusmsg, 2);
        }
    }
}
