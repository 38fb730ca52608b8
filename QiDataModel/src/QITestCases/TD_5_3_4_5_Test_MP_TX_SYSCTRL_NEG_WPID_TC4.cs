/*
 * Runs a base-profile tester session that waits for a General Request and two WPID packets, stores
 * the captured trace, and later grades the negotiation phase of that trace. ValidateTest depends
 * on ExecuteTestcase having appended a trace, and grades only the first one. ValidateSubtest4
 * checks the General Request exchange, then reads the protocol revision from the second General
 * Request message to decide whether short or long WPID is expected. It then validates the WPID
 * packets tied to ECC and ECB. Outcomes are stored as sub-results on the test case's result
 * object, and the boolean returns carry none of them.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCases
{
   public class TD_5_3_4_5_Test_MP_TX_SYSCTRL_NEG_WPID_TC4 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds the traces captured by ExecuteTestcase. An empty list means nothing was captured,
        /// and only index 0 is graded.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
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


        public TD_5_3_4_5_Test_MP_TX_SYSCTRL_NEG_WPID_TC4()
        {
            ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // The list starts empty so ValidateTest can tell whether a session captured anything.
            qIvalidationhelpers = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool retValue = false;

            // Non-base profiles get NA with no tester session. ValidateTest keeps that NA because
            // no trace is stored.
            if (QIHelper._dutProfile == DutProfile.WPC_BaseProfile) //Verify ECC status and WPID packet for Baseprofile BSUT
            {
                ObjComm.Start_Service(testObj.TestId);
                
                CoilType coilType = CoilType.TestCoil_63;
                // Here the service starts before the coil is chosen. A potential power of 4
                // selects TestCoil_10, while 10 keeps TestCoil_63.
                if ((int)ModuleHelper.potentialPower <= 6)
                    coilType = CoilType.TestCoil_10;

                // An unselected case stores no trace, which ValidateTest turns into NOT_TESTED.
                if (testCase.TestResultObject.m_IsSelected )
                {
                    ObjComm.StartTestCase(20, 4, coilType, true);
                    ObjComm.Pol_UserInteractions(TestAction.PlacePartOnCoil_InNegotiationPhase, CoilType.ReferenceCoil_A11,
                        true, true);

                    // The move to the test coil follows the negotiation placement on reference
                    // coil A11, and the two calls run in that order.
                    ObjComm.Pol_UserInteractions(TestAction.PlacePartOnCoil_InGEDphase, coilType);
                    
                    // Waits using the five-minute delay from the timing parameters against the
                    // three expectations built by AddStatusMsgs4.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs4());
                    // A skipped run still stores its trace below, so ValidateTest turns SKIPPED
                    // into TEST_NOT_CHECKED instead of grading it.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", (int)testresultdescStatus.TESTCASE_DESC_INFO);
                    }
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),
                        ComplianceSubtestEnum.NONE,  coilType));
                }

                ObjComm.Stop_Service(testObj.TestId);
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.",
                    (int)testresultdescStatus.TESTCASE_DESC_ERROR);
            }

            return retValue;

        }
        public bool ValidateTest()
        {
            bool retValue = false;

            try
            {
                bool bStatus = false;
                // A stored SKIPPED run becomes TEST_NOT_CHECKED, and any other stored run is
                // graded from index 0. With no trace, NA is kept and any other result becomes
                // NOT_TESTED.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult testobj = testCase.TestResultObject;
                    if (testobj.TestResult == TestResult.SKIPPED)
                        testobj.TestResult = TestResult.TEST_NOT_CHECKED;
                    else
                        ValidateSubtest4(testobj, qIvalidationhelpers[0]);
                }
                else
                {
                    if (testCase.TestResultObject.TestResult != TestResult.NA)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.NOT_TESTED);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", (int)testresultdescStatus.TESTCASE_DESC_ERROR);
                    }
                }
                return bStatus;

            }
            catch (Exception ex)
            {
                // An exception is only logged with the test id, and any sub-results added before
                // it stay.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FILE,
                  testCase.TestId + " -> ValidateTest()" + ex);
            }

            return retValue;
        }


        #region
        /// <summary>
        /// When the negotiation phase is missing, only subtest 1 is added. Otherwise subtests 1 and
        /// 2 are added, and subtests 3 and 4 are added only when the second General Request message
        /// exists and is an NC.
        /// </summary>
        public bool ValidateSubtest4(QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            Boolean bRetValue = false;

            QITestResult Subtestobj1 = new QITestResult("Verify Negotiation Phase", 1);
            QITestResult Subtestobj2 = new QITestResult("Verify General request packet", 2);
            QITestResult Subtestobj3 = new QITestResult("Verify WPID packet (0x55)", 3);
            QITestResult Subtestobj4 = new QITestResult("Verify WPID packet (0x54)", 4);

            // Finds the negotiation phase that holds an NC message. Every later check is scoped to
            // this phase.
            QIPhaseControl phaseObject = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qiPktdata.QIPhaseControl, Phase_Type.Negotiation_phase, MsgType.NC,
                    -1, MsgDecodedEnum.None);

            if (phaseObject != null)
            {
                // The phase is recorded as NA rather than PASS, so it is reported but not graded.
                Subtestobj1.UpdateTestResult(TestResult.NA);
                testobj.AddTest(Subtestobj1);


                ObjComm.objhelper.ValidateGeneralRequest(phaseObject, Subtestobj2,
                    MsgType.NC, 0x31, 0);
                testobj.AddTest(Subtestobj2);

                // Re-reads the General Request messages that ValidateGeneralRequest just checked.
                // The WPID checks need a second entry, and that entry must be an NC.
                List<QIMsg> gr = ObjComm.objhelper.GetGeneralRequestmsgs(phaseObject , 0x31, 0);
                if (gr.Count > 1)
                {
                  
                    if (gr[1].msgType == MsgType.NC)
                    {
                        // The protocol revision field is read from that second message's decoded
                        // elements.
                        QIMsgElement pt = ObjComm.objhelper.GetQIdecodedElement(gr[1].iMsgElements, MsgDecodedEnum.PROTOCOL_REVISION_NUMBER);

                        MsgType wpidexpected = MsgType.LONGWPID;
                        // The revision chooses the expected WPID form. A value of 0 expects
                        // SHORTWPID, and any other value, such as 1, expects LONGWPID.
                        if (pt.ParamValue == 0)
                            wpidexpected = MsgType.SHORTWPID;

                        // Subtest 3, labelled 0x55, is checked against ECC, and subtest 4,
                        // labelled 0x54, against ECB. Both use the same phase and the same
                        // expected WPID form.
                        ObjComm.objhelper.ValidateWPID(phaseObject, Subtestobj3, wpidexpected, MsgType.ECC, 0);
                        testobj.AddTest(Subtestobj3);

                        ObjComm.objhelper.ValidateWPID(phaseObject, Subtestobj4, wpidexpected, MsgType.ECB, 0);
                        testobj.AddTest(Subtestobj4);
                    }
                    else
                    {
                        // These branches overwrite subtest 2's result, already set by
                        // ValidateGeneralRequest, with NOT_TESTED, and subtests 3 and 4 are never
                        // added.
                        Subtestobj2.UpdateTestResult(TestResult.NOT_TESTED);
                        Subtestobj2.UpdateTestDesc("BSUT not responded with Power_Transmitter_Capability Message.",
                            (int)testresultdescStatus.TESTCASE_DESC_ERROR);
                    }
                }
                else
                {
                    Subtestobj2.UpdateTestResult(TestResult.NOT_TESTED);
                    Subtestobj2.UpdateTestDesc("BSUT not responded for General request Message.",
                        (int)testresultdescStatus.TESTCASE_DESC_ERROR);

                }
            }
            else
            {
                Subtestobj1.UpdateTestResult(TestResult.NOT_TESTED);
                Subtestobj1.UpdateTestDesc("BSUT could not entered into Negotiation Phase with expected messages.", (int)testresultdescStatus.TESTCASE_DESC_ERROR);
                testobj.AddTest(Subtestobj1);
            }
         
            // Every exit returns false, so the outcome lives only in testobj's sub-results.
            return bRetValue;
        }

        /// <summary>
        /// Builds the expectations watched during the wait in ExecuteTestcase: a General Request,
        /// then the ECC and ECB elements labelled as the 0x55 and 0x54 WPID packets. Each element
        /// has texts for when it is received and when it is still missing.
        /// </summary>
        public StatusMessage AddStatusMsgs4()
        {

            List<StatusMessageElement> msgElements = new List<StatusMessageElement>();

            StatusMessageElement msgelement11 = new StatusMessageElement(MsgType.GeneralRequest, false, 1, MsgDecodedEnum.None);
            msgelement11.strReceivedExpData = "Tester sent General Request data packet.";
            msgelement11.strNotreceivedExpData = "Tester yet to send General Request data packet, please adjust the coil!";
            msgElements.Add(msgelement11);

            StatusMessageElement msgelement12 = new StatusMessageElement(MsgType.ECC, true, 2, MsgDecodedEnum.None);
            msgelement12.strReceivedExpData = "Tester sent WPID(0x55) data packet.";
            msgelement12.strNotreceivedExpData = "Tester yet to send WPID(0x55) data packet, please adjust the coil!";
            msgElements.Add(msgelement12);

            StatusMessageElement msgelement13 = new StatusMessageElement(MsgType.ECB, true, 2, MsgDecodedEnum.None);
            msgelement13.strReceivedExpData = "Tester sent WPID(0x54) data packet.";
            msgelement13.strNotreceivedExpData = "Tester yet to send WPID(0x54) data packet, please adjust the coil!";
            msgElements.Add(msgelement13);

            // The count 3 matches the three elements added.
            StatusMessage stsMsg4 = new StatusMessage(msgElements, 3);

            return stsMsg4;
        }
        #endregion
    }
}
