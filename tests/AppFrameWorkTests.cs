/*
 * Exercises the framework's property bag, results tables, enum helpers, waveform files, real-time
 * data lookups, status window and remote command server through xUnit facts. Most facts first make
 * sure the one shared Host in FWAppObj.FWHost exists, because objects such as the property bag
 * read state the host sets up, so the host has to come before them. Facts that write files use a
 * fresh folder from NewTempFolder, so their files never collide. Facts that replace the property
 * bag's static tables run inside KeepingTheProgramsProperties, which puts the original tables back
 * by reflection when they finish.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using AppFrameWork;
using Xunit;

namespace Tests
{
    public class AppFrameWorkTests
    {
        /// <summary>
        /// Makes a uniquely named folder under the system temp path; the GUID in "N" format (32 hex
        /// digits, no dashes) keeps runs and facts apart. The path comes back with a trailing
        /// separator, so callers can append a file name directly, as in folder + "Packets.tbl".
        /// </summary>
        private static string NewTempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "AppFrameWork_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Builds the Host lazily. The first caller creates it and stores it in the static
        /// FWAppObj.FWHost, and every later caller gets that same instance. The host therefore
        /// lives for the whole test run and is shared with other classes that read the field.
        /// </summary>
        private static Host GetHost()
        {
            if (FWAppObj.FWHost == null)
                FWAppObj.FWHost = new Host();
            return FWAppObj.FWHost;
        }

        /// <summary>A new bag replaces the static tables the program's bag shares; the test puts
        /// the program's tables back, so the other test classes keep their properties.</summary>
        private static void KeepingTheProgramsProperties(Action test)
        {
            // Both private static tables are found by name. If either field were renamed, GetField
            // would give null and GetValue would throw before the test body runs.
            FieldInfo[] tables = { typeof(PropertyBag).GetField("_mProperties", BindingFlags.NonPublic | BindingFlags.Static),
                                   typeof(PropertyBag).GetField("_mReadOnlyProperties", BindingFlags.NonPublic | BindingFlags.Static) };
            object[] saved = { tables[0].GetValue(null), tables[1].GetValue(null) };
            // The finally block restores the tables even when an assertion inside the test throws,
            // so a failing fact does not leave the other classes with replaced properties.
            try
            {
                test();
            }
            finally
            {
                tables[0].SetValue(null, saved[0]);
                tables[1].SetValue(null, saved[1]);
            }
        }

        [Fact]
        public void PropertyBagSavesAndLoadsItsJsonFile() => KeepingTheProgramsProperties(() =>
        {
            // The bag's tables are static and a new Host resets them: the Host is made first.
            GetHost();
            string folder = NewTempFolder();
            PropertyBag bag = new PropertyBag(folder);
            // The first bag loads from an empty folder, then adds and updates values. The second
            // bag reads them back from the same folder, so the fact relies on AddProperty and
            // UpdateProperty reaching the JSON file with no separate save call.
            bag._LoadProperyFile();
            bag.AddProperty(PropertyItem.RG_Manufacturer, typeof(string), "ACME", "");
            bag.AddProperty(PropertyItem.WRITE_TIME_DELAY, typeof(int), 250, 0);
            // An enum-typed value checks that the file round-trips a DutProfile, not only strings
            // and numbers.
            bag.AddProperty(PropertyItem.TC_QI_Configuration, typeof(DutProfile), DutProfile.EPP, DutProfile.BPP);
            bag.UpdateProperty(PropertyItem.WRITE_TIME_DELAY, 300);

            PropertyBag reloaded = new PropertyBag(folder);
            // Registering TC_QI_Configuration as BPP before loading means the EPP asserted below
            // can only come from the file, so a load run after AddProperty lets the file's value
            // replace the registered one.
            reloaded.AddProperty(PropertyItem.TC_QI_Configuration, typeof(DutProfile), DutProfile.BPP, DutProfile.BPP);
            reloaded._LoadProperyFile();

            Assert.Equal("ACME", reloaded.GetPropertyValue(PropertyItem.RG_Manufacturer));
            // The result is 300, not 250, because the update made after the add is what the file
            // holds.
            Assert.Equal(300, reloaded.GetPropertyValue(PropertyItem.WRITE_TIME_DELAY));
            Assert.Equal(DutProfile.EPP, reloaded.GetPropertyValue(PropertyItem.TC_QI_Configuration));
        });

        [Fact]
        public void UpdatingAPropertyWithAnotherTypeIsRefused() => KeepingTheProgramsProperties(() =>
        {
            GetHost();
            PropertyBag bag = new PropertyBag(NewTempFolder());
            bag._LoadProperyFile();
            bag.AddProperty(PropertyItem.READ_TIME_DELAY, typeof(double), 1.5, 0.0);

            // READ_TIME_DELAY was added as a double, so the int 2 is refused. Assert.Throws
            // matches the exact type, so a derived exception type would fail this check.
            Assert.Throws<Exception>(() => bag.UpdateProperty(PropertyItem.READ_TIME_DELAY, 2));
            // RG_Remarks was never added to this bag's fresh tables, so reading it throws instead
            // of giving a value.
            Assert.Throws<Exception>(() => bag.GetPropertyValue(PropertyItem.RG_Remarks));
        });

        /// <summary>Calibration code finds a parameter's setter and getter by their key and
        /// "Set"/"Get" tag: each tagged setter returns nothing, each tagged getter the value.</summary>
        [Fact]
        public void BertScopeCalibrationTagsNameSettersSetAndGettersGet()
        {
            // A tag is wrong when its access is "Set" but the method returns a value, or when it
            // is anything else and the method returns void. Every mismatch is collected with its
            // key, access and method name, so a failure lists them all at once.
            var wrong = new System.Collections.Generic.List<string>();
            foreach (MethodInfo method in typeof(IBertScope).GetMethods())
                foreach (RxCalParamAttribute param in method.GetCustomAttributes(typeof(RxCalParamAttribute), false))
                    if ((param.Access == "Set") != (method.ReturnType == typeof(void)))
                        wrong.Add(param.Key + " " + param.Access + ": " + method.Name);
            Assert.Empty(wrong);
        }

        /// <summary>A module's remote handler: the static SendCommand that takes the command,
        /// beside another SendCommand of the module.</summary>
        public static class RemoteEchoModule
        {
            /// <summary>
            /// Answers with the number of items in the command's list. The fact sends two items, so
            /// the expected reply is "Echo 2".
            /// </summary>
            public static string SendCommand(AppFrameWork.TCPIPServer.TCPIPCommand command) => "Echo " + command.Command.Count;
            /// <summary>
            /// With this overload beside it, the fact only passes if the server calls the
            /// SendCommand whose parameter is a TCPIPCommand.
            /// </summary>
            public static string SendCommand(string text) => text;
        }

        [Fact]
        public void RemoteServerHandsAModuleCommandToItsHandler()
        {
            GetHost();
            // Port 53355 is a fixed literal, shared with the client below, so it must be free on
            // loopback while this fact runs.
            var server = new AppFrameWork.TCPIPServer.FWTCPIPServer("127.0.0.1", 53355);
            server.StartServer();
            try
            {
                var command = new AppFrameWork.TCPIPServer.TCPIPCommand { Command = new System.Collections.Generic.List<object> { "Tests.RemoteEchoModule", "Run" } };
                using (var client = new System.Net.Sockets.TcpClient("127.0.0.1", 53355))
                {
                    // The request is serialized with TCPIPCommand's own SerializeCommand, the
                    // format the server parses.
                    byte[] request = System.Text.Encoding.UTF8.GetBytes(AppFrameWork.TCPIPServer.TCPIPCommand.SerializeCommand(command));
                    client.GetStream().Write(request, 0, request.Length);
                    // ReadToEnd returns only when the server closes the connection. The 10-second
                    // receive timeout bounds the wait if no answer comes.
                    client.ReceiveTimeout = 10000;
                    Assert.Equal("Echo 2", new StreamReader(client.GetStream()).ReadToEnd());
                }
            }
            finally
            {
                // Closing in finally frees the fixed port even when the assertion fails.
                server.CloseServerThread();
            }
        }

        [Fact]
        public void EnumHelperReadsTheCoilAttributes()
        {
            // Each getter returns the value attached to the CoilType member as text, exactly as
            // stored: units stay in "60ohms" and the colon stays in "150:175".
            Assert.Equal("12", EnumHelper.GetCoilVoltageFromEnum(CoilType.TPR_MP1B));
            Assert.Equal("60ohms", EnumHelper.GetCoilModulationFromEnum(CoilType.TPR_MP1B));
            Assert.Equal("96", EnumHelper.GetCoilLoadFromEnum(CoilType.TPR_MP1B));
            Assert.Equal("9.6", EnumHelper.GetPTPhaseLoadFromEnum(CoilType.TPR_MP1B));
            Assert.Equal("150:175", EnumHelper.GetRpOffsetFromEnum(CoilType.TPR_1F));
            // A coil without them gives null.
            Assert.Null(EnumHelper.GetCoilVoltageFromEnum(CoilType.TPR_2));
            // GetEnumFromDescription maps a description back to its member. It works both as an
            // extension call and, like GetEnumDescription, as a static call.
            Assert.Equal(CoilType.TPR_THERMAL_15W, "TPR_THERMAL_15W".GetEnumFromDescription<CoilType>());
            Assert.Equal("Quavilor PPDE V1.1", EnumHelper.GetEnumDescription(QIAppMode.Quavilor_PPDE));
            Assert.Equal("PASS", TestResult.PASS.GetEnumDescription());
        }

        [Fact]
        public void AppModeGroupsFallInsideTheRangesTheEngineRoutesOn()
        {
            // Each group of application modes must sit between its bounding members. InRange
            // compares the enum values by their underlying numbers and includes both ends.
            foreach (QIAppMode mode in new[] { QIAppMode.APP_MOI_CERTIFIED_MODE, QIAppMode.APP_MOI_1_2_4_PTRX_BEACON_MODE, QIAppMode.APP_ALL_V1_2_Only_1F_TX })
                Assert.InRange(mode, QIAppMode.LPP, QIAppMode.EPP);
            foreach (QIAppMode mode in new[] { QIAppMode.APP_PTC_1_3_ALL_MODE, QIAppMode.APP_CTS_V1_3_BPP, QIAppMode.APP_CTS_V1_3_EPP, QIAppMode.APP_CTS_V1_3_COMMON })
                Assert.InRange(mode, QIAppMode.BrivatraMoi, QIAppMode.Brivatra_1_3_COMMON);
            foreach (QIAppMode mode in new[] { QIAppMode.APP_STATIC_LD_1_3_ALL_MODE, QIAppMode.APP_STATIC_LD_1_3_BPP, QIAppMode.APP_STATIC_LD_1_3_COMMON })
                Assert.InRange(mode, QIAppMode.Brivatra_Main_Resonance, QIAppMode.Brivatra_Hight_freq_disturb);
            // The five certifications offered to the user are the values 1 to 15.
            foreach (QIAppMode mode in new[] { QIAppMode.V_1_2_4, QIAppMode.V_1_3, QIAppMode.V_1_3_3, QIAppMode.Quavilor_PPDE, QIAppMode.Quavilor_PPDE_2_0 })
                Assert.InRange((int)mode, 1, 15);
        }

        /// <summary>
        /// ToString, JSON and Enum.GetName print one name of a value, whichever the runtime picks:
        /// every value of the parts' enums has one name, but for the first commit's own alias.
        /// </summary>
        [Fact]
        public void EveryEnumValueHasOneName()
        {
            // An entry must equal the text the check builds: the type's full name, ": ", then the
            // names sharing a value in declaration order. An alias is excused only in exactly that
            // form.
            string[] firstCommitAliases = { "QiDataModel.SupportedPowerProfile: NONE, BPP_Only" };
            var shared = new System.Collections.Generic.List<string>();
            foreach (Assembly part in new[] { typeof(Host).Assembly, typeof(C3WebApp.Helpers.ControllerHelper).Assembly,
                typeof(PacketModuleLib.SpecificRequestFieldV1_3).Assembly, typeof(MiveFen.EthernetConnectionState).Assembly,
                typeof(PelvoTec.DataStore).Assembly, typeof(TelroTra.Qi_Controller).Assembly, typeof(TeldeVio.MsgType).Assembly,
                typeof(QiDataModel.ModuleHelper).Assembly })
            {
                Type[] types;
                // GetTypes throws when some types cannot load. The exception's Types array still
                // holds the ones that did, with nulls in place of the others, and the loop skips
                // those nulls.
                try { types = part.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type type in types)
                {
                    if (type == null || !type.IsEnum)
                        continue;
                    var byValue = new System.Collections.Generic.Dictionary<string, string>();
                    // An enum's public static fields are exactly its members; the instance field
                    // holding the value is left out by the Static flag.
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        // GetRawConstantValue gives the underlying number. Turning it into a
                        // string lets enums of any underlying type share one dictionary keyed by
                        // value.
                        string value = Convert.ToString(field.GetRawConstantValue());
                        // Names sharing a value are joined in field order; for example, members A
                        // = 1 and B = 1 give "A, B".
                        byValue[value] = byValue.ContainsKey(value) ? byValue[value] + ", " + field.Name : field.Name;
                    }
                    foreach (string names in byValue.Values)
                        if (names.Contains(",") && Array.IndexOf(firstCommitAliases, type.FullName + ": " + names) < 0)
                            shared.Add(type.FullName + ": " + names);
                }
            }
            Assert.Empty(shared);
        }

        [Fact]
        public void ResultsKeeperKeepsTablesAndTheirRows()
        {
            string folder = NewTempFolder();
            ResultsKeeper keeper = new ResultsKeeper(null);
            ResultsTable table = new ResultsTable("Packets", "Packet List", null, false, 0);
            // RefFileName decides where the table's rows are kept, so the read-back below finds
            // them in the temp folder.
            table.RefFileName = folder + "Packets.tbl";
            keeper.AddTable(table);
            // AddTableColumnMetaData gives true for a table the keeper holds and false for an
            // unknown name, as NoSuchTable shows.
            Assert.True(keeper.AddTableColumnMetaData("Packets", new ResultsColumnMetaData("Index", "Index", true, false, ResultsTableField.DOUBLE, 20)));
            Assert.True(keeper.AddTableColumnMetaData("Packets", new ResultsColumnMetaData("Header", "Header", true, false, ResultsTableField.STRING)));
            Assert.False(keeper.AddTableColumnMetaData("NoSuchTable", new ResultsColumnMetaData("X", "X", true, false, ResultsTableField.STRING)));

            IResultsTable packets = keeper.GetTable("Packets");
            // Row values follow the column order added above: Index, then Header.
            packets.AddRowData(new ArrayList { 0, "0x01" });
            packets.AddRowData(new ArrayList { 1, "0x51" });

            Assert.Equal(2, packets.GetTotalRows());
            // GetTableRow is zero-based, so row 1 is the second row added.
            Assert.Equal("0x51", keeper.GetTable("Packets").GetTableRow(1)[1]);
            Assert.Null(keeper.GetTable("Unknown"));

            // ClearResults drops the tables from the keeper, but their rows are already in
            // Packets.tbl. A table opened from that path therefore still sees both rows, in the
            // order they were added.
            keeper.ClearResults();
            Assert.Null(keeper.GetTable("Packets"));
            ResultsTable readBack = new ResultsTable(folder + "Packets.tbl", "Packets", null, true, 0);
            Assert.Equal(2, readBack.GetTotalRows());
            Assert.Equal("0x01", readBack.GetTableRow(0)[1]);
        }

        [Fact]
        public void WaveformFileIsWrittenAndReadBackThroughTheFactory()
        {
            Host host = GetHost();
            string path = NewTempFolder() + "capture.gwfm";
            BRIVATRAWfm writer = new BRIVATRAWfm(path, true, BRIVATRAWfmType.ScopeWaveForm);
            // Channel 11 is a temperature channel: its codes are hundredths of a degree.
            writer.m_WfmHeader.ChannelNumber = (short)MeasurementChannels.Temperature_Channel1;
            // With ADCSampleRateTicks set to 100, the reader later reports a SampleRate of 1E-6.
            writer.ADCSampleRateTicks = 100;
            int[] codes = { 2500, 2510, 2520, 2530, 2540, 2550 };
            Assert.True(writer.AddPoints(codes, codes.Length, 0));
            Assert.True(writer.CloseWriteFile());

            // The reader finds the header length at byte 27 and the samples after it.
            byte[] file = File.ReadAllBytes(path);
            Assert.Equal(BRIVATRAWfmHeader.HEADER_LENGTH, BitConverter.ToInt16(file, 27));
            // Each sample takes two bytes after the header, so six codes give HEADER_LENGTH + 12
            // bytes.
            Assert.Equal(BRIVATRAWfmHeader.HEADER_LENGTH + 2 * codes.Length, file.Length);

            // The factory chooses a reader from the file itself. The type check shows that a file
            // written by BRIVATRAWfm comes back as one.
            ISignal signal = host.SignalClassFactory.GetSignalObject(path);
            Assert.IsType<BRIVATRAWfm>(signal);
            Assert.True(signal.ReadWaveform());
            Assert.Equal(codes.Length, signal.RecordLength);
            Assert.Equal(1E-6, signal.SampleRate, 12);
            // Sample 0 is 2500 / 100 = 25.0 and sample 4 is 2540 / 100 = 25.4, each compared to
            // six decimal places.
            Assert.Equal(25.0, signal.GetSafeData(0), 6);
            Assert.Equal(25.4, signal.GetSafeData(4), 6);
        }

        /// <summary>Stores chunks of constant samples, one every 1,000,000 ticks (10 ms), for a
        /// channel pair, and marks them read up to the last chunk.</summary>
        private static void AddChunks(System.Collections.Generic.List<RTDataChunk> store, int firstChannel, int count, short code)
        {
            // Chunk i is stamped i × 1,000,000 ticks, so a count of 10 spans 0 to 9,000,000. Both
            // channels of the pair, firstChannel and the next, get 250 copies of the code.
            for (int i = 0; i < count; i++)
            {
                RTDataChunk chunk = new RTDataChunk(i * 1000000L);
                for (int ch = firstChannel; ch <= firstChannel + 1; ch++)
                    chunk.ChannelInfo.Add(ch, new RTChannelData(new System.Collections.Generic.List<short>(System.Linq.Enumerable.Repeat(code, 250))));
                store.Add(chunk);
            }
        }

        [Fact]
        public void RectifiedValuesDoNotDependOnAnEarlierCoilLookup()
        {
            GetHost();
            GRLRTDataManager data = new GRLRTDataManager();
            // Coil data uses channels 0 and 1, and rectified data uses channels 2 and 3. Every
            // sample is 2150.
            AddChunks(data.RTDataStore_Coil, 0, 10, 2150);
            AddChunks(data.RTDataStore_Rect, 2, 3, 2150);
            // Setting the last ADC time stamps to each store's final chunk (9,000,000 for the
            // coil, 2,000,000 for rectified) makes all stored chunks available to the lookups
            // below.
            data.m_LastADCTimeStamp_coil = data.RTDataStore_Coil[9].TimeStamp;
            data.m_LastADCTimeStamp_rect = data.RTDataStore_Rect[2].TimeStamp;

            // A coil reading in chunk 8 of 10, then a rectified reading in chunk 1 of 3: the
            // rectified value is the one it has without the coil reading before it.
            double rectified = data.GetValueAtTime(2, 1000010L);
            // A nonzero value shows the lookup found data in the rectified chunk stamped
            // 1,000,000; 1,000,010 falls 10 ticks into it.
            Assert.NotEqual(0, rectified);
            data.GetValueAtTime(0, 8000010L);
            Assert.Equal(rectified, data.GetValueAtTime(2, 1000010L));

            // A window after the last read sample has no samples: the windowed min/max is -1
            // as in the per-sample mode.
            double min, max, minTime, maxTime;
            // The rectified store ends at 2,000,000 ticks, so this window finds no samples and
            // both outputs stay -1.
            data.GetAverageValue(2, 5000000L, 2000000L, out min, out max, out minTime, out maxTime, 10);
            Assert.Equal(-1, min);
            Assert.Equal(-1, max);
        }

        [Fact]
        public void ClearingTheResultsClearsALockedOrPausedStatus()
        {
            // Status is static, so each case below also leaves it empty for later facts. The
            // overwrite lock and a running pause timer both hold a status, and Clearresults must
            // empty it in either case.
            StatusWindow.Status = "Remove and Place the Coil";
            StatusWindow.DontOverwritestatus = true;
            StatusWindow.Clearresults();
            Assert.Equal("", StatusWindow.Status);

            StatusWindow.Status = "Selected Coil Type: TPR_MP1B";
            StatusWindow.RunTimertoPausestatus(1000);
            StatusWindow.Clearresults();
            Assert.Equal("", StatusWindow.Status);
        }

        [Fact]
        public void StreamedWaveformFileIsReadBackWhole()
        {
            Host host = GetHost();
            string path = NewTempFolder() + "stream.gwfm";
            // Made as the data streamer makes its files: SetStreamProperties marks it an ADC
            // waveform.
            BRIVATRAWfm writer = new BRIVATRAWfm(path, true, BRIVATRAWfmType.ASDesign);
            // The temperature channel is passed through SetStreamProperties instead of the header
            // field; the 25.0 and 25.5 readings below show it took effect.
            writer.SetStreamProperties(-1, 1E6, 1, 0, 12, 0, 0, false, false, (int)MeasurementChannels.Temperature_Channel1);
            writer.ADCSampleRateTicks = 100;
            int[] codes = { 2500, 2510, 2520, 2530, 2540, 2550 };
            Assert.True(writer.AddPoints(codes, codes.Length, 0));
            Assert.True(writer.CloseWriteFile());

            ISignal signal = host.SignalClassFactory.GetSignalObject(path);
            Assert.True(signal.ReadWaveform());
            Assert.Equal(codes.Length, signal.RecordLength);
            Assert.Equal(25.0, signal.GetSafeData(0), 6);
            // Sample 5 is the last one, 2550 / 100 = 25.5, so the whole record was read.
            Assert.Equal(25.5, signal.GetSafeData(5), 6);
            // A chunk that cannot be read from before the record start is not reported as read.
            Assert.False(signal.ReadWaveform(-1000, 10));
        }

        [Fact]
        public void FactoryRefusesAFileWithoutTheWaveformSignature()
        {
            string path = NewTempFolder() + "notes.wfm";
            // The file has a waveform extension but plain text inside, so the factory, built here
            // directly without the host, must throw NotSupportedException instead of returning a
            // reader.
            File.WriteAllText(path, "not a waveform");
            Assert.Throws<NotSupportedException>(() => new SignalClassFactory().GetSignalObject(path));
        }
    }
}
