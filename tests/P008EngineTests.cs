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
    public class P008EngineTests
    {
        private static readonly object m_Lock = new object();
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
                    FWAppObj.FWHost = new Host("");
                    ModuleHelper.Initialize(FWAppObj.FWHost);
                    m_TesterComm = QI_TesterCommCfg.GetTesterCommCfgObject(true);
                }
            }
        }

        public static IEnumerable<object[]> Tables()
        {
            yield return new object[] { "C3Tests" };
            yield return new object[] { "C3Tests_V1_3" };
            yield return new object[] { "C3Tests_V1_3_3" };
            yield return new object[] { "PpdeTests" };
            yield return new object[] { "Ppde_2_0Tests" };
        }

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
            List<TestCaseDetails> rows = GetTable(table).SelectMany(x => x.Value).ToList();
            Assert.NotEmpty(rows);

            Type[] types = typeof(ModuleHelper).Assembly.GetTypes();
            foreach (TestCaseDetails row in rows)
            {
                // The engines look the class up exactly like this.
                Type type = types.FirstOrDefault(t => t.Name == row.TestCaseEnum.ToString());
                Assert.True(type != null, row.TestCaseEnum + " has no class");
                Assert.True(typeof(iTestCase).IsAssignableFrom(type), type.Name + " is no test case");
                Assert.Equal(row.TestCaseEnum.ToString(), row.TestId);
                Assert.Equal(EnumHelper.GetEnumDescription(row.TestCaseEnum), row.DisplayName);
            }
            Assert.Equal(rows.Count, rows.Select(x => x.DisplayName).Distinct().Count());
        }

        [Fact]
        public void TablesTogetherListEveryBuiltTestCaseClassOnce()
        {
            CreateEngine();
            List<string> listed = Tables().SelectMany(t => GetTable((string)t[0]).SelectMany(x => x.Value))
                .Select(x => x.TestCaseEnum.ToString()).ToList();
            List<string> classes = typeof(ModuleHelper).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(iTestCase).IsAssignableFrom(t)).Select(t => t.Name).ToList();

            Assert.Equal(listed.Count, listed.Distinct().Count());
            Assert.Equal(classes.OrderBy(x => x), listed.OrderBy(x => x));
        }

        [Fact]
        public void EachTableIsKeyedByModesItsEngineIsChosenFor()
        {
            CreateEngine();
            // QI_Engine.RunSelectedTestCases picks the engine from the range the key falls in.
            Assert.All(ModuleHelper.Get_All_C3Tests(true).Keys, k => Assert.InRange(k, QIAppMode.LPP, QIAppMode.EPP));
            Assert.All(ModuleHelper.Get_All_C3Tests_V1_3(true).Keys, k => Assert.InRange(k, QIAppMode.BrivatraMoi, QIAppMode.Brivatra_1_3_COMMON));
            Assert.All(ModuleHelper.Get_All_C3Tests_V1_3_3(true).Keys, k => Assert.InRange(k, QIAppMode.Brivatra_Main_Resonance, QIAppMode.Brivatra_Hight_freq_disturb));
            Assert.All(ModuleHelper.Get_All_PpdeTests(true).Keys, k => Assert.Equal(QIAppMode.Quavilor_PPDE, k));
            Assert.All(ModuleHelper.Get_All_Ppde_2_0Tests(true).Keys, k => Assert.Equal(QIAppMode.Quavilor_PPDE_2_0, k));
        }

        [Fact]
        public void V13TestsAreGroupedByTheirSpecificationChapter()
        {
            CreateEngine();
            List<TestCaseDetails> v13 = ModuleHelper.Get_All_C3Tests_V1_3(true).SelectMany(x => x.Value).ToList();
            Dictionary<V13_CTS_TestGroup, List<TestCaseDetails>> groups = ModuleHelper.filterV13Testcases(v13);

            Assert.Equal(v13.Count, groups.Sum(x => x.Value.Count));
            foreach (TestCaseDetails test in groups[V13_CTS_TestGroup.TD_8_1])
                Assert.StartsWith("TD_8_1_", test.TestCaseEnum.ToString());
            Assert.DoesNotContain(groups, x => x.Value.Count == 0);
        }

        [Fact]
        public void ScopeDependentTestsKeepTheNumbersTheEngineChecks()
        {
            // QI_Engine asks for the scope when a selected test has a value from 163 to 166.
            foreach (int value in new[] { 163, 164, 165, 166 })
            {
                if (Enum.IsDefined(typeof(ComplianceTestEnum), value))
                    Assert.Contains("Frequency_Modulation", ((ComplianceTestEnum)value).ToString());
            }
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
            Assert.Equal(TestResult.PASS, parent.TestResult);
            parent.AddTest(bad);
            parent.AddTest(ok);
            Assert.Equal(TestResult.FAIL, parent.TestResult);
        }

        [Fact]
        public void MappingAResultToAPacketSetsItsMarkers()
        {
            QITestResult result = new QITestResult("step", 1);
            ModuleHelper.Map_TestResult_Index_Timing(result, 42, 1.25, 1.5);
            Assert.Equal(42, result.ProtCaptureIndex);
            Assert.Equal(1.25, result.dStartCapTime);
            Assert.Equal(1.5, result.dStopCapTime);
        }

        [Fact]
        public void TimesAreShownInTheUnitAskedForOrTheOneThatSuitsThem()
        {
            Assert.Equal("12.3 ms", ModuleHelper.FormatTime(0.0123));
            Assert.Equal("0.5 s", ModuleHelper.FormatTime(0.5, Units.SECONDS));
            Assert.Equal("250 us", ModuleHelper.FormatTime(0.00025, Units.MICRO));
            Assert.Equal("2nd", ModuleHelper.nthDescription(2));
            Assert.Equal("11th", ModuleHelper.nthDescription(11));
        }
        private static TestCaseDetails BuildResultSet()
        {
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
            string dir = Path.Combine(Path.GetTempPath(), "p008-report-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                new BRIVATRA_Report_Module().GenerateTestHTML_Report("2026-01-01 10:00:00", dir, test, new List<TeldeVio.iMsg>());
                string html = File.ReadAllText(Path.Combine(dir, "OTHERS_Report.html"));
                // An enum value with several names prints as one of them, so the test asks for it.
                Assert.Contains("Verify ping: " + TestResult.PASS, html);
                Assert.Contains("Verify T_terminate: " + TestResult.FAIL, html);
                Assert.Contains("href=#Packet7", html);
                Assert.Contains("Tterminate 31 ms", html);
            }
            finally
            {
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
            List<TestCaseDetails> saved = ModuleHelper.AllSelectedTestCases;
            try
            {
                ModuleHelper.AllSelectedTestCases = new List<TestCaseDetails> { test };
                BRIVATRA_Report_Module report = new BRIVATRA_Report_Module { m_SelectCSV = true, StrManufactureTxt = "Acme", StrModalNoTxt = "Q-1" };
                report.GenerateCSV_Report("20260101", dir);
                string[] lines = File.ReadAllLines(report.mFileNameCSVSummary);
                Assert.Contains("1,SAMPLE_TEST,Sample test," + TestResult.FAIL, lines);
                Assert.Contains(",,Verify T_terminate," + TestResult.FAIL, lines);
            }
            finally
            {
                ModuleHelper.AllSelectedTestCases = saved;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TheUnsupportedProprietaryPacketIsTheOneTheConfigurationLeavesOut()
        {
            CreateEngine();
            // As the QI configuration lists the DUT's proprietary packets: all but 0x68.
            List<string> supported = new[] { "0x18", "0x19", "0x28", "0x29", "0x38", "0x48", "0x58", "0x78", "0x84", "0xA4", "0xC4", "0xE2" }
                .Select(h => "Prop " + h).ToList();
            Assert.Equal(TeldeVio.MsgType.Proprietary_0x68, m_TesterComm.objhelper.getUnsupportedPropPacket(supported));
        }

        /// <summary>
        /// A capture as the 5.4.6 and 5.4.7 cases see it: a power transfer phase (the tester's End
        /// Power Transfer packet among the DUT's packets), then the selection phase that follows.
        /// </summary>
        private static List<TeldeVio.iMsg> EndPowerCapture(int eptCode, bool withEpt, bool withFodStatus)
        {
            List<TeldeVio.iMsg> msgs = new List<TeldeVio.iMsg>();
            Action<TeldeVio.MsgType, TeldeVio.Phase_Type, double> add = (type, phase, start) =>
            {
                TeldeVio.QIMsg m = new TeldeVio.QIMsg { msgType = type, phaseType = phase, dStartTime = start, dStopTime = start + 0.01, GlobalPktIndex = msgs.Count };
                if (type == TeldeVio.MsgType.MSR_MSG_EPT)
                    m.iMsgElements.Add(new TeldeVio.QIMsgElement { msgDecoded = TeldeVio.MsgDecodedEnum.EndPowerTransferCode, ParamValue = eptCode, DecodedVal = eptCode });
                msgs.Add(m);
            };
            for (int i = 0; i < 4; i++)
                add(TeldeVio.MsgType.MSR_MSG_PRU_STATIC, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.0 + 0.1 * i);
            add(withEpt ? TeldeVio.MsgType.MSR_MSG_EPT : TeldeVio.MsgType.MSR_MSG_PRU_STATIC, TeldeVio.Phase_Type.Power_Transfer_Phase, 1.5);
            add(TeldeVio.MsgType.MSR_MSG_PRU_STATIC, TeldeVio.Phase_Type.SELECTION_PHASE, 2.0);
            if (withFodStatus)
                add(TeldeVio.MsgType.MSR_MSG_FOD_STATUS, TeldeVio.Phase_Type.SELECTION_PHASE, 2.1);
            return msgs;
        }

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
            int[] codes = { 1, 2 };
            string[] steps = { "Verify Tcomplete", "Verify Tfault" };
            for (int i = 0; i < cases.Length; i++)
            {
                iTestCase test = cases[i];
                test.ObjComm = m_TesterComm;
                test.testCase = new TestCaseDetails(ComplianceTestEnum.OTHERS, "End power", TestGroup.NONE, "END_POWER");
                test.qIvalidationhelpers = new List<QIvalidationhelper> { new QIvalidationhelper(EndPowerCapture(codes[i], withEpt, withFodStatus)) };
                test.ValidateTest();

                QITestResult step = test.testCase.TestResultObject.TestList.SingleOrDefault(x => x.TestName.Contains(steps[i]));
                Assert.True(step != null, test.GetType().Name + " reports no step " + steps[i]);
                Assert.Equal(TestResult.ERROR, step.TestResult);
                Assert.Contains("could not terminate Power", step.TestDesc);
            }
        }
    }
}
