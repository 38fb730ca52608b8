/*
 * Runs and judges a guaranteed-load test at a regulated 7.5 V rectified voltage, for devices on
 * the Base Power Profile only. ExecuteTestcase takes the tester through setup and coil adjustment,
 * waits for traffic, and stores the captured messages as one QIvalidationhelper in
 * qIvalidationhelpers. ValidateTest later reads only the first entry and hands it to
 * ValidateSubtest4, which adds its sub-results to the test's result object. Devices on other
 * profiles are marked passed as not applicable and leave the helper list empty, and ValidateTest
 * relies on that to keep the pass. Two list helpers at the end scan messages by control-error
 * value and by start time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    class TD_6_2_11_Guaranteed_Load_Power_23d_2 : iTestCase
    {
        #region iTestCase Members
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        #endregion

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase and read by ValidateTest. It starts empty from the
        /// constructor, so an unselected or non-BPP run leaves it with no entries.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { set { _qivalidation = value; } get { return _qivalidation; } }

        public TD_6_2_11_Guaranteed_Load_Power_23d_2()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            qIvalidationhelpers = new List<QIvalidationhelper>();
        }

        #region iTestCase Members

        public bool ExecuteTestcase()
        {
            bool ret = false;
            // Only BPP devices are exercised. Any other profile skips every tester call, including
            // Start_Service and Stop_Service.
            if (QIHelper._dutProfile == DutProfile.Base_Profile_BPP)
            {
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.Start_Service(testObj.TestId);

                CoilType type = CoilType.BPPQIPWM;
                // When the test case is not selected, the service is still started and stopped but
                // no messages are captured, so ValidateTest finds the list empty.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // The steps run in a fixed order: start test case 11, reset the tester to app
                    // mode, pause with WaitFor(500), then ask for coil adjustment, all before
                    // waiting for traffic.
                    ObjComm.StartTestCase_V_1_3(11, CoilType.BPPQIPWM, SectionID.Section5, false);
                    ObjComm.Pol_UserInteractions(TestAction.ResetToAppMode, CoilType.BPPQA, true, true);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.CoilAdjustment, CoilType.BPPQIPWM, true, true);

                    // Waits using the three-minute delay from QITimingParameters and the status
                    // message built by AddStatusMsgs_D. Only after that are the captured messages
                    // read back with Getupdatedmsgs.
                    ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_D());
                    
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.BPPQIPWM));
                }

                ObjComm.Stop_Service(testObj.TestId);
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }
            // ret is never set, so this always returns false; results travel through testObj
            // instead.
            return ret;
        }

        


        public bool ValidateTest()
        {
            bool ret = false;

            // In manual mode nothing is validated here and the result object is left as it is.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    ValidateSubtest4(testCase.TestResultObject, qIvalidationhelpers[0]);

                    // After the sub-results are added, writes the result object's own current
                    // TestResult back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // A PASS at this point comes from the not-applicable path in ExecuteTestcase,
                    // which adds no helper, so it is kept. Any other result becomes INCONCLUSIVE.
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.INCONCLUSIVE);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                    }
                }
            }
            return ret;
        }
        #endregion


        /// <summary>
        /// Adds up to three numbered sub-results to testobj, in the order rslt, rslt2, err_per, and
        /// always returns false. Nothing after the first sub-result is evaluated unless
        /// ValidateBSUT_PTC accepts communication at 7.5 V.
        /// </summary>
        public bool ValidateSubtest4(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool ret = false;

            QITestResult rslt = new QITestResult("TD 6_2_11_23(d) : Establish Communication with BSUT and Regulate Vr(7.5V) ", 1);
            QITestResult rslt2 = new QITestResult("TD 6_2_11_23(d) : Measure rectified voltage Vr", 2);
            QITestResult err_per = new QITestResult("TD 6_2_11_23(d) : Verify control error packets", 3);

            if (m_ObjComm.objhelper.ValidateBSUT_PTC(rslt, QiPktData.QIPhaseControl, 7.5, 2))
            {
                testobj.AddTest(rslt);
                // Takes the power transfer phase that carries SetFullPwr. If it holds fewer than
                // 10 messages, the control-error check fails outright.
                QIPhaseControl pwrtransphase = ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.SetFullPwr);
                if (pwrtransphase.qIMsgs.Count >= 10)
                {
                    // Looks for a run of at least 10 consecutive control-error packets whose
                    // values are -1, 0 or +1. A null or shorter result fails err_per with the
                    // load-voltage text.
                    List<QIMsg> qimsgs = ObjComm.objhelper.GetMaxConsitiveCEVal(pwrtransphase.qIMsgs.FindAll(x => x.msgType == MsgType.ControlError), 10, new List<double> { -1, 0, 1 });

                    if (qimsgs != null)
                    {
                        if (qimsgs.Count >= 10)
                        {
                            err_per.UpdateTestDesc("Tester sent Sequence of Control Error packets with -1, 0, +1 ");
                            // The err_per timing runs from the first packet's start to the last
                            // packet's stop and is keyed to the last packet's global index.
                            ModuleHelper.Map_TestResult_Index_Timing(err_per, qimsgs.Last().GlobalPktIndex, qimsgs.First().dStartTime, qimsgs.Last().dStopTime);
                            err_per.UpdateTestResult(TestResult.PASS);

                            double msgval = 0;
                            // Only messages that start after the last packet of that run are
                            // searched for the regulated voltage.
                            List<QIMsg> fid_msgs = pwrtransphase.qIMsgs.FindAll(x => x.dStartTime > qimsgs.Last().dStartTime);
                            QIMsg testpincmsg = null;
                            for (int i = 0; i < fid_msgs.Count; i++)
                            {
                                // Reads the averaged value at 0.1 after each message's stop time
                                // and stops at the first reading inside 7.35 to 7.65, which is 7.5
                                // plus or minus 0.15. For example, 7.42 is accepted, while 7.70
                                // moves the search on to the next message.
                                msgval = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, fid_msgs[i].dStopTime + 0.1, 0.020);
                                if (msgval >= 7.35 && msgval <= 7.65)
                                {
                                    testpincmsg = fid_msgs[i];
                                    break;
                                }
                            }
                            // When no messages follow the run, rslt2 is added without any result
                            // or description update.
                            if (fid_msgs?.Count > 0)
                            {
                                if (testpincmsg == null)
                                {
                                    // When no message matched, msgval holds the reading taken
                                    // after the last message in fid_msgs. Zero counts as no
                                    // measurement and gives INCONCLUSIVE. Any other value gives
                                    // FAIL and is logged against that last message's start time.
                                    if (msgval != 0)
                                    {
                                        rslt2.UpdateTestResult(TestResult.FAIL);
                                        rslt2.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to 7.5V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(msgval) + " Limits [7.35V ~ 7.65V]");
                                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", fid_msgs.Last().dStartTime.ToString(), msgval.ToString(), Measurement_Unit.VOLT, "None"));
                                    }
                                    else
                                    {
                                        rslt2.UpdateTestResult(TestResult.INCONCLUSIVE);
                                        rslt2.UpdateTestDesc("Tester unable to measure rectified voltage");
                                    }
                                }
                                else
                                {
                                    rslt2.UpdateTestResult(TestResult.PASS);
                                    // The reported time is the same stop time plus 0.1 at which
                                    // the matching reading was taken.
                                    rslt2.UpdateTestDesc("TPR regulated Rectified voltage Vr to 7.5V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(msgval) + " Limits [7.35V ~ 7.65V], Measured time is: " + ModuleHelper.FormatTime(testpincmsg.dStopTime + 0.1));
                                    ModuleHelper.Map_TestResult_Index_Timing(rslt2, testpincmsg.GlobalPktIndex, testpincmsg.dStartTime, testpincmsg.dStopTime);
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", testpincmsg.dStartTime.ToString(), msgval.ToString(), Measurement_Unit.VOLT, "None"));
                                }
                            }
                            testobj.AddTest(rslt2);
                        }
                        else
                        {
                            err_per.UpdateTestDesc("Measured Load voltage UL does not comply with the CTS specified values, Limits[7.35V ~ 7.65V]");
                            err_per.UpdateTestResult(TestResult.FAIL);
                        }
                    }
                    else
                    {
                        err_per.UpdateTestDesc("Measured Load voltage UL does not comply with the CTS specified values, Limits[7.35V ~ 7.65V]");
                        err_per.UpdateTestResult(TestResult.FAIL);
                    }
                    testobj.AddTest(err_per);
                }
                else
                {
                    err_per.UpdateTestDesc("Measured Load voltage UL does not comply with the CTS specified values, Limits[7.35V ~ 7.65V]");
                    err_per.UpdateTestResult(TestResult.FAIL);
                    testobj.AddTest(err_per);
                }

            }
            else
            {
                // Without communication at 7.5 V, only rslt is added, as INCONCLUSIVE, and the
                // other two sub-results are never added.
                rslt.UpdateTestResult(TestResult.INCONCLUSIVE);
                rslt.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 7.5V ");
                testobj.AddTest(rslt);
            }
            return ret;
        }
        /// <summary>
        /// Builds one status element that expects a ControlError packet, with texts for when
        /// communication is and is not yet seen. ExecuteTestcase passes it in while waiting for
        /// messages.
        /// </summary>
        public StatusMessage AddStatusMsgs_D()
        {
            List<StatusMessageElement> StatusMsgElements = new List<StatusMessageElement>();
            StatusMessageElement st1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.StrenghStataus_HWParam, null);

            st1.strReceivedExpData = "Tester established Communication with BSUT.";
            st1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            StatusMsgElements.Add(st1);

            return new StatusMessage(StatusMsgElements, 1);
        }

        /// <summary>
        /// Starting at index istartind, collects the Qi control-error messages whose CEpowerSignal
        /// byte, read as two's complement, is -1, 0 or 1; a byte of 0xFF reads as -1 and is kept.
        /// Any exception ends the scan, and the messages gathered so far are returned.
        /// </summary>
        public List<QIMsg> GetGarenteedpowerCEpakets(List<iMsg> msgs, int istartind)
        {
            List<QIMsg> fid_msgs = new List<QIMsg>();
            try
            {
                for (int i = istartind; i < msgs.Count; i++)
                {
                    QIMsg qi = null;
                    if (msgs[i].msgCategory == MsgCategory.QiMsg)
                    {
                        qi = (QIMsg)msgs[i];
                        if (qi.msgType == MsgType.ControlError)
                        {
                            QIMsgElement deElement = ObjComm.objhelper.GetQIdecodedElement(qi.iMsgElements, MsgDecodedEnum.CEpowerSignal);
                            if (deElement != null)
                            {
                                switch (System.Convert.ToInt32(QIHelper.ConvertTwosComplementByteToInteger((byte)deElement.ParamValue)))
                                {
                                    case -1:
                                    case 0:
                                    case 1:
                                        fid_msgs.Add(qi);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }

            return fid_msgs;
        }
        /// <summary>
        /// Returns the index of the first message whose start time is at or after dtime, or
        /// msgs.Count when there is none. With start times 1.0, 2.5 and 3.0, a dtime of 2.0 gives 1
        /// and a dtime of 4.0 gives 3; an empty list gives 0.
        /// </summary>
        public int Getindexofmsgaftertime(List<iMsg> msgs, double dtime)
        {
            int iret = 0;
            if (msgs.Count > 0)
            {
                bool found = false;
                for (int i = 0; i < msgs.Count; i++)
                {
                    if (msgs[i].dStartTime >= dtime)
                    {
                        iret = i;
                        found = true;
                        break;
                    }
                }
                if (!found)
                    iret = msgs.Count;
            }
            return iret;
        }
    }
}
