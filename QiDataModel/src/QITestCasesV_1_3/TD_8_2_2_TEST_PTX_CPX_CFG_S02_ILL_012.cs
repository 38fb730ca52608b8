/*
 * Runs one Qi compliance case on the primary coil. ExecuteTestcase opens monitoring and has the
 * tester send a proprietary packet that starts with the byte 0x18, followed by the bytes
 * UpdatePayload returns. It then stores the captured messages in qIvalidationhelpers. ValidateTest
 * later reads the first stored capture and adds sub-results for the packet identifier and for
 * T_terminate to the case's result object. The caller must set testCase before calling either
 * method, and ExecuteTestcase must run first, otherwise validation reports that no messages were
 * captured.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Each instance keeps its own capture list, so ValidateTest only sees captures that
    /// ExecuteTestcase made on the same object.
    /// </summary>
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_012 : iTestCase
    {

        /// <summary>
        /// The constructor leaves this null, so it must be assigned before ExecuteTestcase or
        /// ValidateTest, since both dereference it.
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
        /// <summary>
        /// Stores each coil from the test case execution
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Overwritten on each execution with UpdatePayload's result; the 0x18 header byte is kept
        /// only in the list sent to the tester, not here.
        /// </summary>
        List<byte> payload = new List<byte>();      // Packet payload
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Fills ObjComm from GetTesterCommCfgObject and starts with an empty capture list, so
        /// ValidateTest takes its no-capture branch until a run adds one.
        /// </summary>
        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_012() // Constructor of the test case
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The returned value stays false; the pass or fail outcome is recorded by ValidateTest,
        /// not here.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRet = false;


            // Start_Service runs before the selection check and Stop_Service after it, so
            // monitoring is opened and closed even for an unselected case, which adds nothing to
            // qIvalidationhelpers.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false); // Starts monitoring after the coil detection
            if (testCase.TestResultObject.m_IsSelected)
            {
                payload = ObjComm.objhelper.UpdatePayload(0x18);
                // The header byte goes first and the payload after it, e.g. [0x18, p0, p1, ...];
                // ValidateTest expects this same value as the decoded packet ID.
                List<byte> tmp = new List<byte>() { 0X18 };
                tmp.AddRange(payload);
                ObjComm.StartTestCase_V_1_3((int)ForeignObjType.Calibration, CoilType.PRIMARY, SectionID.Power_Transfer, false, true, tmp);
                // The start and stop interactions bracket the WaitFor(500) window in which the
                // packet is exchanged.
                ObjComm.Pol_UserInteractions(TestAction.iStartTest, CoilType.PRIMARY, true, true);
                ObjComm.WaitFor(500);	// Waits untill communication happens
                ObjComm.Pol_UserInteractions(TestAction.iStopTest, CoilType.PRIMARY, true, true);

                // Wait For FW to Finish Updating the Message
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // waitforvalidMsgs is given AddStatusMsgs, so the Prop/1e received or not-received
                // text is shown while it waits, and the capture is read only after it returns.
                // Each run appends one helper, but ValidateTest reads index 0 only.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY));// Copies the received messages to another variable
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);	// Stops monitoring the received messages
            return bRet;
        }

        public bool ValidateTest()
        {
            bool result = false;
            // In manual mode nothing is checked, the result object is left untouched and false is
            // returned.
            if (!ModuleHelper.IsManualMode)	// Auto mode
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // UpdateTestResult is called with the object's own TestResult after the
                    // overload has added its sub-results to it.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when ExecuteTestcase did not run, the case was not selected, or no
                    // capture was stored.
                    testCase.TestResultObject.UpdateTestResult(TestResult.eMSC_TEST_RESULT_FAILED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }

            return result;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                // Both sub-results are built up front; qiIllegalid is added on every path that
                // completes normally, qiTerminate only when the PROP_1E packet was found.
                QITestResult qiIllegalid = new QITestResult("TD_8_2_2 : Verify Proprietary/1e packet", 1);
                QITestResult qiTerminate = new QITestResult("TD_8_2_2 : Measure T_terminate");

                // If the capture holds no power-transfer phase, the identifier check falls through
                // to ValidateIllegalPacketsTermination_ID below.
                QIPhaseControl qiPowerTransferpc = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.ADT);
                if (qiPowerTransferpc != null)
                {
                    // A null message means the tester's packet was not captured in that phase, and
                    // the identifier check fails.
                    QIMsg msg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiPowerTransferpc, MsgType.PROP_1E, 0);
                    if (msg != null)
                    {
                        // Ties the sub-result to the packet's global index and its start and stop
                        // times.
                        ModuleHelper.Map_TestResult_Index_Timing(qiIllegalid, msg.GlobalPktIndex, msg.dStartTime, msg.dStopTime);
                        QIMsgElement packetIdentifier = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.MSC_MESSAGE_PROP_PACKET_ID);

                        // A pass needs the decoded packet ID to equal 0x18, the header byte sent
                        // in ExecuteTestcase; any other value fails and the received value is
                        // printed in hex.
                        if (packetIdentifier.DecodedVal == 0x18)
                        {
                            qiIllegalid.UpdateTestResult(TestResult.eMSC_TEST_RESULT_PASSED);
                            qiIllegalid.UpdateTestDesc("Tester sent Prop/1e packet at " + ModuleHelper.FormatTime(msg.dStartTime, Units.eMSC_UNITS_MICROSECONDS));
                            qITest.AddTest(qiIllegalid);
                        }
                        else
                        {
                            qiIllegalid.UpdateTestResult(TestResult.eMSC_TEST_RESULT_FAILED);
                            qiIllegalid.UpdateTestDesc("Tester sent PROP data packet is 0x" + packetIdentifier.ParamValue.ToString("X") + ", expected 0x18");
                            qITest.AddTest(qiIllegalid);
                        }

                        // The termination phase is looked up with the index of the power-transfer
                        // phase found above; if it is missing, T_terminate is reported as an error
                        // rather than a failure.
                        QIPhaseControl qiIllegalPhasectrl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.POWER_TRANSFER_TERMINATION, qiPowerTransferpc.index, 1, MsgType.ADT);
                        if (qiIllegalPhasectrl != null)
                        {
                            QIMsg qIMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiIllegalPhasectrl, MsgType.EOC, 1);
                            // GetT_terminate fills qiTerminate from the EOC message of the
                            // termination phase together with the proprietary packet.
                            ObjComm.objhelper.GetT_terminate(qiTerminate, qIMsg, msg);
                            qITest.AddTest(qiTerminate);
                        }
                        else
                        {
                            qiTerminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms", -1);
                            qiTerminate.UpdateTestResult(TestResult.eMSC_TEST_RESULT_ERROR);
                            qITest.AddTest(qiTerminate);
                        }
                    }
                    else
                    {
                        qiIllegalid.UpdateTestResult(TestResult.eMSC_TEST_RESULT_FAILED);
                        qiIllegalid.UpdateTestDesc("Tester failed to send Proprietary packet,Verify the setup and rerun");
                        qITest.AddTest(qiIllegalid);
                    }
                }
                else
                {
                    // Without a power-transfer phase, the identifier check is passed the PROP_1E
                    // message length from EnumHelper, and no T_terminate result is added.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(qiIllegalid, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.PROP_1E));
                    qITest.AddTest(qiIllegalid);
                }
            }
            catch (Exception e)
            {
                // Any exception is logged with the test ID; sub-results already added stay in
                // qITest, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + e?.ToString());
            }
            return result;
        }


        /// <summary>
        /// Function to add all the status messages of this particular test case
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // Builds a single status element for the primary coil; the returned StatusMessage only
            // supplies the operator text used during waitforvalidMsgs.
            List<StatusMessageElement> lstStatus = new List<StatusMessageElement>();

            StatusMessageElement qi01 = new StatusMessageElement(MsgType.PROP_1E, false, (int)CoilType.PRIMARY, MsgDecodedEnum.MSC_MESSAGE_INVALID_MESSAGE_CHECKSUM);// Not Defined
            qi01.strReceivedExpData = "Tester sent Prop/1e data packet.";
            qi01.strNotreceivedExpData = "Tester yet to send Prop/1e data packet, please adjust the coil!";
            lstStatus.Add(qi01);

            return new StatusMessage(lstStatus, (int)CoilType.PRIMARY);
        }

    }
}
