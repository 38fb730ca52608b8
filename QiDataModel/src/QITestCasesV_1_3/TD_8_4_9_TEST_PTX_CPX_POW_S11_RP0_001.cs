/*
 * Runs the RP/0 test for case 9. ExecuteTestcase starts the tester, prompts for a coil insertion
 * and a removal, waits for communication and an RP/0 packet, and stores the capture in
 * qIvalidationhelpers. ValidateTest later takes the first stored capture, finds the power transfer
 * phase, keeps the received-power packets that decode to RP0, and grades how many there are and
 * how far apart consecutive ones are. Several packets pass the count check, one only warns, and
 * none fails. A timing sub-result is added only when there are at least two packets.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case TD_8_4_9: checks RP/0 packets in power transfer and that consecutive ones are
    /// spaced roughly 7.967 s apart.
    /// </summary>
    class TD_8_4_9_TEST_PTX_CPX_POW_S11_RP0_001 : iTestCase
    {
        /// <summary>
        /// Must be set before either run method: TestId brackets the service and labels log
        /// entries, and TestResultObject gates the run through m_IsSelected and collects every
        /// sub-result.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        /// <summary>
        /// Set in the constructor from GetTesterCommCfgObject. The run, the wait and every
        /// packet-helper call go through this one object.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Only index 0 is validated, so further runs on one instance add entries that ValidateTest
        /// never reads.
        /// </summary>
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

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Starts with an empty helper list, so validating before any run takes the capture-failure
        /// branch.
        /// </summary>
        public TD_8_4_9_TEST_PTX_CPX_POW_S11_RP0_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }


        /// <summary>
        /// Returns false on every path. When the case is not selected, the service is still started
        /// and stopped but no helper is stored, so a later ValidateTest fails.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool isSuccess = false;
            ObjComm.Start_Service(testCase.TestId);

            if (testCase.TestResultObject.m_IsSelected == true)
            {   //Send TD_8_4_9 Start Test notification!!
                ObjComm.StartTestCase_V_1_3(9, CoilType.TPR_1D, SectionID.Two);
                ObjComm.Pol_UserInteractions(TestAction.InsertCoil, CoilType.TPR_1A, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveCoil, CoilType.TPR_1D, true, true);
                // Passes a literal 180 where cases 11 and 12 pass
                // ObjComm.QITimingParameters._2_MinutesDelay. The capture is stored next whether
                // or not both awaited status messages arrived.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_1D));

            }
            ObjComm.Stop_Service(testCase.TestId);
            return isSuccess;
        }

        /// <summary>
        /// Returns false without touching the result in manual mode.
        /// </summary>
        public bool ValidateTest()
        {
            bool isSuccess = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    //qIvalidationhelper hold the list of QIMsgs in the Test sequence
                    isSuccess = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Rewrites the overall result from its current value once the overload has
                    // added its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc($"Could not capture complete messages, verify setup and re-run");
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// Returns false on every path; the verdict is carried only by the sub-results added to
        /// qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool isSuccess = false;
            try
            {
                // Which of these three sub-results reach qITest depends on the phase lookup and on
                // the RP/0 count below.
                QITestResult QiValidate1 = new QITestResult($"TD_8_4_9 : Verify Power Transfer Phase", 1);
                QITestResult QitestResRP0 = new QITestResult($"TD_8_4_9 : Verify RP/0 packets", 2);
                QITestResult QitestT_RxRP0 = new QITestResult($"TD_8_4_9 : Verify T_received for RP/0 packets", 3);


                // A null phase is reported as not staying in power transfer for at least 8
                // seconds, per the message below.
                var ExpdPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 10);

                if (ExpdPhase != null)
                {
                    QiValidate1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(QiValidate1);
                    // All received-power packets of the phase, in list order. The loop keeps those
                    // whose decoded value equals RP0, compared as a double.
                    List<QIMsg> RP0 = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(ExpdPhase.qIMsgs, MsgType.ReceivedPower);
                    List<QIMsg> QI0tmlst = new List<QIMsg>();
                    foreach (QIMsg qIMsg in RP0)
                    {
                        QIMsgElement t = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.RP_AdjustedPowerCorrectCurvature);
                        // The decoded element is not null checked, so an RP packet without it
                        // throws and only a log entry results.
                        if (t.DecodedVal == (double)ReceivedPower.RP0)
                            QI0tmlst.Add(qIMsg);
                    }
                    // Overwritten for each pair and not read after the loop.
                    double T_Rx = 0.0;
                    // A single RP/0 packet is only a warning, and no timing sub-result is added,
                    // since one packet has no interval.
                    if (QI0tmlst.Count == 1)
                    {
                        QitestResRP0.UpdateTestResult(TestResult.WARNING);
                        QitestResRP0.UpdateTestDesc($"Tester sent one RP/0 packet.", -1);
                        // Links the sub-result to the first RP/0 packet's index and start time, so
                        // the report can point at it.
                        ModuleHelper.Map_TestResult_Index_Timing(QitestResRP0, QI0tmlst.First().GlobalPktIndex, QI0tmlst.First().dStartTime, QI0tmlst.First().dStartTime);

                        qITest.AddTest(QitestResRP0);
                    }
                    else if (QI0tmlst.Count > 1)
                    {
                        QitestResRP0.UpdateTestResult(TestResult.PASS);
                        QitestResRP0.UpdateTestDesc($"Tester sent " + QI0tmlst.Count.ToString() + " RP/0 packets", -1);

                        // Only the first RP/0 packet's index and start time are mapped, even when
                        // several packets are present.
                        ModuleHelper.Map_TestResult_Index_Timing(QitestResRP0, QI0tmlst.First().GlobalPktIndex, QI0tmlst.First().dStartTime, QI0tmlst.First().dStartTime);

                        // For packets at 0.000, 7.967 and 15.960 the gaps are 7.967, which passes,
                        // and 7.993, which fails, so the timing sub-result ends as FAIL while both
                        // gaps stay in its description.
                        for (int i = 0; i < QI0tmlst.Count - 1; i++)
                        {
                            // Gaps must lie strictly between 7.957 and 7.977. For example, 7.960
                            // passes and 7.980 fails; each gap overwrites the result, so the last
                            // gap decides.
                            T_Rx = (QI0tmlst[i + 1].dStartTime - QI0tmlst[i].dStartTime);

                            if (T_Rx > 7.957 && T_Rx < 7.977)
                                QitestT_RxRP0.UpdateTestResult(TestResult.PASS);
                            else
                                QitestT_RxRP0.UpdateTestResult(TestResult.FAIL);
                            // One line is appended per pair, with the earlier packet's start time
                            // and the limits, so every gap is listed whatever the final verdict.
                            QitestT_RxRP0.UpdateTestDesc($"Measured T_received is " + ModuleHelper.FormatTime(T_Rx, Units.MILLI_SEC) + " observed at " + ModuleHelper.FormatTime(QI0tmlst[i].dStartTime, Units.MILLI_SEC) + "Limits[7.957S ~ 7.977S]", -1);
                        }
                        // The count and timing sub-results are added in that order, after every
                        // gap has been graded.
                        qITest.AddTest(QitestResRP0);
                        qITest.AddTest(QitestT_RxRP0);
                    }

                    else
                    {
                        // No RP/0 packets fails only the packet check, and the timing sub-result
                        // is never added.
                        QitestResRP0.UpdateTestResult(TestResult.FAIL);
                        QitestResRP0.UpdateTestDesc($"Tester unable to send RP/0 packets.", -1);
                        qITest.AddTest(QitestResRP0);
                    }

                }
                else
                {
                    // Only the phase sub-result is reported; the RP/0 checks are never reached.
                    QiValidate1.UpdateTestResult(TestResult.FAIL);
                    QiValidate1.UpdateTestDesc($"BSUT failed to be in PT phase atleast 8 seconds.", -1);
                    qITest.AddTest(QiValidate1);
                }

            }

            catch (Exception ex)
            {
                // Only logs with the test id. Sub-results already added stay on qITest, and false
                // is still returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString() + "--> ValidateTest()" + ex);
            }
            return isSuccess;
        }

        /// <summary>
        /// Awaits communication and then an RP/0 packet, the same as case 10.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> stmsgs = new List<StatusMessageElement>();

            // The first element waits for communication. The second also passes the decoded field
            // and the RP0 value, the same pair the validation filters on.
            StatusMessageElement st = new StatusMessageElement(MsgType.COMM_ID_STATUS_MSG, false, 1, MsgDecodedEnum.CommunicationEstablished);
            st.strReceivedExpData = "Tester establishes Communication with BSUT.";
            st.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            stmsgs.Add(st);

            StatusMessageElement st2 = new StatusMessageElement(MsgType.ReceivedPower, false, 2, MsgDecodedEnum.RP_AdjustedPowerCorrectCurvature, (int)ReceivedPower.RP0);
            st2.strReceivedExpData = "Tester sent RP/0 data packet.";
            st2.strNotreceivedExpData = "Tester yet to send RP/0 data packet, please adjust the coil!";
            stmsgs.Add(st2);

            // The 2 equals the number of elements in stmsgs.
            return new StatusMessage(stmsgs, 2);

        }

    }
}
