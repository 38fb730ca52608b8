/*
 * Runs and judges the limited-power check for base power profile devices. ExecuteTestcase drives
 * the tester through power transfer, a limited-power step and perpetual transmit. It then waits
 * for messages and stores one captured message set in qIvalidationhelpers. ValidateTest reads only
 * the first entry of that list, so ExecuteTestcase must run first on the same instance.
 * ValidateSubtest1 turns the capture into up to six child results: power-transfer entry,
 * regulation at 4.2 V, three load steps with power thresholds, and a scan of control error packets
 * after the last load step. Every method here returns false, so outcomes travel only through the
 * result objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using System.Windows;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// /D.Limited Power 
    /// </summary>
    public class TD_5_3_7_Limited_Power : iTestCase
    {
        /// <summary>
        /// Shared tester communication object; the constructor fills it from
        /// GetTesterCommCfgObject, and every tester call below goes through it.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captured message sets, one per run of ExecuteTestcase; created empty so ValidateTest can
        /// test Count without a null check.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        
        /// <summary>
        /// Id of the test which you are using. 
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        public TD_5_3_7_Limited_Power()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
           
        }

        /// <summary>
        /// Does nothing unless the case is selected and the profile is base power; otherwise no
        /// capture is added and ValidateTest adds no child results. Start_Service and Stop_Service
        /// bracket the capture, and the snapshot from Getupdatedmsgs is taken before Stop_Service.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool index = false;
            if (testCase.TestResultObject.m_IsSelected)
            {
                if (QIHelper._dutProfile == DutProfile.Base_Power_Profile)
                {
                    ObjComm.Start_Service(testCase.TestId);
                    ObjComm.StartTestCase_V_1_3(7, CoilType.REF_COIL, SectionID.SectionIII);
                    ObjComm.Pol_UserInteractions(TestAction.Power_Transfer, CoilType.REF_COIL);
                    // The extra false argument applies to the limited-power step only; the two
                    // neighbouring interactions use the default.
                    ObjComm.Pol_UserInteractions(TestAction.Limited_Power, CoilType.REF_COIL, false); 
                    ObjComm.Pol_UserInteractions(TestAction.PTX_Perpetual_TX,CoilType.REF_COIL);
                    // The snapshot is taken only after this wait returns; the arguments 10 and 180
                    // are passed as they stand.
                    ObjComm.waitforvalidMsgs(10, 180);
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_31, CoilType.REF_COIL));
                    ObjComm.Stop_Service(testCase.TestId);
                }
            }
            return index;
           
        } 
        public bool ValidateTest()
        {
            // Always returned as false; the verdict is carried by the child results added to the
            // test result object.
            bool indexgvr = false;
            try
            {
                // An empty list means ExecuteTestcase captured nothing, so no child results are
                // added at all.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult testres = testCase.TestResultObject;
                    //ValidationSubtest1
                    ValidateSubtest1(testres);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from indexing the capture, is logged with the test
                // id and not rethrown.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId+ " ValidateTest()" + ex);
            }
            return indexgvr;
        }

        public bool ValidateSubtest1(QITestResult testobj)
        {
            bool indexgrfvgr = false; 
            try
            { 
                QITestResult testres = new QITestResult("TD_5_3_7 (1):Configure_BSUT_to_draw_2.5W_Power ",1);
                QITestResult TPRs = new QITestResult("TD_5_3_7 (2): Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V)", 2);
                QITestResult TPR16 = new QITestResult("TD_5_3_7 (3): Set_TPR_to_16ohms_Load", 3);
                QITestResult TPR8 = new QITestResult("TD_5_3_7 (4): Set_TPR_to 8ohms_Load", 4);
                QITestResult TPR3_5 = new QITestResult("TD_5_3_7 (4): Set_TPR_to_3.5ohms_Load", 5);
                QITestResult LimitedPower5v = new QITestResult("TD_5_3_7 (5): Limited power indication for atleast 3 minutes", 6);
                // Looks for a power transfer phase in the first capture; only if one is found do
                // the later subtests run, otherwise only the first child is added, marked
                // NOT_TESTED.
                QIPhaseControl ptcd = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl,Phase_Type.PTC,0,10, MsgType.RecTransInfo);
                if (ptcd != null)
                {
                    // The first child passes when the capture holds a firmware assertion message
                    // for the limited-power action.
                    if(m_ObjComm.objhelper.GetFWAssertionMsg(qIvalidationhelpers[0].FWassersionMsgs, TestAction.Limited_Power)!=null)
                    {
                        testres.UpdateTestResult(TestResult.PASS);
                        testres.UpdateTestDesc("BSUT set to draw power from 2.5W USB power Supply.");
                    }
                    else
                    {
                        testres.UpdateTestResult(TestResult.FAIL);
                        testres.UpdateTestDesc("BSUT could not set to draw power from 2.5W USB power Supply.verify setup and re-run.");
                    }
                    testobj.AddTest(testres);
                    //subtest 2
                    if(m_ObjComm.objhelper.ValidateBSUT_PTC(TPRs, qIvalidationhelpers[0].QIPhaseControl, 4.2, 2))
                    {
                        // Reached only when ValidateBSUT_PTC reports regulation at 4.2 V; that
                        // helper fills TPRs itself, and the three load subtests and the control
                        // error scan run only on this path.
                        testobj.AddTest(TPRs);
                        //subtest3 16ohm
                        AssersionMsg loadmsg16ohm = ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 16, EloadMode.Application);
                        // When no 16 ohm application-load message is found, the child is
                        // NOT_TESTED rather than FAIL.
                        if (ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 16, EloadMode.Application) !=null)
                        {
                            // Both averages start 0.1 after the load message starts, with 0.05 as
                            // the last argument; only the first is compared with the threshold,
                            // while the description shows their product.
                            double dmeasuredPower = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, loadmsg16ohm.dStartTime + 0.1, 0.05);
                            double dmeasuredVolt = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, loadmsg16ohm.dStartTime + 0.1, 0.05);
                            // Thresholds rise as the load resistance falls: above 0.2 here, 0.4 at
                            // 8 ohms and 0.9 at 3.5 ohms, so a reading of 0.35 passes here but
                            // fails at 8 ohms. A FAIL sets no description.
                            if (dmeasuredPower > 0.2)
                            {
                                TPR16.UpdateTestResult(TestResult.PASS);
                                TPR16.UpdateTestDesc("TPR_1A Switched its load to 16ohms. Measured power is :" + ModuleHelper.FormatPower(dmeasuredPower*dmeasuredVolt) + "Measured time:"+ ModuleHelper.FormatTime(loadmsg16ohm.dStartTime + 0.1));
                            }
                            else
                            {
                                TPR16.UpdateTestResult(TestResult.FAIL);
                            }

                        }
                        else
                        {
                            TPR16.UpdateTestResult(TestResult.NOT_TESTED);
                            TPR16.UpdateTestDesc("TPR_1A could not switched its load to 16ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(TPR16);
                        //subtest 4 8ohm
                        AssersionMsg loadmsg8ohm = ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 8, EloadMode.Application);
                        if (loadmsg8ohm != null)
                        {
                            double dmeasuredPower = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, loadmsg8ohm.dStartTime + 0.1, 0.05);
                            double dmeasuredVolt = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, loadmsg8ohm.dStartTime + 0.1, 0.05);
                            if (dmeasuredPower > 0.4)
                            {
                                TPR8.UpdateTestResult(TestResult.PASS);
                                TPR8.UpdateTestDesc("TPR_1A Switched its load to 8ohms. Measured power is :" + ModuleHelper.FormatPower(dmeasuredPower * dmeasuredVolt) + "Measured time:" + ModuleHelper.FormatTime(loadmsg8ohm.dStartTime + 0.1));

                            }
                            else
                            {
                                TPR8.UpdateTestResult(TestResult.FAIL);
                            }

                        }
                        else
                        {
                            TPR8.UpdateTestResult(TestResult.NOT_TESTED);
                            TPR8.UpdateTestDesc("TPR_1A could not switched its load to 8ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(TPR8);
                        //subtest 5 3.5ohm
                        AssersionMsg loadmsg3_5ohm = ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 3.5, EloadMode.Application);
                        // The control error scan runs only when the 3.5 ohm load message exists;
                        // otherwise LimitedPower5v is added in its initial state.
                        if (loadmsg3_5ohm != null)
                        {
                            double dmeasuredPower = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, loadmsg3_5ohm.dStartTime + 0.1, 0.05);
                            double dmeasuredVolt = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, loadmsg3_5ohm.dStartTime + 0.1, 0.05);
                            if (dmeasuredPower > 0.9)
                            {
                                TPR3_5.UpdateTestResult(TestResult.PASS);
                                TPR3_5.UpdateTestDesc("TPR_1A Switched its load to 3.5ohms. Measured power is :" + ModuleHelper.FormatPower(dmeasuredPower * dmeasuredVolt) + "Measured time:" + ModuleHelper.FormatTime(loadmsg3_5ohm.dStartTime + 0.1));

                            }
                            else
                            {
                                TPR3_5.UpdateTestResult(TestResult.FAIL);
                            }

                            //subtest 6. check control error fields
                            bool ifoundCtrlerri = false;
                            // Scans from the 3.5 ohm load message's index to the end of the
                            // capture, so control errors before that load step are not considered.
                            for(int i = loadmsg3_5ohm.iMsgInd;i< qIvalidationhelpers[0].allmgs.Count;i++)
                            {
                                if (qIvalidationhelpers[0].allmgs[i].msgCategory== MsgCategory.QiRecPkt)
                                {
                                    // The cast is made only after the category check has matched a
                                    // received Qi packet.
                                    QIMsg msg= (QIMsg)qIvalidationhelpers[0].allmgs[i];
                                    if(msg.msgType== MsgType.ControlError)
                                    {
                                        QIMsgElement msgele = m_ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.ControlErrValue);
                                        if (msgele != null)
                                        {
                                            // The parameter is narrowed to a byte and read as
                                            // two's complement, so negative control errors such as
                                            // -1 can be matched.
                                            int value = (int)QIHelper.ConvertTwosComplementByteToInteger((byte)msgele.ParamValue);
                                            // The first control error of 0, 1 or -1 stops the scan
                                            // and fails the limited-power child; values such as 5
                                            // or -3 let the search continue.
                                            if (value == 0 || value == 1 || value == -1)
                                            {
                                                ifoundCtrlerri = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            // PASS requires the scan to end with no match, and sets no
                            // description.
                            if (ifoundCtrlerri)
                            {
                                LimitedPower5v.UpdateTestResult(TestResult.FAIL);
                                LimitedPower5v.UpdateTestDesc("BSUT could not enabled limited Power, received Control Error value : 0,1,-1");
                            }
                            else
                                LimitedPower5v.UpdateTestResult(TestResult.PASS);
                        }
                        else
                        {
                            TPR3_5.UpdateTestResult(TestResult.NOT_TESTED);
                            TPR3_5.UpdateTestDesc("TPR_1A could not switched its load to 3.5ohms.verify setup and re-run.");
                        }
                        // TPR3_5 and then LimitedPower5v are added after the first four children,
                        // so the children are added in subtest order, 1 to 6.
                        testobj.AddTest(TPR3_5);

                        testobj.AddTest(LimitedPower5v);
                    }
                    else
                    {
                        testres.UpdateTestResult(TestResult.FAIL);
                        testres.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 4.2V ");
                       
                    }
                    
                }
                else
                {
                    testres.UpdateTestResult(TestResult.NOT_TESTED);
                    testres.UpdateTestDesc("Tester could not enter into power transfer phase.");
                    testobj.AddTest(testres);
                }
                
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " ValidateTest()" + ex);
            }
            // Always false; callers must read the child results.
            return indexgrfvgr;
        }
        
    }
}
