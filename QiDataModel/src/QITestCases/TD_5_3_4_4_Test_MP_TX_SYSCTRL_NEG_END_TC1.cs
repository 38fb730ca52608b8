/*
 * Drives a Medium Power transmitter test that captures ten scope waveforms, one per triggered
 * packet type, and then checks the FSK modulation depth in each. ExecuteTestcase picks a coil from
 * the potential power and calls ExecuteTestCase once per packet. Each call arms the scope, runs
 * the tester until the expected status messages arrive, saves the waveform and records its path in
 * Waveformlocation under a running index. ValidateTest then hands the collected messages to
 * ValidateSubtest1. That method reads the ten paths by index and grades each file through
 * ValidateTestcaseNego or ValidateTestcaseRPP.
 */
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using System;
using System.IO;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_4_4_Test_MP_TX_SYSCTRL_NEG_END_TC1 : iTestCase
    {
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Maps capture index to the saved waveform path. ValidateSubtest1 reads keys 0 to 9 by
        /// position, so the order of the ExecuteTestCase calls decides which check reads which
        /// file.
        /// </summary>
        private Dictionary<int, string> Waveformlocation = null;
        private string outloaction = "";
        /// <summary>
        /// Next capture index, also appended to the waveform file name. It is reset to 0 before
        /// each run so the keys restart at 0 and Dictionary.Add does not hit a key that already
        /// exists.
        /// </summary>
        private int icount = 0;

        public TD_5_3_4_4_Test_MP_TX_SYSCTRL_NEG_END_TC1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
            Waveformlocation = new Dictionary<int, string>();
            icount = 0;
        }
        /// <summary>
        /// Executes Test
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool result = false;
            // Only the Medium Power 10 W profile is exercised. Any other profile gets PASS with a
            // not-applicable description and no helper. ValidateTest then keeps that PASS, because
            // the helper list is empty and the result is already PASS.
            if (QIHelper._dutProfile == DutProfile.Medium_Power_10_00_W)
            {

                // Step.1:Place DUT5 in the test coil
                CoilType coil = CoilType.QI24_DPM2;
                // The cast truncates, so a potential power of 6.9 gives 6 and selects QI24_DPM3,
                // while 7 selects QI24_DPM4_A1. The initial QI24_DPM2 is always overwritten.
                if ((int)ModuleHelper.potentialPower <= 6)
                    coil = CoilType.QI24_DPM3;
                else
                    coil = CoilType.QI24_DPM4_A1;

                ObjComm.objTester.CoilSelection(coil, true);
                // When the test is not selected or the scope is not connected, nothing is captured
                // and no helper is added. ValidateTest then reports E_UnexpectedBehavior unless
                // the result is already PASS.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    if (ScopeControl.ScopeConnectionStatus)
                    {
                        ObjComm.ScopeObj.RunSingle();
                        ObjComm.ScopeObj.Wait();
                        //// Start Service
                        ObjComm.Start_Service(testObj.TestId, null, false, 95);
                        // Clearing the index, the paths and the helpers here keeps a repeated run
                        // from adding duplicate keys or validating stale captures.
                        icount = 0;
                        Waveformlocation.Clear();
                        qIvalidationhelpers.Clear();
                        // Ten captures in a fixed order: index 0 is FOD status, indexes 1 to 5 are
                        // the specific requests ending with END_NEGOTIATION, and indexes 6 to 9
                        // are received power packets with a packet count of 1 to 4.
                        ExecuteTestCase(ObjComm.ScopeObj, coil, MsgType.FODStatus, GeneralRequest.DEFERRED_DEFAULT_PMIN, SpecificRequest._Null, 0);
                        ExecuteTestCase(ObjComm.ScopeObj, coil, MsgType.SpecificRequest, GeneralRequest.DEFERRED_DEFAULT_PMIN, SpecificRequest.GUARANTEED_POWER, 0);
                        ExecuteTestCase(ObjComm.ScopeObj, coil, MsgType.SpecificRequest, GeneralRequest.DEFERRED_DEFAULT_PMIN, SpecificRequest.MAXIMUM_POWER, 0);
                        ExecuteTestCase(ObjComm.ScopeObj, coil, MsgType.SpecificRequest, GeneralRequest.DEFERRED_DEFAULT_PMIN, SpecificRequest.RECEIVED_POWER_PACKET_TYPE, 0);
                        ExecuteTestCase(ObjComm.ScopeObj, coil, MsgType.SpecificRequest, GeneralRequest.DEFERRED_DEFAULT_PMIN, SpecificRequest.FSK_PARAMETERS, 0);
                        ExecuteTestCase(ObjComm.ScopeObj, coil, MsgType.SpecificRequest, GeneralRequest.DEFERRED_DEFAULT_PMIN, SpecificRequest.END_NEGOTIATION, 0);
                        ExecuteTestCase(ObjComm.ScopeObj, coil, MsgType.ReceivedPower, GeneralRequest.DEFERRED_DEFAULT_PMIN, SpecificRequest._Null, 1);
                        ExecuteTestCase(ObjComm.ScopeObj, coil, MsgType.ReceivedPower, GeneralRequest.DEFERRED_DEFAULT_PMIN, SpecificRequest._Null, 2);
                        ExecuteTestCase(ObjComm.ScopeObj, coil, MsgType.ReceivedPower, GeneralRequest.DEFERRED_DEFAULT_PMIN, SpecificRequest._Null, 3);
                        ExecuteTestCase(ObjComm.ScopeObj, coil, MsgType.ReceivedPower, GeneralRequest.DEFERRED_DEFAULT_PMIN, SpecificRequest._Null, 4);

                        // One helper holds every message gathered across all ten captures;
                        // ValidateTest reads only element 0.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coil));
                        //// stop service
                        ObjComm.Stop_Service(testObj.TestId, null, false);
                    }
                }
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }
            return result;
        }

        /// <summary>
        /// Control the test case Execution
        /// </summary>
        public void ExecuteTestCase(ScopeControl scope, CoilType coilType, MsgType msgType, GeneralRequest generalRequest, SpecificRequest specificRequest, int ipacketcount)
        {
            // Takes a snapshot of the message list size before this capture and passes it to
            // waitforvalidMsgs as this run's starting count.
            ObjComm.iFWmsupdateCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;
            scope.RunSingle();
            // The trigger is set for this capture's packet type and count before the tester
            // starts, so the single-shot acquisition armed just above catches that packet.
            ObjComm.objTester.PicoScopepacketTrigger(false, msgType, false, generalRequest, specificRequest, ipacketcount);
            ObjComm.StartTestCase(19, 1, coilType, true, true, true);

            ObjComm.Pol_UserInteractions(TestAction.START_DIGALPING, CoilType.QI15_DPM1);
            //// Step-3: Place the DUT5 under Test onto the coil
            ObjComm.Pol_UserInteractions(TestAction.PLACE_COIL, coilType, true, false);
            //// Step-4: wait for any expected messages
            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
            // A skip marks the result SKIPPED, but the capture and save still run; ValidateTest
            // later turns SKIPPED into E_Aborted.
            if (ModuleHelper.IsSkip_testCase)
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
            }

            FWAppObj.FWHost.ShowMessage("Verify scope acquired signal or not, if not yet acquired, remove and place the coil again." + "\n once captured click OK",null);
            // The file name is the test id followed by the index, so id "T" and icount 3 give
            // "T3". If saving fails, the user copies the file by hand and the path is assumed to
            // be DirSignalPath plus that name plus ".wfm". The validators check with File.Exists
            // whether the file is really there.
            if (!scope.SaveSignal("1", testCase.TestId + icount.ToString(), out outloaction))
            {
                FWAppObj.FWHost.ShowMessage("Unable to Copy scope waveform automatically," + "\n please copy scope waveform file manually from scope Location \"" + @"C:\brivatra\grlqiC3" + "\" to PC location \"" + FWAppObj.FWHost.AppDataFolder + "SignalFiles" + "\" once copied click Ok", null);
                outloaction = ModuleHelper.DirSignalPath + testCase.TestId + icount.ToString() + ".wfm";
            }
            scope.Wait();
            // Every branch stores the path under the current index, so the keys stay in step with
            // the call order.
            if (generalRequest != GeneralRequest.DEFERRED_DEFAULT_PMIN)
            {
                Waveformlocation.Add(icount, outloaction);
            }
            else if (specificRequest != SpecificRequest._Null)
            {
                Waveformlocation.Add(icount, outloaction);
            }
            else
                Waveformlocation.Add(icount, outloaction);

            // Advanced after the Add so the next capture gets the next key.
            icount++;
        }

        /// <summary>
        ///  validates Test case result
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            // To Update test result.
            bool result = false;
            // isValidationFailed is never set to true here, so the method returns false both
            // normally and after a logged exception.
            bool isValidationFailed = false;
            QITestResult compresult;
            try
            {
                isValidationFailed = false;

                if (qIvalidationhelpers.Count > 0)
                {
                    compresult = testCase.TestResultObject;
                    // A skipped run is reported as E_Aborted and its captures are not graded.
                    if (compresult.TestResult == TestResult.SKIPPED)
                        compresult.TestResult = TestResult.E_Aborted;
                    else
                        ValidateSubtest1(compresult, qIvalidationhelpers[0]);
                }
                else
                {
                    // With no helper, only a result that is not already PASS is downgraded. The
                    // PASS set for non-applicable profiles survives this step.
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.E_UnexpectedBehavior);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                    }
                }
                return isValidationFailed;
            }
            catch (Exception ex)
            {
                // Exceptions are written to the debug log and not rethrown; the method then falls
                // through to return false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.CONTINUE_MODE, testCase.TestId + " -> ValidateTest()" + ex);
            }

            return result;
        }

        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper qIvalidationhelper)
        {
            // To Update test result.
            bool result = false;

            // to update optional test results
            QITestResult itest = new QITestResult("TD_5_3_4_4 : FSK modulation depth for FOD_Status", 1);
            QITestResult itest1 = new QITestResult("TD_5_3_4_4 : FSK modulation depth for SRQ:Guaranteed_Power", 2);
            QITestResult itest2 = new QITestResult("TD_5_3_4_4 : FSK modulation depth for SRQ:Maximum_Power", 3);
            QITestResult itest3 = new QITestResult("TD_5_3_4_4 : FSK modulation depth for SRQ:Received_Power_Packet", 4);
            QITestResult itest4 = new QITestResult("TD_5_3_4_4 : FSK modulation depth for SRQ:FSK_Parameters", 5);
            QITestResult itest5 = new QITestResult("TD_5_3_4_4 : FSK modulation depth for SRQ:End_Negotiation", 6);

            QITestResult itest6 = new QITestResult("TD_5_3_4_4 : FSK modulation depth for Received Power packet :1", 7);
            QITestResult itest7 = new QITestResult("TD_5_3_4_4 : FSK modulation depth for Received Power packet :2", 8);
            QITestResult itest8 = new QITestResult("TD_5_3_4_4 : FSK modulation depth for Received Power packet :3", 9);
            QITestResult itest9 = new QITestResult("TD_5_3_4_4 : FSK modulation depth for Received Power packet :4", 10);

            // All ten indexed reads need keys 0 to 9, and sequential indexing guarantees them once
            // there are at least ten entries. If the check fails, only the first subtest is marked
            // E_UnexpectedBehavior, and all ten are still added below.
            if (qIvalidationhelper.qIMsgs.Count > 0 && Waveformlocation.Count >= 10)
            {

                ValidateTestcaseNego(itest, Waveformlocation[0]);
                ValidateTestcaseNego(itest1, Waveformlocation[1]);
                ValidateTestcaseNego(itest2, Waveformlocation[2]);
                ValidateTestcaseNego(itest3, Waveformlocation[3]);
                ValidateTestcaseNego(itest4, Waveformlocation[4]);
                ValidateTestcaseNego(itest5, Waveformlocation[5]);

                ValidateTestcaseRPP(itest6, Waveformlocation[6]);
                ValidateTestcaseRPP(itest7, Waveformlocation[7]);
                ValidateTestcaseRPP(itest8, Waveformlocation[8]);
                ValidateTestcaseRPP(itest9, Waveformlocation[9]);
            }
            else
            {
                itest.UpdateTestResult(TestResult.E_UnexpectedBehavior);
                itest.UpdateTestDesc("Unable to find Scope captures, please verify setup and check once.");
            }
            // testObj.TestResultObject is the same object ValidateTest passes in as testobj,
            // because the testCase getter returns testObj.
            testObj.TestResultObject.AddTest(itest);
            testObj.TestResultObject.AddTest(itest1);
            testObj.TestResultObject.AddTest(itest2);
            testObj.TestResultObject.AddTest(itest3);
            testObj.TestResultObject.AddTest(itest4);
            testObj.TestResultObject.AddTest(itest5);

            testObj.TestResultObject.AddTest(itest6);
            testObj.TestResultObject.AddTest(itest7);
            testObj.TestResultObject.AddTest(itest8);
            testObj.TestResultObject.AddTest(itest9);
            return result;
        }

        public void ValidateTestcaseNego(QITestResult itest, string Filelocation)
        {
            // A missing file marks the subtest E_UnexpectedBehavior only when the overall result
            // is not PASS; otherwise the subtest is left as created.
            if (File.Exists(Filelocation))
            {
                QISignalLane CommonSignal = new QISignalLane();
                CommonSignal.ReadSignal(Filelocation);
                CommonSignal.UpdateEdgeCrossings(CommonSignal.m_Signal.HighValue, CommonSignal.m_Signal.LowValue, 0, CommonSignal.m_Signal.DataChunkBuffer.Length);
                double avgi;
                double ststddev;
                double modstddev;

                // Called with -15, and the returned average is negated before the check. A return
                // of 45 becomes -45, which lies inside [-63.25, -30.25] and passes, while 25
                // becomes -25 and fails.
                CommonSignal.GetFrequencyModulationDepth(-15, out avgi, out ststddev, out modstddev);
                avgi = -avgi;
                //result
                if (avgi >= -63.25 && avgi <= -30.25)
                    itest.UpdateTestResult(TestResult.PASS);
                else
                    itest.UpdateTestResult(TestResult.FAIL);
                itest.UpdateTestDesc("Difference of the average cycle lengths is :" + avgi.ToString("#0.0#") + "ns, Limit: [-63.25 ns ≤ 𝑇1 − 𝑇2 ≤ -30.25 ns]");

                // The three checks each call UpdateTestResult and UpdateTestDesc in turn, in
                // order: average difference, then f_op deviation, then f_mod deviation, each with
                // an 8 ns limit.
                if (ststddev <= 8)
                    itest.UpdateTestResult(TestResult.PASS);
                else
                    itest.UpdateTestResult(TestResult.FAIL);
                itest.UpdateTestDesc("standard deviation of f_op is :" + ststddev.ToString("#0.0#") + "ns Limit :[<=8ns]");

                if (modstddev <= 8)
                    itest.UpdateTestResult(TestResult.PASS);
                else
                    itest.UpdateTestResult(TestResult.FAIL);
                itest.UpdateTestDesc("standard deviation of f_mod is :" + modstddev.ToString("#0.0#") + "ns Limit :[<=8ns]");
            }
            else
            {
                if (testCase.TestResultObject.TestResult != TestResult.PASS)
                {
                    itest.UpdateTestResult(TestResult.E_UnexpectedBehavior);
                    itest.UpdateTestDesc("Unable to find Scope captures, please verify setup and check once.");
                }
            }
        }


        public void ValidateTestcaseRPP(QITestResult itest, string Filelocation)
        {
            if (File.Exists(Filelocation))
            {
                QISignalLane CommonSignal = new QISignalLane();
                CommonSignal.ReadSignal(Filelocation);
                CommonSignal.UpdateEdgeCrossings(CommonSignal.m_Signal.HighValue, CommonSignal.m_Signal.LowValue, 0, CommonSignal.m_Signal.DataChunkBuffer.Length);
                double avgi;
                double ststddev;
                double modstddev;
                // For received power packets the call uses 125 and the average is not negated. For
                // example, 260 lies inside [249, 282] and passes, and both deviations must be at
                // most 20 ns.
                CommonSignal.GetFrequencyModulationDepth(125, out avgi, out ststddev, out modstddev);

                //result
                if (avgi >= 249 && avgi <= 282)
                    itest.UpdateTestResult(TestResult.PASS);
                else
                    itest.UpdateTestResult(TestResult.FAIL);
                itest.UpdateTestDesc("Difference of the average cycle lengths is :" + avgi.ToString("#0.0#") + "ns, Limit: [249.0 ns ≤ 𝑇1 − 𝑇2 ≤ 282.0 ns]");

                if (ststddev <= 20)
                    itest.UpdateTestResult(TestResult.PASS);
                else
                    itest.UpdateTestResult(TestResult.FAIL);
                itest.UpdateTestDesc("standard deviation of f_op is :" + ststddev.ToString("#0.0#") + "ns Limit :[<=20ns]");

                if (modstddev <= 20)
                    itest.UpdateTestResult(TestResult.PASS);
                else
                    itest.UpdateTestResult(TestResult.FAIL);
                itest.UpdateTestDesc("standard deviation of f_mod is :" + modstddev.ToString("#0.0#") + "ns Limit :[<=20ns]");
            }
            else
            {
                // Same rule as for negotiation packets: a missing file is flagged only when the
                // overall result is not PASS.
                if (testCase.TestResultObject.TestResult != TestResult.PASS)
                {
                    itest.UpdateTestResult(TestResult.E_UnexpectedBehavior);
                    itest.UpdateTestDesc("Unable to find Scope captures, please verify setup and check once.");
                }
            }
        }

        /// <summary>
        /// This function is used to add Status message expected data
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // Builds the two entries waitforvalidMsgs looks for, communication established and a
            // Specific Request packet. Each entry carries the text shown when it is received and
            // when it is still missing.
            List<StatusMessageElement> m = new List<StatusMessageElement>();
            StatusMessageElement m1 = new StatusMessageElement(MsgType.COMMUNICATION_ESTABLISHED, false, 1, MsgDecodedEnum.UNDECODED);
            m1.strReceivedExpData = "Tester established Communication with BSUT.";
            m1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            m.Add(m1);
            StatusMessageElement m2 = new StatusMessageElement(MsgType.SpecificRequest, true, 2, MsgDecodedEnum.UNDECODED);
            m2.strReceivedExpData = "Tester sent Specific Request data packet";
            m2.strNotreceivedExpData = "Tester yet to send Specific Request data packet, please adjust the coil!";
            m.Add(m2);
            return new StatusMessage(m, 2);
        }
    }
}
