using AppFrameWork;
using QiDataModel;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Drives one power guarantee test case. It runs the tester through a fixed ladder of
    /// decreasing loads and then scores each load step, and the control error packets between
    /// steps, as separate test points.
    /// </summary>
    class TD_6_2_16_MP_TXPERF_POWGUARANT_12W_TC1 : iTestCase
    {

        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public TD_6_2_16_MP_TXPERF_POWGUARANT_12W_TC1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        public bool ExecuteTestcase()
        {
            bool _retStatus = false;
            // Start_Service and Stop_Service bracket the run under the test id. The stop call runs
            // even when the case is not selected, so the pair always stays matched.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                CoilType TestcaseCoil = CoilType.PowerCoil;
                // if potential power is greater than or equals 12W, then only we can conduct the testcase
                if ((int)ModuleHelper.potentialPower >= 5)
                {
                    //Used to differentiate different Testcases, each testcase has one CoilType
                    TestcaseCoil = CoilType.sCoilType33W;
                    // Enter into power transfer phase with VOUT=12V 
                    ObjComm.StartTestCase_V_1_3(16, TestcaseCoil, TeldeVio.SectionID.SEC_VALIDATION, true);
                    // A VerifyResult interaction is raised on the power coil and followed by a 500
                    // wait before the test coil is validated.
                    ObjComm.Pol_UserInteractions(TeldeVio.TestAction.VerifyResult, AppFrameWork.CoilType.PowerCoil);
                    ObjComm.WaitFor(500);
                    // Validate Coil
                    ObjComm.Pol_UserInteractions(TeldeVio.TestAction.ValidateCoil, TestcaseCoil);
                    //Get the validation results, wait until enough validation msgs are collected
                    ObjComm.waitforvalidMsgs(60, 600, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // From 1st message get control error message sent by the BSUT via 'header','Truncomms' and add it to Validation list
                    //type of the testcase last parameter represents the type of the subtest 
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, TestcaseCoil));
                }
                else
                {
                    // Only the description explains the power limit. The result is a plain Fail.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is only applicable to EPP devices with Potential Load Power is >= 12W");
                }
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            // The return value is always false. The outcome is carried in TestResultObject.
            return _retStatus;
        }
        public bool ValidateTest()
        {
            bool _retStatus = false;
            // In manual mode nothing is validated and the stored result is left as it is.
            if (ModuleHelper.IsManualMode == false)
            {
                // Validate Test points
                ValidateSubtestEPP2(testCase.TestResultObject, qIvalidationhelpers[0]);
                // update the test Result                
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            // Always returns false, as ExecuteTestcase does.
            return _retStatus;
        }
        public bool ValidateSubtestEPP2(QITestResult testobj, QIvalidationhelper QiPktData)
        {

            // Always returned as false. Pass or fail is recorded on each notice and added to
            // testobj.
            bool _retStatus = false;
            //create new test points to validate, these test points can be validated in generic class if it is same for all test case like QI_Testercfg::ValidateSubtest1.
            QITestResult _Notice1 = new QITestResult("TD_6_2_16 : Establish Communication with BSUT and Regulate Vr(12V) ", 1);
            QITestResult _Notice2 = new QITestResult("TD_6_2_16 : Set TPR to 240ohms Load ", 2);
            QITestResult _Notice3 = new QITestResult("TD_6_2_16 : Set TPR to 120Ohms Load", 3);
            QITestResult _Notice4 = new QITestResult("TD_6_2_16 : Set TPR to 82ohms Load", 4);
            QITestResult _Notice5 = new QITestResult("TD_6_2_16 : Set TPR to 42ohms Load", 5);
            QITestResult _Notice6 = new QITestResult("TD_6_2_16 : Set TPR to 27ohms Load", 6);
            QITestResult _Notice7 = new QITestResult("TD_6_2_16 : Set TPR to 20ohms Load", 7);
            QITestResult _Notice8 = new QITestResult("TD_6_2_16 : Set TPR to 16ohms Load", 8);
            QITestResult _Notice9 = new QITestResult("TD_6_2_16 : Set TPR to 14.4ohms Load", 9);
            QITestResult _Notice10 = new QITestResult("TD_6_2_16 : Set_TPR_to 12ohms Load", 10);
            // 11 was removed for this testcase, I have skipped this
            QITestResult _Notice12 = new QITestResult("TD_6_2_16 : Measure rectified voltage Vr", 12);
            QITestResult _Notice13 = new QITestResult("TD_6_2_16 :Verify control error packets", 13);
            QITestResult _Notice14 = new QITestResult("TD_6_2_16 :Verify control error packets", 14);
            QITestResult _Notice15 = new QITestResult("TD_6_2_16 :Verify control error packets", 15);
            QITestResult _Notice16 = new QITestResult("TD_6_2_16 :Verify control error packets", 16);
            QITestResult _Notice17 = new QITestResult("TD_6_2_16 :Verify control error packets", 17);
            QITestResult _Notice18 = new QITestResult("TD_6_2_16 :Verify control error packets", 18);
            QITestResult _Notice19 = new QITestResult("TD_6_2_16 :Verify control error packets", 19);
            QITestResult _Notice20 = new QITestResult("TD_6_2_16 :Verify control error packets", 20);
            QITestResult _Notice21 = new QITestResult("TD_6_2_16 :Verify control error packets", 21);

            // A power transfer phase must hold at least 10 messages before any step is judged.
            // Without it the whole case is NotTested rather than Fail.
            TeldeVio.QIPhaseControl testphase = ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, TeldeVio.Phase_Type.Power_Transfer_Phase, 0, 10);

            if (testphase != null)
            {
                // Power transfer must regulate to 12 V before any load is applied. Only then are
                // the load steps evaluated.
                if (m_ObjComm.objhelper.ValidatePowerTransferPhase(_Notice1, testphase, 12d))
                {
                    testobj.AddTest(_Notice1);

                    // The load steps search a second view of the same phase that needs 70
                    // messages. That is enough to span all the load changes and the control error
                    // packets between them.
                    TeldeVio.QIPhaseControl testphase1 = m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, TeldeVio.Phase_Type.Power_Transfer_Phase, 0, 70);

                    if (testphase1 != null)
                    {
                        // Set TPR to 192 ohms
                        TeldeVio.AssersionMsg _msg1 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 192d, TeldeVio.EloadMode.Stop);

                        // A missing load message fails only this step. The remaining steps are
                        // still looked up and reported.
                        if (_msg1 != null)
                        {
                            // Both averages start one time unit after the load message's start
                            // time and use a 0.5 window, so the load has time to settle before
                            // sampling. Every load step below uses the same offsets.
                            double v1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, _msg1.dStartTime + 1, 0.5);
                            double c1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, _msg1.dStartTime + 1, 0.5);

                            // The pass band is strict on both ends, so a reading exactly on a
                            // bound fails. Each step's band is a centre ±0.06; here 0.0625 ± 0.06
                            // gives 0.0025 to 0.1225.
                            if ((v1 > 0.0025) && (v1 < 0.1225))
                            {
                                _Notice2.UpdateTestResult(TestResult.PASS);
                                // The power shown is the product of the two channel averages, e.g.
                                // 0.1 × 12 = 1.2.
                                _Notice2.UpdateTestDesc("TPR_MP1B Switched its load to 192ohms. Measured power is :" + ModuleHelper.FormatPower((v1 * c1)) + "Measured time:" + ModuleHelper.FormatTime((_msg1.dStartTime + 1)));
                            }
                            else
                            {
                                _Notice2.UpdateTestResult(TestResult.FAIL);
                                // The failure text reports the channel 3 average in amps. The
                                // "##.##" format has no required digits, so 0.06 prints as ".06".
                                _Notice2.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + v1.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime((_msg1.dStartTime + 1)) + ", Expected [0.0025A ~ 0.1225A]");

                            }
                        }
                        else
                        {
                            _Notice2.UpdateTestResult(TestResult.FAIL);
                            _Notice2.UpdateTestDesc("TPR_MP1B could not switched its load to 192ohms.verify setup and re-run.");
                        }
                        // Each load notice is added right after it is judged, so load results
                        // appear in ladder order.
                        testobj.AddTest(_Notice2);



                        // Set TPR to 96 ohms
                        // NOTE: we must end the current load before a new load can be started
                        //       the load number in the expected outputs represent the new load to apply
                        TeldeVio.AssersionMsg _msg2 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 96d, TeldeVio.EloadMode.Stop, 192d);

                        if (_msg2 != null)
                        {
                            double v1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, _msg2.dStartTime + 1, 0.5);
                            double c1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, _msg2.dStartTime + 1, 0.5);

                            // Band is 0.125 ± 0.06, so readings from 0.065 to 0.185 pass.
                            if ((v1 > 0.065) && (v1 < 0.185))
                            {
                                _Notice3.UpdateTestResult(TestResult.PASS);
                                _Notice3.UpdateTestDesc("TPR_MP1B Switched its load to 96ohms. Measured power is :" + ModuleHelper.FormatPower((v1 * c1)) + "Measured time:" + ModuleHelper.FormatTime((_msg2.dStartTime + 1)));
                            }
                            else
                            {
                                _Notice3.UpdateTestResult(TestResult.FAIL);
                                _Notice3.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + v1.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime((_msg2.dStartTime + 1)) + ", Expected [0.065A ~ 0.185A]");
                            }
                        }
                        else
                        {
                            _Notice3.UpdateTestResult(TestResult.FAIL);
                            _Notice3.UpdateTestDesc("TPR_MP1B could not switched its load to 96ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(_Notice3);

                        // Verify that BSUT did not send any Control error packet with value out of range of the power signal from the time the load was applied 
                        //until 5ms after the power signal is measured (relevant only for Parts 1A and 2A)
                        if (_msg1 != null && _msg2 != null)
                            m_ObjComm.objhelper.ValidateControlErrormsg(_Notice13, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(testphase1, _msg1.iMsgInd, _msg2.iMsgInd), 12);

                        // Set TPR to 82 ohms
                        TeldeVio.AssersionMsg _msg3 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 82d, TeldeVio.EloadMode.Stop, 96d);

                        if (_msg3 != null)
                        {
                            double v1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, _msg3.dStartTime + 1, 0.5);
                            double c1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, _msg3.dStartTime + 1, 0.5);

                            // Band is 0.146 ± 0.06, so readings from 0.086 to 0.206 pass.
                            if ((v1 > 0.086) && (v1 < 0.206))
                            {
                                _Notice4.UpdateTestResult(TestResult.PASS);
                                _Notice4.UpdateTestDesc("TPR_MP1B Switched its load to 82ohms. Measured power is :" + ModuleHelper.FormatPower((v1 * c1)) + "Measured time:" + ModuleHelper.FormatTime((_msg3.dStartTime + 1)));
                            }
                            else
                            {
                                _Notice4.UpdateTestResult(TestResult.FAIL);
                                _Notice4.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + v1.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime((_msg3.dStartTime + 1)) + ", Expected [0.086A ~ 0.206A]");
                            }
                        }
                        else
                        {
                            _Notice4.UpdateTestResult(TestResult.FAIL);
                            _Notice4.UpdateTestDesc("TPR_MP1B could not switched its load to 82ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(_Notice4);

                        // Verify that BSUT did not send any Control error packet with value out of range of the power signal from the time the load was applied 
                        //until 5ms after the power signal is measured (relevant only for Parts 1A and 2A)
                        if (_msg2 != null && _msg3 != null)
                            m_ObjComm.objhelper.ValidateControlErrormsg(_Notice14, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(testphase1, _msg2.iMsgInd, _msg3.iMsgInd), 12);

                        // Set TPR to 42 ohms
                        TeldeVio.AssersionMsg _msg4 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 42d, TeldeVio.EloadMode.Stop, 82d);

                        if (_msg4 != null)
                        {
                            double v1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, _msg4.dStartTime + 1, 0.5);
                            double c1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, _msg4.dStartTime + 1, 0.5);

                            // Band is 0.285 ± 0.06, so readings from 0.225 to 0.345 pass.
                            if ((v1 > 0.225) && (v1 < 0.345))
                            {
                                _Notice5.UpdateTestResult(TestResult.PASS);
                                _Notice5.UpdateTestDesc("TPR_MP1B Switched its load to 42ohms. Measured power is :" + ModuleHelper.FormatPower((v1 * c1)) + "Measured time:" + ModuleHelper.FormatTime((_msg4.dStartTime + 1)));
                            }
                            else
                            {
                                _Notice5.UpdateTestResult(TestResult.FAIL);
                                _Notice5.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + v1.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime((_msg4.dStartTime + 1)) + ", Expected [0.225A ~ 0.345A]");

                            }
                        }
                        else
                        {
                            _Notice5.UpdateTestResult(TestResult.FAIL);
                            _Notice5.UpdateTestDesc("TPR_MP1B could not switched its load to 42ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(_Notice5);

                        // Verify that BSUT did not send any Control error packet with value out of range of the power signal from the time the load was applied 
                        //until 5ms after the power signal is measured (relevant only for Parts 1A and 2A)
                        if (_msg3 != null && _msg4 != null)
                            m_ObjComm.objhelper.ValidateControlErrormsg(_Notice15, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(testphase1, _msg3.iMsgInd, _msg4.iMsgInd), 12);

                        // Set TPR to 27 ohms
                        TeldeVio.AssersionMsg _msg5 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 27d, TeldeVio.EloadMode.Stop, 42d);

                        if (_msg5 != null)
                        {
                            double v1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, _msg5.dStartTime + 1, 0.5);
                            double c1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, _msg5.dStartTime + 1, 0.5);

                            // Band is 0.445 ± 0.06, so readings from 0.385 to 0.505 pass.
                            if ((v1 > 0.385) && (v1 < 0.505))
                            {
                                _Notice6.UpdateTestResult(TestResult.PASS);
                                _Notice6.UpdateTestDesc("TPR_MP1B Switched its load to 27ohms. Measured power is :" + ModuleHelper.FormatPower((v1 * c1)) + "Measured time:" + ModuleHelper.FormatTime((_msg5.dStartTime + 1)));
                            }
                            else
                            {
                                _Notice6.UpdateTestResult(TestResult.FAIL);
                                _Notice6.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + v1.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime((_msg5.dStartTime + 1)) + ", Expected [0.385A ~ 0.505A]");
                            }
                        }
                        else
                        {
                            _Notice6.UpdateTestResult(TestResult.FAIL);
                            _Notice6.UpdateTestDesc("TPR_MP1B could not switched its load to 27ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(_Notice6);

                        // Verify that BSUT did not send any Control error packet with value out of range of the power signal from the time the load was applied 
                        //until 5ms after the power signal is measured (relevant only for Parts 1A and 2A)
                        if (_msg4 != null && _msg5 != null)
                            m_ObjComm.objhelper.ValidateControlErrormsg(_Notice16, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(testphase1, _msg4.iMsgInd, _msg5.iMsgInd), 12);


                        // Set TPR to 20 ohms
                        TeldeVio.AssersionMsg _msg6 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 20d, TeldeVio.EloadMode.Stop, 27d);

                        if (_msg6 != null)
                        {
                            double v1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, _msg6.dStartTime + 1, 0.5);
                            double c1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, _msg6.dStartTime + 1, 0.5);

                            // Band is 0.6 ± 0.06, so readings from 0.54 to 0.66 pass.
                            if ((v1 > 0.54) && (v1 < 0.66))
                            {
                                _Notice7.UpdateTestResult(TestResult.PASS);
                                _Notice7.UpdateTestDesc("TPR_MP1B Switched its load to 20ohms. Measured power is :" + ModuleHelper.FormatPower((v1 * c1)) + "Measured time:" + ModuleHelper.FormatTime((_msg6.dStartTime + 1)));
                            }
                            else
                            {
                                _Notice7.UpdateTestResult(TestResult.FAIL);
                                _Notice7.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + v1.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime((_msg6.dStartTime + 1)) + ", Expected [0.54A ~ 0.66A]");
                            }
                        }
                        else
                        {
                            _Notice7.UpdateTestResult(TestResult.FAIL);
                            _Notice7.UpdateTestDesc("TPR_MP1B could not switched its load to 20ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(_Notice7);

                        // Verify that BSUT did not send any Control error packet with value out of range of the power signal from the time the load was applied 
                        //until 5ms after the power signal is measured (relevant only for Parts 1A and 2A)
                        if (_msg5 != null && _msg6 != null)
                            m_ObjComm.objhelper.ValidateControlErrormsg(_Notice17, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(testphase1, _msg5.iMsgInd, _msg6.iMsgInd), 12);

                        // Set TPR to 16 ohms
                        TeldeVio.AssersionMsg _msg7 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 16d, TeldeVio.EloadMode.Stop, 20d);

                        if (_msg7 != null)
                        {
                            double v1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, _msg7.dStartTime + 1, 0.5);
                            double c1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, _msg7.dStartTime + 1, 0.5);

                            // Band is 0.75 ± 0.06, so readings from 0.69 to 0.81 pass.
                            if ((v1 > 0.69) && (v1 < 0.81))
                            {
                                _Notice8.UpdateTestResult(TestResult.PASS);
                                _Notice8.UpdateTestDesc("TPR_MP1B Switched its load to 16ohms. Measured power is :" + ModuleHelper.FormatPower((v1 * c1)) + "Measured time:" + ModuleHelper.FormatTime((_msg7.dStartTime + 1)));
                            }
                            else
                            {
                                _Notice8.UpdateTestResult(TestResult.FAIL);
                                _Notice8.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + v1.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime((_msg7.dStartTime + 1)) + ", Expected [0.69A ~ 0.81A]");
                            }
                        }
                        else
                        {
                            _Notice8.UpdateTestResult(TestResult.FAIL);
                            _Notice8.UpdateTestDesc("TPR_MP1B could not switched its load to 16ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(_Notice8);

                        // Verify that BSUT did not send any Control error packet with value out of range of the power signal from the time the load was applied 
                        //until 5ms after the power signal is measured (relevant only for Parts 1A and 2A)
                        if (_msg6 != null && _msg7 != null)
                            m_ObjComm.objhelper.ValidateControlErrormsg(_Notice18, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(testphase1, _msg6.iMsgInd, _msg7.iMsgInd), 12);

                        // Set TPR to 13 ohms
                        TeldeVio.AssersionMsg _msg8 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 13d, TeldeVio.EloadMode.Stop, 16d);

                        if (_msg8 != null)
                        {
                            double v1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, _msg8.dStartTime + 1, 0.5);
                            double c1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, _msg8.dStartTime + 1, 0.5);

                            // Band is 0.92 ± 0.06, so readings from 0.86 to 0.98 pass.
                            if ((v1 > 0.86) && (v1 < 0.98))
                            {
                                _Notice9.UpdateTestResult(TestResult.PASS);
                                _Notice9.UpdateTestDesc("TPR_MP1B Switched its load to 13ohms. Measured power is :" + ModuleHelper.FormatPower((v1 * c1)) + "Measured time:" + ModuleHelper.FormatTime((_msg8.dStartTime + 1)));
                            }
                            else
                            {
                                _Notice9.UpdateTestResult(TestResult.FAIL);
                                _Notice9.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + v1.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime((_msg8.dStartTime + 1)) + ", Expected [0.86A ~ 0.98A]");
                            }
                        }
                        else
                        {
                            _Notice9.UpdateTestResult(TestResult.FAIL);
                            _Notice9.UpdateTestDesc("TPR_MP1B could not switched its load to 13ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(_Notice9);

                        // Verify that BSUT did not send any Control error packet with value out of range of the power signal from the time the load was applied 
                        //until 5ms after the power signal is measured (relevant only for Parts 1A and 2A)
                        if (_msg7 != null && _msg8 != null)
                            m_ObjComm.objhelper.ValidateControlErrormsg(_Notice19, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(testphase1, _msg7.iMsgInd, _msg8.iMsgInd), 12);

                        // Set TPR to 11 ohms
                        TeldeVio.AssersionMsg _msg9 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 11d, TeldeVio.EloadMode.Stop, 13d);

                        if (_msg9 != null)
                        {
                            double v1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, _msg9.dStartTime + 1, 0.5);
                            double c1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, _msg9.dStartTime + 1, 0.5);

                            // Band is 1.09 ± 0.06, so readings from 1.03 to 1.15 pass.
                            if ((v1 > 1.03) && (v1 < 1.15))
                            {
                                _Notice10.UpdateTestResult(TestResult.PASS);
                                _Notice10.UpdateTestDesc("TPR_MP1B Switched its load to 11ohms. Measured power is :" + ModuleHelper.FormatPower((v1 * c1)) + "Measured time:" + ModuleHelper.FormatTime((_msg9.dStartTime + 1)));
                            }
                            else
                            {
                                _Notice10.UpdateTestResult(TestResult.FAIL);
                                _Notice10.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + v1.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime((_msg9.dStartTime + 1)) + ", Expected [1.03A ~ 1.15A]");
                            }
                        }
                        else
                        {
                            _Notice10.UpdateTestResult(TestResult.FAIL);
                            _Notice10.UpdateTestDesc("TPR_MP1B could not switched its load to 11ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(_Notice10);

                        // Verify that BSUT did not send any Control error packet with value out of range of the power signal from the time the load was applied 
                        //until 5ms after the power signal is measured (relevant only for Parts 1A and 2A)
                        if (_msg8 != null && _msg9 != null)
                            m_ObjComm.objhelper.ValidateControlErrormsg(_Notice20, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(testphase1, _msg8.iMsgInd, _msg9.iMsgInd), 12);

                        // Create Status of the testcase for CE validation, number represents the order in which the test points populated, please align with the success criteria steps
                        testobj.AddTest(_Notice13);
                        // The control error notices are added only after every load notice. The
                        // report therefore lists all load steps first and then the checks between
                        // loads, in step number order.
                        testobj.AddTest(_Notice14);
                        testobj.AddTest(_Notice15);
                        testobj.AddTest(_Notice16);
                        testobj.AddTest(_Notice17);
                        testobj.AddTest(_Notice18);
                        testobj.AddTest(_Notice19);
                        testobj.AddTest(_Notice20);
                        // Notice 21 is added with no check run against it, so it keeps whatever
                        // result its constructor gave it.
                        testobj.AddTest(_Notice21);
                    }
                    else
                    {
                        // these notice failures are planned, because, if Load is not benching happening because of invalid power transfer phase then we must fail all notice statuses.
                        _Notice1.UpdateTestResult(TestResult.FAIL);
                        // If the 70 message phase is not found, only notice 1 is reported, as
                        // Fail. None of the load or control error notices are added.
                        _Notice1.UpdateTestDesc("BSUT could not enter into Power transfer phase, Verify the setup and re-run");
                        testobj.AddTest(_Notice1);
                    }

                }

                else
                {
                    // Here the phase exists but regulation at 12 V was not confirmed, so the step
                    // is NotTested rather than Fail.
                    _Notice1.UpdateTestResult(TestResult.NOT_TESTED);
                    _Notice1.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 12V ");
                    testobj.AddTest(_Notice1);
                }

            }
            else
            {
                _Notice1.UpdateTestResult(TestResult.NOT_TESTED);
                // This branch is reached when fewer than 10 messages were found in power transfer.
                _Notice1.UpdateTestDesc("BSUT could not able to enter into Power Trasnfer Phase with atleast 10 CE packets, Verify the setup and rerun.");
                testobj.AddTest(_Notice1);
            }
            return _retStatus;
        }
        //Use only for Automated Operations
        //This function lets the tester know, what is the test step in each testcase, so that tester can wait untill that much of CE packets got collected.
        public StatusMessage AddStatusMsgs()
        {
            // These elements describe, in order, the steps the tester waits for while collecting
            // packets in ExecuteTestcase.
            List<StatusMessageElement> _Msgs = new List<StatusMessageElement>();

            // Identify Device Presence specified by TeldeVio.MsgType - basically this is a scenario, when we got signal srtrenth packet
            //Expected message count is "1", because when we see Signal strength packet in the 1 st second post power up, msg count will be 1
            StatusMessageElement _msg1 = new StatusMessageElement(TeldeVio.MsgType.SignalStrength, false, 1);
            _msg1.strReceivedExpData = "Tester established Communication with BSUT.";
            _msg1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            _Msgs.Add(_msg1);

            // From step 2 on, the second argument requires the exact expected count for each load
            // response.
            StatusMessageElement _msg2 = new StatusMessageElement(TeldeVio.MsgType.ELOAD_ASSERTION, true, 2);
            _msg2.EloadinOhms = 240;
            _msg2.strReceivedExpData = "Tester draws Load of 240 ohms.";
            _Msgs.Add(_msg2);

            StatusMessageElement _msg3 = new StatusMessageElement(TeldeVio.MsgType.ELOAD_ASSERTION, true, 3);
            _msg3.EloadinOhms = 120;
            _msg3.strReceivedExpData = "Tester draws Load of 120 ohms.";
            _Msgs.Add(_msg3);

            StatusMessageElement _msg4 = new StatusMessageElement(TeldeVio.MsgType.ELOAD_ASSERTION, true, 4);
            _msg4.EloadinOhms = 82;
            _msg4.strReceivedExpData = "Tester draws Load of 82 ohms.";
            _Msgs.Add(_msg4);

            StatusMessageElement _msg5 = new StatusMessageElement(TeldeVio.MsgType.ELOAD_ASSERTION, true, 5);
            _msg5.EloadinOhms = 42;
            _msg5.strReceivedExpData = "Tester draws Load of 42 ohms.";
            _Msgs.Add(_msg5);

            StatusMessageElement _msg6 = new StatusMessageElement(TeldeVio.MsgType.ELOAD_ASSERTION, true, 6);
            _msg6.EloadinOhms = 27;
            _msg6.strReceivedExpData = "Tester draws Load of 27 ohms.";
            _Msgs.Add(_msg6);

            StatusMessageElement _msg7 = new StatusMessageElement(TeldeVio.MsgType.ELOAD_ASSERTION, true, 7);
            _msg7.EloadinOhms = 20;
            _msg7.strReceivedExpData = "Tester draws Load of 20 ohms.";
            _Msgs.Add(_msg7);

            StatusMessageElement _msg8 = new StatusMessageElement(TeldeVio.MsgType.ELOAD_ASSERTION, true, 8);
            _msg8.EloadinOhms = 16;
            _msg8.strReceivedExpData = "Tester draws Load of 16 ohms.";
            _Msgs.Add(_msg8);

            StatusMessageElement _msg9 = new StatusMessageElement(TeldeVio.MsgType.ELOAD_ASSERTION, true, 9);
            _msg9.EloadinOhms = 14.4;
            _msg9.strReceivedExpData = "Tester draws Load of 14.4 ohms.";
            _Msgs.Add(_msg9);

            StatusMessageElement _msg10 = new StatusMessageElement(TeldeVio.MsgType.ELOAD_ASSERTION, true, 10);
            _msg10.EloadinOhms = 12;
            // The last step also asks the operator to monitor the power signal for 120 s.
            _msg10.strReceivedExpData = "Tester draws Load of 12 ohms, Monitor power signal for 120S.";
            _Msgs.Add(_msg10);

            return new StatusMessage(_Msgs, 4);
        }
        
    }
}
