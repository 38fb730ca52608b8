/*
 * Runs one configured power-transmitter test case that selects the Illegal_NEGO scenario, captures
 * the resulting traffic and judges it. ExecuteTestcase drives the tester object through start,
 * detect, power and capture, then appends the captured messages to the validation list.
 * ValidateTest later reads only the first entry of that list, so capture must run on the same
 * instance before validation. The validation overload finds a ping phase, checks one decoded NEGO
 * field, then measures T_terminate against the detach packet of a later configuration phase.
 * AddStatusMsgs describes the packet the capture step waits for.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TeldeVio;
using AppFrameWork;
using System.Windows;
using TelroTra;
using System.Windows.Forms;
using QiDataModel;
using QiDataModel.QITestCases;
using System.Windows.Forms.VisualStyles;


namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_008 : iTestCase
    {
        /// <summary>
        /// Obtained in the constructor from QI_TesterCommCfg.GetTesterCommCfgObject; every hardware
        /// step and every packet lookup in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        
        /// <summary>
        /// ExecuteTestcase appends one capture per selected run and ValidateTest reads index 0
        /// only, so after two runs on one instance validation still sees the first capture.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest, since both dereference it
        /// without a null check.
        /// </summary>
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
        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_008()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool Value = false;
            // Start_Service and Stop_Service bracket the call whether or not the test is selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);

            // An unselected test adds nothing to the validation list, which makes the non-manual
            // ValidateTest report INVALID.
            if (testCase.TestResultObject.m_IsSelected)
            {                
                List<byte> enumpayload = new List<byte>();
                // The Illegal_NEGO selector is encoded into the byte payload that
                // StartTestCase_V_1_3 receives; the list created on the line above is replaced
                // here.
                enumpayload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_NEGO, -1);
                ObjComm.StartTestCase_V_1_3((int)MenuItemIds.eConfiguredPTx, CoilType.PowerTransmit, SectionID.section, false, true, enumpayload);  // Handle manual mode
                // Detection is started first, followed by a WaitFor(500) pause, and only then is
                // power transfer requested.
                ObjComm.Pol_UserInteractions(TestAction.StartDetect, CoilType.PowerTransmit, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.StartPwr, CoilType.PowerTransmit, true, true);// Handle manual mode
                // Waits, bounded by the one-minute timing parameter, for the NEGO packet described
                // by AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The messages are stored even if the wait ended without a NEGO; the validation
                // step decides the outcome.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PowerTransmit));

            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);

            return Value;
        }
        public bool ValidateTest()
        {
            bool Value = false;

            // In manual mode nothing is evaluated and the test result object is left as it is.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    Value = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Feeds the object's current TestResult back through UpdateTestResult once the
                    // overload has attached its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return Value;

        }
        /// <summary>
        /// Attaches up to two sub-results to qITest, one for the NEGO payload and one for
        /// T_terminate, and reports every problem through those verdicts rather than by throwing.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            try
            {
                QITestResult test1 = new QITestResult("TD_8_2_2 : Verify NEGO packet", 1);
                QITestResult test4 = new QITestResult("TD_8_2_2 : Measure T_terminate");
                double StartTimetterminate = 0;

                // A MOBILE DUT profile is searched in the digital ping phase; any other profile
                // uses the analog ping phase.
                Phase_Type phase = Phase_Type.PTX_Digital_Ping_Phase;

                if (QIHelper._dutProfile != DutProfile.MOBILE)
                    phase = Phase_Type.PTX_Analog_Ping_Phase;

                QIPhaseControl Phase3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, phase);

                if (Phase3 != null)
                {
                    QIMsg Datapkt = ObjComm.objhelper.GetExpectedPacketfromPhase(Phase3, MsgType.NEGO);

                    if (Datapkt != null)
                    {
                        // Decoded Length_Of_Power_Control_Error_Packets_Supported field of the
                        // NEGO; a DecodedVal of 0 gives PASS, and any other value, such as 3,
                        // gives INVALID.
                        QIMsgElement ObjsetPoint = ObjComm.objhelper.GetQIdecodedElement(Datapkt.iMsgElements, MsgDecodedEnum.Length_Of_Power_Control_Error_Packets_Supported);

                        // Links test1 to the packet's global index and start/stop times before its
                        // verdict is set.
                        ModuleHelper.Map_TestResult_Index_Timing(test1, Datapkt.GlobalPktIndex, Datapkt.dStartTime, Datapkt.dStopTime);
                        if (ObjsetPoint.DecodedVal == 0)
                        {
                            test1.UpdateTestResult(TestResult.PASS);
                            test1.UpdateTestDesc("Tester sent NEGO data packet with payload as 0 at " + ModuleHelper.FormatTime(Datapkt.dStartTime, Units.MSEC));
                            qITest.AddTest(test1);
                        }
                        else
                        {
                            test1.UpdateTestResult(TestResult.INVALID);
                            test1.UpdateTestDesc("Tester unable to sent NEGO data packet with payload as 0 at " + ModuleHelper.FormatTime(Datapkt.dStartTime, Units.MSEC));
                            qITest.AddTest(test1);
                        }

                        // Looks for a configuration phase relative to Phase3.index; the detach
                        // packet is taken from that phase.
                        QIPhaseControl CFGPhase2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PTX_Cfg_Phase, Phase3.index, 1);
                        if (CFGPhase2 != null)
                        {
                            QIMsg DetachPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(CFGPhase2, MsgType.detach, 1);
                            // On this path test4's verdict and text come only from GetT_terminate,
                            // measured from the NEGO packet to the detach packet.
                            ObjComm.objhelper.GetT_terminate(test4, DetachPkt, Datapkt);

                            qITest.AddTest(test4);
                        }
                        else
                        {
                            // Finding no such configuration phase is treated as the BSUT never
                            // detaching, so T_terminate fails.
                            test4.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            test4.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(test4);
                        }
                    }
                    else
                    {
                        // Without a NEGO packet only test1 is added; no T_terminate result is
                        // recorded.
                        test1.UpdateTestResult(TestResult.INVALID);
                        test1.UpdateTestDesc("Tester failed to send NEGO packet,Verify the setup and rerun");
                        qITest.AddTest(test1);

                    }

                }
                else
                {
                    // When no ping phase is found at all, judging passes to
                    // ValidateIllegalPacketsTermination_ID with the NEGO message length, and only
                    // test1 is attached.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(test1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.NEGO));
                    qITest.AddTest(test1);
                }
            }
            catch (Exception er)
            {
                // Exceptions are logged with the test id and swallowed; sub-results added before
                // the throw stay on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.All, testCase.TestId + " --> ValidateTest()" + er);
            }
            return bRetVal;
        }
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElement = new List<StatusMessageElement>();
            // A single expected element: a NEGO packet in the FULLPOWER comm phase, with the texts
            // shown once it arrives and while it is still missing.
            StatusMessageElement PDETPacket = new StatusMessageElement(MsgType.NEGO, false, (int)CommPhase.FULLPOWER, MsgDecodedEnum.NONE);
            PDETPacket.strReceivedExpData = "Tester sent NEGO data packet.";
            PDETPacket.strNotreceivedExpData = "Tester yet to send NEGO data packet, please adjust the coil!";
            statusMessageElement.Add(PDETPacket);            
            return new StatusMessage(statusMessageElement, (int)CommPhase.FULLPOWER);
        }
    }
}
