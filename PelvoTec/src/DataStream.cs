/*
 * Keeps one stream of 16-bit ADC samples in four tiers and turns windows of it into display
 * values: a file-backed buffer plus three in-memory buffers of different capacities. AddData
 * appends each batch to all four tiers. Window queries ask Buffer2 first, then Buffer1, then the
 * file buffer, and keep the first answer that has points. Raw samples become display values
 * through a piecewise gradient table, and NaN or infinite results are forced to 0. Times cross the
 * public methods in seconds but live inside the buffers as counts of CLOCK_TICK_TIME, and the last
 * requested window is cached across GetDisplaySeries and GetDisplayPointsOffline until Close
 * resets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelvoTec.DataPoints;
using AppFrameWork;
using System.IO;

namespace PelvoTec
{
    [Serializable]
    public class DataStream : IDisposable
    {
        #region Data 

        public int NumberOfPoints = 0;

        /// <summary>
        /// Four tiers holding the same sample stream: Buffer0 on disk at the constructor's path,
        /// Buffer1 to Buffer3 in memory. Window queries read them in the order 2, 1, 0, while
        /// Buffer3 is read only by GetDisplayPoints and EndTimeBuffer3.
        /// </summary>
        public FileBuffer m_Buffer0;
        public MemoryBuffer m_Buffer1;
        public MemoryBuffer m_Buffer2;
        public MemoryBuffer m_Buffer3;

        /// <summary>
        /// Buffer times are counts of this tick, so multiplying a tick count by it gives seconds
        /// and dividing seconds by it gives ticks, e.g. 1 s is 100000000 ticks.
        /// </summary>
        double CLOCK_TICK_TIME = 0.00000001;//10 Nano Second
        /// <summary>
        /// The constructor replaces the first three sizes with its arguments; m_L3SIZE is never
        /// reassigned and always sizes Buffer3.
        /// </summary>
        int m_L0SIZE = 1000000;
        int m_L1SIZE = 250000;
        int m_L2SIZE = 50000;
        int m_L3SIZE = 2000;

        /// <summary>
        /// Overwritten with the interval passed to each AddData call.
        /// </summary>
        public double SampleIntervel = 1;  //Value in microsecond.

        double m_StartTime = 0;
        public double StartTime
        {
            // Reads back in seconds: the stored value is treated as a tick count and scaled by
            // CLOCK_TICK_TIME.
            get { return m_StartTime * CLOCK_TICK_TIME; }
            // The setter takes a tick count, stores it unscaled and gives the truncated long to
            // all four buffers, so every tier starts from the same origin.
            set { 
                m_StartTime = value;
                long l_value = (long)m_StartTime;
                m_Buffer0.StartTime = l_value;
                m_Buffer1.StartTime = l_value;
                m_Buffer2.StartTime = l_value;
                m_Buffer3.StartTime = l_value;
            }
        }
        public double EndTime
        {
            // Returned exactly as the file buffer holds it; the padded queries multiply
            // m_Buffer0.EndTime by CLOCK_TICK_TIME themselves to get seconds.
            get { return m_Buffer0.EndTime; }
        }
        public double EndTimeBuffer3
        {
            get { return m_Buffer3.EndTime; }
        }
        

        double m_Offset = 0.0;
        /// <summary>
        /// Conversion table keyed by int; null until assigned, and every conversion enumerates it,
        /// so it must be set before any display or voltage call.
        /// </summary>
        Dictionary<int, Gradientinfo> m_Gradient = null;
        public double Offset { get => m_Offset; set => m_Offset = value; }
        public Dictionary<int, Gradientinfo> Gradient { get => m_Gradient; set => m_Gradient = value; }
        /// <summary>
        /// Replaced by the constructor's dir argument when one is given.
        /// </summary>
        readonly string m_FileDirectory = FWAppObj.FWHost.AppDataFolder + "SignalFiles";
        string m_name = "";

        #endregion

        #region Track past history
        /// <summary>
        /// Last requested window and the points returned for it; GetDisplaySeries and
        /// GetDisplayPointsOffline both read and overwrite these, and Close zeroes them.
        /// </summary>
        double m_PreviousStartTime = 0.0;
        double m_PreviousEndTime = 0.0;

        List<DataPoints.BasePoint> m_PreviousDisplayPoints = null;

        #endregion Track past history

        #region Basics

        /// <summary>
        /// The default sizes here replace the field initializers for levels 0 to 2. The file path
        /// is the directory, a backslash and fileName, and the file buffer is created before the
        /// memory buffers.
        /// </summary>
        public DataStream(string fileName, int l0Size = 500000, int l1Size = 1000000, int l2Size=50000, string dir=null)
        {
            if (dir != null)
                m_FileDirectory = dir;
            string filePath = m_FileDirectory + "\\" + fileName;
            m_name = fileName;
            m_L0SIZE = l0Size;
            m_L1SIZE = l1Size;
            m_L2SIZE = l2Size;
            m_Buffer0 = new FileBuffer(filePath, l0Size);
            m_Buffer1 = new MemoryBuffer(m_L1SIZE);
            m_Buffer2 = new MemoryBuffer(m_L2SIZE);
            m_Buffer3=new MemoryBuffer (m_L3SIZE);
            m_PreviousDisplayPoints = new List<BasePoint>();
        }

        public void DumpValues(string name)
        {
        }
        /// <summary>
        /// Function to get the display points padded with trailing values at start and end of graph
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="numberOfPoints"></param>
        /// <returns></returns>
        public ShortDisplayPoint GetPaddedDisplayPoints(double inStartTime, double inEndTime, int numberOfPoints)
        {
            ShortDisplayPoint myDisplayChunk = new ShortDisplayPoint();
            if (inStartTime > inEndTime)
                return myDisplayChunk;

            // Starts from the whole stored range in seconds; it is kept as is when the request
            // covers exactly that range.
            double startTime = m_Buffer0.StartTime * CLOCK_TICK_TIME;
            double endTime = m_Buffer0.EndTime * CLOCK_TICK_TIME;

            int numberOfPointsToRetrieve = numberOfPoints;


            int startReq = 0;
            int endReq = numberOfPoints;
            if ((startTime != inStartTime) || (endTime != inEndTime))
            {
                
                // numberOfPointsPerTick is points per second of the request, so timeTicksPadded
                // equals deltaT and each side is padded by one window width. Example: stored 0..10
                // s, request 2..4 s, 1000 points: padding 2 s, window 0..6 s, 3000 points
                // retrieved at the same density.
                double deltaT = inEndTime - inStartTime;
                double numberOfPointsPerTick = (double)numberOfPoints / deltaT;
                double timeTicksPadded = numberOfPoints / numberOfPointsPerTick;//No of Ticks in padding to the left and the right together
                startTime = (inStartTime - timeTicksPadded) > startTime ? (inStartTime - timeTicksPadded) : startTime;
                endTime = (inEndTime + timeTicksPadded) < endTime ? (inEndTime + timeTicksPadded) : endTime;
                numberOfPointsToRetrieve = (int)((endTime - startTime) * (numberOfPointsPerTick));
                startReq = ((inStartTime - startTime) > 0) ? (int)((inStartTime - startTime) * (numberOfPointsPerTick)) : 0;
                endReq = (int)((endTime - startTime) * (numberOfPointsPerTick));
            }
            ShortDisplayChunk displayChunk = new ShortDisplayChunk();


            // The file buffer takes tick counts, while the memory buffers take seconds.
            long startL = (long)((startTime) / CLOCK_TICK_TIME);
            long endL = (long)((endTime) / CLOCK_TICK_TIME);
            long resetTime = 0;
            // Falls through to the next tier only when a tier returns no points for this window.
            displayChunk = m_Buffer2.GetDisplaySeries(startTime, endTime, numberOfPointsToRetrieve, resetTime);
            if (displayChunk.DisplayDataChunk.Count == 0)
            {
                displayChunk = m_Buffer1.GetDisplaySeries(startTime, endTime, numberOfPointsToRetrieve, resetTime);
                if (displayChunk.DisplayDataChunk.Count == 0)
                {
                    displayChunk = m_Buffer0.GetDisplaySeries(startL, endL, numberOfPointsToRetrieve);
                }
            }
            // With fewer than two points the result stays empty, with default times and axis
            // range.
            if (displayChunk.DisplayDataChunk.Count > 1)
            {
                double actualDistanceScale = displayChunk.StartLongTime * CLOCK_TICK_TIME;
                double actualDistanceEnd = displayChunk.EndLongTime * CLOCK_TICK_TIME;
                double deltaX = (actualDistanceEnd - actualDistanceScale) / displayChunk.DisplayDataChunk.Count;
                for (int i = 0; i < displayChunk.DisplayDataChunk.Count; i++)
                {
                    double DisplayValue = 0;
                    DisplayValue = ConvertToNominalValues(displayChunk.DisplayDataChunk[i]);
                    if (Double.IsNaN(DisplayValue) || Double.IsInfinity(DisplayValue))
                        DisplayValue = 0;
                    double time = actualDistanceScale + (deltaX * (i));
                    myDisplayChunk.DisplayDataChunk.Add(DisplayValue);
                }

                myDisplayChunk.AbsoluteStartTime = displayChunk.StartLongTime;
                myDisplayChunk.AbsoluteEndTime = displayChunk.EndLongTime;
                // StartData and EndData mark the part of the returned span inside the caller's
                // window (later start, earlier end), while the Absolute times cover the whole
                // padded span.
                myDisplayChunk.StartDataLongTime = (actualDistanceScale > inStartTime) ? (long)(actualDistanceScale / CLOCK_TICK_TIME) : (long)(inStartTime / CLOCK_TICK_TIME);
                myDisplayChunk.EndDataLongTime = inEndTime < actualDistanceEnd ? (long)(inEndTime / CLOCK_TICK_TIME) : (long)(actualDistanceEnd / CLOCK_TICK_TIME);
                // The axis range always comes from Buffer1's extremes, whichever tier served the
                // points, converted like the samples and widened outward to whole numbers.
                myDisplayChunk.YaxisMax = (int)Math.Ceiling(ConvertToNominalValues(m_Buffer1.YAxisMax));
                myDisplayChunk.YaxisMin = (int)Math.Floor(ConvertToNominalValues(m_Buffer1.YAxisMin));
            }
            return myDisplayChunk;
        }

        /// <summary>
        /// Function to get the display points padded with trailing values at start and end of graph for data from PicoScope
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="numberOfPoints"></param>
        /// <returns></returns>
        public ShortDisplayPoint GetPaddedDisplayPointsPicoScope(double inStartTime, double inEndTime, int numberOfPoints)
        {
            ShortDisplayPoint myDisplayChunk = new ShortDisplayPoint();
            if (inStartTime > inEndTime)
                return myDisplayChunk;

            // No padding here: the whole stored range is always requested at numberOfPoints.
            double startTime = m_Buffer0.StartTime * CLOCK_TICK_TIME;
            double endTime = m_Buffer0.EndTime * CLOCK_TICK_TIME;



            ShortDisplayChunk displayChunk = new ShortDisplayChunk();

            long startL = (long)((startTime) / CLOCK_TICK_TIME);
            long endL = (long)((endTime) / CLOCK_TICK_TIME);
            int numberOfPointsToRetrieve = numberOfPoints;
            long resetTime = 0; 
            displayChunk = m_Buffer2.GetDisplaySeries(startTime, endTime, numberOfPointsToRetrieve, resetTime);
            if (displayChunk.DisplayDataChunk.Count == 0)
            {
                displayChunk = m_Buffer1.GetDisplaySeries(startTime, endTime, numberOfPointsToRetrieve, resetTime);
                if (displayChunk.DisplayDataChunk.Count == 0)
                {
                    displayChunk = m_Buffer0.GetDisplaySeries(startL, endL, numberOfPointsToRetrieve);
                }
            }
            if (displayChunk.DisplayDataChunk.Count > 1)
            {
                double actualDistanceScale = displayChunk.StartLongTime * CLOCK_TICK_TIME;
                double actualDistanceEnd = displayChunk.EndLongTime * CLOCK_TICK_TIME;
                double deltaX = (actualDistanceEnd - actualDistanceScale) / displayChunk.DisplayDataChunk.Count;


                for (int i = 0; i < displayChunk.DisplayDataChunk.Count; i++)
                {
                    //Sign magnitude conversion
                    //First bit is put to achieve the sign magnitude conversion
                    //1 corresponds to negative part while 0 corresponds to the positive part
                    short temp = displayChunk.DisplayDataChunk[i];
                    double displayvalue = 0;
                    // temp >> 12 equals 1 only for 0x1000 to 0x1FFF, bit 12 set and nothing above,
                    // and those become negative. Example: 0x1064 gives -100 / 1000 = -0.1, 0x0064
                    // gives 0.1. Higher bits or negative shorts take the positive branch with only
                    // their low 12 bits.
                    if ((temp >> 12) == 1)
                    {
                        //getting the sign part of the data 
                        displayvalue = ((temp & (0xFFF))) * -1;

                        //converting the bit value to mv
                        displayvalue = displayvalue / 1000;
                    }
                    else
                    {
                        displayvalue = temp & (0xFFF);
                        displayvalue = displayvalue / 1000;
                    }
                    double DisplayValue = displayvalue;
                
                    if (Double.IsNaN(DisplayValue) || Double.IsInfinity(DisplayValue))
                        DisplayValue = 0;
                    double time = actualDistanceScale + (deltaX * (i));
                    myDisplayChunk.DisplayDataChunk.Add(DisplayValue);
                }


                myDisplayChunk.AbsoluteStartTime = displayChunk.StartLongTime;
                myDisplayChunk.AbsoluteEndTime = displayChunk.EndLongTime;
                myDisplayChunk.StartDataLongTime = (actualDistanceScale > inStartTime) ? (long)(actualDistanceScale / CLOCK_TICK_TIME) : (long)(inStartTime / CLOCK_TICK_TIME);
                myDisplayChunk.EndDataLongTime = inEndTime < actualDistanceEnd ? (long)(inEndTime / CLOCK_TICK_TIME) : (long)(actualDistanceEnd / CLOCK_TICK_TIME);
                // Both the maximum and the minimum are divided by 1000.
                myDisplayChunk.YaxisMax = m_Buffer1.YAxisMax / 1000;
                myDisplayChunk.YaxisMin = m_Buffer1.YAxisMin / 1000;
                


            }
            return myDisplayChunk;
        }

        /// <summary>
        /// Returns timed, gradient-converted points for a window and caches them; repeating the
        /// same window extends the cached list instead of fetching it all again.
        /// </summary>
        public List<BasePoint> GetDisplaySeries(double inStartTime, double inEndTime, int numberOfPoints)
        {

            double startTime = inStartTime;
            double endTime = inEndTime;
            long intervalPadding = 0;
            List<BasePoint> DisplayChunk = new List<BasePoint>();

            if (inStartTime > inEndTime)
                return DisplayChunk;

            // Adding caching to prevent the image "moving backwards" on some image events 
            //  if the data has already been sent and is starting and ending at the same place just return it
            if (m_PreviousStartTime == inStartTime && m_PreviousEndTime == inEndTime)
            {
                // Only a cache of 10000 or more points is reused; a smaller one is cleared and the
                // window is fetched fresh.
                if(m_PreviousDisplayPoints.Count >= 10000)
                {
                    // DisplayChunk becomes the cached list itself, so the points fetched below are
                    // appended to it.
                    DisplayChunk = m_PreviousDisplayPoints;
                    if (DisplayChunk.Count > 2)
                    {
                        // Reverse math engineer the number of points
                        double dt = DisplayChunk[1].TimeStampInSeconds - DisplayChunk[0].TimeStampInSeconds;
                        // The fetch is narrowed to the tail after the last cached point. Example:
                        // spacing 0.001 s, last point 5.0 s, end 5.5 s: 500 more points are
                        // requested, with intervalPadding 100000 ticks passed to the memory
                        // buffers.
                        intervalPadding = (long)(dt/ CLOCK_TICK_TIME);

                        startTime = DisplayChunk[DisplayChunk.Count - 1].TimeStampInSeconds;
                        endTime = this.EndTime * CLOCK_TICK_TIME;
                        numberOfPoints = (int)((endTime - startTime)/dt);
                    }
                    else
                    {
                        DisplayChunk.Clear();
                    }
                }
                else
                {
                    m_PreviousDisplayPoints.Clear();
                }
            }
            // Recorded before fetching, so the next identical call takes the cache path.
            m_PreviousStartTime = inStartTime;
            m_PreviousEndTime = inEndTime;

            ShortDisplayChunk displayChunk = new ShortDisplayChunk();
            // endTime is clamped to the EndTime property before it is turned into ticks.
            if (endTime > this.EndTime)
                endTime = this.EndTime;


            long startL = (long)((startTime) / CLOCK_TICK_TIME);
            long endL = (long)((endTime) / CLOCK_TICK_TIME);
            displayChunk = m_Buffer2.GetDisplaySeries(startTime, endTime, numberOfPoints, intervalPadding);
            if (displayChunk.DisplayDataChunk.Count == 0)
            {
                displayChunk = m_Buffer1.GetDisplaySeries(startTime, endTime, numberOfPoints, intervalPadding);
                if (displayChunk.DisplayDataChunk.Count == 0)
                {
                    displayChunk = m_Buffer0.GetDisplaySeries(startL, endL, numberOfPoints);
                }
            }
            if (displayChunk.DisplayDataChunk.Count > 1)
            {
                double actualDistanceScale = displayChunk.StartLongTime * CLOCK_TICK_TIME;
                double actualDistanceEnd = displayChunk.EndLongTime * CLOCK_TICK_TIME;
                double deltaX = (actualDistanceEnd - actualDistanceScale) / displayChunk.DisplayDataChunk.Count;
                for (int i = 0; i < displayChunk.DisplayDataChunk.Count; i++)
                {
                    double DisplayValue = 0;
                    double gradient = 0;
                    // This differs from ConvertToNominalValues: ranges are matched on the
                    // offset-adjusted value, the table's Gradient is used unscaled, and the class
                    // Offset is used, not each entry's.
                    double dVal = (double)displayChunk.DisplayDataChunk[i] - Offset; //Offset changed in "Sensor Output Gradient" table
                    // Where ranges overlap the first match in enumeration order wins; First and
                    // Last below also follow the dictionary's enumeration order.
                    List<KeyValuePair<int, Gradientinfo>> myGradientInfo = (from x in Gradient where dVal >= x.Value.dStartVal && dVal < x.Value.dStopVal select x).ToList();
                    if (myGradientInfo.Count > 0)
                        gradient = myGradientInfo[0].Value.Gradient;
                    // With no matching range or a non-positive gradient, raw values at or below
                    // the first start take the first gradient and values at or above the last stop
                    // take the last. A value in a gap keeps its gradient, a zero gradient leaves
                    // dVal undivided, and an empty table divides by 1.
                    if (gradient <= 0)//Default for outer range
                    {
                        if (Gradient.Count > 0)
                        {
                            if (displayChunk.DisplayDataChunk[i] <= Gradient.First().Value.dStartVal)
                                gradient = Gradient.First().Value.Gradient;
                            else if (displayChunk.DisplayDataChunk[i] >= Gradient.Last().Value.dStopVal)
                                gradient = Gradient.Last().Value.Gradient; 
                      }
                        else
                            gradient =1;
                    }
                    if(gradient != 0)
                        DisplayValue = dVal/gradient;
                    else
                        DisplayValue = dVal;
                    if (Double.IsNaN(DisplayValue) || Double.IsInfinity(DisplayValue))
                        DisplayValue = 0;
                    double time = actualDistanceScale + (deltaX * (i));
                    // Times are spread evenly over the served chunk: start + i * (end - start) /
                    // count.
                    DisplayChunk.Add(new BasePoint(time, DisplayValue));
                }
            }


            // The returned list is also kept as the cache, so the caller holds the same list later
            // calls may append to.
            m_PreviousDisplayPoints = DisplayChunk;
            return DisplayChunk;
        }

        /// <summary>
        /// Uses the same window cache fields as GetDisplaySeries but converts through
        /// ConvertToNominalValues. It fills a value-only ShortDisplayPoint to return and a timed
        /// list that becomes the cache.
        /// </summary>
        public ShortDisplayPoint GetDisplayPointsOffline(double inStartTime, double inEndTime, int numberOfPoints)
        {

            double startTime = inStartTime;
            double endTime = inEndTime;
            long intervalPadding = 0;
            ShortDisplayPoint DisplayChunkxx = new ShortDisplayPoint();
            List<BasePoint> DisplayChunk = new List<BasePoint>();

            if (inStartTime > inEndTime)
                return DisplayChunkxx;

            // Adding caching to prevent the image "moving backwards" on some image events 
            //  if the data has already been sent and is starting and ending at the same place just return it
            if (m_PreviousStartTime == inStartTime && m_PreviousEndTime == inEndTime)
            {
                if (m_PreviousDisplayPoints.Count >= 10000)
                {
                    DisplayChunk = m_PreviousDisplayPoints;
                    if (DisplayChunk.Count > 2)
                    {
                        // Reverse math engineer the number of points
                        double dt = DisplayChunk[1].TimeStampInSeconds - DisplayChunk[0].TimeStampInSeconds;
                        intervalPadding = (long)(dt / CLOCK_TICK_TIME);

                        startTime = DisplayChunk[DisplayChunk.Count - 1].TimeStampInSeconds;
                        endTime = this.EndTime * CLOCK_TICK_TIME;
                        numberOfPoints = (int)((endTime - startTime) / dt);
                    }
                    else
                    {
                        DisplayChunk.Clear();
                    }
                }
                else
                {
                    m_PreviousDisplayPoints.Clear();
                }
            }
            m_PreviousStartTime = inStartTime;
            m_PreviousEndTime = inEndTime;

            ShortDisplayChunk displayChunk = new ShortDisplayChunk();
            if (endTime > this.EndTime)
                endTime = this.EndTime;


            long startL = (long)((startTime) / CLOCK_TICK_TIME);
            long endL = (long)((endTime) / CLOCK_TICK_TIME);

            displayChunk = m_Buffer2.GetDisplaySeries(startTime, endTime, numberOfPoints, intervalPadding);
            if (displayChunk.DisplayDataChunk.Count == 0)
            {
                displayChunk = m_Buffer1.GetDisplaySeries(startTime, endTime, numberOfPoints, intervalPadding);
                if (displayChunk.DisplayDataChunk.Count == 0)
                {
                    displayChunk = m_Buffer0.GetDisplaySeries(startL, endL, numberOfPoints);
                }
            }
            if (displayChunk.DisplayDataChunk.Count > 1)
            {
                double actualDistanceScale = displayChunk.StartLongTime * CLOCK_TICK_TIME;
                double actualDistanceEnd = displayChunk.EndLongTime * CLOCK_TICK_TIME;
                double deltaX = (actualDistanceEnd - actualDistanceScale) / displayChunk.DisplayDataChunk.Count;
                for (int i = 0; i < displayChunk.DisplayDataChunk.Count; i++)
                {
                    double DisplayValue = 0;
                    DisplayValue = ConvertToNominalValues(displayChunk.DisplayDataChunk[i]);
                    if (Double.IsNaN(DisplayValue) || Double.IsInfinity(DisplayValue))
                        DisplayValue = 0;
                    double time = actualDistanceScale + (deltaX * (i));
                    // On a cache hit the returned ShortDisplayPoint holds only the newly fetched
                    // tail, while the cached list holds everything.
                    DisplayChunkxx.DisplayDataChunk.Add(DisplayValue);
                    DisplayChunk.Add(new BasePoint(time, DisplayValue));
                }
                DisplayChunkxx.AbsoluteStartTime = displayChunk.StartLongTime;
                // Data bounds and absolute bounds are both the served chunk's span, since no
                // padding is applied here.
                DisplayChunkxx.StartDataLongTime = displayChunk.StartLongTime;
                DisplayChunkxx.EndDataLongTime = displayChunk.EndLongTime;
                DisplayChunkxx.AbsoluteEndTime = displayChunk.EndLongTime;
                DisplayChunkxx.YaxisMax = (int)Math.Ceiling(ConvertToNominalValues(m_Buffer1.YAxisMax));
                DisplayChunkxx.YaxisMin = (int)Math.Floor(ConvertToNominalValues(m_Buffer1.YAxisMin));
            }
            m_PreviousDisplayPoints = DisplayChunk;
            return DisplayChunkxx;
        }

        /// <summary>
        /// Builds the live view from Buffer3 with no window arguments, taking its axis range from
        /// Buffer3 rather than Buffer1.
        /// </summary>
        public ShortDisplayPoint GetDisplayPoints()
        {
            ShortDisplayPoint myDisplayChunk = new ShortDisplayPoint();
            myDisplayChunk.AbsoluteStartTime = m_Buffer3.StartTime;
            myDisplayChunk.StartDataLongTime = m_Buffer3.StartTime;
            myDisplayChunk.EndDataLongTime = m_Buffer3.EndTime;
            // The projected end of a full Buffer3: its start plus m_L3SIZE times the sample
            // interval times half the sample multiplier.
            myDisplayChunk.AbsoluteEndTime = m_Buffer3.StartTime + (m_L3SIZE * m_Buffer3.SampleIntervel * (m_Buffer3.SampleMultiplier / 2));
            myDisplayChunk.YaxisMax = (int)Math.Ceiling(ConvertToNominalValues(m_Buffer3.YAxisMax));
            myDisplayChunk.YaxisMin = (int)Math.Floor(ConvertToNominalValues(m_Buffer3.YAxisMin));
            // A lower axis bound below -15 is raised to -15.
            if (myDisplayChunk.YaxisMin < -15) myDisplayChunk.YaxisMin = -15;
            ShortDisplayChunk displayChunk = m_Buffer3.GetDisplayPoints();
            if (displayChunk.DisplayDataChunk.Count > 1)
            {
                double actualDistanceScale = displayChunk.StartLongTime * CLOCK_TICK_TIME;
                double actualDistanceEnd = displayChunk.EndLongTime * CLOCK_TICK_TIME;
                double deltaX = (actualDistanceEnd - actualDistanceScale) / displayChunk.DisplayDataChunk.Count;
                for (int i = 0; i < displayChunk.DisplayDataChunk.Count; i++)
                {
                    double DisplayValue = 0;
                    DisplayValue = ConvertToNominalValues(displayChunk.DisplayDataChunk[i]);
                    if (Double.IsNaN(DisplayValue) || Double.IsInfinity(DisplayValue))
                        DisplayValue = 0;
                    double time = actualDistanceScale + (deltaX * (i));
                    myDisplayChunk.DisplayDataChunk.Add(DisplayValue);
                }
            }

            return myDisplayChunk;
        }

        /// <summary>
        /// Converts one raw sample with the gradient table. A matching entry's Gradient is scaled
        /// by 1000 and that entry's Offset is used. Example: range [0, 4096), Gradient 0.002,
        /// Offset 100 gives gradient 2, so raw 600 becomes (600 - 100) / 2 = 250.
        /// </summary>
        private double ConvertToNominalValues(short lsadcValue)
        {
            double dispvalue;
            double gradient= 0;
            double dVal = (double)lsadcValue - Offset; //Offset changed in "Sensor Output Gradient" table
            // Ranges are matched on the raw sample, start inclusive and stop exclusive; the first
            // match in enumeration order is taken.
            List<KeyValuePair<int, Gradientinfo>> myGradientInfo = (from x in Gradient where lsadcValue >= x.Value.dStartVal && lsadcValue < x.Value.dStopVal select x).ToList();
            double offset = 0;
            if (myGradientInfo.Count > 0)
            {
                gradient = myGradientInfo[0].Value.Gradient*1000; //convert in "nano delta" -> e-9
                offset = myGradientInfo[0].Value.Offset;
            }
            // With no match or a non-positive gradient, samples at or below the first entry's
            // start use the first entry and samples at or above the last entry's stop use the
            // last. A sample in a gap keeps gradient 0 and is only offset.
            if (gradient <= 0)//Default for outer range
            {   
                if (Gradient.Count > 0)
                {
                    if (lsadcValue <= Gradient.First().Value.dStartVal)
                    {
                        gradient = Gradient.First().Value.Gradient*1000; //convert in "nano delta" -> e-9
                        offset = Gradient.First().Value.Offset;
                    }
                    else if (lsadcValue >= Gradient.Last().Value.dStopVal)
                    {
                        gradient = Gradient.Last().Value.Gradient*1000; //convert in "nano delta" -> e-9
                        offset = Gradient.Last().Value.Offset;
                    }   
                }
                else
                    gradient = 1;
            }
            // The chosen entry's Offset is subtracted, replacing the class Offset used above. With
            // an empty table the offset stays 0 and gradient 1, so the raw value comes back
            // unchanged.
            dVal = (double)lsadcValue - offset;
            if (gradient != 0)
                dispvalue = dVal / gradient;
            else
                dispvalue = dVal;
            return dispvalue;
        }

        /// <summary>
        /// Reads the one stored sample at a time given in seconds from the file buffer and converts
        /// it with the same table lookup as ConvertToNominalValues.
        /// </summary>
        public double GetVoltageAtTime(double time, int ichnelno)
        {
            double dispvalue;
            long startTime = (long)(time / CLOCK_TICK_TIME);
            double gradient = 0;
            double offset = 0;
            short sdata = m_Buffer0.GetDataAtTime(startTime);
            // Channels 11 and 12 return the raw sample without conversion.
            if (ichnelno == 11 || ichnelno == 12)
                return sdata;
            double dVal = (double)sdata - Offset; //Offset changed in "Sensor Output Gradient" table
            List<KeyValuePair<int, Gradientinfo>> myGradientInfo = (from x in Gradient where sdata >= x.Value.dStartVal && sdata < x.Value.dStopVal select x).ToList();
            if (myGradientInfo.Count > 0)
            {
                gradient = myGradientInfo[0].Value.Gradient*1000; //convert in "nano delta" -> e-9
                offset = myGradientInfo[0].Value.Offset;
            }
            if (gradient <= 0)//Default for outer range
            {
                if (Gradient.Count > 0)
                {
                    // Unlike ConvertToNominalValues, this fallback tests the Offset-adjusted
                    // value: at or below 0 uses the first entry, and at or above the last entry's
                    // stop uses the last.
                    if (dVal <= 0)
                    {
                        gradient = Gradient.First().Value.Gradient*1000; //convert in "nano delta" -> e-9
                        offset = Gradient.First().Value.Offset;
                    }
                    else if (dVal >= Gradient.Last().Value.dStopVal)
                    {
                        gradient = Gradient.Last().Value.Gradient*1000; //convert in "nano delta" -> e-9
                        offset = Gradient.Last().Value.Offset;
                    }
                }
                else
                    gradient = 1;
            }
            dVal = (double)sdata - offset;
            if (gradient != 0)
                dispvalue = dVal / gradient;
            else
                dispvalue = dVal;
            return dispvalue;
        }

        public int GetIndexFromTime(double time)
        {
            // Seconds become ticks, and the file buffer maps them to a sample index.
            long startTime = (long)(time / CLOCK_TICK_TIME);
            return m_Buffer0.GetIndexFromTime(startTime);
        }
        /// <summary>
        /// Having the 2k ADSampling Range
        /// </summary>
        /// <param name="newData"></param>
        /// <returns></returns>
        public bool AddData(List<short> newData, long sampleInterval)
        {
            // Always returns true.
            bool ok = true;
            // The interval is stored as given, and the same batch then goes into all four tiers in
            // this order.
            SampleIntervel = sampleInterval;


            m_Buffer0.AddData(newData,sampleInterval);
            m_Buffer1.AddData(newData, sampleInterval);
            m_Buffer2.AddData(newData, sampleInterval);
            m_Buffer3.AddData(newData, sampleInterval);

            return ok;
        }


        #endregion

        #region Cumulative Functions

      
        public string RawFileName
        {
            // The name lives in the file buffer, so reading and writing it go straight through.
            get { return m_Buffer0.FileName; }
            set{ m_Buffer0.FileName = value;}
        }

        /// <summary>
        /// Function to load trace data from a file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool LoadTrace(string fileName)
        {
            bool ok = false;

            // A missing file returns false without touching any buffer. Only the file buffer is
            // loaded, so window queries reach the loaded data only when Buffer2 and Buffer1 return
            // no points.
            if (System.IO.File.Exists(fileName))
            {
                ok = m_Buffer0.LoadTrace(fileName);
            }

            return ok;
        }
        /// <summary>
        /// Function to load trace data from a file for PicoScope
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool LoadPicoScopeTrace(string fileName)
        {
            bool ok = false;
            // A missing file returns false; otherwise the file buffer's result is returned.
            if (File.Exists(fileName))
            {
                ok = m_Buffer0.LoadPicoScopeTrace(fileName);
            }

            return ok;
        }
       
        /// <summary>
        /// Reads a whole file as 16-bit samples without touching any buffer or the stream's state.
        /// </summary>
        public List<short> ReadCompleteData(string filename)
        {

            byte[] content = new byte[1000];
            short[] data = null;
            // FileShare.ReadWrite lets this open succeed while another handle is reading or
            // writing the file.
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {

                content = new byte[fs.Length];
                fs.Read(content, 0, content.Length);
            }
            //Convert back to short
            data = new short[content.Length / 2];
            // BlockCopy reinterprets the bytes two per short in the machine's byte order.
            Buffer.BlockCopy(content, 0, data, 0, content.Length);
            return data.ToList();

        }

        /// <summary>
        /// Clears the window cache so the next query fetches fresh data, then closes the file
        /// buffer; the memory buffers keep their data. Always returns true.
        /// </summary>
        public bool Close()
        {

            bool result = true;

            // Reset Caching
            m_PreviousDisplayPoints.Clear();
            m_PreviousEndTime = 0.0;
            m_PreviousStartTime = 0.0;
            m_Buffer0.Close();

            return result;

        }

        /// <summary>
        /// Runs Dispose when the object is collected without being disposed; the SuppressFinalize
        /// in Dispose keeps this from running after an explicit Dispose.
        /// </summary>
        ~DataStream()
        {

            Dispose();

        }

        public void Dispose()
        {
            // Only the file buffer is closed; the null-conditional call lets this run even when
            // m_Buffer0 was never assigned.
            m_Buffer0?.Close();
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
