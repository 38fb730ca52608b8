/*
 * Runs one RP/0 test case in two stages. ExecuteTestcase starts the tester, gives two coil
 * prompts, waits for status messages and stores the capture as a QIvalidationhelper. ValidateTest
 * then reads only the first stored helper, finds the power transfer phase, keeps the
 * received-power packets that decode to RP0, and adds up to three sub-results: phase entry, RP/0
 * count, and spacing of consecutive RP/0 packets. ExecuteTestcase must run first; otherwise the
 * list is empty and the case fails with the capture message.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case TD_8_4_10: checks the RP/0 packets in power transfer and, when there are several,
    /// that each gap is about 24 s.
    /// </summary>
    class TD_8_4_10_TEST_PTX_CPX_POW_S11_RP0_002 : iTestCase
    {
        /// <summary>
        /// Must be assigned before either run method: TestId brackets the service and labels log
        /// entries, and TestResultObject both gates the run through m_IsSelected and collects every
        /// sub-result.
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
        /// One entry is added per selected run, but ValidateTest reads only index 0, so entries
        /// from later runs of the same instance are ignored.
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

        public TD_8_4_10_TEST_PTX_CPX_POW_S11_RP0_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }


        /// <summary>
        /// Returns false on every path, because the run only captures data. The service is started
        /// and stopped even when the case is not selected, and then nothing is stored.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool isSuccess = false;
            ObjComm.Start_Service(testCase.TestId);

            if (testCase.TestResultObject.m_IsSelected == true)
            {   //Send TD_8_4_10 Start Test notification!!
                ObjComm.StartTestCase_V_1_3(10, CoilType.TPR_1D, SectionID.Two);
                ObjComm.Pol_UserInteractions(TestAction.InsertCoil, CoilType.TPR_1A, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveCoil, CoilType.TPR_1D, true, true);
                // Waits with a literal 180 where cases 11 and 12 use the two-minute parameter.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The capture is read after the wait whatever waitforvalidMsgs returned, so the
                // stored helper may be incomplete and validation decides the outcome.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_1D));

            }
            ObjComm.Stop_Service(testCase.TestId);
            return isSuccess;
        }

        /// <summary>
        /// In manual mode this returns false and leaves the result untouched. Otherwise the overall
        /// result is rewritten from its own value after the overload has added its sub-results.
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

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool isSuccess = false;
            try
            {
                // The sub-results are numbered 1 to 3. Only those passed to AddTest reach the
                // report, so the branch taken below decides which ones appear.
                QITestResult QiValidate1 = new QITestResult($"TD_8_4_10 : Verify Power Transfer Phase", 1);
                QITestResult QitestResRP0 = new QITestResult($"TD_8_4_10 : Verify RP/0 packets", 2);
                QITestResult QitestT_RxRP0 = new QITestResult($"TD_8_4_10 : Verify T_received for RP/0 packets", 3);


                // Passes 0, 0 and an RP message type to the phase lookup, so entry is judged by
                // the RP packet rather than by a count as in the other cases.
                var ExpdPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.ReceivedPower);

                if (ExpdPhase != null)
                {
                    QiValidate1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(QiValidate1);
                    // Holds every received-power packet of the phase, whatever its decoded value.
                    // The loop keeps, in list order, only those that decode to RP0.
                    List<QIMsg> rp4 = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(ExpdPhase.qIMsgs, MsgType.ReceivedPower);
                    List<QIMsg> QI0tmlst = new List<QIMsg>();

                    foreach (QIMsg qIMsg in rp4)
                    {
                        QIMsgElement t = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.RP_AdjustedPowerCorrectCurvature);
                        // Unlike cases 9, 11 and 12, a missing decoded element is skipped here
                        // instead of throwing.
                        if (t != null && t.DecodedVal == (int)ReceivedPower.RP0)
                            QI0tmlst.Add(qIMsg);
                    }
                    double T_Rx = 0.0;
                    // In this case several RP/0 packets give only a WARNING, and exactly one gives
                    // a PASS; case 9 uses the opposite mapping.
                    if (QI0tmlst.Count > 1)
                    {
                        QitestResRP0.UpdateTestResult(TestResult.WARNING);
                        QitestResRP0.UpdateTestDesc($"Tester sent " + QI0tmlst.Count.ToString() + " RP/0 packets", -1);
                        // Runs once per consecutive pair. For packets at 0.000, 24.000 and 48.020
                        // the gaps are 24.000, which passes, and 24.020, which fails, so the
                        // sub-result ends as FAIL.
                        for (int i = 0; i < QI0tmlst.Count - 1; i++)
                        {
                            // Accepted gaps lie strictly between 23.994 and 24.016. For example,
                            // 24.000 passes and 24.016 fails; the last gap decides the result.
                            T_Rx = (QI0tmlst[i + 1].dStartTime - QI0tmlst[i].dStartTime);

                            if (T_Rx > 23.994 && T_Rx < 24.016)
                                QitestT_RxRP0.UpdateTestResult(TestResult.PASS);
                            else
                                QitestT_RxRP0.UpdateTestResult(TestResult.FAIL);

                            // A line is appended for every pair, so all gaps appear in the
                            // description even though only the last verdict is kept. The printed
                            // time is that of the earlier packet.
                            QitestT_RxRP0.UpdateTestDesc($"Measured T_received is " + ModuleHelper.FormatTime(T_Rx, Units.MILLI_SEC) + " observed at " + ModuleHelper.FormatTime(QI0tmlst[i].dStartTime , Units.MILLI_SEC), -1);
                        }
                    }

                    else if (QI0tmlst.Count == 1)
                    {
                        QitestResRP0.UpdateTestResult(TestResult.PASS);
                        QitestResRP0.UpdateTestDesc($"Tester sent one RP/0 packet", -1);
                        QitestT_RxRP0.UpdateTestResult(TestResult.PASS);
                        QitestT_RxRP0.UpdateTestDesc($"Tester sent only one RP/0 packet", -1);
                    }

                    else
                    {
                        QitestResRP0.UpdateTestResult(TestResult.FAIL);
                        QitestResRP0.UpdateTestDesc($"Tester unable to send RP/0 packets.", -1);
                        // With no RP/0 packets, both sub-results fail, and the timing result has
                        // no description.
                        QitestT_RxRP0.UpdateTestResult(TestResult.FAIL);
                    }
                    // Both RP/0 sub-results are added on every path of the phase-found branch,
                    // including the case with no RP/0 packets.
                    qITest.AddTest(QitestResRP0);
                    qITest.AddTest(QitestT_RxRP0);

                }
                else
                {
                    // Only the phase sub-result is reported here, so neither the count nor the
                    // timing check appears.
                    QiValidate1.UpdateTestDesc($"BSUT couldnot enter Power Transfer Phase with atleast 1 RP Packet..", -1);
                    QiValidate1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(QiValidate1);
                }

            }

            catch (Exception ex)
            {
                // Only logs; sub-results already added stay on qITest, and false is still
                // returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString() + "--> ValidateTest()" + ex);
            }
            return isSuccess;
        }

        /// <summary>
        /// Awaits communication and then an RP packet decoding to RP/0.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> stmsgs = new List<StatusMessageElement>();

            StatusMessageElement st = new StatusMessageElement(MsgType.COMM_ID_STATUS_MSG, false, 1, MsgDecodedEnum.CommunicationEstablished);
            st.strReceivedExpData = "Tester establishes Communication with BSUT.";
            st.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            stmsgs.Add(st);

            // Unlike the first element, this one also passes the decoded field and the RP0 value,
            // the same pair the validation filters on.
            StatusMessageElement st2 = new StatusMessageElement(MsgType.ReceivedPower, false, 2, MsgDecodedEnum.RP_AdjustedPowerCorrectCurvature, (int)ReceivedPower.RP0);
            st2.strReceivedExpData = "Tester sent RP/0 data packet.";
            st2.strNotreceivedExpData = "Tester yet to send RP/0 data packet, please adjust the coil!";
            stmsgs.Add(st2);

            // The 2 equals the number of elements in stmsgs.
            return new StatusMessage(stmsgs, 2);

        }

    }
}
