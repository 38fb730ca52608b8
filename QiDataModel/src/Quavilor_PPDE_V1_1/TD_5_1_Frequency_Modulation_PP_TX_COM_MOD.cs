/*
 * Captures a PPDE transmitter's PP_TX signal on an oscilloscope and grades its frequency
 * modulation from the saved waveform. ExecuteTestcase connects to the scope, arms it, drives the
 * tester until a PP_TX packet is seen, and saves the waveform, leaving its file path in
 * outloaction. ValidateTest later opens that same path, measures the difference of average cycle
 * lengths, and records a pass or fail against a fixed nanosecond window. ExecuteTestcase must run
 * before ValidateTest on the same instance, because only ExecuteTestcase sets the path.
 */
namespace QiDataModel.Quavilor_PPDE_V1_1
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using AppFrameWork;

    using QiDataModel.QITestCases;
    using TelroTra;
    using TeldeVio;
    using System.IO;
    using System.Windows.Forms;
    using Newtonsoft.Json;
    										   

    class TD_5_1_Frequency_Modulation_PP_TX_COM_MOD : iTestCase
    {
        #region Private Members
        /// <summary>
        ///  Private test object for storing test details
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        /// <summary>
        ///  Private test object for storing test details
        /// </summary>
        private TestCaseDetails testObj = null;

        /// <summary>
        ///  Private test object for storing test details
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Waveform path shared by the two phases. ExecuteTestcase sets it through SaveSignal or
        /// the manual-copy fallback, and ValidateTest reads it. While it is empty, File.Exists
        /// fails and validation reports no capture.
        /// </summary>
        string outloaction = "";
        #endregion

        #region "Constructor"

        public TD_5_1_Frequency_Modulation_PP_TX_COM_MOD()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion "Constructor"

        #region "ITestCase interface implementation"
        /// <summary>
        ///  Testcase object for storing test details
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// This property will hold the Tester Communication component
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// This property will hold the list of validations required for test case
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// This method includes the major steps / procedure to be
        /// executed with respect to the test case.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bretval = false;
            if (testCase.TestResultObject.m_IsSelected)
            {
                ScopeControl m_tekcontrol = new ScopeControl();
                m_tekcontrol.GetAllScopeDevices();
                // An empty device list means no scope was found, so the user is asked to check the
                // setup and nothing is captured.
                if (m_tekcontrol.m_ListOfEquipments.Count > 0)
                {
                    {
                        ObjComm.Start_Service(testObj.TestId, null, false, 95);
                        CoilType coilType = CoilType.PPDE_Coil;
                        
                        m_tekcontrol.Connect();
                        m_tekcontrol.Wait();

                        // Settings are read, applied if they differ, then read again. If the apply
                        // takes effect, or the first read already matched, the second read
                        // succeeds and RunSingle arms one acquisition. If both reads fail, the
                        // settings are applied again and RunSingle is not called.
                        if (!m_tekcontrol.ReadScopesettingsfor65mswith2ns(0.01))
                            m_tekcontrol.SetScopeSettingsTocapture65mswith2ns(0.01);
                        if (!m_tekcontrol.ReadScopesettingsfor65mswith2ns(0.01))
                            m_tekcontrol.SetScopeSettingsTocapture65mswith2ns(0.01);
                        else
                            m_tekcontrol.RunSingle();
                        m_tekcontrol.Wait();

                        // The tester is started and the packet trigger is set for PP_TX before
                        // power is cycled, so the triggering packet comes after the scope is
                        // armed.
                        ObjComm.startTestCaseQuavilorPpdeV110(1, coilType, SectionID_PPDE_1_0.UpTo_HP_4, true, true, true);
                        ObjComm.objTester.PicoScopepacketTrigger(true, MsgType.PP_TX_Packet, true, GeneralRequest.Req_0x90, SpecificRequest.Req_0x0100, 0x00, 0);
                        // Power is removed with the default coil, then the power signal is placed
                        // with the PPDE coil, which restarts communication.
                        ObjComm.Pol_UserInteractions(TestAction.RemovePower, CoilType.GetDefaultProductCoil, true, true);
                        ObjComm.Pol_UserInteractions(TestAction.PlacePowerSignal, coilType, true, false);
                        // Blocks for up to the five-minute delay. Meanwhile it shows the single
                        // PP_TX status element from AddStatusMsgs, prompting the user to adjust
                        // the coil until the packet arrives.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));
                        FWAppObj.FWHost.ShowMessage("Verify scope acquired signal or not, if not yet acquired, remove and place the coil again.\n once captured click OK");
                        // On failure the user copies the file by hand. The path is then rebuilt as
                        // the signal folder plus the test ID with a .wfm extension, so the copied
                        // file must carry that name.
                        if (!m_tekcontrol.SaveSignal("1", testCase.TestId, out outloaction))
                        {
                            FWAppObj.FWHost.ShowMessage("Unable to Copy scope waveform automatically,\n please copy scope waveform file manually from scope Location \"C:\\brivatra\\grlqiC3\" to PC location \"" + FWAppObj.FWHost.AppDataFolder + "SignalFiles\" once copied click Ok");
                            outloaction = ModuleHelper.DirSignalPath + testCase.TestId + ".wfm";
                        }
                        m_tekcontrol.Wait();
                        // Clears the packet trigger set earlier so later cases start without it,
                        // then stops the tester service.
                        ObjComm.objTester.PicoScopepacketTrigger(false, MsgType.PickupCommunicationPacket, false, GeneralRequest.Req_0x90, SpecificRequest.Req_0x0100);

                        ObjComm.Stop_Service(testObj.TestId);
                    }
                }
                else
                    FWAppObj.FWHost.ShowMessage("Unable to Connect Tek Scope, Please verify Setup and make sure to install tekvisa software in testing PC and in Scope turn ON TekVisa LAN Server control then Try again.");
            }
            return bretval;
        }

        /// <summary>
        /// Validating method to validate the messages
        /// </summary>
        /// <returns>sureness</returns>
        public bool ValidateTest()
        {
            bool validationstatus = false;
            try
            {
                // This result is added on every path through the try, including a missing file,
                // unless an exception occurs first.
                QITestResult mainresult = new QITestResult("TD_5_1 : Difference of the average cycle lengths",1);
                if (File.Exists(outloaction))
                {                              
                    QISignalLane m_QIScopeglobal1 = new QISignalLane();
                    m_QIScopeglobal1.ReadSignal(outloaction, 45);
                    // Edge crossings are found over the whole buffer, from index 0 to its length,
                    // using the signal's own high and low levels as thresholds.
                    m_QIScopeglobal1.UpdateEdgeCrossings(m_QIScopeglobal1.m_Signal.HighValue, m_QIScopeglobal1.m_Signal.LowValue, 0, m_QIScopeglobal1.m_Signal.DataChunkBuffer.Length);
                    
                    double ComplianceMetric = 0;
                    double T1max = 0;
                    double T2max = 0;
                    m_QIScopeglobal1.GetFrequencyModulationDepth(-15, out ComplianceMetric, out T1max, out T2max);
                    // The returned metric is negated before the comparison, so the window below
                    // applies to the negated value.
                    ComplianceMetric = -ComplianceMetric;

                    // The limits are inclusive. For example, a returned 40 becomes -40, which lies
                    // in [-63.25, -30.25] and passes, and the description shows it as "-40.0". A
                    // returned 25 becomes -25 and fails.
                    if (ComplianceMetric >= -63.25 && ComplianceMetric <= -30.25)
                        mainresult.UpdateTestResult(TestResult.PASS);
                    else
                        mainresult.UpdateTestResult(TestResult.FAIL);
                    mainresult.UpdateTestDesc("Difference of the average cycle lengths is :" + ComplianceMetric.ToString("#0.0#")+ "ns, Limit: [-63.25 ns ≤ 𝑇1 − 𝑇2 ≤ -30.25 ns]");
                }
                else if (testCase.TestResultObject.TestResult != TestResult.PASS)
                {
                    mainresult.UpdateTestResult(TestResult.INCOMPLETE);
                    mainresult.UpdateTestDesc("Unable to find Scope captures, please verify setup and check once.");
                }
				testObj.TestResultObject.AddTest(mainresult);
            }

            catch (Exception ex)
            {
                // Exceptions are only logged, so a failure while reading the signal leaves no
                // sub-result added.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.TestCasesDebugging, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return validationstatus;
        }
        /// <summary>
        /// Builds the expectation passed to waitforvalidMsgs: one element for a PP_TX packet, with
        /// the text shown when it has or has not yet been received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> smgselement = new List<StatusMessageElement>();
            StatusMessageElement smgent = new StatusMessageElement(MsgType.PP_TX_Packet, false, 1, MsgDecodedEnum.PP_TX);
            smgent.strReceivedExpData = "Tester received PP_TX packet";
            smgent.strNotreceivedExpData = "Tester yet receive PP_TX packet, please adjust the coil !";
            smgselement.Add(smgent);
            return new StatusMessage(smgselement, 1);
        }
        #endregion "ITestCase interface implementation"
    }
}
