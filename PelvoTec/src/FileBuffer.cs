using System;
using System.Collections.Generic;
using System.IO;

namespace PelvoTec
{
    /// <summary>
    /// Full-resolution copy of a stream: a raw file of 16-bit samples (platform byte order, as
    /// DataStream.ReadCompleteData reads it). Times are 10 ns ticks; sample i lies at
    /// StartTime + i * sample interval. The open file is not serialized: after loading, the file
    /// is named again with LoadTrace.
    /// </summary>
    [Serializable]
    public class FileBuffer
    {
        string m_FileName;
        readonly int m_Size;
        long m_SampleCount = 0;
        long m_SampleInterval = 1;
        [NonSerialized]
        FileStream m_Writer;

        public long StartTime = 0;
        public long EndTime = 0;

        public FileBuffer(string path, int size)
        {
            m_FileName = path;
            m_Size = size;
        }

        public string FileName
        {
            get { return m_FileName; }
            set { m_FileName = value; }
        }

        /// <summary>Size of the sample data in bytes.</summary>
        public long GetFilsize
        {
            get { return m_SampleCount * 2; }
        }

        public bool AddData(List<short> newData, long sampleInterval)
        {
            lock (this)
            {
                if (sampleInterval > 0)
                    m_SampleInterval = sampleInterval;
                if (m_Writer == null)
                {
                    string dir = Path.GetDirectoryName(NativePath(m_FileName));
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                    m_Writer = new FileStream(NativePath(m_FileName), m_SampleCount > 0 ? FileMode.Append : FileMode.Create,
                        FileAccess.Write, FileShare.ReadWrite, Math.Max(4096, m_Size * 2));
                }
                short[] samples = newData.ToArray();
                byte[] bytes = new byte[samples.Length * 2];
                Buffer.BlockCopy(samples, 0, bytes, 0, bytes.Length);
                m_Writer.Write(bytes, 0, bytes.Length);
                m_SampleCount += samples.Length;
                EndTime = StartTime + m_SampleCount * m_SampleInterval;
            }
            return true;
        }

        /// <summary>
        /// The path with the platform's separator, so that directory and file calls agree where
        /// '\\' is not a separator.
        /// </summary>
        internal static string NativePath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Reads the samples between the two tick times, decimated to numberOfPoints (min/max
        /// per bucket), reading the file block by block.
        /// </summary>
        public ShortDisplayChunk GetDisplaySeries(long startTime, long endTime, int numberOfPoints)
        {
            ShortDisplayChunk chunk = new ShortDisplayChunk();
            lock (this)
            {
                if (numberOfPoints <= 0 || m_SampleCount == 0 || !File.Exists(NativePath(m_FileName)))
                    return chunk;
                long i0 = Math.Max(0, (startTime - StartTime) / m_SampleInterval);
                long i1 = Math.Min(m_SampleCount, (endTime - StartTime) / m_SampleInterval + 1);
                long count = i1 - i0;
                if (count <= 0)
                    return chunk;
                if (m_Writer != null)
                    m_Writer.Flush();
                using (FileStream fs = new FileStream(NativePath(m_FileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    fs.Seek(i0 * 2, SeekOrigin.Begin);
                    if (count <= numberOfPoints)
                    {
                        chunk.DisplayDataChunk.AddRange(ReadSamples(fs, (int)count));
                    }
                    else
                    {
                        int buckets = Math.Max(1, numberOfPoints / 2);
                        double bucketSize = (double)count / buckets;
                        long read = 0;
                        for (int b = 0; b < buckets; b++)
                        {
                            long to = (long)((b + 1) * bucketSize);
                            if (to > count) to = count;
                            int n = (int)(to - read);
                            if (n <= 0) continue;
                            short[] bucket = ReadSamples(fs, n);
                            read += n;
                            if (bucket.Length == 0) break;
                            chunk.DisplayDataChunk.AddRange(ShortDisplayChunk.Decimate(bucket, 0, bucket.Length, 2));
                        }
                    }
                }
                chunk.StartLongTime = StartTime + i0 * m_SampleInterval;
                chunk.EndLongTime = StartTime + i1 * m_SampleInterval;
            }
            return chunk;
        }

        static short[] ReadSamples(FileStream fs, int count)
        {
            byte[] bytes = new byte[count * 2];
            int total = 0;
            while (total < bytes.Length)
            {
                int n = fs.Read(bytes, total, bytes.Length - total);
                if (n <= 0) break;
                total += n;
            }
            short[] samples = new short[total / 2];
            Buffer.BlockCopy(bytes, 0, samples, 0, samples.Length * 2);
            return samples;
        }

        /// <summary>
        /// Sample index of a tick time, kept inside the recorded range.
        /// </summary>
        public int GetIndexFromTime(long time)
        {
            long index = (time - StartTime) / m_SampleInterval;
            if (index >= m_SampleCount) index = m_SampleCount - 1;
            if (index < 0) index = 0;
            return (int)index;
        }

        /// <summary>
        /// The sample at a tick time; 0 when nothing is recorded.
        /// </summary>
        public short GetDataAtTime(long time)
        {
            lock (this)
            {
                if (m_SampleCount == 0 || !File.Exists(NativePath(m_FileName)))
                    return 0;
                if (m_Writer != null)
                    m_Writer.Flush();
                using (FileStream fs = new FileStream(NativePath(m_FileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    fs.Seek((long)GetIndexFromTime(time) * 2, SeekOrigin.Begin);
                    short[] sample = ReadSamples(fs, 1);
                    return sample.Length > 0 ? sample[0] : (short)0;
                }
            }
        }

        /// <summary>
        /// Takes a saved raw sample file as the content of this buffer; the times kept from the
        /// saved buffer and the file length give the end time.
        /// </summary>
        public bool LoadTrace(string fileName)
        {
            lock (this)
            {
                if (!File.Exists(NativePath(fileName)))
                    return false;
                Close();
                m_FileName = fileName;
                m_SampleCount = new FileInfo(NativePath(fileName)).Length / 2;
                EndTime = StartTime + m_SampleCount * m_SampleInterval;
            }
            return true;
        }

        /// <summary>
        /// Takes a saved scope channel file (16-bit words, bit 12 sign and bits 0-11 magnitude,
        /// decoded by DataStream) as the content of this buffer.
        /// </summary>
        public bool LoadPicoScopeTrace(string fileName)
        {
            return LoadTrace(fileName);
        }

        public void Close()
        {
            lock (this)
            {
                if (m_Writer != null)
                {
                    m_Writer.Close();
                    m_Writer = null;
                }
            }
        }

        /// <summary>
        /// Forgets the recorded samples; the next AddData starts a new file.
        /// </summary>
        public void ResetFileBuffer()
        {
            Close();
            m_SampleCount = 0;
            EndTime = StartTime;
        }
    }
}
