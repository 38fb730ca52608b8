/*
 * Runs one Qi compliance test case (number 11) and then grades the captured traffic for RP/4
 * received-power packets. ExecuteTestcase opens the tester service, announces the test, drives the
 * coil insert and remove prompts, waits for the expected status messages, and stores the captured
 * messages as the first entry of qIvalidationhelpers. ValidateTest reads that entry, finds the
 * power transfer phase, and sorts its received-power packets into RP/0 and RP/4. Up to three
 * sub-results are then added to the test result: phase found, RP/4 count, and whether the first 15
 * RP/4 packets drew a response.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_11_TEST_PTX_CPX_POW_S11_RP4_001 : iTestCase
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
        /// Set by the constructor and used for every tester call; it is also exposed through
        /// ObjComm, so a caller can replace it before ExecuteTestcase runs.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        /// <summary>
        /// ExecuteTestcase appends one capture per selected run, but validation only ever reads
        /// index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public TD_8_4_11_TEST_PTX_CPX_POW_S11_RP4_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }


        public bool ExecuteTestcase()
        {
            bool isSuccess = false;
            // The service is started before the selection check, so Stop_Service below runs for
            // selected and unselected cases alike.
            ObjComm.Start_Service(testCase.TestId);

            if (testCase.TestResultObject.m_IsSelected == true)
            {   //Send TD_8_4_11 Start Test notification!!
                ObjComm.StartTestCase_V_1_3(11, CoilType.TPR_1D, SectionID.Two, true, false);
                // The insert prompt names TPR_1A while the start call, the remove prompt and the
                // stored capture all name TPR_1D.
                ObjComm.Pol_UserInteractions(TestAction.InsertCoil, CoilType.TPR_1A, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveCoil, CoilType.TPR_1D, true, true);
                // The expected-message list from AddStatusMsgs is passed here, so the wait tracks
                // communication first and then an RP/4 packet.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Only reached for a selected case; an unselected case leaves the list empty, and
                // ValidateTest then reports FAIL.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_1D));

            }
            ObjComm.Stop_Service(testCase.TestId);
            return isSuccess;
        }

        public bool ValidateTest()
        {
            bool isSuccess = false;
            // In manual mode nothing is graded and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    //qIvalidationhelper hold the list of QIMsgs in the Test sequence
                    isSuccess = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The overall result is written back with its own current value after the
                    // sub-results have been added.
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
                QITestResult QiValidate1 = new QITestResult($"TD_8_4_11 : Verify Power Transfer Phase", 1);
                QITestResult QitestResRP4 = new QITestResult($"TD_8_4_11 : Verify RP/4 packet", 2);
                QITestResult QitestT_RxRP = new QITestResult($"TD_8_4_11 : Verify Response for RP/4 packets", 3);


                // A null result means no power transfer phase matched, which leads to the FAIL
                // branch at the end.
                var ExpdPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 10);

                if (ExpdPhase != null)
                {
                    QiValidate1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(QiValidate1);

                    // Each received-power packet is decoded. RP/0 marks the RP/4 check FAIL with
                    // its time, RP/4 is collected, and any other value is ignored.
                    List<QIMsg> rp4 = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(ExpdPhase.qIMsgs, MsgType.ReceivedPower);
                    List<QIMsg> QI4tmlst = new List<QIMsg>();
                    foreach (QIMsg qIMsg in rp4)
                    {
                        QIMsgElement t = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.RP_AdjustedPowerCorrectCurvature);
                        if (t.DecodedVal == (double)ReceivedPower.RP0)
                        {
                            QitestResRP4.UpdateTestResult(TestResult.FAIL);
                            QitestResRP4.UpdateTestDesc($"Tester sent RP/0 packet at" + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.MILLI_SEC), -1);
                        }

                        else if (t.DecodedVal == (double)ReceivedPower.RP4)
                        {
                            QI4tmlst.Add(qIMsg);
                        }
                    }
                    // Fewer than 15 RP/4 packets gives a warning. At 15 or more, PASS is given.
                    // An earlier RP/0 FAIL is kept in both cases.
                    if (QI4tmlst.Count>=15)
                    {
                        QitestResRP4.UpdateTestResult(TestResult.PASS);
                        QitestResRP4.UpdateTestDesc($"tester sent " + QI4tmlst.Count.ToString() + " RP/4 packets", -1);
                        qITest.AddTest(QitestResRP4);

                        // Keeps only the first 15 RP/4 packets; for example, with 20 packets, 5
                        // are removed starting at index 15, and with exactly 15 none are removed.
                        QI4tmlst.RemoveRange(15,((QI4tmlst.Count)-15));

                       
                        // Becomes true at the first packet that gets a response, and it is never
                        // cleared.
                        bool bResponse = false;
                        foreach (QIMsg qIMsg in QI4tmlst)
                        {
                            // Searches the phase messages for a CommunicationEstablished response
                            // to this packet; null means no response was found.
                            QIMsg cstat = ObjComm.objhelper.GetQImessageResponse(ExpdPhase.qIMsgs, qIMsg, MsgDecodedEnum.CommunicationEstablished);
                            if (cstat == null)
                            {
                                // A response to any of the 15 packets keeps the WARNING
                                // verdict for the timing/response check.
                                if (!bResponse) QitestT_RxRP.UpdateTestResult(TestResult.PASS);
                                QitestT_RxRP.UpdateTestDesc($"No response is observed for RP/4 packet at "+ModuleHelper.FormatTime(qIMsg.dStartTime, Units.MILLI_SEC), -1);

                            }

                            else
                            {
                                bResponse = true;
                                QitestT_RxRP.UpdateTestResult(TestResult.WARNING);
                                QitestT_RxRP.UpdateTestDesc($"Response obtained for RP/4 packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime,Units.MILLI_SEC) + " is " + cstat.msgType.ToString(), -1);
                            }
                        }
                        // The response sub-result exists only on the 15-or-more path; with fewer
                        // packets only the count warning is recorded.
                        qITest.AddTest(QitestT_RxRP);
                    }
                    else
                    {
                        QitestResRP4.UpdateTestResult(TestResult.WARNING);
                        QitestResRP4.UpdateTestDesc($"Tester unable to send atleast 15 RP4 data packets", -1);
                        qITest.AddTest(QitestResRP4);
                    }

                }
                else
                {
                    QiValidate1.UpdateTestDesc($"BSUT unable to enter into Power Transfer phase with 15 RP packets..", -1);
                    QiValidate1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(QiValidate1);
                }

            }

            catch (Exception ex)
            {
                // Any exception is logged and swallowed, and sub-results added before it stay on
                // qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString() + "--> ValidateTest()" + ex);
            }
            return isSuccess;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> stmsgs = new List<StatusMessageElement>();

            // Two expected items, numbered 1 and 2: first, communication established, then a
            // received-power packet whose decoded value is RP/4; each carries prompt text for when
            // it is seen or still missing.
            StatusMessageElement st = new StatusMessageElement(MsgType.COMM_ID_STATUS_MSG, false, 1, MsgDecodedEnum.CommunicationEstablished);
            st.strReceivedExpData = "Tester establishes Communication with BSUT.";
            st.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            stmsgs.Add(st);

            StatusMessageElement st2 = new StatusMessageElement(MsgType.ReceivedPower, false, 2, MsgDecodedEnum.RP_AdjustedPowerCorrectCurvature, (int)ReceivedPower.RP4);
            st2.strReceivedExpData = "Tester sent RP/4 data packet.";
            st2.strNotreceivedExpData = "Tester yet to send RP/4 data packet, please adjust the coil!";
            stmsgs.Add(st2);

            return new StatusMessage(stmsgs, 2);

        }

    }
}
