using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AppFrameWork;
using C3WebApp.Helpers;
using QiDataModel;
using TelroTra;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The job "run test cases" on the engine the program creates (ControllerHelper's QI_Engine),
    /// connected through InitializeC2HWComm to the C3 controller stand-in, which runs as a child
    /// process on the controller's fixed port 5002 and plays one scenario of stubs/C3Controller.
    /// </summary>
    public static class TestRun
    {
        static int s_Port;

        /// <summary>The stand-in with one of its scenario files, started as the README starts it.</summary>
        public static Process StartStandIn(string scenario, int port = Qi_Controller.EthernetCommunication.DefaultPort)
        {
            s_Port = port;
            Assert.False(PortInUse(s_Port), "port " + port + " is taken; stop the stand-in running there");
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string file = Path.Combine(dir, "scenarios", scenario + ".txt");
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "C3ControllerStandIn.exe") + "\" --port " + s_Port + " \"" + file + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            Process p = Process.Start(psi);
            string line = p.StandardOutput.ReadLine();
            Assert.Contains("listening", line ?? p.StandardError.ReadToEnd());
            return p;
        }

        static bool PortInUse(int port)
        {
            try
            {
                // A successful loopback connect means a listener is there. A refused connect
                // throws SocketException and counts as free. The client is disposed straight away
                // in both cases.
                using (TcpClient c = new TcpClient())
                {
                    c.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static void Stop(Process standIn)
        {
            // The engine's link is closed before the process goes. Kill throws
            // InvalidOperationException on a process that has already exited, and that exception
            // is ignored. The wait for exit is bounded to 5 seconds.
            Qi_Controller.EthernetCommunication.Disconnect();
            try { standIn.Kill(); } catch (InvalidOperationException) { }
            standIn.WaitForExit(5000);
        }

        /// <summary>The program's engine, connected to the stand-in as ConnectionSetup does it.</summary>
        public static QI_Engine Connect()
        {
            ControllerHelper unused = ControllerHelper.GetControllerHelper;
            QI_Engine engine = ControllerHelper.C2Engine;
            // The port the stand-in listens on (other tests of the collection set other ports).
            FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.C2_HWPort, s_Port.ToString());
            // Loopback with the port set above. The assertion fails the test if the host did not
            // reach CONNECTED, and HostState is then set to INITIALIZED, as GetAppState reports
            // after a connect in ConnectionSetupTests.
            engine.InitializeC2HWComm("127.0.0.1", true);
            Assert.Equal(EthernetConnectionState.CONNECTED, FWAppObj.FWHost.EthernetConnectionStatus);
            FWAppObj.FWHost.HostState = HostState.INITIALIZED;
            return engine;
        }

        /// <summary>The test's row of the program's test tables.</summary>
        public static KeyValuePair<QIAppMode, TestCaseDetails> Row(ComplianceTestEnum test)
        {
            // The five tables are searched in this order, and the first row whose enum matches is
            // returned together with the app mode key of its table entry.
            foreach (var table in new[] { ModuleHelper.Get_All_C3Tests(true), ModuleHelper.Get_All_C3Tests_V1_3(true), ModuleHelper.Get_All_C3Tests_V1_3_3(true), ModuleHelper.Get_All_PpdeTests(true), ModuleHelper.Get_All_Ppde_2_0Tests(true) })
                foreach (var pair in table)
                    foreach (TestCaseDetails row in pair.Value)
                        if (row.TestCaseEnum == test)
                            return new KeyValuePair<QIAppMode, TestCaseDetails>(pair.Key, row);
            // Reached only when no table holds the enum.
            throw new InvalidOperationException(test + " is in no test table");
        }

        /// <summary>
        /// Selects the test as PostTestListToExecute does, runs it and waits (bounded) for the run
        /// to end. whileRunning is called every 100 ms until then.
        /// </summary>
        public static TestCaseDetails Run(QI_Engine engine, ComplianceTestEnum test, int timeoutSecs, Func<bool> whileRunning = null)
        {
            var row = Row(test);
            // The selection is set both on the result object and on the details. The mode list
            // then holds only this row, under the mode key its table gave it.
            row.Value.TestResultObject.m_IsSelected = true;
            row.Value.IsSelected = true;
            ModuleHelper.isTestConfigExecution = false;
            ModuleHelper.AllMoiTestList.Clear();
            ModuleHelper.AllMoiTestList.Add(row.Key, new List<TestCaseDetails> { row.Value });
            engine.UpdateStaticVariable_MOI_Report_Details();
            // No message of an earlier run may be taken for one of this run.
            engine.objtesterComm.m_StrmSrv.m_objStreamerData.objpdDecode.ResetMsgList();
            // The wait below ends once HostState leaves EXECUTING or after timeoutSecs, whichever
            // comes first.
            engine.ExecuteTestCases(0);
            Stopwatch sw = Stopwatch.StartNew();
            // Gives the run time to enter EXECUTING. Without it, the first check could see the
            // state from before the run and return at once.
            Thread.Sleep(200);
            while (FWAppObj.FWHost.HostState == HostState.EXECUTING && sw.Elapsed.TotalSeconds < timeoutSecs)
            {
                // A callback that returns true is called again every 100 ms. Once it returns false
                // it is dropped; the Stop test's callback, for example, returns true until START
                // is seen, stops the run, then returns false.
                if (whileRunning != null && !whileRunning())
                    whileRunning = null;
                Thread.Sleep(100);
            }
            // On timeout the run is still EXECUTING, and the test fails with the case name and the
            // bound.
            Assert.True(FWAppObj.FWHost.HostState != HostState.EXECUTING, test + " still running after " + timeoutSecs + " s");
            return row.Value;
        }

        /// <summary>True once the running test's controller reported the action.</summary>
        public static bool Seen(ComplianceTestEnum test, TeldeVio.TestAction action)
        {
            // Both conditions must hold: the helper's current test id equals the enum's name, and
            // the stream service's message list holds the action. ToList takes a copy to search
            // because messages keep arriving during the run.
            return TeldeVio.QIHelper.CurrentTestID == test.ToString() && ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.FWAserMsgList.ToList().Exists(x => x.testAction == action);
        }

        /// <summary>Answers the prompt on screen as PUT api/App/PutMessageBoxResponse does.</summary>
        public static void Answer(ResponseButton button)
        {
            // HasResponse is set last, so anything waiting on it finds the button already set.
            FWAppObj.FWHost.UIMessage.IsValid = false;
            FWAppObj.FWHost.UIMessageResponse.ResponseButton = button;
            FWAppObj.FWHost.UIMessageResponse.HasResponse = true;
        }

        public static string Describe(TestCaseDetails test)
        {
            // Gives, for example, "TD_5_4_5_Test_27: FAIL / <name>=FAIL <desc> |
            // Regulate_Vr(4.2V)=FAIL <desc>", with steps joined by " | ".
            return test.TestCaseEnum + ": " + test.TestResultObject.TestResult + " / " + string.Join(" | ", Steps(test.TestResultObject));
        }

        static IEnumerable<string> Steps(QITestResult result)
        {
            // Depth first: the result itself comes first, then each sub-result with its own
            // sub-results, so a test with two steps yields three entries.
            yield return result.TestName + "=" + result.TestResult + " " + result.TestDesc;
            foreach (QITestResult sub in result.TestList)
                foreach (string s in Steps(sub))
                    yield return s;
        }
    }

    [Collection("C3 controller link")]
    public class TestRunTests
    {
        static TestCaseDetails RunWith(string scenario, ComplianceTestEnum test, int timeoutSecs, Func<bool> whileRunning = null)
        {
            Process standIn = TestRun.StartStandIn(scenario);
            try
            {
                return TestRun.Run(TestRun.Connect(), test, timeoutSecs, whileRunning);
            }
            finally
            {
                TestRun.Stop(standIn);
            }
        }

        [Fact]
        public void V13InjectionCasePassesWhenTheDutTerminatesInTimeAndFailsWhenItCutsPowerEarly()
        {
            TestCaseDetails pass = RunWith("TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_040_pass", ComplianceTestEnum.TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_040, 90);
            Assert.True(pass.TestResultObject.TestResult == TestResult.PASS, TestRun.Describe(pass));
            Assert.Contains("Measured Tterminate is 12 ms", TestRun.Describe(pass));
            // The run switches the stream on before it starts its section: the scenario plays once.
            Assert.Single(ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.FWAserMsgList.ToList(), x => x.testAction == TeldeVio.TestAction.START);
            TestCaseDetails fail = RunWith("TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_040_fail", ComplianceTestEnum.TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_040, 90);
            Assert.True(fail.TestResultObject.TestResult == TestResult.FAIL, TestRun.Describe(fail));
            Assert.Contains("BSUT removed power signal abruptly", TestRun.Describe(fail));
        }

        [Fact]
        public void V124ChargingCasePassesWhenVrIsRegulatedTo42VAndFailsWhenItIsNot()
        {
            TestCaseDetails pass = RunWith("TD_5_4_5_Test_27_pass", ComplianceTestEnum.TD_5_4_5_Test_27, 90);
            Assert.True(pass.TestResultObject.TestResult == TestResult.PASS, TestRun.Describe(pass));
            Assert.Contains("Measured regulated Voltage is 4.2", TestRun.Describe(pass));
            TestCaseDetails fail = RunWith("TD_5_4_5_Test_27_fail", ComplianceTestEnum.TD_5_4_5_Test_27, 90);
            Assert.True(fail.TestResultObject.TestResult == TestResult.FAIL, TestRun.Describe(fail));
            // The failing step is named after the 4.2 V regulation check and must be graded FAIL
            // itself, not just the case.
            Assert.Contains(fail.TestResultObject.TestList, x => x.TestName.Contains("Regulate_Vr(4.2V)") && x.TestResult == TestResult.FAIL);
        }

        [Fact]
        public void V13NegotiationCasePassesWhenTheDutKeepsPowerAfterANegConfiguration()
        {
            // Passes only if the step text shows the DUT set the NEG bit to 1.
            TestCaseDetails test = RunWith("TD_8_3_2_TEST_PTX_CPX_NEG_S07_ABT_002_pass", ComplianceTestEnum.TD_8_3_2_TEST_PTX_CPX_NEG_S07_ABT_002, 90);
            Assert.True(test.TestResultObject.TestResult == TestResult.PASS, TestRun.Describe(test));
            Assert.Contains("NEG bit as 1", TestRun.Describe(test));
        }

        [Fact]
        public void V13PowerTransferCasePassesWhenThePhaseHoldsOneControlError()
        {
            // Passes only if the step text reports that 2 Control Error packets could not be sent.
            TestCaseDetails test = RunWith("TD_8_4_2_TEST_PTX_CPX_POW_S11_CEX_002_pass", ComplianceTestEnum.TD_8_4_2_TEST_PTX_CPX_POW_S11_CEX_002, 90);
            Assert.True(test.TestResultObject.TestResult == TestResult.PASS, TestRun.Describe(test));
            Assert.Contains("unable to send 2 Control error packet", TestRun.Describe(test));
        }

        [Fact]
        public void V13FodCasePassesWhenTheDutKeepsPowerAMinuteAtTheTargetLoadAndFailsWhenItDoesNot()
        {
            // The case asks the operator to remove, then to place the coil: each prompt is answered.
            Func<bool> answer = () =>
            {
                // Answers only a prompt that is shown and not yet answered. It always returns
                // true, so it stays in use for both the remove prompt and the place prompt.
                if (FWAppObj.FWHost.UIMessage.IsValid && !FWAppObj.FWHost.UIMessageResponse.HasResponse)
                    TestRun.Answer(ResponseButton.OK);
                return true;
            };
            // The fail run gets 60 s and the pass run 120 s, because a pass needs the DUT to hold
            // power through the whole minute.
            TestCaseDetails fail = RunWith("TD_10_2_1_Test_25_fail", ComplianceTestEnum.TD_10_2_1_Test_25, 60, answer);
            Assert.True(fail.TestResultObject.TestResult == TestResult.FAIL, TestRun.Describe(fail));
            Assert.Contains("removed power signal unexpectedly with in 1 min", TestRun.Describe(fail));
            TestCaseDetails pass = RunWith("TD_10_2_1_Test_25_pass", ComplianceTestEnum.TD_10_2_1_Test_25, 120, answer);
            Assert.True(pass.TestResultObject.TestResult == TestResult.PASS, TestRun.Describe(pass));
            Assert.Contains("does not remove the Power Signal", TestRun.Describe(pass));
        }

        [Fact]
        public void Ppde20CasePassesWhenTheDutAnswersPptxAndPpid()
        {
            // 150 s bound; only the overall result is checked.
            TestCaseDetails test = RunWith("TD_10_1_PPID_TX_TC1_pass", ComplianceTestEnum.TD_10_1_PPID_TX_TC1, 150);
            Assert.True(test.TestResultObject.TestResult == TestResult.PASS, TestRun.Describe(test));
        }

        [Fact]
        public void V133AuthenticationCaseRunsThroughItsSequence()
        {
            TestCaseDetails test = RunWith("TD_1_1_1_PTX_APX_CRT_APV_001_pass", ComplianceTestEnum.TD_1_1_1_PTX_APX_CRT_APV_001, 120);
            // The case grades nothing of its own (its ValidateTest is empty) and its table entry
            // asks for no signal strength check, so it stays ungraded; it ran its whole sequence.
            Assert.Contains(ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.FWAserMsgList, x => x.testStatus == TeldeVio.TestStatus.PASSED);
            Assert.True(test.TestResultObject.TestResult == TestResult.NOT_TESTED, TestRun.Describe(test));
        }

        [Fact]
        public void PpdeCasePassesWhenTheDutAnswersInTimeAndFailsWhenItDoesNot()
        {
            TestCaseDetails pass = RunWith("TD_5_2_PP_TX_PT_PT_TC1_pass", ComplianceTestEnum.TD_5_2_PP_TX_PT_PT_TC1, 150);
            Assert.True(pass.TestResultObject.TestResult == TestResult.PASS, TestRun.Describe(pass));
            // The failing scenario must be reported as a missing PP_TX response.
            TestCaseDetails fail = RunWith("TD_5_2_PP_TX_PT_PT_TC1_fail", ComplianceTestEnum.TD_5_2_PP_TX_PT_PT_TC1, 150);
            Assert.True(fail.TestResultObject.TestResult == TestResult.FAIL, TestRun.Describe(fail));
            Assert.Contains("no response for PP_TX", TestRun.Describe(fail));
        }

        [Fact]
        public void APromptBlocksTheTestUntilTheOperatorAnswersIt()
        {
            string seen = null;
            // The callback does nothing until a prompt is shown and not yet answered.
            TestCaseDetails test = RunWith("generic_ping_id_cfg_pt", ComplianceTestEnum.TD_5_1_1_Magnet_presence_check, 60, () =>
            {
                if (!FWAppObj.FWHost.UIMessage.IsValid || FWAppObj.FWHost.UIMessageResponse.HasResponse)
                    return true;
                // The prompt stays up until it is answered, as GET api/App/GetMessageBox shows it.
                seen = FWAppObj.FWHost.UIMessage.Message;
                // After 700 ms the prompt must still be valid, which shows that the run waits for
                // the answer rather than moving on.
                Thread.Sleep(700);
                Assert.True(FWAppObj.FWHost.UIMessage.IsValid);
                // The combo box pick FAIL is made before OK, and the case result is checked
                // against it below.
                FWAppObj.FWHost.UIMessageResponse.SelectedComboBoxValue = "FAIL";
                TestRun.Answer(ResponseButton.OK);
                // Returns false so the callback is not called again.
                return false;
            });
            Assert.Contains("magnetic", seen);
            Assert.True(test.TestResultObject.TestResult == TestResult.FAIL, TestRun.Describe(test));
        }

        [Fact]
        public void SkipEndsTheWaitAndMarksTheTestSkipped()
        {
            Stopwatch sw = Stopwatch.StartNew();
            // The skip flag is set only after the controller has reported the AddCoil action, so
            // the skip ends a wait that is already under way.
            TestCaseDetails test = RunWith("TD_5_4_5_Test_27_pass", ComplianceTestEnum.TD_5_4_5_Test_27, 60, () =>
            {
                if (!TestRun.Seen(ComplianceTestEnum.TD_5_4_5_Test_27, TeldeVio.TestAction.ClickButton_AddCoil))
                    return true;
                ModuleHelper.IsSkip_testCase = true;   // PUT api/TestConfiguration/PutSkipTestCase
                return false;
            });
            // SKIPPED must arrive in under 10 s, well inside the 60 s bound.
            Assert.True(test.TestResultObject.TestResult == TestResult.SKIPPED, TestRun.Describe(test));
            Assert.True(sw.Elapsed.TotalSeconds < 10, "skip took " + sw.Elapsed);
        }

        [Fact]
        public void StopEndsTheRunAndFailsTheRunningTest()
        {
            Stopwatch sw = Stopwatch.StartNew();
            // The run is stopped only once the controller has reported Start for this case.
            TestCaseDetails test = RunWith("TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_040_pass", ComplianceTestEnum.TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_040, 60, () =>
            {
                if (!TestRun.Seen(ComplianceTestEnum.TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_040, TeldeVio.TestAction.Start))
                    return true;
                ControllerHelper.C2Engine.StopTestExecution();   // GET api/TestConfiguration/StopTestExecution
                return false;
            });
            // After the stop the host must be IDLE and the running test FAIL, both within 10 s.
            Assert.Equal(HostState.IDLE, FWAppObj.FWHost.HostState);
            Assert.True(test.TestResultObject.TestResult == TestResult.FAIL, TestRun.Describe(test));
            Assert.True(sw.Elapsed.TotalSeconds < 10, "stop took " + sw.Elapsed);
        }

        /// <summary>
        /// The DUT pings and ends power without a power transfer phase: the case reports the
        /// missing phase as its step instead of leaving its result empty.
        /// </summary>
        [Theory]
        [InlineData(ComplianceTestEnum.TD_5_3_1_Object_Placed, TestResult.NotDesignated)]
        [InlineData(ComplianceTestEnum.TD_5_3_2_Transfer_In_Progress, TestResult.FAIL)]
        [InlineData(ComplianceTestEnum.TD_5_3_5_Fault, TestResult.NotDesignated)]
        [InlineData(ComplianceTestEnum.TD_5_3_4_Transfer_Complete, TestResult.NotDesignated)]
        public void ACaptureWithoutPowerTransferIsReportedAsTheCasesStep(ComplianceTestEnum testCase, TestResult expected)
        {
            // Same prompt answerer as the FOD test.
            Func<bool> answer = () =>
            {
                if (FWAppObj.FWHost.UIMessage.IsValid && !FWAppObj.FWHost.UIMessageResponse.HasResponse)
                    TestRun.Answer(ResponseButton.OK);
                return true;
            };
            // Every case reuses the ILL_040 pass scenario, which, per the summary above, has the
            // DUT ping and end power without a power transfer phase.
            TestCaseDetails test = RunWith("TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_040_pass", testCase, 60, answer);
            // SingleOrDefault returns null when no step matches, and the next line then fails with
            // the description; two matching steps make it throw.
            QITestResult step = test.TestResultObject.TestList.SingleOrDefault(x => x.TestDesc.Contains("could not enter into power transfer phase"));
            Assert.True(step != null, TestRun.Describe(test));
            // FAIL is expected for 5.3.2 and NotDesignated for the other three; the step and the
            // case result must agree.
            Assert.Equal(expected, step.TestResult);
            Assert.Equal(expected, test.TestResultObject.TestResult);
        }

        /// <summary>
        /// The manual check asks the operator PASS or FAIL in a combo box; the pick (as
        /// PutMessageBoxResponse hands it on) is the check's result.
        /// </summary>
        [Fact]
        public void TheMechanicalCheckRecordsTheOperatorsPick()
        {
            ControllerHelper unused = ControllerHelper.GetControllerHelper;
            // The check runs once per pick, each time with a new case object.
            foreach (TestResult pick in new[] { TestResult.PASS, TestResult.FAIL })
            {
                var test = new QiDataModel.QITestCasesV_1_3.Mechanical_Test_1();
                test.testCase = new TestCaseDetails(ComplianceTestEnum.Mechanical_Test_1, "Mechanical_Test_1", TestGroup.V_1_3_TEST_CASES, "", false, QIAppMode.CustomMode);
                test.testCase.TestResultObject.m_IsSelected = true;
                // A new UIMessageResponse object, together with a valid UIMessage, marks the
                // check's own prompt, so a prompt left over from an earlier test is not taken for
                // it.
                WebUIMessageReply before = FWAppObj.FWHost.UIMessageResponse;
                // A background thread, so a check that never ends cannot keep the test process
                // alive.
                Thread run = new Thread(() => test.ExecuteTestcase()) { IsBackground = true };
                run.Start();
                Stopwatch sw = Stopwatch.StartNew();
                // Polls every 50 ms for up to 10 s.
                while (!(FWAppObj.FWHost.UIMessage != null && FWAppObj.FWHost.UIMessage.IsValid && FWAppObj.FWHost.UIMessageResponse != before) && sw.Elapsed.TotalSeconds < 10)
                    Thread.Sleep(50);
                Assert.Contains("magnetic film", FWAppObj.FWHost.UIMessage.Message);
                // pick.ToString() gives "PASS" or "FAIL", the text the combo box returns.
                FWAppObj.FWHost.UIMessageResponse.SelectedComboBoxValue = pick.ToString();
                TestRun.Answer(ResponseButton.OK);
                // The check must end within 10 s of the answer, and its single step must carry the
                // pick.
                Assert.True(run.Join(10000), "the check did not end after the answer");
                Assert.Equal(pick, test.testCase.TestResultObject.TestList.Single().TestResult);
            }
        }

        /// <summary>
        /// The load-modulation case graded (as the validator grades a saved capture) with fewer
        /// captures than its four placements reports that, and does not throw.
        /// </summary>
        [Fact]
        public void TheLoadModulationCaseWithoutItsFourPlacementsIsReportedNotThrown()
        {
            ControllerHelper unused = ControllerHelper.GetControllerHelper;
            var test = new QiDataModel.QITestCases.TD_7_1_1_Load_Modulation();
            test.testCase = new TestCaseDetails(ComplianceTestEnum.TD_7_1_1_Load_Modulation, "TD_7_1_1_Load_Modulation", TestGroup.V_1_3_TEST_CASES, "", false, QIAppMode.CustomMode);
            // Only one validation helper, with no messages and subtest NONE, is given where the
            // case expects captures for four placements.
            test.qIvalidationhelpers.Add(new QIvalidationhelper(new List<TeldeVio.iMsg>(), TeldeVio.ComplianceSubtestEnum.NONE));
            ModuleHelper.IsManualMode = false;
            test.ValidateTest();
            // Grading must end as UNKNOWN with a description, not with an exception.
            Assert.Equal(TestResult.UNKNOWN, test.testCase.TestResultObject.TestResult);
            Assert.Contains("Could not capture complete messages", test.testCase.TestResultObject.TestDesc);
        }

        /// <summary>
        /// The validator (QI_Engine.RunUnitTestCases) grades the message files a live run saved
        /// (under the Enable_UnitTest_Data setting) again with the test's own validation: the
        /// capture as it is, and a copy with the DUT's pings taken out, whose Modifications.json
        /// expects FAIL.
        /// </summary>
        [Fact]
        public void TheValidatorGradesSavedMessageFilesWithTheTestsValidation()
        {
            ComplianceTestEnum id = ComplianceTestEnum.TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_040;
            ControllerHelper unused = ControllerHelper.GetControllerHelper;
            // Built with backslashes, then turned into the platform separator, for example "/"
            // under Mono on Linux.
            string unit = (FWAppObj.FWHost.AppDataFolder + "Report\\UnitTestFiles\\").Replace('\\', Path.DirectorySeparatorChar);
            // Files from an earlier run are deleted, so every file checked below was saved by this
            // run.
            if (Directory.Exists(Path.Combine(unit, id.ToString())))
                Directory.Delete(Path.Combine(unit, id.ToString()), true);
            // The setting under which a run saves each test's messages for the validator.
            FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.Enable_UnitTest_Data, true);
            TestCaseDetails live;
            try
            {
                live = RunWith("TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_040_pass", id, 90);
            }
            finally
            {
                // Reset even when the run throws, so later runs do not save messages.
                FWAppObj.FWHost.PropertyBag.UpdateProperty(PropertyItem.Enable_UnitTest_Data, false);
            }
            Assert.True(live.TestResultObject.TestResult == TestResult.PASS, TestRun.Describe(live));
            // The run's coil and rectifier samples are saved beside its messages.
            Assert.True(File.Exists(Path.Combine(unit, id.ToString(), "RTDCoilChunk.json")) && File.Exists(Path.Combine(unit, id.ToString(), "RTDRectChunk.json")));

            QI_Engine engine = ControllerHelper.C2Engine;
            string root = Path.Combine(unit, "AutomationUnitTesting");
            if (Directory.Exists(root))
                Directory.Delete(root, true);
            // The two case folders are named id-1 and id-2 under AutomationUnitTesting/TestRun;
            // the whole tree is deleted first so the report search finds only this run's report.
            string asIs = Directory.CreateDirectory(Path.Combine(root, "TestRun", id + "-1")).FullName;
            string noPing = Directory.CreateDirectory(Path.Combine(root, "TestRun", id + "-2")).FullName;
            // Both folders get the same assertion messages. Only the message files differ: the
            // original in the first folder, and the filtered copy in the second.
            foreach (string dir in new[] { asIs, noPing })
                File.Copy(Path.Combine(unit, id.ToString(), "_Assertionmsgs.json"), Path.Combine(dir, "_Assertionmsgs.json"));
            File.Copy(Path.Combine(unit, id.ToString(), "_QImsgs.json"), Path.Combine(asIs, "_QImsgs.json"));
            Newtonsoft.Json.Linq.JArray msgs = Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(Path.Combine(unit, id.ToString(), "_QImsgs.json")));
            // Holds the total count before removal. ToList copies the matches so that removing
            // them does not disturb the query; for example, 40 messages before and 37 after gives
            // the 3 pings expected.
            int pings = msgs.Count;
            foreach (var m in msgs.Where(x => (int)x["msgType"] == (int)TeldeVio.MsgType.PING_DETECT).ToList())
                m.Remove();
            Assert.True(pings - msgs.Count == 3, "pings in the capture: " + (pings - msgs.Count));
            File.WriteAllText(Path.Combine(noPing, "_QImsgs.json"), msgs.ToString());
            // Marks the second folder as expected to FAIL, with the text that must appear in the
            // report.
            File.WriteAllText(Path.Combine(noPing, "Modifications.json"), Newtonsoft.Json.JsonConvert.SerializeObject(new UnitTestcaseResult { Result = TestResult.FAIL, StrModifiedData = "DUT pings removed" }));

            engine.RunUnitTestCases();

            // Single requires exactly one UnitTestReport HTML under the fresh root.
            string report = Directory.GetFiles(root, "UnitTestReport_*.html").Single();
            string html = File.ReadAllText(report);
            Assert.Contains("DUT pings removed", html);
            Assert.Contains(">FAIL<", html);
            // The report must hold both a FAIL cell and a PASS cell, one for each folder.
            Assert.Contains(">PASS<", html);
        }

        /// <summary>
        /// One run as a user makes it through the API: connect, post the test list, answer the
        /// test's prompt (GetMessageBox / PutMessageBoxResponse), follow GetAppState to the end.
        /// </summary>
        [Fact]
        public void ARunThroughTheApiAsksTheOperatorAndRecordsTheAnswer()
        {
            Process standIn = TestRun.StartStandIn("generic_ping_id_cfg_pt");
            try
            {
                InProcessServer.Start();
                Newtonsoft.Json.Linq.JObject info = Newtonsoft.Json.Linq.JObject.Parse(InProcessServer.Get("api/ConnectionSetup/127.0.0.1"));
                Assert.Equal("Connected", (string)info["testerStatus"]);
                TestCaseDetails row = TestRun.Row(ComplianceTestEnum.TD_5_1_1_Magnet_presence_check).Value;
                using (WebClient c = new WebClient())
                {
                    c.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // The body is a JSON array holding only this test's name.
                    c.UploadString(InProcessServer.BaseAddress + "api/TestConfiguration/PostTestListToExecute/0/false", "POST",
                        Newtonsoft.Json.JsonConvert.SerializeObject(new[] { row.TestResultObject.TestName }));
                }
                Stopwatch sw = Stopwatch.StartNew();
                Newtonsoft.Json.Linq.JObject box = null;
                // Polls GetMessageBox every 200 ms for up to 30 s. If no prompt appears, box holds
                // the last reply and the next assertion fails.
                while (sw.Elapsed.TotalSeconds < 30)
                {
                    box = Newtonsoft.Json.Linq.JObject.Parse(InProcessServer.Get("api/App/GetMessageBox"));
                    if ((bool)box["isValid"])
                        break;
                    Thread.Sleep(200);
                }
                Assert.Contains("magnetic", (string)box["message"]);
                // The run must still be EXECUTING while the prompt is open.
                Assert.Equal("EXECUTING", (string)Newtonsoft.Json.Linq.JObject.Parse(InProcessServer.Get("api/App/GetAppState"))["appState"]);
                InProcessServer.Put("api/App/PutMessageBoxResponse", "{\"responseButton\":\"OK\",\"selectedComboBoxValue\":\"PASS\"}");
                string state = null;
                // Uses the same stopwatch, so the whole run gets 60 s counted from the post.
                while (sw.Elapsed.TotalSeconds < 60)
                {
                    state = (string)Newtonsoft.Json.Linq.JObject.Parse(InProcessServer.Get("api/App/GetAppState"))["appState"];
                    if (state != "EXECUTING")
                        break;
                    Thread.Sleep(200);
                }
                Assert.Equal("IDLE", state);
                // Single requires the mode lists to hold exactly the one posted test.
                TestCaseDetails ran = ModuleHelper.AllMoiTestList.Values.SelectMany(x => x).Single();
                Assert.True(ran.TestResultObject.TestResult == TestResult.PASS, TestRun.Describe(ran));
                // The result reads PASS in the poll and in the run's HTML and CSV reports, "Pass" in
                // the JSON report (its camel-cased name).
                Assert.Contains("\"result\":\"PASS\"", InProcessServer.Get("api/TestConfiguration/GetPolingBucketData"));
                PropertyBag bag = FWAppObj.FWHost.PropertyBag;
                // The report path without its extension; the HTML adds ".html".
                string report = ModuleHelper.DirTempreport + "\\" + ModuleHelper.RemoveSpecialCharacters(bag.GetPropertyValue(PropertyItem.MANUFACTURE_NAME)) + "_" +
                    ModuleHelper.RemoveSpecialCharacters(bag.GetPropertyValue(PropertyItem.DUTModelNo)) + "_BRIVATRA_C3_Report";
                Assert.Contains(">PASS<", File.ReadAllText(report + ".html"));
                // The CSV sits in the same folder and is named with the report's base name, "_"
                // and a suffix; Single requires exactly one such file.
                string csv = Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(report))).Single(f => Path.GetFileName(f).StartsWith(Path.GetFileName(report) + "_") && f.EndsWith(".csv"));
                // The CSV line for the test must read its name followed by ",PASS".
                Assert.Contains(row.TestResultObject.TestName + ",PASS", File.ReadAllText(csv));
                Assert.Equal("Pass", ControllerHelper.C2Engine.objtesterComm.QiTestInfo.TestResult);
            }
            finally
            {
                TestRun.Stop(standIn);
            }
        }

        /// <summary>
        /// 5.3.4.1 (and the cases with the same profile check) runs for an extended power DUT and
        /// is not applicable to a Base Power one.
        /// </summary>
        [Theory]
        [InlineData(ComplianceTestEnum.TD_5_3_4_1_Response_to_correctly_transmitted_Packets_MP_TX_SYSCTRL_NEG_RESPCOR, DutProfile.EPP, false, TestResult.NOT_EXECUTED)]
        [InlineData(ComplianceTestEnum.TD_5_3_4_1_Response_to_correctly_transmitted_Packets_MP_TX_SYSCTRL_NEG_RESPCOR, DutProfile.BASE_POWER, true, TestResult.NA)]
        [InlineData(ComplianceTestEnum.TD_5_3_4_2_Negotiation_Packet_Response_Timing_MP_TX_SYSCTRL_NEG_RESPTIME, DutProfile.BASE_POWER, true, TestResult.NA)]
        public void TheNegotiationCaseIsNotApplicableOnlyToABasePowerDut(ComplianceTestEnum testCase, DutProfile profile, bool notApplicable, TestResult expected)
        {
            ControllerHelper unused = ControllerHelper.GetControllerHelper;
            AppFrameWork.C3MoiConfigurations.QIConfiguration config = (AppFrameWork.C3MoiConfigurations.QIConfiguration)FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.QIConfigurationData);
            // The profile is changed on the shared configuration object, and then restored and
            // written back in the finally block even if the run fails.
            DutProfile saved = config.DutProfile;
            config.DutProfile = profile;
            try
            {
                TestCaseDetails test = RunWith("generic_ping_id_cfg_pt", testCase, 60);
                // "not Applicable" must appear in the description exactly when the case is
                // expected to be not applicable.
                Assert.True(notApplicable == test.TestResultObject.TestDesc.Contains("not Applicable"), TestRun.Describe(test));
                // An EPP DUT gives NOT_EXECUTED under this scenario, while a base power DUT gives
                // NA.
                Assert.True(test.TestResultObject.TestResult == expected, TestRun.Describe(test));
            }
            finally
            {
                config.DutProfile = saved;
                FWAppObj.FWHost.PropertyBag.SavePropertyFile();
            }
        }
    }
}
