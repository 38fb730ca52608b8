/*
 * Runs and judges a stepped-load power test. ExecuteTestcase drives the tester through a coil
 * switch and a wait for status messages, then stores the captured messages as a QIvalidationhelper
 * in a list that ValidateTest later reads. Outside manual mode, ValidateTest passes the first
 * stored helper to ValidateSubtestEPP2. That method checks communication setup against a 12.0
 * target, finds each load step from 192 down to 9.6 ohms among firmware assertion messages, and
 * checks control error packets between consecutive steps. After the final step it needs at least
 * ten control error packets and checks a reading taken near them against 11.4 to 12.6 V;
 * ExecuteTestcase must run before ValidateTest, since the helper list starts empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// One instance carries the tester connection, the test details and the captured message sets
    /// from execution through validation, so both phases must use the same object.
    /// </summary>
    class TD_6_2_15_MP_TX_PERF_POWGUARANT_15W_TC1 : QiDataModel.QITestCases.iTestCase
    {
        /// <summary>
        /// testCase and testObj share one backing field, so results written through either name
        /// land on the same TestCaseDetails. The caller must set it before ExecuteTestcase runs,
        /// because that method reads testObj.TestId and its result object.
        /// </summary>
        public QiDataModel.TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QiDataModel.QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        private QiDataModel.QI_TesterCommCfg m_ObjComm = null;
        private QiDataModel.TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase with one entry per selected run and read by ValidateTest,
        /// which validates only the entry at index 0.
        /// </summary>
        public List<QiDataModel.QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        private List<QiDataModel.QIvalidationhelper> _qivalidation = null;
        public TD_6_2_15_MP_TX_PERF_POWGUARANT_15W_TC1()
        {
            // The tester connection comes from GetTesterCommCfgObject rather than from the caller.
            // Every tester call, helper call and measurement log in this class goes through this
            // one object.
            m_ObjComm = QiDataModel.QI_TesterCommCfg.GetTesterCommCfgObject();
            // Starts empty so that ValidateTest's Count check can tell a run that captured nothing
            // from one that did.
            _qivalidation = new List<QiDataModel.QIvalidationhelper>();
        }
        /// <summary>
        /// Returns false on every path and reports its outcome by writing to
        /// testObj.TestResultObject. The not-applicable branches set NA here, and ValidateTest
        /// keeps that NA when no messages were captured.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool isSkipped = false;
            // Only the extended power profile goes on to talk to the tester. Every other profile
            // is marked NA without starting the service.
            if (TeldeVio.QIHelper._dutProfile == AppFrameWork.DutProfile.EXTENDED_POWER_PROFILE)
            {
                // The potential power is truncated to int before the comparison. For example, 7.9
                // becomes 7 and the test runs, while 6.9 becomes 6 and the case is marked NA.
                if (((int)ModuleHelper.potentialPower >= 7))//NOT 15W BSUT
                {
                    // Pairs with the Stop_Service call after the selection block, which runs
                    // whether or not the case is selected. An unselected case therefore still
                    // stops the service it started.
                    m_ObjComm.Start_Service(testObj.TestId, null, false, 95);
                    // This coil type starts the case and is stored on the validation helper. The
                    // same enum value is also used for the verify interaction and for the coil
                    // voltage text that feeds the vcol calculation in ValidateSubtestEPP2.
                    AppFrameWork.CoilType _ctype = AppFrameWork.CoilType.fullsize_changingHpath_pos;

                    // An unselected case captures nothing and leaves qIvalidationhelpers empty.
                    // ValidateTest then marks it FAIL unless its result is already NA.
                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        m_ObjComm.StartTestCase_V_1_3(15, _ctype, TeldeVio.SectionID.Sec6, true, true, enableCoilSelection: true);

                        // The order matters: the coil is switched to TPR_MP1B first, the verify
                        // interaction runs after the pause, and only then does the wait for
                        // messages begin.
                        m_ObjComm.Pol_UserInteractions(TeldeVio.TestAction.COIL_SWITCH, AppFrameWork.CoilType.TPR_MP1B, true, true);
                        m_ObjComm.WaitFor(500);
                        m_ObjComm.Pol_UserInteractions(TeldeVio.TestAction.VERIFY_TX5A, AppFrameWork.CoilType.fullsize_changingHpath_pos, true, true);
                        // Waits, using the five-minute timing parameter, for the expected-message
                        // list built by AddStatusMsgs_MP1B. The list has one ping entry and ten
                        // load-change entries.
                        m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._5_MinutesDelay, m_ObjComm.iFWmsupdateCount, AddStatusMsgs_MP1B());
                        // Whatever Getupdatedmsgs returns is stored with no check on its contents,
                        // so an incomplete capture still reaches ValidateTest and is judged there
                        // step by step.
                        qIvalidationhelpers.Add(new QiDataModel.QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), TeldeVio.ComplianceSubtestEnum.NONE, _ctype));
                    }

                    m_ObjComm.Stop_Service(testObj.TestId, null, false);
                }
                else {
                    // NA is written through testObj, and ValidateTest reads the same object
                    // through testCase. Its empty-list branch therefore keeps NA instead of
                    // changing the result to FAIL.
                    testObj.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.NA);
                    testObj.TestResultObject.UpdateTestDesc("Testcase is applicable to BSUT's with Potential Power greater than 15W");
                }
            }
            else
            {
                // This branch and the potential-power branch both leave qIvalidationhelpers empty.
                // They are told apart only by the description text.
                testObj.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }
            return isSkipped;
        }

        /// <summary>
        /// Returns false on every path. In manual mode nothing is validated, and the result stays
        /// as ExecuteTestcase left it.
        /// </summary>
        public bool ValidateTest()
        {
            bool isSkipped = false;
            if (!ModuleHelper.IsManualMode)
            {
                // Only the first helper is validated, even if repeated executions added more than
                // one.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Sub-results are appended to the same result object whose TestResult is
                    // passed back through UpdateTestResult on the next line.
                    ValidateSubtestEPP2(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // A case that ExecuteTestcase already marked NA keeps NA. Any other result
                    // with no captured messages becomes FAIL with a rerun hint.
                    if (testCase.TestResultObject.TestResult != AppFrameWork.TestResult.NA)
                    {
                        testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                    }
                }
            }
            return isSkipped;
        }

        /// <summary>
        /// Builds sub-results numbered 1 to 23 and appends them to testobj in a fixed order. The
        /// order is the communication check, each load step, ten control error checks (before 192
        /// plus the nine between consecutive steps), the ten-packet check after 9.6 ohms, and the
        /// Vr reading. A failed communication check or an empty phase range stops early with a
        /// single failure. Returns false on every path.
        /// </summary>
        public bool ValidateSubtestEPP2( QiDataModel.QITestResult testobj, QiDataModel.QIvalidationhelper QiPktData)
        {
            bool isskipped = false;
            // The second constructor argument numbers each sub-result by declaration order, not by
            // the order it is added. Vrmeasured is number 12 but is appended last.
            QiDataModel.QITestResult PTCH = new QiDataModel.QITestResult("TD 6_2_15 : Establish_Communication_with_BSUT_and_Regulate_Vr(12V) ", 1);
            QiDataModel.QITestResult Apply192Ohms = new QiDataModel.QITestResult("TD 6_2_15 : Set TPR to 192ohms Load ", 2);
            QiDataModel.QITestResult Apply96Ohms = new QiDataModel.QITestResult("TD 6_2_15 : Set TPR to 96ohms Load", 3);
            QiDataModel.QITestResult Apply82Ohms = new QiDataModel.QITestResult("TD 6_2_15 : Set TPR to 82ohms Load", 4);
            QiDataModel.QITestResult Apply42Ohms = new QiDataModel.QITestResult("TD 6_2_15 : Set TPR to 42ohms Load", 5);
            QiDataModel.QITestResult Apply27Ohms = new QiDataModel.QITestResult("TD 6_2_15 : Set TPR to 27ohms Load", 6);
            QiDataModel.QITestResult Apply20Ohms = new QiDataModel.QITestResult("TD 6_2_15 : Set TPR to 20ohms Load", 7);
            QiDataModel.QITestResult Apply16Ohms = new QiDataModel.QITestResult("TD 6_2_15 : Set TPR to 16ohms Load", 8);
            QiDataModel.QITestResult Apply13Ohms = new QiDataModel.QITestResult("TD 6_2_15 : Set TPR to 13ohms Load", 9);
            QiDataModel.QITestResult Apply11Ohms = new QiDataModel.QITestResult("TD 6_2_15 : Set TPR to 11ohms Load", 10);
            // Apply96OHms is the final 9.6 ohm step. It is distinct from Apply96Ohms for 96 ohms,
            // and the two names differ only in letter case.
            QiDataModel.QITestResult Apply96OHms = new QiDataModel.QITestResult("TD 6_2_15 : Set TPR to 9.6ohms Load", 11);

            QiDataModel.QITestResult Vrmeasured = new QiDataModel.QITestResult("TD 6_2_15 : Measure rectified voltage Vr", 12);
            // All nine between-step checks share one description. They are told apart by their
            // number and by the failure text set below when a boundary step is missing.
            QiDataModel.QITestResult CEbetween192and96 = new QiDataModel.QITestResult("TD 6_2_15 :Verify control error packets", 13);
            QiDataModel.QITestResult CEbetween96and82 = new QiDataModel.QITestResult("TD 6_2_15 :Verify control error packets", 14);
            QiDataModel.QITestResult CEbetween82and42 = new QiDataModel.QITestResult("TD 6_2_15 :Verify control error packets", 15);
            QiDataModel.QITestResult CEbetween42and27 = new QiDataModel.QITestResult("TD 6_2_15 :Verify control error packets", 16);
            QiDataModel.QITestResult CEbetween27and20 = new QiDataModel.QITestResult("TD 6_2_15 :Verify control error packets", 17);
            QiDataModel.QITestResult CEbetween20and16 = new QiDataModel.QITestResult("TD 6_2_15 :Verify control error packets", 18);
            QiDataModel.QITestResult CEbetween16and13 = new QiDataModel.QITestResult("TD 6_2_15 :Verify control error packets", 19);
            QiDataModel.QITestResult CEbetween13and11 = new QiDataModel.QITestResult("TD 6_2_15 :Verify control error packets", 20);
            QiDataModel.QITestResult CEbetween11and96 = new QiDataModel.QITestResult("TD 6_2_15 :Verify control error packets", 21);
            QiDataModel.QITestResult CE10after96 = new QiDataModel.QITestResult("TD 6_2_15 :Verify control error packets after applying 9.6 ohms", 22);
            // CEbefore192 is numbered 23 but is the first control error result appended to
            // testobj.
            QiDataModel.QITestResult CEbefore192 = new QiDataModel.QITestResult("TD 6_2_15 :Verify control error packets before applying 192 ohms", 23);


            // The communication check runs against the full phase list with a 12.0 target,
            // matching the 12V in PTCH's description. If it fails, only PTCH is added and no load
            // step is examined.
            bool bStatus = this.m_ObjComm.objhelper.ValidateBSUT_PTC(PTCH, QiPktData.QIPhaseControl, 12.0, 5);
            if (bStatus)
            {
                // PTCH is added before any load result, so it comes first in the report.
                testobj.AddTest(PTCH);



                // The 9.6 ohm end load selects the phase range. Every search that uses
                // qigarenteedpowermsgs, assel or iqmsgs below is limited to that one power
                // transfer phase.
                List<TeldeVio.iMsg> qigarenteedpowermsgs = GetAppropiatePhasepackets(QiPktData, 9.6, 30);
               
                // An empty list means no 9.6 ohm assertion or no matching phase was found. Only
                // the 9.6 ohm step is then reported, as FAIL, and no other load or control error
                // result is added.
                if (qigarenteedpowermsgs.Count > 0)
                {
                    // Splits the phase messages by category. QI packets feed eight of the nine
                    // between-step control error checks, and FW_Assert messages are searched for
                    // the load changes.
                    var iqmsgs = new List<TeldeVio.QIMsg>();
                    foreach(var msg in qigarenteedpowermsgs)
                        if(msg.msgCategory== TeldeVio.MsgCategory.QI)
                        iqmsgs.Add((TeldeVio.QIMsg)msg);
                    // FindAll keeps the order of qigarenteedpowermsgs, so every step search below
                    // looks through the assertions in that order.
                    var assel = qigarenteedpowermsgs.FindAll(x => x.msgCategory == TeldeVio.MsgCategory.FW_Assert).Cast<TeldeVio.AssersionMsg>().ToList();

                    // Each step is looked up by its load together with the load expected just
                    // before it. The first step passes -1 as its predecessor, and every later step
                    // passes the previous step's load: 192, 96, 82 and so on down the chain.
                    TeldeVio.AssersionMsg T192OhmsAssMsg = m_ObjComm.objhelper.GetloadMessage(assel, 192, TeldeVio.EloadMode.Dispatch, -1);
                    if (T192OhmsAssMsg != null)
                    {
                        // Readings at index 3 and index 2 are averaged over a window placed 1.0 s
                        // after the step's start time. The same window is repeated for every later
                        // step.
                        double Oldvoltage = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, T192OhmsAssMsg.dStartTime+1.0, 0.5);
                        double Oldcurrent = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, T192OhmsAssMsg.dStartTime+1.0, 0.5);
                        // A step passes as soon as its assertion is found. The sub-result is tied
                        // to the assertion's packet index and start and stop times, and the load
                        // value is logged as a measurement stamped with the start time.
                        Apply192Ohms.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        Apply192Ohms.UpdateTestDesc("TPR_MP1B Switched its load to 192ohms at : " + ModuleHelper.FormatTime(T192OhmsAssMsg.dStartTime, AppFrameWork.Units.S));
                        ModuleHelper.Map_TestResult_Index_Timing(Apply192Ohms, T192OhmsAssMsg.GlobalPktIndex, T192OhmsAssMsg.dStartTime, T192OhmsAssMsg.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", T192OhmsAssMsg.dStartTime.ToString(), "192", TeldeVio.Measurement_Unit.ohms, "None"));
                    }
                    else
                    {
                        // A missing 192 ohm step also decides three later outcomes. The before-192
                        // check fails, the 192-to-96 check fails naming 192, and the 96 ohm
                        // search, which expects 192 as its predecessor, is passed that load.
                        Apply192Ohms.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        Apply192Ohms.UpdateTestDesc("TPR_MP1B could not switched its load to 192ohms.verify setup and re-run.");
                    }



                    testobj.AddTest(Apply192Ohms);
                    // vcol is the load handed to the calibration search below. It defaults to 9.6
                    // and is replaced only when half the decoded value is below 15.
                    double vcol = 9.6;
                    var microwattmsg = QiPktData.qIMsgs.Find(x => x.msgType == TeldeVio.MsgType.FW_MICROWATT);
                    // Takes the decoded μWatts element of the first FW_MICROWATT message in the
                    // full capture, not the phase-limited list. The value is halved before the
                    // comparison.
                    var microwatt = m_ObjComm.objhelper.GetQIdecodedElement(microwattmsg.iMsgElements, TeldeVio.MsgDecodedEnum.μWatts).DecodedVal;
                    if ((microwatt / 2.0) < 15.0)
                    {
                        // The formula has the form voltage squared over power. For example, if the
                        // coil voltage text parsed to 12 and the decoded value were 20, half is
                        // 10, which is below 15, so vcol = 144 / 10 = 14.4. A decoded value of 40
                        // gives 20, so vcol stays 9.6.
                        vcol = (Math.Pow(double.Parse(AppFrameWork.EnumHelper.GetCoilVoltageFromEnum(AppFrameWork.CoilType.fullsize_changingHpath_pos)), 2)) / (microwatt / 2.0);
                    }

                    // Searches the full firmware assertion list, passed with its count, for an
                    // earlier assertion tied to 192 and vcol, with 2 as the last argument. A hit
                    // becomes the first boundary of the before-192 check.
                    TeldeVio.AssersionMsg finalmessages = m_ObjComm.objhelper.GetPrevAssertionMessage(QiPktData.FWassersionMsgs, QiPktData.FWassersionMsgs.Count, 192, vcol, 2);
                    if (finalmessages != null)
                    {

                        if (T192OhmsAssMsg != null)
                        {
                            // Unlike the between-step checks, this call gets every QI message in
                            // the capture rather than the phase-limited iqmsgs. The found
                            // assertion and the 192 ohm step are its two boundary messages.
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(CEbefore192, QiPktData.qIMsgs, finalmessages, T192OhmsAssMsg);
                        }



                        else
                        {

                            // The calibration message was found but the 192 ohm step was not, so
                            // the failure names the missing 192 load.
                            CEbefore192.UpdateTestDesc("Load 192 ohms was not applied");
                            CEbefore192.UpdateTestResult(AppFrameWork.TestResult.FAIL);

                        }
                    }
                    else
                    {

                        // Without the calibration message the failure names it, even when the 192
                        // ohm step was found.
                        CEbefore192.UpdateTestDesc("Calibration load was not applied");
                        CEbefore192.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                    }

                    // The 96 ohm step is searched with 192 as its predecessor among the
                    // phase-limited assertions.
                    TeldeVio.AssersionMsg T96OhmsAssMsg = m_ObjComm.objhelper.GetloadMessage(assel, 96, TeldeVio.EloadMode.Dispatch, 192);
                    if (T96OhmsAssMsg != null)
                    {
                        double vrr96 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, T96OhmsAssMsg.dStartTime+1.0, 0.5);
                        double crr96 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, T96OhmsAssMsg.dStartTime + 1.0, 0.5);
                        Apply96Ohms.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        Apply96Ohms.UpdateTestDesc("TPR_MP1B Switched its load to 96ohms at: " + ModuleHelper.FormatTime(T96OhmsAssMsg.dStartTime, AppFrameWork.Units.S));
                        ModuleHelper.Map_TestResult_Index_Timing(Apply96Ohms, T96OhmsAssMsg.GlobalPktIndex, T96OhmsAssMsg.dStartTime, T96OhmsAssMsg.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", T96OhmsAssMsg.dStartTime.ToString(), "96", TeldeVio.Measurement_Unit.ohms, "None"));
                    }
                    else
                    {
                        Apply96Ohms.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        Apply96Ohms.UpdateTestDesc("TPR_MP1B could not switched its load to 96ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(Apply96Ohms);



                    // A between-step check runs only when both boundary steps were found. If both
                    // are missing, the earlier step is named, because it is tested first. The same
                    // nesting repeats for every later pair.
                    if (T192OhmsAssMsg != null)
                    {
                        if (T96OhmsAssMsg != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(CEbetween192and96, iqmsgs, T192OhmsAssMsg, T96OhmsAssMsg);
                        }
                        else
                        {
                            CEbetween192and96.UpdateTestDesc("Load 96ohms was not applied");
                            CEbetween192and96.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        }

                    }
                    else
                    {
                        CEbetween192and96.UpdateTestDesc("Load 192ohms was not applied");
                        CEbetween192and96.UpdateTestResult(AppFrameWork.TestResult.FAIL);

                    }



                    // Third step: 82 ohms, searched with 96 as its predecessor.
                    TeldeVio.AssersionMsg T82OhmsAssMsg = m_ObjComm.objhelper.GetloadMessage(assel, 82, TeldeVio.EloadMode.Dispatch, 96);
                    if (T82OhmsAssMsg != null)
                    {
                        // Same 1.0 s offset window as the earlier steps, placed after the 82 ohm
                        // step's start.
                        double vrr82 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, T82OhmsAssMsg.dStartTime + 1.0, 0.5);
                        double crr82 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, T82OhmsAssMsg.dStartTime + 1.0, 0.5);
                        Apply82Ohms.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        Apply82Ohms.UpdateTestDesc("TPR_MP1B Switched its load to 82ohms at: "+ ModuleHelper.FormatTime(T82OhmsAssMsg.dStartTime, AppFrameWork.Units.S));
                        ModuleHelper.Map_TestResult_Index_Timing(Apply82Ohms, T82OhmsAssMsg.GlobalPktIndex, T82OhmsAssMsg.dStartTime, T82OhmsAssMsg.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", T82OhmsAssMsg.dStartTime.ToString(), "82", TeldeVio.Measurement_Unit.ohms, "None"));
                    }
                    else
                    {
                        Apply82Ohms.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        Apply82Ohms.UpdateTestDesc("TPR_MP1B could not switched its load to 82ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(Apply82Ohms);


                    // 96-to-82 check. If the 96 ohm step is missing, this fails naming 96 even
                    // though 82 may have been found.
                    if (T96OhmsAssMsg != null)
                    {
                        if (T82OhmsAssMsg != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(CEbetween96and82, iqmsgs, T96OhmsAssMsg, T82OhmsAssMsg);
                        }

                        else
                        {
                            CEbetween96and82.UpdateTestDesc("Load 82ohms was not applied");
                            CEbetween96and82.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        }
                    }
                    else
                    {
                        CEbetween96and82.UpdateTestDesc("Load 96ohms was not applied");
                        CEbetween96and82.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                    }




                    // Fourth step: 42 ohms, searched with 82 as its predecessor.
                    TeldeVio.AssersionMsg T42OhmsAssMsg = m_ObjComm.objhelper.GetloadMessage(assel, 42, TeldeVio.EloadMode.Dispatch, 82);
                    if (T42OhmsAssMsg != null)
                    {
                        double vrr42 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, T42OhmsAssMsg.dStartTime + 1.0, 0.5);
                        double crr42 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, T42OhmsAssMsg.dStartTime + 1.0, 0.5);
                        Apply42Ohms.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        Apply42Ohms.UpdateTestDesc("TPR_MP1B Switched its load to 42ohms at: "+ ModuleHelper.FormatTime(T42OhmsAssMsg.dStartTime, AppFrameWork.Units.S));
                        ModuleHelper.Map_TestResult_Index_Timing(Apply42Ohms, T42OhmsAssMsg.GlobalPktIndex, T42OhmsAssMsg.dStartTime, T42OhmsAssMsg.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", T42OhmsAssMsg.dStartTime.ToString(), "42", TeldeVio.Measurement_Unit.ohms, "None"));
                    }
                    else
                    {
                        Apply42Ohms.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        Apply42Ohms.UpdateTestDesc("TPR_MP1B could not switched its load to 42ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(Apply42Ohms);

                    // 82-to-42 check, run only when both the 82 and 42 ohm assertions were found.
                    if (T82OhmsAssMsg != null)
                    {
                        if (T42OhmsAssMsg != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(CEbetween82and42, iqmsgs, T82OhmsAssMsg, T42OhmsAssMsg);
                        }

                        else
                        {
                            CEbetween82and42.UpdateTestDesc("Load 42ohms was not applied");
                            CEbetween82and42.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        }
                    }
                    else
                    {
                        CEbetween82and42.UpdateTestDesc("Load 82ohms was not applied");
                        CEbetween82and42.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                    }






                    // Fifth step: 27 ohms, searched with 42 as its predecessor.
                    TeldeVio.AssersionMsg T27OhmsAssMsg = m_ObjComm.objhelper.GetloadMessage(assel, 27, TeldeVio.EloadMode.Dispatch, 42);


                    if (T27OhmsAssMsg != null)
                    {
                        double vrr27 =AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, T27OhmsAssMsg.dStartTime + 1.0, 0.5);
                        double crr27 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, T27OhmsAssMsg.dStartTime + 1.0, 0.5);
                        Apply27Ohms.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        Apply27Ohms.UpdateTestDesc("TPR_MP1B Switched its load to 27ohms at: "+ ModuleHelper.FormatTime(T27OhmsAssMsg.dStartTime, AppFrameWork.Units.S));
                        ModuleHelper.Map_TestResult_Index_Timing(Apply27Ohms, T27OhmsAssMsg.GlobalPktIndex, T27OhmsAssMsg.dStartTime, T27OhmsAssMsg.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", T27OhmsAssMsg.dStartTime.ToString(), "27", TeldeVio.Measurement_Unit.ohms, "None"));
                    }
                    else
                    {
                        Apply27Ohms.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        Apply27Ohms.UpdateTestDesc("TPR_MP1B could not switched its load to 27ohms.verify setup and re-run.");
                    }

                    testobj.AddTest(Apply27Ohms);

                    // 42-to-27 check, with the same failure naming as the earlier pairs: the
                    // earlier step first, then the later one.
                    if (T42OhmsAssMsg != null)
                    {
                        if (T27OhmsAssMsg != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(CEbetween42and27, iqmsgs, T42OhmsAssMsg, T27OhmsAssMsg);
                        }
                        else
                        {
                            CEbetween42and27.UpdateTestDesc("Load 27ohms was not applied");
                            CEbetween42and27.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        }
                    }
                    else
                    {
                        CEbetween42and27.UpdateTestDesc("Load 42ohms was not applied");
                        CEbetween42and27.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                    }




                    // Sixth step: 20 ohms, searched with 27 as its predecessor.
                    TeldeVio.AssersionMsg T20OhmsAssMsg = m_ObjComm.objhelper.GetloadMessage(assel, 20, TeldeVio.EloadMode.Dispatch, 27);



                    if (T20OhmsAssMsg != null)
                    {
                        double vrr20 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, T20OhmsAssMsg.dStartTime + 1.0, 0.5);
                        double crr20 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, T20OhmsAssMsg.dStartTime + 1.0, 0.5);
                        Apply20Ohms.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        Apply20Ohms.UpdateTestDesc("TPR_MP1B Switched its load to 20ohms at: " + ModuleHelper.FormatTime(T20OhmsAssMsg.dStartTime, AppFrameWork.Units.S));
                        ModuleHelper.Map_TestResult_Index_Timing(Apply20Ohms, T20OhmsAssMsg.GlobalPktIndex, T20OhmsAssMsg.dStartTime, T20OhmsAssMsg.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", T20OhmsAssMsg.dStartTime.ToString(), "20", TeldeVio.Measurement_Unit.ohms, "None"));
                    }
                    else
                    {
                        Apply20Ohms.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        Apply20Ohms.UpdateTestDesc("TPR_MP1B could not switched its load to 20ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(Apply20Ohms);

                    // 27-to-20 check over the phase-limited QI packets.
                    if (T27OhmsAssMsg != null)
                    {
                        if (T20OhmsAssMsg != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(CEbetween27and20, iqmsgs, T27OhmsAssMsg, T20OhmsAssMsg);
                        }
                        else
                        {
                            CEbetween27and20.UpdateTestDesc("Load 20ohms was not applied");
                            CEbetween27and20.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        }
                    }
                    else
                    {
                        CEbetween27and20.UpdateTestDesc("Load 27ohms was not applied");
                        CEbetween27and20.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                    }





                    // Seventh step: 16 ohms, searched with 20 as its predecessor.
                    TeldeVio.AssersionMsg T16OhmsAssMsg = m_ObjComm.objhelper.GetloadMessage(assel, 16, TeldeVio.EloadMode.Dispatch, 20);


                    if (T16OhmsAssMsg != null)
                    {
                        double vrr16 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, T16OhmsAssMsg.dStartTime + 1.0, 0.5);
                        double crr16 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, T16OhmsAssMsg.dStartTime + 1.0, 0.5);
                        Apply16Ohms.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        Apply16Ohms.UpdateTestDesc("TPR_MP1B Switched its load to 16ohms at: " + ModuleHelper.FormatTime(T16OhmsAssMsg.dStartTime, AppFrameWork.Units.S));
                        ModuleHelper.Map_TestResult_Index_Timing(Apply16Ohms, T16OhmsAssMsg.GlobalPktIndex, T16OhmsAssMsg.dStartTime, T16OhmsAssMsg.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", T16OhmsAssMsg.dStartTime.ToString(), "16", TeldeVio.Measurement_Unit.ohms, "None"));
                    }
                    else
                    {
                        Apply16Ohms.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        Apply16Ohms.UpdateTestDesc("TPR_MP1B could not switched its load to 16ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(Apply16Ohms);

                    // 20-to-16 check. A missing 20 ohm step fails it before the 16 ohm result is
                    // considered.
                    if (T20OhmsAssMsg != null)
                    {
                        if (T16OhmsAssMsg != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(CEbetween20and16, iqmsgs, T20OhmsAssMsg, T16OhmsAssMsg);
                        }
                        else
                        {
                            CEbetween20and16.UpdateTestDesc("Load 16ohms was not applied");
                            CEbetween20and16.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        }

                    }
                    else
                    {
                        CEbetween20and16.UpdateTestDesc("Load 20ohms was not applied");
                        CEbetween20and16.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                    }

                    // Eighth step: 13 ohms, searched with 16 as its predecessor.
                    TeldeVio.AssersionMsg T13OhmsAssMsg = m_ObjComm.objhelper.GetloadMessage(assel, 13, TeldeVio.EloadMode.Dispatch, 16);



                    if (T13OhmsAssMsg != null)
                    {
                        double vrr13 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, T13OhmsAssMsg.dStartTime + 1.0, 0.5);
                        double crr13 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, T13OhmsAssMsg.dStartTime + 1.0, 0.5);
                        Apply13Ohms.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        Apply13Ohms.UpdateTestDesc("TPR_MP1B Switched its load to 13ohms at: " + ModuleHelper.FormatTime(T13OhmsAssMsg.dStartTime, AppFrameWork.Units.S));
                        ModuleHelper.Map_TestResult_Index_Timing(Apply13Ohms, T13OhmsAssMsg.GlobalPktIndex, T13OhmsAssMsg.dStartTime, T13OhmsAssMsg.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", T13OhmsAssMsg.dStartTime.ToString(), "13", TeldeVio.Measurement_Unit.ohms, "None"));
                    }
                    else
                    {
                        Apply13Ohms.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        Apply13Ohms.UpdateTestDesc("TPR_MP1B could not switched its load to 13ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(Apply13Ohms);

                    // 16-to-13 check, run only when both assertions exist.
                    if (T16OhmsAssMsg != null)
                    {
                        if (T13OhmsAssMsg != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(CEbetween16and13, iqmsgs, T16OhmsAssMsg, T13OhmsAssMsg);
                        }
                        else
                        {
                            CEbetween16and13.UpdateTestDesc("Load 13ohms was not applied");
                            CEbetween16and13.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        }
                    }
                    else
                    {
                        CEbetween16and13.UpdateTestDesc("Load 16ohms was not applied");
                        CEbetween16and13.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                    }



                    // Ninth step: 11 ohms, searched with 13 as its predecessor.
                    TeldeVio.AssersionMsg T11OhmsAssMsg = m_ObjComm.objhelper.GetloadMessage(assel, 11, TeldeVio.EloadMode.Dispatch, 13);



                    if (T11OhmsAssMsg != null)
                    {
                        double vrr11 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, T11OhmsAssMsg.dStartTime + 1.0, 0.5);
                        double crr11 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, T11OhmsAssMsg.dStartTime + 1.0, 0.5);
                        Apply11Ohms.UpdateTestResult( AppFrameWork.TestResult.PASS);
                        Apply11Ohms.UpdateTestDesc("TPR_MP1B Switched its load to 11ohms at: " + ModuleHelper.FormatTime(T11OhmsAssMsg.dStartTime, AppFrameWork.Units.S));
                        ModuleHelper.Map_TestResult_Index_Timing(Apply11Ohms, T11OhmsAssMsg.GlobalPktIndex, T11OhmsAssMsg.dStartTime, T11OhmsAssMsg.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", T11OhmsAssMsg.dStartTime.ToString(), "11", TeldeVio.Measurement_Unit.ohms, "None"));
                    }
                    else
                    {
                        Apply11Ohms.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        Apply11Ohms.UpdateTestDesc("TPR_MP1B could not switched its load to 11ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(Apply11Ohms);


                    // 13-to-11 check. A failure names 13 first, then 11.
                    if (T13OhmsAssMsg != null)
                    {
                        if (T11OhmsAssMsg != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(CEbetween13and11, iqmsgs, T13OhmsAssMsg, T11OhmsAssMsg);
                        }

                        else
                        {
                            CEbetween13and11.UpdateTestDesc("Load 11ohms was not applied");
                            CEbetween13and11.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        }

                    }
                    else
                    {
                        CEbetween13and11.UpdateTestDesc("Load 13ohms was not applied");
                        CEbetween13and11.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                    }

                    // The final 9.6 ohm step uses the same load and predecessor pair, 9.6 after
                    // 11, that GetAppropiatePhasepackets used. Here it is searched only among the
                    // phase-limited assertions.
                    TeldeVio.AssersionMsg asr906ohms = m_ObjComm.objhelper.GetloadMessage(assel, 9.6, TeldeVio.EloadMode.Dispatch, 11);

                    if (asr906ohms != null)
                    {
                        double vr906 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, asr906ohms.dStartTime + 1.0, 0.5);
                        double c906 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, asr906ohms.dStartTime + 1.0, 0.5);
                        Apply96OHms.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        Apply96OHms.UpdateTestDesc("TPR_MP1B Switched its load to 9.6ohms at: " + ModuleHelper.FormatTime(asr906ohms.dStartTime, AppFrameWork.Units.S));
                        ModuleHelper.Map_TestResult_Index_Timing(Apply96OHms, asr906ohms.GlobalPktIndex, asr906ohms.dStartTime, asr906ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr906ohms.dStartTime.ToString(), "9.6", TeldeVio.Measurement_Unit.ohms, "None"));
                    }
                    else
                    {
                        Apply96OHms.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        Apply96OHms.UpdateTestDesc("TPR_MP1B could not switched its load to 9.6ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(Apply96OHms);

                    // Last between-step check, from 11 to 9.6 ohms. Its bounds come from
                    // T11OhmsAssMsg and asr906ohms.
                    if (T11OhmsAssMsg != null)
                    {
                        if (asr906ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(CEbetween11and96, iqmsgs, T11OhmsAssMsg, asr906ohms);
                        }

                        else
                        {
                            CEbetween11and96.UpdateTestDesc("Load 9.6ohms was not applied");
                            CEbetween11and96.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        }

                    }
                    else
                    {
                        CEbetween11and96.UpdateTestDesc("Load 11ohms was not applied");
                        CEbetween11and96.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                    }



                    // The ten control error results are added in one block after every load step.
                    // The report therefore lists all load steps before any control error check,
                    // wherever each check was computed above.
                    testobj.AddTest(CEbefore192);
                    testobj.AddTest(CEbetween192and96);
                    testobj.AddTest(CEbetween96and82);
                    testobj.AddTest(CEbetween82and42);
                    testobj.AddTest(CEbetween42and27);
                    testobj.AddTest(CEbetween27and20);
                    testobj.AddTest(CEbetween20and16);
                    testobj.AddTest(CEbetween16and13);
                    testobj.AddTest(CEbetween13and11);
                    testobj.AddTest(CEbetween11and96);

                    // The post-9.6 checks depend on the 9.6 ohm assertion. Without it, CE10after96
                    // fails and Vrmeasured is still added, with no result set in this method.
                    if (asr906ohms != null)
                    {
                        // Keeps QI packets that start strictly after the 9.6 ohm assertion's start
                        // and before the stop time of the last message in the phase range. Of
                        // those, only NEG_CONTROL_ERROR_MSG packets are kept. For example, a
                        // packet starting at the same instant as the assertion is excluded.
                        List<TeldeVio.QIMsg> postqimgs = (from x in qigarenteedpowermsgs.FindAll(x => x.msgCategory == TeldeVio.MsgCategory.QI && x.dStartTime > asr906ohms.dStartTime && x.dStartTime < qigarenteedpowermsgs.Last().dStopTime).Cast<TeldeVio.QIMsg>().ToList().FindAll(x => x.msgType == TeldeVio.MsgType.NEG_CONTROL_ERROR_MSG) select x).ToList();



                        // With fewer than ten such packets the helper is not called, and the check
                        // is marked NOT_TESTED rather than FAIL.
                        if (postqimgs.Count >= 10)
                        {

                            // The helper is given a run length of 10 and the allowed values -1, 0
                            // and +1. A null result and a result with fewer than ten entries both
                            // lead to the same NOT_TESTED text.
                            var CElist = m_ObjComm.objhelper.GetMaxConsitiveCEVal(postqimgs, 10, new List<double>() { -1, 0, 1 });
                            if (CElist != null)
                            {

                                if (CElist.Count >= 10)
                                {

                                    CE10after96.UpdateTestDesc("Tester sent Sequence of Control Error packets with -1, 0, +1 sent after applying 9.6ohm");
                                    CE10after96.UpdateTestResult(AppFrameWork.TestResult.PASS);

                                    // v stays 0 unless a last control error entry is found. It is
                                    // only reported when a reading was actually taken.
                                    double v = 0;
                                    if (asr906ohms != null)
                                    {
                                        // Vr is sampled relative to the last entry the helper
                                        // returned, so which entries the helper returns decides
                                        // where the reading is taken.
                                        var tempmsg = CElist.Last();
                                        if(tempmsg!=null)
                                        {
                                            // Averages index 3 over a window placed 0.04 s before
                                            // that packet's start, with 0.01 as the width
                                            // argument. The time in the description below is
                                            // computed the same way.
                                            v = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, tempmsg.dStartTime - 0.04, 0.01);

                                            // The limits are 12 V minus and plus 5 percent: 11.4 =
                                            // 0.95 × 12 and 12.6 = 1.05 × 12. A reading of exactly
                                            // 11.4 or 12.6 passes, and 11.39 fails.
                                            if (v < 11.4 || v > 12.6)
                                                Vrmeasured.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                                            else
                                                Vrmeasured.UpdateTestResult(AppFrameWork.TestResult.PASS);
                                            Vrmeasured.UpdateTestDesc("Measured voltage is " + ModuleHelper.FormatVolt(v, AppFrameWork.Units.V) + " ,at " + ModuleHelper.FormatTime(tempmsg.dStartTime - 0.04, AppFrameWork.Units.S) + " Limits[11.4v ~ 12.6v]");
                                            // Ties Vrmeasured to the 9.6 ohm assertion's packet
                                            // index rather than to the control error packet the
                                            // reading was taken near.
                                            ModuleHelper.Map_TestResult_Index_Timing(Vrmeasured, asr906ohms.GlobalPktIndex, tempmsg.dStopTime - 0.04, tempmsg.dStopTime - 0.04);
                                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", (tempmsg.dStopTime + 0.05).ToString(), v.ToString(), TeldeVio.Measurement_Unit.V, "None"));
                                        }
                                        else
                                        {
                                            // Reached only if the helper's list ends in a null
                                            // entry. Vrmeasured then fails with a regulation
                                            // message while CE10after96 has already passed.
                                            Vrmeasured.UpdateTestDesc("BSUT could not regulate voltage at Final load");
                                            Vrmeasured.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                                        }
                                    }
                                }
                                else
                                {
                                    CE10after96.UpdateTestDesc("Tester failed to send 10 Control Error packets with -1, 0, +1 after applying 9.6ohm");
                                    // NOT_TESTED, not FAIL, marks that the required run of ten
                                    // packets was not found after the final load.
                                    CE10after96.UpdateTestResult(AppFrameWork.TestResult.NOT_TESTED);
                                }
                            }
                            else
                            {
                                CE10after96.UpdateTestDesc("Tester failed to send 10 Control Error packets with -1, 0, +1 after applying 9.6ohm");
                                CE10after96.UpdateTestResult(AppFrameWork.TestResult.NOT_TESTED);
                            }

                        }
                        else
                        {
                            CE10after96.UpdateTestDesc("Tester failed to send 10 Control Error packets with -1, 0, +1 after applying 9.6ohm");
                            CE10after96.UpdateTestResult(AppFrameWork.TestResult.NOT_TESTED);
                        }
                    }
                    else
                    {
                        CE10after96.UpdateTestDesc("Tester failed to apply 9.6ohm");
                        // Only this branch, reached when the 9.6 ohm assertion is missing, gives
                        // CE10after96 a FAIL.
                        CE10after96.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                    }

                    // CE10after96 and Vrmeasured are appended last, after all the control error
                    // checks.
                    testobj.AddTest(CE10after96);

                    testobj.AddTest(Vrmeasured);

                }
                else
                {
                    // With an empty phase range this is the only result added after PTCH, so a
                    // report with PTCH followed directly by the 9.6 ohm step marks this path.
                    Apply96OHms.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                    Apply96OHms.UpdateTestDesc("BSUT removed power signal before applying final 9.6 ohms load");
                    testobj.AddTest(Apply96OHms);
                }
            }
            else
            {
                // When PTCH fails, PTCH is the only sub-result recorded for the whole test.
                PTCH.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                PTCH.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 12V ");
                testobj.AddTest(PTCH);
            }
            return isskipped;
        }
        /// <summary>
        /// Finds the assertion for Endload preceded by 11, then the first power transfer phase
        /// holding a QI packet with a higher global index. It returns every message in allmgs whose
        /// global index lies within that phase's first and last packet indices, inclusive. The
        /// predecessor 11 is fixed whatever Endload is passed. An empty list is returned when the
        /// assertion or such a phase is missing.
        /// </summary>
        public List<TeldeVio.iMsg> GetAppropiatePhasepackets(QiDataModel.QIvalidationhelper QiPktData, double Endload,double dmonitortime)
        {
            List<TeldeVio.iMsg> qigarenteedpowermsgs = new List<TeldeVio.iMsg>();
            var stidx = 0;
            var endidx = 0;

            // Unlike the step searches in ValidateSubtestEPP2, this search uses the full firmware
            // assertion list, because the phase range is not known yet.
            TeldeVio.AssersionMsg assStartmsg = m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Endload, TeldeVio.EloadMode.Dispatch, 11);


            if (assStartmsg != null)
            {
                for (int i = 0; i < QiPktData.QIPhaseControl.Count; i++)
                {
                    if (QiPktData.QIPhaseControl[i].PhaseType == TeldeVio.Phase_Type.Power_Transfer_Phase)
                    {
                        // Find stops at the first packet past the assertion, so a phase qualifies
                        // if it holds any later packet. The loop takes the first qualifying phase
                        // in list order.
                        var assendmesg = QiPktData.QIPhaseControl[i].qIMsgs.Find(x => x.GlobalPktIndex > assStartmsg.GlobalPktIndex);

                        if (assendmesg != null)
                        {
                            // The range spans the whole phase, including packets from before the
                            // 9.6 ohm assertion, so earlier load steps within that phase remain
                            // visible to the step searches.
                            stidx = QiPktData.QIPhaseControl[i].qIMsgs.First().GlobalPktIndex;
                            endidx = QiPktData.QIPhaseControl[i].qIMsgs.Last().GlobalPktIndex;
                            break;
                        }
                    }
                }
                // Both indices must be positive. They stay 0 when no phase qualified, and a phase
                // whose first packet has global index 0 also produces an empty list.
                if (stidx > 0 && endidx > 0)
                {
                    // Scans allmgs rather than the phase's own list, so messages of every category
                    // in that index range are kept, including the FW_Assert messages filtered
                    // later. For example, with a range of 100 to 250, index 99 is dropped and
                    // indices 100 and 250 are kept.
                    for (int i = 0; i < QiPktData.allmgs.Count; i++)
                    {
                        if (QiPktData.allmgs[i].GlobalPktIndex >= stidx && QiPktData.allmgs[i].GlobalPktIndex <= endidx)
                        {
                            qigarenteedpowermsgs.Add(QiPktData.allmgs[i]);
                        }
                    }
                }
            }
            return qigarenteedpowermsgs;
        }
        /// <summary>
        /// Builds the eleven expected-message entries for waitforvalidMsgs: one ping entry followed
        /// by ten resistance-change entries, in the same 192-to-9.6 order that ValidateSubtestEPP2
        /// checks.
        /// </summary>
        public QiDataModel.StatusMessage AddStatusMsgs_MP1B()
        {
            List<QiDataModel.StatusMessageElement> stsmsgs = new List<QiDataModel.StatusMessageElement>();
            //1.Ping
            QiDataModel.StatusMessageElement Tester_PingMessage = new QiDataModel.StatusMessageElement(TeldeVio.MsgType.NEG_CONTROL_ERROR_MSG, false, 1, TeldeVio.MsgDecodedEnum.Ping);
            // The ping entry is the only one with the NEG_CONTROL_ERROR_MSG type and false as its
            // second argument. It alone sets a not-received text, which prompts the operator to
            // adjust the coil.
            Tester_PingMessage.strReceivedExpData = "Tester established Communication with BSUT.";
            Tester_PingMessage.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            stsmsgs.Add(Tester_PingMessage);
            //2.192 ohms
            QiDataModel.StatusMessageElement T192ohms = new QiDataModel.StatusMessageElement(TeldeVio.MsgType.ASSERT_CHANGE_RESISTANCE, true, 2, TeldeVio.MsgDecodedEnum.Ping);
            // Each resistance entry's EloadinOhms matches the load named in its text. Its sequence
            // number runs from 2 to 11, after the ping's 1.
            T192ohms.EloadinOhms = 192;
            T192ohms.strReceivedExpData = "Tester draws Load of 192 ohms.";
            stsmsgs.Add(T192ohms);
            //3.96 ohms
            QiDataModel.StatusMessageElement T96ohms = new QiDataModel.StatusMessageElement(TeldeVio.MsgType.ASSERT_CHANGE_RESISTANCE, true, 3, TeldeVio.MsgDecodedEnum.Ping);
            T96ohms.EloadinOhms = 96;
            T96ohms.strReceivedExpData = "Tester draws Load of 96 ohms.";
            stsmsgs.Add(T96ohms);

            //4.82 ohms
            QiDataModel.StatusMessageElement T82ohms = new QiDataModel.StatusMessageElement(TeldeVio.MsgType.ASSERT_CHANGE_RESISTANCE, true, 4, TeldeVio.MsgDecodedEnum.Ping);
            T82ohms.EloadinOhms = 82;
            T82ohms.strReceivedExpData = "Tester draws Load of 82 ohms.";
            stsmsgs.Add(T82ohms);

            //5.42 ohms
            QiDataModel.StatusMessageElement T42ohms = new QiDataModel.StatusMessageElement(TeldeVio.MsgType.ASSERT_CHANGE_RESISTANCE, true, 5, TeldeVio.MsgDecodedEnum.Ping);
            T42ohms.EloadinOhms = 42;
            T42ohms.strReceivedExpData = "Tester draws Load of 42 ohms.";
            stsmsgs.Add(T42ohms);

            //6.27 ohms
            QiDataModel.StatusMessageElement T27ohms = new QiDataModel.StatusMessageElement(TeldeVio.MsgType.ASSERT_CHANGE_RESISTANCE, true, 6, TeldeVio.MsgDecodedEnum.Ping);
            T27ohms.EloadinOhms = 27;
            T27ohms.strReceivedExpData = "Tester draws Load of 27 ohms.";
            stsmsgs.Add(T27ohms);

            //7.20 ohms
            QiDataModel.StatusMessageElement T20ohms = new QiDataModel.StatusMessageElement(TeldeVio.MsgType.ASSERT_CHANGE_RESISTANCE, true, 7, TeldeVio.MsgDecodedEnum.Ping);
            T20ohms.EloadinOhms = 20;
            T20ohms.strReceivedExpData = "Tester draws Load of 20 ohms.";
            stsmsgs.Add(T20ohms);

            //8.16 ohms
            QiDataModel.StatusMessageElement T16ohms = new QiDataModel.StatusMessageElement(TeldeVio.MsgType.ASSERT_CHANGE_RESISTANCE, true, 8, TeldeVio.MsgDecodedEnum.Ping);
            T16ohms.EloadinOhms = 16;
            T16ohms.strReceivedExpData = "Tester draws Load of 16 ohms.";
            stsmsgs.Add(T16ohms);

            //9.13 ohms
            QiDataModel.StatusMessageElement T13ohms = new QiDataModel.StatusMessageElement(TeldeVio.MsgType.ASSERT_CHANGE_RESISTANCE, true, 9, TeldeVio.MsgDecodedEnum.Ping);
            T13ohms.EloadinOhms = 13;
            T13ohms.strReceivedExpData = "Tester draws Load of 13 ohms.";
            stsmsgs.Add(T13ohms);

            //10.11ohms
            QiDataModel.StatusMessageElement T11ohms = new QiDataModel.StatusMessageElement(TeldeVio.MsgType.ASSERT_CHANGE_RESISTANCE, true, 10, TeldeVio.MsgDecodedEnum.Ping);
            T11ohms.EloadinOhms = 11;
            T11ohms.strReceivedExpData = "Tester draws Load of 11 ohms.";
            stsmsgs.Add(T11ohms);

            //11.9.6ohms
            QiDataModel.StatusMessageElement T9_6ohms = new QiDataModel.StatusMessageElement(TeldeVio.MsgType.ASSERT_CHANGE_RESISTANCE, true, 11, TeldeVio.MsgDecodedEnum.Ping);
            // 9.6 is the only fractional load. It matches the end load that ValidateSubtestEPP2
            // passes to GetAppropiatePhasepackets.
            T9_6ohms.EloadinOhms = 9.6;
            // Only this final entry's text asks the operator to monitor the power signal, for 120
            // s.
            T9_6ohms.strReceivedExpData = "Tester draws Load of 9.6 ohms, Monitor power signal for 120S.";
            stsmsgs.Add(T9_6ohms);

            // The count passed is the list length, which is 11 here.
            return new QiDataModel.StatusMessage(stsmsgs, stsmsgs.Count);
        }

    }
}
