/*
 * Runs and scores three subtests of a power transfer packet sequence check on the BSUT.
 * ExecuteTestcase starts the service and handles each selected subtest in turn. For each one it
 * triggers a TX coil capture, then waits for the operator in manual mode or for the listed status
 * messages in automatic mode, and stores the captured messages in qIvalidationhelpers tagged with
 * a subtest enum. ValidateTest later walks that list and passes each entry to ValidateSubtest1, 2
 * or 3. Those methods find phases and packets through objhelper and add child results to the
 * matching QITestResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

using AppFrameWork;
using TelroTra;
using TeldeVio;
using Microsoft.Win32;
using System.Threading;
using System.Drawing.Imaging;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Implements iTestCase, so a caller calls ExecuteTestcase to capture data and then
    /// ValidateTest to score what was stored in qIvalidationhelpers.
    /// </summary>
    public class TD_5_3_5_1_Power_transfer_Packet_sequence : iTestCase
    {
        #region Getters & Setters
        /// <summary>
        /// Must be set before ExecuteTestcase, because that method reads testObj.TestId and
        /// TestResultObject.TestList without a null check.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return this.testObj; }
            set { this.testObj = value; }
        }
        /// <summary>
        /// Replaces the communication object taken in the constructor; every capture, wait and
        /// validation call goes through this instance.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return this.m_ObjComm; }
            set { this.m_ObjComm = value; }
        }

        /// <summary>
        /// Each ExecuteTestcase pass appends one entry per selected subtest, and ValidateTest reads
        /// the entries back by their CompSubtestEnum tag rather than by position.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return this._qivalidation; }
            set { this._qivalidation = value; }
        }
        #endregion

        #region data members
        /// <summary>
        /// Backing fields for the three properties; the class methods use the fields and the
        /// properties interchangeably.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;

        #endregion

        #region constructor
        /// <summary>
        /// Takes the communication object from GetTesterCommCfgObject and creates an empty helper
        /// list, so Add calls in ExecuteTestcase do not meet a null list.
        /// </summary>
        public TD_5_3_5_1_Power_transfer_Packet_sequence()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region iTestCase Members

        /// <summary>
        /// Drives the capture phase only and does no scoring, apart from ValidateSubtest1 in manual
        /// mode. The return value stays false on every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            // The service is started with the test id here and stopped with the same id after all
            // selected subtests have run.
            ObjComm.Start_Service(testObj.TestId);

            // ------------Subetst1-------------------------------
            if (testCase.TestResultObject.TestList.Count > 2)
            {
                // The guard above is needed because TestList indexes 0, 1 and 2 map to subtests
                // 16, 16a and 16b; with two or fewer entries no subtest runs and no helper is
                // added.
                if (testCase.TestResultObject.TestList[0].m_IsSelected)
                {
                    string strtestdesc = "Monitor Picoscope application and measure Tpowerpacket to 50% stable value of BSUT .," + Environment.NewLine
                        + "Update Measured values.";

                    string strControlName = "Updated Measured Tpowerpacket Time";
                    double dMeasuredTpowerpacket = 0.0;
                    // The second argument follows the subtest position, 1 here and 2 and 3 in the
                    // later blocks. Capture is requested, then there is a 500 ms pause before
                    // waiting for the capture to finish.
                    ObjComm.StartTestCase(21, 1);
                    ObjComm.Pol_UserInteractions(TestAction.CaptureData, CoilType.TX);
                    ObjComm.WaitFor(500);
                    if (ObjComm.Pol_UserInteractions(TestAction.WaitForCapture, CoilType.TX))
                    {
                        if (ModuleHelper.IsManualMode)
                        {
                            FWAppObj.FWHost.ShowMessage(strtestdesc, testObj.TestCaseEnum.ToString());
                        }
                        else
                            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs16());
                        // The skip check sits inside the WaitForCapture branch, so for this
                        // subtest a skip is only recorded when that call returned true.
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped");
                        }
                    }
                    // The helper is added whether or not the capture wait succeeded, so
                    // ValidateTest still gets an entry tagged Test_16 to score.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_16));

                    // In manual mode scoring happens right away with dMeasuredTpowerpacket, which
                    // is still 0.0. qIvalidationhelpers[0] is the helper just added only when the
                    // list was empty before this run.
                    if (ModuleHelper.IsManualMode)
                    {
                        QITestResult qITest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_16);
                        ValidateSubtest1(qITest, qIvalidationhelpers[0], dMeasuredTpowerpacket);
                    }
                }


                // Subtest 16a follows the same capture and wait sequence, but here the
                // WaitForCapture result is not checked before the skip test.
                if (testCase.TestResultObject.TestList[1].m_IsSelected)
                {
                    string strtestdesc = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase ot not," + Environment.NewLine + "Update PASS if enters. else FAIL" + Environment.NewLine;

                    ObjComm.StartTestCase(21, 2);
                    ObjComm.Pol_UserInteractions(TestAction.CaptureData, CoilType.TX);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.WaitForCapture, CoilType.TX);
                    if (ModuleHelper.IsManualMode)
                    {
                        FWAppObj.FWHost.ShowMessage(strtestdesc, testObj.TestCaseEnum.ToString());
                    }
                    else
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs16a());
                    // A SKIPPED mark set here is read by ValidateTest, which turns it into INVALID
                    // instead of validating the capture.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.TestList[1].UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.TestList[1].UpdateTestDesc("Testcase is skipped");
                    }
                    // Tagged Test_16a so ValidateTest sends it to ValidateSubtest2.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_16a));
                }

                // Subtest 16b uses the same sequence with the AddStatusMsgs16b expectations, and
                // its helper is tagged Test_16b for ValidateSubtest3.
                if (testCase.TestResultObject.TestList[2].m_IsSelected)
                {
                    string strtestdesc = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase ot not," + Environment.NewLine + "Update PASS if enters. else FAIL" + Environment.NewLine;

                    ObjComm.StartTestCase(21, 3);
                    ObjComm.Pol_UserInteractions(TestAction.CaptureData, CoilType.TX);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.WaitForCapture, CoilType.TX);
                    if (ModuleHelper.IsManualMode)
                    {
                        FWAppObj.FWHost.ShowMessage(strtestdesc, testObj.TestCaseEnum.ToString());
                    }
                    else
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs16b());
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.TestList[2].UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.TestList[2].UpdateTestDesc("Testcase is skipped");
                    }
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_16b));
                }
            }

            // Reached after all three selection checks, whichever subtests were selected.
            ObjComm.Stop_Service(testObj.TestId);
            return retVal;
        }

        /// <summary>
        /// Scores every stored capture by its tag, and can meet the same tag more than once if
        /// ExecuteTestcase ran more than once. Returns false on every path.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            // An empty list means no subtest was captured, so the whole test case is marked
            // INVALID instead of any subtest.
            if (qIvalidationhelpers.Count > 0)
            {
                for (int i = 0; i < qIvalidationhelpers.Count; i++)
                {
                    if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_16)
                    {
                        QITestResult qITestbkp = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_16);
                        // A subtest marked SKIPPED during execution becomes INVALID, and its
                        // capture is not examined.
                        if (qITestbkp.TestResult == TestResult.SKIPPED)
                            qITestbkp.TestResult = TestResult.INVALID;
                        else
                            ValidateSubtest1(qITestbkp, qIvalidationhelpers[i]);
                    }
                    if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_16a)
                    {
                        QITestResult qITestbkp1 = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_16a);
                        if (qITestbkp1.TestResult == TestResult.SKIPPED)
                            qITestbkp1.TestResult = TestResult.INVALID;
                        else
                            ValidateSubtest2(qITestbkp1, qIvalidationhelpers[i]);
                    }
                    if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_16b)
                    {
                        QITestResult qITestbkp2 = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_16b);
                        if (qITestbkp2.TestResult == TestResult.SKIPPED)
                            qITestbkp2.TestResult = TestResult.INVALID;
                        else
                            ValidateSubtest3(qITestbkp2, qIvalidationhelpers[i]);
                    }
                }
            }
            else
            {
                // This sets the result on TestResultObject itself, not on one subtest entry.
                testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }
            return retVal;
        }
        #endregion

        #region Helper functions

        /// <summary>
        /// Scores subtest 16 as up to eight child results. It finds the identification and
        /// configuration phase, the digital ping phase before it, and the data transfer phase after
        /// it. The Tpowerpacket parameter is not read, so callers that pass a value get the same
        /// scoring as callers that do not.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper QipktData, double Tpowerpacket = -1.0)
        {
            bool retVal = false;

            QITestResult qiTestpingTime = new QITestResult("5.3.5.1_#16(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult qiTestPreamble = new QITestResult("5.3.5.1_#16(1.b): 11 bit Preamble checking", 2);
            QITestResult qiSignalStrength = new QITestResult("5.3.5.1_#16(1.c): Signal strength packet as first packet", 3);
            QITestResult qiidendification = new QITestResult("5.3.5.1_#16(1.d) : Verify identification packet", 4);
            QITestResult qiConfiguration = new QITestResult("5.3.5.1_#16(1.e) : Verify configuration packet", 5);
            QITestResult qiCapacity = new QITestResult("5.3.5.1_#16(1.f) : Verify Power control hold off", 6);
            QITestResult qiTstart = new QITestResult("5.3.5.1_#16(1.g) : Verify Time Tstart", 7);
            QITestResult qiTpowerpacket = new QITestResult("5.3.5.1_#16(3) : Measure Time interval Tpowerpacket  ", 8);
            QIMsg Ack_SS_msg = null;
            QIMsg signalStrengthMsg = null;
            QIMsg idmsg = null;
            QIMsg configmmsg = null;
            QIMsg cph_msg = null;
            QIMsg qimsgEndDataphase = null;

            // When no identification and configuration phase is found, none of the checks below
            // run and only the ping-time result is added, as INVALID.
            QIPhaseControl qiPhaseobj = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.IdentificationConfiguration, 0, 3);
            if (qiPhaseobj != null)
            {
                // The ping phase is searched backwards from the identification phase index, so the
                // signal strength and start data packets come from the ping just before
                // identification.
                QIPhaseControl qiPingPhaseObj = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.DigitalPing, qiPhaseobj.index);
                // Ack_SS_msg holds the SignalStrength packet and signalStrengthMsg holds the
                // StartData packet. The second one, not the first, is the start point for the 50%
                // stable time below.
                Ack_SS_msg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qiPingPhaseObj, MsgType.SignalStrength, 1);
                signalStrengthMsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qiPingPhaseObj, MsgType.StartData, 1);

                // The values 40 and 0.25 go to ValidatepingPhase, which sets qiTestpingTime.
                m_ObjComm.objhelper.ValidatepingPhase(qiTestpingTime, qiPingPhaseObj, 40, 0.25);
                testobj.AddTest(qiTestpingTime);

                // Only whether a SignalStrength packet exists decides this result; its contents
                // are not inspected here.
                if (Ack_SS_msg != null)
                    qiSignalStrength.UpdateTestResult(TestResult.PASS);
                else
                {
                    qiSignalStrength.UpdateTestResult(TestResult.INVALID);
                    qiSignalStrength.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                }
                testobj.AddTest(qiSignalStrength);
                m_ObjComm.objhelper.ValidatePreamble(qiTestPreamble, qiPhaseobj, 11);
                testobj.AddTest(qiTestPreamble);


                // Header types passed in order to the phase check, which also receives 15.0 and
                // false and writes its verdict to qiTstart.
                List<MsgType> identification_hdrs = new List<MsgType>() { MsgType.Identification, MsgType.Configuration, MsgType.PowerControlHoldOff };
                // The three packets are checked and added only when the phase check returns true.
                // Otherwise only qiTstart is added for this part.
                if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(qiTstart, qiPhaseobj, identification_hdrs, 15.0, false))
                {
                    idmsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhaseobj, MsgType.Identification, 1);
                    configmmsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhaseobj, MsgType.Configuration, 1);
                    cph_msg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhaseobj, MsgType.PowerControlHoldOff, 1);

                    m_ObjComm.objhelper.VerifyIdentificationPacket(qiidendification, idmsg);
                    m_ObjComm.objhelper.VerifyConfigurationPacket(qiConfiguration, configmmsg);
                    m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(qiCapacity, cph_msg);

                    testobj.AddTest(qiidendification);
                    testobj.AddTest(qiConfiguration);
                    testobj.AddTest(qiCapacity);
                }
                // qiTstart is added on both branches, so its result appears even when the packet
                // checks were skipped.
                testobj.AddTest(qiTstart);

                // The data transfer phase search starts at the identification phase index, so it
                // looks after that phase.
                QIPhaseControl dataphaseobj = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.DataTransfer, qiPhaseobj.index);
                if (dataphaseobj != null)
                {
                    qimsgEndDataphase = m_ObjComm.objhelper.GetExpectedPacketfromPhase(dataphaseobj, MsgType.EndData, 1);
                    // Time from the StartData packet to the EndData packet of the data transfer
                    // phase, as returned by Get50perStabletime in seconds.
                    double t50per = m_ObjComm.objhelper.Get50perStabletime(signalStrengthMsg, qimsgEndDataphase);

                    // Both limits are exclusive. For example, 0.220 s passes, while exactly 0.201
                    // s or 0.239 s fails.
                    if(t50per > 0.201 && t50per < 0.239)
                        qiTpowerpacket.UpdateTestResult(TestResult.PASS);
                    else
                        qiTpowerpacket.UpdateTestResult(TestResult.FAIL);

                    qiTpowerpacket.UpdateTestDesc(" Time interval (Tpowerpacket) of AC signal is " + ModuleHelper.FormatTime(t50per, Units.S) + "Limit [201ms ~ 239ms]");
                    testobj.AddTest(qiTpowerpacket);
                }
                else
                {
                    // With no data transfer phase after identification there is no end point to
                    // measure, so Tpowerpacket is failed rather than marked invalid.
                    qiTpowerpacket.UpdateTestResult(TestResult.FAIL);
                    qiTpowerpacket.UpdateTestDesc("BSUT failed to detach, Verify capture and confirm failure.");
                    testobj.AddTest(qiTpowerpacket);
                }
            }
            else
            {
                // Only the ping-time result is reported here. The other seven child results are
                // created but never added to testobj.
                qiTestpingTime.UpdateTestResult(TestResult.INVALID);
                qiTestpingTime.UpdateTestDesc("Tester failed to send PCH data packet, Verify the setup and rerun");
                testobj.AddTest(qiTestpingTime);
            }
            return retVal;
        }
        /// <summary>
        /// Scores subtest 16a. It checks that a power transfer phase exists, then checks that
        /// proprietary packets are each followed by a Control Error packet. qiTestTsilent is
        /// created but never added.
        /// </summary>
        public bool ValidateSubtest2(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool retVal = false;

            QITestResult qiTestPwrTransfer = new QITestResult("TD 5_3_5_1_#16(a)(1.a) : Establish communication and continue into power transfer phase.", 1);
            QITestResult qiTestTsilent = new QITestResult("TD 5_3_5_1_#16(a)(1.b) : Send T = 250ms between successive control error packets", 2);
            QITestResult qiTestPropPkt = new QITestResult("TD 5_3_5_1_#16(a)(1.c) : sending proprietary packet between successive conrol error packets", 3);

            // The values 0 and 26 go to the phase search; when no phase comes back, only the power
            // transfer result is reported, as INVALID.
            QIPhaseControl qiPhaseobj = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 26);

            if (qiPhaseobj != null)
            {
                qiTestPwrTransfer.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(qiTestPwrTransfer);
                // Each proprietary type is checked against the same qiTestPropPkt; the resulting
                // state depends on how UpdateTestResult combines repeated calls.
                validatePropPacketwithControlError(qiTestPropPkt, qiPhaseobj);
                testobj.AddTest(qiTestPropPkt);
            }
            else
            {
                qiTestPwrTransfer.UpdateTestResult(TestResult.INVALID);
                qiTestPwrTransfer.UpdateTestDesc("Tester failed to sustain communication to power transfer phase with Proprietary packets,Verify setup and re-run again.");
                testobj.AddTest(qiTestPwrTransfer);
            }
            return retVal;
        }
        /// <summary>
        /// Scores subtest 16b: how long the power transfer phase lasts, whether a Control Error,
        /// 0xE2, 0x58 sequence is present, and the timing between those packets. Any exception
        /// inside is caught and discarded, leaving testobj with whatever results were added before
        /// it.
        /// </summary>
        public bool ValidateSubtest3(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool retVal = false;
            try
            {
                // Sending proprietary packets 0xe2,0x58 in power transfer phase.
                QITestResult qiTestPwrTransfer = new QITestResult("TD 5_3_5_1_#16(b)(1.a) : Establish communication and continue into power transfer phase.", 1);
                QITestResult qiTestPacketSeq = new QITestResult("TD 5_3_5_1_#16(b)(1.b) : Verify the Packet sequence", 2);
                QITestResult qiTestTStatemachine = new QITestResult("TD 5_3_5_1_#16(b)(1.d) : Verify Tsilent", 4);

                List<MsgType> msgTypes = new List<MsgType>() { MsgType.Proprietary_0xE2, MsgType.Proprietary_0x58 };
                // msgTypes above is not used; the sequence types are passed inline below.
                QIPhaseControl qiPhaseobj = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 8);

                if (qiPhaseobj != null)
                {
                    // First and Last throw on an empty message list; such an exception ends up in
                    // the catch below.
                    QIMsg StartMsg = qiPhaseobj.qIMsgs.First();
                    QIMsg EndMsg = qiPhaseobj.qIMsgs.Last();

                    // Duration runs from the start of the first message to the stop of the last.
                    // For example, a start at 1.0 s and a stop at 13.5 s gives 12.5, which passes.
                    double ptdelay = EndMsg.dStopTime - StartMsg.dStartTime;
                    if (ptdelay >= 12.0)
                    {
                        qiTestPwrTransfer.UpdateTestResult(TestResult.PASS);
                        qiTestPwrTransfer.UpdateTestDesc("BSUT stayed in Power Transfer phase for more than 12seconds");
                    }
                    else
                    {
                        qiTestPwrTransfer.UpdateTestResult(TestResult.FAIL);
                        qiTestPwrTransfer.UpdateTestDesc("BSUT not stayed in Power Transfer phase for atleast 12 seconds");
                    }
                    testobj.AddTest(qiTestPwrTransfer);

                    List<MsgType> idmsgTypes = new List<MsgType>();


                    // idmsgTypes is an out value that is not used afterwards; only the returned
                    // message list is checked.
                    List<QIMsg> testqimsgs = m_ObjComm.objhelper.GetQImsgSequencefromList(qiPhaseobj.qIMsgs, new List<MsgType>() { MsgType.ControlError, MsgType.Proprietary_0xE2, MsgType.Proprietary_0x58 }, out idmsgTypes);

                    // At least three messages are needed, because indexes 0, 1 and 2 are read for
                    // the two timing checks.
                    if (testqimsgs.Count >= 3)
                    {
                        qiTestPacketSeq.UpdateTestResult(TestResult.PASS);
                        testobj.AddTest(qiTestPacketSeq);

                        // Both timing checks write into the same qiTestTStatemachine, one for the
                        // first to second message with 0.030 and one for the second to third with
                        // 0.006, each with 0.00025 and false flags.
                        ObjComm.objhelper.validateTimingbetweenMsgs(qiTestTStatemachine, testqimsgs[0], testqimsgs[1], 0.030, false, 0.00025, false);
                        ObjComm.objhelper.validateTimingbetweenMsgs(qiTestTStatemachine, testqimsgs[1], testqimsgs[2], 0.006, false, 0.00025, false);

                        testobj.AddTest(qiTestTStatemachine);
                    }
                    else
                    {
                        qiTestPacketSeq.UpdateTestResult(TestResult.FAIL);
                        qiTestPacketSeq.UpdateTestDesc("Tester established connection to power transfer phase without Proprietary packets ,Verify setup and re-run again.");
                        testobj.AddTest(qiTestPacketSeq);
                    }
                }
                else
                {
                    qiTestPwrTransfer.UpdateTestResult(TestResult.INVALID);
                    qiTestPwrTransfer.UpdateTestDesc("Tester could not establish connection to power transfer phase with Proprietary packets ,Verify setup and re-run again.");
                    testobj.AddTest(qiTestPwrTransfer);
                }
            }
            catch (Exception) { }
            return retVal;
        }

        /// <summary>
        /// Runs ValidatepropMessages for thirteen proprietary types against the same result object
        /// and phase message list. Returns false on every path, and foundcase1 is not used.
        /// </summary>
        private bool validatePropPacketwithControlError(QITestResult qITest, QIPhaseControl qIPhase)
        {
            bool retVal = false;


            bool foundcase1 = false;
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x18);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x19);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x28);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x29);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x38);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x48);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x58);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x68);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x78);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x84);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0xA4);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0xC4);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0xE2);

            return retVal;
        }

        /// <summary>
        /// Sets qITest for one proprietary type. It passes only when a tester packet of that type
        /// exists and a Control Error follows it immediately.
        /// </summary>
        private void ValidatepropMessages(QITestResult qITest, List<QIMsg> qimsgs,MsgType propType)
        {
            // Asks for a Tester packet of propType from the phase messages; the 0, 0 arguments go
            // to GetQImessage.
            QIMsg msg = ObjComm.objhelper.GetQImessage(qimsgs,false,propType,MsgCategory.Tester, 0, 0);
            
            if (msg != null)
            {
                // The message right after the proprietary packet must be a ControlError. A missing
                // next message is treated like a wrong type.
                QIMsg imnextmsg = ObjComm.objhelper.GetImmediateQImsg(qimsgs, msg);
                if (imnextmsg != null && imnextmsg.msgType == MsgType.ControlError)
                {
                    qITest.UpdateTestResult(TestResult.PASS);
                }
                else
                {
                    qITest.UpdateTestResult(TestResult.INVALID);
                    qITest.UpdateTestDesc("Tester unable to send Control Error message, verfy capture and confirm failure");
                }
            }
            else
            {
                qITest.UpdateTestResult(TestResult.INVALID);
                qITest.UpdateTestDesc("Tester unable to send Proprietary message, verfy capture and confirm failure");
            }
        }

        /// <summary>
        /// Expectations for subtest 16 in automatic mode: waitforvalidMsgs is given a single
        /// PowerControlHoldOff element plus the texts for received and not yet received.
        /// </summary>
        public StatusMessage AddStatusMsgs16()
        {
            List<StatusMessageElement> StatusMessageList = new List<StatusMessageElement>();
            StatusMessageElement statusmsg1 = new StatusMessageElement(MsgType.PowerControlHoldOff, false, 1);
            statusmsg1.strReceivedExpData = "Tester sent Power_Control_Hold_off message.";
            statusmsg1.strNotreceivedExpData = "Tester yet to send Power_Control_Hold_off message, please adjust the coil !";
            StatusMessageList.Add(statusmsg1);

            return new StatusMessage(StatusMessageList, 1);
        }

        /// <summary>
        /// Expectations for subtest 16a: ControlError as element 1 and Proprietary_0x18 as element
        /// 2. The count passed to StatusMessage matches the two elements added.
        /// </summary>
        public StatusMessage AddStatusMsgs16a()
        {
            List<StatusMessageElement> StatusMessageList = new List<StatusMessageElement>();
            StatusMessageElement statusmsg1 = new StatusMessageElement(MsgType.ControlError, false, 1);
            statusmsg1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusmsg1.strNotreceivedExpData = "Tester yet to establishes Communication with BSUT, please adjust the coil!";
            StatusMessageList.Add(statusmsg1);

            // Only the 0x18 proprietary type is listed here, although ValidateSubtest2 later
            // checks thirteen types.
            StatusMessageElement statusmsg2 = new StatusMessageElement(MsgType.Proprietary_0x18, false, 2);
            statusmsg2.strReceivedExpData = "Tester sent Proprietary messages between Control Error messages.";
            statusmsg2.strNotreceivedExpData = "Tester yet to send Proprietary messages, please adjust the coil !";
            StatusMessageList.Add(statusmsg2);

            return new StatusMessage(StatusMessageList, 2);
        }
        /// <summary>
        /// Expectations for subtest 16b, built the same way as 16a with two elements.
        /// </summary>
        public StatusMessage AddStatusMsgs16b()
        {
            List<StatusMessageElement> StatusMessageList = new List<StatusMessageElement>();
            StatusMessageElement statusmsg1 = new StatusMessageElement(MsgType.ControlError, false, 1);
            statusmsg1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusmsg1.strNotreceivedExpData = "Tester yet to establishes Communication with BSUT, please adjust the coil!";
            StatusMessageList.Add(statusmsg1);

            // Only 0x58 is listed as element 2, even though the text mentions both 0xE2 and 0x58.
            StatusMessageElement statusmsg2 = new StatusMessageElement(MsgType.Proprietary_0x58, false, 2);
            statusmsg2.strReceivedExpData = "Tester sent Proprietary 0xE2 and 0x58 messages.";
            statusmsg2.strNotreceivedExpData = "Tester yet to send Proprietary messages, please adjust the coil !";
            StatusMessageList.Add(statusmsg2);

            return new StatusMessage(StatusMessageList, 2);
        }
        #endregion
    }
}
