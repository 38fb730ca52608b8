/*
 * Wraps a local HTTP JSON API at localhost port 3003 in blocking calls. Each public method builds
 * a URL from the base address, a UrlAppMode member name and an endpoint path, then sends a GET or
 * a PUT whose body is serialized with Newtonsoft.Json. Most setters ignore the PUT reply and
 * return the result of a second GET to the app-state endpoint: 0 when connected and 1 when
 * disconnected or unreachable. Get and Post swallow every exception and return an empty string,
 * which the deserializing helpers turn into a default value or an empty list. The only shared
 * state is the packet index used for incremental message polling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MiveFen
{
    public class BrivatraC3Controller
    {
        readonly string strUlr = "http://localhost:3003/api/";
        readonly string strContentType = "application/json";

        /// <summary>
        /// Number of CC-line packets already fetched by GetUpdatedQIMessages, sent as
        /// lastPacketIndex so the server returns only newer packets. The constructor, StartCapture
        /// and StopCapture reset it to 0. It is public, so callers can also move it.
        /// </summary>
        public int lastpcaktetIndex = 0;
        public BrivatraC3Controller()
        {
            lastpcaktetIndex = 0;
        }

        

        /// <summary>
        /// The flag goes into the path via bool.ToString ("True"/"False") and also into the body as
        /// JSON ("true"/"false"). The PUT reply is ignored; the result comes from re-reading the
        /// mode with GetAPIstate, so 0 means the mode now reads as enabled.
        /// </summary>
        public int SetAPIMode(bool enable)
        {
            Post(strUlr + UrlAppMode.ConnectionSetup.ToString() + "/PutSelectedApiMode/" + enable.ToString(),
                             SerilizeObject(enable),
                             strContentType,
                             "PUT");
            return GetAPIstate();

        }
        /// <summary>
        /// Inverts the server's bool: true gives 0 and false gives 1. A failed request yields "",
        /// then default(bool) false, then 1. A body that is not valid JSON throws out of this
        /// method.
        /// </summary>
        public int GetAPIstate()
        {
            int apistate = 1;
            bool status = DeserilizeJSONobject<bool>(Get(strUlr + UrlAppMode.ConnectionSetup.ToString() + "/GetAPIMode"));
            if (status == true)
                apistate = 0;
            return apistate;
        }
        /// <summary>
        /// An empty string means Get failed, so an unreachable server counts as disconnected. The
        /// check ignores case, so a body containing "Disconnected" gives 1. Any other non-empty
        /// body gives 0.
        /// </summary>
        public int GetConnectionStatus()
        {
            string Result = Get(strUlr + UrlAppMode.App.ToString() + "/GetAppState");
            int status = 0;
            if (Result == "" || Result.ToLower().Contains("disconnected"))
                status = 1;

            return status;
        }
        /// <summary>
        /// Each pass overwrites strip, so the result is the IPAddress of the last entry in the
        /// history list. It is "" when the list is empty or the request or parse fails.
        /// </summary>
        public string GetIpAddress()
        {
            string strip = "";
            string returnmessage = Get(strUlr + UrlAppMode.ConnectionSetup.ToString() + "/GetIPAddressHistory");
            List<C2AddressModel> compatibleprofile = DeserilizeJSONobjectList<C2AddressModel>(returnmessage);
            for (int i = 0; i < compatibleprofile.Count; i++)
            {
                strip = compatibleprofile[i].IPAddress;
                
            }

            return strip;
        }
        /// <summary>
        /// The address is appended directly as a path segment. A failed request gives a new
        /// ConnectionSetupInfo rather than null.
        /// </summary>
        public ConnectionSetupInfo Initialize(string ipaddress = "192.168.255.1")
        {
            ConnectionSetupInfo connectionsetupInfo = null;

            connectionsetupInfo = DeserilizeJSONobject<ConnectionSetupInfo>(Get(strUlr + UrlAppMode.ConnectionSetup.ToString() + "/" + ipaddress));
            if (connectionsetupInfo == null)
                connectionsetupInfo = new ConnectionSetupInfo();
               

            return connectionsetupInfo;

        }

        /// <summary>
        /// Replaces a null result with a new model, so callers always get an object even when the
        /// request fails.
        /// </summary>
        public RxCoilRectifiedReadingsModel GetRectifiedReadings()
        {
            RxCoilRectifiedReadingsModel rectifiedreadings = DeserilizeJSONobject<RxCoilRectifiedReadingsModel>(Get(strUlr + UrlAppMode.CustomAPIConfiguration.ToString() + "/GetRxCoilRectifiedReadings"));
            if (rectifiedreadings == null)
                rectifiedreadings = new RxCoilRectifiedReadingsModel();

            return rectifiedreadings;
        }
        /// <summary>
        /// Unlike GetRectifiedReadings, there is no fallback, so this returns null when the request
        /// fails.
        /// </summary>
        public SignalStrengthModel GetSignalStrengthValue()
        {
            SignalStrengthModel signalstrengthmodel = DeserilizeJSONobject<SignalStrengthModel>(Get(strUlr + UrlAppMode.CustomAPIConfiguration.ToString() + "/GetReadSignalstrength"));

            return signalstrengthmodel;
        }
        /// <summary>
        /// Only CC_Mode clears the flag. Every other EloadMode, including CP_Mode, CV_Mode and
        /// Disable, is sent as IsCRMode=True. All parameters travel in the query string and the
        /// body is empty.
        /// </summary>
        public int SetLoad(double dLoad, EloadMode eloadMode = EloadMode.CR_Mode)
        {
            int iStatus = -1;
            bool ECrMode = true;
       
            if (eloadMode == EloadMode.CC_Mode)
                ECrMode = false;

            // dLoad is formatted with the invariant culture, so 2.5 is sent as "2.5" on any
            // system.
            Post(strUlr + UrlAppMode.CustomAPIConfiguration.ToString() + "/PutSetELoad?loadValue=" + dLoad.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&IsCRMode=" + ECrMode.ToString(), "", strContentType, "PUT");
            return GetConnectionStatus();
       
        }
        /// <summary>
        /// Only BppSelected is set on a fresh TxCoilModel; every other property is sent with the
        /// model's defaults.
        /// </summary>
        public int SetDUTPowerProfile(bool IsBppDUT)
        {
            TxCoilModel txCoilValues = new TxCoilModel();
            txCoilValues.BppSelected = IsBppDUT;
            Post(strUlr + UrlAppMode.CustomAPIConfiguration.ToString() + "/PutTxCoil",
                               SerilizeObject(txCoilValues),
                               strContentType,
                               "PUT");
            return GetConnectionStatus();
        }
        /// <summary>
        /// The PUT body comes from GetRxCoilValues: the coil name plus a fixed voltage for the
        /// listed types.
        /// </summary>
        public int SetCoilType(CoilType coiltype)
        {
            RxCoilModel rxCoilValues = GetRxCoilValues(coiltype);
            Post(strUlr + UrlAppMode.CustomAPIConfiguration.ToString() + "/PutRxCoil",
                              SerilizeObject(rxCoilValues),
                              strContentType,
                              "PUT");
            return GetConnectionStatus();
        }
        /// <summary>
        /// Always asks for packets from index 0 and leaves lastpcaktetIndex unchanged. With the
        /// filter on, packets whose IsFWTestermessage is true are dropped. A failed request returns
        /// an empty list.
        /// </summary>
        public List<CClinePacket> GetAllQIMessages(bool EnableOnlyQImessages)
        {           
            string Result = Get(strUlr + UrlAppMode.Plot.ToString() + "/GetCCLinePackets?stopTime=0&lastPacketIndex=0");
            List<CClinePacket> allpackets = DeserilizeJSONobjectList<CClinePacket>(Result);
            if (allpackets != null)
            {
                if (EnableOnlyQImessages == true)
                {
                    List<CClinePacket> qipackets = allpackets.FindAll(x => x.IsFWTestermessage == false);
                    return qipackets;
                }
            }

            return allpackets;
        }
        /// <summary>
        /// The index advances by the count of every packet received, before filtering, so tester
        /// messages that are filtered out are still skipped next time. For example, index 10 and 4
        /// packets of which 1 is a tester message: the index becomes 14 and 3 packets are returned.
        /// </summary>
        public List<CClinePacket> GetUpdatedQIMessages(bool EnableOnlyQImessages)
        {
          
            string Result = Get(strUlr + UrlAppMode.Plot.ToString() + "/GetCCLinePackets?stopTime="+0.ToString()+ "&lastPacketIndex="+ lastpcaktetIndex.ToString());
            List<CClinePacket> allpackets = DeserilizeJSONobjectList<CClinePacket>(Result);
            if (allpackets != null)
            {
                lastpcaktetIndex = lastpcaktetIndex + allpackets.Count;
                if (EnableOnlyQImessages == true)
                {
                    List<CClinePacket> qipackets = allpackets.FindAll(x => x.IsFWTestermessage == false);
                    return qipackets;
                }
            }


            return allpackets;
        }
        /// <summary>
        /// Resets the index before starting, so the next GetUpdatedQIMessages fetches from packet
        /// 0. A null channel list is sent as an empty body, because SerilizeObject maps null to "".
        /// </summary>
        public int StartCapture(List<MeasurementChannels > measurementChnls = null)
        {
            lastpcaktetIndex = 0;
            Post(strUlr + UrlAppMode.CustomAPIConfiguration.ToString() + "/PuttStartCapture/",
                                             SerilizeObject(measurementChnls),
                                             strContentType,
                                             "PUT");
            return GetConnectionStatus();
        }
        /// <summary>
        /// Stops capture with a GET on the TestConfiguration segment, then resets the index for the
        /// next capture.
        /// </summary>
        public int StopCapture()
        {
            Get(strUlr + UrlAppMode.TestConfiguration.ToString() + "/GetStopStreamer");
            lastpcaktetIndex = 0;
            return GetConnectionStatus();
        }
        /// <summary>
        /// The PUT body is a fresh DigitalPingModel with only EnableDigitalPing set.
        /// </summary>
        public int SetDigitalPing(bool bEnable)
        {
            DigitalPingModel digitalping = new DigitalPingModel();
            digitalping.EnableDigitalPing = bEnable;
            Post(strUlr + UrlAppMode.CustomAPIConfiguration.ToString() + "/SetDigitalPing",
                                             SerilizeObject(digitalping),
                                             strContentType,
                                             "PUT");
            return GetConnectionStatus();
        }
        /// <summary>
        /// Only RectifiedVoltage is set on a fresh readings model; its other fields go with their
        /// defaults.
        /// </summary>
        public int SetRectifiedVoltage(double dVoltageinVolts)
        {
            RxCoilRectifiedReadingsModel rectifiedreadings = new RxCoilRectifiedReadingsModel();
            rectifiedreadings.RectifiedVoltage = dVoltageinVolts;
            Post(strUlr + UrlAppMode.CustomAPIConfiguration.ToString() + "/SetRectfiedVoltage",
                                             SerilizeObject(rectifiedreadings),
                                             strContentType,
                                             "PUT");
            return GetConnectionStatus();

        }
        /// <summary>
        /// Sorts packets by phasetype into the config and power-transfer lists. Packets of any
        /// other phase, such as Runtimemessage, go into neither list and are not sent by this call;
        /// SendRuntimeMessages carries those.
        /// </summary>
        public int SendMessages(List<QiPacketInfoModel> qimsgs)
        {
            
            QiControllerInfoModel packetInfoArry = new QiControllerInfoModel();
            for (int i=0;i<qimsgs.Count; i++)
            {
                if (qimsgs[i].phasetype == PhaseType.IDandConfigurationPhase)
                    packetInfoArry.ConfigPhase.Add(qimsgs[i]);
                if (qimsgs[i].phasetype == PhaseType.PowerTransferPhase)
                    packetInfoArry.PowerTxPhase.Add(qimsgs[i]);
            }
            Post(strUlr + UrlAppMode.CustomAPIConfiguration.ToString() + "/PutQiPacketInformation",
                                        SerilizeObject(packetInfoArry),
                                        strContentType,
                                        "PUT");
            return GetConnectionStatus();

        }
        /// <summary>
        /// Puts every packet into RunTime whatever its phasetype, and leaves the other two lists
        /// empty.
        /// </summary>
        public int SendRuntimeMessages(List<QiPacketInfoModel> qimsgs)
        {
            
            QiControllerInfoModel packetInfoArry = new QiControllerInfoModel();
            packetInfoArry.RunTime.AddRange(qimsgs);
            Post(strUlr + UrlAppMode.CustomAPIConfiguration.ToString() + "/RunTimePacketConfiguration",
                                        SerilizeObject(packetInfoArry),
                                        strContentType,
                                        "PUT");
            return GetConnectionStatus();

        }
        /// <summary>
        /// The only setter here that posts under the App segment rather than
        /// CustomAPIConfiguration.
        /// </summary>
        public int EnableDebugValue(UpdateDebugData debugdata)
        {
            Post(strUlr + UrlAppMode.App.ToString() + "/PutUpdateDebugValue",
                                        SerilizeObject(debugdata),
                                        strContentType,
                                        "PUT");
            return GetConnectionStatus();

        }
        /// <summary>
        /// Same pattern as SetAPIMode: the flag is sent both in the path and as a JSON body.
        /// </summary>
        public int IgnoreAttachDetachMessages(bool isIgnore)
        {
            Post(strUlr + UrlAppMode.CustomAPIConfiguration.ToString() + "/PutIgnoreAttachDetachmessages/" + isIgnore.ToString(),
                                        SerilizeObject(isIgnore),
                                        strContentType,
                                        "PUT");
            return GetConnectionStatus();

        }
        /// <summary>
        /// The parameter is forwarded unchanged, so true enables the SS-only mode.
        /// </summary>
        public int EnableOnlySSMessages(bool isIgnore)
        {
            Post(strUlr + UrlAppMode.CustomAPIConfiguration.ToString() + "/PutEnableOnlySSmessages/" + isIgnore.ToString(),
                                        SerilizeObject(isIgnore),
                                        strContentType,
                                        "PUT");
            return GetConnectionStatus();

        }
        /// <summary>
        /// Returns 0 when the request fails or the body does not parse as a number; parsing uses
        /// the invariant culture.
        /// </summary>
        public double GetReceivedPowerValue()
        {
            string Result = Get(strUlr + UrlAppMode.CustomAPIConfiguration.ToString() + "/GetReceivedPowerValue");
            Double power = 0;
            // NumberStyles.Float accepts white space, a sign, a decimal point and an exponent, but
            // not group separators. So "1.2e1" gives 12, while "1,200" fails and leaves 0.
            Double.TryParse(Result, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out power);

            return power;

        }
        /// <summary>
        /// Copies the five arguments into one ReferenceCalibratorConfig and sends it as a single
        /// PUT.
        /// </summary>
        public int ReferencePowerCalibratorConfig(int DeadTime, int DeadTime1, bool IsHalfBridge, bool IsPWMStart, bool IsPwmReload)
        {
            ReferenceCalibratorConfig powerConfigInData = new ReferenceCalibratorConfig();
            powerConfigInData.DeadTime = DeadTime;
            powerConfigInData.DeadTime1 = DeadTime1;
            powerConfigInData.IsHalfBridge = IsHalfBridge;
            powerConfigInData.IsPWMReload = IsPwmReload;
            powerConfigInData.IsPWMStart = IsPWMStart;
            Post(strUlr + UrlAppMode.CustomAPIConfiguration.ToString() + "/PutReferencePowerCalibratorConfiguration",
                                      SerilizeObject(powerConfigInData),
                                      strContentType,
                                      "PUT");
            return GetConnectionStatus();

        }
        /// <summary>
        /// Both arguments are doubles despite the i prefix; they map to DutyCycle and PWM_Freq.
        /// </summary>
        public int ReferencePowerCalibratorFreqData(double iDutyCyle,  double iFreqData)
        {
            ReferenceCalibratorFrequencyData powercalibratorFreqData = new ReferenceCalibratorFrequencyData();
            powercalibratorFreqData.DutyCycle = iDutyCyle;
            powercalibratorFreqData.PWM_Freq = iFreqData;
            Post(strUlr + UrlAppMode.CustomAPIConfiguration.ToString() + "/PutReferencePowerCalibratorFreqData",
                                      SerilizeObject(powercalibratorFreqData),
                                      strContentType,
                                      "PUT");
            return GetConnectionStatus();
        }
        public int ReferenceProtocolConfig(bool IsEnable)
        {
            Post(strUlr + UrlAppMode.CustomAPIConfiguration.ToString() + "/PutReferenceProtocolConfig/"+ IsEnable.ToString(),
                                         SerilizeObject(IsEnable),
                                         strContentType,
                                         "PUT");
            return GetConnectionStatus();
        }
        /// <summary>
        /// Triggers the action with a GET, discards the reply and reports connection status.
        /// </summary>
        public int ReferenceRPPTeraTermUpdate()
        {
            Get(strUlr + UrlAppMode.CustomAPIConfiguration.ToString() + "/GetReferenceRPPTeraTermUpdate");
            return GetConnectionStatus();


        }
        /// <summary>
        /// Reads the same endpoint as GetConnectionStatus but returns the parsed StatusModel, which
        /// is null when the request fails.
        /// </summary>
        public StatusModel ControllerStatus()
        {
            return DeserilizeJSONobject<StatusModel>(Get(strUlr + UrlAppMode.App.ToString() + "/GetAppState"));
        }
        /// <summary>
        /// The bytes are appended to a fresh CustomBytes object and sent as its ControllerBytes.
        /// </summary>
        public int WriteDatatoController(List<byte> databytes)
        {
            CustomBytes custombyes = new CustomBytes();
            custombyes.ControllerBytes.AddRange(databytes);
            Post(strUlr + UrlAppMode.CustomAPIConfiguration.ToString() + "/PutWriteCustomBytes",
                                        SerilizeObject(custombyes),
                                        strContentType,
                                        "PUT");
            return GetConnectionStatus();
        }
        /// <summary>
        /// Any failure, including a non-success HTTP status that GetResponse raises as an
        /// exception, returns "". Callers therefore cannot tell a failure from an empty body.
        /// </summary>
        string Get(string uri)
        {
            string responseBody = "";

            try
            {
                HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(uri);
                // Lets the server answer with gzip or deflate; the reader then sees the
                // decompressed text.
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    responseBody = reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
            }

            return responseBody;
        }
        /// <summary>
        /// Sends data as UTF-8 with the given method, PUT by default. Like Get, it returns "" on
        /// any exception. Every caller here discards the returned body.
        /// </summary>
        string Post(string uri, string data, string contentType = "application/json", string method = "PUT")
        {
            string response = "";

            try
            {
                byte[] dataBytes = System.Text.Encoding.UTF8.GetBytes(data);
                HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(uri);
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                // ContentLength must be set before GetRequestStream is called; HttpWebRequest
                // rejects a change after the stream is opened.
                request.ContentLength = dataBytes.Length;
                request.ContentType = contentType;
                request.Method = method;

                using (Stream requestBody = request.GetRequestStream())
                {
                    requestBody.Write(dataBytes, 0, dataBytes.Length);
                }

                using (HttpWebResponse resp = (HttpWebResponse)request.GetResponse())
                using (Stream stream = resp.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    response = reader.ReadToEnd();
                }

            }
            catch (Exception)
            {
            }
            return response;
        }

        /// <summary>
        /// Same steps as Post, but exceptions reach the awaiting caller and the reply body is
        /// returned without a fallback. Opening the request stream is still a blocking call.
        /// </summary>
        async Task<string> PostAsync(string uri, string data, string contentType = "application/json", string method = "PUT")
        {
            byte[] dataBytes = System.Text.Encoding.UTF8.GetBytes(data);
            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(uri);
            request.AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate;
            request.ContentLength = dataBytes.Length;
            request.ContentType = contentType;
            request.Method = method;

            using (Stream requestBody = request.GetRequestStream())
            {
                await requestBody.WriteAsync(dataBytes, 0, dataBytes.Length);
            }

            using (HttpWebResponse response = (HttpWebResponse)(await request.GetResponseAsync()))
            using (Stream stream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(stream))
            {
                return await reader.ReadToEndAsync();
            }
        }

        /// <summary>
        /// Async form of Get without the catch, so a failed request faults the returned task
        /// instead of yielding "".
        /// </summary>
        async Task<string> GetAsync(string uri)
        {
            HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(uri);
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            using (HttpWebResponse response = (HttpWebResponse)(await request.GetResponseAsync()))
            using (Stream stream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(stream))
            {
                return await reader.ReadToEndAsync();
            }
        }
        /// <summary>
        /// An empty string, which is Get's failure value, yields default(T): null for classes and
        /// false for bool. Malformed JSON is not caught, so it throws to the public caller.
        /// </summary>
        T DeserilizeJSONobject<T>(string Strjson)
        {
            if (Strjson == "") return default(T);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(Strjson);
        }
        /// <summary>
        /// Both an empty string and a parse failure yield an empty list rather than an exception.
        /// </summary>
        List<T> DeserilizeJSONobjectList<T>(string strjson)
        {
            List<T> objectdata = new List<T>();
            try
            {
                if (strjson != "")
                    objectdata = Newtonsoft.Json.JsonConvert.DeserializeObject<List<T>>(strjson);
            }
            catch (Exception)
            {
            }

            return objectdata;
        }
        /// <summary>
        /// Null becomes a zero-length body. Otherwise Newtonsoft output is used, so a bool is sent
        /// as "true" or "false".
        /// </summary>
        string SerilizeObject(object objdata)
        {
            if (objdata == null) return "";
            return Newtonsoft.Json.JsonConvert.SerializeObject(objdata);

        }
        /// <summary>
        /// CoilType stores the enum name, so TPR_1B becomes "TPR_1B" with CoilVolatge 7000.0. Types
        /// with no branch here, such as TPR_2, TPR_7, the MP types and Unknown, keep the model's
        /// default CoilVolatge.
        /// </summary>
        RxCoilModel GetRxCoilValues(CoilType coil)
        {
            RxCoilModel rxcoilvalues = new RxCoilModel();
            rxcoilvalues.CoilType = coil.ToString();
            if (coil == CoilType.TPR_1A)
                rxcoilvalues.CoilVolatge = 4200.0;
            else if (coil == CoilType.TPR_1B)
                rxcoilvalues.CoilVolatge = 7000.0;
            else if (coil == CoilType.TPR_1C)
                rxcoilvalues.CoilVolatge = 4200.0;
            else if (coil == CoilType.TPR_1D)
                rxcoilvalues.CoilVolatge = 7500.0;
            else if (coil == CoilType.TPR_1E)
                rxcoilvalues.CoilVolatge = 5000.0;
            else if (coil == CoilType.TPR_3)
                rxcoilvalues.CoilVolatge = 8500.0;
            else if (coil == CoilType.TPR_4)
                rxcoilvalues.CoilVolatge = 4200.0;
            else if (coil == CoilType.TPR_5)
                rxcoilvalues.CoilVolatge = 5000;
            else if (coil == CoilType.TPR_6)
                rxcoilvalues.CoilVolatge = 5000;
            else if(coil == CoilType.TPR_THERMAL_5W)
                rxcoilvalues.CoilVolatge = 4200;


            return rxcoilvalues;
        }
    }
    
}
