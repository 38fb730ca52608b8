/*
 * Groups one test's id, name, timing, result, manufacturer code, ambient temperature, tool
 * configuration, measurements, plot data, protocol log and remarks into a single record.
 */
using System.Management;
using System.Windows.Forms;

namespace QiDataModel
{
    public class Testinformation
    {
        public string TestId { get; set; }

        public string TestName { get; set; }

        public string TestStartTime { get; set; }

        public string TestEndTime { get; set; }

        public string TestResult { get; set; }

        public string ManufacturerCode { get; set; }
                
        public double AmbientTemperature { get; set; }
        
        public ToolConfiguration TesterConfiguration { get; set; }

        public Measurement[] Measurements { get; set; }

        public PlotData[] PlotData { get; set; }

        public ProtocolTrace[] TestLogs { get; set; }

        public string Remarks { get; set; }

        /// <summary>
        /// Only TesterConfiguration gets an object here; the three arrays stay null until assigned.
        /// </summary>
        public Testinformation()
        {
            TesterConfiguration = new ToolConfiguration();
        }
    }


}
