/*
 * Runs test TD_8_2_4 and checks the time from the end of the tester's identification packet to the
 * start of the BSUT's ACK against a 53 ms limit. ExecuteTestcase starts the service, starts the
 * test on the tester, prompts the user, waits for the identification and configuration packets,
 * stores one validation helper from the captured messages, and stops the service. ValidateTest
 * reads the first helper, finds the ping phase (through a calibration phase when a calibration
 * message was captured), takes the identification packet from it, then looks for an ACK in a phase
 * found from that ping phase's index. Each step that finds nothing adds a Fail or Incomplete
 * sub-result and stops there.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// TD_8_2_4_TEST_PTX_CPX_CFG_S02_TIM_002 :  Verify positive ACK response to Identification packet ( Section ID = 8)
	/// 
	/// Comments:  TD_8_2_4 PASS if Tester sent Identification packet and T_next + T_terminate is within 53 mS.
    /// </summary>
    internal class TD_8_2_4_TEST_PTX_CPX_CFG_S02_TIM_002 : iTestCase
    {
        /// <summary>
        /// Set in the constructor from GetTesterCommCfgObject and used for every tester call and
        /// packet lookup here.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        private TestCaseDetails testObj = null;

        /// <summary>
        /// Filled by ExecuteTestcase with one helper per selected run; ValidateTest reads only
        /// index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #region Interface Implementation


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

        public TD_8_2_4_TEST_PTX_CPX_CFG_S02_TIM_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();

        }

        public bool ExecuteTestcase()
        {
            bool bretval = false;

            // Started whether or not the case is selected; Stop_Service below runs on both paths.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Unlike TD_8_2_5, no packet bytes are passed, so the tester sends its default
                // sequence.
                ObjComm.StartTestCase_V_1_3((int)LPP_QI_Tester.TesterTestCasesV_1_3.TD_8_2_4, CoilType.WPC_Type_A, SectionID.QECH, false, true);

                ObjComm.Pol_UserInteractions(TestAction._CheckAndProceed, CoilType.WPC_Type_A, true, true);

                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction._validation, CoilType.WPC_Type_A, true, true);

                // Waits on the prompt from AddStatusMsgs, which expects identification then
                // configuration, before the captured messages are read.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Wraps the messages captured so far; this is the helper that ValidateTest passes
                // to the inner overload.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.WPC_Type_A));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);

            return bretval;
        }

        public bool ValidateTest()
        {
            bool bretval = false;

            #region TEST_VALIDATION

            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The inner overload always returns false, so bretval stays false and the
                    // verdict lives on TestResultObject.
                    bretval = ValidateTest(this.testCase.TestResultObject, qIvalidationhelpers[0]);

                    // Re-applies whatever result the added sub-results left on the result object.
                    this.testCase.TestResultObject.UpdateTestResult(this.testCase.TestResultObject.TestResult);
                }
                else
                {
                    this.testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    this.testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            #endregion

            return bretval;
        }


        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            try
            {
                QITestResult objPktCheck = new QITestResult("TD_8_2_4 : Verify Identification packet", 1);
                QITestResult objTenxT_next = new QITestResult("TD_8_2_4 : Measure T_next + T_terminate", 2);
                List<QIMsg> _listMsgs = new List<QIMsg>();

                // Stays 0 unless an ACK is found; every path that does not set it returns before
                // the 53 ms comparison.
                double Ttotal = 0;
                QIMsg CFGMsg = null;
                // Default search target when no calibration message exists in the capture.
                Phase_Type PhaseToLookfor = Phase_Type._QPing;

                // When a calibration message was captured, the search anchors on that phase and
                // then steps back to the preceding ping phase.
                QIMsg CALMsg = qIvalidationhelper.qIMsgs.Find(s => (s.msgType == MsgType._CAL));
                // Any calibration message anywhere in the capture switches the anchor phase, not
                // only one near the identification packet.
                if (CALMsg != null) PhaseToLookfor = Phase_Type._Cal;

                //Exected_QIphase
                QIPhaseControl ExpectedQIphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,  PhaseToLookfor, 0, 1, MsgType._MSPT);

                // A null phase gives an Incomplete packet sub-result and no timing sub-result.
                if (ExpectedQIphase != null)
                {
                    if (CALMsg != null)
                        ExpectedQIphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type._QPing, ExpectedQIphase.index);
                    // Despite its name, CFGMsg holds the identification packet.
                    CFGMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpectedQIphase, MsgType._IDT, 1);

                    if (CFGMsg != null)
                    {
                        
                        // Ties the packet sub-result to the identification packet's capture index
                        // and its start and stop times.
                        ModuleHelper.Map_TestResult_Index_Timing(objPktCheck, CFGMsg.GlobalPktIndex, CFGMsg.dStartTime, CFGMsg.dStopTime);
                        objPktCheck.UpdateTestResult(TestResult.PASS);
                        objPktCheck.UpdateTestDesc("Tester sent Identification packet at " + ModuleHelper.FormatTime(CFGMsg.dStartTime, Units.MS));
                        qITest.AddTest(objPktCheck);

                        //Expected Phase
                        QIPhaseControl ExpectedTERM = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type._None, ExpectedQIphase.index, 1,  MsgType._MSPT);

                        // A null phase is reported as a Fail on the timing sub-result, with the
                        // packet sub-result already passed.
                        if (ExpectedTERM != null)
                        {
                            QIMsg ACKTermperiod = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpectedTERM, MsgType.ACK, 1);

                            // A missing ACK is reported as a failed timing sub-result.
                            if (ACKTermperiod == null)
                            {
                                objTenxT_next.UpdateTestResult(TestResult.FAIL);
                                objTenxT_next.UpdateTestDesc("BSUT failed to send ACK, T_next + T_terminate could not be measured");
                                qITest.AddTest(objTenxT_next);
                                return bRetVal;
                            }
                            // Measured from the end of the identification packet to the start of
                            // the ACK: a stop at 2.5000 s and an ACK start at 2.5610 s give 0.0610
                            // s, which fails the limit below.
                            Ttotal = ACKTermperiod.dStartTime - CFGMsg.dStopTime;
                        }
                        else
                        {
                            objTenxT_next.UpdateTestResult(TestResult.FAIL);
                            objTenxT_next.UpdateTestDesc("BSUT failed to detach, T_next + T_terminate > 53ms");
                            qITest.AddTest(objTenxT_next);
                            // Returns early, so no timing is measured once the following phase is
                            // missing.
                            return bRetVal;
                        }

                        // Times are in seconds, so 0.053 is the 53 ms limit; e.g. a 0.0412 s gap
                        // passes.
                        if (Ttotal <= 0.053) objTenxT_next.UpdateTestResult(TestResult.PASS);
                        else

                            objTenxT_next.UpdateTestResult(TestResult.FAIL);
                        // The description is written for both outcomes, with the measured time
                        // formatted in milliseconds.
                        objTenxT_next.UpdateTestDesc("Measured T_total = " + ModuleHelper.FormatTime(Ttotal, Units.MS) + " Limits <=53 mS");
                        qITest.AddTest(objTenxT_next);
                    }
                    else
                    {
                        // A missing identification packet gives Incomplete rather than Fail, and
                        // no timing sub-result is added.
                        objPktCheck.UpdateTestResult(TestResult.INCOMPLETE);
                        objPktCheck.UpdateTestDesc("Tester failed to send Identification packet, Verify the setup and rerun");
                        qITest.AddTest(objPktCheck);
                    }
                }
                else
                {
                    // Same outcome as a missing identification packet, since without the phase no
                    // packet can be looked up.
                    objPktCheck.UpdateTestResult(TestResult.INCOMPLETE);
                    objPktCheck.UpdateTestDesc("Tester failed to send Identification packet,Verify the set and re run");
                    qITest.AddTest(objPktCheck);
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged; sub-results already added to qITest stay in place.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FW, testCase.TestId + "--> ValidateTest()" + ex);
            }

            // Always false, including on the early returns above.
            return bRetVal;
        }

        #region Status Message

        /// <summary>
        /// The prompt waits for two packets: identification first, then configuration.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> listMsgEle = new List<StatusMessageElement>();

            StatusMessageElement statMsgEle = new StatusMessageElement(MsgType._IDT, false, 1, MsgDecodedEnum._CPN);//IDT Identification
            statMsgEle.strReceivedExpData = "Tester sent Identification data packet.";
            statMsgEle.strNotreceivedExpData = "Tester yet to send Identification data packet, please adjust the coil!";
            listMsgEle.Add(statMsgEle);

            StatusMessageElement statMsgEle1 = new StatusMessageElement(MsgType.Configuration, false, 2, MsgDecodedEnum._CPN); //CFG Config
            statMsgEle1.strReceivedExpData = "Tester sent configuration data packet.";
            statMsgEle1.strNotreceivedExpData = "Tester yet to send configuration data packet, please adjust the coil!";
            listMsgEle.Add(statMsgEle1);

            // The count of 2 given to StatusMessage matches the two elements added.
            return new StatusMessage(listMsgEle, 2);
        }

        #endregion

    }
}
