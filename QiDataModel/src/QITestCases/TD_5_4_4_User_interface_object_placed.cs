/*
 * Checks the user-interface indication time when an object is placed. ExecuteTestcase drives the
 * tester through a user-interaction run and stores the captured messages in a validation helper
 * tagged Test_26. ValidateTest reads that helper, so it must run afterwards. ValidateSubtest1
 * locates the ping, selection and identification phases in those messages and times the gap
 * between the ADT and DTM packets.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using TelroTra;
using AppFrameWork;


namespace QiDataModel.QITestCases
{
    public class TD_5_4_4_User_interface_object_placed : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase
        {
            set
            {
                testObj = value;
            }
            get
            {
                return testObj;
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

        public TD_5_4_4_User_interface_object_placed()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Only the first sub-step is considered; with an empty list nothing runs. Unlike the FOD
        /// test, the service is started and stopped only inside the selected branch.
        /// </summary>
        public Boolean ExecuteTestcase()
        {
            Boolean BResult = false;
            if (testCase.TestResultObject.TestList.Count > 0)
            {
                if (testCase.TestResultObject.TestList[0].m_IsSelected)
                {
                    ObjComm.Start_Service(testCase.TestId,null, false, 95);
                    // The tester starts the user-interaction mode, then the PTC and the controller
                    // on ExtA11. It then waits up to three minutes for the I_DTM_1 status
                    // described by AddStatusMsgs.
                    ObjComm.StartTestCase((int)TeldeVio.TestMode.USER_INTERACTION_TEST, 1, CoilType.ExtA11,false,true);
                    ObjComm.Pol_UserInteractions(TestAction.STARTPTC, CoilType.ExtA11,true); 
                    ObjComm.Pol_UserInteractions(TestAction.STARTCONTROLLER, CoilType.ExtA11, true);
                    ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._3_MinutesDelay, 0,AddStatusMsgs());
                    // A skipped run marks the first sub-step INCOMPLETE, and ValidateTest later
                    // turns that into INCONCLUSIVE.
                    if(ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.INCOMPLETE);
                        testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", (int)MessageDisplayOrder.MESSAGE_AFTER_DESCRIPTION);
                    }
                    // The helper is added even after a skip, so ValidateTest depends on the
                    // INCOMPLETE check rather than an empty list to catch that case.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_26,  CoilType.ExtA11));
                    ObjComm.Stop_Service(testCase.TestId);
                }
            }
            return BResult;
        }
        /// <summary>
        /// With no helpers it reports INCONCLUSIVE and a setup message. If no sub-result carries
        /// Test_26, Find returns null and the resulting exception is only logged.
        /// </summary>
        public Boolean ValidateTest()
        {
            Boolean BResult = false;
            QITestResult qITestResult;
            try
            {
                qITestResult = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_26);
                if(qIvalidationhelpers.Count>0)
                {
                    // The result property is set directly here, so no description is added for a
                    // skipped run.
                    if (qITestResult.TestResult == TestResult.INCOMPLETE)
                        qITestResult.TestResult = TestResult.INCONCLUSIVE;
                    else
                        ValidateSubtest1(qITestResult);
                }
                   
                else
                {
                    qITestResult.UpdateTestResult(TestResult.INCONCLUSIVE);
                    qITestResult.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            catch (Exception Ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "5.4.4: ValidateTest()" + Ex);
            }

            return BResult;
        }
        /// <summary>
        /// Always returns false and records its outcome as a child result of testobj. If either
        /// packet is not found, the timing step throws, and the catch logs the error without adding
        /// a result.
        /// </summary>
        public Boolean ValidateSubtest1(QITestResult testobj)
        {
            Boolean BResult = false;
            try
            {
                QITestResult qITestResult = new QITestResult("5.4.4.4 : Verify BSUT indication Timing");
                QIMsg Dtmspkts = null, Datpkts = null;
                // The search starts at the identification phase, then moves back to the selection
                // phase before it, and then to the ping phase before that. I_DTM_1 is taken from
                // the selection phase and I_ADT from the ping phase.
                QIPhaseControl qiPhaseControl = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Phase_ID);
                if (qiPhaseControl != null)
                {
                    qiPhaseControl = m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Selection, qiPhaseControl.index);
                    Dtmspkts = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhaseControl, MsgType.I_DTM_1);
                    qiPhaseControl = m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Ping_Phase, qiPhaseControl.index);
                    Datpkts = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhaseControl, MsgType.I_ADT);
                    // Indication time is the DTM start minus the ADT start. For example, 1.55
                    // minus 1.20 gives 0.35, which passes.
                    double tindicaedtime=Dtmspkts.dStartTime-Datpkts.dStartTime;
                    #region 5.4.4.4 : Verify BSUT indication Timing
                   
                    // The limit is inclusive, so exactly 0.5 passes.
                    if (tindicaedtime <= 0.5)
                        qITestResult.UpdateTestResult(TestResult.PASS);
                    else qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc("BSUT measured Tindication : "+ModuleHelper.FormatTime(tindicaedtime,Units.MILLISECOND)+" Tobjectdetected :  "+ModuleHelper.FormatTime(Datpkts.dStartTime,Units.MILLISECOND)
                        +" Tidentified : "+ModuleHelper.FormatTime(Dtmspkts.dStartTime,Units.MILLISECOND),-1);

                    testobj.AddTest(qITestResult);
                    #endregion
                }
                else
                {
                    // With no identification phase in the capture, the sub-result is INCONCLUSIVE.
                    qITestResult.UpdateTestResult(TestResult.INCONCLUSIVE);
                    qITestResult.UpdateTestDesc("Tester could not enter into power transfer phase , verify the setup and re-run.",-1);
                    testobj.AddTest(qITestResult);
                }
            }
            catch (Exception Ex)
            {

                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TD_5_4_4_User_interface_object_placed" + "-> ValidateTest()" + Ex);
            }
            return BResult;
        }

        #region AddstatusMSgs for each testcase
        /// <summary>
        /// Builds the status message for the wait. Its single element tracks I_DTM_1 and holds the
        /// texts shown when the packet has and has not been received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lststatusMessage = new List<StatusMessageElement>();
            StatusMessageElement dtmvalid = new StatusMessageElement(MsgType.I_DTM_1, false,(int)MessageType.SUCCESS);
            dtmvalid.strReceivedExpData = "Tester Identified the device wich is on BSUT.";
            dtmvalid.strNotreceivedExpData = "Tester not yet identified any device on BSUT.";
            lststatusMessage.Add(dtmvalid);
            return new StatusMessage(lststatusMessage,(int)MessageDisplayOrder.MESSAGE_AFTER_DESCRIPTION);

        }
        #endregion

    }
}
