/*
 * Four test cases each send one data packet through the tester on the reverse link, then check the
 * captured traffic for that packet and time the BSU_PRGT_REQ that follows it. Three cases send an
 * ADT type byte with a generated payload, and one sends a built ID frame. Each class works in two
 * steps. ExecuteTestcase opens the service, sends, waits for the tester's report and appends the
 * captured messages to qIvalidationhelpers. ValidateTest later reads the first capture and writes
 * packet and T_terminate subresults into the test's result object. All classes work through the
 * comm object from QI_TesterCommCfg.GetTesterCommCfgObject and its objhelper.
 */
using AppFrameWork;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Sends the ADT_76 type byte followed by its generated payload, looks for that packet in a
    /// TESTDATA phase, then times the BSU_PRGT_REQ found in a later PROF_DETECT phase.
    /// </summary>
    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_028 : iTestCase
    {
        /// <summary>
        /// Every send, wait and packet lookup in this class goes through this object and its
        /// objhelper, so replacing it through ObjComm changes both the sending and the judging
        /// side.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        private TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// ExecuteTestcase appends one capture per selected run and the validation reads only index
        /// 0, so the list must be filled before ValidateTest is called.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Holds the payload from the last UpdatePayload call; it is only read inside
        /// ExecuteTestcase, which overwrites it on each selected run.
        /// </summary>
        private List<byte> payload = new List<byte>();

        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_028()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Starting with an empty list is what lets ValidateTest tell that no capture was taken
            // and report TestFailedToRun.
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            // Start_Service and Stop_Service bracket the run whether or not the test is selected;
            // sending and capturing happen only when m_IsSelected is true.
            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                // The payload is built for the same ADT_76 byte that is put first, so the frame is
                // the type byte then the payload; for example, a 3-byte payload gives a 4-byte
                // list.
                payload = ObjComm.objhelper.UpdatePayload((byte)MsgType.ADT_76);
                List<byte> lsttestdata = new List<byte> { (byte)MsgType.ADT_76 };

                lsttestdata.AddRange(payload);

                // The frame goes to the tester as its test data on the reverse link with a Type1
                // coil; the prompts and waits below come after this call has started the run.
                ObjComm.StartTestCase_V_1_3(8, CoilType.Type1, SectionID.REVERSELINK, false, true, lsttestdata, false, -1, true);
                ObjComm.Pol_UserInteractions(TestAction.TitleAction, CoilType.Type1);
                // The title prompt, this wait of 500 and the PEHU_Err_Action prompt run in this
                // order before any message is awaited.
                ObjComm.WaitFor(500, null, false, 0);
                ObjComm.Pol_UserInteractions(TestAction.PEHU_Err_Action, CoilType.Type1);
                // Waits, bounded by the _1_MinutesDelay timing parameter, for the message
                // described by AddStatusMsgs, showing its received or not-yet-received prompt.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The capture is appended once the wait returns, with no check of what it saw; a
                // capture without the packet is later reported by the overload as TestFailedToRun
                // on qIt_1.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Type1));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bRetVal;
        }
        /// <summary>
        /// In manual mode the result object is left as it is and false is returned, so results must
        /// then be set by other means.
        /// </summary>
        public bool ValidateTest()
        {
		    bool bRetVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is judged; captures appended by later runs on the
                    // same object are not read.
                    bRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Once the overload has added its subresults, the object's own current overall
                    // result is passed back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Without a capture no subresult is added; the whole test is marked not run,
                    // with a setup hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.TestFailedToRun);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bRetVal;
        }
        /// <summary>
        /// Decides up to two subresults and adds each to qITest as soon as it is set. If there is
        /// no TESTDATA phase, the check goes to ValidateIllegalPacketsTermination_CFG. If the phase
        /// has no packet, qIt_1 is marked not run. If the packet is found, qIt_1 passes and qIt_2
        /// is judged from the detach request. Subresults added before an exception stay in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
			bool bRetVal = false;
			try
	        {
                QITestResult qIt_1 = new QITestResult("TD_8_2_8 : Verify ADT/7e packet",1);
	            QITestResult qIt_2 = new QITestResult("TD_8_2_8 : Measure T_terminate",2);

                // The first TESTDATA phase is searched for starting from 0; its index is reused
                // below so that the detach request is tied to this phase.
                QIPhaseControl qipobj = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TESTDATA, 0, 1, MsgType.PWR_TX_CTRL);
                if (qipobj != null)
                {
                    QIMsg qiobj = ObjComm.objhelper.GetExpectedPacketfromPhase(qipobj, MsgType.ADT_76, 1);
                    if (qiobj != null)
                    {
                        // Records the packet's global index and its start and stop times against
                        // qIt_1 before the pass is set.
                        ModuleHelper.Map_TestResult_Index_Timing(qIt_1, qiobj.GlobalPktIndex, qiobj.dStartTime, qiobj.dStopTime);
                        qIt_1.UpdateTestResult(TestResult.PASS);
                        qIt_1.UpdateTestDesc("Tester sent ADT/7e data packet at " + ModuleHelper.FormatTime(qiobj.dStartTime, Units.MS));
                        qITest.AddTest(qIt_1);
                        // The PROF_DETECT search passes the TESTDATA phase's index where the first
                        // search passed 0.
                        QIPhaseControl phasell = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PROF_DETECT, qipobj.index, 1, MsgType.PWR_TX_CTRL);
                        // The request can be missing from the found phase; that counts as no
                        // detach, as a missing phase does.
                        QIMsg qiI = ObjComm.objhelper.GetExpectedPacketfromPhase(phasell, MsgType.BSU_PRGT_REQ, 1);
                        if (qiI != null)
                        {
                            // GetT_terminate receives the request and the sent packet. In this
                            // branch qIt_2 gets its result and text only from that call.
                            ObjComm.objhelper.GetT_terminate(qIt_2, qiI, qiobj);
                            qITest.AddTest(qIt_2);
                        }
                        else
                        {
                            // A missing request counts as a FAIL of the timing subresult, not as a
                            // run failure, and qIt_1 keeps its PASS.
                            qIt_2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            qIt_2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qIt_2);
                        }
                    }
                    else
                    {
                        // The phase exists but holds no ADT_76 packet, so qIt_1 is marked not run
                        // and qIt_2 is never added.
                        qIt_1.UpdateTestResult(TestResult.TestFailedToRun);
                        qIt_1.UpdateTestDesc("Tester unable to send ADT/7e packet,Verify the setup and rerun");
                        qITest.AddTest(qIt_1);
                    }
                }
                else
                {
                    // Without a TESTDATA phase, qIt_1 is judged by
                    // ValidateIllegalPacketsTermination_CFG, given the ADT_76 length from
                    // EnumHelper cast to int; qIt_2 is left out.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qIt_1, qIvalidationhelper, (int)EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_76));
                    qITest.AddTest(qIt_1);
               }
            }
		    catch (Exception err)
		    {
		        // Errors are only logged with the test id, so the caller still goes on to call
		        // UpdateTestResult.
		        FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, testCase.TestId + " --> ValidateTest()" + err);
            }
		    return bRetVal;
        }
        /// <summary>
        /// Describes the single message the wait in ExecuteTestcase looks for: ADT_76 decoded as
        /// TESTDATA, with prompt texts for the received and the not-yet-received case. The count 1
        /// is given to both the element and the StatusMessage.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstmsg = new List<StatusMessageElement>();
            StatusMessageElement msg1 = new StatusMessageElement(MsgType.ADT_76, false, 1, MsgDecodedEnum.TESTDATA);
            msg1.strReceivedExpData = "Tester sent ADT/7e data packet.";
            msg1.strNotreceivedExpData = "Tester yet to send ADT/7e data packet, please adjust the coil!";
            lstmsg.Add(msg1);
            return new StatusMessage(lstmsg, 1);
        }
    }

    /// <summary>
    /// Runs the same sequence as the ADT_76 case, but sends, looks up and names the ADT_7o type
    /// byte instead.
    /// </summary>
    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_029 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        private TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Holds the last UpdatePayload result for ADT_7o, overwritten on each selected run.
        /// </summary>
        private List<byte> payload = new List<byte>();

        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_029()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                // The payload is built for ADT_7o and the same byte leads the frame, so any change
                // to the type must be made in both places.
                payload = ObjComm.objhelper.UpdatePayload((byte)MsgType.ADT_7o);
                List<byte> lsttestdata = new List<byte> { (byte)MsgType.ADT_7o };

                lsttestdata.AddRange(payload);

                ObjComm.StartTestCase_V_1_3(8, CoilType.Type1, SectionID.REVERSELINK, false, true, lsttestdata, false, -1, true);
                ObjComm.Pol_UserInteractions(TestAction.TitleAction, CoilType.Type1);
                ObjComm.WaitFor(500, null, false, 0);
                ObjComm.Pol_UserInteractions(TestAction.PEHU_Err_Action, CoilType.Type1);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // As in the other cases, the capture is stored without checking what the wait saw.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Type1));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bRetVal;
        }

        public bool ValidateTest()
        {
            bool bRetVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is judged, as in the ADT_76 case.
                    bRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.TestFailedToRun);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bRetVal;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            try
            {
                QITestResult qIt_1 = new QITestResult("TD_8_2_8 : Verify ADT/7o packet",1);
                QITestResult qIt_2 = new QITestResult("TD_8_2_8 : Measure T_terminate",2);

                // The TESTDATA phase is searched from 0; its index then anchors the PROF_DETECT
                // search for the detach request.
                QIPhaseControl qipobj = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TESTDATA, 0, 1, MsgType.PWR_TX_CTRL);
                if (qipobj != null)
                {
                    QIMsg qiobj = ObjComm.objhelper.GetExpectedPacketfromPhase(qipobj, MsgType.ADT_7o, 1);
                    if (qiobj != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qIt_1, qiobj.GlobalPktIndex, qiobj.dStartTime, qiobj.dStopTime);
                        qIt_1.UpdateTestResult(TestResult.PASS);
                        qIt_1.UpdateTestDesc("Tester sent ADT/7o data packet at " + ModuleHelper.FormatTime(qiobj.dStartTime, Units.MS));
                        qITest.AddTest(qIt_1);
                        // The PROF_DETECT phase lookup may return nothing; the packet lookup on
                        // its result then decides between timing and the FAIL branch.
                        QIPhaseControl phasell = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PROF_DETECT, qipobj.index, 1, MsgType.PWR_TX_CTRL);
                        QIMsg qiI = ObjComm.objhelper.GetExpectedPacketfromPhase(phasell, MsgType.BSU_PRGT_REQ, 1);
                        if (qiI != null)
                        {
                            ObjComm.objhelper.GetT_terminate(qIt_2, qiI, qiobj);
                            qITest.AddTest(qIt_2);
                        }
                        else
                        {
                            // With no request found, the timing subresult fails while the packet
                            // subresult keeps its PASS.
                            qIt_2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            qIt_2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qIt_2);
                        }
                    }
                    else
                    {
                        // The phase exists but holds no ADT_7o packet, so only qIt_1 is added,
                        // marked not run.
                        qIt_1.UpdateTestResult(TestResult.TestFailedToRun);
                        qIt_1.UpdateTestDesc("Tester unable to send ADT/7o packet,Verify the setup and rerun");
                        qITest.AddTest(qIt_1);
                    }
                }
                else
                {
                    // The fallback uses the ADT_7o length from EnumHelper.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qIt_1, qIvalidationhelper, (int)EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_7o));
                    qITest.AddTest(qIt_1);
                }
            }
            catch (Exception err)
            {
                // The exception is logged and swallowed, so the overload still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, testCase.TestId + " --> ValidateTest()" + err);
            }
            return bRetVal;
        }
        /// <summary>
        /// Builds the wait description for ADT_7o decoded as TESTDATA, with its two prompt texts.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstmsg = new List<StatusMessageElement>();
            StatusMessageElement msg1 = new StatusMessageElement(MsgType.ADT_7o, false, 1, MsgDecodedEnum.TESTDATA);
            msg1.strReceivedExpData = "Tester sent ADT/7o data packet.";
            msg1.strNotreceivedExpData = "Tester yet to send ADT/7o data packet, please adjust the coil!";
            lstmsg.Add(msg1);
            return new StatusMessage(lstmsg, 1);
        }
    }

    /// <summary>
    /// Sends a built ID frame instead of an ADT packet, checks it in an ID_CONFIG phase with
    /// VerifyIdentificationPacket, then times the BSU_PRGT_REQ from a later PROF_DETECT phase.
    /// </summary>
    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_027 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        private TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Value from GetRandomPRMC for the current run; only its low 16 bits reach the frame.
        /// </summary>
        private uint mancode = 0;

        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_027()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The frame starts with the BSU_ID indicator byte from IdIframeIndicatorsNotRSP
                // and the fixed byte 0x13, not with a MsgType byte as the ADT cases do.
                List<byte> idpayload = new List<byte> { (byte)IdIframeIndicatorsNotRSP.BSU_ID, 0x13 };
                mancode = ModuleHelper.GetRandomPRMC();
                // The value is sent high byte first and masked. For example, 0x1234 adds 0x12 then
                // 0x34, while 0x12345 adds 0x23 then 0x45, because bits above 15 are dropped.
                idpayload.Add((byte)((mancode >> 8) & 0xFF));
                idpayload.Add((byte)((mancode) & 0xFF));

                // The bytes returned by getrandomData(4) finish the frame after the two value
                // bytes.
                idpayload.AddRange(ObjComm.objhelper.getrandomData(4));

                // The ID frame goes out through the same start call and arguments as the ADT
                // cases.
                ObjComm.StartTestCase_V_1_3(8, CoilType.Type1, SectionID.REVERSELINK, false, true, idpayload, false, -1, true);
                ObjComm.Pol_UserInteractions(TestAction.TitleAction, CoilType.Type1);
                ObjComm.WaitFor(500, null, false, 0);
                ObjComm.Pol_UserInteractions(TestAction.PEHU_Err_Action, CoilType.Type1);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Type1));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bRetVal;
        }

        public bool ValidateTest()
        {
            bool bRetVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is judged.
                    bRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.TestFailedToRun);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bRetVal;
        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            try
            {
                ////1. Verify illegal ID packet
                //2. measure T_terminate
                QITestResult qIt_1 = new QITestResult("TD_8_2_8 : Verify illegal ID packet", 1);
                QITestResult qIt_2 = new QITestResult("TD_8_2_8 : Measure T_terminate", 2);

                // Unlike the ADT cases, the search is for an ID_CONFIG phase, and both this lookup
                // and the BSU_ID packet lookup pass 2 where the ADT cases pass 1.
                QIPhaseControl qipobj = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ID_CONFIG, 0, 2, MsgType.PWR_TX_CTRL);
                if (qipobj != null)
                {
                    QIMsg qiobj = ObjComm.objhelper.GetExpectedPacketfromPhase(qipobj, MsgType.BSU_ID, 2);
                    if (qiobj != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qIt_1, qiobj.GlobalPktIndex, qiobj.dStartTime, qiobj.dStopTime);
                        // VerifyIdentificationPacket runs on qIt_1, with -1, 3, 1 and 0, before
                        // the PASS below is applied.
                        ObjComm.objhelper.VerifyIdentificationPacket(qIt_1, qiobj, -1, 3, 1, 0);
                        qIt_1.UpdateTestResult(TestResult.PASS);
                        qIt_1.UpdateTestDesc("Tester sent ID data packet at " + ModuleHelper.FormatTime(qiobj.dStartTime, Units.MS));
                        qITest.AddTest(qIt_1);
                        // The PROF_DETECT search starts from the ID_CONFIG phase's index and
                        // passes 1, as in the ADT cases.
                        QIPhaseControl phasell = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PROF_DETECT, qipobj.index, 1, MsgType.PWR_TX_CTRL);
                        QIMsg qiI = ObjComm.objhelper.GetExpectedPacketfromPhase(phasell, MsgType.BSU_PRGT_REQ, 1);
                        if (qiI != null)
                        {
                            ObjComm.objhelper.GetT_terminate(qIt_2, qiI, qiobj);
                            qITest.AddTest(qIt_2);
                        }
                        else
                        {
                            // A missing detach request fails the timing subresult only.
                            qIt_2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            qIt_2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qIt_2);
                        }
                    }
                    else
                    {
                        // An ID_CONFIG phase without a BSU_ID packet leaves only qIt_1, marked not
                        // run.
                        qIt_1.UpdateTestResult(TestResult.TestFailedToRun);
                        qIt_1.UpdateTestDesc("Tester unable to send Identification data packet");
                        qITest.AddTest(qIt_1);
                    }
                }
                else
                {
                    // With no ID_CONFIG phase, the fallback is given the BSU_ID length from
                    // EnumHelper.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qIt_1, qIvalidationhelper, (int)EnumHelper.GetMsgLengthfromEnum(MsgType.BSU_ID));
                    qITest.AddTest(qIt_1);
                }
            }
            catch (Exception err)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, testCase.TestId + " --> ValidateTest()" + err);
            }
            return bRetVal;
        }
        /// <summary>
        /// Describes the BSU_ID message the wait in ExecuteTestcase looks for, decoded as TESTDATA,
        /// with its two prompt texts.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstmsg = new List<StatusMessageElement>();
            StatusMessageElement msg1 = new StatusMessageElement(MsgType.BSU_ID, false, 1, MsgDecodedEnum.TESTDATA);
            msg1.strReceivedExpData = "Tester sent Identification data packet.";
            msg1.strNotreceivedExpData = "Tester yet to send Identification data packet, please adjust the coil!";
            lstmsg.Add(msg1);
            return new StatusMessage(lstmsg, 1);
        }
    }

    /// <summary>
    /// Runs the same sequence as the other ADT cases with the ADT_67 type byte; its texts name the
    /// packet ADT/6o.
    /// </summary>
    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_026 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        private TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Holds the last UpdatePayload result for ADT_67, rewritten on each selected run.
        /// </summary>
        private List<byte> payload = new List<byte>();

        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_026()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                // The payload is built for the same ADT/6o type byte that is placed in front of it
                // below.
                payload = ObjComm.objhelper.UpdatePayload((byte)MsgType.ADT_67);
                List<byte> lsttestdata = new List<byte> { (byte)MsgType.ADT_67 };

                lsttestdata.AddRange(payload);

                // Sends the frame with the same start arguments as the other cases.
                ObjComm.StartTestCase_V_1_3(8, CoilType.Type1, SectionID.REVERSELINK, false, true, lsttestdata, false, -1, true);
                ObjComm.Pol_UserInteractions(TestAction.TitleAction, CoilType.Type1);
                ObjComm.WaitFor(500, null, false, 0);
                ObjComm.Pol_UserInteractions(TestAction.PEHU_Err_Action, CoilType.Type1);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The capture is stored for ValidateTest, which reads only the first one.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Type1));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bRetVal;
        }

        public bool ValidateTest()
        {
            bool bRetVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is judged.
                    bRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.TestFailedToRun);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bRetVal;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            try
            {
                QITestResult qIt_1 = new QITestResult("TD_8_2_8 : Verify ADT/6o packet",1);
                QITestResult qIt_2 = new QITestResult("TD_8_2_8 : Measure T_terminate",2);
                // The TESTDATA phase is searched from 0, and its index is reused for the
                // PROF_DETECT search.
                QIPhaseControl qipobj = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TESTDATA, 0, 1, MsgType.PWR_TX_CTRL);
                if (qipobj != null)
                {
                    // The lookup uses ADT_67, the same byte that led the sent frame.
                    QIMsg qiobj = ObjComm.objhelper.GetExpectedPacketfromPhase(qipobj, MsgType.ADT_67, 1);
                    if (qiobj != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qIt_1, qiobj.GlobalPktIndex, qiobj.dStartTime, qiobj.dStopTime);
                        qIt_1.UpdateTestResult(TestResult.PASS);
                        qIt_1.UpdateTestDesc("Tester sent ADT/6o data packet at " + ModuleHelper.FormatTime(qiobj.dStartTime, Units.MS));
                        qITest.AddTest(qIt_1);
                        QIPhaseControl phasell = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PROF_DETECT, qipobj.index, 1, MsgType.PWR_TX_CTRL);
                        QIMsg qiI = ObjComm.objhelper.GetExpectedPacketfromPhase(phasell, MsgType.BSU_PRGT_REQ, 1);
                        if (qiI != null)
                        {
                            // GetT_terminate sets qIt_2 from the request and the ADT_67 packet.
                            ObjComm.objhelper.GetT_terminate(qIt_2, qiI, qiobj);
                            qITest.AddTest(qIt_2);
                        }
                        else
                        {
                            // A missing detach request fails the timing subresult while the packet
                            // subresult stays PASS.
                            qIt_2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            qIt_2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qIt_2);
                        }
                    }
                    else
                    {
                        // The phase exists but holds no ADT_67 packet, so qIt_1 is marked not run
                        // and qIt_2 is not added.
                        qIt_1.UpdateTestResult(TestResult.TestFailedToRun);
                        qIt_1.UpdateTestDesc("Tester unable to send ADT/6o packet,Verify the setup and rerun");
                        qITest.AddTest(qIt_1);
                    }
                }
                else
                {
                    // The fallback is given the ADT_67 length from EnumHelper.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qIt_1, qIvalidationhelper, (int)EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_67));
                    qITest.AddTest(qIt_1);
                }
            }
            catch (Exception err)
            {
                // The exception is logged with the test id and not rethrown.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, testCase.TestId + " --> ValidateTest()" + err);
            }
            return bRetVal;
        }
        /// <summary>
        /// Builds the wait description for ADT_67 decoded as TESTDATA, with prompts naming it
        /// ADT/6o.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstmsg = new List<StatusMessageElement>();
            StatusMessageElement msg1 = new StatusMessageElement(MsgType.ADT_67, false, 1, MsgDecodedEnum.TESTDATA);
            msg1.strReceivedExpData = "Tester sent ADT/6o data packet.";
            msg1.strNotreceivedExpData = "Tester yet to send ADT/6o data packet, please adjust the coil!";
            lstmsg.Add(msg1);
            return new StatusMessage(lstmsg, 1);
        }
    }
}
