/*
 * Builds an eye-diagram image from a sampled ISignal by overlaying a window around each unit
 * interval (UI) into a hit-count matrix, then rendering that matrix into a Bitmap with a grid,
 * axis labels and optional mask polygons. A constructor fixes the matrix size, the voltage range
 * and the bit interval, and InitializeSignalData widens that range. PlotEyeDiagram samples the
 * signal around the midpoint of every EyeUI through SetEyeDiagramHitMatrix, adding to counts that
 * persist until ClearEyeDiagram zeroes them. DrawEyeDiagramBitMap resamples the counts to the
 * requested size and paints the grid and mask first, then marks hit pixels yellow, or red where
 * they fall on mask blue, which sets IsMaskViolated. PlotEyeDiagram computes shared scale fields
 * from the matrix size, and DrawEyeDiagramBitMap recomputes them from the bitmap size before
 * calling its drawing helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace AppFrameWork
{
    /// <summary>
    /// Holds the cumulative hit matrix and the scale state between calls, so one instance serves
    /// one signal and one bit interval for as many PlotEyeDiagram and DrawEyeDiagramBitMap rounds
    /// as the caller makes.
    /// </summary>
    public class EyeDiagramMaker
    {
        /*
         * The mask vertex data, the Eye Diagram and the Mask polygon are created in the same matrix sapce. However,
         * a Mask and Eye Diagram and subject to several mathematic transformations before creating the actual image displayed in the waveform screen.
         * Therefore, these individual transformations are stored permanently in different matrices and used to construct the final bitmap that would be
         * displayed in the waveform screen.
         */

        public bool IsMaskViolated
        {
            // Reflects only the most recent DrawEyeDiagramBitMap call, which resets it to false
            // and sets it when any hit pixel lands on a mask pixel.
            get { return m_MaskViolated; }
        }

        /// <summary>
        /// PlotEyeDiagram overwrites this with 1 on every call, so a value set beforehand does not
        /// survive a plot.
        /// </summary>
        public int NumberOfEyeDiagramUI
        {
            get { return m_NumberOfEyeUIPlot; }
            set { m_NumberOfEyeUIPlot = value; }
        }

        /// <summary>
        /// Reads and writes the m_XAxisLable field.
        /// </summary>
        public string EyeDiagramName
        {
            get { return m_XAxisLable; }
            set { m_XAxisLable = value; }
        }
        
        /// <summary>
        /// Reads and writes the m_EyeDiagramName field.
        /// </summary>
        public string X_AxisName
        {
            get { return m_EyeDiagramName; }
            set { m_EyeDiagramName = value; }
        }
        
        /// <summary>
        /// Reads and writes the m_YAxisLable field.
        /// </summary>
        public string Y_AxisName
        {
            get { return m_YAxisLable; }
            set { m_YAxisLable = value; }
        }



        /// <summary>
        /// Indexed [column, row]: the first index is the time column across the window and the
        /// second is the voltage row counted upward from the minimum voltage; each cell counts how
        /// many samples or fill steps landed there.
        /// </summary>
        private int[,] m_EyeDiagramHitMatrix;
        private int[,] m_MaskMatrix;
        /// <summary>
        /// Length of one UI in signal sample positions; it is replaced in PlotEyeDiagram by either
        /// the given bitWidth or the average of the first and last EyeUI widths.
        /// </summary>
        private double m_AvgBitInterval;
        private double m_UIStartIndex;
        private double m_EndOfBurst;
        /// <summary>
        /// After InitializeSignalData these hold the widened display range rather than the values
        /// passed to the constructor.
        /// </summary>
        private double m_MinVoltageLevel;
        private double m_MaxVoltageLevel;
        private double m_MaskMinVoltageLevel;
        private double m_MaskMaxVoltageLevel;
        private List<List<double>> m_ListOfMaskVertex;
        private System.Drawing.Color m_MaskColor;
        private System.Drawing.Color m_MaskViolationColor;
        private System.Drawing.Color m_EyeDiagramBackcolor;
        private System.Drawing.Color m_EyeDiagramGridColor;
        private bool m_ShowGrid;
        private bool m_MaskViolated = false;
        /// <summary>
        /// Source of the sample values; SetEyeDiagramHitMatrix reads it through GetSafeData_Avg and
        /// briefly switches off its CreateDisplayBuffer flag.
        /// </summary>
        private ISignal m_Signal;


        /// <summary>
        /// Mask polygons are drawn only when its ListOfMaskVertex is non-empty; the vertices are
        /// added through AddMaskRegionVertexData.
        /// </summary>
        public EyeDiagramMaskVertexData m_MaskVertexdata = new EyeDiagramMaskVertexData();
        /// <summary>
        /// Filled by DrawEyeDiagramBitMap with the displayed voltage range, mapping the minimum
        /// voltage to pixel 0 and the maximum to the bitmap height.
        /// </summary>
        public EyeDiagramVoltageLevelData m_VoltageLevelData = new EyeDiagramVoltageLevelData();


        /// <summary>
        /// Represents the value contained by each element of the Y axis
        /// </summary>
        private double m_YAxisIncrementValue = 0;
        /// <summary>
        /// Represents the value contained by each element of the X axis
        /// </summary>
        private double m_XAxisIncrementValue = 0;


        private String m_EyeDiagramName;
        private String m_XAxisLable;
        private String m_YAxisLable;

        public double m_X_Axis_label_MaxValue = 1;
        public double m_X_Axis_labelMinValue = 0;

        private int m_NumberOfEyeUIPlot;
        private int m_MatrixHeightPixels;
        private int m_MatrixWidthPixels;

        public int EyePlotHeightPixels = 0;
        public int EyePlotWidthPixels = 0;

        /*
         *        
         *        Vn+1
         * ---------------------
         * |            .     .|
         * |        .         .|
         * |    .       Vn    .|
         * |  .             . |
         * |.               .  |
         * ---------------------
         *        
         * Note:
         * x axis factor is used to avoid clipping. This factor extends the window on both sides by 
         * x*AverageBitInterval.
         */
        private double m_UIExtensionFactor = 0.1;
        /// <summary>
        /// Width of the plotted window in UIs: the requested UI count plus an extension on each
        /// side, giving 1 + 2 × 0.1 = 1.2 by default.
        /// </summary>
        private double m_TotalUIComponetUsedForPloting = 0;
        /// <summary>
        /// Number of pixel columns taken by both side extensions together; with a 100-sample bit
        /// interval and 0.2 samples per column it is 0.1 × 100 × 2 / 0.2 = 100 columns.
        /// </summary>
        private int m_PlotPointsUsedForUIExtenstion = 0;
        /// <summary>
        /// Scratch value that InitializeSignalData reuses for the upper margin and then for the
        /// lower one.
        /// </summary>
        private double m_overHead = 0;
        /// <summary>
        /// Either a resampled copy of the hit matrix or the hit matrix itself, depending on the
        /// size requested in DrawEyeDiagramBitMap.
        /// </summary>
        private int[,] eyePlot;
        private int[,] MaskPlot;
        /// <summary>
        /// Pixel offsets used when placing axis label text.
        /// </summary>
        private int LableOffsetXAxis = 5;
        private int LableOffsetYAxis = 2;
        /// <summary>
        /// Pixel spacing between vertical grid lines, set by DrawEyeDiagramBitMap to one twentieth
        /// of the matrix width (30 for 600 columns).
        /// </summary>
        private int m_XAxisStepSize = 0;

        /// <summary>
        /// Pixel spacing between horizontal grid lines and between Y-axis labels.
        /// </summary>
        private int m_YAxisStepSize = 60;
        /// <summary>
        /// Margin added around the plot inside the bitmap; at 0 the plot pixels map one-to-one onto
        /// the bitmap pixels.
        /// </summary>
        private int m_OffsetToStartDrawing = 0;
        /// <summary>
        /// Bitmap size from the latest DrawEyeDiagramBitMap call; the grid, label and mask helpers
        /// read these instead of taking parameters.
        /// </summary>
        private int m_BitMapHeight = 0;
        private int m_BitMapWidth = 0;
        /// <summary>
        /// Start position of the grid lines, copied from m_OffsetToStartDrawing on each draw.
        /// </summary>
        private int m_AxisLinesOffset = 0;

        /// <summary>
        /// Mask polygons in unflipped bitmap pixels, rebuilt on every draw that has mask vertices.
        /// </summary>
        private List<List<Point>> MaskVertexList = new List<List<Point>>();
        private bool enableAvg = false;

        /// <summary>
        /// Uses the given matrix size and takes the time range from the signal's chunk indices; the
        /// mask voltage levels stay at 0, so InitializeSignalData keeps the range at least 0.1
        /// above and below zero.
        /// </summary>
        public EyeDiagramMaker(int height, int width, ISignal signal, double averageBitInterval,
            double minVoltage, double maxVoltage)
        {
            // Must run first because it resets the dimensions and voltages that the following
            // lines overwrite.
            Initialize();
            m_MatrixHeightPixels = height;
            m_MatrixWidthPixels = width;
            m_Signal = signal;
            m_AvgBitInterval = averageBitInterval;
            m_MaxVoltageLevel = maxVoltage;
            m_MinVoltageLevel = minVoltage;

            // Allocated after the dimensions are known, as [width, height], to match the [column,
            // row] indexing used everywhere else.
            m_EyeDiagramHitMatrix = new int[m_MatrixWidthPixels, m_MatrixHeightPixels];
            m_MaskMatrix = new int[m_MatrixWidthPixels, m_MatrixHeightPixels];

            // Chunk indices of the signal define the sample range of this eye diagram.
            m_UIStartIndex = signal.ChunkStartIndex;
            m_EndOfBurst = signal.ChunkEndIndex;
            InitializeSignalData();
        }

        /// <summary>
        /// Keeps the 600 × 300 default matrix set by Initialize, because only the signal and
        /// voltage values are assigned here.
        /// </summary>
        public EyeDiagramMaker(ISignal signal, double averageBitInterval,
            double minVoltage, double maxVoltage)
        {
            Initialize();
            m_Signal = signal;
            m_AvgBitInterval = averageBitInterval;
            m_MaxVoltageLevel = maxVoltage;
            m_MinVoltageLevel = minVoltage;

            // Dimensions here are the Initialize defaults, 600 columns by 300 rows.
            m_EyeDiagramHitMatrix = new int[m_MatrixWidthPixels, m_MatrixHeightPixels];
            m_MaskMatrix = new int[m_MatrixWidthPixels, m_MatrixHeightPixels];

            m_UIStartIndex = signal.ChunkStartIndex;
            m_EndOfBurst = signal.ChunkEndIndex;
            InitializeSignalData();

        }

        /// <summary>
        /// Takes an explicit start and end of the burst, along with mask voltage limits that
        /// InitializeSignalData uses to keep the mask inside the displayed range.
        /// </summary>
        public EyeDiagramMaker(ISignal signal, double averageBitInterval,
            double bitStatIndex, double bustEndIndex, double minVoltage, double maxVoltage, double maskMinVoltage, double maskMaxVoltage)
        {
            Initialize();
            m_MaskMinVoltageLevel = maskMinVoltage;
            m_MaskMaxVoltageLevel = maskMaxVoltage;
            m_Signal = signal;
            m_AvgBitInterval = averageBitInterval;
            m_MaxVoltageLevel = maxVoltage;
            m_MinVoltageLevel = minVoltage;

            m_EyeDiagramHitMatrix = new int[m_MatrixWidthPixels, m_MatrixHeightPixels];
            m_MaskMatrix = new int[m_MatrixWidthPixels, m_MatrixHeightPixels];

            // The caller-supplied burst range replaces the signal's chunk indices.
            m_UIStartIndex = bitStatIndex;
            m_EndOfBurst = bustEndIndex;
            InitializeSignalData();
        }

        /// <summary>
        /// Zeroes every cell in place, so any other reference to the same array also sees zeros.
        /// </summary>
        private void ClearMatrix(int[,] matrixToClear)
        {
            for (int i = 0; i < matrixToClear.GetLength(0); ++i)
            {
                for (int j = 0; j < matrixToClear.GetLength(1); ++j)
                {
                    matrixToClear[i, j] = 0;
                }
            }
        }

        /// <summary>
        /// Sets the defaults that the constructors partly override: a 600-column by 300-row matrix,
        /// two UIs, zero voltages and no grid; the returned value is false regardless.
        /// </summary>
        private bool Initialize()
        {
            bool retval = false;
            //Setup default values for the Eye diagram matrix dimensions

            m_MatrixHeightPixels = 300;
            m_MatrixWidthPixels = 600;
            m_NumberOfEyeUIPlot = 2;

            m_AvgBitInterval = 0;
            m_MinVoltageLevel = 0;
            m_MaxVoltageLevel = 0;
            m_ListOfMaskVertex = new List<List<double>>();
            m_ShowGrid = false;

            return retval;
        }

        /// <summary>
        /// Assigns the range directly without the margins of InitializeSignalData; the next
        /// PlotEyeDiagram takes its row scale from these values, so call it before plotting for the
        /// change to affect hit rows.
        /// </summary>
        public void SetVoltageMinMaxValue(double dVoltMax, double dVoltMin)
        {
            m_MaxVoltageLevel = dVoltMax;
            m_MinVoltageLevel = dVoltMin;
        }

        /// <summary>
        /// Widens the voltage range so the trace has headroom and the mask fits inside it; every
        /// call widens it again, because it starts from the already widened values.
        /// </summary>
        public void InitializeSignalData()
        {
            // One UI plus m_UIExtensionFactor on each side, so the eye is not clipped at the
            // window edges.
            m_TotalUIComponetUsedForPloting = 1 + (2 * m_UIExtensionFactor);

            double dMax = m_MaxVoltageLevel;
            double dMin = m_MinVoltageLevel;

            // Upper headroom is 10% of the maximum; with max 1.0 and mask max 0.4, 1.1 is not
            // below 0.4 + 0.1 = 0.5, so the maximum becomes 1.1.
            m_overHead = dMax * 0.1;
            double dMarginFactor = 0.1;

            // If the padded maximum would fall below the mask top plus 0.1, the mask top decides
            // the maximum, so the mask polygon is never cut off above.
            if ((dMax + m_overHead) < (m_MaskMaxVoltageLevel + dMarginFactor))
            {
                m_MaxVoltageLevel = m_MaskMaxVoltageLevel + dMarginFactor;
            }
            else
            {
                m_MaxVoltageLevel = dMax + m_overHead;
            }
            // The lower margin uses the absolute value so that a negative minimum still moves
            // downward: min -1.0 gives a margin of 0.1 and -1.1.
            m_overHead = (Math.Abs(dMin * 0.1));
            // Mirrors the upper case: the mask bottom minus 0.1 wins when the padded minimum would
            // sit above it, so min 0 with mask min -0.4 gives -0.5.
            if ((dMin - m_overHead) > (m_MaskMinVoltageLevel - dMarginFactor))
            {
                m_MinVoltageLevel = m_MaskMinVoltageLevel - dMarginFactor;
            }
            else
            {
                m_MinVoltageLevel = dMin - m_overHead;
            }
        }

        /// <summary>
        /// This methods plots a single EyeUI or multiple EyeUI depending on the contents of the uiList object based on the value provided by NumberOfEyeDiagramUI property.
        /// The displayed UI information can be accessed by calling a DrawEyeDiagramBitMap method.
        /// </summary>
        /// <param name="uiList"></param>
        /// <param name="bitWidth"></param>
        /// <param name="UIComponent"></param>
        public void PlotEyeDiagram(List<EyeUI> uiList, double bitWidth, double UIComponent = 1)
        {
            //From the list of provided EyeUI objects, determine the exact amount of data to be used for plotting.
            //If the NumberOfEyeDiagram >= 1 the EyeUI objects returned by the filetered waveform will have more than one entries.
            //use only the first EyeUI object to calcualte the overal amount of data to be used for plotting.
            try
            {
                // Forced to 1 whatever value the caller set earlier.
                NumberOfEyeDiagramUI = 1;
                // UIComponent sets how many UIs wide the window is; the 0.2 extension is added to
                // it.
                m_TotalUIComponetUsedForPloting = UIComponent + (2 * m_UIExtensionFactor);
                // A bitWidth of 0 means estimate the UI length from the data; an empty uiList
                // makes First() throw, which is logged, and nothing is plotted.
                if (bitWidth == 0)
                {
                    // Average of the first and last UI widths: widths 98 and 102 give a 100-sample
                    // bit interval.
                    double firstUIWidth = uiList.First().EndOfUI - uiList.First().StartOfUI;
                    double lastUIWidth = uiList.Last().EndOfUI - uiList.Last().StartOfUI;
                    m_AvgBitInterval = (lastUIWidth + firstUIWidth) / 2.0f;
                }
                else
                {
                    m_AvgBitInterval = bitWidth;
                }
                
                // These scales are in matrix pixels and must be set before SetEyeDiagramHitMatrix,
                // which reads them; DrawEyeDiagramBitMap later recomputes them for the bitmap.
                m_YAxisIncrementValue = (m_MaxVoltageLevel - m_MinVoltageLevel) / m_MatrixHeightPixels;
                // Samples per pixel column: 100 × 1.2 / 600 = 0.2, so the value is below 1 and
                // SetEyeDiagramHitMatrix uses its column-by-column path.
                m_XAxisIncrementValue = (m_AvgBitInterval * m_TotalUIComponetUsedForPloting) / m_MatrixWidthPixels;
                m_PlotPointsUsedForUIExtenstion = (int)(m_UIExtensionFactor * m_AvgBitInterval * 2 * (1 / m_XAxisIncrementValue));


                //Calculate the time segments for the all UI objects in the list and plot them in baseband matr( Baseband matrices are not resized)
                double UIOffset = m_XAxisIncrementValue * m_MatrixWidthPixels / 2;

                //Cycle through the list of UI and plot entries
                for (int i = 0; i < uiList.Count; i++)
                {
                    // Every UI is centred on its midpoint so that successive UIs overlay one
                    // another; UI 1000 to 1100 has its midpoint at 1050.
                    double midPoint = uiList[i].StartOfUI + ((uiList[i].EndOfUI - uiList[i].StartOfUI) / 2);
                    double startIndex = midPoint - UIOffset;
                    double endIndex = midPoint + UIOffset;
                    // Half a window on each side of the midpoint (0.2 × 600 / 2 = 60 samples), so
                    // 1050 gives the range 990 to 1110; the hits add to whatever earlier calls
                    // left in the matrix.
                    SetEyeDiagramHitMatrix(startIndex, endIndex);
                }
            }
            catch (Exception e)
            {
                // Any failure, including one from an empty list, is logged and the call returns
                // normally, with the hits added before the failure kept.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "PlotEyeDiagram()" + e.Message.ToString());
            }
        }

        private void DrawLineInt(Bitmap bmp, int x1, int y1, int x2, int y2)
        {
            Pen myPen = new Pen(Color.White, 3);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.DrawLine(myPen, x1, y1, x2, y2);
            }
        }


        /// <summary>
        /// Draw the Voltage level text on the bitmap
        /// </summary>
        /// <param name="bmp"></param>
        private void DrawYAxisLables(Bitmap bmp)
        {
            try
            {
                Graphics g = Graphics.FromImage(bmp);
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

                // Labels start at the bottom edge of the bitmap and move up by m_YAxisStepSize
                // pixels, to match the already flipped image in which low voltages are at the
                // bottom.
                float YOffset = m_BitMapHeight;
                float XOffset = LableOffsetYAxis;

                // Each label step covers m_YAxisStepSize pixels of voltage: with a 2.2 V range
                // over 300 pixels that is 0.00733 × 60 ≈ 0.44 V per label.
                for (double i = m_MinVoltageLevel + m_YAxisIncrementValue; i < m_MaxVoltageLevel; i += m_YAxisIncrementValue * m_YAxisStepSize)
                {
                    g.DrawString((i.ToString("0.##")), new Font("Arial", 8, System.Drawing.FontStyle.Bold), System.Drawing.Brushes.DarkGray, XOffset, YOffset);
                    YOffset -= m_YAxisStepSize;
                }
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "DrawYAxisLables()" + e.Message.ToString());
            }
        }
        /// <summary>
        /// Draws a dashed grid whose spacing is in bitmap pixels; it runs before the mask and the
        /// trace, so both paint over it.
        /// </summary>
        private void DrawGridLines(Bitmap bmp)
        {
            try
            {
                // Semi-transparent gray (alpha 100) keeps the grid from matching the mask blue
                // that the hit loop tests for.
                System.Drawing.Pen pen = new System.Drawing.Pen(Color.FromArgb(100, Color.Gray), 0.05f);
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                
                // Both counters are advanced before drawing, so the first lines sit one step in
                // from the offset rather than on the edge.
                float startX = m_AxisLinesOffset;
                float startY = m_AxisLinesOffset;

                //Draw lines horizontally
                for (double i = m_MinVoltageLevel; i <= m_MaxVoltageLevel; i += (m_YAxisIncrementValue * m_YAxisStepSize))
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        // One horizontal line per voltage step of m_YAxisStepSize pixels; the loop
                        // counter only limits how many lines are drawn.
                        startY += m_YAxisStepSize;
                        g.DrawLine(pen, m_AxisLinesOffset, startY, m_BitMapWidth, startY);
                    }
                }
                //Draw lines vertically
                for (double i = 0; i <= (m_AvgBitInterval * m_TotalUIComponetUsedForPloting); i += (m_XAxisIncrementValue * m_XAxisStepSize))
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        // Vertical lines are m_XAxisStepSize pixels apart; the loop bound is the
                        // window length in samples, stepped by the samples covered by one grid
                        // spacing.
                        startX += m_XAxisStepSize;
                        g.DrawLine(pen, startX, (float)m_AxisLinesOffset, startX, m_BitMapHeight);
                    }
                }
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "DrawGridLines()" + e.Message.ToString());
            }
        }

        /// <summary>
        /// Writes seven time labels along the bottom, from -extension to 1 + extension UI, and
        /// leaves that range in the public label fields for callers to read.
        /// </summary>
        public void DrawXAxisLables(Bitmap bmp)
        {
            double maxVal = 1;
            double minVal = 0;
            // The label range is fixed at one UI plus the extensions, giving -0.1 to 1.1, and does
            // not use the UIComponent passed to PlotEyeDiagram.
            m_X_Axis_label_MaxValue = maxVal + m_UIExtensionFactor;
            m_X_Axis_labelMinValue = minVal - m_UIExtensionFactor;

            Graphics g = Graphics.FromImage(bmp);
            float XOffset = m_BitMapWidth + m_OffsetToStartDrawing + LableOffsetXAxis;
            float YOffset = (float)m_OffsetToStartDrawing;

            double start = m_X_Axis_label_MaxValue;
            double stop = m_X_Axis_labelMinValue;
            // Six equal intervals: a 600-pixel bitmap gives labels every 100 pixels, and 1.2 / 6 =
            // 0.2 UI per interval, so the labels read -0.1, 0.1, 0.3, 0.5, 0.7, 0.9 and 1.1.
            int step = (m_BitMapWidth) / 6;
            double size = (start - stop) / 6;
            int fontSize = 8;
            int fontYPos = 15;
            string unit = " UI";

            // Text sits 15 pixels above the bottom edge; the inner labels are pulled 5 pixels left
            // of their tick to centre them roughly.
            g.DrawString(stop.ToString("0.##") + unit, new Font("Arial", fontSize), System.Drawing.Brushes.White, (float)0, (float)(m_BitMapHeight - fontYPos));
            g.DrawString((stop + size).ToString("0.##") + unit, new Font("Arial", fontSize), System.Drawing.Brushes.White, (float)(step - 5), (float)(m_BitMapHeight - fontYPos));
            g.DrawString((stop + (size * 2)).ToString("0.##") + unit, new Font("Arial", fontSize), System.Drawing.Brushes.White, (float)((step * 2) - 5), (float)(m_BitMapHeight - fontYPos));
            g.DrawString((stop + (size * 3)).ToString("0.##") + unit, new Font("Arial", fontSize), System.Drawing.Brushes.White, (float)((step * 3) - 5), (float)(m_BitMapHeight - fontYPos));
            g.DrawString((stop + (size * 4)).ToString("0.##") + unit, new Font("Arial", fontSize), System.Drawing.Brushes.White, (float)((step * 4) - 5), (float)(m_BitMapHeight - fontYPos));
            g.DrawString((stop + (size * 5)).ToString("0.##") + unit, new Font("Arial", fontSize), System.Drawing.Brushes.White, (float)((step * 5) - 5), (float)(m_BitMapHeight - fontYPos));
            // The last label is pulled back 25 pixels so that it stays inside the right edge.
            g.DrawString((start).ToString("0.##") + unit, new Font("Arial", fontSize), System.Drawing.Brushes.White, (float)((step * 6) - 25), (float)(m_BitMapHeight - fontYPos));
        }

        /// <summary>
        ///Draw the Bitmap Image based on the HitMatrix values and return it.
        ///Also, resize the the matrix sizes to fit the new height and width with the desired eye pattern.
        /// </summary>
        public Bitmap DrawEyeDiagramBitMap(int eyeHeight = 0, int eyeWidth = 0)
        {
            // Any failure makes the method return null, so callers must check the result.
            try
            {
                // Reset before drawing so that the flag describes this image only.
                m_MaskViolated = false;
                int prevEyeHeight = eyeHeight;
                int prevEyeWidth = eyeWidth;

                // A zero in either dimension means draw at the matrix's own size.
                if ((eyeWidth == 0) || (eyeHeight == 0))
                {
                    eyeHeight = m_MatrixHeightPixels;
                    eyeWidth = m_MatrixWidthPixels;
                }
                // Ratios of matrix size to target size (despite their names, the first is for
                // columns and the second for rows); 600 columns drawn at 300 gives 2.
                double heightResizeFactor = (double)m_MatrixWidthPixels / eyeWidth;
                double widthResizeFactor = (double)m_MatrixHeightPixels / eyeHeight;
                if ((eyeWidth != 0) && (eyeHeight != 0))
                {
                    //readjust the matrices based on the given height and width factor. i.e. resample the the base Hit matrix.
                    //increase of decrease the size of the hit matrix and reassign the values. This is done to incorporate zoomin/zoomout feature
                    //Perform the resizing of base hit martiz to an optimal size based on the value of provided with and height values.
                    if (widthResizeFactor > 1 && heightResizeFactor > 1)
                    {
                        //Both horizontally and vertically is increaed in size. So the axis must be decimated.
                        eyePlot = new int[eyeWidth, eyeHeight];
                        // Target is smaller in both directions: every source cell is added into
                        // target cell floor(index / ratio), so with ratio 2 source columns 4 and 5
                        // both go to column 2, and counts are summed rather than lost.
                        MaskPlot = new int[eyeWidth, eyeHeight];

                        for (int i = 0; i < m_MatrixWidthPixels; ++i)
                        {
                            for (int j = 0; j < m_MatrixHeightPixels; ++j)
                            {
                                int Yindex = (int)(Math.Floor((j / widthResizeFactor)));
                                int Xindex = (int)(Math.Floor((i / heightResizeFactor)));
                                try
                                {
                                    eyePlot[Xindex, Yindex] += m_EyeDiagramHitMatrix[i, j];
                                }
                                catch (Exception ex)
                                {
                                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "DrawEyeDiagramBitMap() - Error while resizing bitmap matrix" + ex.Message.ToString());
                                }
                            }
                        }
                    }
                    else if (widthResizeFactor < 1 && heightResizeFactor < 1)
                    {
                        //Both horizontally and vertically the size of the matrix is decreased . Therefore both axis must be interpolated
                        eyePlot = new int[eyeWidth, eyeHeight];
                        // Target is larger in both directions: every target cell copies source
                        // cell floor(index × ratio), so with ratio 0.5 target columns 4 and 5 both
                        // show source column 2.
                        MaskPlot = new int[eyeWidth, eyeHeight];
                        for (int i = 0; i < eyeWidth; ++i)
                        {
                            for (int j = 0; j < eyeHeight; ++j)
                            {
                                int Yindex = (int)(Math.Floor((j * widthResizeFactor)));
                                int Xindex = (int)(Math.Floor((i * heightResizeFactor)));
                                try
                                {
                                    eyePlot[i, j] = m_EyeDiagramHitMatrix[Xindex, Yindex];
                                }
                                catch (Exception ex)
                                {
                                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "DrawEyeDiagramBitMap() - Error while resizing bitmap matrix" + ex.Message.ToString());
                                }
                            }
                        }
                    }
                    else
                    {
                        // When one direction grows and the other shrinks, or the size is
                        // unchanged, the base matrix is drawn at its own size and the requested
                        // size is ignored.
                        eyePlot = m_EyeDiagramHitMatrix;
                        eyeWidth = m_MatrixWidthPixels;
                        eyeHeight = m_MatrixHeightPixels;
                    }
                }
                else
                {
                    eyePlot = m_EyeDiagramHitMatrix;
                    eyeWidth = m_MatrixWidthPixels;
                    eyeHeight = m_MatrixHeightPixels;
                }

                // The bitmap is the plot plus the drawing offset; with the default offset of 0 it
                // is exactly the plot size.
                m_AxisLinesOffset = m_OffsetToStartDrawing;
                m_BitMapHeight = eyeHeight + m_OffsetToStartDrawing; //Starting point for Y axis text
                m_BitMapWidth = eyeWidth + m_OffsetToStartDrawing; //Starting point for X axis text

                Bitmap bmp = new Bitmap(m_BitMapWidth, m_BitMapHeight);

                //Clear Graphics
                Graphics g = Graphics.FromImage(bmp);
                // Black background; the mask test later compares exact colours, so the background
                // must not be mask blue.
                g.Clear(Color.Black);
                g.Flush();

                // Scales are recomputed from the bitmap size, because the grid, labels and mask
                // mapping below all work in bitmap pixels; the next PlotEyeDiagram restores the
                // matrix-based values before it samples.
                m_YAxisIncrementValue = (m_MaxVoltageLevel - m_MinVoltageLevel) / m_BitMapHeight;
                m_XAxisIncrementValue = (m_AvgBitInterval * m_TotalUIComponetUsedForPloting) / m_BitMapWidth;
                // Extension width in bitmap columns; CreatePolygonVertexList subtracts it so that
                // mask X from 0 to 1 spans only the central UI.
                m_PlotPointsUsedForUIExtenstion = (int)(m_UIExtensionFactor * m_AvgBitInterval * 2 * (1 / m_XAxisIncrementValue));

                // The level data maps the displayed voltage range onto pixel rows 0 to the bitmap
                // height.
                m_VoltageLevelData.m_SignalMaxVoltage = m_MaxVoltageLevel;
                m_VoltageLevelData.m_SignalMinVoltage = m_MinVoltageLevel;
                m_VoltageLevelData.m_SignalMaxVoltageIndex = m_BitMapHeight;
                m_VoltageLevelData.m_SignalMinVoltageIndex = 0;
                // Grid spacing comes from the matrix width, not the bitmap width, so the spacing
                // in pixels stays the same when zooming.
                m_XAxisStepSize = m_MatrixWidthPixels / 20;
                // The grid goes first, so the mask and the trace overwrite it.
                DrawGridLines(bmp);

                // Mask polygons must be painted before the trace pixels, because the violation
                // test reads back the colour already under each hit.
                if (m_MaskVertexdata.ListOfMaskVertex.Count > 0)
                {
                    MaskVertexList.Clear();
                    // Converts the stored vertices into pixel points using the bitmap scales
                    // computed just above.
                    SetMaskData(m_BitMapWidth, m_BitMapHeight);
                    g = Graphics.FromImage(bmp);
                    for (int i = 0; i < MaskVertexList.Count; i++)
                    {
                        // Solid Color.Blue is the marker the hit loop looks for; any other colour
                        // here would stop violations from being detected.
                        g.FillPolygon(Brushes.Blue, MaskVertexList[i].ToArray());
                    }
                    g.Flush();
                }

                // Every non-zero cell becomes one pixel, regardless of its count; the image is
                // still in matrix orientation here, with row 0 at the top, until it is flipped
                // below.
                for (int i = 0; i < eyePlot.GetLength(0); ++i)
                {
                    for (int j = 0; j < eyePlot.GetLength(1); ++j)
                    {
                        if (eyePlot[i, j] != 0)
                        {
                            // A hit on a pixel whose ARGB exactly equals Blue counts as a mask
                            // violation and is shown red; all other hits are yellow.
                            if (bmp.GetPixel(i + m_OffsetToStartDrawing, j + m_OffsetToStartDrawing).ToArgb() == Color.Blue.ToArgb())
                            {
                                m_MaskViolated = true;
                                bmp.SetPixel(i + m_OffsetToStartDrawing, j + m_OffsetToStartDrawing, Color.FromArgb(255, Color.Red));
                            }
                            else
                            {
                                bmp.SetPixel(i + m_OffsetToStartDrawing, j + m_OffsetToStartDrawing, Color.FromArgb(255, Color.Yellow));
                            }
                        }
                    }
                }


                //Rotate the bitmap by 180
                bmp.RotateFlip(RotateFlipType.Rotate180FlipX);

                //Draw The Y-Axis Lables
                DrawYAxisLables(bmp);

                //Draw The X-Axis Lables
                DrawXAxisLables(bmp);

                Bitmap logoImg = null;
                int logHeight = 0, logWidth = 0;
                int iLogoWidth = 0, iLogoHeight = 0;

                logHeight = logWidth = 32;
                if (m_BitMapHeight <= m_BitMapWidth) iLogoWidth = iLogoHeight = (int)(m_BitMapWidth / 15.0);
                else iLogoWidth = iLogoHeight = (int)(m_BitMapHeight / 15.0);
                logHeight = iLogoHeight;
                logWidth = iLogoWidth;
                if (iLogoHeight < 30)
                {
                    logHeight = 30;
                    logWidth = 30;
                }
                int XPosition = 2;
                int YPosition = XPosition;
                if (logoImg != null)
                {
                    using (Graphics g1 = Graphics.FromImage(bmp))
                    {
                        g1.DrawImage(logoImg, (bmp.Width - logWidth) - XPosition, YPosition, logHeight, logWidth);
                    }
                }

                // Before returning, the image was flipped vertically so that the minimum voltage
                // sits at the bottom, and the labels were drawn after that flip so their text is
                // not mirrored.
                return bmp;
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "DrawEyeDiagramBitMap()" + e.Message.ToString());
                // Null signals a failed draw; IsMaskViolated may then reflect only part of the
                // image.
                return null;
            }
        }

        /// <summary>
        /// Any exception while building the polygons is logged, and the caller fills whatever
        /// MaskVertexList holds at that point.
        /// </summary>
        private void SetMaskData(int bitMapWidth, int bitMapHeight)
        {
            try
            {
                CreatePolygonVertexList(bitMapWidth, bitMapHeight);
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "DrawMaskOnBitMap()" + e.Message.ToString());
            }
        }
        private void FillTheMaskMatrix()
        {
            try
            {
                //Fill the masked area
                for (int i = 0; i < m_MaskMatrix.GetLength(0); i++)
                {
                    for (int j = 0; j < m_MaskMatrix.GetLength(1); j++)
                    {
                        if (m_MaskMatrix[i, j] != 0)
                        {
                            j++;
                            while (m_MaskMatrix[i, j] == 0 && (j < (m_MaskMatrix.GetLength(1) - 1)))
                            {
                                m_MaskMatrix[i, j] = 1;
                                j++;
                            }
                        }
                    }
                }
                SaveEyeDiagram(@"E:\");
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Maps vertex data, with X as a fraction of one UI and Y in volts, into unflipped bitmap
        /// pixels, producing one point list per polygon.
        /// </summary>
        private void CreatePolygonVertexList(int bitMapWidth, int bitMapHeight)
        {
            for (int k = 1; k <= m_MaskVertexdata.ListOfMaskVertex.Count; k++)
            {
                List<Point> aMaskList = new List<Point>();
                for (int i = 0; i < m_MaskVertexdata.ListOfMaskVertex[k].Count; i++)
                {
                    double voltage = m_MaskVertexdata.ListOfMaskVertex[k][i].YCoordinate;
                    // Voltage as a fraction of the displayed range: with -1.1 to 1.1, a vertex at
                    // 0 V gives 0.5.
                    double val = (voltage - m_MinVoltageLevel) / (m_MaxVoltageLevel - m_MinVoltageLevel);
                    // Fraction times the plot height, so 0.5 on a 300-pixel plot lands on row 150,
                    // in the same upward-growing orientation as the hit rows before the flip.
                    int yCoordinate = (int)(val * (m_BitMapHeight - m_OffsetToStartDrawing));
                    // X from 0 to 1 spans the central UI only, excluding both extensions: on 600
                    // columns with 100 extension columns, X 0.5 gives 0.5 × 500 = 250.
                    int xCoordinate = (int)(m_MaskVertexdata.ListOfMaskVertex[k][i].XCoordinate * (bitMapWidth - m_PlotPointsUsedForUIExtenstion));
                    // Shifts past the left extension, 0.1 × 100 / 0.2 = 50 columns, so X 0.5 ends
                    // at column 300, the centre of the window.
                    xCoordinate = xCoordinate + (int)(m_UIExtensionFactor * m_AvgBitInterval * (1 / m_XAxisIncrementValue));

                    // The drawing offset is added so that the polygons line up with the hit
                    // pixels, which are placed with the same offset.
                    aMaskList.Add(new Point(xCoordinate + m_OffsetToStartDrawing, yCoordinate + m_OffsetToStartDrawing));
                }
                MaskVertexList.Add(aMaskList);
            }
        }

        /// <summary>
        /// Samples the signal across one window and adds its trace to the hit matrix, drawing
        /// vertical runs between successive rows so that steep edges appear continuous instead of
        /// as isolated dots.
        /// </summary>
        private void SetEyeDiagramHitMatrix(double startIndex, double endIndex)
        {
            bool bVal = false;
            try
            {
                // The signal's CreateDisplayBuffer setting is saved and switched off while
                // sampling, and the second try block restores it even if sampling threw.
                bVal = m_Signal.CreateDisplayBuffer;
                if (m_Signal != null)
                {
                    m_Signal.CreateDisplayBuffer = false;
                }
                // -1 marks "no previous in-range row", so the first column draws no connecting
                // run.
                int prevYIndexValue = -1;
                // Below one sample per column there are more columns than samples, so every column
                // is sampled by interpolation; otherwise the loopback path walks through the
                // samples and maps them onto columns.
                if (m_XAxisIncrementValue < 1) //Normal scenario
                {
                    for (int i = 0; i < m_MatrixWidthPixels; i++)
                    {
                        // Sample position for column i: start 990 at 0.2 samples per column puts
                        // column 5 at 991.0.
                        double UIRealPoint = startIndex + (i * m_XAxisIncrementValue);
                        long left = (long)Math.Floor(UIRealPoint);
                        long right = (long)Math.Ceiling(UIRealPoint);

                        //get the real value of the front and back elements that corresponding to the UI max and min values
                        double y1 = 0, y2 = 0;
                        // Reads the samples at both neighbouring integer positions; for an integer
                        // position both are the same sample.
                        GetSafeData_Avg(left, right, out y1, out y2);

                        //Interpolate the voltage at the required point in time
                        double InterpolatedVoltage = y2 - (((right - UIRealPoint) * (y2 - y1)));
                        // The interpolated value y2 - (right - t)(y2 - y1) blends the two samples
                        // linearly: at t = 10.25 with 0.2 and 0.6 it gives 0.6 - 0.75 × 0.4 = 0.3,
                        // and 0.3 V over -1.1 to 1.1 on 300 rows is row 190.
                        int yIndexValue = (int)((InterpolatedVoltage - m_MinVoltageLevel) / m_YAxisIncrementValue);
                        // Rows outside 1 to height-1 are dropped, including row 0, and leave
                        // prevYIndexValue unchanged, so the next run connects from the last row
                        // that was kept.
                        if (yIndexValue > 0 && yIndexValue < m_MatrixHeightPixels)
                        {
                            ++m_EyeDiagramHitMatrix[i, yIndexValue];
                            // The connecting run needs a valid previous row, which may come from
                            // an earlier column than i-1 if samples in between fell out of range.
                            if (prevYIndexValue > 0 && prevYIndexValue < m_MatrixHeightPixels)
                            {
                                // The gap is split in half: the half nearer the previous row goes
                                // into column i-1 and the rest into column i, which makes a steep
                                // edge look like a diagonal.
                                int Diff = Math.Abs(yIndexValue - prevYIndexValue) / 2;
                                int upperIndexOfRange = yIndexValue + Diff;
                                int lowerIndexOfRange = prevYIndexValue - 1;

                                int upperIndexOfRange1 = yIndexValue + 1;
                                int lowerIndexOfRange1 = upperIndexOfRange;

                                // Falling edge, previous 110 and now 100, Diff 5: column i-1 gets
                                // rows 105 to 109 and column i gets rows 100 to 104.
                                if (prevYIndexValue > yIndexValue)
                                {
                                    upperIndexOfRange = yIndexValue + Diff;
                                    lowerIndexOfRange = prevYIndexValue;
                                    upperIndexOfRange1 = yIndexValue;
                                    lowerIndexOfRange1 = yIndexValue + Diff;
                                }
                                else if (prevYIndexValue < yIndexValue)
                                {
                                    upperIndexOfRange = prevYIndexValue;
                                    lowerIndexOfRange = prevYIndexValue + Diff;
                                    upperIndexOfRange1 = lowerIndexOfRange;
                                    lowerIndexOfRange1 = yIndexValue;
                                }

                                // Equal rows need no run, and the default ranges set above are
                                // used only in that case, so they never take effect.
                                if (prevYIndexValue != yIndexValue)
                                {
                                    for (int k = upperIndexOfRange; k < lowerIndexOfRange; k++)
                                    {
                                        // Rising edge, previous 100 and now 110: this loop fills
                                        // rows 100 to 104 in column i-1, and the next one fills
                                        // rows 105 to 109 in column i.
                                        ++m_EyeDiagramHitMatrix[i - 1, k];
                                    }
                                    for (int k = upperIndexOfRange1; k < lowerIndexOfRange1; k++)
                                    {
                                        ++m_EyeDiagramHitMatrix[i, k];
                                    }
                                }
                            }
                            // Updated only for rows that were kept, which makes it the anchor for
                            // the next run.
                            prevYIndexValue = yIndexValue;
                        }
                    }
                }
                else //for loopback scenario
                {
                    // Columns per sample; with a 1000-sample bit interval, 1.2 UI and 600 columns
                    // it is 0.5, so sample offset s maps to column s × 0.5.
                    double UIRealPointIncrementfactor = m_MatrixWidthPixels / (m_AvgBitInterval * m_TotalUIComponetUsedForPloting);
                    //Ths landing speed eye diagram. Interpolation in x axisis required 
                    for (int s = 0; s < (m_AvgBitInterval * m_TotalUIComponetUsedForPloting); s += 2)
                    {
                        // The loop steps two samples at a time across the window length in
                        // samples, and each step reads a real sample position rather than a column
                        // position.
                        double UIRealPoint = startIndex + s;
                        long left = (long)Math.Floor(UIRealPoint);
                        long right = (long)Math.Ceiling(UIRealPoint);

                        //get the real value of the front and back elements that corresponding to the UI max and min values
                        double y1 = 0, y2 = 0;
                        GetSafeData_Avg(left, right, out y1, out y2);

                        //Interpolate the voltage at the required point in time
                        double InterpolatedVoltage = y2 - (((right - UIRealPoint) * (y2 - y1)));
                        int yIndexValue = (int)((InterpolatedVoltage - m_MinVoltageLevel) / m_YAxisIncrementValue);
                        if (yIndexValue > 0 && yIndexValue < m_MatrixHeightPixels)
                        {
                            // With a factor of 0.5, offsets 0, 2 and 4 go to columns 0, 1 and 2,
                            // so each column gets a single sample.
                            ++m_EyeDiagramHitMatrix[(int)(s * UIRealPointIncrementfactor), yIndexValue];
                            if (prevYIndexValue > 0 && prevYIndexValue < m_MatrixHeightPixels)
                            {
                                int Diff = Math.Abs(yIndexValue - prevYIndexValue) / 2;
                                int upperIndexOfRange = yIndexValue + Diff;
                                int lowerIndexOfRange = prevYIndexValue - 1;

                                int upperIndexOfRange1 = yIndexValue + 1;
                                int lowerIndexOfRange1 = upperIndexOfRange;

                                if (prevYIndexValue > yIndexValue)
                                {
                                    upperIndexOfRange = yIndexValue + Diff;
                                    lowerIndexOfRange = prevYIndexValue;
                                    upperIndexOfRange1 = yIndexValue;
                                    lowerIndexOfRange1 = yIndexValue + Diff;
                                }
                                else if (prevYIndexValue < yIndexValue)
                                {
                                    upperIndexOfRange = prevYIndexValue;
                                    lowerIndexOfRange = prevYIndexValue + Diff;
                                    upperIndexOfRange1 = lowerIndexOfRange;
                                    lowerIndexOfRange1 = yIndexValue;
                                }

                                if (prevYIndexValue != yIndexValue)
                                {
                                    for (int k = upperIndexOfRange; k < lowerIndexOfRange; k++)
                                    {
                                        // The earlier half of the run goes into the previous
                                        // column only when there is one; near the left edge it
                                        // stays in the current column so that the index never goes
                                        // below 0.
                                        if ((s * UIRealPointIncrementfactor) > 1)
                                        {
                                            ++m_EyeDiagramHitMatrix[(int)(s * UIRealPointIncrementfactor) - 1, k];
                                        }
                                        else
                                        {
                                            ++m_EyeDiagramHitMatrix[(int)(s * UIRealPointIncrementfactor), k];
                                        }
                                    }
                                    for (int k = upperIndexOfRange1; k < lowerIndexOfRange1; k++)
                                    {
                                        ++m_EyeDiagramHitMatrix[(int)(s * UIRealPointIncrementfactor), k];
                                    }
                                }
                            }
                            prevYIndexValue = yIndexValue;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "SetHitMatrixCellValues()" + e.Message.ToString());
            }

            try
            {
                // Restores the saved display-buffer flag whether or not sampling succeeded.
                if (m_Signal != null)
                {
                    m_Signal.CreateDisplayBuffer = bVal;
                }
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "SetHitMatrixCellValues() : Section 2 : " + e.Message.ToString());
            }
        }

        /// <summary>
        /// Returns the sample at x1 as y1 and at x2 as y2; with enableAvg left false, each is a
        /// single GetSafeData reading.
        /// </summary>
        private void GetSafeData_Avg(long x1, long x2, out double y1, out double y2)
        {
            // Preset to 0 so that both out values are assigned even when a read throws and is
            // logged.
            y1 = 0;
            y2 = 0;
            try
            {
                if (!enableAvg)
                {
                    y1 = m_Signal.GetSafeData(x1);
                    y2 = m_Signal.GetSafeData(x2);
                }
                else
                {
                    int avgFactor = 5;
                    long[] posIndexArr = new long[avgFactor];
                    long[] negIndexArr = new long[avgFactor];
                    double[] posDataArr = new double[avgFactor];
                    double[] negDataArr = new double[avgFactor];
                    for (int i = 0; i < avgFactor; i++)
                    {
                        posDataArr[i] = m_Signal.GetSafeData(x1 + i);
                        negDataArr[i] = m_Signal.GetSafeData(x2 + i);
                    }

                    y1 = posDataArr.Average();
                    y2 = negDataArr.Average();
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "EyeDiagramMaker : GetSafeData_Avg() : " + ex.Message.ToString());
            }
        }
        private void SetMatrixCellValues(int[,] matrixToBeUsed, List<double> InterpolatedVoltage, double Xaxis1, double Xaxis2)
        {
            try
            {
                double val = Math.Abs((InterpolatedVoltage[0] - m_MinVoltageLevel) / (m_MaxVoltageLevel - m_MinVoltageLevel));
                int heightIndex = (int)(val * m_MatrixHeightPixels);
                ++matrixToBeUsed[0, heightIndex];
                for (int i = 1; i < InterpolatedVoltage.Count; i++)
                {
                    double val1 = Math.Abs((InterpolatedVoltage[i] - m_MinVoltageLevel) / (m_MaxVoltageLevel - m_MinVoltageLevel));
                    int heightIndex1 = (int)(val1 * m_MatrixHeightPixels);
                    int index = 0;
                    if (Xaxis2 > Xaxis1)
                        index = (int)Math.Abs((i + Xaxis1));
                    else
                        index = (int)Math.Abs((i - Xaxis1));
                    ++matrixToBeUsed[index, heightIndex1];
                    int diffi = heightIndex1 - heightIndex;
                    if (diffi > 1 || diffi < -1)
                    {
                        int min = Math.Min(heightIndex1, heightIndex);
                        int max = Math.Max(heightIndex1, heightIndex);
                        for (int k = min + 1; k < max; k++)
                        {
                            ++matrixToBeUsed[index, k];
                        }
                    }
                    heightIndex = heightIndex1;
                }
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "SetHitMatrixCellValues()" + e.Message.ToString());
            }
        }

        private List<double> InterpolateValueBtwn(double voltageV1, double Xaxis1, double voltageV2, double Xaxis2)
        {
            try
            {
                List<double> InterpolatedVoltage = new List<double>();
                double xAxistart = Math.Min(Xaxis1, Xaxis2);
                double xAxisStop = Math.Max(Xaxis1, Xaxis2);
                int index = 0;
                for (double i = (xAxistart + m_XAxisIncrementValue); index <= (xAxisStop - xAxistart); i += m_XAxisIncrementValue)
                {
                    double val = (index * ((voltageV2 - voltageV1) / (xAxisStop - xAxistart))) + voltageV1;
                    InterpolatedVoltage.Add(val);
                    ++index;
                }
                return InterpolatedVoltage;
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "InterpolateValueBtwn()" + e.Message.ToString());
            }
            return null;
        }

        private bool AddUI(int signalStart, double bitDuration)
        {
            bool retVal = false;

            return retVal;
        }

        /// <summary>
        /// Stores one vertex of mask maskId; X is a fraction of one UI (0 is the start, 1 the end)
        /// and Y is in volts, as CreatePolygonVertexList interprets them on the next draw.
        /// </summary>
        public void AddMaskRegionVertexData(int maskId, double X, double Y)
        {
            m_MaskVertexdata.AddVertexData(maskId, X, Y);
        }

        private bool ClearMask()
        {
            bool retVal = false;
            m_ListOfMaskVertex.Clear();
            ClearMatrix(m_MaskMatrix);
            return retVal;
        }

        /// <summary>
        /// Zeroes the accumulated hits so that the next PlotEyeDiagram starts from an empty eye;
        /// without this, every plot adds to earlier ones, and the return value is false regardless.
        /// </summary>
        public bool ClearEyeDiagram()
        {
            bool retVal = false;
            ClearMatrix(m_EyeDiagramHitMatrix);
            return retVal;
        }

        private bool SaveEyeDiagram(String path)
        {
            bool retVal = false;
            String csvFile = path + "\\EyeDiagram.csv";
            using (StreamWriter sw = new StreamWriter(csvFile, false, Encoding.GetEncoding(1250)))
            {
                String strWrite = "";
                for (int iLoop1 = 0; iLoop1 < m_MaskMatrix.GetLength(0); iLoop1++)
                {
                    for (int iLoop2 = 0; iLoop2 < m_MaskMatrix.GetLength(1); iLoop2++)
                    {
                        strWrite += m_MaskMatrix[iLoop1, iLoop2].ToString() + ",";
                    }
                    sw.WriteLine(strWrite);
                    strWrite = "";
                }
            }
            return retVal;
        }
    }
}
