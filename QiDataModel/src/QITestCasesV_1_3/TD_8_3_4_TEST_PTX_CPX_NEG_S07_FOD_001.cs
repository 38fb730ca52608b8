/*
 * Runs one Qi base-station test in two stages that share the qIvalidationhelpers list.
 * ExecuteTestcase brackets the tester session with Start_Service and Stop_Service and, when the
 * test is selected, starts tester scenario 4 and simulates a receiver being placed and lifted. It
 * then waits for the two FOD status packets listed by AddStatusMsgs and stores the captured
 * messages. ValidateTest must run afterwards: it reads only the first stored capture, locates a
 * Service_Request phase and the Power_Control phase before it, and checks the order of the FOD/rf
 * and FOD/qf packets. Results are reported through testCase.TestResultObject, not through the
 * returned bool, which stays false.
 */
using QiDataModel.QITestCases;
using TeldeVio;
using AppFrameWork;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using static QiDataModel.ModuleHelper;

namespace QiDataModel.QITestCasesV_1_3
{
   internal class TD_8_3_4_TEST_PTX_CPX_NEG_S07_FOD_001 : iTestCase
    {
        /// <summary>
        /// Tester communication object from GetTesterCommCfgObject; every tester action and every
        /// helper lookup in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return this.testObj; } set { this.testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return this.m_ObjComm; } set { this.m_ObjComm = value; } }
        /// <summary>
        /// ExecuteTestcase adds one entry per selected run, and ValidateTest reads only index 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return this._qivalidation; } set { this._qivalidation = value; } }
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public TD_8_3_4_TEST_PTX_CPX_NEG_S07_FOD_001()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            this._qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool testStatus = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            // An unselected test captures nothing, so a later automatic ValidateTest sees an empty
            // list and reports ERR.
            if(testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.StartTestCase_V_1_3(4, CoilType.P1u,SectionID.AT);
                // Places the TPR_1A reference receiver and then removes it as P1u, with a WaitFor
                // pause between the two steps.
                ObjComm.Pol_UserInteractions(TestAction.InsertEOL, CoilType.TPR_1A);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveEOL, CoilType.P1u);
                // AddStatusMsgs supplies the FOD packets to wait for, with a user prompt for each
                // packet that has not yet arrived.
                ObjComm.waitforvalidMsgs(10,ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                this.qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.P1u));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return testStatus;
        }
        public bool ValidateTest()
        {
            bool testStatus = false;
            // In manual mode nothing is evaluated and the stored result is left unchanged.
            if(!IsManualMode)
            {
                if(qIvalidationhelpers.Count>0)
                {
                    testStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when ExecuteTestcase never stored a capture, for example because the
                    // test was not selected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);
                }
            }            
            return testStatus;
        }
        /// <summary>
        /// Builds two sub-tests. Sub-test 1 passes when a Service_Request phase is found. Sub-test
        /// 2 is added only when a Power_Control phase precedes that phase, and it checks the FOD
        /// packet order there.
        /// </summary>
        public bool ValidateTest(QITestResult qITest,QIvalidationhelper qIvalidationhelper)
        {
            bool testStatus = false;
            try
            {                
                QITestResult _test_01 = new QITestResult("TD_8_3_4 : Verify Second Control error packet", 1);
                QITestResult _test_02 = new QITestResult("TD_8_3_4 : Verify Sequence of packet", 2);               

                QIPhaseControl searchPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Service_Request, 0, 2);
                if (searchPhase != null)
                {
                    _test_01.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(_test_01);
                    // Searches backward from the Service_Request phase's index, so only FOD
                    // packets sent before that request are examined.
                    QIPhaseControl negotiationphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Control, searchPhase.index);
                    if (negotiationphase != null)
                    {
                        List<QIMsg> qIMsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(negotiationphase.qIMsgs, MsgType.FODStatus);
                        QIMsg fod_rf = null;
                        QIMsg fod_qf = null;
                        // The first FODStatus packet whose FODReset element decodes to 0 is taken
                        // as FOD/qf. Only this packet's index and timing are mapped into sub-test
                        // 2.
                        foreach (var msg in qIMsgs)
                        {
                            QIMsgElement ie = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.FODReset);
                            if (ie.DecodedVal == 0)
                            {
                                fod_qf = msg;
                                _test_02.UpdateTestDesc("Inserted FOD/qf data packet is " + ie.ParamValue.ToString()
                                    + " observed at " + FormatTime(fod_qf.dStartTime, Units.SEC), -1);
                                ModuleHelper.Map_TestResult_Index_Timing(_test_02, msg.GlobalPktIndex, msg.dStartTime, msg.dStopTime);
                                break;
                            }
                        }
                        // A second pass takes the first packet that decodes to 1 as FOD/rf. The
                        // two passes are independent, so their order in the list does not affect
                        // which packet each one picks.
                        foreach (var msg in qIMsgs)
                        {
                            QIMsgElement ie = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.FODReset);
                            if (ie.DecodedVal == 1)
                            {
                                fod_rf = msg;
                                _test_02.UpdateTestDesc("Inserted FOD/rf data packet is " + ie.ParamValue.ToString()
                                    + " observed at " + FormatTime(fod_rf.dStartTime, Units.SEC), -1);
                                break;
                            }
                        }

                        if (fod_qf != null)
                        {
                            if (fod_rf != null)
                            {
                                // Passes when FOD/rf started first. Example: rf at 1.2 s and qf at
                                // 1.5 s gives 1.5 > 1.2, so PASS. Equal start times give ERR.
                                if (fod_qf.dStartTime > fod_rf.dStartTime)
                                {
                                    _test_02.UpdateTestResult(TestResult.PASS);
                                    _test_02.UpdateTestDesc("FOD_rf packet is swapped with FOD_qf", -1);
                                }
                                else
                                {
                                    _test_02.UpdateTestDesc("FOD_rf packet is not swapped with FOD_qf, Verify the setup and rerun", -1);
                                    _test_02.UpdateTestResult(TestResult.ERR);
                                }
                            }
                            else
                            {
                                _test_02.UpdateTestDesc("Tester unable to send FOD/rf packet ,Verify the setup and rerun", -1);
                                _test_02.UpdateTestResult(TestResult.ERR);
                            }
                        }
                        else
                        {
                            // This branch also covers a Power_Control phase that holds no
                            // FODStatus packets, since both packet searches then stay null.
                            _test_02.UpdateTestDesc("Tester unable to send FOD/qf packet ,Verify the setup and rerun", -1);
                            _test_02.UpdateTestResult(TestResult.ERR);
                        }
                        qITest.AddTest(_test_02);
                    }
                    else
                    {
                        _test_01.UpdateTestDesc("BSUT could not enter into negotiation Phase,Verify the setup and rerun", -1);
                        _test_01.UpdateTestResult(TestResult.ERR);
                        qITest.AddTest(_test_01);
                    }
                }
                else
                {
                    _test_01.UpdateTestDesc("Tester unable to send two Control error packets,Verify the setup and rerun", -1);
                    // FAIL is used only when no Service_Request phase is found; every other
                    // missing item gives ERR.
                    _test_01.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(_test_01);
                }
            }
            catch (Exception ex)
            {
                // Sub-tests already added before an exception stay in qITest, and the method still
                // returns false.
                FWAppObj.FWHost.WriteToDebugLogger(
                    DebugModeType.ALWAYS, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + ex);
                
            }
            return testStatus;
        }
        /// <summary>
        /// Builds the wait list for ExecuteTestcase: two FODStatus expectations, with 1 and 2
        /// passed as their third argument. The count of 2 passed to StatusMessage matches the
        /// number of elements added.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> SMEs = new List<StatusMessageElement>();
            StatusMessageElement fodrf_SME = new StatusMessageElement(MsgType.FODStatus, false, 1,MsgDecodedEnum.Rsrvd5,null);
            fodrf_SME.strReceivedExpData = "Tester sent FOD/rf data packet.";
            fodrf_SME.strNotreceivedExpData = "Tester yet to send FOD/rf data packet, please adjust the coil!";
            SMEs.Add(fodrf_SME);
            StatusMessageElement fodqf_SME = new StatusMessageElement(MsgType.FODStatus, false, 2,MsgDecodedEnum.Rsrvd5,null);
            fodqf_SME.strReceivedExpData = "Tester sent FOD/qf data packet.";
            fodqf_SME.strNotreceivedExpData = "Tester yet to send FOD/qf data packet, please adjust the coil!";
            SMEs.Add(fodqf_SME);
            return new StatusMessage(SMEs, 2);
        }
    }
}
