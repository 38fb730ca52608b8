/*
 * Drives a scope capture of the exchange between the tester and the transmitter, then grades the
 * saved waveform against three modulation limits. ExecuteTestcase captures only for the Base power
 * profile, a selected test and a connected scope. It sets the packet trigger, picks the coil,
 * starts the service, waits for the configuration message and saves the capture, leaving the file
 * path in outloaction. ValidateTest reads that path, so it must run afterwards; it derives
 * cycle-length difference and two frequency deviations from the waveform and attaches three
 * sub-results. Any other profile is marked PASS with a not-applicable note and nothing is
 * captured.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// <para>Test Case Number : TD_5_2_2.Test </para>
    /// <para>Test Name        : Modulation Parameter Compliance ⎯ Transmitter Communication Modulation</para>
    /// </summary>
    public class TD_5_2_2_Test_MP_TX_COM_MOD_TC2 : iTestCase
    {

        #region "Class Variables"
        /// <summary>
        /// Obtained in the constructor from GetTesterCommCfgObject(false). Every tester, scope and
        /// service call in this class goes through it, either directly or through the ObjComm
        /// property.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Gets one entry per capture run, holding the messages received during that run and the
        /// coil used.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Path of the saved waveform. ExecuteTestcase sets it, from SaveSignal or from the
        /// manual-copy location, and ValidateTest reads it, so validation can only find a file
        /// after a capture run.
        /// </summary>
        private string outloaction = "";
        #endregion

        #region "Class Properties"
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        #endregion

        #region "Class Constructor"
        public TD_5_2_2_Test_MP_TX_COM_MOD_TC2()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region "Public Methods"
        /// <summary>
        /// Always returns false; the outcome is carried in testCase.TestResultObject, the stored
        /// messages and the waveform file. Nothing is captured unless the test is selected and the
        /// scope reports a connection.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool brtn = false;
            if (QIHelper._dutProfile == DutProfile.Base)
            {
                    if (testCase.TestResultObject.m_IsSelected)
                    {

                        if (ScopeControl.ScopeConnectionStatus)
                        {
                            // Sets the scope packet trigger for a RequestID message with the
                            // GetParameters / MaximumInputCurrentLimit request, before the coil
                            // and service are set up.
                            m_ObjComm.objTester.PicoScopepacketTrigger(false, MsgType.RequestID, false, GeneralRequest.GetParameters, SpecificRequest.MaximumInputCurrentLimit, 0, 0x00);
                            CoilType TestCoil = CoilType.EPT6;//at the time of test config of msg the coil should be kept ideal
                            // Coil choice: a potential power above FiveW switches to BasePower,
                            // otherwise EPT6 stays; a potential power equal to FiveW keeps EPT6
                            // because the comparison is strict.
                            if (ModuleHelper.potentialPower > CoilPower.FiveW)
                            {
                                TestCoil = CoilType.BasePower;
                            }
                            m_ObjComm.objTester.CoilSelection(TestCoil, true);
                            ObjComm.Start_Service(testObj.TestId, null, false, 95);
                            // The single acquisition is requested before StartTestCase begins the
                            // exchange below.
                            ObjComm.ScopeObj.RunSingle();
                            ObjComm.ScopeObj.Wait();

                            // The trigger is set again with the same arguments before the test
                            // case is started.
                            m_ObjComm.objTester.PicoScopepacketTrigger(false, MsgType.RequestID, false, GeneralRequest.GetParameters, SpecificRequest.MaximumInputCurrentLimit, 0, 0x00);
                            ObjComm.StartTestCase(4, 2, TestCoil, true);

                            ObjComm.Pol_UserInteractions(TestAction.scopeActivate, CoilType.NONE);
                            ObjComm.Pol_UserInteractions(TestAction.moveObject, TestCoil, true, false);
                            // Waits with the five-minute timing parameter for the status defined
                            // in AddStatusMsgsTC2a, then stores the messages gathered so far
                            // together with the chosen coil.
                            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, this.AddStatusMsgsTC2a());
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, TestCoil));

                            // Blocks until the operator confirms the scope has captured the
                            // signal, so SaveSignal below is only attempted on an acquisition the
                            // operator accepted.
                            FWAppObj.FWHost.ShowMessage("Verify scope acquired signal or not, if not yet acquired, remove and place the coil again.\n once captured click OK");
                            // If the automatic save fails, the operator copies the file by hand
                            // and the path is rebuilt from DirSignalPath and the test ID with a
                            // .wfm extension; ValidateTest then finds a file only if that copy was
                            // made.
                            if (!ObjComm.ScopeObj.SaveSignal("1", testCase.TestId, out outloaction))
                            {
                                FWAppObj.FWHost.ShowMessage("Unable to Copy scope waveform automatically,\n please copy scope waveform file manually from scope Location \"C:\\brivatra\\grlqiC3\" to PC location \"" + FWAppObj.FWHost.AppDataFolder + "SignalFiles\" once copied click Ok");
                                outloaction = ModuleHelper.DirSignalPath + testCase.TestId + ".wfm";
                            }
                            ObjComm.ScopeObj.Wait();
                            // After saving, the trigger is switched to Digital_Ping and the
                            // service is stopped.
                            m_ObjComm.objTester.PicoScopepacketTrigger(false, MsgType.Digital_Ping, false, GeneralRequest.GetParameters, SpecificRequest.MaximumInputCurrentLimit, 0, 0x00);
                            ObjComm.Stop_Service(testObj.TestId);
                        }
                    }
            }
            else
            {
                // For any profile other than Base no capture is made; setting PASS here also makes
                // ValidateTest skip its checks.
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.", -1);
            }
            return brtn;
        }
        /// <summary>
        /// Runs its checks only when the overall result is not already PASS. In that case all three
        /// sub-results are added: graded from the waveform when the file at outloaction exists,
        /// ERROR otherwise. Always returns false; exceptions are logged, not rethrown.
        /// </summary>
        public bool ValidateTest()
        {
            bool brtn = false;
            try
            {
                if (testObj.TestResultObject.TestResult != TestResult.PASS)
                {
                    QITestResult QICycleLengthDiff = new QITestResult("TD_5.2.2(1): Difference of the average cycle lengths", 1);
                    QITestResult QIOperFreqStd = new QITestResult("TD_5.2.2(2): standard deviation of f_op", 2);
                    QITestResult QIModFreqStd = new QITestResult("TD_5.2.2(1): standard deviation of f_mod", 3);
                    if (File.Exists(outloaction))
                    {
                        QISignalLane signalLane = new QISignalLane();
                        // The waveform is loaded and its edge crossings found between the signal's
                        // high and low values over the whole buffer, which
                        // GetFrequencyModulationDepth then uses to derive the three figures.
                        signalLane.ReadSignal(outloaction, 45);
                        signalLane.UpdateEdgeCrossings(signalLane.m_Signal.HighValue, signalLane.m_Signal.LowValue, 0, signalLane.m_Signal.DataChunkBuffer.Length);
                        double dCycleLengthDiff = 0;
                        double dOperFreqStd = 0;
                        double dModFreqStd = 0;
                        signalLane.GetFrequencyModulationDepth(125, out dCycleLengthDiff, out dOperFreqStd, out dModFreqStd);

                        // Bounds are inclusive: 249.0 or 282.0 passes, 248.9 or 282.1 fails.
                        // Values print with "#0.0#", so 260 shows as 260.0 and 260.456 as 260.46.
                        if (dCycleLengthDiff >= 249 && dCycleLengthDiff <= 282)
                            QICycleLengthDiff.UpdateTestResult(TestResult.PASS);
                        else
                            QICycleLengthDiff.UpdateTestResult(TestResult.FAIL);
                        QICycleLengthDiff.UpdateTestDesc("Difference of the average cycle lengths is :" + dCycleLengthDiff.ToString("#0.0#") + "ns, Limit: [249.0 ns ≤ 𝑇1 − 𝑇2 ≤ 282.0 ns]", -1);

                        // Both deviation limits are inclusive at 20, so a value of exactly 20
                        // passes.
                        if (dOperFreqStd <= 20)
                            QIOperFreqStd.UpdateTestResult(TestResult.PASS);
                        else
                            QIOperFreqStd.UpdateTestResult(TestResult.FAIL);
                        QIOperFreqStd.UpdateTestDesc("standard deviation of f_op is :" + dOperFreqStd.ToString("#0.0#") + "ns Limit :[<=20ns]", -1);

                        if (dModFreqStd <= 20)
                            QIModFreqStd.UpdateTestResult(TestResult.PASS);
                        else
                            QIModFreqStd.UpdateTestResult(TestResult.FAIL);
                        QIModFreqStd.UpdateTestDesc("standard deviation of f_mod is :" + dModFreqStd.ToString("#0.0#") + "ns Limit :[<=20ns]", -1);
                    }
                    else if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        // Reached only when the file is missing, as the outer check already
                        // ensures the result is not PASS. All three rows become ERROR, with the
                        // explanation carried by the last one.
                        QICycleLengthDiff.UpdateTestResult(TestResult.ERROR);
                        QIOperFreqStd.UpdateTestResult(TestResult.ERROR);
                        QIModFreqStd.UpdateTestResult(TestResult.ERROR);
                        QIModFreqStd.UpdateTestDesc("Unable to find Scope captures, please verify setup and check once.", -1);
                    }
                    // Added after either branch, so the report always gets three rows.
                    testObj.TestResultObject.AddTest(QICycleLengthDiff);
                    testObj.TestResultObject.AddTest(QIOperFreqStd);
                    testObj.TestResultObject.AddTest(QIModFreqStd);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex?.ToString());
            }
            return brtn;
        }

        #endregion

        #region "Status message"

        /// <summary>
        /// Builds a new status definition on each call, with one RequestID element whose two texts
        /// report whether the tester has sent its configuration message; the wait in
        /// ExecuteTestcase uses it.
        /// </summary>
        public StatusMessage AddStatusMsgsTC2a()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.RequestID, false, 1, MsgDecodedEnum.QiWithPower);
            statusMessageElement.strReceivedExpData = "Tester Sent Configuration Message";
            statusMessageElement.strNotreceivedExpData = "Tester yet to Send Configuration Message, please adjust the coil !";

            statusMessageElements.Add(statusMessageElement);
            return new StatusMessage(statusMessageElements, 1);

           


        }
        #endregion
        }
    }
