/*
 * Drives and validates an EPP_MAX power-transfer test. When the case is selected, ExecuteTestcase
 * prompts about external power, selects the EPP_MAX coil with slow fixed CE increments, starts the
 * 1.3 sequence, and guides the operator through load monitoring and coil adjustment. It then waits
 * up to the ten-minute timing parameter for the AddStatusMsgs condition and stores the captured
 * messages as one QIvalidationhelper. In automatic mode, ValidateTest then reads the first stored
 * helper and checks power-transfer entry, the reported Potential Load Power, the switch to the
 * target load, at least 40 CE packets of -1, 0 or 1, and that Vr stays at or below 13.7 V.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AppFrameWork;
using TeldeVio;
using TelroTra;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_6_2_24_TEST_PTX_PDX_EPP_MAX_001 : QITestCases.iTestCase
    {
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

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

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public TD_6_2_24_TEST_PTX_PDX_EPP_MAX_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            var result = false;
            // The service starts before the selection check, and the stop at the end also runs for
            // an unselected case, so start and stop always come as a pair.
            ObjComm.Start_Service(testCase.TestId);
            // The same coil type drives coil selection, test start, coil adjustment and the stored
            // helper, so changing it here changes all four.
            var cointype = CoilType.EPP_MAX;
            if (testCase.TestResultObject.m_IsSelected)
            {

                FWAppObj.FWHost.ShowMessage("If PT has External Power Supply, ensure to apply 2* times of Potential Power or more rated external power.");

                ObjComm.objTester.ClearPrevTestCase();
                //tester select coiltype as required PTx type
                ObjComm.objTester.CoilSelection(cointype, true);
                // Slow fixed increments stay enabled until the end of the method, where they are
                // turned off whether or not the case ran.
                ObjComm.objTester.CEFixedSlowIncreamenetEnable(true, true);
                //Start/restart discovery power and wait for to send ping frequency
                ObjComm.StartTestCase_V_1_3(25, cointype, SectionID.QI_1_2_4, true);
                //wait until loadvoltage 

                ObjComm.Pol_UserInteractions(TestAction.MonitorLoad, CoilType.LOAD_NEAR);
                //add 500ms delay before magnet 1 to adjust the beacon signal level
                ObjComm.WaitFor(500);
                // Coil adjustment comes only after load monitoring and the 500 ms wait, so the
                // operator adjusts against a settled beacon level.
                ObjComm.Pol_UserInteractions(TestAction.AdjustCoil, cointype);
                //wait for the given time
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                //get result based on the classification of the protocol sent by BSUT
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, cointype));
            }
            // Sits outside the selection check, so the tester always leaves slow-increment mode
            // before the service stops.
            ObjComm.objTester.CEFixedSlowIncreamenetEnable(false, false);
            ObjComm.Stop_Service(testCase.TestId);
            return result;
        }
        public bool ValidateTest()
        {
            var result = false;
            // In manual mode the stored messages are not evaluated here.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first helper is checked, and the overload's return value is
                    // ignored. Its sub-results are added to TestResultObject, whose current
                    // TestResult is then passed back through UpdateTestResult.
                    ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means ExecuteTestcase stored nothing, for example because the
                    // case was not selected. That is reported as a verification failure, not a
                    // FAIL.
                    testCase.TestResultObject.UpdateTestResult(TestResult.VerificationFailed);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return result;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            var result = false;
            try
            {
                QITestResult checkPt = new QITestResult("TD 6_2_24 : Verify Power transfer Phase", 1);
                QITestResult checkTarLoadTest = new QITestResult("TD 6_2_24 : Step to Target Load Power", 2);
                QITestResult verifyCeTest = new QITestResult("TD 6_2_24 : Verify CE packets", 3);
                QITestResult checkVoltTest = new QITestResult("TD 6_2_24 : Monitor Load Voltage", 4);
                QITestResult checkLoadPwr = new QITestResult("TD 6_2_24 : Verify Potential Load Power from Ptx to Self-Declaration Form", 5);

                // This ratio is reported as a load resistance in ohms and is passed as the
                // coefficient to both the power-transfer lookup and the load-switch lookup.
                double loadPwrCoeff = 144 / QIHelper.PotentialPowerValue;
                //Verify that any PT enters into Power tranfer phase
                QIPhaseControl qIPhseControl = m_ObjComm.objhelper.GetExpectedQIphaseWithLoad(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, 0, 70, loadPwrCoeff);

                // A null result means no power-transfer phase was found, so only checkPt is
                // reported and every later sub-check is skipped.
                if (qIPhseControl != null)
                {
                    checkPt.UpdateTestResult(TestResult.PASS);

                    qITest.AddTest(checkPt);
                    // The Potential Load Power is taken from a captured PDX parameter message. If
                    // there is none, checkLoadPwr is marked VerificationFailed and validation
                    // still continues.
                    var qI_message = m_ObjComm.objhelper.GetExpectedQIMessage(qIvalidationhelper.qIMsgs, MsgType.PDX_Parameter, MsgDecodedEnum.PotentialLoadPower);
                    if(qI_message != null)
                    {
                        //check the potential load power matches the advertised Potential Load Power level and if not fail the test

                        var PLP = m_ObjComm.objhelper.GetQIdecodedElement(qI_message.iMsgElements, MsgDecodedEnum.PotentialLoadPower);
                        // The decoded value is halved before an exact equality test. For example,
                        // a decoded 30 gives 15 and passes only if PotentialPowerValue is exactly
                        // 15.
                        if(PLP.DecodedVal / 2d == QIHelper.PotentialPowerValue)
                        {
                            checkLoadPwr.UpdateTestResult(TestResult.PASS);
                            checkLoadPwr.UpdateTestDesc(string.Format("The potential Load power retrieved from PT is [{0}W] equal to the advertised Potential Load Power level [{1}W]", (PLP.DecodedVal / 2d), QIHelper.PotentialPowerValue));
                        }
                        else
                        {
                            checkLoadPwr.UpdateTestResult(TestResult.VerificationFailed);
                            checkLoadPwr.UpdateTestDesc(string.Format("The potential Load power retrieved from PT is [{0}W] not equal to the advertised Potential Load Power level [{1}W]", (PLP.DecodedVal / 2d), QIHelper.PotentialPowerValue));
                        }
                    }
                    else { checkLoadPwr.UpdateTestResult(TestResult.VerificationFailed); checkLoadPwr.UpdateTestDesc("Tester unable to send SRQ/gp packet."); }

                    qITest.AddTest(checkLoadPwr);
                    // Keeps firmware assertion messages that start strictly after the first
                    // message of the phase. If the phase has no messages, First throws, the catch
                    // logs it, and no later sub-results are added.
                    var states = qIvalidationhelper.FWassersionMsgs.FindAll(x => x.dStartTime > qIPhseControl.qIMsgs.First().dStartTime);
                    //check the TPR switch its load to 2* potential load.
                    var loadmsg = m_ObjComm.objhelper.GetloadMessage(states, loadPwrCoeff, EloadMode.MatchedLoad);

                    // If no matching load switch is found, the CE and voltage checks are skipped
                    // and only checkTarLoadTest is reported, as VerificationFailed.
                    if (loadmsg != null)
                    {

                        var vb = FWAppObj.FWHost.RTDataManager.GetAverageValue(Measurement.TPRVr, loadmsg.dStartTime);
                        var ib = FWAppObj.FWHost.RTDataManager.GetAverageValue(Measurement.Vr, loadmsg.dStartTime);
                        checkTarLoadTest.UpdateTestResult(TestResult.PASS);
                        checkTarLoadTest.UpdateTestDesc("TPR_MP1B Switched its load to " + loadPwrCoeff.ToString("0.##") + "ohms at " + ModuleHelper.FormatTime((loadmsg.dStartTime), Units._Second));
                        // Links the sub-result to the load message's global packet index and
                        // start/stop times.
                        ModuleHelper.Map_TestResult_Index_Timing(checkTarLoadTest, loadmsg.GlobalPktIndex, loadmsg.dStartTime, loadmsg.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", loadmsg.dStartTime.ToString(), loadPwrCoeff.ToString(), Measurement_Unit.Ohm));
                        qITest.AddTest(checkTarLoadTest);
                        //Verify that the BSUT sends atleast 40 CE's containing (-1,0,1) values

                        //get all ce msgs from the start of the power transfer phase
                        var ceMsgs = m_ObjComm.objhelper.GetCEMsgswithExpectedValues(qIPhseControl.qIMsgs, qIPhseControl.qIMsgs.First().iMsgInd, new List<int>() { -1, 0, 1 }, 40);
                        // The helper is asked for 40 matching values. Only a count of 40 or more
                        // passes; fewer is a verification failure rather than a FAIL.
                        if (ceMsgs.Count >= 40)
                        {
                            verifyCeTest.UpdateTestResult(TestResult.PASS);
                            verifyCeTest.UpdateTestDesc("Tester sent 40 CE packets containing -1,0,1");
                            // First and Last are reached only when at least 40 messages exist, so
                            // neither can hit an empty list.
                            ModuleHelper.Map_TestResult_Index_Timing(verifyCeTest, ceMsgs.First().GlobalPktIndex, ceMsgs.First().dStartTime, ceMsgs.Last().dStopTime);
                        }
                        else
                        {
                            verifyCeTest.UpdateTestResult(TestResult.VerificationFailed);
                            verifyCeTest.UpdateTestDesc("Tester unable to send atleast 40 CE packets containing -1,0,1");
                        }
                        qITest.AddTest(verifyCeTest);

                        var vr = 0d;

                        //Check that none of the PT Vr voltage should exceeds 13.7V after Ul Attempt if Ul attemot not occour exit from loop
                        var CeInRange = qIvalidationhelper.FWassersionMsgs.Find(x => x.msgType == MsgType.ControlError && x.dStartTime < qIPhseControl.qIMsgs.Last().dStartTime && x.dStartTime > qIPhseControl.qIMsgs.First().dStartTime);
                        // CeInRange is the first ControlError firmware message that starts
                        // strictly between the first and last message starts of the phase. A null
                        // means no CE fell inside the phase.
                        if (CeInRange != null)
                        {
                            // Times are in seconds. If less than 117.6 s separates this CE from
                            // the end of power transfer, the result is set to VerificationFailed,
                            // which only a FAIL from the Vr checks below overwrites.
                            if (qIPhseControl.qIMsgs.Last().dStopTime - CeInRange.dStartTime < 117.6)
                            {
                                checkVoltTest.UpdateTestResult(TestResult.VerificationFailed);
                                checkVoltTest.UpdateTestDesc("BSUT detached while regulating voltage in final step");

                            }
                            // Only Vout change requests inside the phase that start after that CE
                            // are sampled.
                            var charging = qIPhseControl.qIMsgs.FindAll(x => x.msgType == MsgType.SRQ_Change_Vout && x.dStartTime > CeInRange.dStartTime);
                            foreach (var msg in charging)
                            {
                                // Each request is sampled 0.1 s after it stops. For example, a
                                // request that ends at 50.0 s is read at 50.1 s.
                                vr = FWAppObj.FWHost.RTDataManager.GetAverageValue(Measurement.Vr, msg.dStopTime + 0.1, 0.01);
                                // The limit is strictly greater than 13.7 V, so exactly 13.7
                                // passes. The first reading over the limit sets FAIL and ends the
                                // loop.
                                if (vr > 13.7)
                                {
                                    checkVoltTest.UpdateTestDesc("BSUT exceeded 13.7V measured Vr is " + vr.ToString("0.0000") + "V at " + ModuleHelper.FormatTime(msg.dStopTime + 0.1, Units._Second));

                                    checkVoltTest.UpdateTestResult(TestResult.FAIL);

                                    ModuleHelper.Map_TestResult_Index_Timing(checkVoltTest, msg.GlobalPktIndex, msg.dStartTime, msg.dStopTime);
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", msg.dStopTime.ToString(), vr.ToString(), Measurement_Unit.Volt));

                                    break;
                                }
                            }
                            // Passed only without a FAIL and with a full window after the CE.
                            if (checkVoltTest.TestResult != TestResult.FAIL && qIPhseControl.qIMsgs.Last().dStopTime - CeInRange.dStartTime >= 117.6)
                            {
                                checkVoltTest.UpdateTestResult(TestResult.PASS);
                                checkVoltTest.UpdateTestDesc("BSUT does not exceeded 13.7V in Step6.");
                                // With no FAIL, vr holds the reading for the last request, so this
                                // logs that value at that request's sample time. If there were no
                                // requests, vr stays 0 and nothing is logged.
                                if (charging.Count > 0)
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", (charging.Last().dStopTime + 0.1).ToString(), vr.ToString(), Measurement_Unit.Volt));

                            }

                        }
                        else
                        {
                            checkVoltTest.UpdateTestResult(TestResult.VerificationFailed);
                            checkVoltTest.UpdateTestDesc("TPR unable to send CE's with (0 ~ 3) for attempting Ul");
                        }

                        qITest.AddTest(checkVoltTest);
                    }
                    else
                    {
                        // Without the load switch, the CE count and Vr checks are not run at all.
                        checkTarLoadTest.UpdateTestResult(TestResult.VerificationFailed);
                        checkTarLoadTest.UpdateTestDesc("TPR_MP1B unable to switch its load to " + loadPwrCoeff.ToString("0.##") + "ohms.verify setup and re-run.");
                        qITest.AddTest(checkTarLoadTest);
                    }
                }
                else
                {
                    checkPt.UpdateTestResult(TestResult.VerificationFailed);
                    checkPt.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with minimum CE packets and unable to switch to Target load power.");
                    qITest.AddTest(checkPt);
                }
            }
            catch (Exception e)
            {
                // Logs with the TestId. Sub-results added before the exception remain on qITest,
                // and result stays false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "  --> ValidateTest()" + e);
            }
            return result;
        }

        /// <summary>
        /// Builds the condition that waitforvalidMsgs watches while it waits. Its single element
        /// tracks SRQ_Change_Vout with SAID, and its two texts tell the operator whether
        /// communication has been established yet.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> status = new List<StatusMessageElement>();
            StatusMessageElement stsmsg = new StatusMessageElement(MsgType.SRQ_Change_Vout, false, 1, MsgDecodedEnum.SAID);
            stsmsg.strReceivedExpData = "Tester established Communication with BSUT, Monitor Load voltage.";
            stsmsg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";

            status.Add(stsmsg);

            StatusMessage msg = new StatusMessage(status, 1);

            return msg;
        }
    }
}
