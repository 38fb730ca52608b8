/*
 * Runs one tester scenario on TestCoil3 and grades the capture. It checks communication at a
 * regulated 4.2 V, load steps of 64, 32, 16 and 10 ohms, and the rectified voltage Vr about two
 * minutes into power transfer. ExecuteTestcase drives the tester through ObjComm and stores the
 * captured messages. ValidateTest takes the first stored capture and adds numbered sub-results
 * through ValidateSubtest3. The helpers cut the capture down to the qualifying power transfer
 * window and choose the command packets to measure from.
 */
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using static QiDataModel.ModuleHelper;
using CoilType = AppFrameWork.CoilType;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// ExecuteTestcase must run first, because ValidateTest only grades what it stored in
    /// qIvalidationhelpers.
    /// </summary>
    public class TD_5_4_1_Test_23c : iTestCase
    {
        /// <summary>
        /// Filled from QI_TesterCommCfg.GetTesterCommCfgObject in the constructor and replaceable
        /// through ObjComm. All tester calls, packet helpers and measurement rows go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        private TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// Gets one entry per selected run. Validation uses only the first entry, and an empty list
        /// is reported as an abort.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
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
        public TD_5_4_1_Test_23c()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Start_Service and Stop_Service bracket the run even for an unselected case. The return
        /// value is false on every path, so the outcome is read from TestResultObject.
        /// </summary>
        public bool ExecuteTestcase()
        {            
            bool bResult = false;
            ObjComm.Start_Service(testObj.TestId);
            CoilType objCoiltype = CoilType.PrimaryTestCoil;
            if (testCase.TestResultObject.m_IsSelected)
            {
                string sMessage = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase," + Environment.NewLine;
                // The coil configured here must match the TestCoil3 stored with the capture at the
                // end of the run.
                ObjComm.StartTestCase(27, 3, CoilType.TestCoil3, false, true, true);
                
                ObjComm.Pol_UserInteractions( TestAction.MsgDetection, CoilType.PrimaryTestCoil, true, true);
                ObjComm.WaitFor(500);

                // In manual mode a dialog asks the operator to confirm power transfer. In
                // automatic mode the tester polls for power detection on TestCoil3.
                if (ModuleHelper.IsManualMode)
                {
                    FWAppObj.FWHost.ShowMessage(sMessage, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                    
                else
                    ObjComm.Pol_UserInteractions(TestAction.TruePWRDetection, CoilType.TestCoil3, true, true);


                // Waits for the capture with the five-minute delay parameter. AddStatusMsgs_C
                // supplies the expected sequence: communication, then the 64, 32, 16 and 10 ohm
                // loads.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_C());
                // A skip sets NOT_EXECUTED, which validation later reports as SKIPPED. The capture
                // is stored regardless.
                if (ModuleHelper.IsSkip_testCase)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_EXECUTED);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                }
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TestCoil3));

            }

            ObjComm.Stop_Service(testObj.TestId);
            return bResult;
        }

        public bool ValidateTest()
        {
            bool bResult = false;
            // Exceptions are caught and ignored. Whatever sub-results were added before one stay
            // in place, and false is returned.
            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult Subtest2Result = testCase.TestResultObject;
                    if (Subtest2Result.TestResult == TestResult.NOT_EXECUTED)
                        Subtest2Result.TestResult = TestResult.SKIPPED;

                    else
                        ValidateSubtest3(Subtest2Result, qIvalidationhelpers[0]);

                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.TestAborted);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }

            }
            catch (Exception ex)
            {

            }
            return bResult;
        }

        /// <summary>
        /// Steps are gated in order. If communication fails, testOBJ0 and an aborted testOBJ5 are
        /// added and the method returns early. If there is no window, an aborted testOBJ5 is added.
        /// If there is no 10 ohm set assertion, no Vr result is added. Returns false on every path.
        /// </summary>
        public bool ValidateSubtest3(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool bResult = false;
            // Sub-results are numbered 1 to 6 in report order, and testOBJ5 is the Vr check.
            var testOBJ0 = new QITestResult("TD 5_4_1_#23(c) : Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V) ", 1);
            var testOBJ1 = new QITestResult("TD 5_4_1_#23(c) : Set_TPR_to_64ohms_Load ", 2);
            var testOBJ2 = new QITestResult("TD 5_4_1_#23(c) : Set_TPR_to 32ohms_Load", 3);
            var testOBJ3 = new QITestResult("TD 5_4_1_#23(c) : Set_TPR_to 16ohms_Load", 4);
            var testOBJ4 = new QITestResult("TD 5_4_1_#23(c) : Set_TPR_to 10ohms_Load", 5);
            var testOBJ5 = new QITestResult("TD 5_4_1_#23(c) : Measure rectified voltage Vr after 2 minutes of placing the coil ", 6);

            if (m_ObjComm.objhelper.ValidateBSUT_PTC(testOBJ0, QiPktData.QIPhaseControl, 4.2, 2))
            {
                testobj.AddTest(testOBJ0);
                // Keeps only packets from a power transfer phase that continues past the 10 ohm
                // set and lasts at least 108 s, which is 120 less 10%.
                List<iMsg> QIPhasepkts = GetAppropiatePhasepackets(QiPktData, 10, 120);
                if (QIPhasepkts.Count > 0)
                {

                    //Validate load at 64ohms and 4.2V
                    AssersionMsg assersionMsg = ObjComm.objhelper.ValidateLoad(testOBJ1, QIPhasepkts, 64, 32, CoilType.TestCoil3);
                    // Each load step passes the next load down the sequence: 64 then 32, 32 then
                    // 16, 16 then 10. A resistance row is logged only for a pass that returned an
                    // assertion.
                    if (testOBJ1.TestResult == TestResult.PASS && assersionMsg != null)
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", assersionMsg.dStartTime.ToString(), "64", Measurement_Unit.Ohm));
                    testobj.AddTest(testOBJ1);

                    //Validate load at 32ohms and 4.2V
                    assersionMsg = ObjComm.objhelper.ValidateLoad(testOBJ2, QIPhasepkts, 32, 16, CoilType.TestCoil3);
                    if (testOBJ2.TestResult == TestResult.PASS && assersionMsg != null)
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", assersionMsg.dStartTime.ToString(), "32", Measurement_Unit.Ohm));
                    testobj.AddTest(testOBJ2);


                    //Validate load at 16ohms and 4.2V
                    assersionMsg = ObjComm.objhelper.ValidateLoad(testOBJ3, QIPhasepkts, 16, 10, CoilType.TestCoil3);
                    if (testOBJ3.TestResult == TestResult.PASS && assersionMsg != null)
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", assersionMsg.dStartTime.ToString(), "16", Measurement_Unit.Ohm));
                    testobj.AddTest(testOBJ3);

                    //Validate load at 10ohms and 4.2V
                    assersionMsg = ObjComm.objhelper.ValidateLoad(testOBJ4, QIPhasepkts, 10, -1, CoilType.TestCoil3);
                    // -1 is passed as the following load because 10 ohms ends the sequence.
                    if (testOBJ4.TestResult == TestResult.PASS && assersionMsg != null)
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", assersionMsg.dStartTime.ToString(), "10", Measurement_Unit.Ohm));

                    testobj.AddTest(testOBJ4);
                    AssersionMsg FWload10ohms_PT = ObjComm.objhelper.GetloadMessage(QIPhasepkts, 10, EloadMode.Set);
                    if (FWload10ohms_PT != null)
                    {                      

                        // The candidates are command packets with a control error of -1, 0 or 1.
                        // They start from the first packet at or after 10 s past the 10 ohm set.
                        List<QIMsg> QIcommand = GetGarenteedpowerCEpakets(QIPhasepkts, Getindexofmsgaftertime(QIPhasepkts, FWload10ohms_PT.dStartTime + 10));

                        QIMsg CommandPktAfter10sec = null;
                        double dactrectifiedV = 0;
                        for (int i = 0; i < QIcommand.Count; i++)
                        {
                            // Only packets starting more than 119.5 s after the first window
                            // packet are measured. The reading is a 20 ms average taken 100 ms
                            // after the packet stops, so a stop at 125.0 s is read at 125.1 s.
                            if (QIcommand[i].dStartTime - QIPhasepkts.First().dStartTime > 119.5)
                            {
                                dactrectifiedV = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, QIcommand[i].dStopTime + 100e-3, 20e-3);

                                // The window is 4.2 V ± 80 mV, that is 4.12 to 4.28. The first
                                // packet inside it wins. Otherwise dactrectifiedV holds the last
                                // reading taken.
                                if (dactrectifiedV >= 4.12 && dactrectifiedV <= 4.28)
                                {
                                    CommandPktAfter10sec = QIcommand[i];
                                    break;
                                }

                            }
                        }
                        if (QIcommand?.Count > 0)
                        {
                            // If no packet was in range, a nonzero last reading is a FAIL with
                            // that value reported. A reading still at 0 means no candidate passed
                            // the 119.5 s mark, which is an abort.
                            if(CommandPktAfter10sec ==null)
                            {
                                if (dactrectifiedV != 0)
                                {
                                    testOBJ5.UpdateTestResult(TestResult.FAIL);
                                    testOBJ5.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to 4.2V, Measured regulated Voltage is " + FormatVolt(dactrectifiedV, Units.V) + " Limits [4.12V ~ 4.28]");
                                }
                                else
                                {
                                    testOBJ5.UpdateTestResult(TestResult.TestAborted);
                                    testOBJ5.UpdateTestDesc("Tester unable to measure rectified voltage after 2 minutes");
                                }

                            }
                            else
                            {

                                // Timing is mapped 10 ms after the packet stop. Unlike the load
                                // steps, no measurement row is logged for Vr here.
                                ModuleHelper.Map_TestResult_Index_Timing(testOBJ5, CommandPktAfter10sec.GlobalPktIndex, CommandPktAfter10sec.dStopTime + 10e-3, CommandPktAfter10sec.dStopTime + 10e-3);


                                testOBJ5.UpdateTestResult(TestResult.PASS);
                                testOBJ5.UpdateTestDesc("TPR regulated Rectified voltage Vr to 4.2V, Measured regulated Voltage is " + FormatVolt(dactrectifiedV, Units.V) + " Limits [4.12V ~ 4.28V], Measured at: " + ModuleHelper.FormatTime(CommandPktAfter10sec.dStopTime + 10e-3,Units.S));
                            }    
                        }
                        else
                        {
                            // This branch runs when no command packet with a small control error
                            // follows the 10 ohm set.
                            testOBJ5.UpdateTestDesc("BSUT could not regulate voltage and control error value were not in limits");
                            testOBJ5.UpdateTestResult(TestResult.FAIL);
                        }
                        testobj.AddTest(testOBJ5);
                    }

                }
                else
                {
                    // This branch runs when no power transfer phase satisfied both the load and
                    // duration checks.
                    testOBJ5.UpdateTestDesc("BSUT detacahed abruptly and tester unable to monitor for 2 minutes");
                    testOBJ5.UpdateTestResult(TestResult.TestAborted);
                    testobj.AddTest(testOBJ5);

                    
                }
            }
            else
            {
                // testOBJ0 carries whatever result ValidateBSUT_PTC gave it.
                testobj.AddTest(testOBJ0);

                testOBJ5.UpdateTestResult(TestResult.TestAborted);
                testOBJ5.UpdateTestDesc("Tester Could not establish Communication after full load.verify setup and re-run.");
                testobj.AddTest(testOBJ5);
                return bResult;
            }

            return bResult;
        }

        /// <summary>
        /// Walks msgs from istartind onward and keeps command data packets whose decoded control
        /// error is -1, 0 or 1. A start index equal to the count gives an empty list. An exception
        /// stops the walk and returns the partial list.
        /// </summary>
        public List<QIMsg> GetGarenteedpowerCEpakets(List<iMsg> msgs, int istartind)
        {
            List<QIMsg> lstQiCommandmsgs = new List<QIMsg>();
            try
            {
                for (int i = istartind; i < msgs.Count; i++)
                {
                    QIMsg icmd = null;
                    iMsg imsg = msgs[i];
                    if (imsg.msgCategory == MsgCategory.Data)
                    {
                        icmd = (QIMsg)imsg;
                        if (icmd.msgType == MsgType.Command)//CommandMsg
                        {
                            QIMsgElement qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(icmd.iMsgElements, MsgDecodedEnum.controlerror);
                            if (qIMsgElement != null)
                            {
                                // The byte is interpreted as two's complement, so 0xFE gives -2
                                // and is rejected, while 0xFF gives -1 and is kept.
                                int value = QIHelper.ConvertTwosComplementByteToInteger((byte)qIMsgElement.ParamValue);
                                if (value == 0 ||
                                    value == 1 ||
                                    value == -1)
                                {
                                    lstQiCommandmsgs.Add(icmd);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {

            }

            return lstQiCommandmsgs;
        }

        /// <summary>
        /// Linear search for the first message starting at or after dtime. For example, with start
        /// times [2, 8, 15], dtime 8 gives 1 and dtime 16 gives 3. An empty list gives 0.
        /// </summary>
        public int Getindexofmsgaftertime(List<iMsg> msgs, double dtime)
        {
            int iresind = 0;
            if (msgs.Count > 0)
            {
                bool bfound = false;
                for (int i = 0; i < msgs.Count; i++)
                {
                    if (msgs[i].dStartTime >= dtime)
                    {
                        iresind = i;
                        bfound = true;
                        break;
                    }
                }
                // If nothing qualifies, the count is returned, so a consumer's scan from that
                // index yields no messages.
                if(!bfound)
                    iresind = msgs.Count;
            }
            return iresind;
        }

        /// <summary>
        /// Looks up the Set assertion for Endload, then the first power transfer phase that has a
        /// packet after it and spans at least 90% of dmonitortime. It returns all messages whose
        /// global index is at or after that phase's first packet. The result is empty if either
        /// lookup fails.
        /// </summary>
        public List<iMsg> GetAppropiatePhasepackets(QIvalidationhelper QiPktData , double Endload ,double dmonitortime)
        {
            List<iMsg> icount = new List<iMsg>();
            int IstartIndex = 0;
            AssersionMsg lastAsset = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Endload, EloadMode.Set);
            if (lastAsset !=null)
            {
                for (int i = 0; i < QiPktData.QIPhaseControl.Count; i++)
                {

                    if (QiPktData.QIPhaseControl[i].PhaseType == Phase_Type.Power_Transfer_Phase)
                    {
                        QIMsg qIMsgbeforePT = QiPktData.QIPhaseControl[i].qIMsgs.Find(x => x.GlobalPktIndex > lastAsset.GlobalPktIndex);
                        if (qIMsgbeforePT != null)
                        {
                            // The span runs from the first packet's start to the last packet's
                            // stop. With dmonitortime 120, it must reach 108.
                            double dPhasestop = QiPktData.QIPhaseControl[i].qIMsgs.Last().dStopTime - QiPktData.QIPhaseControl[i].qIMsgs.First().dStartTime;

                            if (dPhasestop >= dmonitortime - dmonitortime * 0.1)
                            {
                                IstartIndex = QiPktData.QIPhaseControl[i].qIMsgs.First().GlobalPktIndex;
                                break;
                            }
                        }
                    }
                }
                // 0 means no phase matched, so a phase whose first packet has global index 0 is
                // also skipped.
                if (IstartIndex > 0)
                {
                    for (int i = 0; i < QiPktData.allmgs.Count; i++)
                    {
                        if (QiPktData.allmgs[i].GlobalPktIndex >= IstartIndex)
                        {
                            icount.Add( QiPktData.allmgs[i]);
                        }
                    }
                }
            }

            return icount;
        }
        /// <summary>
        /// Lists the states that waitforvalidMsgs reports in order: communication, then assertions
        /// for 64, 32, 16 and 10 ohms. The final one also tells the operator to monitor for 120 s.
        /// The count argument, 5, equals the number of elements.
        /// </summary>
        public StatusMessage AddStatusMsgs_C()
        {

            List<StatusMessageElement> ListStatusmsg = new List<StatusMessageElement>();

            StatusMessageElement XID = new StatusMessageElement(MsgType.Command, false, 1, MsgDecodedEnum.swap);
            XID.strReceivedExpData = "Tester established Communication with BSUT.";
            XID.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            ListStatusmsg.Add(XID);

            StatusMessageElement Pwr_64 = new StatusMessageElement(MsgType.FWAssertion, true, 2, MsgDecodedEnum.swap);
            Pwr_64.EloadinOhms = 64;
            Pwr_64.strReceivedExpData = "Tester draws Load of 64 ohms.";
            ListStatusmsg.Add(Pwr_64);

            StatusMessageElement Pwr_32 = new StatusMessageElement(MsgType.FWAssertion, true, 3, MsgDecodedEnum.swap);
            Pwr_32.EloadinOhms = 32;
            Pwr_32.strReceivedExpData = "Tester draws Load of 32 ohms.";
            ListStatusmsg.Add(Pwr_32);

            StatusMessageElement Pwr_16 = new StatusMessageElement(MsgType.FWAssertion, true, 4, MsgDecodedEnum.swap);
            Pwr_16.EloadinOhms = 16;
            Pwr_16.strReceivedExpData = "Tester draws Load of 16 ohms.";
            ListStatusmsg.Add(Pwr_16);

            StatusMessageElement Pwr_10 = new StatusMessageElement(MsgType.FWAssertion, true, 5, MsgDecodedEnum.swap);
            Pwr_10.EloadinOhms = 10;
            Pwr_10.strReceivedExpData = "Tester draws Load of 10 ohms, Monitor power signal for 120S.";
            ListStatusmsg.Add(Pwr_10);

            return new StatusMessage(ListStatusmsg, 5);
        }

    }
}
