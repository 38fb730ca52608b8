/*
 * Runs a test bench built around an Ethernet-connected controller board. It registers default
 * properties and loads the property file at construction, then connects to the board and publishes
 * its version, serial and calibration details as properties. It runs selected test cases on a
 * background thread, handing each app-mode group to a version-specific test engine and writing
 * per-run and parent reports after each pass. The class also handles user and forced stops, a
 * coil-position search on its own thread, packet slicing with time gaps, plot data and offline
 * validation of saved captures. Most state is shared through static ModuleHelper, QIHelper,
 * StatusWindow and the FWAppObj.FWHost host, so call order matters: the constructor runs first,
 * InitializeC2HWComm before any run, and ExecuteTestCases fills the static configuration before it
 * starts the run thread.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using AppFrameWork;
using AppFrameWork.Properties;
using AppFrameWork.C3MoiConfigurations;
using System;
using PelvoTec;
using PelvoTec.DataPoints;
using System.Windows.Forms;
using System.Reflection;
using System.Linq;
using System.Threading;
using QiDataModel.QITestCases;
using TelroTra;
using TeldeVio;
using QiDataModel.Quavilor_PPDE_V1_1;
using QiDataModel.QuavilorPPDEV2_0;
using QiDataModel.QITestCasesV_1_3_3;
using QiDataModel.QITestCasesV_1_3;
using Newtonsoft.Json;
using System.Management;
using System.IO.Compression;

namespace QiDataModel
{
    /// <summary>
    /// The constructor puts a new Host into the static FWAppObj.FWHost. Creating a second engine
    /// therefore rebinds the host for every class that reads it through FWAppObj.
    /// </summary>
    public class QI_Engine
    {
        public static double m_TimeIntervalBtwmSample;
        /// <summary>
        /// This is the same object as FWAppObj.FWHost once the constructor has run. The
        /// results-table and default-property methods use this field while most other methods use
        /// FWAppObj.FWHost directly, so both must point to the same host.
        /// </summary>
        Host m_Host;
        string m_PacketListTable = "PacketList";
        /// <summary>
        /// UpdatePropertyTable fetches this table by the literal "PropertyListAfterTestRun", not
        /// through this field, so the two strings must stay equal or the property rows have no
        /// table to go into.
        /// </summary>
        string m_Property_ListTable = "PropertyListAfterTestRun";
        /// <summary>
        /// UpdateExtProbing fills these five fields by parsing the strings returned by
        /// Updatecalculationdata back into doubles. They hold the external-probe multipliers for
        /// coil voltage plus and minus, coil current, rectified voltage and rectified current.
        /// </summary>
        public double coilVolt_P = 0;
        public double coilVolt_M = 0;
        public double coilCurrent = 0;
        public double RectVolt_P = 0;
        public double RectCurrent_M = 0;
        private int _packetCounter;
        /// <summary>
        /// Set once in the constructor. Nearly every method dereferences it and its objTester
        /// without a null check, so construction must succeed before any other call.
        /// </summary>
        public QI_TesterCommCfg objtesterComm = null;
        /// <summary>
        /// ExecuteTestCases recreates this summary. RunSelectedTestCases appends one entry for each
        /// app-mode group it reaches in each pass, with pass, fail and NE counts set to zero.
        /// </summary>
        private TestRunCompletedInfo _testRunSummary;
        /// <summary>
        /// Holds the coil-type polling thread. It is only replaced after the old thread has been
        /// stopped, and it is set to null once aborted so a new one can be started.
        /// </summary>
        Thread readthreadCoildetection = null;
        /// <summary>
        /// StartAutodetectCoilthread sets this flag to true when it starts and keeps polling while
        /// it stays true. CloseAutodetectCoilThread clears it to end the loop.
        /// </summary>
        bool abortAutocoilThread = false;
        /// <summary>
        /// ExecuteTestCases stores the run thread here. StopTestExecution and Forcestop check
        /// whether it is alive, write the reports, abort it and clear it.
        /// </summary>
        private Thread _testExecutionThread = null;
        /// <summary>
        /// UpdatePropertyTable fetches this table and UpdatePropertyElement writes rows into it, so
        /// the fetch must happen before any row is added.
        /// </summary>
        IResultsTable propTable = null;


        /// <summary>
        /// The order of these steps matters. The host must exist before ModuleHelper and the tester
        /// config can use it, and the defaults are registered before the property file is loaded
        /// and saved.
        /// </summary>
        public QI_Engine()
        {
            try
            {
                // The new host is published as FWAppObj.FWHost before anything else because
                // ModuleHelper.Initialize and every later property call reach it through that
                // static.
                Host host = new Host("");
                FWAppObj.FWHost = host;
                m_Host = FWAppObj.FWHost;

                ModuleHelper.Initialize(FWAppObj.FWHost);
                objtesterComm = QI_TesterCommCfg.GetTesterCommCfgObject(true);
                // Lets the host trigger ForceStopEvent, which in turn runs Forcestop on this
                // engine.
                FWAppObj.FWHost.DelegateForceStopEvent = new DelegateForceStopEvents(ForceStopEvent);
                // Registering the defaults first means the load and save that follow work on a bag
                // that already holds every property declared in AssignDefaultPropertyValues.
                AssignDefaultPropertyValues("");
                FWAppObj.FWHost.PropertyBag._LoadProperyFile();

                // Saves the bag straight after loading, so the file also holds any defaults that
                // the loaded file lacked, then creates the configuration file.
                FWAppObj.FWHost.PropertyBag.SavePropertyFile();
                FWAppObj.FWHost.ConfigurationFile.CreateCFGFile();

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens communication with the board at the given IP address. result becomes true only
        /// when the Ethernet link is CONNECTED and ReadControllerVersion succeeds. On success the
        /// board details go into the property bag; otherwise placeholder values are written.
        /// </summary>
        public void InitializeC2HWComm(string C2IpAddress, bool IsResetNeeded)
        {
            ModuleHelper.InitHWCommunication(C2IpAddress);

            // Stays false when the link is not CONNECTED, which sends control to the Not_Connected
            // branch below.
            bool result = false;

            if (FWAppObj.FWHost.EthernetConnectionStatus == EthernetConnectionState.CONNECTED)
            {
                // When requested, the reset is sent before the buffer, coil and version calls, so
                // those settings are applied after the reset.
                if (IsResetNeeded) objtesterComm.objTester.System_Reset();

                objtesterComm.objTester.SetStreamerBufferSize(STREAMER_BUFFER_SIZE.Sample_1452);

                objtesterComm.objTester.CoilFRAMConfiguration(false);

                // The version read is what decides success. A connected board that fails this read
                // is still reported as Not_Connected.
                result = objtesterComm.objTester.ReadControllerVersion();
            }

            C2HWConnStatus connectionStatus = C2HWConnStatus.Not_Connected;

            if (result)
            {
                connectionStatus = C2HWConnStatus.Connected;

                // The firmware version is read from Qi_Controller after ReadControllerVersion has
                // succeeded above.
                string strC2FWversion = Qi_Controller.FwVersion;
                string strC2Serial = objtesterComm.objTester.GetControllerSerialNo();
                FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.C2_HWLicense, TeldeVio.QIHelper.LicenseInfo.C3LicenseList);

                // Defaults to the current time and is replaced by the board's manufacturing date
                // only when valid calibration data was read. Only its year is used below.
                DateTime date = System.DateTime.Now;
                if (FWAppObj.FWHost.RTDataManager.IsValidCalibrationDataRead)
                {
                    date = CalibrationHelper.BoardCaliData.Systemdata.Manufacturing_Date;
                }
                // Only the text before the first '.' is used. For a raw serial "123.4",
                // serialno[0] is "123", which parses to 123 > 0, so the result is a fixed prefix
                // followed by the year and "123".
                string[] serialno = strC2Serial.Split('.');

                int temp;
                // A first part that is not a number, or that is zero or negative, leaves temp at 0
                // or less and selects the "000-000-000-" form, for example "000-000-000-abc".
                int.TryParse(serialno[0], out temp);
                if (temp > 0)
                {
                    strC2Serial = "GRLC3-" + date.Year.ToString() + serialno[0];
                }
                else
                {
                    strC2Serial = "000-000-000-" + serialno[0];
                }
                

                // The load firmware version string is used twice: once inside the combined FW
                // version text, and once parsed to a double further down.
                string strELfwVersion = objtesterComm.objTester.ReadEloadVersion();
                objtesterComm.objTester.EnableExternalCoilSelection(true);

                FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.C2_HWStatus, connectionStatus);
                // The controller and load versions are joined with " / ". The failure branch
                // writes "- / -" in the same shape.
                FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.C2_FWVersion, strC2FWversion + " / " + strELfwVersion);
                FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.C2_Serial, strC2Serial);
                FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.C2_Calibration, FWAppObj.FWHost.RTDataManager.IsValidCalibrationDataRead);
                FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.C2_HWIP, C2IpAddress);
                FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.C2_HWPort, Qi_Controller.EthernetCommunication.Port.ToString());

                // Both calibration dates are taken from BoardCaliData whether or not
                // IsValidCalibrationDataRead is true. Only the date part is used, written as a
                // long date string.
                FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.C2_Calibrationdate, CalibrationHelper.BoardCaliData.Systemdata.Calibration_Date.Date.ToLongDateString());
                FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.C2_NextCalibrationDate, CalibrationHelper.BoardCaliData.Systemdata.Calibration_Due.Date.ToLongDateString());
                // UpdateExtProbing reads the per-channel calibration gradients, so it is only run
                // when those gradients were read successfully.
                if (FWAppObj.FWHost.RTDataManager.IsValidCalibrationDataRead)
                {
                    UpdateExtProbing();
                }

                double TempVal;
                // TryParse leaves TempVal at 0 when the version text is not a number. For example
                // "2.15" becomes 2.15, and "v2" becomes 0.
                double.TryParse(strELfwVersion, out TempVal);
                FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.C2_EloadFWVersion, TempVal);

                // Runs last on the success path, after every property has been published.
                objtesterComm.objTester.Calibration_Assertions(true);
            }
            else
            {
                // The failure path still writes the calibration flag, so the UI shows both a
                // disconnected board and whatever calibration state the data manager holds.
                FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.C2_HWStatus, C2HWConnStatus.Not_Connected);

                FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.C2_FWVersion, "- / -");
                FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.C2_Serial, "-");
                FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.C2_Calibration, FWAppObj.FWHost.RTDataManager.IsValidCalibrationDataRead);

            }
        }

        /// <summary>
        /// Restarts the coil-type poller. A live poller is stopped first, then the method waits 100
        /// ms before a fresh thread is created.
        /// </summary>
        private void AutoCoilInitilization()
        {
            if (readthreadCoildetection?.IsAlive == true)
            {
                CloseAutodetectCoilThread();
                System.Threading.Thread.Sleep(100);
            }

            // The new thread runs StartAutodetectCoilthread, which sets abortAutocoilThread to
            // true itself.
            readthreadCoildetection = new System.Threading.Thread(StartAutodetectCoilthread);
            readthreadCoildetection.Start();
        }

        /// <summary>
        /// Does nothing when no poller thread has been created. Otherwise it clears the loop flag
        /// and then aborts the thread.
        /// </summary>
        public void CloseAutodetectCoilThread()
        {
            if (readthreadCoildetection != null)
            {
                abortAutocoilThread = false;
                AbortAutodetectCoilThread();
            }
        }

        /// <summary>
        /// Thread.Abort is used only on a live thread. The reference is cleared in every case so
        /// that AutoCoilInitilization can create a new thread.
        /// </summary>
        private void AbortAutodetectCoilThread()
        {
            if (readthreadCoildetection?.IsAlive == true)
                readthreadCoildetection.Abort();

            readthreadCoildetection = null;
        }

        /// <summary>
        /// Polls the connected coil type about every two seconds. The loop ends when
        /// abortAutocoilThread has been cleared, which is checked right after each read.
        /// </summary>
        private void StartAutodetectCoilthread()
        {
            abortAutocoilThread = true;
            while (true)
            {
                // Reads the coil type once per pass. The result is not used here, so any effect of
                // this call happens inside the tester object.
                objtesterComm.objTester.ReadConnectedCoilType();

                if (!abortAutocoilThread)
                {
                    break;
                }
                else
                {
                    System.Threading.Thread.Sleep(2000);
                }
            }
            // Reached only when the loop exits because the flag was cleared, not when the thread
            // is aborted while sleeping.
            FWAppObj.FWHost.ShowMessage("Thread aborted", ModuleHelper.AppName, MessageBoxButtons.OK,
                                        MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
                                        MessageBoxOptions.DefaultDesktopOnly, true, null, false);

        }

        /// <summary>
        /// Builds ModuleHelper.ExtProbingData, a text block with one line per channel, and fills
        /// the five multiplier fields. The voltage channels use Updatecalculationdata. The two
        /// current lines in the text use 1 / (AvgGradient / 1000); for example, a gradient of 500
        /// gives 1 / 0.5 = "2".
        /// </summary>
        public void UpdateExtProbing()
        {
            ModuleHelper.ExtProbingData = "External Probing Multiplication factor: ";
            ModuleHelper.ExtProbingData += Environment.NewLine;
            ModuleHelper.ExtProbingData += Environment.NewLine;

            ModuleHelper.ExtProbingData += "Coil Voltage Plus :";
            // All five channels must be present in ChannelCalibrationInfo, or the indexer throws.
            ModuleHelper.ExtProbingData += Updatecalculationdata(FWAppObj.FWHost.RTDataManager
                .ChannelCalibrationInfo[MeasurementChannels.CoilVoltPlus].AvgGradient) + Environment.NewLine;

            ModuleHelper.ExtProbingData += "Coil Voltage Minus :";
            ModuleHelper.ExtProbingData += Updatecalculationdata(FWAppObj.FWHost.RTDataManager
                .ChannelCalibrationInfo[MeasurementChannels.CoilVoltMinus].AvgGradient) + Environment.NewLine;

            ModuleHelper.ExtProbingData += "Coil Current :";
            // Current factors are plain reciprocals of the gradient in thousandths, formatted with
            // up to four decimals. A gradient of 0 gives an infinite result.
            ModuleHelper.ExtProbingData += ((1 / (FWAppObj.FWHost.RTDataManager
                .ChannelCalibrationInfo[MeasurementChannels.Coil_Current].AvgGradient / 1000)))
                .ToString("#0.####") + Environment.NewLine;

            ModuleHelper.ExtProbingData += "Rectified Voltage :";
            ModuleHelper.ExtProbingData += Updatecalculationdata(FWAppObj.FWHost.RTDataManager
                .ChannelCalibrationInfo[MeasurementChannels.RectVoltPlus].AvgGradient) + Environment.NewLine;


            ModuleHelper.ExtProbingData += "Rectified Current :";
            ModuleHelper.ExtProbingData += ((1 / (FWAppObj.FWHost.RTDataManager
                .ChannelCalibrationInfo[MeasurementChannels.RectAMPMinus].AvgGradient / 1000)))
                .ToString("#0.####") + Environment.NewLine;

            // All five numeric fields go through Updatecalculationdata, including both current
            // channels, so coilCurrent and RectCurrent_M use the divider formula and not the
            // reciprocal shown in the text above.
            coilVolt_P = Convert.ToDouble(Updatecalculationdata(FWAppObj.FWHost.RTDataManager
                .ChannelCalibrationInfo[MeasurementChannels.CoilVoltPlus].AvgGradient));
            coilVolt_M = Convert.ToDouble(Updatecalculationdata(FWAppObj.FWHost.RTDataManager
                .ChannelCalibrationInfo[MeasurementChannels.CoilVoltMinus].AvgGradient));
            coilCurrent = Convert.ToDouble(Updatecalculationdata(FWAppObj.FWHost.RTDataManager
                .ChannelCalibrationInfo[MeasurementChannels.Coil_Current].AvgGradient));
            RectVolt_P = Convert.ToDouble(Updatecalculationdata(FWAppObj.FWHost.RTDataManager
                .ChannelCalibrationInfo[MeasurementChannels.RectVoltPlus].AvgGradient));
            RectCurrent_M = Convert.ToDouble(Updatecalculationdata(FWAppObj.FWHost.RTDataManager
                .ChannelCalibrationInfo[MeasurementChannels.RectAMPMinus].AvgGradient));

            // Takes dStartVal from the first entry of the rectified-current gradient, truncated to
            // int. First() needs at least one gradient entry.
            ModuleHelper.RectifiedCurrentOffsetVal = (int)FWAppObj.FWHost.RTDataManager
                .ChannelCalibrationInfo[MeasurementChannels.RectAMPMinus].Gradient.First().Value.dStartVal;

            // The factors are divided by 1000 and rounded to five decimals. For example, 2.01
            // becomes 0.00201. The new dictionary replaces QIHelper.MultipliedFactor_V as a whole.
            Dictionary<ProbingChannels, double> tempDictionary = new Dictionary<ProbingChannels, double>();

            tempDictionary.Add(ProbingChannels.Coil_V_Voltage_Plus, Math.Round(coilVolt_P / 1000, 5));
            tempDictionary.Add(ProbingChannels.Coil_V_Voltage_Minus, Math.Round(coilVolt_M / 1000, 5));
            tempDictionary.Add(ProbingChannels.Coil_I_Current_Plus, Math.Round(coilCurrent / 1000, 5));
            tempDictionary.Add(ProbingChannels.Rect_V_Voltage_Plus, Math.Round(RectVolt_P / 1000, 5));
            tempDictionary.Add(ProbingChannels.Rect_A_Current_Minus, Math.Round(RectCurrent_M / 1000, 5));

            TeldeVio.QIHelper.MultipliedFactor_V = tempDictionary;
        }



        /// <summary>
        /// Turns a calibration gradient into a probe multiplier through a resistor-divider model.
        /// The gradient in thousandths gives a divider ratio, the ratio is solved for the lower
        /// resistance with R2 = 10, that resistance is put in parallel with R3 = 1000, and the
        /// ratio is recomputed. The result is (Z + R2) / Z, formatted with up to four decimals.
        /// </summary>
        public string Updatecalculationdata(double dxVal)
        {
            string strVal = "";
            // For example, a gradient of 500 becomes a ratio of 0.5.
            dxVal = dxVal / 1000;

            double dMlti_Factor = -1;
            double R2 = 10;
            // Solves ratio = Y / (Y + R2) for Y. With ratio 0.5 and R2 = 10, Y = 5 / 0.5 = 10.
            double Y = (dxVal * R2) / (1 - dxVal);
            double R3 = 1000;
            // Y in parallel with R3: 1000 × 10 / 1010 ≈ 9.90099.
            double Z = ((R3) * Y) / (R3 + Y);
            // The new divider ratio is 9.90099 / 19.90099 ≈ 0.49751.
            double Volt = Z / (Z + R2);



            // 1 / 0.49751 ≈ 2.01, which is returned as "2.01". A gradient of 0 gives Volt = 0 and
            // an infinite factor.
            dMlti_Factor = 1 / Volt;

            // "#0.####" keeps at least one integer digit and at most four decimals, and uses the
            // current culture's decimal separator. The callers that parse the string back use the
            // same culture.
            strVal = dMlti_Factor.ToString("#0.####");

            return strVal;
        }

        /// <summary>
        /// Ends a running test at the user's request. It stops the streaming service, marks the
        /// current test FAIL, aborts the run thread and writes its reports, releases the loads and
        /// returns the host to IDLE.
        /// </summary>
        public void StopTestExecution()
        {
            // Looks for the executing test in the current group only, matching on
            // ModuleHelper.PresentExecuTestEnum.
            TestCaseDetails temptestobj =
                           ModuleHelper.SelectedTestCaseList.Find(x => (x.TestCaseEnum == ModuleHelper.PresentExecuTestEnum));

            // The stop delay is lowered to 10 for this stop and restored to 500 afterwards. The
            // coil-position code uses the same pattern.
            objtesterComm.m_StopServiceDelay = 10;

            if (temptestobj != null)
            {
                // When no current test is found, the service is still stopped, with a null test.
                objtesterComm.Stop_Service(QIHelper.CurrentTestID.ToString(), temptestobj, false);

                // A test stopped by the user is recorded as FAIL before its debug log entry is
                // written.
                temptestobj.TestResultObject.UpdateTestResult(TestResult.FAIL);

                objtesterComm.DebugLogging(temptestobj.DisplayName, false,
                                                           DateTime.Now.ToLongTimeString(), temptestobj);

            }
            else
                objtesterComm.Stop_Service(QIHelper.CurrentTestID.ToString(), null, false);

            objtesterComm.m_StopServiceDelay = 500;

            // Reports are written only when the run thread was still alive. A thread that has
            // already finished wrote its own reports.
            if (_testExecutionThread != null)
            {
                if (_testExecutionThread.IsAlive)
                {
                    _testExecutionThread.Abort();
                    _testExecutionThread = null;

                    // The temp report is written first, then the results keeper is refreshed from
                    // every group, so the parent report generated afterwards sees the updated test
                    // details.
                    updateTempReport(ModuleHelper.DirTempreport);
                    updateResultKeeperTestcaseDetails();
                    UpdateParentValuestoReport(ModuleHelper.ParentReprtFolder);
                }
            }

            // The resistive load is switched off only when QIHelper says it was enabled.
            if (QIHelper.EnabledResistiveLoad)
                objtesterComm.objTester.ResistiveLoadSwitching(false);

            // Sets the stop markers other code reads. ExecuteTestCases clears ForceStoptestCase at
            // the start of the next run.
            ModuleHelper.ForceStoptestCase = true;
            ModuleHelper.IsTestcasesavin = false;
            ModuleHelper.IsSkip_testCase = true;
            // Clearing IsFullLoadResistanceApplied keeps DUT_Configuration_Reset from sending the
            // removal again.
            if (QIHelper.IsFullLoadResistanceApplied)
            {
                objtesterComm.objTester.FullLoadResistance(false, 0);
                QIHelper.IsFullLoadResistanceApplied = false;
            }

            // The host goes back to IDLE last, after the hardware has been released.
            FWAppObj.FWHost.HostState = HostState.IDLE;
        }


        /// <summary>
        /// Registers the packet-list table, either loaded from fileLocation with lPktCnt packets in
        /// read mode or as a new empty table. It then adds seven columns whose widths are fractions
        /// of 650, cast to int: Index 19, the two times 65 each, Header and Message 97 each,
        /// MessageDesc 6 and Payload 65.
        /// </summary>
        private void CreatePktListTable(bool readMode, string fileLocation, long lPktCnt = 0)
        {
            try
            {
                double fTextBoxSize = 650;

                // Only read mode uses fileLocation and lPktCnt. The live table always starts with
                // a count of 0.
                if (readMode)
                    m_Host.ResultsKeeper.AddTable(new ResultsTable(fileLocation, m_PacketListTable, m_Host, readMode,
                                                                    lPktCnt));
                else
                    m_Host.ResultsKeeper.AddTable(new ResultsTable(m_PacketListTable, "Packet List", m_Host, false, 0));

                // 0.03 × 650 = 19.5, which the cast truncates to 19.
                m_Host.ResultsKeeper.AddTableColumnMetaData(m_PacketListTable,
                                                            new ResultsColumnMetaData("Index", "Index", true, false,
                                                                                      ResultsTableField.DOUBLE,
                                                                                      (int)(
                                                                                          0.03 * fTextBoxSize)));
                m_Host.ResultsKeeper.AddTableColumnMetaData(m_PacketListTable,
                                                            new ResultsColumnMetaData("Start time", "Start time", true,
                                                                                      false, ResultsTableField.STRING,
                                                                                      (int)(
                                                                                          0.1 * fTextBoxSize)));
                m_Host.ResultsKeeper.AddTableColumnMetaData(m_PacketListTable,
                                                            new ResultsColumnMetaData("End time", "Stop time", true,
                                                                                      false, ResultsTableField.STRING,
                                                                                      (int)(
                                                                                          0.1 * fTextBoxSize)));
                m_Host.ResultsKeeper.AddTableColumnMetaData(m_PacketListTable,
                                                            new ResultsColumnMetaData("Header", "Header", true, false,
                                                                                      ResultsTableField.STRING,
                                                                                      (int)(
                                                                                          0.15 * fTextBoxSize)));
                m_Host.ResultsKeeper.AddTableColumnMetaData(m_PacketListTable,
                                                            new ResultsColumnMetaData("Message", "Message", true, false,
                                                                                      ResultsTableField.STRING,
                                                                                      (int)(
                                                                                          0.15 * fTextBoxSize)));
                // MessageDesc is the only column created with false as its third argument, and it
                // has the narrowest width.
                m_Host.ResultsKeeper.AddTableColumnMetaData(m_PacketListTable,
                                                            new ResultsColumnMetaData("MessageDesc", "Message Desc",
                                                                                      false, false, ResultsTableField.STRING,
                                                                                      (int)(
                                                                                          0.01 * fTextBoxSize)));
                // The header text says the payload bytes are shown from most to least significant.
                m_Host.ResultsKeeper.AddTableColumnMetaData(m_PacketListTable,
                                                            new ResultsColumnMetaData("Payload", "Payload (MSB to LSB)",
                                                                                      true, false, ResultsTableField.STRING,
                                                                                      (int)(
                                                                                          0.1 * fTextBoxSize)));
            }
            catch (Exception ex)
            {
                m_Host.WriteToDebugLogger(DebugModeType.ErrorLogging, "CreatePktListTable() : ", ex);
            }
        }

        /// <summary>
        /// Rebuilds the property table from scratch. It clears every results table, then adds one
        /// with Index, Parameter and Parameter Value columns, each 19 wide (0.03 × 650, truncated).
        /// </summary>
        private void CreatePropertyTable()
        {
            double fTextBoxSize = 650;

            // This clears all results tables, so CreatePktListTable must run after this method, as
            // BringUP_For_Selected_TestCases does.
            m_Host.ResultsKeeper.ClearResults();

            // The internal name must match the literal that UpdatePropertyTable passes to
            // GetTable.
            m_Host.ResultsKeeper.AddTable(new ResultsTable(m_Property_ListTable, "Property Table", m_Host, false, 0));

            m_Host.ResultsKeeper.AddTableColumnMetaData(m_Property_ListTable,
                                                        new ResultsColumnMetaData("Index", "Index", true, false,
                                                                                  ResultsTableField.DOUBLE,
                                                                                  (int)(0.03 * fTextBoxSize)));
            m_Host.ResultsKeeper.AddTableColumnMetaData(m_Property_ListTable,
                                                        new ResultsColumnMetaData("Parameter", "Parameter", true, false,
                                                                                  ResultsTableField.STRING,
                                                                                  (int)(0.03 * fTextBoxSize)));
            m_Host.ResultsKeeper.AddTableColumnMetaData(m_Property_ListTable,
                                                        new ResultsColumnMetaData("Parameter Value", "Parameter Value",
                                                                                  true, false, ResultsTableField.STRING,
                                                                                  (int)(0.03 * fTextBoxSize)));
        }

        #region GetCoilOptimumPosition
        /// <summary>
        /// Prepares the coil-position search and hands it to a new thread running
        /// DoCoilOptimumPosition. If any step throws, the catch undoes the setup: it clears the
        /// flags, stops the service, returns the tester to CTS mode and sets the host to IDLE.
        /// </summary>
        public void GetCoilOptimumPosition(CoilType coilTyp)
        {
            try
            {
                StatusWindow.DontOverwritestatus = false;
                // Signal-strength packets are held back from the packet flow while the search
                // runs. Each path in DoCoilOptimumPosition that ends the search releases them
                // again.
                objtesterComm.objTester.RestrictPacketfromFlow(true, MsgType.SignalStrength);
                // Each status write in this feature clears DontOverwritestatus, sets Status and
                // then sets the flag again.
                StatusWindow.Status = "Remove and Place the Coil, Adjust in all positions to achive Max signal Strength Value";
                StatusWindow.DontOverwritestatus = true;
                // The detach is simulated before the service starts, so the coil is then placed
                // again as the status text asks.
                objtesterComm.objTester.SimulateDetach();
                objtesterComm.Start_Service("GetCoilOptimumPosition", null, false, 95);
                objtesterComm.objTester.CoilSelection(coilTyp);
                // The maximums are zeroed so that the Math.Max tracking in DoCoilOptimumPosition
                // starts from the first reading.
                StatusWindow.MaxSignalStrengthValue = 0;
                StatusWindow.MaxSignalStrengthVoltage = 0d;

                StatusWindow.signalStrengthValue = 0;
                StatusWindow.SignalStrengthVoltage = 0d;
                // This flag stays true until the search ends. Every exit path sets it back to
                // false.
                QIHelper.EnableCoiloptimumPositionbtn = true;
                // The thread is not stored. It ends only through its own exit conditions, one of
                // which is the host going IDLE.
                System.Threading.Thread readthread = new System.Threading.Thread(DoCoilOptimumPosition);
                readthread.Start();
            }
            catch (Exception)
            {
                StatusWindow.DontOverwritestatus = false;
                QIHelper.EnableCoiloptimumPositionbtn = false;
                objtesterComm.Stop_Service("GetCoilOptimumPosition", null, false);
                objtesterComm.objTester.SetTester_CTS_Mode();
                FWAppObj.FWHost.HostState = HostState.IDLE;
            }
        }

        /// <summary>
        /// Tracks signal strength until one of three exits. The host turning IDLE ends it at once;
        /// a reading that stays within 1 of the maximum for more than 20 s ends it as the optimum;
        /// a reading below that band after more than 180 s from the start ends it as well. While
        /// the reading is in the band, the maximum is stored in QIHelper.CoilOptimumPosition for
        /// the selected coil type.
        /// </summary>
        public void DoCoilOptimumPosition()
        {
            // dt1 marks when the reading last dropped below the band. dt2 is the start of the
            // search and is never reset.
            DateTime dt1 = DateTime.Now;
            DateTime dt2 = DateTime.Now;
            while (true)
            {
                // A stop from elsewhere, which sets HostState to IDLE, is picked up here before
                // the next reading is taken.
                if (FWAppObj.FWHost.HostState == HostState.IDLE)
                {
                    objtesterComm.m_StopServiceDelay = 10;
                    objtesterComm.Stop_Service("GetCoilOptimumPosition", null, false);
                    objtesterComm.m_StopServiceDelay = 500;
                    QIHelper.EnableCoiloptimumPositionbtn = false;
                    StatusWindow.DontOverwritestatus = false;
                    objtesterComm.objTester.RestrictPacketfromFlow(false, MsgType.SignalStrength);
                    objtesterComm.objTester.SetTester_CTS_Mode();
                    break;
                }
                // Each pass takes a new reading and raises the maximum reading and maximum voltage
                // when they are exceeded. The loop has no sleep of its own.
                StatusWindow.signalStrengthValue = objtesterComm.objTester.ReadSignalStrengthValue();
                StatusWindow.SignalStrengthVoltage = QIHelper.SignalStrengthVoltage;
                StatusWindow.MaxSignalStrengthValue = Math.Max(StatusWindow.MaxSignalStrengthValue, StatusWindow.signalStrengthValue);
                StatusWindow.MaxSignalStrengthVoltage = Math.Max(StatusWindow.MaxSignalStrengthVoltage, StatusWindow.SignalStrengthVoltage);


                // ts is the time the reading has stayed in the band, because dt1 is reset at the
                // end of every out-of-band pass.
                TimeSpan ts = DateTime.Now - dt1;
                // The band is maximum minus 1 up to the maximum. With a maximum of 120, a reading
                // of 119 counts and 118 does not. A reading of 0 never counts, even when the
                // maximum is also 0.
                if ((StatusWindow.signalStrengthValue > 0) && (StatusWindow.signalStrengthValue >= (StatusWindow.MaxSignalStrengthValue - 1)))
                {
                    StatusWindow.DontOverwritestatus = false;

                    StatusWindow.Status = "Max Signal Strength and Signal Strength is same from " + ts.TotalSeconds.ToString("##.###") + " Sec";
                    StatusWindow.DontOverwritestatus = true;


                    // Updates the stored optimum on every in-band pass, so a search that is
                    // stopped early still keeps the best value seen so far.
                    if (QIHelper.CoilOptimumPosition.ContainsKey(QIHelper.SelectedcoilTypeinFW))
                    {
                        QIHelper.CoilOptimumPosition[QIHelper.SelectedcoilTypeinFW] = StatusWindow.MaxSignalStrengthValue;
                    }
                    else
                    {
                        QIHelper.CoilOptimumPosition.Add(QIHelper.SelectedcoilTypeinFW, StatusWindow.MaxSignalStrengthValue);
                    }

                    // After more than 20000 ms in the band, the position is declared optimal and
                    // the search ends.
                    if (ts.TotalMilliseconds > 20000)
                    {
                        StatusWindow.DontOverwritestatus = false;
                        StatusWindow.Status = "Max Signal Strength and Signal Strength is same from more than 20 Sec Mark this as optimum position on BSUT for testing";
                        StatusWindow.DontOverwritestatus = true;

                        if (QIHelper.CoilOptimumPosition.ContainsKey(QIHelper.SelectedcoilTypeinFW))
                        {
                            QIHelper.CoilOptimumPosition[QIHelper.SelectedcoilTypeinFW] = StatusWindow.MaxSignalStrengthValue;
                        }
                        else
                        {
                            QIHelper.CoilOptimumPosition.Add(QIHelper.SelectedcoilTypeinFW, StatusWindow.MaxSignalStrengthValue);
                        }


                        // Uses the same temporary stop delay of 10 as StopTestExecution, then
                        // restores 500.
                        objtesterComm.m_StopServiceDelay = 10;
                        objtesterComm.Stop_Service("GetCoilOptimumPosition", null, false);
                        objtesterComm.m_StopServiceDelay = 500;
                        QIHelper.EnableCoiloptimumPositionbtn = false;
                        FWAppObj.FWHost.HostState = HostState.IDLE;
                        StatusWindow.DontOverwritestatus = false;
                        objtesterComm.objTester.RestrictPacketfromFlow(false, MsgType.SignalStrength);
                        objtesterComm.objTester.SetTester_CTS_Mode();
                        break;
                    }
                }
                else
                {
                    // An out-of-band reading asks the user to keep adjusting the coil.
                    StatusWindow.DontOverwritestatus = false;
                    StatusWindow.Status = "Adjust the Coil in all positions to achive Max signal Strength Value";
                    StatusWindow.DontOverwritestatus = true;
                    // The 180 s limit is counted from dt2, the search start, and is checked only
                    // on out-of-band passes.
                    if ((DateTime.Now - dt2).TotalSeconds > 180)
                    {
                        StatusWindow.DontOverwritestatus = false;
                        StatusWindow.Status = "Adjusted Coil position more for 3 Minutes to achive Max signal Strength Value";
                        StatusWindow.DontOverwritestatus = true;

                        if (QIHelper.CoilOptimumPosition.ContainsKey(QIHelper.SelectedcoilTypeinFW))
                        {
                            QIHelper.CoilOptimumPosition[QIHelper.SelectedcoilTypeinFW] = StatusWindow.MaxSignalStrengthValue;
                        }
                        else
                        {
                            QIHelper.CoilOptimumPosition.Add(QIHelper.SelectedcoilTypeinFW, StatusWindow.MaxSignalStrengthValue);
                        }

                        objtesterComm.Stop_Service("GetCoilOptimumPosition", null, false);
                        FWAppObj.FWHost.HostState = HostState.IDLE;
                        QIHelper.EnableCoiloptimumPositionbtn = false;
                        StatusWindow.DontOverwritestatus = false;
                        objtesterComm.objTester.RestrictPacketfromFlow(false, MsgType.SignalStrength);
                        objtesterComm.objTester.SetTester_CTS_Mode();
                        break;
                    }
                    // Restarts the in-band timer, so the 20 s count needs an unbroken run of
                    // in-band readings.
                    dt1 = DateTime.Now;
                }
            }
            // Every exit from the loop reaches this cleanup, which repeats the stop and restore
            // steps and also calls ClearPrevTestCase.
            StatusWindow.DontOverwritestatus = false;
            QIHelper.EnableCoiloptimumPositionbtn = false;
            objtesterComm.Stop_Service("GetCoilOptimumPosition", null, false);
            FWAppObj.FWHost.HostState = HostState.IDLE;
            objtesterComm.objTester.RestrictPacketfromFlow(false, MsgType.SignalStrength);
            objtesterComm.objTester.SetTester_CTS_Mode();
            objtesterComm.objTester.ClearPrevTestCase();

        }

        /// <summary>
        /// Measures the repeat time in milliseconds from the first two MessageHeader messages: the
        /// second one's stop time minus the first one's start time, times 1000. For example, times
        /// 0.10 and 0.55 give 450.
        /// </summary>
        public int GetRepingtime_ms()
        {
            int iReptTime = -1;
            int count = 0;
            while (true)
            {
                // The list is searched again on each pass, so messages that arrive while the
                // method waits are counted.
                List<QIMsg> lstGRLmsg =
                    objtesterComm.m_StrmSrv.QiMsgList.FindAll(x => (x.msgType == MsgType.MessageHeader));
                // Waits one second between attempts while fewer than two header messages exist.
                if (lstGRLmsg.Count < 2)
                {
                    System.Threading.Thread.Sleep(1000);
                }
                else
                {
                    // The result is also shown on the status window before returning.
                    iReptTime = (int)((lstGRLmsg[1].dStopTime - lstGRLmsg[0].dStartTime) * 1e3);
                    StatusWindow.RepingTime = iReptTime;
                    break;
                }
                // count is tested before it is incremented, so the method gives up after 22
                // attempts of about one second each and returns -1.
                if (count > 20)
                {
                    break;
                }
                count++;
            }

            return iReptTime;
        }
        #endregion
        /// <summary>
        /// Fills the property table with software, firmware and load versions, the device name,
        /// calibration state, serial, profile, transmitter type, power, codes and validation mode.
        /// The external-probe multipliers are added only when calibration is valid. A throw stops
        /// the remaining rows and is logged.
        /// </summary>
        public void UpdatePropertyTable()
        {
            try
            {
                // The device name is cached in ModuleHelper.strDUTname as well as written to the
                // table.
                ModuleHelper.strDUTname = Convert.ToString(FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.BSUTName));
                PropertyBag tempPropertybag = FWAppObj.FWHost.PropertyBag;

                // Must follow CreatePropertyTable, which creates the table this name refers to.
                propTable = m_Host.ResultsKeeper.GetTable("PropertyListAfterTestRun");
                // The software version is the executing assembly's version, stored in ModuleHelper
                // as well.
                ModuleHelper.SWVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                UpdatePropertyElement("BRIVATRA-C3 Software Version", ModuleHelper.SWVersion);
                UpdatePropertyElement("BRIVATRA-C3 Firmware Version", Qi_Controller.FwVersion.ToString());
                UpdatePropertyElement("BRIVATRA-C3 HW ELoad Version", ModuleHelper.EloadVersion.ToString());
                UpdatePropertyElement("BSUT Name", ModuleHelper.strDUTname);

                // The failure text is the default and is replaced only when valid calibration data
                // was read.
                string Calibstatus = "Calibraion Failed";
                if (FWAppObj.FWHost.RTDataManager.IsValidCalibrationDataRead)
                {
                    Calibstatus = "Calibration Success.";
                }

                // The next calibration date is the text InitializeC2HWComm stored, so it is empty
                // until a board has connected.
                string strcalibdue = Convert.ToString(FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.C2_NextCalibrationDate));
                UpdatePropertyElement("Next Calibration Date", strcalibdue);
                UpdatePropertyElement("Board Calibration", Calibstatus);
                UpdatePropertyElement("Serial Number", Convert.ToString(FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.C2_Serial)));
                UpdatePropertyElement("Selected Power Profile", TeldeVio.QIHelper.QIAppmode.ToString());
                UpdatePropertyElement("BSUT Profile", TeldeVio.QIHelper._dutProfile.ToString());

                // Uses the description of ModuleHelper.transmitterType when it is set. When it is
                // Undefined, the raw TransmitterType text from the stored configuration is written
                // instead.
                if (ModuleHelper.transmitterType != TransmitterType.Undefined)
                {
                    UpdatePropertyElement("Transmitter Type", EnumHelper.GetEnumDescription(ModuleHelper.transmitterType));
                }
                else
                {
                    UpdatePropertyElement("Transmitter Type",
                        FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.QIConfigurationData).TransmitterType);
                }
                UpdatePropertyElement("Potential Power", ModuleHelper.PotentialPowerValue.ToString());
                // The first PRMC code is written as four hex digits, for example 26 as "0x001A".
                // An empty PRMC list makes First() throw, which skips every row after this one.
                UpdatePropertyElement("PRMC Code", "0x" + ModuleHelper.PRMCcode.First().ToString("X").PadLeft(4, '0'));
                // The BDI is written as eight hex digits, for example 47 as "0x0000002F".
                UpdatePropertyElement("BDI Code", "0x" + ModuleHelper.BdiValue.ToString("X").PadLeft(8, '0'));
                // IsManualMode is set in ExecuteTestCases as the inverse of the configuration's
                // ValidationMode.
                string defificationmode = "Automation Mode";
                if (ModuleHelper.IsManualMode)
                    defificationmode = "Manual Mode";
                UpdatePropertyElement("Validation Mode", defificationmode);
                // These rows use the same formulas as the text built in UpdateExtProbing, and the
                // same channel lookups.
                if (FWAppObj.FWHost.RTDataManager.IsValidCalibrationDataRead)
                {
                    UpdatePropertyElement("Ex Probe Multiplier Coil Voltage Plus", Updatecalculationdata(FWAppObj.FWHost.RTDataManager
                       .ChannelCalibrationInfo[MeasurementChannels.CoilVoltPlus].AvgGradient));
                    UpdatePropertyElement("Ex Probe Multiplier Coil Voltage Minus", Updatecalculationdata(FWAppObj.FWHost.RTDataManager
                        .ChannelCalibrationInfo[MeasurementChannels.CoilVoltMinus].AvgGradient));
                    // The current rows use the reciprocal 1 / (gradient / 1000), not
                    // Updatecalculationdata.
                    UpdatePropertyElement("Ex Probe Multiplier Coil Current", ((1 / (FWAppObj.FWHost.RTDataManager
                        .ChannelCalibrationInfo[MeasurementChannels.Coil_Current].AvgGradient / 1000)))
                        .ToString("#0.####"));
                    UpdatePropertyElement("Ex Probe Multiplier Rectified Voltage", Updatecalculationdata(FWAppObj.FWHost.RTDataManager
                        .ChannelCalibrationInfo[MeasurementChannels.RectVoltPlus].AvgGradient));
                    UpdatePropertyElement("Ex Probe Multiplier Rectified Current", ((1 / (FWAppObj.FWHost.RTDataManager
                        .ChannelCalibrationInfo[MeasurementChannels.RectAMPMinus].AvgGradient / 1000)))
                        .ToString("#0.####"));

                }

            }
            catch (Exception ex)
            {
                m_Host.WriteToDebugLogger(DebugModeType.ErrorLogging, "C3_Engine : UpdatePropertyTable() : ", ex);
            }



        }
        /// <summary>
        /// Adds one row holding the parameter name and its value.
        /// </summary>
        private void UpdatePropertyElement(string parameter, string value)
        {
            try
            {
                ArrayList dataElements = new ArrayList();

                dataElements.Add(parameter);

                dataElements.Add(value);

                // Each row has its own catch, so a failed row, for example when propTable is null,
                // is logged and the following rows are still tried.
                propTable.AddRowData(dataElements);
            }
            catch (Exception ex)
            {
                m_Host.WriteToDebugLogger(DebugModeType.ErrorLogging, "C3_Engine : UpdatePropertyElement() : ", ex);
            }
        }

        /// <summary>
        /// Returns false when the file is missing and true when it exists.
        /// </summary>
        public bool CheckFileAvailability(string fileLocation)
        {
            bool status = true;

            try
            {
                // File.Exists returns false rather than throwing for a null, empty or invalid
                // path, so those inputs also give false.
                if (!File.Exists(fileLocation))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Reached only if something inside the try throws.
                status = false;
                m_Host.WriteToDebugLogger(DebugModeType.ErrorLogging, "DPEngine() : CheckFileAvailability() : ", ex);
            }

            return status;
        }
        /// <summary>
        /// Used to create the Temp folder for saving packetdata, Test Results, Graphplots
        /// </summary>
        public string CreateReprotDirectory()
        {
            string strPath = "";
            // The base temp report folder is created before any subfolder is built from it.
            if (!Directory.Exists(ModuleHelper.DirTempreport))
                Directory.CreateDirectory(ModuleHelper.DirTempreport);


            // A test-configuration run starts a new parent folder named app mode, underscore,
            // timestamp. It also resets resultsKeeper and sets RunCount to 1. Any other call only
            // increments RunCount, so later runs go under the same parent.
            if (ModuleHelper.isTestConfigExecution)
            {
                ModuleHelper.resultsKeeper = new List<ResultsKeeperInfo>();
                ModuleHelper.RunCount = 1;
                ModuleHelper.ParentReprtFolder = ModuleHelper.DirTempreport + "\\" + GetAppMode() + "_" + ModuleHelper.GetCurrentDateAndTime();


                if (!Directory.Exists(ModuleHelper.ParentReprtFolder))
                    Directory.CreateDirectory(ModuleHelper.ParentReprtFolder);

            }
            else
                ModuleHelper.RunCount++;


            // The run folder sits under the parent and is named app mode, "_Run", the run number,
            // then a timestamp, for example "BPP_Run2_" followed by the time.
            string strDir =
                ModuleHelper.ParentReprtFolder + "\\" + GetAppMode() + "_Run" + ModuleHelper.RunCount.ToString() + "_" +
                ModuleHelper.GetCurrentDateAndTime();

            // When that folder already exists, Create_Dir is called and the name is rebuilt with a
            // fresh timestamp. That rebuilt folder is not created here.
            if (!Directory.Exists(strDir))
                Directory.CreateDirectory(strDir);
            else
            {
                strDir = Create_Dir();
                strDir =
                    ModuleHelper.ParentReprtFolder + "\\" + GetAppMode() + "_Run" + ModuleHelper.RunCount.ToString() + "_" +
                    ModuleHelper.GetCurrentDateAndTime();
            }
            // DirTempreport is replaced by the run folder. The report writers use it afterwards,
            // and a later test-configuration call builds its parent folder beneath it.
            ModuleHelper.DirTempreport = strDir;
            return strPath;
        }
        /// <summary>
        /// Records the execution stop time in every case, then writes the run report only while
        /// IsReportSave is set.
        /// </summary>
        public void updateTempReport(string folderLocation)
        {
            try
            {
                ModuleHelper.executionStopTime = DateTime.Now;
                if (ModuleHelper.IsReportSave)
                {
                    UpdateValuestoReport(folderLocation);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Used to save the packetdata, Test Results, Graphplots to save them in nexted folder
        /// </summary>
        public void UpdateValuestoReport(string folderlocation)
        {
            try
            {
                // Checked again here because this method is also public and may be called
                // directly.
                if (ModuleHelper.IsReportSave)
                {
                    if (!Directory.Exists(folderlocation))
                        Directory.CreateDirectory(folderlocation);

                    // Turns on every report section and output type, with empty engineer and lab
                    // texts, and points the output at folderlocation.
                    BRIVATRA_Report_Module DriGenrpt = new BRIVATRA_Report_Module();
                    DriGenrpt.StrTestEngTxt = "";
                    DriGenrpt.StrTestLabTxt = "";
                    DriGenrpt.m_SelectSaveedImages = true;
                    DriGenrpt.m_SelectPacketList = true;
                    DriGenrpt.m_SelectTestResults = true;
                    DriGenrpt.m_IsPacketSelected = true;
                    DriGenrpt.m_iSelectedPktIndex = 0;
                    DriGenrpt.m_SelectCSV = true;
                    DriGenrpt.m_SelectHTML = true;
                    DriGenrpt.m_SelectXML = true;
                    DriGenrpt.m_SelectCopyWfmFiles = true;
                    DriGenrpt.m_SelectProperty = true;
                    DriGenrpt.m_TableScreen = "";
                    DriGenrpt.m_ReportLocation = folderlocation;
                    // Geneate_Report and UpdateInputProperties run before the file writers, which
                    // then produce CSV, PDF, full PDF, HTML and JSON.
                    DriGenrpt.Geneate_Report();

                    // HTML and JSON use the timestamp that contains colons. CSV and PDF use the
                    // plain timestamp taken just after.
                    string strHTMLDateTim = ModuleHelper.GetCurrentDateAndTimewithcoln();
                    DriGenrpt.UpdateInputProperties();

                            string strReportTime = ModuleHelper.GetCurrentDateAndTime();

                            DriGenrpt.GenerateCSV_Report(strReportTime, folderlocation);
                            DriGenrpt.GeneratePDF_Report(strReportTime, folderlocation);
                            DriGenrpt.GeneratePDF_Full_Report(strReportTime, folderlocation);
                            DriGenrpt.GenerateHTML_Report(strHTMLDateTim, folderlocation);
                            DriGenrpt.GenerateJsonReport(strHTMLDateTim, folderlocation);

                    string strpath = folderlocation;

                    string strfwPath = ModuleHelper.DirSignalPath;

                    string strDbgPath = ModuleHelper.DirDebugFilePath;

                    // The debug log is copied only if it exists, as DebugLogger_ followed by the
                    // report time and ".log".
                    string strDstpath = folderlocation + "\\DebugLogger_" + strReportTime + ".log";

                    if (File.Exists(strDbgPath))
                    {
                        DriGenrpt.CopyDebugLogger(strDbgPath, strDstpath);
                    }

                    bool IsFirstTime = false;

                    // Clears the recorded test start times after the reports that may use them
                    // have been written.
                    ModuleHelper.debugLog_TestStartTime.Clear();

                    // The packet log is read from LogFiles\packetData.log under the app data
                    // folder and copied as PacketData_ followed by the report time and ".log".
                    string strSrcpath = FWAppObj.FWHost.AppDataFolder + "LogFiles\\packetData.log";

                    string strPktdstpath = folderlocation + "\\PacketData_" + strReportTime + ".log";

                    if (File.Exists(strSrcpath))
                    {
                        DriGenrpt.CopyDebugLogger(strSrcpath, strPktdstpath);
                    }

                        // Clearing IsReportSave stops the same pass from being written twice.
                        // RunSelectedTestCases sets it again at the start of each pass.
                        ModuleHelper.IsReportSave = false;


                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Writes the parent-level PDF, second PDF variant, HTML and JSON reports.
        /// </summary>
        public void UpdateParentValuestoReport(string folderlocation)
        {
            try
            {
                // Nothing is written while no parent folder has been set.
                if (ModuleHelper.ParentReprtFolder != "")
                {
                    // The argument is replaced by ModuleHelper.ParentReprtFolder, so the parent
                    // reports always go there.
                    folderlocation = ModuleHelper.ParentReprtFolder;

                    BRIVATRA_Report_Module DriGenrpt = new BRIVATRA_Report_Module();
                    DriGenrpt.StrTestEngTxt = "";
                    DriGenrpt.StrTestLabTxt = "";
                    DriGenrpt.m_SelectSaveedImages = true;
                    DriGenrpt.m_SelectPacketList = true;
                    DriGenrpt.m_SelectTestResults = true;
                    DriGenrpt.m_IsPacketSelected = true;
                    DriGenrpt.m_iSelectedPktIndex = 0;
                    DriGenrpt.m_SelectCSV = true;
                    DriGenrpt.m_SelectHTML = true;
                    DriGenrpt.m_SelectXML = true;
                    DriGenrpt.m_SelectCopyWfmFiles = true;
                    DriGenrpt.m_SelectProperty = true;
                    DriGenrpt.m_TableScreen = "";
                    DriGenrpt.m_ReportLocation = folderlocation;
                    // Unlike the per-run report, Geneate_Report is not called here. Only the input
                    // properties are updated before the parent files are generated.
                    string strHTMLDateTim = ModuleHelper.GetCurrentDateAndTimewithcoln();
                    DriGenrpt.UpdateInputProperties();

                    string strReportTime = ModuleHelper.GetCurrentDateAndTime();

                    DriGenrpt.GenerateParentPDF_Report(strReportTime, folderlocation);
                    DriGenrpt.GenerateParentPDF_Report_NOK9(strReportTime, folderlocation);
                    DriGenrpt.GenerateParentHTML_Report(strHTMLDateTim, folderlocation);
                    DriGenrpt.GenerateParentJsonReport(strHTMLDateTim, folderlocation);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at the ALWAYS level with the full exception text.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ALWAYS, "UpdateParentValuestoReport -> " + ex.ToString());
            }

        }
        /// <summary>
        /// Copies the current details of every test, in every group, into
        /// ModuleHelper.resultsKeeper and sets its trace path to DirSignalPath plus the test enum
        /// plus ".grltrace".
        /// </summary>
        public void updateResultKeeperTestcaseDetails()
        {
            bool isnotavailable = false;
            // Tests are matched by TestCaseEnum alone.
            foreach (QIAppMode key in ModuleHelper.AllMoiTestList.Keys)
            {
                foreach (TestCaseDetails testobject in ModuleHelper.AllMoiTestList[key])
                {
                    // isnotavailable is set to true for each entry that is compared and cleared on
                    // a match. A non-empty keeper with no match therefore leads to a new entry.
                    for (int i = 0; i < ModuleHelper.resultsKeeper.Count; i++)
                    {
                        isnotavailable = true;
                        // A match replaces the stored details object with the live one and
                        // rebuilds its path.
                        if (ModuleHelper.resultsKeeper[i].updatedTestCaseDetails.TestCaseEnum == testobject.TestCaseEnum)
                        {
                            ModuleHelper.resultsKeeper[i].updatedTestCaseDetails = testobject;
                            ModuleHelper.resultsKeeper[i].updatedPath = ModuleHelper.DirSignalPath + testobject.TestCaseEnum + ".grltrace";
                            isnotavailable = false;
                            break;
                        }

                    }
                    // With a non-empty resultsKeeper, a scan that found no match appends a new
                    // entry.
                    if (isnotavailable)
                    {
                        ResultsKeeperInfo resultskeepinfo = new ResultsKeeperInfo();
                        resultskeepinfo.updatedTestCaseDetails = testobject;
                        resultskeepinfo.updatedPath = ModuleHelper.DirSignalPath + testobject.TestCaseEnum + ".grltrace";

                        ModuleHelper.resultsKeeper.Add(resultskeepinfo);
                    }

                }
            }
        }


        /// <summary>
        /// Builds a path from DirTempreport, the app mode and RunCount with no timestamp. It
        /// creates no directory itself.
        /// </summary>
        private string Create_Dir()
        {
            string strPath = "";
            try
            {
                strPath = ModuleHelper.DirTempreport + "\\" + GetAppMode() + "_Run" + ModuleHelper.RunCount.ToString();
                if (Directory.Exists(strPath))
                {
                    Create_Dir();
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorLogging, "C3 : pnlResult : Create_Dir() - ", ex);
            }
            return strPath;
        }

        /// <summary>
        /// Gives the enum name of QIHelper.QIAppmode, for example "BPP", which the folder names
        /// above use.
        /// </summary>
        public string GetAppMode()
        {
            return TeldeVio.QIHelper.QIAppmode.ToString();
        }
        /// <summary>
        /// Prepares a run on the calling thread and then starts RunSelectedTestCases on
        /// _testExecutionThread. It returns early when the Ethernet link has FAILED. Otherwise it
        /// resets the data manager, sets the host to EXECUTING and copies the stored configuration
        /// into the static helpers.
        /// </summary>
        public void ExecuteTestCases(int rerunCount = 1)
        {
            try
            {
                // Cleared here so that a stop from an earlier run does not affect this one.
                ModuleHelper.ForceStoptestCase = false;
                FWAppObj.FWHost.isTekScopeFile = false;

                // In custom mode the tester is put into CTS mode before anything else is checked.
                if (QIHelper.EnabledCustomMode)
                {
                    objtesterComm.objTester.SetTester_CTS_Mode();
                }
                // Only FAILED blocks the run. Any other link state continues.
                if (FWAppObj.FWHost.EthernetConnectionStatus == EthernetConnectionState.FAILED)
                {
                    FWAppObj.FWHost.ShowMessage("Tester failed to establish Communication!. please check ethernet connection and re-run again.");
                    return;
                }
                // Captured data from earlier runs is cleared before the host is set to EXECUTING.
                FWAppObj.FWHost.RTDataManager.ResetDataManager();



                FWAppObj.FWHost.HostState = HostState.EXECUTING;

                // The app mode stored in the property bag replaces whatever QIHelper held.
                QIHelper.QIAppmode = (QIAppMode)FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.QIAppMode);

                // Everything below that reads config depends on the QIConfigurationData property
                // holding a QIConfiguration.
                QIConfiguration config = (QIConfiguration)FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.QIConfigurationData);
                ModuleHelper.PotentialPowerValue = config.PotentialPower;
                ModuleHelper.GetPRMCfromdata(config.PRMCCode);
                ModuleHelper.transmitterType= EnumHelper.GetEnumFromDescription<TransmitterType>(config.TransmitterType);
                // A configuration with ValidationMode true means automation mode, so IsManualMode
                // is its inverse.
                ModuleHelper.IsManualMode = !(config.ValidationMode);

                QIHelper._dutProfile = config.DutProfile;
                QIHelper.EnableGuaranteedpower_UI = config.isGuaranteedPowerEnabled;
                QIHelper.EnableMaxpowerProp_UI = config.isMaximumPowerEnabled;
                QIHelper.Guaranteedpower_UI = config.guaranteedPower;
                QIHelper.MaxpowerProp_UI = config.maximumPower;
                // The streamer saves each test's messages for the validator when this is on.
                QIHelper.EnableUnitTestCaseData = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.Enable_UnitTest_Data);
                // The timeout override is only sent for app modes in the Brivatra range, and only
                // when the option is on.
                if (QIHelper.disableCalibrationPhaseTimeout && (QIHelper.QIAppmode >= QIAppMode.BrivatraMoi && QIHelper.QIAppmode <= QIAppMode.Brivatra_1_3_COMMON))
                    objtesterComm.objTester.calibrationPhaseTimeoutControl(QIHelper.disableCalibrationPhaseTimeout);

                // RP_Mode is stored as text. It is turned back into the enum by its description
                // and kept as an int.
                QIHelper.RP_Mode = (int)EnumHelper.GetEnumFromDescription<RP_Mode>(config.RpMode);

                // BdiValue is hexadecimal text, and Convert.ToUInt32 with base 16 also accepts a
                // "0x" prefix. For example, "1A2B" becomes 6699.
                ModuleHelper.BdiValue = Convert.ToUInt32(config.BdiValue , 16);

                // Per-run options start from fixed values: load handling off, no coil chosen for
                // the foreign-object tests, decode index 0 and the coil-position button off.
                QIHelper.IsLoadHandleEnabled = false;

                QIHelper.FODtestCoilSelect = CoilType.NONE;

                QIHelper.FODtestCaseDecode = 0;
                QIHelper.EnableCoiloptimumPositionbtn = false;
                StatusWindow.DontOverwritestatus = false;
                // Marks that the test-case mode has been used.
                QIHelper.IsTestCaseModeExecuted = true;


                // A fresh summary is created for each run. RunSelectedTestCases adds one entry per
                // group in each pass.
                _testRunSummary = new TestRunCompletedInfo();

                StatusWindow.Clearresults();

                // Only test-configuration runs delete the temp files and clear resultsKeeper.
                // Other runs keep adding to them.
                if (ModuleHelper.isTestConfigExecution)
                    ModuleHelper.DeleteAppTempFiles(true, true);
                if (ModuleHelper.isTestConfigExecution)
                    ModuleHelper.resultsKeeper = new List<ResultsKeeperInfo>();

                // rerunCount is captured by the lambda. The thread is stored so that
                // StopTestExecution and Forcestop can abort it.
                _testExecutionThread = new Thread(() => { RunSelectedTestCases(rerunCount); });
                _testExecutionThread.Start();
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorLogging, "QIengine : ExecuteTestCases() -> ", ex);
            }
        }

        /// <summary>
        /// Sets the current-test marker to OTHERS after a run. StopTestExecution and Forcestop use
        /// this marker to find the running test.
        /// </summary>
        private void ResetAppVariables()
        {
            ModuleHelper.PresentExecuTestEnum = ComplianceTestEnum.OTHERS;
        }

        /// <summary>
        /// Returns the tester to its neutral configuration after each pass. It resets the firmware
        /// API state, turns off the user-defined values, forced RP mode and power offset, removes
        /// the full load when applied, and zeroes the multi-range offsets.
        /// </summary>
        private void DUT_Configuration_Reset()
        {
            // The API reset comes first, and the specific overrides are then turned off one by
            // one.
            objtesterComm.fWApiResets();
            objtesterComm.objTester.UserDef_QFValue(false, 20);
            objtesterComm.objTester.UserDef_RFValue(false, 90);
            // The forced RP mode is turned off while passing the mode stored by ExecuteTestCases.
            objtesterComm.objTester.ForceRPPMode(false, QIHelper.RP_Mode);
            objtesterComm.objTester.ConfigureReceivedPowerOffsetVal(false, 0, true, 0);
            // Same guard as in StopTestExecution, so the removal is sent at most once and its flag
            // is cleared.
            if (QIHelper.IsFullLoadResistanceApplied)
            {
                objtesterComm.objTester.FullLoadResistance(false, 0);
                QIHelper.IsFullLoadResistanceApplied = false;
            }
            // Three range offsets and three values, all zero, with true as the first argument.
            objtesterComm.objTester.rPMultiRangeOffset(true, new List<int> { 0, 0, 0 }, new List<double> { 0.0, 0.0, 0.0 });
        }

        /// <summary>
        /// Stops a run and marks what it left unfinished. It tells the streamer readers to stop,
        /// marks every non-completed test from the current one onward as FAIL with a reason, writes
        /// the reports, aborts the run thread and always ends with the host IDLE. Is_Cmd_Success is
        /// never changed after it is declared, so the method returns false.
        /// </summary>
        public bool Forcestop(bool bComErrOccuered)
        {
            bool Is_Cmd_Success = false;

            try
            {
                if (objtesterComm != null)
                {
                    if (objtesterComm.m_StrmSrv != null)
                    {
                        // The three read-stop flags are set only when either reader thread is
                        // still alive.
                        if (objtesterComm.m_StrmSrv.m_ACADCthread?.IsAlive == true ||
                            objtesterComm.m_StrmSrv.m_DCDMAthread?.IsAlive == true)
                        {
                            objtesterComm.m_StrmSrv.m_QIDataReadStopped = true;
                            objtesterComm.m_StrmSrv.m_ADCDataReadingStopped = true;
                            objtesterComm.m_StrmSrv.m_DCADCDataReadingStopped = true;
                        }
                    }

                    // bComErrOccuered chooses between the user-stop text and the Ethernet-error
                    // text stored on each failed test.
                    string strForceStopMsg = @"User stopped the execution";
                    if (bComErrOccuered)
                        strForceStopMsg = @"Tester ethernet error occured. Please restart the board and run the test cases";

                    bool bTCfound = false;
                    // Walks the groups in key order until the current test is found.
                    foreach (QIAppMode key  in ModuleHelper.AllMoiTestList.Keys)
                    {
                        // Once the current test is found, each later group is handled by pointing
                        // the marker at its first test. For groups A = [a1, a2, a3] and B = [b1,
                        // b2] with a2 running, a2 and a3 are marked, then b1 and b2.
                        if (bTCfound)
                            ModuleHelper.PresentExecuTestEnum = ModuleHelper.AllMoiTestList[key].First().TestCaseEnum;

                        for (int i = 0; i < ModuleHelper.AllMoiTestList[key].Count; i++)
                        {
                            TestCaseDetails testObj = ModuleHelper.AllMoiTestList[key][i];
                            if (testObj.TestCaseEnum == ModuleHelper.PresentExecuTestEnum)
                            {
                                // Marks the found test and every one after it in the same group,
                                // skipping tests already COMPLETED.
                                for (int j = i; j < ModuleHelper.AllMoiTestList[key].Count; j++)
                                {
                                    testObj = ModuleHelper.AllMoiTestList[key][j];
                                    if (testObj.TestExecutionStatus != TestRunningStatus.COMPLETED)
                                    {
                                        testObj.TestResultObject.UpdateTestResult(TestResult.FAIL);
                                        testObj.TestResultObject.UpdateTestDesc(strForceStopMsg);
                                    }
                                }

                                bTCfound = true;
                                // After the inner loop, testObj is the last test of the group, so
                                // that is the test whose entry is logged.
                                objtesterComm.DebugLogging(testObj.DisplayName, false,
                                                                   DateTime.Now.ToLongTimeString(), testObj);
                                break;
                            }
                        }
                    }

                    // Reports are written only when the run thread is still alive, and before it
                    // is aborted.
                    if (_testExecutionThread != null)
                    {
                        if (_testExecutionThread.IsAlive)
                        {
                            // Unlike StopTestExecution, the results keeper is not refreshed before
                            // the parent report.
                            updateTempReport(ModuleHelper.DirTempreport);
                            UpdateParentValuestoReport(ModuleHelper.ParentReprtFolder);
                            _testExecutionThread.Abort();
                            _testExecutionThread = null;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorLogging, "USBPDC2 : AppModule : ForceStop() -> ", ex);
            }
            // These run even after an exception. Report saving is switched back on for the next
            // run and the host always returns to IDLE.
            ModuleHelper.IsReportSave = true;
            FWAppObj.FWHost.HostState = HostState.IDLE;
            return Is_Cmd_Success;
        }

        public int UpdateStaticVariable_MOI_Report_Details()
        {
            int iStatus = 1;
            try
            {
                bool MultiRangeEnabled = true;

                QIConfiguration config = (QIConfiguration)FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.QIConfigurationData);
            }
            catch (Exception ex)
            {
            }

            return iStatus;
        }
  
        /// <summary>
        /// This will clear execution and its status will update to All testcases in UI
        /// </summary>
        public void BringUP_For_Selected_TestCases()
        {
            try
            {
                // Sets up one pass. It clears the results, builds and fills the property table,
                // creates an empty packet list, sets the spec version to QI_1_3 and resets the
                // firmware API state.
                m_Host.ResultsKeeper.ClearResults();

                // The property table must be created before UpdatePropertyTable, which fetches it
                // by name.
                CreatePropertyTable();
                UpdatePropertyTable();
                CreatePktListTable(false, "", 0);

                // The spec version is set to QI_1_3 at every pass, whatever value an earlier pass
                // left.
                TeldeVio.QIHelper.QI_Spec_Version = QISpecVersion.QI_1_3;

                // Resets the firmware API state on the tester before the engines run.
                objtesterComm.fWApiResets();
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorLogging, "USB_PD_Engine -->> BringUP_For_Selected_TestCases() -->> "
                    + ex);
            }
        }


        /// <summary>
        /// to execute seelected testcases using BW software
        /// </summary>
        private void RunSelectedTestCases(int rerunCount = 1)
        {
            try
            {
                // Runs on _testExecutionThread. Each pass resets selected results, prepares
                // tables, asks for the scope when needed and runs every group through its engine.
                // It then resets the tester and writes reports. The cleanup at the end runs only
                // when no exception occurs; the catch only logs.
                ModuleHelper.TestResultSummary = new TestResultSummaryModel();

                // The caller's IsReportSave value is kept and restored after all passes, because
                // each pass forces it on and the report writer clears it.
                bool orgreportsave = ModuleHelper.IsReportSave;

                ModuleHelper.Foldername = "New Project";


                // The project folder is created under the fixed name "New Project" before the
                // report folders.
                ModuleHelper.CreateNewProjectFolder(ModuleHelper.Foldername);

                // One report folder is created for the whole run, not one per pass.
                CreateReprotDirectory();
                ModuleHelper.IsTestcasesavin = true;
                // The loop bound is inclusive, so rerunCount = 1 gives two passes and rerunCount =
                // 0 gives one.
                for (int repeatTimes = 0; repeatTimes <= rerunCount; repeatTimes++)
                {
                    // Re-enabled at the start of every pass because UpdateValuestoReport clears it
                    // after writing.
                    ModuleHelper.IsReportSave = true;
                    int TestCaseCount = 0;

                    foreach (QIAppMode key in ModuleHelper.AllMoiTestList.Keys)
                    {
                        List<TestCaseDetails> testCaseList = ModuleHelper.AllMoiTestList[key];
                        // The total counts every test in every group, selected or not.
                        TestCaseCount += testCaseList.Count;
                        //Reset old results
                        for (int i = 0; i < testCaseList.Count; i++)
                        {
                            //Check if the TestCase is selected in the UI
                            if (testCaseList[i].IsSelected)
                            {
                                //Reset the test case result. Applicable if the user had executed the test cases previously
                                testCaseList[i].TestResultObject.ResetTestResults();
                            }
                        }
                    }

                    #region Start App Script

                    // Rebuilds the property and packet tables and resets firmware API state for
                    // this pass.
                    BringUP_For_Selected_TestCases();


                    #endregion



                    // For rerunCount = 2 the loop label reads "0/2", "1/2" and "2/2".
                    if (rerunCount > 0)
                        ModuleHelper.TestResultSummary.RepeatLoop = string.Format("{0}/{1}", repeatTimes, rerunCount);
                    // The total set here is the all-groups count from above.
                    ModuleHelper.TestResultSummary.TotalTestCaseCount = TestCaseCount;
                    ModuleHelper.executionStartTime = DateTime.Now;

                    // Despite its name, this list gets every test of every group, not only the
                    // selected ones.
                    ModuleHelper.AllSelectedTestCases.Clear();
                    foreach (QIAppMode key in ModuleHelper.AllMoiTestList.Keys)
                        ModuleHelper.AllSelectedTestCases.AddRange(ModuleHelper.AllMoiTestList[key]);

                    // The scope is requested once per pass when any scope-dependent test is
                    // listed, including TD 7.2.1 to 7.2.4 (enum values 163 to 166).
                    TestCaseDetails moiSelectedTC = ModuleHelper.AllSelectedTestCases.Find(x => (x.TestCaseEnum == ComplianceTestEnum.TD_5_2_2_Test_MP_TX_COM_MOD_TC2 ||
                    x.TestCaseEnum == ComplianceTestEnum.TD_5_2_2_Test_MP_TX_COM_MOD_TC1 ||
                    x.TestCaseEnum == ComplianceTestEnum.TD_5_3_3_5_Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC1 ||
                    x.TestCaseEnum == ComplianceTestEnum.TD_5_3_4_4_Test_MP_TX_SYSCTRL_NEG_END_TC1 ||
                    (int)x.TestCaseEnum >= (int)ComplianceTestEnum.TD_7_2_1_MP_TX_COM_MOD_TC1_Frequency_Modulation && (int)x.TestCaseEnum <= (int)ComplianceTestEnum.TD_7_2_4_MP_TX_COM_MOD_TC2a_Frequency_Modulation));
                    // The scope prompts run once per pass when any matching test is listed.
                    if (moiSelectedTC != null)
                    {

                         
                        FWAppObj.FWHost.ShowMessage("Scope required test cases was selected, \nPlease connect Scope as like the above Setup and Click OK",
                         "QI_SetupScopeimage.png", ModuleHelper.AppName, MessageBoxButtons.OK,
                                                        MessageBoxIcon.Asterisk,
                                                        MessageBoxDefaultButton.Button1
                                                        );
                        DialogResult dr = FWAppObj.FWHost.ShowMessage("Enter scope IP address in xxx.xxx.xxx.xx formate",
                        "Scope ehternet Ip address:", MessageBoxButtons.OKCancel,
                                                        MessageBoxIcon.Asterisk,
                                                        MessageBoxDefaultButton.Button1
                                                        , MessageBoxOptions.DefaultDesktopOnly, true, new List<string>(), true);
                        // The typed IP address is used only when OK is pressed. Cancel keeps the
                        // previous address.
                        if (FWAppObj.FWHost.UIMessageResponse.ResponseButton == ResponseButton.OK)
                        {
                            ScopeControl.ScopeIpAddress = FWAppObj.FWHost.UIMessageResponse.UserTextBoxInput;
                        }

                        // The scope is enumerated again on each pass. The connection status is set
                        // to false before a connection is tried.
                        objtesterComm.ResetScopeControl();
                        objtesterComm.ScopeObj.GetAllScopeDevices();
                        ScopeControl.ScopeConnectionStatus = false;
                        // Connects and applies the capture settings only when at least one device
                        // was found. Otherwise it shows a setup message and the run continues.
                        if (objtesterComm.ScopeObj.m_ListOfEquipments.Count > 0)
                        {
                            objtesterComm.ScopeObj.Connect();
                            objtesterComm.ScopeObj.Wait();
                            // The same setting call with 0.01 is made twice.
                            objtesterComm.ScopeObj.SetScopeSettingsTocapture65mswith2ns(0.01);
                            objtesterComm.ScopeObj.SetScopeSettingsTocapture65mswith2ns(0.01);
                        }
                        else
                        {
                            FWAppObj.FWHost.ShowMessage("Unable to Connect Tek Scope, Please verify Setup and make sure to install tekvisa software in testing PC and in Scope turn ON TekVisa LAN Server control then Try again.");
                        }
                    }

                    // Groups run in dictionary key order. The tester is configured for each group
                    // just before its engine runs.
                    foreach (QIAppMode key in ModuleHelper.AllMoiTestList.Keys)
                    {
                        // SelectedTestCaseList is set to the group being run, which
                        // StopTestExecution then searches.
                        ModuleHelper.SelectedTestCaseList = ModuleHelper.AllMoiTestList[key];
                        objtesterComm.QIappActiveCTS = EnumHelper.GetEnumDescription(key);
                        // Keys from LPP to EPP in enum order use QiTestEngine, after the potential
                        // power, the first PRMC code and the BDI have been sent.
                        if (key >= QIAppMode.LPP && key <= QIAppMode.EPP)
                        {
                            //Factory settings need to be applied on C3 board based on the profile selected by the user.

                            QiTestEngine QIengine = new QiTestEngine();
                            ModuleHelper.updatePowentialPowervalue();
                            // PRMCcode must contain at least one code, or First() throws and the
                            // pass ends in the catch.
                            objtesterComm.objTester.ConfigurePRMCCode(ModuleHelper.PRMCcode.First());
                            objtesterComm.objTester.SetBasicDeviceIdentifier(ModuleHelper.BdiValue);
                            QIengine.ExecuteQiTestcases();
                        }
                        else if (key >= QIAppMode.BrivatraMoi && key <= QIAppMode.Brivatra_1_3_COMMON)
                        {
                            //Factory settings need to be applied on C3 board based on the profile selected by the user.
                            if (!objtesterComm.objhelper.ValidateOptimumCoilCheckForExecution(null))
                            {
                                // A failed optimum-coil check shows this message and then leaves
                                // the group loop.
                                FWAppObj.FWHost.ShowMessage("Enabled Optimum Position Check and Optimum Position data was not provided, please Provide Optimum position data and Click Ok", FWAppObj.FWHost.AppDisplayName,
                                                        MessageBoxButtons.OK,
                                                        MessageBoxIcon.Asterisk,
                                                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                                // The break skips this group's summary entry, every later group in
                                // this pass and the check against the remaining passes' groups,
                                // but DUT_Configuration_Reset and the reports below still run.
                                break;
                            }
                            #region QIMoiTestEngine


                            // This range sends the BDI only. No PRMC code is configured before the
                            // engine runs.
                            QItestEngine1_3 QIMoiTestEngine = new QItestEngine1_3();
                            ModuleHelper.updatePowentialPowervalue();
                            objtesterComm.objTester.SetBasicDeviceIdentifier(ModuleHelper.BdiValue);
                            QIMoiTestEngine.ExecuteQiTestcases();

                            #endregion
                        }
                        else if (key == QIAppMode.Brivatra_1_3_PPDE_MOI || (key >= QIAppMode.Brivatra_Main_Resonance && key <= QIAppMode.Brivatra_Hight_freq_disturb))
                        {
                            // Brivatra_1_3_PPDE_MOI and the keys from Brivatra_Main_Resonance to
                            // Brivatra_Hight_freq_disturb use QItestEngine1_3_3, with the BDI
                            // only.
                            QItestEngine1_3_3 QIMoiTestEngine = new QItestEngine1_3_3();
                            ModuleHelper.updatePowentialPowervalue();
                            objtesterComm.objTester.SetBasicDeviceIdentifier(ModuleHelper.BdiValue);
                            QIMoiTestEngine.ExecuteQiTestcases();
                        }
                        else if (key == QIAppMode.Quavilor_PPDE)
                        {
                            //Quavilor MOI execution based on selected group "PP_DE" Execution
                            TestCaseDetails testCaseDetail =
                            ModuleHelper.SelectedTestCaseList.Find(x => x.TestCaseEnum == ComplianceTestEnum.TD_5_1_Frequency_Modulation_PP_TX_COM_MOD);
                            // The scope IP is requested only when the frequency-modulation test is
                            // in this group. No scope connection is made here.
                            if (testCaseDetail != null)
                            {
                                FWAppObj.FWHost.ShowMessage("Scope required test cases was selected, \nPlease connect Scope as like the above Setup and Click OK",
                         "QI_SetupScopeimage.png", ModuleHelper.AppName, MessageBoxButtons.OK,
                                                        MessageBoxIcon.Asterisk,
                                                        MessageBoxDefaultButton.Button1
                                                        );
                                DialogResult dr = FWAppObj.FWHost.ShowMessage("Enter scope IP address in xxx.xxx.xxx.xx formate",
                                "Scope ehternet Ip address:", MessageBoxButtons.OKCancel,
                                                        MessageBoxIcon.Asterisk,
                                                        MessageBoxDefaultButton.Button1
                                                        , MessageBoxOptions.DefaultDesktopOnly, true, new List<string>(), true);
                                if (FWAppObj.FWHost.UIMessageResponse.ResponseButton == ResponseButton.OK)
                                {
                                    ScopeControl.ScopeIpAddress = FWAppObj.FWHost.UIMessageResponse.UserTextBoxInput;
                                }
                            }

                            // Quavilor_PPDE sends the PRMC code and the BDI before its engine
                            // runs, as Quavilor_PPDE_2_0 does below.
                            QiTestEngine_PPDE QIengine = new QiTestEngine_PPDE();
                            ModuleHelper.updatePowentialPowervalue();
                            objtesterComm.objTester.ConfigurePRMCCode(ModuleHelper.PRMCcode.First());
                            objtesterComm.objTester.SetBasicDeviceIdentifier(ModuleHelper.BdiValue);
                            QIengine.ExecuteQiTestcases();
                        }
                        else if (key == QIAppMode.Quavilor_PPDE_2_0)
                        {
                            //Factory settings need to be applied on C3 board based on the profile selected by the user.

                            QiTestEngine_PPDE_2_0 QIengine = new QiTestEngine_PPDE_2_0();
                            ModuleHelper.updatePowentialPowervalue();
                            objtesterComm.objTester.ConfigurePRMCCode(ModuleHelper.PRMCcode.First());
                            objtesterComm.objTester.SetBasicDeviceIdentifier(ModuleHelper.BdiValue);
                            QIengine.ExecuteQiTestcases();
                        }


                        // An entry is added for every group that reaches this point, including a
                        // key that matched no branch. Its counts are always zero here.
                        _testRunSummary.MoisExecuted.Add(new MoiExecutionSummaryInfo()
                        {
                            Moi = objtesterComm.QIappActiveCTS,
                            PassCount = 0,
                            FailCount = 0,
                            NECount = 0
                        });
                    }
                    // The tester is reset once after all groups of the pass, not after each group.
                    DUT_Configuration_Reset();


                    List<TestCaseDetails> TempTestCases = new List<TestCaseDetails>();
                    foreach (QIAppMode key in ModuleHelper.AllMoiTestList.Keys)
                    {
                        List<TestCaseDetails> testCaseList = ModuleHelper.AllMoiTestList[key];
                        for (int i = 0; i < testCaseList.Count; i++)
                        {
                            if (testCaseList[i].IsSelected)
                                TempTestCases.Add(testCaseList[i]);
                        }
                    }
                    // Per-run and parent reports are written after every pass. The per-run report
                    // goes to DirTempreport, which CreateReprotDirectory set once for the whole
                    // run.
                    updateTempReport(ModuleHelper.DirTempreport);
                    UpdateParentValuestoReport(ModuleHelper.ParentReprtFolder);

                }


                // The caller's report setting is restored once all passes are done.
                ModuleHelper.IsReportSave = orgreportsave;





                // These run only when the passes finish without an exception: the current-test
                // marker is reset, the host goes IDLE and IsTestcasesavin is cleared.
                ResetAppVariables();
                FWAppObj.FWHost.HostState = HostState.IDLE;

                ModuleHelper.IsTestcasesavin = false;

            }
            catch (Exception ex)

            {

                // An exception leaves the host in whatever state the failing step left it.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorLogging, "QIengine : ExecuteTestCases() -> ", ex);
            }
        }

        /// <summary>
        /// Reloads a saved trace into the plot, then loads the test details saved beside it. The
        /// details come from the first file in the SignalFiles\Temp folder whose name contains
        /// ".json". The method returns true on every path that does not throw.
        /// </summary>
        public bool LoadSignalCaptureFile(string strFilepath)
        {
            // The trace must be reloaded first because the Temp folder read below is expected to
            // hold its files.
            ModuleHelper.GRLplot.reloadSavedTrace(strFilepath);

            // Backslashes are swapped for the platform separator so the same path also works where
            // '/' is used.
            string folderlocation = (FWAppObj.FWHost.AppDataFolder + "SignalFiles" + "\\Temp").Replace('\\', Path.DirectorySeparatorChar);
            // "*.json*" matches any name that contains ".json". GetFiles throws when the folder
            // does not exist, and nothing here catches that.
            string[] files = Directory.GetFiles(folderlocation, "*.json*");
            if (files.Length > 0)
            {
                if (File.Exists(files[0]))
                {
                    var strTobj = File.ReadAllText(files[0]);
                    // The loaded test's DisplayName becomes the ID used for offline loading. With
                    // no match, TestObj_Waveform is set to null.
                    ModuleHelper.TestObj_Waveform = (TestCaseDetails)JSONSerializer.Deserialize(typeof(TestCaseDetails), strTobj);
                    QIHelper.CurrentTestIDForOfflineLoading = ModuleHelper.TestObj_Waveform.DisplayName;
                }

            }
            else
                ModuleHelper.TestObj_Waveform = null;
            return true;
        }

        /// <summary>
        /// Passes the directory, file name and copy-file list to the plot's SaveTrace and returns
        /// true.
        /// </summary>
        public bool SaveCaptureFile(string strDir, string strflename, string strCopyfiles)
        {
            ModuleHelper.GRLplot.SaveTrace(strDir, strflename, strCopyfiles);
            return true;
        }
        /// <summary>
        /// Reads the end time from the sniffer's data store. Unlike GetSignalChannelNumbers, these
        /// two getters do not check the sniffer or the store for null.
        /// </summary>
        public double GetSignalStopTime()
        {
            return ModuleHelper.GRLplot.m_objSniffer.GetDataStoreHandle.GetSignalEndTime();
        }
        public double GetSignalStartTime()
        {
            return ModuleHelper.GRLplot.m_objSniffer.GetDataStoreHandle.GetSignalStartTime();
        }
        /// <summary>
        /// Returns the channel list of the loaded signal, or an empty list when there is no sniffer
        /// or no data store. Outside API mode, some current tests replace the list with the fixed
        /// channels 0, 1, 2, 3, 11 and 12.
        /// </summary>
        public List<int> GetSignalChannelNumbers()
        {
            if (ModuleHelper.GRLplot.m_objSniffer != null && ModuleHelper.GRLplot.m_objSniffer.GetDataStoreHandle != null)
            {
                List<int> ChannelNumbers = ModuleHelper.GRLplot.m_objSniffer.GetDataStoreHandle.GetChannelData;
                // The override is applied only when Host_APIState is false.
                if (!FWAppObj.FWHost.Host_APIState)
                {
                    // Walks integers from TD_6_3_19's value up to the number of names in
                    // ComplianceTestEnum. It acts as a membership test: the fixed list is returned
                    // when PresentExecuTestEnum equals a visited value inside one of the ranges
                    // below.
                    for (int testcase = (int)ComplianceTestEnum.TD_6_3_19_MP_TX_PERF_POWSTEERR_4W_TC1; testcase <= Enum.GetNames(typeof(ComplianceTestEnum)).Length; testcase++)
                    {
                        if ((testcase >= (int)ComplianceTestEnum.TD_6_3_19_MP_TX_PERF_POWSTEERR_4W_TC1 && testcase <= (int)ComplianceTestEnum.TD_6_3_24_MP_TX_PERF_POWSTEERR_TC1) ||
                            (testcase >= (int)ComplianceTestEnum.TD_6_3_18_MP_TX_PERF_POWSTEERR_TC1 && testcase <= (int)ComplianceTestEnum.TD_6_3_21_MP_TX_PERF_POWSTEERR_TC1) ||
                            (testcase >= (int)ComplianceTestEnum.TD_6_3_8_MP_TX_PERF_MFUNSOPER_2W_TC1 && testcase <= (int)ComplianceTestEnum.TD_6_3_9_MP_TX_PERF_MFUNSOPER_TC1) ||
                            (testcase >= (int)ComplianceTestEnum.TD_6_3_4_MP_TX_PERF_POWSTEERR_2W_PING_FREQ_TC1 && testcase <= (int)ComplianceTestEnum.TD_6_3_5_MP_TX_PERF_POWSTEERR_2W_DIODE_VOLTAGE_TC1) ||
                            (testcase >= 754 && testcase <= 777) ||
                            (testcase >= (int)ComplianceTestEnum.TD_EL_TR_Inductance && testcase <= (int)ComplianceTestEnum.TD_EL_TR_Inductance_Start_End) ||
                            (testcase >= (int)ComplianceTestEnum.TD_6_2_35_2W_Neg_Pwr_Adj_TC1 && testcase <= (int)ComplianceTestEnum.TD_6_2_35_2W_Neg_Pwr_Adj_TC2))
                            if ((int)ModuleHelper.PresentExecuTestEnum == testcase)
                            {
                                // The first match replaces the list and ends the search.
                                ChannelNumbers = new List<int> { 0, 1, 2, 3, 11, 12 };
                                break;
                            }
                    }
                }
                return ChannelNumbers;
            }
            else
            {
                // A fresh empty list is returned when there is no capture, never null.
                return new List<int>();
            }
        }
        /// <summary>
        /// Parses hex text into bytes, two digits per byte, ignoring spaces. For example, "0A 1 B2"
        /// becomes "0A1B2", then "0A 1B 2", then 0x0A, 0x1B, 0x02; an odd-length string leaves a
        /// single last digit. Empty input gives an empty list.
        /// </summary>
        public List<byte> String2ByteList(string String_List)
        {
            List<byte> returnlist = new List<byte>();
            try
            {
                // Null input passes this check and then throws at Replace. The catch logs it and
                // an empty list is returned.
                if (String_List != "")
                {
                    // Spaces are removed first so that pairing does not depend on how the input
                    // was spaced.
                    string strtemp = String_List.Replace(" ", "");
                    var sb = new System.Text.StringBuilder();
                    for (int i = 0; i < strtemp.Length; i++)
                    {

                        // A space goes before every even index except 0, which splits the text
                        // into two-digit groups.
                        if (i != 0 && i % 2 == 0)
                            sb.Append(' ');

                        sb.Append(strtemp[i]);
                    }
                    string strFinal = sb.ToString();
                    var pieces = strFinal.Split(' ');
                    for (int i = 0; i < pieces.Length; i++)
                    {
                        // A non-hex group throws. The bytes parsed before it stay in the returned
                        // list.
                        returnlist.Add(Convert.ToByte(pieces[i], 16));
                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorLogging, "QIengine : String2ByteList() -> ", ex);
            }
            return returnlist;
        }
        /// <summary>
        /// Returns display points for one channel. While a run is EXECUTING it reads the live
        /// store, either the whole channel when both times are 0 or less, or the given window at
        /// iNumOfSamples. In any other state it reads the offline store. It returns null when an
        /// exception is logged.
        /// </summary>
        public ShortDisplayPoint GetSignalPlotDetails(int channelNumber, double dStartTimeInSecs, double dStopTimeInSecs, int iNumOfSamples)
        {
            try
            {
                // Only the EXECUTING state counts as live. IDLE and every other state use the
                // offline call.
                if (FWAppObj.FWHost.HostState == HostState.EXECUTING)
                {
                    // Both bounds must be 0 or less to get the whole channel. A positive stop time
                    // with a start of 0 uses the windowed call.
                    if ((dStartTimeInSecs <= 0.0) && (dStopTimeInSecs <= 0.0))

                        return ModuleHelper.GRLplot.m_objSniffer.GetDataStoreHandle.GetDisplayPoints(channelNumber);
                    else

                        return ModuleHelper.GRLplot.m_objSniffer.GetDataStoreHandle.GetDisplayPoints_withinTimestamp(channelNumber, dStartTimeInSecs, dStopTimeInSecs, iNumOfSamples);
                }
                else
                {

                    // The offline call takes the same window and sample count, with true as the
                    // last argument.
                    return ModuleHelper.GRLplot.m_objSniffer.GetDataStoreHandle.GetDisplayPointsOffline(channelNumber, dStartTimeInSecs, dStopTimeInSecs, iNumOfSamples, true);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ALWAYS, "QIEngine -> GetSignalPlotDetails()" + ex);
            }
            return null;
        }

        /// <summary>
        /// Copies a slice of the live packet store into cclinePackets, fills each packet's gaps to
        /// its neighbours and, when polling, moves the next-read index past the last packet
        /// returned.
        /// </summary>
        public void GetCCLinePacketDetails(int msgStartIndex, int StopIndex, out List<QIPktData> cclinePackets, bool IsStreamingbucketPol = false)
        {
            // The out list is created first, so callers always receive a list, empty when the
            // store is null or empty.
            cclinePackets = new List<QIPktData>();
            try
            {
                // The null-conditional makes a missing store compare as false, which skips the
                // copy.
                if (FWAppObj.FWHost.RTDataManager.RTCCLinePktStore?.Count > 0)
                {
                    // When either index is past Count, the whole store is returned instead of a
                    // slice.
                    if (FWAppObj.FWHost.RTDataManager.RTCCLinePktStore.Count < msgStartIndex || FWAppObj.FWHost.RTDataManager.RTCCLinePktStore.Count < StopIndex)
                    {
                        cclinePackets.AddRange(FWAppObj.FWHost.RTDataManager.RTCCLinePktStore);
                    }
                    else
                    {
                        // Both indexes are within Count here. With Count 10, start 3 and stop 7
                        // give indexes 3 to 6, start 3 and stop 0 give 3 to 9, start 0 and stop 7
                        // give 0 to 6, and both 0 or less give everything. A start above the stop
                        // makes GetRange throw; that is logged and the list comes back empty.
                        if (msgStartIndex > 0 && StopIndex <= 0)
                            cclinePackets.AddRange(FWAppObj.FWHost.RTDataManager
                                .RTCCLinePktStore.GetRange(msgStartIndex, FWAppObj.FWHost.RTDataManager.RTCCLinePktStore.Count - msgStartIndex));
                        else if (msgStartIndex > 0 && StopIndex > 0)
                            cclinePackets.AddRange(FWAppObj.FWHost.RTDataManager
                                .RTCCLinePktStore.GetRange(msgStartIndex, StopIndex - msgStartIndex));
                        else if (msgStartIndex <= 0 && StopIndex > 0)
                            cclinePackets.AddRange(FWAppObj.FWHost.RTDataManager.RTCCLinePktStore.GetRange(0, StopIndex));
                        else
                            cclinePackets.AddRange(FWAppObj.FWHost.RTDataManager.RTCCLinePktStore);
                    }

                }


                // Gaps are filled on the returned packet objects themselves.
                UpdatePktTimeDif(cclinePackets);
                // Polling moves m_lastQImsgIndex to one past the Index of the last packet
                // returned, so the next poll can begin there.
                if (cclinePackets.Count > 0 & IsStreamingbucketPol)
                    FWAppObj.FWHost.RTDataManager.m_lastQImsgIndex = cclinePackets.Last().Index + 1;
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ALWAYS, "QIEngine -> GetCCLinePacketDetails()" + ex);
            }
        }
        /// <summary>
        /// Links each kept packet to its neighbours by index and time gap. The first packet is also
        /// linked to the last packet of the previous call, through objtesterComm.QIlastpacket.
        /// </summary>
        public void UpdatePktTimeDif(List<QIPktData> pktlist)
        {
            try
            {
                // The gaps are computed on a filtered copy of the list. The packet objects are
                // shared, so the links appear on the caller's packets.
                List<QIPktData> tempPktList = new List<QIPktData>();

                for (int i = 0; i < pktlist.Count; i++)
                {
                    // Keeps packets that are not firmware assertions, assertions of type
                    // Ping_Detected, and any packet of type Shutdown.
                    if (!(pktlist[i].IsFWassertionMsg && pktlist[i].PktType != @"Ping_Detected") || pktlist[i].PktType == "Shutdown")
                        tempPktList.Add(pktlist[i]);
                }

                // Interior packets, index 1 to Count - 2, get both their previous and next gaps.
                for (int j = 1; j < (tempPktList.Count - 1); j++)
                    UpdateTimeDif(tempPktList[j], tempPktList[j - 1], tempPktList[j + 1]);

                if (tempPktList.Count > 0)
                {
                    // The previous batch's last kept packet becomes the first packet's
                    // predecessor. On the very first call it is null and this is skipped.
                    if (objtesterComm.QIlastpacket != null)
                        UpdateTimeDif(tempPktList[0], objtesterComm.QIlastpacket);

                    // With two or more packets, the first one also gets its next gap. Its previous
                    // link is written again with the same packet.
                    if (tempPktList.Count > 1)
                        UpdateTimeDif(tempPktList[0], objtesterComm.QIlastpacket, tempPktList[1]);

                    // The last packet gets its previous gap only when there are at least three.
                    // With exactly two, only the first packet is linked.
                    if (tempPktList.Count > 2)
                    {
                        UpdateTimeDif(tempPktList.Last(), tempPktList[tempPktList.Count - 2]);
                    }

                    // The last kept packet is remembered so that the next batch can link to it.
                    objtesterComm.QIlastpacket = tempPktList.Last();
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ALWAYS, "QIEngine -> UpdatePktTimeDif()" + ex);
            }
        }
        /// <summary>
        /// Fills the current packet's links. The next gap is the next packet's start minus the
        /// current stop, and the previous gap is the current start minus the previous stop. With
        /// start 1000, stop 1200, next start 1500 and previous stop 800, the gaps are 300 and 200;
        /// overlapping packets give negative gaps.
        /// </summary>
        void UpdateTimeDif(QIPktData qICurrentPkt, QIPktData PrevPkt = null, QIPktData NextPkt = null)
        {
            if (NextPkt != null)
            {
                // Each link stores the neighbour's Index as well as the gap.
                qICurrentPkt.NextQImsgDif.index = NextPkt.Index;
                qICurrentPkt.NextQImsgDif.TimeDifference = NextPkt.StartTick - qICurrentPkt.StopTick;
            }

            if (PrevPkt != null)
            {
                qICurrentPkt.PrevQImsgDif.index = PrevPkt.Index;
                // A null neighbour leaves that side's link as it was.
                qICurrentPkt.PrevQImsgDif.TimeDifference = qICurrentPkt.StartTick - PrevPkt.StopTick;
            }
        }

        /// <summary>
        /// Replays saved captures through the test validators. Each subfolder two levels below
        /// AutomationUnitTesting names a test in the text before its first '-'. Its JSON files
        /// refill the data stores and decoder, the matching test class validates them, and one HTML
        /// report covers all results.
        /// </summary>
        public void RunUnitTestCases()
        {
            // Backslashes are swapped for the platform separator so the path also works with '/'.
            string strTempFile = (FWAppObj.FWHost.AppDataFolder + "Report" + @"\UnitTestFiles\AutomationUnitTesting").Replace('\\', Path.DirectorySeparatorChar);
            try
            {
                TestCaseDetails firstobjtest = null;
                List<TestCaseDetails> allresultkepper = new List<TestCaseDetails>();
                List<TestCaseDetails> objtest = new List<TestCaseDetails>();
                List<UnitTestcaseResult> allmodificationresults = new List<UnitTestcaseResult>();
                // When the folder is missing nothing is validated, but the report is still
                // generated from the empty lists.
                if (Directory.Exists(strTempFile))
                {
                    string[] folder = Directory.GetDirectories(strTempFile);

                    for (int i = 0; i < folder.Length; i++)
                    {
                        string[] subfolder = Directory.GetDirectories(folder[i]);

                        for (int j = 0; j < subfolder.Length; j++)
                        {
                            ComplianceTestEnum testenum;
                            // For a subfolder named "TD_X-run1", the prefix "TD_X" is taken as the
                            // enum name.
                            string path = Path.GetFileName(subfolder[j]);
                            string[] testnames = path.Split('-');
                            // A prefix that is not an enum name leaves testenum at the enum's zero
                            // value, and the class lookup uses that value's name.
                            Enum.TryParse(testnames[0], out testenum);

                            Assembly assem = Assembly.GetExecutingAssembly();
                            // The validator class must be a type in this assembly whose simple
                            // name equals the enum name. Subfolders without one are skipped
                            // entirely.
                            Type classtype = assem.GetTypes().FirstOrDefault(t => t.Name == testenum.ToString());
                            if (classtype != null)
                            {
                                // Captured data from the previous subfolder is cleared before the
                                // new files are loaded.
                                FWAppObj.FWHost.RTDataManager.ResetDataManager();

                                List<QIMsg> lstQImsgs = new List<QIMsg>();
                                List<AssersionMsg> lstAssersionMsgs = new List<AssersionMsg>();

                                string[] subfiles = Directory.GetFiles(subfolder[j]);
                                // Every input file is optional. The two message lists stay empty,
                                // and the data stores keep their cleared contents, when their file
                                // is absent.
                                if (subfiles.Contains(Path.Combine(subfolder[j], "_Assertionmsgs.json")))
                                {
                                    using (StreamReader r = new StreamReader(Path.Combine(subfolder[j], "_Assertionmsgs.json")))
                                    {
                                        string json = r.ReadToEnd();
                                        lstAssersionMsgs = JsonConvert.DeserializeObject<List<AssersionMsg>>(json);
                                    }
                                }

                                if (subfiles.Contains(Path.Combine(subfolder[j], "_QImsgs.json")))
                                {
                                    using (StreamReader r = new StreamReader(Path.Combine(subfolder[j], "_QImsgs.json")))
                                    {
                                        string json = r.ReadToEnd();
                                        lstQImsgs = JsonConvert.DeserializeObject<List<QIMsg>>(json);
                                    }
                                }

                                // Each chunk file replaces its store's contents. For coil and
                                // rect, the last ADC timestamp is also set from the final chunk,
                                // so those files must hold at least one chunk.
                                if (subfiles.Contains(Path.Combine(subfolder[j], "RTDCoilChunk.json")))
                                {
                                    using (StreamReader r = new StreamReader(Path.Combine(subfolder[j], "RTDCoilChunk.json")))
                                    {
                                        string json = r.ReadToEnd();
                                        FWAppObj.FWHost.RTDataManager.RTDataStore_Coil.Clear();
                                        List<DecodedDataChunk> lstDataChunk = new List<DecodedDataChunk>();
                                        lstDataChunk.AddRange(JsonConvert.DeserializeObject<List<DecodedDataChunk>>(json));
                                        FWAppObj.FWHost.RTDataManager.RTDataStore_Coil.AddRange(FWAppObj.FWHost.RTDataManager.GetRTDataChunkFromDecodedObj(lstDataChunk));
                                        // Last() throws on an empty list, which ends the whole
                                        // replay in the catch below.
                                        FWAppObj.FWHost.RTDataManager.m_LastADCTimeStamp_coil = FWAppObj.FWHost.RTDataManager.RTDataStore_Coil.Last().TimeStamp;
                                    }
                                }

                                if (subfiles.Contains(Path.Combine(subfolder[j], "RTDRectChunk.json")))
                                {
                                    using (StreamReader r = new StreamReader(Path.Combine(subfolder[j], "RTDRectChunk.json")))
                                    {
                                        string json = r.ReadToEnd();
                                        FWAppObj.FWHost.RTDataManager.RTDataStore_Rect.Clear();
                                        List<DecodedDataChunk> lstDataChunk = new List<DecodedDataChunk>();
                                        lstDataChunk.AddRange(JsonConvert.DeserializeObject<List<DecodedDataChunk>>(json));
                                        FWAppObj.FWHost.RTDataManager.RTDataStore_Rect.AddRange(FWAppObj.FWHost.RTDataManager.GetRTDataChunkFromDecodedObj(lstDataChunk));
                                        FWAppObj.FWHost.RTDataManager.m_LastADCTimeStamp_rect = FWAppObj.FWHost.RTDataManager.RTDataStore_Rect.Last().TimeStamp;
                                    }
                                }

                                if (subfiles.Contains(Path.Combine(subfolder[j], "RTDTempChunk.json")))
                                {
                                    using (StreamReader r = new StreamReader(Path.Combine(subfolder[j], "RTDTempChunk.json")))
                                    {
                                        string json = r.ReadToEnd();
                                        FWAppObj.FWHost.RTDataManager.RTDataStore_Temp.Clear();
                                        List<DecodedDataChunk> lstDataChunk = new List<DecodedDataChunk>();
                                        lstDataChunk.AddRange(JsonConvert.DeserializeObject<List<DecodedDataChunk>>(json));
                                        FWAppObj.FWHost.RTDataManager.RTDataStore_Temp.AddRange(FWAppObj.FWHost.RTDataManager.GetRTDataChunkFromDecodedObj(lstDataChunk));
                                    }
                                }

                                // Modifications.json gives the expected result for this capture.
                                // Without it the capture is recorded as an unmodified pass.
                                if (subfiles.Contains(Path.Combine(subfolder[j], "Modifications.json")))
                                {
                                    using (StreamReader r = new StreamReader(Path.Combine(subfolder[j], "Modifications.json")))
                                    {
                                        string json = r.ReadToEnd();
                                        var multipleresults = new UnitTestcaseResult();
                                        allmodificationresults.Add(JsonConvert.DeserializeObject<UnitTestcaseResult>(json));

                                    }
                                }
                                else
                                {
                                    // Exactly one modification result is added for each validated
                                    // subfolder, so this list stays the same length as
                                    // allresultkepper.
                                    UnitTestcaseResult multipleresults = new UnitTestcaseResult();
                                    multipleresults.Result = TestResult.PASS;
                                    multipleresults.StrModifiedData = "Pass case, NO Modifications";
                                    allmodificationresults.Add(multipleresults);
                                }

                                // The decoder is loaded only when both message lists have entries.
                                // A null list from a JSON "null" counts as empty, and the
                                // decoder's list is reset instead.
                                if ((lstQImsgs?.Count > 0) && (lstAssersionMsgs?.Count > 0))
                                    objtesterComm.m_StrmSrv.m_objStreamerData.objpdDecode.UpdateDecodeEngine(lstQImsgs, lstAssersionMsgs);
                                else
                                    objtesterComm.m_StrmSrv.m_objStreamerData.objpdDecode.ResetMsgList();

                                // Clears the skip flag that StopTestExecution sets, so the
                                // validator runs.
                                ModuleHelper.IsSkip_testCase = false;
                                // The loaded messages are the whole capture: it is read from its start.
                                objtesterComm.AllmsgCount = 0;

                                // The class needs a parameterless constructor and must implement
                                // iTestCase, or the cast throws.
                                var _iTestCaseobj = (iTestCase)Activator.CreateInstance(classtype);
                                _iTestCaseobj.ObjComm = objtesterComm;

                                var qIvalidationhelpers = new List<QIvalidationhelper>();
                                // One helper carries the decoder's messages with no subtest, as
                                // the validator's only input.
                                qIvalidationhelpers.Add(new QIvalidationhelper(objtesterComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
                                _iTestCaseobj.qIvalidationhelpers = qIvalidationhelpers;
                                // Each capture gets a new TestCaseDetails in CustomMode, so
                                // results from earlier runs do not carry over.
                                _iTestCaseobj.testCase = new TestCaseDetails(testenum, testenum.ToString(), TestGroup.V_1_3_TEST_CASES, "", false, QIAppMode.CustomMode);
                                _iTestCaseobj.ValidateTest();

                                // objtest gets, for every validated subfolder, the test case most
                                // recently created at j == 0, which pairs each run with its
                                // folder's first run. allresultkepper gets each run's own test
                                // case.
                                if (j == 0)
                                    firstobjtest = _iTestCaseobj.testCase;
                                objtest.Add(firstobjtest);

                                allresultkepper.Add(_iTestCaseobj.testCase);

                                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ALWAYS, "Validation for " + _iTestCaseobj.testCase.DisplayName + " - " + j + " Completed");
                            }
                        }
                    }

                }

                // The report receives three lists of the same length: run results, first-run
                // references and expected modifications.
                BRIVATRA_Report_Module DriReport = new BRIVATRA_Report_Module();

                DriReport.GenerateHTMLReportforUnitCase(strTempFile, false, allresultkepper, objtest, allmodificationresults);


            }
            catch (Exception ex)
            {
                // Any exception ends the replay and shows this message. No report is written in
                // that case.
                FWAppObj.FWHost.ShowMessage("Error while running unit Test cases, check File names properly");

            }


        }
        /// <summary>
        /// Reads every file in EMUnitTestOutFiles and AutoModeTestOutFiles as a TestCaseDetails
        /// JSON and passes the two lists to the unit-case HTML report with true as its flag.
        /// </summary>
        public void GererateUnitTestCasesforExercisermode()
        {
            string strTempFile = (FWAppObj.FWHost.AppDataFolder + "Report" + @"\UnitTestFiles").Replace('\\', Path.DirectorySeparatorChar);
            string strEMTempFile = Path.Combine(strTempFile, "EMUnitTestOutFiles");
            string strAMTempFile = Path.Combine(strTempFile, "AutoModeTestOutFiles");
            string fileNameGet = "";
            List<TestCaseDetails> objtestEMtemp = new List<TestCaseDetails>();
            List<TestCaseDetails> objtestAMtemp = new List<TestCaseDetails>();
            // There is no catch, so a missing folder or a file that fails to deserialize throws to
            // the caller.
            string[] EMTCfiles = Directory.GetFiles(strEMTempFile);
            for (int i = 0; i < EMTCfiles.Length; i++)
            {
                string objOutTxt = "";
                using (StreamReader streamReader = new StreamReader(EMTCfiles[i]))
                {
                    objOutTxt = streamReader.ReadToEnd();
                    fileNameGet = ((FileStream)streamReader.BaseStream).Name;
                    fileNameGet = System.IO.Path.GetFileName(fileNameGet);
                    TestCaseDetails objtest = (TestCaseDetails)JSONSerializer.Deserialize(typeof(TestCaseDetails), objOutTxt);

                    objtestEMtemp.Add(objtest);
                }
            }
            string[] AMTCfiles = Directory.GetFiles(strAMTempFile);
            for (int i = 0; i < AMTCfiles.Length; i++)
            {
                string objOutTxt = "";
                using (StreamReader streamReader = new StreamReader(AMTCfiles[i]))
                {
                    objOutTxt = streamReader.ReadToEnd();
                    fileNameGet = ((FileStream)streamReader.BaseStream).Name;
                    fileNameGet = System.IO.Path.GetFileName(fileNameGet);
                    TestCaseDetails objtest = (TestCaseDetails)JSONSerializer.Deserialize(typeof(TestCaseDetails), objOutTxt);

                    objtestAMtemp.Add(objtest);
                }
            }
            // The two lists are built in the order GetFiles returns, which .NET does not guarantee
            // to be sorted. Entries are not matched by file name.
            BRIVATRA_Report_Module DriReport = new BRIVATRA_Report_Module();
            DriReport.GenerateHTMLReportforUnitCase(strTempFile, true, objtestEMtemp, objtestAMtemp);

        }
        /// <summary>
        /// Registers every property this engine reads, each with its type and two initial values.
        /// It runs before the property file is loaded.
        /// </summary>
        private void AssignDefaultPropertyValues(string appRoot)
        {
            try
            {


                // Most properties get the same value twice. QIConfigurationData's first
                // registration passes null as its last argument.
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.IP_CONFIG_TYPE,
                                                            typeof(IPConfigType), IPConfigType.Auto, IPConfigType.Auto));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.C2_HWStatus, typeof(C2HWConnStatus),
                                                            C2HWConnStatus.Not_Connected, C2HWConnStatus.Not_Connected));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.C2_FWVersion, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.C2_Serial, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.C2_HWIP, typeof(string), "192.168.255.1",
                                                            "192.168.255.1"));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.C2_HWPort, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Images, typeof(List<string>),
                                                            new List<string>(), new List<string>()));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.BSUTName, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.SelectTestConditionsTab, typeof(string), "",
                                                            ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.PropertyTab, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.OnChkRun, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.OnChkTestPage, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.ON_CLICK_ON_RUN, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.ON_CLICK_ON_DEBUG_LOG_TAB, typeof(string), "",
                                                            ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.ON_CLICK_ON_TEST_SELECT_TAB, typeof(string),
                                                            "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.ON_CLICK_ON_REPORT_TAB, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.C2_Version, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.C2_Calibration, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.C2_HWLicense,
                                                               typeof(Dictionary<C3_hardwareLicense, LicenseType>),
                                                               new Dictionary<C3_hardwareLicense, LicenseType>(),
                                                               new Dictionary<C3_hardwareLicense, LicenseType>()));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.C2_TransmitterType, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.C2_Calibrationdate, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.C2_NextCalibrationDate, typeof(string), "", ""));
                // QIConfigurationData is registered again further down with a new QIConfiguration
                // for both values. Which registration stands depends on AddProperty.
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.QIConfigurationData,
                                                            typeof(QIConfiguration), new QIConfiguration(),
                                                            null));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.QIAppMode, typeof(QIAppMode),
                                                            QIAppMode.BPP, QIAppMode.BPP));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.QIThermoMuxCal, typeof(Dictionary<ThermoMuxChannel, int>),
                                                            new Dictionary<ThermoMuxChannel, int>(),
                                                            new Dictionary<ThermoMuxChannel, int>()));

                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.PLL_Calibration, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Initial_Coil, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Kp_Ppp_Coil, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Stepper, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Use_FST_KP, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.QI_Config_Packet, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.FullLoadResistance, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.FMTolerance, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Full_Ramp_30msPing, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.RGC_SYSTEM_CONFIG, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Qi14_Min_Current, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Wait_time, typeof(int), 64, 64));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Ping_Interval, typeof(int), 244, 244));
                m_Host.PropertyBag.AddProperty(new  Property(PropertyItem.Coil_Stability, typeof(int), 55, 55));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.C2_EloadFWVersion, typeof(double), 0, 0));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Exlude_Non_main_coil, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Full_Load, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.PCS_4W_WA, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Ultra_Fast_Apping_Mode, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Full_Ramp_Normal_MOI, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Alt_PRMC, typeof(int), 50, 50));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.PMCF, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.FPOD, typeof(int), 650, 650));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Load_Handle_Enabled, typeof(bool), false, false));
                // PCS_4W_01, Retained_Ping, DUT_DE_EN and Back_2_Ping_even_during_report are the
                // only flags registered as true. Every other bool starts false.
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.PCS_4W_01, typeof(bool), true, true));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Abort_Coil_Check, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Offsetvalue, typeof(int), 0, 0));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Retained_Ping, typeof(bool), true, true));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Config_On_Null_Ramp, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Long_FOD_End, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.DUT_DE_EN, typeof(bool), true, true));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Full_Load_FOD_Resina, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Power_limited_30w, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Extended_Status, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.RP_Mode, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Disable_Calibration_Timeout, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Back_2_Ping_even_during_report, typeof(bool), true, true));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.ExecutionLogFile, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Enable_UnitTest_Data, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.IS_EPP10, typeof(bool), false, false));
                // SELECTED_CERTIFICATION takes whatever QIHelper.QIAppmode holds when the engine
                // is constructed.
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.SELECTED_CERTIFICATION, typeof(QIAppMode), QIHelper.QIAppmode, QIHelper.QIAppmode));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.QIConfigurationData, typeof(QIConfiguration), new QIConfiguration(), new QIConfiguration()));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.SELECTED_THERMOCOUPLE, typeof(Dictionary<ThermoMuxChannel, int>), new Dictionary<ThermoMuxChannel, int>(), new Dictionary<ThermoMuxChannel, int>()));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.BROKEN_LOAD2, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.MANUFACTURE_NAME, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.DUTModelNo, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.DUT_SerialNumber, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Remarks, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.TESTENGINEER_NAME, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Testlaboratory, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.TestLabManager, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Location, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Email, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.PhoneNumber, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.LaboratoryLocation, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.LaboratoryManager, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Technician_Location, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.TechnicianName, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.DutId, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.EloadSN, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.ELoadSerialNumber, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.TestLaboRATORYNameMOI, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.TestLaboRATORYLoCATIONMOI, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.TestLaboRATORYMANAGERMOI, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.testenggMOI, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.MaILIDMOI, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.renarkMOI, typeof(string), "", ""));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.CalibrationDate, typeof(long), 0L, 0L));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.EloadCalibrationDate, typeof(long), 0L, 0L));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.EloadCalibrationExpDate, typeof(long), 0L, 0L));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Eload_last_calib, typeof(long), 0L, 0L));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Eload_calib_validity, typeof(long), 0L, 0L));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.InvalidTimeStampLogCompleteData, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.ChangeLoadAsPerTestCase, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.DebugMode, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.DynamicItem_60, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.ENABLEPREQI15POWERSOURCE_IP1ET, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.FODLoadControl, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.FODTestCaseLoad, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.FOD_test_enable, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.IsBRIVATRADoorOpen, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.IsCalibScriptLoad, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.IsFODLoadVariable, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.IsFODSCSTest, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.IsMultipleFODTempRunsEnabled, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.IsStreamerEnabled, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.IsThermoMUXConnected, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.PROP_OFFLINE_MODE, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.QiControllerBFW_Version, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.RadioButton_NoFODTestNeededforBSUT, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.ReturnToHomeScreen, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.STOP, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.T_CheckBRIVATRASheild, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Test_Case_1037, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.TesterSNCheck, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.ThermoMux, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem._performPowerOnReset, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.fodtestonliavailable, typeof(bool), false, false));
                m_Host.PropertyBag.AddProperty(new Property(PropertyItem.Holder_FSKEloadFirmwareVersion, typeof(double), 0.0, 0.0));
            }
            catch (System.Exception ex)
            {
            }
        }
        /// <summary>
        /// The host calls this through DelegateForceStopEvent, which the constructor sets.
        /// Isforcestop is passed on to Forcestop as its communication-error flag, so true stores
        /// the Ethernet-error text on each unfinished test.
        /// </summary>
        public void ForceStopEvent(bool Isforcestop)
        {
            // Tells the Ethernet layer that a force stop has been called before any other state
            // changes.
            Qi_Controller.EthernetCommunication.IsForcestopeventcalled = true;
            // Clears four button-action flags so that those features do not continue after the
            // stop.
            ModuleHelper.btnClickHelper.FODStartTestCase = false;
            ModuleHelper.btnClickHelper.GetCoilOptimumPosition = false;
            ModuleHelper.btnClickHelper.LoadRamp = false;
            ModuleHelper.btnClickHelper.StartCapture = false;
            // Forcestop marks the unfinished tests, aborts the run thread and sets the host to
            // IDLE.
            Forcestop(Isforcestop);
            // Cleared after Forcestop, which leaves this flag unchanged.
            ModuleHelper.IsTestcasesavin = false;

        }

    }
}
