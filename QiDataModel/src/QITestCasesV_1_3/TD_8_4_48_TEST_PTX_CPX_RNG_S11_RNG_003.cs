/*
 * Runs and grades one renegotiation scenario against a base station under test. ExecuteTestcase
 * makes the tester send an SRQ sequence, powers the coil, resets the phase and stores the captured
 * message log. ValidateTest later reads that stored log: it finds the power transfer phase and the
 * negotiation phase before it, groups the renegotiation attempts, and grades them into four
 * sub-results that are added to the test's result object. The two methods share state only through
 * qIvalidationhelpers, so ExecuteTestcase must run before ValidateTest, and only the first stored
 * capture is graded.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Management;
using TeldeVio;
using QiDataModel.QITestCases;
using AppFrameWork;
#endregion

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_4_48_TEST_PTX_CPX_RNG_S11_RNG_003 : iTestCase
    {
        /// <summary>
        /// Tester connection obtained in the constructor; execution and validation both go through
        /// it, including its objhelper for phase and message lookups.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures appended by ExecuteTestcase, one for each run with the test selected;
        /// ValidateTest reads only index 0, so repeated runs on the same instance keep grading the
        /// first capture.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;



        #region I Test Case Members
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
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// Both fields are filled here so ExecuteTestcase can append to the list without a null
        /// check.
        /// </summary>
        public TD_8_4_48_TEST_PTX_CPX_RNG_S11_RNG_003()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The service is started and stopped around the run whether or not the test is selected;
        /// when it is not selected nothing is captured, and ValidateTest then reports ERROR for
        /// missing messages.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {

                List<byte> payLoad = new List<byte>();
                // EnumDecodeV_1_3 supplies the SRQ prefix and two bytes are appended to it; the
                // last byte, 0x0B, is 11, the same value AddStatusMsgs expects on the SRQ/rp
                // packet, so the two must be changed together.
                payLoad = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                payLoad.Add(0x04);
                payLoad.Add(0x0B);
                CoilType coil = CoilType.HPP_Reliability_Alt;

                // The setup and payload are sent before any coil is powered, so the tester already
                // holds the sequence when the phase starts.
                ObjComm.StartTestCase_V_1_3(50, coil, SectionID.SRQ, true, true, payLoad);
                // The calibration coil is powered here, but the phase reset below uses the test
                // coil; the 500 wait separates the two actions.
                ObjComm.Pol_UserInteractions(TestAction.PowerONCoil, CoilType.HPP_V2_CalibrationCoil);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.ResetPhase, coil);
                // Waits on the four status elements from AddStatusMsgs with the given limits; the
                // messages are then read with Getupdatedmsgs and tagged with the test coil.
                ObjComm.waitforvalidMsgs(10, 650, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coil));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bRetVal;
        }

        public bool ValidateTest()
        {
            bool bRetVal = false;
            // In manual mode nothing is graded and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Sub-results are added to the test's own result object, and its TestResult is
                    // then passed back through UpdateTestResult.
                    bRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Sub-results are added to qITest only on paths that reach an AddTest call, so an
        /// exception part way through leaves the earlier ones in place; the exception is logged and
        /// false is returned.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            try
            {
                QITestResult Qi_Validation1 = new QITestResult("TD_8_4_48 : Verify Power Transfer Phase", 1);
                QITestResult Qi_Validation2 = new QITestResult("TD_8_4_48 : Verify SRQ/rp and SRQ/en data packet", 2);
                QITestResult Qi_Validation3 = new QITestResult("TD_8_4_48 : Verify Sequence of packets", 3);
                QITestResult Qi_Validation4 = new QITestResult("TD_8_4_48 : Verify the response of SRQ/en from sequences", 4);

                // Without a power transfer phase there is nothing to grade, and the outer else
                // reports ERROR on sub-result 1.
                QIPhaseControl objpt = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PwrTransfer);
                if (objpt != null)
                {

                    // The negotiation phase is searched for relative to the power transfer index,
                    // so it must come before power transfer in the phase list.
                    QIPhaseControl qiNego_phase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Nego, objpt.index);
                    if (qiNego_phase != null)
                    {
                        List<QIMsg> qIMsgs = null;
                        // The window runs from the first message of the negotiation phase to the
                        // first message of the DC/DC converter phase, or to the end of the log
                        // when there is no such phase; First() throws on an empty phase message
                        // list, and that lands in the catch.
                        QIPhaseControl dcCnctn_QiPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.DCDCConverter, objpt.index);
                        if (dcCnctn_QiPhase != null)
                        {
                            qIMsgs = qIvalidationhelper.qIMsgs.FindAll(x => (x.dStartTime >= qiNego_phase.qIMsgs.First().dStartTime && x.dStartTime <= dcCnctn_QiPhase.qIMsgs.First().dStartTime));

                        }
                        else
                        {
                            qIMsgs = qIvalidationhelper.qIMsgs.FindAll(x => (x.dStartTime >= qiNego_phase.qIMsgs.First().dStartTime));
                        }
                        // The out parameter replaces qIMsgs, so the list handed to
                        // GetRenegotiateSequence is the one this call produces.
                        ObjComm.objhelper.GetAttachToShutdownGroups(qIvalidationhelper, out qIMsgs);
                        Qi_Validation1.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(Qi_Validation1);

                        // Each inner list is one renegotiation attempt; a count above 4 means at
                        // least five attempts were found.
                        List<List<QIMsg>> rnSeqMessages = ObjComm.objhelper.GetRenegotiateSequence(qIMsgs);

                        if (rnSeqMessages.Count > 4)
                        {
                            // This PASS is provisional; the ACK count below overwrites it when at
                            // least five groups are built.
                            Qi_Validation3.UpdateTestResult(TestResult.PASS);
                            Qi_Validation3.UpdateTestDesc("Tester sent NEGO - SRQ/fsk - SRQ/en sequence for 5 times.");
                            List<List<QIMsg>> mesGrps = new List<List<QIMsg>>();
                            List<QIMsg> msgs = new List<QIMsg>();
                            // A group is built only for attempts that contain an "End Negotiation"
                            // message; it holds that message and, when the next message is a
                            // reply, that reply too, so each group has one or two entries.
                            for (int j = 0; j < rnSeqMessages.Count; j++)
                            {
                                QIMsg qIMsg = rnSeqMessages[j].Find(x => x.MsgDesc.Contains("End Negotiation"));
                                if (qIMsg != null)
                                {
                                    msgs.Add(qIMsg);
                                    QIMsg qIMsg1 = m_ObjComm.objhelper.GetImmediateQImsg(rnSeqMessages[j], qIMsg);
                                    if(qIMsg1!=null && qIMsg1.msgCategory == MsgCategory.Reply_Category)
                                    msgs.Add(qIMsg1);
                                    mesGrps.Add(msgs);
                                    msgs = new List<QIMsg>();
                                }

                            }
                            if (mesGrps.Count > 4)
                            {
                                // Group 0 must hold a reply to the first attempt; a group of size
                                // 1 means no reply followed End Negotiation.
                                if (mesGrps[0].Count > 1)
                                {
                                    // 0xFFE7 and 0xFFFF are the two values this test counts as
                                    // ACK.
                                    if (Convert.ToInt32(mesGrps[0][1].msgType) == 0xFFE7 || Convert.ToInt32(mesGrps[0][1].msgType) == 0xFFFF)
                                    {
                                        Qi_Validation2.UpdateTestResult(TestResult.PASS);
                                        Qi_Validation2.UpdateTestDesc("Logged Response for 1st Renego is ACK");
                                    }
                                    else
                                    {
                                        Qi_Validation2.UpdateTestResult(TestResult.FAIL);
                                        Qi_Validation2.UpdateTestDesc("Logged Response for 1st Renego is " + mesGrps[0][1].msgType);
                                    }
                                }
                                else
                                {
                                    Qi_Validation2.UpdateTestResult(TestResult.FAIL);
                                    Qi_Validation2.UpdateTestDesc("No response for 1st Renegotiation message");
                                }
                                // ACKs are counted over every group, the first included; with five
                                // groups and an ACK only in group 0, ACKRsp is 1 and sub-result 3
                                // passes, while a second ACK anywhere makes it fail.
                                int ACKRsp = 0;
                                for (int l = 0; l < mesGrps.Count; l++)
                                {
                                    for (int m = 0; m < mesGrps[l].Count; m++)
                                    {
                                        if (Convert.ToInt32(mesGrps[l][m].msgType) == 0xFFE7 || Convert.ToInt32(mesGrps[l][m].msgType) == 0xFFFF)
                                        {
                                            ACKRsp = ACKRsp + 1;
                                        }
                                    }
                                }
                                if (ACKRsp > 1)
                                {
                                    Qi_Validation3.UpdateTestResult(TestResult.FAIL);
                                    Qi_Validation3.UpdateTestDesc("Tester seen more then 1 ACK response");
                                }
                                else
                                {
                                    Qi_Validation3.UpdateTestResult(TestResult.PASS);
                                    Qi_Validation3.UpdateTestDesc("Tester seen 1 ACK response");
                                }

                                // The NAK count starts at group 1, which skips the first attempt;
                                // with five groups and a 0xFFE8 reply in groups 1 to 4, NACKRsp is
                                // 4 and sub-result 4 passes, while 3 gives FAIL.
                                int NACKRsp = 0;
                                for (int l = 1; l < mesGrps.Count; l++)
                                {
                                    for (int m = 0; m < mesGrps[l].Count; m++)
                                    {
                                        if (Convert.ToInt32(mesGrps[l][m].msgType) == 0xFFE8)
                                        {
                                            NACKRsp = NACKRsp + 1;
                                        }
                                    }
                                }
                                if (NACKRsp < 4)
                                {
                                    Qi_Validation4.UpdateTestResult(TestResult.FAIL);
                                    Qi_Validation4.UpdateTestDesc("Tester seen less than 4 NAK responses");
                                }
                                else
                                {
                                    Qi_Validation4.UpdateTestResult(TestResult.PASS);
                                    Qi_Validation4.UpdateTestDesc("Tester seen upto 4 NAK responses");
                                }
                            }
                            // These two are added even when fewer than five groups were built, and
                            // in that case no result was set on them here.
                            qITest.AddTest(Qi_Validation2);
                            qITest.AddTest(Qi_Validation4);
                        }
                        else
                        {
                            // With fewer than five attempts, the number of raw NEGO messages
                            // chooses the outcome: more than 4 gives FAIL, and 4 or fewer gives
                            // ERROR.
                            List<QIMsg> response = qIMsgs.FindAll(x => x.msgType == MsgType.NEGO);
                            if (response.Count > 4)
                            {
                                Qi_Validation3.UpdateTestResult(TestResult.FAIL);
                                Qi_Validation3.UpdateTestDesc("Tester failed to receive ACK/ATN and upto 4 NAK sequence.");
                            }
                            else
                            {
                                Qi_Validation3.UpdateTestResult(TestResult.ERROR);
                                Qi_Validation3.UpdateTestDesc("Tester failed to send NEGO - SRQ/fsk - SRQ/en sequence for 5 times.");
                            }
                        }
                        qITest.AddTest(Qi_Validation3);

                    }
                    else
                    {
                        Qi_Validation1.UpdateTestDesc("BSUT could not able to enter into power transfer phase ,Verify the setup and re run.");
                        Qi_Validation1.UpdateTestResult(TestResult.ERROR);
                        qITest.AddTest(Qi_Validation1);
                    }


                }
                else
                {
                    Qi_Validation1.UpdateTestDesc("Tester unable to send Sequence of data Packets, Verify the setup and re run.");

                    Qi_Validation1.UpdateTestResult(TestResult.ERROR);
                    qITest.AddTest(Qi_Validation1);
                }



            }
            catch (Exception exp)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + exp.ToString());
            }
            return bRetVal;
        }

        /// <summary>
        /// Builds the four status elements that waitforvalidMsgs watches for, numbered 1 to 4:
        /// communication, NEGO, the SRQ/rp packet with value 11, and SRQ/en with value 1. Each one
        /// carries the text shown when it is seen and the text shown while it is not yet seen.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMsgElements = new List<StatusMessageElement>();

            StatusMessageElement objstatusmsgpToV_1_3 = new StatusMessageElement(MsgType.COMMS, false, 1);
            objstatusmsgpToV_1_3.strReceivedExpData = "Tester establishes Communication with BSUT.";
            objstatusmsgpToV_1_3.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMsgElements.Add(objstatusmsgpToV_1_3);

            StatusMessageElement objstatusmsgNEGO = new StatusMessageElement(MsgType.NEGO, false, 2);
            objstatusmsgNEGO.strReceivedExpData = "Tester sent NEGO data packet.";
            objstatusmsgNEGO.strNotreceivedExpData = "Tester yet to send NEGO data packet, please adjust the coil!";
            statusMsgElements.Add(objstatusmsgNEGO);

            StatusMessageElement objstatusmsgSRQ1 = new StatusMessageElement(MsgType.SRQ_resolution_passive, false, 3, MsgDecodedEnum.SRQ_rp, 11);
            objstatusmsgSRQ1.strReceivedExpData = "Tester sent SRQ/rp data packet.";
            objstatusmsgSRQ1.strNotreceivedExpData = "Tester yet to send SRQ/rp data packet, please adjust the coil!";
            statusMsgElements.Add(objstatusmsgSRQ1);

            StatusMessageElement objstatusmsgSRQ2 = new StatusMessageElement(MsgType.SRQ_resolution_passive, false, 4, MsgDecodedEnum.SRQ_en, 1);
            objstatusmsgSRQ2.strReceivedExpData = "Tester sent SRQ/en data packet.";
            objstatusmsgSRQ2.strNotreceivedExpData = "Tester yet to send SRQ/en data packet, please adjust the coil!";
            statusMsgElements.Add(objstatusmsgSRQ2);

            // The 4 passed here matches the number of elements added above.
            StatusMessage Objstatusmsgs = new StatusMessage(statusMsgElements, 4);
            return Objstatusmsgs;
        }
        #endregion
    }
}
