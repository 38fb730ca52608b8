/*
 * Runs the TD 5.3.5 fault test on the primary coil and grades what the tester captured.
 * ExecuteTestcase starts the service and tester scenario 5, has the operator place and then remove
 * the coil, waits for messages, and stores one capture tagged Test_29 before stopping the service.
 * ValidateTest then grades only the first stored capture through ValidateSubtest1. That method
 * adds up to three rows to the main result: regulation at 4.2 V, an End Power Transfer with code
 * 2, and Tfault from that packet to the object-removed packet. ExecuteTestcase must therefore run
 * before ValidateTest, and all three methods return false whatever the outcome.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.CodeDom;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Test case for TD 5.3.5, the fault path: the EPT must carry code 2 and power must end within
    /// Tfault.
    /// </summary>
    public class TD_5_3_5_Fault : iTestCase
    {
        private TestCaseDetails testObj = null;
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

        private QI_TesterCommCfg m_ObjComm = null;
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

        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        public TD_5_3_5_Fault()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // The capture list starts empty, so if ExecuteTestcase never captured anything,
            // ValidateTest reports NotDesignated.
            this._qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool _BoolResult = false;

            // Selection is read from the overall result object, not from TestList[0] as in the
            // exPP tests. When it is not selected, nothing is captured.
            if (this.testCase.TestResultObject.m_IsSelected == true)
            {
                ObjComm.Start_Service(testCase.TestId.ToString());
                ObjComm.StartTestCase_V_1_3(5, CoilType.PRIMARY);

                ObjComm.Pol_UserInteractions(TestAction.Place, CoilType.PRIMARY);
                ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.PRIMARY);
                ObjComm.waitforvalidMsgs(10, 180);
                // The capture is taken after the wait and before Stop_Service. ValidateSubtest1
                // reads index 0 without checking the Test_29 tag.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_29, CoilType.PRIMARY));
                ObjComm.Stop_Service(testCase.TestId.ToString());
            }

            return _BoolResult;
        }

        public bool ValidateTest()
        {
            bool _boolresult = false;
            try
            {
                // This guard makes sure the index 0 reads in ValidateSubtest1 have an entry.
                if (qIvalidationhelpers.Count > 0)
                {
                        QITestResult mainTest = testCase.TestResultObject;
                        ValidateSubtest1(mainTest);

                }
                else
                {
                    // With no capture, the overall result is set directly and no subtest rows are
                    // added.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NotDesignated);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString()+" ValidateTest()" + ex);
            }

            return _boolresult;
        }

        public bool ValidateSubtest1(QITestResult testobj)
        {
            bool _boolresult = false;
            try
            {
                // TD_5_3_5 (1): Verify terminate the Power transfer with EPT
                QITestResult VerifyBSUT_PTC = new QITestResult("TD_5_3_5 (1.a): Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V)", 1);
                QITestResult VerifyTransmitEnd = new QITestResult("TD_5_3_5 (1.b): Transmitting End Power Transfer Packet with End Power Transfer Code 0x02", 2);
                QITestResult VerifyTestTfault = new QITestResult("TD_5_3_5 (2): Verify Tfault after sending End Power Transfer Packet", 3);

                QIMsg eptmsg = null;
                QIMsg removemsg = null;

                // The search has no bounds. A null result skips every check and leaves only row 1,
                // as NotDesignated.
                var powertranfer = this.m_ObjComm.objhelper.GetExpectedQIphase(this.qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Power_Transfer_Phase);

                if (powertranfer != null)
                {
                    // Read once for the timing below. Line 592 repeats the same lookup for the
                    // code check, and both read the same phase.
                    eptmsg = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(powertranfer, MsgType.EndPowerTransfer);

                    this.m_ObjComm.objhelper.VerifyEndPowerTransferPacket(VerifyTransmitEnd, ObjComm.objhelper.GetExpectedPacketfromPhase(powertranfer, MsgType.EndPowerTransfer), 2);

                    // The last two arguments bound the search and start at the power transfer
                    // index, so removal must come after the EPT.
                    var passivephase = this.m_ObjComm.objhelper.GetExpectedQIphase(this.qIvalidationhelpers[0].QIPhaseControl, Phase_Type.PassivemodePhase, powertranfer.index, 0);

                    // ValidateBSUT_PTC gets the whole phase list rather than only the found phase.
                    // The bool it returns decides PASS or FAIL for row 1.
                    if (m_ObjComm.objhelper.ValidateBSUT_PTC(VerifyBSUT_PTC, this.qIvalidationhelpers[0].QIPhaseControl, 4.2, 2, false))
                        VerifyBSUT_PTC.UpdateTestResult(TestResult.PASS);
                    else
                        VerifyBSUT_PTC.UpdateTestResult(TestResult.FAIL);

                    // Rows 1 and 2 are added here, and row 3 is added only after Tfault is graded,
                    // so the report order matches the row numbers.
                    testobj.AddTest(VerifyBSUT_PTC);
                    testobj.AddTest(VerifyTransmitEnd);

                    if (passivephase != null)
                    {

                        removemsg = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(passivephase, MsgType.objectremoved);

                        // Same measure as Tcomplete: removal start minus EPT stop. Example: stop
                        // at 8.0 s and removal at 11.2 s gives 3.2 s, which fails the inclusive 3
                        // s limit.
                        double _Tfault = removemsg.dStartTime - eptmsg.dStopTime;

                        if (_Tfault <= 3)
                            VerifyTestTfault.UpdateTestResult(TestResult.PASS);
                        else
                            VerifyTestTfault.UpdateTestResult(TestResult.FAIL);

                        // The description lists both raw timestamps so a failing Tfault can be
                        // checked by hand.
                        VerifyTestTfault.UpdateTestDesc(" BSUT measured Tfault  : " + ModuleHelper.FormatTime(_Tfault, Units.SECONDS) + " TObjectremoved(start) :  "
                            + ModuleHelper.FormatTime(removemsg.dStartTime, Units.SECONDS) + " Tendpowertransfer(stop) : "
                            + ModuleHelper.FormatTime(eptmsg.dStopTime, Units.SECONDS));
                    }
                    else
                    {
                        // A missing passive phase is taken to mean power was not terminated, so it
                        // fails outright.
                        VerifyTestTfault.UpdateTestResult(TestResult.FAIL);
                        VerifyTestTfault.UpdateTestDesc("BSUT could not terminate Power after END power transfer Packet");
                    }

                    testobj.AddTest(VerifyTestTfault);

                }
                else
                {
                    // NotDesignated is used rather than FAIL because the tester never reached
                    // power transfer, which points to the setup. Rows 2 and 3 are not added.
                    VerifyBSUT_PTC.UpdateTestResult(TestResult.NotDesignated);
                    VerifyBSUT_PTC.UpdateTestDesc("Tester could not enter into power transfer phase , verify the setup and re-run.");
                    testobj.AddTest(VerifyBSUT_PTC);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the subtest are logged here under the ValidateTest() label, so
                // ValidateTest's own catch never sees them. Any rows added before the throw stay
                // on testobj.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString()+" ValidateTest()" + ex);
            }

            return _boolresult;
        }

    }
}
