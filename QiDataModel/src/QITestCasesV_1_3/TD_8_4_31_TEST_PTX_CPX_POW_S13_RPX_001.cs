/*
 * Runs one scripted test against the unit under test and then judges the captured traffic.
 * ExecuteTestcase starts the service and, if the test is selected, builds a custom command, drives
 * the session and prompts the user. It then waits for the status messages from AddStatusMsgs and
 * stores the captured messages as one QIvalidationhelper. ValidateTest must run afterwards, since
 * it reads only the first stored helper. It checks for the power transfer phase, checks
 * consecutive RP packet pairs through ReplacementOfRPPacket and checks responses to the last five
 * RP/3 packets, recording each check as a sub-result of the test result object.
 */
using TelroTra;
using TeldeVio;
using System;
using System.Collections.Generic;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_31_TEST_PTX_CPX_POW_S13_RPX_001 : iTestCase
    {
        #region variables
        /// <summary>
        /// Filled by the constructor from GetTesterCommCfgObject; every command, wait and message
        /// lookup in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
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

        /// <summary>
        /// Stays empty unless the test is selected when ExecuteTestcase runs; ValidateTest treats
        /// an empty list as a capture failure.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        #endregion
        public TD_8_4_31_TEST_PTX_CPX_POW_S13_RPX_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool flag = false;
            // Start_Service runs before the selection check, and Stop_Service runs after it, so
            // both calls happen even for an unselected test.
            m_ObjComm.Start_Service(testCase.TestId, null);
           
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> customcmdlist = new List<byte>();
                // The command is the bytes returned for RP with -1, then the byte 3, then two
                // random bytes; if the decode returns n bytes, the list holds n + 3.
                customcmdlist = m_ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.RP, -1);
                customcmdlist.Add(3);
                customcmdlist.AddRange(m_ObjComm.objhelper.getrandomData(2));
                // The same coil type is passed to StartTestCase_V_1_3, to the data-collection
                // prompt and to the stored validation helper.
                AppFrameWork.CoilType coiltype = AppFrameWork.CoilType.X42mm_Ver_1_2_3;
                this.m_ObjComm.StartTestCase_V_1_3(31, coiltype, SectionID.Sec10_3_2_1, false, true, customcmdlist, false, -1, true, 0, true);
                // The user is asked to remove the coil first; WaitFor(500) comes before the
                // data-collection prompt.
                this.m_ObjComm.Pol_UserInteractions(TeldeVio.TestAction.RemoveCoil, AppFrameWork.CoilType.Free);
                this.m_ObjComm.WaitFor(500);
                this.m_ObjComm.Pol_UserInteractions(TeldeVio.TestAction.Datacollection, coiltype);
                // Blocks on the two status elements built by AddStatusMsgs, using 10 and the
                // two-minute delay parameter.
                m_ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                
                // Snapshots the updated messages once, with subtest NONE, so ValidateTest works on
                // this single capture.
                qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, AppFrameWork.CoilType.X42mm_Ver_1_2_3));               
            }
            ObjComm.Stop_Service(testCase.TestId);
            return (flag);
        }

        /// <summary>
        /// In manual mode nothing is updated and false is returned; otherwise an empty capture list
        /// marks the test FAIL with a setup hint.
        /// </summary>
        public bool ValidateTest()
        {
            bool flag = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    flag = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result already stored on TestResultObject after the sub-tests
                    // have been added to it.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return flag;
        }

        #region Testcase specific code
        /// <summary>
        /// Sub-result 1 must pass before sub-results 2 and 3 are evaluated; the outcome is reported
        /// through qITest sub-results.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool isTestPassed = false;
            try
            {
                // Phase type 3, decoded element 24 compared against 3, and element 124 used for
                // locating responses.
                byte customMode_PowTrasnPhase = 3;
                byte customMode_3 = 3;
                int customMode_124 = 124;
                int customMode_24 = 24;
                QITestResult testSubobj1 = new QITestResult("TD_8_4_31 : Verify Power Transfer Phase", 1);
                QITestResult testSubobj2 = new QITestResult("TD_8_4_31 : Verify RP/3 packet", 2);
                QITestResult testSubobj3 = new QITestResult("TD_8_4_31 : Verify Response of RP/3 packets", 3);
                // Looks for a phase of type 3 that holds a 64561 message whose element 24 decodes
                // to 3; if none is found, only a failed sub-result 1 is added.
                QIPhaseControl powTransfPhase = m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, (Phase_Type)customMode_PowTrasnPhase, (MsgType)64561, 3, (MsgDecodedEnum)customMode_24);
                if (powTransfPhase != null)
                {
                   
                    // The phase is replaced by the one GetMaxPhaseMsgs returns, and all later
                    // checks read its messages.
                    powTransfPhase = m_ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, (Phase_Type)customMode_PowTrasnPhase, (MsgType)64561);
                    testSubobj1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(testSubobj1);

                    // Compares each pair of RP packets against mode 0 and then mode 3, adding its
                    // own sub-results straight to qITest.
                    ReplacementOfRPPacket(testSubobj2, powTransfPhase, 0, (int)customMode_3,qITest);

                    // Keeps only RP packets whose element 24 decodes to 3; their order is the
                    // order GetListOfSimilarPacketsinPhase returns.
                    List<QIMsg> lstRPpackets = m_ObjComm.objhelper.GetListOfSimilarPacketsinPhase(powTransfPhase.qIMsgs, (MsgType)64561);
                   
                    List<QIMsg> lstRP3packets = new List<QIMsg>();
                    foreach (QIMsg pkt in lstRPpackets)
                    {
                        QIMsgElement msgele = m_ObjComm.objhelper.GetQIdecodedElement(pkt.iMsgElements, (MsgDecodedEnum)customMode_24);
                        if (msgele.DecodedVal == (int)customMode_3)
                            lstRP3packets.Add(pkt);
                    }
                    // With 7 RP/3 packets, rpcount runs 7, 6, 5, 4, 3, so indexes 6 down to 2 are
                    // checked: the last five, newest first.
                    if (lstRP3packets.Count>= 5)
                    {
                        for (int rpcount = lstRP3packets.Count; rpcount > lstRP3packets.Count-5; rpcount--)
                        {
                            // Finds the response that follows the given RP/3 packet, using decoded
                            // element 124.
                            QIMsg msg = m_ObjComm.objhelper.GetQImessageResponse(powTransfPhase.qIMsgs, lstRP3packets[rpcount - 1], (MsgDecodedEnum)customMode_124);
                            if (msg != null)
                            {
                                
                                // Responses of type 65535 or 65513 pass and any other type gives a
                                // warning; each of the five packets updates the same testSubobj3.
                                if ((msg != null && msg.msgType == (MsgType)65535) || (msg != null && msg.msgType == (MsgType)65513))
                                    testSubobj3.UpdateTestResult(TestResult.PASS);
                                else
                                    testSubobj3.UpdateTestResult(TestResult.WARNING);
                                testSubobj3.UpdateTestDesc("Response observed for RP/3 packet at " + ModuleHelper.FormatTime(msg.dStartTime) + " is " + msg.msgType.ToString());
                                // Ties the sub-result to the response packet's global index and
                                // its start and stop times.
                                ModuleHelper.Map_TestResult_Index_Timing(testSubobj3, msg.GlobalPktIndex, msg.dStartTime, msg.dStopTime);
                            }
                            else
                            {
                                testSubobj3.UpdateTestResult(TestResult.FAIL);
                                testSubobj3.UpdateTestDesc("BSUT failed to send response for RP/3 packet at " + ModuleHelper.FormatTime(lstRP3packets[rpcount-1].dStartTime));
                            }
                        }
                    }
                    else
                    {
                        testSubobj3.UpdateTestResult(TestResult.FAIL);
                        testSubobj3.UpdateTestDesc("Tester failed to send atleast 5 RP/3 data packets.");
                    }
                    // Sub-result 3 is added once, whether it passed, warned or failed.
                    qITest.AddTest(testSubobj3);
                }
                else
                {
                    testSubobj1.UpdateTestResult(TestResult.FAIL);
                    testSubobj1.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with atleast one RP/3 packet.");
                    qITest.AddTest(testSubobj1);
                }
            }
            catch (Exception ex)
            {
                // Sub-results added before the exception stay on qITest; only the log entry
                // records the failure.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorMessage, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return isTestPassed;
        }

        /// <summary>
        /// Walks consecutive packet pairs and adds one new sub-result per visited index; a matching
        /// pair also skips its second packet. For modes 0,3,3,0,3 with First_Mode 0 and Second_Mode
        /// 3: index 0 passes and jumps to 2, index 2 fails as "RP/0", and index 3 passes, leaving
        /// three results. Fewer than two packets add none.
        /// </summary>
        public bool ReplacementOfRPPacket(QITestResult testobj, QIPhaseControl qIPhase, int First_Mode, int Second_Mode, QITestResult mainTestRes)
        {
            bool flag = false;
            List<QIMsg> lstRPPackets = m_ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhase.qIMsgs, (MsgType)64561);

            for (int count = 0; count < lstRPPackets.Count - 1; count++)
            {
                // The testobj parameter is replaced on every pass, so the caller's object is not
                // the one added.
                testobj = new QITestResult("TD_8_4_31 : Verify RP/3 packet", 2);
                QIMsgElement msgele2 = m_ObjComm.objhelper.GetQIdecodedElement(lstRPPackets[count].iMsgElements, (MsgDecodedEnum)24);
                if (msgele2 != null && msgele2.DecodedVal == First_Mode)
                {
                    QIMsgElement msgele3 = m_ObjComm.objhelper.GetQIdecodedElement(lstRPPackets[count+1].iMsgElements, (MsgDecodedEnum)24);
                    if (msgele3 != null && msgele3.DecodedVal == Second_Mode)
                    {
                        testobj.UpdateTestResult(TestResult.PASS);
                        testobj.UpdateTestDesc("Tester sent RP/" + Second_Mode + " at " + ModuleHelper.FormatTime(lstRPPackets[count+1].dStartTime));
                        // Uses the first packet's global index but the second packet's timing.
                        ModuleHelper.Map_TestResult_Index_Timing(testobj, lstRPPackets[count].GlobalPktIndex, lstRPPackets[count + 1].dStartTime, lstRPPackets[count + 1].dStopTime);
                        count++;
                    }
                    else
                    {
                        testobj.UpdateTestResult(TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester failed to send RP/" + Second_Mode + " packet, Verfiy the set up and rerun.");
                    }
                }
                else
                {
                    testobj.UpdateTestResult(TestResult.FAIL);
                    testobj.UpdateTestDesc("Tester failed to send RP/" + First_Mode + " packet, Verfiy the set up and rerun.");
                }
                mainTestRes.AddTest(testobj);
            }

            return flag;
        }

        #endregion


        /// <summary>
        /// Builds the two conditions that waitforvalidMsgs reports to the user: a type 3 message
        /// keyed on element 124, then a 64561 message whose element 24 equals 3. Each element
        /// carries the text shown when it is or is not yet received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstElements = new List<StatusMessageElement>();

            StatusMessageElement _status1 = new StatusMessageElement((MsgType)3, false, 1, (MsgDecodedEnum)124);
            _status1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            _status1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstElements.Add(_status1);

            StatusMessageElement _status2 = new StatusMessageElement((MsgType)64561, false, 2, (MsgDecodedEnum)24, 3);
            _status2.strReceivedExpData = "Tester sent RP/3 data packet.";
            _status2.strNotreceivedExpData = "Tester yet to send RP/3 data packet, please adjust the coil!";
            lstElements.Add(_status2);

            StatusMessage _Statusmsgs = new StatusMessage(lstElements, 2);
            return _Statusmsgs;
        }
    }
}
