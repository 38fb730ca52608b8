/*
 * Runs a two-part FOD calibration compliance test for MP-profile BSUTs, then grades the captured
 * traffic. ExecuteTestcase sets the tester's received-power offset and reference Q factor for each
 * selected sub-case. It then guides the operator through coil placement and waits for the status
 * messages built by AddStatusMsgs. Each capture is stored with its subtest enum in the shared
 * qIvalidationhelpers list. ValidateTest must run afterwards: it matches each stored capture to
 * its QITestResult and passes both to Run_5_4_3_4, which checks the power transfer phase and times
 * the reply to a received power packet decoded as mode 2.
 */
using AppFrameWork;
using TeldeVio;
using TelroTra;
using System.Collections.Generic;


namespace QiDataModel.QITestCases
{
   public class TD_5_4_3_4_FOD_calibration_MP_TX_FOD_CALIBRATE_FO_ABSENT : iTestCase
    {
        /// <summary>
        /// Threshold on the integer value of ModuleHelper.potentialPower: at 3 or above TC-1a uses
        /// offset 705, below it 470.
        /// </summary>
        private const int TX_POT_PWR_8 = 3;

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures appended by ExecuteTestcase, one per sub-case run, and read in order by
        /// ValidateTest.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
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

        public TD_5_4_3_4_FOD_calibration_MP_TX_FOD_CALIBRATE_FO_ABSENT()
        {
            // Gets the tester communication object from its factory and starts with an empty
            // capture list, so ExecuteTestcase can append without a null check.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool Res = false;



            // Only MP-profile devices run the test; any other profile is marked NA with a
            // description and no tester activity.
            if (QIHelper._dutProfile == DutProfile.Profile_MP)
            {

                // Both TestList[0] and TestList[1] are indexed below, so at least two entries are
                // required; with fewer, neither sub-case runs.
                if (testCase.TestResultObject.TestList.Count > 1)
                {
                    ObjComm.Start_Service(testCase.TestId, null, false, 95);

                    #region TC-1 Received Power = 87.35mW
                    if (testCase.TestResultObject.TestList[0].m_IsSelected)
                    {
                        // TC-1 uses a fixed offset of 335 and Q factor 10, both set before
                        // StartTestCase for this sub-case.
                        ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335);
                        ObjComm.objTester.ConfigureRefQ_Factor(false, 10);
                        ObjComm.StartTestCase(32, 1/*specification reference number*/, CoilType.COIL_ALL_33_78MM, true, true);

                        // Adjust the Coil
                        ObjComm.Pol_UserInteractions(TestAction.AdjustCoil, CoilType.COIL_A6, true);

                        //Remove  and Place Coil
                        ObjComm.Pol_UserInteractions(TestAction.RemoveNPlaceCoil, CoilType.COIL_ALL_33_78MM, true);

                        //// Wait for valid messages
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                        //// Validate profiles
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1, CoilType.COIL_A11));
                    }
                    #endregion

                    #region TC-1a Received Power = Pot_pwr+87.35mW
                    if (testCase.TestResultObject.TestList[1].m_IsSelected)
                    {
                        // Example: a potentialPower that casts to 4 meets the threshold of 3 and
                        // selects 705; a value of 2 selects 470.
                        if ((int)ModuleHelper.potentialPower >= TX_POT_PWR_8)
                            ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 705);
                        else
                            ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 470);
                        ObjComm.objTester.ConfigureRefQ_Factor(false, 10);
                        ObjComm.StartTestCase(32, 2, CoilType.COIL_A11, true, true);

                        // Adjust the Coil
                        ObjComm.Pol_UserInteractions(TestAction.AdjustCoil, CoilType.COIL_A6, true);

                        //Remove  and Place Coil
                        ObjComm.Pol_UserInteractions(TestAction.RemoveNPlaceCoil, CoilType.COIL_A11, true);

                        //// Wait for valid messages
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        // The capture is taken right after waitforvalidMsgs returns and is tagged
                        // TC1a, so ValidateTest can route it to the matching result entry.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1a, CoilType.COIL_A11));

                    }
                    #endregion
                }

                // Reached on every MP run, after whichever sub-cases were selected.
                ObjComm.Stop_Service(testCase.TestId, null, false);

            }

            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.", -1);
            }
            return Res;
        }

        public bool ValidateTest()
        {
            bool Res = false;


            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Each capture is dispatched by its subtest enum; captures with any other enum
                    // are passed over.
                    for (int i = 0; i < qIvalidationhelpers.Count; i++)
                    {
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1)
                        {
                            // Find returns null when TestList has no entry with this enum;
                            // Run_5_4_3_4 would then throw on AddTest, and the catch below ends
                            // the whole loop.
                            QITestResult tc1 = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1);
                            Run_5_4_3_4(tc1, qIvalidationhelpers[i]);
                        }

                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1a)
                        {
                            QITestResult tc1a = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1a);
                            Run_5_4_3_4(tc1a, qIvalidationhelpers[i]);
                        }

                    }
                }
            }
            catch (System.Exception e)
            {
                // Logging is the only handling; captures after the failing one are not validated.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DBG_ERROR, "TD_5_4_3_4_FOD_calibration_MP_TX_FOD_CALIBRATE_FO_ABSENT-> ValidateTest()" + e);

            }


            return Res;

        }


        /// <summary>
        /// Grades one capture into qITest by adding up to two child results: the phase check, and
        /// the timing check when the phase was found. The parameter name hides the list property,
        /// so inside this method it refers to the single capture passed in.
        /// </summary>
        public bool Run_5_4_3_4(QITestResult qITest, QIvalidationhelper qIvalidationhelpers)
        {
            bool RES = false;
            QITestResult phasectrl_res = new QITestResult("5_4_3_4 : Verify Power Transfer phase",1);
            QITestResult Timer_Res = new QITestResult("5_4_3_4 : Verify timing between RP/1 packet and response of next RP/2 packet",2);

            // Looks up the power transfer phase in the capture's phase data; null means the device
            // never reached it, which fails the phase check and skips timing.
            QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0);
            if (qIPhaseControl != null)
            {
                phasectrl_res.UpdateTestResult(TestResult.PASS);
                qITest.AddTest(phasectrl_res);

                List<QIMsg> rp1 = new List<QIMsg>();
                List<QIMsg> rp2 = new List<QIMsg>();
                // Stops one short of the end so qIMsgs[i + 1] stays in range; each RP packet
                // directly followed by a charge status message is collected.
                for (int i = 0; i < qIPhaseControl.qIMsgs.Count - 1; i++)
                {
                    if (qIPhaseControl.qIMsgs[i].msgType == MsgType.RP2_RECEIVED_POWER_PKT && qIPhaseControl.qIMsgs[i + 1].msgType == MsgType.CHARGE_STATUS)
                    {
                        rp1.Add(qIPhaseControl.qIMsgs[i]);
                        rp2.Add(qIPhaseControl.qIMsgs[i + 1]);
                    }
                }
                QIMsg rp1_prev_pkt = null;
                QIMsg rp2_prev_pkt = null;
                double resp_Tm = 0;
                for (int i = 0; i < rp1.Count; i++)
                {
                    // Example: if rp1 holds packets A, B, C and B decodes to 2, rp1_prev_pkt
                    // becomes A and rp2_prev_pkt becomes B; a later match at C would overwrite
                    // them with B and C. A match at index 0 is skipped because it has no
                    // predecessor.
                    QIMsgElement chgpktele = ObjComm.objhelper.GetQIdecodedElement(rp1[i].iMsgElements, MsgDecodedEnum.Control_Error_Packet);
                    if (chgpktele != null && chgpktele.DecodedVal == 2)
                    {
                        if ((i - 1) >= 0)
                        {
                            rp1_prev_pkt = rp1[i - 1];
                            rp2_prev_pkt = rp1[i];
                        }
                    }
                }
                if (rp2_prev_pkt != null && rp1_prev_pkt != null)
                {
                    // The reply to the mode-2 packet is searched in the full phase message list,
                    // not only among the collected pairs.
                    QIMsg resppkt = ObjComm.objhelper.GetQImessageResponse(qIPhaseControl.qIMsgs, rp2_prev_pkt);
                    if (resppkt != null)
                    {
                        // Measured from the end of the preceding RP packet to the start of the
                        // reply; for example, stop 2.0 and start 5.5 give 3.5, which is under the
                        // limit of 10 and passes.
                        resp_Tm =  resppkt.dStartTime - rp1_prev_pkt.dStopTime;
                        if (resp_Tm < 10)
                        {
                            Timer_Res.UpdateTestDesc("Response time from RPP with mode 1 to responnse of RPP with mode 2 : " + ModuleHelper.FormatTime(resp_Tm, Units.SEC) + "Secs", -1);
                            Timer_Res.UpdateTestResult(TestResult.PASS);
                            qITest.AddTest(Timer_Res);
                        }
                        else
                        {
                            Timer_Res.UpdateTestDesc("Response time from RPP with mode 1 to responnse of RPP with mode 2 : " + ModuleHelper.FormatTime(resp_Tm, Units.SEC) + "Secs", -1);
                            Timer_Res.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(Timer_Res);
                        }

                    }
                    else
                    {
                        Timer_Res.UpdateTestDesc("No response observed for RP packet with mode 2", -1);
                        Timer_Res.UpdateTestResult(TestResult.INCOMPLETE);
                        qITest.AddTest(Timer_Res);
                    }

                }
                else
                {
                    // No qualifying pair of packets was found, so timing is INCOMPLETE with no
                    // description.
                    Timer_Res.UpdateTestResult(TestResult.INCOMPLETE);
                    qITest.AddTest(Timer_Res);
                }

            }
            else
            {
                phasectrl_res.UpdateTestDesc("BSUT couldnot enter into power transfer phase,Verify the setup and re-run again.",-1);
                phasectrl_res.UpdateTestResult(TestResult.FAIL);
                qITest.AddTest(phasectrl_res);
            }


            return RES;
        }

        /// <summary>
        /// Builds the status set that waitforvalidMsgs uses in both sub-cases: one element for the
        /// Identification packet and one for the RP packet, each carrying the prompt shown when it
        /// has or has not been seen.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> sList = new List<StatusMessageElement>();

            StatusMessageElement elem1 = new StatusMessageElement(MsgType.Identification, false, 1);
            elem1.strReceivedExpData = ("Tester established Communication with BSUT.");
            elem1.strNotreceivedExpData = ("Tester yet to establish Communication with BSUT, please adjust the coil!");
            sList.Add(elem1);

            StatusMessageElement elem2 = new StatusMessageElement(MsgType.RP2_RECEIVED_POWER_PKT, true, 2);
            elem2.strReceivedExpData = ("Tester sent RP packet.");
            elem2.strNotreceivedExpData = ("Tester yet to send RP packet, please adjust the coil");
            sList.Add(elem2);
            return new StatusMessage(sList, 2);
        }
    }
}
