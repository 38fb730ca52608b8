/*
 * Exposes HTTP endpoints that drive a Qi tester's custom mode through the shared
 * ControllerHelper.C3Controller and C2Engine objects. They cover coil, profile, modulation, load
 * and voltage selection, packet sequences, scope triggers, phase settings and operator test cases.
 * State lives in static QIHelper fields rather than in the controller, so calls build on each
 * other: PutSelectedQiSpecMode sets CustomVer, PutRxCoil sets SelectedcoilTypeinFW, and most
 * default getters and packet builders branch on those two values. GetDefaultQiPackets builds the
 * grid rows and stores them in ControllerHelper.ConfigQIpackets, and PutQiPacketInformation turns
 * edited rows into QiPacket lists, sends them phase by phase and replaces that stored table. The
 * run-time endpoints parse each row's header from the "(0xNN)" text in PacketStrength and send the
 * rows at once as a timed sequence.
 */
using AppFrameWork;
using C3BrowserApp.Models;
using C3WebApp.Helpers;
using TeldeVio;
using TelroTra;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using QiDataModel;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Linq;
using System.Timers;

namespace C3BrowserApp.Controllers
{
    /// <summary>
    /// The [controller] token takes the class name as written, because it has no "Controller"
    /// suffix to strip, so every route here starts with api/CustomAPIConfiguration. [ApiController]
    /// binds complex parameters from the body and simple ones from the route or query string, and
    /// [EnableCors] applies the policy named MyPolicy, which must be registered at startup.
    /// </summary>
    [Route("api/[controller]")]
    [EnableCors("MyPolicy")]
    [ApiController]

    public class CustomAPIConfiguration : ControllerBase
    {
        /// <summary>
        /// Read from the shared ControllerHelper each time ASP.NET Core creates a controller
        /// instance, which happens once per request.
        /// </summary>
        private readonly PropertyBag _propertyBag = ControllerHelper.PropertyBag;

        /// <summary>
        /// Builds two fixed lists and sends them in order: the ID/Config sequence first, then the
        /// Power Transfer sequence. As elsewhere in this class, the QiPacket constructor takes the
        /// timing value, packet count, header, checksum value and two false flags.
        /// </summary>
        [HttpPut("PutCustomPacketSequenceConfiguration")]
        public void PutCustomPacketSequenceConfiguration(int enable, List<QiPacket> pktList, Phase_Type phase_Type)
        {
            // The arguments passed in are ignored. A fixed ID/Config sequence and a fixed Power
            // Transfer sequence are always sent.
            QiPacket id1 = new QiPacket(40.0, 0, 1, 0, false, false);
            // These headers are written in decimal. 1, 113 and 81 equal 0x01, 0x71 and 0x51, the
            // Signal Strength, Identification and Configuration headers named in the labels of
            // GetDefaultQiPackets.
            QiPacket configlowPwr = new QiPacket(16.0, 0, 113, 0, false, false);
            QiPacket negotiations = new QiPacket(16.0, 0, 81, 0, false, false);
            List<QiPacket> pkt_list = new List<QiPacket>{ id1, configlowPwr, negotiations };

            // Header 03 is the Control Error header 0x03. This packet gets a timing value of 250
            // and a count of 9, while the packet after it has header 104, a timing of 40 and a
            // count of 0.
            QiPacket sendfod = new QiPacket(250.0, 9, 03, 0, false, false);
            QiPacket negotiation = new QiPacket(40.0, 0, 104, 0, false, false);
            List<QiPacket> pkt_list_2 = new List<QiPacket>{ sendfod, negotiation };
            // Neither boolean result is passed back to the client, because the endpoint returns no
            // value either way.
            bool result = ControllerHelper.C3Controller.CustomPacketSequenceConfiguration(true, Phase_Type.Identification_and_Configuration, pkt_list);
            bool result_1 = ControllerHelper.C3Controller.CustomPacketSequenceConfiguration(true, Phase_Type.Power_Transfer_Phase, pkt_list_2);
        }

        /// <summary>
        /// Makes the same call, false with null, that PutQiPacketInformation uses to switch the
        /// custom preamble off when no row differs from the default preamble count.
        /// </summary>
        [HttpPut("PutCustomPreamble")]
        public void PutCustomPreamble(List<QiPacket> Qipkts, int P_value, int P_Default)
        {
            // The request body and both integers take no part in this call.
            bool result = ControllerHelper.C3Controller.PutCustomPreamble(false, null);
        }
        /// <summary>
        /// Makes the same call, false with null, that PutQiPacketInformation uses when no row asks
        /// for a corrupted checksum.
        /// </summary>
        [HttpPut("PutCustomChecksum")]
        public void PutCustomChecksum(List<QiPacket> Qipkts, int C_value, int C_Default)
        {
            bool result = ControllerHelper.C3Controller.PutCustomChecksum(false, null);
        }

        /// <summary>
        /// PacketConfiguration(false, null) is the form PutQiPacketInformation uses when no phase
        /// yields any packet.
        /// </summary>
        [HttpPut("PutPacketConfiguration")]
        public void PutPacketConfiguration(QiPacket qiPacket)
        {
            List<byte> bts = new List<byte>();
            bool result = ControllerHelper.C3Controller.PacketConfiguration(false, null);
        }

        /// <summary>
        /// Returns custom mode to its starting point. The stored resistive load takes the default
        /// Load that GetSetLoadValues picks for the current coil, the controller goes back to its
        /// default custom-mode state, and the flag that PutPhaseSetting sets when the calibration
        /// phase is disabled is cleared.
        /// </summary>
        [HttpGet("GetQiDefaultValues")]
        public void GetQiDefaultValues()
        {
            // GetSetLoadValues reads QIHelper.SelectedcoilTypeinFW and, for TPR_1A only, also
            // writes 32 into _dCurrentresistiveload itself before this assignment runs.
            QIHelper._dCurrentresistiveload = GetSetLoadValues().Load;
            ControllerHelper.C3Controller.SetDefaultCustomModeState();
            QIHelper.DisCalibphaseinExermodeboolena = false;
        }

        [HttpGet("GetDefaultQiPackets")]
        public List<QiPacketInfoModel> GetDefaultQiPackets()
        {
            /* display the packet list along with the values in grid view */
            QiControllerInfoModel qiControllerInfo = new QiControllerInfoModel();
            // A fresh HelperMethods instance supplies the payload field lists for each row from
            // its message type or request values.
            HelperMethods helperMethods = new HelperMethods();
            List<QiPacketInfoModel> qiController = new List<QiPacketInfoModel>();

            /* Add header row in grid view - ID/Configuration phase */
            QiPacketInfoModel idPacketRow = new QiPacketInfoModel();
            // All three ID/Config rows share these defaults: preamble count 11, T_Silent 9.5,
            // T_Start 15 and T_Wake 40. PutQiPacketInformation times the first ID/Config packet
            // from T_Wake and the rest from T_Start.
            idPacketRow.PreambleCount = 11;
            idPacketRow.repetmsgindex = 0;
            idPacketRow.T_Silent = 9.5;
            idPacketRow.T_Start = 15;
            idPacketRow.T_Wake = 40;
            idPacketRow.PacketPhase = "ID/Config Phase";
            idPacketRow.PacketStrength = "Signal Strength (0x01)";
            // Ids number the rows in grid order: 0 to 2 for ID/Config, 3 to 11 for negotiation and
            // calibration rows when present, and the Control Error row last.
            idPacketRow.Id = 0;
            idPacketRow.SelectedPacketsPayLoadList = helperMethods.UpdatePayloadData(MsgType.SignalStrength);  //Get selected packet fields
            qiController.Add(idPacketRow);

            // ConfigPhase must keep grid order, because PutQiPacketInformation treats index 0 of
            // ConfigPhase as the wake-timed first packet.
            qiControllerInfo.ConfigPhase.Add(idPacketRow);

            /* Add second row in grid view - ID/Configuration phase */
            QiPacketInfoModel idconfigRow = new QiPacketInfoModel();
            idconfigRow.PreambleCount = 11;
            idconfigRow.repetmsgindex = 0;
            idconfigRow.T_Silent = 9.5;
            idconfigRow.T_Start = 15;
            idconfigRow.T_Wake = 40;
            idconfigRow.Id = 1;
            idconfigRow.PacketPhase = "ID/Config Phase";
            idconfigRow.PacketStrength = "Identification Packet (0x71)";
            idconfigRow.SelectedPacketsPayLoadList = helperMethods.UpdatePayloadData(MsgType.Identification);  //Get selected packet fields
            qiController.Add(idconfigRow);

            // Each row object goes into both the returned flat list and one phase list, so the
            // grid and ConfigQIpackets share the same instances.
            qiControllerInfo.ConfigPhase.Add(idconfigRow);

            /* Add third row in grid view - ID/Configuration phase */
            QiPacketInfoModel configRow = new QiPacketInfoModel();
            configRow.PreambleCount = 11;
            configRow.repetmsgindex = 0;
            configRow.T_Silent = 9.5;
            configRow.T_Start = 15;
            configRow.T_Wake = 40;
            configRow.Id = 2;
            configRow.PacketPhase = "ID/Config Phase";
            configRow.SelectedPacketsPayLoadList = helperMethods.UpdatePayloadData(MsgType.Configuration);  //Get selected packet fields
            configRow.PacketStrength = "Configuration (0x51)";
            qiController.Add(configRow);

            qiControllerInfo.ConfigPhase.Add(configRow);

            // Stays false for coils that are not in the version's coil list. In that case no
            // negotiation or calibration rows are built, and the Control Error row follows the
            // three ID/Config rows directly.
            bool IsBSUTCheck = false;

            //Add header in grid view - Negotiation phase

            if (QIHelper.CustomVer == 0)
            {
                // Negotiation and calibration rows are added only for coils that run the
                // negotiation phase. Other coils get only ID/Config and Control Error rows.
                if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1B || QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1F || QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1A || QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1C || QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP3 || QIHelper.SelectedcoilTypeinFW == CoilType.TPR_THERMAL_15W || QIHelper.SelectedcoilTypeinFW == CoilType.TPR_7)
                {

                    // This branch runs only when CustomVer equals the enum's zero value. Any other
                    // version takes the else branch, whose coil list also includes TPR_MP4.
                    // Negotiation rows add T_ResponseTimeOut 15 to the shared timing defaults.
                    QiPacketInfoModel fodstatus = new QiPacketInfoModel();
                    fodstatus.PreambleCount = 11;
                    fodstatus.msgType = MsgType.FODStatus;
                    fodstatus.repetmsgindex = 0;
                    fodstatus.T_Start = 15;
                    fodstatus.T_Silent = 9.5;
                    fodstatus.T_ResponseTimeOut = 15;
                    fodstatus.PacketPhase = "Negotiation Phase";
                    fodstatus.PacketStrength = "FOD Status (0x22)";
                    fodstatus.Id = 3;
                    // For this version the FOD Status payload comes from three strings, "0", "0"
                    // and "20". The other version uses UpdateFODStatusPacket_1_3 with a single
                    // value.
                    string fodC_Value = "20";
                    fodstatus.SelectedPacketsPayLoadList = helperMethods.UpdateFODStatusPayload("0", "0", fodC_Value);  //Get selected packet fields
                    qiController.Add(fodstatus);

                    qiControllerInfo.NegotiationPhase.Add(fodstatus);

                    /* Add SRQ-Enable in Grid view */
                    QiPacketInfoModel srqenableinGrid = new QiPacketInfoModel();
                    srqenableinGrid.PreambleCount = 11;
                    srqenableinGrid.msgType = MsgType.GeneralRequest;
                    srqenableinGrid.repetmsgindex = 0;
                    srqenableinGrid.T_Start = 15;
                    srqenableinGrid.T_Silent = 9.5;
                    srqenableinGrid.T_ResponseTimeOut = 15;
                    srqenableinGrid.PacketPhase = "Negotiation Phase";
                    srqenableinGrid.PacketStrength = "General Request (0x07)";
                    srqenableinGrid.Id = 4;
                    // The two General Request rows differ only in the string passed to
                    // UpdateGenralRequestPayload: "30" for this row and "31" for the next one.
                    srqenableinGrid.SelectedPacketsPayLoadList = helperMethods.UpdateGenralRequestPayload("30");
                    qiController.Add(srqenableinGrid);

                    qiControllerInfo.NegotiationPhase.Add(srqenableinGrid);

                    QiPacketInfoModel srqdisableinGrid = new QiPacketInfoModel();
                    srqdisableinGrid.PreambleCount = 11;
                    srqdisableinGrid.msgType = MsgType.GeneralRequest;
                    srqdisableinGrid.repetmsgindex = 0;
                    srqdisableinGrid.T_Start = 15;
                    srqdisableinGrid.T_Silent = 9.5;
                    srqdisableinGrid.T_ResponseTimeOut = 15;
                    srqdisableinGrid.PacketPhase = "Negotiation Phase";
                    srqdisableinGrid.PacketStrength = "General Request (0x07)";
                    srqdisableinGrid.Id = 5;
                    srqdisableinGrid.SelectedPacketsPayLoadList = helperMethods.UpdateGenralRequestPayload("31");
                    qiController.Add(srqdisableinGrid);

                    qiControllerInfo.NegotiationPhase.Add(srqdisableinGrid);
                    
                    /* Add SRQ-GP in Grid view */
                    QiPacketInfoModel gpsrqsinGrid = new QiPacketInfoModel();
                    gpsrqsinGrid.PreambleCount = 11;
                    gpsrqsinGrid.msgType = MsgType.SpecificRequest;
                    gpsrqsinGrid.repetmsgindex = 0;
                    gpsrqsinGrid.T_Start = 15;
                    gpsrqsinGrid.T_Silent = 9.5;
                    gpsrqsinGrid.T_ResponseTimeOut = 15;
                    gpsrqsinGrid.PacketPhase = "Negotiation Phase";
                    gpsrqsinGrid.PacketStrength = "Specific Request (0x20)";
                    gpsrqsinGrid.Id = 6;
                    // The GP value is chosen per coil by HelperMethods from SelectedcoilTypeinFW,
                    // and the next row does the same for the MP value.
                    gpsrqsinGrid.SelectedPacketsPayLoadList = helperMethods.UpdateSpecificRequestPayload(SpecificRequestField.GuaranteedPower, helperMethods.Get_SRQ_GPValue(QIHelper.SelectedcoilTypeinFW));
                    qiController.Add(gpsrqsinGrid);

                    qiControllerInfo.NegotiationPhase.Add(gpsrqsinGrid);
                    /* Add SRQ-MP in Grid view */
                    QiPacketInfoModel mpsrqsinGrid = new QiPacketInfoModel();
                    mpsrqsinGrid.PreambleCount = 11;
                    mpsrqsinGrid.msgType = MsgType.SpecificRequest;
                    mpsrqsinGrid.repetmsgindex = 0;
                    mpsrqsinGrid.T_Start = 15;
                    mpsrqsinGrid.T_Silent = 9.5;
                    mpsrqsinGrid.T_ResponseTimeOut = 15;
                    mpsrqsinGrid.PacketPhase = "Negotiation Phase";
                    mpsrqsinGrid.PacketStrength = "Specific Request (0x20)";
                    mpsrqsinGrid.Id = 7;
                    mpsrqsinGrid.SelectedPacketsPayLoadList = helperMethods.UpdateSpecificRequestPayload(SpecificRequestField.Multiplication_Factor, helperMethods.Get_SRQ_MPValue(QIHelper.SelectedcoilTypeinFW));
                    qiController.Add(mpsrqsinGrid);

                    qiControllerInfo.NegotiationPhase.Add(mpsrqsinGrid);

                    /* Add SRQ-MinOP in Grid view */
                    QiPacketInfoModel minopsrqsinGrid = new QiPacketInfoModel();
                    minopsrqsinGrid.PreambleCount = 11;
                    minopsrqsinGrid.msgType = MsgType.SpecificRequest;
                    minopsrqsinGrid.repetmsgindex = 0;
                    minopsrqsinGrid.T_Start = 15;
                    minopsrqsinGrid.T_Silent = 9.5;
                    minopsrqsinGrid.T_ResponseTimeOut = 15;
                    minopsrqsinGrid.PacketPhase = "Negotiation Phase";
                    minopsrqsinGrid.PacketStrength = "Specific Request (0x20)";
                    minopsrqsinGrid.Id = 8;
                    // The minimum operating frequency row uses a fixed payload value of "49" for
                    // every coil in this branch.
                    minopsrqsinGrid.SelectedPacketsPayLoadList = helperMethods.UpdateSpecificRequestPayload(SpecificRequestField.MinOperatingFrequency, "49");
                    qiController.Add(minopsrqsinGrid);

                    qiControllerInfo.NegotiationPhase.Add(minopsrqsinGrid);
                    /* Add SRQ-RPP in Grid view */
                    QiPacketInfoModel rppsrqsinGrid = new QiPacketInfoModel();
                    rppsrqsinGrid.PreambleCount = 11;
                    rppsrqsinGrid.msgType = MsgType.SpecificRequest;
                    rppsrqsinGrid.repetmsgindex = 0;
                    rppsrqsinGrid.T_Start = 15;
                    rppsrqsinGrid.T_Silent = 9.5;
                    rppsrqsinGrid.T_ResponseTimeOut = 15;
                    rppsrqsinGrid.PacketPhase = "Negotiation Phase";
                    rppsrqsinGrid.PacketStrength = "Specific Request (0x20)";
                    rppsrqsinGrid.Id = 9;
                    // The RPP request payload is "3" by default and "1" for TPR_1F and TPR_7. A
                    // TPR_MP1B coil, for example, gets "3".
                    string smode = "3";
                    if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1F || QIHelper.SelectedcoilTypeinFW == CoilType.TPR_7)
                    {
                        smode = "1";
                    }
                    rppsrqsinGrid.SelectedPacketsPayLoadList = helperMethods.UpdateSpecificRequestPayload(SpecificRequestField.ReceivedPowerPacketType, smode);  //Get selected packet fields
                    qiController.Add(rppsrqsinGrid);

                    qiControllerInfo.NegotiationPhase.Add(rppsrqsinGrid);
                    // Negotiation rows shift the Control Error row id from 3 to 12.
                    IsBSUTCheck = true;

                    // The two calibration rows use T_Interval 250 and differ in T_Recevied (500
                    // here, 2000 in the next row) and in the argument to
                    // Update24BitRpInCalibPhase. PutQiPacketInformation reads only the Mode field
                    // of calibration rows and never sends them as packets.
                    QiPacketInfoModel calibrationRow = new QiPacketInfoModel();
                    calibrationRow.PreambleCount = 11;
                    calibrationRow.msgType = MsgType.ReceivedPower;
                    calibrationRow.repetmsgindex = 0;
                    calibrationRow.T_Interval = 250;
                    calibrationRow.T_Recevied = 500;
                    calibrationRow.T_ResponseTimeOut = 15;
                    calibrationRow.PacketPhase = "Calibration Phase";
                    calibrationRow.PacketStrength = "24-bit Received Power Packet (0x31)";
                    calibrationRow.Id = 10;
                    calibrationRow.SelectedPacketsPayLoadList = helperMethods.Update24BitRpInCalibPhase(1);

                    qiController.Add(calibrationRow);
                    // Calibration rows go only into CalibrationPhase, never into PowerTxPhase, so
                    // they take no part in the Power Transfer sequence.
                    qiControllerInfo.CalibrationPhase.Add(calibrationRow);

                    QiPacketInfoModel calibrationRow1 = new QiPacketInfoModel();
                    calibrationRow1.PreambleCount = 11;
                    calibrationRow1.msgType = MsgType.ReceivedPower;
                    calibrationRow1.repetmsgindex = 0;
                    calibrationRow1.T_Interval = 250;
                    calibrationRow1.T_Recevied = 2000;
                    calibrationRow1.T_ResponseTimeOut = 15;
                    calibrationRow1.PacketPhase = "Calibration Phase";
                    calibrationRow1.PacketStrength = "24-bit Received Power Packet (0x31)";
                    calibrationRow1.Id = 11;
                    calibrationRow1.SelectedPacketsPayLoadList = helperMethods.Update24BitRpInCalibPhase(2);

                    qiController.Add(calibrationRow1);
                    qiControllerInfo.CalibrationPhase.Add(calibrationRow1);
                }
            }
            else 
            {
                if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1B || QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1F || QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1A || QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1C || QIHelper.SelectedcoilTypeinFW == CoilType.TPR_THERMAL_15W || QIHelper.SelectedcoilTypeinFW == CoilType.TPR_7 || QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP3 || QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP4)
                {
                    QiPacketInfoModel fodstatus = new QiPacketInfoModel();
                    fodstatus.PreambleCount = 11;
                    fodstatus.msgType = MsgType.FODStatus;
                    fodstatus.repetmsgindex = 0;
                    fodstatus.T_Start = 15;
                    fodstatus.T_Silent = 9.5;
                    fodstatus.T_ResponseTimeOut = 15;
                    fodstatus.PacketPhase = "Negotiation Phase";
                    fodstatus.PacketStrength = "FOD Status (0x22)";
                    fodstatus.Id = 3;
                    // The two FOD Status rows of this branch differ only in the value given to
                    // UpdateFODStatusPacket_1_3: "0" for id 3 and "1" for id 4.
                    string fodC_Value = "0";
                    fodstatus.SelectedPacketsPayLoadList = helperMethods.UpdateFODStatusPacket_1_3(fodC_Value);  //Get selected packet fields
                    qiController.Add(fodstatus);

                    qiControllerInfo.NegotiationPhase.Add(fodstatus);

                    QiPacketInfoModel fodstatus_one = new QiPacketInfoModel();
                    fodstatus_one.PreambleCount = 11;
                    fodstatus_one.msgType = MsgType.FODStatus;
                    fodstatus_one.repetmsgindex = 0;
                    fodstatus_one.T_Start = 15;
                    fodstatus_one.T_Silent = 9.5;
                    fodstatus_one.T_ResponseTimeOut = 15;
                    fodstatus_one.PacketPhase = "Negotiation Phase";
                    fodstatus_one.PacketStrength = "FOD Status (0x22)";
                    fodstatus_one.Id = 4;
                    fodC_Value = "1";
                    fodstatus_one.SelectedPacketsPayLoadList = helperMethods.UpdateFODStatusPacket_1_3(fodC_Value);  //Get selected packet fields
                    qiController.Add(fodstatus_one);

                    qiControllerInfo.NegotiationPhase.Add(fodstatus_one);

                    QiPacketInfoModel rppsrqs_1_3inGrid = new QiPacketInfoModel();
                    rppsrqs_1_3inGrid.PreambleCount = 11;
                    rppsrqs_1_3inGrid.msgType = MsgType.SpecificRequest;
                    rppsrqs_1_3inGrid.repetmsgindex = 0;
                    rppsrqs_1_3inGrid.T_Start = 15;
                    rppsrqs_1_3inGrid.T_Silent = 9.5;
                    rppsrqs_1_3inGrid.T_ResponseTimeOut = 15;
                    rppsrqs_1_3inGrid.PacketPhase = "Negotiation Phase";
                    rppsrqs_1_3inGrid.PacketStrength = "Specific Request (0x20)";
                    rppsrqs_1_3inGrid.Id = 5;
                    // The request payload here is built through the SpecificRequestField_1_3 enum
                    // with a fixed value of "49".
                    rppsrqs_1_3inGrid.SelectedPacketsPayLoadList = helperMethods.UpdateSpecificRequestPayload_1_3(SpecificRequestField_1_3.AID, "49");  //Get selected packet fields
                    qiController.Add(rppsrqs_1_3inGrid);

                    qiControllerInfo.NegotiationPhase.Add(rppsrqs_1_3inGrid);

                    QiPacketInfoModel srqenableinGrid = new QiPacketInfoModel();
                    srqenableinGrid.PreambleCount = 11;
                    srqenableinGrid.msgType = MsgType.GeneralRequest;
                    srqenableinGrid.repetmsgindex = 0;
                    srqenableinGrid.T_Start = 15;
                    srqenableinGrid.T_Silent = 9.5;
                    srqenableinGrid.T_ResponseTimeOut = 15;
                    srqenableinGrid.PacketPhase = "Negotiation Phase";
                    srqenableinGrid.PacketStrength = "General Request (0x07)";
                    srqenableinGrid.Id = 6;
                    srqenableinGrid.SelectedPacketsPayLoadList = helperMethods.UpdateGenralRequestPayload("31");
                    // This row is added to the flat list but not to NegotiationPhase, so
                    // ConfigQIpackets does not contain it.
                    qiController.Add(srqenableinGrid);

                    QiPacketInfoModel gpsrqsinGrid = new QiPacketInfoModel();
                    gpsrqsinGrid.PreambleCount = 11;
                    gpsrqsinGrid.msgType = MsgType.SpecificRequest;
                    gpsrqsinGrid.repetmsgindex = 0;
                    gpsrqsinGrid.T_Start = 15;
                    gpsrqsinGrid.T_Silent = 9.5;
                    gpsrqsinGrid.T_ResponseTimeOut = 15;
                    gpsrqsinGrid.PacketPhase = "Negotiation Phase";
                    gpsrqsinGrid.PacketStrength = "Specific Request (0x20)";
                    gpsrqsinGrid.Id = 7;
                    gpsrqsinGrid.SelectedPacketsPayLoadList = helperMethods.UpdateSpecificRequestPayload_1_3(SpecificRequestField_1_3.GuaranteedLoadPower, helperMethods.Get_SRQ_GPValue(QIHelper.SelectedcoilTypeinFW));
                    qiController.Add(gpsrqsinGrid);

                    qiControllerInfo.NegotiationPhase.Add(gpsrqsinGrid);

                    QiPacketInfoModel mpsrqsinGrid = new QiPacketInfoModel();
                    mpsrqsinGrid.PreambleCount = 11;
                    mpsrqsinGrid.msgType = MsgType.SpecificRequest;
                    mpsrqsinGrid.repetmsgindex = 0;
                    mpsrqsinGrid.T_Start = 15;
                    mpsrqsinGrid.T_Silent = 9.5;
                    mpsrqsinGrid.T_ResponseTimeOut = 15;
                    mpsrqsinGrid.PacketPhase = "Negotiation Phase";
                    mpsrqsinGrid.PacketStrength = "Specific Request (0x20)";
                    mpsrqsinGrid.Id = 8;
                    // This uses the GP value for the multiplication factor, unlike the 1.2 branch,
                    // which uses Get_SRQ_MPValue.
                    mpsrqsinGrid.SelectedPacketsPayLoadList = helperMethods.UpdateSpecificRequestPayload_1_3(SpecificRequestField_1_3.Multiplication_Factor, helperMethods.Get_SRQ_GPValue(QIHelper.SelectedcoilTypeinFW));
                    qiController.Add(mpsrqsinGrid);

                    qiControllerInfo.NegotiationPhase.Add(mpsrqsinGrid);

                    QiPacketInfoModel rppsrqsinGrid = new QiPacketInfoModel();
                    rppsrqsinGrid.PreambleCount = 11;
                    rppsrqsinGrid.msgType = MsgType.SpecificRequest;
                    rppsrqsinGrid.repetmsgindex = 0;
                    rppsrqsinGrid.T_Start = 15;
                    rppsrqsinGrid.T_Silent = 9.5;
                    rppsrqsinGrid.T_ResponseTimeOut = 15;
                    rppsrqsinGrid.PacketPhase = "Negotiation Phase";
                    rppsrqsinGrid.PacketStrength = "Specific Request (0x20)";
                    rppsrqsinGrid.Id = 9;
                    // Only TPR_1F gets "1" in this branch. TPR_7, which the other branch also
                    // gives "1", gets "3" here.
                    if (QIHelper.SelectedcoilTypeinFW==CoilType.TPR_1F)
                        rppsrqsinGrid.SelectedPacketsPayLoadList = helperMethods.UpdateSpecificRequestPayload_1_3(SpecificRequestField_1_3.ReceivedPowerReporting, "1");  //Get selected packet fields
                    else
                        rppsrqsinGrid.SelectedPacketsPayLoadList = helperMethods.UpdateSpecificRequestPayload_1_3(SpecificRequestField_1_3.ReceivedPowerReporting, "3");  //Get selected packet fields
                               
                    qiController.Add(rppsrqsinGrid);

                    qiControllerInfo.NegotiationPhase.Add(rppsrqsinGrid);
                    IsBSUTCheck = true;

                    QiPacketInfoModel calibrationRow = new QiPacketInfoModel();
                    calibrationRow.PreambleCount = 11;
                    calibrationRow.msgType = MsgType.ReceivedPower;
                    calibrationRow.repetmsgindex = 0;
                    calibrationRow.T_Interval = 250;
                    calibrationRow.T_Recevied = 500;
                    calibrationRow.T_ResponseTimeOut = 15;
                    calibrationRow.PacketPhase = "Calibration Phase";
                    // This label differs from the other branch's wording but still holds "(0x31",
                    // so the run-time parsing of IndexOf('(') plus four characters reads 0x31 from
                    // either form.
                    calibrationRow.PacketStrength = "Received Power-(0x31)";
                    calibrationRow.Id = 10;
                    calibrationRow.SelectedPacketsPayLoadList = helperMethods.Update24BitRpInCalibPhase(1);

                    qiController.Add(calibrationRow);
                    qiControllerInfo.CalibrationPhase.Add(calibrationRow);

                    QiPacketInfoModel calibrationRow1 = new QiPacketInfoModel();
                    calibrationRow1.PreambleCount = 11;
                    calibrationRow1.msgType = MsgType.ReceivedPower;
                    calibrationRow1.repetmsgindex = 0;
                    calibrationRow1.T_Interval = 250;
                    // Only this second calibration row sets PacketCount, to 1. The other default
                    // rows leave it at the model's initial value.
                    calibrationRow1.PacketCount = 1;
                    calibrationRow1.T_Recevied = 2000;
                    calibrationRow1.T_ResponseTimeOut = 15;
                    calibrationRow1.PacketPhase = "Calibration Phase";
                    calibrationRow1.PacketStrength = "Received Power-(0x31)";
                    calibrationRow1.Id = 11;
                    calibrationRow1.SelectedPacketsPayLoadList = helperMethods.Update24BitRpInCalibPhase(2);

                    qiController.Add(calibrationRow1);
                    qiControllerInfo.CalibrationPhase.Add(calibrationRow1);
                }
            }

            // The Control Error row is built for every coil and version. PutQiPacketInformation
            // times Control Error packets from T_Interval, which is 250 here.
            QiPacketInfoModel trPacketRow = new QiPacketInfoModel();
            trPacketRow.PreambleCount = 11;
            trPacketRow.repetmsgindex = 0;
            trPacketRow.T_Interval = 250;
            trPacketRow.T_Silent = 9.5;
            if (QIHelper.CustomVer == CustomModeVersion.V_1_3)
            {
                // This test names V_1_3 explicitly, while the negotiation branches above test
                // CustomVer against zero, so any other version value falls to the else part.
                trPacketRow.T_Recevied = helperMethods.Get_1_3_tReceived_BasedonCoil(QIHelper.SelectedcoilTypeinFW);
            }
            else
            {
                // Coil-specific T_received defaults in ms apply for version 1.2. Version 1.3 uses
                // the helper.
                if(QIHelper.SelectedcoilTypeinFW == CoilType.TPR_6)
                    trPacketRow.T_Recevied = 2000;
                else if(QIHelper.SelectedcoilTypeinFW == CoilType.TPR_5)
                    trPacketRow.T_Recevied = 3900;
                else
                    trPacketRow.T_Recevied = 5000;

            }
            // T_Control 24 and T_Charge 1000 are stored on the row only. No code in this class
            // reads them back when packets are built.
            trPacketRow.T_Control = 24;
            trPacketRow.T_Charge = 1000;
            trPacketRow.PacketPhase = "Power Tx Phase";
            trPacketRow.PacketStrength = "Control Error (0x03)";
            if(IsBSUTCheck)
                trPacketRow.Id = 12;
            else
                trPacketRow.Id = 3;
            // The Control Error payload fields come from the same UpdatePayloadData helper as the
            // ID/Config rows.
            trPacketRow.SelectedPacketsPayLoadList = helperMethods.UpdatePayloadData(MsgType.ControlError);  //Get selected packet fields
            qiController.Add(trPacketRow);
            qiControllerInfo.PowerTxPhase.Add(trPacketRow);
            

            // This stored table becomes the baseline for later configuration.
            ControllerHelper.ConfigQIpackets = qiControllerInfo;
            // While the Ethernet link is idle, any pending scope trigger is cleared using the same
            // "clear" arguments as TriggerMsg.
            if (FWAppObj.FWHost.EthernetConnectionStatus == EthernetConnectionState.Idle)
                ControllerHelper.C3Controller.PicoScopepacketTrigger(false, (MsgType)0xFF33, false, GeneralRequest._Null, SpecificRequest._Null, 0, 0x00);

            // In the else branch the returned list has one more row than the phase lists stored in
            // ConfigQIpackets, because the General Request row with id 6 is added only to the flat
            // list.
            return qiController;
        }

        /// <summary>
        /// Builds a run-time list that starts with two fixed packets and then holds the request
        /// packets in the order received.
        /// </summary>
        [HttpPut("PutRunTimePacket")]
        public void PutRunTimePacket( List<QiPacket> qi)
        {
            // The fixed packets use headers 104 and 120, both with a timing value of 40 and a
            // count of 0.
            QiPacket controlvalue = new QiPacket(40.0, 0, 104, 0, false, false);
            QiPacket RestrictPckt = new QiPacket(40.0, 0, 120, 0, false, false);
            List<QiPacket> QiRunTimePackets = new List<QiPacket>{ controlvalue,RestrictPckt};
            // The packets received are appended, but the call below sends null instead of this
            // list.
            for(int i = 0; i < qi.Count; i++)
            {
                QiRunTimePackets.Add(qi[i]);
            }
            // Every run-time send in this class passes QIHelper.CustomEnableRetryControl as the
            // retry setting.
            bool result = ControllerHelper.C3Controller.RunTimePacketConfiguration(false, null,QIHelper.CustomEnableRetryControl);
        }

        [HttpPut("PutInterruptConfiguration")]
        public void PutInterruptConfiguration(bool isEnable)
        {
            
        }
        /// <summary>
        /// The route template is RunTimePacketConfiguration, so the URL differs from the method
        /// name. Every RunTime row becomes one packet tagged as ID/Config phase and timed from
        /// T_Start, whatever its message type, and the packets go out without the 250 interval
        /// checks done by PutSelectedRowQiPacketInformation.
        /// </summary>
        [HttpPut("RunTimePacketConfiguration")]
        public void PutRunTimePacketConfiguration(QiControllerInfoModel qiPacketInfo)
        {
            // The same QiPacket object can sit in several of these lists at once, so a change made
            // through one list is seen through the others.
            List<QiPacket> checksumList = new List<QiPacket>();
            List<QiPacket> preambleList = new List<QiPacket>();
            List<QiPacket> payloadList = new List<QiPacket>();
            List<QiPacket> qiPacketList = new List<QiPacket>();

            for (int i = 0; i < qiPacketInfo.RunTime.Count; i++)
            {
                // Same "(0xNN)" label parsing as in the run-time paths below. The checksum and
                // preamble overrides are sent before the run-time sequence so that it uses them.
                int startIndex = qiPacketInfo.RunTime[i].PacketStrength.IndexOf('(');
                string strSub = qiPacketInfo.RunTime[i].PacketStrength.Substring(startIndex + 1, 4);
                // Convert.ToByte with base 16 accepts the "0x" prefix, so "0x31" gives 0x31. A
                // label whose four characters are not hex throws FormatException, and the whole
                // request fails.
                byte header = Convert.ToByte(strSub, 16);
                QiPacketInfoModel temp = qiPacketInfo.RunTime[i];
                // The packet count and checksum value are cast to byte, and fractional parts of
                // these model values are dropped.
                QiPacket qiPacket = new QiPacket(temp.T_Start, (byte)temp.PacketCount, header, (byte)temp.Checksum_Value, false, false);
                qiPacket.Phase_Type = Phase_Type.Identification_and_Configuration;
                qiPacket.packetInd = qiPacketInfo.RunTime[i].repetmsgindex;
                if (qiPacketInfo.RunTime[i].CorruptCheckSum == true)
                {
                    qiPacket.ChucksumMode = CustomChucksumMode.ToOverride;
                    checksumList.Add(qiPacket);
                }
                // Only preamble counts above the default of 11 are overridden here. The full
                // configuration path overrides any count that differs from 11.
                if(qiPacketInfo.RunTime[i].PreambleCount > 11)
                {
                    qiPacket.PreambleCount = (byte)qiPacketInfo.RunTime[i].PreambleCount;
                    preambleList.Add(qiPacket);
                }
                // A non-empty PayLoad is turned into bytes by String2ByteList and appended one
                // byte at a time after any payload the constructor set up.
                if (qiPacketInfo.RunTime[i].PayLoad != "")
                {
                    List<byte> listBytes = ControllerHelper.C2Engine.String2ByteList(qiPacketInfo.RunTime[i].PayLoad);
                    for (int j = 0; j < listBytes.Count; j++)
                        qiPacket.payload.Add(listBytes[j]);
                    payloadList.Add(qiPacket);
                }
                qiPacketList.Add(qiPacket);
            }
            // This check is always true because the list is created above. An empty RunTime list
            // still sends empty configurations.
            if (qiPacketList != null)
            {
                // Packet configuration is sent enabled with the full list, in the same form
                // PutQiPacketInformation uses when it has packets.
                ControllerHelper.C3Controller.PacketConfiguration(true, qiPacketList);
                ControllerHelper.C3Controller.PutCustomChecksum(true, checksumList);
                ControllerHelper.C3Controller.PutCustomPreamble(true, preambleList);
                bool result = ControllerHelper.C3Controller.RunTimePacketConfiguration(true, qiPacketList, QIHelper.CustomEnableRetryControl);
            }
        }

        /// <summary>
        /// The returned values are whatever QIHelper holds once ReadSignalStrengthValue returns.
        /// This method itself does not wait for or check a fresh reading.
        /// </summary>
        [HttpGet("GetReadSignalstrength")]
        public SignalStrengthModel Getreadsignalstrength()
        {
            SignalStrengthModel signalStrength = new SignalStrengthModel();
            ControllerHelper.C3Controller.ReadSignalStrengthValue();
            signalStrength.SignalStrengthValue = QIHelper.SignalStrengthvalue;
            signalStrength.SignalStrengthVoltage = QIHelper.SignalStrengthVoltage;
            return signalStrength;
        }

        /// <summary>
        /// Returns false and changes no state.
        /// </summary>
        [HttpGet("GetStopReadingSignalstrength")]
        public bool GetStopReadingSignalstrength()
        {
            return false;
        }
        /* Set the coil Modulator values */
        [HttpPut("PutModulatorValues")]
        public void PutModulatorValues(ModulatorModel modulator)
        {
            // Enum.Parse either returns a member or throws, so the Error start value never reaches
            // the controller.
            Modulation modulationVal = Modulation.Error;
            // The "_" prefix is needed because enum names cannot start with a digit, as in "22nF".
            // A value with no matching member throws.
            modulationVal = (Modulation)Enum.Parse(typeof(Modulation), "_" + modulator.CoilModulation, true);
            // The controller is called only after a successful parse, and ignoreCase lets "22NF"
            // match as well as "22nF". The status line shows the declared member name with its
            // leading underscore. GetModulatorValues returns strings in the form this method
            // parses.
            ControllerHelper.C3Controller.CoilModulationSelection(modulationVal);
            StatusWindow.Status = "Selected Modulator : " + modulationVal.ToString();
        }

        
        /// <summary>
        /// The route segment binds to isEnabled, so the URL ends in true or false.
        /// </summary>
        [HttpPut("PutTemperatureSelectionMode/{isEnabled}")]
        public void PutTemperatureSelectionMode (bool isEnabled)
        {
            if(isEnabled)
            {
                // The mux is configured only if temperature data is not already enabled elsewhere.
                if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                { 
                    ControllerHelper.C3Controller.ConfigureThermoMux(true);
                }
                // Both branches leave IsCustomModeThermoMuxEnabled equal to the request value.
                // Turning the mode off changes only this flag and makes no controller call.
                QIHelper.IsCustomModeThermoMuxEnabled = isEnabled;
            }
            else
            {
                QIHelper.IsCustomModeThermoMuxEnabled = isEnabled;
            }
        }

        /// <summary>
        /// Copies the ramp settings into QIHelper, where GetLoadRamp reads them back, and clears
        /// the previous temperature and load readings to 0 before the ramp starts.
        /// </summary>
        [HttpPut("PutLoadRamp")]
        public void PutLoadRamp(LoadRampModel loadRamp)
        {
            QIHelper.MaxTemp = 0;
            QIHelper._Coiltemp = 0;
            QIHelper._dCurrentLoad = 0;
            QIHelper.StepLoad = loadRamp.StepLoad;
            QIHelper.StepTime = loadRamp.StepTime;
            QIHelper.MaximumLoad = loadRamp.MaximumLoad;
            QIHelper.MinimumLoad = loadRamp.MinimumLoad;
            QIHelper.TestDuration = loadRamp.TestDuration;
            // A fresh dictionary prevents 1.2 and base test cases from being added twice.
            ModuleHelper.AllMoiTestList = new Dictionary<QIAppMode, List<TestCaseDetails>>(); //Exclusively define a new Dictionary Object in order to prevent a double addition of 1.2 test cases & base test cases
            // The FOD step size is set to the ramp step for this call only. It is restored to 10
            // once LoadRamp returns.
            Qi_Controller.mFODStepSize_mA = (int)loadRamp.StepLoad;
            // The FOD stop assertion message is switched on for the ramp. GetLoadRampStop switches
            // it off again.
            ControllerHelper.C3Controller.Set_FOD_STOP_AssertionMessage(true);
            // Each ramp value is cast to int, so fractions are dropped: a StepLoad of 10.7 is
            // passed as 10. The same cast sets mFODStepSize_mA above.
            ModuleHelper.LoadRamp((int)loadRamp.MaximumLoad, (int)loadRamp.MinimumLoad, (int)loadRamp.StepTime, (int)loadRamp.StepLoad);
            Qi_Controller.mFODStepSize_mA = 10;
        }

        [HttpPut("PutSetLoadValues")]
        public void PutSetLoadValues(SetLoadValues setLoad)
        {
            // The load is stored before the E-load call, so GetCurrentLoadValue reports the
            // request value even if the controller call throws.
            QIHelper._dCurrentresistiveload = setLoad.Load;
            // The load is given in ohms and the E-load takes milli-units, so 8.7 becomes 8700.
            ControllerHelper.C3Controller.SetEload((int)(setLoad.Load*1000), Eload.Eload_0, EloadMode.RESISTANCE);

            // The custom load event with the unscaled ohm value is sent only for the BPP profile
            // and only while QIHelper.Custom_load_PTphase is set.
            if(QIHelper._dutProfile == DutProfile.BPP && QIHelper.Custom_load_PTphase)
            {
                ControllerHelper.C3Controller.CustomLoadinPTphaseEventAfterdetachAttach(true, setLoad.Load);
            }

            // The status text uses the default double formatting, so a load of 16 shows as "Set
            // Load : 16 Ohms".
            StatusWindow.Status = "Set Load : " + setLoad.Load.ToString() + " Ohms";
        }

        /// <summary>
        /// Applies each positive threshold, stores the ping and under-voltage values for PutRxCoil
        /// to compare against later, and always sets the rectified voltage from CoilVolatge.
        /// </summary>
        [HttpPut("PutSetVoltageValues")]
        public void PutSetVoltageValues(RxCoilModel rxCoil)
        {
            // A value of 0 or less leaves the matching threshold unchanged.
            if (rxCoil.ThresholdVolatge > 0)
                ControllerHelper.C3Controller.SetPingThreshold((int)rxCoil.ThresholdVolatge);

            // The under-voltage threshold uses the same rule as the ping threshold: only positive
            // values are sent, cast to int.
            if (rxCoil.UnderVoltageLimit > 0)
                ControllerHelper.C3Controller.SetUnderVoltageThreshold((int)rxCoil.UnderVoltageLimit);

            if (rxCoil.OverVoltageDcLimit > 0)
            {
                // Over-voltage protection is enabled before its threshold is written, and only
                // when a positive limit is given.
                ControllerHelper.C3Controller.EnableOverVoltage(true);
                ControllerHelper.C3Controller.SetOverVoltageThreshold((int)rxCoil.OverVoltageDcLimit);
            }

            // These values are stored even when zero. PutRxCoil compares against them after a coil
            // change.
            QIHelper.PreviousValueUIUnderVotlage = (int)rxCoil.UnderVoltageLimit;
            QIHelper.PreviousValueUIPingThVotlage = (int)rxCoil.ThresholdVolatge;

            // CoilVolatge is in mV. 5000 gives 5 V.
            ControllerHelper.C3Controller.SetRectifiedVoltage((rxCoil.CoilVolatge / 1000), true);
            // The status text uses the same division by 1000, so it shows the value in volts.
            StatusWindow.Status = "Set Voltage : " + (rxCoil.CoilVolatge / 1000).ToString() + " V";
        }

        /// <summary>
        /// Switches the selected coil, sets the controller and the stored load for it, applies the
        /// coil's default rectified voltage, and pushes the request thresholds only when the coil
        /// really changed.
        /// </summary>
        [HttpPut("PutRxCoil")]
        public void PutRxCoil(RxCoilModel rxCoil)
        {
            // This pauses for 100 ms before any parsing or state change, using the same WaitFor
            // helper that measures its other waits in milliseconds.
            ControllerHelper.C2Engine.objtesterComm.WaitFor(100);

            // A name that does not match a CoilType throws before any state changes.
            CoilType coiltype = (CoilType)Enum.Parse(typeof(CoilType), rxCoil.CoilType, true);

            // The previous coil must be saved before it is overwritten, because it is used below
            // to detect a change.
            QIHelper.PreviousSelectedcoilTypeinFW = QIHelper.SelectedcoilTypeinFW;

            QIHelper.SelectedcoilTypeinFW = coiltype;

            // Reads the defaults for the newly selected coil, which already set
            // SelectedcoilTypeinFW. The rectified voltage default comes from here rather than from
            // the request.
            RxCoilModel previosConfigModel = GetRxCoilValues(false);
            

            // The controller switches coils only after QIHelper and the default model already
            // reflect the new coil.
            ControllerHelper.C3Controller.CoilSelection(coiltype, true);

            StatusWindow.Status = "Selected Coil Type: " + coiltype.ToString();
            // PutLoadedConfigurationFile compares rxCoil.CoilType as text against exact enum
            // names. A name in other letter casing passes the case-insensitive Enum.Parse above
            // but leaves the stored load as it was.
            PutLoadedConfigurationFile(rxCoil);
            // previosConfigModel.CoilVolatge is the millivolt default from GetRxCoilValues, for
            // example 12000 for TPR_MP1B, and it is cast to int for the controller.
            ControllerHelper.C3Controller.ConfigureRectifiedVolt((int)previosConfigModel.CoilVolatge);
            // Thresholds are pushed only when the coil actually changed and the value differs from
            // the last UI value.
            if (QIHelper.PreviousSelectedcoilTypeinFW != QIHelper.SelectedcoilTypeinFW)
            {
                // The values compared here are the ones PutSetVoltageValues last stored, so an
                // unchanged ping threshold is not sent again after a coil change.
                if (rxCoil.ThresholdVolatge != QIHelper.PreviousValueUIPingThVotlage)
                    ControllerHelper.C3Controller.SetPingThreshold((int)rxCoil.ThresholdVolatge);

                if (rxCoil.UnderVoltageLimit != QIHelper.PreviousValueUIUnderVotlage)
                    ControllerHelper.C3Controller.SetUnderVoltageThreshold((int)rxCoil.UnderVoltageLimit);

                // If QIHelper.EnableOverVoltage is set, a coil change switches over-voltage
                // protection off. PutSetVoltageValues turns it back on when a positive limit is
                // given.
                if (QIHelper.EnableOverVoltage)
                {
                    ControllerHelper.C3Controller.EnableOverVoltage(false);
                }
            }
        }
        /// <summary>
        /// BppSelected chooses both the controller power profile and QIHelper._dutProfile. Any
        /// value other than true selects EPP and stores EPP_15W, which GetTxCoil and
        /// PutQiPacketInformation then read.
        /// </summary>
        [HttpPut("PutTxCoil")]
        public void PutTxCoil(TxCoilModel txCoil)
        {
            string profileType = "BPP";
            if (txCoil.BppSelected)
            {
                ControllerHelper.C3Controller.UpdatepowerProfile(false, false);
                QIHelper._dutProfile = DutProfile.BPP;
            }
            else
            {
                profileType = "EPP";
                ControllerHelper.C3Controller.UpdatepowerProfile(true, true);
                QIHelper._dutProfile = DutProfile.EPP_15W;
            }
            StatusWindow.Status = "Selected Profile Type: " + profileType;

            string Selected_PP_Value = txCoil.Selected_PP_Value;
            // An empty selection leaves the potential power unchanged. Non-numeric text such as
            // "<5W" from GetTxCoil makes Convert.ToInt32 throw.
            if (Selected_PP_Value != "")
            {
                // A null value is not equal to "", and Convert.ToInt32 returns 0 for null, so a
                // missing field sets a potential power of 0. The values from GetPPValues, such as
                // "15", convert to 15 and fit the byte cast.
                int power_value = Convert.ToInt32(Selected_PP_Value);
                QIHelper.PotentialPowerValue = power_value;
                ControllerHelper.C3Controller.SetPotentialPower((byte)power_value);
            }
        }

        /// <summary>
        /// Turns the client's phase tables into controller configuration. ConfigPhase,
        /// NegotiationPhase and most PowerTxPhase rows become QiPacket objects sorted into
        /// per-purpose lists, and calibration rows only steer Received Power replacement. After
        /// that the overrides and phase sequences are sent in a fixed order, a detach is simulated,
        /// and the model replaces ControllerHelper.ConfigQIpackets. Any exception stops the
        /// sequence at the step where it happened.
        /// </summary>
        [HttpPut("PutQiPacketInformation")]
        public void PutQiPacketInformation(QiControllerInfoModel qiPacketInfo)
        {
            try
            {
                // Payload, preamble and checksum overrides are cleared first, so values from an
                // earlier configuration do not carry over when a list comes out empty.
                ControllerHelper.C3Controller.Disable_Payload();
                ControllerHelper.C3Controller.Disable_Preamble_Checksum(true);
                ControllerHelper.C3Controller.Disable_Preamble_Checksum(false);
                // While ping is enabled, Signal Strength is let back into the flow before the new
                // sequence is built.
                if (QIHelper.IsPingenabled)
                    ControllerHelper.C3Controller.RestrictPacketfromFlow(false, MsgType.SignalStrength);

                // This is reset here and set again only when a Power Transfer row carries a
                // Received Power or Hold-Off packet.
                QIHelper.RP_Customtiming = false;
                // UpdateRepMsgIndex and UpdateChecksumValue run on the model before any row is
                // read, so the packet constructors below see whatever repetmsgindex and
                // Checksum_Value they leave.
                HelperMethods helperMethods = new HelperMethods();
                helperMethods.UpdateRepMsgIndex(qiPacketInfo);
                helperMethods.UpdateChecksumValue(qiPacketInfo);
                // realQIQPackets holds ID/Config packets, negotiationPhasePackets holds
                // negotiation packets and PTPackets holds Power Transfer packets. allQiPackets
                // holds every packet from those three, while looping, insert and Received Power or
                // Hold-Off rows stay out of all of them.
                List<QiPacket> realQIQPackets = new List<QiPacket>();
                List<QiPacket> negotiationPhasePackets = new List<QiPacket>();
                List<QiPacket> PTPackets = new List<QiPacket>();
                List<QiPacket> corruptChecksumList = new List<QiPacket>();
                List<QiPacket> preambleList = new List<QiPacket>();
                List<QiPacket> allQiPackets = new List<QiPacket>();

                // When auto coil detection is on, the connected coil type is read before any
                // packets are built.
                if (QIHelper.IsAutoCoilDetectionEnabled)
                    ControllerHelper.C3Controller.ReadConnectedCoilType();

                for (int i = 0; i < qiPacketInfo.ConfigPhase.Count; i++)
                {
                    // The header byte is taken from the row's msgType for every phase in this
                    // method, not parsed from the label as in the run-time endpoints.
                    byte header = (byte)qiPacketInfo.ConfigPhase[i].msgType;
                    QiPacket qiPacket = null;
                    // A PacketCount of zero or less leaves count at 0. Larger values are cast to
                    // int here and to byte in the constructor.
                    int count = 0;
                    if (qiPacketInfo.ConfigPhase[i].PacketCount > 0)
                        count = (int)qiPacketInfo.ConfigPhase[i].PacketCount;

                    // The first ID/Config packet is timed from T_Wake, the wake-up delay. Later
                    // packets use T_Start.
                    if (i == 0)
                        qiPacket = new QiPacket(qiPacketInfo.ConfigPhase[i].T_Wake, (byte)count, header, (byte)qiPacketInfo.ConfigPhase[i].Checksum_Value, false, false);
                    else
                        qiPacket = new QiPacket(qiPacketInfo.ConfigPhase[i].T_Start, (byte)count, header, (byte)qiPacketInfo.ConfigPhase[i].Checksum_Value, false, false);

                    qiPacket.Phase_Type = Phase_Type.Identification_and_Configuration;
                    // packetInd carries the row's repetmsgindex, which was refreshed by
                    // UpdateRepMsgIndex above.
                    qiPacket.packetInd = qiPacketInfo.ConfigPhase[i].repetmsgindex;
                    // A preamble override is recorded only when the count differs from the default
                    // of 11.
                    if (qiPacketInfo.ConfigPhase[i].PreambleCount != 11)
                    {
                        qiPacket.PreambleCount = (byte)qiPacketInfo.ConfigPhase[i].PreambleCount;
                        preambleList.Add(qiPacket);
                    }
                    
                    // A raw payload string takes priority over the field-by-field payload list.
                    if (qiPacketInfo.ConfigPhase[i].PayLoad != "")
                    {
                        List<byte> listBytes = ControllerHelper.C2Engine.String2ByteList(qiPacketInfo.ConfigPhase[i].PayLoad);
                        for (int j = 0; j < listBytes.Count; j++)
                            qiPacket.payload.Add(listBytes[j]);
                    }
                    else if (qiPacketInfo.ConfigPhase[i].SelectedPacketsPayLoadList.Count > 0)
                    {
                        byte[] result = helperMethods.GetPayLoadByteArray(qiPacketInfo.ConfigPhase[i]);
                        if (result != null && result.Length > 0)
                        {
                            qiPacket.payload.AddRange(result);
                        }
                    }
                    // The packet is added to allQiPackets before its checksum mode is set.
                    // QiPacket is a reference type, so the later ChucksumMode change is still seen
                    // through allQiPackets.
                    allQiPackets.Add(qiPacket);
                    if (qiPacketInfo.ConfigPhase[i].CorruptCheckSum == true)
                    {
                        qiPacket.ChucksumMode = CustomChucksumMode.ToOverride;
                        corruptChecksumList.Add(qiPacket);
                    }
                    realQIQPackets.Add(qiPacket);
                }

                // Negotiation packets are always timed from T_Start, and only this phase copies
                // the row's disableRetry flag into IsRetryDisabled.
                for (int i = 0; i < qiPacketInfo.NegotiationPhase.Count; i++)
                {
                    byte header = (byte)qiPacketInfo.NegotiationPhase[i].msgType;
                    int count = 0;
                    if (qiPacketInfo.NegotiationPhase[i].PacketCount > 0)
                        count = (int)qiPacketInfo.NegotiationPhase[i].PacketCount;

                    QiPacket qiPacket = new QiPacket(qiPacketInfo.NegotiationPhase[i].T_Start, (byte)count, header, (byte)qiPacketInfo.NegotiationPhase[i].Checksum_Value, false, false);
                    qiPacket.Phase_Type = Phase_Type.Negotiation_Phase;
                    qiPacket.packetInd = qiPacketInfo.NegotiationPhase[i].repetmsgindex;
                    qiPacket.IsRetryDisabled = qiPacketInfo.NegotiationPhase[i].disableRetry;
                    // As in ID/Config, any preamble count other than 11 is recorded, including
                    // smaller ones. The Power Transfer loop below records only counts above 11.
                    if (qiPacketInfo.NegotiationPhase[i].PreambleCount != 11)
                    {
                        qiPacket.PreambleCount = (byte)qiPacketInfo.NegotiationPhase[i].PreambleCount;
                        preambleList.Add(qiPacket);
                    }
                    
                    if (qiPacketInfo.NegotiationPhase[i].PayLoad != "")
                    {
                        List<byte> listBytes = ControllerHelper.C2Engine.String2ByteList(qiPacketInfo.NegotiationPhase[i].PayLoad);
                        for (int j = 0; j < listBytes.Count; j++)
                            qiPacket.payload.Add(listBytes[j]);
                    }
                    else if (qiPacketInfo.NegotiationPhase[i].SelectedPacketsPayLoadList.Count > 0)
                    {
                        byte[] result = helperMethods.GetPayLoadByteArray(qiPacketInfo.NegotiationPhase[i]);
                        if (result != null && result.Length > 0)
                        {
                            qiPacket.payload.AddRange(result);
                        }
                    }
                    allQiPackets.Add(qiPacket);
                    if (qiPacketInfo.NegotiationPhase[i].CorruptCheckSum == true)
                    {
                        qiPacket.ChucksumMode = CustomChucksumMode.ToOverride;
                        corruptChecksumList.Add(qiPacket);
                    }
                    negotiationPhasePackets.Add(qiPacket);
                }
            
                // These are defaults used when no row overrides them. 5000 is the Power Transfer
                // Received Power timing, and 2000 is the calibration time for both mode 0 and mode
                // 4.
                int PTphasePacketTone = 5000;
                // These values change only when a Power Transfer Received Power row has a Mode
                // field with index "0" or "4".
                double calibPhaseToneTimeMode0 = 2000;
                double calibPhaseToneTimeMode4 = 2000;
                // dPacket counts the Received Power and Hold-Off rows in PowerTxPhase. For
                // example, three such rows give 3.
                int dPacket = 0;
                for (int i = 0; i < qiPacketInfo.PowerTxPhase.Count; i++)
                {
                    byte header = (byte)qiPacketInfo.PowerTxPhase[i].msgType;

                    // Looping and "insert after RP/CE" rows are configured directly on the
                    // controller. They never enter the packet lists.
                    if (!qiPacketInfo.PowerTxPhase[i].IsLoopingEnabled && !qiPacketInfo.PowerTxPhase[i].insertPacketAfterRP_CE)
                    {
                        int count = 0;
                        if (qiPacketInfo.PowerTxPhase[i].PacketCount > 0)
                        {
                            count = (int)qiPacketInfo.PowerTxPhase[i].PacketCount;
                        }

                        // The packet is built from T_Start first and rebuilt from T_Interval for
                        // Control Error. Received Power and Hold-Off rows also build a packet
                        // here, but it is not kept.
                        QiPacket qiPacket = new QiPacket(qiPacketInfo.PowerTxPhase[i].T_Start, (byte)count, header, (byte)qiPacketInfo.PowerTxPhase[i].Checksum_Value, false, false);
                        // Control Error is timed by its interval rather than by T_Start.
                        if (qiPacketInfo.PowerTxPhase[i].msgType == MsgType.ControlError)
                            qiPacket = new QiPacket(qiPacketInfo.PowerTxPhase[i].T_Interval, (byte)count, header, (byte)qiPacketInfo.PowerTxPhase[i].Checksum_Value, false, false);

                        // Received Power and Hold-Off rows only set RP timing and are not added to
                        // the PT packet list. dPacket counts them for the timer setup below.
                        if (qiPacketInfo.PowerTxPhase[i].msgType == MsgType.ReceivedPower || qiPacketInfo.PowerTxPhase[i].msgType == MsgType.PowerControlHoldOff)
                        {
                            // Each Received Power or Hold-Off row turns custom RP timing on and
                            // clears the pending default-restore flag, so this call applies a
                            // custom timing instead of restoring the default.
                            ++dPacket;
                            QIHelper.RP_Customtiming = true;
                            QIHelper.RP_Defaulttiming_Config = false;
                            // When several such rows exist, the last row's T_Recevied wins.
                            PTphasePacketTone = (int)qiPacketInfo.PowerTxPhase[i].T_Recevied;
                            if (qiPacketInfo.PowerTxPhase[i].msgType == MsgType.ReceivedPower)
                            {
                                for (int j = 0; j < qiPacketInfo.PowerTxPhase[i].SelectedPacketsPayLoadList.Count; j++)
                                {
                                    // The field must match the display string exactly. For
                                    // example, a row whose Mode entry index is "4" with T_Recevied
                                    // 3000 sets calibPhaseToneTimeMode4 to 3000, and for EPP that
                                    // later sends a calibration timer with the mode 4 flag set.
                                    if (qiPacketInfo.PowerTxPhase[i].SelectedPacketsPayLoadList[j].FieldDisplayString == "Mode(B0-b2:0)")
                                    {
                                        if (qiPacketInfo.PowerTxPhase[i].SelectedPacketsPayLoadList[j].SelectedComboBoxEntryIndex == "0")
                                            calibPhaseToneTimeMode0 = qiPacketInfo.PowerTxPhase[i].T_Recevied;
                                        else if (qiPacketInfo.PowerTxPhase[i].SelectedPacketsPayLoadList[j].SelectedComboBoxEntryIndex == "4")
                                            calibPhaseToneTimeMode4 = qiPacketInfo.PowerTxPhase[i].T_Recevied;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Only packets reaching this branch are tagged as Power Transfer and
                            // collected into PTPackets.
                            qiPacket.Phase_Type = Phase_Type.Power_Transfer_Phase;
                            qiPacket.packetInd = qiPacketInfo.PowerTxPhase[i].repetmsgindex;
                            // A Power Transfer preamble count is overridden only above 11, so a
                            // smaller count is silently sent with the default preamble.
                            if (qiPacketInfo.PowerTxPhase[i].PreambleCount > 11)
                            {
                                qiPacket.PreambleCount = (byte)qiPacketInfo.PowerTxPhase[i].PreambleCount;
                                preambleList.Add(qiPacket);
                            }

                            if (qiPacketInfo.PowerTxPhase[i].PayLoad != "")
                            {
                                List<byte> listBytes = ControllerHelper.C2Engine.String2ByteList(qiPacketInfo.PowerTxPhase[i].PayLoad);
                                for (int j = 0; j < listBytes.Count; j++)
                                    qiPacket.payload.Add(listBytes[j]);
                            }
                            else if (qiPacketInfo.PowerTxPhase[i].SelectedPacketsPayLoadList.Count > 0)
                            {
                                byte[] result = helperMethods.GetPayLoadByteArray(qiPacketInfo.PowerTxPhase[i]);
                                if (result != null && result.Length > 0)
                                    qiPacket.payload.AddRange(result);
                            }
                            allQiPackets.Add(qiPacket);
                            if (qiPacketInfo.PowerTxPhase[i].CorruptCheckSum == true)
                            {
                                qiPacket.ChucksumMode = CustomChucksumMode.ToOverride;
                                corruptChecksumList.Add(qiPacket);
                            }
                            // The order of PTPackets follows PowerTxPhase, minus the rows handled
                            // elsewhere, before Filter_PT_Pkts_List is applied.
                            PTPackets.Add(qiPacket);
                        }
                    }
                    else
                    {
                        if (qiPacketInfo.PowerTxPhase[i].IsLoopingEnabled)
                        {
                            // Only "RP" and "CE" send the loop. Any other value builds the packet
                            // and then does nothing with it.
                            string TypeOfPTphasePkt = qiPacketInfo.PowerTxPhase[i].StartOfPTphaseLoopPacket;
                            // If GetPayLoadByteArray returns null, the ToList call below throws.
                            // The outer catch then logs the error, and the remaining configuration
                            // steps are skipped.
                            byte[] result = helperMethods.GetPayLoadByteArray(qiPacketInfo.PowerTxPhase[i]);
                            // The looping interval is divided by 1000 before it is passed as the
                            // packet time. Here repetmsgindex is passed where the other paths pass
                            // the packet count.
                            QiPacket qiPacket = new QiPacket(qiPacketInfo.PowerTxPhase[i].loopingtIntervalTime / 1000, (byte)qiPacketInfo.PowerTxPhase[i].repetmsgindex, (byte)qiPacketInfo.PowerTxPhase[i].msgType, (byte)qiPacketInfo.PowerTxPhase[i].Checksum_Value, false, false);
                            qiPacket.payload = result.ToList<byte>();
                            List<QiPacket> targetLoopPackets = new List<QiPacket>();
                            targetLoopPackets.Add(qiPacket);
                            if (TypeOfPTphasePkt == "RP")
                            {
                                // The first argument is true when the loop starts from a Received
                                // Power packet and false when it starts from Control Error. Both
                                // forms pass the RP mode chosen in PutPhaseSetting.
                                ControllerHelper.C3Controller.LoopPacketwithTimer(true, QIHelper.Custom_SelectedRpModeVal, targetLoopPackets);
                            }
                            else if (TypeOfPTphasePkt == "CE")
                            {
                                ControllerHelper.C3Controller.LoopPacketwithTimer(false, QIHelper.Custom_SelectedRpModeVal, targetLoopPackets);
                            }
                        }
                        else if (qiPacketInfo.PowerTxPhase[i].insertPacketAfterRP_CE)
                        {
                            byte[] result = helperMethods.GetPayLoadByteArray(qiPacketInfo.PowerTxPhase[i]);
                            // The inserted packet carries the row's message type and payload bytes
                            // and uses the RP mode chosen in PutPhaseSetting, cast to int.
                            ControllerHelper.C3Controller.InsertPacketAfter_RP_CE(true, (int)QIHelper.Custom_SelectedRpModeVal, qiPacketInfo.PowerTxPhase[i].msgType, result);
                        }
                    }

                }

                // Only Received Power rows from CalibrationPhase are considered, in their table
                // order. The first two of them decide the replacement call below.
                List<QiPacketInfoModel> calibPhasepkts = new List<QiPacketInfoModel>();

                for (int i = 0; i < qiPacketInfo.CalibrationPhase.Count; i++)
                {
                    if (qiPacketInfo.CalibrationPhase[i].msgType == MsgType.ReceivedPower)
                        calibPhasepkts.Add(qiPacketInfo.CalibrationPhase[i]);
                }

                // pkt1 and pkt2 are the Mode fields of the first two calibration Received Power
                // packets, and -1 means absent. A missing Mode field gives Convert.ToInt32(null),
                // which returns 0.
                int pkt1 = -1;
                int pkt2 = -1;
                // The list is never null here, so this checks only for at least one calibration
                // Received Power row. With a single row, pkt2 stays -1.
                if (calibPhasepkts?.Count > 0)
                {
                    for (int i = 0; i < calibPhasepkts.Count; i++)
                    {
                        QiPacketField tempField = calibPhasepkts[i].SelectedPacketsPayLoadList.Find(x => x.FieldDisplayString == "Mode(B0-b2:0)");
                        if (i == 0)
                        {
                            pkt1 = Convert.ToInt32(tempField?.SelectedComboBoxEntryIndex);
                        }
                        else if (i == 1)
                        {
                            pkt2 = Convert.ToInt32(tempField?.SelectedComboBoxEntryIndex);
                        }
                    }
                    // The OR of the two modes is used when both are replaced. If either is -1, the
                    // result is -1.
                    int replacepacket = pkt1 | pkt2;
                    // The defaults are mode 1 first and mode 2 second. When exactly one of them
                    // differs, only that slot is replaced: 2 selects the first slot and 4 selects
                    // the second. When both differ, slot code 6 (2|4) replaces both.
                    if (pkt1 == 1 || pkt2 == 2)
                    {
                        // Worked cases: modes 1 and 2 make no call, modes 4 and 2 call
                        // ReplaceRPpacket(2, 4), and modes 1 and 0 call ReplaceRPpacket(4, 0).
                        if (pkt1 != 1)
                        {
                            ControllerHelper.C3Controller.ReplaceRPpacket(2, pkt1);
                        }
                        else if (pkt2 != 2)
                        {
                            ControllerHelper.C3Controller.ReplaceRPpacket(4, pkt2);
                        }
                    }
                    else
                    {
                        // Examples: modes 4 and 0 give ReplaceRPpacket(6, 4), because 4|0 is 4. A
                        // single calibration row in mode 4 leaves pkt2 at -1, so the call is
                        // ReplaceRPpacket(6, -1).
                        ControllerHelper.C3Controller.ReplaceRPpacket(6, replacepacket);
                    }
                }

                // The 5000 ms default RP timing is re-applied only after a custom timing was used
                // (see below), and only for BPP 1.2 with coils other than Coil_10 and Coil_11.
                if (QIHelper.RP_Defaulttiming_Config && QIHelper._dutProfile == DutProfile.BPP
                    && QIHelper.CustomVer == CustomModeVersion.V_1_2_4 && QIHelper.SelectedcoilTypeinFW != CoilType.TPR_5 && QIHelper.SelectedcoilTypeinFW != CoilType.TPR_6)
                {
                    // Trace across calls: a BPP call with a Received Power row applies its custom
                    // timing in the non-EPP branch below and arms RP_Defaulttiming_Config. The
                    // next call without such a row reaches this point with the flag set and sends
                    // 5000 again. In cases this condition excludes, the flag stays armed.
                    ControllerHelper.C3Controller.ConfigureRPP(true, 5000);
                    QIHelper.RP_Defaulttiming_Config = false;
                }

                if (QIHelper._dutProfile == DutProfile.EPP_15W)
                {
                    // A mode timer is flagged only when it was moved off its 2000 ms default.
                    int mode0 = (calibPhaseToneTimeMode0 == 2000) ? 0 : 1;
                    int mode4 = (calibPhaseToneTimeMode4 == 2000) ? 0 : 1;
                    if ((mode0 | mode4) != 0)
                    {
                        ControllerHelper.C3Controller.CalibrationconfigurableTimer(2, false, false, false, false, false, mode0 != 0, mode4 != 0, 0, 0, 0, 0, 0, calibPhaseToneTimeMode0, calibPhaseToneTimeMode4);
                    }
                }
                else
                {
                    // For non-EPP profiles the custom RP timing is applied, and the flag is armed
                    // so the next call restores the default.
                    if (QIHelper.RP_Customtiming)
                    {
                        // PTphasePacketTone holds the T_Recevied of the last Received Power or
                        // Hold-Off row. Both flags are updated so the default is restored on a
                        // later call.
                        ControllerHelper.C3Controller.ConfigureRPP(true, PTphasePacketTone);
                        QIHelper.RP_Defaulttiming_Config = true;
                        QIHelper.RP_Customtiming = false;
                    }
                }

                // Only repeats beyond the first RP packet need a timer configuration.
                if (dPacket > 1)
                {
                    // Example: three RP rows give dPacket 3, so the timer is configured for 2
                    // extra packets in the mode chosen by PutPhaseSetting.
                    ControllerHelper.C3Controller.RP_TimerConfiguration_based_on_Count((int)QIHelper.Custom_SelectedRpModeVal, dPacket - 1);
                }

                // Each override is switched off explicitly when its list is empty, so the firmware
                // does not keep stale entries.
                if (corruptChecksumList.Count > 0)
                    ControllerHelper.C3Controller.PutCustomChecksum(true, corruptChecksumList);
                else
                    ControllerHelper.C3Controller.PutCustomChecksum(false, null);

                // All packets from the three phases are sent together, before the preamble
                // override and before the phase sequences that refer to them.
                if (allQiPackets.Count > 0)
                    ControllerHelper.C3Controller.PacketConfiguration(true, allQiPackets);
                else
                    ControllerHelper.C3Controller.PacketConfiguration(false, null);

                // The preamble list mixes packets from all three phases, each carrying its own
                // PreambleCount.
                if (preambleList.Count > 0)
                    ControllerHelper.C3Controller.PutCustomPreamble(true, preambleList);
                else
                    ControllerHelper.C3Controller.PutCustomPreamble(false, null);

                // The list is never null, so this checks only for at least one ID/Config row. With
                // none, no ID/Config sequence is sent at all.
                if (realQIQPackets?.Count > 0)
                {
                    ControllerHelper.C3Controller.CustomPacketSequenceConfiguration(true, Phase_Type.Identification_and_Configuration, realQIQPackets);
                    StatusWindow.Status = "Sent : " + Phase_Type.Identification_and_Configuration.ToString() + " Packets";
                }

                if (negotiationPhasePackets?.Count > 0)
                {
                    // Negotiation packets go through their own controller call rather than
                    // CustomPacketSequenceConfiguration.
                    ControllerHelper.C3Controller.NegPhasePacketSeqConfiguration(negotiationPhasePackets);
                    StatusWindow.Status = "Sent : " + Phase_Type.Negotiation_Phase.ToString() + " Packets";
                }
                else
                {
                    // For EPP an empty negotiation sequence is still sent, so firmware defaults
                    // are replaced.
                    if(QIHelper._dutProfile == DutProfile.EPP_15W)
                        ControllerHelper.C3Controller.NegPhasePacketSeqConfiguration(new List<QiPacket>());
                }


                // When enabled, auto-update of the end-negotiation count is switched on after the
                // negotiation sequence has been sent.
                if (QIHelper.Is_EndNeg_Autoupdate_Enabled)
                    ControllerHelper.C3Controller.AutoUpdate_SRQ_EndNeg_Cnt(true);

                // Unlike ID/Config, the Power Transfer sequence is always sent. An empty PTPackets
                // sends an empty list, and a non-empty one is first passed through
                // Filter_PT_Pkts_List.
                if (PTPackets?.Count > 0)
                {
                    List<QiPacket> x = helperMethods.Filter_PT_Pkts_List(PTPackets);
                    ControllerHelper.C3Controller.CustomPacketSequenceConfiguration(true, Phase_Type.Power_Transfer_Phase, x);
                    StatusWindow.Status = "Sent : " + Phase_Type.Power_Transfer_Phase.ToString() + " Packets";
                }
                else
                    ControllerHelper.C3Controller.CustomPacketSequenceConfiguration(true, Phase_Type.Power_Transfer_Phase, new List<QiPacket>());

                // When no phase has packets, custom sequencing is turned off and Signal Strength
                // is restricted again.
                if (realQIQPackets?.Count <= 0 && negotiationPhasePackets?.Count <= 0 && PTPackets?.Count <= 0)
                {
                    // On these non-null lists the "<= 0" tests mean all three are empty, and only
                    // then is custom sequencing sent disabled for ID/Config.
                    ControllerHelper.C3Controller.CustomPacketSequenceConfiguration(false, Phase_Type.Identification_and_Configuration, null);
                    ControllerHelper.C3Controller.RestrictPacketfromFlow(true, MsgType.SignalStrength);
                }

                // The detach forces a fresh power-up, so the new sequence takes effect from the
                // start.
                ControllerHelper.C3Controller.SimulateDetach();
                // ConfigQIpackets is replaced only after every step above has succeeded. If any
                // step throws, the earlier table stays in place even though some settings may
                // already have been sent.
                ControllerHelper.ConfigQIpackets = qiPacketInfo;

            }
            catch (Exception e)
            {
                
                // Failures are only logged, so the client sees success either way.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Information, "CustomAPIConfiguration -> PutQiPacketInformation()" + e);
            }
        }

        /// <summary>
        /// Sends the selected rows as an immediate run-time sequence. Each row's header is parsed
        /// from its label and written back into msgType, and packets are timed by message type. The
        /// list is then split into groups, each checked against a 250 control interval, and the
        /// sequence is sent only if every checked group fits.
        /// </summary>
        [HttpPut("PutSelectedRowQiPacketInformation")]
        public void PutSelectedRowQiPacketInformation(QiControllerInfoModel qiPacketInfo)
        {
            // Custom mode is entered first when it is not already on, so the run-time sequence is
            // accepted in that mode.
            if(!QIHelper.EnabledCustomMode)
                ControllerHelper.C3Controller.SetTester_CustomMode();
            List<QiPacket> qiPackets = new List<QiPacket>();
            HelperMethods helperMethods = new HelperMethods();
            for (int i = 0; i < qiPacketInfo.RunTime.Count; i++)
            {
                // The header is read from the two hex digits after "(" in the label, such as
                // "Control Error (0x03)". Substring(.., 4) takes "0x03", which Convert.ToByte(..,
                // 16) accepts. A label without "(" gives startIndex -1, so the read starts at
                // index 0.
                int startIndex = qiPacketInfo.RunTime[i].PacketStrength.IndexOf('(');
                string strSub = qiPacketInfo.RunTime[i].PacketStrength.Substring(startIndex + 1, 4);
                byte header = Convert.ToByte(strSub, 16);
                // The parsed header overwrites msgType on the request model, so the type used
                // below always matches the label.
                qiPacketInfo.RunTime[i].msgType = (MsgType)header;
                QiPacket qiPacket = null;
                int count = 0;
                if (qiPacketInfo.RunTime[i].PacketCount > 0)
                    count = (int)qiPacketInfo.RunTime[i].PacketCount;

                // Control Error rows are timed by T_Interval, and Received Power and Hold-Off rows
                // by T_Recevied. Every other row uses T_Start.
                if (qiPacketInfo.RunTime[i].msgType == MsgType.ControlError)
                    qiPacket = new QiPacket(qiPacketInfo.RunTime[i].T_Interval, (byte)count, header, (byte)qiPacketInfo.RunTime[i].Checksum_Value, false, false);
                else if (qiPacketInfo.RunTime[i].msgType == MsgType.ReceivedPower || qiPacketInfo.RunTime[i].msgType == MsgType.PowerControlHoldOff || qiPacketInfo.RunTime[i].msgType == MsgType.ReceivedPower)
                    qiPacket = new QiPacket(qiPacketInfo.RunTime[i].T_Recevied, (byte)count, header, (byte)qiPacketInfo.RunTime[i].Checksum_Value, false, false);
                else
                    qiPacket = new QiPacket(qiPacketInfo.RunTime[i].T_Start, (byte)count, header, (byte)qiPacketInfo.RunTime[i].Checksum_Value, false, false);

                // packetInd takes repetmsgindex directly. Unlike PutQiPacketInformation, this path
                // does not call UpdateRepMsgIndex first.
                qiPacket.packetInd = qiPacketInfo.RunTime[i].repetmsgindex;
                if (qiPacketInfo.RunTime[i].PayLoad != "")
                {
                    List<byte> listBytes = ControllerHelper.C2Engine.String2ByteList(qiPacketInfo.RunTime[i].PayLoad);
                    for (int j = 0; j < listBytes.Count; j++)
                        qiPacket.payload.Add(listBytes[j]);

                }
                else if (qiPacketInfo.RunTime[i].SelectedPacketsPayLoadList.Count > 0)
                {
                    byte[] result = helperMethods.GetPayLoadByteArray(qiPacketInfo.RunTime[i]);
                    if (result != null && result.Length > 0)
                    {
                        qiPacket.payload.AddRange(result);
                    }
                }
                // Any preamble count other than 11 is carried on the packet itself. Run-time
                // packets are not collected into a separate preamble list.
                if (qiPacketInfo.RunTime[i].PreambleCount != 11)
                    qiPacket.PreambleCount = (byte)qiPacketInfo.RunTime[i].PreambleCount;
                if (qiPacketInfo.RunTime[i].CorruptCheckSum == true)
                {

                    // The checksum values are refreshed on the model before the packet's value is
                    // offset. The packet's own Chucksumvalue still comes from Checksum_Value as it
                    // was read in the constructor.
                    helperMethods.UpdateChecksumValue(qiPacketInfo);
                    qiPacket.ChucksumMode = CustomChucksumMode.ToOverride;
                    // Adds 15 so the sent checksum differs from the computed one. The byte cast
                    // wraps values above 255, so 250 becomes 9.
                    qiPacket.Chucksumvalue = (byte)(qiPacket.Chucksumvalue+15);
                }
                // Each row adds exactly one packet, in row order, so qiPackets lines up index by
                // index with RunTime until Control Errors are appended.
                qiPackets.Add(qiPacket);
            }

            // A send happens only if at least one group was handled and no group went over the
            // interval.
            bool IsControlErrorAdded = false;
            bool IsGenrequest_Passed = false;
            // AdjustedpktIndx holds the position of the first Control Error in the current group,
            // or -1 when the group has none.
            int AdjustedpktIndx = -1;
            // Run-time rows are split into groups that each end at the first Control Error after
            // at least one other packet; a leading Control Error is kept in the group without
            // closing it. Each group must fit in one 250 ms control interval together with a
            // closing Control Error.
            if (qiPackets?.Count > 0 && qiPackets?.Count == qiPacketInfo?.RunTime?.Count)
            {
                // pktIndx counts the packets in all groups handled so far, so after each group it
                // points one past that group's last packet.
                int pktIndx = 0;
                bool IsControlErrorPktAvailable = false;
                // Collected but never read below.
                List<QiPacket> ControlErrorpkt = qiPackets.FindAll(x => (int)x.Header == (int)(MsgType.ControlError));
                // The bound is read again on every pass. A Control Error appended for the last
                // group is then visited as a one-packet group of its own, which starts with a
                // Control Error and needs no check.
                for (int i = 0; i < qiPackets?.Count; i++)
                {
                    List<QiPacket> OnePhaseDiffPktList = new List<QiPacket>();
                    for (int j = i; j < qiPackets?.Count; j++)
                    {
                        // A non-Control Error packet, or the group's first packet of any type,
                        // joins the group. A later Control Error is added and closes it. Example:
                        // [A, B, CE, C] gives the groups [A, B, CE] and [C].
                        if (qiPackets[j].Header != (int)(MsgType.ControlError) || j == i)
                            OnePhaseDiffPktList.Add(qiPackets[j]);
                        else if (OnePhaseDiffPktList.Count > 0)
                        {
                            OnePhaseDiffPktList.Add(qiPackets[j]);
                            break;
                        }
                    }
                    if (OnePhaseDiffPktList?.Count > 0)
                    {
                        pktIndx = pktIndx + OnePhaseDiffPktList.Count;
                        // FindIndex returns 0 when the group starts with a Control Error, even if
                        // other packets and a closing Control Error follow. Such a group is not
                        // timed.
                        AdjustedpktIndx = OnePhaseDiffPktList.FindIndex(x => x.Header == (int)(MsgType.ControlError));

                        // Despite its name, this is true when the group contains no Control Error.
                        // Such a group always runs to the end of the list, because a later Control
                        // Error would have closed it.
                        IsControlErrorPktAvailable = AdjustedpktIndx < 0;

                        if (IsControlErrorPktAvailable)
                        {
                            // Example: a group of two packets with durations 20 and 15, where the
                            // second has Time 15 and preamble count 11, sums to 20 + 15 + 15 - 5.5
                            // = 44.5.
                            double ControlErrortime = 0;
                            for (int j = 0; j < OnePhaseDiffPktList.Count; j++)
                            {
                                if (j == 0)
                                    ControlErrortime = ControlErrortime + helperMethods.GetPktduration((MsgType)OnePhaseDiffPktList[j].Header);
                                else
                                {
                                    // After the first packet, each packet adds its own duration
                                    // and its gap (Time), less half a unit per preamble bit. For
                                    // example, a preamble count of 11 removes 5.5.
                                    ControlErrortime = ControlErrortime + helperMethods.GetPktduration((MsgType)OnePhaseDiffPktList[j].Header) + OnePhaseDiffPktList[j].Time - ((double)OnePhaseDiffPktList[j].PreambleCount * 0.5);
                                }
                            }
                            // Budget left for the trailing Control Error: 250 minus the Control
                            // Error length, a 30 unit margin and the summed group time. For
                            // example, with a Control Error length of 20 and a group time of 150
                            // this gives 250 - (20 + 30 + 150) = 50.
                            double controlErrV = 250 - ((EnumHelper.GetMsgLengthfromEnum(MsgType.ControlError)) + 30 + ControlErrortime);
                            // Below 6 the sequence is not sent. IsGenrequest_Passed then blocks
                            // the final send even when other groups fitted.
                            if (controlErrV < 6)
                            {
                                FWAppObj.FWHost.ShowMessage("Send instant packet sequence is crossing T_interval, sequence will not be sent.");
                                IsGenrequest_Passed = true;
                                controlErrV = 6;
                            }
                            else
                            {
                                IsControlErrorAdded = true;
                                // Because a group without a Control Error always reaches the end
                                // of qiPackets, appending here puts the new Control Error directly
                                // after that group. Its timing is the remaining budget, with count
                                // 0 and checksum 0.
                                QiPacket controlErrorPktR = new QiPacket(controlErrV, 0, 0x03, 0x00, false, false);
                                qiPackets.Add(controlErrorPktR);
                            }
                        }
                        else
                        {
                            // The group starts with a Control Error, so it needs no timing
                            // adjustment.
                            if (AdjustedpktIndx == 0)
                            {
                                // A group that starts with a Control Error still counts as
                                // handled, which allows the final send.
                                IsControlErrorAdded = true;
                            }
                            else
                            {
                                List<QiPacket> OnePhaseDiffPktListupdated = new List<QiPacket>();
                                // Only the packets before the group's Control Error count toward
                                // the time budget.
                                OnePhaseDiffPktListupdated = OnePhaseDiffPktList.GetRange(0, AdjustedpktIndx);
                                // Only the packets before the closing Control Error are summed,
                                // using the same per-packet formula as the groups without one.
                                double ControlErrortime = 0;
                                for (int k = 0; k < OnePhaseDiffPktListupdated.Count; k++)
                                {
                                    if (k == 0)
                                        ControlErrortime = ControlErrortime + helperMethods.GetPktduration((MsgType)OnePhaseDiffPktListupdated[k].Header);
                                    else
                                    {
                                        ControlErrortime = ControlErrortime + helperMethods.GetPktduration((MsgType)OnePhaseDiffPktListupdated[k].Header) + OnePhaseDiffPktListupdated[k].Time - ((double)OnePhaseDiffPktListupdated[k].PreambleCount * 0.5);
                                    }
                                }
                                double controlErrV = 250 - ((EnumHelper.GetMsgLengthfromEnum(MsgType.ControlError)) + 30 + ControlErrortime);
                                if (controlErrV < 6)
                                {
                                    FWAppObj.FWHost.ShowMessage("Send instant packet sequence is crossing T_interval, sequence will not be sent.");
                                    IsGenrequest_Passed = true;
                                    controlErrV = 6;
                                }
                                else
                                {
                                    // The closing Control Error already exists in the row list, so
                                    // only its Time is changed. No packet is added.
                                    IsControlErrorAdded = true;
                                    // pktIndx - 1 is the last packet of the groups handled so far,
                                    // which is this group's closing Control Error. Its gap is
                                    // shortened so the group fits the interval.
                                    qiPackets[pktIndx - 1].Time = controlErrV;
                                    //just update the control error time
                                }
                            }
                        }
                    }
                    else
                    {
                        IsControlErrorAdded = true;
                    }

                    // Moves the outer index past the current group. Because the loop then adds 1,
                    // the next pass starts at the first packet after the group.
                    i = i - 1 + OnePhaseDiffPktList.Count;
                }
            }

            // Example: if one group fits and another exceeds the budget, IsControlErrorAdded and
            // IsGenrequest_Passed are both true, and nothing is sent.
            if (IsControlErrorAdded && !IsGenrequest_Passed)
            {
                if (qiPackets?.Count > 0)
                    ControllerHelper.C3Controller.RunTimePacketConfiguration(true, qiPackets, QIHelper.CustomEnableRetryControl);
            }
        }

        /// <summary>
        /// Sends one grid row at once, followed by a Control Error, with the same label parsing,
        /// timing choice, payload and checksum handling as the multi-row run-time path.
        /// </summary>
        [HttpPut("PutCurrentRowQiPacketInformation")]
        public void PutCurrentRowQiPacketInformation(QiPacketInfoModel qiPacketInfo)
        {
            List<QiPacket> qiPackets = new List<QiPacket>();
            int startIndex = qiPacketInfo.PacketStrength.IndexOf('(');
            string strSub = qiPacketInfo.PacketStrength.Substring(startIndex + 1, 4);
            // A label without "(0x" followed by two hex digits makes this conversion throw, and
            // nothing is sent.
            byte header = Convert.ToByte(strSub, 16);
            qiPacketInfo.msgType = (MsgType)header;
            HelperMethods helperMethods = new HelperMethods();
            QiPacket qiPacket = null;
            int count = 0;
            if (qiPacketInfo.PacketCount > 0)
                count = (int)qiPacketInfo.PacketCount;

            // Received Power appears twice in this test, so the rule is the same as for the
            // multi-row path: Control Error uses T_Interval, Received Power and Hold-Off use
            // T_Recevied, and anything else uses T_Start.
            if (qiPacketInfo.msgType == MsgType.ControlError)
                qiPacket = new QiPacket(qiPacketInfo.T_Interval, (byte)count, header, (byte)qiPacketInfo.Checksum_Value, false, false);
            else if (qiPacketInfo.msgType == MsgType.ReceivedPower || qiPacketInfo.msgType == MsgType.PowerControlHoldOff || qiPacketInfo.msgType == MsgType.ReceivedPower)
                qiPacket = new QiPacket(qiPacketInfo.T_Recevied, (byte)count, header, (byte)qiPacketInfo.Checksum_Value, false, false);
            else
                qiPacket = new QiPacket(qiPacketInfo.T_Start, (byte)count, header, (byte)qiPacketInfo.Checksum_Value, false, false);

            qiPacket.packetInd = qiPacketInfo.repetmsgindex;
            // A non-empty PayLoad string takes priority over the selected field list, as in the
            // other builders.
            if (qiPacketInfo.PayLoad != "")
            {
                List<byte> listBytes = ControllerHelper.C2Engine.String2ByteList(qiPacketInfo.PayLoad);
                for (int j = 0; j < listBytes.Count; j++)
                    qiPacket.payload.Add(listBytes[j]);

            }
            else if (qiPacketInfo.SelectedPacketsPayLoadList.Count > 0)
            {
                byte[] result = helperMethods.GetPayLoadByteArray(qiPacketInfo);
                if (result != null && result.Length > 0)
                {
                    qiPacket.payload.AddRange(result);
                }
            }
            if (qiPacketInfo.PreambleCount != 11)
                qiPacket.PreambleCount = (byte)qiPacketInfo.PreambleCount;

            if (qiPacketInfo.CorruptCheckSum == true)
            {
                // This overload updates the packet itself, unlike the model-wide update in the
                // multi-row path.
                helperMethods.UpdateChecksumvalue(qiPacket);
                qiPacket.ChucksumMode = CustomChucksumMode.ToOverride;
                // The byte cast wraps around, so a checksum of 245 becomes 4.
                qiPacket.Chucksumvalue = (byte)(qiPacket.Chucksumvalue + 15);
            }

            qiPackets.Add(qiPacket);

            // qiPackets always holds exactly one packet at this point, so the Control Error is
            // always appended, even after a row that is itself a Control Error.
            if(qiPackets?.Count == 1)
            {
               // A single packet is always followed by a Control Error that fills the rest of the
               // 250 ms interval. The same budget formula as the multi-row path is used, with no
               // lower bound check.
               double controlErrV = 250 - ((EnumHelper.GetMsgLengthfromEnum(MsgType.ControlError)) + 30 + helperMethods.GetPktduration((MsgType)qiPackets.First<QiPacket>().Header));
               // Only the first packet's duration counts toward the budget. Its Time and preamble
               // take no part, unlike later packets in the multi-row groups.
               QiPacket controlErrorPktR = new QiPacket(controlErrV, 0, 0x03, 0x00, false, false);
               qiPackets.Add(controlErrorPktR);
            }

            if (qiPackets?.Count > 0)
                ControllerHelper.C3Controller.RunTimePacketConfiguration(true, qiPackets, QIHelper.CustomEnableRetryControl);
        }

        /// <summary>
        /// Returns the ambient and coil temperatures held in QIHelper, rounded to two decimals.
        /// PutLoadRamp resets the coil temperature to 0 when a ramp starts.
        /// </summary>
        [HttpGet("GetLoadRampTemperatureReadings")]
        public LoadRampTemperatureReadingsModel GetLoadRampTemperatureReadings()
        {
            LoadRampTemperatureReadingsModel temperatureReadings = new LoadRampTemperatureReadingsModel();
            temperatureReadings.AmbientTempInLoad = Math.Round(QIHelper._AMbTemp, 2);
            temperatureReadings.CoilTempInLoad = Math.Round(QIHelper._Coiltemp, 2);
            return temperatureReadings;
        }
        [HttpGet("GetRxCoilRectifiedReadings")]
        public RxCoilRectifiedReadingsModel GetRxCoilRectifiedReadings()
        {
            RxCoilRectifiedReadingsModel rxCoilValues = new RxCoilRectifiedReadingsModel();
            // Coil voltage and current are read in one LSADC request, and each result is then
            // found by its channel.
            List<LSADC_DataRead> measuredChannel = ControllerHelper.C3Controller.ReadLSADCregisters(new List<MeasurementChannels> { MeasurementChannels.Coil_Voltage, MeasurementChannels.Coil_Current });
            if (measuredChannel?.Count > 0)
            {
                LSADC_DataRead resultPP = measuredChannel.Find(x => x.m_Channel == MeasurementChannels.Coil_Voltage);
                LSADC_DataRead resultPC = measuredChannel.Find(x => x.m_Channel == MeasurementChannels.Coil_Current);
                // A channel missing from the result leaves that field at the model's initial
                // value, and that value still feeds the power product below.
                if (resultPP != null)
                    rxCoilValues.RectifiedVoltage = Math.Round(resultPP.dValue, 4);
                if (resultPC != null)
                    rxCoilValues.RectifiedCurrent = Math.Round(resultPC.dValue, 4);

                // Power is the product of the rounded voltage and current, rounded again to four
                // decimals. For example, 5.0 and 0.8 give 4.0.
                rxCoilValues.RxPower = Math.Round((rxCoilValues.RectifiedVoltage * rxCoilValues.RectifiedCurrent), 4);
            }

            return rxCoilValues;
        }

        /// <summary>
        /// Returns the modulation text for the selected coil in the form PutModulatorValues parses
        /// back with a leading underscore. A coil not listed here leaves CoilModulation at the
        /// model's initial value.
        /// </summary>
        [HttpGet("GetModulatorValues")]
        public ModulatorModel GetModulatorValues()
        {
            ModulatorModel modulatorModel = new ModulatorModel();
            if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1A)
            {
                modulatorModel.CoilModulation = "22nF";
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1B)
            {
                modulatorModel.CoilModulation = "33ohms";
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1C)
            {
                modulatorModel.CoilModulation = "10nF";
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1D)
            {
                modulatorModel.CoilModulation = "10nF";
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1E)
            {
                modulatorModel.CoilModulation = "22nF";
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_3)
            {
                modulatorModel.CoilModulation = "82ohms";
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_4)
            {
                modulatorModel.CoilModulation = "22nF";
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_5)
            {
                modulatorModel.CoilModulation = "33ohms";
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_6)
            {
                modulatorModel.CoilModulation = "33ohms";
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_7)
            {
                modulatorModel.CoilModulation = "33ohms";
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_THERMAL_5W)
            {
                modulatorModel.CoilModulation = "22nF";
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1F)
            {
                modulatorModel.CoilModulation = "33ohms";
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1A)
            {
                modulatorModel.CoilModulation = "22nF";
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1B)
            {
                modulatorModel.CoilModulation = "60ohms";
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1C)
            {
                modulatorModel.CoilModulation = "22nF";
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP3)
            {
                modulatorModel.CoilModulation = "60ohms";
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_THERMAL_15W)
            {
                modulatorModel.CoilModulation = "60ohms";
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP4)
            {
                modulatorModel.CoilModulation = "22nF";
            }
            return modulatorModel;
        }

        /// <summary>
        /// Returns the default load and the selectable loads for the selected coil. The defaults
        /// match the ones PutLoadedConfigurationFile stores, except that only this method has a
        /// TPR_MP4 entry, and only for V_1_3.
        /// </summary>
        [HttpGet("GetSetLoadValues")]
        public SetLoadValues GetSetLoadValues()
        {
            SetLoadValues setLoadVal = new SetLoadValues();
            // TPR_1A is the only coil whose branch also writes the stored resistive load. The
            // other branches only fill the returned model.
            if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1A)
            {
                setLoadVal.InitialLoad = 32;
                setLoadVal.Load = 32;
                setLoadVal.LoadValues = new List<string> { "32", "16", "8", "3.5" };
                QIHelper._dCurrentresistiveload = 32;
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1B)
            {
                setLoadVal.InitialLoad = 32;
                setLoadVal.Load = 32;
                setLoadVal.LoadValues = new List<string> { "32", "16", "8.7" };
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1C)
            {
                setLoadVal.InitialLoad = 127;
                setLoadVal.Load = 127;
                setLoadVal.LoadValues = new List<string> { "127", "64", "32", "16", "10" };
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1D)
            {
                setLoadVal.InitialLoad = 255;
                setLoadVal.Load = 255;
                setLoadVal.LoadValues = new List<string> { "255", "127", "75" };
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1E)
            {
                setLoadVal.InitialLoad = 32;
                setLoadVal.Load = 32;
                setLoadVal.LoadValues = new List<string> { "32", "16", "8", "5" };

            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_3)
            {
                setLoadVal.InitialLoad = 28.7;
                setLoadVal.Load = 28.7;
                setLoadVal.LoadValues = new List<string> { "28.7" };

            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_4)
            {
                setLoadVal.InitialLoad = 255;
                setLoadVal.Load = 255;
                setLoadVal.LoadValues = new List<string> { "255" };

            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_5 || QIHelper.SelectedcoilTypeinFW == CoilType.TPR_6 || QIHelper.SelectedcoilTypeinFW == CoilType.TPR_7)
            {
                // The three coils in this group share a default of 84.8 under V_1_2_4 and 100
                // under any other version.
                if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                {
                    setLoadVal.InitialLoad = 84.8;
                    setLoadVal.Load = 84.8;
                    setLoadVal.LoadValues = new List<string> { "84.8", "16", "8", "5" };
                }
                else
                {
                    setLoadVal.InitialLoad = 100;
                    setLoadVal.Load = 100;
                    setLoadVal.LoadValues = new List<string> { "100", "16", "8", "5" };
                }
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_THERMAL_5W)
            {
                setLoadVal.InitialLoad = 32;
                setLoadVal.Load = 32;
                setLoadVal.LoadValues = new List<string> { "32", "16", "8", "3.5" };
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_THERMAL_15W)
            {
                setLoadVal.InitialLoad = 96;
                setLoadVal.Load = 96;
                setLoadVal.LoadValues = new List<string> { "96" };
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1F)
            {
                setLoadVal.InitialLoad = 32;
                setLoadVal.Load = 32;
                setLoadVal.LoadValues = new List<string> { "32", "16", "8.7" };
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1A)
            {
                // The default load is not always the first list entry. For TPR_MP1A it is 42, the
                // second of seven values.
                setLoadVal.InitialLoad = 42;
                setLoadVal.Load = 42;
                setLoadVal.LoadValues = new List<string> { "84", "42", "24", "11", "6.8", "5.1", "4.2" };
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1B)
            {
                setLoadVal.InitialLoad = 96.0;
                setLoadVal.Load = 96.0;
                setLoadVal.LoadValues = new List<string> { "192", "96", "82", "42", "27", "20", "16", "13", "11", "9.6" };
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1C)
            {
                setLoadVal.InitialLoad = 120;
                setLoadVal.Load = 120;
                setLoadVal.LoadValues = new List<string> { "240", "120", "82", "42", "27", "20", "16", "14.4", "12" };
            }
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP3)
            {
                setLoadVal.InitialLoad = 100;
                setLoadVal.Load = 100;
                setLoadVal.LoadValues = new List<string> { "192", "96", "82", "42", "27", "20", "16", "13", "11", "9.6" };
            }
            // This check runs after the coil chain. TPR_MP4 has no entry in that chain, so outside
            // V_1_3 it gets the model's initial values.
            if(QIHelper.CustomVer == CustomModeVersion.V_1_3)
            {
                if(QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP4)
                {
                    setLoadVal.InitialLoad = 100;
                    setLoadVal.Load = 100;
                    setLoadVal.LoadValues = new List<string> { "100","84.8", "16", "8", "5" };
                }
            }
            return setLoadVal;
        }

        /// <summary>
        /// Undoes the ramp set-up. It switches the FOD stop assertion off, reapplies the RPP
        /// adjustment stored in QIHelper, clears the FOD test flags and coil, and leaves load ramp
        /// mode. This is a GET endpoint that changes tester state.
        /// </summary>
        [HttpGet("GetLoadRampStop")]
        public void GetLoadRampStop()
        {
            ControllerHelper.C3Controller.Set_FOD_STOP_AssertionMessage(false);
            ControllerHelper.C3Controller.RPP_Adjustment(true, QIHelper.RPPStartMin_Positive_Negative, QIHelper.RPPStartMin_mW, QIHelper.RPPStopMin_Positive_Negative, QIHelper.RPPStoptMax_mW);
            QIHelper.IsFODTestEnabled = false;
            QIHelper.IsLoadHandleEnabled = false;
            QIHelper.FODtestCoilSelect = CoilType.CoilInvalid;
            QIHelper.FODtestCaseDecode = DutProfile.BPP;
            ControllerHelper.C3Controller.LoadRampMode(false);
            // When custom mode is not on, the coil is selected again and custom mode is entered.
            // When it is already on, the tester is left as it is.
            if(!QIHelper.EnabledCustomMode)
            {
                ControllerHelper.C3Controller.CoilSelection(QIHelper.SelectedcoilTypeinFW, true);
                ControllerHelper.C3Controller.SetTester_CustomMode();
            }
        }

        /// <summary>
        /// With isFromResetExerciser true, the fixed defaults are written both to the result and to
        /// QIHelper. Otherwise the values stored by the last PutLoadRamp or reset are returned.
        /// </summary>
        [HttpGet("GetLoadRamp/{isFromResetExerciser}")]
        public LoadRampModel GetLoadRamp(bool isFromResetExerciser)
        {
            LoadRampModel loadRamp = new LoadRampModel();
            if (isFromResetExerciser)
            {
                loadRamp.MaximumLoad = 1000;
                loadRamp.MinimumLoad = 50;
                loadRamp.StepLoad = 10;
                loadRamp.StepTime = 1000;
                loadRamp.TestDuration = 600;

                QIHelper.MaximumLoad = 1000;
                QIHelper.MinimumLoad = 50;
                QIHelper.StepLoad = 10;
                QIHelper.StepTime = 1000;
                QIHelper.TestDuration = 600;

            }
            else
            {
                loadRamp.StepLoad = QIHelper.StepLoad;
                loadRamp.StepTime = QIHelper.StepTime;
                loadRamp.MaximumLoad = QIHelper.MaximumLoad;
                loadRamp.MinimumLoad = QIHelper.MinimumLoad;
                loadRamp.TestDuration = QIHelper.TestDuration;
            }
           
            return loadRamp;
        }

        [HttpGet("GetTxCoil")]
        public TxCoilModel GetTxCoil()
        {
            // Only BppSelected reflects stored state: true for BPP and false for any other
            // profile. Selected_PP_Value is always the fixed text "<5W", not the stored
            // PotentialPowerValue.
            TxCoilModel txCoil = new TxCoilModel();
            if (QIHelper._dutProfile == DutProfile.BPP)
                txCoil.BppSelected = true;
            else
                txCoil.BppSelected = false;
            txCoil.Selected_PP_Value = "<5W";
            return txCoil;
        }

        [HttpGet("GetRxCoilValues/{isPageRefreshed}")]
        public RxCoilModel GetRxCoilValues(bool isPageRefreshed)
        {
            // Builds the default receiver settings for the selected coil. PutRxCoil calls it with
            // false right after changing the coil, to get the voltage to apply.
            RxCoilModel rxCoilModel = new RxCoilModel();
            // After a page refresh, Coil_20 is reported as Coil_1.
            if (isPageRefreshed && QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP4)
                rxCoilModel.CoilType = CoilType.TPR_1A.ToString();
            else
            rxCoilModel.CoilType = QIHelper.SelectedcoilTypeinFW.ToString();
            
            // The ping threshold default is 1200 for every coil. CoilVolatge is a millivolt value
            // from the coil table below, and an unlisted coil leaves it at the model's initial
            // value.
            rxCoilModel.ThresholdVolatge = 1200;
            if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1A)
                rxCoilModel.CoilVolatge = 4200;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1B)
                rxCoilModel.CoilVolatge = 7000;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1C)
                rxCoilModel.CoilVolatge = 4200;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1D)
                rxCoilModel.CoilVolatge = 7500;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1E)
                rxCoilModel.CoilVolatge = 5000;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_3)
                rxCoilModel.CoilVolatge = 8500;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_4)
                rxCoilModel.CoilVolatge = 4200;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_5)
                rxCoilModel.CoilVolatge = 5000;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_6)
                rxCoilModel.CoilVolatge = 5000;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_7)
                rxCoilModel.CoilVolatge = 5000;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_THERMAL_5W)
                rxCoilModel.CoilVolatge = 4200;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1F)
                rxCoilModel.CoilVolatge = 7000;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1A)
                rxCoilModel.CoilVolatge = 5800;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1B)
                rxCoilModel.CoilVolatge = 12000;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1C)
                rxCoilModel.CoilVolatge = 12000;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP3)
                rxCoilModel.CoilVolatge = 12000;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_THERMAL_15W)
                rxCoilModel.CoilVolatge = 12000;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP4)
                rxCoilModel.CoilVolatge = 9000;
            return rxCoilModel;
        }
        /// <summary>
        /// EnableDigitalPing is passed as the flag that restricts Signal Strength packets. The
        /// detach then makes the change apply from a fresh power-up.
        /// </summary>
        [HttpPut("SetDigitalPing")]
        public void SetDigitalPing(DigitalPingModel enable)
        {
            ControllerHelper.C3Controller.RestrictPacketfromFlow(enable.EnableDigitalPing, MsgType.SignalStrength);
            ControllerHelper.C3Controller.SimulateDetach();
        }
        [HttpPut("ForceDetach")]
        public void ForceDetach()
        {
            ControllerHelper.C3Controller.SimulateDetach();
        }

        /// <summary>
        /// The value is passed unchanged, whereas PutSetVoltageValues divides its millivolt input
        /// by 1000 before the same controller call.
        /// </summary>
        [HttpPut("SetRectfiedVoltage")]
        public void SetRectfiedVoltage(RxCoilRectifiedReadingsModel dVoltage)
        {
            ControllerHelper.C3Controller.SetRectifiedVoltage(dVoltage.RectifiedVoltage, true);
        }

        [HttpGet("GetReceivedPowerValue")]
        public double GetReceivedPowerValue()
        {
            int ReceivedPower = ControllerHelper.C3Controller.ReadReceivedPowervalue();
            // The controller reading is in milli-units. 12500 gives 12.5.
            return ReceivedPower / 1000.0;
        }

        [HttpGet ("GetCurrentLoadValue")]
        public double GetCurrentLoadValue()
        {
            // This is the last stored value, set by PutSetLoadValues, PutLoadedConfigurationFile
            // or GetQiDefaultValues. It is not read back from the E-load.
            return QIHelper._dCurrentresistiveload;
        }

        [HttpGet ("GetControllerSettings")]
        public List<string> GetControllerSettings()
        {
            // The list holds the enum descriptions, and PutControllerSettings maps a chosen
            // description back with GetEnumFromDescription.
            List<string> controllerSettings = new List<string>();
            controllerSettings.Add(ControllerSettings.Set_Factory_Configuration.GetEnumDescription());
            controllerSettings.Add(ControllerSettings.Hard_Reset.GetEnumDescription());
            return controllerSettings;
        }

        [HttpPut("PutControllerSettings")]
        public void PutControllerSettings(string SelectedControllerSetting)
        {
            ControllerSettings controllerSettings = SelectedControllerSetting.GetEnumFromDescription<ControllerSettings>();
            // A description that matches neither member makes no controller call.
            if(controllerSettings == ControllerSettings.Set_Factory_Configuration)
                ControllerHelper.C3Controller.SetControllerConfiguration(ControllerConfigEnum.Factory_Configuration);
            if(controllerSettings == ControllerSettings.Hard_Reset)
                ControllerHelper.C3Controller.System_Reset();
        }

        [HttpPut("PuttStartCapture")]
        public void PuttStartCapture(List<MeasurementChannels> listOfMeasurementChannel)
        {
            // Results, the test list, the plot and the data manager are all reset before the
            // capture service starts, so the new capture does not mix with earlier data.
            StatusWindow.Clearresults();
            ModuleHelper.AllMoiTestList = new Dictionary<QIAppMode, List<TestCaseDetails>>(); //Exclusively define a new Dictionary Object in order to prevent a double addition of 1.2 test cases & base test cases
            if (listOfMeasurementChannel == null || listOfMeasurementChannel.Count <= 0)
            {
                listOfMeasurementChannel = new List<MeasurementChannels>();
                listOfMeasurementChannel.Add(MeasurementChannels.Packet_Adc);
                listOfMeasurementChannel.Add(MeasurementChannels.Amb_Temp);
                listOfMeasurementChannel.Add(MeasurementChannels.Coil_Voltage);
                listOfMeasurementChannel.Add(MeasurementChannels.Coil_Current);
            }
            ModuleHelper.GRLplot.ResetPlot(listOfMeasurementChannel);
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The host state switches to CaptureData and the result counts are zeroed before the
            // capture service starts.
            FWAppObj.FWHost.HostState = HostState.CaptureData;
            ModuleHelper.TestResultSummary.AddTestResultsCount(0, 0, 0, 0, 0);
            // Starts capture on the four default channels when none are given.
            ControllerHelper.C2Engine.objtesterComm.Start_Service("QiSignalCapture", listOfMeasurementChannel, false, 95);
        }

        [HttpPut("PutIgnoreAttachDetachmessages/{IsIgnore}")]
        public void PutIgnoreAttachDetachmessages(bool IsIgnore)
        {
            // Only the attach and detach ignore flag changes. The next endpoint sets this flag
            // together with the Signal-Strength-only flag.
            QIHelper.IgnoreAttachandDetach = IsIgnore;
        }

        [HttpPut("PutEnableOnlySSmessages/{IsIgnore}")]
        public void PutEnableOnlySSmessages(bool IsIgnore)
        {
            QIHelper.IgnoreAttachandDetach = IsIgnore;
            // Both flags always take the same request value, so enabling Signal-Strength-only mode
            // also ignores attach and detach messages.
            QIHelper.EnableOnlySSvaluepacket = IsIgnore;

        }
        [HttpPut("PutReferencePowerCalibratorConfiguration")]
        public void PutReferencePowerCalibratorConfiguration(ReferenceCalibratorConfig rfdata)
        {
            // The request fields are passed to the controller unchanged and in this order.
            ControllerHelper.C3Controller.ReferenceCalibratorConfig(rfdata.DeadTime, rfdata.DeadTime1, rfdata.IsHalfBridge, rfdata.IsPWMStart, rfdata.IsPWMReload);
        }

        [HttpPut("PutReferencePowerCalibratorFreqData")]
        public void PutReferencePowerCalibratorFreqData(ReferenceCalibratorFrequencyData rfdata)
        {
            ControllerHelper.C3Controller.ReferenceCalibratorFreqData(rfdata.DutyCycle, rfdata.PWM_Freq);
        }
        [HttpPut("PutReferenceProtocolConfig/{IsEnable}")]
        public void PutReferenceProtocolConfig(bool IsEnable)
        {
            ControllerHelper.C3Controller.ReferenceProtocolConfig(IsEnable);
        }
        [HttpGet("GetReferenceRPPTeraTermUpdate")]
        public void GetReferenceRPPTeraTermUpdate()
        {
            ControllerHelper.C3Controller.ReferenceRPPTeraTermUpdate();
        }

        [HttpPut("PutSetELoad")]
        public void PutSetELoad([FromQuery]double loadValue, [FromQuery] bool IsCRMode)
        {
            EloadMode eloadMode = EloadMode.RESISTANCE;
            // IsCRMode false selects constant current. True keeps resistance mode.
            if (!IsCRMode)
                eloadMode = EloadMode.ConstantCurrent;
             // The value is multiplied by 1000 and truncated to int, so 2.5 becomes 2500 in either
             // mode.
             ControllerHelper.C3Controller.SetEload((int)(loadValue*1000), Eload.Eload_0, eloadMode);
        }

        /// <summary>
        /// Sets only the stored resistive load from the coil name, with exact, case-sensitive
        /// matching. A name that matches no entry, such as TPR_MP4, leaves the load unchanged, and
        /// the rest of the request is not read.
        /// </summary>
        [HttpPut("PutLoadedConfigurationFile")]
        public void PutLoadedConfigurationFile(RxCoilModel rxCoil)
        {

            // In the nested check for TPR_5, TPR_6 and TPR_7, the inner if already has its else,
            // so the next else if belongs to this coil chain again.
            if (rxCoil.CoilType == CoilType.TPR_1A.ToString())
                QIHelper._dCurrentresistiveload = 32;
            else if (rxCoil.CoilType == CoilType.TPR_1B.ToString())
                QIHelper._dCurrentresistiveload = 32;
            else if (rxCoil.CoilType == CoilType.TPR_1C.ToString())
                QIHelper._dCurrentresistiveload = 127;
            else if (rxCoil.CoilType == CoilType.TPR_1D.ToString())
                QIHelper._dCurrentresistiveload = 255;
            else if (rxCoil.CoilType == CoilType.TPR_1E.ToString())
                QIHelper._dCurrentresistiveload = 32;
            else if (rxCoil.CoilType == CoilType.TPR_3.ToString())
                QIHelper._dCurrentresistiveload = 28.7;
            else if (rxCoil.CoilType == CoilType.TPR_4.ToString())
                QIHelper._dCurrentresistiveload = 255;
            else if (rxCoil.CoilType == CoilType.TPR_5.ToString() || rxCoil.CoilType == CoilType.TPR_6.ToString() || rxCoil.CoilType == CoilType.TPR_7.ToString())
                if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                    QIHelper._dCurrentresistiveload = 84.8;
                else
                    QIHelper._dCurrentresistiveload = 100;
            else if (rxCoil.CoilType == CoilType.TPR_THERMAL_5W.ToString())
                QIHelper._dCurrentresistiveload = 32;
            else if (rxCoil.CoilType == CoilType.TPR_THERMAL_15W.ToString())
                QIHelper._dCurrentresistiveload = 96;
            else if (rxCoil.CoilType == CoilType.TPR_1F.ToString())
                QIHelper._dCurrentresistiveload = 32;
            else if (rxCoil.CoilType == CoilType.TPR_MP1A.ToString())
                QIHelper._dCurrentresistiveload = 42;
            else if (rxCoil.CoilType == CoilType.TPR_MP1B.ToString())
                QIHelper._dCurrentresistiveload = 96;
            else if (rxCoil.CoilType == CoilType.TPR_MP1C.ToString())
                QIHelper._dCurrentresistiveload = 120;
            else if (rxCoil.CoilType == CoilType.TPR_MP3.ToString())
                QIHelper._dCurrentresistiveload = 100;
        }

        [HttpPut("PutWriteCustomBytes")]
        public void PutWriteCustomBytes(CustomBytes Rawbyte)
        {
            // The byte list is copied to an array and written as raw bytes under the label
            // "WriteCustomBytes".
            ControllerHelper.C3Controller.WriteReg(Rawbyte.ControllerBytes.ToArray(), "WriteCustomBytes");
        }

        /// <summary>
        /// To Trigger msg based on Selection
        /// </summary>
        /// <param name="selectedTriggerSetting"></param>
        [HttpPut("PutTriggerForMsg")]
        public void TriggerMsg(string selectedTriggerSetting)
        {
             // The flag is set for every selection, including "Clear Trigger" and values that send
             // nothing.
             QIHelper.TriggerMsg = true;
            if (selectedTriggerSetting == "Instant Trigger")
            {
                /* it will trigger the scope immedately*/
                ControllerHelper.C3Controller.TriggerPicoScope(true);
            }
            else if (selectedTriggerSetting == "Clear Trigger")
            {
                /* it will clear the scope trigger if there is any */
                ControllerHelper.C3Controller.PicoScopepacketTrigger(false, (MsgType)0xFF33, false, GeneralRequest._Null, SpecificRequest._Null, 0, 0x00);
            }
            else
            {
                // Example: "GRQ/SRQ_Enable" splits into "GRQ" and "SRQ_Enable". A plain
                // description such as the Control Error text has no '/' and yields a single
                // element.
                string[] strArr = selectedTriggerSetting.Split('/');
                // Entries in the form "GRQ/<name>" or "SRQ/<name>" select a request-level trigger.
                // A name that fails to parse stays _Null.
                if(strArr.Length > 1)
                {
                    if(strArr[0] == "GRQ")
                    {
                        QIHelper.TriggerMsgType = MsgType.GeneralRequest;
                        GeneralRequest genReq = GeneralRequest._Null;
                        // Enum.TryParse is case-sensitive here, and on failure it sets the out
                        // value to the enum's zero value, whatever the starting value was.
                        Enum.TryParse(strArr[1], out genReq);
                        ControllerHelper.C3Controller.PicoScopepacketTrigger(true, QIHelper.TriggerMsgType, false, genReq,SpecificRequest._Null, 0, 0x00);
                    }
                    else if(strArr[0] == "SRQ")
                    {
                        // An entry with a '/' but a prefix other than GRQ or SRQ sets no message
                        // type and sends no trigger.
                        QIHelper.TriggerMsgType = MsgType.SpecificRequest;
                        SpecificRequest specReq = SpecificRequest._Null;
                        // "RPP" is listed as a literal entry in GetTriggerMsg and is mapped here
                        // explicitly.
                        if (strArr[1] == "RPP")
                            specReq = SpecificRequest.RECEIVED_POWER_PACKET_TYPE;
                        else
                            Enum.TryParse(strArr[1], out specReq);
                        ControllerHelper.C3Controller.PicoScopepacketTrigger(true, QIHelper.TriggerMsgType, false, GeneralRequest._Null, specReq, 0, 0x00);
                    }
                }
                else
                {
                    // Plain entries are matched by enum description, as listed in GetTriggerMsg.
                    QIHelper.TriggerMsgType = selectedTriggerSetting.GetEnumFromDescription<MsgType>();
                    ControllerHelper.C3Controller.PicoScopepacketTrigger(true, QIHelper.TriggerMsgType, false, GeneralRequest._Null, SpecificRequest._Null, 0, 0x00);
                }
                
            }
        }

        [HttpGet("GetTriggerMsg")]
        public List<string> GetTriggerMsg()
        {
            // The first two entries are the fixed commands TriggerMsg checks first. The rest are
            // the message descriptions and the "GRQ/" and "SRQ/" forms it parses.
            List<string> triggerMsg = new List<string>() { "Instant Trigger", "Clear Trigger" };
            triggerMsg.Add(MsgType.SignalStrength.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.EndPowerTransfer.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.ControlError.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.PowerControlHoldOff.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Location.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Retry.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Reserved.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.GeneralRequest.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.BIST.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Proprietary.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.SpecificRequest.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Set_Potential_Power.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Potential_Power.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.ReceivedPower.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Notification.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Power_Control.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Configuration.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Data_Start.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Data_Value.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Data_End.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Data_CRC.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Identification.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Auth_Request.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Auth_Response.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Data_Transmit_Mode.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Vendor.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Reserved1.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.ASK_Change_Indication.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Reserved_0xFF1.GetEnumDescription().ToString());
            triggerMsg.Add(MsgType.Reserved_0xFF2.GetEnumDescription().ToString());
            triggerMsg.Add("GRQ/" + GeneralRequest._Null.ToString());
            triggerMsg.Add("GRQ/" + GeneralRequest.SRQ_Enable.ToString());
            triggerMsg.Add("GRQ/" + GeneralRequest.SRQ_Disable.ToString());
            triggerMsg.Add("GRQ/" + GeneralRequest.Start_Calib.ToString());
            triggerMsg.Add("GRQ/" + GeneralRequest.End_Calib.ToString());
            triggerMsg.Add("GRQ/" + GeneralRequest.Start_Negotiation.ToString());
            triggerMsg.Add("GRQ/" + GeneralRequest.End_Negotiation.ToString());
            triggerMsg.Add("GRQ/" + GeneralRequest.Ping_Data.ToString());
            triggerMsg.Add("GRQ/" + GeneralRequest.Prepare_for_reconfiguration.ToString());
            triggerMsg.Add("GRQ/" + GeneralRequest.Start_Identification.ToString());
            triggerMsg.Add("GRQ/" + GeneralRequest.Start_Configuration.ToString());
            triggerMsg.Add("GRQ/" + GeneralRequest.Prepare_for_Power_Transfer.ToString());
            triggerMsg.Add("SRQ/" + SpecificRequest._Null.ToString());
            triggerMsg.Add("SRQ/" + SpecificRequest.GUARANTEED_POWER.ToString());
            // This entry is written literally rather than from an enum name, and TriggerMsg maps
            // it back explicitly.
            triggerMsg.Add("SRQ/RPP");
            triggerMsg.Add("SRQ/" + SpecificRequest.Multiplication_Factor.ToString());
            triggerMsg.Add("SRQ/" + SpecificRequest.MinOperatingFrequency.ToString());
            triggerMsg.Add("SRQ/" + SpecificRequest.MaxOperatingFrequency.ToString());
            triggerMsg.Add("SRQ/" + SpecificRequest.Vendor_specific_Request_Datation.ToString());
            triggerMsg.Add("SRQ/" + SpecificRequest.Vendor_specific_Request_Temperature.ToString());
            triggerMsg.Add("SRQ/" + SpecificRequest.Reserved.ToString());
            return triggerMsg;
        }
        [HttpGet("GetPPValues")]
        public List<string> GetPPValues()
        {
            // These strings are the values PutTxCoil converts with Convert.ToInt32, and each fits
            // the byte it is cast to.
            List<string> pPValueData = new List<string>();
            pPValueData.Add("5");
            pPValueData.Add("8");
            pPValueData.Add("12");
            pPValueData.Add("15");
            return pPValueData;
        }

        [HttpPut("PutPPValues/{Selected_PP_Val}")]
        public void PutPPValues(string Selected_PP_Val)
        {
        }

        [HttpPut("PutLoadConfigurationFileData/{fName}")]
        public void PutLoadConfigurationFileData(string fName,Microsoft.AspNetCore.Http.IFormFile PacketConfigFile)
        {
            // This removes every ".json" in the name, not only a trailing one.
            if(fName.Contains(".json"))
                    fName=fName.Replace(".json", "");
            // Example: "cfg.json" is stored as "cfg". A name that is only ".json" becomes empty
            // and falls back to "ConfigurationFile".
            if (fName != "")
                QIHelper.LoadConfigJSON_FileName = fName;
            else
                QIHelper.LoadConfigJSON_FileName = "ConfigurationFile";
            HelperMethods helperMethods = new HelperMethods();
            // The file name is stored in QIHelper before the uploaded form file is saved.
            helperMethods.SAVEJSONfileData(PacketConfigFile);
        }
        /// <summary>
        /// Example: "cfg.json" gives "cfg", and a name of five characters or fewer, such as
        /// ".json", falls back to "ConfigurationFile".
        /// </summary>
        [HttpPut("PutValidatorJSONFileName/{fName}")]
        public void PutValidatorJSONFileName(string fName)
        {
            // Removes the last five characters, which assumes a ".json" extension.
            if (fName.Length > 5)
                QIHelper.LoadConfigJSON_FileName = fName.Remove(fName.Length - 5, 5);
            else
                QIHelper.LoadConfigJSON_FileName = "ConfigurationFile";

        }

        [HttpPut("PutSelectedControllerSettingsTestCase/{selectedTestCase}")]
        public void PutSelectedControllerSettingsTestCase(string selectedTestCase)
        {
            // The tester switches to CTS mode before any case runs. The stop endpoint returns it
            // to custom mode.
            ControllerHelper.C3Controller.SetTester_CTS_Mode();
            // Under V_1_2_4 only the TC_5_4 names run. Any other version runs only the TC_6_2 and
            // TC_8_4_17 names. An unknown name runs nothing and leaves the tester in CTS mode.
            if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
            {
                if (selectedTestCase == "TC_5_4_10")
                    Run_5_4_10_TestCase();

                else if (selectedTestCase == "TC_5_4_11(2)")
                    Run_5_4_11_2_TestCase();

                else if (selectedTestCase == "TC_5_4_11(3)")
                    Run_5_4_11_3_TestCase();
            }
            else
            {
                if (selectedTestCase == "TC_6_2_18")
                    Run_6_2_18_TestCase();

                else if (selectedTestCase == "TC_6_2_19")
                    Run_6_2_19_TestCase();

                else if (selectedTestCase == "TC_6_2_20")
                    Run_6_2_20_TestCase();

                else if (selectedTestCase == "TC_6_2_21(1)")
                    Run_6_2_21_1_TestCase();

                else if (selectedTestCase == "TC_6_2_21(2)")
                    Run_6_2_21_2_TestCase();

                else if (selectedTestCase == "TC_6_2_22")
                    Run_6_2_22_TestCase();

                else if (selectedTestCase == "TC_6_2_23")
                    Run_6_2_23_TestCase();

                else if (selectedTestCase == "TC_6_2_24")
                    Run_6_2_24_TestCase();

                else if (selectedTestCase == "TC_8_4_17")
                    Run_8_4_17_TestCase();
            }

        }

        [HttpPut("PutStopCustomTestCaseExecution/{selectedTestCase}")]
        public void PutStopCustomTestCaseExecution(string selectedTestCase)
        {
            // TC_5_4_10 has its own stop routine. The listed names only switch the tester back to
            // custom mode.
            if (selectedTestCase == "TC_5_4_10")
                Stop_5_4_10_TestCase();
            else if (selectedTestCase == "TC_5_4_11(2)" || selectedTestCase == "TC_5_4_11(3)" || selectedTestCase == "TC_6_2_18" || selectedTestCase == "TC_6_2_19" || selectedTestCase == "TC_6_2_20" || selectedTestCase == "TC_6_2_21(1)" || selectedTestCase == "TC_6_2_21(2)" || selectedTestCase == "TC_6_2_23" || selectedTestCase == "TC_6_2_24" || selectedTestCase == "TC_8_4_17")
                SetTesterCTStoCustomMode();

        }

        [HttpGet("GetContollerSettingsTestCase")]
        public List<string> GetContollerSettingsTestCase()
        {
            // The list follows CustomVer: the V_1_3 names replace the default three, and any other
            // version gets the TC_5_4 names.
            List<string> controllerSettingsTest = new List<string>() { "TC_5_4_10", "TC_5_4_11(2)", "TC_5_4_11(3)" };
            if (QIHelper.CustomVer == CustomModeVersion.V_1_3)
                controllerSettingsTest = new List<string>() { "TC_6_2_18", "TC_6_2_19", "TC_6_2_20", "TC_6_2_21(1)", "TC_6_2_21(2)", "TC_6_2_22", "TC_6_2_23", "TC_6_2_24", "TC_8_4_17" };
            return controllerSettingsTest;
        }

        [HttpPut("PutPhaseSetting")]
        public void PutPhaseSetting(PhaseSettings phaseSettingVal)
        {
            // The defaults are built for the current coil and version before any state changes, so
            // they match the values GetDefaultPhaseSettings would return now.
            PhaseSettings defaultVal = GetDefaultPhaseSettings();
            if (!QIHelper.EnabledCustomMode)
                ControllerHelper.C3Controller.SetTester_CustomMode();

            // If custom mode is on at this point, its state is first reset to the controller
            // defaults, so earlier custom settings do not carry over.
            if (QIHelper.EnabledCustomMode)
                ControllerHelper.C3Controller.SetDefaultCustomModeState();

            int replacedPowerTransferPhase;
            // A value that fails to parse gives 0 and selects mode _0. Values other than 0, 1, 2
            // and 4, such as "3", leave Custom_SelectedRpModeVal unchanged.
            int.TryParse(phaseSettingVal.PowerTransferPhaseSetting.SelectedRPIndex, out replacedPowerTransferPhase);
            if (replacedPowerTransferPhase == 0)
                QIHelper.Custom_SelectedRpModeVal = ModeFieldValues._0;
            else if (replacedPowerTransferPhase == 1)
                QIHelper.Custom_SelectedRpModeVal = ModeFieldValues.Mode_1;
            else if (replacedPowerTransferPhase == 2)
                QIHelper.Custom_SelectedRpModeVal = ModeFieldValues.Mode_2;
            else if (replacedPowerTransferPhase == 4)
                QIHelper.Custom_SelectedRpModeVal = ModeFieldValues.Mode_4;
            HelperMethods helperMethods = new HelperMethods();
            bool isBSUTCheck = false;
            // Disabling the calibration phase also marks it as completed in QIHelper. Enabling it
            // only clears the disable flag and makes no controller call.
            bool IsEnableCalibrationPhase = phaseSettingVal.CalibrationPhaseSetting.EnableCalibrationPhase;
            if (IsEnableCalibrationPhase == false)
            {
                ControllerHelper.C3Controller.Custom_CalibrationPhase_EnableDisable(false);
                QIHelper.DisCalibphaseinExermodeboolena = true;
                QIHelper.IsCalibrationPhaseCompleted = true;
            }
            else
                QIHelper.DisCalibphaseinExermodeboolena = false;

            if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP3)
                FWAppObj.FWHost.ShowMessage("Note: Place 1.5mm spacer between BSUT and the connected coil if Non FOD test case is configured.");

            // Settings are pushed only when something differs from the defaults. A value equal to
            // its default is not sent.
            if (!defaultVal.Equals(phaseSettingVal))
            {
                // The EPP-only block depends on the profile derived from the coil, not on
                // QIHelper._dutProfile. A BPP coil skips all calibration timer, load, retry and
                // negotiation settings here.
                if (helperMethods.GetDUTProfilebasedonCoil(QIHelper.SelectedcoilTypeinFW) == DutProfile.EPP_15W)
                {
                    double confingMode1Timer;
                    double.TryParse(phaseSettingVal.CalibrationPhaseSetting.ConfigureRpMode1Timer, out confingMode1Timer);
                    double confingMode4Timer;
                    double.TryParse(phaseSettingVal.CalibrationPhaseSetting.ConfigureRpMode4Timer, out confingMode4Timer);
                    double ceTimerVal;
                    double.TryParse(phaseSettingVal.CalibrationPhaseSetting.ConfigureCeTimer, out ceTimerVal);
                    bool IsCETimer = false;
                    // Timer values are compared as text against the defaults, so "100.0" counts as
                    // a change even though it equals 100.
                    if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                        IsCETimer = phaseSettingVal.CalibrationPhaseSetting.ConfigureCeTimer != "100"? true: false;
                    else
                        IsCETimer = phaseSettingVal.CalibrationPhaseSetting.ConfigureCeTimer != "150" ? true : false;
                    bool IsMode1 = phaseSettingVal.CalibrationPhaseSetting.ConfigureRpMode1Timer != "500" ? true : false;
                    bool IsMode4 = phaseSettingVal.CalibrationPhaseSetting.ConfigureRpMode4Timer != "2000" ? true : false;
                    if ((IsCETimer || IsMode1 || IsMode4))
                    {
                        if (IsCETimer)
                        {
                            // With a changed CE timer, the first argument is 4 and the CE value
                            // goes into two slots. Without one, the first argument is 2 and the CE
                            // slots are 0. Both forms pass the two RP mode timers.
                            ControllerHelper.C3Controller.CalibrationconfigurableTimer(4, true, true, false, IsMode1, IsMode4, false, false, ceTimerVal, ceTimerVal, 0, confingMode1Timer, confingMode4Timer);
                        }
                        else
                        {
                            ControllerHelper.C3Controller.CalibrationconfigurableTimer(2, false, false, false, IsMode1, IsMode4, false, false, 0, 0, 0, confingMode1Timer, confingMode4Timer);
                        }
                    }

                    double lightValue;
                    double.TryParse(phaseSettingVal.CalibrationPhaseSetting.LightLoad, out lightValue);
                    double fulValue;
                    double.TryParse(phaseSettingVal.CalibrationPhaseSetting.FullLoad, out fulValue);
                    string defaultLightValue, defaultFullValue;
                    helperMethods.GetDefault_Light_Full_LoadValues(QIHelper.SelectedcoilTypeinFW, out defaultLightValue, out defaultFullValue);
                    // The loads are compared as text after parsing, so "8.70" parses to 8.7 and no
                    // longer matches a default of "8.70".
                    if (lightValue.ToString() != defaultLightValue || fulValue.ToString() != defaultFullValue)
                    {
                        ControllerHelper.C3Controller.CustomFixedLoadHandling(true);
                        if(lightValue.ToString() != defaultLightValue)
                        {
                            // The light load is sent in milli-units in resistance mode and stored
                            // in the same milli-units, so 8 becomes 8000.
                            ControllerHelper.C3Controller.SetEload((int)((double)(lightValue) * 1000), Eload.Eload_0, EloadMode.RESISTANCE);
                            QIHelper.CustomLightLoadValue = (double)(lightValue) * 1000;
                        }
                        if(fulValue.ToString() != defaultFullValue)
                            ControllerHelper.C3Controller.FullLoadResistance(true ,(int)((double)(fulValue) * 1000));
                    }

                    double retries;
                    double.TryParse(phaseSettingVal.CalibrationPhaseSetting.CalibrationPhaseRetries, out retries);
                    // Unlike the timers, retries are compared as numbers. An empty or non-numeric
                    // value parses to 0, which differs from 20 and is sent as a retry count of 0.
                    if (retries != 20)
                        ControllerHelper.C3Controller.Custom_RPModeRetryCount((int)retries);

                    int packetretryCount;
                    int.TryParse(phaseSettingVal.NegotiationPhaseSetting.PacketRetryCount, out packetretryCount);
                    // The same parse rule applies: a non-numeric count becomes 0 and is sent
                    // because it differs from the default 2.
                    if (packetretryCount != 2)
                        ControllerHelper.C3Controller.Custom_ResponseRetryCount(packetretryCount);
                    double timeoutRetry;
                    double.TryParse(phaseSettingVal.NegotiationPhaseSetting.TRetry, out timeoutRetry);
                    // A changed negotiation T_retry is applied to the negotiation response timeout
                    // and marks that timer as set, so the ID retry below is not applied on top of
                    // it.
                    if (timeoutRetry != 60)
                    {
                        ControllerHelper.C3Controller.PacketTimerConfiguration(Packet_Timers.NegotiationPhase_Wait_ResTimeOut, true, timeoutRetry);
                        isBSUTCheck = true;
                    }
                        

                    bool forceNegotiationPhase = phaseSettingVal.NegotiationPhaseSetting.ForceNegotiationPhase;
                    // Force negotiation selects the EPP power profile with both flags true. The
                    // flag being false makes no call.
                    if (forceNegotiationPhase)
                        ControllerHelper.C3Controller.UpdatepowerProfile(true, true);
                   
                    bool negotiationPowerEqualPotentialPower = phaseSettingVal.NegotiationPhaseSetting.GuaranteedPowerEqualToPotentialPower;
                    if(negotiationPowerEqualPotentialPower)
                        ControllerHelper.C3Controller.negotiateGuarenteedPowerbasedonPotentialPower(negotiationPowerEqualPotentialPower);
                    
                    

                }

                // The ID retry applies to every profile, while isBSUTCheck can only be set inside
                // the EPP block above.
                double idRetry;
                double.TryParse(phaseSettingVal.IdPhaseSetting.TRetryIDPhase, out idRetry);
                // The ID retry is applied through the negotiation response timer, and only when
                // the negotiation T_retry did not already set it.
                if (idRetry != 60 && !isBSUTCheck)
                {
                    ControllerHelper.C3Controller.PacketTimerConfiguration(Packet_Timers.NegotiationPhase_Wait_ResTimeOut, true, idRetry);
                }

                // Forcing Received Power is sent only for EPP coils, and always with mode 4.
                if (phaseSettingVal.PowerTransferPhaseSetting.ForceReceivedPower)
                   if( helperMethods.GetDUTProfilebasedonCoil(QIHelper.SelectedcoilTypeinFW) == DutProfile.EPP_15W)
                    ControllerHelper.C3Controller.ForceRPPMode(true, (int)ModeFieldValues.Mode_4);

                double controlErrorVal;
                double.TryParse(phaseSettingVal.PowerTransferPhaseSetting.TControl, out controlErrorVal);
                // T_Control is compared numerically with 25, and a non-numeric value parses to 0
                // and is sent as a timeout of 0.
                if (controlErrorVal != 25)
                    ControllerHelper.C3Controller.PacketTimerConfiguration(Packet_Timers.PTphase_ControlError_Timeout, true, controlErrorVal);
               
                int replacedPowerTransferMode;
                int.TryParse(phaseSettingVal.PowerTransferPhaseSetting.SelectedRPIndex, out replacedPowerTransferMode);
                int RpPosition;
                int.TryParse(phaseSettingVal.PowerTransferPhaseSetting.RP_Position, out RpPosition);
                // The same SelectedRPIndex parsed earlier is used again here. Any nonzero value,
                // including 3, replaces the RP packet at RP_Position, but only for EPP coils.
                if (replacedPowerTransferMode != (int)ModeFieldValues._0)
                {
                    if (helperMethods.GetDUTProfilebasedonCoil(QIHelper.SelectedcoilTypeinFW) == DutProfile.EPP_15W)
                        ControllerHelper.C3Controller.ReplaceRPpacket(1, replacedPowerTransferMode, RpPosition);
                }
                    

                int ReceivedPowerOffset;
                int.TryParse(phaseSettingVal.PowerTransferPhaseSetting.ReceivedPowerOffset, out ReceivedPowerOffset);
                bool isMultiRange;
                string offset1, offset2;
                // The helper returns the coil's default offset as text and reports whether the
                // coil uses three offset ranges.
                string ReceivedPowerOffsetOld = helperMethods.GetDefault_RPOffsetvalues(QIHelper.SelectedcoilTypeinFW, out isMultiRange, out offset1, out offset2);
                // The offsets are sent when any of the three differs from the coil default.
                if(ReceivedPowerOffsetOld != ReceivedPowerOffset.ToString() || phaseSettingVal.PowerTransferPhaseSetting.ReceivedPowerOffset1 != offset1 || phaseSettingVal.PowerTransferPhaseSetting.ReceivedPowerOffset2 != offset2)
                {
                    if (!isMultiRange)
                    {
                        // The sign decides the first flag, while the value keeps its sign: -50 is
                        // sent as true with -50, and 30 as false with 30.
                        if (ReceivedPowerOffset < 0)
                            ControllerHelper.C3Controller.ConfigureReceivedPowerOffsetVal(true, ReceivedPowerOffset, true);

                        else
                            ControllerHelper.C3Controller.ConfigureReceivedPowerOffsetVal(false, ReceivedPowerOffset, true);
                    }

                    else
                    {
                        // For Coil_17 on version 1.2, all three ranges take the single offset.
                        if(QIHelper.CustomVer == CustomModeVersion.V_1_2_4 && QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP3)
                        {
                            // The single offset overwrites both extra offsets on the request model
                            // before the three values are converted.
                            phaseSettingVal.PowerTransferPhaseSetting.ReceivedPowerOffset1 = phaseSettingVal.PowerTransferPhaseSetting.ReceivedPowerOffset;
                            phaseSettingVal.PowerTransferPhaseSetting.ReceivedPowerOffset2 = phaseSettingVal.PowerTransferPhaseSetting.ReceivedPowerOffset;
                        }
                        
                         // Non-numeric offsets throw here.
                         ControllerHelper.C3Controller.rPMultiRangeOffset(true, new List<int>() { Convert.ToInt32(phaseSettingVal.PowerTransferPhaseSetting.ReceivedPowerOffset), Convert.ToInt32(phaseSettingVal.PowerTransferPhaseSetting.ReceivedPowerOffset1), Convert.ToInt32(phaseSettingVal.PowerTransferPhaseSetting.ReceivedPowerOffset2) }, new List<double>() { 0,0,0});
                    }
                      
                }
    
            }
        }

        [HttpGet("GetDefaultPhaseSettings")]
        public PhaseSettings GetDefaultPhaseSettings()
        {
            // These defaults are the values PutPhaseSetting compares against, as text or numbers,
            // to decide what to send. Light load, full load and RP offsets come from HelperMethods
            // for the current coil.
            PhaseSettings defaultPhaseSetting = new PhaseSettings();
            HelperMethods helperMethods = new HelperMethods();
            defaultPhaseSetting.IdPhaseSetting.TRetryIDPhase = "60";

            defaultPhaseSetting.NegotiationPhaseSetting.ForceNegotiationPhase = false;
            defaultPhaseSetting.NegotiationPhaseSetting.DisableNegotiationPhase = false;
            defaultPhaseSetting.NegotiationPhaseSetting.PacketRetryCount = "2";
            defaultPhaseSetting.NegotiationPhaseSetting.TRetry = "60";

            defaultPhaseSetting.CalibrationPhaseSetting.EnableCalibrationPhase = true;
            defaultPhaseSetting.CalibrationPhaseSetting.CalibrationPhaseRetries = "20";
            string lightLoad, fullLoad;
            helperMethods.GetDefault_Light_Full_LoadValues(QIHelper.SelectedcoilTypeinFW, out lightLoad, out fullLoad);
            defaultPhaseSetting.CalibrationPhaseSetting.LightLoad = lightLoad;
            defaultPhaseSetting.CalibrationPhaseSetting.FullLoad = fullLoad;
            // The CE timer default depends on the version: "100" for V_1_2_4 and "150" otherwise.
            // PutPhaseSetting uses the same split.
            if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                defaultPhaseSetting.CalibrationPhaseSetting.ConfigureCeTimer = "100"; 
            else
                defaultPhaseSetting.CalibrationPhaseSetting.ConfigureCeTimer = "150";
            defaultPhaseSetting.CalibrationPhaseSetting.ConfigureRpMode1Timer = "500";
            defaultPhaseSetting.CalibrationPhaseSetting.ConfigureRpMode4Timer = "2000"; 

            defaultPhaseSetting.PowerTransferPhaseSetting.ForceReceivedPower = false;
            defaultPhaseSetting.PowerTransferPhaseSetting.ControlErrorInvert = false;
            defaultPhaseSetting.PowerTransferPhaseSetting.TControl = "25";
            bool isMultiRange;
            string offset1, offset2;
            defaultPhaseSetting.PowerTransferPhaseSetting.ReceivedPowerOffset = helperMethods.GetDefault_RPOffsetvalues(QIHelper.SelectedcoilTypeinFW, out isMultiRange, out offset1, out offset2);
            defaultPhaseSetting.PowerTransferPhaseSetting.ReceivedPowerOffset1 = offset1;
            defaultPhaseSetting.PowerTransferPhaseSetting.ReceivedPowerOffset2 = offset2; 
            defaultPhaseSetting.PowerTransferPhaseSetting.Replaced_RPMode = new List<string>() { "Mode 0", "Mode 1", "Mode 2", "Mode 3", "Mode 4", "Mode 5", "Mode 6", "Mode 7"};
            defaultPhaseSetting.PowerTransferPhaseSetting.RP_Position = "0";
            // "0" for SelectedRPIndex means mode _0 in PutPhaseSetting, so no RP packet
            // replacement is requested by default.
            defaultPhaseSetting.PowerTransferPhaseSetting.SelectedRPIndex = "0";

            return defaultPhaseSetting;
        }

        [HttpGet("GetFetchCoilQ")]
        public int GetFetchCoilQ()
        {
            // Coils not listed keep the value 20.
            int q = 20;
            if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1B)
            q = 141;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1F)
            q = 156;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1A)
            q = 165;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_7)
            q = 149;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1C)
            q = 126;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP3)
            q = 132;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP4)
            q = 40;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_THERMAL_15W)
            q = 106;
            return q;
        }

        [HttpGet("GetFetchCoilRf")]
        public int GetFetchCoilRf()
        {
            // Coils not listed keep the value 108.
            int Rf = 108;
            if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1B)
            Rf = 105;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_1F)
            Rf = 111;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1A)
            Rf = 104;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_7)
            Rf = 128;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP1C)
            Rf = 93;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP3)
            Rf = 127;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_MP4)
            Rf = 115;
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.TPR_THERMAL_15W)
            Rf = 110;
            return Rf;
        }

        [HttpPut("PutSelectedQiSpecMode/{IsCustom_1_3Enabled}")]
        public void PutSelectedQiSpecMode(bool IsCustom_1_3Enabled)
        {
            // CustomVer and QIAppmode are always set together. Most default getters and
            // GetDefaultQiPackets branch on CustomVer, so this should be called before them.
            if (IsCustom_1_3Enabled)
            {
                QIHelper.CustomVer = CustomModeVersion.V_1_3;
                QIHelper.QIAppmode = QIAppMode.V_1_3;
            }
            else
            {
                QIHelper.CustomVer = CustomModeVersion.V_1_2_4;
                QIHelper.QIAppmode = QIAppMode.V_1_2_4;
            }
            // The controller is told about the version only while the Ethernet link is idle, the
            // same condition GetDefaultQiPackets uses before clearing the scope trigger.
            if(FWAppObj.FWHost.EthernetConnectionStatus == EthernetConnectionState.Idle)
            {
                ControllerHelper.C3Controller.SetCustomModeVersion(QIHelper.CustomVer);
            }
        }

        [HttpGet("GetJsonFileVersionInfo")]
        public List<string> GetJsonFileVersionInfo()
        {
            List<string> stringList = new List<string>();
            stringList.Add("1.0.0.2"); 
            stringList.Add("2.0.0.1");
            return stringList;
        }

        [HttpPut("PutControllErrorInvert")]
        public void PutControllErrorInvert()
        {
            // Each call sends the invert request with true.
            ControllerHelper.C3Controller.Invert_ControlError_Pkt(true);
        }

        [HttpPut("PutAutoCoilDetection/{isAutoCoilDetectionEnabled}")]
        public void PutAutoCoilDetection(bool isAutoCoilDetectionEnabled)
        {
            // PutQiPacketInformation reads this flag and, when it is set, reads the connected coil
            // type before building packets.
            QIHelper.IsAutoCoilDetectionEnabled = isAutoCoilDetectionEnabled;
        }

        [HttpPut("PutCustomMode/{IsCustomMode}")]
        public void PutCustomMode(bool IsCustomMode)
        {
            // True enters custom mode and false enters CTS mode. No QIHelper state is changed
            // here.
            if(IsCustomMode)
                ControllerHelper.C3Controller.SetTester_CustomMode();
            else
                ControllerHelper.C3Controller.SetTester_CTS_Mode();
        }

        #region Test cases on the Operator window

        private void Run_5_4_10_TestCase()
        {
            // The earlier test case is cleared and QF is set to 20 for this case. Stop_5_4_10
            // restores it.
            ControllerHelper.C3Controller.ClearPrevTestCase();
            ControllerHelper.C3Controller.UserDef_QFValue(false, 20);
            // The start call, the two interaction steps and the wait run in order on the request
            // thread, so the HTTP request does not complete until waitforvalidMsgs_5_4_10 returns.
            ControllerHelper.C2Engine.objtesterComm.StartTestCase(40, 1, CoilType.TPR_MP1B, true);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.VerifyPowerTransferPhase, CoilType.TPR_MP1B, false, true);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.FOD_Handling, CoilType.TPR_MP1B, false, false);
            // The wait uses a 1 second initial delay, the estimate from QITimingParameters, and
            // the current firmware message count as the index from which new assertions are read.
            waitforvalidMsgs_5_4_10(1, ControllerHelper.C2Engine.objtesterComm.QITimingParameters._5_MinutesDelay, ControllerHelper.C2Engine.objtesterComm.iFWmsupdateCount);
        }

        private void Stop_5_4_10_TestCase()
        {
            ControllerHelper.C3Controller.UserDef_QFValue(true, 20);
            ControllerHelper.C3Controller.SetTester_CustomMode();
        }

        private void Run_5_4_11_2_TestCase()
        {
            // The two TC_5_4_11 cases differ only in the second argument, 1 here and 2 in the next
            // method, and both return right after the interaction calls without the message wait.
            ControllerHelper.C2Engine.objtesterComm.StartTestCase(41, 1, CoilType.TPR_MP1A, true, true);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.VerifyPowerTransferPhase, CoilType.TPR_MP1A, false, true);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.FOD_Handling, CoilType.TPR_MP1A, false, false);
        }

        private void Run_5_4_11_3_TestCase()
        {
            ControllerHelper.C2Engine.objtesterComm.StartTestCase(41, 2, CoilType.TPR_MP1A, true, true);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.VerifyPowerTransferPhase, CoilType.TPR_MP1A, false, true);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.FOD_Handling, CoilType.TPR_MP1A, false, false);
        }

        /// <summary>
        /// Returns false on every path. It waits until the timer elapses, the skip flag is set, or
        /// a TestControlStart assertion arrives, and it shows a popup once when the 820 Ω load is
        /// seen.
        /// </summary>
        private bool waitforvalidMsgs_5_4_10(int iInitTimeoutSecs, int iEstTimeSecs, int iPrevIndex = 0, StatusMessage statusmsgdatalst = null)
        {
            bool bSucc = false;
            try
            {
                int icontinue = 1, otimer = 0, t = 1000;
                // Assertion messages are read from iPrevIndex onward, so only messages newer than
                // the starting count are searched.
                List<AssersionMsg> assertionMsgs = ControllerHelper.C2Engine.objtesterComm.GetupdatedAssertionmsgs(iPrevIndex);
                /* initial wait time - allow defualt messages and packet fields to update */
                ControllerHelper.C2Engine.objtesterComm.WaitFor(iInitTimeoutSecs * t, assertionMsgs, true, 0, statusmsgdatalst, true);

                /* Start timer to end testcase*/
                int testDoneflag = 0;
                // The timer runs for the estimated time minus the initial wait, in ms.
                System.Timers.Timer aTimer = new System.Timers.Timer((iEstTimeSecs - iInitTimeoutSecs) * t);
                // AutoReset false makes the timer fire once. Its Elapsed handler runs on a
                // thread-pool thread and sets testDoneflag, which the loop below polls about every
                // 100 ms. For example, an estimate of 60 s with a 1 s initial wait gives a 59000
                // ms timer. An estimate not above the initial wait gives a non-positive interval,
                // which the Timer constructor rejects, and the catch then logs it.
                aTimer.AutoReset = false;
                aTimer.Elapsed += (s, args) => { testDoneflag = 1; };
                aTimer.Start();
                bool IswaitforSendingEvent = false;
                bool IsEnterend500OhmsCondition = false;
                /* Checking timer flag true to end the test case*/
                while (testDoneflag == 0)
                {
                    // A skip request ends the wait at the next poll, without any user event.
                    if (ControllerHelper.TestCaseSkip)
                    {
                        break;
                    }
                    ControllerHelper.C2Engine.objtesterComm.WaitFor(100, assertionMsgs, true, 0, null, true);
                    // The list is read again from the same starting index on each pass, so every
                    // search covers all messages since the wait began.
                    assertionMsgs = ControllerHelper.C2Engine.objtesterComm.GetupdatedAssertionmsgs(iPrevIndex);
                    AssersionMsg asswaitforusersend = assertionMsgs.Find(x => x.testAction == TestAction.TestControlStart);
                    AssersionMsg ass500OhmsCondition = assertionMsgs.Find(x => x.EloadValue == 820);
                    if (IswaitforSendingEvent == false && asswaitforusersend != null)
                    {
                        IswaitforSendingEvent = true;
                        ControllerHelper.C3Controller.TestControlUserEventhandled();
                        // A user send event ends the wait early.
                        break;
                    }
                    // The 820 load popup is shown once per wait, and the user event is
                    // acknowledged only when the dialog returns OK.
                    if (IsEnterend500OhmsCondition == false && ass500OhmsCondition != null)
                    {
                        IsEnterend500OhmsCondition = true;
                        FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Information, "Enterend block of sending 82 04 after receiving 820 ohms");
                        DialogResult dr = FWAppObj.FWHost.ShowMessage("After completion of 820Ohms load Click OK \n To Maximize the rectified voltage by adjusting the position of coil on the Interface Surface of the BSUT.", ModuleHelper.AppName);
                        if(dr == DialogResult.OK)
                        {
                            ControllerHelper.C3Controller.TestControlUserEventhandled();
                            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Information, "Event handled for SW Popup of 820Ohms");
                        }
                    }
                }
                /* test done */
            }
            catch (Exception E)
            {
                bSucc = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PD_TesterCommCfg -> waitforvalidMsgs()" + E);
            }
            return bSucc;
        }

        private void Run_6_2_18_TestCase()
        {
            // Only this V_1_3 case clears the previous test case first. A 500 wait separates the
            // two interaction steps in every V_1_3 case.
            ControllerHelper.C3Controller.ClearPrevTestCase();
            ControllerHelper.C2Engine.objtesterComm.StartTestCase_V_1_3(18, CoilType.TPR_1E, SectionID._1_3_6_8_6_3_3_5_2, false, true);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.VerifyPowerTransferPhase, CoilType.TPR_1E, false, true);
            ControllerHelper.C2Engine.objtesterComm.WaitFor(500, null, false);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.FOD_Handling, CoilType.TPR_1E, false, true);
            // TC_6_2_18 and TC_6_2_19 are the only V_1_3 cases that end with the message wait. The
            // others return right after FOD handling.
            waitforvalidMsgs_5_4_10(1, ControllerHelper.C2Engine.objtesterComm.QITimingParameters._5_MinutesDelay, ControllerHelper.C2Engine.objtesterComm.iFWmsupdateCount);
        }

        private void Run_6_2_19_TestCase()
        {
            ControllerHelper.C2Engine.objtesterComm.StartTestCase_V_1_3(19, CoilType.TPR_MP1B, SectionID._1_3_6_8_6_3_3_5_2, true, true);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.VerifyPowerTransferPhase, CoilType.TPR_MP1B, false, true);
            ControllerHelper.C2Engine.objtesterComm.WaitFor(500, null, false);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.FOD_Handling, CoilType.TPR_MP1B, false, true);
            waitforvalidMsgs_5_4_10(1, ControllerHelper.C2Engine.objtesterComm.QITimingParameters._5_MinutesDelay, ControllerHelper.C2Engine.objtesterComm.iFWmsupdateCount);
        }

        private void Run_6_2_20_TestCase()
        {
            ControllerHelper.C2Engine.objtesterComm.StartTestCase_V_1_3(20, CoilType.TPR_1E, SectionID._1_3_6_8_6_3_3_5_2, false, true);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.VerifyPowerTransferPhase, CoilType.TPR_1E, false, true);
            ControllerHelper.C2Engine.objtesterComm.WaitFor(500, null, false);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.FOD_Handling, CoilType.TPR_1E, false, true);
        }
        private void Run_6_2_21_1_TestCase()
        {
            ControllerHelper.C2Engine.objtesterComm.StartTestCase_V_1_3(21, CoilType.TPR_MP1A, SectionID._1_3_6_8_6_3_3_5_2, true, true);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.VerifyPowerTransferPhase, CoilType.TPR_MP1A, false, true);
            ControllerHelper.C2Engine.objtesterComm.WaitFor(500, null, false);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.FOD_Handling, CoilType.TPR_MP1A, false, true);
        }
        private void Run_6_2_21_2_TestCase()
        {
            // From TC_6_2_21(2) on, the first argument is one above the case's own number: 22
            // here, then 23, 24 and 25 for TC_6_2_22 to TC_6_2_24.
            ControllerHelper.C2Engine.objtesterComm.StartTestCase_V_1_3(22, CoilType.TPR_MP1A, SectionID._1_3_6_8_6_3_3_5_2, true, true);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.VerifyPowerTransferPhase, CoilType.TPR_MP1A, false, true);
            ControllerHelper.C2Engine.objtesterComm.WaitFor(500, null, false);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.FOD_Handling, CoilType.TPR_MP1A, false, true);
        }
        private void Run_6_2_22_TestCase()
        {
            ControllerHelper.C2Engine.objtesterComm.StartTestCase_V_1_3(23, CoilType.TPR_1B, SectionID._1_3_6_8_6_3_3_5_2, false, true);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.VerifyPowerTransferPhase, CoilType.TPR_MP1A, false, true);
            ControllerHelper.C2Engine.objtesterComm.WaitFor(500, null, false);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.FOD_Handling, CoilType.TPR_MP1A, false, true);
        }
        private void Run_6_2_23_TestCase()
        {
            ControllerHelper.C2Engine.objtesterComm.StartTestCase_V_1_3(24, CoilType.TPR_1F, SectionID._1_3_6_8_6_3_3_5_2, false, true);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.VerifyPowerTransferPhase, CoilType.TPR_1F, false, true);
            ControllerHelper.C2Engine.objtesterComm.WaitFor(500, null, false);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.FOD_Handling, CoilType.TPR_1F, false, true);
        }
        private void Run_6_2_24_TestCase()
        {
            ControllerHelper.C2Engine.objtesterComm.StartTestCase_V_1_3(25, CoilType.TPR_MP1B, SectionID._1_3_6_8_6_3_3_5_2, false, true);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.VerifyPowerTransferPhase, CoilType.TPR_MP1B, false, true);
            ControllerHelper.C2Engine.objtesterComm.WaitFor(500, null, false);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.FOD_Handling, CoilType.TPR_MP1B, false, true);
        }
        private void Run_8_4_17_TestCase()
        {
            ControllerHelper.C2Engine.objtesterComm.StartTestCase_V_1_3(17, CoilType.TPR_1F, SectionID._8_4_12_17_Sample_FOD_Removal_Recovery, false, true);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.VerifyPowerTransferPhase, CoilType.TPR_1F, false, true);
            ControllerHelper.C2Engine.objtesterComm.WaitFor(500, null, false);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.FOD_Handling, CoilType.TPR_1F, false, true);
        }

        private void SetTesterCTStoCustomMode()
        {
            // Used when stopping every listed case except TC_5_4_10, whose stop routine also
            // restores the QF value before entering custom mode.
            ControllerHelper.C3Controller.SetTester_CustomMode();
        }
        #endregion
    }
}
