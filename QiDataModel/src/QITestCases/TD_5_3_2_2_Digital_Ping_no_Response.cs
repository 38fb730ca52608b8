/*
 * Runs a Digital Ping check on the tester and judges the time from the
 * CP_DIGITAL_PING_RESPONSE_DETECTED message to the CP_DIGITAL_PING_RESPONSE_CEEASED message. The
 * check passes only when that time is above 0 and below 98 ms. ExecuteTestcase starts the service
 * and drives the coil signal. It then either asks the operator for the time (manual mode) or waits
 * for the messages listed by AddStatusMsgs (automatic mode). The captured messages are stored as a
 * QIvalidationhelper in qIvalidationhelpers, and only ExecuteTestcase fills that list, so it must
 * run before any validation. Manual mode validates at once inside ExecuteTestcase; automatic mode
 * leaves it to the parameterless ValidateTest, which forwards to the two-argument overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_2_2_Digital_Ping_no_Response : iTestCase
    {
        #region Private class Members

        /// <summary>
        /// Tester link fetched in the constructor and used by every step: start and stop of the
        /// service, coil signals, waits and message lookup.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One entry is added per run that got past the BSUT initiate check. Validation reads only
        /// index 0, so on a reused instance later captures are never judged.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion

        #region Public read only  parameters

       
        /// <summary>
        /// Must be set before ExecuteTestcase runs, since TestId and TestResultObject are read from
        /// it without a null check.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        #region Constructor

        public TD_5_3_2_2_Digital_Ping_no_Response()
        {
            
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion
        public bool ExecuteTestcase()
        {
            bool status = false;

            ObjComm.Start_Service(testObj.TestId, null, false, 95);

           
            // An empty TestList skips the whole sequence, but the service is still stopped below.
            if(testCase.TestResultObject.TestList.Count > 0)
            {
                
                    if (testCase.TestResultObject.TestList[0].m_IsSelected)
                    {
                        string strMessage1 = "Monitor Picoscope application and measure Tpingtest Time interval from 50% stable value of Digital ping to BSUT remove signal.," + Environment.NewLine +
                                                "Update Measured values." + Environment.NewLine;
                        string strMsg1 = "Update Measured Tpingtest Time ";
                // Stays 0 if the operator's text does not parse. Validation then fails it, because
                // it requires a time greater than 0.
                double T_pingtest = 0;
                        CoilType CoilType = CoilType.LowCapacitance;

                        ObjComm.StartTestCase(7, (int)TestType.COMP, CoilType, false, true);


                        // Send Tester Signal
                        ObjComm.Pol_UserInteractions(TestAction.CoilInitiateSignal, CoilType, true);


                        // Delay: 500 ms 
                        ObjComm.WaitFor(500);

                        // If this check returns false, no helper is added. A later automatic
                        // ValidateTest then finds the list empty and marks the result INCOMPLETE.
                        bool bretStatu = ObjComm.Pol_UserInteractions(TestAction.CheckForBSUTInitiateSignal, CoilType, true);
                        
                        if (bretStatu)
                        {
                            // Manual mode takes the measurement from the operator; the automatic
                            // branch waits up to the two-minute delay for the status messages
                            // built by AddStatusMsgs.
                            if (ModuleHelper.IsManualMode)
                            {
                                FWAppObj.FWHost.ShowMessage(strMessage1, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, Istextboxrequired: true);
                                // The entered value is treated as milliseconds: it is divided by
                                // 1000 before validation.
                                double.TryParse(FWAppObj.FWHost.UIMessageResponse.UserTextBoxInput, out T_pingtest);
                            }
                            else
                                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());


                            // Skipping only marks the sub-test; the message capture below still
                            // happens. Automatic validation later turns SKIPPED into INCOMPLETE.
                            if(ModuleHelper.IsSkip_testCase)
                            {

                                testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                                testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped");
                            }

                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_4, CoilType));
                            
                         
                            if (ModuleHelper.IsManualMode)
                            {
                                // Converts ms to seconds: an entry of 85 becomes 0.085, which is
                                // below 0.098, so the result is PASS.
                                ValidateTest(testCase.TestResultObject.TestList[0] , T_pingtest / 1000);

                            }
                        }
                    }
            }
           // Stop Service
            ObjComm.Stop_Service(testObj.TestId, null, false);
           
            return status;
        }

        /// <summary>
        /// Acts only in automatic mode, because manual mode already validated inside
        /// ExecuteTestcase. It requires TestList to hold at least one entry.
        /// </summary>
        public bool ValidateTest()
        {
            bool status = false;
           
           
            if(!ModuleHelper.IsManualMode)
            {
                if (testCase.TestResultObject.TestList[0].TestResult == TestResult.SKIPPED)
                    testCase.TestResultObject.TestList[0].TestResult = TestResult.INCOMPLETE;
                else
                    ValidateTest(testCase.TestResultObject.TestList[0]);
            }

            return status;

        }


        /// <summary>
        /// dPingtime is read only in manual mode; in automatic mode the time comes from the
        /// captured messages.
        /// </summary>
        public bool ValidateTest(QITestResult qITest , double dPingtime = -1)
        {
            bool status = false;

            try
            {

                if (qIvalidationhelpers.Count > 0)
                {
                    List<QIMsg> qIMsgs = qIvalidationhelpers[0].qIMsgs;

                    List<AssersionMsg> FWassersionMsgs = qIvalidationhelpers[0].FWassersionMsgs;


                    // Ttest  - 5 : Tpingtest Time
                    QITestResult qiTest = new QITestResult("5.3.2.2(3) : Measure t(pingtest) of AC signal ", 1);


                    List<MsgType> missingMsgTypes = new List<MsgType>();
                     List<MsgType> expectedMsgTypes = new List<MsgType>() { MsgType.CP_DIGITAL_PING_RESPONSE_DETECTED, MsgType.CP_DIGITAL_PING_RESPONSE_CEEASED };

                    // If GetAttachDetach yields nothing, both expected message types are reported
                    // as missing on qITest and no timed sub-result is added.
                    var DectAttachmsg = ObjComm.objhelper.GetAttachDetach(qIMsgs);
                    if (DectAttachmsg.Count > 0)
                    {
                       
                         var startMsgMsg = ObjComm.objhelper.GetQImessage(DectAttachmsg, true, MsgType.CP_DIGITAL_PING_RESPONSE_DETECTED, MsgCategory.UnSpecified, 0, 0);
                        if (startMsgMsg != null)
                        {
                            // The ceased message is looked up with MsgCategory.Configuration,
                            // while the detected message uses UnSpecified.
                            var stopMsgdMsg = ObjComm.objhelper.GetQImessage(DectAttachmsg, true, MsgType.CP_DIGITAL_PING_RESPONSE_CEEASED, MsgCategory.Configuration, 0, 0);
                            if (stopMsgdMsg != null)
                            {
                                double dPingTime = -1;

                                if (ModuleHelper.IsManualMode)
                                    dPingTime = dPingtime;
                                else
                                    dPingTime = ObjComm.objhelper.Get50perStabletime(startMsgMsg, stopMsgdMsg);
                                // The .0 forces floating division: 98 / 1000.0 is 0.098. A time of
                                // exactly 0.098 s, or any time of 0 or below, is a FAIL.
                                if (dPingTime > 0 && dPingTime < 98 / 1000.0)
                                    qiTest.UpdateTestResult(TestResult.PASS);
                                else
                                    qiTest.UpdateTestResult(TestResult.FAIL);
                                qiTest.UpdateTestDesc(" Time interval (Tpingtest) of AC signal is " + ModuleHelper.FormatTime(dPingTime) + ", Measured at: " + ModuleHelper.FormatTime(startMsgMsg.dStartTime) + ", Limit [𝑡pingtest <98mS]");
                                qITest.AddTest(qiTest);
                            }
                            else
                            {
                                qiTest.UpdateTestResult(TestResult.FAIL);
                                qiTest.UpdateTestDesc("BSUT could not initiated Digital Ping, verify capture and re-run if required.");
                                qITest.AddTest(qiTest);
                            }
                        }
                        else
                        {
                            qiTest.UpdateTestResult(TestResult.FAIL);
                            qiTest.UpdateTestDesc("BSUT could not initiated Digital Ping, verify capture and re-run if required.");
                            qITest.AddTest(qiTest);

                        }
                    }
                    else
                    {
                        missingMsgTypes.AddRange(expectedMsgTypes);
                        ObjComm.objhelper.Updatemissingpackettotestcase(qITest, missingMsgTypes);
                    }
                }
                else
                {
                    // An empty helper list means no capture happened, so the outer result itself
                    // becomes INCOMPLETE.
                    qITest.UpdateTestResult(TestResult.INCOMPLETE);
                    qITest.UpdateTestDesc("Tester unable to run the test case, verify setup and re-run");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so qITest keeps whatever was written
                // before the fault.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TD_5_3_2_2_Digital_Ping_no_Response-> ValidateTest()" + ex);
            }

            return status;

        }

       
        /// <summary>
        /// Builds the wait list for automatic mode: one element expecting
        /// CP_DIGITAL_PING_RESPONSE_DETECTED. Its texts are what the tester shows while the message
        /// is received or still missing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> lst_StatusMsg = new List<StatusMessageElement>();

            StatusMessageElement sd = new StatusMessageElement(MsgType.CP_DIGITAL_PING_RESPONSE_DETECTED, false, 1);
            sd.strReceivedExpData = "Tester enabled Digital ping Phase.";
            sd.strNotreceivedExpData = "Tester yet to be in Digital Ping Phase!";
            lst_StatusMsg.Add(sd);

     
            return new StatusMessage(lst_StatusMsg, 3);
        }
    }
}
