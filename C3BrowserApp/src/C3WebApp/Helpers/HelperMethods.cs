/*
 * Turns per-field packet settings into payload bytes and XOR checksums, numbers repeated packet
 * types, builds default field lists and packet sequences per coil type and protocol version, and
 * corrects captured power transfer timestamps. GetPayLoadByteArray is the center:
 * UpdateChecksumValue calls it for every packet of every phase, and the Update...Payload builders
 * make the field lists it reads. Enum ids, display strings, combo indexes and isValid flags must
 * therefore agree on both sides. Results depend on static QIHelper state read at call time, and
 * payload building writes some values back to QIHelper and ModuleHelper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using C3BrowserApp.Models;
using TeldeVio;
using TelroTra;
using AppFrameWork;
using QiDataModel;
using Microsoft.AspNetCore.Http;
using System.Timers;
using PacketModuleLib;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.Toolkit.Uwp.Notifications;
using System.Windows.Forms;

namespace C3WebApp.Helpers
{
    /// <summary>
    /// The class holds no fields of its own. Every piece of state it reads or changes is a static
    /// member of QIHelper, ModuleHelper, FWAppObj or ControllerHelper, so any instance behaves like
    /// any other, and the same call can give a different result once that shared state changes
    /// between calls.
    /// </summary>
    public class HelperMethods
    {
        /// <summary>
        /// Nothing is set up here, so an instance can be created wherever one is needed, with no
        /// initialization order to respect.
        /// </summary>
        public HelperMethods()
        {
            
        }
        /// <summary>
        /// Builds the payload byte array of the given packet from its selected field values
        /// </summary>
        public byte[] GetPayLoadByteArray(QiPacketInfoModel qiPacketInfo)
        {
            // The result stays empty when the type has no branch, when no field matches, or when a
            // conversion throws; in that last case the exception is logged and the partial result
            // is returned.
            byte[] retArray = new byte[0];           
            // One try covers every branch below. A malformed number string, a Substring past the
            // end of a label, or an index past the end of a list is caught and logged. The method
            // then returns whatever retArray held at that moment, which may be a payload built
            // from the earlier fields only.
            try
            {
                // The branch is chosen from msgType alone. For controller phase packets,
                // UpdateRepMsgIndex fills this property from the PacketStrength label, so it must
                // be set before this method runs. A type with no branch below falls through every
                // test and leaves the empty array.
                MsgType payLoadMsgType = qiPacketInfo.msgType;

                if (payLoadMsgType == MsgType.Identification)
                {
                    // A new builder is made on each call. ClearPayloadData is called on it after
                    // the loop, once its bytes have already been copied into retArray.
                    IdentificationPacket idPacket = new IdentificationPacket();

                    // An empty field list skips this loop. retArray then keeps its empty value,
                    // and only the header byte later goes into the checksum.
                    for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                    {
                        // Fields are matched by FieldEnumName, so the list order does not matter.
                        // Every field is set on the same builder, and the payload is read back
                        // after each one.
                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)IdentificationField.MinorVersion)
                            idPacket.Add_B0_MinorVersion_ID(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));

                        // The major version is parsed as hex. The default "1" from
                        // UpdatePayloadData gives 1, and "A" would give 10.
                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)IdentificationField.MajorVersion)
                            idPacket.Add_B0_MajorVersion_ID(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));

                        // The manufacturer code is parsed in base 16, so the default "010E"
                        // becomes 0x010E, which is 270.
                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)IdentificationField.ManufactureCode)
                        {
                            idPacket.Add_B1_B2_ManufactureCode_ID(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));
                        }

                        // Unlike the other identification fields, Ext is parsed as decimal, so
                        // only plain digits such as "0" or "1" are accepted. A hex letter throws,
                        // and the catch ends the build.
                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)IdentificationField.Ext)
                            idPacket.Add_B3_Bit7_Ext_ID(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)IdentificationField.BasicDeviceIdentifier)
                        {
                            // The identifier is kept in a shared ModuleHelper field as well as in
                            // the payload, so other code sees the last one built.
                            ModuleHelper.BdiValue = Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue , 16);
                            // The stored ModuleHelper value is passed on instead of parsing the
                            // text again, so within this call the shared value and the payload
                            // hold the same number.
                            idPacket.Add_B3_to_B6_BasicDeviceIdentifier_ID(ModuleHelper.BdiValue);
                        }

                        // retArray is replaced after every field, so its final value is the
                        // payload read after the last field in the list, whichever field that is.
                        retArray = idPacket.GetIdentificationPayload;
                    }

                    //after creating the Byte array data, clear it.
                    idPacket.ClearPayloadData();
                }
                else if (payLoadMsgType == MsgType.Configuration)
                {
                    // Only V_1_2_4 uses the older layout. Every other CustomVer value, V_1_3
                    // included, builds the version 1.3 layout in the else branch.
                    if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                    {
                        ConfigurationPacket configPacket = new ConfigurationPacket();
                        // A field whose enum value, and for reserved fields whose label, matches
                        // none of the checks below is skipped without error and adds nothing.
                        for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                        {
                            // Maximum power is parsed as decimal. The default "10" from
                            // UpdatePayloadData gives 10.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketField.MaximumPowerValue)
                                configPacket.Add_B0_MaximumPower(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            // Several reserved fields share the same enum value. The display
                            // string tells apart which byte or bits they fill, so renaming a label
                            // breaks the match.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketField.Reserved1 && qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldDisplayString == "Reserved (B1:B1)")
                                configPacket.Add_B1_Reserved(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));

                            // Count, Prop, Zero, the two window values, Depth, Pol and Neg are all
                            // parsed as decimal. The three reserved fields in this branch are
                            // parsed as hex.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketField.Count)
                                configPacket.Add_B2_Count(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            // Prop is a single bit with range 0 to 1 in UpdatePayloadData and is
                            // passed as a decimal number.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketField.Prop)
                                configPacket.Add_B2_Prop(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            // This label belongs to the reservedB2_b65 field, which
                            // UpdatePayloadData adds only to the version 1.2 list.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketField.Reserved1 && qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldDisplayString == "Reserved (B2-b6:4)")
                                configPacket.Add_B2_Reserved(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));

                            // This is the ZeroParam field with label "Zero (B2:b3)". In version
                            // 1.2 it is matched by enum alone, because the list holds only one
                            // Zero field.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketField.Zero)
                                configPacket.Add_B2_Zero(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            // The entered milliseconds are passed unchanged, for example "64"
                            // gives 64. This method does not divide by the field's multiplier of 4
                            // that UpdatePayloadData records.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketField.WindowSize)
                                configPacket.Add_B3_WindowSize(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            // The offset is also passed as entered: the default "16" gives 16, and
                            // the version 1.2 zero-window coils give 0.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketField.WindowOffset)
                                configPacket.Add_B3_WindowOffset(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            // This label matches reservedB4_b3_0, the last field of the version
                            // 1.2 list.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketField.Reserved1 && qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldDisplayString == "Reserved (B4-b3:0)")
                                configPacket.Add_B4_Reserved(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));

                            // Depth, Pol and Neg fill byte 4 together with the reserved bits
                            // matched above. Each one is parsed as decimal.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketField.Depth)
                                configPacket.Add_B4_Depth(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketField.Pol)
                                configPacket.Add_B4_Pol(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            // Neg defaults to "1" or "0" depending on the coil in QIHelper when
                            // UpdatePayloadData ran, giving 1 or 0 here.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketField.Neg)
                                configPacket.Add_B4_Neg(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            retArray = configPacket.GetConfigurationPacketPayload;
                        }

                        //after creating the Byte array data, clear it.
                        configPacket.ClearPayloadData();
                    }
                    else
                    {
                        // This builder is used for V_1_3 and for any CustomVer value other than
                        // V_1_2_4.
                        ConfigurationPacketV1_3 configPacketV1_3 = new ConfigurationPacketV1_3();
                        for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                        {
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketversion1_3.B0_00)
                                configPacketV1_3.Add_B0_00(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            // Reference is parsed as decimal. The default "10" from
                            // UpdatePayloadData gives 10.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketversion1_3.Reference)
                                configPacketV1_3.Add_B0_Reference(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            // UpdatePayloadData adds the same "Reserved (B1:B1)" field object to
                            // both version layouts, so that field reaches this check in version
                            // 1.3 too.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketversion1_3.Reserved1 && qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldDisplayString == "Reserved (B1:B1)")
                                configPacketV1_3.Add_B1_Reserved(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));

                            // Two Zero fields share one enum value. The label chooses between bit
                            // 7 and bit 3, matching ZeroB2_b7Param and ZeroParam in
                            // UpdatePayloadData.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketversion1_3.Zero && qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldDisplayString == "Zero (B2:b7)")
                                configPacketV1_3.Add_B2_Zero_bit7(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketversion1_3.Zero && qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldDisplayString == "Zero (B2:b3)")
                                configPacketV1_3.Add_B2_Zero(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            // AI is a single bit defaulting to "0" and is parsed as decimal.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketversion1_3.AI)
                                configPacketV1_3.Add_B2_AI(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            // This reserved bit is parsed as decimal, not hex like the other
                            // reserved fields. For the allowed range of 0 to 1 both bases give the
                            // same number.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketversion1_3.Reserved1 && qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldDisplayString == "Reserved (B2:b5)")
                                configPacketV1_3.Add_B2_Reserved(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            // OB, Count, the window values and the byte 4 fields below are all
                            // read as decimal strings.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketversion1_3.OB)
                                configPacketV1_3.Add_B2_OB(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketversion1_3.Count)
                                configPacketV1_3.Add_B2_Count(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketversion1_3.WindowSize)
                                configPacketV1_3.Add_B3_WindowSize(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            // The window offset keeps the same text as in version 1.2, because
                            // UpdatePayloadData shares this field object between the two layouts.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketversion1_3.WindowOffset)
                                configPacketV1_3.Add_B3_WindowOffset(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketversion1_3.Neg)
                                configPacketV1_3.Add_B4_Neg(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketversion1_3.Pol)
                                configPacketV1_3.Add_B4_Pol(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketversion1_3.Depth)
                                configPacketV1_3.Add_B4_Depth(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            // Buffer size defaults to "7" in UpdatePayloadData, which gives 7, the
                            // top of its range.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketversion1_3.BufferSize)
                                configPacketV1_3.Add_B4_BufferSize(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            // Dup is a single bit defaulting to "0".
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ConfigurationPacketversion1_3.Dup)
                                configPacketV1_3.Add_B4_Dup(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            retArray = configPacketV1_3.GetConfigurationPacketPayload;
                        }

                        //after creating the Byte array data, clear it.
                        configPacketV1_3.ClearPayloadData();
                    }
                }
                else if (payLoadMsgType == MsgType.ReceivedPower)
                {
                    // One builder serves both versions. It is created before the version check, so
                    // ClearPayloadData after the checks runs whichever version applies.
                    _24bitReceivedPowerPacket receivedPowerPacket = new _24bitReceivedPowerPacket();
                    // V_1_2_4 looks for the ReceivedPower field and V_1_3 looks for
                    // EstimatedReceivedPowerValue, the enum Update24BitRpInCalibPhase sets for
                    // each version. With any other CustomVer neither loop runs and the payload
                    // stays empty.
                    if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                    {
                        for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                        {
                            // Mode comes from SelectedComboBoxEntryIndex, not SelectedValue, so
                            // the entry's position is the mode code. Update24BitRpInCalibPhase
                            // lists its entries from 0x00 to 0x04 in order, so index 2 sends 2.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)_24bitReceivedPowerField.Mode)
                                receivedPowerPacket.Add_B0_Mode(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex));

                            // The reserved bits are parsed as hex. The power value below is parsed
                            // as decimal.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)_24bitReceivedPowerField.Reserved)
                                receivedPowerPacket.Add_B0_Reserved(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));

                            // The power value is decimal text, so "300" gives 300. The default "0"
                            // from Update24BitRpInCalibPhase gives 0.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)_24bitReceivedPowerField.ReceivedPower)
                                receivedPowerPacket.Add_B1_B2_EstimatedReceivedPowerValue(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            retArray = receivedPowerPacket.GetReceivedPowerPayload;
                        }
                    }
                    else if (QIHelper.CustomVer == CustomModeVersion.V_1_3)
                    {
                        // This loop follows the same steps as the version 1.2 loop. Only the enum
                        // used to find the power field differs.
                        for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                        {
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)_24bitReceivedPowerField.Mode)
                                receivedPowerPacket.Add_B0_Mode(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex));

                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)_24bitReceivedPowerField.Reserved)
                                receivedPowerPacket.Add_B0_Reserved(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));

                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)_24bitReceivedPowerField.EstimatedReceivedPowerValue)
                                receivedPowerPacket.Add_B1_B2_EstimatedReceivedPowerValue(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));

                            retArray = receivedPowerPacket.GetReceivedPowerPayload;
                        }
                    }
  
                    //after creating the Byte array data, clear it.
                    receivedPowerPacket.ClearPayloadData();
                }
                else if (payLoadMsgType == MsgType.RECEIVED_POWER_PKT_8BIT)
                {
                    // The 8-bit packet has a single field. retArray is assigned only when that
                    // field is found, so a list without it returns empty.
                    _8BitReceivedPowerPacket receivedPowerPacket8 = new _8BitReceivedPowerPacket();
                    for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                    {
                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)_8BitReceivedPowerField.ReceivedPower)
                        {
                            // The value is parsed as decimal.
                            receivedPowerPacket8.Add_B0_EstimatedReceivedPowerValue(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                            retArray = receivedPowerPacket8.GetReceivedPowerPayload;
                        }
                    }

                    //after creating the Byte array data, clear it.
                    receivedPowerPacket8.ClearPayloadData();
                }
                else if (payLoadMsgType == MsgType.CHARGE_STATUS)
                {
                    // Charge status follows the 8-bit received power pattern: one decimal field,
                    // and an empty array when that field is missing.
                    ChargeStatusPacket chargeStatusPacket = new ChargeStatusPacket();
                    for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                    {
                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ChargeStatusField.ChargeStatus)
                        {
                            // The charge status text is parsed as decimal, so a hex letter throws
                            // and the catch ends the build.
                            chargeStatusPacket.Add_B0_ChargeStatusValue(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                            retArray = chargeStatusPacket.GetChargeStatusPayload;
                        }
                    }

                    //after creating the Byte array data, clear it.
                    chargeStatusPacket.ClearPayloadData();
                }
                else if (payLoadMsgType == MsgType.ControlError)
                {
                    // Only the Control Error field is read. The default from UpdatePayloadData has
                    // an empty SelectedValue, so an unedited Control Error packet gets no payload,
                    // and its checksum is the header byte alone.
                    ControlErrorPacket controlErrorPacket = new ControlErrorPacket();
                    for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                    {
                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ControlErrorField.ControlError)
                        {
                            // An empty control error leaves the payload empty instead of letting
                            // Convert throw.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue != "")
                            {
                                // This is read as a signed integer, so negative control errors are
                                // allowed; the field limits are -127 to 128.
                                controlErrorPacket.Add_B0_ControlErrorValue(Convert.ToInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                // retArray is set only after a successful parse. A skipped empty
                                // value therefore leaves the earlier result, which here is the
                                // empty array.
                                retArray = controlErrorPacket.GetControlErrorPacketPayload;
                            }
                        }
                    }

                    //after creating the Byte array data, clear it.
                    controlErrorPacket.ClearPayloadData();
                }
                else if (payLoadMsgType == MsgType.EndPowerTransfer)
                {
                    // The end power transfer code sent is the combo position, so the combo list
                    // given to this field must be in code order.
                    EndPowerTransferPacket endpowerTransferPacket = new EndPowerTransferPacket();
                    for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                    {
                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)EndPowerTransferField.EndPowerTransferCode)
                        {
                            // SelectedComboBoxEntryIndex is text. Convert turns "2" into 2, and a
                            // non-numeric value throws into the catch.
                            endpowerTransferPacket.Add_B0_EndPowerTransferCode(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex));
                            retArray = endpowerTransferPacket.GetEndPowerTransferPacketPayload;
                        }
                    }

                    //after creating the Byte array data, clear it.
                    endpowerTransferPacket.ClearPayloadData();
                }
                else if (payLoadMsgType == MsgType.ExtendedIdentificationPacket)
                {
                    // The builder is created on each call and cleared after the loop.
                    ExtendedIdentificationPacket eXtendedIDPacket = new ExtendedIdentificationPacket();
                    for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                    {
                        // The identifier is read with Convert.ToInt64 in base 16, so up to 16 hex
                        // digits are accepted before the value overflows.
                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)ExtendedIDField.ExtenderDeviceIdentifier)
                        {
                            // The last argument is true only in version 1.3 mode, so the same
                            // identifier can encode differently in each version.
                            eXtendedIDPacket.Add_ExtenderDeviceIdentifier(Convert.ToInt64(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16), (QIHelper.CustomVer == CustomModeVersion.V_1_3 ? true : false));
                            retArray = eXtendedIDPacket.GetExtendedIdentificationPacketPayload;
                        }
                    }

                    //after creating the Byte array data, clear it.
                    eXtendedIDPacket.ClearPayloadData();
                }
                else if (payLoadMsgType == MsgType.SignalStrength)
                {
                    // Signal Strength follows the Control Error pattern. UpdatePayloadData leaves
                    // SelectedValue empty, and an empty value is skipped, so the default packet
                    // has no payload bytes until a value is entered.
                    SignalStrengthPacket signalStrengthPacket = new SignalStrengthPacket();
                    for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                    {
                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SignalStrengthField.SignalStrengthValue)
                        {
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue != "")
                            {
                                // The value is parsed as decimal. UpdatePayloadData gives the
                                // field a range of 0 to 255.
                                signalStrengthPacket.Add_B0_SigalStrengthValue(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                retArray = signalStrengthPacket.GetSignalStrengthPacketPayload;
                            }
                        }
                    }

                    //after creating the Byte array data, clear it.
                    signalStrengthPacket.ClearPayloadData();
                }
                else if (payLoadMsgType == MsgType.FODStatus)
                {
                    // Both versions use the same three builder calls for FOD Status. Only the enum
                    // that finds the first and third fields differs.
                    FOD_StatusPacket fodstatusPAcket = new FOD_StatusPacket();
                    for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                    {
                        // In version 1.2 the first field is Mode; otherwise it is Type. Both are
                        // written into the same B0 type bits.
                        if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                        {
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)FODStatus.Mode)
                            {
                                // Mode comes from the combo index. UpdateFODStatusPayload sets
                                // that index from its first argument, and GetDefaultPackets passes
                                // "0".
                                fodstatusPAcket.Add_B0_Type(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex));
                                retArray = fodstatusPAcket.GetFOD_StatusPacketPayload;
                            }

                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)FODStatus.Reserved)
                            {
                                // Reserved is parsed as hex and the data below as decimal. With
                                // GetDefaultPackets' arguments "0", "0" and "20", the three values
                                // are 0, 0 and 20.
                                fodstatusPAcket.Add_B0_Reserved(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));
                                retArray = fodstatusPAcket.GetFOD_StatusPacketPayload;
                            }

                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)FODStatus.Reference_Quality_Factor_Value)
                            {
                                // In version 1.2 the reference quality factor goes to the same
                                // builder call that version 1.3 uses for its FOD support data.
                                fodstatusPAcket.Add_B1_FODSupportData(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                retArray = fodstatusPAcket.GetFOD_StatusPacketPayload;
                            }
                        }
                        else
                        {
                            // In version 1.3 the Type index comes from UpdateFODStatusPacket_1_3:
                            // "0" for the quality factor entry and "1" for the resonance frequency
                            // entry.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)FODStatus.Type)
                            {
                                fodstatusPAcket.Add_B0_Type(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex));
                                retArray = fodstatusPAcket.GetFOD_StatusPacketPayload;
                            }

                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)FODStatus.Reserved)
                            {
                                fodstatusPAcket.Add_B0_Reserved(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));
                                retArray = fodstatusPAcket.GetFOD_StatusPacketPayload;
                            }

                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)FODStatus.FOD_Support_Data)
                            {
                                // The support data is read as decimal. UpdateFODStatusPacket_1_3
                                // fills it from updateCoilQFactor or updateCoilResonenseFreq, so
                                // for example "141" gives 141.
                                fodstatusPAcket.Add_B1_FODSupportData(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                retArray = fodstatusPAcket.GetFOD_StatusPacketPayload;
                            }
                        }
                    }

                    //after creating the Byte array data, clear it.
                    fodstatusPAcket.ClearPayloadData();
                }
                else if (payLoadMsgType == MsgType.GeneralRequest)
                {
                    GeneralRequestPacket generalRequestPacket = new GeneralRequestPacket();
                    for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                    {
                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)GeneralRequestField.Request)
                        {
                            // The request is parsed as hex. GetDefaultPackets passes "30" and
                            // "31", which become 48 and 49, the same bytes
                            // GetNegopacketsforReadcaps writes directly.
                            generalRequestPacket.Add_B0_RequestPowerTransmitterDataPacket(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));
                            retArray = generalRequestPacket.GetGeneralRequestPacketPayload;
                        }
                    }

                    //after creating the Byte array data, clear it.
                    generalRequestPacket.ClearPayloadData();
                }
                else if ((payLoadMsgType == MsgType.WirelessPowerIDPacketMSB) || (payLoadMsgType == MsgType.WirelessPowerIDPacketLSB))
                {
                    // The MSB and LSB identifier types share one builder and one set of fields.
                    WirelessPowerIDPackets wpIDPacket = new WirelessPowerIDPackets();
                    for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                    {
                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)WPIDField.WPIDPower)
                        {
                            // The WPID value is parsed as hex. The CRC below is parsed as decimal.
                            wpIDPacket.Add_B0_B2_WPID(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));
                            retArray = wpIDPacket.GetWPIDPayload;
                        }

                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)WPIDField.WPIDCRC)
                        {
                            wpIDPacket.Add_B3_B4_CRC(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                            retArray = wpIDPacket.GetWPIDPayload;
                        }
                    }

                    //after creating the Byte array data, clear it.
                    wpIDPacket.ClearPayloadData();
                }
                else if (payLoadMsgType == MsgType.SpecificRequest)
                {
                    // Only V_1_3 takes the 1.3 path. V_1_2_4 and any other value use the version
                    // 1.2 rules in the else branch.
                    if (QIHelper.CustomVer == CustomModeVersion.V_1_3)
                    {
                        // This holds the label of the selected Request entry once the Request
                        // field is seen. The blocks below compare it with exact strings, so the
                        // labels in UpdateSpecificRequestPayload_1_3 and these strings must stay
                        // identical.
                        string srqSelectedmessage = "";
                        // This flag is set when index 0 is chosen. The final else below reads it
                        // to decide how an empty parameter is handled.
                        bool isEndNegSelected = false;
                        // The builder is created on each call, so its content covers only this
                        // packet.
                        SpecificRequestV1_3 specificRequestPacket = new SpecificRequestV1_3();
                        for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                        {
                            // The Request field carries the SpecificRequestPacketField.Request
                            // enum in both versions. UpdateSpecificRequestPayload_1_3 sets that
                            // same enum, so this check finds it in the 1.3 list.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestPacketField.Request)
                            {
                                String selectedItemEnumHex = "";
                                string b0_02frmfiledVal = "";
                                // Index 0 is End Negotiation. The flag it sets drives the
                                // empty-parameter handling further down.
                                if (Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex) == 0)
                                    isEndNegSelected = true;
                                // The index is stored as text and parsed again at each comparison.
                                // A non-numeric index throws, and the catch ends the build.
                                if (Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex) > 8)
                                {
                                    // Entries past index 8 are labels such as "Proprietary(0xF1)":
                                    // characters 14 and 15 hold the two hex digits, so the request
                                    // byte becomes 0xF1, not the list index.
                                    selectedItemEnumHex = qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBox.Substring(14, 2);
                                }
                                else if(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex) == 8)
                                {
                                    // Index 8 is the first entry that is not a fixed request in
                                    // this version. Its value is read from the valid
                                    // "Reserved(B0-b7:0)" field, if there is one.
                                    var result = qiPacketInfo.SelectedPacketsPayLoadList.Find(x => x.isValid && x.FieldDisplayString == "Reserved(B0-b7:0)");
                                    // A missing field takes the request byte from the hex digits
                                    // in the label, as for the later entries.
                                    b0_02frmfiledVal = result != null ? result.SelectedValue : Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBox.Substring(14, 2), 16).ToString();
                                }
                                // Indexes 0 to 7 fall to the last else and are sent as the index
                                // itself. UpdateSpecificRequestPayload_1_3 keeps those entries in
                                // code order, so "FSK configuration(0x03)" at index 3 sends 3.
                                if (Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex) > 8 && selectedItemEnumHex != "")
                                {
                                    // For "Proprietary(0xF1)" the two digits "F1" give 241.
                                    uint Reqvalue = Convert.ToUInt32((selectedItemEnumHex), 16);
                                    specificRequestPacket.Add_B0_Request(Reqvalue);
                                }
                                else if(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex) == 8 && b0_02frmfiledVal != "")
                                {
                                    // Here b0_02frmfiledVal is parsed as decimal. A value taken
                                    // from the label was already turned into decimal text, so "F0"
                                    // becomes 240, then the text "240", then 240 again.
                                    specificRequestPacket.Add_B0_Request(Convert.ToUInt32(b0_02frmfiledVal));
                                }
                                else
                                    specificRequestPacket.Add_B0_Request(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex));
                                // retArray is refreshed right after the request byte is added, so
                                // the result includes that byte even if no byte-1 field follows.
                                retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                srqSelectedmessage = qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBox;
                            }

                            // srqSelectedmessage is set only when the Request field is met. Fields
                            // listed before it in the list are matched against an empty label and
                            // fall to the last else.
                            if (srqSelectedmessage == "FSK configuration(0x03)")
                            {
                                // The FSK block picks its reserved field by label.
                                // UpdateSpecificRequestPayload_1_3 has three reserved fields with
                                // the Reserved_b7_0 enum, and for FSK configuration only
                                // "Reserved(B1-b7:3)" is left valid.
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestFieldV1_3.Reserved_b7_0 && qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldDisplayString == "Reserved(B1-b7:3)" && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    specificRequestPacket.Add_B1_FSKParam_Reserved(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                                // Pol and Depth are parsed as decimal. The reserved fields in
                                // these blocks are parsed as hex.
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestFieldV1_3.Pol && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    specificRequestPacket.Add_B1_FSKParam_Pol(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestFieldV1_3.Depth_2bit && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    specificRequestPacket.Add_B1_Depth(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                            }
                            else if (srqSelectedmessage == "Guaranteed Load Power(0x01)")
                            {
                                // No label check is made here. For Guaranteed Load Power only
                                // ReservedB1_b7_b6 is left valid among the three reserved fields,
                                // so the isValid test alone selects it.
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestFieldV1_3.Reserved_b7_0 && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    specificRequestPacket.Add_B1_GP_Reserved(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                                // Requested load power is parsed as decimal. It comes from the
                                // Request_Param passed to UpdateSpecificRequestPayload_1_3.
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestFieldV1_3.RequestedLoadPower && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    specificRequestPacket.Add_B1_RequestedLoadPower(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                                // This runs on every field once Guaranteed Load Power is selected,
                                // and it reads retArray[1]. The payload must already hold at least
                                // two bytes when this line is reached.
                                QIHelper.Guaranteedpower_UI = retArray[1];
                            }
                            else if (srqSelectedmessage == "Recalibration support(0x06)")
                            {
                                // For recalibration only the full-byte "Reserved(B1-b7:0)" field
                                // stays valid, so it is the only reserved field written.
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestFieldV1_3.Reserved_b7_0 && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    specificRequestPacket.Add_B1_Recalib_Reserved(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                            }
                            else if (srqSelectedmessage == "Re-ping delay(0x05)")
                            {
                                // For Re-ping delay the valid reserved field is
                                // "Reserved(B1-b7:6)", and the delay value below is decimal.
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestFieldV1_3.Reserved_b7_0 && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    specificRequestPacket.Add_B1_RePing_Reserved(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestFieldV1_3.Re_ping_Delay_Val && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    specificRequestPacket.Add_B1_Re_ping_Delayval(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                            }
                            else if (srqSelectedmessage == "Reference Power(0x04)")
                            {
                                // Reference Power follows the Re-ping delay pattern: the valid
                                // reserved field plus a decimal new reference power.
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestFieldV1_3.Reserved_b7_0 && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    specificRequestPacket.Add_B1_ReferncePow_Reserved(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestFieldV1_3.New_RefPower && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    specificRequestPacket.Add_B1_RefPower_New_RefPower(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                            }
                            // This if starts a new chain instead of continuing the else-if chain
                            // above. For the labels handled above, the final else below also runs,
                            // but their Parameter field is marked isValid false, so nothing more
                            // is written.
                            if (srqSelectedmessage == "FFSK configuration(0x07)")
                            {
                                // FFSK, like FSK, picks its reserved field by label, but here the
                                // label is "Reserved(B1-b7:6)", the field
                                // UpdateSpecificRequestPayload_1_3 leaves valid for FFSK
                                // configuration.
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestFieldV1_3.Reserved_b7_0 && qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldDisplayString == "Reserved(B1-b7:6)" && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    specificRequestPacket.Add_B1_FFSKParam_Reserved(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                                // NCycles is sent as its combo index, so "512" is 0 and "64" is 3.
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestFieldV1_3.No_Of_Cycles && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    specificRequestPacket.Add_B1_FFSKParam_Ncycles(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestFieldV1_3.Pol && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    specificRequestPacket.Add_B1_FSKParam_Pol(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestFieldV1_3.Depth_2bit && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    specificRequestPacket.Add_B1_Depth(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                            }
                            else if (srqSelectedmessage == "Reserved(0x08-0xEF)")
                            {
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestFieldV1_3.Parameter_1_3 && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    specificRequestPacket.Add_B1_Parameter(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                            }
                            else
                            {
                                // This else is reached for End Negotiation, Received Power
                                // reporting and the proprietary entries. Their lists leave only
                                // the Parameter field valid.
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestFieldV1_3.Parameter_1_3 && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    // With End Negotiation selected, an empty parameter turns on
                                    // the automatic parameter update and sends 0 for now. A typed
                                    // value turns that update off.
                                    if (isEndNegSelected)
                                    {
                                        // Outside End Negotiation an empty parameter goes to
                                        // Convert.ToUInt32, which throws on an empty string, and
                                        // the build stops in the catch.
                                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue == "")
                                        {
                                            QIHelper.Is_EndNeg_Autoupdate_Enabled = true;
                                            specificRequestPacket.Add_B1_Parameter(Convert.ToUInt32(0));
                                        }
                                        else
                                        {
                                            QIHelper.Is_EndNeg_Autoupdate_Enabled = false;
                                            // The typed End Negotiation value is parsed as
                                            // decimal, so GetDefaultPackets' "3" gives 3.
                                            specificRequestPacket.Add_B1_Parameter(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                        }  
                                    }
                                    else
                                        specificRequestPacket.Add_B1_Parameter(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                            }
                        }
                    }
                    else
                    {
                        // This is the version 1.2 path. Its request list in
                        // UpdateSpecificRequestPayload has 23 entries, one fewer than the 1.3
                        // list, so the index thresholds differ from the 1.3 path.
                        string srqSelectedmessage = "";
                        bool isEndNegSelected = false;
                        SpecificRequestPacket specificRequestPacket = new SpecificRequestPacket();
                        for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                        {
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestPacketField.Request)
                            {
                                String selectedItemEnumHex = "";
                                // Index 0 is "End Negotiation(0x00)" in the 1.2 list as well.
                                if (Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex) == 0)
                                    isEndNegSelected = true;
                                // From index 6 onward the request byte comes from the hex digits
                                // inside the label, because the list index no longer equals the
                                // request code. Below 6 the index is written as the request byte.
                                if (Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex) >= 6)
                                {
                                    // For the entry at index 6 the label is "Reserved(0xEF)":
                                    // characters 11 and 12 hold "EF", so the request byte becomes
                                    // 0xEF, not the index 6.
                                    if (Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex) == 6)
                                        selectedItemEnumHex = qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBox.Substring(11, 2);
                                    else selectedItemEnumHex = qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBox.Substring(14, 2);
                                }
                                // Below 6 the index is the request byte: "Maximum Power(0x04)" at
                                // index 4 sends 4, and "Reserved(0x05)" at index 5 sends 5.
                                if (Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex) >= 6 && selectedItemEnumHex != "")
                                {
                                    // For index 7, "Proprietary(0xF0)", characters 14 and 15 are
                                    // "F0", which gives 240.
                                    uint Reqvalue = Convert.ToUInt32((selectedItemEnumHex), 16);
                                    specificRequestPacket.Add_B0_Request(Reqvalue);
                                }
                                else specificRequestPacket.Add_B0_Request(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex));
                                retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                srqSelectedmessage = qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBox;
                            }

                            // Guaranteed Power, FSK parameters and Maximum Power share one block.
                            // Every field check below runs for all three. Which fields are written
                            // depends on the isValid flags UpdateSpecificRequestPayload set for
                            // the chosen request, and the GP_Reserved checks also test the label
                            // so each request uses its own reserved setter.
                            if (srqSelectedmessage == "FSK parameters(0x03)" || srqSelectedmessage == "Maximum Power(0x04)" || srqSelectedmessage == "Guaranteed Power(0x01)")
                            {
                                // The guaranteed power is parsed as decimal. GetDefaultPackets
                                // fills it from Get_SRQ_GPValue, so for example "30" gives 30.
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestPacketField.GuaranteedPowerValue && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    specificRequestPacket.Add_B1_GuranteedPowerValue(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                                // GP_Reserved is shared by several reserved fields in the list.
                                // isValid limits this check to the one valid for Guaranteed Power,
                                // "Reserved(B1-b7:6)" with default "0".
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestFieldReserved.GP_Reserved && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid && srqSelectedmessage == "Guaranteed Power(0x01)")
                                {
                                    specificRequestPacket.Add_B1_GP_Reserved(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                    // Only the GP reserved field for "Guaranteed Power(0x01)"
                                    // copies payload byte 1 into the shared value.
                                    QIHelper.Guaranteedpower_UI = retArray[1];
                                }
                                // Polarity and Depth are valid only in the FSK parameters list.
                                // Both are parsed as decimal.
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestPacketField.Polarity && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    specificRequestPacket.Add_B1_FSKParam_Polarity(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestPacketField.Depth && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    specificRequestPacket.Add_B1_Depth(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                                // For FSK parameters the valid GP_Reserved field is
                                // "Reserved(B1-b7:3)", parsed as hex.
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestFieldReserved.GP_Reserved && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid && srqSelectedmessage == "FSK parameters(0x03)")
                                {
                                    specificRequestPacket.Add_B1_FSKParam_Reserved(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                                // Maximum power is parsed as decimal. GetDefaultPackets fills it
                                // from Get_SRQ_MPValue.
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestPacketField.MaximumPowerValue && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    specificRequestPacket.Add_B1_MaximumPower(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                                // For Maximum Power the valid GP_Reserved field is
                                // "Reserved(B1-b7:6)", parsed as hex and sent through the maximum
                                // power reserved setter.
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestFieldReserved.GP_Reserved && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid && srqSelectedmessage == "Maximum Power(0x04)")
                                {
                                    specificRequestPacket.Add_B1_MP_Reserved(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                            }
                            else
                            {
                                // Every other 1.2 request, such as Received Power Packet Type or
                                // End Negotiation, uses the RequestParam field.
                                // UpdateSpecificRequestPayload leaves that field valid only in its
                                // final else branch.
                                if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)SpecificRequestPacketField.RequestParam && qiPacketInfo.SelectedPacketsPayLoadList[sInd].isValid)
                                {
                                    if (isEndNegSelected)
                                    {
                                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue == "")
                                        {
                                            QIHelper.Is_EndNeg_Autoupdate_Enabled = true;
                                            specificRequestPacket.Add_B1_Parameter(Convert.ToUInt32(0));
                                        }
                                        else
                                        {
                                            QIHelper.Is_EndNeg_Autoupdate_Enabled = false;
                                            // GetDefaultPackets passes "3", or "1" for two coils,
                                            // so its End Negotiation packet takes this branch and
                                            // turns the automatic update off.
                                            specificRequestPacket.Add_B1_Parameter(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                        }
                                    }
                                    else specificRequestPacket.Add_B1_Parameter(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                                    retArray = specificRequestPacket.GetSpecificRequestPacketPayload;
                                }
                            }
                        }

                        //after creating the Byte array data, clear it.
                        specificRequestPacket.ClearPayloadData();
                    }
                }
                else if (payLoadMsgType == MsgType.PowerControlHoldOff)
                {
                    // Hold-off time is one decimal field, with the same rule as the other
                    // single-field packets: an empty array when the field is missing.
                    PowerControlHoldOffPacket pwrControlHoldOffPacket = new PowerControlHoldOffPacket();
                    for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                    {
                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)PowerControlHOldOffField.PowerControlHOldOffTime)
                        {
                            pwrControlHoldOffPacket.Add_B0_PowerControlHoldOffTime(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                            retArray = pwrControlHoldOffPacket.GetPowerControlHoldOffPacketPayload;
                        }
                    }

                    //after creating the Byte array data, clear it.
                    pwrControlHoldOffPacket.ClearPayloadData();
                }
                else if (payLoadMsgType == MsgType.NEGO)
                {
                    // The only renegotiate field is reserved and parsed as hex.
                    RenegotiatePacket rennegoPacket = new RenegotiatePacket();
                    for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                    {
                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)RenegotiateField.Reserved)
                        {
                            rennegoPacket.Add_B0_Reserved(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));
                            retArray = rennegoPacket.GetRenegotiatePacketPayload;
                        }
                    }

                    //after creating the Byte array data, clear it.
                    rennegoPacket.ClearPayloadData();
                }
                else if ((payLoadMsgType == MsgType.Proprietary_0x18) || (payLoadMsgType == MsgType.Proprietary_0x19)
                    || (payLoadMsgType == MsgType.Proprietary_0x28) || (payLoadMsgType == MsgType.Proprietary_0x29)
                    || (payLoadMsgType == MsgType.Proprietary_0x38) || (payLoadMsgType == MsgType.Proprietary_0x48)
                    || (payLoadMsgType == MsgType.Proprietary_0x58) || (payLoadMsgType == MsgType.Proprietary_0x68)
                    || (payLoadMsgType == MsgType.Proprietary_0x78) || (payLoadMsgType == MsgType.Proprietary_0x84)
                    || (payLoadMsgType == MsgType.Proprietary_0xA4) || (payLoadMsgType == MsgType.Proprietary_0xC4)
                    || (payLoadMsgType == MsgType.Proprietary_0xE2))
                {
                    // All the listed proprietary types share one layout of one byte per field,
                    // built by GetProprietaryPayload.
                    retArray = GetProprietaryPayload(qiPacketInfo.SelectedPacketsPayLoadList);
                }
                else if ((payLoadMsgType == MsgType.Reserved_E4) || (payLoadMsgType == MsgType.Reserved_E5)
                    || (payLoadMsgType == MsgType.Reserved_E6) || (payLoadMsgType == MsgType.Reserved_E7)
                    || (payLoadMsgType == MsgType.Reserved_E8))
                {
                    // The reserved types take a fixed byte count that GetReservedPayload chooses
                    // from the type.
                    retArray = GetReservedPayload(payLoadMsgType, qiPacketInfo.SelectedPacketsPayLoadList);
                }
                else if ((payLoadMsgType == MsgType.AuxiliaryDataControl))
                {
                    // The auxiliary data control Request is parsed as hex, and its Parameter below
                    // as decimal.
                    AuxiliaryDataControl controlPacket = new AuxiliaryDataControl();
                    for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                    {
                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)AuxiliaryDataControlField.Request)
                        {
                            controlPacket.Add_B0_Request(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue, 16));
                            retArray = controlPacket.GetAuxiliaryDataControlPayload;
                        }

                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)AuxiliaryDataControlField.Parameter)
                        {
                            controlPacket.Add_B0_B1_Parameter(Convert.ToUInt32(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue));
                            retArray = controlPacket.GetAuxiliaryDataControlPayload;
                        }

                    }

                    //after creating the Byte array data, clear it.
                    controlPacket.ClearPayloadData();
                }
                else if ((payLoadMsgType == MsgType.DataStreamResponse))
                {
                    // Only the Type field of a data stream response is read.
                    DataStreamResponse dsResponsePacket = new DataStreamResponse();
                    for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                    {
                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)DataStreamReponseField.Type)
                        {
                            byte valtoSend = 0;
                            // The combo index is mapped to a fixed byte; index 0 or anything
                            // unlisted sends 0.
                            if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex  == "1")
                                valtoSend = 51;
                            else if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex == "2")
                                valtoSend = 85;
                            else if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedComboBoxEntryIndex == "3")
                                valtoSend = 255;
                            // The mapped byte, for example 85 for index "2", is widened to uint
                            // for the builder.
                            dsResponsePacket.Add_B0_Type(Convert.ToUInt32(valtoSend));
                            retArray = dsResponsePacket.GetDataStreamResponsePayload;
                        }
                    }

                    //after creating the Byte array data, clear it.
                    dsResponsePacket.ClearPayloadData();
                }
                else if ((payLoadMsgType == MsgType.ADT_1o) || (payLoadMsgType == MsgType.ADT_1e)
                    || (payLoadMsgType == MsgType.ADT_2o) || (payLoadMsgType == MsgType.ADT_2e)
                    || (payLoadMsgType == MsgType.ADT_3o) || (payLoadMsgType == MsgType.ADT_3e)
                    || (payLoadMsgType == MsgType.ADT_4o) || (payLoadMsgType == MsgType.ADT_4e)
                    || (payLoadMsgType == MsgType.ADT_5o) || (payLoadMsgType == MsgType.ADT_56)
                    || (payLoadMsgType == MsgType.ADT_67) || (payLoadMsgType == MsgType.ADT_66)
                    || (payLoadMsgType == MsgType.ADT_7o) || (payLoadMsgType == MsgType.ADT_76))
                {
                    // The description of the enum value is read, and its character at position 4
                    // is used as the data length. Every ADT description must keep a digit there.
                    string MsgType = EnumHelper.GetEnumDescription(payLoadMsgType);
                    var msgLength = MsgType.Substring(4, 1);

                    PacketModuleLib.AuxiliaryDataTransport packet = new PacketModuleLib.AuxiliaryDataTransport();
                    // Each Data field found is passed with the same length digit, taken once from
                    // the description above. A non-digit there makes Convert.ToInt32 throw into
                    // the catch.
                    for (int sInd = 0; sInd < qiPacketInfo.SelectedPacketsPayLoadList.Count; sInd++)
                    {
                        if (qiPacketInfo.SelectedPacketsPayLoadList[sInd].FieldEnumName == (int)AuxiliaryDataTransportField.Data)
                        {
                            // SelectedValue is parsed as decimal, not hex.
                            packet.Add_Datalist(Convert.ToInt64(qiPacketInfo.SelectedPacketsPayLoadList[sInd].SelectedValue),Convert.ToInt32(msgLength));
                            retArray = packet.GetAuxiliaryDataTransportPayload;
                        }
                    }

                    //after creating the Byte array data, clear it.
                    packet.ClearPayloadData();
                }
            }
            catch (Exception ex)
            {
                // Errors are written to the error log with the full exception text. Nothing is
                // rethrown, so a caller cannot tell a failed build from a short one.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_LOG, ex.ToString());
            }
            return retArray;
        }

        /// <summary>
        /// Filter the Power Transfer Pkts list for Multi-Coil PRU case only
        /// </summary>
        /// <param name="PT_list"></param>
        /// <returns></returns>
        public List<QiPacket> Filter_PT_Pkts_List(List<QiPacket> PT_list)
        {
            // Timestamps are rewritten only when the list has more than one packet. Each span from
            // one Control Error to the next has its packets' air time and gaps taken off the
            // closing Control Error's time.
            if (PT_list.Count > 1)
            {
                // This list is used only for its count: the span pass runs only when at least one
                // packet is not a Control Error.
                List<QiPacket> nonControlErrList = PT_list.FindAll(x => x.Header != (byte)MsgType.ControlError);
                // This is the start index for each search. It moves to the closing Control Error
                // of each handled span.
                int i_PriIndx = 0;
                if (nonControlErrList.Count > 0)
                {
                    // The foreach only limits the number of passes to the list length, and item is
                    // not used. Only the Time values of packets change, never the list itself, so
                    // the enumeration is not disturbed.
                    foreach (QiPacket item in PT_list)
                    {
                        // The search restarts at the last Control Error found, so each span is
                        // handled once per pass.
                        int c_i = PT_list.FindIndex(i_PriIndx, x=>x.Header == (byte)MsgType.ControlError);
                        // With no Control Error in the list, c_i is -1, which is below Count. The
                        // next search then starts at 0, also returns -1, and the pass ends at the
                        // break.
                        if (c_i < PT_list.Count)
                        {
                            // A result of -1 means there is no later Control Error, so the
                            // remaining packets have no closing Control Error and the pass ends.
                            int c_j = PT_list.FindIndex(c_i + 1, x => x.Header == (byte)MsgType.ControlError);
                            if (c_j > 0)
                            {
                                // For Control Errors at indexes 2 and 6 this gives 4, which means
                                // three other packets lie between them.
                                int i_findscanCounts = c_j - c_i;
                                // Adjacent Control Errors give 1 and have nothing to subtract, so
                                // the search simply moves on.
                                if (i_findscanCounts > 1)
                                {
                                    if (c_j < PT_list.Count)
                                    {
                                        // The range includes both Control Errors: for indexes 2
                                        // and 6 it takes five packets, indexes 2 to 6. GetRange
                                        // copies references, so changing Time on its last item
                                        // changes that same packet in PT_list.
                                        List<QiPacket> restList = PT_list.GetRange(c_i, i_findscanCounts + 1);

                                        if (restList.Count > 0)
                                        {
                                            double calc_TP_TimeDuration = 52.25; //17+5+0.25+30
                                            // The first and last packets of the span are skipped.
                                            // Gaps are added from the second inner packet on: the
                                            // time minus half a unit for each preamble.
                                            for (int i = 1; i < restList.Count - 1; i++)
                                            {
                                                // Worked example: an inner packet with Time 10 and
                                                // PreambleCount 11 adds 10 minus 5.5, which is 4.5,
                                                // plus its packet duration.
                                                if (i > 1)
                                                    calc_TP_TimeDuration += restList[i].Time - (restList[i].PreambleCount * 0.5);
                                                //Get TP duration
                                                calc_TP_TimeDuration += GetPktduration((MsgType)restList[i].Header);
                                            }
                                            //Update latest Timestamp
                                            if ((restList.Last().Time - calc_TP_TimeDuration) > 0)
                                                //subtract diffvalue with last TS so that avoids huge scan points
                                                restList.Last().Time = restList.Last().Time - calc_TP_TimeDuration;
                                            else
                                                restList.Last().Time = 6.0;
                                        }
                                        // The start index moves to the closing Control Error,
                                        // which opens the next span.
                                        i_PriIndx = c_j;
                                    }
                                }
                                else
                                    i_PriIndx = c_j;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // When the list does not start with a Control Error, the leading packets' durations
            // are taken off the first Control Error's time. A list without one stays unchanged.
            if (PT_list.First().Header != (byte)MsgType.ControlError)
            {
                // This uses the same starting constant as the span pass. PT_list must hold at
                // least one packet, because First() above throws on an empty list and no catch
                // surrounds it.
                double calc_TP_TimeDuration = 52.25; //17+5+0.25+30
                // FindIndex returns -1 when no Control Error exists; the loop then runs zero
                // times.
                int cpi = PT_list.FindIndex(0, x => x.Header == (byte)MsgType.ControlError);
                // Example with the first Control Error at index 2: index 0 adds only its duration,
                // and index 1 adds its Time minus half its preamble count, plus its duration.
                for (int i = 0; i < cpi; i++)
                {
                    if (i > 0)
                        calc_TP_TimeDuration += PT_list[i].Time - (PT_list[i].PreambleCount * 0.5);
                    //Get TP duration
                    calc_TP_TimeDuration += GetPktduration((MsgType)PT_list[i].Header);    
                }
                //Update latest Timestamp
                var result = PT_list.Find(x => x.Header == (byte)MsgType.ControlError);
                // Find returns the first Control Error, which is the same packet as the one at
                // cpi.
                if (result != null)
                    result.Time = result.Time - calc_TP_TimeDuration;
            }
            // The same list instance comes back, changed in place. Callers holding the list see
            // the new times even without using the return value.
            return PT_list;
        }

        /// <summary>
        /// Returns the transmission duration of the given packet type
        /// </summary>
        /// <param name="imsg"></param>
        /// <returns></returns>
        public double GetPktduration(MsgType imsg)
        {
            // Unknown types add 0, so they shorten nothing in the timestamp correction.
            double retVal = 0;
            // A new time parameter object is made on each call, and only one of its length
            // properties is read.
            QIProtocolTimeParams timeparms = new QIProtocolTimeParams();
            // Each type matches at most one branch, so the result is a single packet length, never
            // a sum.
            if (imsg == MsgType.SignalStrength)
                retVal += timeparms.SS_Pkt_length;
            else if (imsg == MsgType.EndPowerTransfer)
                retVal += timeparms.EPT_Pkt_length;
            else if (imsg == MsgType.RECEIVED_POWER_PKT_8BIT) //8 bit old rpp message type
                retVal += timeparms.RP8_Pkt_length;
            else if (imsg == MsgType.CHARGE_STATUS)
                retVal += timeparms.CHS_Pkt_length;
            else if (imsg == MsgType.GeneralRequest)
                retVal += timeparms.GRQ_Pkt_length;
            else if (imsg == MsgType.NEGO)
                retVal += timeparms.NEGO_Pkt_length;
            else if (imsg == MsgType.SpecificRequest)
                retVal += timeparms.SRQ_Pkt_length;
            else if (imsg == MsgType.FODStatus)
                retVal += timeparms.FOD_Pkt_length;
            else if (imsg == MsgType.ReceivedPower) //24 bit RPP updated message type
                retVal += timeparms.RP24_Pkt_length;
            else if (imsg == MsgType.WirelessPowerIDPacketMSB)
                retVal += timeparms.WPID_MSB_Pkt_length;
            else if (imsg == MsgType.WirelessPowerIDPacketLSB)
                retVal += timeparms.WPID_LSB_Pkt_length;
            else if (imsg == MsgType.ExtendedIdentificationPacket)//129 = 81
                retVal += timeparms.XID_Pkt_length;
            else if (imsg == MsgType.Identification) //113 = 71
                retVal += timeparms.ID_Pkt_length;
            else if (imsg == MsgType.Configuration) //81 = 51
                retVal += timeparms.CFG_Pkt_length;
            else if (imsg == MsgType.PowerControlHoldOff) //6 - 06
                retVal += timeparms.PCH_Pkt_length;
            else if (imsg == MsgType.ControlError) //3 - 03
                retVal += timeparms.CE_Pkt_length;
            else if (imsg == MsgType.Proprietary_0x18) //24
                retVal += timeparms.Prop_18_Pkt_length;
            else if (imsg == MsgType.Proprietary_0x19) //25
                retVal += timeparms.Prop_19_Pkt_length;
            else if (imsg == MsgType.Proprietary_0x28) //40
                retVal += timeparms.Prop_28_Pkt_length;
            else if (imsg == MsgType.Proprietary_0x29) //41
                retVal += timeparms.Prop_29_Pkt_length;
            else if (imsg == MsgType.Proprietary_0x38) //56
                retVal += timeparms.Prop_38_Pkt_length;
            else if (imsg == MsgType.Proprietary_0x48) //72
                retVal += timeparms.Prop_48_Pkt_length;
            else if (imsg == MsgType.Proprietary_0x58) //88
                retVal += timeparms.Prop_58_Pkt_length;
            else if (imsg == MsgType.Proprietary_0x68) //104
                retVal += timeparms.Prop_68_Pkt_length;
            else if (imsg == MsgType.Proprietary_0x78) //120
                retVal += timeparms.Prop_78_Pkt_length;
            else if (imsg == MsgType.Proprietary_0x84) //132
                retVal += timeparms.Prop_84_Pkt_length;
            else if (imsg == MsgType.Proprietary_0xA4) //164
                retVal += timeparms.Prop_A4_Pkt_length;
            else if (imsg == MsgType.Proprietary_0xC4) //196
                retVal += timeparms.Prop_C4_Pkt_length;
            else if (imsg == MsgType.Proprietary_0xE2) //226
                retVal += timeparms.Prop_E2_Pkt_length;

            return retVal;
        }

        /// <summary>
        /// Method to get Proprietary ByteArray
        /// </summary>
        /// <param name="fieldList"></param>
        /// <returns></returns>
        public byte[] GetProprietaryPayload(List<QiPacketField> fieldList)
        {
            byte[] retArray = new byte[0]; 
            // The array size is the number of fields with FieldEnumName 1. Values are written at
            // the field's position in the list, so those fields must come first and be contiguous.
            int proLength = fieldList.Count(element => element.FieldEnumName == 1);
            // Example: four fields with FieldEnumName values 1, 1, 1 and 0 give a three-byte
            // array. A field with value 1 at position 3 or later would index past the end and
            // throw, and GetPayLoadByteArray's catch logs it.
            retArray = new byte[proLength];
            for (int sInd = 0; sInd < fieldList.Count; sInd++)
            {
                if (fieldList[sInd].FieldEnumName == 1)
                {
                    // Each byte is parsed as hex, and only the low 8 bits are kept.
                    uint Reqvalue = Convert.ToUInt32((fieldList[sInd].SelectedValue),16);
                    // The cast keeps the low 8 bits, so "1FF" parses to 511 and is stored as 255.
                    retArray[sInd] = (byte)Reqvalue;
                }
            }

            return retArray;
        }

        /// <summary>
        /// Method to get Reserved ByteArray
        /// </summary>
        /// <param name="fieldList"></param>
        /// <returns></returns>
        public byte[] GetReservedPayload(MsgType msgTypEnum, List<QiPacketField> fieldList)
        {
            // Any type other than E4 to E8 keeps this empty array and skips the loop.
            byte[] retArray = new byte[0];
            // E4 to E7 carry 21 bytes and E8 carries 22. fieldList must have at least that many
            // entries, in byte order, each with a hex value.
            if (msgTypEnum == MsgType.Reserved_E4)
                retArray = new byte[21];
            else if (msgTypEnum == MsgType.Reserved_E5)
                retArray = new byte[21];
            else if (msgTypEnum == MsgType.Reserved_E6)
                retArray = new byte[21];
            else if (msgTypEnum == MsgType.Reserved_E7)
                retArray = new byte[21];
            else if (msgTypEnum == MsgType.Reserved_E8)
                retArray = new byte[22];

            for (int sInd = 0; sInd < retArray.Length; sInd++)
            {
                // A field list shorter than the array throws here. When called from
                // GetPayLoadByteArray, its catch logs the error and returns the empty array it
                // started with.
                uint Reqvalue = Convert.ToUInt32((fieldList[sInd].SelectedValue), 16);
                // As in the proprietary payload, only the low byte of each parsed value is kept.
                retArray[sInd] = (byte)Reqvalue; 
            }

            return retArray;
        }

        /// <summary>
        /// Need to cp repetetive fields in seq
        /// </summary>
        /// <param name="qiPacketInfo"></param>
        public void UpdateRepMsgIndex(QiControllerInfoModel qiPacketInfo)
        {
            // msgType is rebuilt from the label on every call, so after PacketStrength is edited,
            // calling this again brings the two back in step.
            for (int cInfo = 0; cInfo < qiPacketInfo.ConfigPhase.Count; cInfo++)
            {
                int sInd = qiPacketInfo.ConfigPhase[cInfo].PacketStrength.IndexOf("(");
                // PacketStrength is expected to hold "(0x..)" after the name: the four characters
                // after "(" are parsed in base 16. For example, "Configuration (0x51)" gives 0x51,
                // which is 81. Without "(", IndexOf returns -1, so parsing starts at the first
                // character.
                var MsgHex = qiPacketInfo.ConfigPhase[cInfo].PacketStrength.Substring(sInd+1, 4);
                // Convert.ToByte with base 16 accepts the "0x" prefix, so "Signal Strength (0x01)"
                // gives 1. A label too short for four characters after "(", or a code above FF,
                // throws, and no catch here stops it.
                byte MsgEnum = Convert.ToByte((MsgHex), 16);
                // The byte is cast straight to MsgType, so a code with no matching member still
                // gives a value, just one that no branch in the payload code handles.
                qiPacketInfo.ConfigPhase[cInfo].msgType = (MsgType)MsgEnum;
            }

            for (int nInfo = 0; nInfo < qiPacketInfo.NegotiationPhase.Count; nInfo++)
            {
                // The negotiation labels are parsed the same way as the config labels.
                int sInd = qiPacketInfo.NegotiationPhase[nInfo].PacketStrength.IndexOf("(");
                var MsgHex = qiPacketInfo.NegotiationPhase[nInfo].PacketStrength.Substring(sInd+1, 4);
                byte MsgEnum = Convert.ToByte((MsgHex), 16);
                qiPacketInfo.NegotiationPhase[nInfo].msgType = (MsgType)MsgEnum;
            }

            for (int pInfo = 0; pInfo < qiPacketInfo.PowerTxPhase.Count; pInfo++)
            {
                // The power transfer labels follow the same rule. GetDefaultPackets gives its
                // Control Error packet "Control Error (0x03)", which parses to 3.
                int sInd = qiPacketInfo.PowerTxPhase[pInfo].PacketStrength.IndexOf("(");
                var MsgHex = qiPacketInfo.PowerTxPhase[pInfo].PacketStrength.Substring(sInd+1, 4);
                byte MsgEnum = Convert.ToByte((MsgHex), 16);
                qiPacketInfo.PowerTxPhase[pInfo].msgType = (MsgType)MsgEnum;
            }


            // Negotiation packets are appended after power transfer, so they number after them in
            // the shared repeat count.
            List<QiPacketInfoModel> EntireList = new List<QiPacketInfoModel>();
            List<MsgType> UniqueMsgList = new List<MsgType> { };
            for (int cInfo = 0; cInfo < qiPacketInfo.ConfigPhase.Count; cInfo++)
            {
                EntireList.Add(qiPacketInfo.ConfigPhase[cInfo]);
            }

            for (int pInfo = 0; pInfo < qiPacketInfo.PowerTxPhase.Count; pInfo++)
            {
                EntireList.Add(qiPacketInfo.PowerTxPhase[pInfo]);
            }

            for (int nInfo = 0; nInfo < qiPacketInfo.NegotiationPhase.Count; nInfo++)
            {
                EntireList.Add(qiPacketInfo.NegotiationPhase[nInfo]);
            }

            int repIndex = 0;
            // Each packet type that appears more than once gets 0, 1, 2, … in list order (config,
            // then power transfer, then negotiation). An item with an index other than 0 is
            // skipped as a new group start, so later duplicates are not renumbered.
            for (int lInf = 0; lInf < EntireList.Count; lInf++)
            {
                // Reset for every outer item, so each packet type counts from zero on its own.
                repIndex = 0;
                QiPacketInfoModel item = EntireList[lInf];
                // Only items still at 0 start a group, so a later duplicate that an earlier item
                // already numbered is skipped. Example: types A, B, A, A give 0, 0, 1, 2.
                if (item.repetmsgindex == 0)
                {
                    item.repetmsgindex = repIndex;
                    // Items of other types are passed over, so across the phases the count grows
                    // only for matches of the same type.
                    for (int nInfo = (lInf+1); nInfo < EntireList.Count; nInfo++)
                    {
                        if (item.msgType == EntireList[nInfo].msgType)
                        {
                            repIndex++;
                            // Values from an earlier call are overwritten for every later
                            // duplicate. A second call therefore gives the same numbers, as long
                            // as the first item of each type is still 0.
                            EntireList[nInfo].repetmsgindex = repIndex;
                        }
                    }
                }

            }

            // RunTime is numbered on its own, separately from the three phases.
            for (int rInfo = 0; rInfo < qiPacketInfo.RunTime.Count; rInfo++)
            {
                int sInd = qiPacketInfo.RunTime[rInfo].PacketStrength.IndexOf("(");
                var MsgHex = qiPacketInfo.RunTime[rInfo].PacketStrength.Substring(sInd + 1, 4);
                byte MsgEnum = Convert.ToByte((MsgHex), 16);
                qiPacketInfo.RunTime[rInfo].msgType = (MsgType)MsgEnum;
            }

            int repIndexRun = 0;
            // RunTime is numbered with the same rule but over its own list: two Control Error
            // entries in RunTime become 0 and 1 whatever the phases hold.
            for (int lInf = 0; lInf < qiPacketInfo.RunTime.Count; lInf++)
            {
                repIndexRun = 0;
                QiPacketInfoModel item = qiPacketInfo.RunTime[lInf];
                if (item.repetmsgindex == 0)
                {
                    item.repetmsgindex = repIndexRun;
                    for (int nInfo = (lInf + 1); nInfo < qiPacketInfo.RunTime.Count; nInfo++)
                    {
                        if (item.msgType == qiPacketInfo.RunTime[nInfo].msgType)
                        {
                            repIndexRun++;
                            qiPacketInfo.RunTime[nInfo].repetmsgindex = repIndexRun;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// It calculates the Check sum value
        /// </summary>
        public void UpdateChecksumValue(QiControllerInfoModel qiPacketInfo)
        {
            // The local named MsgType hides the enum type of that name inside this method. The
            // code here reaches a packet's type only through its msgType property and a byte cast.
            byte MsgType = 0;
            byte checksum = MsgType;
            byte[] payloadArray = new byte[0];
            
            // Phases are handled in the order config, negotiation, power transfer, runtime. Each
            // checksum uses only its own packet, so this order does not change any result.
            for (int cInfo = 0; cInfo < qiPacketInfo.ConfigPhase.Count; cInfo++)
            {
                MsgType = (byte)qiPacketInfo.ConfigPhase[cInfo].msgType;
                checksum = MsgType;

                // payloadArray is reset for each packet, so a packet with no selected fields
                // has only its header in its checksum.
                payloadArray = new byte[0];
                // Building the payload can also update QIHelper.Guaranteedpower_UI,
                // QIHelper.Is_EndNeg_Autoupdate_Enabled and ModuleHelper.BdiValue. After this
                // method those hold the values from the last packet that set them.
                if (qiPacketInfo.ConfigPhase[cInfo].SelectedPacketsPayLoadList.Count > 0)
                    payloadArray = GetPayLoadByteArray(qiPacketInfo.ConfigPhase[cInfo]);
                
                // The checksum is the header byte XORed with every payload byte. For example,
                // header 0x03 with payload {0x05} gives 0x06.
                for (int Index = 0; Index < payloadArray.Length; Index++)
                {
                    checksum = (byte)(checksum ^ payloadArray[Index]);
                }

                // The result is stored on the packet model, and nothing is returned.
                qiPacketInfo.ConfigPhase[cInfo].Checksum_Value = checksum;
            }

            // Resetting between phases keeps one phase's last payload out of the next phase's
            // first checksum.
            MsgType = 0;
            checksum = MsgType;
            payloadArray = new byte[0];

            for (int pInfo = 0; pInfo < qiPacketInfo.NegotiationPhase.Count; pInfo++)
            {
                MsgType = (byte)qiPacketInfo.NegotiationPhase[pInfo].msgType;
                checksum = MsgType;

                payloadArray = new byte[0];
                if (qiPacketInfo.NegotiationPhase[pInfo].SelectedPacketsPayLoadList.Count > 0)
                    payloadArray = GetPayLoadByteArray(qiPacketInfo.NegotiationPhase[pInfo]);

                for (int Index = 0; Index < payloadArray.Length; Index++)
                {
                    checksum = (byte)(checksum ^ payloadArray[Index]);
                }

                qiPacketInfo.NegotiationPhase[pInfo].Checksum_Value = checksum;
            }

            MsgType = 0;
            checksum = MsgType;
            payloadArray = new byte[0];

            for (int pInfo = 0; pInfo < qiPacketInfo.PowerTxPhase.Count; pInfo++)
            {
                MsgType = (byte)qiPacketInfo.PowerTxPhase[pInfo].msgType;
                checksum = MsgType;

                payloadArray = new byte[0];
                if (qiPacketInfo.PowerTxPhase[pInfo].SelectedPacketsPayLoadList.Count > 0)
                    payloadArray = GetPayLoadByteArray(qiPacketInfo.PowerTxPhase[pInfo]);

                for (int Index = 0; Index < payloadArray.Length; Index++)
                {
                    checksum = (byte)(checksum ^ payloadArray[Index]);
                }

                qiPacketInfo.PowerTxPhase[pInfo].Checksum_Value = checksum;
            }


            MsgType = 0;
            checksum = MsgType;
            payloadArray = new byte[0];

            // RunTime packets follow the same rule. Their msgType must already be set, which
            // UpdateRepMsgIndex does from each label.
            for (int rInfo = 0; rInfo < qiPacketInfo.RunTime.Count; rInfo++)
            {
                MsgType = (byte)qiPacketInfo.RunTime[rInfo].msgType;
                checksum = MsgType;

                payloadArray = new byte[0];
                if (qiPacketInfo.RunTime[rInfo].SelectedPacketsPayLoadList.Count > 0)
                    payloadArray = GetPayLoadByteArray(qiPacketInfo.RunTime[rInfo]);

                for (int Index = 0; Index < payloadArray.Length; Index++)
                {
                    checksum = (byte)(checksum ^ payloadArray[Index]);
                }

                qiPacketInfo.RunTime[rInfo].Checksum_Value = checksum;
            }
        }

        /// <summary>
        /// It calculates the Check sum value in QiPacket
        /// </summary>
        /// <param name="qiPacket"></param> 
        public void UpdateChecksumvalue(QiPacket qiPacket)
        {           
            // The XOR runs in an int and only the low byte is kept. The same rule applies as in
            // the phase version: header XOR every payload byte.
            int checksum = qiPacket.Header;
            // Example: Header 7 with payload {48} gives 7 XOR 48, which is 55. An empty payload
            // leaves the header value.
            for (int i = 0; i < qiPacket.payload.Count; i++)
            {
                checksum = checksum ^ qiPacket.payload[i];
            }
            // The result goes into the packet's Chucksumvalue property, and nothing is returned.
            qiPacket.Chucksumvalue = (byte)checksum;
        }


        /// <summary>
        /// Builds the default field list of the given packet type
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public List<QiPacketField> UpdatePayloadData(MsgType msg)
        {
            // A new list is built on every call, so callers can edit it freely. Only Signal
            // Strength, Identification, Configuration and Control Error get fields here, and any
            // other type returns an empty list.
            List<QiPacketField> CopyFieldList = new List<QiPacketField>();

            if (msg == MsgType.SignalStrength)
            {
                // The value starts empty, and GetPayLoadByteArray skips empty values, so a default
                // Signal Strength packet has no payload bytes until a value is entered.
                QiPacketField otherParamFS = new QiPacketField()
                {
                    FieldName = "Signal_Strength_value",
                    FieldDisplayString = "Signal Strength Value (B0-b7:0)",
                    FieldType = (int)QiPacketNativeTypes.None,
                    DefaultValue = "",
                    Units = "",
                    MinValue = "0",
                    MaxValue = "255",
                    Multipliers = "",
                    ComboBoxEntries = new List<string>(),
                    FieldEnumName = (int)SignalStrengthField.SignalStrengthValue,
                    ElementId = 0,
                    SelectedValue = "",
                    PacketName = "Signal Strength (0x01)",
                    FieldLength = 0,
                    SelectedComboBox = "",
                };
                CopyFieldList.Add(otherParamFS);
            }
            else if (msg == MsgType.Identification)
            {
                //field list to update when packet is selected
                QiPacketField majorversionParam = new QiPacketField();
                // The five identification fields are added in the order major, minor,
                // manufacturer, Ext, identifier. GetPayLoadByteArray finds them by enum, so their
                // order does not change which builder calls are made.
                QiPacketField minorversionParam = new QiPacketField();
                QiPacketField manufacturecodeParam = new QiPacketField();
                QiPacketField extendedParam = new QiPacketField();
                QiPacketField bdiParam = new QiPacketField();

                majorversionParam.FieldEnumName = (int)IdentificationField.MajorVersion;
                majorversionParam.FieldName =  "Major Version";
                majorversionParam.FieldDisplayString = "Major Version(B0-b7:4)";
                majorversionParam.FieldType = (int)QiPacketNativeTypes.None;
                majorversionParam.Units = "hex";
                majorversionParam.MinValue = "0";
                majorversionParam.MaxValue = "15";
                majorversionParam.Multipliers = "";
                majorversionParam.ComboBoxEntries = new List<string>();
                majorversionParam.ElementId = 0;
                majorversionParam.SelectedComboBox = "";
                majorversionParam.PacketName = "Identification Packet (0x71)";
                // The major version defaults to 1 and is parsed as hex when the payload is built.
                majorversionParam.DefaultValue = "1";
                majorversionParam.SelectedValue = "1";
                majorversionParam.FieldLength = 4;
                CopyFieldList.Add(majorversionParam);


                minorversionParam.FieldEnumName = (int)IdentificationField.MinorVersion;
                minorversionParam.FieldName =  "Minor Version";
                minorversionParam.FieldDisplayString = "Minor Version(B0-b4:0)";
                minorversionParam.FieldType = (int)QiPacketNativeTypes.None;
                minorversionParam.Units = "hex";
                minorversionParam.MinValue = "0";
                minorversionParam.MaxValue = "15";
                minorversionParam.Multipliers = "";
                minorversionParam.ComboBoxEntries = new List<string>();
                minorversionParam.ElementId = 1;
                minorversionParam.PacketName = "Identification Packet (0x71)";
                minorversionParam.FieldLength = 4;
                minorversionParam.SelectedComboBox = "";
                // In version 1.3 the minor version is always 3. In version 1.2 it depends on the
                // coil, and coils not listed keep it unset.
                if (QIHelper.CustomVer == CustomModeVersion.V_1_3)
                {
                    minorversionParam.SelectedValue = "3";
                    minorversionParam.DefaultValue = "3";
                }
                else
                {
                    // The coil comes from QIHelper.SelectedcoilTypeinFW, not from a parameter, so
                    // the default depends on the coil selected at the moment this runs.
                    if(QIHelper.SelectedcoilTypeinFW == CoilType.BRIVATRA_C2EVK || 
                        QIHelper.SelectedcoilTypeinFW == CoilType.BRIVATRA_C20 || 
                        QIHelper.SelectedcoilTypeinFW == CoilType.BRIVATRA_C21 || 
                        QIHelper.SelectedcoilTypeinFW == CoilType.METO2_5W || 
                        QIHelper.SelectedcoilTypeinFW == CoilType.METO3_7W || 
                        QIHelper.SelectedcoilTypeinFW == CoilType.METO4 ||
                        QIHelper.SelectedcoilTypeinFW == CoilType.METO4EVK ||
                        QIHelper.SelectedcoilTypeinFW == CoilType.MBJAMA2BG1EVK)
                    {
                        minorversionParam.SelectedValue = "0";
                        minorversionParam.DefaultValue = "0";
                    }
                    else if(QIHelper.SelectedcoilTypeinFW == CoilType.METO2boostC11CoilA51Cal || 
                        QIHelper.SelectedcoilTypeinFW == CoilType.METO2boostC11CoilA51VerCal)
                    {
                        minorversionParam.SelectedValue = "1";
                        minorversionParam.DefaultValue = "1";
                    }
                    else if(QIHelper.SelectedcoilTypeinFW == CoilType.METO2boostC10CoilA52Cal ||
                        QIHelper.SelectedcoilTypeinFW == CoilType.GRLC10 ||
                        QIHelper.SelectedcoilTypeinFW == CoilType.MFIXT01 ||
                        QIHelper.SelectedcoilTypeinFW == CoilType.MFIXT02 ||
                        QIHelper.SelectedcoilTypeinFW == CoilType.MFIX_T07 ||
                        QIHelper.SelectedcoilTypeinFW == CoilType.BRIVATRA_C2QIEVK ||
                        QIHelper.SelectedcoilTypeinFW == CoilType.METO45W)
                    {
                        minorversionParam.SelectedValue = "2";
                        minorversionParam.DefaultValue = "2";
                    }
                }          
                CopyFieldList.Add(minorversionParam);


                manufacturecodeParam.FieldName =  "Manufacturer Code";
                manufacturecodeParam.FieldDisplayString = "Manufacturer Code(B1-B2)";
                manufacturecodeParam.FieldType = (int)QiPacketNativeTypes.None;
                // The manufacturer code is parsed as hex later, so "010E" gives 270.
                manufacturecodeParam.DefaultValue = "010E";
                manufacturecodeParam.Units = "hex";
                manufacturecodeParam.MinValue = "0";
                manufacturecodeParam.MaxValue = "65535";
                manufacturecodeParam.Multipliers = "";
                manufacturecodeParam.ComboBoxEntries = new List<string>();
                manufacturecodeParam.FieldEnumName = (int)IdentificationField.ManufactureCode;
                manufacturecodeParam.ElementId = 2;
                manufacturecodeParam.SelectedValue = "010E";
                manufacturecodeParam.PacketName = "Identification Packet (0x71)";
                manufacturecodeParam.FieldLength = 4;
                manufacturecodeParam.SelectedComboBox = "";
                CopyFieldList.Add(manufacturecodeParam);

                extendedParam.FieldName =  "Ext";
                extendedParam.FieldDisplayString = "Ext(B3-b7:7)";
                // Ext is a Boolean field with range 0 to 1, parsed as decimal.
                extendedParam.FieldType = (int)QiPacketNativeTypes.Boolean;
                extendedParam.DefaultValue = "0";
                extendedParam.Units = "";
                extendedParam.MinValue = "0";
                extendedParam.MaxValue = "1";
                extendedParam.Multipliers = "";
                extendedParam.ComboBoxEntries = new List<string>();
                extendedParam.FieldEnumName = (int)IdentificationField.Ext;
                extendedParam.ElementId = 3;
                extendedParam.SelectedValue = "0";
                extendedParam.PacketName = "Identification Packet (0x71)";
                extendedParam.FieldLength = 4;
                extendedParam.SelectedComboBox = "";
                CopyFieldList.Add(extendedParam);

                bdiParam.FieldName =  "Basic Device Identifier";
                bdiParam.FieldDisplayString = "Basic Device Identifier(B3-B6)";
                bdiParam.FieldType = (int)QiPacketNativeTypes.None;
                // The identifier default is hex text. The payload build parses it in base 16 and
                // also stores the result in ModuleHelper.BdiValue.
                bdiParam.DefaultValue = "30313235";
                bdiParam.Units = "hex";
                bdiParam.MinValue = "0";
                bdiParam.MaxValue = "2147483647";
                bdiParam.Multipliers = "";
                bdiParam.ComboBoxEntries = new List<string>();
                bdiParam.FieldEnumName = (int)IdentificationField.BasicDeviceIdentifier;
                bdiParam.ElementId = 4;
                bdiParam.SelectedValue = "30313235";
                bdiParam.PacketName = "Identification Packet (0x71)";
                bdiParam.FieldLength = 4;
                bdiParam.SelectedComboBox = "";
                CopyFieldList.Add(bdiParam);
            }
            else if (msg == MsgType.Configuration)
            {
                // All twenty field objects are created at the start. Each version adds only its
                // own subset to the list.
                QiPacketField PowerClassParam = new QiPacketField();
                QiPacketField ReservedParam = new QiPacketField();
                QiPacketField ZeroParam = new QiPacketField();
                QiPacketField CountParam = new QiPacketField();
                QiPacketField WdwSizeParam = new QiPacketField();
                QiPacketField WdwOffsetParam = new QiPacketField();
                QiPacketField NegParam = new QiPacketField();
                QiPacketField PolParam = new QiPacketField();
                QiPacketField DepthParam = new QiPacketField();
                QiPacketField MaximumPowerParameter = new QiPacketField();
                QiPacketField PropParam = new QiPacketField();
                QiPacketField reservedB2_b65 = new QiPacketField();
                QiPacketField reservedB4_b3_0 = new QiPacketField();
                QiPacketField ReferenceParam = new QiPacketField();
                QiPacketField ZeroB2_b7Param = new QiPacketField();
                QiPacketField AI_param = new QiPacketField();
                QiPacketField reservedB2_b5_Param = new QiPacketField();
                QiPacketField OBParam = new QiPacketField();
                QiPacketField BufferSizeParam = new QiPacketField();
                QiPacketField DupParam = new QiPacketField();

                // Power Class is added first in both layouts, before the version-specific fields.
                PowerClassParam.FieldName =  "Power_Class";
                PowerClassParam.FieldDisplayString = "Power Class (B0-b7:6)";
                PowerClassParam.FieldType = (int)QiPacketNativeTypes.Boolean;
                PowerClassParam.DefaultValue = "0";
                PowerClassParam.Units = "";
                PowerClassParam.MinValue = "0";
                PowerClassParam.MaxValue = "3";
                PowerClassParam.Multipliers = "";
                PowerClassParam.ComboBoxEntries = new List<string>();
                PowerClassParam.FieldEnumName = (int)ConfigurationPacketField.PowerClass;
                PowerClassParam.ElementId = 0;
                PowerClassParam.SelectedValue = "0";
                PowerClassParam.PacketName = "Configuration (0x51)";
                // Version 1.2 lays out 12 fields and version 1.3 lays out 15. FieldLength records
                // that count on every field.
                if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                    PowerClassParam.FieldLength = 12;
                else PowerClassParam.FieldLength = 15;
                PowerClassParam.SelectedComboBox = "";
                CopyFieldList.Add(PowerClassParam);

                ZeroParam.FieldName =  "Zero";
                ZeroParam.FieldDisplayString = "Zero (B2:b3)";
                ZeroParam.FieldType = (int)QiPacketNativeTypes.Boolean;
                ZeroParam.DefaultValue = "0";
                ZeroParam.Units = "";
                ZeroParam.MinValue = "0";
                ZeroParam.MaxValue = "1";
                ZeroParam.Multipliers = "";
                ZeroParam.ComboBoxEntries = new List<string>();
                ZeroParam.FieldEnumName = (int)ConfigurationPacketField.Zero;
                // ZeroParam carries the "Zero (B2:b3)" label, which the version 1.3 payload branch
                // needs to tell it apart from the bit 7 Zero field.
                ZeroParam.ElementId = 5;
                ZeroParam.SelectedValue = "0";
                ZeroParam.PacketName = "Configuration (0x51)";
                if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                    ZeroParam.FieldLength = 12;
                else ZeroParam.FieldLength = 15;
                ZeroParam.SelectedComboBox = "";


                ReservedParam.FieldName =  "Reserved";
                // The label "Reserved (B1:B1)" must match the string checked in both configuration
                // payload branches.
                ReservedParam.FieldDisplayString = "Reserved (B1:B1)";
                ReservedParam.FieldType = (int)QiPacketNativeTypes.None;
                ReservedParam.DefaultValue = "0";
                ReservedParam.Units = "hex";
                ReservedParam.MinValue = "0";
                ReservedParam.MaxValue = "255";
                ReservedParam.Multipliers = "";
                ReservedParam.ComboBoxEntries = new List<string>();
                ReservedParam.FieldEnumName = (int)ConfigurationPacketField.Reserved1;
                ReservedParam.ElementId = 2;
                ReservedParam.SelectedValue = "0";
                ReservedParam.PacketName = "Configuration (0x51)";
                if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                    ReservedParam.FieldLength = 12;
                else ReservedParam.FieldLength = 15;
                ReservedParam.SelectedComboBox = "";
                ReservedParam.isReservedPkt = true;


                CountParam.FieldName =  "Count";
                CountParam.FieldDisplayString = "Count (B2-b2:0)";
                // Count is decimal, with range 0 to 7.
                CountParam.FieldType = (int)QiPacketNativeTypes.Boolean;
                CountParam.DefaultValue = "0";
                CountParam.Units = "";
                CountParam.MinValue = "0";
                CountParam.MaxValue = "7";
                CountParam.Multipliers = "";
                CountParam.ComboBoxEntries = new List<string>();
                CountParam.FieldEnumName = (int)ConfigurationPacketField.Count;
                CountParam.ElementId = 6;
                CountParam.SelectedValue = "0";
                CountParam.PacketName = "Configuration (0x51)";
                if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                    CountParam.FieldLength = 12;
                else CountParam.FieldLength = 15;
                CountParam.SelectedComboBox = "";


                WdwSizeParam.FieldName =  "Window_Size";
                WdwSizeParam.FieldDisplayString = "Window Size (B3-b7:3)";
                WdwSizeParam.FieldType = (int)QiPacketNativeTypes.Boolean;
                // The value is in ms with multiplier 4. For example, 64 ms is field value 16, and
                // the maximum 124 ms is 31.
                WdwSizeParam.DefaultValue = "64";
                WdwSizeParam.Units = "ms";
                WdwSizeParam.MinValue = "0";
                WdwSizeParam.MaxValue = "124";
                WdwSizeParam.Multipliers = "4";
                WdwSizeParam.ComboBoxEntries = new List<string>();
                WdwSizeParam.FieldEnumName = (int)ConfigurationPacketField.WindowSize;
                WdwSizeParam.ElementId = 7;
                WdwSizeParam.SelectedValue = "64";
                WdwSizeParam.PacketName = "Configuration (0x51)";
                if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                    WdwSizeParam.FieldLength = 12;
                else WdwSizeParam.FieldLength = 15;
                WdwSizeParam.SelectedComboBox = "";


                WdwOffsetParam.FieldName =  "Window_Offset";
                WdwOffsetParam.FieldDisplayString = "Window Offset (B3-b2:0)";
                WdwOffsetParam.FieldType = (int)QiPacketNativeTypes.Boolean;
                // The offset defaults to 16 ms with multiplier 4, so its field value is 4. Its
                // maximum of 28 ms is 7.
                WdwOffsetParam.DefaultValue = "16";
                WdwOffsetParam.Units = "ms";
                WdwOffsetParam.MinValue = "0";
                WdwOffsetParam.MaxValue = "28";
                WdwOffsetParam.Multipliers = "4";
                WdwOffsetParam.ComboBoxEntries = new List<string>();
                WdwOffsetParam.FieldEnumName = (int)ConfigurationPacketField.WindowOffset;
                WdwOffsetParam.ElementId = 8;
                WdwOffsetParam.SelectedValue = "16";
                WdwOffsetParam.PacketName = "Configuration (0x51)";
                if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                    WdwOffsetParam.FieldLength = 12;
                else WdwOffsetParam.FieldLength = 15;
                WdwOffsetParam.SelectedComboBox = "";

                // In version 1.2 these coils send window size and offset 0 instead of 64 and 16.
                if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                {
                    // This is the same coil list that gives the version 1.2 minor version 0 above.
                    if (QIHelper.SelectedcoilTypeinFW == CoilType.BRIVATRA_C2EVK ||
                        QIHelper.SelectedcoilTypeinFW == CoilType.BRIVATRA_C20 ||
                        QIHelper.SelectedcoilTypeinFW == CoilType.BRIVATRA_C21 ||
                        QIHelper.SelectedcoilTypeinFW == CoilType.METO2_5W ||
                        QIHelper.SelectedcoilTypeinFW == CoilType.METO3_7W ||
                        QIHelper.SelectedcoilTypeinFW == CoilType.METO4 ||
                        QIHelper.SelectedcoilTypeinFW == CoilType.METO4EVK ||
                        QIHelper.SelectedcoilTypeinFW == CoilType.MBJAMA2BG1EVK)
                    {
                        WdwSizeParam.DefaultValue = "0";
                        WdwSizeParam.SelectedValue = "0";

                        WdwOffsetParam.DefaultValue = "0";
                        WdwOffsetParam.SelectedValue = "0";
                    }
                }

                NegParam.FieldName =  "Neg";
                NegParam.FieldDisplayString = "Neg (B4-b7:7)";
                NegParam.FieldType = (int)QiPacketNativeTypes.Boolean;
                // These coils default Neg to 1, and every other coil defaults it to 0. The same
                // list is repeated for SelectedValue below and must stay in step.
                if (QIHelper.SelectedcoilTypeinFW == CoilType.MFIXT02 ||
                     QIHelper.SelectedcoilTypeinFW == CoilType.MFIX_T09 ||
                     QIHelper.SelectedcoilTypeinFW == CoilType.METO2boostC10CoilA52Cal ||
                     QIHelper.SelectedcoilTypeinFW == CoilType.MFIXT01 ||
                     QIHelper.SelectedcoilTypeinFW == CoilType.MFIX_T07 ||
                     QIHelper.SelectedcoilTypeinFW == CoilType.BRIVATRA_C2QIEVK ||
                     QIHelper.SelectedcoilTypeinFW == CoilType.METO45W ||
                     QIHelper.SelectedcoilTypeinFW == CoilType.GRLC10)
                    NegParam.DefaultValue = "1";
                else NegParam.DefaultValue = "0";
                NegParam.Units = "";
                NegParam.MinValue = "0";
                NegParam.MaxValue = "1";
                NegParam.Multipliers = "";
                NegParam.ComboBoxEntries = new List<string>();
                NegParam.FieldEnumName = (int)ConfigurationPacketField.Neg;
                NegParam.ElementId = 9;
                if (QIHelper.SelectedcoilTypeinFW == CoilType.MFIXT02 ||
                    QIHelper.SelectedcoilTypeinFW == CoilType.MFIX_T09 ||
                    QIHelper.SelectedcoilTypeinFW == CoilType.METO2boostC10CoilA52Cal ||
                    QIHelper.SelectedcoilTypeinFW == CoilType.MFIXT01 ||
                    QIHelper.SelectedcoilTypeinFW == CoilType.MFIX_T07 ||
                    QIHelper.SelectedcoilTypeinFW == CoilType.BRIVATRA_C2QIEVK ||
                    QIHelper.SelectedcoilTypeinFW == CoilType.METO45W ||
                    QIHelper.SelectedcoilTypeinFW == CoilType.GRLC10)
                    NegParam.SelectedValue = "1";
                else NegParam.SelectedValue = "0";
                NegParam.PacketName = "Configuration (0x51)";
                if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                    NegParam.FieldLength = 12;
                else NegParam.FieldLength = 15;
                NegParam.SelectedComboBox = "";


                PolParam.FieldName =  "Polarity";
                // Only the label changes by version. The payload code finds Pol by enum alone, so
                // either label works.
                if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                    PolParam.FieldDisplayString = "Polarity (B4-b6:6)";
                else PolParam.FieldDisplayString = "Pol (B4-b6:6)";
                PolParam.FieldType = (int)QiPacketNativeTypes.Boolean;
                PolParam.DefaultValue = "0";
                PolParam.Units = "";
                PolParam.MinValue = "0";
                PolParam.MaxValue = "1";
                PolParam.Multipliers = "";
                PolParam.ComboBoxEntries = new List<string>();
                PolParam.FieldEnumName = (int)ConfigurationPacketField.Pol;
                PolParam.ElementId = 10;
                PolParam.SelectedValue = "0";
                PolParam.PacketName = "Configuration (0x51)";
                if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                    PolParam.FieldLength = 12;
                else PolParam.FieldLength = 15;
                PolParam.SelectedComboBox = "";


                DepthParam.FieldName =  "Depth";
                // Depth is decimal, with range 0 to 3.
                DepthParam.FieldDisplayString = "Depth (B4-b5:4)";
                DepthParam.FieldType = (int)QiPacketNativeTypes.Boolean;
                DepthParam.DefaultValue = "0";
                DepthParam.Units = "";
                DepthParam.MinValue = "0";
                DepthParam.MaxValue = "3";
                DepthParam.Multipliers = "";
                DepthParam.ComboBoxEntries = new List<string>();
                DepthParam.FieldEnumName = (int)ConfigurationPacketField.Depth;
                DepthParam.ElementId = 11;
                DepthParam.SelectedValue = "0";
                DepthParam.PacketName = "Configuration (0x51)";
                if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                    DepthParam.FieldLength = 12;
                else DepthParam.FieldLength = 15;
                DepthParam.SelectedComboBox = "";


                // The fields are added in the order each version expects; ReservedParam is shared
                // by both layouts.
                if (QIHelper.CustomVer == CustomModeVersion.V_1_3)
                {
                    // Reference power defaults to 10, has range 0 to 63, and is parsed as decimal.
                    ReferenceParam.FieldName =  "Reference Power";
                    ReferenceParam.FieldDisplayString = "Reference Power (B0-b5:0)";
                    ReferenceParam.FieldType = (int)QiPacketNativeTypes.Boolean;
                    ReferenceParam.DefaultValue = "10";
                    ReferenceParam.Units = "";
                    ReferenceParam.MinValue = "0";
                    ReferenceParam.MaxValue = "63";
                    ReferenceParam.Multipliers = "";
                    ReferenceParam.ComboBoxEntries = new List<string>();
                    ReferenceParam.FieldEnumName = (int)ConfigurationPacketversion1_3.Reference;
                    ReferenceParam.ElementId = 0;
                    ReferenceParam.SelectedValue = "10";
                    ReferenceParam.PacketName = "Configuration (0x51)";
                    ReferenceParam.FieldLength = 15;
                    ReferenceParam.SelectedComboBox = "";
                    CopyFieldList.Add(ReferenceParam);
                    // The shared ReservedParam goes second in both layouts, right after the byte 0
                    // field.
                    CopyFieldList.Add(ReservedParam);

                    ZeroB2_b7Param.FieldName = "Zero";
                    // The label "Zero (B2:b7)" is the one the version 1.3 payload branch checks
                    // for bit 7.
                    ZeroB2_b7Param.FieldDisplayString = "Zero (B2:b7)";
                    ZeroB2_b7Param.FieldType = (int)QiPacketNativeTypes.Boolean;
                    ZeroB2_b7Param.DefaultValue = "0";
                    ZeroB2_b7Param.Units = "";
                    ZeroB2_b7Param.MinValue = "0";
                    ZeroB2_b7Param.MaxValue = "1";
                    ZeroB2_b7Param.Multipliers = "";
                    ZeroB2_b7Param.ComboBoxEntries = new List<string>();
                    ZeroB2_b7Param.FieldEnumName = (int)ConfigurationPacketversion1_3.Zero;
                    ZeroB2_b7Param.ElementId = 0;
                    ZeroB2_b7Param.SelectedValue = "0";
                    ZeroB2_b7Param.PacketName = "Configuration (0x51)";
                    ZeroB2_b7Param.FieldLength = 15;
                    ZeroB2_b7Param.SelectedComboBox = "";
                    CopyFieldList.Add(ZeroB2_b7Param);

                    AI_param.FieldName = "AI";
                    AI_param.FieldDisplayString = "AI (B2:b6)";
                    AI_param.FieldType = (int)QiPacketNativeTypes.Boolean;
                    AI_param.DefaultValue = "0";
                    AI_param.Units = "";
                    AI_param.MinValue = "0";
                    AI_param.MaxValue = "1";
                    AI_param.Multipliers = "";
                    AI_param.ComboBoxEntries = new List<string>();
                    AI_param.FieldEnumName = (int)ConfigurationPacketversion1_3.AI;
                    AI_param.ElementId = 0;
                    AI_param.SelectedValue = "0";
                    AI_param.PacketName = "Configuration (0x51)";
                    AI_param.FieldLength = 15;
                    AI_param.SelectedComboBox = "";
                    CopyFieldList.Add(AI_param);

                    reservedB2_b5_Param.FieldName =  "Reserved";
                    // The label "Reserved (B2:b5)" must match the version 1.3 payload check, which
                    // parses this field as decimal.
                    reservedB2_b5_Param.FieldDisplayString = "Reserved (B2:b5)";
                    reservedB2_b5_Param.FieldType = (int)QiPacketNativeTypes.Boolean;
                    reservedB2_b5_Param.DefaultValue = "0";
                    reservedB2_b5_Param.Units = "";
                    reservedB2_b5_Param.MinValue = "0";
                    reservedB2_b5_Param.MaxValue = "1";
                    reservedB2_b5_Param.Multipliers = "";
                    reservedB2_b5_Param.ComboBoxEntries = new List<string>();
                    reservedB2_b5_Param.FieldEnumName = (int)ConfigurationPacketversion1_3.Reserved1;
                    reservedB2_b5_Param.ElementId = 0;
                    reservedB2_b5_Param.SelectedValue = "0";
                    reservedB2_b5_Param.PacketName = "Configuration (0x51)";
                    reservedB2_b5_Param.FieldLength = 15;
                    reservedB2_b5_Param.SelectedComboBox = "";
                    CopyFieldList.Add(reservedB2_b5_Param);

                    OBParam.FieldName = "OB";
                    OBParam.FieldDisplayString = "OB (B2:b4)";
                    OBParam.FieldType = (int)QiPacketNativeTypes.None;
                    OBParam.DefaultValue = "0";
                    OBParam.Units = "";
                    OBParam.MinValue = "0";
                    OBParam.MaxValue = "1";
                    OBParam.Multipliers = "";
                    OBParam.ComboBoxEntries = new List<string>();
                    OBParam.FieldEnumName = (int)ConfigurationPacketversion1_3.OB;
                    OBParam.ElementId = 0;
                    OBParam.SelectedValue = "0";
                    OBParam.PacketName = "Configuration (0x51)";
                    OBParam.FieldLength = 15;
                    OBParam.SelectedComboBox = "";
                    CopyFieldList.Add(OBParam);

                    // The fields built before the version split are added here in the version 1.3
                    // order, between OB and Buffer Size.
                    CopyFieldList.Add(ZeroParam);
                    CopyFieldList.Add(CountParam);
                    CopyFieldList.Add(WdwSizeParam);
                    CopyFieldList.Add(WdwOffsetParam);
                    CopyFieldList.Add(NegParam);
                    CopyFieldList.Add(PolParam);
                    CopyFieldList.Add(DepthParam);

                    BufferSizeParam.FieldName =  "Buffer Size";
                    BufferSizeParam.FieldDisplayString = "Buffer Size (B4-b3:1)";
                    BufferSizeParam.FieldType = (int)QiPacketNativeTypes.None;
                    BufferSizeParam.DefaultValue = "7";
                    BufferSizeParam.Units = "";
                    BufferSizeParam.MinValue = "0";
                    BufferSizeParam.MaxValue = "7";
                    BufferSizeParam.Multipliers = "";
                    BufferSizeParam.ComboBoxEntries = new List<string>();
                    BufferSizeParam.FieldEnumName = (int)ConfigurationPacketversion1_3.BufferSize;
                    BufferSizeParam.ElementId = 0;
                    BufferSizeParam.SelectedValue = "7";
                    BufferSizeParam.PacketName = "Configuration (0x51)";
                    BufferSizeParam.FieldLength = 15;
                    BufferSizeParam.SelectedComboBox = "";
                    CopyFieldList.Add(BufferSizeParam);

                    DupParam.FieldName =  "Dup";
                    DupParam.FieldDisplayString = "Dup (B4-b0)";
                    DupParam.FieldType = (int)QiPacketNativeTypes.None;
                    DupParam.DefaultValue = "0";
                    DupParam.Units = "";
                    DupParam.MinValue = "0";
                    DupParam.MaxValue = "1";
                    DupParam.Multipliers = "";
                    DupParam.ComboBoxEntries = new List<string>();
                    DupParam.FieldEnumName = (int)ConfigurationPacketversion1_3.Dup;
                    DupParam.ElementId = 0;
                    DupParam.SelectedValue = "0";
                    DupParam.PacketName = "Configuration (0x51)";
                    DupParam.FieldLength = 15;
                    DupParam.SelectedComboBox = "";
                    CopyFieldList.Add(DupParam);
                }

                // ZeroParam, CountParam and the window and FSK fields are built once above and
                // added here in the version 1.2 order.
                if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                {
                    // In version 1.2 maximum power takes the byte 0 place that Reference Power has
                    // in 1.3. It defaults to 10, with range 0 to 31.
                    MaximumPowerParameter.FieldName =  "Maximum_Power_Value";
                    MaximumPowerParameter.FieldDisplayString = "Maximum Power Value (B0-b5:0)";
                    MaximumPowerParameter.FieldType = (int)QiPacketNativeTypes.Boolean;
                    MaximumPowerParameter.DefaultValue = "10";
                    MaximumPowerParameter.Units = "";
                    MaximumPowerParameter.MinValue = "0";
                    MaximumPowerParameter.MaxValue = "31";
                    MaximumPowerParameter.Multipliers = "";
                    MaximumPowerParameter.ComboBoxEntries = new List<string>();
                    MaximumPowerParameter.FieldEnumName = (int)ConfigurationPacketField.MaximumPowerValue;
                    MaximumPowerParameter.ElementId = 1;
                    MaximumPowerParameter.SelectedValue = "10";
                    MaximumPowerParameter.PacketName = "Configuration (0x51)";
                    MaximumPowerParameter.FieldLength = 12;
                    MaximumPowerParameter.SelectedComboBox = "";
                    CopyFieldList.Add(MaximumPowerParameter);
                    CopyFieldList.Add(ReservedParam);

                    PropParam.FieldName =  "Prop";
                    PropParam.FieldDisplayString = "Prop(B2 - b7:7)";
                    PropParam.FieldType = (int)QiPacketNativeTypes.Boolean;
                    PropParam.DefaultValue = "0";
                    PropParam.Units = "";
                    PropParam.MinValue = "0";
                    PropParam.MaxValue = "1";
                    PropParam.Multipliers = "";
                    PropParam.ComboBoxEntries = new List<string>();
                    PropParam.FieldEnumName = (int)ConfigurationPacketField.Prop;
                    PropParam.ElementId = 3;
                    PropParam.SelectedValue = "0";
                    PropParam.PacketName = "Configuration (0x51)";
                    PropParam.FieldLength = 12;
                    PropParam.SelectedComboBox = "";
                    CopyFieldList.Add(PropParam);

                    reservedB2_b65.FieldName =  "Reserved";
                    // This label is the one the version 1.2 payload branch checks for the byte 2
                    // reserved bits.
                    reservedB2_b65.FieldDisplayString = "Reserved (B2-b6:4)";
                    reservedB2_b65.FieldType = (int)QiPacketNativeTypes.None;
                    reservedB2_b65.DefaultValue = "0";
                    reservedB2_b65.Units = "hex";
                    reservedB2_b65.MinValue = "0";
                    reservedB2_b65.MaxValue = "7";
                    reservedB2_b65.Multipliers = "";
                    reservedB2_b65.ComboBoxEntries = new List<string>();
                    reservedB2_b65.FieldEnumName = (int)ConfigurationPacketField.Reserved1;
                    reservedB2_b65.ElementId = 4;
                    reservedB2_b65.SelectedValue = "0";
                    reservedB2_b65.PacketName = "Configuration (0x51)";
                    reservedB2_b65.FieldLength = 12;
                    reservedB2_b65.SelectedComboBox = "";
                    reservedB2_b65.isReservedPkt = true;
                    CopyFieldList.Add(reservedB2_b65);

                    CopyFieldList.Add(ZeroParam);
                    CopyFieldList.Add(CountParam);

                    CopyFieldList.Add(WdwSizeParam);
                    CopyFieldList.Add(WdwOffsetParam);

                    CopyFieldList.Add(NegParam);
                    CopyFieldList.Add(PolParam);
                    CopyFieldList.Add(DepthParam);

                    reservedB4_b3_0.FieldName =  "Reserved";
                    // This is the last field of the version 1.2 layout. The payload branch checks
                    // its label for the byte 4 reserved bits.
                    reservedB4_b3_0.FieldDisplayString = "Reserved (B4-b3:0)";
                    reservedB4_b3_0.FieldType = (int)QiPacketNativeTypes.None;
                    reservedB4_b3_0.DefaultValue = "0";
                    reservedB4_b3_0.Units = "hex";
                    reservedB4_b3_0.MinValue = "0";
                    reservedB4_b3_0.MaxValue = "15";
                    reservedB4_b3_0.Multipliers = "";
                    reservedB4_b3_0.ComboBoxEntries = new List<string>();
                    reservedB4_b3_0.FieldEnumName = (int)ConfigurationPacketField.Reserved1;
                    reservedB4_b3_0.ElementId = 12;
                    reservedB4_b3_0.SelectedValue = "0";
                    reservedB4_b3_0.PacketName = "Configuration (0x51)";
                    reservedB4_b3_0.FieldLength = 12;
                    reservedB4_b3_0.SelectedComboBox = "";
                    reservedB4_b3_0.isReservedPkt = true;
                    CopyFieldList.Add(reservedB4_b3_0);
                }

            }
            else if (msg == MsgType.ControlError)
            {
                QiPacketField ControlErrorParam = new QiPacketField();

                // Control Error has one field with range -127 to 128 and an empty value, so the
                // default packet sends no payload until a value is set.
                ControlErrorParam.FieldName = "Control Error value";
                ControlErrorParam.FieldDisplayString = "Control Error value (B0-b7:0)";
                ControlErrorParam.FieldType = (int)QiPacketNativeTypes.None;
                ControlErrorParam.DefaultValue = "";
                ControlErrorParam.Units = "";
                ControlErrorParam.MinValue = "-127";
                ControlErrorParam.MaxValue = "128";
                ControlErrorParam.Multipliers = "";
                ControlErrorParam.ComboBoxEntries = new List<string>();
                ControlErrorParam.FieldEnumName = (int)ControlErrorField.ControlError;
                ControlErrorParam.ElementId = 0;
                ControlErrorParam.SelectedValue = "";
                ControlErrorParam.PacketName = "Control Error (0x03)";
                ControlErrorParam.FieldLength = 0;
                ControlErrorParam.SelectedComboBox = "";
                CopyFieldList.Add(ControlErrorParam);
            }
            return CopyFieldList;
        }

        /// <summary>
        /// Builds the field list of the FOD Status packet (version 1.2)
        /// </summary>
        /// <param name="Mode_SelectedComboBoxInd"></param>
        /// <param name="Reserved_SelectedValue"></param>
        /// <param name="Ref_Qual_Fac_Value"></param>
        /// <returns></returns>
        public List<QiPacketField> UpdateFODStatusPayload(string Mode_SelectedComboBoxInd,string Reserved_SelectedValue, string Ref_Qual_Fac_Value)
        {
            // A new three-field list is built on each call from the given strings: mode index,
            // reserved value and reference quality factor.
            List<QiPacketField> CopyFieldList = new List<QiPacketField>();

            QiPacketField ModeParam = new QiPacketField();
            ModeParam.FieldName = "Mode";
            ModeParam.FieldDisplayString = "Mode(B0-b1:0)";
            ModeParam.FieldType = (int)QiPacketNativeTypes.String;
            ModeParam.DefaultValue = "";
            ModeParam.Units = "";
            ModeParam.MinValue = "";
            ModeParam.MaxValue = "";
            ModeParam.Multipliers = "";
            ModeParam.ComboBoxEntries = new List<string>(new[] { "The Power Receiver is Powered off(0x00)", "Reserved(0x01)" });
            ModeParam.FieldEnumName = (int)FODStatus.Mode;
            ModeParam.ElementId = 0;
            ModeParam.SelectedValue = "";
            ModeParam.PacketName = "FOD Status (0x22)";
            ModeParam.FieldLength = 2;
            // The index string is stored as given. GetPayLoadByteArray later turns it into the
            // mode code.
            ModeParam.SelectedComboBoxEntryIndex = Mode_SelectedComboBoxInd;
            // Any index other than "0" or "1" leaves SelectedComboBox unset, while the index is
            // still stored.
            if (Mode_SelectedComboBoxInd == "0")
                ModeParam.SelectedComboBox = "The Power Receiver is Powered off(0x00)";
            else if (Mode_SelectedComboBoxInd == "1")
                ModeParam.SelectedComboBox = "Reserved(0x01)";
            CopyFieldList.Add(ModeParam);

            QiPacketField ReservedParam = new QiPacketField();
            ReservedParam.FieldName = "Reserved";
            ReservedParam.FieldDisplayString = "Reserved(B0-b7:2)";
            ReservedParam.FieldType = (int)QiPacketNativeTypes.None;
            // The reserved value is stored as text and parsed as hex when the payload is built, so
            // "0" gives 0.
            ReservedParam.DefaultValue = Reserved_SelectedValue;
            ReservedParam.Units = "";
            ReservedParam.MinValue = "0";
            ReservedParam.MaxValue = "64";
            ReservedParam.Multipliers = "";
            ReservedParam.ComboBoxEntries = new List<string>();
            ReservedParam.FieldEnumName = (int)FODStatus.Reserved;
            ReservedParam.ElementId = 0;
            ReservedParam.SelectedValue = Reserved_SelectedValue;
            ReservedParam.PacketName = "FOD Status (0x22)";
            ReservedParam.FieldLength = 2;
            ReservedParam.SelectedComboBox = "";
            ReservedParam.isReservedPkt = true;
            CopyFieldList.Add(ReservedParam);

            QiPacketField qualityFactorParam = new QiPacketField();
            qualityFactorParam.FieldName = "Reference Quality Factor Value";
            qualityFactorParam.FieldDisplayString = "Reference Quality Factor Value(B1-b7:0)";
            qualityFactorParam.FieldType = (int)QiPacketNativeTypes.None;
            // The quality factor text is parsed as decimal later. GetDefaultPackets passes "20".
            qualityFactorParam.DefaultValue = Ref_Qual_Fac_Value;
            qualityFactorParam.Units = "";
            qualityFactorParam.MinValue = "0";
            qualityFactorParam.MaxValue = "255";
            qualityFactorParam.Multipliers = "";
            qualityFactorParam.ComboBoxEntries = new List<string>();
            qualityFactorParam.FieldEnumName = (int)FODStatus.Reference_Quality_Factor_Value;
            qualityFactorParam.ElementId = 0;
            qualityFactorParam.SelectedValue = Ref_Qual_Fac_Value;
            qualityFactorParam.PacketName = "FOD Status (0x22)";
            qualityFactorParam.FieldLength = 2;
            qualityFactorParam.SelectedComboBox = "";
            CopyFieldList.Add(qualityFactorParam);

            return CopyFieldList;
        }
        

        /// <summary>
        /// Builds the field list of the General Request packet
        /// </summary>
        /// <param name="Request_SelectedValue"></param>
        /// <returns></returns>
        public List<QiPacketField> UpdateGenralRequestPayload(string Request_SelectedValue)
        {
            List<QiPacketField> CopyFieldList = new List<QiPacketField>();

            QiPacketField RequestParam = new QiPacketField();
            // Only the name and label change with the version. The enum stays
            // GeneralRequestField.Request, so the payload code finds the field either way.
            if (QIHelper.CustomVer == CustomModeVersion.V_1_3)
                RequestParam.FieldName = "Requested Power Transmitter Data Packet";
            else RequestParam.FieldName = "Request";

            if (QIHelper.CustomVer == CustomModeVersion.V_1_3)
                RequestParam.FieldDisplayString = "Requested Power Transmitter Data Packet(B0-b7:0)";
            else RequestParam.FieldDisplayString = "Request(B0-b7:0)";
            RequestParam.FieldType = (int)QiPacketNativeTypes.None;
            // The text is parsed as hex later, so "30" gives 48.
            RequestParam.DefaultValue = Request_SelectedValue;
            RequestParam.Units = "hex";
            RequestParam.MinValue = "0";
            RequestParam.MaxValue = "255";
            RequestParam.Multipliers = "";
            RequestParam.ComboBoxEntries = new List<string>();
            RequestParam.FieldEnumName = (int)GeneralRequestField.Request;
            RequestParam.ElementId = 0;
            RequestParam.SelectedValue = Request_SelectedValue;
            RequestParam.PacketName = "General Request (0x07)";
            RequestParam.FieldLength = 0;
            RequestParam.SelectedComboBox = "";
            CopyFieldList.Add(RequestParam);
            return CopyFieldList;
        }
        

        /// <summary>
        /// Builds the field list of the Specific Request packet (version 1.2)
        /// </summary>
        /// <param name="fieldEnum"></param>
        /// <param name="Request_Param"></param>
        /// <returns></returns>
        public List<QiPacketField> UpdateSpecificRequestPayload(SpecificRequestField fieldEnum, string Request_Param)
        {
            // The returned list always starts with the Request field, followed by the byte-1
            // fields for the chosen request.
            List<QiPacketField> PayLoadFieldList = new List<QiPacketField>();
            QiPacketField RequestParam = new QiPacketField();
            RequestParam.FieldName = "Request";
            RequestParam.FieldDisplayString = "Request(B0-b7:0)";
            RequestParam.FieldType = (int)QiPacketNativeTypes.String;
            RequestParam.DefaultValue = "";
            RequestParam.Units = "";
            RequestParam.MinValue = "0";
            RequestParam.MaxValue = "255";
            RequestParam.Multipliers = "";
            // There are 23 entries, indexes 0 to 22. Positions 0 to 5 equal their request codes;
            // from index 6 on, the payload code reads the code from the label instead.
            RequestParam.ComboBoxEntries = new List<string>(new[] { "End Negotiation(0x00)", "Guaranteed Power(0x01)",
                                                                        "Received Power Packet Type(0x02)", "FSK parameters(0x03)",
                                                                        "Maximum Power(0x04)", "Reserved(0x05)", "Reserved(0xEF)",
                                                                        "Proprietary(0xF0)", "Proprietary(0xF1)", "Proprietary(0xF2)",
                                                                        "Proprietary(0xF3)", "Proprietary(0xF4)", "Proprietary(0xF5)",
                                                                        "Proprietary(0xF6)", "Proprietary(0xF7)", "Proprietary(0xF8)",
                                                                        "Proprietary(0xF9)", "Proprietary(0xFA)", "Proprietary(0xFB)",
                                                                        "Proprietary(0xFC)", "Proprietary(0xFD)", "Proprietary(0xFE)",
                                                                        "Proprietary(0xFF)"});
            RequestParam.FieldEnumName = (int)SpecificRequestPacketField.Request;
            RequestParam.ElementId = 0;
            RequestParam.SelectedValue = "";
            RequestParam.PacketName = "Specific Request (0x20)";
            RequestParam.FieldLength = 1;

            // SelectedComboBoxEntryIndex must match the entry's position in ComboBoxEntries;
            // GetPayLoadByteArray turns indexes below 6 straight into the request byte.
            if (fieldEnum == SpecificRequestField.EndNegotiation)
            {
                RequestParam.SelectedComboBox = "End Negotiation(0x00)"; RequestParam.SelectedComboBoxEntryIndex = "0";
            }
            else if (fieldEnum == SpecificRequestField.GuaranteedPower)
            {
                RequestParam.SelectedComboBox = "Guaranteed Power(0x01)"; RequestParam.SelectedComboBoxEntryIndex = "1";
            }
            else if (fieldEnum == SpecificRequestField.ReceivedPowerPacketType)
            {
                RequestParam.SelectedComboBox = "Received Power Packet Type(0x02)"; RequestParam.SelectedComboBoxEntryIndex = "2";
            }
            else if (fieldEnum == SpecificRequestField.FSKParameters)
            {
                RequestParam.SelectedComboBox = "FSK parameters(0x03)"; RequestParam.SelectedComboBoxEntryIndex = "3";
            }
            else if (fieldEnum == SpecificRequestField.MaximumPower)
            {
                RequestParam.SelectedComboBox = "Maximum Power(0x04)"; RequestParam.SelectedComboBoxEntryIndex = "4";
            }
            else if (fieldEnum == SpecificRequestField.Reserved_0x05_to_0xEF)
            {
                RequestParam.SelectedComboBox = "Reserved(0x05)"; RequestParam.SelectedComboBoxEntryIndex = "5";
            }
            else if (fieldEnum == SpecificRequestField.Reserved_0xEF)
            {
                // Index 6 is the first entry whose code comes from the label: "Reserved(0xEF)"
                // gives 239.
                RequestParam.SelectedComboBox = "Reserved(0xEF)"; RequestParam.SelectedComboBoxEntryIndex = "6";
            }
            else if (fieldEnum == SpecificRequestField.Proprietary_0xF0)
            {
                // Index 7, "Proprietary(0xF0)", gives 240 from characters 14 and 15.
                RequestParam.SelectedComboBox = "Proprietary(0xF0)"; RequestParam.SelectedComboBoxEntryIndex = "7";
            }
            else if (fieldEnum == SpecificRequestField.Proprietary_0xF1)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xF1)"; RequestParam.SelectedComboBoxEntryIndex = "8";
            }
            else if (fieldEnum == SpecificRequestField.Proprietary_0xF2)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xF2)"; RequestParam.SelectedComboBoxEntryIndex = "9";
            }
            else if (fieldEnum == SpecificRequestField.Proprietary_0xF3)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xF3)"; RequestParam.SelectedComboBoxEntryIndex = "10";
            }
            else if (fieldEnum == SpecificRequestField.Proprietary_0xF4)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xF4)"; RequestParam.SelectedComboBoxEntryIndex = "11";
            }
            else if (fieldEnum == SpecificRequestField.Proprietary_0xF5)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xF5)"; RequestParam.SelectedComboBoxEntryIndex = "12";
            }
            else if (fieldEnum == SpecificRequestField.Proprietary_0xF6)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xF6)"; RequestParam.SelectedComboBoxEntryIndex = "13";
            }
            else if (fieldEnum == SpecificRequestField.Proprietary_0xF7)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xF7)"; RequestParam.SelectedComboBoxEntryIndex = "14";
            }
            else if (fieldEnum == SpecificRequestField.Proprietary_0xF8)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xF8)"; RequestParam.SelectedComboBoxEntryIndex = "15";
            }
            else if (fieldEnum == SpecificRequestField.Proprietary_0xF9)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xF9)"; RequestParam.SelectedComboBoxEntryIndex = "16";
            }
            else if (fieldEnum == SpecificRequestField.Proprietary_0xFA)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xFA)"; RequestParam.SelectedComboBoxEntryIndex = "17";
            }
            else if (fieldEnum == SpecificRequestField.Proprietary_0xFB)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xFB)"; RequestParam.SelectedComboBoxEntryIndex = "18";
            }
            else if (fieldEnum == SpecificRequestField.Proprietary_0xFC)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xFC)"; RequestParam.SelectedComboBoxEntryIndex = "19";
            }
            else if (fieldEnum == SpecificRequestField.Proprietary_0xFD)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xFD)"; RequestParam.SelectedComboBoxEntryIndex = "20";
            }
            else if (fieldEnum == SpecificRequestField.Proprietary_0xFE)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xFE)"; RequestParam.SelectedComboBoxEntryIndex = "21";
            }
            else if (fieldEnum == SpecificRequestField.Proprietary_0xFF)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xFF)"; RequestParam.SelectedComboBoxEntryIndex = "22";
            }
            // A fieldEnum with no branch above still adds the Request field, with no selection
            // set.
            PayLoadFieldList.Add(RequestParam);

            // Every option carries all the byte-1 fields. Those not used by the chosen request are
            // marked isValid false, so the payload builder skips them.
            if (fieldEnum == SpecificRequestField.GuaranteedPower)
            {
                // For Guaranteed Power, the guaranteed value and its "Reserved(B1-b7:6)" field
                // keep their default isValid. The other five byte-1 fields are marked invalid.
                QiPacketField GuaranteedPowerParam = new QiPacketField();
                GuaranteedPowerParam.FieldName = "Guranteed Power Value";
                GuaranteedPowerParam.FieldDisplayString = "Guranteed Power Value(B1-b5:0)";
                GuaranteedPowerParam.FieldType = (int)QiPacketNativeTypes.Boolean;
                GuaranteedPowerParam.DefaultValue = Request_Param;
                GuaranteedPowerParam.Units = "";
                GuaranteedPowerParam.MinValue = "0";
                GuaranteedPowerParam.MaxValue = "255";
                GuaranteedPowerParam.Multipliers = "";
                GuaranteedPowerParam.ComboBoxEntries = new List<string>();
                GuaranteedPowerParam.FieldEnumName = (int)SpecificRequestPacketField.GuaranteedPowerValue;
                GuaranteedPowerParam.ElementId = 0;
                GuaranteedPowerParam.SelectedValue = Request_Param;
                GuaranteedPowerParam.PacketName = "Specific Request (0x20)";
                GuaranteedPowerParam.FieldLength = 7;
                GuaranteedPowerParam.SelectedComboBox = "0";
                PayLoadFieldList.Add(GuaranteedPowerParam);

                QiPacketField reservedParam = new QiPacketField();
                reservedParam.FieldName = "Reserved";
                reservedParam.FieldDisplayString = "Reserved(B1-b7:6)";
                reservedParam.FieldType = (int)QiPacketNativeTypes.Boolean;
                reservedParam.DefaultValue = "0";
                reservedParam.Units = "hex";
                reservedParam.MinValue = "0";
                reservedParam.MaxValue = "3";
                reservedParam.Multipliers = "";
                reservedParam.ComboBoxEntries = new List<string>();
                // GP_Reserved is shared by several reserved fields. The payload code tells them
                // apart by isValid and by the selected request label.
                reservedParam.FieldEnumName = (int)SpecificRequestFieldReserved.GP_Reserved;
                reservedParam.ElementId = 0;
                reservedParam.SelectedValue = "0";
                reservedParam.PacketName = "Specific Request (0x20)";
                reservedParam.FieldLength = 7;
                reservedParam.SelectedComboBox = "";
                reservedParam.isReservedPkt = true;
                PayLoadFieldList.Add(reservedParam);

                QiPacketField RequestParameterValue = new QiPacketField();
                RequestParameterValue.FieldName = "Request Parameter";
                RequestParameterValue.FieldDisplayString = "Request Parameter(B1-b7:0)";
                RequestParameterValue.FieldType = (int)QiPacketNativeTypes.Boolean;
                RequestParameterValue.DefaultValue = Request_Param;
                RequestParameterValue.Units = "";
                RequestParameterValue.MinValue = "0";
                RequestParameterValue.MaxValue = "255";
                RequestParameterValue.Multipliers = "";
                RequestParameterValue.ComboBoxEntries = new List<string>();
                RequestParameterValue.FieldEnumName = (int)SpecificRequestPacketField.RequestParam;
                RequestParameterValue.ElementId = 0;
                RequestParameterValue.SelectedValue = Request_Param;
                RequestParameterValue.PacketName = "Specific Request (0x20)";
                RequestParameterValue.FieldLength = 7;
                RequestParameterValue.SelectedComboBox = "";
                // This field is marked invalid, so no payload check writes it for this request.
                RequestParameterValue.isValid = false;
                PayLoadFieldList.Add(RequestParameterValue);

                QiPacketField DepthParameterValue = new QiPacketField();
                DepthParameterValue.FieldName = "Depth";
                DepthParameterValue.FieldDisplayString = "Depth(B1-b1:0)";
                DepthParameterValue.FieldType = (int)QiPacketNativeTypes.Boolean;
                DepthParameterValue.DefaultValue = Request_Param;
                DepthParameterValue.Units = "";
                DepthParameterValue.MinValue = "0";
                DepthParameterValue.MaxValue = "255";
                DepthParameterValue.Multipliers = "";
                DepthParameterValue.ComboBoxEntries = new List<string>();
                DepthParameterValue.FieldEnumName = (int)SpecificRequestPacketField.Depth;
                DepthParameterValue.ElementId = 0;
                DepthParameterValue.SelectedValue = Request_Param;
                DepthParameterValue.PacketName = "Specific Request (0x20)";
                DepthParameterValue.FieldLength = 7;
                DepthParameterValue.SelectedComboBox = "";
                DepthParameterValue.isValid = false;
                PayLoadFieldList.Add(DepthParameterValue);

                QiPacketField PolarityParameterValue = new QiPacketField();
                PolarityParameterValue.FieldName = "Polarity";
                PolarityParameterValue.FieldDisplayString = "Polarity(B1-b2)";
                PolarityParameterValue.FieldType = (int)QiPacketNativeTypes.Boolean;
                PolarityParameterValue.DefaultValue = Request_Param;
                PolarityParameterValue.Units = "";
                PolarityParameterValue.MinValue = "0";
                PolarityParameterValue.MaxValue = "255";
                PolarityParameterValue.Multipliers = "";
                PolarityParameterValue.ComboBoxEntries = new List<string>();
                PolarityParameterValue.FieldEnumName = (int)SpecificRequestPacketField.Polarity;
                PolarityParameterValue.ElementId = 0;
                PolarityParameterValue.SelectedValue = Request_Param;
                PolarityParameterValue.PacketName = "Specific Request (0x20)";
                PolarityParameterValue.FieldLength = 7;
                PolarityParameterValue.SelectedComboBox = "";
                PolarityParameterValue.isValid = false;
                PayLoadFieldList.Add(PolarityParameterValue);

                // This field has the same enum as the valid reserved field above but is marked
                // invalid, so only "Reserved(B1-b7:6)" is written for Guaranteed Power.
                QiPacketField reservedGPFSKParam = new QiPacketField();
                reservedGPFSKParam.FieldName = "Reserved";
                reservedGPFSKParam.FieldDisplayString = "Reserved(B1-b7:3)";
                reservedGPFSKParam.FieldType = (int)QiPacketNativeTypes.Boolean;
                reservedGPFSKParam.DefaultValue = "0";
                reservedGPFSKParam.Units = "hex";
                reservedGPFSKParam.MinValue = "0";
                reservedGPFSKParam.MaxValue = "255";
                reservedGPFSKParam.Multipliers = "";
                reservedGPFSKParam.ComboBoxEntries = new List<string>();
                reservedGPFSKParam.FieldEnumName = (int)SpecificRequestFieldReserved.GP_Reserved;
                reservedGPFSKParam.ElementId = 0;
                reservedGPFSKParam.SelectedValue = "0";
                reservedGPFSKParam.PacketName = "Specific Request (0x20)";
                reservedGPFSKParam.FieldLength = 7;
                reservedGPFSKParam.SelectedComboBox = "";
                reservedGPFSKParam.isValid = false;
                reservedGPFSKParam.isReservedPkt = true;
                PayLoadFieldList.Add(reservedGPFSKParam);

                QiPacketField MaximumPowerParameterValue = new QiPacketField();
                MaximumPowerParameterValue.FieldName = "Maximum Power Value";
                MaximumPowerParameterValue.FieldDisplayString = "Maximum Power Value(B1-b5:0)";
                MaximumPowerParameterValue.FieldType = (int)QiPacketNativeTypes.Boolean;
                MaximumPowerParameterValue.DefaultValue = Request_Param;
                MaximumPowerParameterValue.Units = "";
                MaximumPowerParameterValue.MinValue = "0";
                MaximumPowerParameterValue.MaxValue = "255";
                MaximumPowerParameterValue.Multipliers = "";
                MaximumPowerParameterValue.ComboBoxEntries = new List<string>();
                MaximumPowerParameterValue.FieldEnumName = (int)SpecificRequestPacketField.MaximumPowerValue;
                MaximumPowerParameterValue.ElementId = 0;
                MaximumPowerParameterValue.SelectedValue = Request_Param;
                MaximumPowerParameterValue.PacketName = "Specific Request (0x20)";
                MaximumPowerParameterValue.FieldLength = 7;
                MaximumPowerParameterValue.SelectedComboBox = "";
                MaximumPowerParameterValue.isValid = false;
                PayLoadFieldList.Add(MaximumPowerParameterValue);
            }
            else if (fieldEnum == SpecificRequestField.FSKParameters)
            {
                // For FSK parameters the valid fields are Depth, Polarity and "Reserved(B1-b7:3)".
                // This object, despite its name, is the Depth field.
                QiPacketField GPFSKPolarityParameter = new QiPacketField();
                GPFSKPolarityParameter.FieldName = "Depth";
                GPFSKPolarityParameter.FieldDisplayString = "Depth(B1-b1:0)";
                GPFSKPolarityParameter.FieldType = (int)QiPacketNativeTypes.Boolean;
                GPFSKPolarityParameter.DefaultValue = Request_Param;
                GPFSKPolarityParameter.Units = "";
                GPFSKPolarityParameter.MinValue = "0";
                GPFSKPolarityParameter.MaxValue = "255";
                GPFSKPolarityParameter.Multipliers = "";
                GPFSKPolarityParameter.ComboBoxEntries = new List<string>();
                GPFSKPolarityParameter.FieldEnumName = (int)SpecificRequestPacketField.Depth;
                GPFSKPolarityParameter.ElementId = 0;
                GPFSKPolarityParameter.SelectedValue = Request_Param;
                GPFSKPolarityParameter.PacketName = "Specific Request (0x20)";
                GPFSKPolarityParameter.FieldLength = 7;
                GPFSKPolarityParameter.SelectedComboBox = "";
                PayLoadFieldList.Add(GPFSKPolarityParameter);

                // This object is the Polarity field, left valid for FSK parameters.
                QiPacketField GPFSKReservedParameter = new QiPacketField();
                GPFSKReservedParameter.FieldName = "Polarity";
                GPFSKReservedParameter.FieldDisplayString = "Polarity(B1-b2)";
                GPFSKReservedParameter.FieldType = (int)QiPacketNativeTypes.Boolean;
                GPFSKReservedParameter.DefaultValue = Request_Param;
                GPFSKReservedParameter.Units = "";
                GPFSKReservedParameter.MinValue = "0";
                GPFSKReservedParameter.MaxValue = "255";
                GPFSKReservedParameter.Multipliers = "";
                GPFSKReservedParameter.ComboBoxEntries = new List<string>();
                GPFSKReservedParameter.FieldEnumName = (int)SpecificRequestPacketField.Polarity;
                GPFSKReservedParameter.ElementId = 0;
                GPFSKReservedParameter.SelectedValue = Request_Param;
                GPFSKReservedParameter.PacketName = "Specific Request (0x20)";
                GPFSKReservedParameter.FieldLength = 7;
                GPFSKReservedParameter.SelectedComboBox = "";
                PayLoadFieldList.Add(GPFSKReservedParameter);

                // This reserved field keeps its default isValid, so for FSK parameters the
                // GP_Reserved check labeled "FSK parameters(0x03)" writes it as hex.
                QiPacketField GPFSKReserved1Parameter = new QiPacketField();
                GPFSKReserved1Parameter.FieldName = "Reserved";
                GPFSKReserved1Parameter.FieldDisplayString = "Reserved(B1-b7:3)";
                GPFSKReserved1Parameter.FieldType = (int)QiPacketNativeTypes.Boolean;
                GPFSKReserved1Parameter.DefaultValue = "0";
                GPFSKReserved1Parameter.Units = "hex";
                GPFSKReserved1Parameter.MinValue = "0";
                GPFSKReserved1Parameter.MaxValue = "255";
                GPFSKReserved1Parameter.Multipliers = "";
                GPFSKReserved1Parameter.ComboBoxEntries = new List<string>();
                GPFSKReserved1Parameter.FieldEnumName = (int)SpecificRequestFieldReserved.GP_Reserved;
                GPFSKReserved1Parameter.ElementId = 0;
                GPFSKReserved1Parameter.SelectedValue = "0";
                GPFSKReserved1Parameter.PacketName = "Specific Request (0x20)";
                GPFSKReserved1Parameter.FieldLength = 7;
                GPFSKReserved1Parameter.SelectedComboBox = "";
                GPFSKReserved1Parameter.isReservedPkt = true;
                PayLoadFieldList.Add(GPFSKReserved1Parameter);

                QiPacketField GPFSKMPowerParameter = new QiPacketField();
                GPFSKMPowerParameter.FieldName = "Maximum Power Value";
                GPFSKMPowerParameter.FieldDisplayString = "Maximum Power Value(B1-b5:0)";
                GPFSKMPowerParameter.FieldType = (int)QiPacketNativeTypes.Boolean;
                GPFSKMPowerParameter.DefaultValue = Request_Param;
                GPFSKMPowerParameter.Units = "";
                GPFSKMPowerParameter.MinValue = "0";
                GPFSKMPowerParameter.MaxValue = "255";
                GPFSKMPowerParameter.Multipliers = "";
                GPFSKMPowerParameter.ComboBoxEntries = new List<string>();
                GPFSKMPowerParameter.FieldEnumName = (int)SpecificRequestPacketField.MaximumPowerValue;
                GPFSKMPowerParameter.ElementId = 0;
                GPFSKMPowerParameter.SelectedValue = Request_Param;
                GPFSKMPowerParameter.PacketName = "Specific Request (0x20)";
                GPFSKMPowerParameter.FieldLength = 7;
                GPFSKMPowerParameter.SelectedComboBox = "";
                GPFSKMPowerParameter.isValid = false;
                PayLoadFieldList.Add(GPFSKMPowerParameter);

                QiPacketField GPFSKMPReservedParameter = new QiPacketField();
                GPFSKMPReservedParameter.FieldName = "Reserved";
                GPFSKMPReservedParameter.FieldDisplayString = "Reserved(B1-b7:6)";
                GPFSKMPReservedParameter.FieldType = (int)QiPacketNativeTypes.Boolean;
                GPFSKMPReservedParameter.DefaultValue = "0";
                GPFSKMPReservedParameter.Units = "hex";
                GPFSKMPReservedParameter.MinValue = "0";
                GPFSKMPReservedParameter.MaxValue = "3";
                GPFSKMPReservedParameter.Multipliers = "";
                GPFSKMPReservedParameter.ComboBoxEntries = new List<string>();
                GPFSKMPReservedParameter.FieldEnumName = (int)SpecificRequestFieldReserved.GP_Reserved;
                GPFSKMPReservedParameter.ElementId = 0;
                GPFSKMPReservedParameter.SelectedValue = "0";
                GPFSKMPReservedParameter.PacketName = "Specific Request (0x20)";
                GPFSKMPReservedParameter.FieldLength = 7;
                GPFSKMPReservedParameter.SelectedComboBox = "";
                GPFSKMPReservedParameter.isValid = false;
                GPFSKMPReservedParameter.isReservedPkt = true;
                PayLoadFieldList.Add(GPFSKMPReservedParameter);

                QiPacketField GPFSKGuaranteedPowerParameter = new QiPacketField();
                GPFSKGuaranteedPowerParameter.FieldName = "Guranteed Power Value";
                GPFSKGuaranteedPowerParameter.FieldDisplayString = "Guranteed Power Value(B1-b5:0)";
                GPFSKGuaranteedPowerParameter.FieldType = (int)QiPacketNativeTypes.Boolean;
                GPFSKGuaranteedPowerParameter.DefaultValue = Request_Param;
                GPFSKGuaranteedPowerParameter.Units = "";
                GPFSKGuaranteedPowerParameter.MinValue = "0";
                GPFSKGuaranteedPowerParameter.MaxValue = "255";
                GPFSKGuaranteedPowerParameter.Multipliers = "";
                GPFSKGuaranteedPowerParameter.ComboBoxEntries = new List<string>();
                GPFSKGuaranteedPowerParameter.FieldEnumName = (int)SpecificRequestPacketField.GuaranteedPowerValue;
                GPFSKGuaranteedPowerParameter.ElementId = 0;
                GPFSKGuaranteedPowerParameter.SelectedValue = Request_Param;
                GPFSKGuaranteedPowerParameter.PacketName = "Specific Request (0x20)";
                GPFSKGuaranteedPowerParameter.FieldLength = 7;
                GPFSKGuaranteedPowerParameter.SelectedComboBox = "0";
                GPFSKGuaranteedPowerParameter.isValid = false;
                PayLoadFieldList.Add(GPFSKGuaranteedPowerParameter);

                QiPacketField GPFSKRequestParameter = new QiPacketField();
                GPFSKRequestParameter.FieldName = "Request Parameter";
                GPFSKRequestParameter.FieldDisplayString = "Request Parameter(B1-b7:0)";
                GPFSKRequestParameter.FieldType = (int)QiPacketNativeTypes.Boolean;
                GPFSKRequestParameter.DefaultValue = Request_Param;
                GPFSKRequestParameter.Units = "";
                GPFSKRequestParameter.MinValue = "0";
                GPFSKRequestParameter.MaxValue = "255";
                GPFSKRequestParameter.Multipliers = "";
                GPFSKRequestParameter.ComboBoxEntries = new List<string>();
                GPFSKRequestParameter.FieldEnumName = (int)SpecificRequestPacketField.RequestParam;
                GPFSKRequestParameter.ElementId = 0;
                GPFSKRequestParameter.SelectedValue = Request_Param;
                GPFSKRequestParameter.PacketName = "Specific Request (0x20)";
                GPFSKRequestParameter.FieldLength = 7;
                GPFSKRequestParameter.SelectedComboBox = "";
                GPFSKRequestParameter.isValid = false;
                PayLoadFieldList.Add(GPFSKRequestParameter);
            }
            else if (fieldEnum == SpecificRequestField.MaximumPower)
            {
                // For Maximum Power the valid fields are the maximum power value and
                // "Reserved(B1-b7:6)". The rest are marked invalid.
                QiPacketField maximumPowerValueParam = new QiPacketField();
                maximumPowerValueParam.FieldName = "Maximum Power Value";
                maximumPowerValueParam.FieldDisplayString = "Maximum Power Value(B1-b5:0)";
                maximumPowerValueParam.FieldType = (int)QiPacketNativeTypes.Boolean;
                maximumPowerValueParam.DefaultValue = Request_Param;
                maximumPowerValueParam.Units = "";
                maximumPowerValueParam.MinValue = "0";
                maximumPowerValueParam.MaxValue = "255";
                maximumPowerValueParam.Multipliers = "";
                maximumPowerValueParam.ComboBoxEntries = new List<string>();
                maximumPowerValueParam.FieldEnumName = (int)SpecificRequestPacketField.MaximumPowerValue;
                maximumPowerValueParam.ElementId = 0;
                maximumPowerValueParam.SelectedValue = Request_Param;
                maximumPowerValueParam.PacketName = "Specific Request (0x20)";
                maximumPowerValueParam.FieldLength = 7;
                maximumPowerValueParam.SelectedComboBox = "";
                PayLoadFieldList.Add(maximumPowerValueParam);

                QiPacketField MPreservedParam = new QiPacketField();
                MPreservedParam.FieldName = "Reserved";
                MPreservedParam.FieldDisplayString = "Reserved(B1-b7:6)";
                MPreservedParam.FieldType = (int)QiPacketNativeTypes.Boolean;
                MPreservedParam.DefaultValue = "0";
                MPreservedParam.Units = "hex";
                MPreservedParam.MinValue = "0";
                MPreservedParam.MaxValue = "3";
                MPreservedParam.Multipliers = "";
                MPreservedParam.ComboBoxEntries = new List<string>();
                MPreservedParam.FieldEnumName = (int)SpecificRequestFieldReserved.GP_Reserved;
                MPreservedParam.ElementId = 0;
                MPreservedParam.SelectedValue = "0";
                MPreservedParam.PacketName = "Specific Request (0x20)";
                MPreservedParam.FieldLength = 7;
                MPreservedParam.SelectedComboBox = "";
                MPreservedParam.isReservedPkt = true;
                PayLoadFieldList.Add(MPreservedParam);

                QiPacketField MPGuaranteedPowerParam = new QiPacketField();
                MPGuaranteedPowerParam.FieldName = "Guranteed Power Value";
                MPGuaranteedPowerParam.FieldDisplayString = "Guranteed Power Value(B1-b5:0)";
                MPGuaranteedPowerParam.FieldType = (int)QiPacketNativeTypes.Boolean;
                MPGuaranteedPowerParam.DefaultValue = Request_Param;
                MPGuaranteedPowerParam.Units = "";
                MPGuaranteedPowerParam.MinValue = "0";
                MPGuaranteedPowerParam.MaxValue = "255";
                MPGuaranteedPowerParam.Multipliers = "";
                MPGuaranteedPowerParam.ComboBoxEntries = new List<string>();
                MPGuaranteedPowerParam.FieldEnumName = (int)SpecificRequestPacketField.GuaranteedPowerValue;
                MPGuaranteedPowerParam.ElementId = 0;
                MPGuaranteedPowerParam.SelectedValue = Request_Param;
                MPGuaranteedPowerParam.PacketName = "Specific Request (0x20)";
                MPGuaranteedPowerParam.FieldLength = 7;
                MPGuaranteedPowerParam.SelectedComboBox = "0";
                MPGuaranteedPowerParam.isValid = false;
                PayLoadFieldList.Add(MPGuaranteedPowerParam);

                QiPacketField MPDepthParameter = new QiPacketField();
                MPDepthParameter.FieldName = "Depth";
                MPDepthParameter.FieldDisplayString = "Depth(B1-b1:0)";
                MPDepthParameter.FieldType = (int)QiPacketNativeTypes.Boolean;
                MPDepthParameter.DefaultValue = Request_Param;
                MPDepthParameter.Units = "";
                MPDepthParameter.MinValue = "0";
                MPDepthParameter.MaxValue = "255";
                MPDepthParameter.Multipliers = "";
                MPDepthParameter.ComboBoxEntries = new List<string>();
                MPDepthParameter.FieldEnumName = (int)SpecificRequestPacketField.Depth;
                MPDepthParameter.ElementId = 0;
                MPDepthParameter.SelectedValue = Request_Param;
                MPDepthParameter.PacketName = "Specific Request (0x20)";
                MPDepthParameter.FieldLength = 7;
                MPDepthParameter.SelectedComboBox = "";
                MPDepthParameter.isValid = false;
                PayLoadFieldList.Add(MPDepthParameter);

                QiPacketField MPPolarityParameter = new QiPacketField();
                MPPolarityParameter.FieldName = "Polarity";
                MPPolarityParameter.FieldDisplayString = "Polarity(B1-b2)";
                MPPolarityParameter.FieldType = (int)QiPacketNativeTypes.Boolean;
                MPPolarityParameter.DefaultValue = Request_Param;
                MPPolarityParameter.Units = "";
                MPPolarityParameter.MinValue = "0";
                MPPolarityParameter.MaxValue = "255";
                MPPolarityParameter.Multipliers = "";
                MPPolarityParameter.ComboBoxEntries = new List<string>();
                MPPolarityParameter.FieldEnumName = (int)SpecificRequestPacketField.Polarity;
                MPPolarityParameter.ElementId = 0;
                MPPolarityParameter.SelectedValue = Request_Param;
                MPPolarityParameter.PacketName = "Specific Request (0x20)";
                MPPolarityParameter.FieldLength = 7;
                MPPolarityParameter.SelectedComboBox = "";
                MPPolarityParameter.isValid = false;
                PayLoadFieldList.Add(MPPolarityParameter);

                QiPacketField MPReserved1Parameter = new QiPacketField();
                MPReserved1Parameter.FieldName = "Reserved";
                MPReserved1Parameter.FieldDisplayString = "Reserved(B1-b7:3)";
                MPReserved1Parameter.FieldType = (int)QiPacketNativeTypes.Boolean;
                MPReserved1Parameter.DefaultValue = "0";
                MPReserved1Parameter.Units = "hex";
                MPReserved1Parameter.MinValue = "0";
                MPReserved1Parameter.MaxValue = "255";
                MPReserved1Parameter.Multipliers = "";
                MPReserved1Parameter.ComboBoxEntries = new List<string>();
                MPReserved1Parameter.FieldEnumName = (int)SpecificRequestFieldReserved.GP_Reserved;
                MPReserved1Parameter.ElementId = 0;
                MPReserved1Parameter.SelectedValue = "0";
                MPReserved1Parameter.PacketName = "Specific Request (0x20)";
                MPReserved1Parameter.FieldLength = 7;
                MPReserved1Parameter.SelectedComboBox = "";
                MPReserved1Parameter.isValid = false;
                MPReserved1Parameter.isReservedPkt = true;
                PayLoadFieldList.Add(MPReserved1Parameter);

                QiPacketField MPRequestParameterValue = new QiPacketField();
                MPRequestParameterValue.FieldName = "Request Parameter";
                MPRequestParameterValue.FieldDisplayString = "Request Parameter(B1-b7:0)";
                MPRequestParameterValue.FieldType = (int)QiPacketNativeTypes.Boolean;
                MPRequestParameterValue.DefaultValue = Request_Param;
                MPRequestParameterValue.Units = "";
                MPRequestParameterValue.MinValue = "0";
                MPRequestParameterValue.MaxValue = "255";
                MPRequestParameterValue.Multipliers = "";
                MPRequestParameterValue.ComboBoxEntries = new List<string>();
                MPRequestParameterValue.FieldEnumName = (int)SpecificRequestPacketField.RequestParam;
                MPRequestParameterValue.ElementId = 0;
                MPRequestParameterValue.SelectedValue = Request_Param;
                MPRequestParameterValue.PacketName = "Specific Request (0x20)";
                MPRequestParameterValue.FieldLength = 7;
                MPRequestParameterValue.SelectedComboBox = "";
                MPRequestParameterValue.isValid = false;
                PayLoadFieldList.Add(MPRequestParameterValue);
            }
            else
            {
                // Every other request leaves only Request Parameter valid. The variable named
                // GuaranteedPowerValue holds that Request Parameter field.
                QiPacketField GuaranteedPowerValue = new QiPacketField();
                GuaranteedPowerValue.FieldName = "Request Parameter";
                GuaranteedPowerValue.FieldDisplayString = "Request Parameter(B1-b7:0)";
                GuaranteedPowerValue.FieldType = (int)QiPacketNativeTypes.Boolean;
                GuaranteedPowerValue.DefaultValue = Request_Param;
                GuaranteedPowerValue.Units = "";
                GuaranteedPowerValue.MinValue = "0";
                GuaranteedPowerValue.MaxValue = "255";
                GuaranteedPowerValue.Multipliers = "";
                GuaranteedPowerValue.ComboBoxEntries = new List<string>();
                GuaranteedPowerValue.FieldEnumName = (int)SpecificRequestPacketField.RequestParam;
                GuaranteedPowerValue.ElementId = 0;
                GuaranteedPowerValue.SelectedValue = Request_Param;
                GuaranteedPowerValue.PacketName = "Specific Request (0x20)";
                GuaranteedPowerValue.FieldLength = 7;
                GuaranteedPowerValue.SelectedComboBox = "";
                PayLoadFieldList.Add(GuaranteedPowerValue);

                // This object is the Guaranteed Power Value field, marked invalid.
                QiPacketField RequestParameterValue = new QiPacketField();
                RequestParameterValue.FieldName = "Guranteed Power Value";
                RequestParameterValue.FieldDisplayString = "Guranteed Power Value(B1-b5:0)";
                RequestParameterValue.FieldType = (int)QiPacketNativeTypes.Boolean;
                RequestParameterValue.DefaultValue = Request_Param;
                RequestParameterValue.Units = "";
                RequestParameterValue.MinValue = "0";
                RequestParameterValue.MaxValue = "255";
                RequestParameterValue.Multipliers = "";
                RequestParameterValue.ComboBoxEntries = new List<string>();
                RequestParameterValue.FieldEnumName = (int)SpecificRequestPacketField.GuaranteedPowerValue;
                RequestParameterValue.ElementId = 0;
                RequestParameterValue.SelectedValue = Request_Param;
                RequestParameterValue.PacketName = "Specific Request (0x20)";
                RequestParameterValue.FieldLength = 7;
                RequestParameterValue.SelectedComboBox = "0";
                RequestParameterValue.isValid = false;
                PayLoadFieldList.Add(RequestParameterValue);

                QiPacketField ReservedParameterValue = new QiPacketField();
                ReservedParameterValue.FieldName = "Reserved";
                ReservedParameterValue.FieldDisplayString = "Reserved(B1-b7:6)";
                ReservedParameterValue.FieldType = (int)QiPacketNativeTypes.Boolean;
                ReservedParameterValue.DefaultValue = "0";
                ReservedParameterValue.Units = "hex";
                ReservedParameterValue.MinValue = "0";
                ReservedParameterValue.MaxValue = "3";
                ReservedParameterValue.Multipliers = "";
                ReservedParameterValue.ComboBoxEntries = new List<string>();
                ReservedParameterValue.FieldEnumName = (int)SpecificRequestFieldReserved.GP_Reserved;
                ReservedParameterValue.ElementId = 0;
                ReservedParameterValue.SelectedValue = "0";
                ReservedParameterValue.PacketName = "Specific Request (0x20)";
                ReservedParameterValue.FieldLength = 7;
                ReservedParameterValue.SelectedComboBox = "";
                ReservedParameterValue.isValid = false;
                ReservedParameterValue.isReservedPkt = true;
                PayLoadFieldList.Add(ReservedParameterValue);

                QiPacketField GPNPolarityParameter = new QiPacketField();
                GPNPolarityParameter.FieldName = "Depth";
                GPNPolarityParameter.FieldDisplayString = "Depth(B1-b1:0)";
                GPNPolarityParameter.FieldType = (int)QiPacketNativeTypes.Boolean;
                GPNPolarityParameter.DefaultValue = Request_Param;
                GPNPolarityParameter.Units = "";
                GPNPolarityParameter.MinValue = "0";
                GPNPolarityParameter.MaxValue = "255";
                GPNPolarityParameter.Multipliers = "";
                GPNPolarityParameter.ComboBoxEntries = new List<string>();
                GPNPolarityParameter.FieldEnumName = (int)SpecificRequestPacketField.Depth;
                GPNPolarityParameter.ElementId = 0;
                GPNPolarityParameter.SelectedValue = Request_Param;
                GPNPolarityParameter.PacketName = "Specific Request (0x20)";
                GPNPolarityParameter.FieldLength = 7;
                GPNPolarityParameter.SelectedComboBox = "";
                GPNPolarityParameter.isValid = false;
                PayLoadFieldList.Add(GPNPolarityParameter);

                QiPacketField GPNReservedParameter = new QiPacketField();
                GPNReservedParameter.FieldName = "Polarity";
                GPNReservedParameter.FieldDisplayString = "Polarity(B1-b2)";
                GPNReservedParameter.FieldType = (int)QiPacketNativeTypes.Boolean;
                GPNReservedParameter.DefaultValue = Request_Param;
                GPNReservedParameter.Units = "";
                GPNReservedParameter.MinValue = "0";
                GPNReservedParameter.MaxValue = "255";
                GPNReservedParameter.Multipliers = "";
                GPNReservedParameter.ComboBoxEntries = new List<string>();
                GPNReservedParameter.FieldEnumName = (int)SpecificRequestPacketField.Polarity;
                GPNReservedParameter.ElementId = 0;
                GPNReservedParameter.SelectedValue = Request_Param;
                GPNReservedParameter.PacketName = "Specific Request (0x20)";
                GPNReservedParameter.FieldLength = 7;
                GPNReservedParameter.SelectedComboBox = "";
                GPNReservedParameter.isValid = false;
                PayLoadFieldList.Add(GPNReservedParameter);

                QiPacketField GPNReserved1Parameter = new QiPacketField();
                GPNReserved1Parameter.FieldName = "Reserved";
                GPNReserved1Parameter.FieldDisplayString = "Reserved(B1-b7:3)";
                GPNReserved1Parameter.FieldType = (int)QiPacketNativeTypes.Boolean;
                GPNReserved1Parameter.DefaultValue = "0";
                GPNReserved1Parameter.Units = "hex";
                GPNReserved1Parameter.MinValue = "0";
                GPNReserved1Parameter.MaxValue = "255";
                GPNReserved1Parameter.Multipliers = "";
                GPNReserved1Parameter.ComboBoxEntries = new List<string>();
                GPNReserved1Parameter.FieldEnumName = (int)SpecificRequestFieldReserved.GP_Reserved;
                GPNReserved1Parameter.ElementId = 0;
                GPNReserved1Parameter.SelectedValue = "0";
                GPNReserved1Parameter.PacketName = "Specific Request (0x20)";
                GPNReserved1Parameter.FieldLength = 7;
                GPNReserved1Parameter.SelectedComboBox = "";
                GPNReserved1Parameter.isValid = false;
                GPNReserved1Parameter.isReservedPkt = true;
                PayLoadFieldList.Add(GPNReserved1Parameter);

                QiPacketField GPNMPowerParameter = new QiPacketField();
                GPNMPowerParameter.FieldName = "Maximum Power Value";
                GPNMPowerParameter.FieldDisplayString = "Maximum Power Value(B1-b5:0)";
                GPNMPowerParameter.FieldType = (int)QiPacketNativeTypes.Boolean;
                GPNMPowerParameter.DefaultValue = Request_Param;
                GPNMPowerParameter.Units = "";
                GPNMPowerParameter.MinValue = "0";
                GPNMPowerParameter.MaxValue = "255";
                GPNMPowerParameter.Multipliers = "";
                GPNMPowerParameter.ComboBoxEntries = new List<string>();
                GPNMPowerParameter.FieldEnumName = (int)SpecificRequestPacketField.MaximumPowerValue;
                GPNMPowerParameter.ElementId = 0;
                GPNMPowerParameter.SelectedValue = Request_Param;
                GPNMPowerParameter.PacketName = "Specific Request (0x20)";
                GPNMPowerParameter.FieldLength = 7;
                GPNMPowerParameter.SelectedComboBox = "";
                GPNMPowerParameter.isValid = false;
                PayLoadFieldList.Add(GPNMPowerParameter);
            }
            return PayLoadFieldList;
        }

        /// <summary>
        /// Update for 1_3 SRQ
        /// </summary>
        /// <param name="fieldEnum"></param>
        /// <param name="Request_Param"></param>
        /// <returns></returns>
        public List<QiPacketField> UpdateSpecificRequestPayload_1_3(SpecificRequestField_1_3 fieldEnum, string Request_Param)
        {
            // Builds the version 1.3 Specific Request list: the Request field first, then all ten
            // byte-1 fields, with only those that apply to the chosen request left valid.
            List<QiPacketField> PayLoadFieldList = new List<QiPacketField>();
            QiPacketField RequestParam = new QiPacketField();
            RequestParam.FieldName = "Request";
            RequestParam.FieldDisplayString = "Request(B0-b7:0)";
            RequestParam.FieldType = (int)QiPacketNativeTypes.String;
            RequestParam.DefaultValue = "";
            RequestParam.Units = "";
            RequestParam.MinValue = "0";
            RequestParam.MaxValue = "255";
            RequestParam.Multipliers = "";
            // There are 24 entries, indexes 0 to 23. Positions 0 to 7 equal their codes. Index 8
            // is "Proprietary(0xF0)", and later entries carry their code in characters 14 and 15
            // of the label.
            RequestParam.ComboBoxEntries = new List<string>(new[] { "End Negotiation(0x00)", "Guaranteed Load Power(0x01)","Received Power reporting(0x02)",
            "FSK configuration(0x03)", "Reference Power(0x04)", "Re-ping delay(0x05)","Recalibration support(0x06)","FFSK configuration(0x07)",
            "Proprietary(0xF0)", "Proprietary(0xF1)", "Proprietary(0xF2)","Proprietary(0xF3)", "Proprietary(0xF4)", "Proprietary(0xF5)",
            "Proprietary(0xF6)", "Proprietary(0xF7)", "Proprietary(0xF8)","Proprietary(0xF9)", "Proprietary(0xFA)", "Proprietary(0xFB)",
            "Proprietary(0xFC)", "Proprietary(0xFD)", "Proprietary(0xFE)","Proprietary(0xFF)"});
            RequestParam.FieldEnumName = (int)SpecificRequestPacketField.Request;
            RequestParam.ElementId = 0;
            RequestParam.SelectedValue = "";
            RequestParam.PacketName = "Specific Request (0x20)";
            RequestParam.FieldLength = 9;

            if (fieldEnum == SpecificRequestField_1_3.EndNegotiation)
            {
                RequestParam.SelectedComboBox = "End Negotiation(0x00)"; RequestParam.SelectedComboBoxEntryIndex = "0";
            }
            else if (fieldEnum == SpecificRequestField_1_3.GuaranteedLoadPower)
            {
                RequestParam.SelectedComboBox = "Guaranteed Load Power(0x01)"; RequestParam.SelectedComboBoxEntryIndex = "1";
            }
            else if (fieldEnum == SpecificRequestField_1_3.ReceivedPowerReporting)
            {
                RequestParam.SelectedComboBox = "Received Power reporting(0x02)"; RequestParam.SelectedComboBoxEntryIndex = "2";
            }
            else if (fieldEnum == SpecificRequestField_1_3.FSKConfiguration)
            {
                RequestParam.SelectedComboBox = "FSK configuration(0x03)"; RequestParam.SelectedComboBoxEntryIndex = "3";
            }
            else if (fieldEnum == SpecificRequestField_1_3.ReferencePower)
            {
                RequestParam.SelectedComboBox = "Reference Power(0x04)"; RequestParam.SelectedComboBoxEntryIndex = "4";
            }
            else if (fieldEnum == SpecificRequestField_1_3.RepingDelay)
            {
                RequestParam.SelectedComboBox = "Re-ping delay(0x05)"; RequestParam.SelectedComboBoxEntryIndex = "5";
            }
            else if (fieldEnum == SpecificRequestField_1_3.Recalibrationsupport)
            {
                RequestParam.SelectedComboBox = "Recalibration support(0x06)"; RequestParam.SelectedComboBoxEntryIndex = "6";
            }
            else if (fieldEnum == SpecificRequestField_1_3.FFSKconfiguration)
            {
                RequestParam.SelectedComboBox = "FFSK configuration(0x07)"; RequestParam.SelectedComboBoxEntryIndex = "7";
            }
            else if (fieldEnum == SpecificRequestField_1_3.Proprietary_0xF0)
            {
                // GetPayLoadByteArray treats index 8 in its own way. It first looks for a valid
                // "Reserved(B0-b7:0)" field and otherwise uses "F0" from this label, giving 240.
                RequestParam.SelectedComboBox = "Proprietary(0xF0)"; RequestParam.SelectedComboBoxEntryIndex = "8";
            }
            else if (fieldEnum == SpecificRequestField_1_3.Proprietary_0xF1)
            {
                // From index 9 on, the code comes from the label only, so "F1" gives 241.
                RequestParam.SelectedComboBox = "Proprietary(0xF1)"; RequestParam.SelectedComboBoxEntryIndex = "9";
            }
            else if (fieldEnum == SpecificRequestField_1_3.Proprietary_0xF2)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xF2)"; RequestParam.SelectedComboBoxEntryIndex = "10";
            }
            else if (fieldEnum == SpecificRequestField_1_3.Proprietary_0xF3)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xF3)"; RequestParam.SelectedComboBoxEntryIndex = "11";
            }
            else if (fieldEnum == SpecificRequestField_1_3.Proprietary_0xF4)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xF4)"; RequestParam.SelectedComboBoxEntryIndex = "12";
            }
            else if (fieldEnum == SpecificRequestField_1_3.Proprietary_0xF5)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xF5)"; RequestParam.SelectedComboBoxEntryIndex = "13";
            }
            else if (fieldEnum == SpecificRequestField_1_3.Proprietary_0xF6)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xF6)"; RequestParam.SelectedComboBoxEntryIndex = "14";
            }
            else if (fieldEnum == SpecificRequestField_1_3.Proprietary_0xF7)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xF7)"; RequestParam.SelectedComboBoxEntryIndex = "15";
            }
            else if (fieldEnum == SpecificRequestField_1_3.Proprietary_0xF8)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xF8)"; RequestParam.SelectedComboBoxEntryIndex = "16";
            }
            else if (fieldEnum == SpecificRequestField_1_3.Proprietary_0xF9)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xF9)"; RequestParam.SelectedComboBoxEntryIndex = "17";
            }
            else if (fieldEnum == SpecificRequestField_1_3.Proprietary_0xFA)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xFA)"; RequestParam.SelectedComboBoxEntryIndex = "18";
            }
            else if (fieldEnum == SpecificRequestField_1_3.Proprietary_0xFB)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xFB)"; RequestParam.SelectedComboBoxEntryIndex = "19";
            }
            else if (fieldEnum == SpecificRequestField_1_3.Proprietary_0xFC)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xFC)"; RequestParam.SelectedComboBoxEntryIndex = "20";
            }
            else if (fieldEnum == SpecificRequestField_1_3.Proprietary_0xFD)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xFD)"; RequestParam.SelectedComboBoxEntryIndex = "21";
            }
            else if (fieldEnum == SpecificRequestField_1_3.Proprietary_0xFE)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xFE)"; RequestParam.SelectedComboBoxEntryIndex = "22";
            }
            else if (fieldEnum == SpecificRequestField_1_3.Proprietary_0xFF)
            {
                RequestParam.SelectedComboBox = "Proprietary(0xFF)"; RequestParam.SelectedComboBoxEntryIndex = "23";
            }
            PayLoadFieldList.Add(RequestParam);

            // Parameter is the general byte-1 value used by End Negotiation, Received Power
            // reporting and the proprietary entries.
            QiPacketField Parameter = new QiPacketField();
            Parameter.FieldName = "Parameter";
            Parameter.FieldDisplayString = "Parameter(B1-b7:0)";
            Parameter.FieldType = (int)QiPacketNativeTypes.Boolean;
            Parameter.DefaultValue = Request_Param;
            Parameter.Units  = "";
            Parameter.MinValue = "0";
            Parameter.MaxValue = "255";
            Parameter.Multipliers  = "";
            Parameter.ComboBoxEntries = new List<string>();
            Parameter.FieldEnumName = (int)SpecificRequestFieldV1_3.Parameter_1_3;
            Parameter.ElementId  = 0;
            Parameter.SelectedValue = Request_Param;
            Parameter.PacketName = "Specific Request (0x20)";
            Parameter.FieldLength = 9;
            Parameter.SelectedComboBox = "";

            // Pol and Depth are the FSK and FFSK bits. Both default to 0.
            QiPacketField Pol_Param = new QiPacketField();
            Pol_Param.FieldName = "Pol";
            Pol_Param.FieldDisplayString = "Pol(B1-b2)";
            Pol_Param.FieldType = (int)QiPacketNativeTypes.Boolean;
            Pol_Param.DefaultValue = "0" ;
            Pol_Param.Units = "";
            Pol_Param.MinValue = "0";
            Pol_Param.MaxValue = "1";
            Pol_Param.Multipliers = "";
            Pol_Param.ComboBoxEntries = new List<string>();
            Pol_Param.FieldEnumName = (int)SpecificRequestFieldV1_3.Pol;
            Pol_Param.ElementId = 0;
            Pol_Param.SelectedValue = "0";
            Pol_Param.PacketName = "Specific Request (0x20)";
            Pol_Param.FieldLength  = 9;
            Pol_Param.SelectedComboBox  = "";


            QiPacketField Depth = new QiPacketField();
            Depth.FieldName = "Depth";
            Depth.FieldDisplayString = "Depth(B1-b1:0)";
            Depth.FieldType = (int)QiPacketNativeTypes.Boolean;
            Depth.DefaultValue = "0";
            Depth.Units = "";
            Depth.MinValue = "0";
            Depth.MaxValue = "3";
            Depth.Multipliers = "";
            Depth.ComboBoxEntries = new List<string>();
            Depth.FieldEnumName = (int)SpecificRequestFieldV1_3.Depth_2bit;
            Depth.ElementId = 0;
            Depth.SelectedValue = "0";
            Depth.PacketName = "Specific Request (0x20)";
            Depth.FieldLength = 9;
            Depth.SelectedComboBox = "";


            // Requested Load Power is filled from Request_Param and left valid only for Guaranteed
            // Load Power.
            QiPacketField RequestedLoadPower = new QiPacketField();
            RequestedLoadPower.FieldName = "Requested Load Power";
            RequestedLoadPower.FieldDisplayString = "Requested Load Power(B1-b5:0)";
            RequestedLoadPower.FieldType = (int)QiPacketNativeTypes.Boolean;
            RequestedLoadPower.DefaultValue = Request_Param;
            RequestedLoadPower.Units = "hex";
            RequestedLoadPower.MinValue = "0";
            RequestedLoadPower.MaxValue = "63";
            RequestedLoadPower.Multipliers = "";
            RequestedLoadPower.ComboBoxEntries = new List<string>();
            RequestedLoadPower.FieldEnumName = (int)SpecificRequestFieldV1_3.RequestedLoadPower;
            RequestedLoadPower.ElementId = 0;
            RequestedLoadPower.SelectedValue = Request_Param;
            RequestedLoadPower.PacketName = "Specific Request (0x20)";
            RequestedLoadPower.FieldLength = 9;
            RequestedLoadPower.SelectedComboBox = "";


            // Three reserved fields share the Reserved_b7_0 enum and differ only in label and
            // range. The payload code tells them apart by label or by which one is valid.
            QiPacketField ReservedB1_b7_b6 = new QiPacketField();
            ReservedB1_b7_b6.FieldName = "Reserved";
            ReservedB1_b7_b6.FieldDisplayString = "Reserved(B1-b7:6)";
            ReservedB1_b7_b6.FieldType = (int)QiPacketNativeTypes.Boolean;
            ReservedB1_b7_b6.DefaultValue = "0";
            ReservedB1_b7_b6.Units = "hex";
            ReservedB1_b7_b6.MinValue = "0";
            ReservedB1_b7_b6.MaxValue = "3";
            ReservedB1_b7_b6.Multipliers = "";
            ReservedB1_b7_b6.ComboBoxEntries = new List<string>();
            ReservedB1_b7_b6.FieldEnumName = (int)SpecificRequestFieldV1_3.Reserved_b7_0;
            ReservedB1_b7_b6.ElementId = 0;
            ReservedB1_b7_b6.SelectedValue = "0";
            ReservedB1_b7_b6.PacketName = "Specific Request (0x20)";
            ReservedB1_b7_b6.FieldLength = 9;
            ReservedB1_b7_b6.SelectedComboBox = "";
            ReservedB1_b7_b6.isReservedPkt = true;


            QiPacketField ReservedB1_b7 = new QiPacketField();
            ReservedB1_b7.FieldName = "Reserved";
            ReservedB1_b7.FieldDisplayString = "Reserved(B1-b7:0)";
            ReservedB1_b7.FieldType = (int)QiPacketNativeTypes.Boolean;
            ReservedB1_b7.DefaultValue = "0";
            ReservedB1_b7.Units = "hex";
            ReservedB1_b7.MinValue = "0";
            ReservedB1_b7.MaxValue = "255";
            ReservedB1_b7.Multipliers = "";
            ReservedB1_b7.ComboBoxEntries = new List<string>();
            ReservedB1_b7.FieldEnumName = (int)SpecificRequestFieldV1_3.Reserved_b7_0;
            ReservedB1_b7.ElementId = 0;
            ReservedB1_b7.SelectedValue = "0";
            ReservedB1_b7.PacketName = "Specific Request (0x20)";
            ReservedB1_b7.FieldLength = 9;
            ReservedB1_b7.SelectedComboBox = "";
            ReservedB1_b7.isReservedPkt = true;

            QiPacketField ReservedB1_b7_b3 = new QiPacketField();
            ReservedB1_b7_b3.FieldName = "Reserved";
            ReservedB1_b7_b3.FieldDisplayString = "Reserved(B1-b7:3)";
            ReservedB1_b7_b3.FieldType = (int)QiPacketNativeTypes.Boolean;
            ReservedB1_b7_b3.DefaultValue = "0";
            ReservedB1_b7_b3.Units = "hex";
            ReservedB1_b7_b3.MinValue = "0";
            ReservedB1_b7_b3.MaxValue = "255";
            ReservedB1_b7_b3.Multipliers = "";
            ReservedB1_b7_b3.ComboBoxEntries = new List<string>();
            ReservedB1_b7_b3.FieldEnumName = (int)SpecificRequestFieldV1_3.Reserved_b7_0;
            ReservedB1_b7_b3.ElementId = 0;
            ReservedB1_b7_b3.SelectedValue = "0";
            ReservedB1_b7_b3.PacketName = "Specific Request (0x20)";
            ReservedB1_b7_b3.FieldLength = 9;
            ReservedB1_b7_b3.SelectedComboBox = "";
            ReservedB1_b7_b3.isReservedPkt = true;


            // The re-ping delay value has range 0 to 63 and is filled from Request_Param.
            QiPacketField Re_Ping_DelayVal = new QiPacketField();
            Re_Ping_DelayVal.FieldName = "Re-ping Delay Value";
            Re_Ping_DelayVal.FieldDisplayString = "Re-ping Delay Value(B1-b5:0)";
            Re_Ping_DelayVal.FieldType = (int)QiPacketNativeTypes.Boolean;
            Re_Ping_DelayVal.DefaultValue =Request_Param;
            Re_Ping_DelayVal.Units = "";
            Re_Ping_DelayVal.MinValue = "0";
            Re_Ping_DelayVal.MaxValue = "63";
            Re_Ping_DelayVal.Multipliers = "";
            Re_Ping_DelayVal.ComboBoxEntries = new List<string>();
            Re_Ping_DelayVal.FieldEnumName = (int)SpecificRequestFieldV1_3.Re_ping_Delay_Val;
            Re_Ping_DelayVal.ElementId = 0;
            Re_Ping_DelayVal.SelectedValue = Request_Param;
            Re_Ping_DelayVal.PacketName  = "Specific Request (0x20)";
            Re_Ping_DelayVal.FieldLength = 9;
            Re_Ping_DelayVal.SelectedComboBox = "";


            // The new reference power has range 0 to 63 and is filled from Request_Param.
            QiPacketField New_RefPower = new QiPacketField();
            New_RefPower.FieldName = "New Reference Power";
            New_RefPower.FieldDisplayString = "New Reference Power(B1-b5:0)";
            New_RefPower.FieldType = (int)QiPacketNativeTypes.Boolean;
            New_RefPower.DefaultValue = Request_Param;
            New_RefPower.Units = "";
            New_RefPower.MinValue = "0";
            New_RefPower.MaxValue = "63";
            New_RefPower.Multipliers = "";
            New_RefPower.ComboBoxEntries = new List<string>();
            New_RefPower.FieldEnumName = (int)SpecificRequestFieldV1_3.New_RefPower;
            New_RefPower.ElementId = 0;
            New_RefPower.SelectedValue = Request_Param;
            New_RefPower.PacketName = "Specific Request (0x20)";
            New_RefPower.FieldLength = 9;
            New_RefPower.SelectedComboBox = "";

            // NCycles is chosen by combo index, but no SelectedComboBoxEntryIndex is set here. If
            // that property is null, Convert.ToUInt32 returns 0 for it, the index of "512".
            QiPacketField NCycles = new QiPacketField();
            NCycles.FieldName = "NCycles";
            NCycles.FieldDisplayString = "NCycles(B1-b5:3)";
            NCycles.FieldType = (int)QiPacketNativeTypes.Boolean;
            NCycles.DefaultValue = "";
            NCycles.Units = "";
            NCycles.MinValue = "";
            NCycles.MaxValue = "";
            NCycles.Multipliers = "";
            // NCycles is encoded by combo index, so 512 is 0 and 64 is 3.
            NCycles.ComboBoxEntries = new List<string>(new[] { "512", "256", "128","64" });
            NCycles.FieldEnumName = (int)SpecificRequestFieldV1_3.No_Of_Cycles;
            NCycles.ElementId = 0;
            NCycles.SelectedValue = "0";
            NCycles.PacketName = "Specific Request (0x20)";
            NCycles.FieldLength = 9;
            NCycles.SelectedComboBox = "512";


            // Each branch first adds the fields that apply to that request, then the rest with
            // isValid false. The list always holds all ten fields, in an order that differs by
            // request.
            if (fieldEnum == SpecificRequestField_1_3.EndNegotiation)
            {
                // End Negotiation keeps only Parameter valid, so an empty Request_Param reaches
                // the automatic update branch in GetPayLoadByteArray.
                PayLoadFieldList.Add(Parameter);

                Pol_Param.isValid = false;
                Depth.isValid = false;
                RequestedLoadPower.isValid = false;
                ReservedB1_b7_b6.isValid = false;
                ReservedB1_b7.isValid = false;
                ReservedB1_b7_b3.isValid = false;
                Re_Ping_DelayVal.isValid = false;
                New_RefPower.isValid = false;
                NCycles.isValid = false;

                PayLoadFieldList.Add(Pol_Param);
                PayLoadFieldList.Add(Depth);
                PayLoadFieldList.Add(RequestedLoadPower);
                PayLoadFieldList.Add(ReservedB1_b7_b6);
                PayLoadFieldList.Add(ReservedB1_b7);
                PayLoadFieldList.Add(ReservedB1_b7_b3);
                PayLoadFieldList.Add(Re_Ping_DelayVal);
                PayLoadFieldList.Add(New_RefPower);
                PayLoadFieldList.Add(NCycles);

            }
            else if (fieldEnum == SpecificRequestField_1_3.FSKConfiguration)
            {
                // FSK configuration keeps "Reserved(B1-b7:3)", Pol and Depth valid.
                PayLoadFieldList.Add(ReservedB1_b7_b3);
                PayLoadFieldList.Add(Pol_Param);
                PayLoadFieldList.Add(Depth);

                Parameter.isValid = false;
                RequestedLoadPower.isValid = false;
                ReservedB1_b7_b6.isValid = false;
                ReservedB1_b7.isValid = false;
                Re_Ping_DelayVal.isValid = false;
                New_RefPower.isValid = false;
                NCycles.isValid = false;

                PayLoadFieldList.Add(Parameter);
                PayLoadFieldList.Add(RequestedLoadPower);
                PayLoadFieldList.Add(ReservedB1_b7_b6);
                PayLoadFieldList.Add(ReservedB1_b7);
                PayLoadFieldList.Add(Re_Ping_DelayVal);
                PayLoadFieldList.Add(New_RefPower);
                PayLoadFieldList.Add(NCycles);
            }
            else if (fieldEnum == SpecificRequestField_1_3.GuaranteedLoadPower)
            {
                // Guaranteed Load Power keeps "Reserved(B1-b7:6)" and Requested Load Power valid.
                // Once this label is seen, GetPayLoadByteArray reads payload byte 1 for every
                // following field.
                PayLoadFieldList.Add(ReservedB1_b7_b6);
                PayLoadFieldList.Add(RequestedLoadPower);

                ReservedB1_b7_b3.isValid = false;
                Pol_Param.isValid = false;
                Parameter.isValid = false;
                ReservedB1_b7.isValid = false;
                Re_Ping_DelayVal.isValid = false;
                New_RefPower.isValid = false;
                Depth.isValid = false;
                NCycles.isValid = false;

                PayLoadFieldList.Add(Depth);
                PayLoadFieldList.Add(ReservedB1_b7);
                PayLoadFieldList.Add(Re_Ping_DelayVal);
                PayLoadFieldList.Add(New_RefPower);
                PayLoadFieldList.Add(ReservedB1_b7_b3);
                PayLoadFieldList.Add(Pol_Param);
                PayLoadFieldList.Add(Parameter); 
                PayLoadFieldList.Add(NCycles);
            }
            else if (fieldEnum == SpecificRequestField_1_3.Recalibrationsupport)
            {
                // Recalibration keeps only the full-byte reserved field valid.
                PayLoadFieldList.Add(ReservedB1_b7);

                ReservedB1_b7_b6.isValid = false;
                RequestedLoadPower.isValid = false;
                ReservedB1_b7_b3.isValid = false;
                Pol_Param.isValid = false;
                Parameter.isValid = false;
                Re_Ping_DelayVal.isValid = false;
                New_RefPower.isValid = false;
                Depth.isValid = false;
                NCycles.isValid = false;

                PayLoadFieldList.Add(Depth);
                PayLoadFieldList.Add(Re_Ping_DelayVal);
                PayLoadFieldList.Add(New_RefPower);
                PayLoadFieldList.Add(ReservedB1_b7_b3);
                PayLoadFieldList.Add(Pol_Param);
                PayLoadFieldList.Add(Parameter);
                PayLoadFieldList.Add(ReservedB1_b7_b6);
                PayLoadFieldList.Add(RequestedLoadPower);
                PayLoadFieldList.Add(NCycles); 
            }

            else if (fieldEnum == SpecificRequestField_1_3.RepingDelay)
            {
                // Re-ping delay keeps the delay value and "Reserved(B1-b7:6)" valid.
                PayLoadFieldList.Add(Re_Ping_DelayVal);
                PayLoadFieldList.Add(ReservedB1_b7_b6);

                Depth.isValid = false;
                ReservedB1_b7.isValid = false;
                ReservedB1_b7_b3.isValid = false;
                New_RefPower.isValid = false;
                Pol_Param.isValid = false;
                Parameter.isValid = false;
                RequestedLoadPower.isValid = false;
                NCycles.isValid = false;

                PayLoadFieldList.Add(Depth);
                PayLoadFieldList.Add(ReservedB1_b7);
                PayLoadFieldList.Add(ReservedB1_b7_b3);
                PayLoadFieldList.Add(New_RefPower);
                PayLoadFieldList.Add(Pol_Param);
                PayLoadFieldList.Add(Parameter);
                PayLoadFieldList.Add(RequestedLoadPower);
                PayLoadFieldList.Add(NCycles);
            }
            else if (fieldEnum == SpecificRequestField_1_3.ReferencePower)
            {
                // Reference Power keeps the new reference power and "Reserved(B1-b7:6)" valid.
                PayLoadFieldList.Add(New_RefPower);
                PayLoadFieldList.Add(ReservedB1_b7_b6);

                Depth.isValid = false;
                ReservedB1_b7.isValid = false;
                ReservedB1_b7_b3.isValid = false;
                Re_Ping_DelayVal.isValid = false;
                Pol_Param.isValid = false;
                Parameter.isValid = false;
                RequestedLoadPower.isValid = false;
                NCycles.isValid = false;

                PayLoadFieldList.Add(Depth);
                PayLoadFieldList.Add(ReservedB1_b7);
                PayLoadFieldList.Add(ReservedB1_b7_b3);
                PayLoadFieldList.Add(Re_Ping_DelayVal);
                PayLoadFieldList.Add(Pol_Param);
                PayLoadFieldList.Add(Parameter);
                PayLoadFieldList.Add(RequestedLoadPower);
                PayLoadFieldList.Add(NCycles);
            }
            else if (fieldEnum == SpecificRequestField_1_3.FFSKconfiguration)
            {
                // FFSK configuration keeps "Reserved(B1-b7:6)", Pol, Depth and NCycles valid.
                PayLoadFieldList.Add(ReservedB1_b7_b6);
                PayLoadFieldList.Add(Pol_Param);
                PayLoadFieldList.Add(Depth);
                PayLoadFieldList.Add(NCycles);

                RequestedLoadPower.isValid = false;
                ReservedB1_b7.isValid = false;
                Re_Ping_DelayVal.isValid = false;
                New_RefPower.isValid = false;
                Parameter.isValid = false;
                ReservedB1_b7_b3.isValid = false;

                PayLoadFieldList.Add(Parameter);
                PayLoadFieldList.Add(RequestedLoadPower);
                PayLoadFieldList.Add(ReservedB1_b7);
                PayLoadFieldList.Add(Re_Ping_DelayVal);
                PayLoadFieldList.Add(New_RefPower);
                PayLoadFieldList.Add(ReservedB1_b7_b3);
            }

            else
            {
                // Every other request, including Received Power reporting and the proprietary
                // entries, keeps only Parameter valid.
                PayLoadFieldList.Add(Parameter);

                Depth.isValid = false;
                ReservedB1_b7.isValid = false;
                Re_Ping_DelayVal.isValid = false;
                ReservedB1_b7_b3.isValid = false;
                Pol_Param.isValid = false;
                RequestedLoadPower.isValid = false;
                New_RefPower.isValid = false;
                ReservedB1_b7_b6.isValid = false;
                NCycles.isValid = false;

                PayLoadFieldList.Add(Depth);
                PayLoadFieldList.Add(ReservedB1_b7);
                PayLoadFieldList.Add(Re_Ping_DelayVal);
                PayLoadFieldList.Add(ReservedB1_b7_b3);
                PayLoadFieldList.Add(Pol_Param);
                PayLoadFieldList.Add(RequestedLoadPower);
                PayLoadFieldList.Add(New_RefPower);
                PayLoadFieldList.Add(ReservedB1_b7_b6);
                PayLoadFieldList.Add(NCycles);
            }
            return PayLoadFieldList;
        }

        /// <summary>
        /// FOD update for 1_3
        /// </summary>
        /// <param name="selectedCombInd"></param>
        /// <returns></returns>
        public List<QiPacketField> UpdateFODStatusPacket_1_3(string selectedCombInd)
        {
            // Builds the three version 1.3 FOD Status fields. The combo index chooses both the
            // Type entry and which coil value fills the support data.
            List<QiPacketField> PayLoadFieldList = new List<QiPacketField>();

            QiPacketField Type = new QiPacketField();
            Type.FieldName = "Type";
            Type.FieldDisplayString = "Type(B0-b1:0)";
            Type.FieldType = (int)QiPacketNativeTypes.None;
            Type.DefaultValue = "";
            Type.Units = "";
            Type.MinValue = "";
            Type.MaxValue = "";
            Type.Multipliers = "";
            Type.ComboBoxEntries = new List<string>(new[] { "FOD/qf - Reference Quality Factor(0x00)", "FOD/rf - Reference Resonance Frequency(0x01)" });
            Type.FieldEnumName = (int)FODStatus.Type;
            Type.ElementId = 0;
            Type.SelectedValue = "";
            Type.PacketName = "FOD Status (0x22)";
            Type.FieldLength = 2;
            // The index string is stored as given and later read as the Type code.
            Type.SelectedComboBoxEntryIndex = selectedCombInd;          
            if (selectedCombInd == "0")
                Type.SelectedComboBox = "FOD/qf - Reference Quality Factor(0x00)";
            else if (selectedCombInd == "1")
                Type.SelectedComboBox = "FOD/rf - Reference Resonance Frequency(0x01)";
            PayLoadFieldList.Add(Type);

            QiPacketField Reserved = new QiPacketField();
            Reserved.FieldName = "Reserved";
            Reserved.FieldDisplayString = "Reserved(B0-b7:2)";
            Reserved.FieldType = (int)QiPacketNativeTypes.None;
            // The reserved value is fixed at "0" here, while the version 1.2 builder takes it as
            // an argument.
            Reserved.DefaultValue = "0";
            Reserved.Units = "hex";
            Reserved.MinValue = "0";
            Reserved.MaxValue = "63";
            Reserved.Multipliers = "";
            Reserved.ComboBoxEntries = new List<string>();
            Reserved.FieldEnumName = (int)FODStatus.Reserved;
            Reserved.ElementId = 0;
            Reserved.SelectedValue = "0";
            Reserved.PacketName = "FOD Status (0x22)";
            Reserved.FieldLength = 2;
            Reserved.SelectedComboBox = "";
            PayLoadFieldList.Add(Reserved);

            QiPacketField FOD_Support_Data = new QiPacketField();
            FOD_Support_Data.FieldName = "FOD Suppor Data";
            FOD_Support_Data.FieldDisplayString = "FOD Suppor Data(B1-b7:0)";
            FOD_Support_Data.FieldType = (int)QiPacketNativeTypes.None;
            // The default is always the quality factor. The selected value switches to resonance
            // frequency for index 1, and any other index leaves it unset.
            FOD_Support_Data.DefaultValue = updateCoilQFactor();
            FOD_Support_Data.Units = "";
            FOD_Support_Data.MinValue = "0";
            FOD_Support_Data.MaxValue = "255";
            FOD_Support_Data.Multipliers = "";
            FOD_Support_Data.ComboBoxEntries = new List<string>();
            FOD_Support_Data.FieldEnumName = (int)FODStatus.FOD_Support_Data;
            FOD_Support_Data.ElementId = 0;
            // Both coil helpers read QIHelper.SelectedcoilTypeinFW at the time of the call.
            if (selectedCombInd == "0")
                FOD_Support_Data.SelectedValue = updateCoilQFactor();
            else if (selectedCombInd == "1")
                FOD_Support_Data.SelectedValue = updateCoilResonenseFreq();
            FOD_Support_Data.PacketName = "FOD Status (0x22)";
            FOD_Support_Data.FieldLength = 2;
            FOD_Support_Data.SelectedComboBox = "";
            PayLoadFieldList.Add(FOD_Support_Data);

            return PayLoadFieldList;
        }

        /// <summary>
        /// Builds the 24-bit Received Power packet fields for the calibration phase, for Version-1.2 or Version-1.3
        /// </summary>
        /// <param name="ComboBoxInd"></param>
        /// <returns></returns>
        public List<QiPacketField> Update24BitRpInCalibPhase(int ComboBoxInd)
        {
            // Returns the reserved, mode and power fields in that order. Their names and enums are
            // chosen by QIHelper.CustomVer.
            List<QiPacketField> PayLoadFieldList = new List<QiPacketField>();
            QiPacketField reservedFrmPktParam = new QiPacketField();
            reservedFrmPktParam.FieldName = "Reserved";
            reservedFrmPktParam.FieldDisplayString = "Reserved(B0-b7:3)";
            reservedFrmPktParam.FieldType = (int)QiPacketNativeTypes.None;
            reservedFrmPktParam.DefaultValue = "0";
            reservedFrmPktParam.Units = "hex";
            reservedFrmPktParam.MinValue = "0";
            reservedFrmPktParam.MaxValue = "31";
            reservedFrmPktParam.Multipliers = "";
            reservedFrmPktParam.ComboBoxEntries = new List<string>();
            reservedFrmPktParam.FieldEnumName = (int)_24bitReceivedPowerField.Reserved;
            reservedFrmPktParam.ElementId = 0;
            reservedFrmPktParam.SelectedValue = "0";
            // The packet name differs by version and is set the same way on all three fields.
            if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                reservedFrmPktParam.PacketName = "24-bit Received Power Packet (0x31)";
            else reservedFrmPktParam.PacketName = "Received Power-(0x31)";
            reservedFrmPktParam.FieldLength = 2;
            reservedFrmPktParam.SelectedComboBox = "";

            PayLoadFieldList.Add(reservedFrmPktParam);

            QiPacketField modeParam = new QiPacketField();
            modeParam.FieldName = "Mode";
            modeParam.FieldDisplayString = "Mode(B0-b2:0)";
            modeParam.FieldType = (int)QiPacketNativeTypes.None;
            modeParam.DefaultValue = "";
            modeParam.Units = "";
            modeParam.MinValue = "";
            modeParam.MaxValue = "";
            modeParam.Multipliers = "";
            // The mode entries are listed in code order, so the combo index equals the mode code
            // that GetPayLoadByteArray sends.
            if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
            {
                modeParam.ComboBoxEntries = new List<string>(new[] {"Normal value, Response Requested(0x00)",
"Light Load Calibration value, Response Requested(0x01)",
"Connected Load Calibration value, Response Requested(0x02)", "Reserved(0x03)", "Normal value, No Response expected(0x04)" });
            }
            else if (QIHelper.CustomVer == CustomModeVersion.V_1_3)
            {
                modeParam.ComboBoxEntries = new List<string>(new[] { "Normal value(0x00)", "First calibration data point(0x01)",
"Additional calibration data point(0x02)", "Reserved(0x03)", "Normal value but suppress the Response Pattern(0x04)" });
            }

            modeParam.FieldEnumName = (int)_24bitReceivedPowerField.Mode;
            modeParam.ElementId = 0;
            modeParam.SelectedValue = "";
            if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                modeParam.PacketName = "24-bit Received Power Packet (0x31)";
            else modeParam.PacketName = "Received Power-(0x31)";
            modeParam.FieldLength = 2;
            if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
            {
                // Only calibration indexes 1 and 2 get a selection; other values leave Mode
                // unselected.
                if (ComboBoxInd == 1)
                {
                    modeParam.SelectedComboBox = "Light Load Calibration value, Response Requested(0x01)";
                    modeParam.SelectedComboBoxEntryIndex = "1";
                }
                else if (ComboBoxInd == 2)
                {
                    modeParam.SelectedComboBox = "Connected Load Calibration value, Response Requested(0x02)";
                    modeParam.SelectedComboBoxEntryIndex = "2";
                }
            }
            else
            {
                if (ComboBoxInd == 1)
                {
                    modeParam.SelectedComboBox = "First calibration data point(0x01)";
                    modeParam.SelectedComboBoxEntryIndex = "1";
                }
                else if (ComboBoxInd == 2)
                {
                    modeParam.SelectedComboBox = "Additional calibration data point(0x02)";
                    modeParam.SelectedComboBoxEntryIndex = "2";
                }
            }
            PayLoadFieldList.Add(modeParam);

            QiPacketField EstimatedRpV1_2 = new QiPacketField();
            if(QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
            {
                EstimatedRpV1_2.FieldName = "Received Power Packet";
                EstimatedRpV1_2.FieldDisplayString  = "Received Power Packet(B1-B2)";
            }
            else
            {
                EstimatedRpV1_2.FieldName = "Estimated Received Power Value";
                EstimatedRpV1_2.FieldDisplayString = "Estimated Received Power Value(B1-B2)";
            }          
            EstimatedRpV1_2.FieldType = (int)QiPacketNativeTypes.None;
            // The power defaults to "0" and is parsed as decimal when the payload is built.
            EstimatedRpV1_2.DefaultValue  = "0";
            EstimatedRpV1_2.Units = "hex";
            EstimatedRpV1_2.MinValue = "0";
            EstimatedRpV1_2.MaxValue = "65535";
            EstimatedRpV1_2.Multipliers = "";
            EstimatedRpV1_2.ComboBoxEntries = new List<string>();
            // The field enum differs by version because each version's payload branch looks for a
            // different field enum.
            if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                EstimatedRpV1_2.FieldEnumName = (int)_24bitReceivedPowerField.ReceivedPower;
            else  EstimatedRpV1_2.FieldEnumName = (int)_24bitReceivedPowerField.EstimatedReceivedPowerValue;
            EstimatedRpV1_2.ElementId  = 0;
            EstimatedRpV1_2.SelectedValue = "0";
            if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                EstimatedRpV1_2.PacketName = "24-bit Received Power Packet (0x31)";
            else EstimatedRpV1_2.PacketName = "Received Power-(0x31)";
            EstimatedRpV1_2.FieldLength = 2;
            EstimatedRpV1_2.SelectedComboBox = "";
            PayLoadFieldList.Add(EstimatedRpV1_2);
            return PayLoadFieldList;
        }

        /// <summary>
        /// Copies an uploaded file to a fixed TempFile.json in the LogFiles folder under the app
        /// data folder.
        /// </summary>
        public void SAVEJSONfileData(IFormFile file)
        {
            string result = string.Empty;
            // The path is joined with backslash separators. StreamWriter throws if the LogFiles
            // folder does not exist.
            string Filepath = FWAppObj.FWHost.AppDataFolder + "\\LogFiles\\" + "TempFile.json";            

            StringBuilder lines = new StringBuilder();
            // Disposing the reader also closes the upload stream.
            using (StreamReader reader = new StreamReader(file.OpenReadStream()))
            {
                // The upload is copied line by line, and each line ends with AppendLine's newline.
                while (reader.Peek() >= 0)
                    lines.AppendLine(reader.ReadLine());
            }

            // Taking the full length returns the whole text, with every line ending in
            // Environment.NewLine whatever line endings the upload used.
            result = lines.ToString(0, lines.Length);

            // This overwrites the same temp file on every upload.
            using (StreamWriter outputFile = new StreamWriter(Filepath, false))
            {
                // WriteLine adds one more line break after text that already ends with one, so the
                // saved file ends with an empty line.
                outputFile.WriteLine(result);
            }
        }

        #region TestCase RelatedMethods
       
        /// <summary>
        /// Methods to update the Eek_SRQ_GP based on coil type
        /// </summary>
        /// <param name="enCoiltyp"></param>
        /// <returns></returns>
        public string Get_SRQ_GPValue(CoilType enCoiltyp)
        {
            // Returns decimal text that is parsed later as the guaranteed power value.
            // GetDefaultPackets calls this only for the seven coils of its negotiation block, and
            // each of those has a value here.
            string strVal = "";
            // The same coils get the same values as Get_SRQ_MPValue; unknown coils get "".
            if (enCoiltyp == CoilType.MFIXT02 || enCoiltyp == CoilType.METO45W || enCoiltyp == CoilType.BRIVATRA_C2QIEVK  || enCoiltyp == CoilType.MFIX_T09)
                strVal = "30";
            else if (enCoiltyp == CoilType.MFIX_T07)
                strVal = "24";
            else if ((enCoiltyp == CoilType.METO2boostC10CoilA52Cal) || (enCoiltyp == CoilType.GRLC10))
                strVal = "10";
            else if (enCoiltyp == CoilType.MFIXT01)
                strVal = "16";
            return strVal;
        }

        /// <summary>
        /// Methods to update the Eek_SRQ_MP based on coil type
        /// </summary>
        /// <param name="enCoiltyp"></param>
        /// <returns></returns>
        public string Get_SRQ_MPValue(CoilType enCoiltyp)
        {
            // Gives the same coil values as Get_SRQ_GPValue, listed in a different order. Each
            // coil falls into only one branch, so the order makes no difference.
            string strVal = "";
            if (enCoiltyp == CoilType.MFIXT02 || enCoiltyp == CoilType.METO45W || enCoiltyp == CoilType.BRIVATRA_C2QIEVK || enCoiltyp == CoilType.MFIX_T09)
                strVal = "30";
            else if ((enCoiltyp == CoilType.METO2boostC10CoilA52Cal) || (enCoiltyp == CoilType.GRLC10))
                strVal = "10";
            else if (enCoiltyp == CoilType.MFIX_T07)
                strVal = "24";
            else if (enCoiltyp == CoilType.MFIXT01)
                strVal = "16";           
            return strVal;
        }

        /// <summary>
        ///  Get the default Light_Load_power and Full Load Power values.
        /// </summary>
        /// <param name="enCoil"></param>
        /// <param name="LightLoad"></param>
        /// <param name="FullLoad"></param>
        public void GetDefault_Light_Full_LoadValues(CoilType enCoil, out string LightLoad, out string FullLoad)
        {
            // Coils not listed return "0" for both. The checks are independent ifs, so only the
            // matching coil's values stick.
            LightLoad = "0";
            FullLoad = "0";
            // The values are decimal text, some with a fractional part such as "4.2", so an
            // integer parse would fail on them.
            if (enCoil == CoilType.MFIXT01)
            {
                LightLoad = "84";
                FullLoad = "4.2"; 
            }
            if (enCoil == CoilType.MFIXT02)
            {
                LightLoad = "96";
                FullLoad = "9.6"; 
            }
            if (enCoil == CoilType.MFIX_T07)
            {
                LightLoad = "120";
                FullLoad = "12";
            }
            if (enCoil == CoilType.METO2boostC10CoilA52Cal)
            {
                LightLoad = "32";
                FullLoad = "8.7"; 
            }
            if (enCoil == CoilType.BRIVATRA_C2QIEVK)
            {
                LightLoad = "100";
                FullLoad = "9.6"; 
            }
            if (enCoil == CoilType.MFIX_T09)
            {
                LightLoad = "100";
                FullLoad = "5.4";
            }
            if (enCoil == CoilType.METO45W)
            {
                LightLoad = "96";
                FullLoad = "9.6"; 
            }
            if (enCoil == CoilType.GRLC10)
            {
                LightLoad = "100";
                FullLoad = "5";
            }
        }

        /// <summary>
        /// Method to get the Default negotiation time rp offset values
        /// </summary>
        /// <param name="enCoil"></param>
        /// <param name="isRPP_Multioffset"></param>
        /// <param name="RpOffset_1"></param>
        /// <param name="RpOffset_2"></param>
        /// <returns></returns>
        public string GetDefault_RPOffsetvalues(CoilType enCoil, out bool isRPP_Multioffset, out string RpOffset_1, out string RpOffset_2)
        {
            // Returns offset 0 as text. Offsets 1 and 2 come back empty unless a multi-offset case
            // fills them.
            string RPOffset_0 = "0";
            RpOffset_1 = ""; RpOffset_2 = "";
            isRPP_Multioffset = false;
            var A10PUC_val = QIHelper.PotentialPowerValue; // A10 or potential power from SRQ
            // Version 1.2 with a profile A6 coil always uses offset 0. Otherwise the offset comes
            // from the coil and version below.
            if((CheckCoilType_RPoffset_0(enCoil) == DutProfile.A6) && QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
            {
                RPOffset_0 = "0";
            }
            else
            {
                // Version 1.3 with one of the profile A6 coils lands here, so those coils return
                // "175" in 1.3 but "0" in 1.2.
                if ((enCoil == CoilType.BRIVATRA_C2EVK) || (enCoil == CoilType.BRIVATRA_C20) || (enCoil == CoilType.BRIVATRA_C21)
                    || (enCoil == CoilType.METO2_5W) || (enCoil == CoilType.METO3_7W) || (enCoil == CoilType.METO4) || (enCoil == CoilType.METO4EVK))
                    RPOffset_0 = "175";
                else if (enCoil == CoilType.METO2boostC10CoilA52Cal)
                {
                    // If CustomVer is neither version, coils with a version split keep "0".
                    if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                        RPOffset_0 = "150";
                    else if (QIHelper.CustomVer == CustomModeVersion.V_1_3)
                        RPOffset_0 = "175";
                }
                else if (enCoil == CoilType.METO2boostC11CoilA51Cal)
                {
                    RPOffset_0 = "35";
                }
                else if (enCoil == CoilType.METO2boostC11CoilA51VerCal)
                {
                    // Negative offsets are returned as text with a leading minus sign.
                    RPOffset_0 = "-115";
                }
                else if (enCoil == CoilType.GRLC10)
                {
                    if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                        RPOffset_0 = "350";
                    else if (QIHelper.CustomVer == CustomModeVersion.V_1_3)
                        RPOffset_0 = "335";
                }
                else if (enCoil == CoilType.MFIXT01)
                {
                    // Example: this coil gives "160" with empty extra offsets in version 1.2, and
                    // "175" with "250", "375" and the flag set in version 1.3.
                    if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                    {
                        RPOffset_0 = "160";
                    }
                    else if (QIHelper.CustomVer == CustomModeVersion.V_1_3)
                    {
                        // For these coils version 1.3 uses three offsets (175, 250, 375) and sets
                        // the multi-offset flag.
                        RPOffset_0 = "175";
                        RpOffset_1 = "250";
                        RpOffset_2 = "375";
                        isRPP_Multioffset = true;
                    }
                }
                else if (enCoil == CoilType.MFIXT02)
                {
                    if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                    {
                        RPOffset_0 = "300";
                    }
                    else if (QIHelper.CustomVer == CustomModeVersion.V_1_3)
                    {
                        RPOffset_0 = "175";
                        RpOffset_1 = "250";
                        RpOffset_2 = "375";
                        isRPP_Multioffset = true;
                    }
                }
                else if (enCoil == CoilType.MFIX_T07)
                {
                    if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                    {
                        RPOffset_0 = "240";
                    }
                    else if (QIHelper.CustomVer == CustomModeVersion.V_1_3)
                    {
                        RPOffset_0 = "175";
                        RpOffset_1 = "250";
                        RpOffset_2 = "375";
                        isRPP_Multioffset = true;
                    }
                }
                else if (enCoil == CoilType.BRIVATRA_C2QIEVK)
                {
                    if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                    {
                        // This coil sets the multi-offset flag in version 1.2 with only offset 0
                        // filled.
                        RPOffset_0 = "-115";
                        isRPP_Multioffset = true;
                    }
                    else if (QIHelper.CustomVer == CustomModeVersion.V_1_3)
                    {
                        RPOffset_0 = "175";
                        RpOffset_1 = "250";
                        RpOffset_2 = "375";
                        isRPP_Multioffset = true;
                    }
                }
                else if (enCoil == CoilType.MFIX_T09)
                {
                    if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                    {
                        RPOffset_0 = "375";
                    }
                    else if (QIHelper.CustomVer == CustomModeVersion.V_1_3)
                    {
                        RPOffset_0 = "175";
                        RpOffset_1 = "250";
                        RpOffset_2 = "375";
                        isRPP_Multioffset = true;
                    }
                }
                else if (enCoil == CoilType.MBJAMA2BG1EVK)
                    RPOffset_0 = "175";
                else if (enCoil == CoilType.METO45W)
                {
                    if (QIHelper.CustomVer == CustomModeVersion.V_1_2_4)
                    {
                        // In version 1.2 this coil returns three offsets of its own: 350, 500 and
                        // 750.
                        RPOffset_0 = "350";
                        RpOffset_1 = "500";
                        RpOffset_2 = "750";
                        isRPP_Multioffset = true;
                    }
                    else if (QIHelper.CustomVer == CustomModeVersion.V_1_3)
                    {
                        RPOffset_0 = "175";
                        RpOffset_1 = "250";
                        RpOffset_2 = "375";
                        isRPP_Multioffset = true;
                    }
                }             
            }
            return RPOffset_0;
        }

        /// <summary>
        /// Handled the conditions for 1_3 Received_Power
        /// </summary>
        /// <param name="selectedCoil"></param>
        /// <returns></returns>
        public double Get_1_3_tReceived_BasedonCoil(CoilType selectedCoil)
        {
            // Returns 1500 for the eight listed coils, 3900 for one, and 2000 for every other
            // coil, including any coil type added later.
            double ret = 0;
            if (selectedCoil == CoilType.BRIVATRA_C2EVK || selectedCoil == CoilType.BRIVATRA_C20 || selectedCoil == CoilType.BRIVATRA_C21 ||
                selectedCoil == CoilType.METO2_5W || selectedCoil == CoilType.METO3_7W || selectedCoil == CoilType.METO4 ||
                selectedCoil == CoilType.METO4EVK || selectedCoil == CoilType.MBJAMA2BG1EVK)
                ret = 1500;
            else if (selectedCoil == CoilType.METO2boostC11CoilA51Cal)
                ret = 3900;
            else ret = 2000;
            return ret;
        }

        /// <summary>
        /// Method to check the coil type for Profile use.
        /// </summary>
        public DutProfile CheckCoilType_RPoffset_0(CoilType enCoil)
        {
            // The starting UnKnown value is always replaced, so this returns only A6 or A2.
            var enprofile = DutProfile.UnKnown;
             // This list differs from GetDUTProfilebasedonCoil, which also counts MBJAMA2BG1EVK as
             // A6.
             if (enCoil == CoilType.BRIVATRA_C2EVK || enCoil == CoilType.BRIVATRA_C20 || enCoil == CoilType.BRIVATRA_C21 ||
                enCoil == CoilType.METO2_5W || enCoil == CoilType.METO3_7W || enCoil == CoilType.METO4 || enCoil == CoilType.METO4EVK)
                 enprofile = DutProfile.A6;
             else enprofile = DutProfile.A2;
             return enprofile;
        }

        /// <summary>
        /// Mehtod to get the DUt Profile based on coil
        /// </summary>
        public DutProfile GetDUTProfilebasedonCoil(CoilType enCoil)
        {
            // Like CheckCoilType_RPoffset_0, this never returns UnKnown: every coil outside the
            // ranges is A2.
            var enprofile = DutProfile.UnKnown;
            // This depends on CoilType's numeric order: the two ranges cover the coils between
            // those enum members, so reordering the enum changes the profile.
            if (((int)enCoil >= (int)CoilType.BRIVATRA_C2EVK && (int)enCoil <= (int)CoilType.METO3_7W)
                || ((int)enCoil >= (int)CoilType.BRIVATRA_C4_15_5W && (int)enCoil <= (int)CoilType.METO2boostC11CoilA51VerCal)
                || enCoil == CoilType.MBJAMA2BG1EVK)
                enprofile = DutProfile.A6;
            else enprofile = DutProfile.A2;
            return enprofile;
        }

        /// <summary>
        /// Method to update the default packets on wSelect coil
        /// </summary>
        /// <param name="coil"></param>
        /// <returns></returns>
        public QiControllerInfoModel GetDefaultPackets(CoilType coil)
        {
            // Builds the default packet sequence for a coil: three ID/config packets with Ids 0 to
            // 2, seven negotiation packets for seven coils, and one Control Error packet for power
            // transfer.
            QiControllerInfoModel DefaultPackets_Coil = new QiControllerInfoModel();
            List<QiPacketInfoModel> listPackets = new List<QiPacketInfoModel>();//Entire list

            //ConfigurationPhase
            QiPacketInfoModel configPkt1 = new QiPacketInfoModel();
            // The config packets share the same timing defaults. Their msgType is not set here, so
            // UpdateRepMsgIndex must fill it from PacketStrength before payloads or checksums are
            // built.
            configPkt1.PreambleCount = 11;
            configPkt1.repetmsgindex = 0;
            configPkt1.T_Silent = 9.5;
            configPkt1.T_Start = 15;
            configPkt1.T_Wake = 40;
            configPkt1.PacketPhase = "ID/Config Phase";
            configPkt1.PacketStrength = "Signal Strength (0x01)";
            configPkt1.Id = 0;
            // UpdatePayloadData reads the coil from QIHelper.SelectedcoilTypeinFW, not from the
            // coil argument, so these defaults follow the coil selected in QIHelper.
            configPkt1.SelectedPacketsPayLoadList = UpdatePayloadData(MsgType.SignalStrength);
            listPackets.Add(configPkt1);
            DefaultPackets_Coil.ConfigPhase.Add(configPkt1);

            QiPacketInfoModel configPkt2 = new QiPacketInfoModel();
            configPkt2.PreambleCount = 11;
            configPkt2.repetmsgindex = 0;
            configPkt2.T_Silent = 9.5;
            configPkt2.T_Start = 15;
            configPkt2.T_Wake = 40;
            configPkt2.Id = 1;
            configPkt2.PacketPhase = "ID/Config Phase";
            configPkt2.PacketStrength = "Identification Packet (0x71)";
            configPkt2.SelectedPacketsPayLoadList = UpdatePayloadData(MsgType.Identification);
            listPackets.Add(configPkt2);
            DefaultPackets_Coil.ConfigPhase.Add(configPkt2);

            QiPacketInfoModel configPkt3 = new QiPacketInfoModel();
            configPkt3.PreambleCount = 11;
            configPkt3.repetmsgindex = 0;
            configPkt3.T_Silent = 9.5;
            configPkt3.T_Start = 15;
            configPkt3.T_Wake = 40;
            configPkt3.Id = 2;
            configPkt3.PacketPhase = "ID/Config Phase";
            configPkt3.SelectedPacketsPayLoadList = UpdatePayloadData(MsgType.Configuration);
            configPkt3.PacketStrength = "Configuration (0x51)";
            listPackets.Add(configPkt3);
            DefaultPackets_Coil.ConfigPhase.Add(configPkt3);

            // The Control Error Id below depends on whether the seven negotiation packets (Ids 3
            // to 9) were added.
            bool is007packetPresent = false;
            //Negotiation Phase
            if (coil == CoilType.MFIXT02 || coil == CoilType.METO2boostC10CoilA52Cal || 
                coil == CoilType.MFIXT01 || coil == CoilType.MFIX_T07
                || coil == CoilType.BRIVATRA_C2QIEVK || coil == CoilType.METO45W
                || coil == CoilType.GRLC10)
            {
                QiPacketInfoModel negoPkt1 = new QiPacketInfoModel();
                negoPkt1.PreambleCount = 11;
                // Negotiation packets set msgType directly, as well as the label.
                negoPkt1.msgType = MsgType.FODStatus;
                negoPkt1.repetmsgindex = 0;
                negoPkt1.T_Start = 15;
                negoPkt1.T_Silent = 9.5;
                negoPkt1.T_ResponseTimeOut = 15;
                negoPkt1.PacketPhase = "Negotiation Phase";
                negoPkt1.PacketStrength = "FOD Status (0x22)";
                negoPkt1.Id = 3;
                string refqualityValue = "20"; // WPC Spec 1_2
                // The arguments are mode index "0", reserved "0" and quality factor "20".
                negoPkt1.SelectedPacketsPayLoadList = UpdateFODStatusPayload("0", "0", refqualityValue);
                listPackets.Add(negoPkt1);
                DefaultPackets_Coil.NegotiationPhase.Add(negoPkt1);

                QiPacketInfoModel negoPkt2 = new QiPacketInfoModel();
                negoPkt2.PreambleCount = 11;
                negoPkt2.msgType = MsgType.GeneralRequest;
                negoPkt2.repetmsgindex = 0;
                negoPkt2.T_Start = 15;
                negoPkt2.T_Silent = 9.5;
                negoPkt2.T_ResponseTimeOut = 15;
                negoPkt2.PacketPhase = "Negotiation Phase";
                negoPkt2.PacketStrength = "General Request (0x07)";
                negoPkt2.Id = 4;
                // The value is parsed as hex later: "30" becomes 48, and the next packet's "31"
                // becomes 49.
                negoPkt2.SelectedPacketsPayLoadList = UpdateGenralRequestPayload("30");
                listPackets.Add(negoPkt2);
                DefaultPackets_Coil.NegotiationPhase.Add(negoPkt2);

                QiPacketInfoModel negoPkt3 = new QiPacketInfoModel();
                negoPkt3.PreambleCount = 11;
                negoPkt3.msgType = MsgType.GeneralRequest;
                negoPkt3.repetmsgindex = 0;
                negoPkt3.T_Start = 15;
                negoPkt3.T_Silent = 9.5;
                negoPkt3.T_ResponseTimeOut = 15;
                negoPkt3.PacketPhase = "Negotiation Phase";
                negoPkt3.PacketStrength = "General Request (0x07)";
                negoPkt3.Id = 5;
                negoPkt3.SelectedPacketsPayLoadList = UpdateGenralRequestPayload("31");
                listPackets.Add(negoPkt3);
                DefaultPackets_Coil.NegotiationPhase.Add(negoPkt3);

                QiPacketInfoModel negoPkt4 = new QiPacketInfoModel();
                negoPkt4.PreambleCount = 11;
                negoPkt4.msgType = MsgType.SpecificRequest;
                negoPkt4.repetmsgindex = 0;
                negoPkt4.T_Start = 15;
                negoPkt4.T_Silent = 9.5;
                negoPkt4.T_ResponseTimeOut = 15;
                negoPkt4.PacketPhase = "Negotiation Phase";
                negoPkt4.PacketStrength = "Specific Request (0x20)";
                negoPkt4.Id = 6;             
                // Guaranteed power comes from the coil argument through Get_SRQ_GPValue, for
                // example "30".
                negoPkt4.SelectedPacketsPayLoadList = UpdateSpecificRequestPayload(SpecificRequestField.GuaranteedPower, 
                    Get_SRQ_GPValue(coil));
                listPackets.Add(negoPkt4);
                DefaultPackets_Coil.NegotiationPhase.Add(negoPkt4);

                QiPacketInfoModel negoPkt5 = new QiPacketInfoModel();
                negoPkt5.PreambleCount = 11;
                negoPkt5.msgType = MsgType.SpecificRequest;
                negoPkt5.repetmsgindex = 0;
                negoPkt5.T_Start = 15;
                negoPkt5.T_Silent = 9.5;
                negoPkt5.T_ResponseTimeOut = 15;
                negoPkt5.PacketPhase = "Negotiation Phase";
                negoPkt5.PacketStrength = "Specific Request (0x20)";
                negoPkt5.Id = 7;
                negoPkt5.SelectedPacketsPayLoadList = UpdateSpecificRequestPayload(SpecificRequestField.MaximumPower,
                    Get_SRQ_MPValue(coil));
                listPackets.Add(negoPkt5);
                DefaultPackets_Coil.NegotiationPhase.Add(negoPkt5);

                QiPacketInfoModel negoPkt6 = new QiPacketInfoModel();
                negoPkt6.PreambleCount = 11;
                negoPkt6.msgType = MsgType.SpecificRequest;
                negoPkt6.repetmsgindex = 0;
                negoPkt6.T_Start = 15;
                negoPkt6.T_Silent = 9.5;
                negoPkt6.T_ResponseTimeOut = 15;
                negoPkt6.PacketPhase = "Negotiation Phase";
                negoPkt6.PacketStrength = "Specific Request (0x20)";
                negoPkt6.Id = 8;
                // For Received Power Packet Type the payload code uses the Request Parameter
                // branch and parses "49" as decimal, giving 49.
                negoPkt6.SelectedPacketsPayLoadList = UpdateSpecificRequestPayload(SpecificRequestField.ReceivedPowerPacketType, "49");
                listPackets.Add(negoPkt6);
                DefaultPackets_Coil.NegotiationPhase.Add(negoPkt6);

                QiPacketInfoModel negoPkt7 = new QiPacketInfoModel();
                negoPkt7.PreambleCount = 11;
                negoPkt7.msgType = MsgType.SpecificRequest;
                negoPkt7.repetmsgindex = 0;
                negoPkt7.T_Start = 15;
                negoPkt7.T_Silent = 9.5;
                negoPkt7.T_ResponseTimeOut = 15;
                negoPkt7.PacketPhase = "Negotiation Phase";
                negoPkt7.PacketStrength = "Specific Request (0x20)";
                negoPkt7.Id = 9;
                string selectedVal = "3";
                // End Negotiation's parameter is 3, except 1 for these two coils.
                if (coil == CoilType.METO2boostC10CoilA52Cal || coil == CoilType.GRLC10)
                    selectedVal = "1";
                // A non-empty End Negotiation parameter makes GetPayLoadByteArray turn the
                // automatic parameter update off.
                negoPkt7.SelectedPacketsPayLoadList = UpdateSpecificRequestPayload(SpecificRequestField.EndNegotiation, selectedVal);
                listPackets.Add(negoPkt7);
                DefaultPackets_Coil.NegotiationPhase.Add(negoPkt7);
                is007packetPresent = true;
            }

            //PowerTxPhase
            QiPacketInfoModel txPkt1 = new QiPacketInfoModel();
            txPkt1.PreambleCount = 11;
            txPkt1.repetmsgindex = 0;
            txPkt1.T_Interval = 250;
            txPkt1.T_Silent = 9.5;
            txPkt1.T_Recevied = 5000;
            txPkt1.T_Control = 24;
            txPkt1.T_Charge = 1000;
            txPkt1.PacketPhase = "Power Tx Phase";
            txPkt1.PacketStrength = "Control Error (0x03)";
            // Ids run without gaps: 10 after the negotiation packets, otherwise 3 right after the
            // config packets.
            if(is007packetPresent)
                txPkt1.Id = 10;
            else txPkt1.Id = 3;
            // The Control Error payload starts empty, so its checksum is the header alone until a
            // value is set.
            txPkt1.SelectedPacketsPayLoadList = UpdatePayloadData(MsgType.ControlError);
            listPackets.Add(txPkt1);
            DefaultPackets_Coil.PowerTxPhase.Add(txPkt1);

            return DefaultPackets_Coil;
        }

        /// <summary>
        /// Builds three configuration-phase QiPacket objects with fixed raw payloads instead of the
        /// field lists the other builders produce.
        /// </summary>
        public List<TeldeVio.QiPacket> GetDefaultIDandCFGpackets(CoilType coiltype)
        {
            List<QiPacket> ID_CFG_pktlist = new List<QiPacket>();

            // This first packet gets no payload list here.
            QiPacket sigpkt = new QiPacket(40, 0, 1, 1, false, false);
            sigpkt.Phase_Type = Phase_Type.ConfigurationPhase;
            ID_CFG_pktlist.Add(sigpkt);

            QiPacket idpkt = new QiPacket(15, 0, 113, 1, false, false);
            idpkt.Phase_Type = Phase_Type.ConfigurationPhase;
            idpkt.packetInd = 0;
            idpkt.payload = new System.Collections.Generic.List<byte>() { 19, 1, 14, 48, 49, 50, 53 };

            // Every branch writes the same first byte as the initial list.
            if (coiltype == CoilType.BRIVATRA_C2EVK || coiltype == CoilType.BRIVATRA_C20 || coiltype == CoilType.BRIVATRA_C21
                || coiltype == CoilType.METO2_5W || coiltype == CoilType.METO3_7W || coiltype == CoilType.METO4
                || coiltype == CoilType.METO4EVK || coiltype == CoilType.MBJAMA2BG1EVK)
            {
                idpkt.payload[0] = 19;
            }
            else if (coiltype == CoilType.METO2boostC11CoilA51Cal || coiltype == CoilType.METO2boostC11CoilA51VerCal)
            {
                idpkt.payload[0] = 19;
            }
            else if (coiltype == CoilType.METO2boostC10CoilA52Cal || coiltype == CoilType.GRLC10
                || coiltype == CoilType.MFIXT01 || coiltype == CoilType.MFIXT02
                || coiltype == CoilType.MFIX_T07 || coiltype == CoilType.BRIVATRA_C2QIEVK
                || coiltype == CoilType.METO45W)
            {
                idpkt.payload[0] = 19;
            }
            ID_CFG_pktlist.Add(idpkt);

            QiPacket cfgpkt = new QiPacket(15, 0, 81, 1, false, false);
            cfgpkt.Phase_Type = Phase_Type.ConfigurationPhase;
            cfgpkt.packetInd = 1;

            // The same eight coils that UpdatePayloadData gives zero window values in version 1.2
            // get an all-zero tail here. All other coils get 132 and 128 in the last two bytes.
            if (coiltype == CoilType.BRIVATRA_C2EVK || coiltype == CoilType.BRIVATRA_C20 || coiltype == CoilType.BRIVATRA_C21
                || coiltype == CoilType.METO2_5W || coiltype == CoilType.METO3_7W || coiltype == CoilType.METO4
                || coiltype == CoilType.METO4EVK || coiltype == CoilType.MBJAMA2BG1EVK)
                cfgpkt.payload = new System.Collections.Generic.List<byte>() { 10, 0, 0, 0, 0};
            else cfgpkt.payload = new System.Collections.Generic.List<byte>() { 10, 0, 0, 132, 128 };
            ID_CFG_pktlist.Add(cfgpkt);

            return ID_CFG_pktlist;
        }

        /// <summary>
        /// Returns the coil's quality factor as decimal text, read from
        /// QIHelper.SelectedcoilTypeinFW. Coils not listed get "20".
        /// </summary>
        public string updateCoilQFactor()
        {
            string coilQvalue = "20"; // WPC Spec 1_2
            if (QIHelper.SelectedcoilTypeinFW == CoilType.MFIXT02)
                coilQvalue = "141";
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.METO2boostC10CoilA52Cal)
                coilQvalue = "156";
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.MFIXT01)
                coilQvalue = "165";
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.GRLC10)
                coilQvalue = "149";
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.MFIX_T07)
                coilQvalue = "126";
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.BRIVATRA_C2QIEVK)
                coilQvalue = "132";
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.MFIX_T09)
                coilQvalue = "40";
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.METO45W)
                coilQvalue = "106";

            return coilQvalue;
        }

        /// <summary>
        /// Does the same lookup for resonance frequency. Coils not listed get "108".
        /// </summary>
        public string updateCoilResonenseFreq()
        {
            string coilQvalue = "108";
            if (QIHelper.SelectedcoilTypeinFW == CoilType.MFIXT02)
                coilQvalue = "105";
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.METO2boostC10CoilA52Cal)
                coilQvalue = "111";
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.MFIXT01)
                coilQvalue = "104";
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.GRLC10)
                coilQvalue = "128";
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.MFIX_T07)
                coilQvalue = "93";
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.BRIVATRA_C2QIEVK)
                coilQvalue = "127";
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.MFIX_T09)
                coilQvalue = "115";
            else if (QIHelper.SelectedcoilTypeinFW == CoilType.METO45W)
                coilQvalue = "110";

            return coilQvalue;
        }

        public List<TeldeVio.QiPacket> GetNegopacketsforReadcaps(CoilType coiltype)
        {
            // Builds six capabilities-phase packets with fixed payloads: one FOD status, two
            // general requests and three specific requests.
            List<QiPacket> NegoPktList = new List<QiPacket>();
            //GetNego packets to check if FOD packets are enabled.
            QiPacket fodpkt = new QiPacket(15, 0, 34, 1, false, false);
            fodpkt.Phase_Type = Phase_Type.GetCapabilitiesPhase;
            fodpkt.payload = new System.Collections.Generic.List<byte>() { 0, 20 };
            NegoPktList.Add(fodpkt);
            //GetNego pkts for SRQ both min3.1 & 3.2 packets

            QiPacket grqpkt = new QiPacket(15, 0, 7, 1, false, false); //GRQ-min3.1 packet
            grqpkt.Phase_Type = Phase_Type.GetCapabilitiesPhase;
            grqpkt.packetInd = 0;
            // 48 and 49 are the same bytes that GetDefaultPackets' general requests produce from
            // "30" and "31".
            grqpkt.payload = new System.Collections.Generic.List<byte>() { 48 };
            NegoPktList.Add(grqpkt);

            QiPacket grqpkt1 = new QiPacket(15, 0, 7, 1, false, false); //GRQ=3.2 packet
            grqpkt1.Phase_Type = Phase_Type.GetCapabilitiesPhase;
            grqpkt1.packetInd = 1;
            grqpkt1.payload = new System.Collections.Generic.List<byte>() { 49 };
            NegoPktList.Add(grqpkt1);

            QiPacket srqpkt = new QiPacket(15, 0, 32, 1, false, false); //SRQ-min3.1 packet
            srqpkt.Phase_Type = Phase_Type.GetCapabilitiesPhase;
            // packetInd counts packets of the same kind: 0 and 1 for the general requests, and 0
            // to 2 for the specific requests.
            srqpkt.packetInd = 0;
            srqpkt.payload = new System.Collections.Generic.List<byte>() { 1, 10 };
            NegoPktList.Add(srqpkt);

            QiPacket srqpkt1 = new QiPacket(15, 0, 32, 1, false, false); //SRQ-min3.2_1 packet
            srqpkt1.Phase_Type = Phase_Type.GetCapabilitiesPhase;
            srqpkt1.packetInd = 1;
            srqpkt1.payload = new System.Collections.Generic.List<byte>() { 4, 10 };
            NegoPktList.Add(srqpkt1);

            QiPacket srqpkt2 = new QiPacket(15, 0, 32, 1, false, false); //SRQ-min3.2_2 packet
            srqpkt2.Phase_Type = Phase_Type.GetCapabilitiesPhase;
            srqpkt2.packetInd = 2;
            srqpkt2.payload = new System.Collections.Generic.List<byte>() { 0, 2 };
            NegoPktList.Add(srqpkt2);

            return NegoPktList;
        }

        public bool waitforexpectedMsginReadcap(int iInitTimeoutSecs, int iEstTimeSecs, 
            out QIMsg msg_PI, out QIMsg msg_PT, out QISpecVersion qISpecVersion)
        {
            bool bRetVal = false;
            msg_PI = null;
            msg_PT = null;
            // The out values start as null and version 1.2, and keep those values if the wait is
            // stopped or fails.
            qISpecVersion = QISpecVersion.WPCV1_2;
            try
            {
                // A forced stop returns at once, before any wait, with the out defaults.
                if (ModuleHelper.ForceStoptestCase)
                    return bRetVal;
                int iMsgElemDelay = 10;
                int iLoopCnt = 1, iIterCnt = 0;
                int iEventTimerPeriod = 1000;
                System.Collections.Generic.List<QIMsg> m_QiMsgList;
                //Timeout to search for GCSS & CCSS
                for (int i = 0; i < 20; i++)
                    System.Threading.Thread.Sleep(100);

                // The fixed delay above is 20 sleeps of 100 ms, about 2 seconds, spent before the
                // timed poll starts.
                int bIsISTimeout = 0;
                // The poll window is the estimated seconds minus the initial seconds. It runs once
                // (AutoReset false), and its handler sets the flag that ends the loop.
                System.Timers.Timer IsTimer = new System.Timers.Timer((iEstTimeSecs - iInitTimeoutSecs) * iEventTimerPeriod);
                // Example: iEstTimeSecs 10 and iInitTimeoutSecs 2 give 8000 ms. A difference of
                // zero or less makes the Timer constructor above throw, and the catch logs it and
                // returns the defaults.
                IsTimer.AutoReset = false;
                // The handler runs on a timer thread and only sets the flag that the loop checks.
                IsTimer.Elapsed += (s, args) => { bIsISTimeout = 1; };
                IsTimer.Start();
                // The loop stops when both PT and PI messages are seen, or when the timer fires.
                while (bIsISTimeout == 0)
                {
                    // Each poll waits through ten sleeps of 10 ms, about 100 ms, before reading
                    // the list.
                    for (int iCnt = 0; iCnt < 10; iCnt++)
                    {
                        System.Threading.Thread.Sleep(iMsgElemDelay);
                    }
                    // The shared message list is read again on each poll. Find returns the first
                    // PT and the first PI message in it.
                    m_QiMsgList = ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.QiMsgList;
                    msg_PT = m_QiMsgList.Find(x => (int)x.msgType == (int)QIMsgType.PT);
                    msg_PI = m_QiMsgList.Find(x => (int)x.msgType == (int)QIMsgType.PI);
                    if (msg_PT != null && msg_PI != null)
                    {
                        //check for extpacket supported or not
                        if (msg_PI.iMsgElements.GetMsgElement(MsgDecodedEnum.All_b0_bit5and2).DecodedVal == 3.0)
                            qISpecVersion = QISpecVersion.WPCV1_3;
                        break;
                    }
                        
                }
            }
            catch (Exception ex)
            {
                bRetVal = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugLog, "HelperMethod -> waitforexpectedMsginReadcap()"+ ex);
            }
            // bRetVal is never set to true here, so callers get false; the found messages come
            // back through the out parameters.
            return bRetVal;
        }
        public GetCapabilitiesModel GetDefaultgetCapsValue()
        {
            // Returns a new model on each call with fixed defaults. Only the minor version varies,
            // following QIHelper.QIAppmode.
            GetCapabilitiesModel def_getCaps = new GetCapabilitiesModel();
            def_getCaps.bsutName = "Sample";
            def_getCaps.MajorVersion = Convert.ToInt32(1);
            // Qi15 mode defaults the minor version to 3, and other modes to 2.
            if (QIHelper.QIAppmode == QIAppMode.Qi15)
                def_getCaps.MinorVersion = Convert.ToInt32(3);
            else def_getCaps.MinorVersion = Convert.ToInt32(2);
            def_getCaps.ManufacturerCode = "0x0000";
            def_getCaps.GuaranteedPower = 5.0;
            def_getCaps.PotentialPower = 5.0;
            def_getCaps.Wpid = false;
            def_getCaps.AI = false;
            def_getCaps.OB = false;
            def_getCaps.DupSupport = false;
            def_getCaps.NRS = false;
            def_getCaps.BufferSize = Convert.ToInt32(0);
            return def_getCaps;
        }

        public bool Compare_GetCaps_DefaultValues(GetCapabilitiesModel obj1, GetCapabilitiesModel obj2)
        {
            bool bRetVal = false;
            // A null on either side gives false. Otherwise every listed property must be equal,
            // and the doubles are compared exactly.
            if ((obj1 != null) && (obj2 != null))
            {
                // The result starts true and is cleared by any mismatch. Later checks cannot set
                // it back.
                bRetVal = true;
                if (obj1.AI != obj2.AI)
                    bRetVal = false;
                if (obj1.DupSupport != obj2.DupSupport)
                    bRetVal = false;
                if (obj1.ManufacturerCode != obj2.ManufacturerCode)
                    bRetVal = false;
                if (obj1.GuaranteedPower != obj2.GuaranteedPower)
                    bRetVal = false;
                if (obj1.MajorVersion != obj2.MajorVersion)
                    bRetVal = false;
                if (obj1.NRS != obj2.NRS)
                    bRetVal = false;
                if (obj1.MinorVersion != obj2.MinorVersion)
                    bRetVal = false;
                // The name is compared as well, so a model with the default values but a different
                // name does not match.
                if (obj1.bsutName != obj2.bsutName)
                    bRetVal = false;
                if (obj1.BufferSize != obj2.BufferSize)
                    bRetVal = false;
                if (obj1.OB != obj2.OB)
                    bRetVal = false;
                if (obj1.PotentialPower != obj2.PotentialPower)
                    bRetVal = false;
                if (obj1.Wpid != obj2.Wpid)
                    bRetVal = false;
            }
            return bRetVal;
        }
        #endregion
    }
}
