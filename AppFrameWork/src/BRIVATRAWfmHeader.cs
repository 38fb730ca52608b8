/*
 * Encodes and decodes the fixed 137-byte header of a waveform file, field by field, in the order
 * of the layout table above. WriteHeaderInBuffer turns the public fields into m_HeaderBuffer, and
 * ParseHeader fills the same fields back from bytes read from a file. Both walk the fields in one
 * shared order, so a field added, removed or moved must change in both methods, in HEADER_LENGTH
 * and in the layout table. BinaryWriter and BinaryReader store every number little-endian.
 */
using System;
using System.IO;
using System.Text;

namespace AppFrameWork
{
    /// <summary>
    /// Binary header of a .gwfm waveform file (little-endian):
    ///   0  FmtVersion, 16 ASCII bytes ("##BRIVATRA:001##")
    ///  16  WfmType (byte)            17 ChannelNumber (Int16)       19 BitesPerPoint (Int16)
    ///  21  subSampleRatio (Int32)    25 IscurrentFactor (byte)      26 reserved (byte)
    ///  27  header length (Int16): BRIVATRAWfm reads this first, then the whole header
    ///  29  Offset (Int32): where the samples start (the header length)
    ///  33  RecordLength, RecordLengthNormalized, StartTickIndex, StopTickIndex (Int64 each)
    ///  65  SampleIntervel, TriggerPosition, StartTime, StopTime, ADCsampleRate, ADCsampleRateInTicks,
    ///      ADCMultiplyer, ADCoffetValue (double each)
    /// 129  TimeStampIncrementPerSample, CableComponsation (Int32 each)
    /// 137  end of header
    /// </summary>
    public class BRIVATRAWfmHeader
    {
        public const int FMT_VERSION_LENGTH = 16;
        public const int HEADER_LENGTH_POSITION = 27;
        /// <summary>
        /// Equals the bytes written: 16 + 1 + 2 + 2 + 4 + 1 + 1 + 2 + 4 + 4×8 + 8×8 + 4 + 4 = 137.
        /// </summary>
        public const int HEADER_LENGTH = 137;

        public string FmtVersion = "##BRIVATRA:001##";
        public BRIVATRAWfmType WfmType = BRIVATRAWfmType.ScopeWaveForm;
        public short ChannelNumber = 0;
        public short BitesPerPoint = 16;
        public int subSampleRatio = 1;
        public bool IscurrentFactor = false;
        /// <summary>
        /// Every write resets Offset to HEADER_LENGTH, so the samples start right after the header;
        /// a parsed header keeps whatever value the file holds.
        /// </summary>
        public int Offset = HEADER_LENGTH;
        public long RecordLength = 0;
        public long RecordLengthNormalized = 0;
        public long StartTickIndex = 0;
        public long StopTickIndex = 0;
        public double SampleIntervel = 1E-6;
        public double TriggerPosition = 0;
        public double StartTime = -1;
        public double StopTime = -1;
        public double ADCsampleRate = 0;
        public double ADCsampleRateInTicks = 0;
        public double ADCMultiplyer = 1;
        public double ADCoffetValue = 0;
        public int TimeStampIncrementPerSample = 0;
        public int CableComponsation = 0;

        /// <summary>
        /// Holds the bytes of the last write or successful parse; it is not refreshed when a field
        /// changes.
        /// </summary>
        public byte[] m_HeaderBuffer = new byte[HEADER_LENGTH];

        /// <summary>
        /// Encodes the fields into m_HeaderBuffer.
        /// </summary>
        public void WriteHeaderInBuffer()
        {
            Offset = HEADER_LENGTH;
            using (MemoryStream ms = new MemoryStream(HEADER_LENGTH))
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                // The array starts zero-filled, so a shorter FmtVersion is padded with zero bytes
                // and a longer one is cut to 16. Either way every later field stays at its fixed
                // position.
                byte[] version = new byte[FMT_VERSION_LENGTH];
                byte[] text = Encoding.ASCII.GetBytes(FmtVersion ?? "");
                Array.Copy(text, version, Math.Min(text.Length, FMT_VERSION_LENGTH));
                bw.Write(version);
                bw.Write((byte)WfmType);
                bw.Write(ChannelNumber);
                bw.Write(BitesPerPoint);
                bw.Write(subSampleRatio);
                bw.Write((byte)(IscurrentFactor ? 1 : 0));
                bw.Write((byte)0);
                // The stored header length is always the constant, never the Offset field.
                bw.Write((short)HEADER_LENGTH);
                bw.Write(Offset);
                bw.Write(RecordLength);
                bw.Write(RecordLengthNormalized);
                bw.Write(StartTickIndex);
                bw.Write(StopTickIndex);
                bw.Write(SampleIntervel);
                bw.Write(TriggerPosition);
                bw.Write(StartTime);
                bw.Write(StopTime);
                bw.Write(ADCsampleRate);
                bw.Write(ADCsampleRateInTicks);
                bw.Write(ADCMultiplyer);
                bw.Write(ADCoffetValue);
                bw.Write(TimeStampIncrementPerSample);
                bw.Write(CableComponsation);
                bw.Flush();
                // ToArray gives only the 137 bytes written, not the stream's whole capacity.
                m_HeaderBuffer = ms.ToArray();
            }
        }

        /// <summary>
        /// Decodes a header read from a file; false when the buffer does not hold a BRIVATRA header.
        /// </summary>
        public bool ParseHeader(byte[] headerBuffer)
        {
            // On false every field is left as it was.
            if (headerBuffer == null || headerBuffer.Length < HEADER_LENGTH)
                return false;
            string version = Encoding.ASCII.GetString(headerBuffer, 0, FMT_VERSION_LENGTH);
            // Only the prefix is checked, so any version text after it is accepted and read with
            // this same layout.
            if (!version.StartsWith("##BRIVATRA"))
                return false;
            using (BinaryReader br = new BinaryReader(new MemoryStream(headerBuffer)))
            {
                // The zero padding from a write comes back as '\0' characters in FmtVersion.
                FmtVersion = Encoding.ASCII.GetString(br.ReadBytes(FMT_VERSION_LENGTH));
                WfmType = (BRIVATRAWfmType)br.ReadByte();
                ChannelNumber = br.ReadInt16();
                BitesPerPoint = br.ReadInt16();
                subSampleRatio = br.ReadInt32();
                IscurrentFactor = br.ReadByte() != 0;
                // Skips the reserved byte and the stored header length. The length is not checked
                // against HEADER_LENGTH.
                br.ReadByte();
                br.ReadInt16();
                Offset = br.ReadInt32();
                RecordLength = br.ReadInt64();
                RecordLengthNormalized = br.ReadInt64();
                StartTickIndex = br.ReadInt64();
                StopTickIndex = br.ReadInt64();
                SampleIntervel = br.ReadDouble();
                TriggerPosition = br.ReadDouble();
                StartTime = br.ReadDouble();
                StopTime = br.ReadDouble();
                ADCsampleRate = br.ReadDouble();
                ADCsampleRateInTicks = br.ReadDouble();
                ADCMultiplyer = br.ReadDouble();
                ADCoffetValue = br.ReadDouble();
                TimeStampIncrementPerSample = br.ReadInt32();
                CableComponsation = br.ReadInt32();
            }
            // The clone keeps the whole buffer, including any bytes past 137, so later changes to
            // the caller's array do not affect it.
            m_HeaderBuffer = (byte[])headerBuffer.Clone();
            return true;
        }
    }
}
