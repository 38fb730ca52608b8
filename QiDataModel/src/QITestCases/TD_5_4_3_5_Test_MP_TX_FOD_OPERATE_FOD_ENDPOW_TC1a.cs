/*
 * Runs and checks an EPP end-power FOD test on the MP3 coil. ExecuteTestcase configures the tester
 * (coil, reference Q factor, forced RP mode 0x04, and rP offsets chosen by potential power) and
 * asks the user to place the coil with a 1.5 mm spacer. It then waits for communication and an
 * FWCC_Info packet and stores the capture in a helper. ValidateTest passes the first helper to
 * ValidateSubtest, which finds the power transfer phase holding the EPT packet. It reports up to
 * five sub-results: the phase, no response to RP/4 packets, the EPT packet and its 0x0B reason,
 * the digital ping delay after it, and the guaranteed power negotiation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using AppFrameWork;
using TeldeVio;
using TelroTra;
using QiDataModel;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// ValidateTest has data only after ExecuteTestcase has run for an EPP profile with the test
    /// selected and appended a helper.
    /// </summary>
    public class TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FOD_ENDPOW_TC1a : iTestCase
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
            get { return _qivalidation; }

            set { _qivalidation = value; }

        }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        List<QIvalidationhelper> _qivalidation = null;

        int iFWmsgCount = 0;
        List<double> itempvalues = new List<double>();
        public TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FOD_ENDPOW_TC1a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bRetValue = false;

            // Non-EPP profiles get PASS with a not-applicable text, which ValidateTest keeps
            // because its empty-list branch only overwrites results that are not PASS.
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                if (testCase.TestResultObject.m_IsSelected)
                {

                    // Service start, tester reset and setup all sit inside the selected branch, so
                    // for an unselected test this method makes no tester call.
                    ObjComm.Start_Service(testObj.TestId);
                    CoilType type = CoilType.MP3Coil;
                    ObjComm.objTester.ClearPrevTestCase();
                    // These static flags in QIHelper and ModuleHelper are set before the tester is
                    // configured, and this method does not reset them.
                    QIHelper.isFODWithNoLoadRamp = true;
                    ModuleHelper.IsSkip_testCase = false;
                    ObjComm.objTester.CoilSelection(type, true);
                    ObjComm.objTester.ConfigureRefQ_Factor(false, 10);
                    // Forced RP mode 0x04 is switched off again with the same 0x04 value at the
                    // end of this branch, after Stop_Service.
                    ObjComm.objTester.ForceRPPMode(true, 0x04);
                    ObjComm.StartTestCase((int)TestCase.TD_5_4_5_TX_POW_FOD_MP, 8, CoilType.MP3Coil, true, false, false);
                    // Blocks on a message box until the user places the coil with the spacer and
                    // clicks OK. The induction coil is then activated, 500 is passed to WaitFor,
                    // and the MP3 coil is activated and placed.
                    m_ObjComm.ShowMessage_Place_and_remove("Place TPR#MP3 Coil along with 1.5mm spacer without FOD on the base Station and click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, false);
                    ObjComm.Pol_UserInteractions(TestAction.Activate_Only, CoilType.InductionCoil, false, true);
                    ObjComm.WaitFor(500, null, true);
                    ObjComm.Pol_UserInteractions(TestAction.Activate_and_Place, CoilType.MP3Coil, true, true);

                    // Potential power above 10 selects offsets of -45 for all three ranges, and 10
                    // or less selects -30. For example, 15 gives -45 and exactly 10 gives -30.
                    if (ModuleHelper.PotentialPowerValue > 10)
                        ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { -45, -45, -45 }, new List<double>() { 0, 0, 0 });

                    else
                        ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { -30, -30, -30 }, new List<double>() { 0, 0, 0 });

                    ObjComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower(true);

                    // Waits up to the three-minute delay for the two status steps from
                    // AddStatusMsgs, then stores the capture tagged MP3Coil.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MP3Coil));

                    ObjComm.Stop_Service(testCase.TestId);
                    ObjComm.objTester.ForceRPPMode(false, 0x04);
                }

            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's."); 

            }
            return bRetValue;
        }
        public bool ValidateTest()
        {
            bool bRetValue = false;
            try
            {
                // NONE becomes SKIPPED, and any other result is validated against the first helper
                // only. With no helper, results other than PASS become ERROR, and exceptions are
                // logged with the test id and swallowed.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qITestResult = testCase.TestResultObject;
                    if (qITestResult.TestResult == TestResult.NONE)
                        qITestResult.TestResult = TestResult.SKIPPED;
                    else
                        ValidateSubtest(qITestResult, qIvalidationhelpers[0]);
                }
                else
                {
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                    }
                }

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return bRetValue;
        }
        public bool ValidateSubtest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool b_RV = false;
            QITestResult qITest1 = new QITestResult("TD_5_4_3_5 : Verify Power Transfer Phase", 1);
            QITestResult qITest2 = new QITestResult("TD_5_4_3_5 : Verify Responce of RP/4", 2);
            QITestResult qITest3 = new QITestResult("TD_5_4_3_5 : Verify EPT data packet", 3);
            QITestResult qITest4 = new QITestResult("TD_5_4_3_5 : Verify Digital Ping after sending EPT data packet", 4);
            QITestResult qITest5 = new QITestResult("TD_5_4_3_5 : Verify Guaranteed Power is negotiated to potential power", 5);
            // Only power transfer phases are searched for the EPT packet.
            List<QIPhaseControl> Ppt_Phases = qIvalidationhelper.QIPhaseControl.FindAll(x => x.PhaseType == Phase_Type.ePTphase);

            QIPhaseControl Required_Ppt = null;
            if (Ppt_Phases.Count > 0)
            {
                foreach (QIPhaseControl item in Ppt_Phases)
                {
                    // Each pass gives the helper the whole list, so the loop ends on its first
                    // pass once a phase with an FWCC_Info message carrying 0x0B in
                    // InternalTemperatureLimit is found.
                    Required_Ppt = m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(Ppt_Phases, Phase_Type.ePTphase, MsgType.FWCC_Info, 0x0B, MsgDecodedEnum.InternalTemperatureLimit);
                    if (Required_Ppt != null)
                        break;
                }
            }

            if (Required_Ppt != null)
            {
                qITest1.UpdateTestResult(TestResult.PASS);
                qITest1.UpdateTestDesc("BSUT entered into Power Transfer Phase");
                qITest.AddTest(qITest1);
                // Collects FWNeogtiation packets whose requestor id decodes to 4. For each one, a
                // response found through GetQImessageResponse marks sub-result 2 ERROR and stops
                // the scan; a missing requestor element counts as not 4 through the
                // null-conditional.
                List<QIMsg> req_msgs_list = m_ObjComm.objhelper.GetListOfSimilarPacketsinPhase(Required_Ppt.qIMsgs, TeldeVio.MsgType.FWNeogtiation);
                List<QIMsg> Listmsgs_RP4 = new List<QIMsg>();
                foreach (var item in req_msgs_list)
                {
                    QIMsgElement bsutR = m_ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.NegotiationRequestor_Id);
                    if ((bsutR?.DecodedVal == 0x4))
                    {
                        Listmsgs_RP4.Add(item);
                        QIMsg RP4_resp = m_ObjComm.objhelper.GetQImessageResponse(Required_Ppt.qIMsgs, item, MsgDecodedEnum.NO_RSP);
                        if (RP4_resp != null)
                        {
                            qITest2.UpdateTestResult(TestResult.ERROR);
                            qITest2.UpdateTestDesc("BSUT sent response for RP4 data packet at " + ModuleHelper.FormatTime(item.dStartTime, Units.SEC));
                            ModuleHelper.Map_TestResult_Index_Timing(qITest2, RP4_resp.GlobalPktIndex, RP4_resp.dStartTime, RP4_resp.dStopTime);
                            qITest.AddTest(qITest2);
                            break;
                        }
                    }
                }

                // After an ERROR break the list is not empty, so this branch runs but skips PASS.
                // An empty list means the tester sent no RP/4 packets.
                if (Listmsgs_RP4?.Count > 0)
                {
                    if (qITest2.TestResult != TestResult.ERROR)
                    {
                        qITest2.UpdateTestResult(TestResult.PASS);
                        qITest2.UpdateTestDesc("BSUT didnot sent any response for RP4 data packets.");
                        qITest.AddTest(qITest2);
                    }
                }
                else
                {
                    qITest2.UpdateTestResult(TestResult.ERROR);
                    qITest2.UpdateTestDesc("Tester failed to send RP4 data packets");
                    qITest.AddTest(qITest2);
                }
                // The first FWCC_Info packet in the phase is taken as the EPT packet, and the
                // braces after this line only group the block.
                QIMsg EPT_TesterPacket = Required_Ppt.qIMsgs.Find(x => x.msgType == MsgType.FWCC_Info);
                {
                    if (EPT_TesterPacket != null)
                    {
                        QIMsg BasePacket = m_ObjComm.objhelper.GetExpectedPacketfromPhase(Required_Ppt, TeldeVio.MsgType.COMMToggle);
                        // Measures the time from the phase's COMMToggle base packet to the EPT
                        // packet: above 60 s sets PASS (for example 72 s), while 45 s sets ERROR.
                        // The reason check below then calls UpdateTestResult again for the same
                        // sub-result.
                        double abc = EPT_TesterPacket.dStartTime - BasePacket.dStartTime;
                        if (abc > 60)
                            qITest3.UpdateTestResult(TestResult.PASS);
                        else
                            qITest3.UpdateTestResult(TestResult.ERROR);
                        ModuleHelper.Map_TestResult_Index_Timing(qITest3, EPT_TesterPacket.GlobalPktIndex, EPT_TesterPacket.dStartTime, BasePacket.dStartTime);
                        qITest3.UpdateTestDesc("Tester sent EPT packet at " + ModuleHelper.FormatTime(abc, Units.SEC) + " after entering into Power Transfer phase.");
                        qITest3.UpdateTestDesc("Tester sent EPT packet at " + ModuleHelper.FormatTime(EPT_TesterPacket.dStartTime, Units.SEC));
                        QIMsgElement req_Reason = m_ObjComm.objhelper.GetQIdecodedElement(EPT_TesterPacket.iMsgElements, MsgDecodedEnum.InternalTemperatureLimit);
                        // A decoded reason of 11 (0x0B) sets PASS; a missing element or any other
                        // value sets ERROR.
                        if (req_Reason?.DecodedVal == 11)
                        {
                            qITest3.UpdateTestResult(TestResult.PASS);
                            qITest3.UpdateTestDesc("Tester sent EPT packet with 0x0B.");
                            qITest.AddTest(qITest3);
                        }
                        else
                        {
                            qITest3.UpdateTestResult(TestResult.ERROR);
                            qITest3.UpdateTestDesc("Tester failed to send EPT packet with 0x0B.");
                            qITest.AddTest(qITest3);
                        }
                    }
                    else
                    {
                        qITest3.UpdateTestResult(TestResult.ERROR);
                        qITest3.UpdateTestDesc("Tester failed to send EPT data packets");
                        qITest.AddTest(qITest3);
                    }
                }

                // Looks for a Pw4p2Phase using the EPT phase index. The start of its AssertionMsg
                // minus the EPT packet start is the response time, and under 0.5 s passes, so 0.3
                // s is PASS and 0.7 s is FAIL.
                QIPhaseControl Digital_Ping = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Pw4p2Phase, Required_Ppt.index, 0, MsgType.FWBSUTHEADER);
                {
                    if (Digital_Ping != null)
                    {
                        QIMsg BsutRespDP = m_ObjComm.objhelper.GetExpectedPacketfromPhase(Digital_Ping, MsgType.AssertionMsg);
                        double T_resp = BsutRespDP.dStartTime - EPT_TesterPacket.dStartTime;
                        if (T_resp < 0.5)
                            qITest4.UpdateTestResult(TestResult.PASS);
                        else
                            qITest4.UpdateTestResult(TestResult.FAIL);
                        qITest4.UpdateTestDesc("BSUT took " + ModuleHelper.FormatTime(T_resp, Units.SEC) + " for responding to digital ping");
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("T_Response", BsutRespDP.dStartTime.ToString(), T_resp.ToString(), Measurement_Unit.S, "None"));
                        ModuleHelper.Map_TestResult_Index_Timing(qITest4, EPT_TesterPacket.GlobalPktIndex, BsutRespDP.dStartTime, EPT_TesterPacket.dStartTime);
                        qITest.AddTest(qITest4);
                    }
                    else
                    {
                        qITest4.UpdateTestResult(TestResult.ERROR);
                        qITest4.UpdateTestDesc("BSUT failed to respond for Digital pings");
                        qITest.AddTest(qITest4);
                    }
                }

                // The negotiation is taken from the FwUpdPhase before the EPT phase, and the
                // helper call fills in sub-result 5.
                QIPhaseControl Negotiation = m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.FwUpdPhase, Required_Ppt.index);
                if(Negotiation!=null)
                {
                    m_ObjComm.objhelper.ValidateGuarenteedPowerNegotiatedtoPotentialPower(qITest5, Negotiation);
                    qITest.AddTest(qITest5);
                }
                else
                {
                    qITest5.UpdateTestResult(TestResult.ERROR);
                    qITest5.UpdateTestDesc("BSUT failed to enter into Negotiataion phase, verify the setup and rerun.");
                    qITest.AddTest(qITest5);
                }

            }
            else
            {
                // Without the EPT phase, only sub-result 1 is reported, as ERROR, and no further
                // checks run.
                qITest1.UpdateTestResult(TestResult.ERROR);
                qITest1.UpdateTestDesc("Tester unable to send EPT data packet.");
                qITest.AddTest(qITest1);
            }

            // b_RV stays false; outcomes are reported through qITest.
            return b_RV;

        }
        /// <summary>
        /// Method to Add the required Status Messages
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            // Builds two expected steps in order: communication with the BSUT, then an FWCC_Info
            // packet reported as the RP packet. The count passed to StatusMessage is 2.
            List<StatusMessageElement> lstStatusMessageElement = new List<StatusMessageElement>();
            StatusMessageElement stsMsgElemnt = new StatusMessageElement(MsgType.COMMToggle, false, 1);
            stsMsgElemnt.strReceivedExpData = "Tester established Communication with BSUT.";
            stsMsgElemnt.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstStatusMessageElement.Add(stsMsgElemnt);
            StatusMessageElement stsMsgElemnt1 = new StatusMessageElement(MsgType.FWCC_Info, false, 2);
            stsMsgElemnt1.strReceivedExpData = "Tester sent RP packet.";
            stsMsgElemnt1.strNotreceivedExpData = "Tester yet to send RP packet, please adjust the coil";
            lstStatusMessageElement.Add(stsMsgElemnt1);
            return new StatusMessage(lstStatusMessageElement, 2);
        }

    }
}
