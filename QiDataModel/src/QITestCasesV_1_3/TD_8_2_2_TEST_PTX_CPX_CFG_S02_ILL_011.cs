/*
 * Runs one configured power-transmitter test case whose start payload is the ADT_1o message type
 * byte followed by bytes from UpdatePayload, then checks for that packet and the BSUT's
 * termination. ExecuteTestcase builds the payload, drives detect and power, waits for an ADT/1o
 * packet and stores the capture. ValidateTest grades only the first stored capture, so it must
 * come after ExecuteTestcase on the same instance. The validation overload looks up the digital
 * ping phase with an extra argument of 1, accepts the packet on presence alone and then grades
 * T_terminate from a later configuration phase.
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
    internal class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_011 : iTestCase
    {
        /// <summary>
        /// Comes from QI_TesterCommCfg.GetTesterCommCfgObject in the constructor; all tester
        /// control and message lookup use it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        
        /// <summary>
        /// Filled by ExecuteTestcase; ValidateTest reads index 0 only.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Holds the last UpdatePayload result; each selected run overwrites it.
        /// </summary>
        private List<byte> payload = new List<byte>();
        /// <summary>
        /// Must be assigned before the entry points, which read TestId and TestResultObject from it
        /// unchecked.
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
        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_011()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {

            bool Value = false;
            // The service start and stop pair runs even when the test is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);

            if (testCase.TestResultObject.m_IsSelected)
            {

                // Bytes that UpdatePayload returns for the ADT_1o message type.
                payload = ObjComm.objhelper.UpdatePayload((int)MsgType.ADT_1o);

                // The list begins with the ADT_1o type byte and then the helper bytes, for example
                // [type, p0] for a one-byte helper result.
                List<byte> enumpayload = new List<byte>() { (byte)MsgType.ADT_1o};                
                enumpayload.AddRange(payload);

                ObjComm.StartTestCase_V_1_3((int)MenuItemIds.eConfiguredPTx, CoilType.PowerTransmit, SectionID.section, false, true, enumpayload);  // Handle manual mode
                // Detection first, then a WaitFor(500) pause, then the power request.
                ObjComm.Pol_UserInteractions(TestAction.StartDetect, CoilType.PowerTransmit, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.StartPwr, CoilType.PowerTransmit, true, true);// Handle manual mode

                // Waits for the ADT/1o packet from AddStatusMsgs, bounded by the one-minute timing
                // parameter.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stored even if no ADT/1o arrived; the outcome is left to validation.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PowerTransmit));
            }
            
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return Value;
        }
        public bool ValidateTest()
        {
            bool Value = false;

            // In manual mode nothing is graded.
            if (!ModuleHelper.IsManualMode)
            {
                // With an empty capture list, the overall result is INVALID with a setup hint.
                if (qIvalidationhelpers.Count > 0)
                {
                    Value = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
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
        /// Records an ADT/1o presence verdict and, when the packet is found, a T_terminate verdict
        /// on qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            try
            {
                QITestResult test1 = new QITestResult("TD_8_2_2 : Verify Auxiliary Data 1 Odd packet", 1);
                QITestResult test2 = new QITestResult("TD_8_2_2 : Measure T_terminate");

                double StartTimetterminate = 0;

                // Unlike the ADT_1e case, this lookup passes 1 as a third argument to
                // GetExpectedQIphase.
                QIPhaseControl Phase3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PTX_Digital_Ping_Phase,1);

                if (Phase3 != null)
                {
                    QIMsg Datapkt = ObjComm.objhelper.GetExpectedPacketfromPhase(Phase3, MsgType.ADT_1o);

                    if (Datapkt != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(test1, Datapkt.GlobalPktIndex, Datapkt.dStartTime, Datapkt.dStopTime);
                        // Presence of the ADT/1o packet alone is graded PASS; its contents are not
                        // inspected.
                        test1.UpdateTestResult(TestResult.PASS);
                        test1.UpdateTestDesc("Tester sent ADT/1o packet at " + ModuleHelper.FormatTime(Datapkt.dStartTime, Units.MSEC));
                        qITest.AddTest(test1);
                        // The detach packet comes from a configuration phase found relative to
                        // Phase3.index.
                        QIPhaseControl CFGPhase2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PTX_Cfg_Phase, Phase3.index, 1);
                        if (CFGPhase2 != null)
                        {
                            QIMsg DetachPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(CFGPhase2, MsgType.detach, 1);
                            // GetT_terminate measures from the ADT/1o packet to the detach packet
                            // and supplies test2's result.
                            ObjComm.objhelper.GetT_terminate(test2, DetachPkt, Datapkt);
                            qITest.AddTest(test2);
                        }
                        else
                        {
                            // A missing configuration phase is reported as a failed detach.
                            test2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            test2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(test2);
                        }
                    }
                    else
                    {
                        // No ADT/1o in the phase leaves test1 INVALID and adds no timing result.
                        test1.UpdateTestResult(TestResult.INVALID);
                        test1.UpdateTestDesc("Tester failed to send Auxiliary Data Transport packet,Verify the setup and rerun");
                        qITest.AddTest(test1);

                    }

                }
                else
                {
                    // Without the ping phase, ValidateIllegalPacketsTermination_ID decides test1
                    // using the ADT_1o message length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(test1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_1o));
                    qITest.AddTest(test1);
                }
            }
            catch (Exception er)
            {
                // Any exception is logged with the test id; results already attached stay in
                // place.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.All, testCase.TestId + " --> ValidateTest()" + er);
            }
            return bRetVal;
        }
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElement = new List<StatusMessageElement>();
            // The wait expects a single ADT_1o packet in the FULLPOWER comm phase and shows these
            // prompts before and after it arrives.
            StatusMessageElement PDETPacket = new StatusMessageElement(MsgType.ADT_1o, false, (int)CommPhase.FULLPOWER, MsgDecodedEnum.NONE);
            PDETPacket.strReceivedExpData = "Tester sent ADT/1o data packet.";
            PDETPacket.strNotreceivedExpData = "Tester yet to send ADT/1o data packet, please adjust the coil!";
            statusMessageElement.Add(PDETPacket);            
            return new StatusMessage(statusMessageElement, (int)CommPhase.FULLPOWER);
        }
    }
}
