/*
 * Declares the internal contract for streamed signal data: stream scaling and timing properties
 * are set, raw integer samples are added with timestamps, and values are then looked up by time or
 * by value.
 */
using System;

namespace AppFrameWork
{
    /// <summary>
    /// This Interface should be implemented by classes which handle streaming of data from scope
    /// </summary>
    internal interface IStreamSignal
    {
        bool SetStreamProperties(long streamStartTimeStamp, double ADCsampleRate, Int32 subSampleRatio, int TimeStampIncrementPerSample, short bitsPerSample, double offset, double multiplyer,
            bool IscurrentFactor, bool InterpolateSamples, int channelNumber);
        bool InitializeStreamer();
        /// <summary>
        /// The length argument is passed separately from the array, so it can differ from
        /// data.Length.
        /// </summary>
        bool AddPoints(int[] data, int length, double startTimeStamp);
        bool AddPoints(int data, double startTimeStamp);
        bool ResetStream();
        bool AddQuantizationData(double timeStamp, int data);
        double GetValueAtTime(double timestamp);
        double GetTimeStampForValue(double startTime, double stopTime, double sampleValue, bool isPositiveMovement);
    }
}
