/*
 * Declares the contract for a signal object: properties that describe a recorded waveform, its
 * chunked read window, its display and statistics buffers, and methods that initialize it, read
 * all or part of it, and search it for edge crossings. Most members return a bool and pass their
 * results back through ref parameters, so a caller should check the return value before using
 * those results.
 */
using System;
using System.Collections.Generic;

namespace AppFrameWork
{
    /// <summary>
    /// This Interface should be implemented by all the classes which whose object would hold the signals.
    /// It represents a signal with which all operations on a signals are performed
    /// </summary>
    public interface ISignal
    {
        string Name { get; set; }
        List<Legends> LegendList { get; set; }
        double TriggerPosition { get; set; }
        long RecordLength { get; set; }
        Units Unit_AxisY { get; set; }
        Units Unit_AxisX { get; set; }
        double SampleRate { get; set; }
        long ChunkLength { get; set; }
        long ChunkStartIndex { get; set; }
        long ChunkEndIndex { get; set; }
        long SignalIndex { get; set; }
        bool CreateDisplayBuffer { get; set; }
        double[] DataChunkBuffer { get; set; }
        double[] DisplayBuffer { get; set; }
        double MinValue { get; set; }
        double MaxValue { get; set; }
        double HighValue { get; set; }
        double LowValue { get; set; }
        bool CalculateVHighVLow();
        double GetSafeData(long index);
        double GetUnsafeData(long index);
        bool Initialize();
        /// <summary>
        /// The two flags let a caller choose whether a display buffer is built and whether
        /// statistics are computed during initialization.
        /// </summary>
        bool Initialize(Boolean displayBufferReq, Boolean calculateStatistics);

        bool ReadWaveform();

        bool ReadNextChunk();

        bool ReadWaveform(long readStartIndex, long readLength);

        bool ReadWaveform(long signalIndex);

        bool SetEdgeReference(Edge objEdge);

        /// <summary>
        /// Unlike the other edge searches, this one takes a fractional double position and returns
        /// the edge type directly, with the crossing position coming back through nextEdge.
        /// </summary>
        EdgeType FindNextEdge(double signalIndex, EdgeType presentEdgeType, ref double nextEdge);
        bool FindEdgeCrossings(int reqNumberOfEdges, Edge edgeRef, ref List<EdgeData> edgeCrossing, ref int numberOfEdgesFound);
        /// <summary>
        /// This overload takes edgeCrossing by value, not by ref, so an implementation can change
        /// the list's contents but cannot hand back a different list.
        /// </summary>
        bool FindEdgeCrossings(int reqNumberOfEdges, long startIndex, EdgeType prevEdge, Edge edgeRef, ref EdgeType firstEdge, List<EdgeData> edgeCrossing, ref int edgeLength);
        bool FindEdgeCrossings(long lStIndex, long lSpIndex, Edge edgeRef, ref List<EdgeData> edgeCrossing);
        bool FindEdgeCrossings(long lStIndex, Edge edgeRef, ref List<EdgeData> edgeCrossing, long dMaxIdleTime);
        bool FindNextEdge(long startIndex, Edge edgeRef, ref double edgeCrossing, ref EdgeType edgeType);
        bool FindPreviousEdge(long startIndex, Edge edgeRef, ref double edgeCrossing, ref EdgeType edgeType);
        bool FindNextEdge(long startIndex, long endIndex, Edge edgeRef, ref double edgeCrossing, ref EdgeType edgeType);
        bool FindPreviousEdge(long startIndex, long endIndex, Edge edgeRef, ref double edgeCrossing, ref EdgeType edgeType);
    }
}
