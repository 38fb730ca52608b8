/*
 * Runs an indication-timing capture and grades it. ExecuteTestcase, when the case is selected,
 * opens a capture under the TestId, starts the tester with the Val5V coil, posts the add-coil and
 * start-evaluation actions, waits on the status steps from AddStatusMsgs, and stores the captured
 * messages as one helper entry before closing the capture. ValidateTest must run afterwards. It
 * turns a skip into Skipped and an empty helper list into Incomplete. Otherwise ValidateSubtest1
 * adds one timing sub-result built from the first helper entry.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Indication-timing test: measures the time from the Ping of the selection phase to the ID
    /// packet of the identification phase, both taken from before power transfer.
    /// </summary>
    public class TD_5_4_4_Test_26 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }


        /// <summary>
        /// The comm object comes from GetTesterCommCfgObject(false) and the helper list starts
        /// empty, so a ValidateTest call made before any ExecuteTestcase takes the Incomplete
        /// branch.
        /// </summary>
        public TD_5_4_4_Test_26()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool ret = false;

            // An unselected case captures nothing and adds no helper entry, so ValidateTest later
            // reports it as Incomplete rather than leaving it untouched.
            if (testCase.TestResultObject.m_IsSelected)
            {
                m_ObjComm.Start_Service(testCase.TestId, null, false, 95);
                // Val5V is used for the start, both user actions and the stored helper entry, so
                // every step refers to the same coil.
                m_ObjComm.StartTestCase(34, 1, CoilType.Val5V, false, true, true);
                m_ObjComm.Pol_UserInteractions(TestAction.ClickButton_AddCoil, CoilType.Val5V, true, true);
                m_ObjComm.Pol_UserInteractions(TestAction.ClickButton_StartEval, CoilType.Val5V, true, true);
                // This case gets a 3-minute wait with an update count of 0, unlike the 5-minute
                // cases.
                m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._3_MinutesDelay, 0, AddStatusMsgs());

                // A skip is recorded as NotRun. ValidateTest can turn it into Skipped only because
                // the helper entry below is still added, which keeps the list non-empty.
                if (ModuleHelper.IsSkip_testCase == true)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_RUN);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                }

                qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Val5V));
                // The capture is closed under the same TestId it was opened with.
                m_ObjComm.Stop_Service(testCase.TestId, null, false);

            }
            // The return value is always false; the outcome is carried only by TestResultObject.
            return ret;
        }

        public bool ValidateTest()
        {
            bool ret = false;
            try
            {
                QITestResult qiResult = testCase.TestResultObject;

                // The count is checked first: with no stored run the result becomes Incomplete
                // whatever it was before, NotRun included.
                if (qIvalidationhelpers.Count> 0 )
                {
                    if (qiResult.TestResult == TestResult.NOT_RUN)
                        qiResult.TestResult = TestResult.SKIPPED;
                    else
                        ValidateSubtest1(qiResult);
                }
                else
                {
                   qiResult.UpdateTestResult(TestResult.INCOMPLETE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run",-1);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return ret;
        }

        /// <summary>
        /// Reads qIvalidationhelpers[0] directly, so it depends on ExecuteTestcase having stored at
        /// least one run; ValidateTest checks this before calling.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj)
        {
            bool ret = false;
            try
            {
                QITestResult subResult1 = new QITestResult("5.4.4.4 : Verify BSUT indication Timing", 1);
                var identmsg = default(QIMsg);
                var indicationmsg = default(QIMsg);
                

                // The phases are walked backwards from the first power-transfer phase, first to
                // identification and then to selection. Each lookup starts from the index of the
                // previous phase found, so the order matters.
                var startPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 5, MsgType.ReceivedPower);

                if (startPhase != null)
                {
                    // GetPreviousQIPhase results are not null-checked. A missing identification
                    // phase makes the code throw, at the latest at startPhase.index on the next
                    // lookup, and the exception lands in the catch below.
                    startPhase = m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Identification, startPhase.index);

                    identmsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(startPhase, MsgType.Identification, 1);

                    startPhase = m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Selection, startPhase.index);

                    indicationmsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(startPhase, MsgType.Ping, 1);

                    // If either packet lookup returns null, this line throws. The catch below logs
                    // the exception and nothing is added for this check.
                    var tIndicate = identmsg.dStartTime - indicationmsg.dStartTime;
                    // The limit is 0.5 s. For example, a Ping at 1.20 s and an ID at 1.62 s give
                    // 0.42 s, which passes.
                    if (tIndicate<=.5)
                    {
                        subResult1.UpdateTestResult(TestResult.PASS);
                    }
                    else
                        subResult1.UpdateTestResult(TestResult.FAIL);

                    

                    // The description shows the difference and both packet start times, each
                    // formatted in milliseconds.
                    subResult1.UpdateTestDesc("BSUT measured Tindication : " + ModuleHelper.FormatTime(tIndicate,Units.MS) 
                        + " Tobjectdetected :  " + ModuleHelper.FormatTime(indicationmsg.dStartTime,Units.MS) + " Tidentified : " + ModuleHelper.FormatTime(identmsg.dStartTime,Units.MS),-1);

                    ModuleHelper.Map_TestResult_Index_Timing(subResult1, identmsg.GlobalPktIndex, identmsg.dStartTime, indicationmsg.dStartTime);
                    // The measurement is keyed by the ID packet's start time and holds the
                    // unrounded difference.
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Tindicate", identmsg.dStartTime.ToString(), tIndicate.ToString(), Measurement_Unit.Time, "None"));

                    testobj.AddTest(subResult1);

                }
                else
                {
                    subResult1.UpdateTestResult(TestResult.INCOMPLETE);
                    subResult1.UpdateTestDesc("Tester could not enter into power transfer phase , verify the setup and re-run.",-1);
                    testobj.AddTest(subResult1);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are handled here, so the catch in ValidateTest never sees them, and
                // no sub-result is added for this check.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);

            }
            return ret;
        }

        /// <summary>
        /// Sets up a single status step that waits on the Identification packet, the same packet
        /// the timing check ends on.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusmsgs = new List<StatusMessageElement>();
            StatusMessageElement stsmsObj = new StatusMessageElement(MsgType.Identification, false, 1, MsgDecodedEnum.MsgDecoded_QIVersion);
            stsmsObj.strNotreceivedExpData = "Tester not yet identified any device on BSUT.";
            stsmsObj.strReceivedExpData = "Tester Identified the device wich is on BSUT.";

            statusmsgs.Add(stsmsObj);

            return new StatusMessage(statusmsgs, 1);
        }
    }
}
