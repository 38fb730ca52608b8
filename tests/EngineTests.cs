/*
 * Checks the QI test engine without hardware: the test tables and the classes they name, the HTML
 * and CSV reports, and single test cases graded on hand-built captures. CreateEngine builds the
 * host, ModuleHelper and the tester link once, under a lock, and keeps the link in m_TesterComm;
 * tests call it first, directly or through Grade. Packet, Capture and the other builders make the
 * captures; Grade finds a case's class by name and runs ValidateTest on the capture, and Step
 * picks a graded step by how its name ends. Static settings a test changes are saved or reset in
 * try/finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppFrameWork;
using QiDataModel;
using QiDataModel.QITestCases;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The test engine set up as QI_Engine does it (host, ModuleHelper, tester link); the test
    /// tables then name the classes the group engines run.
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// Makes the null check and the creation in CreateEngine one step, so tests running at the
        /// same time build the host and tester link only once.
        /// </summary>
        private static readonly object m_Lock = new object();
        /// <summary>
        /// Set once and never cleared: while it is null CreateEngine knows nothing has been built,
        /// and afterwards every case graded here is given this same link.
        /// </summary>
        private static QI_TesterCommCfg m_TesterComm;

        /// <summary>
        /// The start-up steps of QI_Engine's constructor: the host, ModuleHelper, the tester link.
        /// </summary>
        private static void CreateEngine()
        {
            lock (m_Lock)
            {
                if (m_TesterComm == null)
                {
                    // The host is assigned first since Initialize is handed FWAppObj.FWHost; the
                    // tester link is made last, after both exist.
                    FWAppObj.FWHost = new Host("");
                    ModuleHelper.Initialize(FWAppObj.FWHost);
                    m_TesterComm = QI_TesterCommCfg.GetTesterCommCfgObject(true);
                }
            }
        }

        /// <summary>
        /// Each name is one row of the table theory and one entry walked by the all-tables test; a
        /// name also needs its own case in GetTable, since any unmatched name falls to the PPDE 2.0
        /// table.
        /// </summary>
        public static IEnumerable<object[]> Tables()
        {
            yield return new object[] { "C3Tests" };
            yield return new object[] { "C3Tests_V1_3" };
            yield return new object[] { "C3Tests_V1_3_3" };
            yield return new object[] { "PpdeTests" };
            yield return new object[] { "Ppde_2_0Tests" };
        }

        /// <summary>
        /// Maps a table name to that ModuleHelper table, keyed by app mode; "Ppde_2_0Tests" reaches
        /// its table through the default branch, so a misspelled name returns that table too.
        /// </summary>
        private static Dictionary<QIAppMode, List<TestCaseDetails>> GetTable(string name)
        {
            switch (name)
            {
                case "C3Tests": return ModuleHelper.Get_All_C3Tests(true);
                case "C3Tests_V1_3": return ModuleHelper.Get_All_C3Tests_V1_3(true);
                case "C3Tests_V1_3_3": return ModuleHelper.Get_All_C3Tests_V1_3_3(true);
                case "PpdeTests": return ModuleHelper.Get_All_PpdeTests(true);
                default: return ModuleHelper.Get_All_Ppde_2_0Tests(true);
            }
        }

        [Theory]
        [MemberData(nameof(Tables))]
        public void EveryRowOfATableResolvesToItsTestCaseClassByName(string table)
        {
            CreateEngine();
            // Every mode's list is flattened into one list of rows; a table whose modes hold no
            // rows fails NotEmpty.
            List<TestCaseDetails> rows = GetTable(table).SelectMany(x => x.Value).ToList();
            Assert.NotEmpty(rows);

            // All types of the assembly holding ModuleHelper, read once and searched for each row.
            Type[] types = typeof(ModuleHelper).Assembly.GetTypes();
            foreach (TestCaseDetails row in rows)
            {
                // The engines look the class up exactly like this.
                Type type = types.FirstOrDefault(t => t.Name == row.TestCaseEnum.ToString());
                // The lookup matches only the simple type name, not the namespace, so the first
                // type with that name wins.
                Assert.True(type != null, row.TestCaseEnum + " has no class");
                Assert.True(typeof(iTestCase).IsAssignableFrom(type), type.Name + " is no test case");
                // TestId and DisplayName are both derived from the enum value: its name and its
                // Description text.
                Assert.Equal(row.TestCaseEnum.ToString(), row.TestId);
                Assert.Equal(EnumHelper.GetEnumDescription(row.TestCaseEnum), row.DisplayName);
            }
            // No two rows of a table share a display name, so a display name picks out one row.
            Assert.Equal(rows.Count, rows.Select(x => x.DisplayName).Distinct().Count());
        }

        [Fact]
        public void TablesTogetherListEveryBuiltTestCaseClassOnce()
        {
            CreateEngine();
            // Every row of the five tables as an enum name; t[0] is the table name each Tables row
            // carries.
            List<string> listed = Tables().SelectMany(t => GetTable((string)t[0]).SelectMany(x => x.Value))
                .Select(x => x.TestCaseEnum.ToString()).ToList();
            // Concrete classes implementing iTestCase in that assembly, by simple name; abstract
            // bases are left out so they need no row.
            List<string> classes = typeof(ModuleHelper).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(iTestCase).IsAssignableFrom(t)).Select(t => t.Name).ToList();

            // No enum value appears in two tables or twice in one.
            Assert.Equal(listed.Count, listed.Distinct().Count());
            // Sorted, the two lists must be equal: a class without a row fails, and so does a row
            // without a class.
            Assert.Equal(classes.OrderBy(x => x), listed.OrderBy(x => x));
        }

        [Fact]
        public void EachTableIsKeyedByModesItsEngineIsChosenFor()
        {
            CreateEngine();
            // QI_Engine.RunSelectedTestCases picks the engine from the range the key falls in.
            Assert.All(ModuleHelper.Get_All_C3Tests(true).Keys, k => Assert.InRange(k, QIAppMode.LPP, QIAppMode.EPP));
            // InRange compares the enum's numeric values, so each table's modes must lie between
            // its first and last mode in QIAppMode's numbering; renumbering the enum can move a
            // mode out of its engine's range.
            Assert.All(ModuleHelper.Get_All_C3Tests_V1_3(true).Keys, k => Assert.InRange(k, QIAppMode.BrivatraMoi, QIAppMode.Brivatra_1_3_COMMON));
            Assert.All(ModuleHelper.Get_All_C3Tests_V1_3_3(true).Keys, k => Assert.InRange(k, QIAppMode.Brivatra_Main_Resonance, QIAppMode.Brivatra_Hight_freq_disturb));
            // The two PPDE tables are each keyed by exactly one mode.
            Assert.All(ModuleHelper.Get_All_PpdeTests(true).Keys, k => Assert.Equal(QIAppMode.Quavilor_PPDE, k));
            Assert.All(ModuleHelper.Get_All_Ppde_2_0Tests(true).Keys, k => Assert.Equal(QIAppMode.Quavilor_PPDE_2_0, k));
        }

        [Fact]
        public void V13TestsAreGroupedByTheirSpecificationChapter()
        {
            CreateEngine();
            List<TestCaseDetails> v13 = ModuleHelper.Get_All_C3Tests_V1_3(true).SelectMany(x => x.Value).ToList();
            // filterV13Testcases sorts the flattened v1.3 rows into chapter groups.
            Dictionary<V13_CTS_TestGroup, List<TestCaseDetails>> groups = ModuleHelper.filterV13Testcases(v13);

            // The group sizes add up to the number of v1.3 rows.
            Assert.Equal(v13.Count, groups.Sum(x => x.Value.Count));
            // Indexing throws if no TD_8_1 group was made; each of its members must be named
            // TD_8_1_ followed by the rest.
            foreach (TestCaseDetails test in groups[V13_CTS_TestGroup.TD_8_1])
                Assert.StartsWith("TD_8_1_", test.TestCaseEnum.ToString());
            // A group that exists is never empty.
            Assert.DoesNotContain(groups, x => x.Value.Count == 0);
        }

        [Fact]
        public void ScopeDependentTestsKeepTheNumbersTheEngineChecks()
        {
            // QI_Engine asks for the scope when a selected test has a value from 163 to 166.
            foreach (int value in new[] { 163, 164, 165, 166 })
            {
                // A value from 163 to 166 with no enum member is skipped; a member there must
                // carry Frequency_Modulation in its name.
                if (Enum.IsDefined(typeof(ComplianceTestEnum), value))
                    Assert.Contains("Frequency_Modulation", ((ComplianceTestEnum)value).ToString());
            }
            // OTHERS is the zero value, the neutral test id that BuildResultSet and the end power
            // tests use.
            Assert.Equal(0, (int)ComplianceTestEnum.OTHERS);
        }

        [Fact]
        public void AFailedSubResultStaysFailedWhateverComesAfter()
        {
            QITestResult parent = new QITestResult("parent");
            QITestResult ok = new QITestResult("ok");
            ok.UpdateTestResult(TestResult.PASS);
            QITestResult bad = new QITestResult("bad");
            bad.UpdateTestResult(TestResult.FAIL);

            parent.AddTest(ok);
            // After one passing child the parent is PASS.
            Assert.Equal(TestResult.PASS, parent.TestResult);
            parent.AddTest(bad);
            parent.AddTest(ok);
            // A FAIL child keeps the parent FAIL even when a passing child is added after it: the
            // order ok, bad, ok still ends in FAIL.
            Assert.Equal(TestResult.FAIL, parent.TestResult);
        }

        [Fact]
        public void MappingAResultToAPacketSetsItsMarkers()
        {
            QITestResult result = new QITestResult("step", 1);
            // 42 is the packet index and 1.25 and 1.5 the start and stop capture times, copied
            // into the three result fields checked below.
            ModuleHelper.Map_TestResult_Index_Timing(result, 42, 1.25, 1.5);
            Assert.Equal(42, result.ProtCaptureIndex);
            Assert.Equal(1.25, result.dStartCapTime);
            Assert.Equal(1.5, result.dStopCapTime);
        }

        [Fact]
        public void TimesAreShownInTheUnitAskedForOrTheOneThatSuitsThem()
        {
            // With no unit given, 0.0123 s is shown in milliseconds with one decimal: 12.3 ms.
            Assert.Equal("12.3 ms", ModuleHelper.FormatTime(0.0123));
            // An explicit unit wins even when another would read better: 0.5 s stays in seconds.
            Assert.Equal("0.5 s", ModuleHelper.FormatTime(0.5, Units.SECONDS));
            // 0.00025 s asked for in micro gives 250 us.
            Assert.Equal("250 us", ModuleHelper.FormatTime(0.00025, Units.MICRO));
            Assert.Equal("2nd", ModuleHelper.nthDescription(2));
            // 11 takes th, not st, so the suffix is not chosen by the last digit alone.
            Assert.Equal("11th", ModuleHelper.nthDescription(11));
        }
        /// <summary>
        /// One selected test with two steps: a PASS mapped to packet 7 at 12 to 13 ms and a FAIL
        /// with no packet mapping. By the FAIL rule above, the test's own result ends as FAIL.
        /// Shared by the three report tests.
        /// </summary>
        private static TestCaseDetails BuildResultSet()
        {
            // OTHERS gives the per-test report its file name, OTHERS_Report.html; the last
            // argument is the test id the summary rows print.
            TestCaseDetails test = new TestCaseDetails(ComplianceTestEnum.OTHERS, "Sample test", TestGroup.NONE, "SAMPLE_TEST");
            test.IsSelected = true;
            QITestResult step1 = new QITestResult("Verify ping", 1);
            step1.UpdateTestResult(TestResult.PASS);
            step1.UpdateTestDesc("Ping seen at 12 ms");
            ModuleHelper.Map_TestResult_Index_Timing(step1, 7, 0.012, 0.013);
            QITestResult step2 = new QITestResult("Verify T_terminate", 2);
            step2.UpdateTestResult(TestResult.FAIL);
            step2.UpdateTestDesc("Tterminate 31 ms > 28 ms");
            test.TestResultObject.AddTest(step1);
            test.TestResultObject.AddTest(step2);
            return test;
        }

        [Fact]
        public void ATestReportListsEachStepWithItsResultAndPacketLink()
        {
            CreateEngine();
            TestCaseDetails test = BuildResultSet();
            // A unique folder per run, deleted with everything the report wrote in the finally
            // block.
            string dir = Path.Combine(Path.GetTempPath(), "p008-report-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // The packet list is empty; the link to packet 7 comes only from the index mapped
                // on the first step.
                new BRIVATRA_Report_Module().GenerateTestHTML_Report("2026-01-01 10:00:00", dir, test, new List<TeldeVio.iMsg>());
                string html = File.ReadAllText(Path.Combine(dir, "OTHERS_Report.html"));
                // An enum value with several names prints as one of them, so the test asks for it.
                Assert.Contains("Verify ping: " + TestResult.PASS, html);
                Assert.Contains("Verify T_terminate: " + TestResult.FAIL, html);
                // Packet7 is the index 7 set by Map_TestResult_Index_Timing in BuildResultSet.
                Assert.Contains("href=#Packet7", html);
                Assert.Contains("Tterminate 31 ms", html);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TheFinalHtmlReportListsEachTestUnderItsTestId()
        {
            CreateEngine();
            TestCaseDetails test = BuildResultSet();
            string dir = Path.Combine(Path.GetTempPath(), "p008-final-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // resultsKeeper and CurrentReportFolder are static; they are saved here and put back
            // in finally so other tests see them unchanged.
            List<ResultsKeeperInfo> saved = ModuleHelper.resultsKeeper;
            string savedFolder = ModuleHelper.CurrentReportFolder;
            // m_SelectHTML asks for the HTML output; the manufacturer and model texts only give
            // the header values.
            BRIVATRA_Report_Module report = new BRIVATRA_Report_Module { m_SelectHTML = true, StrManufactureTxt = "Acme", StrModalNoTxt = "Q-1" };
            try
            {
                // One keeper entry holding the built test is the only row the summary can list, so
                // it must be Sl No 1.
                ModuleHelper.resultsKeeper = new List<ResultsKeeperInfo> { new ResultsKeeperInfo { updatedTestCaseDetails = test } };
                // The report is also copied into the current report folder.
                ModuleHelper.CurrentReportFolder = dir;
                report.GenerateParentHTML_Report("2026-01-01 10:00:00", dir);
                // mFileName is read after GenerateParentHTML_Report, which sets it to the file it
                // wrote.
                string html = File.ReadAllText(report.mFileName);
                // The Result Summary row: Sl No, Test ID, Test Name, Test Result.
                string row = html.Split('\n').Single(x => x.Contains(">Sample test<"));
                Assert.Matches(">1</td><td [^>]*>SAMPLE_TEST</td><td [^>]*>Sample test</td>", row);
            }
            finally
            {
                ModuleHelper.resultsKeeper = saved;
                ModuleHelper.CurrentReportFolder = savedFolder;
                // The report file is removed on its own before the folder, whatever folder it was
                // written to.
                if (File.Exists(report.mFileName))
                    File.Delete(report.mFileName);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TheRunCsvHasOneRowPerSelectedTestAndItsSteps()
        {
            CreateEngine();
            TestCaseDetails test = BuildResultSet();
            string dir = Path.Combine(Path.GetTempPath(), "p008-csv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // AllSelectedTestCases is static; it is saved and restored so the CSV run sees only
            // the built test.
            List<TestCaseDetails> saved = ModuleHelper.AllSelectedTestCases;
            try
            {
                ModuleHelper.AllSelectedTestCases = new List<TestCaseDetails> { test };
                BRIVATRA_Report_Module report = new BRIVATRA_Report_Module { m_SelectCSV = true, StrManufactureTxt = "Acme", StrModalNoTxt = "Q-1" };
                // m_SelectCSV asks for CSV output; mFileNameCSVSummary then names the summary file
                // written.
                report.GenerateCSV_Report("20260101", dir);
                string[] lines = File.ReadAllLines(report.mFileNameCSVSummary);
                // The test row: serial 1, test id, name and the test's overall FAIL.
                Assert.Contains("1,SAMPLE_TEST,Sample test," + TestResult.FAIL, lines);
                // A step row leaves the serial and id columns empty and carries the step's own
                // result.
                Assert.Contains(",,Verify T_terminate," + TestResult.FAIL, lines);
            }
            finally
            {
                ModuleHelper.AllSelectedTestCases = saved;
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Tests 13 and 13a grade T_Packettiming from the digital ping to the charge complete
        /// packet; a capture that lacks either still gets that step in the result, as a failure.
        /// </summary>
        [Theory]
        [InlineData(false, TeldeVio.MsgType.ChargeComplete)]
        [InlineData(false, TeldeVio.MsgType.SPEED_DETECTION)]
        [InlineData(true, TeldeVio.MsgType.ChargeComplete)]
        [InlineData(true, TeldeVio.MsgType.SPEED_DETECTION)]
        public void Test13GradesPacketTimingAsFailedWhenThePingOrChargeCompleteIsMissing(bool test13a, TeldeVio.MsgType missing)
        {
            CreateEngine();
            // Ping phase at 1.000 (speed detection) and 1.040, three selection phase packets 20 ms
            // apart, then power transfer from 1.120 with charge complete at 1.180; each packet
            // stops 5 ms after it starts.
            List<TeldeVio.iMsg> capture = new List<TeldeVio.iMsg>
            {
                Packet(TeldeVio.MsgType.SPEED_DETECTION, TeldeVio.Phase_Type.Ping_Phase, 1.000),
                Packet(TeldeVio.MsgType.SignalStrength, TeldeVio.Phase_Type.Ping_Phase, 1.040),
                Packet(TeldeVio.MsgType.CHARGE_STATUS, TeldeVio.Phase_Type.SelectionPhase, 1.060),
                Packet(TeldeVio.MsgType.CHARGE_STATUS, TeldeVio.Phase_Type.SelectionPhase, 1.080),
                Packet(TeldeVio.MsgType.CHARGE_STATUS, TeldeVio.Phase_Type.SelectionPhase, 1.100),
                Packet(TeldeVio.MsgType.CHARGE_STATUS, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.120),
                Packet(TeldeVio.MsgType.ChargeComplete, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.180),
            };
            // Drops every packet of the row's type: the ping packet at 1.000 or the charge
            // complete packet at 1.180.
            capture.RemoveAll(x => x.msgType == missing);
            QIvalidationhelper helper = new QIvalidationhelper(capture);
            QITestResult result = new QITestResult("5.3.3.4");
            // 13a is graded through ValidateSubtest2 and 13 through ValidateSubtest1, both writing
            // into the same result.
            if (test13a)
                new TD_5_3_3_4_Test_13a().ValidateSubtest2(result, helper);
            else
                new TD_5_3_3_4_Test_13().ValidateSubtest1(result, helper);

            // Single demands exactly one step ending with this name, so a step left out or
            // reported twice fails here.
            QITestResult timing = result.TestList.Single(x => x.TestName.EndsWith(": Verify time T_Packettiming"));
            Assert.Equal(TestResult.FAIL, timing.TestResult);
        }

        /// <summary>
        /// Test 22 (5.3.5.5) reports the End Power Transfer packet it checked and the signal
        /// strength step; Tendpower without the transmitter status packet is a warning.
        /// </summary>
        [Fact]
        public void PowerTransferTerminationReportsEachStepAndWarnsWhenTendpowerCannotBeMeasured()
        {
            CreateEngine();
            // A builder rather than one list, so each validation gets its own packet objects.
            Func<bool, List<TeldeVio.iMsg>> capture = withStatus =>
            {
                List<TeldeVio.iMsg> msgs = new List<TeldeVio.iMsg>
                {
                    Packet(TeldeVio.MsgType.SignalStrength, TeldeVio.Phase_Type.DIGITAL_PING, 1.000),
                    Packet(TeldeVio.MsgType.Configuration, TeldeVio.Phase_Type.IDENTIFICATION_AND_CONFIGURATION, 1.020),
                    Packet(TeldeVio.MsgType.EndPowerTransfer, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.100, (int)TeldeVio.MsgDecodedEnum.EndPowerTransferCode, 0),
                };
                // The status packet, when added, starts at 1.115, 15 ms after the End Power
                // Transfer packet, which carries code 0.
                if (withStatus)
                    msgs.Add(Packet(TeldeVio.MsgType.Power_Transmitter_Status_Packet, TeldeVio.Phase_Type.POST_TRANSFER, 1.115));
                return msgs;
            };

            QITestResult complete = new QITestResult("5.3.5.5");
            new TD_5_3_5_5_Power_transfer_termination().ValidateSubtest1(complete, new QIvalidationhelper(capture(true)));
            // Steps are found by their #22 labels; Single also requires each label to appear once.
            Assert.Equal(TestResult.PASS, complete.TestList.Single(x => x.TestName.Contains("#22(1.c)")).TestResult);
            Assert.Equal(TestResult.PASS, complete.TestList.Single(x => x.TestName.Contains("#22(2)")).TestResult);
            Assert.Equal(TestResult.PASS, complete.TestList.Single(x => x.TestName.Contains("#22(3)")).TestResult);

            QITestResult noStatus = new QITestResult("5.3.5.5");
            new TD_5_3_5_5_Power_transfer_termination().ValidateSubtest1(noStatus, new QIvalidationhelper(capture(false)));
            Assert.Equal(TestResult.PASS, noStatus.TestList.Single(x => x.TestName.Contains("#22(2)")).TestResult);
            // Without the status packet, step 2 still passes and only step 3 drops to WARNING.
            Assert.Equal(TestResult.WARNING, noStatus.TestList.Single(x => x.TestName.Contains("#22(3)")).TestResult);
        }

        [Fact]
        public void TheUnsupportedProprietaryPacketIsTheOneTheConfigurationLeavesOut()
        {
            CreateEngine();
            // As the QI configuration lists the DUT's proprietary packets: all but 0x68.
            List<string> supported = new[] { "0x18", "0x19", "0x28", "0x29", "0x38", "0x48", "0x58", "0x78", "0x84", "0xA4", "0xC4", "0xE2" }
                .Select(h => "Prop " + h).ToList();
            // getUnsupportedPropPacket gets twelve supported codes, each written as Prop plus its
            // hex text, and must return the one proprietary type not among them.
            Assert.Equal(TeldeVio.MsgType.Proprietary_0x68, m_TesterComm.objhelper.getUnsupportedPropPacket(supported));
        }

        /// <summary>
        /// A capture as the 5.4.6 and 5.4.7 cases see it: a power transfer phase (the tester's End
        /// Power Transfer packet among the DUT's packets), then the selection phase that follows.
        /// </summary>
        private static List<TeldeVio.iMsg> EndPowerCapture(int eptCode, bool withEpt, bool withFodStatus)
        {
            List<TeldeVio.iMsg> msgs = new List<TeldeVio.iMsg>();
            // GlobalPktIndex is the packet's position in the list, since msgs.Count is read before
            // the packet is added; every packet lasts 10 ms.
            Action<TeldeVio.MsgType, TeldeVio.Phase_Type, double> add = (type, phase, start) =>
            {
                TeldeVio.QIMsg m = new TeldeVio.QIMsg { msgType = type, phaseType = phase, dStartTime = start, dStopTime = start + 0.01, GlobalPktIndex = msgs.Count };
                // Only the End Power Transfer packet gets a decoded field: its code, as both
                // parameter and decoded value.
                if (type == TeldeVio.MsgType.MSR_MSG_EPT)
                    m.iMsgElements.Add(new TeldeVio.QIMsgElement { msgDecoded = TeldeVio.MsgDecodedEnum.EndPowerTransferCode, ParamValue = eptCode, DecodedVal = eptCode });
                msgs.Add(m);
            };
            // Four DUT packets at 1.0, 1.1, 1.2 and 1.3 in the power transfer phase.
            for (int i = 0; i < 4; i++)
                add(TeldeVio.MsgType.MSR_MSG_PRU_STATIC, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.0 + 0.1 * i);
            // At 1.5 either the End Power Transfer packet or an ordinary packet in its place, so
            // the phase keeps the same length without it.
            add(withEpt ? TeldeVio.MsgType.MSR_MSG_EPT : TeldeVio.MsgType.MSR_MSG_PRU_STATIC, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.5);
            // The selection phase starts at 2.0; the FOD status at 2.1 is where the timing would
            // end.
            add(TeldeVio.MsgType.MSR_MSG_PRU_STATIC, TeldeVio.Phase_Type.SELECTION_PHASE, 2.0);
            if (withFodStatus)
                add(TeldeVio.MsgType.MSR_MSG_FOD_STATUS, TeldeVio.Phase_Type.SELECTION_PHASE, 2.1);
            return msgs;
        }

        /// <summary>
        /// Each row lacks one end of the measurement: the first has the End Power Transfer packet
        /// but no FOD status, the second the FOD status but no End Power Transfer packet.
        /// </summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void TheEndPowerTimingStepIsReportedWhenItsPacketsAreMissing(bool withEpt, bool withFodStatus)
        {
            CreateEngine();
            // 5.4.6 measures Tcomplete, 5.4.7 Tfault, from the End Power Transfer packet to the FOD
            // status of the next selection phase; a capture without one of them still reports the
            // step, as the base station not terminating power.
            iTestCase[] cases = { new TD_5_4_6_Test_28(), new TD_5_4_7_Test_29() };
            // Code 1 goes with 5.4.6 and code 2 with 5.4.7, paired with the cases and step names
            // by index.
            int[] codes = { 1, 2 };
            string[] steps = { "Verify Tcomplete", "Verify Tfault" };
            for (int i = 0; i < cases.Length; i++)
            {
                iTestCase test = cases[i];
                // Each case is set up by hand in the order Grade uses: link, test details,
                // capture, then ValidateTest.
                test.ObjComm = m_TesterComm;
                test.testCase = new TestCaseDetails(ComplianceTestEnum.OTHERS, "End power", TestGroup.NONE, "END_POWER");
                test.qIvalidationhelpers = new List<QIvalidationhelper> { new QIvalidationhelper(EndPowerCapture(codes[i], withEpt, withFodStatus)) };
                test.ValidateTest();

                // SingleOrDefault gives null when no step carries the name, which the next
                // assertion turns into a message naming the case.
                QITestResult step = test.testCase.TestResultObject.TestList.SingleOrDefault(x => x.TestName.Contains(steps[i]));
                Assert.True(step != null, test.GetType().Name + " reports no step " + steps[i]);
                // Both rows grade the step ERROR, with a description saying the base station could
                // not terminate power.
                Assert.Equal(TestResult.ERROR, step.TestResult);
                Assert.Contains("could not terminate Power", step.TestDesc);
            }
        }

        /// <summary>
        /// A decoded packet of a capture: its type, the phase it was put in, its times and its
        /// decoded fields (field, value pairs).
        /// </summary>
        private static TeldeVio.QIMsg Packet(TeldeVio.MsgType type, TeldeVio.Phase_Type phase, double start, params int[] fields)
        {
            // The stop time is 5 ms after the start; every packet is a QIPacket unless the caller
            // changes the category afterwards.
            TeldeVio.QIMsg msg = new TeldeVio.QIMsg { msgType = type, phaseType = phase, dStartTime = start, dStopTime = start + 0.005, msgCategory = TeldeVio.MsgCategory.QIPacket };
            // Fields are read as pairs; a lone last value is ignored because the loop needs both i
            // and i + 1. For fields (a, 3) one element is added with parameter and decoded value
            // 3.
            for (int i = 0; i + 1 < fields.Length; i += 2)
                msg.iMsgElements.Add(new TeldeVio.QIMsgElement { msgDecoded = (TeldeVio.MsgDecodedEnum)fields[i], ParamValue = fields[i + 1], DecodedVal = fields[i + 1] });
            return msg;
        }

        /// <summary>
        /// The timing step of a case that measures the DUT's power removal (or its ACK) after the
        /// tester's packet: graded PASS when the capture shows it in time, FAIL when it never shows
        /// it, and never left out of a case that then passes on its packet step alone.
        /// </summary>
        [Theory]
        [InlineData(ComplianceTestEnum.TD_8_2_10_TEST_PTX_CPX_CFG_S04_PCH_001, true)]
        [InlineData(ComplianceTestEnum.TD_8_2_10_TEST_PTX_CPX_CFG_S04_PCH_001, false)]
        [InlineData(ComplianceTestEnum.TD_8_2_11_TEST_PTX_CPX_CFG_S04_PCH_002, true)]
        [InlineData(ComplianceTestEnum.TD_8_2_11_TEST_PTX_CPX_CFG_S04_PCH_002, false)]
        [InlineData(ComplianceTestEnum.TD_8_2_4_TEST_PTX_CPX_CFG_S02_TIM_002, true)]
        [InlineData(ComplianceTestEnum.TD_8_2_4_TEST_PTX_CPX_CFG_S02_TIM_002, false)]
        public void TheTimingStepIsGradedWhetherOrNotTheDutEndsInTime(ComplianceTestEnum testCase, bool dutEnds)
        {
            List<TeldeVio.iMsg> capture = new List<TeldeVio.iMsg>();
            // TIM_002: MSPT, IDT and MSPT at 100, 110 and 120 ms; the ACK at 140 ms is the DUT's
            // answer and is left out when the DUT does not end.
            if (testCase == ComplianceTestEnum.TD_8_2_4_TEST_PTX_CPX_CFG_S02_TIM_002)
            {
                capture.Add(Packet(TeldeVio.MsgType._MSPT, TeldeVio.Phase_Type._QPing, 0.100));
                capture.Add(Packet(TeldeVio.MsgType._IDT, TeldeVio.Phase_Type._QPing, 0.110));
                capture.Add(Packet(TeldeVio.MsgType._MSPT, TeldeVio.Phase_Type._None, 0.120));
                if (dutEnds)
                    capture.Add(Packet(TeldeVio.MsgType.ACK, TeldeVio.Phase_Type._None, 0.140));
            }
            else
            {
                // PCH_001 and PCH_002 differ only in the hold-off value the tester's packet
                // carries, 4 or 101.
                int holdOff = testCase == ComplianceTestEnum.TD_8_2_10_TEST_PTX_CPX_CFG_S04_PCH_001 ? 4 : 101;
                capture.Add(Packet(TeldeVio.MsgType.SignalStrength, TeldeVio.Phase_Type.QPCINITIALDATAXFR, 0.100));
                capture.Add(Packet(TeldeVio.MsgType.PowerControlHoldOff, TeldeVio.Phase_Type.QPCINITIALDATAXFR, 0.110, (int)TeldeVio.MsgDecodedEnum.power_control_hold_off_time_field, holdOff));
                // The tester's 40 ms message at 120 ms starts the expected termination; the 4 ms
                // end message at 130 ms is the DUT ending in time.
                capture.Add(Packet(TeldeVio.MsgType.MSG_40ms_QIMessageStarts, TeldeVio.Phase_Type.ExpectedTerminate, 0.120));
                if (dutEnds)
                    capture.Add(Packet(TeldeVio.MsgType.MSG_4ms_QIMessageEnds, TeldeVio.Phase_Type.ExpectedTerminate, 0.130));
            }
            QITestResult result = Grade(testCase, capture);

            // A DUT that never acts must give FAIL, not a case without a timing step.
            TestResult expected = dutEnds ? TestResult.PASS : TestResult.FAIL;
            QITestResult timing = result.TestList.SingleOrDefault(x => x.TestName.Contains("Measure T_"));
            Assert.True(timing != null, "no timing step");
            Assert.Equal(expected, timing.TestResult);
            // The case's overall result must equal the timing step's, so a passing packet step
            // cannot lift a failed timing.
            Assert.Equal(expected, result.TestResult);
        }

        /// <summary>
        /// The tester's illegal packet directly follows the configuration packet: its step passes
        /// when the packet carries the value under test and stays NA when it carries another.
        /// </summary>
        [Theory]
        [InlineData(ComplianceTestEnum.TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_018, 1, TestResult.PASS)]
        [InlineData(ComplianceTestEnum.TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_018, 2, TestResult.NA)]
        [InlineData(ComplianceTestEnum.TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_019, 0x39, TestResult.PASS)]
        [InlineData(ComplianceTestEnum.TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_019, 0x20, TestResult.NA)]
        public void AnIllegalPacketIsGradedByTheValueItCarries(ComplianceTestEnum testCase, int value, TestResult expected)
        {
            // ILL_018 carries the value in the SRQ justification field, ILL_019 in the proprietary
            // packet's FOD support field; 1 and 0x39 are the values under test, 2 and 0x20 other
            // values.
            TeldeVio.QIMsg illegal = testCase == ComplianceTestEnum.TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_018
                ? Packet(TeldeVio.MsgType.SpecificRequest, TeldeVio.Phase_Type.SubscriptionExchnage, 0.120, (int)TeldeVio.MsgDecodedEnum.SRQJustificationCode, value)
                : Packet(TeldeVio.MsgType.Proprietary_0x68, TeldeVio.Phase_Type.SubscriptionExchnage, 0.120, (int)TeldeVio.MsgDecodedEnum.ProvideFODSupportData, value);
            // The illegal packet follows the ping-phase packet at 100 ms and is followed by the
            // subscription and termination packets and the End Power Transfer at 140 ms.
            QITestResult result = Grade(testCase, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.PRM, TeldeVio.Phase_Type.Ping_Phase, 0.100),
                illegal,
                Packet(TeldeVio.MsgType.PROXIMITY, TeldeVio.Phase_Type.SubscriptionExchnage, 0.130),
                Packet(TeldeVio.MsgType.PROXIMITY, TeldeVio.Phase_Type.Termination, 0.135),
                Packet(TeldeVio.MsgType.EndPowerTransfer, TeldeVio.Phase_Type.Termination, 0.140) });

            // Three steps: the first grades the illegal packet by its value, and the second passes
            // whatever the value.
            Assert.Equal(3, result.TestList.Count);
            Assert.Equal(expected, result.TestList[0].TestResult);
            Assert.Equal(TestResult.PASS, result.TestList[1].TestResult);
        }

        /// <summary>
        /// Grades a capture with a test case's own validation as the validator does it
        /// (QI_Engine.RunUnitTestCases): the class found by its name, the capture in one
        /// QIvalidationhelper, ValidateTest.
        /// </summary>
        private static QITestResult Grade(ComplianceTestEnum test, List<TeldeVio.iMsg> capture, Action<iTestCase> prepare = null)
        {
            // Grade calls CreateEngine itself, so tests that only grade need not.
            CreateEngine();
            // First throws when no type has the enum's name.
            Type type = typeof(ModuleHelper).Assembly.GetTypes().First(t => t.Name == test.ToString());
            iTestCase testCase = (iTestCase)Activator.CreateInstance(type);
            // The hook runs before the link and the details are assigned, so it can set only what
            // a new instance holds, such as a private field.
            prepare?.Invoke(testCase);
            testCase.ObjComm = m_TesterComm;
            testCase.qIvalidationhelpers = new List<QIvalidationhelper> { new QIvalidationhelper(capture) };
            // ExecuteTestcase is not run here: only the validation is exercised, on the capture
            // given.
            testCase.testCase = new TestCaseDetails(test, test.ToString(), TestGroup.V_1_3_TEST_CASES, "", false, QIAppMode.CustomMode);
            testCase.ValidateTest();
            return testCase.testCase.TestResultObject;
        }

        /// <summary>A capture: one packet per entry, 50 ms apart, in the phase it names.</summary>
        private static List<TeldeVio.iMsg> Capture(params (TeldeVio.MsgType type, TeldeVio.Phase_Type phase, TeldeVio.MsgCategory category)[] packets)
        {
            List<TeldeVio.iMsg> capture = new List<TeldeVio.iMsg>();
            foreach (var packet in packets)
            {
                // Packets start 50 ms apart from 1.0 (1.00, 1.05, 1.10 and on) and last 20 ms;
                // none carries a decoded field.
                double start = 1 + 0.05 * capture.Count;
                capture.Add(new TeldeVio.QIMsg { msgType = packet.type, phaseType = packet.phase, msgCategory = packet.category, dStartTime = start, dStopTime = start + 0.02 });
            }
            return capture;
        }

        private static QITestResult Step(QITestResult result, string name)
        {
            // Null when no step ends with the name; SingleOrDefault throws when two do, so step
            // names must stay unique by their ending.
            return result.TestList.SingleOrDefault(x => x.TestName.EndsWith(name));
        }

        /// <summary>
        /// 5.3.3.3: the DUT's ping, the tester's malformed identification packet (checksum 0, the
        /// PRMC 0x27 the case asks for) and configuration, then the DUT's next ping: every step
        /// after the ping step is graded, and a capture without the identification packet fails
        /// its step instead of ending the validation.
        /// </summary>
        [Theory]
        [InlineData(true, TestResult.PASS)]
        [InlineData(false, TestResult.FAIL)]
        public void TheCommunicationErrorCaseGradesTheStepsAfterThePing(bool withIdentification, TestResult identificationStep)
        {
            CreateEngine();
            // ping and id are the two phases the case reads its packets from.
            TeldeVio.Phase_Type ping = TeldeVio.Phase_Type.Ping_Phase, id = TeldeVio.Phase_Type.PhaseStart;
            List<TeldeVio.iMsg> capture = new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.Digital_Ping, ping, 1.000), Packet(TeldeVio.MsgType.SignalStrength, ping, 1.045), Packet(TeldeVio.MsgType.MsgAttach, ping, 1.050) };
            if (withIdentification)
            {
                TeldeVio.QIMsg identification = Packet(TeldeVio.MsgType.Identification, id, 1.070, (int)TeldeVio.MsgDecodedEnum.MFRCODE, 0x27);
                identification.PktByteList = new List<byte> { 0x71, 0x13, 0x00, 0x27, 0x00 };
                identification.Checksum = 0x00;
                capture.Add(identification);
            }
            // The configuration at 1.130 is present in both rows, so its step is always graded.
            capture.Add(Packet(TeldeVio.MsgType.Configuration, id, 1.130));
            // The detach at 1.300, back in the ping phase, is the DUT's next ping that ends
            // T_Commerror.
            capture.Add(Packet(TeldeVio.MsgType.MsgDetach, ping, 1.300));
            TD_5_3_3_3_Identification_and_configuration_communication_error test = new TD_5_3_3_3_Identification_and_configuration_communication_error();
            test.ObjComm = m_TesterComm;
            test.testCase = new TestCaseDetails(ComplianceTestEnum.TD_5_3_3_3_Identification_and_configuration_communication_error, "5.3.3.3", TestGroup.NONE, "");
            test.qIvalidationhelpers = new List<QIvalidationhelper> { new QIvalidationhelper(capture) };
            QITestResult result = new QITestResult("5.3.3.3_#11", 1);

            // ValidateSubtest1 is called directly with the same helper stored on the case.
            test.ValidateSubtest1(result, test.qIvalidationhelpers[0]);

            QITestResult step = Step(result, "Verifying Identification Packet");
            // The message lists every step name, so a failure shows what was graded instead.
            Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            Assert.Equal(identificationStep, step.TestResult);
            Assert.NotNull(Step(result, "Verifying Configuration Packet"));
            Assert.NotNull(Step(result, "Verify time T_Commerror"));
        }

        /// <summary>
        /// A manual run: the operator's operating frequency (110 kHz) and rectified voltage (5 V)
        /// are graded and placed at the tester's frequency measurement after the ping, which is
        /// looked up as in an automatic run; in 6.1.2 and 6.1.3 the frequency packet 10 ms after
        /// the signal strength packet is timed too.
        /// </summary>
        [Theory]
        [InlineData(ComplianceTestEnum.TD_5_3_2_3_Test_5)]
        [InlineData(ComplianceTestEnum.TD_5_3_2_1_Digital_Ping_Power_Signal_characteristics)]
        [InlineData(ComplianceTestEnum.TD_6_1_1_Test_3b_Power_Signal_Characteristics)]
        [InlineData(ComplianceTestEnum.TD_6_1_1_Test_3c_Power_Signal_Characteristics)]
        [InlineData(ComplianceTestEnum.TD_6_1_2_Signal_Strength)]
        [InlineData(ComplianceTestEnum.TD_6_1_3_Signal_Strength)]
        public void AManualRunGradesTheOperatorsFrequencyAndVoltage(ComplianceTestEnum testCase)
        {
            CreateEngine();
            // transmitterType and IsManualMode are static; both are set for the run and put back
            // in finally.
            TransmitterType transmitter = ModuleHelper.transmitterType;
            ModuleHelper.transmitterType = TransmitterType.TPP7_0;   // 105 kHz to 115 kHz
            // In manual mode the cases grade the operator's values passed in, 110 kHz and 5 V in
            // every branch below.
            ModuleHelper.IsManualMode = true;
            try
            {
                QITestResult result = new QITestResult("manual run", 1);
                if (testCase == ComplianceTestEnum.TD_5_3_2_3_Test_5)
                {
                    TeldeVio.Phase_Type ping = TeldeVio.Phase_Type.AnalogPing_D4_Ping, id = TeldeVio.Phase_Type.Identification_D5B_IsPresent;
                    TD_5_3_2_3_Test_5 test = new TD_5_3_2_3_Test_5();
                    test.ObjComm = m_TesterComm;
                    test.testCase = new TestCaseDetails(testCase, testCase.ToString(), TestGroup.NONE, "");
                    // ValidateTest takes frequency then voltage (110, 5); the ValidateSubtest
                    // calls below take voltage then frequency (5, 110).
                    test.ValidateTest(result, FrequencyCapture(
                        Packet(TeldeVio.MsgType.Digital_Ping, ping, 1.000), Packet(TeldeVio.MsgType.QI_ca_Signal_Strength, ping, 1.045),
                        Packet(TeldeVio.MsgType.Unknown, id, 1.055), Packet(TeldeVio.MsgType.Identification, id, 1.060), Packet(TeldeVio.MsgType.Configuration, id, 1.100)), 110, 5);
                }
                else if (testCase == ComplianceTestEnum.TD_6_1_1_Test_3b_Power_Signal_Characteristics || testCase == ComplianceTestEnum.TD_6_1_1_Test_3c_Power_Signal_Characteristics)
                {
                    TeldeVio.QIMsg ping = Packet(TeldeVio.MsgType.BSUT_DIGITAL_PING, TeldeVio.Phase_Type.Ping_Phase, 1.000);
                    // The ping packet's category is changed from the default QIPacket to
                    // CATG_REQUEST before it goes into the capture.
                    ping.msgCategory = TeldeVio.MsgCategory.CATG_REQUEST;
                    if (testCase == ComplianceTestEnum.TD_6_1_1_Test_3b_Power_Signal_Characteristics)
                    {
                        TD_6_1_1_Test_3b_Power_Signal_Characteristics test = new TD_6_1_1_Test_3b_Power_Signal_Characteristics();
                        test.ObjComm = m_TesterComm;
                        test.testCase = new TestCaseDetails(testCase, testCase.ToString(), TestGroup.NONE, "");
                        test.ValidateSubtest(result, FrequencyCapture(ping), CoilType.RightCoil, 5, 110);
                    }
                    else
                    {
                        TD_6_1_1_Test_3c_Power_Signal_Characteristics test = new TD_6_1_1_Test_3c_Power_Signal_Characteristics();
                        test.ObjComm = m_TesterComm;
                        test.testCase = new TestCaseDetails(testCase, testCase.ToString(), TestGroup.NONE, "");
                        test.ValidateSubtest(result, FrequencyCapture(ping), CoilType.RightCoil, 5, 110);
                    }
                }
                else if (testCase == ComplianceTestEnum.TD_6_1_2_Signal_Strength)
                {
                    TeldeVio.Phase_Type id = TeldeVio.Phase_Type.Identification;
                    TD_6_1_2_Signal_Strength test = new TD_6_1_2_Signal_Strength();
                    test.ObjComm = m_TesterComm;
                    test.testCase = new TestCaseDetails(testCase, testCase.ToString(), TestGroup.NONE, "");
                    // Signal strength at 1.045 and the frequency packet 10 ms later at 1.055, the
                    // gap the frequency packet step times.
                    test.ValidateTest(result, FrequencyCapture(
                        Packet(TeldeVio.MsgType.SignalStrength, TeldeVio.Phase_Type.Ping_Phase, 1.045), Packet(TeldeVio.MsgType.SS_New_Parameter_SS_xtime, id, 1.055),
                        Packet(TeldeVio.MsgType.Data_EPT_for_Configuration_QOI_Auth_levels_DDD, id, 1.062), Packet(TeldeVio.MsgType.Configuration, id, 1.080)), 110, 5);
                }
                else if (testCase == ComplianceTestEnum.TD_6_1_3_Signal_Strength)
                {
                    TeldeVio.Phase_Type id = TeldeVio.Phase_Type.Expected;
                    TD_6_1_3_Signal_Strength test = new TD_6_1_3_Signal_Strength();
                    test.ObjComm = m_TesterComm;
                    test.testCase = new TestCaseDetails(testCase, testCase.ToString(), TestGroup.NONE, "");
                    // The same 1.045 to 1.055 gap, here with the signal strength in the Received
                    // phase and the rest in the Expected phase.
                    test.ValidateTest(result, FrequencyCapture(
                        Packet(TeldeVio.MsgType.SignalStrength, TeldeVio.Phase_Type.Received, 1.045), Packet(TeldeVio.MsgType.NONE, id, 1.055),
                        Packet(TeldeVio.MsgType.Identification, id, 1.062), Packet(TeldeVio.MsgType.Configuration, id, 1.080)), 110, 5);
                }
                else
                {
                    // The BSUT's ping count reported by the tester anchors the frequency lookup.
                    TeldeVio.QIMsg pings = Packet(TeldeVio.MsgType.BSUTPingCounts, TeldeVio.Phase_Type.Ping_Phase, 1.000);
                    // The ping count packet is told apart by its ID020102 category; the signal
                    // strength follows it 45 ms later.
                    pings.msgCategory = TeldeVio.MsgCategory.ID020102;
                    TD_5_3_2_1_Digital_Ping_Power_Signal_characteristics test = new TD_5_3_2_1_Digital_Ping_Power_Signal_characteristics();
                    test.ObjComm = m_TesterComm;
                    test.testCase = new TestCaseDetails(testCase, testCase.ToString(), TestGroup.NONE, "");
                    test.ValidateSubtest(result, FrequencyCapture(pings, Packet(TeldeVio.MsgType.SignalStrength, TeldeVio.Phase_Type.Ping_Phase, 1.045)), CoilType.TestCoil_5, 5, 110);
                }

                // Contains rather than EndsWith, since the step name may carry more text after
                // Measure F(op).
                QITestResult frequency = result.TestList.SingleOrDefault(x => x.TestName.Contains("Measure F(op)"));
                Assert.True(frequency != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
                Assert.Equal(TestResult.PASS, frequency.TestResult);
                // The description shows the operator's 110, not the 108 kHz that the tester's
                // measurement in FrequencyCapture reports.
                Assert.Contains("Operating Frequency is : 110", frequency.TestDesc);
                Assert.Equal(TestResult.PASS, result.TestList.Single(x => x.TestName.Contains("Measure V(r)")).TestResult);
                // Only the two signal strength cases have the frequency packet step.
                if (testCase == ComplianceTestEnum.TD_6_1_2_Signal_Strength || testCase == ComplianceTestEnum.TD_6_1_3_Signal_Strength)
                    Assert.Equal(TestResult.PASS, result.TestList.Single(x => x.TestName.Contains("Measurement of Frequency packet")).TestResult);
            }
            finally
            {
                // Reset even when an assertion fails, so later tests run in automatic mode with
                // the saved transmitter type.
                ModuleHelper.IsManualMode = false;
                ModuleHelper.transmitterType = transmitter;
            }
        }

        /// <summary>
        /// 5.3.2.3: the identification phase has no ping phase before it in the capture; the
        /// identification step reports that instead of the case showing no step.
        /// </summary>
        [Theory]
        [InlineData(ComplianceTestEnum.TD_5_3_2_3_Test_5)]
        [InlineData(ComplianceTestEnum.TD_5_3_2_3_Test_5a)]
        public void AnIdentificationPhaseWithoutItsPingIsReported(ComplianceTestEnum testCase)
        {
            // Only identification phase packets: no packet lies in a ping phase before them.
            TeldeVio.Phase_Type id = TeldeVio.Phase_Type.Identification_D5B_IsPresent;
            QITestResult result = Grade(testCase, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.Unknown, id, 1.055), Packet(TeldeVio.MsgType.Identification, id, 1.060), Packet(TeldeVio.MsgType.Configuration, id, 1.100) });

            QITestResult step = result.TestList.SingleOrDefault(x => x.TestName.Contains("Verify Identification and Configuration packet"));
            Assert.True(step != null, result.TestResult + ": " + string.Join(" | ", result.TestList.Select(x => x.TestName)));
            // INCOMPLETE with the not-entered-into-Ping-phase text, for both 5 and 5a.
            Assert.Equal(TestResult.INCOMPLETE, step.TestResult);
            Assert.Contains("not entered into Ping phase", step.TestDesc);
        }

        /// <summary>The packets with the tester's frequency measurement (108 kHz) after them.</summary>
        private static QIvalidationhelper FrequencyCapture(params TeldeVio.QIMsg[] packets)
        {
            // The capture holds the packets as given; the tester's measurement goes into the
            // firmware assertion list beside them.
            QIvalidationhelper capture = new QIvalidationhelper(packets.Cast<TeldeVio.iMsg>().ToList());
            capture.FWassersionMsgs.Add(new TeldeVio.AssersionMsg { msgType = TeldeVio.MsgType.GrlMagFrequency, msgCategory = TeldeVio.MsgCategory.GRLGenMsgCatogery,
                MsgDesc = "Operating frequency", F_operatingFreq_KHz = 108, dStartTime = 1.060, dStopTime = 1.070, iMsgInd = packets.Length });
            // iMsgInd equals the packet count, so the 108 kHz measurement at 1.060 to 1.070 is
            // indexed after the last packet.
            return capture;
        }

        public static IEnumerable<object[]> WpidCaptures()
        {
            // Short names for the phases and categories; Capture spaces the packets 50 ms apart
            // from 1.0.
            TeldeVio.Phase_Type id = TeldeVio.Phase_Type.IDPHASE, neg = TeldeVio.Phase_Type.NEGOTIATION_PHASE, err = TeldeVio.Phase_Type.ERROR;
            TeldeVio.MsgCategory tester = TeldeVio.MsgCategory.Tester, response = TeldeVio.MsgCategory.ResponseType_2;
            // The transmitter leaves WPID/hi unanswered and answers WPID/lo with ACK.
            yield return new object[] { ComplianceTestEnum.TD_8_3_14_TEST_PTX_CPX_NEG_S07_WID_003, Capture(
                (TeldeVio.MsgType.Identification, id, tester), (TeldeVio.MsgType.CFG_WPID_hi, neg, tester), (TeldeVio.MsgType.CFG_WPID_lo, neg, tester),
                (TeldeVio.MsgType.ACK, neg, response), (TeldeVio.MsgType.ControlError, err, tester), (TeldeVio.MsgType.ControlError, err, tester)) };
            // WID_004 sends the same two requests in the other order: lo is answered with ACK
            // before hi is sent, and hi is left unanswered.
            yield return new object[] { ComplianceTestEnum.TD_8_3_14_TEST_PTX_CPX_NEG_S07_WID_004, Capture(
                (TeldeVio.MsgType.Identification, id, tester), (TeldeVio.MsgType.CFG_WPID_lo, neg, tester), (TeldeVio.MsgType.ACK, neg, response),
                (TeldeVio.MsgType.CFG_WPID_hi, neg, tester), (TeldeVio.MsgType.ControlError, err, tester), (TeldeVio.MsgType.ControlError, err, tester)) };
        }

        [Theory]
        [MemberData(nameof(WpidCaptures))]
        public void AnUnansweredWpidHiPacketIsNotPassedByTheAnswerToWpidLo(ComplianceTestEnum test, List<TeldeVio.iMsg> capture)
        {
            QITestResult result = Grade(test, capture);
            QITestResult responses = Step(result, "Verify Response of WPID packets");
            Assert.NotNull(responses);
            // INCOMPLETE, with the description naming both the unanswered hi and the ACK for lo.
            Assert.Equal(TestResult.INCOMPLETE, responses.TestResult);
            Assert.Contains("No response is generated for WPID/hi packet", responses.TestDesc);
            Assert.Contains("Response for WPID/lo packet is ACK", responses.TestDesc);
            // The ACK for lo must not lift the case to PASS.
            Assert.NotEqual(TestResult.PASS, result.TestResult);
        }

        public static IEnumerable<object[]> TerminateCapturesWithoutTheClosingPacket()
        {
            TeldeVio.MsgCategory tester = TeldeVio.MsgCategory.Tester;
            // rpp and performing are the phases the RPP rows use.
            TeldeVio.Phase_Type rpp = TeldeVio.Phase_Type.RPP, performing = TeldeVio.Phase_Type.Performing_RPP;
            // A Performing_RPP phase without its CAL packet.
            yield return new object[] { ComplianceTestEnum.TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_013, Capture(
                (TeldeVio.MsgType.DC_RPP_RPT, rpp, tester), (TeldeVio.MsgType.ADT, rpp, tester), (TeldeVio.MsgType.DC_RPP_RPT, performing, tester)), TestResult.TST_NOT_TESTED };
            yield return new object[] { ComplianceTestEnum.TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_014, Capture(
                (TeldeVio.MsgType.DC_RPP_RPT, rpp, tester), (TeldeVio.MsgType.ADT_4o, rpp, tester), (TeldeVio.MsgType.DC_RPP_RPT, performing, tester)), TestResult.TST_NOT_TESTED };
            // A CALIBRATION phase without a CFG packet: the DUT did not detach, which this case
            // passes.
            List<TeldeVio.iMsg> chs = Capture((TeldeVio.MsgType.CS, TeldeVio.Phase_Type.Power_Transfer_Phase, tester), (TeldeVio.MsgType.SignalStrength, TeldeVio.Phase_Type.CALIBRATION, tester));
            // The CS packet carries the extended preamble field the case looks for.
            chs[0].iMsgElements.Add(new TeldeVio.QIMsgElement { msgDecoded = TeldeVio.MsgDecodedEnum.EXTENDED_PREAMBLE, ParamValue = 0x52, DecodedVal = 0x52 });
            // This row expects PASS: the DUT staying attached is what ILL_002 passes.
            yield return new object[] { ComplianceTestEnum.TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_002, chs, TestResult.PASS };
            // A power reduction phase without the dummy configuration packet.
            TeldeVio.Phase_Type cfg = TeldeVio.Phase_Type.Configuration_Phase, reduction = TeldeVio.Phase_Type.Power_Reduction;
            // The two power reduction rows expect NOT_EXECUTED.
            yield return new object[] { ComplianceTestEnum.TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_018, Capture(
                (TeldeVio.MsgType.TX_Qualification, cfg, tester), (TeldeVio.MsgType.ADT_66, cfg, tester), (TeldeVio.MsgType.TX_Qualification, reduction, tester)), TestResult.NOT_EXECUTED };
            yield return new object[] { ComplianceTestEnum.TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_019, Capture(
                (TeldeVio.MsgType.TX_Qualification, cfg, tester), (TeldeVio.MsgType.ADT_67, cfg, tester), (TeldeVio.MsgType.TX_Qualification, reduction, tester)), TestResult.NOT_EXECUTED };
            // A CALIBRATION phase after the renegotiation's PCH packet without a CFG packet.
            yield return new object[] { ComplianceTestEnum.TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_003, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.SignalStrength, TeldeVio.Phase_Type.SUSPEND, 1.000),
                Packet(TeldeVio.MsgType.PowerControlHoldOff, TeldeVio.Phase_Type.Negotiation_Phase, 1.050, (int)TeldeVio.MsgDecodedEnum.PAYLOAD_PACKET_BYTE_VALUE, 10),
                Packet(TeldeVio.MsgType.SignalStrength, TeldeVio.Phase_Type.CALIBRATION, 1.100) }, TestResult.PASS };
            // A termination phase after the ADT/2e or ADT/2o packet without the termination packet.
            TeldeVio.Phase_Type ue = TeldeVio.Phase_Type.QI_UE_Negotiation_Phase, termination = TeldeVio.Phase_Type.TerminationPhase;
            // ILL_009 and ILL_010 expect MSG_SUCCESS_W_WARNING.
            yield return new object[] { ComplianceTestEnum.TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_009, Capture(
                (TeldeVio.MsgType.Auxillary_Data_Transport, ue, tester), (TeldeVio.MsgType.SignalStrength, termination, tester)), TestResult.MSG_SUCCESS_W_WARNING };
            yield return new object[] { ComplianceTestEnum.TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_010, Capture(
                (TeldeVio.MsgType.ADT_2o, ue, tester), (TeldeVio.MsgType.SignalStrength, termination, tester)), TestResult.MSG_SUCCESS_W_WARNING };
            // A termination phase after the CFG or ADT/7o packet without the charge status packet.
            TeldeVio.Phase_Type dping = TeldeVio.Phase_Type.Digital_Ping, ended = TeldeVio.Phase_Type.Termination;
            // ILL_015 and ILL_022 expect NA.
            yield return new object[] { ComplianceTestEnum.TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_015, Capture(
                (TeldeVio.MsgType.SignalStrength, dping, tester), (TeldeVio.MsgType._MC_ALL, TeldeVio.Phase_Type.NGO, tester), (TeldeVio.MsgType.Configuration, TeldeVio.Phase_Type.NGO, tester), (TeldeVio.MsgType._MC_ALL, ended, tester)), TestResult.NA };
            yield return new object[] { ComplianceTestEnum.TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_022, Capture(
                (TeldeVio.MsgType.SignalStrength, dping, tester), (TeldeVio.MsgType._MC_ALL, TeldeVio.Phase_Type.Certification, tester), (TeldeVio.MsgType.ADT_7o, TeldeVio.Phase_Type.Certification, tester), (TeldeVio.MsgType._MC_ALL, ended, tester)), TestResult.NA };
            // A detach phase after the ID or XID packet without the CFG packet.
            TeldeVio.Phase_Type neg = TeldeVio.Phase_Type.Negotiation_Phase, id = TeldeVio.Phase_Type.ID, detach = TeldeVio.Phase_Type.DETACH;
            // ILL_020 and ILL_023 expect PASS.
            yield return new object[] { ComplianceTestEnum.TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_020, Capture(
                (TeldeVio.MsgType.SignalStrength, neg, tester), (TeldeVio.MsgType.Identification, id, tester), (TeldeVio.MsgType.DETACH, id, tester), (TeldeVio.MsgType.DETACH, detach, tester)), TestResult.PASS };
            yield return new object[] { ComplianceTestEnum.TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_023, Capture(
                (TeldeVio.MsgType.SignalStrength, neg, tester), (TeldeVio.MsgType.ExtendedIdentificationPacket, id, tester), (TeldeVio.MsgType.DETACH, detach, tester)), TestResult.PASS };
        }

        [Theory]
        [MemberData(nameof(TerminateCapturesWithoutTheClosingPacket))]
        public void TTerminateIsGradedAndTheSrqStepStillRunsWhenThePacketEndingItIsMissing(ComplianceTestEnum test, List<TeldeVio.iMsg> capture, TestResult terminate)
        {
            // Each row names its own T_terminate grade; the SRQ/GP step must be reported in every
            // row, whatever that grade.
            QITestResult result = Grade(test, capture);
            QITestResult step = Step(result, "Measure T_terminate");
            Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            Assert.Equal(terminate, step.TestResult);
            Assert.NotNull(Step(result, "Verify SRQ/GP packet"));
        }

        public static IEnumerable<object[]> TerminateCapturesWithoutTheRemovalPacket()
        {
            TeldeVio.Phase_Type pmc = TeldeVio.Phase_Type.PT_PMC_0, col = TeldeVio.Phase_Type.PT_COL;
            // An EPT run in the PMC-0 phase, then a PT_COL phase without the capabilities response.
            ComplianceTestEnum[] ept = { ComplianceTestEnum.TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_007, ComplianceTestEnum.TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_008, ComplianceTestEnum.TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_009 };
            // Reason codes 0x06, 0x08 and 0x0A go with EPT_007, EPT_008 and EPT_009 by index.
            int[] reasons = { 0x06, 0x08, 0x0A };
            for (int i = 0; i < ept.Length; i++)
                yield return new object[] { ept[i], new List<TeldeVio.iMsg> {
                    Packet(TeldeVio.MsgType.Configuration, pmc, 1.0), Packet(TeldeVio.MsgType.SignalStrength, pmc, 1.1),
                    Packet(TeldeVio.MsgType.SignalStrength, pmc, 1.2), Packet(TeldeVio.MsgType.SignalStrength, pmc, 1.3),
                    Packet(TeldeVio.MsgType.EndPowerTransfer, pmc, 1.4, (int)TeldeVio.MsgDecodedEnum.EPT_Reason, reasons[i]),
                    Packet(TeldeVio.MsgType.MinCheck, col, 1.5) } };
            // Power is cycled right after the CE, so no SS packet lies between the CE and the first
            // PWR_UP; the SS packet follows in the identification phase.
            TeldeVio.Phase_Type pt = TeldeVio.Phase_Type.Power_Transfer_Phase;
            // A control error at 1.0, then PWR_UP 50 ms later with no signal strength packet in
            // between.
            List<TeldeVio.iMsg> ill = new List<TeldeVio.iMsg> { Packet(TeldeVio.MsgType.ControlError, pt, 1.0), Packet(TeldeVio.MsgType.PWR_UP, pt, 1.05) };
            // Eighteen received power packets from 1.10 to 1.95, 50 ms apart.
            for (int i = 0; i < 18; i++)
                ill.Add(Packet(TeldeVio.MsgType.ReceivedPower, pt, 1.1 + 0.05 * i));
            // The signal strength packet comes only at 5.0, in the identification phase.
            ill.Add(Packet(TeldeVio.MsgType.SignalStrength, TeldeVio.Phase_Type.Identification, 5.0));
            yield return new object[] { ComplianceTestEnum.TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_001, ill };
        }

        [Theory]
        [MemberData(nameof(TerminateCapturesWithoutTheRemovalPacket))]
        public void TTerminateFailsWhenThePacketEndingItIsMissing(ComplianceTestEnum test, List<TeldeVio.iMsg> capture)
        {
            QITestResult result = Grade(test, capture);
            QITestResult step = Step(result, "Verify T-terminate");
            Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            Assert.Equal(TestResult.FAIL, step.TestResult);
            // The failed timing carries into the case result.
            Assert.Equal(TestResult.FAIL, result.TestResult);
        }

        /// <summary>
        /// 8.4.46: three NEGO, SRQ/fsk, PN sequences, then five modulation-depth assertions of the
        /// controller; the capture ends on a signal strength packet or on a cut-off fourth sequence.
        /// </summary>
        [Theory]
        [InlineData(-70.0, false, TestResult.FAIL)]
        [InlineData(-45.0, true, TestResult.PASS)]
        public void TheFskModulationDepthIsGradedAgainstItsStatedLimit(double depth, bool cutOffSequence, TestResult expected)
        {
            TeldeVio.Phase_Type power = TeldeVio.Phase_Type.POWER;
            // The SRQ/fsk field, value pairs: PRAIO 3, protocol class 0, subclass 3, reused on
            // every SRQ.
            int[] srq = { (int)TeldeVio.MsgDecodedEnum.PRAIO, 3, (int)TeldeVio.MsgDecodedEnum.PROTOCOL_CLASS, 0, (int)TeldeVio.MsgDecodedEnum.PROTOCOL_SUBCLASS, 3 };
            List<TeldeVio.iMsg> capture = new List<TeldeVio.iMsg> { Packet(TeldeVio.MsgType.SignalStrength, power, 1.0) };
            // Three full sequences at 2.0 to 2.2, 3.0 to 3.2 and 4.0 to 4.2.
            for (int i = 0; i < 3; i++)
            {
                capture.Add(Packet(TeldeVio.MsgType.NEGO_1, power, 2.0 + i));
                capture.Add(Packet(TeldeVio.MsgType.SRQ_fsk_1_2, power, 2.1 + i, srq));
                capture.Add(Packet(TeldeVio.MsgType.PN, power, 2.2 + i));
            }
            // The cut-off row adds a fourth NEGO and SRQ at 6.0 and 6.1 with no PN after them; the
            // other row ends on a signal strength packet at 6.0.
            if (cutOffSequence)
            {
                capture.Add(Packet(TeldeVio.MsgType.NEGO_1, power, 6.0));
                capture.Add(Packet(TeldeVio.MsgType.SRQ_fsk_1_2, power, 6.1, srq));
            }
            else
                capture.Add(Packet(TeldeVio.MsgType.SignalStrength, power, 6.0));
            // Five assertions from 5.0 to 5.4, 100 ms apart; the depth travels in the
            // F_operatingFreq_KHz field.
            for (int i = 0; i < 5; i++)
                capture.Add(new TeldeVio.AssersionMsg { msgType = TeldeVio.MsgType.QI_ASSERT_MODULATION_DEPTH, msgCategory = TeldeVio.MsgCategory.FW_Assert, dStartTime = 5.0 + 0.1 * i, F_operatingFreq_KHz = depth });

            QITestResult result = Grade(ComplianceTestEnum.TD_8_4_46_TEST_PTX_CPX_RNG_S07_ABT_001, capture);
            QITestResult step = Step(result, "Verify FSK modulation depth for first five response patterns");
            Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            // -70 fails the stated limit and -45 passes it.
            Assert.Equal(expected, step.TestResult);
        }

        public static IEnumerable<object[]> DtlSequencesWithANonzeroRp()
        {
            TeldeVio.MsgDecodedEnum rp = TeldeVio.MsgDecodedEnum.RP, reason = TeldeVio.MsgDecodedEnum.RP_Reason_Val;
            // Each row gives the RP packet type, the field carrying its value, the inserted packet
            // type and the grade the sequence step must keep.
            yield return new object[] { ComplianceTestEnum.TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_001, TeldeVio.MsgType.RPx, rp, TeldeVio.MsgType.AuxiliaryDataControl, TestResult.NEEDS_REVIEW };
            yield return new object[] { ComplianceTestEnum.TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_009, TeldeVio.MsgType.RPx, rp, TeldeVio.MsgType.ADT_HS, TestResult.NEEDS_REVIEW };
            yield return new object[] { ComplianceTestEnum.TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_020, TeldeVio.MsgType.ReceivedPower, reason, TeldeVio.MsgType.PTx_CPx_POW_S11_DTL, TestResult.FWFailed };
            yield return new object[] { ComplianceTestEnum.TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_021, TeldeVio.MsgType.ReceivedPower, reason, TeldeVio.MsgType.ProprietaryData_Tx_Only, TestResult.FWFailed };
        }

        /// <summary>
        /// TD_8_4_3 DTL cases: the tester's inserted RP, CE, packet sequence with a nonzero RP keeps
        /// the verdict the RP check gave the sequence step; the checks after it do not pass it.
        /// </summary>
        [Theory]
        [MemberData(nameof(DtlSequencesWithANonzeroRp))]
        public void ANonzeroRpInTheInsertedSequenceIsNotPassedByTheChecksAfterIt(ComplianceTestEnum test, TeldeVio.MsgType rpType, TeldeVio.MsgDecodedEnum rpField, TeldeVio.MsgType inserted, TestResult expected)
        {
            TeldeVio.Phase_Type pt = TeldeVio.Phase_Type.Power_Transfer_Phase;
            // RP at 1.000 with 3 in its field, a control error 50 ms later, and the inserted
            // packet at 1.100 with ADC_Code_Digit 0.
            QITestResult result = Grade(test, new List<TeldeVio.iMsg> {
                Packet(rpType, pt, 1.000, (int)rpField, 3),
                Packet(TeldeVio.MsgType.ControlError, pt, 1.050),
                Packet(inserted, pt, 1.100, (int)TeldeVio.MsgDecodedEnum.ADC_Code_Digit, 0) });

            QITestResult sequence = Step(result, "Verify 1st Inserted Packet sequence");
            Assert.True(sequence != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            Assert.Equal(expected, sequence.TestResult);
        }

        public static IEnumerable<object[]> FodDataPacketsWithoutTheirValue()
        {
            TeldeVio.Phase_Type neg = TeldeVio.Phase_Type.Negotiation_Phase;
            // Each row: the case, the packet type and phase, the field naming the setting, and 0
            // for QF or 1 for RF.
            yield return new object[] { ComplianceTestEnum.TD_10_2_3_MP_TX_PREF_MOD_MP_TC1, TeldeVio.MsgType.SpecificRequest, neg, TeldeVio.MsgDecodedEnum.Duration_of_each_FOD_meaurement_Measured_in_100_ms_LSB, 0 };
            yield return new object[] { ComplianceTestEnum.TD_10_2_3_MP_TX_PREF_MOD_MP_TC3, TeldeVio.MsgType.ImpedanceMismatch, neg, TeldeVio.MsgDecodedEnum.ODType, 1 };
            yield return new object[] { ComplianceTestEnum.TD_10_2_3_MP_TX_PREF_MOD_MP_TC4, TeldeVio.MsgType.CommReq_LongDataType, neg, TeldeVio.MsgDecodedEnum.CHR_LDT_Req_Type, 0 };
            yield return new object[] { ComplianceTestEnum.TD_10_2_3_MP_TX_PREF_MOD_MP_TC6, TeldeVio.MsgType.FODStatus, TeldeVio.Phase_Type.ReceivedPhase, TeldeVio.MsgDecodedEnum.FODResetToDefaults, 0 };
            yield return new object[] { ComplianceTestEnum.TD_10_2_4_MP_TX_PREF_MOD_MP_TC1a, TeldeVio.MsgType.PMU_FOD, neg, TeldeVio.MsgDecodedEnum.Configure_FOD_settings, 1 };
            yield return new object[] { ComplianceTestEnum.TD_10_2_4_MP_TX_PREF_MOD_MP_TC2a, TeldeVio.MsgType.POWER_CONTROL_CONTINUITY, TeldeVio.Phase_Type.POWER_NEG_PHASE, TeldeVio.MsgDecodedEnum.FOD_USE, 1 };
        }

        /// <summary>
        /// A FOD data packet that names its setting (QF or RF) but carries no decoded value: the
        /// FOD data step is still reported, with the value missing, not lost to an exception.
        /// </summary>
        [Theory]
        [MemberData(nameof(FodDataPacketsWithoutTheirValue))]
        public void TheFodDataStepIsReportedWhenThePacketLacksItsValue(ComplianceTestEnum test, TeldeVio.MsgType type, TeldeVio.Phase_Type phase, TeldeVio.MsgDecodedEnum selector, int setting)
        {
            // A single packet at 0.100 carries only the setting, no value.
            QITestResult result = Grade(test, new List<TeldeVio.iMsg> { Packet(type, phase, 0.100, (int)selector, setting) });
            QITestResult step = Step(result, "Verify FOD data packets");
            Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            // The expected text is built the same way the row chooses: setting 0 reads QF, any
            // other RF.
            Assert.Contains("Tester set FOD/" + (setting == 0 ? "QF" : "RF") + " value to", step.TestDesc);
        }

        /// <summary>
        /// The end power cases of 8.4.44 measure the shutdown time back from the ping to the
        /// light-off message; without one nothing is measured, so the step is not passed.
        /// </summary>
        [Theory]
        [InlineData(ComplianceTestEnum.TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_001, 1)]
        [InlineData(ComplianceTestEnum.TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_002, 3)]
        public void TheShutdownTimeIsNotPassedWithoutTheLightOffMessage(ComplianceTestEnum test, int reason)
        {
            // The End Power Transfer at 1.000 is followed only by the ping at 20.000; there is no
            // light-off message to measure back to.
            QITestResult result = Grade(test, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.EndPowerTransfer, TeldeVio.Phase_Type.DATA_TRANSFER_RP, 1.000, (int)TeldeVio.MsgDecodedEnum.Reason, reason),
                Packet(TeldeVio.MsgType.PING_CRAFT, TeldeVio.Phase_Type.SHUTDOWN_CD, 20.000) });

            QITestResult shutdown = Step(result, "Measure Shutdown time");
            Assert.NotNull(shutdown);
            Assert.Equal(TestResult.FAIL, shutdown.TestResult);
        }

        /// <summary>
        /// A detach phase without a configuration packet still gets its shutdown step reported.
        /// </summary>
        [Theory]
        [InlineData(ComplianceTestEnum.TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_010, 2)]
        [InlineData(ComplianceTestEnum.TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_011, 13)]
        public void TheShutdownStepIsReportedWhenTheDetachPhaseHasNoConfigurationPacket(ComplianceTestEnum test, int code)
        {
            // End power codes 2 and 13 pair with the if and nfc packet steps checked below.
            QITestResult result = Grade(test, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.EndPowerTransfer, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.000, (int)TeldeVio.MsgDecodedEnum.End_Power_Code, code),
                Packet(TeldeVio.MsgType.NONE, TeldeVio.Phase_Type.V02toVrectMin, 1.100) });

            // Code 2 names the EPT/if step, 13 the EPT/nfc step.
            Assert.Equal(TestResult.PASS, Step(result, "Verify EPT/" + (code == 2 ? "if" : "nfc") + " packet").TestResult);
            Assert.NotNull(Step(result, "Measure Shutdown time"));
        }

        /// <summary>
        /// Of four RP/0 CE PROP insertions the capture holds one: only its response is graded, not
        /// the same response again for each insertion that is missing.
        /// </summary>
        [Theory]
        [InlineData(ComplianceTestEnum.TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_025, TeldeVio.MsgType.Proprietary_0x28)]
        [InlineData(ComplianceTestEnum.TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_026, TeldeVio.MsgType.Proprietary_0x29)]
        public void AMissingInsertionAddsNoResponseStep(ComplianceTestEnum test, TeldeVio.MsgType prop)
        {
            TeldeVio.Phase_Type pt = TeldeVio.Phase_Type.Power_Transfer_Phase;
            // CE, RP/0 (Control 0), CE, the proprietary packet, CE: one insertion of the four the
            // case looks for.
            QITestResult result = Grade(test, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.CE_00, pt, 1.0),
                Packet(TeldeVio.MsgType.RP_xx, pt, 1.1, (int)TeldeVio.MsgDecodedEnum.Control, 0),
                Packet(TeldeVio.MsgType.CE_00, pt, 1.2),
                Packet(prop, pt, 1.3),
                Packet(TeldeVio.MsgType.CE_00, pt, 1.4) });

            // All four sequence steps are still reported.
            Assert.Equal(4, result.TestList.Count(x => x.TestName.EndsWith("Inserted Packet sequence")));
            // Only the one insertion present gets a response step.
            Assert.Single(result.TestList, x => x.TestName.Contains("Verify Response of"));
        }

        public static IEnumerable<object[]> PowerTransferStepCaptures()
        {
            TeldeVio.Phase_Type cal = TeldeVio.Phase_Type.CALIBRATION_PHASE, pt = TeldeVio.Phase_Type.Power_Transfer_Phase;
            // The RP packets tell RP/0 from RP/2 by this field's value.
            int mode = (int)TeldeVio.MsgDecodedEnum.BSSReceivedControlErrorPacketNumber;
            // An ADC/auth packet (type 37, field 25 = 2) that lacks its parameter field 26.
            yield return new object[] { ComplianceTestEnum.TD_8_4_23_TEST_PTX_CPX_POW_S13_ADC_001, new List<TeldeVio.iMsg> {
                Packet((TeldeVio.MsgType)37, (TeldeVio.Phase_Type)3, 1.0, 25, 2) }, "Verify ADC/auth packet", TestResult.FAIL };
            // Three RP/2 packets among three RP/0 packets in the calibration phase.
            yield return new object[] { ComplianceTestEnum.TD_8_4_27_TEST_PTX_CPX_POW_S13_CAL_003, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.ReceivedPower, cal, 1.0, mode, 0), Packet(TeldeVio.MsgType.ReceivedPower, cal, 1.1, mode, 2),
                Packet(TeldeVio.MsgType.ReceivedPower, cal, 1.2, mode, 0), Packet(TeldeVio.MsgType.ReceivedPower, cal, 1.3, mode, 2),
                Packet(TeldeVio.MsgType.ReceivedPower, cal, 1.4, mode, 0), Packet(TeldeVio.MsgType.ReceivedPower, cal, 1.5, mode, 2) }, "Verify RP/2 packets count", TestResult.PASS };
            // Two control error packets in the power transfer phase.
            yield return new object[] { ComplianceTestEnum.TD_8_4_2_TEST_PTX_CPX_POW_S11_CEX_002, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.ControlError, pt, 1.0), Packet(TeldeVio.MsgType.ControlError, pt, 1.1) }, "Verify Power Transfer Phase", TestResult.FAIL };
        }

        [Theory]
        [MemberData(nameof(PowerTransferStepCaptures))]
        public void APowerTransferStepIsGradedByThePacketsItChecks(ComplianceTestEnum test, List<TeldeVio.iMsg> capture, string step, TestResult expected)
        {
            // The step name is the row's third value; Step gives null when no step ends with it.
            QITestResult found = Step(Grade(test, capture), step);
            Assert.True(found != null, "no step " + step);
            Assert.Equal(expected, found.TestResult);
        }

        /// <summary>
        /// The DUT answers the tester's injected packet with ND: the response step is graded not
        /// tested, as NAK and PING are, not failed.
        /// </summary>
        [Theory]
        [InlineData(ComplianceTestEnum.TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_042, TeldeVio.MsgType.Proprietary_0xE2)]
        [InlineData(ComplianceTestEnum.TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_041, TeldeVio.MsgType.Proprietary_0xC4)]
        [InlineData(ComplianceTestEnum.TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_005, TeldeVio.MsgType.REQRESPONSE)]
        public void AnNdReplyToTheInjectedPacketIsGradedNotTested(ComplianceTestEnum test, TeldeVio.MsgType request)
        {
            // The configuration packet is put in the SIGNAL category and the ND reply in
            // ResponseType_2.
            TeldeVio.QIMsg cfg = Packet(TeldeVio.MsgType.EXTENDED_CONFIGURATION, TeldeVio.Phase_Type.NEGOTIATION_PHASE, 1.00);
            cfg.msgCategory = TeldeVio.MsgCategory.SIGNAL;
            TeldeVio.QIMsg reply = Packet(TeldeVio.MsgType.ND, TeldeVio.Phase_Type.NEGOTIATION_PHASE, 1.10);
            reply.msgCategory = TeldeVio.MsgCategory.ResponseType_2;
            // Configuration at 1.00, the injected request at 1.05 with response id 1, mode 4 and
            // interface read 5, the ND reply at 1.10.
            QITestResult result = Grade(test, new List<TeldeVio.iMsg> { cfg,
                Packet(request, TeldeVio.Phase_Type.NEGOTIATION_PHASE, 1.05, (int)TeldeVio.MsgDecodedEnum.REQUEST_RESPONSE_ID, 1,
                    (int)TeldeVio.MsgDecodedEnum.MODE, 4, (int)TeldeVio.MsgDecodedEnum.INTERFACE_READ, 5), reply });

            QITestResult response = result.TestList.SingleOrDefault(x => x.TestName.Contains("Verify the Response of"));
            Assert.True(response != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            // ND is graded NOT_TESTED, like NAK and PING, rather than FAIL.
            Assert.Equal(TestResult.NOT_TESTED, response.TestResult);
        }

        /// <summary>
        /// An ordinary configuration packet without the WPID fields comes before the injected
        /// WPID/lo packet: it is skipped and the injected packet is still graded.
        /// </summary>
        [Fact]
        public void AWpidLoPacketIsGradedAfterAConfigurationPacketWithoutWpidFields()
        {
            TeldeVio.Phase_Type neg = TeldeVio.Phase_Type.NEGOTIATION_PHASE;
            TeldeVio.QIMsg ep1 = Packet(TeldeVio.MsgType.ep, neg, 1.00), ep2 = Packet(TeldeVio.MsgType.ep, neg, 1.10);
            // The ep packets are the tester's commands around the configuration packets, both in
            // the cmd category.
            ep1.msgCategory = ep2.msgCategory = TeldeVio.MsgCategory.cmd;
            // The first configuration at 1.05 lacks WPID fields; the second at 1.15 carries
            // WPID_LOGID and WPID_LODID.
            QITestResult result = Grade(ComplianceTestEnum.TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_035, new List<TeldeVio.iMsg> {
                ep1, Packet(TeldeVio.MsgType.Configuration, neg, 1.05), ep2,
                Packet(TeldeVio.MsgType.Configuration, neg, 1.15, (int)TeldeVio.MsgDecodedEnum.WPID_LOGID, 0x236321, (int)TeldeVio.MsgDecodedEnum.WPID_LODID, 0x53CE) });

            QITestResult sent = Step(result, "Verify WPID/lo packet");
            Assert.True(sent != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            // The WPID/lo step passes on the second configuration packet.
            Assert.Equal(TestResult.PASS, sent.TestResult);
            Assert.NotNull(Step(result, "Verify the Response of WPID/lo packet"));
        }

        /// <summary>
        /// Fifteen RP/4 packets where only the first draws a response from the DUT: the response
        /// step stays a WARNING, not the PASS the later unanswered packets would give.
        /// </summary>
        [Fact]
        public void AResponseToAnEarlyRp4PacketIsNotHiddenByLaterUnansweredOnes()
        {
            TeldeVio.Phase_Type pt = TeldeVio.Phase_Type.Power_Transfer_Phase;
            List<TeldeVio.iMsg> capture = new List<TeldeVio.iMsg>();
            // Fifteen RP/4 packets 100 ms apart from 1.0; only the first is followed by an ACK, at
            // 1.05.
            for (int i = 0; i < 15; i++)
            {
                capture.Add(Packet(TeldeVio.MsgType.ReceivedPower, pt, 1 + i * 0.1, (int)TeldeVio.MsgDecodedEnum.RP_AdjustedPowerCorrectCurvature, 4));
                if (i == 0)
                {
                    TeldeVio.QIMsg reply = Packet(TeldeVio.MsgType.ACK, pt, 1.05);
                    // The reply is marked as a response packet by its category.
                    reply.msgCategory = TeldeVio.MsgCategory.ResponseType_2;
                    capture.Add(reply);
                }
            }
            QITestResult result = Grade(ComplianceTestEnum.TD_8_4_11_TEST_PTX_CPX_POW_S11_RP4_001, capture);

            QITestResult response = Step(result, "Verify Response for RP/4 packets");
            Assert.True(response != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            // WARNING stays although fourteen later packets draw no answer.
            Assert.Equal(TestResult.WARNING, response.TestResult);
        }

        /// <summary>
        /// The power transfer phase holds no power control request: step 1.f is still graded
        /// (INCOMPLETE) instead of the validation ending in a null reference.
        /// </summary>
        [Fact]
        public void TImpropersequenceIsGradedWhenThePowerRequestPacketIsMissing()
        {
            TeldeVio.MsgCategory tester = TeldeVio.MsgCategory.Tester;
            TeldeVio.Phase_Type ping = TeldeVio.Phase_Type.PHASE_PING, id = TeldeVio.Phase_Type.PHASE_ID, pt = TeldeVio.Phase_Type.PHASE_POWER_TRANSFER;
            // Ping, identification and power transfer phases, two packets each, 50 ms apart; no
            // power control request packet anywhere.
            QITestResult result = Grade(ComplianceTestEnum.TD_5_3_3_1_Test8b, Capture(
                (TeldeVio.MsgType.Digital_Ping, ping, tester), (TeldeVio.MsgType.SignalStrength, ping, tester),
                (TeldeVio.MsgType.BitRate_2kHzFilter, id, tester), (TeldeVio.MsgType.Configuration, id, tester),
                (TeldeVio.MsgType.BitRate_2kHzFilter, pt, tester), (TeldeVio.MsgType.ControlError, pt, tester)));

            QITestResult step = Step(result, "Verify time T_impropersequence");
            Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            // The step is still added, as INCOMPLETE.
            Assert.Equal(TestResult.INCOMPLETE, step.TestResult);
        }

        /// <summary>
        /// The second occurrence of a sequence is asked for, but only its first packet is left at
        /// the end of the capture: no sequence is found, rather than that lone packet.
        /// </summary>
        [Fact]
        public void AnIncompleteSequenceAtTheEndOfTheCaptureIsNotReturnedAsFound()
        {
            CreateEngine();
            List<TeldeVio.QIMsg> capture = new List<TeldeVio.QIMsg> {
                Packet(TeldeVio.MsgType.SignalStrength, TeldeVio.Phase_Type.Ping_Phase, 1.000),
                Packet(TeldeVio.MsgType.Identification, TeldeVio.Phase_Type.Ping_Phase, 1.020),
                Packet(TeldeVio.MsgType.SignalStrength, TeldeVio.Phase_Type.Ping_Phase, 1.040) };

            // The last argument 1 asks for the second occurrence of signal strength followed by
            // identification; the list of missing types is not checked.
            List<TeldeVio.QIMsg> found = m_TesterComm.objhelper.GetQImsgSequencefromList(capture,
                new List<TeldeVio.MsgType> { TeldeVio.MsgType.SignalStrength, TeldeVio.MsgType.Identification }, out List<TeldeVio.MsgType> missing, 1);

            // Only the signal strength at 1.000 begins a full pair; the one at 1.040 has no
            // identification after it, so nothing is returned.
            Assert.Empty(found);
        }

        /// <summary>
        /// A PTC_Detect phase without a qualifying End Power Transfer ends the capture: the
        /// transmitter's power transfer control is not found, so no phase index is given.
        /// </summary>
        [Fact]
        public void APtcDetectPhaseWithoutItsEndPowerTransferGivesNoPtcIndex()
        {
            CreateEngine();
            List<TeldeVio.QIPhaseControl> phases = new List<TeldeVio.QIPhaseControl>();
            foreach (TeldeVio.Phase_Type phase in new[] { TeldeVio.Phase_Type.Selection, TeldeVio.Phase_Type.Ping_Phase, TeldeVio.Phase_Type.PTC_Detect })
            {
                // index is the phase's position; each phase holds one control error, 50 ms after
                // the previous phase's.
                TeldeVio.QIPhaseControl control = new TeldeVio.QIPhaseControl { index = phases.Count, PhaseType = phase };
                control.qIMsgs.Add(Packet(TeldeVio.MsgType.ControlError, phase, 1 + 0.05 * phases.Count));
                phases.Add(control);
            }

            // -1 means no PTC phase index was found.
            Assert.Equal(-1, m_TesterComm.objhelper.GetBSUT_PTC_index(phases));
        }

        /// <summary>An authentication exchange as the decoder lists it: its type and its decoded fields.</summary>
        private static TeldeVio.AuthMsg Auth(TeldeVio.AuthenticationMsgType type, double start, params int[] fields)
        {
            // The stop time is 10 ms after the start; fields are read as pairs, as in Packet.
            TeldeVio.AuthMsg msg = new TeldeVio.AuthMsg { AuthMsgType = type, dStartTime = start, dStopTime = start + 0.01 };
            for (int i = 0; i + 1 < fields.Length; i += 2)
                msg.msgElements.Add(new TeldeVio.QIMsgElement { msgDecoded = (TeldeVio.MsgDecodedEnum)fields[i], ParamValue = fields[i + 1], DecodedVal = fields[i + 1] });
            return msg;
        }

        private static TeldeVio.AssersionMsg Assertion(TeldeVio.Auth_Pkt_Type type, TeldeVio.Auth_Status status, double start)
        {
            // An authentication firmware assertion: the packet kind and its pass or fail status,
            // lasting 10 ms.
            return new TeldeVio.AssersionMsg { msgCategory = TeldeVio.MsgCategory.FW_Assert, AuthPktType = type, AuthStat = status, dStartTime = start, dStopTime = start + 0.01 };
        }

        public static IEnumerable<object[]> AuthenticationCapturesWithAFaultyLaterItem()
        {
            // Every row carries a capture, the authentication exchanges to place on the tester
            // link, the step name and its expected grade.
            TeldeVio.Phase_Type pt = TeldeVio.Phase_Type.Power_Transfer_Phase;
            // The second of two Challenge Auth signatures is invalid.
            yield return new object[] { ComplianceTestEnum.TD_9_2_7_TEST_PTX_APX_CHA_NDS_001,
                new List<TeldeVio.iMsg> { Packet(TeldeVio.MsgType.ReceivedPower, pt, 1.0),
                    Assertion(TeldeVio.Auth_Pkt_Type.Challenge_Auth, TeldeVio.Auth_Status.DUT_passed, 1.1),
                    Assertion(TeldeVio.Auth_Pkt_Type.Challenge_Auth, TeldeVio.Auth_Status.DUT_failed, 1.2) },
                new List<TeldeVio.AuthMsg>(), "Validate Signature in Challenge Auth Responses", TestResult.FAIL };
            // A DIGESTS reply without the protocol version field.
            yield return new object[] { ComplianceTestEnum.TD_9_2_2_TEST_PTX_APX_DIG_APV_001,
                new List<TeldeVio.iMsg> { Packet(TeldeVio.MsgType.ReceivedPower, pt, 1.0) },
                new List<TeldeVio.AuthMsg> { Auth(TeldeVio.AuthenticationMsgType.GET_DIGESTS, 1.1), Auth(TeldeVio.AuthenticationMsgType.DIGESTS, 1.2) },
                "Validate Authentication Protocol Version", TestResult.FAIL };
            // A Get_Certificate request for slot 1 whose other fields are right; both exchanges
            // end with the closing ADT.
            TeldeVio.AuthMsg request = Auth(TeldeVio.AuthenticationMsgType.Get_Certificate, 1.1,
                (int)TeldeVio.MsgDecodedEnum.SLOT_NUMBER, 1, (int)TeldeVio.MsgDecodedEnum.OFFSET70, 0, (int)TeldeVio.MsgDecodedEnum.OFFSET98, 0,
                (int)TeldeVio.MsgDecodedEnum.Length98, 0, (int)TeldeVio.MsgDecodedEnum.Length70, 32);
            // The certificate reply carries no fields.
            TeldeVio.AuthMsg certificate = Auth(TeldeVio.AuthenticationMsgType.Certificate, 1.2);
            // Each exchange gets a closing ADT with CMD_ECHO 0, 50 ms after its own start.
            foreach (TeldeVio.AuthMsg exchange in new[] { request, certificate })
                exchange.QiMsgs.Add(Packet(TeldeVio.MsgType.ADT, pt, exchange.dStartTime + 0.05, (int)TeldeVio.MsgDecodedEnum.CMD_ECHO, 0));
            // This row expects ABORT for the GET_CERTIFICATE step.
            yield return new object[] { ComplianceTestEnum.TD_8_4_41_TEST_PTX_CPX_POW_S15_OXE_001,
                new List<TeldeVio.iMsg> { Packet(TeldeVio.MsgType.EndPowerTransfer, pt, 1.0) },
                new List<TeldeVio.AuthMsg> { request, certificate }, "Validate GET_CERTIFICATE", TestResult.ABORT };
        }

        [Theory]
        [MemberData(nameof(AuthenticationCapturesWithAFaultyLaterItem))]
        public void AnAuthenticationStepReportsTheFaultOfALaterItem(ComplianceTestEnum test, List<TeldeVio.iMsg> capture, List<TeldeVio.AuthMsg> exchanges, string stepName, TestResult expected)
        {
            CreateEngine();
            // AuthMsgList is a list on the tester link's stream server; the row's exchanges are
            // appended to it before grading.
            List<TeldeVio.AuthMsg> authMsgs = m_TesterComm.m_StrmSrv.AuthMsgList;
            authMsgs.AddRange(exchanges);
            try
            {
                QITestResult result = Grade(test, capture);
                QITestResult step = Step(result, stepName);
                Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
                Assert.Equal(expected, step.TestResult);
            }
            finally
            {
                // Clear empties the whole list, including anything it held before this test.
                authMsgs.Clear();
            }
        }

        /// <summary>
        /// The transmitter answers the FOD/QF packet with NAK but the capture holds no End Power
        /// Transfer packet: the timing step is inconclusive and the other steps are still graded.
        /// </summary>
        [Theory]
        [InlineData(ComplianceTestEnum.TD_10_1_4_MP_TX_FOD_BEFORE_POWER_FO_PRESENT_TC1a)]
        [InlineData(ComplianceTestEnum.TD_10_1_5_MP_TX_FOD_BEFORE_POWER_FO_PRESENT_TC2)]
        public void AFodNakWithoutEndPowerPacketStillGradesEveryStep(ComplianceTestEnum test)
        {
            TeldeVio.QIMsg nak = Packet(TeldeVio.MsgType.NAK, TeldeVio.Phase_Type.Negotiation_Phase, 1.05);
            nak.msgCategory = TeldeVio.MsgCategory.ResponseType_2;
            // FOD status at 1.0 with parameter 0 and QF value 18, the NAK at 1.05, and an error
            // code packet in power transfer at 1.2, with no End Power Transfer packet.
            QITestResult result = Grade(test, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.FODStatus, TeldeVio.Phase_Type.Negotiation_Phase, 1.0,
                    (int)TeldeVio.MsgDecodedEnum.DEC_FOD_PARAM, 0, (int)TeldeVio.MsgDecodedEnum.DEC_QF_VAL, 18),
                nak,
                Packet(TeldeVio.MsgType.DEC_RE_ERR_CODE, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.2) });

            QITestResult timing = Step(result, "Verify the Timing for Removal of Power signal");
            Assert.True(timing != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            // INCONCLUSIVE for the timing, while the FOD response and FOD packet steps both still
            // pass.
            Assert.Equal(TestResult.INCONCLUSIVE, timing.TestResult);
            Assert.Equal(TestResult.PASS, Step(result, "Verify the Response of FOD packets").TestResult);
            Assert.Equal(TestResult.PASS, Step(result, "Verify FOD packets").TestResult);
        }

        /// <summary>
        /// 5.3.3.5 TC1: the configuration step passes only when the DUT answers in the selection phase.
        /// </summary>
        [Theory]
        [InlineData(true, TestResult.PASS)]
        [InlineData(false, TestResult.InProcess)]
        public void TheAcknowledgeStepIsPassedOnlyByTheDutsResponse(bool responds, TestResult expected)
        {
            CreateEngine();
            TeldeVio.Phase_Type select = TeldeVio.Phase_Type.TYPE_SELECT;
            // Start negotiation, identification and configuration in the selection phase at 1.000,
            // 1.020 and 1.080.
            List<TeldeVio.iMsg> capture = new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.Type_StartNeg, select, 1.000), Packet(TeldeVio.MsgType.Identification, select, 1.020), Packet(TeldeVio.MsgType.Configuration, select, 1.080) };
            // The DUT's accept packet at 1.090, 10 ms after the configuration, is added only when
            // it responds.
            if (responds)
                capture.Add(Packet(TeldeVio.MsgType.Type_BSUT_Accepted, select, 1.090));
            TD_5_3_3_5_Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC1 test = new TD_5_3_3_5_Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC1();
            test.ObjComm = m_TesterComm;
            QITestResult result = new QITestResult("5.3.3.5", 1);

            // ValidateSubtest2 is called directly; no test details are set on the case.
            test.ValidateSubtest2(result, new QIvalidationhelper(capture));

            QITestResult step = Step(result, "Verify Configuration packet");
            Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            // Without the accept packet the step is left InProcess rather than passed.
            Assert.Equal(expected, step.TestResult);
        }

        /// <summary>
        /// 5.3.7: Vr regulated at 4.2 V, then the 16 ohm load with no power drawn: the load step fails.
        /// </summary>
        [Fact]
        public void TheLimitedPowerLoadStepFailsWhenNoPowerIsDrawn()
        {
            CreateEngine();
            // The host's real-time data manager is shared; it is reset before filling and again in
            // finally.
            GRLRTDataManager data = FWAppObj.FWHost.RTDataManager;
            data.ResetDataManager();
            // 300 chunks of 250 samples cover 3 s, past every packet time in the capture, which
            // ends at 1.6 s.
            for (int i = 0; i < 300; i++)
            {
                // 10 ms chunks: rectified voltage 4.2 V (code 1246), rectified current at code 0.
                RTDataChunk chunk = new RTDataChunk(i * 1000000L);
                chunk.ChannelInfo.Add(2, new RTChannelData(Enumerable.Repeat((short)1246, 250).ToList()));
                chunk.ChannelInfo.Add(3, new RTChannelData(Enumerable.Repeat((short)0, 250).ToList()));
                data.RTDataStore_Rect.Add(chunk);
            }
            // The last time stamp is set to the last chunk's, built from 299 * 1000000.
            data.m_LastADCTimeStamp_rect = data.RTDataStore_Rect.Last().TimeStamp;
            // Selection and ping packets, the charge-complete End Power Transfer in PTC_Detect,
            // then a control error and a rectified voltage packet in power transfer.
            List<TeldeVio.iMsg> capture = new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.SignalStrength, TeldeVio.Phase_Type.Selection, 0.500),
                Packet(TeldeVio.MsgType.SignalStrength, TeldeVio.Phase_Type.Ping_Phase, 0.550),
                Packet(TeldeVio.MsgType.EndPowerTransfer, TeldeVio.Phase_Type.PTC_Detect, 0.600, (int)TeldeVio.MsgDecodedEnum.EndPowerTransferCode, (int)TeldeVio.ControlError.Charge_complete),
                Packet(TeldeVio.MsgType.EPP_Control_Error, TeldeVio.Phase_Type.Power_Transfer_Phase, 0.800),
                Packet(TeldeVio.MsgType.rectifiedvoltage, TeldeVio.Phase_Type.Power_Transfer_Phase, 0.900, (int)TeldeVio.MsgDecodedEnum.Rect_Voltage, 0) };
            // Ten RecTransInfo packets in the PTC phase from 1.00 to 1.45.
            for (int i = 0; i < 10; i++)
                capture.Add(Packet(TeldeVio.MsgType.RecTransInfo, TeldeVio.Phase_Type.PTC, 1.0 + 0.05 * i));
            // The firmware assertion at 1.6 sets the electronic load to 16 in application mode.
            capture.Add(new TeldeVio.AssersionMsg { msgCategory = TeldeVio.MsgCategory.FW_Assert, eloadMode = TeldeVio.EloadMode.Application, EloadValue = 16, dStartTime = 1.6, dStopTime = 1.6 });
            try
            {
                QITestResult result = Grade(ComplianceTestEnum.TD_5_3_7_Limited_Power, capture);
                QITestResult step = Step(result, "Set_TPR_to_16ohms_Load");
                Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName + "=" + x.TestResult)));
                // Current at code 0 means no power drawn, so the 16 ohm step fails and the case
                // with it.
                Assert.Equal(TestResult.FAIL, step.TestResult);
                Assert.Equal(TestResult.FAIL, result.TestResult);
            }
            finally
            {
                data.ResetDataManager();
            }
        }

        /// <summary>
        /// 5.4.3.3 with a foreign object: the transmitter NAKs the FOD status packet and enters the
        /// phase where it removes power (the turn-off phase; in TC2a the next power transfer phase),
        /// but the capture holds no End Power Transfer (TC2a: signal strength packet) there: the
        /// removal timing step is still reported.
        /// </summary>
        [Theory]
        [InlineData(ComplianceTestEnum.TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC1)]
        [InlineData(ComplianceTestEnum.TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC1a)]
        [InlineData(ComplianceTestEnum.TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC2)]
        [InlineData(ComplianceTestEnum.TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC2a)]
        public void AFodRemovalPhaseWithoutItsRemovalPacketStillReportsTheRemovalTiming(ComplianceTestEnum testCase)
        {
            // TC2 and TC2a look for a negotiation phase of at least 10 packets holding the SRQ/en packet.
            bool tc2a = testCase == ComplianceTestEnum.TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC2a;
            // TC2a uses the plain negotiation phase and its own packet types; TC1, TC1a and TC2
            // use the FOD negotiation types.
            TeldeVio.Phase_Type negotiation = tc2a ? TeldeVio.Phase_Type.Negotiation_Phase : TeldeVio.Phase_Type.FOD_NegotiationPhase;
            TeldeVio.MsgType filler = tc2a ? TeldeVio.MsgType.ID_PROP_RX : TeldeVio.MsgType.FOD_NEeg;
            TeldeVio.QIMsg nak = Packet(tc2a ? TeldeVio.MsgType.MEAS_PACKET_NAK : TeldeVio.MsgType.NAK, negotiation, 1.05);
            nak.msgCategory = TeldeVio.MsgCategory.ResponseType_2;
            // FOD status at 1.0, the NAK at 1.05 and the request at 1.1 open the negotiation
            // phase.
            List<TeldeVio.iMsg> capture = new List<TeldeVio.iMsg> {
                Packet(tc2a ? TeldeVio.MsgType.ID_DATA_PACKET_FOD_STATUS_1 : TeldeVio.MsgType.FODStatus, negotiation, 1.0),
                nak,
                tc2a ? Packet(TeldeVio.MsgType.ID_PROP_TX, negotiation, 1.1, (int)TeldeVio.MsgDecodedEnum.SYN_PACKET_OBJECT_MESSAGE, 0)
                     : Packet(TeldeVio.MsgType.SpecificRequest, negotiation, 1.1, (int)TeldeVio.MsgDecodedEnum.en_field, 0) };
            // Seven fillers from 1.15 to 1.45 bring the negotiation phase to ten packets.
            for (int i = 0; i < 7; i++)
                capture.Add(Packet(filler, negotiation, 1.15 + 0.05 * i));
            // One filler at 1.6 opens the removal phase, with no removal packet in it.
            capture.Add(Packet(filler, tc2a ? TeldeVio.Phase_Type.Power_Transfer_Phase : TeldeVio.Phase_Type.TurnOffFODPingPhase, 1.6));
            QITestResult result = Grade(testCase, capture);

            // The NAK still passes the FOD status response step.
            Assert.Equal(TestResult.PASS, Step(result, "Response for FOD Status packet").TestResult);
            QITestResult timing = Step(result, "Verify timing of power signal removal");
            Assert.True(timing != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            Assert.Equal(TestResult.FAIL, timing.TestResult);
        }

        /// <summary>
        /// 5.4.3.2 heating prevention (and the FOD cases with the same profile check) on a base
        /// power profile BSUT is marked not applicable, as its note says, instead of being run.
        /// </summary>
        [Theory]
        [InlineData(ComplianceTestEnum.TD_5_4_3_2_Heating_prevention_MP_TX_PERF_FOD_MP, DutProfile.Base_Power_Profile, TestResult.NA)]
        [InlineData(ComplianceTestEnum.TD_10_2_3_MP_TX_PREF_FOD_MP_TC1, DutProfile.BASE_POWER, TestResult.INFO)]
        [InlineData(ComplianceTestEnum.TD_10_2_4_MP_TX_PREF_FOD_MP_TC2a, DutProfile.BASE_POWER, TestResult.PASS)]
        public void AFodCaseIsNotApplicableToABasePowerProfileBsut(ComplianceTestEnum testCase, DutProfile profile, TestResult expected)
        {
            CreateEngine();
            // Built by name as Grade does, but run through ExecuteTestcase, since the rows read
            // their result after that call alone.
            iTestCase test = (iTestCase)Activator.CreateInstance(typeof(ModuleHelper).Assembly.GetTypes().First(t => t.Name == testCase.ToString()));
            test.ObjComm = m_TesterComm;
            test.testCase = new TestCaseDetails(testCase, testCase.ToString(), TestGroup.BASE_STATION_TEST_CASES, "", false, QIAppMode.APP_ALL_V1_2_Only_1F_TX);
            // The DUT profile is static on QIHelper; it is swapped for the row's profile and
            // restored in finally.
            DutProfile saved = TeldeVio.QIHelper._dutProfile;
            TeldeVio.QIHelper._dutProfile = profile;
            try
            {
                test.ExecuteTestcase();
            }
            finally
            {
                TeldeVio.QIHelper._dutProfile = saved;
            }
            // The rows expect NA, INFO or PASS, and each description carries the base power
            // profile note.
            Assert.Equal(expected, test.testCase.TestResultObject.TestResult);
            Assert.Contains("not Applicable to Base Power Profile", test.testCase.TestResultObject.TestDesc);
        }

        /// <summary>
        /// 5.3.4.3 remove power, test cases 2 and 3: a power removal phase without its power
        /// transfer end packet fails the Tterminate step instead of dropping it.
        /// </summary>
        [Theory]
        [InlineData(1, "Verify Tterminate")]
        [InlineData(2, "Verify BSUT to terminate Power")]
        public void ARemovalPhaseWithoutItsRemovalPacketFailsTheTterminateStep(int subtest, string stepName)
        {
            CreateEngine();
            // General request in negotiation at 1.000, End Power Transfer with code 10 at 1.100,
            // and a control error in the power removal phase at 1.120, with no power transfer end
            // packet there.
            QIvalidationhelper capture = new QIvalidationhelper(new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.GeneralRequest, TeldeVio.Phase_Type.Negotiation_Phase, 1.000),
                Packet(TeldeVio.MsgType.EndPowerTransfer, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.100, (int)TeldeVio.MsgDecodedEnum.EndPowerTransferCode, 10),
                Packet(TeldeVio.MsgType.ControlError, TeldeVio.Phase_Type.Power_Removal_Phase, 1.120) });
            TD_5_3_4_3_Negotiation_Remove_Power_MP_TX_SYSCTRL_NEG_RMPOW testCase = new TD_5_3_4_3_Negotiation_Remove_Power_MP_TX_SYSCTRL_NEG_RMPOW { ObjComm = m_TesterComm };
            // The result is named Test case 2 or 3, and its index is the subtest number.
            QITestResult result = new QITestResult("Test case " + (subtest + 1), subtest);
            if (subtest == 1)
                testCase.ValidateSubtest1(result, capture);
            else
                testCase.ValidateSubtest2(result, capture);

            QITestResult step = Step(result, stepName);
            Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            Assert.Equal(TestResult.FAIL, step.TestResult);
        }

        /// <summary>
        /// 5.3.4.3 TC2: the BSUT's CE in the discharging phase 10 ms after the End Power Transfer
        /// packet passes Tterminate, 40 ms fails it; a discharging phase without CE is not tested.
        /// </summary>
        [Theory]
        [InlineData(0.010, TestResult.PASS)]
        [InlineData(0.040, TestResult.FAIL)]
        [InlineData(null, TestResult.NOT_TESTED)]
        public void TterminateAfterTheEndPowerTransferPacketIsGradedAgainst28ms(double? delay, TestResult expected)
        {
            TeldeVio.Phase_Type pt = TeldeVio.Phase_Type.Power_Transfer_Phase, discharging = TeldeVio.Phase_Type.Discharging_phase;
            // The EPT at 1.100 ends at 1.105; the discharging packets start the delay later, so 10
            // ms puts the CE at 1.115 and 40 ms at 1.145. With no delay two plain packets land at
            // 1.115 and there is no CE.
            QITestResult result = Grade(ComplianceTestEnum.TD_5_3_4_3_Test_MP_TX_SYSCTRL_NEG_RMPOW_TC2, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.REAL, pt, 1.000),
                Packet(TeldeVio.MsgType.EndPowerTransfer, pt, 1.100, (int)TeldeVio.MsgDecodedEnum.EndPowerTransferCode, 10),
                Packet(TeldeVio.MsgType.REAL, discharging, 1.105 + (delay ?? 0.010)),
                Packet(delay == null ? TeldeVio.MsgType.REAL : TeldeVio.MsgType.ControlError, discharging, 1.105 + (delay ?? 0.010)) });

            QITestResult step = Step(result, "Verify Tterminate");
            Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            // 10 ms is under the 28 ms limit and passes, 40 ms fails, and no CE grades NOT_TESTED.
            Assert.Equal(expected, step.TestResult);
        }

        /// <summary>
        /// 5.3.4.3 TC3: negotiation without SRQ/en, the negotiation end and a power transfer phase
        /// ending in EPT: the negotiation phase is found and the power removal is timed from it.
        /// </summary>
        [Fact]
        public void NegotiationEndingWithoutSrqEnIsTimedFromTheNegotiationPhase()
        {
            TeldeVio.Phase_Type neg = TeldeVio.Phase_Type.Negotiation_Phase, end = TeldeVio.Phase_Type.NegotiationEnd, pt = TeldeVio.Phase_Type.Power_Transfer_Phase;
            // Negotiation at 1.000 with no SRQ/en, its end at 1.100, and power transfer from 1.200
            // ending in the EPT at 1.500.
            QITestResult result = Grade(ComplianceTestEnum.TD_5_3_4_3_Test_MP_TX_SYSCTRL_NEG_RMPOW_TC3, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.GeneralRequest, neg, 1.000),
                Packet(TeldeVio.MsgType.PowerControlHoldOff, end, 1.100),
                Packet(TeldeVio.MsgType.PowerControlHoldOff, pt, 1.200),
                Packet(TeldeVio.MsgType.EndPowerTransfer, pt, 1.500) });

            // The null-conditional turns a step left out into a null that fails against PASS.
            Assert.Equal(TestResult.PASS, Step(result, "Verify BSUT entered into Negotiation phase")?.TestResult);
            QITestResult step = Step(result, "Verify BSUT to terminate Power");
            Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            Assert.Equal(TestResult.PASS, step.TestResult);
        }

        /// <summary>
        /// 5.3.4.5 TC1-TC3: the transmitter answers the general request for its capability with the
        /// capability packet: the WPID step is graded instead of the answer being reported INVALID.
        /// </summary>
        [Theory]
        [InlineData(ComplianceTestEnum.TD_5_3_4_5_Test_MP_TX_SYSCTRL_NEG_WPID_TC1, "Verify WPID packet (0x54)")]
        [InlineData(ComplianceTestEnum.TD_5_3_4_5_Test_MP_TX_SYSCTRL_NEG_WPID_TC2, "Verify WPID packet (0x55)")]
        [InlineData(ComplianceTestEnum.TD_5_3_4_5_Test_MP_TX_SYSCTRL_NEG_WPID_TC3, "Verify WPID packet (0x55)")]
        public void ACapabilityAnswerToTheGeneralRequestLetsTheWpidStepBeGraded(ComplianceTestEnum testCase, string wpidStep)
        {
            TeldeVio.Phase_Type neg = TeldeVio.Phase_Type.Negotiation_Phase;
            // The capability answer carries BSUT 1 and is marked as a response packet.
            TeldeVio.QIMsg capability = Packet(TeldeVio.MsgType.CAP, neg, 1.050, (int)TeldeVio.MsgDecodedEnum.BSUT, 1);
            capability.msgCategory = TeldeVio.MsgCategory.ResponseType_2;
            // The general request at 1.000 asks for field 0x31; the answer follows 50 ms later.
            QITestResult result = Grade(testCase, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.GeneralRequest, neg, 1.000, (int)TeldeVio.MsgDecodedEnum.RequestedField1, 0x31), capability });

            Assert.True(Step(result, wpidStep) != null, string.Join(" | ", result.TestList.Select(x => x.TestName + " " + x.TestResult)));
            // No step may be graded INVALID.
            Assert.DoesNotContain(result.TestList, x => x.TestResult == TestResult.INVALID);
        }

        /// <summary>
        /// 16(a): the packet right after the tester's proprietary packet passes the step only when
        /// it is a Control Error.
        /// </summary>
        [Theory]
        [InlineData(TeldeVio.MsgType.ControlError, TestResult.Compliance)]
        [InlineData(TeldeVio.MsgType.ReceivedPower, TestResult.Blank)]
        public void Test16aPassesAProprietaryPacketOnlyWhenAControlErrorFollowsIt(TeldeVio.MsgType next, TestResult expected)
        {
            TeldeVio.Phase_Type pt = TeldeVio.Phase_Type.Power_Transfer_Phase;
            List<TeldeVio.iMsg> capture = new List<TeldeVio.iMsg>();
            // 26 packets 250 ms apart from 1.00 to 7.25: an IDT packet first, then control errors.
            for (int i = 0; i < 26; i++)
                capture.Add(Packet(i == 0 ? TeldeVio.MsgType.IDTPKT_0x40 : TeldeVio.MsgType.ControlError, pt, 1 + 0.25 * i));
            // The proprietary packet at 7.6 is in the GeneralQi category.
            TeldeVio.QIMsg prop = Packet(TeldeVio.MsgType.Proprietary_0xE2, pt, 7.6);
            prop.msgCategory = TeldeVio.MsgCategory.GeneralQi;
            capture.Add(prop);
            // The packet 100 ms after it carries ExpectedMSg 1 and is either a control error or a
            // received power packet.
            capture.Add(Packet(next, pt, 7.7, (int)TeldeVio.MsgDecodedEnum.ExpectedMSg, 1));

            QITestResult step = Step(Grade(ComplianceTestEnum.TD_5_3_5_1_Test_16a, capture), "between successive conrol error packets");
            Assert.True(step != null, "no proprietary packet step");
            // A control error grades the step Compliance; a received power packet leaves it Blank.
            Assert.Equal(expected, step.TestResult);
        }

        /// <summary>
        /// 16(b): a stay of twelve seconds or more in the power transfer phase passes its step, a
        /// shorter one fails it.
        /// </summary>
        [Theory]
        [InlineData(13.0, TestResult.PASS)]
        [InlineData(5.0, TestResult.FAIL)]
        public void Test16bGradesTheStayInPowerTransferByItsLength(double seconds, TestResult expected)
        {
            List<TeldeVio.iMsg> capture = new List<TeldeVio.iMsg>();
            // Eight packets spaced so the phase spans exactly the given seconds: i * seconds / 7
            // runs from 0 to seconds, so 13 gives 1.0 to 14.0 and 5 gives 1.0 to 6.0.
            for (int i = 0; i < 8; i++)
                capture.Add(Packet(i == 0 ? TeldeVio.MsgType.MSG_GEN_REQ_33 : TeldeVio.MsgType.ControlError, TeldeVio.Phase_Type.Power_Transfer_Phase, 1 + seconds * i / 7));

            // The step name ends with a full stop, which EndsWith needs matched.
            QITestResult step = Step(Grade(ComplianceTestEnum.TD_5_3_5_1_Test_16b, capture), "continue into power transfer phase.");
            Assert.True(step != null, "no power transfer step");
            Assert.Equal(expected, step.TestResult);
        }

        /// <summary>
        /// 18: the identification and configuration follow the power transfer phase and no power
        /// transfer phase comes after them: the detach step is still graded, as failed.
        /// </summary>
        [Fact]
        public void Test18GradesTheDetachWhenNoPowerTransferFollowsTheConfiguration()
        {
            // Ping and signal strength, an IDT packet in power transfer at 1.100, then
            // identification and configuration in the Singleldt phase from 2.000 to 2.040, with no
            // power transfer after them.
            List<TeldeVio.iMsg> capture = new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.Digital_Ping, TeldeVio.Phase_Type.Digital_Ping, 1.000),
                Packet(TeldeVio.MsgType.SignalStrength, TeldeVio.Phase_Type.Digital_Ping, 1.045),
                Packet(TeldeVio.MsgType.IDTPKT_0x40, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.100),
                Packet(TeldeVio.MsgType.IDTPKT_0x40, TeldeVio.Phase_Type.Singleldt, 2.000),
                Packet(TeldeVio.MsgType.Identification, TeldeVio.Phase_Type.Singleldt, 2.020),
                Packet(TeldeVio.MsgType.Configuration, TeldeVio.Phase_Type.Singleldt, 2.040) };
            // Each packet's header time is set to its start time; the list holds iMsg, so each is
            // cast back to QIMsg.
            capture.ForEach(x => ((TeldeVio.QIMsg)x).dStartheaderTime = x.dStartTime);

            QITestResult step = Step(Grade(ComplianceTestEnum.TD_5_3_5_2_Test_18, capture), "24 seconds after Configuration packet");
            Assert.True(step != null, "no detach step");
            Assert.Equal(TestResult.FAIL, step.TestResult);
        }

        /// <summary>
        /// 5.3.4: a power transfer phase without the End Power Transfer packet, then the passive
        /// phase: the Tcomplete step is still in the result, as failed.
        /// </summary>
        [Fact]
        public void TransferCompleteFailsTcompleteWithoutTheEndPowerTransferPacket()
        {
            // A control error in power transfer at 1.0 and an object-removed packet in the passive
            // phase at 1.2, with no End Power Transfer packet.
            QITestResult result = Grade(ComplianceTestEnum.TD_5_3_4_Transfer_Complete, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.ControlError, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.0),
                Packet(TeldeVio.MsgType.objectremoved, TeldeVio.Phase_Type.PassivemodePhase, 1.2) });

            QITestResult step = Step(result, "Verify Tcomplete after sending End Power Transfer Packet");
            Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            Assert.Equal(TestResult.FAIL, step.TestResult);
        }

        /// <summary>
        /// 8.2.15: the configuration packet, then the transmitter's teardown: an XID 20 ms after
        /// the configuration passes T_terminate, a teardown without an XID fails it instead of
        /// leaving the step out of a case that then passes on its configuration step alone.
        /// </summary>
        [Theory]
        [InlineData(true, TestResult.PASS)]
        [InlineData(false, TestResult.FAIL)]
        public void ConfigurationCountCaseGradesTTerminateWhetherOrNotTheTeardownHasAnXid(bool withXid, TestResult expected)
        {
            TeldeVio.Phase_Type attached = TeldeVio.Phase_Type.TransmitterAttached, teardown = TeldeVio.Phase_Type.TransmitterTeardown;
            // The configuration with CountField 1 at 1.100 ends at 1.105; the teardown starts at
            // 1.125, 20 ms after that end.
            List<TeldeVio.iMsg> capture = new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.NEG, attached, 1.000),
                Packet(TeldeVio.MsgType.Configuration, attached, 1.100, (int)TeldeVio.MsgDecodedEnum.CountField, 1),
                Packet(TeldeVio.MsgType.NEG, teardown, 1.125) };
            // The XID, when present, shares the 1.125 start of the teardown.
            if (withXid)
                capture.Add(Packet(TeldeVio.MsgType.ExtendedIdentificationPacket, teardown, 1.125));
            QITestResult result = Grade(ComplianceTestEnum.TD_8_2_15_TEST_PTX_CPX_CFG_S05_CNT_001, capture);

            QITestResult step = Step(result, "Measure T_terminate");
            Assert.True(step != null, result.TestResult + ": " + string.Join(" | ", result.TestList.Select(x => x.TestName)));
            Assert.Equal(expected, step.TestResult);
            // The case result follows the timing step, so a teardown without an XID fails the
            // case.
            Assert.Equal(expected, result.TestResult);
        }

        /// <summary>
        /// 5.4.8: a power transfer phase of 15 packets; the operator's answer to the charging
        /// indication prompt grades the charging step.
        /// </summary>
        [Theory]
        [InlineData(typeof(TD_5_4_8_User_interface_multiple_devices), "PASS", TestResult.PASS)]
        [InlineData(typeof(TD_5_4_8_User_interface_multiple_devices), "FAIL", TestResult.FAIL)]
        [InlineData(typeof(TD_5_4_8_Test_30), "PASS", TestResult.PASS)]
        [InlineData(typeof(TD_5_4_8_Test_30), "FAIL", TestResult.FAIL)]
        public void TheChargingIndicationStepTakesTheOperatorsAnswer(Type testType, string answer, TestResult expected)
        {
            CreateEngine();
            List<TeldeVio.iMsg> capture = new List<TeldeVio.iMsg>();
            // Fifteen packets 250 ms apart from 1.0, the first a PRU static packet, the rest
            // control errors.
            for (int i = 0; i < 15; i++)
                capture.Add(Packet(i == 0 ? TeldeVio.MsgType.MSR_MSG_PRU_STATIC : TeldeVio.MsgType.ControlError, TeldeVio.Phase_Type.Power_Transfer_Phase, 1 + 0.25 * i));
            iTestCase test = (iTestCase)Activator.CreateInstance(testType);
            test.ObjComm = m_TesterComm;
            test.qIvalidationhelpers = new List<QIvalidationhelper> { new QIvalidationhelper(capture) };
            QITestResult result = new QITestResult("5.4.8", 1);
            // The operator, as PutMessageBoxResponse answers: the prompt is answered once it shows.
            System.Threading.Tasks.Task operatorAnswer = System.Threading.Tasks.Task.Run(() =>
            {
                // Polls up to 100 times, 100 ms apart, about 10 s in all.
                for (int i = 0; i < 100; i++)
                {
                    WebUIMessage box = FWAppObj.FWHost.UIMessage;
                    WebUIMessageReply reply = FWAppObj.FWHost.UIMessageResponse;
                    // Only a valid, unanswered prompt about charging in progress is answered, and
                    // only once.
                    if (box != null && box.IsValid && reply != null && !reply.HasResponse && box.Message.Contains("charging in progress"))
                    {
                        // The answer goes in as the combo box value before HasResponse is set.
                        reply.SelectedComboBoxValue = answer;
                        reply.HasResponse = true;
                        return;
                    }
                    System.Threading.Thread.Sleep(100);
                }
            });

            // ValidateSubtest1 is called by reflection on the row's concrete type, taking only the
            // result.
            testType.GetMethod("ValidateSubtest1").Invoke(test, new object[] { result });
            // Waiting lets the task finish, so no poller outlives the test.
            operatorAnswer.Wait();

            QITestResult step = Step(result, "Verify charging in progress indication from BSUT");
            Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            Assert.Equal(expected, step.TestResult);
        }

        /// <summary>
        /// 6.2.3: Vr regulated at 7 V, the CE -60 packet in the argument phase, and the
        /// identification and configuration 15 ms apart: the identification step is reported,
        /// passed for Ext 0 and failed for another Ext.
        /// </summary>
        [Theory]
        [InlineData(0, TestResult.PASS)]
        [InlineData(1, TestResult.FAIL)]
        public void PowerControlReportsTheIdentificationStep(int ext, TestResult expected)
        {
            CreateEngine();
            // The same shared data manager, reset before and after; only the voltage channel is
            // filled this time.
            GRLRTDataManager data = FWAppObj.FWHost.RTDataManager;
            data.ResetDataManager();
            for (int i = 0; i < 300; i++)
            {
                // 10 ms chunks: rectified voltage 7 V (code 2077).
                RTDataChunk chunk = new RTDataChunk(i * 1000000L);
                chunk.ChannelInfo.Add(2, new RTChannelData(Enumerable.Repeat((short)2077, 250).ToList()));
                data.RTDataStore_Rect.Add(chunk);
            }
            data.m_LastADCTimeStamp_rect = data.RTDataStore_Rect.Last().TimeStamp;
            // Detection at 1.000, then selection and init from 1.100 to 1.160 in 20 ms steps with
            // the identification at 1.120 carrying Ext, then the argument phase at 2.000 and
            // 2.100.
            TeldeVio.Phase_Type init = TeldeVio.Phase_Type.PT_SELECTION_AND_INIT, argument = TeldeVio.Phase_Type.PT_BLE_ARGUMENT;
            List<TeldeVio.iMsg> capture = new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.SignalStrength, TeldeVio.Phase_Type.PT_PHASE_DETECTION, 1.000),
                Packet(TeldeVio.MsgType.CFG_TX_LIMIT, init, 1.100),
                Packet(TeldeVio.MsgType.IDT_PRMC_IDENTIFICATION, init, 1.120, (int)TeldeVio.MsgDecodedEnum.Ext, ext),
                Packet(TeldeVio.MsgType.CFG_POWER_CONTROL, init, 1.140),
                Packet(TeldeVio.MsgType.CFG_CAPABILITIES, init, 1.160),
                Packet(TeldeVio.MsgType.rectifiedvoltage, argument, 2.000, (int)TeldeVio.MsgDecodedEnum.Rect_Voltage, 0),
                Packet(TeldeVio.MsgType.ControlError, argument, 2.100, (int)TeldeVio.MsgDecodedEnum.WPC_CTRL_ERROR_FIELD_POWER_CTRL_VAL, -60) };
            // Header times copied from start times, as in test 18.
            capture.ForEach(x => ((TeldeVio.QIMsg)x).dStartheaderTime = x.dStartTime);
            try
            {
                QITestResult result = Grade(ComplianceTestEnum.TD_6_2_3_Power_Control, capture);
                // The hold-off step must be reported; the message shows each step with its grade
                // and description.
                Assert.True(Step(result, "Verify Power control hold off Packet") != null, string.Join(" | ", result.TestList.Select(x => x.TestName + "=" + x.TestResult + " " + x.TestDesc)));
                QITestResult step = Step(result, "Verify Identification packet");
                Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
                // Ext 0 passes the identification step, Ext 1 fails it.
                Assert.Equal(expected, step.TestResult);
            }
            finally
            {
                data.ResetDataManager();
            }
        }

        /// <summary>
        /// 5.4.4-5.4.8 user interface: a capture that never reaches the phase the case looks for
        /// reports the first step with that failure instead of leaving it out.
        /// </summary>
        [Theory]
        [InlineData(typeof(TD_5_4_4_User_interface_object_placed), TestResult.INCONCLUSIVE)]
        [InlineData(typeof(TD_5_4_5_User_interface_transfer_in_progress), TestResult.FAIL)]
        [InlineData(typeof(TD_5_4_6_User_interface_transfer_complete), TestResult.WARNING)]
        [InlineData(typeof(TD_5_4_7_User_interface_fault), TestResult.WARNING)]
        [InlineData(typeof(TD_5_4_8_User_interface_multiple_devices), TestResult.WARNING)]
        public void AUserInterfaceCaseReportsACaptureWithoutItsPhase(Type testType, TestResult expected)
        {
            CreateEngine();
            iTestCase test = (iTestCase)Activator.CreateInstance(testType);
            test.ObjComm = m_TesterComm;
            // The capture holds one signal strength packet in the ping phase, so no power transfer
            // phase exists.
            test.qIvalidationhelpers = new List<QIvalidationhelper> { new QIvalidationhelper(new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.SignalStrength, TeldeVio.Phase_Type.Ping_Phase, 1.000) }) };
            QITestResult result = new QITestResult("5.4", 1);

            testType.GetMethod("ValidateSubtest1").Invoke(test, new object[] { result });

            // SingleOrDefault: exactly one step may be reported, and it must name the failure.
            QITestResult step = result.TestList.SingleOrDefault();
            Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            Assert.Contains("could not enter into power transfer phase", step.TestDesc);
            // Each case grades that one step its own way: INCONCLUSIVE, FAIL or WARNING.
            Assert.Equal(expected, step.TestResult);
        }

        /// <summary>
        /// 7.2.3 and 7.2.4 frequency modulation, and 6.1.3 signal strength, on a BSUT whose
        /// profile they do not cover: the case is not applicable, as in 7.2.1, and validation adds
        /// no step, instead of a pass with nothing measured.
        /// </summary>
        [Theory]
        [InlineData(ComplianceTestEnum.TD_7_2_3_MP_TX_COM_MOD_TC2_Frequency_Modulation)]
        [InlineData(ComplianceTestEnum.TD_7_2_4_MP_TX_COM_MOD_TC2a_Frequency_Modulation)]
        [InlineData(ComplianceTestEnum.TD_6_1_3_Signal_Strength)]
        public void ACaseOutsideItsProfilesIsNotApplicable(ComplianceTestEnum testCase)
        {
            CreateEngine();
            iTestCase test = (iTestCase)Activator.CreateInstance(typeof(ModuleHelper).Assembly.GetTypes().First(t => t.Name == testCase.ToString()));
            test.ObjComm = m_TesterComm;
            test.testCase = new TestCaseDetails(testCase, testCase.ToString(), TestGroup.BASE_STATION_TEST_CASES, "", false, QIAppMode.APP_ALL_V1_2_Only_1F_TX);
            DutProfile saved = TeldeVio.QIHelper._dutProfile;
            // The DUT profile is set to BPP for the run and restored in finally.
            TeldeVio.QIHelper._dutProfile = DutProfile.BPP;
            try
            {
                // Both execution and validation run; neither may add a step.
                test.ExecuteTestcase();
                test.ValidateTest();
            }
            finally
            {
                TeldeVio.QIHelper._dutProfile = saved;
            }
            Assert.Equal(TestResult.NA, test.testCase.TestResultObject.TestResult);
            Assert.Empty(test.testCase.TestResultObject.TestList);
        }

        /// <summary>
        /// 6.2.16 12 W power guarantee: a power transfer phase whose load switches were not
        /// captured fails each load step instead of ending the validation in a null reference.
        /// </summary>
        [Fact]
        public void The12WGuaranteeFailsEachLoadStepWhoseSwitchIsMissing()
        {
            List<TeldeVio.iMsg> capture = new List<TeldeVio.iMsg>();
            // Seventy control errors in power transfer, 50 ms apart from 1.00 to 4.45, with no
            // load switch among them.
            for (int i = 0; i < 70; i++)
                capture.Add(Packet(TeldeVio.MsgType.ControlError, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.0 + 0.05 * i));
            QITestResult result = Grade(ComplianceTestEnum.TD_6_2_16_MP_TXPERF_POWGUARANT_12W_TC1, capture);

            // Step matches by ending, so the first name keeps its trailing space and the second
            // its capital O, exactly as the step names are matched.
            foreach (string load in new[] { "240ohms Load ", "120Ohms Load", "12ohms Load" })
            {
                QITestResult step = Step(result, load);
                Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
                Assert.Equal(TestResult.FAIL, step.TestResult);
            }
            // Each failed load step carries into a failed case.
            Assert.Equal(TestResult.FAIL, result.TestResult);
        }

        public static IEnumerable<object[]> PacketsRightAfterTheConfiguration()
        {
            TeldeVio.Phase_Type selection = TeldeVio.Phase_Type.SELECTION;
            // Every case appears twice, first with the value under test and then with another,
            // each paired with the grade it must keep.
            foreach (bool right in new[] { true, false })
            {
                // GRQ/cap: 0x31 passes, 0x32 stays NA.
                yield return new object[] { ComplianceTestEnum.TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_003, selection,
                    Packet(TeldeVio.MsgType.GeneralRequest, TeldeVio.Phase_Type.IDENTIFICATION, 1.050, (int)TeldeVio.MsgDecodedEnum.GENERAL_REQUEST, right ? 0x31 : 0x32),
                    TeldeVio.MsgType.ControlError, "Verify GRQ/cap packet", right ? TestResult.PASS : TestResult.NA };
                // FOD/qf: 0x39 is graded MANUAL, 0x20 FAIL_To_Capture; the WPID/hi row below
                // grades the same way.
                yield return new object[] { ComplianceTestEnum.TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_005, TeldeVio.Phase_Type.Identification,
                    Packet(TeldeVio.MsgType.FODReport_PTX, TeldeVio.Phase_Type.Power_InBand, 1.050, (int)TeldeVio.MsgDecodedEnum.Control_PTX, right ? 0x39 : 0x20),
                    TeldeVio.MsgType.CommonMsgs, "Verify FOD/qf packet", right ? TestResult.MANUAL : TestResult.FAIL_To_Capture };
                yield return new object[] { ComplianceTestEnum.TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_006, TeldeVio.Phase_Type.Identification,
                    Packet(TeldeVio.MsgType.EndPowerTransfer, TeldeVio.Phase_Type.Power_InBand, 1.050, (int)TeldeVio.MsgDecodedEnum.MFGCode_WPID, 2330273, (int)TeldeVio.MsgDecodedEnum.SerialNumber_WPID, right ? 21446 : 21447),
                    TeldeVio.MsgType.CommonMsgs, "Verify WPID/hi packet", right ? TestResult.MANUAL : TestResult.FAIL_To_Capture };
                // The WPID/lo, RP/0 and RP/1 rows grade the right value PASS and the other ERROR.
                yield return new object[] { ComplianceTestEnum.TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_007, TeldeVio.Phase_Type.CFG_To_CNF,
                    Packet(TeldeVio.MsgType.WirelessPowerIDPacketLSB, TeldeVio.Phase_Type.WPT_To_CFG, 1.050, (int)TeldeVio.MsgDecodedEnum.WPID, 2330273, (int)TeldeVio.MsgDecodedEnum.WPID_CRC, right ? 21446 : 21447),
                    TeldeVio.MsgType.ControlError, "Verify WPID/lo packet", right ? TestResult.PASS : TestResult.ERROR };
                yield return new object[] { ComplianceTestEnum.TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_008, TeldeVio.Phase_Type.CFG_To_CNF,
                    Packet(TeldeVio.MsgType.ReceivedPower, TeldeVio.Phase_Type.CFG_To_WPT, 1.050, (int)TeldeVio.MsgDecodedEnum._MODE_, 0, (int)TeldeVio.MsgDecodedEnum.CMDBTYPE, right ? 0x3A12 : 0x3A00),
                    TeldeVio.MsgType.ControlError, "Verify RP/0 packet", right ? TestResult.PASS : TestResult.ERROR };
                yield return new object[] { ComplianceTestEnum.TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_009, TeldeVio.Phase_Type.CFG_To_CNF,
                    Packet(TeldeVio.MsgType.ReceivedPower, TeldeVio.Phase_Type.CFG_To_WPT, 1.050, (int)TeldeVio.MsgDecodedEnum._MODE_, 1, (int)TeldeVio.MsgDecodedEnum.CMDBTYPE, right ? 0x3A12 : 0x3A00),
                    TeldeVio.MsgType.ControlError, "Verify RP/1 packet", right ? TestResult.PASS : TestResult.ERROR };
                // RP/2: the other value gives NOT_TESTED.
                yield return new object[] { ComplianceTestEnum.TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_010, TeldeVio.Phase_Type.CT,
                    Packet(TeldeVio.MsgType.ReceivedPower, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.050, (int)TeldeVio.MsgDecodedEnum._MODE_, 2, (int)TeldeVio.MsgDecodedEnum.ReceiveExpireDelay, right ? 0x3A12 : 0x3A00),
                    TeldeVio.MsgType.Ltt, "Verify RP/2 packet", right ? TestResult.PASS : TestResult.NOT_TESTED };
                // DSR/poll: 0x33 passes, 0x34 stays NA.
                yield return new object[] { ComplianceTestEnum.TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_014, selection,
                    Packet(TeldeVio.MsgType.DataStreamResponse, TeldeVio.Phase_Type.CONFIG, 1.050, (int)TeldeVio.MsgDecodedEnum.DSR, right ? 0x33 : 0x34),
                    TeldeVio.MsgType.ControlError, "Verify DSR/poll packet", right ? TestResult.PASS : TestResult.NA };
            }
        }

        /// <summary>
        /// 8.2.17: the tester's packet comes right after the configuration packet: its step keeps
        /// the grade the packet's value gave it, so a packet with another value is not passed by
        /// its place.
        /// </summary>
        [Theory]
        [MemberData(nameof(PacketsRightAfterTheConfiguration))]
        public void APacketRightAfterTheConfigurationIsGradedByTheValueItCarries(ComplianceTestEnum testCase, TeldeVio.Phase_Type configurationPhase, TeldeVio.QIMsg packet, TeldeVio.MsgType next, string stepName, TestResult expected)
        {
            // The configuration packet carries the fields the cases tell the next packet apart by.
            TeldeVio.MsgDecodedEnum tempEnm = TeldeVio.MsgDecodedEnum.tempEnm, tunedFreq = TeldeVio.MsgDecodedEnum.TUNEDFREQ, coilId = TeldeVio.MsgDecodedEnum.CoilID;
            // The configuration at 1.000, the tester's packet at 1.050, and the row's next packet
            // at 1.100 in the same phase as the tester's packet.
            QITestResult result = Grade(testCase, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.Configuration, configurationPhase, 1.000, (int)tempEnm, 1, (int)tunedFreq, 1, (int)coilId, 1),
                packet,
                Packet(next, packet.phaseType, 1.100) });

            QITestResult step = Step(result, stepName);
            Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            Assert.Equal(expected, step.TestResult);
        }

        /// <summary>
        /// 8.2.2 ILL_032: the tester's ADT/5o packet in negotiation is found, and T_terminate is
        /// graded: passed when the DUT's termination request follows within 28 ms, failed when no
        /// response phase follows.
        /// </summary>
        [Theory]
        [InlineData(true, TestResult.PASS)]
        [InlineData(false, TestResult.FAIL)]
        public void AnAdt5oPacketInNegotiationIsFoundAndTterminateGraded(bool dutTerminates, TestResult expected)
        {
            // The tester's ADT/5o packet is a power transfer update in the v1.3 negotiation phase
            // at 1.000.
            List<TeldeVio.iMsg> capture = new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.PowerTransferUpdate, TeldeVio.Phase_Type.V_1_3_Negotiation, 1.000) };
            if (dutTerminates)
            {
                // The termination request at 1.020 is 20 ms later, within 28 ms, and one more
                // response phase packet follows.
                capture.Add(Packet(TeldeVio.MsgType.V_1_3_Data_TerminationReq, TeldeVio.Phase_Type.CheckForResponse, 1.020));
                capture.Add(Packet(TeldeVio.MsgType.V_1_3_None, TeldeVio.Phase_Type.CheckForResponse, 1.040));
            }
            QITestResult result = Grade(ComplianceTestEnum.TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_032, capture);

            // The ADT 5 odd packet step passes in both rows.
            Assert.Equal(TestResult.PASS, Step(result, "Verify ADT 5 Odd packet")?.TestResult);
            QITestResult terminate = Step(result, "Measure T_terminate");
            Assert.True(terminate != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            Assert.Equal(expected, terminate.TestResult);
        }

        public static IEnumerable<object[]> DetachPhasesWithoutTheirPacket()
        {
            // Short names for the phases the 8.2.2 and 8.2.17 rows use.
            TeldeVio.Phase_Type neg = TeldeVio.Phase_Type.V_1_3_Negotiation, response = TeldeVio.Phase_Type.CheckForResponse, cfgToWpt = TeldeVio.Phase_Type.CFG_To_WPT;
            // A power transfer phase after the FOD/qf packet without the end power transfer packet.
            yield return new object[] { ComplianceTestEnum.TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_005, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.Configuration, TeldeVio.Phase_Type.Identification, 1.000, (int)TeldeVio.MsgDecodedEnum.tempEnm, 1),
                Packet(TeldeVio.MsgType.FODReport_PTX, TeldeVio.Phase_Type.Power_InBand, 1.050, (int)TeldeVio.MsgDecodedEnum.Control_PTX, 0x39),
                Packet(TeldeVio.MsgType.CommonMsgs, TeldeVio.Phase_Type.Power_InBand, 1.100),
                Packet(TeldeVio.MsgType.CommonMsgs, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.150) } };
            // A power control phase after the RP packet without the end power transfer packet.
            foreach (int mode in new[] { 0, 1 })
                yield return new object[] { mode == 0 ? ComplianceTestEnum.TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_008 : ComplianceTestEnum.TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_009, new List<TeldeVio.iMsg> {
                    Packet(TeldeVio.MsgType.Configuration, TeldeVio.Phase_Type.CFG_To_CNF, 1.000, (int)TeldeVio.MsgDecodedEnum.TUNEDFREQ, 1),
                    Packet(TeldeVio.MsgType.ReceivedPower, cfgToWpt, 1.050, (int)TeldeVio.MsgDecodedEnum._MODE_, mode, (int)TeldeVio.MsgDecodedEnum.CMDBTYPE, 0x3A12),
                    Packet(TeldeVio.MsgType.ControlError, cfgToWpt, 1.100),
                    Packet(TeldeVio.MsgType.ControlError, TeldeVio.Phase_Type.PMC, 1.150) } };
            // A response phase after the tester's packet without the termination request.
            yield return new object[] { ComplianceTestEnum.TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_028, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.SignalStrength, TeldeVio.Phase_Type.Ping_Phase, 0.900),
                Packet(TeldeVio.MsgType.V_1_3_Data_ConfigPwr, neg, 1.000),
                Packet(TeldeVio.MsgType.V_1_3_None, response, 1.050) } };
            // The ADT/5o row: the response phase holds only a V_1_3_None packet.
            yield return new object[] { ComplianceTestEnum.TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_032, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.PowerTransferUpdate, neg, 1.000),
                Packet(TeldeVio.MsgType.V_1_3_None, response, 1.050) } };
            // 8.3.5: a FOD phase after the tester's SS packet without the charge/operating-point packet.
            yield return new object[] { ComplianceTestEnum.TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_001, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.ControlError, TeldeVio.Phase_Type.Negotiate, 1.000),
                Packet(TeldeVio.MsgType.PowerControl, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.050),
                Packet(TeldeVio.MsgType.SignalStrength, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.100, (int)TeldeVio.MsgDecodedEnum.SignalStrength, 0xE2),
                Packet(TeldeVio.MsgType.PowerControl, TeldeVio.Phase_Type.FOD, 1.150) } };
            // 8.3.5: a Good phase after the tester's DSR or ADC packet without the detach packet.
            foreach (TeldeVio.MsgType tester in new[] { TeldeVio.MsgType.DataStreamResponse, TeldeVio.MsgType.AuxiliaryDataControl })
                yield return new object[] { tester == TeldeVio.MsgType.DataStreamResponse ? ComplianceTestEnum.TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_005 : ComplianceTestEnum.TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_008, new List<TeldeVio.iMsg> {
                    Packet(tester, TeldeVio.Phase_Type.Negotiation_Phase, 1.000),
                    Packet(TeldeVio.MsgType.ControlError, TeldeVio.Phase_Type.Good, 1.050) } };
            // 8.3.5: a power phase after the tester's ADT packet without the power-control ready packet.
            foreach (TeldeVio.MsgType tester in new[] { TeldeVio.MsgType.ADT_1e, TeldeVio.MsgType.ADT_1o })
                yield return new object[] { tester == TeldeVio.MsgType.ADT_1e ? ComplianceTestEnum.TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_006 : ComplianceTestEnum.TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_007, new List<TeldeVio.iMsg> {
                    Packet(TeldeVio.MsgType.UNDEFINED, TeldeVio.Phase_Type.S03_NEG, 0.950),
                    Packet(tester, TeldeVio.Phase_Type.S03_NEG, 1.000),
                    Packet(TeldeVio.MsgType.UNDEFINED, TeldeVio.Phase_Type.S04_POW_TELDENO, 1.050) } };
            // 8.3.5: a power transfer phase after the tester's ADT/5e or ADT/5o packet without the configuration packet.
            yield return new object[] { ComplianceTestEnum.TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_016, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.ADT_56, TeldeVio.Phase_Type.ContinuousOpMonitoring, 1.000),
                Packet(TeldeVio.MsgType.ControlError, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.050) } };
            yield return new object[] { ComplianceTestEnum.TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_017, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.ADT_5o, TeldeVio.Phase_Type.ContinuousOpMonitoring, 1.000),
                Packet(TeldeVio.MsgType.ControlError, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.050) } };
        }

        /// <summary>
        /// 8.2.17, 8.2.2 and 8.3.5: the phase after the tester's packet holds no packet of the DUT
        /// ending power transfer: T_terminate is graded as failed, as without that phase.
        /// </summary>
        [Theory]
        [MemberData(nameof(DetachPhasesWithoutTheirPacket))]
        public void TTerminateFailsWhenThePhaseAfterTheTestersPacketLacksTheDetachPacket(ComplianceTestEnum test, List<TeldeVio.iMsg> capture)
        {
            // Every row must report the step, and grade it FAIL.
            QITestResult result = Grade(test, capture);
            QITestResult step = Step(result, "Measure T_terminate");
            Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            Assert.Equal(TestResult.FAIL, step.TestResult);
        }

        public static IEnumerable<object[]> ConfigurationPhaseCaptures()
        {
            TeldeVio.Phase_Type cfg = TeldeVio.Phase_Type.Identification_and_Configuration;
            int ext = (int)TeldeVio.MsgDecodedEnum.Ext;
            // Each row starts with an identification carrying Ext 1; all but ILL_030 use the
            // identification and configuration phase, ILL_030 the ID and config phases.
            yield return new object[] { ComplianceTestEnum.TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_003, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.Identification, cfg, 1.000, ext, 1),
                Packet((TeldeVio.MsgType)0x7F13, cfg, 1.030),
                Packet(TeldeVio.MsgType.EndPowerTransfer, TeldeVio.Phase_Type.DEMODULATION, 1.050, (int)TeldeVio.MsgDecodedEnum.E_PWR_EPT_Reason, 0) } };
            yield return new object[] { ComplianceTestEnum.TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_006, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.Identification, cfg, 1.000, ext, 1),
                Packet(TeldeVio.MsgType.ReceivedPower, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.050),
                Packet(TeldeVio.MsgType.PowerControlHoldOff, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.080, (int)TeldeVio.MsgDecodedEnum.PowerControlHoldTime, 0xA) } };
            yield return new object[] { ComplianceTestEnum.TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_020, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.Identification, cfg, 1.000, ext, 1),
                Packet(TeldeVio.MsgType.IX_FC, cfg, 1.030),
                Packet(TeldeVio.MsgType.Prop_2o, cfg, 1.050) } };
            yield return new object[] { ComplianceTestEnum.TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_023, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.Identification, cfg, 1.000, ext, 1),
                Packet(TeldeVio.MsgType.IX_FC, cfg, 1.030),
                Packet(TeldeVio.MsgType.ADT_3o, TeldeVio.Phase_Type.Readiness, 1.050) } };
            yield return new object[] { ComplianceTestEnum.TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_030, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.Identification, TeldeVio.Phase_Type.ID_phase, 1.000, ext, 1),
                Packet(TeldeVio.MsgType.WirelessPowerIDPacketLSB, TeldeVio.Phase_Type.Config_phase, 1.050,
                    (int)TeldeVio.MsgDecodedEnum.Power_Transmitter_Manufacturer_Code, 0x238EA1, (int)TeldeVio.MsgDecodedEnum.CRC, 0x53C6) } };
            yield return new object[] { ComplianceTestEnum.TD_8_2_7_TEST_PTX_CPX_CFG_S03_XID_001, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.Identification, cfg, 1.000, ext, 1),
                Packet(TeldeVio.MsgType.ExtendedIdentificationPacket, cfg, 1.030),
                Packet(TeldeVio.MsgType.Configuration, cfg, 1.060) } };
        }

        /// <summary>
        /// 8.2.6 and 8.2.7: the tester's packets of the configuration phase (identification with
        /// the Ext bit set, then the illegal packet, XID or configuration) are found in the
        /// configuration phase, not looked for in a power transfer or negotiation phase, so the
        /// Ext bit step is graded on the identification packet.
        /// </summary>
        [Theory]
        [MemberData(nameof(ConfigurationPhaseCaptures))]
        public void TheExtBitStepReadsTheIdentificationPacketOfTheConfigurationPhase(ComplianceTestEnum test, List<TeldeVio.iMsg> capture)
        {
            // Every row passes the Ext bit step.
            QITestResult result = Grade(test, capture);
            QITestResult step = Step(result, "Verify Ext bit field");
            Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            Assert.Equal(TestResult.PASS, step.TestResult);
        }

        /// <summary>
        /// 8.3.30 GRQ_008: the tester's GRQ for an unsupported proprietary packet, right after its
        /// SRQ/rpr: the BSUT's RPR (SAID invalid) reply passes the response step, another reply
        /// fails it.
        /// </summary>
        [Theory]
        [InlineData(TeldeVio.MsgType.RPR, TestResult.PASS)]
        [InlineData(TeldeVio.MsgType.PropRsvd1, TestResult.FAIL)]
        public void TheGrqForAnUnsupportedProprietaryPacketExpectsAnRprReply(TeldeVio.MsgType reply, TestResult expected)
        {
            TeldeVio.Phase_Type neg = TeldeVio.Phase_Type.V_1_3_Negotiation;
            // RPR with RequestedMessage 0x02 at 1.000 as the SRQ/rpr, the GRQ with SAID 0 50 ms
            // later, and the row's reply at 1.070.
            List<TeldeVio.iMsg> capture = new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.RPR, neg, 1.000, (int)TeldeVio.MsgDecodedEnum.RequestedMessage, 0x02),
                Packet(TeldeVio.MsgType.GeneralRequest, neg, 1.050, (int)TeldeVio.MsgDecodedEnum.SAID, 0x00),
                Packet(reply, neg, 1.070) };
            ((TeldeVio.QIMsg)capture[0]).msgCategory = TeldeVio.MsgCategory.AckNack;
            ((TeldeVio.QIMsg)capture[2]).msgCategory = TeldeVio.MsgCategory.ResponseType_2;
            QITestResult result = Grade(ComplianceTestEnum.TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_008, capture);

            QITestResult step = Step(result, "Verify Response of GRQ/Prop packet");
            Assert.True(step != null, string.Join(" | ", result.TestList.Select(x => x.TestName)));
            // An RPR reply passes; a reserved proprietary reply fails.
            Assert.Equal(expected, step.TestResult);
        }

        /// <summary>
        /// 8.2.2 ILL_048: the tester's reserved packet in the main power transfer phase is found
        /// there, and T_terminate is graded from the DUT's end power transfer that follows it.
        /// </summary>
        [Fact]
        public void AReservedPacketInThePowerTransferPhaseIsFoundAndTterminateGraded()
        {
            // The hook given to Grade writes the private randomPacket field by reflection; if that
            // field is renamed, GetField returns null and the hook throws.
            TeldeVio.Phase_Type pt = TeldeVio.Phase_Type.Power_Transfer_Phase;
            // Each phase carries the Illegal_packets marker that the case's phase lookups ask for.
            QITestResult result = Grade(ComplianceTestEnum.TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_048, new List<TeldeVio.iMsg> {
                Packet(TeldeVio.MsgType.ControlError, pt, 1.000),
                Packet(TeldeVio.MsgType.Illegal_packets, pt, 1.050),
                Packet(TeldeVio.MsgType.Reserved_E4, pt, 1.060),
                Packet(TeldeVio.MsgType.Illegal_packets, TeldeVio.Phase_Type.Termination, 1.070),
                Packet(TeldeVio.MsgType.EndPowerTransfer, TeldeVio.Phase_Type.Termination, 1.080) },
                // The reserved type that ExecuteTestcase drew and sent.
                test => test.GetType().GetField("randomPacket", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .SetValue(test, new List<TeldeVio.MsgType> { TeldeVio.MsgType.Reserved_E4 }));

            // The null-conditional turns a step left out into a null that fails against PASS.
            Assert.Equal(TestResult.PASS, Step(result, "Verify Reserved packet")?.TestResult);
            Assert.Equal(TestResult.PASS, Step(result, "Measure T_terminate")?.TestResult);
        }
    }
}
