/*
 * Defines the JSON shape of a test report: each property carries a Newtonsoft JsonProperty name,
 * so the serialized keys come from those attributes rather than from the C# names. TestReport is
 * the root, and its constructor builds the lab, execution, tool, device and signature objects
 * while leaving TestingScope null. Every new TestReport builds a TestToolInformation, which reads
 * firmware, software and calibration details from ModuleHelper and the framework host at that
 * moment. Measurement and PlotData are plain carriers, and GetChanneldataAvgValue in the test
 * communication code fills PlotData.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using Newtonsoft.Json;


namespace QiDataModel
{
    public class TestReport
    {
        /// <summary>
        /// Renaming a JsonProperty name changes the key in the produced JSON, so readers of
        /// existing reports would no longer find that field; the C# property name can change
        /// freely.
        /// </summary>
        [JsonProperty(PropertyName = "testLabInformation")]
        public TestLabInformation TestLab { get; set; }
        [JsonProperty(PropertyName = "testExecutionInformation")]
        public TestExecutionInformation TestExecutionDetails { get; set; }
        [JsonProperty(PropertyName = "reportRemark")]
        public string ReportRemark { get; set; }
        [JsonProperty(PropertyName = "testToolInformation")]
        public TestToolInformation TestToolInfo { get; set; }
        [JsonProperty(PropertyName = "dutInformation")]
        public DUTInformation DutInfo { get; set; }
        [JsonProperty(PropertyName = "testingScope")]
        public Testinformation[] TestingScope { get; set; }
        [JsonProperty(PropertyName = "digitalSignatureInformation")]
        public DigitalSignature DigitalSignatureInfo { get; set; }


        /// <summary>
        /// Every nested object except TestingScope is created here, and ReportRemark starts empty
        /// instead of null. The tool object's constructor queries the framework host, so the host
        /// objects it reads must exist before a report is built.
        /// </summary>
        public TestReport()
        {
            TestLab = new TestLabInformation();
            TestExecutionDetails = new TestExecutionInformation();
            ReportRemark = "";
            TestToolInfo = new TestToolInformation();
            DutInfo = new DUTInformation();
            DigitalSignatureInfo = new DigitalSignature();
        }
    }

    public class TestLabInformation
    {
        [JsonProperty(PropertyName = "labName")]
        public string LabName { get; set; }
        [JsonProperty(PropertyName = "labLocation")]
        public string LabLocation { get; set; }
        [JsonProperty(PropertyName = "labManager")]
        public string LabManager { get; set; }
        [JsonProperty(PropertyName = "testEngineer")]
        public string TestEngineer { get; set; }
        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }
        [JsonProperty(PropertyName = "remarks")]
        public string Remarks { get; set; }
    }
    public class TestExecutionInformation
    {
        [JsonProperty(PropertyName = "projectId")]
        public string ProjectId { get; set; }
        /// <summary>
        /// This is an int, so an unset sequence is written as 0 rather than left out.
        /// </summary>
        [JsonProperty(PropertyName = "reportSequence")]
        public int ReportSequence { get; set; }
        [JsonProperty(PropertyName = "testScope")]
        public string[] TestScope { get; set; }
        [JsonProperty(PropertyName = "testResult")]
        public string TestResult { get; set; }
        [JsonProperty(PropertyName = "creationTime")]
        public string CreationTime { get; set; }
        /// <summary>
        /// The JSON key is spelled exactly as shown here, and any reader of the report must use
        /// that same spelling.
        /// </summary>
        [JsonProperty(PropertyName = "specverion")]
        public string SpecVersion { get; set; }
    }
    public class TestToolInformation
    {
        [JsonProperty(PropertyName = "testToolManufacturer")]
        public string TestToolManufacturer { get; set; }
        [JsonProperty(PropertyName = "modelName")]
        public string ModelName { get; set; }
        [JsonProperty(PropertyName = "serialNumber")]
        public string SerialNumber { get; set; }
        [JsonProperty(PropertyName = "lastCalibrationDate")]
        public string LastCalibrationDate { get; set; }
        [JsonProperty(PropertyName = "isCalibrated")]
        public bool IsCalibrated { get; set; }
        [JsonProperty(PropertyName = "softwareVersion")]
        public string SoftwareVersion { get; set; }
        [JsonProperty(PropertyName = "firmwareVersion")]
        public string FirmwareVersion { get; set; }
        [JsonProperty(PropertyName = "hardwareVersion")]
        public string HardwareVersion { get; set; }

        /// <summary>
        /// Values are captured once, when the object is built. Later changes in the host, such as a
        /// new calibration being read, appear only in a newly built instance.
        /// </summary>
        public TestToolInformation()
        {
            TestToolManufacturer = "Northwind Test Systems";
            ModelName = "BRIVATRA-WP-TPR-C3";
            FirmwareVersion = ModuleHelper.FWversion;
            SoftwareVersion = ModuleHelper.SWVersion;
            // The hardware version is the E-load version with "E-" in front; for example, a
            // version of 3 gives "E-3".
            HardwareVersion = "E-" + ModuleHelper.EloadVersion.ToString();
            SerialNumber = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.DutId);
            // The calibration date from the property bag passes through
            // ModuleHelper.GetRFCfrom_TolongDatatype before it is stored as text.
            LastCalibrationDate = ModuleHelper.GetRFCfrom_TolongDatatype(FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.CalibrationDate));
            // This reflects only whether the real-time data manager had read valid calibration
            // data at construction time; it is not derived from LastCalibrationDate.
            IsCalibrated = FWAppObj.FWHost.RTDataManager.IsValidCalibrationDataRead;
        }
    }
    public class DUTInformation
    {
        [JsonProperty(PropertyName = "dutType")]
        public string DuTType { get; set; }
        [JsonProperty(PropertyName = "brandName")]
        public string BrandName { get; set; }
        [JsonProperty(PropertyName = "productName")]
        public string ProductName { get; set; }
        [JsonProperty(PropertyName = "qiID")]
        public string QiID { get; set; }
        [JsonProperty(PropertyName = "serialNumber")]
        public string SerialNumber { get; set; }
        [JsonProperty(PropertyName = "powerProfile")]
        public string PowerProfile { get; set; }
        [JsonProperty(PropertyName = "specificationSupported")]
        public string SpecificationSupported { get; set; }
        [JsonProperty(PropertyName = "ptx")]
        public BaseStation PTx { get; set; }
        [JsonProperty(PropertyName = "prx")]
        public MobileDevice PRx { get; set; }
        /// <summary>
        /// Creating PTx and PRx here means both always appear as JSON objects, even when all their
        /// fields are left unset.
        /// </summary>
        public DUTInformation()
        {
            PTx = new BaseStation();
            PRx = new MobileDevice();
        }
    }
    /// <summary>
    /// Unset int and bool fields serialize as 0 and false, so a reader cannot tell an unset
    /// capability from one declared as absent.
    /// </summary>
    public class BaseStation
    {
        [JsonProperty(PropertyName = "manufacturingCode")]
        public string ManufacturingCode { get; set; }
        [JsonProperty(PropertyName = "transmitterType")]
        public string TransmitterType { get; set; }
        [JsonProperty(PropertyName = "potentialLoadPower")]
        public int PotentialLoadPower { get; set; }
        [JsonProperty(PropertyName = "isWPIDSupported")]
        public bool IsWPIDSupported { get; set; }
        [JsonProperty(PropertyName = "isAuthenticationSupported")]
        public bool IsAuthenticationSupported { get; set; }
        [JsonProperty(PropertyName = "isSimultaneousIncomingAndOutgoingSupported")]
        public bool IsSimultaneousIncomingAndOutgoingSupported { get; set; }
        [JsonProperty(PropertyName = "isOutOfBandCommunicationSupported")]
        public bool IsOutOfBandCommunicationSupported { get; set; }
        [JsonProperty(PropertyName = "maxTransportLayerBufferSize")]
        public int MaxTransportLayerBufferSize { get; set; }
        [JsonProperty(PropertyName = "isNonResonanceSensitive")]
        public bool IsNonResonanceSensitive { get; set; }
        [JsonProperty(PropertyName = "supportedPropData")]
        public string SupportedPropData { get; set; }
        [JsonProperty(PropertyName = "srqProp")]
        public string SrqProp { get; set; }
        [JsonProperty(PropertyName = "adcProp")]
        public string AdcProp { get; set; }
        [JsonProperty(PropertyName = "is2w5Support")]
        public bool Is2W5Support { get; set; }
        [JsonProperty(PropertyName = "isMultiTx")]
        public bool IsMultiTx { get; set; }
        [JsonProperty(PropertyName = "noOfMultiCoils")]
        public int NoOfMultiCoils { get; set; }
    }
    public class MobileDevice
    {
        [JsonProperty(PropertyName = "manufacturingCode")]
        public string ManufacturingCode { get; set; }
        [JsonProperty(PropertyName = "isNegotiationSupport")]
        public bool IsNegotiationSupport { get; set; }
        [JsonProperty(PropertyName = "isAuthenticationSupported")]
        public bool IsAuthenticationSupported { get; set; }
        [JsonProperty(PropertyName = "isOutOfBandCommunication")]
        public bool IsOutOfBandCommunication { get; set; }
        [JsonProperty(PropertyName = "isSimultaneousIncomingAndOutgoing")]
        public bool IsSimultaneousIncomingAndOutgoing { get; set; }
        [JsonProperty(PropertyName = "supportedPropData")]
        public string SupportedPropData { get; set; }
    }

    public class Measurement
    {
        [JsonProperty(PropertyName = "measurementName")]
        public string MeasurementName { get; set; }
        [JsonProperty(PropertyName = "timestamp")]
        public string Timestamp { get; set; }
        /// <summary>
        /// The value is kept as text, with its unit and prefix in separate fields, so formatting is
        /// up to whoever fills it.
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
        [JsonProperty(PropertyName = "baseUnit")]
        public string BaseUnit { get; set; }
        [JsonProperty(PropertyName = "prefix")]
        public string Prefix { get; set; }
    }
    /// <summary>
    /// GetChanneldataAvgValue writes one timestamp per data chunk but one value per averaged group
    /// of samples, so Timestamp and Value need not have the same length.
    /// </summary>
    public class PlotData
    {
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }
        [JsonProperty(PropertyName = "measurementName")]
        public string MeasurementName { get; set; }
        [JsonProperty(PropertyName = "startTime")]
        public string StartTime { get; set; }
        /// <summary>
        /// This holds the average chunk sample interval as a plain number in micro units, parsed
        /// from formatted time text.
        /// </summary>
        [JsonProperty(PropertyName = "sampleInterval")]
        public double SampleInterval { get; set; }
        /// <summary>
        /// Each entry is a chunk's start time converted from ticks and rounded to two decimals.
        /// </summary>
        [JsonProperty(PropertyName = "timestamp")]
        public double[] Timestamp { get; set; }
        [JsonProperty(PropertyName = "baseUnit")]
        public string BaseUnit { get; set; }
        [JsonProperty(PropertyName = "prefix")]
        public string Prefix { get; set; }
        [JsonProperty(PropertyName = "value")]
        public double[] Value { get; set; }
    }
}
