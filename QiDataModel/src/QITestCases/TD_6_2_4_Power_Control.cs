/*
 * Runs and scores a power-control test. Once in power transfer, the tester sends a Control Error
 * of +60 between runs of zero Control Errors, and the code measures how long the rectified voltage
 * takes to reach 7.2 V. ExecuteTestcase starts the service, drives the coil through start, resume
 * and adjust steps, and waits for the messages described by AddStatusMsgs. It then stores the
 * captured messages as one QIvalidationhelper. ValidateTest later reads the first stored helper
 * and locates the power transfer phase and the setup and identification phases tied to it. It then
 * adds the hold-off, configuration, CE +60 and Tstabilize sub-results to the test result, so it
 * only has data to score after ExecuteTestcase has run with the test selected.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using static QiDataModel.ModuleHelper;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// The comm object and the helper list are the only state, and execution and validation share
    /// both of them.
    /// </summary>
    class TD_6_2_4_Power_Control : iTestCase
    {
        #region iTestCase Members

        #region PublicProperties
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion PublicProperties

        #region Members
        /// <summary>
        /// ObjComm exposes this same field; the constructor fills it, and it is used for service
        /// start and stop, coil actions and the message helper objhelper.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Each ExecuteTestcase run with the test selected appends one entry, and ValidateTest
        /// reads only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion Members

        #region PublicMembers
        public TD_6_2_4_Power_Control()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

        }

        public bool ExecuteTestcase()
        {
            //********************Normal Test Case Execution********************
            bool bRetStatus = false;
            // The service is started before the selection check and stopped at the end in every
            // case, so an unselected test still opens and closes the service with its id.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);

            if (testCase.TestResultObject.m_IsSelected == true)
            {
                // SPC03 is the coil the test starts with and is adjusted back to; SPC15 is used
                // only for the resume step.
                CoilType eCoilType = CoilType.SPC03;
                // manual tuning for tc test2
                ObjComm.StartTestCase_V_1_3(4, eCoilType, TeldeVio.SectionID.PowerControlHoldOff, false, true, null, false, -1, true, 0, false, false, -1);

                // Resumes with a different coil type, then waits 500 before the coil is adjusted
                // back to eCoilType.
                ObjComm.Pol_UserInteractions(TestAction.RESUME, CoilType.SPC15, true);
                ObjComm.WaitFor(500);

                //Adjust the coil back so that we can stop the test and check the Control error = 0
                ObjComm.Pol_UserInteractions(TestAction.ADJUST, eCoilType, true);
                
                // Waits on the messages described by AddStatusMsgs, using the 60 and 300 arguments
                // and the current update count. The capture on the next line is taken after this
                // call returns whatever it saw, so missing packets show up as FAULT sub-results
                // during validation.
                ObjComm.waitforvalidMsgs(60, 300, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Snapshot of the updated messages tagged with the coil; this is the data that the
                // two-argument ValidateTest walks.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, eCoilType));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return bRetStatus;
        }

        public bool ValidateTest()
        {
            bool IsTestStatus = false;
            // In manual mode nothing is scored here and the result object is left as it is.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result object's current overall result after the call above
                    // has added the sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means ExecuteTestcase captured nothing, for example because
                    // the test was not selected, so the whole test becomes FAULT.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAULT);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return IsTestStatus;
        }

        /// <summary>
        /// Scoring is a chain: find the power transfer phase with CE +60, check Vr, then look up
        /// the setup and identification phases from its index, then search for the CE +60 packet
        /// and time the voltage after it.
        /// </summary>
        public bool ValidateTest(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool IsTestStatus = false;


            #region TestcaseVariables
            QITestResult obj_1 = new QITestResult("TD 6_2_4 : Establish communication with BSUT to a rectified voltage Vr=7V.", 1);
            QITestResult obj_2 = new QITestResult("TD 6_2_4 : Verify Power control hold off Packet", 2);
            QITestResult obj_5 = new QITestResult("TD 6_2_4 : Verify Configuration Packet", 5);

            QITestResult obj_3 = new QITestResult("TD 6_2_4 : Measure Tstabilize just before rectified voltage crosses 7.2", 3);
            QITestResult obj_4 = new QITestResult("TD 6_2_4 : Verify CE +60 packet", 4);
            
            #endregion TestcaseVariables

            // Finds the power transfer phase that contains a Control Error decoded as +60; null
            // means none was captured, and then only a FAULT for obj_4 is reported.
            QIPhaseControl RPP = this.m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ControlError, 60, MsgDecodedEnum.CONTROLERROR, false);
            if (RPP != null)
            {
                this.m_ObjComm.objhelper.validateVR(obj_1, RPP.qIMsgs, 7, 2, false);
                // A failed Vr check stops every later check; obj_1 is then rewritten to FAULT and
                // added alone.
                if (obj_1.TestResult == TestResult.PASS)
                {
                    testobj.AddTest(obj_1);

                    // The setup phase is looked up from the power transfer phase index, and the
                    // identification and configuration phase from the setup index.
                    QIPhaseControl setup = this.m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.SetupPhase, RPP.index);
                    QIPhaseControl Tstart0 = this.m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.IdentificationAndConfiguration, setup.index, 0, MsgType.IdentityandConfiguration);

                    QIMsg expmsg = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(Tstart0, MsgType.PowerControlHoldOff, 1);
                    // The first hold-off packet of that phase is checked, with 100 as the
                    // expected-value argument.
                    this.m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(obj_2, expmsg, 100);
                    testobj.AddTest(obj_2);


                    // Find returns the first Configuration message or null, and either is handed
                    // straight to VerifyConfigurationPacket.
                    QIMsg ConfigurationPacket = Tstart0.qIMsgs.Find(qi => qi.msgType == MsgType.Configuration);
                    ObjComm.objhelper.VerifyConfigurationPacket(obj_5, ConfigurationPacket, 1);
                    testobj.AddTest(obj_5);

                    QIMsg CEMessagePlus60 = null;
                    QIMsg RPPAct = null;
                    // Looks for the first +60 CE that does not directly follow a SetupDone,
                    // CommandComplete or Userdefined21 message. It must also have a zero CE before
                    // it and a zero CE found from the message after it onward. The loop breaks on
                    // the first match, so later +60 packets are ignored.
                    for (int qiCnt = 0; qiCnt < RPP.qIMsgs.Count; qiCnt++)
                    {
                        if (RPP.qIMsgs[qiCnt].msgType == MsgType.ControlError)
                        {
                            QIMsgElement qIMsgElement = this.m_ObjComm.objhelper.GetQIdecodedElement(RPP.qIMsgs[qiCnt].iMsgElements, MsgDecodedEnum.CONTROLERROR);
                            if (qIMsgElement != null && qIMsgElement.ParamValue == 60)
                            {
                                QIMsg prevHQImessage = this.m_ObjComm.objhelper.GetPrevQImessage(RPP.qIMsgs, false, MsgType.ControlError, MsgCategory.eApp, 0, RPP.qIMsgs[qiCnt].iMsgInd);
                                QIMsg prevQImsg = this.m_ObjComm.objhelper.GetImmediateQImsg(RPP.qIMsgs, RPP.qIMsgs[qiCnt], false, MsgDecodedEnum.QISTATE);
                                if (prevQImsg != null && (prevQImsg.msgType == MsgType.SetupDone || prevQImsg.msgType == MsgType.CommandComplete || prevQImsg.msgType == MsgType.Userdefined21)) continue;

                                // The next-CE search starts from the following message's index, so
                                // a +60 that is the last message has nothing to compare with and
                                // is passed over.
                                if (qiCnt + 1 < RPP.qIMsgs.Count)
                                {
                                    QIMsg nextHQImessage = this.m_ObjComm.objhelper.GetNextQImessage(RPP.qIMsgs, false, MsgType.ControlError, MsgCategory.eApp, 0, RPP.qIMsgs[qiCnt + 1].iMsgInd);
                                    if (prevHQImessage != null && nextHQImessage != null)
                                    {
                                        if (this.m_ObjComm.objhelper.VerifyControlErrorExpectedValue(prevHQImessage, 0) && this.m_ObjComm.objhelper.VerifyControlErrorExpectedValue(nextHQImessage, 0))
                                        {
                                            CEMessagePlus60 = nextHQImessage;
                                            RPPAct = RPP.qIMsgs[qiCnt];
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (RPPAct != null)
                    {
                        obj_4.UpdateTestResult(TestResult.PASS);
                        // The reported time is the dStartTime of the chosen +60 packet.
                        obj_4.UpdateTestDesc("TPR send ten CE/0 data packets, one CE/+60 data packet, and ten CE/0 data packets at " + ModuleHelper.FormatTime(RPPAct.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(obj_4, RPPAct.GlobalPktIndex, RPPAct.dStartTime, RPPAct.dStopTime);
                        testobj.AddTest(obj_4);

                        // Asks for the time the voltage crosses 7.2, counted from the end of the
                        // +60 packet; a result of zero or below is treated as no crossing and
                        // forces tStabilize to 0.
                        double CossRossTime = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetCrossOverTime((int)CalcType.cVoltage, RPPAct.dStopTime, 7.2, 0, true);
                        // Abs makes the interval the same whichever side of dStopTime the crossing
                        // falls on; for example, dStopTime 5.30 and a crossing at 5.15 give 0.15.
                        double tStabilize = Math.Abs(RPPAct.dStopTime - CossRossTime);
                        if (CossRossTime <= 0)
                            tStabilize = 0;

                        // The pass window is 0.1 to 0.2 inclusive, which matches the 100 ms lower
                        // limit in the text. For example, 0.15 passes, 0.05 fails with the
                        // measured time, 0 fails as no crossing, and 0.25 fails through the branch
                        // below.
                        if (tStabilize < 0.1)
                        {
                            obj_3.UpdateTestResult(TestResult.FAIL);
                            if (tStabilize == 0)
                                obj_3.UpdateTestDesc("Voltage not regulated to 7.2V after sending CE with +60, Unable to measure Tstabilize time");
                            else
                                obj_3.UpdateTestDesc("Measured Tstabilize time is " + ModuleHelper.FormatTime(tStabilize) + " at : " + ModuleHelper.FormatTime(RPPAct.dStopTime) + " Expected is : >=100mS");
                        }
                        else
                        {
                            if (tStabilize > 0.2)
                            {
                                obj_3.UpdateTestResult(TestResult.FAIL);
                                obj_3.UpdateTestDesc("BSUT unable to regulate 7.2V, Measured Tstabilize time is 0ms, Limits : >=100mS");
                            }
                            else
                            {
                                obj_3.UpdateTestResult(TestResult.PASS);
                                obj_3.UpdateTestDesc("Measured BSUT time is " + ModuleHelper.FormatTime(tStabilize) + " Limits : >=100mS");
                            }
                        }

                        // Both the crossing time and the interval are logged, whether obj_3 passed
                        // or failed.
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Tstabilize", CossRossTime.ToString(), tStabilize.ToString(), Measurement_Unit.Time_ms, "m"));
                        testobj.AddTest(obj_3);
                    }
                    else
                    {
                        // No +60 packet with zero CEs on both sides was found, so the CE check is
                        // FAULT and Tstabilize is not measured.
                        obj_4.UpdateTestResult(TestResult.FAULT);
                        obj_4.UpdateTestDesc("Tester unable to send Control Error Message with Control Error value +60.");
                        testobj.AddTest(obj_4);
                    }
                }
                else
                {
                    obj_1.UpdateTestResult(TestResult.FAULT);
                    obj_1.TestDesc = "Since BSUT failed to regulate to 7.2Volts, Tester failed to measure Tstabilize";
                    testobj.AddTest(obj_1);
                }

            }
            else
            {
                obj_4.UpdateTestResult(TestResult.FAULT);
                obj_4.UpdateTestDesc("Tester could not sent CE +60 packet,Verify setup and re-run again.");
                testobj.AddTest(obj_4);
            }
            return IsTestStatus;
        }

        /// <summary>
        /// Builds the single status expectation passed to waitforvalidMsgs: a Control Error keyed
        /// on the decoded state, with one text for when it is received and one for when it is not.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusmessagelist = new List<StatusMessageElement>();

            StatusMessageElement el1 = new StatusMessageElement(MsgType.ControlError, false, 3, MsgDecodedEnum.QISTATE);
            el1.strReceivedExpData = "Tester entered Power Transfer Phase";
            el1.strNotreceivedExpData = "Tester yet to enter Power Transfer Phase, please adjust the coil !";
            statusmessagelist.Add(el1);

            return new StatusMessage(statusmessagelist, 4);
        }


        #endregion PublicMembers
        #endregion iTestCase Members
    }

}// end namespace
