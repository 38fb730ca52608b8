using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QiDataModel
{
    /// <summary>
    /// JSON form of the saved test objects. [Serializable] types (TestCaseDetails, QITestResult)
    /// are written by their fields, private ones included, as the other serializers of these types
    /// do, so an object read back has its name, id and results again.
    /// </summary>
    public static class JSONSerializer
    {
        private static readonly JsonSerializerSettings m_Settings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { IgnoreSerializableAttribute = false },
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Formatting = Formatting.Indented
        };

        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, m_Settings);
        }

        public static object Deserialize(Type type, string json)
        {
            return JsonConvert.DeserializeObject(json, type, m_Settings);
        }
    }
}
