/*
 * Runs and scores an overvoltage check under an 820-ohm load for MP-profile units. RUN_5_4_10
 * starts a numbered service capture, prompts the coil setup and waits for the conditions from
 * AddStatusMsgs, restarting itself while the wait returns true, and stores one QIvalidationhelper
 * per attempt. ValidateTest renames the latest capture, then ValidateSubtestEPP1 scores the first
 * stored helper. It checks entry into power transfer, the 820-ohm load switch, and voltage on
 * control error packets before the load. It then counts positive control errors after the load and
 * checks voltage on every later message. The icount field ties each capture name to its attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_10_Test_PTX_POW_OVP_EPP : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        /// <summary>
        /// Attempt counter appended to TestId to name each service capture. RUN_5_4_10 increments
        /// it before starting, and Stop_Service and ChangeLastSignalCapturename use its current
        /// value.
        /// </summary>
        private int icount = 0;

        public TD_5_4_10_Test_PTX_POW_OVP_EPP()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Selection is checked first, so an unselected case is left untouched whatever the
        /// profile.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret = false;
            if (testCase.TestResultObject.m_IsSelected)
            {
                if (QIHelper._dutProfile == AppFrameWork.DutProfile.MP)
                {
                    RUN_5_4_10();
                    if (ModuleHelper.IsSkip_testCase == true)
                    {

                        // Only on a skip is the current attempt's service stopped here; the normal
                        // path does not stop it in this method.
                        ModuleHelper.IsTestcasesavin = false;
                        m_ObjComm.Stop_Service(testCase.TestId+icount.ToString(), null, false);
                    }
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
                    testCase.TestResultObject.UpdateTestDesc("Test Case is not applicable to Base Power Profile BSUT.", -1);

                }
            }



            return ret;
        }

        public bool ValidateTest()
        {
            bool ret = false;
            try
            {                
                // Renames the latest attempt's capture, for example TestId plus "2" after one
                // restart, back to the plain TestId before scoring.
                m_ObjComm.ChangeLastSignalCapturename(testObj.TestId +icount.ToString(), testObj.TestId);

                // An empty list means RUN_5_4_10 never ran. A case already marked PASS, as on the
                // not-applicable path, keeps its result; any other result becomes INCOMPLETE.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qiResult = testCase.TestResultObject;
                    if (qiResult.TestResult == TestResult.NOT_RUN)
                        qiResult.TestResult = TestResult.SKIPPED;
                    else
                        ValidateSubtestEPP1(qiResult, qIvalidationhelpers[0]);
                }
                else
                {
                    if (!(testCase.TestResultObject.TestResult == TestResult.PASS))
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run",-1);
                    }
                  
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return ret;
        }

        /// <summary>
        /// Each check is added to testobj once its outcome is set. A missing phase stops after
        /// check 1 and a missing load message after check 2, so checks 3 to 5 are added only when
        /// both are found.
        /// </summary>
        public bool ValidateSubtestEPP1(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            // TD_5_4_10 
            bool ret = false;

            QITestResult icheck1 = new QITestResult("TD_5_4_10 : Verify Power Transfer Phase", 1);
            QITestResult icheck2 = new QITestResult("TD_5_4_10 : Set TPR to 820_Ohms Load", 2);
            QITestResult icheck3 = new QITestResult("TD_5_4_10 : Verify Vr while applying 820Ohm load", 3);
            QITestResult icheck4 = new QITestResult("TD_5_4_10 : Verify Control Error Packets", 4);
            QITestResult icheck5 = new QITestResult("TD_5_4_10 : Monitor Vr while adjusting coil", 5);


            QIPhaseControl qiPhasectrl = null;
            // Looks for a Power_Transfer_Phase using ReceivedPower with the arguments 0 and 10;
            // null means that phase was not captured.
            qiPhasectrl = m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 10, MsgType.ReceivedPower);

            if (qiPhasectrl != null)
            {
                icheck1.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(icheck1);
                #region  1. Set TPR to 820_Ohms Load
                // Finds the 820-ohm resistance load assertion among the stored assertion messages.
                // Its start time and message index anchor every later window.
                var loadMsg= m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 820, EloadMode.RESISTANCE, -1);
                if (loadMsg!=null)
                {
                    var rectvol1 = FWAppObj.FWHost.RTDataManager.GetAverageValue(3,(loadMsg.dStartTime)+1,.5);
                    var ReportedVrect1= FWAppObj.FWHost.RTDataManager.GetAverageValue(2, (loadMsg.dStartTime) + 1, .5);


                    icheck2.UpdateTestResult(TestResult.PASS);
                    testobj.AddTest(icheck2);
                    
                    #endregion

                    #region  Verify Vr while applying 820Ohm load
                    
                    double tempdt = 0.00;
                    double vRectLoad = 0.00;

                    // dummy only receives GetNextMsg's own result and is never added to testobj.
                    QITestResult dummy = new QITestResult("TD_5_4_10 : dummy", 6);
                    // msgNext marks where the window starts. If it is null, the window starts at
                    // the beginning of the phase.
                    var msgNext = m_ObjComm.objhelper.GetNextMsg(dummy, qiPhasectrl.qIMsgs, qiPhasectrl.qIMsgs.First(), MsgType.SignalStrength, MsgDecodedEnum.MsgDecoded_Signalstrength, 2, new List<MsgType>() { MsgType.SPP }, false);
                    var Previousmsg = m_ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qiPhasectrl.qIMsgs, MsgType.ControlError);


                    foreach (var item in Previousmsg)
                    {
                        // A control error packet counts only if it starts before the load message
                        // and, when a signal strength marker was found, after that marker. Channel
                        // 2, which the descriptions report as Vr, is averaged over 0.1 s starting
                        // 0.01 s after the packet. The first sample above 15 V marks the check
                        // INCOMPLETE and ends the loop.
                        if ((item.dStartTime < loadMsg.dStartTime) && (msgNext == null || item.dStartTime > msgNext.dStartTime))
                        {
                            vRectLoad = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, (item.dStartTime+.01), .1);
                            if (vRectLoad>15)
                            {
                                tempdt = item.dStartTime + .01;
                                icheck3.UpdateTestDesc("Load voltage exceeded 15V measured Vr is "+ModuleHelper.FormatVolt( vRectLoad,Units.VOLT)+ " at "+ModuleHelper.FormatTime(item.dStartTime+.01), -1);
                                ModuleHelper.Map_TestResult_Timing(icheck3, tempdt, tempdt);
                                icheck3.UpdateTestResult(TestResult.INCOMPLETE);
                                testobj.AddTest(icheck3);
                                break;

                            }
                        }
                    }
                    // When no sample exceeded 15 V, tempdt stays 0 and vRectLoad holds the last
                    // sampled value, or 0 if no packet fell in the window; these are the values
                    // the measurement records.
                    if (icheck3.TestResult != TestResult.INCOMPLETE)
                    {
                        icheck3.UpdateTestResult(TestResult.PASS);
                        icheck3.UpdateTestDesc("Load voltage does not exceed 15V while switching to 820Ohm.", -1);
                        ModuleHelper.Map_TestResult_Timing(icheck3, tempdt, tempdt);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", tempdt.ToString(), vRectLoad.ToString(), Measurement_Unit.Voltage, "None"));

                        testobj.AddTest(icheck3);
                    }

                    #endregion

                    #region Verify Control Error Packets
                   var  ceMsgs = qiPhasectrl.qIMsgs.FindAll(x => x.msgType == MsgType.ControlError);

                    List<QIMsg> positiveList = new List<QIMsg>();
                   var rectvolitems = qiPhasectrl.qIMsgs;
                    foreach (var item in ceMsgs)
                    {
                        // Keeps only packets after the load by message index, not time. When the
                        // decoded control error is missing, error?.DecodedVal is null and the
                        // comparison is false, so the packet is not counted; zero and negative
                        // values are not counted either.
                        if (item.iMsgInd> loadMsg.iMsgInd)
                        {
                            var error = m_ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.MsgDecoded_ControlError);

                            if (error?.DecodedVal > 0)
                                positiveList.Add(item);
                        }

                    }

                    // 240 is the same count passed to waitforvalidMsgs_5_4_10 in RUN_5_4_10; 239
                    // positive packets gives FAIL.
                    if (positiveList.Count >= 240)
                        icheck4.UpdateTestResult(TestResult.PASS);
                    else
                        icheck4.UpdateTestResult(TestResult.FAIL);

                    icheck4.UpdateTestDesc("Tester sent "+ positiveList.Count + " Positive valued Control error packets", -1);
                    testobj.AddTest(icheck4);
                    #endregion

                    #region Monitor Vr while adjusting coil

                    // Unlike check 4, this walks every message in the phase, not only control
                    // errors, and selects by start time after the load message.
                    foreach (var item in rectvolitems)
                    {
                        if (item.dStartTime > loadMsg.dStartTime)
                        {
                            vRectLoad = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, (item.dStartTime + .01), .1);
                            // Rounding happens before the 20 V comparison: 20.004 becomes 20.0 and
                            // passes, while 20.006 becomes 20.01 and fails.
                            vRectLoad = Math.Round(vRectLoad, 2);

                            if (vRectLoad > 20)
                            {

                                icheck5.UpdateTestDesc("Load voltage exceeded 20V measured Vr is " + ModuleHelper.FormatVolt(vRectLoad, Units.VOLT) + " at " + ModuleHelper.FormatTime(item.dStartTime + .01), -1);
                                icheck5.UpdateTestResult(TestResult.FAIL);
                                ModuleHelper.Map_TestResult_Index_Timing(icheck5, item.GlobalPktIndex, item.dStartTime,item.dStopTime);
                                testobj.AddTest(icheck5);
                                break;

                            }

                        }

                    }

                    // Also reached when no message starts after the load, in which case the check
                    // passes.
                    if (icheck5.TestResult != TestResult.FAIL)
                    {
                        icheck5.UpdateTestResult(TestResult.PASS);
                        icheck5.UpdateTestDesc("Load voltage does not exceed 20V through out the test.",-1);
                        testobj.AddTest(icheck5);
                    }


                    #endregion
                }
                else
                {
                    // Without the load message, checks 3 to 5 are neither run nor added.
                    icheck2.UpdateTestResult(TestResult.INCOMPLETE);
                    icheck2.UpdateTestDesc("TPR_MP1B could not switched its load to 820 ohms.verify setup and re-run.",-1);

                    testobj.AddTest(icheck2);

                    
                }
            }
            else
            {
                icheck1.UpdateTestDesc("BSUT couldnot enter into Power Transfer Phase", -1);
                icheck1.UpdateTestResult(TestResult.INCOMPLETE);
                testobj.AddTest(icheck1);
            }


            return ret;
        }


        /// <summary>
        /// Each call increments icount and starts a new capture named TestId plus icount. While the
        /// wait returns true the method calls itself, and each call adds its helper only after the
        /// inner call returns. Example: start 1, wait true, start 2, wait false, add from 2, then
        /// add from 1, so index 0 holds the last attempt's messages.
        /// </summary>
        public bool RUN_5_4_10()
        {

            bool ret = false;
           icount++;
     
            //start the service 
            m_ObjComm.Start_Service(testCase.TestId + icount.ToString(), null, false, 95);
            // Start and evaluation always use coil ValA9, and the added coil is Val5V.
            m_ObjComm.StartTestCase(40, 1, CoilType.ValA9, true, true, true);
            //user needed events
            m_ObjComm.Pol_UserInteractions(TestAction.ClickButton_AddCoil, CoilType.Val5V, true, true);
            m_ObjComm.Pol_UserInteractions(TestAction.ClickButton_StartEval, CoilType.ValA9, true, true);

            // wait for valid messages according to test case
            if (m_ObjComm.waitforvalidMsgs_5_4_10(10, m_ObjComm.QITimingParameters._5_MinutesDelay, m_ObjComm.iFWmsupdateCount, 240, AddStatusMsgs(), testCase.TestId, icount))
            {

                RUN_5_4_10();
            }
            qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.ValA9));

            return ret;
        }

        /// <summary>
        /// Three conditions in order: a control error packet showing communication, an
        /// ELOAD_ASSERTION element flagged true with EloadinOhms 820, then another control error
        /// packet after the load. Only the load element has no not-received text.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> statusmsgs = new List<StatusMessageElement>();
            StatusMessageElement stsmsObj1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.MsgDecoded_QIVersion);
            stsmsObj1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            stsmsObj1.strReceivedExpData = "Tester established Communication with BSUT.";

            statusmsgs.Add(stsmsObj1);

            StatusMessageElement stsmsObj2 = new StatusMessageElement(MsgType.ELOAD_ASSERTION, true, 2, MsgDecodedEnum.MsgDecoded_QIVersion);
            stsmsObj2.EloadinOhms = 820;
            stsmsObj2.strReceivedExpData = "Tester draws Load of 820 ohms.";
            statusmsgs.Add(stsmsObj2);


            StatusMessageElement stsmsObj4 = new StatusMessageElement(MsgType.ControlError, false, 3, MsgDecodedEnum.MsgDecoded_QIVersion);
            stsmsObj4.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            stsmsObj4.strReceivedExpData = "Tester established Communication with BSUT after Load.";
            statusmsgs.Add(stsmsObj4);
            return new StatusMessage(statusmsgs, 3);
        }

    }
}
