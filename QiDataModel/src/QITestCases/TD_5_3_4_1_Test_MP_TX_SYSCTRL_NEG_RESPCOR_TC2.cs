/*
 * Runs a negotiation check for BaseProfileA1 units. The coil is ModuleA1_Power5W or
 * ModuleA2_Power15W, chosen from ModuleHelper.potentialPower, and messages are captured with the
 * _5_MinutesDelay timing value before being stored in qIvalidationhelpers. ValidateTest passes the
 * first capture to ValidateSubtest2. That method finds the negotiation phase and the ping phase
 * before it, then checks the unit's answers to a fixed set of specific and general requests. The
 * checks include one guaranteed-power request for each half step from 31.5 down to 0.5. Other
 * profiles get PASS with a not-applicable note.
 */
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AppFrameWork;
using QiDataModel;
using System.Net.NetworkInformation;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_4_1_Test_MP_TX_SYSCTRL_NEG_RESPCOR_TC2 : iTestCase
    {
        #region testcase variables
        /// <summary>
        /// Test object
        /// </summary>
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

        /// <summary>
        /// loading the communication service object
        /// </summary>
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

        /// <summary>
        /// Validation helper object contains captured Qimessges,subtest results
        /// </summary>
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
        #endregion

        #region local variables
        /// <summary>
        /// communication service object
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        /// <summary>
        /// test case object
        /// </summary>
        private TestCaseDetails testObj = null;

        /// <summary>
        /// validation helper object
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion

        #region EntryPoints
        /// <summary>
        /// Constructor to initialize communication object
        /// </summary>
        public TD_5_3_4_1_Test_MP_TX_SYSCTRL_NEG_RESPCOR_TC2()
        {
            // The helper list starts empty so that ExecuteTestcase can append to it, and
            // ValidateTest can test Count without a null check.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// entry point to execute the testcase
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            // Only BaseProfileA1 units run the sequence; others are marked PASS without starting
            // the service, and ValidateTest keeps a PASS when there is no capture.
            if (TeldeVio.QIHelper._dutProfile == DutProfile.BaseProfileA1)
            {
                #region DUT profile check
                ObjComm.Start_Service(testObj.TestId);

                CoilType Actualcoiltype = CoilType.ModuleA1_Power5W;
                // Coil choice: if potentialPower cast to ushort is above 6, the 15W coil is used,
                // otherwise the 5W coil is kept; e.g. 6 keeps 5W, while 7 switches to 15W.
                if ((ushort)ModuleHelper.potentialPower > 6)
                {
                    Actualcoiltype = CoilType.ModuleA2_Power15W;
                }

                // Start_Service and Stop_Service bracket the run whether or not the case is
                // selected; only selected cases drive the coil and store a capture.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ObjComm.StartTestCase(16, 2, Actualcoiltype, true, true, true);
                    ObjComm.Pol_UserInteractions(TestAction.REMOVE_COIL, CoilType.ModuleA3_Power41W);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.ADJUST_COIL, Actualcoiltype);
                    // Waits for the General request, Specific request and FOD status messages
                    // listed by AddStatusMsgs, with the wait bounded by the _5_MinutesDelay
                    // parameter.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    #region Negation phase breaks as FW will not send any valid packet for 5 min timeout
                    // Read after the wait returns; ValidateTest turns SKIPPED into InReview
                    // instead of validating.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped",1);
                    }

                    #endregion
                    // Stored even after a skip, with the coil actually chosen above; ValidateTest
                    // reads only index 0.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, Actualcoiltype));
                }
                ObjComm.Stop_Service(testObj.TestId);
                return bRetVal;

                #endregion
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
                return bRetVal;
            }


            
        }


        /// <summary>
        /// entry point to Validate the testcase
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool bRetVal = false;     
            // Any exception during validation is logged with the test ID and swallowed, so
            // sub-results added before the failure stay and the overall result is not set here.
            try
            {              
                QITestResult testobj = testCase.TestResultObject;
                if (qIvalidationhelpers.Count > 0)
                {
                    if (testobj.TestResult == TestResult.SKIPPED)
                    {
                        testobj.TestResult = TestResult.InReview;
                    }
                    else
                    {
                        // No overall result is set on this path; ValidateSubtest2 only adds
                        // subtests, including an InProcess subtest 1 when a phase is missing.
                        ValidateSubtest2(testobj, qIvalidationhelpers[0]);
                    }                 
                }
                else if (testCase.TestResultObject.TestResult != TestResult.PASS)
                {
                    // An empty list means no selected BaseProfileA1 run stored a capture; a PASS
                    // from the not-applicable branch is kept, and anything else becomes InProcess.
                    testCase.TestResultObject.UpdateTestResult(TestResult.InProcess);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }

            return bRetVal;
        }
        /// <summary>
        /// Needs a negotiation phase in the capture and a ping phase found from that phase's index;
        /// every request check then runs against the ping phase. If either phase is missing, only
        /// subtest 1 is added, as InProcess with a setup note. Subtests are numbered 1 and 3 to 8,
        /// and the 63 guaranteed-power entries are added unnumbered between subtests 5 and 6.
        /// Always returns false.
        /// </summary>
        public bool ValidateSubtest2 (QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            bool breturn = false;
            
            QITestResult SubTest1 = new QITestResult("5.3.4.1: Check BSUT entered into Negotiation phase", 1);
            QITestResult SubTest3 = new QITestResult("5.3.4.1: Check Specific request maximum Power (15w) ", 3);
            QITestResult SubTest4 = new QITestResult("5.3.4.1: Check general request Power Transfer Capability", 4);
            QITestResult SubTest5 = new QITestResult("5.3.4.1: Check general request 0xEF", 5);
            QITestResult SubTest6 = new QITestResult("5.3.4.1: Check general request RPP (0x31)", 6);
            QITestResult SubTest7 = new QITestResult("5.3.4.1: Check FOD status mode(0) RQF(20)", 7);
            QITestResult SubTest8 = new QITestResult("5.3.4.1: Check general request change Count(3)", 8);
            


            QIPhaseControl Negotiation_Phase;
            QIPhaseControl Ping_Phase;


            Negotiation_Phase = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.TYPE_NEGOTIATE, 0, 0, MsgType.Type_StartNeg);

            if (Negotiation_Phase != null)
            {
                // The ping phase is looked up relative to the negotiation phase's index, so the
                // negotiation phase must be found first.
                Ping_Phase = m_ObjComm.objhelper.GetPreviousQIPhase(qiPktdata.QIPhaseControl, Phase_Type.TYPE_PING, Negotiation_Phase.index);
                
                if (Ping_Phase != null)
                {
                    SubTest1.UpdateTestResult(TestResult.PASS);
                    SubTest1.UpdateTestDesc("BSUT entered into Negotiation phase");
                    testobj.AddTest(SubTest1);
                    
                    MsgType stdlPacket = MsgType.Type_BSUT_Accepted;
                    // The expected reply to the 15W request depends on potentialPower: above
                    // V1_2_WITH_FOLD_POWER_ABOVE_5W (compared as ushort) it is ExtType_Pow15W,
                    // otherwise Type_BSUT_Accepted.
                    PotentialPower pcv = PotentialPower.V1_2_WITH_FOLD_POWER_ABOVE_5W;
                    if ((ushort)ModuleHelper.potentialPower > (ushort)pcv)
                    {
                        stdlPacket = MsgType.ExtType_Pow15W;
                        
                    }

                    m_ObjComm.objhelper.ValidateSpecificRequest(Ping_Phase,SubTest3, new List<MsgType> {stdlPacket }, MsgDecodedEnum.GUARANTEE_15W, 30,false);
                    testobj.AddTest(SubTest3);
                    

                    m_ObjComm.objhelper.ValidateGeneralRequest(Ping_Phase, SubTest4,MsgType.Type_PowerTransferCapability,49);
                    testobj.AddTest(SubTest4);
                    

                    // 239 equals 0xEF, the value named in subtest 5's label.
                    m_ObjComm.objhelper.ValidateSpecificRequest(Ping_Phase, SubTest5, new List<MsgType> { MsgType.Type_Auth }, MsgDecodedEnum.AUTHENTICATION_DATA, 239, false);
                    testobj.AddTest(SubTest5);
                    

                    QITestResult SubTest2 = null;
                    // i runs from 63 down to 1; each pass labels the request i/2 (31.5 down to
                    // 0.5) but passes i itself as the value. The expected reply is ExtType_Pow15W
                    // when i/2 exceeds PotentialPowerValue, otherwise Type_BSUT_Accepted; e.g.
                    // with 15, i=31 (15.5) expects ExtType_Pow15W and i=30 (15.0) expects
                    // acceptance.
                    for (int i = 63; i > 0; --i)
                    {
                        // The reset on each pass stops an earlier ExtType_Pow15W choice from
                        // carrying into lower values.
                        stdlPacket = MsgType.Type_BSUT_Accepted;
                        double potentialPower = (i) / 2.0;

                        if (potentialPower > ModuleHelper.PotentialPowerValue)
                        {
                            stdlPacket = MsgType.ExtType_Pow15W;
                            
                        }
                        // The format drops trailing zeros, so i=31 gives "15.5" and i=30 gives
                        // "15".
                        SubTest2= new QITestResult("Specific Request with Guaranteed Power " + (i / 2.00).ToString("#0.##"));
                        m_ObjComm.objhelper.ValidateSpecificRequest(Ping_Phase, SubTest2, new List<MsgType> { stdlPacket }, MsgDecodedEnum.EXTD_GUANTEED_PWR, i, false);
                        testobj.AddTest(SubTest2);
                    }


                    // 49 equals 0x31, the RPP value named in subtest 6's label.
                    m_ObjComm.objhelper.ValidateSpecificRequest(Ping_Phase, SubTest6, new List<MsgType> { MsgType.Type_BSUT_Accepted }, MsgDecodedEnum.OPERATING_FREQUENCY, 49, false);
                    testobj.AddTest(SubTest6);
                    

                    // 0 and 20 match the mode and RQF values named in subtest 7's label.
                    m_ObjComm.objhelper.ValidateFODStatus(Ping_Phase, SubTest7, new List<MsgType> { MsgType.Type_BSUT_Accepted }, false, 0, 20);
                    testobj.AddTest(SubTest7);

                    // Expects the change count of 3 named in subtest 8's label to be accepted.
                    m_ObjComm.objhelper.ValidateSpecificRequest(Ping_Phase, SubTest8, new List<MsgType> { MsgType.Type_BSUT_Accepted }, MsgDecodedEnum.CHANGE_COUNT, 3, false);
                    testobj.AddTest(SubTest8);
                }

                else
                {
                    // A negotiation phase was found but no matching ping phase, so only subtest 1
                    // is added, as InProcess.
                    SubTest1.UpdateTestDesc("BSUT couldnot entered into Negotiation Phase,Verify the setup and re-run");
                    SubTest1.UpdateTestResult(TestResult.InProcess);
                    testobj.AddTest(SubTest1);
                    
                }
            }
            else
            {
                SubTest1.UpdateTestDesc("BSUT couldnot entered into Negotiation Phase with expected messages,Verify the setup and re-run");
                SubTest1.UpdateTestResult(TestResult.InProcess);
                testobj.AddTest(SubTest1);
                
            }
            return breturn;
        }

        #endregion

        /// <summary>
        /// returns the status message object
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // Three expected tester messages numbered 1 to 3: General request, Specific request as
            // Type_Selt, and FOD status. Each has texts for the received state and the
            // not-yet-received state, and ExecuteTestcase passes the list to waitforvalidMsgs.
            List<StatusMessageElement> statuslst = new List<StatusMessageElement>();
            StatusMessageElement statusmsg1 = new StatusMessageElement(MsgType.GeneralRequest, false, 1, MsgDecodedEnum.Decoded_Value);
            statusmsg1.strReceivedExpData = "Tester sent General request data packet.";
            statusmsg1.strNotreceivedExpData = "Tester yet to sent General request data packet, please adjust the coil!";
            statuslst.Add(statusmsg1);

            StatusMessageElement statusmsg2 = new StatusMessageElement(MsgType.Type_Selt, true, 2, MsgDecodedEnum.Decoded_Value);
            statusmsg2.strReceivedExpData = "Tester sent Specific request data packet.";
            statusmsg2.strNotreceivedExpData = "Tester yet to sent Specific request data packet, please adjust the coil!";
            statuslst.Add(statusmsg2);

            StatusMessageElement statusmsg3 = new StatusMessageElement(MsgType.FODStatus, true, 3, MsgDecodedEnum.Decoded_Value);
            statusmsg3.strReceivedExpData = "Tester sent FOD status data packet.";
            statusmsg3.strNotreceivedExpData = "Tester yet to sent FOD status data packet, please adjust the coil!";
            statuslst.Add(statusmsg3);



            StatusMessage statusobj = new StatusMessage(statuslst, 3);

            return statusobj;

        }

    }
}
