/*
 * Converts a TCPIPCommand, whose payload is a list of objects, to and from UTF-8 JSON text with
 * DataContractJsonSerializer. Serializing writes into a memory stream and decodes its bytes;
 * deserializing encodes the string into a stream, rewinds it and reads the object back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Json;
namespace AppFrameWork.TCPIPServer
{
    public class TCPIPCommand
    {
        public List<object> Command;
        public static string SerializeCommand(TCPIPCommand oCommand)
        {
            DataContractJsonSerializer js = new DataContractJsonSerializer(typeof(TCPIPCommand));
            using (MemoryStream memStm = new MemoryStream())
            {
                js.WriteObject(memStm, oCommand);
                return Encoding.UTF8.GetString(memStm.ToArray());
            }
        }
        public static TCPIPCommand Deserialize(string strRecieve)
        {
            DataContractJsonSerializer js = new DataContractJsonSerializer(typeof(TCPIPCommand));
            using (MemoryStream memStm = new MemoryStream())
            {
                byte[] data = Encoding.UTF8.GetBytes(strRecieve);
                memStm.Write(data, 0, data.Length);
                // The stream must be rewound after writing, or ReadObject would start at the end
                // and find no data.
                memStm.Position = 0;
                // The as cast yields null rather than throwing if the result is not a
                // TCPIPCommand; malformed JSON still throws from ReadObject.
                return js.ReadObject(memStm) as TCPIPCommand;
            }
        }
    }
}
