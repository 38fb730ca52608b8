/*
 * Runs a two-part compliance test on the DUT and grades the packets captured during each part.
 * ExecuteTestcase brackets the work with Start_Service and Stop_Service: subtest 1 runs only for
 * Base profile DUTs on the IEC coil, and subtest 2 runs only for ExtPower DUTs. Each capture is
 * appended to qIvalidationhelpers, tagged with its subtest enum, so ExecuteTestcase must run
 * before ValidateTest. ValidateTest then picks ValidateSubtest1 or ValidateSubtest2 for each entry
 * by that tag. In manual mode, subtest 1 is also graded straight after its capture.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
   public class TD_5_3_3_5_Acknowledge_negotiation_request_MP_TX_SYSCTRL_IDCONFIG_ACK : iTestCase
    {
        /// <summary>
        /// Shared tester connection; the ObjComm property wraps this same field, so both names
        /// reach one object.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// One entry per executed subtest, in execution order; ValidateTest fails the whole test
        /// when it is empty.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;

        #region Public Variables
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

        #endregion

        #region Constructor
        public TD_5_3_3_5_Acknowledge_negotiation_request_MP_TX_SYSCTRL_IDCONFIG_ACK()
        {
            // The list is created here, so the Add calls in ExecuteTestcase never run against a
            // null list.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region public Methods
        /// <summary>
        /// The returned flag stays false; outcomes are written into testCase's TestList entries, so
        /// testCase must be set first. Index 0 is subtest 1 and index 1 is subtest 2.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bStatus = false;
           
            ObjComm.Start_Service(testObj.TestId);
            if (testCase.TestResultObject.TestList.Count > 0)
            {
                #region Sub test 1

                // Subtest 1 applies only to Base profile DUTs; any other profile gets a Blank
                // result instead.
                if (testCase.TestResultObject.TestList[0].m_IsSelected)
                {
                    if(QIHelper._dutProfile==DutProfile.Base)
                    {
                        string ftoInstructions = "Monitor AC signal in Picoscope application and Verify BSUT entered into Identification and configuration phase" + Environment.NewLine +
                            "Update Pass if DUT is not responded else FAIL";
                        // A confirmation interaction comes first, then a short wait, then a
                        // message interaction whose return value decides whether capture and skip
                        // handling run.
                        ObjComm.StartTestCase(14, 1, CoilType.IEC_Coil);
                        ObjComm.Pol_UserInteractions(TestAction.ConfirmationMessage, CoilType.IEC_Coil);
                        ObjComm.WaitFor(500);
                         bool bTestStatus =ObjComm.Pol_UserInteractions(TestAction.Message, CoilType.IEC_Coil);
                        if (bTestStatus)
                        {
                            // In manual mode the operator checks the AC signal on screen and a
                            // result row is added directly; in automatic mode capture waits for
                            // the Configuration status prompt from AddStatusMsgs.
                            if (ModuleHelper.IsManualMode)
                            {
                                FWAppObj.FWHost.ShowMessage(ftoInstructions, testObj.TestCaseEnum.ToString());
                                QITestResult objPPResuilt1 = new QITestResult("TD_5.3.3.5 (1): Establish_Communication_with_BSUT_", 1);
                                objPPResuilt1.UpdateTestDesc("BSUT entered into Identification and configuration phase.");
                                testCase.TestResultObject.TestList[0].AddTest(objPPResuilt1);
                            }
                            else
                                ObjComm.waitforvalidMsgs(10, 30, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                            // The skip flag is read after capture and overrides the subtest to
                            // SKIPPED; ValidateTest later turns SKIPPED into FAIL.
                            if (ModuleHelper.IsSkip_testCase)
                            {
                                testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                                testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", 1);
                            }
                        }
                        // Added even when the interaction returned false, so ValidateTest still
                        // sees a TC0 entry to grade.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC0, CoilType.IEC_Coil));
                        if (ModuleHelper.IsManualMode)
                        {
                            QITestResult Keyvalidation = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC0);
                            // Index 0 holds the subtest 1 capture because subtest 1 is the first
                            // code path that adds to the list.
                            ValidateSubtest1(Keyvalidation, qIvalidationhelpers[0]);
                        }

                    }
                    else
                    {
                        testObj.TestResultObject.TestList[0].UpdateTestResult(TestResult.Blank);
                        testObj.TestResultObject.TestList[0].UpdateTestDesc("Test case is not Applicable to Extended Power Profile BSUT's.");
                    }
                    
                }
                #endregion
                #region Sub test 2
                // Subtest 2 is for ExtPower DUTs. The coil starts at 5W and moves to 15W only when
                // potentialPower is above PC3Class.
                if (testCase.TestResultObject.TestList[1].m_IsSelected)
                {
                    if (QIHelper._dutProfile == DutProfile.ExtPower)
                    {

                        CoilType cType = CoilType.INITIAL_POWER_5W;
                        if (ModuleHelper.potentialPower > PowerClass.PC3Class)
                            cType = CoilType.INITIAL_POWER_15W;
                        if (testCase.TestResultObject.TestList[1].m_IsSelected)
                        {
                            ObjComm.StartTestCase(14, 2, cType);
                            ObjComm.Pol_UserInteractions(TestAction.ConfirmationMessage, cType);
                            ObjComm.WaitFor(500);
                            ObjComm.Pol_UserInteractions(TestAction.Message, cType);
                            // Unlike subtest 1, this waits using the three-minute timing
                            // parameter, passes no status prompt, and ignores the interaction's
                            // return value.
                            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount);
                            if (ModuleHelper.IsSkip_testCase)
                            {
                                testCase.TestResultObject.TestList[1].UpdateTestResult(TestResult.SKIPPED);
                                testCase.TestResultObject.TestList[1].UpdateTestDesc("Testcase is skipped", 1);
                            }
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC1, cType));

                        }
                    }
                    else
                    {
                        testObj.TestResultObject.TestList[1].UpdateTestResult(TestResult.Blank);
                        testObj.TestResultObject.TestList[1].UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
                    }
                }

                #endregion
            }
            // Runs on every path through the method, including when TestList is empty.
            ObjComm.Stop_Service(testObj.TestId);
            return bStatus;
        }

        /// <summary>
        /// An entry is graded only when the current DUT profile still matches its subtest. A
        /// SKIPPED entry becomes FAIL without grading; otherwise the subtest's result is folded
        /// into the overall result. The returned flag stays false.
        /// </summary>
        public bool ValidateTest()
        {
            bool bstatus = false;
            if (qIvalidationhelpers.Count > 0)
            {
                for (int i = 0; i < qIvalidationhelpers.Count; i++)
                {
                    if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC0)
                    {
                        QITestResult Keyvalidation = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC0);
                        if (QIHelper._dutProfile == DutProfile.Base)
                        {
                            if (Keyvalidation.TestResult == TestResult.SKIPPED)
                                Keyvalidation.TestResult = TestResult.FAIL;
                            else
                            {
                                ValidateSubtest1(Keyvalidation, qIvalidationhelpers[i]);
                                testCase.TestResultObject.UpdateTestResult(Keyvalidation.TestResult);
                            }
                        }
                    }

                    if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC1)
                    {
                        QITestResult Keyvalidation = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC1);
                        if (QIHelper._dutProfile == DutProfile.ExtPower)
                        {
                            if (Keyvalidation.TestResult == TestResult.SKIPPED)
                                Keyvalidation.TestResult = TestResult.FAIL;
                            else
                            {
                                ValidateSubtest2(Keyvalidation, qIvalidationhelpers[i]);
                                testCase.TestResultObject.UpdateTestResult(Keyvalidation.TestResult);
                            }
                        }
                    }
                }
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }
            return bstatus;
        }
        /// <summary>
        /// Finds the identification and configuration phase, then takes the first ISDM and
        /// Configuration packets in it. Steps 2 and 1 are filled by the helper verifiers. A
        /// response to the Configuration packet makes step 4 a WARNING and adds a timed step 3; no
        /// response makes step 4 PASS, and step 3 is never added.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool bstatus = false;
            QITestResult objPPResuilt1 = new QITestResult("5.3.3.5.4(1):  Verify Configuration packet", 1);
            QITestResult objPPResuilt2 = new QITestResult("5.3.3.5.4(2): Verify Minor version field in identification packet", 2);
            QITestResult objPPResuilt3 = new QITestResult("5.3.3.5.4(3):  Monitor AC signal for 60mS", 3);
            QITestResult objPPResuilt4 = new QITestResult("5.3.3.5.4(4):  Verify response from BSUT", 4);
            double dresponseTime = 0.0;
            QIMsg Identificationpkt = null;
            QIMsg configpkt = null;

            // When the phase is not found, no step rows are added and the whole subtest becomes a
            // WARNING.
            QIPhaseControl objQIPhase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.IDCOFIGPhase, 0, 2);
            if (objQIPhase != null)
            {
                Identificationpkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(objQIPhase, MsgType.ISDM, 1);
                configpkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(objQIPhase, MsgType.Configuration, 1);

                m_ObjComm.objhelper.VerifyIdentificationPacket(objPPResuilt2, Identificationpkt, -1, 2, -1, 39);
                m_ObjComm.objhelper.VerifyConfigurationPacket(objPPResuilt1, configpkt, -1, -1, 1, 1, 3, 0);
                testobj.AddTest(objPPResuilt1);
                testobj.AddTest(objPPResuilt2);

                // A phase with no configuration packet (its step failed above) has no response to
                // look for.
                QIMsg responseMsg = configpkt == null ? null : ObjComm.objhelper.GetQImessageResponse(QipktData.qIMsgs, MsgType.Configuration, configpkt.iSubtestmsgind);
                if (responseMsg != null)
                {
                    objPPResuilt4.UpdateTestResult(TestResult.WARNING);
                    // The gap runs from the end of the Configuration packet to the start of the
                    // reply; 0.06 matches the 60 ms in step 3's label. A gap of 0.045 passes,
                    // while 0.08 gives a WARNING.
                    dresponseTime = (responseMsg.dStartTime - configpkt.dStopTime);
                    if (dresponseTime > 0.06)
                        objPPResuilt3.UpdateTestResult(TestResult.WARNING);
                    else
                        objPPResuilt3.UpdateTestResult(TestResult.PASS);
                    testobj.AddTest(objPPResuilt3);
                    objPPResuilt4.UpdateTestDesc("BSUT responded for Configuration message in " + ModuleHelper.FormatTime(dresponseTime, Units.microsecond));
                }
                else
                {
                    objPPResuilt4.UpdateTestResult(TestResult.PASS);
                    objPPResuilt4.UpdateTestDesc("BSUT not responded for Configuration message");
                }
                testobj.AddTest(objPPResuilt4);
            }
            else
            {
                testobj.UpdateTestResult(TestResult.WARNING);
                testobj.UpdateTestDesc("Tester could not enter Identification and configuration phase, verify setup and re-run");
            }
            return bstatus;
        }
        /// <summary>
        /// Once the phase is found, step 1 always passes. Step 3 passes only if the phase contains
        /// a POWERLOSS packet. Step 2 needs both that packet and a Configuration packet, with power
        /// loss starting at most 0.010 after the Configuration packet ends: a gap of 0.008 passes
        /// and 0.012 fails. If either packet is missing, step 2 fails.
        /// </summary>
        public bool ValidateSubtest2(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool bstatus = false;
            QITestResult objPPResuilt1 = new QITestResult("5.3.3.5.4(1):  Verify Configuration packet", 1);
            QITestResult objPPResuilt2 = new QITestResult("5.3.3.5.4(2): Monitor AC signal for 60mS and Verify Tinbetween", 2);
            QITestResult objPPResuilt3 = new QITestResult("5.3.3.5.4(3):  Measure number of power cycles", 3);
            QIMsg Identificationpkt = null;
            QIMsg configpkt = null;
            QIMsg powerloss = null;

            QIPhaseControl objQIPhase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.IDCOFIGPhase, 0, 2);
            if (objQIPhase != null)
            {
                Identificationpkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(objQIPhase, MsgType.ISDM, 1);
                configpkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(objQIPhase, MsgType.Configuration, 1);
                powerloss = m_ObjComm.objhelper.GetExpectedPacketfromPhase(objQIPhase, MsgType.POWERLOSS, 1);
                if (powerloss != null)
                    objPPResuilt3.UpdateTestResult(TestResult.PASS);
                else
                {
                    objPPResuilt3.UpdateTestDesc("BSUT is not responding");
                    objPPResuilt3.UpdateTestResult(TestResult.FAIL);

                }
                objPPResuilt1.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(objPPResuilt1);
                double dresponseTime = 0.0;
                if (powerloss != null && configpkt != null)
                {
                    dresponseTime = (powerloss.dStartTime - configpkt.dStopTime);
                    if (dresponseTime <= 0.010)
                        objPPResuilt2.UpdateTestResult(TestResult.PASS);
                    else
                        objPPResuilt2.UpdateTestResult(TestResult.FAIL);
                }
                else
                    objPPResuilt2.UpdateTestResult(TestResult.FAIL);
                testobj.AddTest(objPPResuilt2);
                testobj.AddTest(objPPResuilt3);
            }
            else
            {
                testobj.UpdateTestResult(TestResult.WARNING);
                testobj.UpdateTestDesc("Tester could not enter Identification and configuration phase, verify setup and re-run");
            }
            return bstatus;
        }
        /// <summary>
        /// Builds the single-element prompt used while automatic subtest 1 waits: one message tells
        /// the operator that Configuration was seen, the other asks them to adjust the coil until
        /// it is.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatus = new List<StatusMessageElement>();
            StatusMessageElement stMsg1 = new StatusMessageElement(MsgType.Configuration, false, 4);
            stMsg1.strReceivedExpData = "Tester sent Configuration message.";
            stMsg1.strNotreceivedExpData = "Tester yet to send Configuration message, please adjust the coil !";
            lstStatus.Add(stMsg1);
            return new StatusMessage(lstStatus, 4);
        }

        #endregion

    }
}
