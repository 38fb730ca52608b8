/*
 * Runs one tester scenario on TestCoil2 and then grades the captured traffic: communication at a
 * regulated 7 V, a load step from 16 to 8.7 ohms, and the rectified voltage Vr about two minutes
 * into power transfer. ExecuteTestcase drives the tester through ObjComm and stores the captured
 * messages in qIvalidationhelpers. ValidateTest then reads the first stored capture and adds the
 * numbered sub-results to the test case's result object through ValidateSubtest2. The helper
 * methods narrow the capture to the right power transfer window and pick the command packets to
 * measure from.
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
    /// Call ExecuteTestcase before ValidateTest, because validation only reads what execution
    /// stored in qIvalidationhelpers.
    /// </summary>
    public class TD_5_4_1_Test_23b : iTestCase
    {
        /// <summary>
        /// Taken from QI_TesterCommCfg.GetTesterCommCfgObject in the constructor. Tester control,
        /// the packet helpers and the measurement list are all reached through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        private TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// ExecuteTestcase adds one capture per selected run. ValidateTest grades only index 0 and
        /// reports an abort when the list is empty.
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
        public TD_5_4_1_Test_23b()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// The service is started and stopped even when the case is not selected. The method
        /// returns false on every path, so the outcome is read from TestResultObject.
        /// </summary>
        public bool ExecuteTestcase()
        {            
            bool bResult = false;
            ObjComm.Start_Service(testObj.TestId);
            CoilType objCoiltype = CoilType.PrimaryTestCoil;
            if (testCase.TestResultObject.m_IsSelected)
            {
                string sMessage = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase," + Environment.NewLine;
                // The coil given here must match the one stored with the capture below, which is
                // TestCoil2.
                ObjComm.StartTestCase(27, 2, CoilType.TestCoil2, false, true, true);

                ObjComm.Pol_UserInteractions( TestAction.MsgDetection, CoilType.PrimaryTestCoil, true, true);
                ObjComm.WaitFor(500);

                // In manual mode the operator confirms the power transfer phase in a dialog.
                // Otherwise the tester polls for power detection on TestCoil2 itself.
                if (ModuleHelper.IsManualMode)
                {
                    FWAppObj.FWHost.ShowMessage(sMessage, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                
                else
                    ObjComm.Pol_UserInteractions(TestAction.TruePWRDetection, CoilType.TestCoil2, true, true);


                // Waits for the capture, using the five-minute delay parameter and the status
                // script from AddStatusMsgs_B, which tracks communication and then the 16 and 8.7
                // ohm loads.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount,AddStatusMsgs_B());
                // A skip only marks NOT_EXECUTED, which ValidateTest turns into SKIPPED. The
                // capture is still stored below.
                if (ModuleHelper.IsSkip_testCase)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_EXECUTED);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                }
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TestCoil2));

            }

            ObjComm.Stop_Service(testObj.TestId);
            return bResult;
        }

        public bool ValidateTest()
        {
            bool bResult = false;
            // Any exception is caught and ignored. Sub-results added before it stay on the result
            // object, and the method still returns false.
            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult Subtest1Result = testCase.TestResultObject;
                    if (Subtest1Result.TestResult == TestResult.NOT_EXECUTED)
                        Subtest1Result.TestResult = TestResult.SKIPPED;

                    else
                        ValidateSubtest2(Subtest1Result, qIvalidationhelpers[0]);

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
        /// Checks run in order, and each later check runs only if the earlier one produced data. If
        /// communication fails, only testOBJ0 is added. If there is no usable window, testOBJ4 is
        /// added as an abort. If there is no 8.7 ohm set assertion, no Vr result is added at all.
        /// Returns false on every path.
        /// </summary>
        public bool ValidateSubtest2(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool bResult = false;
            // Sub-results are numbered 1 to 4 in report order, and testOBJ4 holds the Vr check.
            var testOBJ0 = new QITestResult("TD 5_4_1_#23(b) : Establish_Communication_with_BSUT_and_Regulate_Vr(7V) ", 1);
            var testOBJ1 = new QITestResult("TD 5_4_1_#23(b) : Set_TPR_to_16ohms_Load ", 2);
            var testOBJ2 = new QITestResult("TD 5_4_1_#23(b) : Set_TPR_to 8.7ohms_Load", 3);
            var testOBJ4 = new QITestResult("TD 5_4_1_#23(b) : Measure rectified voltage Vr after 2 minutes of placing the coil ", 4);

            if (m_ObjComm.objhelper.ValidateBSUT_PTC(testOBJ0, QiPktData.QIPhaseControl, 7, 2))
            {
                testobj.AddTest(testOBJ0);
                // Only packets from a power transfer phase that runs past the 8.7 ohm set and
                // lasts at least 108 s are kept, since 120 minus 10% is 108.
                List<iMsg> QIPhasepkts = GetAppropiatePhasepackets(QiPktData, 8.7, 120);
                if (QIPhasepkts.Count > 0)
                {

                    //Validate load at 16ohms
                    AssersionMsg assersionMsg = ObjComm.objhelper.ValidateLoad(testOBJ1, QIPhasepkts, 16, 8.7, CoilType.TestCoil2);
                    // A load-resistance row is recorded only when the step passed and an assertion
                    // exists to time-stamp it.
                    if (testOBJ1.TestResult == TestResult.PASS && assersionMsg != null)
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", assersionMsg.dStartTime.ToString(), "16", Measurement_Unit.Ohm));
                    testobj.AddTest(testOBJ1);

                    //Validate load at 8.7ohms and 7V
                    assersionMsg = ObjComm.objhelper.ValidateLoad(testOBJ2, QIPhasepkts, 8.7, -1, CoilType.TestCoil2);
                    // -1 is passed as the following load because 8.7 ohms is the final step.
                    if (testOBJ2.TestResult == TestResult.PASS && assersionMsg != null)
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", assersionMsg.dStartTime.ToString(), "8.7", Measurement_Unit.Ohm));

                    testobj.AddTest(testOBJ2);
                    AssersionMsg FWload8ohms_PT = ObjComm.objhelper.GetloadMessage(QIPhasepkts, 8.7, EloadMode.Set);
                    if (FWload8ohms_PT != null)
                    {


                        // The candidates are command packets whose control error is -1, 0 or 1.
                        // They start from the first packet at or after 10 s past the 8.7 ohm set.
                        List<QIMsg> QIcommand = GetGarenteedpowerCEpakets(QIPhasepkts, Getindexofmsgaftertime(QIPhasepkts, FWload8ohms_PT.dStartTime + 10));

                        QIMsg CommandPktAfter10sec = null;
                        double dactrectifiedV = 0;
                        for (int i = 0; i < QIcommand.Count; i++)
                        {
                            // Only packets starting more than 119.5 s after the first window
                            // packet are measured. The average is taken over 20 ms at 100 ms past
                            // the packet's stop time, so a stop at 130.0 s is read at 130.1 s.
                            if (QIcommand[i].dStartTime - QIPhasepkts.First().dStartTime > 119.5)
                            {
                                dactrectifiedV = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, QIcommand[i].dStopTime + 100e-3, 20e-3);

                                // The limits are 7 V ± 2%, that is 6.86 to 7.14. The first packet
                                // in range wins. Otherwise dactrectifiedV keeps the last reading
                                // taken.
                                if (dactrectifiedV >= 6.86 && dactrectifiedV <= 7.14)
                                {
                                    CommandPktAfter10sec = QIcommand[i];
                                    break;
                                }

                            }
                        }
                        if (QIcommand?.Count > 0)
                        {
                            // A nonzero last reading means Vr was measured but out of limits,
                            // which is a FAIL. A value that stayed 0 means no candidate reached
                            // the 119.5 s mark, which is reported as an abort.
                            if(CommandPktAfter10sec ==null)
                            {
                                if(dactrectifiedV!=0)
                                {
                                    testOBJ4.UpdateTestResult(TestResult.FAIL);
                                    testOBJ4.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to 7V, Measured regulated Voltage is " + FormatVolt(dactrectifiedV, Units.V) + " Limits [6.86V ~7.14V]");
                                }
                                else
                                {
                                    testOBJ4.UpdateTestResult(TestResult.TestAborted);
                                    testOBJ4.UpdateTestDesc("Tester unable to measure rectified voltage after 2 minutes");
                                }
                            }    
                            else
                            {
                                    // Timing and the measurement row are stamped 10 ms after the
                                    // packet stop, even though the voltage was averaged at 100 ms
                                    // after it.
                                    ModuleHelper.Map_TestResult_Index_Timing(testOBJ4, CommandPktAfter10sec.GlobalPktIndex, CommandPktAfter10sec.dStopTime + 10e-3, CommandPktAfter10sec.dStopTime + 10e-3);
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", (CommandPktAfter10sec.dStopTime + 10e-3).ToString(), dactrectifiedV.ToString(), Measurement_Unit.V));


                                    testOBJ4.UpdateTestResult(TestResult.PASS);
                                    testOBJ4.UpdateTestDesc("TPR regulated Rectified voltage Vr to 7V, Measured regulated Voltage is " + FormatVolt(dactrectifiedV, Units.V) + " Limits [6.86V ~ 7.14V], Measured time is: "+ FormatTime((CommandPktAfter10sec.dStopTime + 10e-3),Units.S));
                            }    
                        }
                        else
                        {
                            // This branch runs when no command packet with a small control error
                            // follows the load set.
                            testOBJ4.UpdateTestDesc("BSUT could not regulate voltage and control error value were not in limits ");
                            testOBJ4.UpdateTestResult(TestResult.FAIL);
                        }
                        testobj.AddTest(testOBJ4);
                    }

                }
                else
                {
                    // This branch runs when no power transfer phase met the load and duration
                    // conditions, so there was no window to measure in.
                    testOBJ4.UpdateTestDesc("BSUT detacahed abruptly and tester unable to monitor for 2 minutes");
                    testOBJ4.UpdateTestResult(TestResult.TestAborted);
                    testobj.AddTest(testOBJ4);
                }
            }
            else
            {
                testOBJ0.UpdateTestResult(TestResult.TestAborted);
                testOBJ0.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 7V ");
                testobj.AddTest(testOBJ0);
            }

            return bResult;
        }

        /// <summary>
        /// Scans from istartind to the end of the list. It keeps command data packets whose decoded
        /// control error is -1, 0 or 1. If istartind equals the count, it returns an empty list. An
        /// exception ends the scan and returns what was collected so far.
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
                                // ParamValue is read as a signed byte, so 0xFF gives -1 and 0x01
                                // gives 1.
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
        /// Returns the index of the first message whose start time is at or after dtime. For
        /// example, with start times [0, 5, 12], dtime 10 gives 2 and dtime 20 gives 3. It returns
        /// 0 for an empty list.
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
                if(!bfound)
                    iresind = msgs.Count;
            }
            return iresind;
        }

        /// <summary>
        /// Finds the Set assertion for Endload. It then takes the first power transfer phase that
        /// both contains a packet after that assertion and spans at least 90% of dmonitortime. It
        /// returns every message from that phase's first global index onward. It returns an empty
        /// list when there is no assertion or no matching phase.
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
                            // The span runs from the phase's first start time to its last stop
                            // time, in the same time base as dmonitortime.
                            double dPhasestop = QiPktData.QIPhaseControl[i].qIMsgs.Last().dStopTime - QiPktData.QIPhaseControl[i].qIMsgs.First().dStartTime;

                            if (dPhasestop >= dmonitortime - dmonitortime * 0.1)
                            {
                                IstartIndex = QiPktData.QIPhaseControl[i].qIMsgs.First().GlobalPktIndex;
                                break;
                            }
                        }
                    }
                }
                // 0 stands for "not found", so a phase whose first packet has global index 0 is
                // treated as no match.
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
        /// Builds the progress script for waitforvalidMsgs in order: communication established,
        /// then the 16 ohm and 8.7 ohm load assertions. The count passed to StatusMessage, 3,
        /// matches the number of elements.
        /// </summary>
        public StatusMessage AddStatusMsgs_B()
        {
            List<StatusMessageElement> ListStatusmsg = new List<StatusMessageElement>();

            StatusMessageElement XID = new StatusMessageElement(MsgType.Command, false, 1, MsgDecodedEnum.swap);
            XID.strReceivedExpData = "Tester established Communication with BSUT.";
            XID.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            ListStatusmsg.Add(XID);

            StatusMessageElement Pwr_16 = new StatusMessageElement(MsgType.FWAssertion, true, 2, MsgDecodedEnum.swap);
            Pwr_16.EloadinOhms = 16;
            Pwr_16.strReceivedExpData = "Tester draws Load of 16 ohms.";
            ListStatusmsg.Add(Pwr_16);

            StatusMessageElement Pwr_87 = new StatusMessageElement(MsgType.FWAssertion, true, 3, MsgDecodedEnum.swap);
            Pwr_87.EloadinOhms = 8.7;
            Pwr_87.strReceivedExpData = "Tester draws Load of 8.7 ohms, Monitor power signal for 120S.";
            ListStatusmsg.Add(Pwr_87);

            return new StatusMessage(ListStatusmsg, 3);
        }

    }
}
