/*
 * Exercises the channel storage layer without hardware. A DataStream is filled with samples,
 * serialized with BinaryFormatter and reloaded from a copy of its raw file. A DataStore holds
 * channels and packets and is saved to and loaded from a .grltrace archive. MemoryBuffer
 * decimation is checked as well. Each test gets its own folder from TempFolder, which also sets
 * the shared host when none exists yet. Times go in as integer ticks and most come back scaled by
 * 1e-8: sample 700 of a stream starting at tick 1000, stepping 100 ticks, lies at (1000 + 700 *
 * 100) * 1e-8 s.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using AppFrameWork;
using PelvoTec;
using PelvoTec.DataPoints;
using Xunit;

namespace Tests
{
    /// <summary>
    /// DataStream keeps a channel as a raw sample file plus decimated memory buffers; a saved
    /// trace is the stream serialized with BinaryFormatter plus its raw file.
    /// </summary>
    public class DataStoreTests
    {
        static string TempFolder()
        {
            // The host is created only when none is set, so later calls keep whatever host an
            // earlier test put there.
            if (FWAppObj.FWHost == null)
                FWAppObj.FWHost = new Host();
            // A new GUID per call gives each test its own folder, so raw files written by one test
            // never collide with another's; the folders are left in place afterwards.
            string folder = Path.Combine(Path.GetTempPath(), "DataStore_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void SavedStreamLoadsWithTheSameSamples()
        {
            string folder = TempFolder();
            // 5000 samples counting 0 to 999 five times: sample i holds i % 1000, so sample 700 is
            // 700 and sample 4999 is 999, the values asserted below.
            List<short> samples = Enumerable.Range(0, 5000).Select(i => (short)(i % 1000)).ToList();
            DataStream stream = new DataStream("ch_11.bin", 500000, 1000000, 50000, folder);
            // The gradient keyed 1 with factor 0.1 only scales the display points at the end; the
            // raw reads with channel 11 return unscaled samples.
            stream.Gradient = new Dictionary<int, Gradientinfo> { { 1, new Gradientinfo(0.1, 0.0, 10000, 0.0) } };
            stream.StartTime = 1000;
            // 100 is the tick step between samples, so the stream ends at 1000 + 5000 * 100 =
            // 501000 ticks, the EndTime checked after reload.
            stream.AddData(samples, 100);
            stream.Close();
            // Channel 11 reads back raw samples.
            Assert.Equal(700, stream.GetVoltageAtTime((1000 + 700 * 100) * 1e-8, 11));

            byte[] saved;
            using (MemoryStream output = new MemoryStream())
            {
                new BinaryFormatter().Serialize(output, stream);
                saved = output.ToArray();
            }
            string rawCopy = Path.Combine(folder, "11_DF_ch_11.bin");
            // The stored raw file name uses backslashes; swapping them for the platform separator
            // lets File.Copy find the file on any operating system.
            File.Copy(stream.RawFileName.Replace('\\', Path.DirectorySeparatorChar), rawCopy);

            // The deserialized stream is a second instance; its samples come back only through
            // LoadTrace with the copied raw file.
            DataStream loaded = (DataStream)new BinaryFormatter().Deserialize(new MemoryStream(saved));
            Assert.True(loaded.LoadTrace(rawCopy));
            // StartTime was set as 1000 ticks but reads back in seconds, while EndTime is compared
            // in ticks.
            Assert.Equal(1000 * 1e-8, loaded.StartTime, 12);
            Assert.Equal(1000 + 5000 * 100, loaded.EndTime);
            Assert.Equal(700, loaded.GetVoltageAtTime((1000 + 700 * 100) * 1e-8, 11));
            Assert.Equal(999, loaded.GetVoltageAtTime((1000 + 4999 * 100) * 1e-8, 11));
            Assert.Equal(samples, loaded.ReadCompleteData(rawCopy));

            // Plotted with the gradient: raw / (0.1 * 1000).
            ShortDisplayPoint points = loaded.GetDisplayPointsOffline(loaded.StartTime, loaded.EndTime * 1e-8, 100);
            // 100 is an upper bound on the point count: the 5000 samples are reduced to between 2
            // and 100 points.
            Assert.InRange(points.DisplayDataChunk.Count, 2, 100);
            // The largest raw sample, 999, plots as 9.99 and the smallest, 0, as 0.0, both checked
            // to six decimals.
            Assert.Equal(9.99, points.DisplayDataChunk.Max(), 6);
            Assert.Equal(0.0, points.DisplayDataChunk.Min(), 6);
        }

        [Fact]
        public void DataStoreKeepsChannelsAndTheirTimeSpan()
        {
            TempFolder();
            DataStore store = new DataStore();
            store.AddRawData(12, Enumerable.Repeat((short)250, 400).ToList(), 2000, 50);
            // 400 samples at 50 ticks each span ticks 2000 to 22000, reported in seconds as 2e-5
            // and 2.2e-4.
            Assert.Equal(2000 * 1e-8, store.MinTime, 12);
            Assert.Equal((2000 + 400 * 50) * 1e-8, store.MaxTime, 12);
            Assert.Equal(250, store.GetValueAtTimeForChannel(12, (2000 + 10 * 50) * 1e-8));
            // Channel 3 was never added; asking for it gives 0 rather than an exception.
            Assert.Equal(0, store.GetValueAtTimeForChannel(3, 0));
            store.ClearAllData();
            // After ClearAllData no channel is left, so MaxTime falls back to 0.
            Assert.Equal(0, store.MaxTime);
        }

        /// <summary>An archive entry of a type that no trace holds; records that it was built.</summary>
        [Serializable]
        public class NotATraceEntry
        {
            /// <summary>
            /// Static so the assertion can read it after a load that never hands back the instance;
            /// it is reset right before that load.
            /// </summary>
            public static bool Built;

            [System.Runtime.Serialization.OnDeserialized]
            void OnBuilt(System.Runtime.Serialization.StreamingContext context) { Built = true; }
        }

        [Fact]
        public void ASavedTraceLoadsAgainAndAnEntryOfAnotherTypeIsNotBuilt()
        {
            string folder = TempFolder();
            DataStore store = new DataStore();
            store.AddRawData(12, Enumerable.Repeat((short)250, 400).ToList(), 2000, 50);
            // The header holds a raw string and one child field, so the reload can check that
            // nested header elements survive the archive.
            HeaderElement header = new HeaderElement { sRawData = "71 13 00 5A" };
            header.Childelement.Add(new HeaderElement { sFieldType = "Manufacturer" });
            store.AddData(new QIPktData(0, 10, 20, false, "Identification", "QIPacket", "", header, false, null, null));
            // SaveTrace writes the archive as the given name plus .grltrace in the folder, the
            // path the load below uses.
            Assert.True(store.SaveTrace(folder, "trace"));
            string trace = Path.Combine(folder, "trace.grltrace");

            // The program's own archive loads back: the channel and the packet with its fields.
            DataStore loaded = new DataStore();
            string errorMsg;
            bool isCClinebin;
            Assert.True(loaded.LoadTrace(trace, out errorMsg, out isCClinebin), errorMsg);
            // isCClinebin comes back true for an archive written by SaveTrace from a store.
            Assert.True(isCClinebin);
            Assert.Equal(250, loaded.GetValueAtTimeForChannel(12, (2000 + 10 * 50) * 1e-8));
            Assert.Equal("71 13 00 5A", loaded.PacketData[0].Header_Payload.sRawData);
            Assert.Equal("Manufacturer", loaded.PacketData[0].Header_Payload.Childelement[0].sFieldType);

            // An archive whose packet entry holds another type (packed from a folder, as SaveTrace
            // packs copied files): the entry is not built.
            string copied = TempFolder();
            using (Stream entry = File.Create(Path.Combine(copied, "CClineData.bin")))
                new BinaryFormatter().Serialize(entry, new NotATraceEntry());
            Assert.True(store.SaveTrace(folder, "other", copied));
            // Cleared right before the load so only that load can set it; staying false shows the
            // entry was never constructed.
            NotATraceEntry.Built = false;
            Assert.False(new DataStore().LoadTrace(Path.Combine(folder, "other.grltrace"), out errorMsg, out isCClinebin));
            Assert.False(NotATraceEntry.Built);
        }

        [Fact]
        public void AScopeTraceLoadsAndLoadsAgain()
        {
            // A scope trace: a channel's stream (0_PS_S) and its raw file (0_PS_Ch_R), packed as
            // SaveTrace packs copied files.
            string folder = TempFolder();
            string copied = TempFolder();
            DataStream stream = new DataStream("ch_0.bin", 500000, 1000000, 50000, copied);
            stream.StartTime = 1000;
            // 400 samples, 100 ticks apart, from tick 1000: the stream ends at 1000 + 400 * 100 =
            // 41000, the end time asserted below.
            stream.AddData(Enumerable.Repeat((short)100, 400).ToList(), 100);
            stream.Close();
            using (Stream output = File.Create(Path.Combine(copied, "0_PS_S.bin")))
                new BinaryFormatter().Serialize(output, stream);
            // The raw file is moved under the name the scope loader pairs with 0_PS_S.bin before
            // the folder is packed.
            File.Move(stream.RawFileName.Replace('\\', Path.DirectorySeparatorChar), Path.Combine(copied, "0_PS_Ch_R.bin"));
            Assert.True(new DataStore().SaveTrace(folder, "scope", copied));

            DataStore store = new DataStore();
            string errorMsg;
            // The second pass loads into a store that already holds the trace and must still
            // succeed with the same end time.
            for (int load = 0; load < 2; load++)
            {
                Assert.True(store.LoadPicoScopeTraceFile(Path.Combine(folder, "scope.grltrace"), out errorMsg), errorMsg);
                Assert.Equal(1000 + 400 * 100, store.GetSignalEndTime());
            }
        }

        [Fact]
        public void MemoryBufferKeepsThePeaksWhenItMerges()
        {
            // Capacity 100 against 1000 samples forces the buffer to merge samples, which raises
            // SampleMultiplier above 2.
            MemoryBuffer buffer = new MemoryBuffer(100);
            List<short> samples = Enumerable.Repeat((short)10, 1000).ToList();
            // One high and one low peak at known positions; a merge that averaged or dropped them
            // would lose 500 and -500.
            samples[333] = 500;
            samples[777] = -500;
            buffer.AddData(samples, 1);
            Assert.True(buffer.SampleMultiplier > 2);
            ShortDisplayChunk all = buffer.GetDisplayPoints();
            Assert.Contains((short)500, all.DisplayDataChunk);
            Assert.Contains((short)-500, all.DisplayDataChunk);
            // The peaks also keep their order: 500 from sample 333 comes before -500 from sample
            // 777.
            Assert.True(all.DisplayDataChunk.IndexOf(500) < all.DisplayDataChunk.IndexOf(-500));
            // With a time step of 1 per sample, 1000 samples end at time 1000.
            Assert.Equal(1000, buffer.EndTime);
        }
    }
}
