/*
 * QiPacketInfoModel holds one Qi packet's timings, counts, payload text, message type, checksum
 * and looping options. Its SelectedPacketsPayLoadList holds the QiPacketField entries that make up
 * the payload. Each QiPacketField carries one field's limits, default, units and combo box
 * choices, all as strings, together with the value chosen for it.
 */
using TeldeVio;
using System.Collections.Generic;

namespace C3BrowserApp.Models
{
    public class QiPacketInfoModel
    {

        public string PacketStrength;
        public string PacketPhase;
        public double T_Start;
        public double T_Interval;

        public bool IsRowSelected;
        public double PreambleCount;
        public double T_Silent;
        public double T_Recevied;
        public double T_Control;
        public double T_ResponseTimeOut;
        public double T_Received_Mode1;
        public double T_Received_Mode2;
        public double T_Charge;
        public bool CorruptCheckSum;
        public double T_Wake;
        public double PacketCount;
        public string PayLoad;
        public int Id;
        public int repetmsgindex;
        public MsgType msgType;
        public int Checksum_Value;
        public int EachPacketTypeLength;
        public bool enableReservedBits;
        /// <summary>
        /// List of the payload's fields, created in the constructor so it is never null on a new
        /// instance.
        /// </summary>
        public List<QiPacketField> SelectedPacketsPayLoadList;
        public bool IsLoopingEnabled;
        public bool insertPacketAfterRP_CE;
        public double loopingtIntervalTime;
        public string StartOfPTphaseLoopPacket;

        public bool disableRetry;


        public QiPacketInfoModel()
        {
            this.SelectedPacketsPayLoadList = new List<QiPacketField>();
            this.PacketStrength = "";
            this.PacketPhase = "";
            // Every T_ timing field starts at -1, while the counts and the looping interval start
            // at 0. Code reading a new instance can therefore tell an unset time from a zero time.
            this.T_Start = -1;
            this.IsRowSelected = false;
            this.T_Silent = -1;
            this.T_Interval = -1;
            this.T_Wake = -1;
            this.T_Recevied = -1;
            this.T_Control = -1;
            this.T_ResponseTimeOut = -1;
            this.T_Received_Mode1 = -1;
            this.T_Received_Mode2 = -1;
            this.T_Charge = -1;
            this.PreambleCount = 0;
            this.PacketCount = 0;
            this.PayLoad = "";
            this.Id = 0;
            this.repetmsgindex = 0;
            CorruptCheckSum = false;
            this.EachPacketTypeLength = 0;
            // The message type starts at MSG_TYPE_NA until a packet type is assigned.
            this.msgType = MsgType.MSG_TYPE_NA;
            this.Checksum_Value = 0;
            this.enableReservedBits = false;
            this.IsLoopingEnabled = false;
            this.insertPacketAfterRP_CE = false;
            this.loopingtIntervalTime = 0;
            this.StartOfPTphaseLoopPacket="";
            this.disableRetry = false;



        }
    }

    /// <summary>
    /// One field of a packet payload. The limits, default, multipliers and both selected values are
    /// strings, so numeric checks against MinValue and MaxValue need parsing first.
    /// </summary>
    public class QiPacketField
    {

        public string FieldName;
        public string FieldDisplayString;
        public int FieldEnumName;
        public int FieldType;
        public string DefaultValue;
        public string Units;
        public string MinValue;
        public string MaxValue;
        public string Multipliers;
        public string SelectedComboBox;
        public string SelectedComboBoxEntryIndex;
        public int ElementId;
        public int FieldLength;
        public string PacketName;
        public string SelectedValue;
        public string PacketValue;
        public bool IsPktAddedToTheList;

        public List<string> ComboBoxEntries;
        public bool isValid;

        public bool isReservedPkt;




        public QiPacketField()
        {
            this.FieldName = "";
            this.FieldEnumName=0;
            this.FieldDisplayString="";
            this.FieldType=0;
            this.DefaultValue="";
            this.Units="";
            this.MinValue="";
            this.MaxValue="";
            this.Multipliers="";
            this.SelectedComboBox="";
            this.SelectedComboBoxEntryIndex=""         ;       ;
            this.ElementId=0;
            this.FieldLength=0;
            this.PacketName = "";
            this.PacketValue="";
            this.IsPktAddedToTheList=false;
            this.SelectedValue = "";

            // ComboBoxEntries is created empty, so a field with no choices still has a list to
            // iterate.
            this.ComboBoxEntries = new List<string>();
            // A new field counts as valid and not reserved until something changes these flags.
            isValid = true;
            isReservedPkt=false;
        }
    }
}
