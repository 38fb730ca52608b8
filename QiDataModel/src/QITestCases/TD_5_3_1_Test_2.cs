/*
 * Two test cases drive a tester through a scripted run and then grade the messages it captured.
 * ExecuteTestcase opens the service, configures the tester, and then either shows the operator a
 * hint (manual mode) or waits for the status messages that AddStatusMsgs describes. It stores the
 * captured messages as a QIvalidationhelper and closes the service. ValidateTest later reads only
 * the first stored helper and appends sub-results to the test's result object. This means
 * ExecuteTestcase must run first; with an empty helper list, grading adds nothing or reports NA.
 * The first class checks load steps, the End Power Transfer packet and re-entry into power
 * transfer; the second measures ping time against a 98 ms limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QiDataModel;
using AppFrameWork;
using TeldeVio;
using System.Windows.Forms;


namespace QiDataModel.QITestCases
{
   /// <summary>
   /// Test case that configures a 2.5W draw and steps the load through 16, 8 and 3.5 ohms. It then
   /// expects an End Power Transfer packet with the no-response code and counts how often power
   /// transfer resumes afterwards.
   /// </summary>
   internal class TD_5_3_1_Test_2:iTestCase {
       #region Private_Variables
        /// <summary>
        /// Shared tester communication object, taken from GetTesterCommCfgObject in the
        /// constructor; every tester call and measurement record goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Test details set by the caller; ExecuteTestcase reads TestId, TestCaseEnum and
        /// TestResultObject from it, so it must be assigned before execution.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures collected by ExecuteTestcase, one per run; ValidateTest grades only element 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region public_variables
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm
        {
            set { this.m_ObjComm = value; }
            get { return this.m_ObjComm; }
        }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            set { this._qivalidation = value; }
            get { return this._qivalidation; }
        }
        #endregion

        #region constructor
      
        /// <summary>
        /// Starts with the shared comm object and an empty capture list, so ValidateTest has
        /// nothing to grade until ExecuteTestcase has stored a capture.
        /// </summary>
        public TD_5_3_1_Test_2()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region public_functions
        public bool ExecuteTestcase()
        {
       
            bool bRet = false;
            // Start_Service is paired with Stop_Service below, which also runs when the test is
            // not selected.
            ObjComm.Start_Service(testObj.TestId);
            // Unselected tests do no tester steps and store no capture, so a later ValidateTest
            // finds an empty list.
            if (testCase.TestResultObject.m_IsSelected)
            {
                string  strHintMessage = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase more than 3 times," +
                                          Environment.NewLine + "Update FAIL if enters more than 3 times else PASS";
                string strExpvalue = "FAIL if enters more than 3 times else Pass";
                ObjComm.StartTestCase(5, 1, CoilType.MAIN_COIL, false, true, true);
                // Only the outcome of SET_REG_VOLTAGE decides whether the run continues: the
                // SET_5V result is overwritten on the next assignment and the SET_2P5W result is
                // not kept.
                bool bStepRes = ObjComm.Pol_UserInteractions(TestAction.SET_5V, CoilType.MAIN_COIL, true, true);
                ObjComm.Pol_UserInteractions(TestAction.SET_2P5W, CoilType.MAIN_COIL, true, true);
                bStepRes = ObjComm.Pol_UserInteractions(TestAction.SET_REG_VOLTAGE, CoilType.MAIN_COIL, true, true);
                if (bStepRes)
                {
                    // Manual mode shows a hint and records one fixed sub-result. Automatic mode
                    // blocks in waitforvalidMsgs, with up to the 15-minute delay, until the status
                    // messages from AddStatusMsgs are seen.
                    if (ModuleHelper.IsManualMode)
                    {
                        FWAppObj.FWHost.ShowMessage(strHintMessage, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        QITestResult qiDesc = new QITestResult("TD_5.3.1: Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V)", 1);
                        // Re-applies the result object's own current TestResult; only the
                        // description set next changes its content.
                        qiDesc.UpdateTestResult(qiDesc.TestResult);
                        qiDesc.UpdateTestDesc("BSUT entered into Power Transfer phase.");
                        testCase.TestResultObject.AddTest(qiDesc);
                    }
                    else
                        ObjComm.waitforvalidMsgs(600, ObjComm.QITimingParameters._15_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // A skip request marks the whole result SKIPPED, and ValidateTest later turns
                    // this into CAN_BE_SKIPPED instead of grading.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                    }
                    // The capture is stored even when skipped or in manual mode, tagged as Test_2
                    // on the main coil, so the list size reflects runs rather than successes.
                    qIvalidationhelpers.Add( new QIvalidationhelper(ObjComm.Getupdatedmsgs(),ComplianceSubtestEnum.Test_2 , CoilType.MAIN_COIL));
                }
            }
            ObjComm.Stop_Service(testObj.TestId);
            return bRet;
        }

        /// <summary>
        /// Grades only in automatic mode; manual runs keep the sub-result written during execution.
        /// Returns false on every path.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRet = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (testCase.TestResultObject.TestResult == TestResult.SKIPPED)
                {
                    testCase.TestResultObject.TestResult = TestResult.CAN_BE_SKIPPED;

                }
                else
                {
                    ValidateTest(testCase.TestResultObject);
                    // Writes the grading outcome back through UpdateTestResult after the overload
                    // has appended its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
            }
            return bRet;
        }

        /// <summary>
        /// Builds up to seven sub-results from capture 0 in a fixed chain. The 2.5W step is always
        /// added; if the 4.2V regulation check fails, only that result follows. The End Power
        /// packet check can end early, before the re-entry count.
        /// </summary>
        public bool ValidateTest(QITestResult qITest)
        {
            bool bRet = false;
            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult result = new QITestResult("5.3.1: Configure_BSUT_to_draw_2.5W_Power ", 1);
                    QIMsg _iQImsg = null;
                    // The 2.5W step passes only if an assertion message for SET_2P5W exists in the
                    // capture; no measured value is checked.
                    if (m_ObjComm.objhelper.GetFWAssertionMsg(qIvalidationhelpers[0].FWassersionMsgs , TestAction.SET_2P5W) != null)
                    {
                        result.UpdateTestResult(TestResult.PASS);
                        result.UpdateTestDesc("BSUT set to draw power from 2.5W USB power Supply.");
                    }
                    else
                    {
                        result.UpdateTestResult(TestResult.FAIL);
                        result.UpdateTestDesc("BSUT could not set to draw power from 2.5W USB power Supply.verify setup and re-run.");
                    }
                    qITest.AddTest(result);
                    double limit1 = 4.1, limit2 = 4.3;
                    QITestResult result_2 = new QITestResult("5.3.1: Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V)", 2);
                    // Regulation to 4.2V is judged by ValidateBSUT_PTC, which also fills result_2.
                    // Only on success are the load and End Power steps graded.
                    if (m_ObjComm.objhelper.ValidateBSUT_PTC(result_2, qIvalidationhelpers[0].QIPhaseControl, 4.2, 2, false))
                    {
                        qITest.AddTest(result_2);
                        QITestResult ObjTestCase_Resistance = new QITestResult("5.3.1: Set_TPR_to_16ohms_Load", 3);
                        AssersionMsg PT_ResistanceChgMsg = null;
                        // Looks up the firmware assertion for switching TPR_1A to 16 ohms; the
                        // assignment inside the condition keeps the message for the timing and
                        // index mapping below.
                        if ((PT_ResistanceChgMsg = m_ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 16,EloadMode.TPR_1A,-1)) != null)
                        {

                            // Searches all messages from the load-change index onward for a
                            // control error message whose value is -1, 0 or 1, meaning the
                            // receiver answered the new load.
                            QIMsg QIAssMsg = m_ObjComm.objhelper.GetCEMsgwithExpectedValues(qIvalidationhelpers[0].allmgs,PT_ResistanceChgMsg.iMsgInd, new List<int> { -1, 0, 1 });
                            ModuleHelper.Map_TestResult_Index_Timing(ObjTestCase_Resistance, PT_ResistanceChgMsg.GlobalPktIndex, PT_ResistanceChgMsg.dStartTime, PT_ResistanceChgMsg.dStopTime);
                            // Records the 16 ohm step in the shared measurement list, keyed by the
                            // start time of the load message.
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", PT_ResistanceChgMsg.dStartTime.ToString(), "16", Measurement_Unit.V_rms, "None"));
                            if (QIAssMsg != null)
                            {
                                int timeoffset = 5;
                                // Voltage and current are averaged at the control message's stop
                                // time plus 5 in the data manager's time base. Their product is
                                // reported as power, e.g. 4.2 and 0.5 give "2.1w".
                                double iv = FWAppObj.FWHost.RTDataManager.GetAverageValue(DataTypes.VRECT, (QIAssMsg.dStopTime + timeoffset));
                                double ii = FWAppObj.FWHost.RTDataManager.GetAverageValue(DataTypes.IRECT, (QIAssMsg.dStopTime + timeoffset));
                                // Both branches pass; the voltage threshold of 0.2 only decides
                                // whether the power reading is added to the description.
                                if (iv > 0.2)
                                {
                                    ObjTestCase_Resistance.UpdateTestResult(TestResult.PASS);
                                    ObjTestCase_Resistance.UpdateTestDesc("TPR_1A Switched its load to 16ohms. Measured power is :" + (iv * ii).ToString("#0.##") + "w");
                                }
                                else
                                {
                                    ObjTestCase_Resistance.UpdateTestResult(TestResult.PASS);
                                }
                            }

                            else
                            {
                                // Without a matching control error message, the 16 ohm step fails
                                // even though the load switch was seen.
                                ObjTestCase_Resistance.UpdateTestResult(TestResult.FAIL);
                                ObjTestCase_Resistance.UpdateTestDesc("Tester not received expected Voltage, Control Error value is neither 0 nor 1.");
                            }                           

                        }
                        else
                        {
                            // A missing load message gives NA rather than FAIL, pointing to setup
                            // rather than the device under test.
                            ObjTestCase_Resistance.UpdateTestResult(TestResult.NA);
                            ObjTestCase_Resistance.UpdateTestDesc("TPR_1A failed to load 16ohms.verify setup and re-run.");
                        }
                        qITest.AddTest(ObjTestCase_Resistance);


                        QITestResult PTResitancecal_8ohm = new QITestResult("5.3.1: Set_TPR_to 8ohms_Load", 4);
                        AssersionMsg Res_8ohmMsg = null;
                        // The 8 ohm step passes on the presence of its load message alone; no
                        // voltage or control error check follows.
                        if ((Res_8ohmMsg = m_ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 8, EloadMode.TPR_1A, -1)) != null)
                        {
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", Res_8ohmMsg.dStartTime.ToString(), "8", Measurement_Unit.V_rms, "None"));
                            ModuleHelper.Map_TestResult_Index_Timing(PTResitancecal_8ohm, Res_8ohmMsg.GlobalPktIndex, Res_8ohmMsg.dStartTime, Res_8ohmMsg.dStopTime);
                            PTResitancecal_8ohm.UpdateTestResult(TestResult.PASS);
                            PTResitancecal_8ohm.UpdateTestDesc("TPR_1A Switched its load to 8ohms.");
                        }
                        else
                        {
                            PTResitancecal_8ohm.UpdateTestResult(TestResult.NA);
                            PTResitancecal_8ohm.UpdateTestDesc("TPR_1A failed to load 8ohms.verify setup and re-run.");
                        }
                        qITest.AddTest(PTResitancecal_8ohm);


                        QITestResult PTResitancecal_3_5ohm = new QITestResult("5.3.1: Set_TPR_to_3.5ohms_Load", 4);
                        AssersionMsg Res_3_5ohmMsg = null;
                        // The 3.5 ohm step uses the same presence-only rule as the 8 ohm step.
                        if ((Res_3_5ohmMsg = m_ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 3.5, EloadMode.TPR_1A, -1)) != null)
                        {
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", Res_3_5ohmMsg.dStartTime.ToString(), "3.5", Measurement_Unit.V_rms, "None"));
                            ModuleHelper.Map_TestResult_Index_Timing(PTResitancecal_3_5ohm, Res_3_5ohmMsg.GlobalPktIndex, Res_3_5ohmMsg.dStartTime, Res_3_5ohmMsg.dStopTime);
                            PTResitancecal_3_5ohm.UpdateTestResult(TestResult.PASS);
                            PTResitancecal_3_5ohm.UpdateTestDesc("TPR_1A Switched its load to 3.5ohms.");
                        }
                        else
                        {
                            PTResitancecal_3_5ohm.UpdateTestResult(TestResult.NA);
                            PTResitancecal_3_5ohm.UpdateTestDesc("TPR_1A failed to load 3.5ohms.verify setup and re-run.");
                        }
                        qITest.AddTest(PTResitancecal_3_5ohm);
                        //verify End Power Transfer Packet
                        QITestResult result_3 = new QITestResult("5.3.1: Verify_End_Power_Transfer_Packet", 5);
                        // Finds the End Power Transfer control packet among the decoded messages;
                        // its position later bounds the re-entry count.
                        QIMsg ObjendpowerMsg = m_ObjComm.objhelper.GetQImessage(qIvalidationhelpers[0].qIMsgs, true, MsgType.ControlMSG, MsgCategory.END_POWER_XFER_PKT);
                        if (ObjendpowerMsg != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(result_3, ObjendpowerMsg.GlobalPktIndex, ObjendpowerMsg.dStartTime, ObjendpowerMsg.dStopTime);
                            QIMsgElement objmsgelmnt = m_ObjComm.objhelper.GetQIdecodedElement(ObjendpowerMsg.iMsgElements,  MsgDecodedEnum.End_Power_TransferCode);
                            // Passes only if the decoded End Power code equals NoResponsePacket; a
                            // missing element or another code gives NA.
                            if (objmsgelmnt != null && objmsgelmnt.ParamValue == (uint)EndPowerActiveReason.NoResponsePacket)
                            {
                                result_3.UpdateTestResult(TestResult.PASS);
                                result_3.UpdateTestDesc("TPR_1A sent End Power transfer packet.");
                            }
                            else
                            {
                                result_3.UpdateTestResult(TestResult.NA);
                                result_3.UpdateTestDesc("TPR_1A Could not set 0x08(No Response) on End Power transfer packet.");
                            }
                        }
                        else
                        {
                            // Without the packet there is no reference point for the re-entry
                            // count, so the result is added and the method returns at once.
                            result_3.UpdateTestResult(TestResult.NA);
                            result_3.UpdateTestDesc("TPR_1A could not send End Power transfer packet.verify setup and re-run.");
                            qITest.AddTest(result_3);
                            return false;
                        }
                        qITest.AddTest(result_3);
                        // Takes every message after the End Power packet. E.g. with 50 messages
                        // and the packet at index 10, the range starts at 11 with length 39,
                        // covering indexes 11 to 49.
                        List<QIMsg> objQIlist = qIvalidationhelpers[0].qIMsgs.GetRange(ObjendpowerMsg.iSubtestmsgind + 1, qIvalidationhelpers[0].qIMsgs.Count - (ObjendpowerMsg.iSubtestmsgind + 1));
                        QIMsg ObjPingMsg = null;
                        // The first PING after the packet shows the transmitter restarted; if
                        // there is none, the re-entry check passes outright.
                        for (int i = 0; i < objQIlist.Count; i++)
                        {
                            if (objQIlist[i].msgType == MsgType.PING)
                            {
                                ObjPingMsg = objQIlist[i];
                                break;
                            }
                        }
                        QITestResult ObjTestCase_1min = new QITestResult("5.3.1: Verify Power transmitter refrain entering Power transfer Phase", 5);                  
                        if (ObjPingMsg != null)
                        {
                            // The counter starts at 1 and adds every ControlMSG in the whole tail,
                            // including any before the ping. E.g. three control messages give 4,
                            // which exceeds 3 and fails.
                            int iPTPhasecount = 1;
                            for (int i = 0; i < objQIlist.Count; i++)
                            {
                                if(objQIlist[i].msgType==MsgType.ControlMSG)
                                    iPTPhasecount  ++;
                            }
                            // Up to 3 entries into power transfer pass; 4 or more fail. The count
                            // is always at least 1, so the "##" format never prints an empty
                            // number.
                            if (iPTPhasecount > 3)
                            {
                                ObjTestCase_1min.UpdateTestResult(TestResult.FAIL);
                                ObjTestCase_1min.UpdateTestDesc("BSUT entered into Power transfer Phase for "+iPTPhasecount.ToString("##")+" times");
                            }
                            else
                            {
                                ObjTestCase_1min.UpdateTestResult(TestResult.PASS);
                                ObjTestCase_1min.UpdateTestDesc("BSUT entered into Power transfer Phase for " + iPTPhasecount.ToString("##") + " times");
                            }
                            qITest.AddTest(ObjTestCase_1min);
                        }
                        else
                        {
                            // No ping after the End Power packet means power transfer never
                            // resumed, which counts as a pass.
                            ObjTestCase_1min.UpdateTestResult(TestResult.PASS);
                            ObjTestCase_1min.UpdateTestDesc("Power transmitter refrained entering Power transfer Phase");
                            qITest.AddTest(ObjTestCase_1min);
                        }
                    }
                    else
                        qITest.AddTest(result_2);
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged as informational; sub-results added before the
                // throw stay in qITest and the method returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFORMATIONAL, testCase.TestId + " -> ValidateTest() " + ex);
            }
            return bRet;
        }
       #endregion

        #region private_functions
        /// <summary>
        /// Lists the status messages the automatic wait expects, in order: a ping, three custom
        /// requests carrying the 16, 8 and 3.5 ohm loads, and a control message. Only the first and
        /// last have a text for the not-yet-received case.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> Lststatusmsg = new List<StatusMessageElement>();
            StatusMessageElement objstatus1 = new StatusMessageElement(MsgType.PING, false, 2, MsgDecodedEnum.FwStatusMsgsenum);
            objstatus1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            objstatus1.strNotreceivedExpData = "Tester yet to establishes Communication with BSUT, please adjust the coil!";
            Lststatusmsg.Add(objstatus1);
            StatusMessageElement objFWresponse = new StatusMessageElement(MsgType.CUSTOM_CLASS_SPECIFIC_REQUEST, true, 3, MsgDecodedEnum.FwStatusMsgsenum);
            objFWresponse.EloadinOhms = 16;
            objFWresponse.strReceivedExpData = "Tester draws Load of 16 ohms.";
            Lststatusmsg.Add(objFWresponse);
            StatusMessageElement objFWresponse1 = new StatusMessageElement(MsgType.CUSTOM_CLASS_SPECIFIC_REQUEST, true, 4, MsgDecodedEnum.FwStatusMsgsenum);
            objFWresponse1.EloadinOhms = 8;
            objFWresponse1.strReceivedExpData = "Tester draws Load of 8 ohms.";
            Lststatusmsg.Add(objFWresponse1);
            StatusMessageElement objFWresponse2 = new StatusMessageElement(MsgType.CUSTOM_CLASS_SPECIFIC_REQUEST, true, 4, MsgDecodedEnum.FwStatusMsgsenum);
            objFWresponse2.EloadinOhms = 3.5;
            objFWresponse2.strReceivedExpData = "Tester draws Load of 3.5 ohms.";
            Lststatusmsg.Add(objFWresponse2);
            StatusMessageElement objProceedTest = new StatusMessageElement(MsgType.ControlMSG, false, 7, MsgDecodedEnum.FwStatusMsgsenum);
            // Shown once the End Power message arrives; it asks the operator to leave the receiver
            // in place while re-entry into power transfer is observed.
            objProceedTest.strReceivedExpData = "Tester Sent End of power message, Do not remove TPR#1A from BSUT atleast 10mins.";
            objProceedTest.strNotreceivedExpData = "Tester yet to send End of power message!";
            Lststatusmsg.Add(objProceedTest);        
            // The list and the value 7 are handed to StatusMessage unchanged; waitforvalidMsgs
            // consumes the result.
            return new StatusMessage(Lststatusmsg, 7);
        }
        #endregion
    }
    /// <summary>
    /// Test case that measures the ping test interval, from the start of digital ping to its stop,
    /// and passes it if it is under 98 ms.
    /// </summary>
    public class TD_5_3_2_2_Test4 : iTestCase
    {
        #region Private_Variables
        /// <summary>
        /// Same shared comm object, test details and capture list as the first class, with the same
        /// rule that execution must fill the list before grading.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region public_variables
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm
        {
            set { this.m_ObjComm = value; }
            get { return this.m_ObjComm; }
        }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            set { this._qivalidation = value; }
            get { return this._qivalidation; }
        }
        #endregion

        #region constructor

        /// <summary>
        /// Takes the shared comm object and starts with no captures.
        /// </summary>
        public TD_5_3_2_2_Test4()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region public_functions
        public bool ExecuteTestcase()
        {

            bool bRet = false;
            // Service start and stop bracket the run whether or not the test is selected.
            ObjComm.Start_Service(testObj.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                string strHintMessage = "Monitor Picoscope application and measure Tpingtest Time interval from 50% stable value of Digital ping to BSUT remove signal.," +
                                         Environment.NewLine + "Update Measured values." + Environment.NewLine;
                string strExpvalue = "Update Measured Tpingtest Time ";
                double dRes = 0.0;
             
                ObjComm.StartTestCase(7, 1, CoilType.MAIN_COIL, false, true, true);
                ObjComm.Pol_UserInteractions(TestAction.SET_5V, CoilType.MAIN_COIL, true, true);
                // Pauses 500 between setting the 5V supply and regulation; the result of SET_5V
                // itself is not checked.
                ObjComm.WaitFor(500);
                bool bStepRes = ObjComm.Pol_UserInteractions(TestAction.SET_REG_VOLTAGE, CoilType.MAIN_COIL, true, true);
                if (bStepRes)
                {
                    if (ModuleHelper.IsManualMode)
                    {
                        // The message box asks for a typed value; TryParse leaves dRes at 0 when
                        // the entry is empty or not a number.
                        FWAppObj.FWHost.ShowMessage(strHintMessage, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, Istextboxrequired: true);
                        double.TryParse(FWAppObj.FWHost.UIMessageResponse.UserTextBoxInput, out dRes);
                    }
                    else
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                    }
                    // The capture is stored before the manual-mode grading below, because
                    // ValidateTest reads it from element 0.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_4, CoilType.MAIN_COIL));
                    // Manual mode validates at once with dRes/1000: the operator types the ping
                    // time in ms, and an empty entry leaves 0, which fails the "> 0" condition.
                    if (ModuleHelper.IsManualMode)
                    {                      
                            ValidateTest(testCase.TestResultObject,dRes/1000.00);                        
                    }
                }
            }
            ObjComm.Stop_Service(testObj.TestId);
            return bRet;
        }

        /// <summary>
        /// In automatic mode it grades with a ping time of -1, so the time comes from the capture.
        /// With no capture the whole result is NA. Manual runs were already graded in
        /// ExecuteTestcase.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRet = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    if (testCase.TestResultObject.TestResult == TestResult.SKIPPED)
                        testCase.TestResultObject.TestResult = TestResult.CAN_BE_SKIPPED;
                    else
                        ValidateTest(testCase.TestResultObject, -1);

                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bRet;
        }

        /// <summary>
        /// dPingtime is in seconds and is used only in manual mode; automatic mode computes the
        /// time from the start and stop ping-phase messages. Missing captures or ping messages give
        /// NA.
        /// </summary>
        public bool ValidateTest(QITestResult qITest,double dPingtime=-1)
        {
            bool bRet = false;
            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    List<QIMsg> objmgs = qIvalidationhelpers[0].qIMsgs;
                    List<AssersionMsg> ObjAssrMgs = qIvalidationhelpers[0].FWassersionMsgs;
                    QITestResult Resulttest = new QITestResult("5.3.2.2(3) : Measure t(pingtest) of AC signal ", 1);
                    List<MsgType> digitaltype = new List<MsgType>();
                    List<MsgType> longresponse = new List<MsgType>() { MsgType.PT_START_DIGITAL_PING_PHASE, MsgType.PT_STOP_DPPLNPHS };
                    // Narrows the capture to attach and detach related messages; if none are
                    // found, the parent result itself is set to NA and no sub-result is added.
                    List<QIMsg> QIattachdettach = m_ObjComm.objhelper.GetAttachDetach(objmgs, -1);
                    if (QIattachdettach.Count > 0)
                    {
                        // The first start-of-digital-ping message marks the interval's start and
                        // the time reported as "Measured at".
                        QIMsg Objfirstpingmsg = m_ObjComm.objhelper.GetQImessage(QIattachdettach, true, MsgType.PT_START_DIGITAL_PING_PHASE, MsgCategory.STARTDPPLNPHS);
                        if (Objfirstpingmsg != null)
                        {
                            // A missing stop message is reported with the same text as a missing
                            // start message, so the two cases look alike in the report.
                            QIMsg Objsecondaryping = m_ObjComm.objhelper.GetQImessage(QIattachdettach, true, MsgType.PT_STOP_DPPLNPHS, MsgCategory.STOPDPPLNPHS);
                            if (Objsecondaryping != null)
                            {
                                double dPingt50per = -1;
                                if (ModuleHelper.IsManualMode)
                                    dPingt50per = dPingtime;
                                else
                                    dPingt50per = m_ObjComm.objhelper.Get50perStabletime(Objfirstpingmsg, Objsecondaryping,false,false);
                                // Bounds are exclusive, in seconds: e.g. 85 ms typed as 85 becomes
                                // 0.085 and passes, 120 becomes 0.12 and fails, and 0 or -1 fail.
                                if (dPingt50per > 0 && dPingt50per < 0.098 )
                                    Resulttest.UpdateTestResult(TestResult.PASS);
                                else
                                    Resulttest.UpdateTestResult(TestResult.FAIL);
                                Resulttest.UpdateTestDesc(" Time interval (Tpingtest) of AC signal is " + ModuleHelper.FormatTime(dPingt50per / 1.0, Units.Milli_Seconds) + ", Measured at: " + ModuleHelper.FormatTime(Objfirstpingmsg.dStartTime / 1.0, Units.Milli_Seconds) +
                                 ", Limit [𝑡pingtest <98mS]");
                                // Adds the ping time to the shared measurement list, keyed by the
                                // start message's time.
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Tpingtest", Objfirstpingmsg.dStartTime.ToString(), dPingt50per.ToString(), Measurement_Unit.us, "None"));
                                // Ties the sub-result to the start message's packet index and
                                // times.
                                ModuleHelper.Map_TestResult_Index_Timing(Resulttest, Objfirstpingmsg.GlobalPktIndex, Objfirstpingmsg.dStartTime, Objfirstpingmsg.dStopTime);
                                qITest.AddTest(Resulttest);
                            }
                            else
                            {
                                Resulttest.UpdateTestResult(TestResult.NA);
                                Resulttest.UpdateTestDesc("BSUT could not initiated Digital Ping, verify capture and re-run if required.");
                                qITest.AddTest(Resulttest);
                            }
                        }
                        else
                        {
                            Resulttest.UpdateTestResult(TestResult.NA);
                            Resulttest.UpdateTestDesc("BSUT could not initiated Digital Ping, verify capture and re-run if required.");
                            qITest.AddTest(Resulttest);
                        }
                    }
                    else
                    {
                        qITest.UpdateTestResult(TestResult.NA);
                        qITest.UpdateTestDesc("Could not find digital ping, verify setup and re-run");
                    }
                }
                else
                {
                    qITest.UpdateTestResult(TestResult.NA);
                    qITest.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged; the result keeps whatever was set before the throw.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFORMATIONAL, testCase.TestId +
                    " -> ValidateTest()" + ex);
            }
            return bRet;
        }
        #endregion

        #region private_functions
        /// <summary>
        /// A single expected status, entry into the digital ping phase, with texts for both the
        /// received and the waiting state; the value 3 is passed to StatusMessage unchanged.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> Lststatusmsg = new List<StatusMessageElement>();
            StatusMessageElement objstatus1 = new StatusMessageElement(MsgType.PT_START_DIGITAL_PING_PHASE, false, 1, MsgDecodedEnum.FwStatusMsgsenum);
            objstatus1.strReceivedExpData = "Tester enabled Digital ping Phase.";
            objstatus1.strNotreceivedExpData = "Tester yet to be in Digital Ping Phase!";
            Lststatusmsg.Add(objstatus1);
            return new StatusMessage(Lststatusmsg, 3);
        }

        #endregion
    }
}
