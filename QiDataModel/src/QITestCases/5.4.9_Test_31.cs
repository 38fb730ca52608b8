/*
 * Runs and checks a compliance case in which a base-profile BSUT draws 2.5 W from a USB supply
 * while the tester steps its load through 16, 8 and 3.5 ohms. ExecuteTestcase drives the tester
 * through ObjComm, waits for the status messages built by AddStatusMsgs, and stores the captured
 * messages as one QIvalidationhelper. ValidateTest reads only that first helper, so it must run
 * after ExecuteTestcase. ValidateSubtest1 turns the renegotiation phase, the tester assertion
 * messages, the averaged measurements and the later Control Error packets into six numbered
 * sub-results on the case result. Devices that are not on the base profile are marked passed as
 * not applicable, and nothing is captured for them.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCases
{
    #region TestCases
    /// <summary>
    /// Implements iTestCase. It holds the tester link, the case details assigned from outside, and
    /// the list of captured message sets that execution fills and validation reads.
    /// </summary>
    public class TD_5_4_9_Test_31 : iTestCase
    {

        #region Local variables
        private QI_TesterCommCfg m_ObjComm = null; // This object gives methods to communicate with BSUT  
        private TestCaseDetails testObj = null; // This is to get corresponding test case details
        /// <summary>
        /// Only index 0 of this list is ever read. ExecuteTestcase appends one entry for each
        /// selected base-profile run.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null; // validation helper
        #endregion

        #region Properties
        /// <summary>
        /// This getting or setting test case details
        /// </summary>
        public TestCaseDetails testCase
        {
            // Must be assigned before ExecuteTestcase or ValidateTest runs, because both
            // dereference it without a null check.
            get { return this.testObj; }
            set { this.testObj = value; }
        }
        /// <summary>
        /// Getting or setting TesterCommcfg object
        /// </summary>
        public QI_TesterCommCfg ObjComm 
        {
            get { return this.m_ObjComm; }
            set { this.m_ObjComm = value; }
        }
        /// <summary>
        /// QI validation help object to perform validations depends on the subtest
        /// </summary>
        public List<QIvalidationhelper>qIvalidationhelpers
        {
            set { this._qivalidation = value; }
            get { return this._qivalidation; }
        }
     
      
        #endregion
        #region Constructor
        /// <summary>
        /// Creating the list here means the Count check in ValidateTest works even when execution
        /// captured nothing.
        /// </summary>
        public TD_5_4_9_Test_31()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();//Mandatory
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Always returns false. The outcome is carried by testCase.TestResultObject and by the
        /// helper appended to qIvalidationhelpers.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool breturn = false;
            // An unselected case does nothing and leaves the list empty, so ValidateTest later
            // leaves its result alone.
            if (testCase.TestResultObject.m_IsSelected)
            {
                if (QIHelper._dutProfile == DutProfile.BaseProfile)
                {
                    // Paired with Stop_Service at the end of this branch for the same TestId. Both
                    // run only for the base profile.
                    ObjComm.Start_Service(testCase.TestId);  //Start the Match QI coil =>  QI EPP Coils
                    ObjComm.StartTestCase(39, 1, CoilType.WPC_Coil_3, false, true, true); //Mandatory
                    ObjComm.Pol_UserInteractions(TestAction.Measure_at__Reverseactivepoint, CoilType.WPC_Coil_3);//wait for Reverse active power measurement message
                    ObjComm.Pol_UserInteractions(TestAction._2_5_W_USB_Power_Supply);//set BSUT to draw 2.5 W from USB power supply.
                    // The three user interactions are issued in this order and all finish before
                    // the wait for status messages begins.
                    ObjComm.Pol_UserInteractions(TestAction.Services_Verified);
                    
                    // Blocks until the four expected status steps from AddStatusMsgs arrive or the
                    // five-minute timing parameter runs out.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, 0, AddStatusMsgs());
                    // A skipped case is marked eUntested here, and ValidateTest turns that into
                    // SKIPPED. The capture below is still stored so that ValidateTest reaches that
                    // conversion.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.eUntested);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                    }
                    // This becomes the index-0 entry that every validation step reads, tagged with
                    // no compliance subtest and coil 3.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),ComplianceSubtestEnum.NONE,CoilType.WPC_Coil_3));
                    ObjComm.Stop_Service(testCase.TestId);
                }
                else
                {
                    // Any profile other than BaseProfile gets a PASS with an explanatory note and
                    // never starts the service.
                    testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
                    testCase.TestResultObject.UpdateTestDesc("Test Case is not applicable to Extended Power Profile BSUT.", -1);
                }
            }
            return breturn;
        }
        /// <summary>
        /// Validation Fuction
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool bReturn = false; // do not change its value 
            try
            {
                // An empty list means the case was unselected or not base profile. The result set
                // by ExecuteTestcase then stays as it is.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qITest = this.testCase.TestResultObject;
                    // The eUntested value set on skip in ExecuteTestcase is converted here, so the
                    // subtests are not evaluated for a skipped run.
                    if (qITest.TestResult == TestResult.eUntested)
                        qITest.TestResult = TestResult.SKIPPED;
                    else
                        ValidateSubtest1(qITest);
                }
            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.eDetail, this.testCase.TestId + " ->  ValidateTest()" + ex); }
            return bReturn;
        }
        /// <summary>
        /// Always returns false. The findings go into testobj as child results numbered 1 to 6, and
        /// the order of the AddTest calls fixes the order they are listed in.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj)
        {
            bool bReturn = false;
            try
            {
                QITestResult qITest1 = new QITestResult("5.4.9: Configure_BSUT_to_draw_2.5W_Power ", 1);
                QITestResult qITest2 = new QITestResult("5.4.9: Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V)", 2);
                QITestResult qITest3 = new QITestResult("5.4.9: Set_TPR_to_16ohms_Load", 3);
                QITestResult qITest4 = new QITestResult("5.4.9: Set_TPR_to 8ohms_Load", 4);
                QITestResult qITest5 = new QITestResult("5.4.9: Set_TPR_to_3.5ohms_Load", 5);
                QITestResult qITest6 = new QITestResult("5.4.9: Limited power indication for atleast 3 minutes", 6);

                // A renegotiation phase must be present in the captured phases. If it is missing,
                // only sub-result 1 is added, as a manual check point.
                QIPhaseControl epcQI = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.ReNeg_Phase, 0, 10);
                if (epcQI != null)
                {
                    // Looks among the tester assertion messages for the 2.5 W USB supply action.
                    // Its packet index and start and stop times are then attached to sub-result 1.
                    AssersionMsg fwssesionmsg = ObjComm.objhelper.GetFWAssertionMsg(qIvalidationhelpers[0].FWassersionMsgs, TestAction._2_5_W_USB_Power_Supply);
                    if (fwssesionmsg != null)
                    {
                        qITest1.UpdateTestResult(TestResult.PASS);
                        qITest1.UpdateTestDesc("BSUT set to draw power from 2.5W USB power Supply.");
                        ModuleHelper.Map_TestResult_Index_Timing(qITest1, fwssesionmsg.GlobalPktIndex, fwssesionmsg.dStartTime, fwssesionmsg.dStopTime);
                    }
                    else
                    {
                        qITest1.UpdateTestResult(TestResult.eManual_Check_Point);
                        qITest1.UpdateTestDesc("BSUT could not set to draw power from 2.5W USB power Supply.verify setup and re-run.");
                    }
                    testobj.AddTest(qITest1);
                    // ValidateBSUT_PTC receives qITest2 and 4.2 and records its own outcome on
                    // qITest2. Sub-results 2 to 6 are produced only when it returns true.
                    if(m_ObjComm.objhelper.ValidateBSUT_PTC(qITest2, qIvalidationhelpers[0].QIPhaseControl, 4.2,2,false))//Establish contact at 4.2V
                    {
                        testobj.AddTest(qITest2);
                        // The 16-ohm load assertion message. Its start time anchors the
                        // measurement window and the timing map below.
                        AssersionMsg fwSsession1 = ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 16, EloadMode.RESISTANCE);
                        if (ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 16, EloadMode.RESISTANCE) != null)
                        {
                            // Averages from real-time data channels 3 and 2 over a 0.05-wide
                            // window that starts 0.1 after the load message began. For example,
                            // vout 1.50 and iout 0.10 give a reported power of 0.15, shown with
                            // two decimal places.
                            double vout = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, fwSsession1.dStartTime + .1, .05);
                            double iout = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, fwSsession1.dStartTime + .1, .05);
                            // Both branches record PASS. Only a vout above 0.2 adds the
                            // description with measured power and time.
                            if (vout > .2)
                            {
                                qITest3.UpdateTestResult(TestResult.PASS);
                                qITest3.UpdateTestDesc("TPR_1A Switched its load to 16ohms. Measured power is :" + ModuleHelper.FormatPower(vout * iout, Units.e2DecimalPlaces) + "Measured time:" + ModuleHelper.FormatTime(fwSsession1.dStartTime + .1, Units.e2DecimalPlaces));
                            }
                            else { qITest3.UpdateTestResult(TestResult.PASS); }
                            // The message start time is passed as both start and stop, so the
                            // result points at a single instant.
                            ModuleHelper.Map_TestResult_Index_Timing(qITest3, fwSsession1.GlobalPktIndex, fwSsession1.dStartTime, fwSsession1.dStartTime);
                            // Appends a 16-ohm load-resistance record, stamped with the message
                            // start time, to the measurement list held by ObjComm.
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", fwSsession1.dStartTime.ToString(), "16", Measurement_Unit.Ohm));
                        }
                        else
                        {
                            qITest3.UpdateTestResult(TestResult.eManual_Check_Point);
                            qITest3.UpdateTestDesc("TPR_1A could not switched its load to 16ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(qITest3);
                        AssersionMsg fwSsession2 = ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 8, EloadMode.RESISTANCE);
                        if (fwSsession2 != null)
                        {//Load the TPR 1A with a 8ohm load 
                            double vout = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, fwSsession2.dStartTime + .1, .05);
                            double iout = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, fwSsession2.dStartTime + .1, .05);
                            // For the 8-ohm step the threshold for adding the power description is
                            // 0.4.
                            if (vout > .4)
                            {
                                qITest4.UpdateTestResult(TestResult.PASS);
                                qITest4.UpdateTestDesc("TPR_1A Switched its load to 8ohms. Measured power is :" + ModuleHelper.FormatPower(vout * iout, Units.e2DecimalPlaces) + "Measured time:" + ModuleHelper.FormatTime(fwSsession2.dStartTime + .1, Units.e2DecimalPlaces));
                            }
                            else { qITest4.UpdateTestResult(TestResult.PASS); }
                            ModuleHelper.Map_TestResult_Index_Timing(qITest4, fwSsession2.GlobalPktIndex, fwSsession2.dStartTime, fwSsession2.dStartTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", fwSsession2.dStartTime.ToString(), "8", Measurement_Unit.Ohm));
                        }
                        else
                        {
                            qITest4.UpdateTestResult(TestResult.eManual_Check_Point);
                            qITest4.UpdateTestDesc("TPR_1A could not switched its load to 8ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(qITest4);
                        AssersionMsg fwSsession3 = ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 3.5, EloadMode.RESISTANCE);
                        if (fwSsession3 != null)
                        {//Load the TPR 1A with a 3.5ohm load
                            double vout = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, fwSsession3.dStartTime + .1, .05);
                            double iout = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, fwSsession3.dStartTime + .1, .05);
                            // For the 3.5-ohm step the threshold is 0.9. The Control Error scan
                            // for sub-result 6 runs only when this step's message was found.
                            if (vout > .9)
                            {
                                qITest5.UpdateTestResult(TestResult.PASS);
                                qITest5.UpdateTestDesc("TPR_1A Switched its load to 3.5ohms. Measured power is :" + ModuleHelper.FormatPower(vout * iout, Units.e2DecimalPlaces) + "Measured time:" + ModuleHelper.FormatTime(fwSsession3.dStartTime + .1, Units.e2DecimalPlaces));
                            }
                            else qITest5.UpdateTestResult(TestResult.PASS);
                            ModuleHelper.Map_TestResult_Index_Timing(qITest5, fwSsession3.GlobalPktIndex, fwSsession3.dStartTime, fwSsession3.dStartTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", fwSsession3.dStartTime.ToString(), "3.5", Measurement_Unit.Ohm));
                            // Becomes true when any Control Error value after the 3.5-ohm load
                            // change is 0, 1 or -1.
                            bool bcontrolerror = false;
                            // The scan starts at the 3.5-ohm message's position in the full
                            // message list. Only packets logged after the last load step count.
                            for (int i = fwSsession3.iMsgInd; i < qIvalidationhelpers[0].allmgs.Count; i++)
                            {
                                if (qIvalidationhelpers[0].allmgs[i].msgCategory == MsgCategory.QIPacket)
                                {
                                    QIMsg qIMsg = (QIMsg)qIvalidationhelpers[0].allmgs[i];
                                    if (qIMsg.msgType == MsgType.ControlError)
                                    {
                                        QIMsgElement qIMsg1 = m_ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.ErrorValue);
                                        if (qIMsg1 != null)
                                        {
                                            // The cast keeps the low eight bits of the decoded
                                            // value, and QIHelper then converts them. Only results
                                            // 0, 1 or -1 set the flag.
                                            int icontrollerror = QIHelper.ConvertTwosComplementByteToInteger((byte)qIMsg1.ParamValue);
                                            switch (icontrollerror)
                                            {
                                                case 0:
                                                case 1:
                                                case -1:
                                                    bcontrolerror = true;
                                                    break;
                                            }
                                            // The break inside the switch leaves only the switch.
                                            // This second break stops the scan at the first
                                            // matching packet.
                                            if (bcontrolerror) break;
                                        }
                                    }
                                }
                            }
                            // One matching value is enough to fail sub-result 6. With no matching
                            // Control Error, including when no Control Error packet appears at
                            // all, it passes.
                            if(bcontrolerror)
                            {
                                qITest6.UpdateTestResult(TestResult.FAIL);
                                qITest6.UpdateTestDesc("BSUT could not enabled limited Power, received Control Error value : 0,1,-1");
                            }
                            else qITest6.UpdateTestResult(TestResult.PASS);
                        }
                        else
                        {
                            qITest5.UpdateTestResult(TestResult.eManual_Check_Point);
                            qITest5.UpdateTestDesc("TPR_1A could not switched its load to 3.5ohms.verify setup and re-run.");
                        }
                        // Sub-results 5 and 6 are appended here whichever branch ran, so they
                        // always follow sub-result 4 in that order.
                        testobj.AddTest(qITest5);
                        testobj.AddTest(qITest6);

                    }
                    else
                    {
                        // This branch is reached when ValidateBSUT_PTC returns false.
                        qITest1.UpdateTestResult(TestResult.eManual_Check_Point);
                        qITest1.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 4.2V ");
                        testobj.AddTest(qITest1);
                    }
                }
                else
                {
                    // The renegotiation phase lookup returned null.
                    qITest1.UpdateTestResult(TestResult.eManual_Check_Point);
                    qITest1.UpdateTestDesc("Tester could not enter into power transfer phase.");
                    testobj.AddTest(qITest1);
                }
            }
            catch (Exception ex)
            { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.eDetail, "5.4.9: ValidateTest()" + ex); }
            return bReturn;
        }
        /// <summary>
        /// Builds the four ordered steps that waitforvalidMsgs watches for. The count of 4 passed
        /// to StatusMessage matches the number of elements, so adding or removing a step means
        /// changing both. The 16, 8 and 3.5 ohm loads match the load messages ValidateSubtest1
        /// later looks up.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> SME = new List<StatusMessageElement>();
            // Only this first step has text for the not-yet-received case.
            StatusMessageElement qmsg = new StatusMessageElement(MsgType.ControlError, false, 1);
            qmsg.strReceivedExpData = "Tester established Communication with BSUT."; 
            qmsg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            SME.Add(qmsg);
            StatusMessageElement qmsg1 = new StatusMessageElement(MsgType.VoltageControlErrorPacket, true, 2);
            qmsg1.EloadinOhms = 16;
            qmsg1.strReceivedExpData = "Tester draws Load of 16 ohms.";
            SME.Add(qmsg1);
            StatusMessageElement qmsg2 = new StatusMessageElement(MsgType.VoltageControlErrorPacket, true, 3);
            qmsg2.EloadinOhms = 8;
            qmsg2.strReceivedExpData = "Tester draws Load of 8 ohms.";
            SME.Add(qmsg2);
            StatusMessageElement qmsg3 = new StatusMessageElement(MsgType.VoltageControlErrorPacket, true, 4);
            qmsg3.EloadinOhms = 3.5;
            qmsg3.strReceivedExpData = "Tester draws Load of 3.5 ohms, Monitor power Transfer State for 180S.";
            SME.Add(qmsg3);
            StatusMessage s = new StatusMessage(SME, 4);
            return s;
        }

        #endregion
    }
    #endregion
}
