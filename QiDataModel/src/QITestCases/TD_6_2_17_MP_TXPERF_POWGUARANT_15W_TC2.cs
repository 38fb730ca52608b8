/*
 * Runs and grades one power-guarantee test case. ExecuteTestcase works only at the 7.5 W
 * potential-power setting: it starts the tester on the MP2 coil, pings on SPP, resyncs on MP2 and
 * waits for the status messages from AddStatusMsgs, which are a ping and then ten load steps from
 * 192 down to 9.6 ohms. It stores the recording as a QIvalidationhelper in a list shared with
 * ValidateTest, so it must run first. ValidateSubtestEPP2 grades that recording (power transfer
 * phase, current after each load switch, control error packets between switches, final rectified
 * voltage), each check being a subtest on the result object.
 */
using System.Collections.Generic;
using AppFrameWork;
using TelroTra;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Implements iTestCase; testCase must be set before ExecuteTestcase or ValidateTest is called,
    /// since both read TestId or TestResultObject from it without a null check.
    /// </summary>
    class TD_6_2_17_MP_TXPERF_POWGUARANT_15W_TC2 : iTestCase
    {
        /// <summary>
        /// Backed by testObj, which starts null and is only filled through this setter.
        /// </summary>
        public TestCaseDetails testCase
        {
            get
            {
                return this.testObj;
            }

            set
            {
                this.testObj = value;
            }
        }
        /// <summary>
        /// Communication object behind every tester call; ValidateSubtestEPP2 reaches it both
        /// through this field and through the ObjComm property, so replacing it through the setter
        /// changes both paths.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Recorded sessions; an entry is added only when ExecuteTestcase reaches the 7.5 W branch,
        /// and ValidateTest reads only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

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
        /// Returns the same list instance the class writes to, so a caller that replaces it also
        /// changes what ValidateTest reads.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation = value;
            }
        }

        /// <summary>
        /// Takes the comm configuration from QI_TesterCommCfg.GetTesterCommCfgObject, called with
        /// false. The helper list starts empty and is filled only by ExecuteTestcase.
        /// </summary>
        public TD_6_2_17_MP_TXPERF_POWGUARANT_15W_TC2()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// All work sits between Start_Service and Stop_Service, both keyed by the test id string.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetStatus = false;
            // Called before the selection check, so the service also starts for unselected cases.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // Unselected cases go straight to Stop_Service: no result is written and no helper is
            // added.
            if (testCase.TestResultObject.m_IsSelected)
            {
                CoilType coilType = CoilType.SPP;
                // Only the Watt_7_5 setting runs the session. Any other setting fails the case at
                // once and adds no helper, which leaves the list empty for ValidateTest.
                if (ModuleHelper.potentialPower == PotentialPower.Watt_7_5)
                {
                    coilType = CoilType.MP2;
                    // Starts the case on the MP2 coil, passing the coil once cast to int and once
                    // as the enum, with SECTION_5_1_4 and false.
                    ObjComm.StartTestCase_V_1_3((int)(coilType), coilType, SectionID.SECTION_5_1_4, false);
                    // The ping is sent on SPP and the resync below on MP2. WaitFor(500) separates
                    // the two actions, so keep ping, wait, resync in this order.
                    ObjComm.Pol_UserInteractions(TestAction.PING, CoilType.SPP);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.RESYNC, CoilType.MP2);
                    // Blocks on the element list from AddStatusMsgs, with 60, 600 and the current
                    // iFWmsupdateCount. The messages then returned by Getupdatedmsgs become one
                    // helper tagged NONE and MP2.
                    ObjComm.waitforvalidMsgs(60, 600, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));
                }
                else
                {
                    // The case fails without any coil activity, and this description is the only
                    // explanation the report carries.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is only applicable to EPP devices with Potential Load Power is >= 12W", -1);
                }


            }
            // Runs on every path, including unselected and inapplicable cases, so each
            // Start_Service call is paired with a stop.
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bRetStatus;
        }
        public bool ValidateTest()
        {
            bool bRetStatus = false;
            // In manual mode grading is skipped entirely and no subtests are added.
            if (!ModuleHelper.IsManualMode)
            {
                // Grades the helper stored by ExecuteTestcase. The list must hold at least one
                // entry, which only the 7.5 W branch adds, and any later entries are ignored.
                ValidateSubtestEPP2(testCase.TestResultObject, qIvalidationhelpers[0]);
                // Writes the object's current TestResult back through UpdateTestResult once all
                // subtests from ValidateSubtestEPP2 are in place.
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }

            return bRetStatus;
        }
        /// <summary>
        /// Grades one recorded session into at most 21 subtests on testobj. Subtest 1 gates the
        /// rest: it needs a power transfer phase found with argument 10, a passing phase check with
        /// 12.0 and 5, and a second phase found with 70. Subtests 2 to 11 check the current after
        /// each load switch, 13 to 21 check control error packets between consecutive switches, and
        /// 12 checks Vr after the last switch. The QiPktData fields used are QIPhaseControl,
        /// FWassersionMsgs and allmgs.
        /// </summary>
        public bool ValidateSubtestEPP2(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool bRetstatus = false;
            // All subtests are built up front with fixed titles and numbers. Only those passed to
            // AddTest reach testobj, so on an early exit the rest are dropped.
            QITestResult subTest1 = new QITestResult("TD_6_2_17 : Establish Communication with BSUT and Regulate Vr(12V) ", 01);
            QITestResult subTest2 = new QITestResult("TD_6_2_17 : Set TPR to 192ohms Load ", 02);
            QITestResult subTest3 = new QITestResult("TD_6_2_17 : Set TPR to 96ohms Load", 03);
            QITestResult subTest4 = new QITestResult("TD_6_2_17 : Set TPR to 82ohms Load", 04);
            QITestResult subTest5 = new QITestResult("TD_6_2_17 : Set TPR to 42ohms Load", 05);
            QITestResult subTest6 = new QITestResult("TD_6_2_17 : Set TPR to 27ohms Load", 06);
            QITestResult subTest7 = new QITestResult("TD_6_2_17 : Set TPR to 20ohms Load", 07);
            QITestResult subTest8 = new QITestResult("TD_6_2_17 : Set TPR to 16ohms Load", 08);
            QITestResult subTest9 = new QITestResult("TD_6_2_17 : Set TPR to 13ohms Load", 09);
            QITestResult subTest10 = new QITestResult("TD_6_2_17 : Set TPR to 11ohms Load", 10);
            QITestResult subTest11 = new QITestResult("TD_6_2_17 : Set TPR to 9.6ohms Load", 11);
            QITestResult subTest12 = new QITestResult("TD_6_2_17 : Measure rectified voltage Vr", 12);
            // Subtests 13 to 21 share one title and differ only by number. Each covers the span
            // between two consecutive load switches: 192 to 96 ohms for 13, up to 11 to 9.6 ohms
            // for 21.
            QITestResult subTest13 = new QITestResult("TD_6_2_17 : Verify control error packets", 13);
            QITestResult subTest14 = new QITestResult("TD_6_2_17 : Verify control error packets", 14);
            QITestResult subTest15 = new QITestResult("TD_6_2_17 : Verify control error packets", 15);
            QITestResult subTest16 = new QITestResult("TD_6_2_17 : Verify control error packets", 16);
            QITestResult subTest17 = new QITestResult("TD_6_2_17 : Verify control error packets", 17);
            QITestResult subTest18 = new QITestResult("TD_6_2_17 : Verify control error packets", 18);
            QITestResult subTest19 = new QITestResult("TD_6_2_17 : Verify control error packets", 19);
            QITestResult subTest20 = new QITestResult("TD_6_2_17 : Verify control error packets", 20);
            QITestResult subTest21 = new QITestResult("TD_6_2_17 : Verify control error packets", 21);


            // A null result means no power transfer phase was found with arguments 0 and 10.
            // Subtest 1 is then reported as not conclusive and nothing else is graded.
            QIPhaseControl qI_Phase_Control = ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.POWER_TRANS, 0, 10);
            if (qI_Phase_Control != null)
            {
                // When this check fails, subtest 1 is again not conclusive. Only a null from the
                // second phase search below turns it into a fail.
                if (m_ObjComm.objhelper.ValidatePowerTransferPhase(subTest1, qI_Phase_Control, 12.0, 5))
                {
                    // Added with whatever result ValidatePowerTransferPhase wrote to it, before
                    // any load step runs.
                    testobj.AddTest(subTest1);
                    // The same search with 70 in place of 10. The phase it returns is used for all
                    // nine control error steps, not only the 192 ohm one.
                    QIPhaseControl qI_Phase_Ctrl_Power_with_current_192Ohms = m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.POWER_TRANS, 0, 70);
                    if (qI_Phase_Ctrl_Power_with_current_192Ohms != null)
                    {
                        //TPR MP1B apply load using RD170
                        AssersionMsg testAssersionMsg192ohms = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 192, EloadMode.RD170);
                        // A null message means no switch to 192 ohms was found among the firmware
                        // assertion messages. This step fails, and subtest 13 fails too because
                        // its window starts at this message.
                        if (testAssersionMsg192ohms != null)
                        {
                            // Current and rectified voltage are averaged with identical arguments,
                            // starting one unit after the switch's dStartTime with 0.5 as the last
                            // argument. This places the readings after the switch, and their
                            // product below is a power.
                            double igain = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.PING_BACK_AVERAGE_CURRENT, (testAssersionMsg192ohms.dStartTime + 1), 0.5);
                            double vrect = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.RECT_AVERAGE_VOLT, testAssersionMsg192ohms.dStartTime + 1, 0.5);
                            // The window is 12 divided by the load, plus or minus 0.06 A, with
                            // both ends exclusive: 12/192 = 0.0625 gives 0.0025 to 0.1225. The
                            // same rule sets the windows for 96 through 11 ohms.
                            if ((igain > 0.0025) && (igain < 0.1225))
                            {
                                subTest2.UpdateTestResult(QITestResult.QI_RESULT_PASS);
                                // Power is current times voltage: 0.0625 A at 12 V gives 0.75 W
                                // before formatting.
                                subTest2.UpdateTestDesc("TPR_MP1B Switched its load to 192ohms. Measured power is :" + ModuleHelper.FormatPower(igain * vrect) + "Measured time:" + ModuleHelper.FormatTime(testAssersionMsg192ohms.dStartTime + 1), -1);
                            }
                            else
                            {
                                subTest2.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                                // The custom format ##.## drops the leading zero, so a current of
                                // 0.0625 prints as .06.
                                subTest2.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + igain.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(testAssersionMsg192ohms.dStartTime + 1) + ", Expected [0.0025A ~ 0.1225A]", -1);
                            }
                        }
                        else
                        {
                            subTest2.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                            subTest2.UpdateTestDesc("TPR_MP1B could not switched its load to 192ohms.verify setup and re-run.", -1);
                        }
                        // Added whether it passed or failed, so subtests 2 to 11 appear in load
                        // order.
                        testobj.AddTest(subTest2);

                        //TPR MP1B apply load using RD170
                        AssersionMsg testAssersionMsg96ohms = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 96, EloadMode.RD170, 192);
                        // The lookup above passes 192, the previous step's load, as its fourth
                        // argument, and every later step passes its predecessor the same way.
                        // Window: 12/96 = 0.125, giving 0.065 to 0.185 A.
                        if (testAssersionMsg96ohms != null)
                        {
                            double igain = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.PING_BACK_AVERAGE_CURRENT, (testAssersionMsg96ohms.dStartTime + 1), 0.5);
                            double vrect = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.RECT_AVERAGE_VOLT, testAssersionMsg96ohms.dStartTime + 1, 0.5);
                            if ((igain > 0.065) && (igain < 0.185))
                            {
                                subTest3.UpdateTestResult(QITestResult.QI_RESULT_PASS);
                                subTest3.UpdateTestDesc("TPR_MP1B Switched its load to 96ohms. Measured power is :" + ModuleHelper.FormatPower(igain * vrect) + "Measured time:" + ModuleHelper.FormatTime(testAssersionMsg96ohms.dStartTime + 1), -1);
                            }
                            else
                            {
                                subTest3.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                                subTest3.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + igain.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(testAssersionMsg96ohms.dStartTime + 1) + ", Expected [0.065A ~ 0.185A]", -1);
                            }
                        }
                        else
                        {
                            subTest3.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                            subTest3.UpdateTestDesc("TPR_MP1B could not switched its load to 96ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(subTest3);
                        // Control error packets are taken between the message indices of the
                        // previous load step and this one, and must show regulation near 12 with
                        // the same tolerance arguments as subtest 1. If either load message is
                        // missing, the subtest is marked as failed.
                        ValidateControlErrorStep(subTest13, qI_Phase_Ctrl_Power_with_current_192Ohms, testAssersionMsg192ohms, testAssersionMsg96ohms);

                        //TPR MP1B apply load using RD170
                        AssersionMsg testAssersionMsg82ohms = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 82, EloadMode.RD170, 96);
                        // Every load message except the first and last is used by two control
                        // error steps. A missing 82 ohm message fails subtest 4 and also subtests
                        // 14 and 15.
                        if (testAssersionMsg82ohms != null)
                        {
                            double igain = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.PING_BACK_AVERAGE_CURRENT, testAssersionMsg82ohms.dStartTime + 1, 0.5);
                            double vrect = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.RECT_AVERAGE_VOLT, testAssersionMsg82ohms.dStartTime + 1, 0.5);
                            // 12/82 ≈ 0.146, giving 0.086 to 0.206 A.
                            if ((igain > 0.086) && (igain < 0.206))
                            {
                                subTest4.UpdateTestResult(QITestResult.QI_RESULT_PASS);
                                subTest4.UpdateTestDesc("TPR_MP1B Switched its load to 82ohms. Measured power is :" + ModuleHelper.FormatPower(igain * vrect) + "Measured time:" + ModuleHelper.FormatTime(testAssersionMsg82ohms.dStartTime + 1), -1);
                            }
                            else
                            {
                                subTest4.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                                subTest4.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + igain.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(testAssersionMsg82ohms.dStartTime + 1) + ", Expected [0.086A ~ 0.206A]", -1);
                            }
                        }
                        else
                        {
                            subTest4.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                            subTest4.UpdateTestDesc("TPR_MP1B could not switched its load to 82ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(subTest4);
                        // Window for subtest 14 runs from the 96 ohm message to the 82 ohm one,
                        // inside the phase found with 70.
                        ValidateControlErrorStep(subTest14, qI_Phase_Ctrl_Power_with_current_192Ohms, testAssersionMsg96ohms, testAssersionMsg82ohms);
                        //TPR MP1B apply load using RD170
                        AssersionMsg testAssersionMsg42ohms = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 42, EloadMode.RD170, 82);
                        if (testAssersionMsg42ohms != null)
                        {
                            double igain = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.PING_BACK_AVERAGE_CURRENT, testAssersionMsg42ohms.dStartTime + 1, 0.5);
                            double vrect = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.RECT_AVERAGE_VOLT, testAssersionMsg42ohms.dStartTime + 1, 0.5);
                            // 12/42 ≈ 0.286, giving 0.225 to 0.345 A.
                            if ((igain > 0.225) && (igain < 0.345))
                            {
                                subTest5.UpdateTestResult(QITestResult.QI_RESULT_PASS);
                                subTest5.UpdateTestDesc("TPR_MP1B Switched its load to 42ohms. Measured power is :" + ModuleHelper.FormatPower(igain * vrect) + "Measured time:" + ModuleHelper.FormatTime(testAssersionMsg42ohms.dStartTime + 1), -1);
                            }
                            else
                            {
                                subTest5.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                                subTest5.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + igain.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(testAssersionMsg42ohms.dStartTime + 1) + ", Expected [0.225A ~ 0.345A]", -1);
                            }
                        }
                        else
                        {
                            subTest5.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                            subTest5.UpdateTestDesc("TPR_MP1B could not switched its load to 42ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(subTest5);
                        ValidateControlErrorStep(subTest15, qI_Phase_Ctrl_Power_with_current_192Ohms, testAssersionMsg82ohms, testAssersionMsg42ohms);

                        //TPR MP1B apply load using RD170
                        AssersionMsg testAssersionMsg27ohms = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 27, EloadMode.RD170, 42);
                        if (testAssersionMsg27ohms != null)
                        {
                            double igain = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.PING_BACK_AVERAGE_CURRENT, testAssersionMsg27ohms.dStartTime + 1, 0.5);
                            double vrect = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.RECT_AVERAGE_VOLT, testAssersionMsg27ohms.dStartTime + 1, 0.5);
                            // 12/27 ≈ 0.444, giving 0.385 to 0.505 A.
                            if ((igain > 0.385) && (igain < 0.505))
                            {
                                subTest6.UpdateTestResult(QITestResult.QI_RESULT_PASS);
                                subTest6.UpdateTestDesc("TPR_MP1B Switched its load to 27ohms. Measured power is :" + ModuleHelper.FormatPower(igain * vrect) + "Measured time:" + ModuleHelper.FormatTime(testAssersionMsg27ohms.dStartTime + 1), -1);
                            }
                            else
                            {
                                subTest6.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                                subTest6.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + igain.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(testAssersionMsg27ohms.dStartTime + 1) + ", Expected [0.385A ~ 0.505A]", -1);
                            }
                        }
                        else
                        {
                            subTest6.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                            subTest6.UpdateTestDesc("TPR_MP1B could not switched its load to 27ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(subTest6);
                        ValidateControlErrorStep(subTest16, qI_Phase_Ctrl_Power_with_current_192Ohms, testAssersionMsg42ohms, testAssersionMsg27ohms);

                        //TPR MP1B apply load using RD170
                        AssersionMsg testAssersionMsg20ohms = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 20, EloadMode.RD170, 27);
                        if (testAssersionMsg20ohms != null)
                        {
                            double igain = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.PING_BACK_AVERAGE_CURRENT, testAssersionMsg20ohms.dStartTime + 1, 0.5);
                            double vrect = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.RECT_AVERAGE_VOLT, testAssersionMsg20ohms.dStartTime + 1, 0.5);
                            // 12/20 = 0.6, giving 0.54 to 0.66 A.
                            if ((igain > 0.54) && (igain < 0.66))
                            {
                                subTest7.UpdateTestResult(QITestResult.QI_RESULT_PASS);
                                subTest7.UpdateTestDesc("TPR_MP1B Switched its load to 20ohms. Measured power is :" + ModuleHelper.FormatPower(igain * vrect) + "Measured time:" + ModuleHelper.FormatTime(testAssersionMsg20ohms.dStartTime + 1), -1);
                            }
                            else
                            {
                                subTest7.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                                subTest7.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + igain.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(testAssersionMsg20ohms.dStartTime + 1) + ", Expected [0.54A ~ 0.66A]", -1);
                            }
                        }
                        else
                        {
                            subTest7.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                            subTest7.UpdateTestDesc("TPR_MP1B could not switched its load to 20ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(subTest7);
                        ValidateControlErrorStep(subTest17, qI_Phase_Ctrl_Power_with_current_192Ohms, testAssersionMsg27ohms, testAssersionMsg20ohms);

                        //TPR MP1B apply load using RD170
                        AssersionMsg testAssersionMsg16ohms = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 16, EloadMode.RD170, 20);
                        if (testAssersionMsg16ohms != null)
                        {
                            double igain = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.PING_BACK_AVERAGE_CURRENT, testAssersionMsg16ohms.dStartTime + 1, 0.5);
                            double vrect = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.RECT_AVERAGE_VOLT, testAssersionMsg16ohms.dStartTime + 1, 0.5);
                            // 12/16 = 0.75, giving 0.69 to 0.81 A.
                            if ((igain > 0.69) && (igain < 0.81))
                            {
                                subTest8.UpdateTestResult(QITestResult.QI_RESULT_PASS);
                                subTest8.UpdateTestDesc("TPR_MP1B Switched its load to 16ohms. Measured power is :" + ModuleHelper.FormatPower(igain * vrect) + "Measured time:" + ModuleHelper.FormatTime(testAssersionMsg16ohms.dStartTime + 1), -1);
                            }
                            else
                            {
                                subTest8.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                                subTest8.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + igain.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(testAssersionMsg16ohms.dStartTime + 1) + ", Expected [0.69A ~ 0.81A]", -1);
                            }


                        }
                        else
                        {
                            subTest8.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                            subTest8.UpdateTestDesc("TPR_MP1B could not switched its load to 16ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(subTest8);
                        ValidateControlErrorStep(subTest18, qI_Phase_Ctrl_Power_with_current_192Ohms, testAssersionMsg20ohms, testAssersionMsg16ohms);

                        //TPR MP1B apply load using RD170
                        AssersionMsg testAssersionMsg13ohms = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 13, EloadMode.RD170, 16);
                        if (testAssersionMsg13ohms != null)
                        {
                            double igain = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.PING_BACK_AVERAGE_CURRENT, testAssersionMsg13ohms.dStartTime + 1, 0.5);
                            double vrect = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.RECT_AVERAGE_VOLT, testAssersionMsg13ohms.dStartTime + 1, 0.5);
                            // 12/13 ≈ 0.923, giving 0.86 to 0.98 A.
                            if ((igain > 0.86) && (igain < 0.98))
                            {
                                subTest9.UpdateTestResult(QITestResult.QI_RESULT_PASS);
                                subTest9.UpdateTestDesc("TPR_MP1B Switched its load to 13ohms. Measured power is :" + ModuleHelper.FormatPower(igain * vrect) + "Measured time:" + ModuleHelper.FormatTime(testAssersionMsg13ohms.dStartTime + 1), -1);
                            }
                            else
                            {
                                subTest9.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                                subTest9.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + igain.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(testAssersionMsg13ohms.dStartTime + 1) + ", Expected [0.86A ~ 0.98A]", -1);
                            }

                        }
                        else
                        {
                            subTest9.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                            subTest9.UpdateTestDesc("TPR_MP1B could not switched its load to 13ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(subTest9);
                        ValidateControlErrorStep(subTest19, qI_Phase_Ctrl_Power_with_current_192Ohms, testAssersionMsg16ohms, testAssersionMsg13ohms);

                        //TPR MP1B apply load using RD170
                        AssersionMsg testAssersionMsg11ohms = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 11, EloadMode.RD170, 13);
                        if (testAssersionMsg11ohms != null)
                        {
                            double igain = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.PING_BACK_AVERAGE_CURRENT, testAssersionMsg11ohms.dStartTime + 1, 0.5);
                            double vrect = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.RECT_AVERAGE_VOLT, testAssersionMsg11ohms.dStartTime + 1, 0.5);
                            // 12/11 ≈ 1.091, giving 1.03 to 1.15 A.
                            if ((igain > 1.03) && (igain < 1.15))
                            {
                                subTest10.UpdateTestResult(QITestResult.QI_RESULT_PASS);
                                subTest10.UpdateTestDesc("TPR_MP1B Switched its load to 11ohms. Measured power is :" + ModuleHelper.FormatPower(igain * vrect) + "Measured time:" + ModuleHelper.FormatTime(testAssersionMsg11ohms.dStartTime + 1), -1);
                            }
                            else
                            {
                                subTest10.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                                subTest10.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + igain.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(testAssersionMsg11ohms.dStartTime + 1) + ", Expected [1.03A ~ 1.15A]", -1);
                            }

                        }
                        else
                        {
                            subTest10.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                            subTest10.UpdateTestDesc("TPR_MP1B could not switched its load to 11ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(subTest10);
                        ValidateControlErrorStep(subTest20, qI_Phase_Ctrl_Power_with_current_192Ohms, testAssersionMsg13ohms, testAssersionMsg11ohms);

                        //TPR MP1B apply load using RD170
                        AssersionMsg testAssersionMsg9p6ohms = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 9.6, EloadMode.RD170, 11);
                        // The branch below depends on the 9.6 ohm message, and the samples
                        // inside it are taken from that message.
                        if (testAssersionMsg9p6ohms != null)
                        {
                            double igain = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.PING_BACK_AVERAGE_CURRENT, testAssersionMsg9p6ohms.dStartTime + 1, 0.5);
                            double vrect = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.RECT_AVERAGE_VOLT, testAssersionMsg9p6ohms.dStartTime + 1, 0.5);
                            // The last window is 1.25 to 1.36 A with both ends exclusive, a span
                            // of 0.11 A against 0.12 A for the earlier steps.
                            if ((igain > 1.25) && (igain < 1.36))
                            {
                                subTest11.UpdateTestResult(QITestResult.QI_RESULT_PASS);
                                subTest11.UpdateTestDesc("TPR_MP1B Switched its load to 9.6ohms. Measured power is :" + ModuleHelper.FormatPower(igain * vrect) + "Measured time:" + ModuleHelper.FormatTime(testAssersionMsg9p6ohms.dStartTime + 1), -1);
                            }
                            else
                            {
                                subTest11.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                                subTest11.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + igain.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(testAssersionMsg9p6ohms.dStartTime + 1) + ", Expected [1.25A ~ 1.36A]", -1);
                            }
                        }
                        else
                        {
                            subTest11.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                            subTest11.UpdateTestDesc("TPR_MP1B could not switched its load to 9.6ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(subTest11);
                        // Closes the last control error window at the 9.6 ohm message; no load
                        // step follows it.
                        ValidateControlErrorStep(subTest21, qI_Phase_Ctrl_Power_with_current_192Ohms, testAssersionMsg11ohms, testAssersionMsg9p6ohms);

                        // Stays 0 when no voltage reading is taken.
                        double vrectActual = 0;
                        // Subtest 12 is added only when the 9.6 ohm message exists. Otherwise it
                        // is left out of the report, not marked failed.
                        if (testAssersionMsg9p6ohms != null)
                        {
                            // Searches all recorded messages from the 9.6 ohm message's index with
                            // GetControlErrormsgwithvalue0. A null result gives a not-conclusive
                            // subtest 12 and no voltage reading.
                            QIMsg ControlMsg = m_ObjComm.objhelper.GetControlErrormsgwithvalue0(QiPktData.allmgs, testAssersionMsg9p6ohms.iMsgInd);
                            if (ControlMsg != null)
                            {
                                // Vr is sampled five units after the 9.6 ohm switch with 0.1 as
                                // the last argument, later than the one-unit readings of the load
                                // steps.
                                vrectActual = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AD_CHANNEL.RECT_AVERAGE_VOLT, testAssersionMsg9p6ohms.dStartTime + 5, 0.1);
                                // Passes when Vr is within 12 V plus or minus 5 percent, both ends
                                // included: 12 × 0.05 = 0.6 gives 11.4 to 12.6, so 11.4 passes and
                                // 11.39 fails.
                                if ((vrectActual < 11.4) || (vrectActual > 12.6))
                                {
                                    subTest12.UpdateTestDesc("BSUT failed to regulate voltage");
                                    subTest12.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                                }
                                else
                                    subTest12.UpdateTestResult(QITestResult.QI_RESULT_PASS);

                            }
                            else
                            {
                                subTest12.UpdateTestDesc("DUT could not regulate voltage and control error value were not 0's");
                                // Recorded as not conclusive rather than fail, and no voltage is
                                // read on this path.
                                subTest12.UpdateTestResult(QITestResult.QI_RESULT_NC);
                            }
                            testobj.AddTest(subTest12);
                        }
                        // Control error subtests are added last, after subtest 12. The report
                        // therefore lists 1, 2 to 11, 12, then 13 to 21, although each was graded
                        // right after its load step.
                        testobj.AddTest(subTest13);
                        testobj.AddTest(subTest14);
                        testobj.AddTest(subTest15);
                        testobj.AddTest(subTest16);
                        testobj.AddTest(subTest17);
                        testobj.AddTest(subTest18);
                        testobj.AddTest(subTest19);
                        testobj.AddTest(subTest20);
                        testobj.AddTest(subTest21);

                    }
                    else
                    {
                        // A fail rather than not conclusive: the first phase search and the phase
                        // check succeeded, but the search with 70 found nothing. No other subtest
                        // is reported.
                        subTest1.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
                        subTest1.UpdateTestDesc("BSUT could not enter into Power transfer phase, Verify the setup and re-run");
                        testobj.AddTest(subTest1);
                    }

                }
                else
                {
                    // The phase check at 12.0 with 5 failed. Subtest 1 alone is reported, as not
                    // conclusive.
                    subTest1.UpdateTestResult(QITestResult.QI_RESULT_NC);
                    subTest1.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 12V ");
                    testobj.AddTest(subTest1);
                }

            }
            else
            {
                // No phase was found by the search with 10, so only subtest 1 is reported.
                subTest1.UpdateTestResult(QITestResult.QI_RESULT_NC);
                subTest1.UpdateTestDesc("BSUT could not able to enter into Power Trasnfer Phase with atleast 10 CE packets, Verify the setup and rerun.");
                testobj.AddTest(subTest1);
            }
            return bRetstatus;
        }

        /// <summary>
        /// Cuts the packets from phase between prevMsg.iMsgInd and curMsg.iMsgInd and grades them
        /// with 12, 0 and 5. When a message is missing, only the result is set and no description
        /// text is written.
        /// </summary>
        private void ValidateControlErrorStep(QITestResult subTest, QIPhaseControl phase, AssersionMsg prevMsg, AssersionMsg curMsg)
        {
            if (prevMsg != null && curMsg != null)
                ObjComm.objhelper.ValidateControlErrormsg(subTest, ObjComm.objhelper.GetControlErrorMsgsFromphase(phase, prevMsg.iMsgInd, curMsg.iMsgInd), 12, 0, 5);
            else
                subTest.UpdateTestResult(QITestResult.QI_RESULT_FAIL);
        }
        /// <summary>
        /// Builds, on each call, the element list that waitforvalidMsgs blocks on: one ping
        /// element, then ten load-reached elements with sequence numbers 2 to 11. Their EloadinOhms
        /// values run from 192 down to 9.6 in the same order as the GetloadMessage lookups and
        /// current windows in ValidateSubtestEPP2, so change them together.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> ListStMsg = new List<StatusMessageElement>();
            // The ping element is the only one built with false and the only one with not-received
            // text, which asks the operator to adjust the coil.
            StatusMessageElement tPingWatingMsgReceived = new StatusMessageElement(MsgType.TPMT_WAITING_MESSAGE_PING_RECEIVED, false, 1);
            tPingWatingMsgReceived.strReceivedExpData = "Tester established Communication with BSUT.";
            tPingWatingMsgReceived.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            ListStMsg.Add(tPingWatingMsgReceived);

            // Load elements share the TD_6_2_17_LOAD_REACHED type and differ by sequence number
            // and EloadinOhms; this one is sequence 2 at 192 ohms.
            StatusMessageElement tTPMT_TESTER_Vr_REACHED3 = new StatusMessageElement(MsgType.TD_6_2_17_LOAD_REACHED, true, 2); //192ohms
            tTPMT_TESTER_Vr_REACHED3.EloadinOhms = 192;
            tTPMT_TESTER_Vr_REACHED3.strReceivedExpData = "Tester draws Load of 192 ohms.";
            ListStMsg.Add(tTPMT_TESTER_Vr_REACHED3);

            StatusMessageElement tTPMT_TESTER_Vr_REACHED4 = new StatusMessageElement(MsgType.TD_6_2_17_LOAD_REACHED, true, 3); //96ohms
            tTPMT_TESTER_Vr_REACHED4.EloadinOhms = 96;
            tTPMT_TESTER_Vr_REACHED4.strReceivedExpData = "Tester draws Load of 96 ohms.";
            ListStMsg.Add(tTPMT_TESTER_Vr_REACHED4);

            StatusMessageElement tTD_6_2_17_LOAD_REACHED = new StatusMessageElement(MsgType.TD_6_2_17_LOAD_REACHED, true, 4);//82ohms
            tTD_6_2_17_LOAD_REACHED.EloadinOhms = 82;
            tTD_6_2_17_LOAD_REACHED.strReceivedExpData = "Tester draws Load of 82 ohms.";
            ListStMsg.Add(tTD_6_2_17_LOAD_REACHED);

            StatusMessageElement tTD_6_2_17_LOAD_REACHED4 = new StatusMessageElement(MsgType.TD_6_2_17_LOAD_REACHED, true, 5);//42ohms
            tTD_6_2_17_LOAD_REACHED4.EloadinOhms = 42;
            tTD_6_2_17_LOAD_REACHED4.strReceivedExpData = "Tester draws Load of 42 ohms.";
            ListStMsg.Add(tTD_6_2_17_LOAD_REACHED4);

            StatusMessageElement tTD_6_2_17_LOAD_REACHED5 = new StatusMessageElement(MsgType.TD_6_2_17_LOAD_REACHED, true, 6);//27ohms
            tTD_6_2_17_LOAD_REACHED5.EloadinOhms = 27;
            tTD_6_2_17_LOAD_REACHED5.strReceivedExpData = "Tester draws Load of 27 ohms.";
            ListStMsg.Add(tTD_6_2_17_LOAD_REACHED5);

            StatusMessageElement tTD_6_2_17_LOAD_REACHED6 = new StatusMessageElement(MsgType.TD_6_2_17_LOAD_REACHED, true, 7);//20ohms
            tTD_6_2_17_LOAD_REACHED6.EloadinOhms = 20;
            tTD_6_2_17_LOAD_REACHED6.strReceivedExpData = "Tester draws Load of 20 ohms.";
            ListStMsg.Add(tTD_6_2_17_LOAD_REACHED6);

            StatusMessageElement tTD_6_2_17_LOAD_REACHED7 = new StatusMessageElement(MsgType.TD_6_2_17_LOAD_REACHED, true, 8);//16ohms
            tTD_6_2_17_LOAD_REACHED7.EloadinOhms = 16;
            tTD_6_2_17_LOAD_REACHED7.strReceivedExpData = "Tester draws Load of 16 ohms.";
            ListStMsg.Add(tTD_6_2_17_LOAD_REACHED7);

            StatusMessageElement tTD_6_2_17_LOAD_REACHED8 = new StatusMessageElement(MsgType.TD_6_2_17_LOAD_REACHED, true, 9);//13ohms
            tTD_6_2_17_LOAD_REACHED8.EloadinOhms = 13;
            tTD_6_2_17_LOAD_REACHED8.strReceivedExpData = "Tester draws Load of 13 ohms.";
            ListStMsg.Add(tTD_6_2_17_LOAD_REACHED8);

            StatusMessageElement tTD_6_2_17_LOAD_REACHED9 = new StatusMessageElement(MsgType.TD_6_2_17_LOAD_REACHED, true, 10);//11ohms
            tTD_6_2_17_LOAD_REACHED9.EloadinOhms = 11;
            tTD_6_2_17_LOAD_REACHED9.strReceivedExpData = "Tester draws Load of 11 ohms.";
            ListStMsg.Add(tTD_6_2_17_LOAD_REACHED9);

            StatusMessageElement tTD_6_2_17_LOAD_REACHED10 = new StatusMessageElement(MsgType.TD_6_2_17_LOAD_REACHED, true, 11);//9.6ohms
            // The only non-integer load, matching the 9.6 passed to GetloadMessage. Its received
            // text also asks for 120 s of monitoring.
            tTD_6_2_17_LOAD_REACHED10.EloadinOhms = 9.6;
            tTD_6_2_17_LOAD_REACHED10.strReceivedExpData = "Tester draws Load of 9.6 ohms, Monitor power signal for 120S.";
            ListStMsg.Add(tTD_6_2_17_LOAD_REACHED10);

            // All eleven elements go into one StatusMessage, built with 4 as its second argument.
            StatusMessage StMsg = new StatusMessage(ListStMsg, 4);
            return StMsg;
        }
    }
}
