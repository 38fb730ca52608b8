/*
 * Runs Qi compliance test case 12, which uses the same start, coil prompts, wait and capture as
 * test 11, and then checks the timing between RP/4 packets. ExecuteTestcase stores the captured
 * messages as the first entry of qIvalidationhelpers, and ValidateTest grades that entry. After
 * the power transfer phase is found, RP/0 packets mark FAIL and RP/4 packets are collected. When
 * there are at least two RP/4 packets, each gap between consecutive start times is checked against
 * a fixed window.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;


namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_12_TEST_PTX_CPX_POW_S11_RP4_003 : iTestCase
    {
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
        /// Obtained in the constructor and used for every tester call; a caller may replace it
        /// through ObjComm before ExecuteTestcase.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        /// <summary>
        /// One capture is appended per selected run; only index 0 is validated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public TD_8_4_12_TEST_PTX_CPX_POW_S11_RP4_003()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }


        public bool ExecuteTestcase()
        {
            bool isSuccess = false;
            // Started before the selection check, so the Stop_Service call below runs whether or
            // not the case is selected.
            ObjComm.Start_Service(testCase.TestId);

            if (testCase.TestResultObject.m_IsSelected == true)
            {
                //Send TD_8_4_12 Start Test notification!!
                ObjComm.StartTestCase_V_1_3(12, CoilType.TPR_1D, SectionID.Two);
                ObjComm.Pol_UserInteractions(TestAction.InsertCoil, CoilType.TPR_1A, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveCoil, CoilType.TPR_1D, true, true);
                // Waits on the two expected items built by AddStatusMsgs: communication first,
                // then an RP/4 packet.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Skipped for an unselected case, so the list stays empty and ValidateTest records
                // FAIL.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_1D));

            }
            ObjComm.Stop_Service(testCase.TestId);
            return isSuccess;
        }

        public bool ValidateTest()
        {
            bool isSuccess = false;
            // Manual mode skips grading and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    //qIvalidationhelper hold the list of QIMsgs in the Test sequence
                    isSuccess = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The overall result is re-applied with its own value once the sub-results are
                    // in.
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
                QITestResult QiValidate1 = new QITestResult($"TD_8_4_12 : Verify Power Transfer Phase", 1);
                QITestResult QitestResRP4 = new QITestResult($"TD_8_4_12 : Verify RP/4 packet", 2);
                QITestResult QitestT_RxRP = new QITestResult($"TD_8_4_12 : Verify T received for RP/4 packets", 3);

                // Tests the class field rather than the helper parameter; an empty list adds a
                // single FAIL sub-result.
                if (qIvalidationhelpers.Count > 0)
                {

                    // A null phase leads to the FAIL branch that reports the phase was not
                    // entered.
                    var ExpdPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 5);

                    if (ExpdPhase != null)
                    {
                        QiValidate1.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(QiValidate1);

                        // Each received-power packet is decoded. RP/0 sets the RP/4 check to FAIL
                        // with its time, RP/4 is kept in capture order, and other values are
                        // skipped.
                        List<QIMsg> rp4 = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(ExpdPhase.qIMsgs, MsgType.ReceivedPower);
                        List<QIMsg> QI4tmlst = new List<QIMsg>();

                        foreach (QIMsg qIMsg in rp4)
                        {
                            QIMsgElement t = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.RP_AdjustedPowerCorrectCurvature);

                            if (t.DecodedVal == (double)ReceivedPower.RP0)
                            {
                                QitestResRP4.UpdateTestResult(TestResult.FAIL);
                                QitestResRP4.UpdateTestDesc($"RP/0 packet is observed at" + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.MILLI_SEC), -1);
                            }

                            else if (t.DecodedVal == (double)ReceivedPower.RP4)
                            {
                                QI4tmlst.Add(qIMsg);
                            }
                        }

                        // Two packets are the minimum needed to form one gap; zero or one gives a
                        // WARNING and no timing sub-result.
                        if (QI4tmlst.Count > 1)
                        {
                            QitestResRP4.UpdateTestResult(TestResult.PASS);
                            QitestResRP4.UpdateTestDesc($"tester sent " + QI4tmlst.Count.ToString() + " RP/4 packets", -1);
                            qITest.AddTest(QitestResRP4);

                            double T_Rx = 0.0;
                            // With N RP/4 packets there are N-1 gaps, and the timing result and
                            // description are updated once for each gap in order.
                            for (int i = 0; i < QI4tmlst.Count - 1; i++)
                            {
                                // The gap is the difference between the start times of
                                // neighbouring packets; for example, starts at 10.000 and 17.967
                                // give 7.967.
                                T_Rx = (QI4tmlst[i + 1].dStartTime - QI4tmlst[i].dStartTime);

                                // Both bounds are exclusive: 7.967 passes, while exactly 7.957 or
                                // 7.977 falls into the FAIL branch.
                                if (T_Rx > 7.957 && T_Rx < 7.977)
                                {
                                    QitestT_RxRP.UpdateTestResult(TestResult.PASS);
                                    QitestT_RxRP.UpdateTestDesc($"Measured T_received at " + ModuleHelper.FormatTime(QI4tmlst[i].dStartTime, Units.MILLI_SEC) + " is " + ModuleHelper.FormatTime(T_Rx, Units.MILLI_SEC) + "Limits[7.957S ~ 7.977S]", -1);

                                }
                                else
                                {
                                    QitestT_RxRP.UpdateTestResult(TestResult.FAIL);
                                    QitestT_RxRP.UpdateTestDesc($"Measured T_received at " + ModuleHelper.FormatTime(QI4tmlst[i].dStartTime, Units.MILLI_SEC) + " is " + ModuleHelper.FormatTime(T_Rx, Units.MILLI_SEC) + "Limits[7.957S ~ 7.977S]", -1);
                                }
                            }
                            // Added only when at least one gap was measured.
                            qITest.AddTest(QitestT_RxRP);
                        }
                        else
                        {
                            QitestResRP4.UpdateTestResult(TestResult.WARNING);
                            QitestResRP4.UpdateTestDesc($"Tester unable to send 2 RP4 data packets", -1);
                            qITest.AddTest(QitestResRP4);
                        }

                    }
                    else
                    {
                        QiValidate1.UpdateTestDesc($"BSUT couldnot enter into Power Transfer phase with two RP data packets..", -1);
                        QiValidate1.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(QiValidate1);
                    }

                }
                else
                {
                    QiValidate1.UpdateTestResult(TestResult.FAIL);
                    QiValidate1.UpdateTestDesc($"Could not capture complete messages, verify setup and re-run", -1);
                    qITest.AddTest(QiValidate1);
                }
            }

            catch (Exception ex)
            {
                // Exceptions are logged with the test id and not rethrown; the method still
                // returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString() + "--> ValidateTest()" + ex);
            }
            return isSuccess;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> stmsgs = new List<StatusMessageElement>();

            // First expected item: communication established.
            StatusMessageElement st = new StatusMessageElement(MsgType.COMM_ID_STATUS_MSG, false, 1, MsgDecodedEnum.CommunicationEstablished);
            st.strReceivedExpData = "Tester establishes Communication with BSUT.";
            st.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            stmsgs.Add(st);

            // Second expected item: a received-power packet whose decoded value equals RP/4, with
            // prompt text for when it is seen or still missing.
            StatusMessageElement st2 = new StatusMessageElement(MsgType.ReceivedPower, false, 2, MsgDecodedEnum.RP_AdjustedPowerCorrectCurvature, (int)ReceivedPower.RP4);
            st2.strReceivedExpData = "Tester sent RP/4 data packet.";
            st2.strNotreceivedExpData = "Tester yet to send RP/4 data packet, please adjust the coil!";
            stmsgs.Add(st2);

            return new StatusMessage(stmsgs, 2);

        }


    }
}
