/*
 * Runs a Qi test case in which the tester establishes communication with the BSUT, steps the test
 * receiver load through 16, 8 and 5 ohms, and after about five minutes checks that the rectified
 * voltage stays within 5 V ±2%. ExecuteTestcase drives the shared tester service and stores the
 * captured messages as a QIvalidationhelper. ValidateTest must run after it, because it reads the
 * first stored helper and passes it to ValidateSubtest6. That method isolates the qualifying
 * power-transfer phase with GetAppropiatePhasepackets, checks each load step, then uses
 * Getindexofmsgaftertime and GetGarenteedpowerCEpakets to choose control-error packets at which
 * Vrect is sampled. Outcomes go into testCase.TestResultObject and the measurement list of
 * ObjComm, not into the bool return values.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using static TeldeVio.QIHelper;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_1_Test_23f : iTestCase
    {
        /// <summary>
        /// Shared tester communication object, set in the constructor; every service,
        /// user-interaction and validation call in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase and read by ValidateTest; only element 0 is ever validated.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        public TD_5_4_1_Test_23f()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool ret = false;
            // The service is started before the selection check and stopped at the end on every
            // path, so the start/stop pairing holds even for an unselected case.
            ObjComm.Start_Service(testObj.TestId, null, false, 95);

            if (this.testCase.TestResultObject.m_IsSelected)
            {
                string testmsg = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase," + System.Environment.NewLine;
                ObjComm.StartTestCase(27, 6, CoilType.COIL_A1, false, true, true);
                ObjComm.Pol_UserInteractions(TestAction.PlaceTestCoil, CoilType.TPR_1A, true, true);
                ObjComm.WaitFor(500);

                // In manual mode the operator is shown the instruction text; otherwise the
                // coil-removal interaction is issued instead of the message.
                if (ModuleHelper.IsManualMode)
                {
                    FWAppObj.FWHost.ShowMessage(testmsg, testObj.TestCaseEnum.ToString());
                }
                else
                    ObjComm.Pol_UserInteractions(TestAction.RemovelTestCoil, CoilType.COIL_A1, true, true);

                // Waits for the four status elements from AddStatusMsgs_6, with a timeout equal to
                // the five-minute delay plus the one-minute delay.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay + ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_6());

                if (ModuleHelper.IsSkip_testCase)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                }

                // A helper is stored even for a skipped run, so ValidateTest can map it to NT. For
                // an unselected case nothing is added and ValidateTest reports Tester_Malfunction.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_A1));
            }
            // The return value stays false; the real outcome is in the test result object.
            ObjComm.Stop_Service(testObj.TestId);
            return ret;
        }

        public bool ValidateTest()
        {
            bool ret = false;
            try
            {
                // An empty list means ExecuteTestcase captured nothing for this case.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult TestObj = testCase.TestResultObject;
                    // A skipped run is turned into NT without examining the captured data.
                    if (TestObj.TestResult == TestResult.SKIPPED)
                    {
                        TestObj.TestResult = TestResult.NT;
                    }
                    else
                        ValidateSubtest6(TestObj, qIvalidationhelpers[0]);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.Tester_Malfunction);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        public bool ValidateSubtest6(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool ret = false;
            // The five sub-results are created up front, but each is attached only on the branches
            // below that reach it.
            QITestResult QITest_1 = new QITestResult("TD 5_4_1_#23(f) : Establish_Communication_with_BSUT_and_Regulate_Vr(5V) ", 1);
            QITestResult QITest_2 = new QITestResult("TD 5_4_1_#23(f) : Set_TPR_to_16ohms_Load ", 2);
            QITestResult QITest_3 = new QITestResult("TD 5_4_1_#23(f) : Set_TPR_to 8ohms_Load", 3);
            QITestResult QITest_4 = new QITestResult("TD 5_4_1_#23(f) : Set_TPR_to 5ohms_Load", 4);
            QITestResult QITest_5 = new QITestResult("TD 5_4_1_#23(f) : Measure rectified voltage Vr(5V) after 5 minutes of placing the coil ", 5);
            // If communication cannot be confirmed, only QITest_1 and a Tester_Malfunction
            // QITest_5 are recorded, and the load subtests 2 to 4 never appear.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(QITest_1, QiPktData.QIPhaseControl, 5, 2, false))
            {
                testobj.AddTest(QITest_1);
                // Keeps only messages from the power-transfer phase that follows the 5-ohm load
                // and lasts about 300 seconds; an empty result is reported as the BSUT detaching
                // early.
                List<iMsg> updatedMsg = GetAppropiatePhasepackets(QiPktData, 5, 300);
                if (updatedMsg.Count > 0)
                {
                    // Each load step is checked with its own resistance and the one that follows
                    // it (16 then 8, 8 then 5); the last step passes -1. A measurement is logged
                    // only when the subtest passed and an assertion came back, timestamped by that
                    // assertion's start.
                    AssersionMsg asr1 = m_ObjComm.objhelper.ValidateLoad(QITest_2, updatedMsg, 16, 8, CoilType.COIL_A1);
                    if (QITest_2.TestResult == TestResult.PASS && asr1 != null)
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr1.dStartTime.ToString(), "16", Measurement_Unit.Ohms, "None"));
                    testobj.AddTest(QITest_2);
                    asr1 = m_ObjComm.objhelper.ValidateLoad(QITest_3, updatedMsg, 8, 5, CoilType.COIL_A1);
                    if (QITest_3.TestResult == TestResult.PASS && asr1 != null)
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr1.dStartTime.ToString(), "8", Measurement_Unit.Ohms, "None"));
                    testobj.AddTest(QITest_3);
                    asr1 = m_ObjComm.objhelper.ValidateLoad(QITest_4, updatedMsg, 5, -1, CoilType.COIL_A1);
                    if (QITest_4.TestResult == TestResult.PASS && asr1 != null)
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr1.dStartTime.ToString(), "5", Measurement_Unit.Ohms, "None"));
                    testobj.AddTest(QITest_4);

                    // The start of the 5-ohm load anchors the voltage check; without it QITest_5
                    // becomes Tester_Malfunction and the method returns early.
                    AssersionMsg _loadMsgA1_Charging = m_ObjComm.objhelper.GetloadMessage(updatedMsg, 5, EloadMode.Equal);
                    double _calmValue = 0;
                    if (_loadMsgA1_Charging != null)
                    {
                        // Skips the first 10 seconds after the 5-ohm load begins. For example, a
                        // load starting at 42.0 s makes the search begin at the first message
                        // starting at or after 52.0 s.
                        List<QIMsg> qmsgs = GetGarenteedpowerCEpakets(updatedMsg, Getindexofmsgaftertime(updatedMsg, _loadMsgA1_Charging.dStartTime + 10));
                        QIMsg Qimsg = null;
                        for (int i = 0; i < qmsgs.Count; i++)
                        {
                            // Only packets more than 299.5 s after the first filtered message
                            // count. With a first message at 100.0 s, a packet starting at 399.6 s
                            // qualifies and one at 399.4 s does not.
                            if ((qmsgs[i].dStartTime - updatedMsg.First().dStartTime) > 299.5)
                            {
                                // Vrect is averaged 0.1 s after the packet ends. _calmValue keeps
                                // the last sample even when it is out of range, and the FAIL text
                                // reports that value.
                                _calmValue = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)SignalType.Vrect, qmsgs[i].dStopTime + 0.1);
                                // The window is 4.9 V to 5.1 V; the first in-range packet stops
                                // the search.
                                if (_calmValue >= (5d * 0.98) && _calmValue <= (5d * (1.02)))
                                {
                                    Qimsg = qmsgs[i];
                                    break;
                                }
                            }
                        }
                        // No qualifying control-error packets after the 10-second offset is
                        // reported as FAIL.
                        if (qmsgs?.Count > 0)
                        {
                            if (Qimsg == null)
                            {
                                // A zero value means no packet passed the 299.5 s mark or the
                                // sampled average was zero, so it is treated as a tester fault
                                // rather than a regulation failure.
                                if (_calmValue != 0)
                                {
                                    QITest_5.UpdateTestResult(TestResult.FAIL);
                                    QITest_5.UpdateTestDesc($"TPR Could not regulate Rectified voltage Vr to 5V, Measured regulated Voltage is {ModuleHelper.FormatVolt(_calmValue, Units.mV)} Limits [4.9V ~5.1V]", -1);
                                }
                                else
                                {
                                    QITest_5.UpdateTestResult(TestResult.Tester_Malfunction);
                                    QITest_5.UpdateTestDesc($"Tester unable to measure rectified voltage after 5 minutes", -1);
                                }
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", "", _calmValue.ToString(), Measurement_Unit.MilliVolts, ""));
                            }
                            else
                            {
                                // On a pass, the result is tied to the chosen packet's global
                                // index and to a time 0.01 s after its stop.
                                QITest_5.UpdateTestResult(TestResult.PASS);
                                QITest_5.UpdateTestDesc($"TPR regulated Rectified voltage Vr to 5V, Measured regulated Voltage is {ModuleHelper.FormatVolt(_calmValue, Units.mV)} Limits [4.9V ~ 5.1V], measured at{ModuleHelper.FormatTime(Qimsg.dStopTime + 0.01, Units.mV)}", -1);
                                ModuleHelper.Map_TestResult_Index_Timing(QITest_5, Qimsg.GlobalPktIndex, (Qimsg.dStopTime + 0.01), (Qimsg.dStopTime + 0.01));
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", (Qimsg.dStopTime + 0.01).ToString(), _calmValue.ToString(), Measurement_Unit.MilliVolts, ""));
                            }
                        }
                        else
                        {
                            QITest_5.UpdateTestDesc("BSUT could not regulate voltage and control error value were not in limits", -1);
                            QITest_5.UpdateTestResult(TestResult.FAIL);
                        }
                    }
                    else
                    {
                        QITest_5.UpdateTestResult(TestResult.Tester_Malfunction);
                        QITest_5.UpdateTestDesc("Tester Could not establish Communication.verify setup and re-run.", -1);
                        testobj.AddTest(QITest_5);
                        return false;//can not continue if this step is Nt
                    }
                    testobj.AddTest(QITest_5);
                }
                else
                {
                    QITest_5.UpdateTestDesc("BSUT detacahed abruptly and tester unable to monitor for 5 minutes", -1);
                    QITest_5.UpdateTestResult(TestResult.Tester_Malfunction);
                    testobj.AddTest(QITest_5);
                }
            }
            else
            {
                testobj.AddTest(QITest_1);
                QITest_5.UpdateTestResult(TestResult.Tester_Malfunction);
                QITest_5.UpdateTestDesc("Tester Could not establish Communication.verify setup and re-run.", -1);
                testobj.AddTest(QITest_5);
                return false;//can not continue if this step is Nt
            }
            return ret;
        }
        /// <summary>
        /// Collects received control-error packets from istartind onward whose NumberOfSentPkts
        /// field converts to -1, 0 or 1. A start index equal to the list count returns an empty
        /// list, and an exception returns whatever was collected so far.
        /// </summary>
        public List<QIMsg> GetGarenteedpowerCEpakets(List<iMsg> msgs, int istartind)
        {
            List<QIMsg> ret = new List<QIMsg>();
            try
            {

                for (int i = istartind; i < msgs.Count; i++)
                {
                    QIMsg qmsgs = null;
                    // The cast to QIMsg is made only for Receive-category messages.
                    if (msgs[i].msgCategory == MsgCategory.Receive)
                    {
                        qmsgs = (QIMsg)msgs[i];
                        if (qmsgs.msgType == MsgType.ControlError)
                        {
                            QIMsgElement isbg = m_ObjComm.objhelper.GetQIdecodedElement(qmsgs.iMsgElements, MsgDecodedEnum.NumberOfSentPkts);
                            if (isbg != null)
                            {
                                int count = ConvertTwosComplementByteToInteger((byte)isbg.ParamValue);
                                if (count == 0 || count == 1 || count == -1)
                                {
                                    ret.Add(qmsgs);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Returns the first index whose start time is at or after dtime, or the list count if none
        /// does, so the result is always in 0..Count. For starts [1, 5, 12], dtime 10 gives 2 and
        /// dtime 20 gives 3.
        /// </summary>
        public int Getindexofmsgaftertime(List<iMsg> msgs, double dtime)
        {
            int ret = 0;
            if (msgs.Count > 0)
            {
                bool found = false;
                for (int i = 0; i < msgs.Count; i++)
                {
                    if (msgs[i].dStartTime >= dtime)
                    {
                        ret = i;
                        found = true;
                        break;
                    }
                }
                if (!found)
                    ret = msgs.Count;
            }
            return ret;
        }
        /// <summary>
        /// Finds the load assertion for Endload, then the first power-transfer phase that contains
        /// a packet after that assertion and lasts long enough. Returns every message from that
        /// phase's first packet onward, or an empty list if any step fails.
        /// </summary>
        public List<iMsg> GetAppropiatePhasepackets(QIvalidationhelper QiPktData, double Endload, double dmonitortime)
        {
            //Charging load messages-power transfer phase-load messages
            List<iMsg> Updatedmsg = new List<iMsg>();
            int iPTphaseIndx = 0;
            AssersionMsg assStartmsg = m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Endload, EloadMode.Equal);
            if (assStartmsg != null)
            {
                for (int p = 0; p < QiPktData.QIPhaseControl.Count; p++)
                {
                    if (QiPktData.QIPhaseControl[p].PhaseType == Phase_Type.Power_Transfer_Phase)
                    {
                        // A phase qualifies only if it holds a packet with a higher global index
                        // than the load assertion, which skips phases before the load change.
                        QIMsg qMsg = QiPktData.QIPhaseControl[p].qIMsgs.Find(x => x.GlobalPktIndex > assStartmsg.GlobalPktIndex);
                        if (qMsg != null)
                        {
                            // The duration runs from the first packet's start to the last packet's
                            // stop within that phase.
                            double dintphasedur = QiPktData.QIPhaseControl[p].qIMsgs.Last().dStopTime - QiPktData.QIPhaseControl[p].qIMsgs.First().dStartTime;
                            // Allows 10% short of the monitor time: for 300 s any phase of 270 s
                            // or more qualifies, e.g. first start 50 s and last stop 330 s gives
                            // 280 s.
                            if (dintphasedur >= dmonitortime - (dmonitortime * 0.1))
                            {
                                //filter the packets monitored for 5 mins
                                iPTphaseIndx = QiPktData.QIPhaseControl[p].qIMsgs.First().GlobalPktIndex;
                                break;
                            }
                        }
                    }
                }

                // An index of 0 counts as not found, so a phase whose first packet has global
                // index 0 also yields an empty list.
                if (iPTphaseIndx > 0)
                {
                    // Copies from allmgs in their existing order, including every message
                    // category, not only the phase's own packets.
                    for (int iup = 0; iup < QiPktData.allmgs.Count; iup++)
                    {
                        if (QiPktData.allmgs[iup].GlobalPktIndex >= iPTphaseIndx)
                            Updatedmsg.Add(QiPktData.allmgs[iup]);
                    }
                }
            }
            return Updatedmsg;
        }
        /// <summary>
        /// Builds the status checklist that ExecuteTestcase waits on: one element for communication
        /// being established, shown with prompts for both cases, then one for each of the 16, 8 and
        /// 5 ohm load steps that ValidateSubtest6 checks later.
        /// </summary>
        public StatusMessage AddStatusMsgs_6()
        {
            List<StatusMessageElement> msgelement = new List<StatusMessageElement>();
            StatusMessageElement status_Element1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.MsgId);
            status_Element1.strReceivedExpData = "Tester established Communication with BSUT.";
            status_Element1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            msgelement.Add(status_Element1);

            // The tester-side message type is cast into MsgType so load packets can share the
            // element type used for received Qi packets.
            StatusMessageElement status_Element2 = new StatusMessageElement((MsgType)TesterMsgType.LoadsPacketsForBSUT, true, 2, MsgDecodedEnum.MsgId);
            status_Element2.EloadinOhms = 16;
            status_Element2.strReceivedExpData = "Tester draws Load of 16 ohms.";
            msgelement.Add(status_Element2);

            StatusMessageElement status_Element3 = new StatusMessageElement((MsgType)TesterMsgType.LoadsPacketsForBSUT, true, 3, MsgDecodedEnum.MsgId);
            status_Element3.EloadinOhms = 8;
            status_Element3.strReceivedExpData = "Tester draws Load of 8 ohms.";
            msgelement.Add(status_Element3);

            StatusMessageElement status_Element4 = new StatusMessageElement((MsgType)TesterMsgType.LoadsPacketsForBSUT, true, 4, MsgDecodedEnum.MsgId);
            status_Element4.EloadinOhms = 5;
            status_Element4.strReceivedExpData = "Tester draws Load of 5 ohms, Monitor power signal for 300S.";
            msgelement.Add(status_Element4);

            // The count passed here matches the four elements added above.
            return new StatusMessage(msgelement, 4);
        }
    }
}
