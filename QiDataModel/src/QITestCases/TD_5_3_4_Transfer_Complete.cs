/*
 * Runs a Qi test case on the primary coil that checks how the BSUT ends power after an End Power
 * Transfer packet. ExecuteTestcase runs sequence 4 with place and remove actions, waits, and
 * stores the capture tagged Test_28; ValidateTest passes the first capture to ValidateSubtest1.
 * That method grades three sub-results: regulation through ValidateBSUT_PTC, the EPT packet
 * through VerifyEndPowerTransferPacket, and Tcomplete. Tcomplete runs from the end of the EPT
 * packet to the object removed packet in the passive phase, with a limit of 3 s.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.CodeDom;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_4_Transfer_Complete : iTestCase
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

        /// <summary>
        /// One helper is added per selected run, and validation uses only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }


        public TD_5_3_4_Transfer_Complete()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            this._qivalidation = new List<QIvalidationhelper>();

        }
        /// <summary>
        /// Does nothing unless the test is selected, which leaves the list empty and makes
        /// ValidateTest report NotDesignated.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool _BoolResult = false;

            if (this.testCase.TestResultObject.m_IsSelected == true)
            {
                ObjComm.Start_Service(testCase.TestId.ToString());
                ObjComm.StartTestCase_V_1_3(4, CoilType.PRIMARY);

                ObjComm.Pol_UserInteractions(TestAction.Place, CoilType.PRIMARY);
                ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.PRIMARY);
                // Messages are read after this wait and before Stop_Service.
                ObjComm.waitforvalidMsgs(10, 180);
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_28, CoilType.PRIMARY));
                ObjComm.Stop_Service(testCase.TestId.ToString());
            }

            return _BoolResult;
        }

        public bool ValidateTest()
        {
            bool _boolresult = false;
            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult mainTest = testCase.TestResultObject;

                    ValidateSubtest1(mainTest);

                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NotDesignated);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the result may be left partly filled.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR,testCase.TestId.ToString()+" ValidateTest()" + ex);
            }

            return _boolresult;
        }

        /// <summary>
        /// Sub-results are added in a fixed order: regulation, then the EPT packet, then Tcomplete.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj)
        {
            bool _boolresult = false;
            try
            {
                // TD_5_3_4 (1): Verify terminate the Power transfer with EPT
                QITestResult VerifyBSUT_PTC = new QITestResult("TD_5_3_4 (1.a): Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V)", 1);
                QITestResult VerifyTransmitEnd = new QITestResult("TD_5_3_4 (1.b): Transmitting End Power Transfer Packet with End Power Transfer Code ", 2);
                QITestResult VerifyTcomplete = new QITestResult("TD_5_3_4 (2): Verify Tcomplete after sending End Power Transfer Packet", 3);

                QIMsg eptmsg = null;
                QIMsg removemsg = null;
                // Everything below depends on this phase. Without it only VerifyBSUT_PTC is added,
                // as NotDesignated, and neither the EPT nor the Tcomplete sub-result is added.
                var powertranfer = this.m_ObjComm.objhelper.GetExpectedQIphase(this.qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Power_Transfer_Phase);

                if (powertranfer != null)
                {
                    // Can be null if no EPT packet was captured; Tcomplete then fails below.
                    eptmsg = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(powertranfer, MsgType.EndPowerTransfer);

                    // May be null; that case is caught by the Tcomplete check below rather than
                    // here.
                    var passivephase = this.m_ObjComm.objhelper.GetExpectedQIphase(this.qIvalidationhelpers[0].QIPhaseControl, Phase_Type.PassivemodePhase, powertranfer.index, 0);
                    // VerifyTransmitEnd is added right after whatever the outcome, so its result
                    // is whatever VerifyEndPowerTransferPacket set, even when eptmsg is null.
                    this.m_ObjComm.objhelper.VerifyEndPowerTransferPacket(VerifyTransmitEnd, eptmsg, 1);

                    if (m_ObjComm.objhelper.ValidateBSUT_PTC(VerifyBSUT_PTC, this.qIvalidationhelpers[0].QIPhaseControl, 4.2, 2, false))
                        VerifyBSUT_PTC.UpdateTestResult(TestResult.PASS);
                    else
                        VerifyBSUT_PTC.UpdateTestResult(TestResult.FAIL);

                    // These two are added before the Tcomplete block, so they stay recorded even
                    // if that block throws.
                    testobj.AddTest(VerifyBSUT_PTC);
                    testobj.AddTest(VerifyTransmitEnd);

                    if (passivephase != null && eptmsg != null)
                    {
                        // If this returns null, the subtraction below throws, the catch logs it,
                        // and VerifyTcomplete is never added.
                        removemsg = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(passivephase, MsgType.objectremoved);

                        // Measured from the EPT packet's stop time to the removal packet's start
                        // time. Example: EPT stops at 10.2 s and removal starts at 12.0 s, giving
                        // 1.8 s, a PASS; removal at 13.5 s gives 3.3 s, a FAIL.
                        double _Tcomplete = removemsg.dStartTime - eptmsg.dStopTime;

                        // Inclusive limit, so exactly 3 s passes.
                        if (_Tcomplete <= 3)
                            VerifyTcomplete.UpdateTestResult(TestResult.PASS);
                        else
                            VerifyTcomplete.UpdateTestResult(TestResult.FAIL);

                        VerifyTcomplete.UpdateTestDesc("BSUT measured Tcomplete : " + ModuleHelper.FormatTime(_Tcomplete, Units.SECONDS) + " , Limit [tcomplete<3S]");
                    }
                    else
                    {
                        // No passive phase after power transfer, or no EPT packet to measure from,
                        // counts as Failed, not NotDesignated, because the capture did reach power
                        // transfer.
                        VerifyTcomplete.UpdateTestResult(TestResult.FAIL);
                        VerifyTcomplete.UpdateTestDesc("BSUT could not terminate Power after END power transfer Packet");
                    }

                    // Added on both branches, so once a power transfer phase exists all three
                    // sub-results are recorded unless the removal lookup throws.
                    testobj.AddTest(VerifyTcomplete);
                }
                else
                {
                    VerifyBSUT_PTC.UpdateTestResult(TestResult.NotDesignated);
                    VerifyBSUT_PTC.UpdateTestDesc("Tester could not enter into power transfer phase , verify the setup and re-run.");
                    testobj.AddTest(VerifyBSUT_PTC);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString()+"ValidateTest()" + ex);
            }

            return _boolresult;
        }
    }
}
