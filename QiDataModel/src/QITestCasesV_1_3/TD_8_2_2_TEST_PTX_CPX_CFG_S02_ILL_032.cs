/*
 * Sends one PowerTransferUpdate packet as an illegal stimulus and checks that the transmitter
 * terminates. ExecuteTestcase builds the stimulus as the PowerTransferUpdate type byte followed by
 * the payload the helper returns for that type. It starts the tester, powers the coil and the BSUT
 * output, waits for the packet and stores the capture as a QIvalidationhelper. ValidateTest grades
 * the first stored helper: it finds the packet in a negotiation phase, then a termination request
 * in a check-for-response phase located from that phase's index. It records an ADT subtest and a
 * T_terminate subtest.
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
    /// ExecuteTestcase has to run first, since ValidateTest only grades the helpers it stored.
    /// </summary>
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_032 : iTestCase
    {
        #region Private variables
        /// <summary>
        /// Set in the constructor from QI_TesterCommCfg; all tester control and packet lookups pass
        /// through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// Null until assigned from outside, and both public methods dereference it.
        /// </summary>
        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Each selected execution appends one helper; only index 0 is ever graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// Holds the bytes from UpdatePayload and is overwritten on every selected execution.
        /// </summary>
        private List<byte> payload = new List<byte>();
        #endregion

        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_032()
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
            // The service is started and stopped whether or not the test is selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            if (testCase.TestResultObject.m_IsSelected)
            {
                payload = ObjComm.objhelper.UpdatePayload((byte)(MsgType.PowerTransferUpdate));
                List<byte> ADTpayload = new List<byte> { (byte)MsgType.PowerTransferUpdate };
                // The stimulus is the type byte followed by the helper's payload; for example, if
                // UpdatePayload returns two bytes a and b, ADTpayload is the type byte, a, b.
                ADTpayload.AddRange(payload);
                ObjComm.StartTestCase_V_1_3(2, CoilType.PRIMARY, SectionID.Phase7, false, true, ADTpayload);
                // Coil power goes on before BSUT output power, with the 500 wait between them.
                ObjComm.Pol_UserInteractions(TestAction.ControlCoilPower, CoilType.PRIMARY); // "On"
                ObjComm.WaitFor(500); //500
                ObjComm.Pol_UserInteractions(TestAction.ControlBsutOutputPower, CoilType.PRIMARY); // "On"
                // Returns when the PowerTransferUpdate status message is met or the one-minute
                // delay ends; whatever was captured is stored next.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE,CoilType.PRIMARY));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            // retval is never set, so false is returned on every path.
            return retval;
        }

        public bool ValidateTest()
        {
            bool retval = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No stored capture means the test is reported as not executed.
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
                QITestResult ADT_5o_ID = new QITestResult("TD_8_2_2 : Verify ADT 5 Odd packet", 1);
                QITestResult TterminateLessthan3 = new QITestResult("TD_8_2_2 : Measure T_terminate");
                //Validating ADT-5 ODd for ID
                QIPhaseControl ADTdetect = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.V_1_3_Negotiation, 0);
                // Without a negotiation phase, the else branch judges termination by the
                // PowerTransferUpdate message length.
                if (ADTdetect != null)
                {
                    QIMsg QIMsgADT = ObjComm.objhelper.GetExpectedPacketfromPhase(ADTdetect, MsgType.PowerTransferUpdate);
                    if (QIMsgADT != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(ADT_5o_ID, QIMsgADT.GlobalPktIndex, QIMsgADT.dStartTime, QIMsgADT.dStopTime);
                        // Finding the packet is enough to pass; its bytes are not compared with
                        // the payload sent.
                        ADT_5o_ID.UpdateTestResult(TestResult.PASS);
                        ADT_5o_ID.UpdateTestDesc("Tester sent ADT/5o packet at " + ModuleHelper.FormatTime(QIMsgADT.dStartTime, Units.Miiliseconds));
                        qITest.AddTest(ADT_5o_ID);


                        // The response phase is searched from the index of the phase that held the
                        // illegal packet.
                        QIPhaseControl ptx_cfgFail = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.CheckForResponse, ADTdetect.index, 1, MsgType.NONE | MsgType.V_1_3_None); //TERM Detect
                        QIMsg Termreq = ObjComm.objhelper.GetExpectedPacketfromPhase(ptx_cfgFail, MsgType.V_1_3_Data_TerminationReq, 1);
                        if (Termreq != null)
                        {
                            // T_terminate is measured from the illegal packet to the termination
                            // request.
                            ObjComm.objhelper.GetT_terminate(TterminateLessthan3, Termreq, QIMsgADT);
                            qITest.AddTest(TterminateLessthan3);
                        }
                        else
                        {
                            // Without a response phase after the illegal packet, or without a
                            // termination request in it, the transmitter is taken to have kept
                            // powering, so this subtest fails.
                            TterminateLessthan3.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            TterminateLessthan3.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(TterminateLessthan3);
                        }
                    }
                    else
                    {
                        // Without the packet there is nothing to time from, so only the
                        // NOT_EXECUTED ADT subtest is added.
                        ADT_5o_ID.UpdateTestResult(TestResult.NOT_EXECUTED);
                        ADT_5o_ID.UpdateTestDesc("Tester failed to send Auxiliary Data Transport packet,Verify the setup and rerun");
                        qITest.AddTest(ADT_5o_ID);
                    }

                }

                else
                {

                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(ADT_5o_ID, qIvalidationhelper, MsgType.PowerTransferUpdate.GetMsgLengthfromEnum());
                    qITest.AddTest(ADT_5o_ID);
                }

            }
            catch (Exception e)
            {
                // Exceptions are logged with the test id and swallowed; subtests added before the
                // throw stay.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, (testCase.TestId + " --> ValidateTest()" + e));
            }

            return retval;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> msgList = new List<StatusMessageElement>();
            StatusMessageElement msg;
            // One status entry makes the wait watch for a PowerTransferUpdate packet; the strings
            // below describe the seen and not-yet-seen states.
            msg = new StatusMessageElement(MsgType.PowerTransferUpdate, false, 1,
                                        (MsgDecodedEnum.Identification_Information));
            msg.strReceivedExpData = "Tester sent ADT/5o data packet.";
            msg.strNotreceivedExpData = "Tester yet to send ADT/5o data packet, please adjust the coil!";
            msgList.Add(msg);
            return new StatusMessage(msgList);
        }
    }
}
