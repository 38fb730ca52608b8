/*
 * Runs a foreign object detection power-transfer test with a MobileHoTypeA2 coil and grades it
 * directly from the tester's streamed assertion messages. When the case is selected,
 * ExecuteTestcase starts the streaming service, calls RunFOD, stores the updated messages in a
 * validation helper and stops the service. RunFOD walks the operator through removing and placing
 * the coil, configures the loads and the FOD duration, starts the FO detection section and waits.
 * It then slices off the assertion messages that arrived since iFWmsgCount. A FOD_BarHit plus an
 * RPP_Timeout, an RPP_Timeout alone, or neither of them each lead to their own timing rule and
 * verdict.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AppFrameWork;
using System.Windows.Forms;
using TeldeVio;
using TelroTra;



namespace QiDataModel.QITestCasesV_1_3_D4.InPowerTransferTests
{
    public class TD_10_2_1_Test_25 : QiDataModel.QITestCases.iTestCase
    {

        #region Private Members

        /// <summary>
        /// private member for m_ObjComm class
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        /// <summary>
        /// Private member of testcase class
        /// </summary>
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Index into m_StrmSrv.FWAserMsgList where the current run's messages begin.
        /// ExecuteTestcase resets it to 0, and RunFOD moves it to the end of the list after
        /// slicing, so a later RunFOD call sees only newer messages.
        /// </summary>
        int iFWmsgCount = 0;

        /// <summary>
        /// Incremented once on each RunFOD call.
        /// </summary>
        int icount = 0;


        #endregion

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
        /// <summary>
        /// Public member class for accessing m_ObjComm private class
        /// </summary>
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
            { return _qivalidation; }
            set { _qivalidation = value; }
        }


        #region Constructor

        public TD_10_2_1_Test_25()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();// Save Object of Communication Module.
            _qivalidation = new List<QIvalidationhelper>();

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// ExecuteTestcase is execution thread for the QiMonitor application.
        /// Which is responsible for executing Testcase and collecting steaming messages.
        /// </summary>
        public bool ExecuteTestcase()
        {
            #region "Local Variables"
            bool ret = false;
            #endregion

            // An unselected case returns false without starting the service, and its result object
            // is left unchanged.
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.Start_Service(testCase.TestId);

                #region FOD Test
                // Resetting the marker makes RunFOD slice the assertion list from its first entry.
                iFWmsgCount=0;
                ModuleHelper.IsSkip_testCase = false;
                RunFOD(1000, testCase.TestResultObject);
                // The helper is stored after RunFOD, so it holds the messages gathered during the
                // whole FOD run.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE,CoilType.MobileHoTypeA2));
                ObjComm.Stop_Service(testCase.TestId.ToString());
                #endregion
            }

            // ret is never changed here, so the call reports false whatever RunFOD recorded; the
            // verdict is kept in TestResultObject.
            return (ret);
        }

        public bool ValidateTest()
        {
            bool ret = false;
            return (ret);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Drives one FOD run and writes PASS, FAIL or INCOMPLETE with a description into
        /// qITestResult. The returned ret is never set, so callers must read the result object.
        /// dmaxcurrent_mA only configures the maximum load; the grading below compares against a
        /// fixed 1000.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult)
        {
            bool ret = false;
            double current = 0;
            try
            {
                #region "Coil Selection"
                icount = icount + 1;

                FWAppObj.FWHost.ShowMessage("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                // Previous test state is cleared before the coil is selected, with 30 ms and 20 ms
                // pauses between the tester commands.
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.MobileHoTypeA2);
                System.Threading.Thread.Sleep(20);
                #endregion
                #region "Configure FOD Test"

                // These settings go into static fields, so they stay in effect after this test
                // case; they are set before StartTestCase_V_1_3 is called.
                QIHelper.IsFODTestEnabled = true;
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                #endregion
                #region "Start Test case"
                // The test section starts while the coil is off the base station, and the operator
                // is asked to place it only afterwards.
                ObjComm.StartTestCase_V_1_3(1, CoilType.MobileHoTypeA2, SectionID.FO_DETECTION_TEST);
                //now place the test case
                FWAppObj.FWHost.ShowMessage("Place the Coil on base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                #endregion
                #region "5 Minutes Delay Message"
                // Waits under the 5-minute timing parameter, starting from iFWmsgCount, so the
                // streamed assertion list holds the run's messages before slicing.
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._5_MinutesDelay, iFWmsgCount, null, 60 
                    ,true
                    );
                #endregion

                // Takes only the entries added since the marker. Example: with a marker of 0 and
                // 42 entries, entries 0 to 41 are taken and the marker becomes 42.
                var listAssmersionMsgs = ObjComm.m_StrmSrv.FWAserMsgList.GetRange(iFWmsgCount, ObjComm.m_StrmSrv.FWAserMsgList.Count - iFWmsgCount);
                iFWmsgCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;

                // Find returns the first match, so only the earliest FOD_BarHit and the earliest
                // RPP_Timeout in the slice are used.
                var fodpower = listAssmersionMsgs.Find(x => x.testStatus == TestStatus.FOD_BarHit);
                var removed = listAssmersionMsgs.Find(x => x.testStatus == TestStatus.RPP_Timeout);

                if (fodpower != null && removed!=null)
                {
                    // Walks backwards from just before the FOD hit to the nearest QINorStat
                    // message, which is the last load status before the hit; iMsgInd indexes the
                    // full list, not the slice.
                    int runcount = fodpower.iMsgInd - 1;

                    for (; runcount > 0; runcount--)
                    {
                        if ((int)ObjComm.m_StrmSrv.FWAserMsgList[runcount].msgType == (int)MsgType.QINorStat)
                        {
                            current = ObjComm.m_StrmSrv.FWAserMsgList[runcount].EloadValue;
                            // Uses exact equality against 1000.0, so a load of 999.9 takes the
                            // FAIL branch. PASS is written first and is overwritten by FAIL if the
                            // load was held under 60. Example: a stop time of 100 and a FOD hit at
                            // 150 give 50 < 60, so FAIL.
                            if (current == (1000.0))
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("TPR switched to target Load Power level", -1);
                                if (fodpower.dStartTime - ObjComm.m_StrmSrv.FWAserMsgList[runcount].dStopTime < 60)
                                {
                                    qITestResult.UpdateTestResult(TestResult.FAIL);
                                    qITestResult.UpdateTestDesc($"Power Transmitter unable to operate in target Load Power level for at least 1 minute.", -1);
                                }
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("BSUT Unable to regulate or removed power signal at " + current.ToString() + " mA, Expected Target power is 5W.", -1);
                            }
                            // The first QINorStat found ends the method; if none exists before the
                            // hit, the loop ends with no result written.
                            return (ret);
                        }
                    }
                }
                else if (removed != null)
                {
                    // Searches the whole FWAserMsgList, not the slice, for the first message with
                    // a 1000 load.
                    var forceTransmitMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.EloadValue == 1000);
                    if (forceTransmitMsg != null)
                    {
                        // The end time comes from the first REMOVELOADSTATUS after that load, or
                        // else from the newest ControlError in QiMsgList; -1 marks that neither
                        // was found.
                        var TTP = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.dStartTime > forceTransmitMsg.dStartTime && x.msgType==MsgType.REMOVELOADSTATUS);
                        QIMsg lastcontrolError = null;
                        double stopTime = -1d;
                        if (TTP == null)
                        {
                            // Scans from the newest entry down to index 1 and stops at the first
                            // ControlError.
                            for (int i = ObjComm.m_StrmSrv.QiMsgList.Count - 1; i > 0; i--)
                            {
                                if (ObjComm.m_StrmSrv.QiMsgList[i].msgType == MsgType.ControlError)
                                {
                                    lastcontrolError = ObjComm.m_StrmSrv.QiMsgList[i];
                                    stopTime = lastcontrolError.dStopTime;
                                    break;
                                }
                            }
                        }
                        else
                            stopTime = TTP.dStopTime;

                        if (stopTime > 0)
                        {
                            // Example: load applied at 20 and power kept until 95 gives 75 > 60,
                            // so PASS; kept until 70 gives 50, so FAIL.
                            double timeTaken = stopTime - forceTransmitMsg.dStartTime;
                            if (timeTaken>60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("Power Transmitter Product does not remove the Power Signal", -1);
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("Power Transmitter removed power signal unexpectedly with in 1 min", -1);
                            }
                        }
                        else
                        {
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc("Power Transmitter removed power signal unexpectedly", -1);
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.FAIL);
                        qITestResult.UpdateTestDesc($"Power Transmitter removed power signal before 1000mA, Expected Target power is 5W.", -1);
                    }
                }
                else
                {
                    // Reached when no RPP_Timeout exists, including when a FOD_BarHit appears on
                    // its own.
                    qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                    qITestResult.UpdateTestDesc("Testcase encountered unexpected error, please re-run again", -1);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged under a ValidateTest label and swallowed, leaving whatever
                // result was already written.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return (ret);
        }//RunFOD:End

        #endregion
    }//End:Class
}
