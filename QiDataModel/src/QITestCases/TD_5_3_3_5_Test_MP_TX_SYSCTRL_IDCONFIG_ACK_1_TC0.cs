/*
 * Runs a tester-driven check, for ExtProfileA2 units only, that the unit under test reaches the
 * identification and configuration phase and then does not answer the tester's Configuration
 * packet. ExecuteTestcase starts the comm service and removes and re-adjusts the coil. It then
 * either prompts the operator (manual mode) or waits for the messages described by AddStatusMsgs
 * (automation), and appends the capture to qIvalidationhelpers. ValidateSubtest1 turns the first
 * stored capture into sub-results. It runs inside ExecuteTestcase in manual mode, and from
 * ValidateTest whenever a capture is stored and the result is not SKIPPED. Any other profile gets
 * PASS with a not-applicable note and no capture.
 */
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using QiDataModel;
using System.Net.NetworkInformation;
using System.Threading;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_3_5_Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC0 : iTestCase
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
        public TD_5_3_3_5_Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC0()
        {
            // The comm configuration comes from GetTesterCommCfgObject at construction, and the
            // helper list starts empty so that ExecuteTestcase can append to it directly.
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

            #region DUT profile check
            // Only ExtProfileA2 units run the sequence; other profiles are marked PASS without
            // starting the service, so ValidateTest later finds no capture and, seeing PASS,
            // leaves the result alone.
            if (TeldeVio.QIHelper._dutProfile == DutProfile.ExtProfileA2)
            {
                ObjComm.Start_Service(testObj.TestId);

                // A deselected case drives no coil and stores no capture, so ValidateTest later
                // sees an empty list.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // msg is the operator prompt shown in manual mode further down.
                    String msg = "Monitor AC signal in Picoscope application and Verify BSUT entered into Identification and configuration phase" + Environment.NewLine + "Update Pass if BSUT is not responded else FAIL";
                    String expectedRes = "PASS if enters into Identification and configuration phase else FAIL";
                    ObjComm.StartTestCase(14, 1,CoilType.ModuleA3_Power41W, false,true,true);
                   

                    ObjComm.Pol_UserInteractions(TestAction.REMOVE_COIL, CoilType.ModuleA3_Power41W);

                    ObjComm.WaitFor(500);

                    // If expState is false, both the manual prompt and the automated wait are
                    // skipped, but the capture is still appended after this if block.
                    bool expState = ObjComm.Pol_UserInteractions(TestAction.ADJUST_COIL, CoilType.ModuleA3_Power41W);

                    if (expState)
                    {
                        #region Manual Segment

                        // Manual mode records an operator-confirmed subtest straight away;
                        // automation instead calls waitforvalidMsgs with the Configuration-message
                        // expectation built by AddStatusMsgs.
                        if (ModuleHelper.IsManualMode)
                        {
                            FWAppObj.FWHost.ShowMessage(msg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                                                     MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);

                            QITestResult subts7 = new QITestResult("TD_5.3.3.5 (1): Establish_Communication_with_BSUT_", 1);
                            subts7.UpdateTestDesc("BSUT entered into Identification and configuration phase.");
                            testCase.TestResultObject.AddTest(subts7);

                            
                        }
                        #region Automation
                        else
                        {
                            ObjComm.waitforvalidMsgs(10, 30, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        }
                        #endregion
                        #endregion
                        #region Negation phase breaks as FW will not send any valid packet for 5 min timeout
                        // IsSkip_testCase is read after the wait; a SKIPPED result set here is
                        // later turned into InReview by ValidateTest instead of being validated.
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                        }

                        #endregion
                    }
                    // Appended even when expState is false; both the manual check below and
                    // ValidateTest only ever read index 0.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.ModuleA3_Power41W));

                    //Validating testcase for manual
                    #region  validate manual testcases
                    if (ModuleHelper.IsManualMode)
                    {
                        QITestResult testobj = testCase.TestResultObject;                       
                        // In manual mode, validation runs at once on the capture stored just
                        // above.
                        ValidateSubtest1(testobj, qIvalidationhelpers[0]);
                      
                    }
                    #endregion

                    ObjComm.Stop_Service(testObj.TestId);
                }
                return bRetVal;
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Extended Power Profile BSUT's.");
                return bRetVal;
            }
            #endregion

        }


        /// <summary>
        /// entry point to Validate the testcase
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool bRetVal = false;
            //Validating the testcase for automation mode
            #region  validate automation testcases
            if (qIvalidationhelpers.Count > 0)
            {
                // testobj and testCase.TestResultObject name the same result object, so subtests
                // added through testobj show up on the test case.
                QITestResult testobj = testCase.TestResultObject;
                // Validation only runs for ExtProfileA2; for other profiles the existing result is
                // left unchanged even if a capture exists.
                if (TeldeVio.QIHelper._dutProfile == DutProfile.ExtProfileA2)
                {
                    // A skipped run is not validated but handed over as InReview.
                    if (testobj.TestResult == TestResult.SKIPPED)
                    {
                        testobj.TestResult = TestResult.InReview;
                    }
                    else
                    {
                        ValidateSubtest1(testobj, qIvalidationhelpers[0]);
                        testCase.TestResultObject.UpdateTestResult(testobj.TestResult);
                    }
                }
            }
            else if (testCase.TestResultObject.TestResult != TestResult.PASS)
            {
                // Without any capture, every result other than PASS becomes InProcess with a
                // re-run note; a PASS from the not-applicable branch is kept.
                testCase.TestResultObject.UpdateTestResult(TestResult.InProcess);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }
            #endregion

            return bRetVal;
        }

        /// <summary>
        /// Builds up to four sub-results from one capture. It finds the selection-type phase,
        /// checks that phase's first Identification and Configuration packets, and then looks for
        /// any reply from the unit after that Configuration packet. A reply makes subtest 4 FAIL
        /// and adds timing subtest 3; no reply makes subtest 4 PASS, and subtest 3 is not added. If
        /// the phase is missing, only the overall result and description change, to InProcess.
        /// Always returns false.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool bRetVal = false;

            QITestResult subts7 = new QITestResult("5.3.3.5.4(1):  Verify Configuration packet", 1);
            QITestResult subts8 = new QITestResult("5.3.3.5.4(2): Verify Minor version field in identification packet", 2);
            QITestResult subts9 = new QITestResult("5.3.3.5.4(3):  Monitor AC signal for 60mS", 3);
            QITestResult subts10 = new QITestResult("5.3.3.5.4(4):  Verify response from BSUT", 4);
            QIMsg Configpkt = null;
            QIMsg Identpkt = null;
            QIPhaseControl Selection; ;

            // A null result means the capture never reached the phase these arguments describe,
            // which leads to the InProcess branch below.
            Selection = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.TYPE_SELECT, 0, 2, MsgType.Type_StartNeg);
            if (Selection != null)
            {
                Identpkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(Selection, MsgType.Identification, 1);
                Configpkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(Selection, MsgType.Configuration, 1);
                m_ObjComm.objhelper.VerifyIdentificationPacket(subts8, Identpkt, -1, 2, -1, 0);
                m_ObjComm.objhelper.VerifyConfigurationPacket(subts7, Configpkt, -1, -1, 1, 1, 3, 0, -1, -1);
                testobj.AddTest(subts7);
                testobj.AddTest(subts8);

                //Waiting to get response from BSUT
                QIMsg Responsedpkt = ObjComm.objhelper.GetQImessageResponse(QipktData.qIMsgs, Configpkt, MsgDecodedEnum.Decoded_Value);
                // Any reply counts against the unit: subtest 4 fails whatever the delay, and only
                // subtest 3 depends on timing.
                if (Responsedpkt != null)
                {
                    subts10.UpdateTestResult(TestResult.FAIL);
                    // Gap from the end of the Configuration packet to the start of the reply,
                    // compared with 0.06; e.g. stop 1.20 and start 1.25 gives 0.05 and PASS, while
                    // start 1.30 gives 0.10 and FAIL, and exactly 0.06 passes.
                    double ChangeinStar = Responsedpkt.dStartTime - Configpkt.dStopTime;
                    if (ChangeinStar > .06)
                    {
                        subts9.UpdateTestResult(TestResult.FAIL);
                    }
                    else
                    {
                        subts9.UpdateTestResult(TestResult.PASS);
                    }
                    testobj.AddTest(subts9);
                    // Hands subtest 4 to ModuleHelper together with the reply's global packet
                    // index and both timestamps.
                    ModuleHelper.Map_TestResult_Index_Timing(subts10, Responsedpkt.GlobalPktIndex, Responsedpkt.dStartTime, Configpkt.dStopTime);
                    subts10.UpdateTestDesc("BSUT responded for Configuration message in " + ModuleHelper.FormatTime(ChangeinStar, Units.MS));
                }
                else
                {
                    subts10.UpdateTestResult(TestResult.PASS);
                    subts10.UpdateTestDesc("BSUT not responded for Configuration message");
                }
                testobj.AddTest(subts10);
            }
            else
            {
                // No subtests are added on this path; only the overall result and its description
                // change.
                testobj.UpdateTestResult(TestResult.InProcess);
                testobj.UpdateTestDesc("BSUT could not enter Identification and configuration phase, verify setup and re-run");
            }

            return bRetVal;
        }

        #endregion
        /// <summary>
        /// returns the status message object
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // A single expected element, the tester's first Configuration message, with texts for
            // the received state and the not-yet-received state; the latter asks the operator to
            // adjust the coil.
            List<StatusMessageElement> statuslst = new List<StatusMessageElement>();
            StatusMessageElement statusmsg1 = new StatusMessageElement(MsgType.Configuration, false, 1, MsgDecodedEnum.Decoded_Value);
            statusmsg1.strReceivedExpData = "Tester sent Configuration message.";
            statusmsg1.strNotreceivedExpData = "Tester yet to send Configuration message, please adjust the coil !";
            statuslst.Add(statusmsg1);

            StatusMessage statusobj = new StatusMessage(statuslst, 4);

            return statusobj;

        }


    }
}
