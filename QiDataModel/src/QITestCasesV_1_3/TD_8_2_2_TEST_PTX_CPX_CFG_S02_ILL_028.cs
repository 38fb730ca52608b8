/*
 * Runs one illegal configuration-packet stimulus against the transmitter and then grades the
 * capture. ExecuteTestcase starts the tester service and loads a payload decoded from
 * Illegal_CFG_BP. It then powers the coil and the BSUT output and waits for the configuration
 * packet. The captured messages are stored as a QIvalidationhelper. ValidateTest grades the first
 * stored helper: it finds the CFG packet in a negotiation phase and then a termination request in
 * a check-for-response phase located from that phase's index. It adds a CFG subtest and a
 * T_terminate subtest to the test's result object.
 */
#region Using directives
using AppFrameWork;
using TeldeVio;
using TelroTra;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Resources;
using System.Windows.Forms;
using System.Management;
using System.IO.Ports;
using System.Linq;
using Microsoft.CSharp;
using System.IO.Compression;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.XPath;
using PelvoTec;
using QiDataModel.QITestCases;
#endregion
namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// ExecuteTestcase has to run before ValidateTest, because validation only reads the helpers
    /// that execution stores.
    /// </summary>
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_028 : iTestCase
    {
        #region Private variables
        /// <summary>
        /// Taken from QI_TesterCommCfg in the constructor; every stimulus, wait and packet lookup
        /// goes through this object and its objhelper.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// The constructor never sets this, so it is null until assigned from outside, and both
        /// ExecuteTestcase and ValidateTest dereference it.
        /// </summary>
        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Gets one helper per selected run of ExecuteTestcase, but ValidateTest reads only index
        /// 0, so a later run adds a capture that is never graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }



        #endregion

        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_028()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Method is the place where we need to create the test case specific data.  This is being called when a test case is 
        /// selected from the TestSelection. 
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retval = false;
            // Start_Service and Stop_Service are both called whether or not the test is selected;
            // only the stimulus and the capture depend on m_IsSelected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> payload = new List<byte>();
                // Replaces the empty list above with the bytes decoded from the Illegal_CFG_BP
                // entry; these bytes are handed to StartTestCase_V_1_3.
                payload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_CFG_BP, -1);
                ObjComm.StartTestCase_V_1_3(2, CoilType.PRIMARY, SectionID.Phase7, false, true, payload);
                // Coil power comes first and BSUT output power only after the 500 wait; the two
                // power steps keep this order.
                ObjComm.Pol_UserInteractions(TestAction.ControlCoilPower, CoilType.PRIMARY); // "On"
                ObjComm.WaitFor(500); //500
                ObjComm.Pol_UserInteractions(TestAction.ControlBsutOutputPower, CoilType.PRIMARY); // "On"
                // Returns when the status messages from AddStatusMsgs are met or the one-minute
                // delay ends, and in either case the messages captured so far are stored on the
                // next line.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper( ObjComm.Getupdatedmsgs(),ComplianceSubtestEnum.NONE,CoilType.PRIMARY));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            // retval is never changed, so false is returned on every path.
            return retval;
        }

        public bool ValidateTest()
        {
            bool retval = false;
            // In manual mode nothing is graded and the result object is left as it is.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means no capture was stored, so the test is reported as not
                    // executed rather than failed.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_EXECUTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retval;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retval = false;
            try
            {
                QITestResult CFG_ValidationResult = new QITestResult("TD_8_2_2 : Verify Configuration packet", 1);
                QITestResult TterminateLessthan3 = new QITestResult("TD_8_2_2 : Measure T_terminate");
                //Validating CFG packet for non-compliance
                QIPhaseControl NeocationPhase_CFG2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.V_1_3_Negotiation, 1);
                // With no matching negotiation phase, grading falls to the else branch, which
                // judges termination by the CFG packet length.
                if (NeocationPhase_CFG2 != null)
                {
                    QIMsg QIMsgCFG = ObjComm.objhelper.GetExpectedPacketfromPhase(NeocationPhase_CFG2, MsgType.V_1_3_Data_ConfigPwr);
                    if (QIMsgCFG != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(CFG_ValidationResult, QIMsgCFG.GlobalPktIndex, QIMsgCFG.dStartTime, QIMsgCFG.dStopTime);
                        // The CFG subtest passes as soon as the packet is found; its content is
                        // not inspected.
                        CFG_ValidationResult.UpdateTestResult(TestResult.PASS);
                        CFG_ValidationResult.UpdateTestDesc("Tester sent CFG packet at " + ModuleHelper.FormatTime(QIMsgCFG.dStartTime, Units.Miiliseconds));
                        qITest.AddTest(CFG_ValidationResult);


                        QIPhaseControl ptx_cfgFail = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.CheckForResponse, NeocationPhase_CFG2.index, 1, MsgType.NONE | MsgType.V_1_3_None);
                        QIMsg Termreq = ObjComm.objhelper.GetExpectedPacketfromPhase(ptx_cfgFail, MsgType.V_1_3_Data_TerminationReq, 1);
                        if (Termreq != null)
                        {
                            // T_terminate is measured from the configuration packet to the
                            // termination request.
                            ObjComm.objhelper.GetT_terminate(TterminateLessthan3, Termreq, QIMsgCFG);
                            qITest.AddTest(TterminateLessthan3);
                        }
                        else
                        {
                            // Without a response phase, or without a termination request in it,
                            // the transmitter is taken to have kept powering, so this subtest
                            // fails.
                            TterminateLessthan3.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            TterminateLessthan3.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(TterminateLessthan3);
                        }
                    }

                    else
                    {
                        // A negotiation phase without a CFG packet means the stimulus was not
                        // seen, so the subtest is NOT_EXECUTED and no T_terminate subtest is
                        // added.
                        CFG_ValidationResult.UpdateTestResult(TestResult.NOT_EXECUTED);
                        CFG_ValidationResult.UpdateTestDesc("Tester failed to send Configuration packet,Verify the setup and rerun");
                        qITest.AddTest(CFG_ValidationResult);
                    }
                }
                else
                {
                    // The shared helper judges termination from the whole capture, given the CFG
                    // message length taken from its message type.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(CFG_ValidationResult, qIvalidationhelper, MsgType.V_1_3_Data_ConfigPwr.GetMsgLengthfromEnum());
                    qITest.AddTest(CFG_ValidationResult);
                }
            }

            catch (Exception e)
            {
                // Exceptions are logged with the test id and swallowed, and subtests already added
                // stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, (testCase.TestId + " --> ValidateTest()" + e));
            }

            return retval;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> msgList = new List<StatusMessageElement>();
            StatusMessageElement msg;
            // One status entry: the wait in ExecuteTestcase watches for a configuration packet,
            // and the strings below are shown for the seen and not-yet-seen states.
            msg = new StatusMessageElement(MsgType.V_1_3_Data_ConfigPwr, false, 1,
                                        (MsgDecodedEnum.Identification_Information));
            msg.strReceivedExpData = "Tester sent CFG data packet.";
            msg.strNotreceivedExpData = "Tester yet to send CFG data packet, please adjust the coil!";
            msgList.Add(msg);
            return new StatusMessage(msgList);
        }
    }
}
