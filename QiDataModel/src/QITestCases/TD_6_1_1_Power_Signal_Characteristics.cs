/*
 * Runs a power-signal test on a receiver across four tester coils (SMALL, Medium, Large, Kitchen)
 * and grades, for each coil, the operating frequency of the AC power signal and the rectified
 * voltage the receiver reaches. ExecuteTestcase starts the comm service and takes each coil
 * through start-transmission and capture steps. For each coil it captures, it stores the Qi
 * packets and tester assertion messages as one QIvalidationhelper, in coil order. In manual mode
 * each coil is graded right away; in automatic mode ValidateTest grades the stored helpers
 * afterwards. ValidateSubtest grades one coil, adding a frequency subresult and a voltage
 * subresult to the result object it is given, so ExecuteTestcase must run before ValidateTest.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

using AppFrameWork;
using TeldeVio;
using TelroTra;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// The comm object and the helper list, both set up in the constructor, are the state that
    /// ExecuteTestcase writes and that ValidateTest and ValidateSubtest read.
    /// </summary>
    public class TD_6_1_1_Power_Signal_Characteristics : iTestCase
    {
        /// <summary>
        /// Comm object from GetTesterCommCfgObject; it drives the tester, waits for messages, and
        /// exposes the stream service and the objhelper lookups used when grading.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Test definition and result holder; it must be assigned through testCase before
        /// ExecuteTestcase, because TestId and TestResultObject are read at once and again when the
        /// service is stopped.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One helper per coil whose capture step returned true, appended in the order SMALL,
        /// Medium, Large, Kitchen; a coil that returns false adds nothing, so later coils move down
        /// one index.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }

        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        /// <summary>
        /// Starts with an empty helper list, so ValidateTest sees Count 0 and records a failure
        /// unless at least one capture succeeds.
        /// </summary>
        public TD_6_1_1_Power_Signal_Characteristics()
        {
            // Create Instance of Comm Class to Control Proto Object
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            //create instance of QIvalidation
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Runs the capture sequence for all four coils. It returns false on every path; the
        /// outcome goes into TestResultObject and the helper list instead. Any exception is logged
        /// and ends the run, and the service is still stopped afterwards.
        /// </summary>
        public bool ExecuteTestcase()
        {
            //default value
            bool iReturn = false;
            // One try block covers all four coils, so an exception in one coil skips the coils
            // after it but not the Stop_Service call below.
            try
            {
                //Start FW App service thread to capture/analyst Proto messages
                m_ObjComm.Start_Service(testCase.TestId.ToString(),
                                        false);

                // The whole test is gated on the selection flag, and each coil block below checks
                // the same flag again.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    #region Coil 1
                    //Update user Instructions                    
                    string sMsg = "Monitor Picoscope application for Rectified Voltage and Operating Frequency excatly after 40ms of BSUT Digital Ping.," + Environment.NewLine +
                                  "Update Measured values.";
                    string strMsg_to_run = "Update Measured Rectified Voltage values ";
                    //Optional
                    double dRefVolt = 0, dOPT = 0, dMeasFreq = -1;

                    //Start Test Case       

                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        //Start Test Case
                        m_ObjComm.StartTestCase_V_1_3(1, CoilType.SMALL, SectionID.S_6__1_Power_Signal_Characteristics);

                        //Allow tester to identify power signal
                        m_ObjComm.Pol_UserInteractions(TestAction.StartTransmitionAndProceed, CoilType.SMALL, true);
                        // The wait shows the status message from AddStatusMsgs, which tells the
                        // operator whether the tester has reported the operating frequency yet,
                        // before capture is requested.
                        m_ObjComm.WaitFor(500, null, false, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        //Capture Test-01
                        bool bvalidate = m_ObjComm.Pol_UserInteractions(TestAction.CaptureAndStop, CoilType.SMALL, true);
                        // When the capture step returns false, this coil stores no helper and
                        // records no result.
                        if (bvalidate)
                        {
                            //Execution completed go for validation
                            if (ModuleHelper.IsManualMode)
                            {
                                // manual mode  update the measured values
                            }
                            else
                            {
                                // In automatic mode, waits for valid messages and then searches
                                // the stream service's assertion list, from index 0, for a
                                // frequency message. Only the null test on the result is used
                                // here.
                                m_ObjComm.waitforvalidMsgs(10, 60, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                AssersionMsg assmsg = m_ObjComm.objhelper.GetFrequencymsg(m_ObjComm.m_StrmSrv.FWAserMsgList, 0, out dMeasFreq);
                                // No frequency assertion: the operator is asked to reseat the coil
                                // and the wait runs once more. The flow then goes on to store the
                                // helper whatever the second wait finds.
                                if (assmsg == null)
                                {
                                    //BSUT could not detect tester freq. ask user to remove and replace the coil
                                    FWAppObj.FWHost.ShowMessage("Please remove the coil and wait for 5 sec and Place the coil then Click OK.",
                                                               ModuleHelper.AppName,
                                                               MessageBoxButtons.OK,
                                                               MessageBoxIcon.Asterisk,
                                                               MessageBoxDefaultButton.Button1,
                                                               MessageBoxOptions.DefaultDesktopOnly,
                                                               true);
                                    m_ObjComm.waitforvalidMsgs(10, 60, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                }
                            }

                            // Packs the messages from Getupdatedmsgs with the subtest enum and
                            // this coil; ValidateSubtest later reads qIMsgs and FWassersionMsgs
                            // from this object.
                            qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), testCase.TestResultObject.m_SubtestEnum, CoilType.SMALL));
                            //update results
                            if (ModuleHelper.IsManualMode)
                            {
                                //update manual mode user values
                                QITestResult subtest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_3a);
                                // validate test case
                                ValidateSubtest(subtest, qIvalidationhelpers[0], qIvalidationhelpers[0].coilType_TPR, dOPT, dRefVolt);
                                // Copies the Test_3a grade, set by the ValidateSubtest call just
                                // above, to the overall result. Find returns null when TestList
                                // has no Test_3a entry; reading TestResult then throws and the
                                // outer catch ends the run.
                                testCase.TestResultObject.UpdateTestResult(subtest.TestResult);
                            }
                        }
                    }
                    #endregion Coil 1

                    #region Coil 2
                    // Medium coil: the same steps as the small coil, with the capture and the
                    // stored helper tagged Medium.
                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        //Start Test Case
                        m_ObjComm.StartTestCase_V_1_3(1, CoilType.Medium, SectionID.S_6__1_Power_Signal_Characteristics);

                        //Allow tester to identify power signal
                        m_ObjComm.Pol_UserInteractions(TestAction.StartTransmitionAndProceed, CoilType.SMALL, true);
                        m_ObjComm.WaitFor(500, null, false, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        //Capture Test-01
                        bool bvalidate = m_ObjComm.Pol_UserInteractions(TestAction.CaptureAndStop, CoilType.Medium, true);
                        if (bvalidate)
                        {
                            //Execution completed go for validation

                            if (ModuleHelper.IsManualMode)
                            {
                                // manual mode  update the measured values
                            }
                            else
                            {
                                m_ObjComm.waitforvalidMsgs(10, 60, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                AssersionMsg assmsg = m_ObjComm.objhelper.GetFrequencymsg(m_ObjComm.m_StrmSrv.FWAserMsgList, 0, out dMeasFreq);
                                if (assmsg == null)
                                {
                                    //BSUT could not detect tester freq. ask user to remove and replace the coil
                                    FWAppObj.FWHost.ShowMessage("Please remove the coil and wait for 5 sec and Place the coil then Click OK.",
                                                               ModuleHelper.AppName,
                                                               MessageBoxButtons.OK,
                                                               MessageBoxIcon.Asterisk,
                                                               MessageBoxDefaultButton.Button1,
                                                               MessageBoxOptions.DefaultDesktopOnly,
                                                               true);
                                    m_ObjComm.waitforvalidMsgs(10, 60, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                }
                            }

                            // This is index 1 only when the small coil's capture also stored a
                            // helper.
                            qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), testCase.TestResultObject.m_SubtestEnum, CoilType.Medium));

                            //update results
                            if (ModuleHelper.IsManualMode)
                            {
                                //update manual mode user values
                                QITestResult subtest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_3b);
                                // Manual grading reads index 1. If the small capture stored
                                // nothing, the list holds one entry here, the indexer throws, and
                                // the outer catch logs the error and ends the run.
                                ValidateSubtest(subtest, qIvalidationhelpers[1], qIvalidationhelpers[1].coilType_TPR, dOPT, dRefVolt);
                                testCase.TestResultObject.UpdateTestResult(subtest.TestResult);
                            }
                        }
                    }
                    #endregion Coil 2

                    #region Coil 3
                    // Large coil: the same steps as before, plus an extra 500 wait before
                    // transmission starts.
                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        m_ObjComm.StartTestCase_V_1_3(1, CoilType.Large, SectionID.S_6__1_Power_Signal_Characteristics);
                        //Allow tester to identify power signal
                        m_ObjComm.WaitFor(500, null, false);
                        m_ObjComm.Pol_UserInteractions(TestAction.StartTransmitionAndProceed, CoilType.SMALL, true);
                        m_ObjComm.WaitFor(500, null, false, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        //Capture Test-01
                        bool bvalidate = m_ObjComm.Pol_UserInteractions(TestAction.CaptureAndStop, CoilType.Large, true);
                        if (bvalidate)
                        {
                            //Execution completed go for validation

                            if (ModuleHelper.IsManualMode)
                            {
                                // manual mode  update the measured values
                            }
                            else
                            {
                                m_ObjComm.waitforvalidMsgs(10, 60, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                AssersionMsg assmsg = m_ObjComm.objhelper.GetFrequencymsg(m_ObjComm.m_StrmSrv.FWAserMsgList, 0, out dMeasFreq);
                                if (assmsg == null)
                                {
                                    //BSUT could not detect tester freq. ask user to remove and replace the coil
                                    FWAppObj.FWHost.ShowMessage("Please remove the coil and wait for 5 sec and Place the coil then Click OK.",
                                                               ModuleHelper.AppName,
                                                               MessageBoxButtons.OK,
                                                               MessageBoxIcon.Asterisk,
                                                               MessageBoxDefaultButton.Button1,
                                                               MessageBoxOptions.DefaultDesktopOnly,
                                                               true);
                                    m_ObjComm.waitforvalidMsgs(10, 60, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                }
                            }

                            // This is index 2 only when both earlier coils stored helpers.
                            qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), testCase.TestResultObject.m_SubtestEnum, CoilType.Large));

                            //update results
                            if (ModuleHelper.IsManualMode)
                            {
                                //update manual mode user values
                                QITestResult subtest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_3c);
                                // Manual grading of Test_3c reads index 2; a shorter list throws
                                // and the outer catch ends the run.
                                ValidateSubtest(subtest, qIvalidationhelpers[2], qIvalidationhelpers[2].coilType_TPR, dOPT, dRefVolt);
                                testCase.TestResultObject.UpdateTestResult(subtest.TestResult);
                            }
                        }
                    }
                    #endregion Coil 3

                    #region coil 4
                    // Kitchen coil: the same steps as the large coil, including the extra wait
                    // before transmission.
                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        //Start Test Case
                        m_ObjComm.StartTestCase_V_1_3(1, CoilType.Kitchen, SectionID.S_6__1_Power_Signal_Characteristics);

                        //Allow tester to identify power signal
                        m_ObjComm.WaitFor(500, null, false);
                        m_ObjComm.Pol_UserInteractions(TestAction.StartTransmitionAndProceed, CoilType.SMALL, true);
                        m_ObjComm.WaitFor(500, null, false, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        //Capture Test-01
                        bool bvalidate = m_ObjComm.Pol_UserInteractions(TestAction.CaptureAndStop, CoilType.Kitchen, true);
                        if (bvalidate)
                        {
                            //Execution completed go for validation
                            if (ModuleHelper.IsManualMode)
                            {
                                // manual mode  update the measured values
                            }
                            else
                            {
                                m_ObjComm.waitforvalidMsgs(10, 60, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                AssersionMsg assmsg = m_ObjComm.objhelper.GetFrequencymsg(m_ObjComm.m_StrmSrv.FWAserMsgList, 0, out dMeasFreq);
                                if (assmsg == null)
                                {
                                    //BSUT could not detect tester freq. ask user to remove and replace the coil
                                    FWAppObj.FWHost.ShowMessage("Please remove the coil and wait for 5 sec and Place the coil then Click OK.",
                                                               ModuleHelper.AppName,
                                                               MessageBoxButtons.OK,
                                                               MessageBoxIcon.Asterisk,
                                                               MessageBoxDefaultButton.Button1,
                                                               MessageBoxOptions.DefaultDesktopOnly,
                                                               true);
                                    m_ObjComm.waitforvalidMsgs(10, 60, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                }
                            }

                            // This is index 3 only when all three earlier coils stored helpers.
                            qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), testCase.TestResultObject.m_SubtestEnum, CoilType.Kitchen));

                            //update results
                            if (ModuleHelper.IsManualMode)
                            {
                                //update manual mode user values
                                QITestResult subtest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_3d);
                                // Manual grading of Test_3d reads index 3; a shorter list throws
                                // and the outer catch ends the run.
                                ValidateSubtest(subtest, qIvalidationhelpers[3], qIvalidationhelpers[3].coilType_TPR, dOPT, dRefVolt);
                                testCase.TestResultObject.UpdateTestResult(subtest.TestResult);
                            }
                        }
                    }
                    #endregion coil 4
                    // A last wait after the final coil, before the service is stopped.
                    m_ObjComm.WaitFor(500, null, false);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the test id and not rethrown, so the caller sees
                // the normal false return.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString() + " :  _ " + ex);
            }
            // Runs after normal completion and after a caught exception, because the catch does
            // not rethrow.
            m_ObjComm.Stop_Service(testCase.TestId.ToString());
            return iReturn;
        }

        /// <summary>
        /// Grades the stored helpers, in automatic mode only; in manual mode it does nothing, since
        /// ExecuteTestcase already graded each coil. It returns false on every path.
        /// </summary>
        public bool ValidateTest()
        {
            bool bValidate = false;
            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means no coil's capture step succeeded, so the test is marked FAIL
                // with a description.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only indices 0 to 3 have a branch, and any further entries are skipped. The
                    // branches differ only in the index. The voltage limits come from each
                    // helper's own coilType_TPR, so a helper is graded against its own coil even
                    // when earlier coils are missing and the list is shifted.
                    for (int i = 0; i < qIvalidationhelpers.Count; i++)
                    {
                        #region small Coil
                        if (i == 0)
                        {
                            // In automatic mode ValidateSubtest takes the frequency from the
                            // assertion message and the voltage from RT data, so these -1 values
                            // are not read.
                            double Operatingfreq = -1, mreasurevoltage = -1;
                            // Subresults go straight onto TestResultObject, not onto a TestList
                            // entry as in manual mode. The frequency and voltage subresults of all
                            // coils therefore build up on the same object.
                            QITestResult subtest = testCase.TestResultObject;
                            ValidateSubtest(subtest, qIvalidationhelpers[i], qIvalidationhelpers[i].coilType_TPR, mreasurevoltage, Operatingfreq);
                            // subtest is TestResultObject itself, so this passes the object's
                            // current TestResult back to its own UpdateTestResult.
                            testCase.TestResultObject.UpdateTestResult(subtest.TestResult);
                        }
                        #endregion small coil

                        #region medium coil
                        if (i == 1)
                        {
                            double Operatingfreq = -1, mreasurevoltage = -1;
                            QITestResult subtest = testCase.TestResultObject;
                            ValidateSubtest(subtest, qIvalidationhelpers[i], qIvalidationhelpers[i].coilType_TPR, mreasurevoltage, Operatingfreq);
                            testCase.TestResultObject.UpdateTestResult(subtest.TestResult);
                        }
                        #endregion medium coil

                        #region large coil
                        if (i == 2)
                        {
                            double Operatingfreq = -1, mreasurevoltage = -1;
                            QITestResult subtest = testCase.TestResultObject;
                            ValidateSubtest(subtest, qIvalidationhelpers[i], qIvalidationhelpers[i].coilType_TPR, mreasurevoltage, Operatingfreq);
                            testCase.TestResultObject.UpdateTestResult(subtest.TestResult);
                        }
                        #endregion large coil

                        #region kitchen coil
                        if (i == 3)
                        {
                            double Operatingfreq = -1, mreasurevoltage = -1;
                            QITestResult subtest = testCase.TestResultObject;
                            ValidateSubtest(subtest, qIvalidationhelpers[i], qIvalidationhelpers[i].coilType_TPR, mreasurevoltage, Operatingfreq);
                            testCase.TestResultObject.UpdateTestResult(subtest.TestResult);
                        }
                        #endregion kitchen coil
                    }
                }
                else
                {
                    //Could not capture messages
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    // The same FAIL path applies whether the capture steps returned false or
                    // ExecuteTestcase ended early.
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return bValidate;
        }
        /// <summary>
        /// Grades one coil. It finds the receiver's PowerSignalProperties packet, finds the
        /// tester's frequency assertion after it, checks the frequency against the transmitter-type
        /// limits, and checks the rectified voltage against the coil's limits. Manual mode takes
        /// the frequency from doperFreq and the voltage from dRefVolt; automatic mode reads them
        /// from the assertion and the RectMeasured channel. It returns false on every path; results
        /// are added to qITestResult.
        /// </summary>
        public bool ValidateSubtest(QITestResult qITestResult, QIvalidationhelper QIpacketcollector, CoilType coilType, double dRefVolt = -1, double doperFreq = -1)
        {
            bool bvalidate = false;
            try
            {
                //Start Subtest Results
                QITestResult sTest1 = new QITestResult("TD_6_1_1 : Measure F(op) of AC signal ", 1);
                // The coil type is part of the voltage subresult's name, so the four coils'
                // entries can be told apart on a shared result object.
                QITestResult sTest2 = new QITestResult("TD_6_1_1 : Measure V(r) of DC signal #" + coilType.ToString(), 2);
                //Get Qi Packets
                List<QIMsg> qIMsgs = QIpacketcollector.qIMsgs;
                List<AssersionMsg> FWassersionMsgs = QIpacketcollector.FWassersionMsgs;
                // The iMsgInd of this receiver-side packet is where the frequency search below
                // starts.
                QIMsg DigitalPingQi = m_ObjComm.objhelper.GetQImessage(qIMsgs, msgType: MsgType.PowerSignalProperties, msgCategory: MsgCategory.RX_MSG);
                // Without that packet, only an INCOMPLETE frequency subresult is added and the
                // voltage is not graded.
                if (DigitalPingQi != null)
                {
                    #region Frequency
                    // -1 is the not-measured value for the frequency and for the time of the
                    // frequency message.
                    double operfreq = -1;
                    AssersionMsg assmsg = null;
                    double fretime = -1;
                    if (ModuleHelper.IsManualMode)
                        operfreq = doperFreq;
                    // Looked up in both modes: the message's time is where the readings are
                    // reported, and in automatic mode where the voltage is sampled.
                    assmsg = m_ObjComm.objhelper.GetFrequencymsg(FWassersionMsgs, DigitalPingQi.iMsgInd, out fretime);

                    // Without the assertion nothing can be graded, even in manual mode. The method
                    // adds a FAIL and returns before the voltage step, so no voltage subresult is
                    // added for this coil.
                    if (assmsg == null)
                    {
                        sTest1.UpdateTestResult(TestResult.FAIL);
                        sTest1.UpdateTestDesc("Tester Failed to measure Frequency, Verify signal and re-run if required", -1);
                        qITestResult.AddTest(sTest1);
                        return false;
                    }
                    // In automatic mode the frequency is the assertion's kHz reading, replacing
                    // -1.
                    if (!ModuleHelper.IsManualMode)
                        operfreq = assmsg.F_operatingFreq_KHz;

                    // A frequency still at -1 fails, and this includes a manual call that leaves
                    // doperFreq at its default.
                    if (operfreq == -1)
                    {
                        sTest1.UpdateTestResult(TestResult.FAIL);
                        sTest1.UpdateTestDesc("Tester Failed to measure Frequency, Verify signal and re-run if required", -1);
                        qITestResult.AddTest(sTest1);
                        return false;
                    }
                    //Check if tester generated valid frequency
                    if (operfreq > m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue && operfreq < m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue)
                        sTest1.UpdateTestResult(TestResult.PASS);
                    else
                        sTest1.UpdateTestResult(TestResult.INCOMPLETE);

                    // The range check above is exclusive: a value equal to dMinvalue or dmaxvalue,
                    // or outside them, is INCOMPLETE rather than FAIL. The "###.##" format prints
                    // 127.456 as 127.46 and 0.5 as .5.
                    sTest1.UpdateTestDesc("Transmitter Operating Frequency is : " + operfreq.ToString("###.##") + "KHz" + ", Limit[" + m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue.ToString() + " KHz ~" + m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue.ToString() + " KHz" + "]" + ". Measured at " + ModuleHelper.FormatTime(assmsg.dStartTime, Units._Second), -1);
                    // The frequency subresult is added before the voltage one, so each graded coil
                    // adds frequency first and then voltage.
                    qITestResult.AddTest(sTest1);
                    #endregion Frequency

                    #region Rectified Pin volatge
                    // -1 stays the value only if neither branch below assigns one.
                    double reguPinVolt = -1;
                    // Manual mode uses the value passed in. Automatic mode averages the
                    // RectMeasured channel, passing the frequency message's time fretime and 0.01.
                    if (ModuleHelper.IsManualMode)
                        reguPinVolt = dRefVolt;
                    else
                        reguPinVolt = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ChannelRTDataEnum.RectMeasured, fretime, 0.01);
                    // The bounds are inclusive. SMALL, Medium and Kitchen accept 3 V to 9 V and
                    // Large accepts 3 V to 15 V: 9.0 V passes for SMALL, 9.01 V fails, and 12 V
                    // passes only for Large. For any other coil type, sTest2 is added with no
                    // result or description set.
                    if (coilType == CoilType.SMALL)
                    {
                        if (reguPinVolt < 3.00 || reguPinVolt > 9.00)
                        {
                            sTest2.UpdateTestResult(TestResult.FAIL);
                            sTest2.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(reguPinVolt, Units.Null) + "Measured at " + ModuleHelper.FormatTime(assmsg.dStartTime, Units._Second), -1);
                        }
                        else
                        {
                            sTest2.UpdateTestResult(TestResult.PASS);
                            sTest2.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(reguPinVolt, Units.Null) + "Measured at " + ModuleHelper.FormatTime(assmsg.dStartTime, Units._Second), -1);
                        }
                    }
                    else if (coilType == CoilType.Medium)
                    {
                        if (reguPinVolt < 3.00 || reguPinVolt > 9.00)
                        {
                            sTest2.UpdateTestResult(TestResult.FAIL);
                            sTest2.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(reguPinVolt, Units.Null) + "Measured at " + ModuleHelper.FormatTime(assmsg.dStartTime, Units._Second), -1);
                        }
                        else
                        {
                            sTest2.UpdateTestResult(TestResult.PASS);
                            sTest2.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(reguPinVolt, Units.Null) + "Measured at " + ModuleHelper.FormatTime(assmsg.dStartTime, Units._Second), -1);
                        }
                    }
                    else if (coilType == CoilType.Large)
                    {
                        if (reguPinVolt < 3.00 || reguPinVolt > 15.00)
                        {
                            sTest2.UpdateTestResult(TestResult.FAIL);
                            sTest2.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 15V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(reguPinVolt, Units.Null) + "Measured at " + ModuleHelper.FormatTime(assmsg.dStartTime, Units._Second), -1);
                        }
                        else
                        {
                            sTest2.UpdateTestResult(TestResult.PASS);
                            sTest2.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 15V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(reguPinVolt, Units.Null) + "Measured at " + ModuleHelper.FormatTime(assmsg.dStartTime, Units._Second), -1);
                        }
                    }
                    else if (coilType == CoilType.Kitchen)
                    {
                        if (reguPinVolt < 3.00 || reguPinVolt > 9.00)//(3 to 9)
                        {
                            sTest2.UpdateTestResult(TestResult.FAIL);
                            sTest2.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(reguPinVolt, Units.Null) + "Measured at " + ModuleHelper.FormatTime(assmsg.dStartTime, Units._Second), -1);
                        }
                        else
                        {
                            sTest2.UpdateTestResult(TestResult.PASS);
                            sTest2.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(reguPinVolt, Units.Null) + "Measured at " + ModuleHelper.FormatTime(assmsg.dStartTime, Units._Second), -1);
                        }
                    }
                    // Added whichever coil branch ran.
                    qITestResult.AddTest(sTest2);
                    #endregion Rectified Pin volatge
                }
                else
                {
                    //mark as failed 
                    sTest1.UpdateTestResult(TestResult.INCOMPLETE);
                    // Reached when there is no PowerSignalProperties packet; the result is
                    // INCOMPLETE, not FAIL.
                    sTest1.UpdateTestDesc("BSUT could not initiated Digital Ping, verify capture and re-run if required.", -1);
                    qITestResult.AddTest(sTest1);
                }
            }
            catch (Exception ex)
            {
                // The log names the test id and the coil; subresults added before the exception
                // stay on qITestResult.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString() + coilType.ToString() + " _ " + ex);
            }
            return bvalidate;
        }

        /// <summary>
        /// Finds the first PowerSignalProperties packet that is immediately followed by a
        /// CommunicationsBSData packet at least 0.042 later. It then samples RectMeasured 0.040
        /// after that packet's stop time. It returns -1 with time 0 when no pair qualifies.
        /// </summary>
        private double dValidateRectifiedVoltage(List<QIMsg> qIMsgs, out double dmeasuredTime)
        {
            double dvalue = -1;
            dmeasuredTime = 0;
            // Because the loop stops at Count - 1, i + 1 is always a valid index; a list with zero
            // or one packet runs no iterations and returns -1.
            for (int i = 0; i < qIMsgs.Count - 1; i++)
            {
                if (qIMsgs[i].msgType == MsgType.PowerSignalProperties)
                {
                    if ((i + 1) < qIMsgs.Count)
                    {
                        if (qIMsgs[i + 1].msgType == MsgType.CommunicationsBSData)
                        {
                            // The gap runs from this packet's start to the next packet's stop. For
                            // example, start 2.000 and stop 2.045 give 0.045, which qualifies;
                            // stop 2.030 gives 0.030, and the search goes on.
                            double dstarttime = qIMsgs[i + 1].dStopTime - qIMsgs[i].dStartTime;
                            if (dstarttime >= 0.042)
                            {
                                // Samples with 0.001 as the last argument, where ValidateSubtest
                                // passes 0.01.
                                dvalue = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ChannelRTDataEnum.RectMeasured, qIMsgs[i].dStopTime + 0.040, 0.001);
                                dmeasuredTime = qIMsgs[i].dStopTime + 0.040;
                                // The first qualifying pair wins, and later pairs are not
                                // examined.
                                break;
                            }
                        }
                    }
                }
            }
            return dvalue;
        }

        /// <summary>
        /// Builds a new status descriptor on each call, with one element watching for
        /// FWAsserMsg2012. Its two texts are shown while the frequency is received or not yet
        /// received. Every wait in ExecuteTestcase uses it.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statMsgs = new List<StatusMessageElement>();
            StatusMessageElement statWait = new StatusMessageElement(MsgType.FWAsserMsg2012, true, 1);
            statWait.strReceivedExpData = "Tester measured Operating Frequency.";
            statWait.strNotreceivedExpData = "Tester yet to measure Operating Frequency, please adjust the coil !";
            statMsgs.Add(statWait);
            // The count passed with the list matches its one element.
            return new StatusMessage(statMsgs, 1);
        }
    }
}
