/*
 * Runs an EPP-only foreign-object heating test that needs the operator at several steps.
 * ExecuteTestcase first calls RUN_Test, which has the operator move the coil until the FOD status
 * packet draws NAK instead of ACK. It then calls RUN_Load repeatedly, powering the receiver at a
 * load set by MaxLoad and reading the peak temperature. Each RUN_Load call either settles PASS,
 * FAIL or ABORTED, or lowers MaxLoad by 50 after a cool-down prompt. The fields IterateCount,
 * icount and MaxLoad carry state across these calls, and ValidateTest relies on the capture names
 * built from icount and on qIvalidationhelpers.
 */
using System;
using System.Windows.Forms;
using TeldeVio;
using AppFrameWork;
using System.Linq;
using System.Collections.Generic;
using QiDataModel.QITestCases;
namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_CRITIC_TC1a : iTestCase
    {

        #region Private memebr varibles
        /// <summary>
        /// represents the tester class instatnce
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// represents the object of the testcase that has to be executed
        /// </summary>
        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        #endregion
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #region Private memeber variables
        bool BreakLoop = false;
        int iFWmsgCount = 0;
        /// <summary>
        /// Counts RUN_Test calls, including recursive ones, and is never reset, so the 50-try cap
        /// applies to the whole life of the instance.
        /// </summary>
        int IterateCount = 0;
        /// <summary>
        /// Integer arithmetic: with PotentialPowerValue 15 this is 1250*15/15 = 1250, and with 5 it
        /// is 6250/15 = 416. It only sets the load used by RUN_Test, because ExecuteTestcase
        /// replaces it with 1000 before the load runs.
        /// </summary>
        int MaxLoad = 1250 * ModuleHelper.PotentialPowerValue / 15;
        bool IsStramerStart = false;
        /// <summary>
        /// Incremented by each RUN_Load call, so every run's capture service gets its own name
        /// (TestId+"1", TestId+"2", ...). ValidateTest uses the last value.
        /// </summary>
        int icount = 0;
        #endregion

        #region Constructor
        /// <summary>
        /// This constructor initializes the tester communication object and the validation list
        /// </summary>
        public TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_CRITIC_TC1a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        public bool ExecuteTestcase()
        {
            bool bResult = false;
            // Only EPP profiles run the test; every other profile is marked Not Applicable.
            // bResult is never set, so this method always returns false.
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    CoilType coil = CoilType.TPR_MP3_CC;
                    ObjComm.objTester.ClearPrevTestCase();
                    List<MeasurementChannels> Templst = new List<MeasurementChannels>()  {
                    MeasurementChannels.FOD_Temperature,
                    MeasurementChannels.AMBIENT_TEMP, MeasurementChannels.Resonance, MeasurementChannels.Setting_1,MeasurementChannels.Coil_Current,MeasurementChannels.PowerInIntValue
                };

                    // The capture service for the coil-positioning phase is stopped on both
                    // outcomes of RUN_Test, before any load run starts its own service.
                    ObjComm.Start_Service(testCase.TestId + "0_Step4", Templst, true, 495);

                    // RUN_Test returns true only after a NAK fixes the coil position. False means
                    // the retry cap was hit and the result is already ERROR, so the load phase is
                    // skipped.
                    if (RUN_Test(testCase.TestResultObject, coil, 60))
                    {
                        ObjComm.Stop_Service(testCase.TestId + "0_Step4");
                        // The load phase always starts from 1000, whatever initial value was
                        // computed from PotentialPowerValue.
                        MaxLoad = 1000;
                        // RUN_Load returns false only when it lowered MaxLoad by 50 after the
                        // operator confirmed cool-down. The loop therefore keeps running at lower
                        // loads until some run settles a result.
                        while (true)
                        {
                            if (RUN_Load(testCase.TestResultObject, coil, 60))
                            {
                                // This single entry, added after the final run, is what
                                // ValidateTest checks to decide that the load phase completed.
                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX_SPEC_COIL));
                                break;
                            }
                        }
                    }
                    else
                    {
                        ObjComm.Stop_Service(testCase.TestId + "0_Step4");
                    }
                }

            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.");
            }

            return bResult;
        }

        public bool ValidateTest()
        {
            bool bRetResult = false;
            try
            {
                // The last load run's capture, named TestId plus the final icount, is renamed to
                // the plain TestId.
                if (qIvalidationhelpers.Count > 0)
                {
                    ObjComm.ChangeLastSignalCapturename(testObj.TestId + this.icount.ToString(), testObj.TestId);
                }
                else
                {
                    // An empty list means the load phase never completed. Any non-NA result,
                    // including an ERROR set by the retry cap, is replaced with WARNING here.
                    if (testObj.TestResultObject.TestResult != TestResult.NA)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.WARNING);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                    }

                }
            }
            catch (Exception excep)
            {
                // Exceptions are only logged, and the method still returns its unchanged false.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DiagMsg, testCase.TestId + " -> ValidateTest()" + excep);
            }

            return bRetResult;
        }
        public bool RUN_Test(QITestResult qITestResult, CoilType coil, int maxtemp)
        {
            bool bRetResult = false;
            // Each recursive call adds one, so the 51st call is the first where IterateCount > 50
            // holds.
            IterateCount += 1;
            // For any other coil nothing is configured and the method returns false.
            if (coil == CoilType.TPR_MP3_CC)
            {
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(coil, true);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                QIHelper.IsFODTestEnabled = false;
                QIHelper.isFODWithNoLoadRamp = true;
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                ObjComm.StartTestCase(31, 4, coil);
                if (ModuleHelper.PotentialPowerValue > 10)
                    ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 705, 705, 705 }, new List<double>() { 0, 0, 0 });
                else
                    ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 470, 470, 470 }, new List<double>() { 0, 0, 0 });
                // Load resistance is 12000/MaxLoad*1000, so MaxLoad 1250 gives 9600.
                ObjComm.objTester.FullLoadResistance(true, (int)(12000.0 / MaxLoad * 1000.0));
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double TempValue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                ObjComm.WaitFor(500, null, false, 0, null, false);

                ModuleHelper.IsTestcasesavin = false;
                m_ObjComm.ShowMessage_Place_and_remove("Place TPR#MP3 Coil with FO#4(FOpos = Offsetmax) from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                ObjComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower(true);
                // True means the BSUT acknowledged the FOD status packet. The operator then moves
                // the coil inward, and the whole setup is repeated through recursion.
                bool status = ObjComm.waitforexpectedMsgandResponse(60, ObjComm.QITimingParameters._10_MinutesDelay, MsgType.ReceivedFODStatusPacket, MsgType.ACK, ObjComm.iFWmsupdateCount);
                if (status)
                {
                    FWAppObj.FWHost.ShowMessage("Move the coil 1mm towards center since ACK response is observed for FOD status packet.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    // Once the cap is passed, ERROR is recorded and false propagates unchanged
                    // back up through every recursive frame.
                    if (IterateCount > 50)
                    {
                        qITestResult.UpdateTestDesc("Maximum retries are done.");
                        qITestResult.UpdateTestResult(TestResult.ERROR);

                        return bRetResult;
                    }
                    else
                        bRetResult = RUN_Test(qITestResult, coil, maxtemp);
                }
                else
                {
                    FWAppObj.FWHost.ShowMessage("Move the coil 1mm outwards from current (FO position) since NAK response is observed for FOD status packet.\nFix the FO position and make sure not to change the position of the coil", "", "", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    // A NAK ends the recursion, and the coil position found here is kept for all
                    // load runs.
                    bRetResult = true;
                }
            }

            return bRetResult;
        }
        public bool RUN_Load(QITestResult qITestResult, CoilType coil, int maxtemp)
        {
            bool bResult = false;
            icount += 1;
            List<MeasurementChannels> Templst = new List<MeasurementChannels>()  {
                    MeasurementChannels.FOD_Temperature,
                    MeasurementChannels.AMBIENT_TEMP, MeasurementChannels.Resonance, MeasurementChannels.Setting_1,MeasurementChannels.Coil_Current,MeasurementChannels.PowerInIntValue
                };

            // Every return path below stops this same per-run service, so each start is matched by
            // a stop.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), Templst, true, 495);


            ObjComm.objTester.ClearPrevTestCase();
            ObjComm.objTester.CoilSelection(coil, true);
            ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
            QIHelper.IsFODTestEnabled = false;
            QIHelper.isFODWithNoLoadRamp = true;
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
            ObjComm.StartTestCase(31, 4, coil);
            if (ModuleHelper.PotentialPowerValue > 10)
                ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 705, 705, 705 }, new List<double>() { 0, 0, 0 });
            else
                ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 470, 470, 470 }, new List<double>() { 0, 0, 0 });
            ObjComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower(true);
            // Same formula as in RUN_Test, driven by the current MaxLoad: 1000 gives 12000, and
            // 350 gives 34285 after truncation.
            ObjComm.objTester.FullLoadResistance(true, (int)(12000.0 / MaxLoad * 1000.0));
            bool status;
            // Waits for the FOD status expectation built by AddStatusMsgs, with maxtemp passed as
            // the temperature limit.
            status = ObjComm.waitforvalidMsgsFOD_detach(10, ObjComm.QITimingParameters._10_MinutesDelay, 0, AddStatusMsgs(), 600, maxtemp);
            double TempValue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
            List<double> temperatureValues = new List<double>();
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
            // The list holds only this one reading, so the Max() calls below return TempValue
            // itself.
            temperatureValues.Add(TempValue);
            ModuleHelper.IsTestcasesavin = false;
            // The over-temperature stop is checked before status and takes priority over it.
            // Clearing the flag keeps the next test from inheriting it, and returning true ends
            // the load loop.
            if (ModuleHelper.fodReachedMaxTemp)
            {
                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                ModuleHelper.fodReachedMaxTemp = false;
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", temperatureValues.Max()));
                return true;
            }
            if (status)
            {
                // Starting from 1000, every run with MaxLoad of 400 or more steps down by 50.
                // After 13 reductions MaxLoad is 350, and that run is the first to be judged
                // against maxtemp.
                if (MaxLoad < 400)
                {
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                    double temp = temperatureValues.Max();
                    // A reading equal to maxtemp still passes.
                    if (temp <= maxtemp)
                    {
                        qITestResult.UpdateTestResult(TestResult.PASS);
                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + temp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                    }
                    else
                    {

                        qITestResult.UpdateTestResult(TestResult.FAIL);
                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + temp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");

                    }
                    // The temperature measurement is recorded for both PASS and FAIL.
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", temp.ToString(), Measurement_Unit.Degree_C, "None"));
                    bResult = true;
                    return bResult;
                }
                else
                {
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                    // The service is stopped before the blocking prompt. OK lowers MaxLoad and
                    // falls through to return false, so ExecuteTestcase runs again at the lower
                    // load, while any other answer aborts the test.
                    DialogResult result = CoolDownFOD(MaxLoad);
                    if (result == DialogResult.OK)
                        MaxLoad -= 50;
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.ABORTED);
                        qITestResult.UpdateTestDesc("Test aborted !");
                        bResult = true;
                        return bResult;
                    }
                }
            }
            else
            {
                // When status is false, the run is judged at the current load without stepping
                // further.
                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                double temp = temperatureValues.Max();
                if (temp <= maxtemp)
                {
                    qITestResult.UpdateTestResult(TestResult.PASS);
                    qITestResult.UpdateTestDesc("FO reached Max temperature of :" + temp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                }
                else
                {

                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc("FO reached Max temperature of :" + temp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");

                }
                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", temp.ToString(), Measurement_Unit.Degree_C, "None"));
                bResult = true;
                return bResult;
            }

            return bResult;
        }

        /// <summary>
        /// ExecuteTestcase's load runs pass MaxLoad here, and the prompt shows it formatted as mA.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult eResult = DialogResult.Cancel;
            // Thermocouple multiplexing is switched on only when temperature data is off, before
            // the operator is asked to wait for ambient temperature.
            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled == false)
                ObjComm.objTester.ConfigureThermoMux(true);
            eResult = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") +
                                                    " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" +
                                                    System.Environment.NewLine, ModuleHelper.AppName,
                                                    MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
            return eResult;
        }
        /// <summary>
        /// Builds the expectation passed to waitforvalidMsgsFOD_detach: one element for the FOD
        /// status packet, decoded as signal strength. Its two texts are what is reported when the
        /// packet is received and when it is not.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> obj = new List<StatusMessageElement>();

            StatusMessageElement obj1 = new StatusMessageElement(MsgType.ReceivedFODStatusPacket, false, 1, MsgDecodedEnum.Signalstrength);
            obj1.strReceivedExpData = "Tester established Communication with BSUT.";
            obj1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            obj.Add(obj1);

            StatusMessage retInfo = new StatusMessage(obj, 1);

            return retInfo;
        }

    }
}
