/*
 * Runs a two-part tester procedure for the unit's Negotiation phase, then grades the captured
 * packet traffic. ExecuteTestcase starts the service and runs each selected subtest on the tester:
 * it starts the subtest, moves the coil, and waits for the status messages that AddStatusMsgs
 * describes. It then stores the captured messages, tagged with the subtest enum, in
 * qIvalidationhelpers. ValidateTest later walks that list and hands each capture to
 * ValidateSubtest1 or ValidateSubtest2, which locate the Negotiation phase and append one graded
 * row per expected packet value to the matching result entry. The capture list is the shared state
 * between the two stages, so ExecuteTestcase must run before ValidateTest, and nothing in this
 * class empties the list. A Base Power profile is not run and is marked NA.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TelroTra;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// testCase must be set before ExecuteTestcase or ValidateTest is called, because both
    /// dereference testObj without a null check.
    /// </summary>
    public class TD_5_3_4_1_Response_to_correctly_transmitted_Packets_MP_TX_SYSCTRL_NEG_RESPCOR : iTestCase
    {
        /// <summary>
        /// Filled by the constructor. ExecuteTestcase reaches this object through the ObjComm
        /// property, while the validators read the field directly, so replacing it through the
        /// setter changes both paths.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase
        {
            get
            {
                return testObj;
            }
            set
            {
                testObj = value;
            }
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
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds one capture per executed subtest, appended by ExecuteTestcase and read by
        /// ValidateTest. It is created in the constructor so that the first Add never meets a null
        /// list.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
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
        public TD_5_3_4_1_Response_to_correctly_transmitted_Packets_MP_TX_SYSCTRL_NEG_RESPCOR()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Returns false on every path. The outcome is carried by the captures stored in
        /// qIvalidationhelpers and by the test result object. Stop_Service runs after both
        /// branches, so the service is closed whether or not the subtests ran.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool functionReturnValue = false;
            // Runs for every profile but Base Power; a Base Power profile falls through to the
            // not-applicable result below.
            if (QIHelper._dutProfile != DutProfile.BASE_POWER)
            {
                ObjComm.Start_Service(testObj.TestId, null, false,95);

                // The coil follows the module's potential power: at or below Power15W it is
                // TEST_BPP, otherwise TEST_POWER. The same coil is used for the SHIFT step and is
                // stored with each capture.
                CoilType testcoil = CoilType.TEST_POWER;
                if (ModuleHelper.potentialPower <= PotentialPower.Power15W)
                    testcoil = CoilType.TEST_BPP;

                // Entries 0 and 1 of TestList are the two subtests. Each runs only if selected,
                // always in the order first then second. Once the list is non-empty, index 1 is
                // read, so two entries are expected.
                if (testCase.TestResultObject.TestList.Count > 0)
                {
                    if (testCase.TestResultObject.TestList[0].m_IsSelected)
                    {
                        // Sequence per subtest: start it on the tester (the second argument is 1
                        // here, 2 for the other subtest), execute on the alignment coil, pause,
                        // and shift to the test coil. Then wait for valid messages up to the
                        // five-minute delay before the captured messages are read.
                        ObjComm.StartTestCase(16, 1, testcoil, false, true);
                        ObjComm.Pol_UserInteractions( TestAction.EXECUTE, CoilType.ALIGNMENT_POWER, true);
                        ObjComm.WaitFor(500);
                        ObjComm.Pol_UserInteractions( TestAction.SHIFT, testcoil, true);
                        // AddStatusMsgs builds a new StatusMessage on every call, so each subtest
                        // wait gets its own set of prompt elements.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        // The TC1 tag is the only key ValidateTest uses to route this capture to
                        // ValidateSubtest1.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_RESPCOR_TC1, testcoil));
                    }
                    if (testCase.TestResultObject.TestList[1].m_IsSelected)
                    {
                        ObjComm.StartTestCase(16, 2, testcoil, false, true);
                        ObjComm.Pol_UserInteractions( TestAction.EXECUTE, CoilType.ALIGNMENT_POWER, true);
                        ObjComm.WaitFor(500);
                        ObjComm.Pol_UserInteractions( TestAction.SHIFT, testcoil, true);
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_RESPCOR_TC2, testcoil));
                    }
                }
            }
            else
            {
                // Only the NA result and description are set here. No capture is added, so
                // ValidateTest later takes its empty-list branch and leaves the NA result
                // untouched.
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }
            ObjComm.Stop_Service(testObj.TestId, null, false);
            return functionReturnValue;
        }
        /// <summary>
        /// Grades each stored capture against the result entry with the same subtest tag. With no
        /// captures at all, a test case that is not NA is marked NOT_EXECUTED. Any exception is
        /// logged and false is returned.
        /// </summary>
        public bool ValidateTest()
        {
            // Both blnResult and functionReturnValue stay false, so ValidateTest returns false on
            // every path, including after an exception.
            bool functionReturnValue = false;
            bool blnResult;
            try
            {
                blnResult = false;
                if (qIvalidationhelpers.Count > 0)
                {
                    // Each capture is matched by its tag. If the list holds two captures with the
                    // same tag, for example after ExecuteTestcase ran twice, both are graded and
                    // their rows are appended twice to the same result entry.
                    for (int i = 0; i < qIvalidationhelpers.Count; i++)
                    {
                        #region ValidateSubtest1
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_RESPCOR_TC1)
                        {
                            // List.Find returns null when no entry carries the TC1 tag. The
                            // AddTest call inside ValidateSubtest1 would then throw, and the catch
                            // below logs the exception and returns false.
                            QITestResult testobj = testCase.TestResultObject.TestList.Find(delegate (QITestResult x)
                            {
                                return x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_RESPCOR_TC1;
                            });
                            ValidateSubtest1(testobj, qIvalidationhelpers[i]);
                        }
                        #endregion
                        #region ValidateSubtest2
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_RESPCOR_TC2)
                        {
                            QITestResult testobj = testCase.TestResultObject.TestList.Find(delegate (QITestResult x)
                            {
                                return x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_RESPCOR_TC2;
                            });
                            ValidateSubtest2(testobj, qIvalidationhelpers[i]);
                        }
                        #endregion
                    }                    
                }
                else if (testCase.TestResultObject.TestResult != TestResult.NA)
                {
                    testCase.TestResultObject.UpdateTestResult( TestResult.NOT_EXECUTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
                return blnResult;
            }
            catch (Exception ex)
            {
                // The exception is written to the debug log prefixed with the class and method
                // name. The results already added to the result entries stay in place.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION
                    , "TD_5_3_4_1_Response_to_correctly_transmitted_Packets_MP_TX_SYSCTRL_NEG_RESPCOR-> ValidateTest()" + ex);
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Finds the Negotiation phase in the capture, then runs a fixed series of checks against
        /// it. Each check writes its outcome into its own result row, and the rows are appended to
        /// testobj in the order shown. If no phase is found, only the first row is added, marked
        /// NOT_EXECUTED.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            bool functionReturnValue = false;

            // All rows are built up front. The second constructor argument runs 1, then 3 to 22,
            // in the same order the rows are appended.
            QITestResult Subtest1 = new QITestResult("Verify BSUT entered into Negotiation phase", 1);
            QITestResult VerifyGrRegPowerTXID = new QITestResult("Verify general request with Power Transmitter Identification packet ", 3);
            QITestResult VerifyGrRegPowerTXCap = new QITestResult("Verify general request with Power Transmitter Capability packet", 4);
            QITestResult VerifyGrRegFF = new QITestResult("Verify general request with 0xFF", 5);
            QITestResult VerifyspcGP315w = new QITestResult("Verify specific request_Guaranteed Power(31.5w)", 6);
            QITestResult VerifyspcFODmode1rqf20 = new QITestResult("Verify FOD Status_mode(1)_RQF(20)", 7);
            QITestResult VerifyspcMP15w = new QITestResult("Verify specific request_maximumPower(15w)", 8);
            QITestResult Verifyspcrppheader4 = new QITestResult("Verify specific request_RPPheader(4)", 9);
            QITestResult Verifyspcrppheader0x31 = new QITestResult("Verify specific request_RPPheader(0x31)", 10);
            QITestResult VerifyspcFODmode0Rqf20 = new QITestResult("Verify FOD Status_mode(0)_RQF(20)", 11);
            QITestResult Verifyspcpolarity0depth1 = new QITestResult("Verify specific request_polarity(0)_Depth(1)", 12);
            QITestResult Verifyspcef = new QITestResult("Verify specific request_0xEF", 13);
            QITestResult Verifyspcendngotiation = new QITestResult("Verify specific request_End Ngotiation(0)", 14);
            QITestResult Verifyspcproppacket = new QITestResult("Verify specific request_proprietary packet", 15);
            QITestResult Verifyspc315wval = new QITestResult("Verify specific request_Guaranteed Power value(31.5w)", 16);
            QITestResult Verifyspcpolarity0depth1val = new QITestResult("Verify specific request_Polarity(0)_depth(1)", 17);
            QITestResult Verifyspc315wval31w = new QITestResult("Verify specific request_maximumPowervalue(31.5w)", 18);
            QITestResult Verifyspc5wval = new QITestResult("Verify specific request GuaranteedPower(5w)", 19);
            QITestResult Verifyspcrpp4val = new QITestResult("Verify specific request RPP(0x31)", 20);
            QITestResult VerifyspcFODmode0rqf20val = new QITestResult("Verify FOD Status Mode(0) RQF(20)", 21);
            QITestResult Verifyspcccount1 = new QITestResult("Verify specific request Change Count(1)", 22);

            // The phase lookup passes 0 and 36 as its last two arguments; ValidateSubtest2 passes
            // 0 and 90 for the same lookup.
            QIPhaseControl objcontrolSAPwrTx = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 36);

            if (objcontrolSAPwrTx != null)
            {
                Subtest1.UpdateTestResult(TestResult.PASS);
                Subtest1.UpdateTestDesc("BSUT entered into Negotiation phase");
                testobj.AddTest(Subtest1);

                m_ObjComm.objhelper.ValidateGeneralRequest(objcontrolSAPwrTx, VerifyGrRegPowerTXID, MsgType.Power_Transmitter_ID, 48);
                testobj.AddTest(VerifyGrRegPowerTXID);

                m_ObjComm.objhelper.ValidateGeneralRequest(objcontrolSAPwrTx, VerifyGrRegPowerTXCap, MsgType.CAP, 49);
                testobj.AddTest(VerifyGrRegPowerTXCap);

                // The expected value 255 is the 0xFF named in the row label, just as 239 further
                // down is the 0xEF and 49 is the 0x31 in their labels.
                m_ObjComm.objhelper.ValidateGeneralRequest(objcontrolSAPwrTx, VerifyGrRegFF, MsgType.GEN_PROP, 255);
                testobj.AddTest(VerifyGrRegFF);

                // Power values here are in half-watt units, the same scaling ValidateSubtest2 uses
                // when it labels its rows with i / 2.0. So 63 gives 63 / 2 = 31.5 W, as the label
                // says, and 30 below gives 15 W.
                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, VerifyspcGP315w, new List<MsgType>() { MsgType.SPECEXTAPB15W, MsgType.SPECEXTAPA15W }, MsgDecodedEnum.GPOWER, 63);
                testobj.AddTest(VerifyspcGP315w);

                m_ObjComm.objhelper.ValidateFODStatus(objcontrolSAPwrTx, VerifyspcFODmode1rqf20, new List<MsgType> { MsgType.SPECEXTAPB }, false, 1, 20);
                testobj.AddTest(VerifyspcFODmode1rqf20);

                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, VerifyspcMP15w, new List<MsgType> { MsgType.SPECEXTAPA15W }, MsgDecodedEnum.MPOWER, 30);
                testobj.AddTest(VerifyspcMP15w);

                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, Verifyspcrppheader4, new List<MsgType> { MsgType.SPECEXTAPB15W }, MsgDecodedEnum.RPPHEADER, 4);
                testobj.AddTest(Verifyspcrppheader4);

                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, Verifyspcrppheader0x31, new List<MsgType> { MsgType.SPECEXTAPA15W }, MsgDecodedEnum.RPPHEADER, 49);
                testobj.AddTest(Verifyspcrppheader0x31);

                m_ObjComm.objhelper.ValidateFODStatus(objcontrolSAPwrTx, VerifyspcFODmode0Rqf20, new List<MsgType> { MsgType.SPECEXTAPA15W }, false, 0, 20);
                testobj.AddTest(VerifyspcFODmode0Rqf20);

                // Polarity and depth are graded into one shared row. When the polarity check
                // passes, its description is cleared so the depth check starts from an empty
                // description; a failing polarity description is kept.
                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, Verifyspcpolarity0depth1, new List<MsgType> { MsgType.SPECEXTAPA15W }, MsgDecodedEnum.POLARITY, 0);
                if(Verifyspcpolarity0depth1.TestResult==TestResult.PASS)
                    Verifyspcpolarity0depth1.TestDesc = "";
                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, Verifyspcpolarity0depth1, new List<MsgType> { MsgType.SPECEXTAPA15W }, MsgDecodedEnum.DEPTH, 1);
                testobj.AddTest(Verifyspcpolarity0depth1);

                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, Verifyspcef, new List<MsgType> { MsgType.SPECEXTAPB }, MsgDecodedEnum.CONTROL, 239);
                testobj.AddTest(Verifyspcef);

                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, Verifyspcendngotiation, new List<MsgType> { MsgType.SPECEXTAPB15W }, MsgDecodedEnum.ENDOFNEGOTIATION, 0);
                testobj.AddTest(Verifyspcendngotiation);

                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, Verifyspcproppacket, new List<MsgType> { MsgType.SPECEXTAPB, MsgType.SPECEXTAPB15W, MsgType.SPECEXTAPA15W }, MsgDecodedEnum.PROPRIETARY, 0);
                testobj.AddTest(Verifyspcproppacket);

                // These value checks add the trailing false, 1 arguments to an otherwise ordinary
                // specific-request check. The same pair is passed to the polarity/depth value row
                // and to the RPP value row below.
                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, Verifyspc315wval, new List<MsgType> { MsgType.SPECEXTAPB }, MsgDecodedEnum.GPOWER, 63, false, 1);
                testobj.AddTest(Verifyspc315wval);

                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, Verifyspcpolarity0depth1val, new List<MsgType> { MsgType.SPECEXTAPB }, MsgDecodedEnum.POLARITY, 0, false, 1);
                if (Verifyspcpolarity0depth1val.TestResult == TestResult.PASS)
                    Verifyspcpolarity0depth1val.TestDesc = "";
                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, Verifyspcpolarity0depth1val, new List<MsgType> { MsgType.SPECEXTAPB }, MsgDecodedEnum.DEPTH, 1, false, 1);
                testobj.AddTest(Verifyspcpolarity0depth1val);

                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, Verifyspc315wval31w, new List<MsgType> { MsgType.SPECEXTAPB }, MsgDecodedEnum.MPOWER, 63);
                testobj.AddTest(Verifyspc315wval31w);

                // 10 half-watts is the 5 W in the row label. This is the only check in the method
                // that passes true as the extra flag.
                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, Verifyspc5wval, new List<MsgType> { MsgType.SPECEXTAPB15W, MsgType.SPECEXTAPB }, MsgDecodedEnum.GPOWER, 10, true);
                testobj.AddTest(Verifyspc5wval);

                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, Verifyspcrpp4val, new List<MsgType> { MsgType.SPECEXTAPA15W }, MsgDecodedEnum.RPPHEADER, 49,false,1);
                testobj.AddTest(Verifyspcrpp4val);

                m_ObjComm.objhelper.ValidateFODStatus(objcontrolSAPwrTx, VerifyspcFODmode0rqf20val, new List<MsgType> { MsgType.SPECEXTAPB }, false, 0, 20,1);
                testobj.AddTest(VerifyspcFODmode0rqf20val);

                // Uses the same decoded field as the End Negotiation row but expects 1 instead of
                // 0, which the row label calls a change count of 1.
                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, Verifyspcccount1, new List<MsgType> { MsgType.SPECEXTAPA15W }, MsgDecodedEnum.ENDOFNEGOTIATION, 1);
                testobj.AddTest(Verifyspcccount1);

            }
            else
            {
                Subtest1.UpdateTestDesc("BSUT couldnot entered into Negotiation Phase,Verify the setup and re-run");
                Subtest1.UpdateTestResult(TestResult.NOT_EXECUTED);
                testobj.AddTest(Subtest1);
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Follows the same pattern as ValidateSubtest1, with a wider phase lookup (0, 90). Between
        /// the fixed checks it adds one generated row per guaranteed-power step.
        /// </summary>
        public bool ValidateSubtest2(QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            bool functionReturnValue = false;

            QITestResult Subtest1 = new QITestResult("Check BSUT entered into Negotiation phase", 1);
            QITestResult Verifyspcmaxpower15w = new QITestResult("Check Specific request maximum Power (15w) ", 3);
            QITestResult Verifygrptc = new QITestResult("Check general request Power Transfer Capability", 4);
            QITestResult Verifygrreefpacket = new QITestResult("Check general request 0xEF", 5);
            QITestResult Verifygrrpp31 = new QITestResult("Check general request RPP (0x31)", 6);
            QITestResult Verifygrfodmode0rqf20 = new QITestResult("Check FOD status mode(0) RQF(20)", 7);
            QITestResult Verifygrchangecount3 = new QITestResult("Check general request change Count(3)", 8);

            QIPhaseControl objcontrolSAPwrTx = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Negotiation_Phase,0,90);

            if (objcontrolSAPwrTx != null)
            {
                Subtest1.UpdateTestResult(TestResult.PASS);
                Subtest1.UpdateTestDesc("BSUT entered into Negotiation phase");
                testobj.AddTest(Subtest1);

                MsgType spectype = MsgType.SPECEXTAPA15W;
                // The comparison uses enum positions: a level more than one step above Power15W
                // selects SPECEXTAPB15W, while Power15W or the next step keeps SPECEXTAPA15W.
                if ((int)ModuleHelper.potentialPower > (int)PotentialPower.Power15W + 1)
                    spectype = MsgType.SPECEXTAPB15W;

                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, Verifyspcmaxpower15w, new List<MsgType> { spectype }, MsgDecodedEnum.MPOWER, 30);
                testobj.AddTest(Verifyspcmaxpower15w);

                m_ObjComm.objhelper.ValidateGeneralRequest(objcontrolSAPwrTx, Verifygrptc, MsgType.CAP, 49);
                testobj.AddTest(Verifygrptc);

                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, Verifygrreefpacket, new List<MsgType> { MsgType.SPECEXTAPB }, MsgDecodedEnum.CONTROL, 239);
                testobj.AddTest(Verifygrreefpacket);

                // TestControl is only a reused reference. Each pass of the loop creates and
                // appends a new row, so 63 separate rows are added.
                QITestResult TestControl = null;
                // Counts down from 63 to 1 in half-watt units: i = 63 gives 31.5 W and i = 1 gives
                // 0.5 W. spectype is reset on each pass, so a step above PotentialPowerValue uses
                // SPECEXTAPB15W. With a value of 15, i = 31 (15.5 W) picks SPECEXTAPB15W and i =
                // 30 (15 W) keeps SPECEXTAPA15W.
                for (int i = 63; i > 0; i--) //Guaranteed Power
                {
                    spectype = MsgType.SPECEXTAPA15W;
                    double Guaperval = (i / 2.0);
                    if (Guaperval > ModuleHelper.PotentialPowerValue)
                        spectype = MsgType.SPECEXTAPB15W;

                    // The "#0.##" format drops a trailing zero, so the labels read 31.5, 15 and
                    // 0.5. These rows get no number argument, unlike the fixed rows.
                    TestControl = new QITestResult("Specific Request with Guaranteed Power " + (i / 2.0).ToString("#0.##")); 
                    m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, TestControl, new List<MsgType> { spectype }, MsgDecodedEnum.GPOWER, i);
                    testobj.AddTest(TestControl);
                }

                // From here on the checks use a fixed SPECEXTAPA15W; the spectype chosen in the
                // loop is no longer used.
                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, Verifygrrpp31, new List<MsgType> { MsgType.SPECEXTAPA15W }, MsgDecodedEnum.RPPHEADER, 49);
                testobj.AddTest(Verifygrrpp31);

                m_ObjComm.objhelper.ValidateFODStatus(objcontrolSAPwrTx, Verifygrfodmode0rqf20, new List<MsgType> { MsgType.SPECEXTAPA15W }, false, 0, 20);
                testobj.AddTest(Verifygrfodmode0rqf20);

                m_ObjComm.objhelper.ValidateSpecificRequest(objcontrolSAPwrTx, Verifygrchangecount3, new List<MsgType> { MsgType.SPECEXTAPA15W }, MsgDecodedEnum.ENDOFNEGOTIATION, 3);
                testobj.AddTest(Verifygrchangecount3);
            }
            else
            {
                Subtest1.UpdateTestDesc("BSUT couldnot entered into Negotiation Phase,Verify the setup and re-run");
                Subtest1.UpdateTestResult(TestResult.NOT_EXECUTED);
                testobj.AddTest(Subtest1);
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Builds the prompts shown while ExecuteTestcase waits: general request, specific request
        /// and FOD status, in that order. Each element carries one text for when its packet has
        /// been received and one for when it has not yet arrived.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> objlstMsg = new List<StatusMessageElement>();
            StatusMessageElement m_sme_Genreq = new StatusMessageElement(MsgType.GeneralRequest, false, 1);
            m_sme_Genreq.strReceivedExpData = "Tester sent General request data packet.";
            m_sme_Genreq.strNotreceivedExpData = "Tester yet to sent General request data packet, please adjust the coil!";
            objlstMsg.Add(m_sme_Genreq);


            StatusMessageElement m_sme_spcreq = new StatusMessageElement(MsgType.SPECEXTAPA, true, 2);
            m_sme_spcreq.strReceivedExpData = "Tester sent Specific request data packet.";
            m_sme_spcreq.strNotreceivedExpData = "Tester yet to sent Specific request data packet, please adjust the coil!";
            objlstMsg.Add(m_sme_spcreq);


            StatusMessageElement m_sme_FOD = new StatusMessageElement(MsgType.FODStatus, true, 3);
            m_sme_FOD.strReceivedExpData = "Tester sent FOD status data packet.";
            m_sme_FOD.strNotreceivedExpData = "Tester yet to sent FOD status data packet, please adjust the coil!";
            objlstMsg.Add(m_sme_FOD);

            // The element list and the StatusMessage are new on each call, so no state is shared
            // between waits.
            return (new StatusMessage(objlstMsg, 3));
        }
    }
}
