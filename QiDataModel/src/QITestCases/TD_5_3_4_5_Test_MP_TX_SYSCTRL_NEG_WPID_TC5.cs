/*
 * Runs a base-profile tester session that waits for a General Request, both WPID packets and a FOD
 * status packet, stores the captured trace, and later grades that trace's negotiation phase.
 * ExecuteTestcase must run first, because ValidateTest grades only the first stored trace.
 * ValidateSubtest5 checks the General Request exchange and takes the expected WPID form from the
 * protocol revision in the second General Request message. It then validates the WPID packets tied
 * to ECB and ECC and finally the FOD status against a list of message types. Outcomes become
 * sub-results on the test case's result object, and the boolean returns carry none of them.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCases
{
   public class TD_5_3_4_5_Test_MP_TX_SYSCTRL_NEG_WPID_TC5 : iTestCase //Verify normal WPID packet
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

        public TD_5_3_4_5_Test_MP_TX_SYSCTRL_NEG_WPID_TC5()
        {
            ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            qIvalidationhelpers = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool retValue = false;

            // Non-base profiles are marked NA without a session, and ValidateTest keeps that NA
            // because no trace was stored.
            if (QIHelper._dutProfile == DutProfile.WPC_BaseProfile) //Verify ECC status and WPID packet for Baseprofile BSUT
            {
                ObjComm.Start_Service(testObj.TestId);

                CoilType coilType = CoilType.TestCoil_63;
                // A potential power of 3 selects TestCoil_10, while 12 keeps the default
                // TestCoil_63.
                if ((int)ModuleHelper.potentialPower <= 6)
                    coilType = CoilType.TestCoil_10;

                // An unselected case stores no trace, so ValidateTest will mark it NOT_TESTED.
                // Stop_Service still runs.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ObjComm.StartTestCase(20, 5, coilType, true);
                    ObjComm.Pol_UserInteractions(TestAction.PlacePartOnCoil_InNegotiationPhase, CoilType.ReferenceCoil_A11,
                           true, true);

                    ObjComm.Pol_UserInteractions(TestAction.PlacePartOnCoil_InGEDphase, coilType);

                    // Waits using the five-minute delay from the timing parameters against the
                    // four expectations built by AddStatusMsgs5.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs5());
                    // A skipped run still stores its trace below, so ValidateTest converts SKIPPED
                    // to TEST_NOT_CHECKED instead of grading it.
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
                // With a trace, SKIPPED becomes TEST_NOT_CHECKED and any other result is graded
                // from index 0. With no trace, NA is kept and anything else becomes NOT_TESTED.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult testobj = testCase.TestResultObject;
                    if (testobj.TestResult == TestResult.SKIPPED)
                        testobj.TestResult = TestResult.TEST_NOT_CHECKED;
                    else
                        ValidateSubtest5(testobj, qIvalidationhelpers[0]);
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
                // it remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FILE,
                  testCase.TestId + " -> ValidateTest()" + ex);
            }

            return retValue;

        }


        #region
        /// <summary>
        /// Adds only subtest 1 when the negotiation phase is missing. Subtests 3 to 5 are added
        /// only when the second General Request message exists and is an NC.
        /// </summary>
        public bool ValidateSubtest5(QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            Boolean bRetValue = false;

            QITestResult Subtestobj1 = new QITestResult("5.3.4.5: Verify Negotiation Phase", 1);
            QITestResult Subtestobj2 = new QITestResult("5.3.4.5: Verify General request packet", 2);
            QITestResult Subtestobj3 = new QITestResult("5.3.4.5: Verify WPID packet (0x54)", 3);
            QITestResult Subtestobj4 = new QITestResult("5.3.4.5: Verify WPID packet (0x55)", 4);
            QITestResult Subtestobj5 = new QITestResult("5.3.4.5: Verify FOD status packet", 5);

            // Every later check is scoped to the negotiation phase that holds an NC message.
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

                // The WPID and FOD checks need a second General Request message, and that message
                // must be an NC.
                List<QIMsg> gr = ObjComm.objhelper.GetGeneralRequestmsgs(phaseObject, 0x31, 0);
                if (gr.Count > 1)
                {
                    if (gr[1].msgType == MsgType.NC)
                    {
                        QIMsgElement pt = ObjComm.objhelper.GetQIdecodedElement(gr[1].iMsgElements, MsgDecodedEnum.PROTOCOL_REVISION_NUMBER);

                        MsgType wpidexpected = MsgType.LONGWPID;
                        // A revision value of 0 expects SHORTWPID, and any other value, such as 1,
                        // expects LONGWPID.
                        if (pt.ParamValue == 0)
                            wpidexpected = MsgType.SHORTWPID;


                        // The order is the reverse of the ECC-first check in TC4. Here subtest 3,
                        // labelled 0x54, is checked against ECB, and subtest 4, labelled 0x55,
                        // against ECC.
                        ObjComm.objhelper.ValidateWPID(phaseObject, Subtestobj3, wpidexpected, MsgType.ECB, 0);
                        testobj.AddTest(Subtestobj3);

                        ObjComm.objhelper.ValidateWPID(phaseObject, Subtestobj4, wpidexpected, MsgType.ECC, 0);
                        testobj.AddTest(Subtestobj4);

                        int Offset5;
                        int Offset6;
                        bool MsbtoLsb;
                        // Both offsets are -1 and the bit order flag is true. These values go to
                        // ValidateFODStatus as they stand.
                        Offset5 = -1;
                        Offset6 = -1;
                        MsbtoLsb = true;


                        // The FOD status check receives the types LONGWPID, EPP and SHORTWPID in
                        // this order, and it runs in the same negotiation phase as the WPID
                        // checks.
                        List<MsgType> fodSequence = new List<MsgType>() { MsgType.LONGWPID, MsgType.EPP, MsgType.SHORTWPID };

                        ObjComm.objhelper.ValidateFODStatus(phaseObject, Subtestobj5, fodSequence, MsbtoLsb, Offset5, Offset6, 0);


                        testobj.AddTest(Subtestobj5);


                    }
                    else
                    {
                        // These branches set subtest 2 to NOT_TESTED, replacing the result from
                        // ValidateGeneralRequest, and pass it to AddTest again. Subtests 3, 4 and
                        // 5 are not added.
                        Subtestobj2.UpdateTestResult(TestResult.NOT_TESTED);
                        Subtestobj2.UpdateTestDesc("BSUT not responded with Power_Transmitter_Capability Message.",
                            (int)testresultdescStatus.TESTCASE_DESC_ERROR);
                        testobj.AddTest(Subtestobj2);
                    }
                }
                else
                {
                    Subtestobj2.UpdateTestResult(TestResult.NOT_TESTED);
                    Subtestobj2.UpdateTestDesc("BSUT not responded for General request Message.",
                        (int)testresultdescStatus.TESTCASE_DESC_ERROR);
                    testobj.AddTest(Subtestobj2);

                }
            }
            else
            {
                Subtestobj1.UpdateTestResult(TestResult.NOT_TESTED);
                Subtestobj1.UpdateTestDesc("BSUT could not entered into Negotiation Phase with expected messages.", (int)testresultdescStatus.TESTCASE_DESC_ERROR);
                testobj.AddTest(Subtestobj1);
            }


            // Every exit returns false, so the outcome is only in testobj's sub-results.
            return bRetValue;
        }

        /// <summary>
        /// Builds the expectations the wait in ExecuteTestcase watches, in order: a General
        /// Request, the ECB element labelled WPID 0x54, a FOD status packet and the ECC element
        /// labelled WPID 0x55.
        /// </summary>
        public StatusMessage AddStatusMsgs5()
        {

            List<StatusMessageElement> msgElements = new List<StatusMessageElement>();

            StatusMessageElement msgelement11 = new StatusMessageElement(MsgType.GeneralRequest, false, 1, MsgDecodedEnum.None);
            msgelement11.strReceivedExpData = "Tester sent General Request data packet.";
            msgelement11.strNotreceivedExpData = "Tester yet to send General Request data packet, please adjust the coil!";
            msgElements.Add(msgelement11);

            StatusMessageElement msgelement12 = new StatusMessageElement(MsgType.ECB, true, 2, MsgDecodedEnum.None);
            msgelement12.strReceivedExpData = "Tester sent WPID(0x54) data packet.";
            msgelement12.strNotreceivedExpData = "Tester yet to send WPID(0x54) data packet, please adjust the coil!";
            msgElements.Add(msgelement12);

            StatusMessageElement msgelement13 = new StatusMessageElement(MsgType.FODStatus, true, 2, MsgDecodedEnum.None);
            msgelement13.strReceivedExpData = "Tester sent FOD status data packet.";
            msgelement13.strNotreceivedExpData = "Tester yet to send FOD status data packet, please adjust the coil!";
            msgElements.Add(msgelement13);

            StatusMessageElement msgelement14 = new StatusMessageElement(MsgType.ECC, true, 2, MsgDecodedEnum.None);
            msgelement14.strReceivedExpData = "Tester sent WPID(0x55) data packet.";
            msgelement14.strNotreceivedExpData = "Tester yet to send WPID(0x55) data packet, please adjust the coil!";
            msgElements.Add(msgelement14);


            // The count 4 matches the four elements added.
            StatusMessage stsMsg5 = new StatusMessage(msgElements, 4);

            return stsMsg5;
        }
        #endregion
    }
}
