using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AppFrameWork
{
    #region Public Classes

    /// <summary>
    /// Bag of application properties that are persisted to and loaded from a JSON property file.
    /// </summary>
    public class PropertyBag
    {
        string _mPropertyFile;
        private static Dictionary<PropertyItem, Property> _mProperties;
        private static Dictionary<PropertyItem, Property> _mReadOnlyProperties;
        Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();

        string _AppRoot = "";  // App Root which points to Software root folder excluding Bin or configuration folders.
        public string AppRoot
        {
            get
            {
                return _AppRoot;
            }
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public PropertyBag(string AppRoot)
        {
            // The dictionaries are static, so building a new bag wipes the properties of every
            // existing instance.
            _mProperties = new Dictionary<PropertyItem, Property>();
            _mReadOnlyProperties = new Dictionary<PropertyItem, Property>();
            _AppRoot = AppRoot;
        }

        /// <summary>
        /// Method that adds a new property into the hash table.
        /// </summary>
        public void AddProperty(Property property)
        {
            // Adding an existing key replaces the entry, so the last add wins.
            if (_mProperties.ContainsKey(property.PropertyType))
                _mProperties[property.PropertyType] = property;
            else
                _mProperties.Add(property.PropertyType, property);
        }

        /// <summary>
        /// Method that adds a new property into the hash table.
        /// </summary>
        public void AddProperty(
           PropertyItem propertyType,
           Type dataType,
           dynamic value,
           dynamic defaultValue
           )
        {
            Property property = new Property(propertyType, dataType, value, defaultValue);
            AddProperty(property);
        }

        /// <summary>
        /// Method that gets the property value 
        /// </summary>
        public dynamic GetPropertyValue(PropertyItem propertyType)
        {
            // Writable properties are checked before read-only ones, so a key present in both
            // returns the writable value.
            if (_mProperties.ContainsKey(propertyType))
                return _mProperties[propertyType].GetPropertyValue();
            else if (_mReadOnlyProperties.ContainsKey(propertyType))
                return _mReadOnlyProperties[propertyType].GetPropertyValue();
            else
                throw new Exception(string.Format("Property type \"{0}\" not found, Please make sure the property has been added into the property bag", propertyType));
        }

        /// <summary>
        /// Method that does save the property file 
        /// </summary>
        public void SavePropertyFile()
        {
            try
            {
                // Saves are serialized on this instance's serializer. The dictionaries themselves
                // are static and shared by every PropertyBag.
                lock (serializer)
                {
                    using (StreamWriter sw = new StreamWriter(_mPropertyFile))
                    {
                        using (JsonWriter writer = new JsonTextWriter(sw))
                        {
                            // Only _mProperties is written. Read-only properties are never saved.
                            serializer.Serialize(writer, _mProperties);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "Propertybag : SavePropertyFile() - Critical", e);
            }
        }

        /// <summary>
        /// Method that updates an existing property value within the proper table
        /// </summary>
        public void UpdateProperty(PropertyItem propertyType, dynamic value)
        {
            // A null value is ignored, so a property can never be cleared through this method, and
            // nothing is saved.
            if (value == null)
                return;
            if (_mProperties.ContainsKey(propertyType))
            {
                // The type must match exactly: an int passed to a double property throws rather
                // than being converted.
                if (_mProperties[propertyType].ValueDataType == value.GetType())
                    _mProperties[propertyType].PropertyValue = value;
                else
                {
                    string feedback = "Invalid data type \"{0}\" being added into property \"{1}\" of type \"{2}\".";
                    throw new Exception(string.Format(feedback, value.GetType(), propertyType, _mProperties[propertyType].ValueDataType));
                }
            }
            else
                throw new Exception(string.Format("Property type \"{0}\" not found, Please add property data into the property bag before trying to update it.", propertyType));
            // Every successful update rewrites the whole property file. A batch of updates
            // therefore means one full file write per call.
            SavePropertyFile();
        }


        /// <summary>
        /// Method that load property file  
        /// </summary>
        public void _LoadProperyFile()
        {
            // This sets the save path. Until this method has run, _mPropertyFile is null and
            // SavePropertyFile fails, logging only.
            _mPropertyFile = System.IO.Path.Combine(AppRoot, "AppProperty.json");
            string jsonfiletoload = "";
            if (File.Exists(_mPropertyFile))
            {
                using (StreamReader sr = new StreamReader(_mPropertyFile))
                {
                    jsonfiletoload = sr.ReadToEnd();
                }
                try
                {
                    // A file that fails to parse is logged and skipped, and properties keep the
                    // values added in code. An empty file deserializes to null and is skipped by
                    // the check below.
                    Dictionary<PropertyItem, Property> appprop = JsonConvert.DeserializeObject<Dictionary<PropertyItem, Property>>(jsonfiletoload);
                    if (appprop != null)
                    {
                        foreach (PropertyItem key in appprop.Keys)
                        {


                            // A non-enum entry replaces whatever is in the bag for that key,
                            // default value included, through the copy constructor. An enum entry
                            // only updates the value when the key already exists.
                            if (appprop[key].ValueDataType.IsEnum)
                            {
                                // Enum values come back from JSON as numbers, so the stored value
                                // is turned into the enum type before use. UpdateProperty checks
                                // that the type matches exactly, so a raw integer would be
                                // rejected there.
                                dynamic enumvalue = Enum.ToObject(appprop[key].ValueDataType, appprop[key].PropertyValue);

                                if (_mProperties.ContainsKey(key))
                                    UpdateProperty(key, enumvalue);
                                else
                                    AddProperty(key, appprop[key].ValueDataType, enumvalue, enumvalue);
                            }
                            else
                            {
                                if (_mProperties.ContainsKey(key))
                                    _mProperties[key] = new Property(appprop[key]);
                                else
                                    _mProperties.Add(key, new Property(appprop[key]));

                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "Propertybag : _LoadPropertyFile() - Critical", e);
                }
            }
            else
                using (File.Create(_mPropertyFile)) { }
        }

        /// <summary>
        /// Method that does add a readonly property into hash table.
        /// </summary>
        /// <param name="property"></param>
        private void AddReadOnlyProperty(Property property)
        {
            if (_mReadOnlyProperties.ContainsKey(property.PropertyType))
                _mReadOnlyProperties[property.PropertyType] = property;
            else
                _mReadOnlyProperties.Add(property.PropertyType, property);
        }

        /// <summary>
        /// Always returns an empty string, whatever the argument.
        /// </summary>
        public string GetValue(string v)
        {
            return "";
        }
    }

    /// <summary>
    /// Configuration Bag to store/load Application Specific Parameters
    /// </summary>
    public class ConfigurationBag
    {
        public string ConfigFileLoc
        {
            get { return m_ConfigFileLoc; }
        }

        private string m_ConfigFileLoc = "";
        private static Dictionary<ConfigurationItem, dynamic> LossconfigurationFile;

        public ConfigurationBag(string AppRoot)
        {
            // The cache is static and shared. A new ConfigurationBag clears it until a load with
            // reloadFile set repopulates it.
            LossconfigurationFile = new Dictionary<ConfigurationItem, dynamic>();
            m_ConfigFileLoc = System.IO.Path.Combine(AppRoot, "AppConfigurationFile.json");

        }

        /// <summary>
        /// Create and add the default parameters into the App specificfile file.
        /// </summary>
        public void CreateCFGFile()
        {
            // Defaults are written only when no file exists. An existing file is never merged with
            // new default keys.
            if (!File.Exists(m_ConfigFileLoc))
            {
                Dictionary<ConfigurationItem, dynamic> filedata = new Dictionary<ConfigurationItem, dynamic>();

                //Setup Default Parameters
                filedata.Add(ConfigurationItem.RPOffsetValue, (double)0);
                // Serialized as JSON integers, so loading through dynamic gives back long values,
                // not double. RPOffsetValue is stored as 0.0 and so stays a double.
                filedata.Add(ConfigurationItem.Maximum_Power_Value, 5);
                filedata.Add(ConfigurationItem.Guaranteed_Power_Value, 5);
                filedata.Add(ConfigurationItem.Enable_Qf_Valfrom_UI, false);
                filedata.Add(ConfigurationItem.QF_Value, 20);
                filedata.Add(ConfigurationItem.RF_Value, 90);

                string filestring = JsonConvert.SerializeObject(filedata);
                using (StreamWriter sw = new StreamWriter(m_ConfigFileLoc, false))
                {
                    sw.Write(filestring);
                }
            }
        }



        /// <summary>
        /// Load the application specific parameters from the configuration file.
        /// </summary>
        public dynamic LoadCfgProperty(ConfigurationItem cfgitem, bool reloadFile)
        {
            dynamic retval = null;
            try
            {
                // Without reloadFile, only the cache from an earlier reload is read. If nothing
                // has been loaded yet, the result is null.
                if (reloadFile)
                {
                    if (File.Exists(m_ConfigFileLoc))
                    {
                        using (StreamReader sr = new StreamReader(m_ConfigFileLoc))
                        {
                            string jsonfiletoload = sr.ReadToEnd();
                            // The reload replaces the whole cache. Values come back as JSON tokens
                            // or primitives, not the original .NET types.
                            LossconfigurationFile = JsonConvert.DeserializeObject<Dictionary<ConfigurationItem, dynamic>>(jsonfiletoload);
                            if (LossconfigurationFile.ContainsKey(cfgitem))
                                retval = LossconfigurationFile[cfgitem];
                        }
                    }
                }
                else
                {
                    if (LossconfigurationFile.Count > 0)
                    {
                        if (LossconfigurationFile.ContainsKey(cfgitem))
                            retval = LossconfigurationFile[cfgitem];
                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "Propertyag: LoadCfgProperty()->" + ex);
                // On any failure the caller gets 0, or false for the boolean item, instead of
                // null. A missing key without an exception still returns null.
                retval = 0;

                if (cfgitem == ConfigurationItem.Enable_Qf_Valfrom_UI)
                    retval = false;
            }

            return retval;
        }
    }


    /// <summary>
    /// Main Collection of ADC Channel calibration Data
    /// </summary>
    public class RtAdcChannelCalibration
    {
        public Dictionary<MeasurementChannels, RtCalbibrationInfo> Data;

        public RtAdcChannelCalibration()
        {
            Data = new Dictionary<MeasurementChannels, RtCalbibrationInfo>();
        }
    }

    /// <summary>
    /// Container to store Calibration Data and multiple channel. Data may be [x] points fit or min max interpolating data
    /// </summary>
    public class RtCalbibrationInfo
    {
        public RtChannelData Data;
        /// <summary>
        /// Linear is the default, so a new entry is treated as min/max interpolation data unless
        /// this is cleared.
        /// </summary>
        public bool IsLinear = true;
    }

    /// <summary>
    /// Structural Data to hold Volt/ Counts or Amp/Counts data
    /// </summary>
    public class RtChannelData
    {
        double Value;
        double Counts;

        public RtChannelData(double value, double counts)
        {
            Value = value;
            Counts = counts;
        }
    }

    /// <summary>
    /// RealTime Plot Single Point Object
    /// </summary>
    [Serializable]
    public class RTPlotPoint
    {
        public long Index;
        public short Value;

        public RTPlotPoint(long dataIndex, short val)
        {
            Index = dataIndex;
            Value = val;
        }
    }

    /// <summary>
    /// RealTime Plot Single Channels data for all data points in a plotting blcok
    /// </summary>
    [Serializable]
    public class RTChannelData
    {
        public List<short> Data;

        /// <summary>
        /// The display point count is accepted but not used. Only the first sample is stored.
        /// </summary>
        public RTChannelData(short adcValue, int numberOfSamplePerDisplayPoint = 50)
        {
            Data = new List<short>();
            Data.Add(adcValue);

        }
        public RTChannelData(List<short> udata)
        {
            Data = new List<short>();
            Data.AddRange(udata);
        }

        public void AddPoint(short adcValue)
        {
            try
            {
                // Failures are swallowed, so a point can be silently lost.
                Data.Add(adcValue);
            }
            catch (Exception)
            {
            }
        }

    }

    /// <summary>
    /// One Full Chunk of valid ADC sample Data  Plot Points
    /// </summary>
    [Serializable]
    public class RTDataChunk
    {
        public Dictionary<int, RTChannelData> ChannelInfo;
        public Int64 TimeStamp;
        public Int32 TicksPerSample;
        public Int32 ValidSampleCount;
        public int errorcount = 0;
        /// <summary>
        /// The last parameter feeds ValidSampleCount despite its byte-count name. TicksPerSample
        /// defaults to 4000.
        /// </summary>
        public RTDataChunk(Int64 ts = 0, Int32 ticksPerSample = 4000, Int32 validByteCount = 0)
        {
            TimeStamp = ts;
            TicksPerSample = ticksPerSample;
            ValidSampleCount = validByteCount;
            Initialize();
        }

        /// <summary>
        ///  Initialize
        /// </summary>
        private void Initialize()
        {
            ChannelInfo = new Dictionary<int, RTChannelData>();
        }

        /// <summary>
        /// Adds Channel to Collection.
        /// </summary>
        /// <param name="channelNumber"></param>
        /// <param name="adcValue"></param>
        /// <param name="numberOfSamplesPerDisplayPoint"></param>
        public void AddChannel(int channelNumber, short adcValue, int numberOfSamplesPerDisplayPoint)
        {
            // The first sample for a channel creates its list. Later samples append, so samples
            // stay in arrival order per channel.
            try
            {
                if (!ChannelInfo.ContainsKey(channelNumber))
                    ChannelInfo.Add(channelNumber, new RTChannelData(adcValue, numberOfSamplesPerDisplayPoint));
                else
                    ChannelInfo[channelNumber].AddPoint(adcValue);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.MEASURE, "RTData-> AddChannel :" + ex);
            }
        }
    }

    /// <summary>
    /// Container to hold decoded data AdcIndex, List of Sampled Values 
    /// </summary>
    [Serializable]
    public class DecodedDataChunk
    {
        public Dictionary<int, List<short>> Channeldata = null;
        public double TimeStamp;
        public int TicksPerSample;
        public int ValidSampleCount;
        /// <summary>
        /// Same defaults as RTDataChunk, but the timestamp here is a double.
        /// </summary>
        public DecodedDataChunk(double ts = 0, int ticksPerSample = 4000, int validByteCount = 0)
        {
            TimeStamp = ts;
            TicksPerSample = ticksPerSample;
            ValidSampleCount = validByteCount;
            Channeldata = new Dictionary<int, List<short>>();
        }
    }


    /// <summary>
    /// Realtime Plot data sampled imformation
    /// </summary>
    public class RTDataMeasInfo
    {
        double m_dVoltMin = 0;
        double m_dVoltMax = 0;
        double m_dVoltAvg = 0;

        public double VoltMin
        {
            get { return m_dVoltMin; }
            set { m_dVoltMin = value; }
        }
        public double VoltMax
        {
            get { return m_dVoltMax; }
            set { m_dVoltMax = value; }
        }
        public double VoltAvg
        {
            get { return m_dVoltAvg; }
            set { m_dVoltAvg = value; }
        }


        List<EdgeData> m_EdgeList = null;
        public List<EdgeData> EdgeList { get { return m_EdgeList; } }

        public RTDataMeasInfo()
        {
            m_EdgeList = new List<EdgeData>();
            m_dVoltMin = 0;
            m_dVoltMax = 0;
            m_dVoltAvg = 0;
        }

        public void AddEdge(EdgeData edge)
        {
            m_EdgeList.Add(edge);
        }


    }

    /// <summary>
    /// All Authentication Packet Data and Decode Information
    /// </summary>
    [Serializable]
    public class QIPktData
    {
        /// <summary>
        /// The default constructor leaves strvalue empty, and in this constructor Header_Payload is
        /// never null.
        /// </summary>
        private int m_Index = 0;   //Index of database for the initial index of the acquted packet data.
        private long m_StartTick = 0; // starting tick of the acquired data in Cap
        private long m_StopTick = 0; // ending tick of the acquired data.
        private bool m_IsTesterMsg = false; // Tester/terminal Message.
        private string m_PktType = ""; // Packet type - Authentication message
        private string m_Description = ""; // Further Details of the decoded packet against the pkt type ( eg. Fw Version)
        private string strvalue = ""; //FW Version Specific advance details.
        private HeaderElement m_Header_payloaddecode = null; //Decoded Header and Payload Information

        private bool m_isFWassertionMsg = false;     //Packet info if it is Fw Assertion message;

        private PacketTimeDifference m_PrevQImsgDif; //  Time Diffrences from Previous Received QI packet
        private PacketTimeDifference m_NextQImsgDif; //  Time Diffrences to Next Received QI packet

        public int Index { get { return m_Index; } }
        public long StartTick { get { return m_StartTick; } }
        public long StopTick { get { return m_StopTick; } }
        public bool IsTesterPkt { get { return m_IsTesterMsg; } }
        public string PktType { get { return m_PktType; } }
        public string Description { get { return m_Description; } }
        public string Strvalue { get { return strvalue; } }
        public bool IsFWassertionMsg { get { return m_isFWassertionMsg; } }        // When true header element represent the message
        public HeaderElement Header_Payload { get { return m_Header_payloaddecode; } }

        // Additional Timing Info.
        public PacketTimeDifference PrevQImsgDif { get { return m_PrevQImsgDif; } }
        public PacketTimeDifference NextQImsgDif { get { return m_NextQImsgDif; } }


        public QIPktData()
        {
            m_Index = 0;
            m_StartTick = 0;
            m_StopTick = 0;
            m_IsTesterMsg = false;
            m_PktType = "";
            m_Description = "";
            m_Header_payloaddecode = new HeaderElement();
            m_PrevQImsgDif = new PacketTimeDifference();
            m_NextQImsgDif = new PacketTimeDifference();
            m_isFWassertionMsg = false;
        }
        public QIPktData(int index,
            long startIndex,
            long stopIndex,
            bool isTesterPkt,
            string pktType,
            string description,
            string strval,
            HeaderElement Headerelement,
            bool IsFWasertmsg,
            PacketTimeDifference prevpkttime,
            PacketTimeDifference nextpkttime)
        {
            m_Index = index;
            m_StartTick = startIndex;
            m_StopTick = stopIndex;
            m_IsTesterMsg = isTesterPkt;
            m_PktType = pktType;
            m_Description = description;
            strvalue = strval;
            m_Header_payloaddecode = Headerelement;
            m_isFWassertionMsg = IsFWasertmsg;
            //Default.
            m_PrevQImsgDif = new PacketTimeDifference();
            m_NextQImsgDif = new PacketTimeDifference();

            // A null timing argument leaves an empty PacketTimeDifference in place, so
            // PrevQImsgDif and NextQImsgDif are never null after construction.
            if (prevpkttime != null)
                m_PrevQImsgDif = prevpkttime;
            if (nextpkttime != null)
                m_NextQImsgDif = nextpkttime;

        }
    }



    public class AuthenticationPacket
    {
        /// <summary>
        /// All fields are public and mutable. The constructor only guarantees non-null defaults.
        /// </summary>
        public string Authmsgtye = "";  // App should later come and update the list of acceptable types in the List from the xml Data. 
        public int Index = 0; // Assigned Epacket index from the database once decode is ready list is sent to update the struct
        public bool IsTesterPkt = false;  // is teser Packet or is Terminal Packet
        public string msgDesc = ""; // Extra information about the state
        public HeaderElement Header_Payload = new HeaderElement();//Holds decoded payload and header.  from events File.
        public List<QIPktData> qIPkts = null; //  Qi specific that holds the QIPackets 
        public PacketTimeDifference m_PrevQImsgDif = null;
        public PacketTimeDifference m_NextQImsgDif = null;
        public long startTick = 0, stopTick = 0;
        public AuthenticationPacket()
        {
            Authmsgtye = "";
            Index = 0;
            IsTesterPkt = false;
            Header_Payload = new HeaderElement();
            msgDesc = "";
            qIPkts = new List<QIPktData>();
            m_PrevQImsgDif = new PacketTimeDifference();
            m_NextQImsgDif = new PacketTimeDifference();
            startTick = 0;
            stopTick = 0;
        }

    }

    /// <summary>
    /// Class for raw adc data communication between App and Caputre
    /// Intended for quicker development and debug purpose of peripheral data
    /// </summary>
    public class AdcRawData
    {
        public int Count;
        public byte[] RawByteArray;

        /// <summary>
        /// The array is stored by reference, and Count is not checked against its length.
        /// </summary>
        public AdcRawData(int count, byte[] values)
        {
            Count = count;
            RawByteArray = values;
        }
    }
    #endregion
}
