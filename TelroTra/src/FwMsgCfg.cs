using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelroTra
{
    /// <summary>
    /// Class describes config of serial messages. The configure contains the message to be transmitted, 
    /// if the receiver should expect a messages in response for the transmitted message, how many bytes to be expected in the response
    /// and should the transmission be attempted again, if message is not received latest with in the expected delay.
    /// </summary>
    public class FwMsgCfg
    {
        /// <summary>
        /// If set, Rx is expected within xxms.
        /// </summary>
        public bool IsRxMsgExp = false;
        /// <summary>
        /// If timeout occurs, retry message or not.
        /// </summary>
        public bool IsMsgRetryReq = true;
        /// <summary>
        /// Header + Payload Data Bytes.
        /// </summary>
        public List<byte> MsgHdrPld = null;
        /// <summary>
        // Wait period to receive response. 
        /// </summary>
        public UInt32 RxExpTimer = 0;
        /// <summary>
        /// Wait period after sending message to PTx
        /// </summary>
        public UInt32 TxTimer = 0;
        /// <summary>
        /// Flag to determine PD or Non-PD messages. Used for RDT only
        /// </summary>
        public bool IsNonPDmsg = false;
        /// <summary>
        /// Flag to determine whether the Rx and Tx timers are in milliseconds(false) or microseconds(true)
        /// </summary>
        public bool IsMicroSecond = false; //false == ms, true == us

        /// <summary>
        /// String to hold the readable message type. For debugging only
        /// </summary>
        public string strmsgtype = "";
        
        /// <summary>
        /// Constructor. Default setting for the configurations. Should be modified at the implementation locations
        /// Also sets timers to 100 ms
        /// </summary>
        /// <param name="msgRespExp"></param>
        /// <param name="msgRetry"></param>
        public FwMsgCfg(bool msgRespExp = false, bool msgRetry = true, bool bNonPDmsg = false)
        {
            MsgHdrPld = new List<byte>();
            IsRxMsgExp = msgRespExp;
            IsMsgRetryReq = msgRetry;
            RxExpTimer = 100;
            TxTimer = 100;
            IsNonPDmsg = bNonPDmsg;
            if (bNonPDmsg)
                strmsgtype = "Non-PD msg";

        }

        /// <summary>
        /// Method to update the first header bytes in the single message. 
        /// The values are the message type of the message
        /// The specification revision
        /// The number of objects expected in the message
        /// Whether the protocol and message are extended or not
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="iSpecRev"></param>
        /// <param name="iNoDataObj"></param>
        /// <param name="isExd"></param>
        public void UpdateHeader(MsgType msg, int iSpecRev, int iNoDataObj, bool isExd)
        {
            strmsgtype = msg.ToString();
        }

        /// <summary>
        /// Method to update the first header bytes in the single message. 
        /// The values are the message type of the message
        /// The specification revision
        /// The number of objects expected in the message
        /// Whether the protocol and message are extended or not
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="iSpecRev"></param>
        /// <param name="iNoDataObj"></param>
        /// <param name="isExd"></param>
        public void UpdateHeader(int iMsg, int iSpecRev, int iNoDataObj, bool isExd)
        {
            try
            {
                // Only the readable name is set for these values; the header bits below are built
                // the same way as for any other message type.
                if (iMsg == 31 || iMsg == 14)
                    strmsgtype = "Reserved";
                if (iMsg == 4175)
                    strmsgtype = "VDM";
                // Header layout: message type in the low bits, spec revision in bits 6 to 7, data
                // object count in bits 12 to 14, extended flag in bit 15. The type is OR-ed in
                // unmasked, so type bits above bit 5 can overlap the other fields.
                UInt32 uiTmp = (UInt32)iMsg;
                uiTmp = uiTmp | (UInt32)((iSpecRev & 3) << 6);
                // Only three bits are kept, so object counts above 7 wrap. Example: 9 & 7 gives 1.
                uiTmp = uiTmp | (UInt32)((iNoDataObj & 7) << 12);
                if (isExd == true)
                    uiTmp = uiTmp | (UInt32)0x8000;
                // The header is written low byte first. Example: type 1, revision 2, 3 objects,
                // not extended gives 0x3081, stored as 0x81 then 0x30.
                MsgHdrPld.Add((byte)(uiTmp & 0x000000FF));
                MsgHdrPld.Add((byte)((uiTmp >> 8) & 0x000000FF));
            }
            catch (Exception exc)
            {
                QIHelper.WriteDebugLog("FwMsgCfg : UpdateHeader() - ", exc);
            }
        }

        /// <summary>
        /// Method to update the payload of the message into the data bytes by forming a byte packet filling
        /// it with values from the UInt32 list
        /// </summary>
        /// <param name="list"></param>
        public void UpdatePayload(List<UInt32> list)
        {
            try
            {
                // Each value adds four bytes, low byte first, after whatever header bytes are
                // already in the list, so call UpdateHeader before this. Example: 0x12345678 gives
                // 78 56 34 12.
                for (int i = 0; i < list.Count; i++)
                {
                    MsgHdrPld.Add((byte)(list[i] & 0x000000FF));
                    MsgHdrPld.Add((byte)((list[i] >> 8) & 0x000000FF));
                    MsgHdrPld.Add((byte)((list[i] >> 16) & 0x000000FF));
                    MsgHdrPld.Add((byte)((list[i] >> 24) & 0x000000FF));
                }
            }
            catch (Exception exc)
            {
                // The log text names UpdateHeader even though this is UpdatePayload.
                QIHelper.WriteDebugLog("FwMsgCfg : UpdateHeader() - ", exc);
            }
        }
    }
}
