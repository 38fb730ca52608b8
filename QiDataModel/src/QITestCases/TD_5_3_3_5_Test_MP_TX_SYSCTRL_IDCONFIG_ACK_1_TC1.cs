/*
 * Checks how a base-profile device acknowledges the identification and configuration phase, in two
 * passes on the same instance. ExecuteTestcase picks a coil from potential power, arms the scope,
 * prompts the operator to remove and place the coil, waits for the configuration message, then
 * stores the captured messages and saves the scope waveform. ValidateTest later reads the stored
 * helper list and the saved waveform path, so ExecuteTestcase must run first. Validation finds the
 * selection phase, looks for an accepted response, times it against the configuration packet, and
 * counts power cycles per bit in the waveform. Devices of any other profile are marked Pass and
 * nothing is driven.
 */
using TeldeVio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using QiDataModel;
using System.Net.NetworkInformation;
using System.Threading;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Identification/configuration acknowledge test for base-profile devices, checking response
    /// timing and a scope capture of the acknowledge. Runs only when the scope is connected;
    /// otherwise the operator is told and nothing is captured.
    /// </summary>
    public class TD_5_3_3_5_Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC1 : iTestCase
    {
        #region testcase variables
        /// <summary>
        /// Test object
        /// </summary>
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
        /// loading the communication service object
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

        /// <summary>
        /// Validation helper object contains captured Qimessges,subtest results
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation = value;
            }
        }
        #endregion

        #region local variables
        /// <summary>
        /// communication service object
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        /// <summary>
        /// test case object
        /// </summary>
        private TestCaseDetails testObj = null;

        /// <summary>
        /// validation helper object
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Path of the saved waveform, written during execution and read during validation; empty
        /// if no capture was saved.
        /// </summary>
        private String outloaction = "";
        #endregion

        #region EntryPoints
        /// <summary>
        /// Constructor to initialize communication object
        /// </summary>
        public TD_5_3_3_5_Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC1()
        {
            // The helper list starts empty, so ValidateTest can tell whether execution stored any
            // capture.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// entry point to execute the testcase
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            // Never changed, so both entry points return false; the outcome is carried in the test
            // result object.
            bool bRetVal = false;

            #region DUT profile check
            // Only base-profile devices are driven; any other profile takes the else branch below.
            if (TeldeVio.QIHelper._dutProfile == DutProfile.BaseProfileA1)
            {
                // An unselected case stores no helper, so ValidateTest later sets InProcess unless
                // the result is already Pass.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // Without a scope connection the service is never started and nothing is
                    // captured or stored.
                    if (ScopeControl.ScopeConnectionStatus)
                    {
                        #region scope service
                        CoilType actualcoiltype = CoilType.ModuleA1_Power5W;
                        // The potential power enum is cast to its numeric value; e.g. 7 picks the
                        // 15W coil, while 6 or less keeps the 5W coil.
                        if ((ushort)ModuleHelper.potentialPower > 6)
                        {
                            actualcoiltype = CoilType.ModuleA2_Power15W;
                        }
                        // The coil is chosen before the service starts so the capture begins with
                        // the right coil.
                        ObjComm.objTester.CoilSelection(actualcoiltype, true);
                        ObjComm.Start_Service(testObj.TestId);


                        // The scope is armed for a single acquisition and the trigger set on the
                        // configuration packet before the coil is placed, so the response is
                        // captured.
                        ObjComm.ScopeObj.RunSingle();
                        ObjComm.objTester.PicoScopepacketTrigger(false, MsgType.Configuration, false);

                        ObjComm.StartTestCase(14, 2, actualcoiltype, true, true, true);
                        // The coil is removed, then after a 500 ms wait adjusted again, so the
                        // capture covers a new start of communication.
                        ObjComm.Pol_UserInteractions( TestAction.REMOVE_COIL, actualcoiltype);

                        ObjComm.WaitFor(500);

                        // The result of the adjust prompt is not checked here; the wait and
                        // capture run either way.
                        ObjComm.Pol_UserInteractions( TestAction.ADJUST_COIL, actualcoiltype, true, false);
                        #region Scope captured packets
                        // Waits up to three minutes for the configuration message.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        #region Negation phase breaks as FW will not send any valid packet for 5 min timeout
                        // A skipped run still stores its captures below, so ValidateTest sees a
                        // helper and moves Skipped to InReview.
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                        }

                        #endregion
                        #endregion
                        // Captured messages are stored with the coil type; ValidateTest reads only
                        // the first entry of this list.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, actualcoiltype));
                        #region wait untill scope is idle
                        // Blocks until the operator clicks OK, so the single acquisition can
                        // finish before the signal is saved.
                        FWAppObj.FWHost.ShowMessage("Verify scope acquired signal or not, if not yet acquired, remove and place the coil again.\n once captured click OK");
                        // If the automatic copy fails the operator copies the file by hand, and
                        // the expected path is built from the signal folder and test id.
                        if (!ObjComm.ScopeObj.SaveSignal("1", testCase.TestId, out outloaction))
                        {
                            FWAppObj.FWHost.ShowMessage("Unable to Copy scope waveform automatically,\n please copy scope waveform file manually from scope Location \"C:\\grl\\grlqiC3\" to PC location \"" + FWAppObj.FWHost.AppDataFolder + "SignalFiles\" once copied click Ok");
                            // The fallback path is set without checking that the file exists;
                            // ValidateSubtest2 checks it with File.Exists before reading.
                            outloaction = ModuleHelper.DirSignalPath + testCase.TestId + ".wfm";
                        }
                        // The scope is waited on before its trigger is changed again.
                        ObjComm.ScopeObj.Wait();
                        // The scope trigger is set back to StartNeg after the capture is done.
                        ObjComm.objTester.PicoScopepacketTrigger(false, MsgType.Type_StartNeg, false);
                        #endregion
                        // Stop_Service runs only in the connected branch, pairing with the only
                        // Start_Service call above.
                        ObjComm.Stop_Service(testObj.TestId);
                        #endregion
                        

                    }
                    else
                    {
                        // Nothing is stored on this path, so ValidateTest finds no helper and
                        // reports the capture as incomplete.
                        FWAppObj.FWHost.ShowMessage("Unable to Connect Tek Scope, Please verify Setup and make sure to install tekvisa software in testing PC and in Scope turn ON TekVisa LAN Server control then Try again.");
                    }
                }

                return bRetVal;
            }
            else
            {
                // A not-applicable device gets Pass here, which also keeps ValidateTest from
                // overwriting it with InProcess.
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
                return bRetVal;
            }
            #endregion

        }


        /// <summary>
        /// entry point to Validate the testcase
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool bRetVal = false;
            //Validating the testcase for automation mode
            #region  validate automation testcases
            if (qIvalidationhelpers.Count > 0)
            {
                // The local is the same result object as testCase.TestResultObject, so subtests
                // added through it land on the case.
                QITestResult testobj = testCase.TestResultObject;
                // With a non-base profile the stored helper is ignored and the result is left as
                // it is.
                if (TeldeVio.QIHelper._dutProfile == DutProfile.BaseProfileA1)
                {
                    // A skipped run is moved to InReview instead of being validated against an
                    // incomplete capture.
                    if (testobj.TestResult == TestResult.SKIPPED)
                    {
                        testobj.TestResult = TestResult.InReview;
                    }
                    else
                    {
                        // The subtests are added to the shared result object, whose result is then
                        // passed back through UpdateTestResult.
                        ValidateSubtest2(testobj, qIvalidationhelpers[0]);
                        testCase.TestResultObject.UpdateTestResult(testobj.TestResult);
                    }
                }
            }
            else if (testCase.TestResultObject.TestResult != TestResult.PASS)
            {
                // Only reached when no capture was stored; a case already at Pass keeps it.
                testCase.TestResultObject.UpdateTestResult(TestResult.InProcess);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }
            #endregion

            return bRetVal;
        }
        /// <summary>
        /// Adds three subtests from the first selection phase found: the accepted response, its
        /// delay after the configuration packet, and the cycles per bit counted in the saved
        /// waveform. Returns false in every case.
        /// </summary>
        public bool ValidateSubtest2(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool bRetVal = false;

            QITestResult subts7 = new QITestResult("5.3.3.5: Verify Configuration packet", 1);
            QITestResult subts9 = new QITestResult("5.3.3.5: Monitor AC signal for 60mS and Verify Tinbetween", 2);
            QITestResult subts8 = new QITestResult("5.3.3.5: Measure number of power cycles", 3);
            
            QIMsg Configpkt = null;
            QIMsg Identpkt = null;
            QIPhaseControl Selection; ;
            QIMsg Responsedpkt;
            // The 3 is passed here; the extended-profile case passes 2.
            Selection = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.TYPE_SELECT, 0, 3, MsgType.Type_StartNeg);
            // Without a selection phase none of the three subtests are added and the whole case is
            // set to InProcess.
            if (Selection != null)
            {
                Identpkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(Selection, MsgType.Identification, 1);
                Configpkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(Selection, MsgType.Configuration, 1);
                // The response is searched for in the same selection phase as the configuration
                // packet.
                Responsedpkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(Selection, MsgType.Type_BSUT_Accepted, 1);
                // Subtests 1 and 2 both depend on whether this response was found.
                if (Responsedpkt != null)
                {
                    subts7.UpdateTestDesc("BSUT is responded with FSK message");
                    subts7.UpdateTestResult(TestResult.PASS);
                    // Ties the subtest to the response's packet index and its start and stop
                    // times.
                    ModuleHelper.Map_TestResult_Index_Timing(subts7, Responsedpkt.GlobalPktIndex, Responsedpkt.dStartTime, Responsedpkt.dStopTime);
                    
                }
                else
                {
                    // A missing response gives InProcess rather than Fail, so the run is treated
                    // as unfinished.
                    subts7.UpdateTestDesc("BSUT is not responding");
                    subts7.UpdateTestResult(TestResult.InProcess);
                }
                testobj.AddTest(subts7);
                // The timing check needs the response's start time, so it runs only when one was
                // found.
                if (Responsedpkt != null)
                {
                    //calculating the response timing
                    double changeinTime =0.0;                   
                    // Response start minus configuration stop, in seconds; e.g. 2.105 - 2.100
                    // gives 0.005.
                    changeinTime = Responsedpkt.dStartTime - Configpkt.dStopTime;
                    // Tinbetween limit is 10 ms: 0.008 s passes, 0.012 s fails.
                    if (changeinTime <= 0.010)
                    {
                        subts9.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        subts9.UpdateTestResult(TestResult.FAIL);
                    }
                    // The description shows the delay and the configuration stop time, both
                    // formatted in milliseconds.
                    subts9.UpdateTestDesc("Measured Tinbetween is " + ModuleHelper.FormatTime(changeinTime, Units.MS) + " at "  + ModuleHelper.FormatTime(Configpkt.dStopTime, Units.MS));
                    // The mapped span runs from the configuration packet's stop to the response's
                    // start, the same span that was measured.
                    ModuleHelper.Map_TestResult_Index_Timing(subts9, Configpkt.GlobalPktIndex, Configpkt.dStopTime, Responsedpkt.dStartTime);
                    
                    // Records the delay in seconds as a measurement, labelled with the
                    // configuration stop time.
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Tinbetween ", Configpkt.dStopTime.ToString() , changeinTime.ToString() , Measurement_Unit.SECONDS , "None"));
                }
                else
                {
                    subts9.UpdateTestDesc("BSUT is not responding");
                    subts9.UpdateTestResult(TestResult.InProcess);
                }

                testobj.AddTest(subts9);
                // The cycle count needs the saved scope file; if it is missing the subtest goes to
                // InProcess.
                if (File.Exists(outloaction))
                {
                    QISignalLane m_signallane = new QISignalLane();
                    // The waveform comes from the path set during execution, either the automatic
                    // save or the manual fallback.
                    m_signallane.ReadSignal(outloaction, 45);
                    // Edge crossings are found between the signal's own high and low values across
                    // the whole buffer.
                    m_signallane.UpdateEdgeCrossings(m_signallane.m_Signal.HighValue, m_signallane.m_Signal.LowValue, 0, m_signallane.m_Signal.DataChunkBuffer.Length);
                    // The time periods are used to get the operating frequency, which together
                    // with the periods gives the cycles per bit.
                    List<PowerCycleTimeperiod> packetTimeperiodslist = m_signallane.GetTimePeriods();
                    double BitCount = m_signallane.GetCyclesPerBitCount(m_signallane.GetTimePeriods(), m_signallane.GetoperatingFreq(packetTimeperiodslist), true, 0);
                    
                    // The acknowledge must hold each frequency for 253 to 259 power cycles, both
                    // limits included.
                    if (BitCount >= 253 && BitCount <= 259)
                    {
                        subts8.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        subts8.UpdateTestResult(TestResult.FAIL);
                    }
                    // The measured count and the limit are reported whatever the result.
                    subts8.UpdateTestDesc("BSUT responds with an Acknowledge Response,where both frequencies are maintained for " + BitCount + "cycles, Limit[253 to 259 cycles]");
                }
                else
                {
                    // A missing waveform gives InProcess, so the run is treated as unfinished
                    // rather than failed.
                    subts8.UpdateTestResult(TestResult.InProcess);
                    subts8.UpdateTestDesc("Unable to find Scope captures, please verify setup and check once.");
                }
                testobj.AddTest(subts8);
            }
            else
            {
                // The description asks for a re-run because no selection phase was found in the
                // captured messages.
                testobj.UpdateTestResult(TestResult.InProcess);
                testobj.UpdateTestDesc("BSUT could not enter Identification and configuration phase with response, verify setup and re-run");
            }

            return bRetVal;
        }

        #endregion
        /// <summary>
        /// returns the status message object
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // Builds what the wait in ExecuteTestcase watches for: one element for the
            // configuration message, with the text shown when it has or has not yet arrived.
            List<StatusMessageElement> statuslst = new List<StatusMessageElement>();
            StatusMessageElement statusmsg1 = new StatusMessageElement(MsgType.Configuration, false, 1, MsgDecodedEnum.Decoded_Value);
            statusmsg1.strReceivedExpData = "Tester sent Configuration message.";
            statusmsg1.strNotreceivedExpData = "Tester yet to send Configuration message, please adjust the coil !";
            statuslst.Add(statusmsg1);

            StatusMessage statusobj = new StatusMessage(statuslst, 4);

            return statusobj;

        }


    }
}
