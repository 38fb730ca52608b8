/*
 * Runs and judges a negotiation compliance test in which the BSUT must remove power, for extended
 * power profile units only. ExecuteTestcase drives the tester through up to two selected subtests.
 * Each run's captured messages are stored in a QIvalidationhelper tagged with its subtest enum.
 * ValidateTest later walks those helpers and hands each one to ValidateSubtest1 or
 * ValidateSubtest2 according to its tag. The helper list is state shared between the two calls, so
 * execution has to come first; if ValidateTest finds the list empty, the whole test is marked
 * INCOMPLETE. AddStatusMsgs and AddStatusMsgs_2 build the prompt sets that the wait step uses for
 * each subtest.
 */
#region Using_Directives
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
#endregion

namespace QiDataModel.QITestCases
{
    public class TD_5_3_4_3_Negotiation_Remove_Power_MP_TX_SYSCTRL_NEG_RMPOW : iTestCase
    {
        #region #Declarations

        #region #Variables

        #region # QI_TesterCommCfg Object

        /// <summary>
        /// Tester link taken from QI_TesterCommCfg.GetTesterCommCfgObject in the constructor; the
        /// ObjComm property and the m_ObjComm field are the same object unless the property is
        /// reassigned.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        #endregion # QI_TesterCommCfg Object

        #region # Test case Object

        /// <summary>
        /// Gets or sets the test case.
        /// </summary>
        /// <value>The test case.</value>
        private TestCaseDetails testObj = null;

        /// <summary>
        /// _qivalidation
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion # Test case Object

        #endregion #Variables

        #region #Properties

        /// <summary>
        /// Gets or sets the test case.
        /// </summary>
        /// <value>The test case.</value>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Gets or sets the object comm.
        /// </summary>
        /// <value>The object comm.</value>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Gets or sets the qi validationhelpers.
        /// </summary>
        /// <value>The qi validationhelpers.</value>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            // ValidateTest reads whatever list this property holds, so replacing it between
            // execution and validation discards the captured runs.
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        #endregion #Properties

        #endregion #Declarations

        #region #Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TD_5_3_4_3_Negotiation_Remove_Power_MP_TX_SYSCTRL_NEG_RMPOW"/> class.
        /// </summary>
        public TD_5_3_4_3_Negotiation_Remove_Power_MP_TX_SYSCTRL_NEG_RMPOW()
        {
            // Each instance starts with its own empty capture list, so helpers from another test
            // case instance do not appear here.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion #Constructor

        #region #Methods

        #region # Execute Test Case

        /// <summary>
        /// Executes the test case.
        /// </summary>
        public bool ExecuteTestcase()
        {
            // Never set to true, so false is returned on every path; the outcome is recorded in
            // the test result objects instead.
            bool IsSuccess = false;

            // Only extended power profile units run the subtests; any other profile is marked NA
            // with no tester traffic.
            if (QIHelper._dutProfile == DutProfile.EXTENDED_POWER_PROFILE)
            {
                // Coil choice: when potentialPower cast to int is 6 or less (e.g. 5), TPR_2 is
                // used; at 7 or more, the thermal 15W coil stays.
                CoilType coilnumber = CoilType.TPR_THERMAL_PP_15W;
                if ((int)ModuleHelper.potentialPower <= 6)
                    coilnumber = CoilType.TPR_2;

                #region Test Case 2


                // The service is started once before both subtests and stopped once after them,
                // even when the list is empty or neither entry is selected.
                ObjComm.Start_Service(testObj.TestId, null, false);
                if (testCase.TestResultObject.TestList.Count > 0)
                {
                    if (testCase.TestResultObject.TestList[0].m_IsSelected)
                    {
                        // Each subtest follows the same sequence: start the subtest, remove the 5W
                        // light load from TPR_1A, apply a light load on the chosen coil, then wait
                        // for the captured messages.
                        ObjComm.StartTestCase(18, 1, coilnumber, false, true);
                        ObjComm.Pol_UserInteractions(TestAction.Remove_5W_LightLoad, CoilType.TPR_1A, true); 
                        ObjComm.Pol_UserInteractions(TestAction.ApplyLightLoad, coilnumber, true);
                        // The wait receives the five-minute delay parameter and the End Power
                        // Transfer prompt set; afterwards Getupdatedmsgs supplies the capture,
                        // which is tagged TC2 so ValidateTest can route it.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_RMPOW_TC2, coilnumber));
                    }

                    #endregion Test Case 2

                    #region Test Case 3

                    // The second list entry drives the TC3 run, which differs from TC2 only in the
                    // subtest argument, the Specific Request prompt set and the tag.
                    if (testCase.TestResultObject.TestList[1].m_IsSelected)
                    {
                        ObjComm.StartTestCase(18, 2, coilnumber, false, true);
                        ObjComm.Pol_UserInteractions(TestAction.Remove_5W_LightLoad, CoilType.TPR_1A, true); 
                        ObjComm.Pol_UserInteractions(TestAction.ApplyLightLoad, coilnumber, true);
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_2());
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_RMPOW_TC3, coilnumber));
                    }

                }
                #endregion Test Case 3

                ObjComm.Stop_Service(testObj.TestId, null, false);
            }
            else
            {
                // A non-extended profile gets a single NA result with this description, and no
                // subtest results are added.
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }

            return IsSuccess;
        }

        #endregion # Execute Test Case

        #region # ValidateTest

        /// <summary>
        /// Validates the test().
        /// </summary>
        public bool ValidateTest()
        {
            // Never set to true; the per-check results in TestList carry the outcome.
            bool isSuccess = false;

            try
            {

                #region TD_5_3_4_3_MP_TX_SYSCTRL_NEG_RMPOW_TC2 

                // An empty list means nothing was captured, so one INCOMPLETE result replaces the
                // per-subtest checks.
                if (qIvalidationhelpers.Count > 0)
                {
                    for (int i = 0; i < qIvalidationhelpers.Count; i++)
                    {
                        // Routing is by tag, not by position, so the checks land on the TestList
                        // entry whose m_SubtestEnum matches, wherever it sits in the list.
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_RMPOW_TC2)
                        {
                            QITestResult testActions = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_RMPOW_TC2);
                            ValidateSubtest1(testActions, qIvalidationhelpers[i]);
                        }
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_RMPOW_TC3)
                        {
                            QITestResult testActions = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_RMPOW_TC3);
                            ValidateSubtest2(testActions, qIvalidationhelpers[i]);
                        }
                    }

                }
                else
                {
                    this.testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.INCOMPLETE);
                    this.testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }

                #endregion TD_5_3_4_3_MP_TX_SYSCTRL_NEG_RMPOW_TC2 
            }
            catch (Exception err)
            {
                // Any exception is only logged, with the class name as prefix; results already
                // added stay, and the method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorMessage, "TD_5_3_4_3_Negotiation_Remove_Power_MP_TX_SYSCTRL_NEG_RMPOW-> ValidateTest()" + err);
            }

            return isSuccess;
        }

        #endregion # ValidateTest

        #region #ValidateSubTests

        /// <summary>
        /// Validates the sub test1().
        /// </summary>
        /// <returns></returns>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            bool IsSuccess = false;
            // The three checks are added only as far as the chain gets. A missing power transfer
            // phase stops after check 1, and a missing End Power Transfer packet stops after check
            // 2.
            QITestResult verifyPowerTransferPhase = new QITestResult("Verify BSUT entered into Power transfer phase", 1);
            QITestResult verifyEndPowerTransfer = new QITestResult("Verify End power transfer code field", 2);
            QITestResult verifyTterminate = new QITestResult("Verify Tterminate", 3);

            // Locates the power transfer phase among the captured phases; its index anchors the
            // later search for the removal phase.
            QIPhaseControl powerTransfer_ExpQIPhase = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Power_Transfer_Phase);
            if (powerTransfer_ExpQIPhase != null)
            {
                verifyPowerTransferPhase.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(verifyPowerTransferPhase);

                // The first End Power Transfer message in that phase is the tester's packet, and
                // its stop time is the reference for Tterminate.
                QIMsg actual = m_ObjComm.objhelper.GetExpectedPacketfromPhase(powerTransfer_ExpQIPhase, MsgType.EndPowerTransfer, 1);
                if (actual != null)
                {
                    // The helper judges the code field and writes the result into
                    // verifyEndPowerTransfer itself.
                    m_ObjComm.objhelper.VerifyEndPowerTransferPacket(verifyEndPowerTransfer, actual, 10);
                    testobj.AddTest(verifyEndPowerTransfer);

                    double TterminateTimeDiff = 0;
                    // The power transfer phase index is passed so that the removal phase lookup is
                    // tied to the phase found above.
                    QIPhaseControl nextpowerphase = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Power_Removal_Phase, powerTransfer_ExpQIPhase.index);
                    QIMsg expected = m_ObjComm.objhelper.GetExpectedPacketfromPhase(nextpowerphase, MsgType.Power_Transfer_End, 1);
                    if (expected != null)
                    {
                        // Times are in seconds, so 0.028 is the 28 ms limit. Example: packet stop
                        // 1.500 and power-end start 1.520 give 0.020, a PASS; exactly 0.028 fails
                        // because the test is strict less-than.
                        TterminateTimeDiff = expected.dStartTime - actual.dStopTime;
                        if (TterminateTimeDiff < 0.028)
                            verifyTterminate.UpdateTestResult(TestResult.PASS);
                        else
                            verifyTterminate.UpdateTestResult(TestResult.FAIL);
                        verifyTterminate.UpdateTestDesc("Measured BSUT Tterminate time interval is " + ModuleHelper.FormatTime(TterminateTimeDiff, Units.MILLI_SEC) + ", Limits [<28ms].");
                    }
                    else
                    {
                        // No power-end message in the removal phase counts as a FAIL, not
                        // INCOMPLETE, because the tester did its part.
                        verifyTterminate.UpdateTestDesc("BSUT could not remove power signal after End power transfer packet");
                        verifyTterminate.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                    }
                    testobj.AddTest(verifyTterminate);
                }
                else
                {
                    // A missing tester packet is treated as a setup problem, so the result is
                    // INCOMPLETE rather than FAIL, and the Tterminate check is not added.
                    verifyEndPowerTransfer.UpdateTestDesc("Tester could not sent End power Transfer packet, Verify the setup and re-run it again");
                    verifyEndPowerTransfer.UpdateTestResult(AppFrameWork.TestResult.INCOMPLETE);
                    testobj.AddTest(verifyEndPowerTransfer);
                }
            }
            else
            {
                // Here a missing phase is a FAIL, and the method returns early with only check 1
                // added.
                verifyPowerTransferPhase.UpdateTestDesc("BSUT could not enter into Power Transfer phase, Verify the setup and re-run it again");
                verifyPowerTransferPhase.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                testobj.AddTest(verifyPowerTransferPhase);
                return IsSuccess;
            }

            return IsSuccess;
        }

        /// <summary>
        /// Validates the subtest2.
        /// </summary>
        /// <param name="testobj">The testobj.</param>
        /// <param name="qiPktdata">The qestpackets.</param>
        /// <returns></returns>
        public bool ValidateSubtest2(QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            bool IsSuccess = false;
            // Check numbers run 1 negotiation, 2 terminate and 3 power transfer, but the checks
            // are added in the order power transfer, negotiation, terminate.
            QITestResult verifyPowerTransferPhase = new QITestResult("Verify BSUT entered into Power Transfer phase", 3);
            QITestResult verifyArePhase = new QITestResult("Verify BSUT entered into Negotiation phase", 1);
            QITestResult verifyTterminate = new QITestResult("Verify BSUT to terminate Power", 2);

            // Unlike subtest 1, a missing power transfer phase here is INCOMPLETE, not FAIL.
            QIPhaseControl powerTransfer_ExpQIPhase = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Power_Transfer_Phase);
            if (powerTransfer_ExpQIPhase != null)
            {
                verifyPowerTransferPhase.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(verifyPowerTransferPhase);

                // Finds the negotiation phase that precedes the power transfer phase found above;
                // its last message becomes the timing reference.
                QIPhaseControl arephase_qiphase = m_ObjComm.objhelper.GetPreviousQIPhase(qiPktdata.QIPhaseControl, Phase_Type.Negotiation_Phase, powerTransfer_ExpQIPhase.index);
                if (arephase_qiphase != null)
                {
                    verifyArePhase.UpdateTestResult(TestResult.PASS);
                    testobj.AddTest(verifyArePhase);

                    // Tterminate is measured only when no proprietary Specific Request appears in
                    // that negotiation phase; if one is found, the run is INCOMPLETE.
                    QIMsg actual = m_ObjComm.objhelper.GetExpectedQIMessage(arephase_qiphase.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.Proprietary_Specific_Request_Packet);
                    if (actual == null)
                    {
                        // A missing removal phase and a missing power-end message both produce the
                        // same FAIL and description.
                        QIPhaseControl nextpowerphase = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Power_Removal_Phase, powerTransfer_ExpQIPhase.index);
                        if (nextpowerphase != null)
                        {
                            QIMsg expected = m_ObjComm.objhelper.GetExpectedPacketfromPhase(nextpowerphase, MsgType.Power_Transfer_End, 1);
                            // With no removal packet found, the Tterminate check fails as with
                            // no removal phase.
                            if (expected != null)
                            {
                                // Example: last negotiation message stop 3.0 and power-end start
                                // 4.5 give 1.5, which is under the limit of 2 and passes; the
                                // description formats the value in milliseconds.
                                double TterminateTimeDiff = expected.dStartTime - arephase_qiphase.qIMsgs.Last().dStopTime;
                                if (TterminateTimeDiff < 2)
                                    verifyTterminate.UpdateTestResult(TestResult.PASS);
                                else
                                    verifyTterminate.UpdateTestResult(TestResult.FAIL);
                                verifyTterminate.UpdateTestDesc("BSUT removed power signal at " + ModuleHelper.FormatTime(TterminateTimeDiff, Units.MILLI_SEC) + ", Limit is <2Sec");
                                testobj.AddTest(verifyTterminate);
                            }
                            else
                            {
                                verifyTterminate.UpdateTestResult(TestResult.FAIL);
                                verifyTterminate.UpdateTestDesc("BSUT could not terminate Power.");
                                testobj.AddTest(verifyTterminate);
                            }
                        }
                        else
                        {
                            verifyTterminate.UpdateTestResult(TestResult.FAIL);
                            verifyTterminate.UpdateTestDesc("BSUT could not terminate Power.");
                            testobj.AddTest(verifyTterminate);
                        }
                    }
                    else
                    {
                        // The tester-side packet counts as a setup issue, so INCOMPLETE is used,
                        // and only the terminate check carries it.
                        verifyTterminate.UpdateTestDesc("Tester sent SRQ/en data packet, Verify the setup and rerun.");
                        verifyTterminate.UpdateTestResult(AppFrameWork.TestResult.INCOMPLETE);
                        testobj.AddTest(verifyTterminate);
                    }
                }
                else
                {
                    verifyArePhase.UpdateTestDesc("BSUT couldnot enter into Negotiation phase,Verify the setup and re-run it again");
                    verifyArePhase.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                    testobj.AddTest(verifyArePhase);
                }
            }
            else
            {
                verifyPowerTransferPhase.UpdateTestDesc("BSUT couldnot enter into Power trasfer phase,Verify the setup and re-run it again");
                verifyPowerTransferPhase.UpdateTestResult(AppFrameWork.TestResult.INCOMPLETE);
                testobj.AddTest(verifyPowerTransferPhase);
                return false;
            }

            return IsSuccess;
        }

        /// <summary>
        /// A single prompt element for End Power Transfer; strReceivedExpData and
        /// strNotreceivedExpData hold the texts for the received and not-yet-received states.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMsg = new List<StatusMessageElement>();
            StatusMessageElement qiPhase = new StatusMessageElement(MsgType.EndPowerTransfer, false);
            qiPhase.strReceivedExpData = "Tester sent End Power Transfer data packet.";
            qiPhase.strNotreceivedExpData = "Tester yet to sent End Power Transfer data packet, please adjust the coil!";
            statusMsg.Add(qiPhase);
            return new StatusMessage(statusMsg);
        }

        /// <summary>
        /// Same shape as AddStatusMsgs, but it watches for a Specific Request packet, which is used
        /// by the TC3 run.
        /// </summary>
        public StatusMessage AddStatusMsgs_2()
        {
            List<StatusMessageElement> statusMsg = new List<StatusMessageElement>();
            StatusMessageElement qiPhase = new StatusMessageElement(MsgType.SpecificRequest, false);
            qiPhase.strReceivedExpData = "Tester sent Specific Request data packet.";
            qiPhase.strNotreceivedExpData = "Tester yet to sent Specific Request data packet, please adjust the coil!";
            statusMsg.Add(qiPhase);
            return new StatusMessage(statusMsg);
        }
        #endregion #ValidateSubTests

        #endregion #Methods

    }
}
