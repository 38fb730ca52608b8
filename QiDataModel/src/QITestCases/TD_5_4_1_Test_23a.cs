/*
 * Runs one compliance test case against a base station under test (BSUT) and grades what it
 * captured. ExecuteTestcase starts the tester service and probes the BSUT. It then waits for the
 * status messages built by AddStatusMsgs_A and stores the captured messages in the validation
 * list. ValidateTest reads the first stored capture, so ExecuteTestcase must run first.
 * ValidateSubtest1 checks communication at Vr 4.2 V and then the 16, 8 and 3.5 ohm load steps. It
 * then looks for a control error packet near zero, about two minutes into power transfer, after
 * which the measured voltage lies within 4.12–4.28 V.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;

using TelroTra;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// State is shared between the two phases: ExecuteTestcase fills _qivalidation and writes skip
    /// status into testObj, and ValidateTest grades from both.
    /// </summary>
    public class TD_5_4_1_Test_23a : iTestCase
    {
        #region Members


         private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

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

        public  List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set
            {
                _qivalidation = value;
            }
        }
        #endregion


        public TD_5_4_1_Test_23a()
        {
            // The comm object comes from a factory call rather than construction, so any settings
            // or measurements held on it are seen by every user of that call.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Starts as an empty list so ValidateTest can use Count to tell "nothing captured"
            // apart from a capture.
            _qivalidation = new List<QIvalidationhelper>();
        }


        #region functions
        public bool ExecuteTestcase()
        {
            bool Result = false;
            // Paired with Stop_Service at the end; both run whether or not the test is selected.
            ObjComm.Start_Service(testObj.TestId);
           
            
            CoilType coilType = CoilType.PRIMARY_COIL;
            // An unselected test captures nothing, so the list stays empty and ValidateTest later
            // records NOT_RUN.
            if (testCase.TestResultObject.m_IsSelected)
            {
                string uMsg = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase," + Environment.NewLine;
                ObjComm.StartTestCase(27, 1, CoilType.PRIMARY_COIL, false, true, true);
                {
                    // Places the probe on the BSUT before the operator prompt or automated probing
                    // that follows.
                    ObjComm.Pol_UserInteractions(TestAction.ProbeBSUT, CoilType.PRIMARY_COIL, true, true);
                    ObjComm.WaitFor(500);
                }
                // In manual mode the operator gets a dialog to watch the scope; otherwise the
                // automated additional-probing action runs instead.
                if (ModuleHelper.IsManualMode)
                    FWAppObj.FWHost.ShowMessage(uMsg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                else
                    ObjComm.Pol_UserInteractions(TestAction.AdditionalProbingRequired, CoilType.PRIMARY_COIL, true, true);
                    
                
                // Blocks until the four expected status messages (communication, then the 16, 8
                // and 3.5 ohm loads) arrive or the five-minute timing parameter runs out.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_A());
                
                // A skip still falls through to store the capture; ValidateTest then turns SKIPPED
                // into NOT_SUPPORTED instead of grading.
                if (ModuleHelper.IsSkip_testCase)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                }
               
                // Only index 0 of this list is read by ValidateTest, so one capture per run is
                // expected.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_COIL));
            }
            ObjComm.Stop_Service(testObj.TestId);
            return Result;
        }
        public bool ValidateTest()
        {
            bool Result = false;
            try
            {


                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult testobj = testCase.TestResultObject as QITestResult;
                    
                    // Skipped runs are reported as NOT_SUPPORTED and no subtests are added.
                    if(testobj.TestResult==TestResult.SKIPPED)
                        testobj.TestResult= TestResult.NOT_SUPPORTED;
                    else
                        ValidateSubtest1(testobj, qIvalidationhelpers[0]);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_RUN);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            catch (Exception)
            {

            }
            return Result;
        }
        #endregion
        #region Private
        /// <summary>
        /// Each gate must pass before the next is tried: qt1 communication, then a long enough
        /// power phase, then the load steps, then qt5. qt5 is added only when a 3.5 ohm load
        /// message exists.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool Result = false;

            QITestResult qt1 = new QITestResult("TD 5_4_1_#23(a) : Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V) ", 1);
            QITestResult qt2 = new QITestResult("TD 5_4_1_#23(a) : Set_TPR_to_16ohms_Load ", 2);
            QITestResult qt3 = new QITestResult("TD 5_4_1_#23(a) : Set_TPR_to 8ohms_Load", 3);
            QITestResult qt3a = new QITestResult("TD 5_4_1_#23(a) : Set_TPR_to 3.5ohms_Load", 4);

            QITestResult qt5 = new QITestResult("TD 5_4_1_#23(a) : Measure rectified voltage Vr after 2 minutes of placing the coil ", 5);

            if (m_ObjComm.objhelper.ValidateBSUT_PTC(qt1, QiPktData.QIPhaseControl, 4.2, 2)) // Validate Power signal after 2 or 5 minutes which ever available
            {
                testobj.AddTest(qt1);
                // Holds every captured message from the start of the first power transfer phase
                // lasting at least 108 s (120 minus 10%) after the 3.5 ohm assertion.
                List<iMsg> restMsg = GetAppropiatePhasepackets(QiPktData, 3.5, 120);
                if (restMsg.Count > 0)
                {
                    // The load arguments follow the step order of AddStatusMsgs_A: (16, 8), then
                    // (8, 3.5), then (3.5, -1) for the last step.
                    AssersionMsg _load = m_ObjComm.objhelper.ValidateLoad(qt2, restMsg, 16, 8);
                    string strparam = "Load Resistance";
                    if (qt2.TestResult == TestResult.PASS)
                    {
                        // A load measurement is recorded only on PASS with a non-null assertion,
                        // timestamped at the assertion's start time.
                        if(_load!=null)
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj(strparam, _load.dStartTime.ToString(), "16", Measurement_Unit.milliseconds, "None"));

                    }
                    testobj.AddTest(qt2);



                    _load = m_ObjComm.objhelper.ValidateLoad(qt3, restMsg, 8, 3.5);
                    if (qt3.TestResult == TestResult.PASS)
                        if(_load!=null)
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj(strparam, _load.dStartTime.ToString(), "8", Measurement_Unit.milliseconds, "None"));
                    testobj.AddTest(qt3);



                    _load = m_ObjComm.objhelper.ValidateLoad(qt3a, restMsg, 3.5, -1);
                    if (qt3a.TestResult == TestResult.PASS)
                        if(_load!=null)
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj(strparam, _load.dStartTime.ToString(), "3.5", Measurement_Unit.milliseconds, "None"));
                    testobj.AddTest(qt3a);



                    // The 3.5 ohm assertion marks where the search for regulated control error
                    // packets begins.
                    AssersionMsg gotLoadMessage = ObjComm.objhelper.GetloadMessage(restMsg, 3.5);
                    double Rectvoltage = 0;
                    if (gotLoadMessage != null)
                    {
                        // Keeps only control error packets with value -1, 0 or 1 that start at or
                        // after the 3.5 ohm assertion.
                        List<QIMsg> restMsg2 = GetGarenteedpowerCEpakets(restMsg, Getindexofmsgaftertime(restMsg, gotLoadMessage.dStartTime));
                        QIMsg CaptureCEP = null;
                        for (int i = 0; i < restMsg2.Count; i++)
                        {
                            // Time is counted from the first message of the chosen phase. For
                            // example, if the phase starts at 10.0 s, a packet at 130.0 s gives
                            // 120.0 > 119.5 and is checked.
                            if (restMsg2[i].dStartTime - restMsg.First().dStartTime > 119.5)
                            {
                                // Reads an averaged value from the real-time data manager just
                                // after the packet ends (stop time plus 0.1).
                                Rectvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, restMsg2[i].dStopTime + 0.1, 0.02);
                                // The window is 4.2 V ± 0.08 V, and the first packet inside it
                                // wins. If none qualifies, Rectvoltage keeps the last reading,
                                // which goes into the FAIL text.
                                if (Rectvoltage >= 4.12 && Rectvoltage <= 4.28)
                                {
                                    CaptureCEP = restMsg2[i];
                                    break;
                                }
                            }
                        }
                        if (restMsg2?.Count > 0)
                        {
                            if (CaptureCEP == null)
                            {
                                // A zero Rectvoltage means no packet passed the 119.5 s mark, so
                                // the result is NOT_RUN rather than FAIL.
                                if (Rectvoltage != 0)
                                {
                                    qt5.UpdateTestResult(TestResult.FAIL);
                                    qt5.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to 4.2V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(Rectvoltage) +
                                        " Limits [4.12V ~ 4.28V]", -1);
                                }
                                else
                                {
                                    qt5.UpdateTestResult(TestResult.NOT_RUN);
                                    qt5.UpdateTestDesc("Tester unable to measure rectified voltage after 2 minutes", -1);
                                }
                            }
                            else
                            {
                                // The result is mapped to the capturing packet, 0.01 after its
                                // stop time, matching the time recorded in the measurement.
                                ModuleHelper.Map_TestResult_Index_Timing(qt5, CaptureCEP.GlobalPktIndex, CaptureCEP.dStopTime + 0.01, CaptureCEP.dStopTime + 0.01);
                                qt5.UpdateTestResult(TestResult.PASS);

                                {
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", (CaptureCEP.dStopTime + 0.01).ToString(),
                                       Rectvoltage.ToString(), Measurement_Unit.V, "None"));
                                }

                                qt5.UpdateTestDesc("TPR regulated Rectified voltage Vr to 4.2V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(Rectvoltage) +
                                     " Limits [4.12V ~ 4.28V], Measured time is: " + ModuleHelper.FormatTime((CaptureCEP.dStopTime + 0.01)), -1);
                            }
                        }
                        else
                        {
                            // Reached when no control error packet in the -1 to 1 range followed
                            // the 3.5 ohm load.
                            qt5.UpdateTestDesc("BSUT could not regulate voltage and control error value were not in limits", -1);
                            qt5.UpdateTestResult(TestResult.FAIL);
                        }
                        testobj.AddTest(qt5);
                    }
                }
                else
                {

                    // restMsg is empty when no 3.5 ohm assertion exists or no power transfer phase
                    // after it lasted long enough.
                    qt5.UpdateTestDesc("BSUT detacahed abruptly and tester unable to monitor for 2 minutes", -1);
                    qt5.UpdateTestResult(TestResult.NOT_RUN);
                    testobj.AddTest(qt5);
                }
            }
            else
            {
                // Without communication at 4.2 V, none of the load or voltage subtests are added.
                qt1.UpdateTestResult(TestResult.NOT_RUN);
                qt1.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 4.2V ", -1);
                testobj.AddTest(qt1);
            }



            return Result;
        }

        /// <summary>
        /// Scans msgs from istartind onward and keeps control error packets whose quantity, read as
        /// a two's complement byte, is -1, 0 or 1. For example, 0xFF gives -1 and is kept, while
        /// 0x02 gives 2 and is dropped. A start index equal to msgs.Count yields an empty list.
        /// </summary>
        public List<QIMsg> GetGarenteedpowerCEpakets(List<iMsg> msgs, int istartind)
        {
            List<QIMsg> filteredmsgs = new List<QIMsg>();
            try
            {

                for (int i = istartind; i < msgs.Count; i++)
                {
                    QIMsg matchingmsg = null;
                    if (msgs[i].msgCategory == MsgCategory.QI)
                    {
                        matchingmsg = (QIMsg)msgs[i];
                        if (matchingmsg.msgType == MsgType.ControlError)
                        {
                            // Packets without this decoded element are skipped rather than treated
                            // as zero.
                            QIMsgElement _ind = ObjComm.objhelper. GetQIdecodedElement(matchingmsg.iMsgElements, MsgDecodedEnum.Control_Error_Packet_Qty);
                            if (_ind != null)
                            {
                                int nctrl = TeldeVio.QIHelper.ConvertTwosComplementByteToInteger((byte)_ind.ParamValue);
                                if (nctrl == 0 || nctrl == 1 || nctrl == -1)
                                {
                                    filteredmsgs.Add(matchingmsg);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {

            }
            return filteredmsgs;
        }
        /// <summary>
        /// Returns the index of the first message starting at or after dtime, msgs.Count when none
        /// does, and 0 for an empty list. For start times 1.0, 2.5 and 4.0, dtime 2.0 gives 1 and
        /// dtime 5.0 gives 3.
        /// </summary>
        public int Getindexofmsgaftertime(List<iMsg> msgs, double dtime)
        {
            int ndx = 0;
            if (msgs.Count > 0)
            {
                bool flag = false;
                for (int i = 0; i < msgs.Count; i++)
                {
                    if (msgs[i].dStartTime >= dtime)
                    {
                        ndx = i;
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                    ndx = msgs.Count;

            }
            return ndx;

        }
        /// <summary>
        /// Finds the Endload assertion, then the first power transfer phase holding a packet after
        /// it and spanning at least 90% of dmonitortime. It returns all messages from that phase's
        /// first packet onward. The list is empty when either lookup fails.
        /// </summary>
        public List<iMsg> GetAppropiatePhasepackets(QIvalidationhelper QiPktData, double Endload, double dmonitortime)
        {
            List<iMsg> load3_5Msgs = new List<iMsg>();
            int gndxphase = 0;
            //get index of qiphase which support monitor packet for 120seconds.
            AssersionMsg assStartmsg = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Endload);
            if (assStartmsg != null)
            {
                for (int i = 0; i < QiPktData.QIPhaseControl.Count; i++)
                {
                    if (QiPktData.QIPhaseControl[i].PhaseType == Phase_Type.Power_Transfer_Phase)
                    {
                        QIMsg FindmsgInphase = QiPktData.QIPhaseControl[i].qIMsgs.Find(x => x.GlobalPktIndex > assStartmsg.GlobalPktIndex);
                        if (FindmsgInphase != null)
                        {

                            // First and Last are safe here because Find just returned a packet
                            // from this phase's list, so the list is non-empty.
                            double dtime = QiPktData.QIPhaseControl[i].qIMsgs.Last().dStopTime - QiPktData.QIPhaseControl[i].qIMsgs.First().dStartTime;
                            if (dtime >= (dmonitortime - dmonitortime * 0.1))
                            {
                                {
                                    gndxphase = QiPktData.QIPhaseControl[i].qIMsgs.First().GlobalPktIndex;
                                    break;
                                }

                            }
                        }
                    }
                }
                // A gndxphase of 0 is treated as "no phase found".
                if (gndxphase > 0)
                {
                    for (int indx = 0; indx < QiPktData.allmgs.Count; indx++)
                    {
                        if (QiPktData.allmgs[indx].GlobalPktIndex >= gndxphase)
                            load3_5Msgs.Add(QiPktData.allmgs[indx]);
                    }
                }

            }
            return load3_5Msgs;



        }

        /// <summary>
        /// Builds the sequence ExecuteTestcase waits for: a control error packet (communication
        /// established) and then three load assertions of 16, 8 and 3.5 ohms, numbered 1 to 4.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> vStatus = new List<StatusMessageElement>();

            StatusMessageElement _Msg2 = new StatusMessageElement(MsgType.ControlError, false, 1);
            _Msg2.strReceivedExpData = "Tester established Communication with BSUT.";
            _Msg2.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            vStatus.Add(_Msg2);


            StatusMessageElement _Msg4 = new StatusMessageElement(MsgType.Assertion, true, 2);
            _Msg4.EloadinOhms = 16;
            _Msg4.strReceivedExpData = "Tester draws Load of 16 ohms.";
            vStatus.Add(_Msg4);

            StatusMessageElement _Msg5 = new StatusMessageElement(MsgType.Assertion, true, 3);
            _Msg5.EloadinOhms = 8;
            _Msg5.strReceivedExpData = "Tester draws Load of 8 ohms.";
            vStatus.Add(_Msg5);

            StatusMessageElement _Msg6 = new StatusMessageElement(MsgType.Assertion, true, 4);
            _Msg6.EloadinOhms = 3.5;
            _Msg6.strReceivedExpData = "Tester draws Load of 3.5 ohms, Monitor power signal for 120S.";
            vStatus.Add(_Msg6);

            
            return new StatusMessage(vStatus, 4);
        }
        #endregion
    }
}
