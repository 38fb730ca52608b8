/*
 * Runs and grades a maximum voltage test for exPP BSUTs; other profiles get NA_WARNING on the
 * first row. ExecuteTestcase starts test 40 with an EXTENDED_7_13_1 coil, prompts the user to
 * place and then remove a coil, and waits for three status messages from AddStatusMsgs. Those are
 * a control error, an 820 ohm load switch, and a second control error. It then stores the capture
 * tagged Test_ptx_pow_ovp_epp. ValidateTest hands each matching capture to ValidateSubtestEPP1,
 * which confirms power transfer, finds the 820 ohm load assertion, and records the BSUT power
 * transfer checks at 15 and 21.
 */
using System;
using AppFrameWork;
using TeldeVio;
using System.Collections.Generic;
namespace QiDataModel.QITestCases
{
    public class TD_5_4_10_Maximum_voltage : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        public TD_5_4_10_Maximum_voltage()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool result = false;
            // Here the selection is checked before the profile, so NA_WARNING is only recorded
            // when the first row is selected.
            if (testCase.TestResultObject.TestList.Count > 0)
            {
                if (testCase.TestResultObject.TestList[0].m_IsSelected)
                {
                    if (QIHelper._dutProfile == DutProfile.exPP)
                    {
                        ObjComm.Start_Service(testCase.TestId, null, false, 95);
                        ObjComm.StartTestCase(40, 1, CoilType.EXTENDED_7_13_1, false, true);
                        ObjComm.Pol_UserInteractions(TestAction.PLACE_NEW_COIL, CoilType.NONSPECIFIC, true);
                        ObjComm.Pol_UserInteractions(TestAction.REMOVE_COIL, CoilType.EXTENDED_7_13_1, true);
                        // The wait ends when the three status elements from AddStatusMsgs are seen
                        // or the five-minute delay runs out.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        // There is no skip handling in this test, so the capture is stored on
                        // every run that reaches this point.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_ptx_pow_ovp_epp, CoilType.EXTENDED_7_13_1));
                        ObjComm.Stop_Service(testCase.TestId, null, false);
                    }
                    else
                    {
                        testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.NA_WARNING);
                        testCase.TestResultObject.TestList[0].UpdateTestDesc("Test Case is not applicable to Base Power Profile BSUT.");
                    }
                }
            }
            return result;
        }

        public bool ValidateTest()
        {
            bool result = false;
            try
            {
                // An empty capture list leaves the rows untouched here; no WARNING is set for a
                // missing capture.
                if (qIvalidationhelpers.Count > 0)
                {
                    for (int idx = 0; idx < qIvalidationhelpers.Count; idx++)
                    {
                        if (qIvalidationhelpers[idx].CompSubtestEnum == ComplianceSubtestEnum.Test_ptx_pow_ovp_epp)
                        {
                            // The row is matched by subtest tag and passed on directly; a SKIPPED
                            // result is not treated specially here.
                            QITestResult _qitestresult = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_ptx_pow_ovp_epp);
                            ValidateSubtestEPP1(_qitestresult, qIvalidationhelpers[idx]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so a failure partway through leaves the rows already
                // added in place.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, $"TD_5_4_10_Maximum_voltage->" + $" ValidateTest()" + ex);
            }
            return result;
        }
        /// <summary>
        /// Row numbers start at 2. Rows are added in the order tr_1, tr_2, tr_3, tr_5 when power
        /// transfer is found, or tr_1 alone otherwise.
        /// </summary>
        public bool ValidateSubtestEPP1(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool result = false;
            QITestResult tr_1 = new QITestResult("TD_5_4_10_#MP1B : Verify Power Transfer Phase", 2);
            QITestResult tr_2 = new QITestResult("TD_5_4_10_#MP1B : Set TPR to 820_Ohms Load", 3);
            QITestResult tr_3 = new QITestResult("TD_5_4_10_#MP1B : Verify Power Transfer Phase", 4);
            QITestResult tr_4 = new QITestResult("TD_5_4_10_#MP1B : Verify Control Error Packets", 5);
            QITestResult tr_5 = new QITestResult("TD_5_4_10_#MP1B : Establish_Communication_with_BSUT_and_Regulate_Vr(21V)", 6);
            QITestResult tr_6 = new QITestResult("TD_5_4_10_#MP1B : Verify Vr and Control Error Packets", 7);

            // The first power transfer phase, searched from index 0, gates every later check.
            QIPhaseControl objHelper = m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 10);
            if (objHelper != null)
            {
                tr_1.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(tr_1);
                // Looks in the captured assertion messages for a switch to an 820 ohm resistance
                // load, the same value AddStatusMsgs asks for.
                AssersionMsg msg = m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 820, EloadMode.RESISTANCE);
                if (msg != null)
                {
                    // Averaged real-time data is read at channels 3 and 2, starting 1 after the
                    // load assertion's start time with 0.5 as the last argument. tr_2 passes on
                    // the presence of the load message alone.
                    double dbrect = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, msg.dStartTime + 1, 0.5);
                    double dbctrlerr = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, msg.dStartTime + 1, 0.5);
                    tr_2.UpdateTestResult(TestResult.PASS);
                }
                else
                {
                    tr_2.UpdateTestResult(TestResult.WARNING);
                    tr_2.UpdateTestDesc("TPR_MP1A could not switched its load to " + 820 + " ohms.verify setup and re-run.");
                }
                testobj.AddTest(tr_2);
                // The tr_3 row is filled in by these checks and then added to testobj.
                if (m_ObjComm.objhelper.ValidateBSUT_PTC(tr_3, QiPktData.QIPhaseControl, 15))
                {
                    // The power transfer phase check runs only when the BSUT power transfer check
                    // at 15 returns true, and both checks write into the same tr_3 row.
                    if (m_ObjComm.objhelper.ValidatePowerTransferPhase(tr_3, objHelper, 12))
                    {
                    }
                }
                testobj.AddTest(tr_3);
                // The tr_5 row is recorded whether the check at 21 succeeds or fails.
                m_ObjComm.objhelper.ValidateBSUT_PTC(tr_5, QiPktData.QIPhaseControl, 21);
                testobj.AddTest(tr_5);
            }
            else
            {
                tr_1.UpdateTestDesc("BSUT couldnot enter into Power Transfer Phase");
                tr_1.UpdateTestResult(TestResult.WARNING);
                testobj.AddTest(tr_1);
            }
            return result;
        }
        /// <summary>
        /// Builds the three expected status elements in order: communication established, the 820
        /// ohm load switch, and communication again after the load. The set is passed to
        /// StatusMessage with a count of 3.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> Msgs = new List<StatusMessageElement>();
            StatusMessageElement Expctmsg_1 = new StatusMessageElement(MsgType.ControlError, false, 1);
            Expctmsg_1.strReceivedExpData = "Tester established Communication with BSUT.";
            Expctmsg_1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            Msgs.Add(Expctmsg_1);
            // Unlike the other two elements, this load element is built with true and has only a
            // received text.
            StatusMessageElement Expctmsg_2 = new StatusMessageElement(MsgType.LOAD_SWITCHING_CONTROL, true, 2);
            // This 820 must match the resistance searched for by GetloadMessage in
            // ValidateSubtestEPP1, or tr_2 will report a WARNING.
            Expctmsg_2.EloadinOhms = 820;
            Expctmsg_2.strReceivedExpData = "Tester draws Load of 820 ohms.";
            Msgs.Add(Expctmsg_2);
            StatusMessageElement Expctmsg_3 = new StatusMessageElement(MsgType.ControlError, false, 3);
            Expctmsg_3.strReceivedExpData = "Tester established Communication with BSUT after Load.";
            Expctmsg_3.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            Msgs.Add(Expctmsg_3);
            return new StatusMessage(Msgs, 3);
        }
    }
}
