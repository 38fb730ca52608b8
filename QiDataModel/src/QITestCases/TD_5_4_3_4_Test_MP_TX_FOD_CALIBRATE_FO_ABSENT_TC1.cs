/*
 * Runs a calibration-phase test on the MP TX coil of a half-bridge BSUT with the QIHelper FOD
 * no-load-ramp flag set, then grades how soon the BSUT answers the second received-power packet.
 * ExecuteTestcase configures the tester (coil, reference Q factor, received-power offset), waits
 * for the status messages from AddStatusMsgs and stores the capture as one QIvalidationhelper.
 * ValidateTest passes that helper to Run_5_4_3_4. That method finds the configuration phase, pairs
 * each prime received-power packet with a response that follows it directly, and times the answer
 * to the mode 2 packet from the end of the paired packet before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using System.Windows.Forms;
using AppFrameWork;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_4_Test_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1 : iTestCase
    {


        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        public TD_5_4_3_4_Test_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1()
        {
            // ValidateTest reads Count on this list, so it has to be created here.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

        }
        public bool ExecuteTestcase()
        {
            bool bRet = false;
            // Non half-bridge profiles are marked TestComplete with a not-applicable note and add
            // no helper, so ValidateTest keeps that result.
            if(QIHelper._dutProfile == DutProfile.HalfBridgeMode)
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // In this case the service is started only when the test case is selected, and
                    // it is stopped inside the same block.
                    ObjComm.Start_Service(testCase.TestId, null, false, 95);
                    // Static flag on QIHelper, set before the test starts. This method does not
                    // clear it afterwards.
                    QIHelper.isFODWithNoLoadRamp = true;
                    ObjComm.objTester.ClearPrevTestCase();
                    ObjComm.objTester.CoilSelection(CoilType.QiMPTX, true);
                    ObjComm.objTester.ConfigureRefQ_Factor(false, 10);
                    ObjComm.StartTestCase(32, 1, CoilType.QiMPTX, true);
                    // This test uses the Q_Assigned value as 10 at calibration phase with FOD
                    ObjComm.Pol_UserInteractions(TestAction.PLACE_COIL, CoilType.CFICP1011, true, true);
                    ObjComm.Pol_UserInteractions(TestAction.ADJUST_COIL, CoilType.QiMPTX, true, true);
                    // The received-power offset is set after the coil has been adjusted and before
                    // waiting for messages.
                    ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335);
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // Only one helper is stored, and ValidateTest reads index 0 alone.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.QiNBTX_1));
                    ObjComm.Stop_Service(testCase.TestId, null, false);
                }
                
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.TestComplete);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.", -1);
            }
            return bRet;
        }

        /// <summary>
        /// Aborted runs are set to INCOMPLETE and skip grading. An empty capture fails unless it is
        /// already TestComplete. Exceptions are logged with the test id and swallowed, so the
        /// method returns normally.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRet = false;

            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qtest = testCase.TestResultObject;
                    if (qtest.TestResult == TestResult.ABORT)
                       qtest.TestResult = TestResult.INCOMPLETE;
                   else
                       Run_5_4_3_4(qtest, qIvalidationhelpers[0]);
                }
                else
                {
                    if (testCase.TestResultObject.TestResult != TestResult.TestComplete)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Stack, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return bRet;

        }

        public bool Run_5_4_3_4(QITestResult qITest, QIvalidationhelper qIvalidationhelpers)
        {
            bool bRet = false;
            QITestResult qSubtest0 = new QITestResult("TD_5_4_3_4 : Verify Calibration phase", 1);
            QITestResult qSubtest1 = new QITestResult("TD_5_4_3_4 : Verify timing between RP/1 packet and response of next RP/2 packet", 2);
            QIPhaseControl qcphase = new QIPhaseControl();
            // The configuration phase is the one before the power transfer phase that has the EPP
            // limits packet. If that power transfer phase is not found, the first matching
            // configuration phase is searched directly. A null from either lookup fails subtest 1.
            QIPhaseControl nqcphase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.PROPRIETARY_EPP_VOLTAGE_AND_POWER_LIMIT_VALUES);
            if (nqcphase != null)
                qcphase = m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelpers.QIPhaseControl, Phase_Type.CONFIGURATION_PHASE, nqcphase.index);
            else
                qcphase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers.QIPhaseControl, Phase_Type.CONFIGURATION_PHASE, 0, 0, MsgType.PROPRIETARY_EPP_VOLTAGE_AND_POWER_LIMIT_VALUES);
            if (qcphase != null)
            {
                qSubtest0.UpdateTestResult(TestResult.TestComplete);
                qITest.AddTest(qSubtest0);
                List<QIMsg> expRPppktList = new List<QIMsg>();
                List<QIMsg> actRPppktList = new List<QIMsg>();
                // A prime received-power packet is paired only when the very next message in the
                // phase is a received-power response. The Count-1 bound keeps i+1 in range, and an
                // empty phase skips the loop.
                for (int i = 0; i < qcphase.qIMsgs.Count-1; i++)
                {
                    if (qcphase.qIMsgs[i].msgType == MsgType.PROPRIETARY_EPP_PRIME_RECEIVED_POWER && qcphase.qIMsgs[i + 1].msgType == MsgType.PROPRIETARY_EPP_RECEIVED_POWER_RESPONSE)
                    {
                        expRPppktList.Add(qcphase.qIMsgs[i]);
                        actRPppktList.Add(qcphase.qIMsgs[i + 1]);
                    }
                }
                QIMsg prevActRPPkt = null;
                QIMsg currActPPktRP2 = null;
                double rp_w = 0;
                // Keeps the last paired prime packet whose Imode decodes to 2 and that has an
                // earlier paired packet. With modes 1, 2, 1, 2 the pair is index 2 and index 3,
                // while a lone mode 2 packet at index 0 leaves both null.
                for (int i = 0; i < expRPppktList.Count; i++)
                {
                    QIMsgElement mElement = m_ObjComm.objhelper.GetQIdecodedElement(expRPppktList[i].iMsgElements, MsgDecodedEnum.Imode); //  check the value is 2
                    if (mElement != null && mElement.DecodedVal == 2)
                    {
                        if ((i - 1) >= 0)
                        {
                            prevActRPPkt = expRPppktList[i - 1];
                            currActPPktRP2 = expRPppktList[i];
                        }
                    }
                }
                if (currActPPktRP2 != null && prevActRPPkt != null)
                {
                    // The measured time runs from the end of the earlier prime packet to the start
                    // of the response to the mode 2 packet. For example, a stop at 3.20 s and a
                    // response at 4.05 s give 0.85 s, which is under the 10 s limit.
                    QIMsg qi = m_ObjComm.objhelper.GetQImessageResponse(qcphase.qIMsgs, currActPPktRP2, MsgDecodedEnum.ReceivedPowerOffset);
                    if (qi != null)
                    {
                        rp_w = qi.dStartTime - prevActRPPkt.dStopTime;
                        // At 10 s or more the timing subtest is a WARNING rather than a FAIL. Both
                        // outcomes map the timing and record a T_limit measurement.
                        if (rp_w < 10)
                        {
                            qSubtest1.UpdateTestDesc("Response time from RPP with mode 1 to responnse of RPP with mode 2 is " + ModuleHelper.FormatTime(rp_w, Units.SEC) + "Secs", -1);
                            qSubtest1.UpdateTestResult(TestResult.TestComplete);
                            qITest.AddTest(qSubtest1);
                        }
                        else
                        {
                            qSubtest1.UpdateTestDesc("Response time from RPP with mode 1 to responnse of RPP with mode 2 is " + ModuleHelper.FormatTime(rp_w, Units.SEC) + "Secs", -1);
                            qSubtest1.UpdateTestResult(TestResult.WARNING);
                            qITest.AddTest(qSubtest1);
                        }
                        ModuleHelper.Map_TestResult_Index_Timing(qSubtest1, qi.GlobalPktIndex, qi.dStartTime, prevActRPPkt.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("T_limit", qi.dStartTime.ToString(), rp_w.ToString(), Measurement_Unit.SEC));
                    }
                    else
                    {
                        qSubtest1.UpdateTestDesc("No response observed for RP packet with mode 2", -1);
                        qSubtest1.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(qSubtest1);
                    }
                }
                else
                {
                    // Having no usable mode 2 pair fails the timing subtest without adding a
                    // description.
                    qSubtest1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qSubtest1);
                }
            }
            else
            {
                qSubtest0.UpdateTestDesc("BSUT couldnot enter into calibration phase,Verify the setup and re-run again.", -1);
                qSubtest0.UpdateTestResult(TestResult.FAIL);
                qITest.AddTest(qSubtest0);
            }
            return bRet;
        }
        /// <summary>
        /// Expects a control-error packet for communication and then a prime received-power packet.
        /// The count of 2 given to StatusMessage matches the list.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lst = new List<StatusMessageElement>();
            StatusMessageElement element = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.ReceivedPowerOffset, null);
            element.strReceivedExpData = "Tester established Communication with BSUT.";
            element.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lst.Add(element);
            StatusMessageElement element1 = new StatusMessageElement(MsgType.PROPRIETARY_EPP_PRIME_RECEIVED_POWER, false, 2, MsgDecodedEnum.ReceivedPowerOffset, null);
            element1.strReceivedExpData = "Tester sent RP packet.";
            element1.strNotreceivedExpData = "Tester yet to send RP packet, please adjust the coil";
            lst.Add(element1);
            
            return new StatusMessage(lst, 2);
        }
     
    }
}
