/*
 * Gives every compliance test a fixed integer, a display text (DescriptionAttribute) and a power
 * profile (DefaultValueAttribute holding a SupportedPowerProfile value), all three read back by
 * reflection on the member's field. DefaultValueAttribute here is only metadata: the enum's own
 * default stays OTHERS, value 0. Values increase down the file but are not contiguous and cannot
 * be worked out from the section or case number in a name, and several cases of early sections
 * hold values above 950. C# accepts two members with one value without any warning, and
 * Enum.ToString or Enum.GetName then returns only one of the two names, so a new member needs a
 * value no other member holds.
 */
using System.ComponentModel;

namespace QiDataModel
{
    /// <summary>
    /// One member per test-case class: the engines create the class whose name equals the member
    /// name. Description is the display name shown and matched by the API; DefaultValue is the
    /// power profile the case applies to (read through EnumHelper.GetEnumDefaultValue). Values are
    /// explicit and must not change: 163 to 166 are the scope-dependent frequency-modulation cases
    /// (QI_Engine.RunSelectedTestCases), and the V1.3 list is ordered by value. Members after the
    /// test cases are names the code refers to without a class of their own.
    /// </summary>
    public enum ComplianceTestEnum
    {
        /// <summary>
        /// Holds 0, the value that default(ComplianceTestEnum) and any zero-initialised field of
        /// this type read as, so a selection that was never set shows up as this member. Its
        /// profile is NONE, which elsewhere only the members from 941 to 953 share.
        /// </summary>
        [Description("Others")]
        [DefaultValue(SupportedPowerProfile.NONE)]
        OTHERS = 0,
        /// <summary>
        /// Holds 1, the lowest test-case value. Its section 5.1.1 is shared with
        /// TD_5_1_1_Magnet_presence_check at 210, so two members start their text with "TD 5.1.1"
        /// and differ in name, wording and value.
        /// </summary>
        [Description("TD 5.1.1 Magnetic_presence")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_1_1_Magnetic_presence = 1,
        /// <summary>
        /// Holds 2. No member holds 3, so the next member jumps to 4.
        /// </summary>
        [Description("TD 5.2.1 Load_modulation")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_2_1_Load_modulation = 2,
        /// <summary>
        /// Holds 4 after the unheld 3. A cast such as (ComplianceTestEnum)3 still compiles and
        /// runs; it yields a value with no member name, and its ToString returns "3".
        /// </summary>
        [Description("TD 5.2.2 Frequency_Modulation")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_2_2_Frequency_Modulation = 4,
        /// <summary>
        /// TC1 and TC2 take 5 and 6 right after Frequency_Modulation. Section 5.2.2 also holds
        /// TD_5_2_2_Thermal_Performance_of_15W at 212, far from these three.
        /// </summary>
        [Description("TD 5.2.2 Test_MP_TX_COM_MOD_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_2_2_Test_MP_TX_COM_MOD_TC1 = 5,
        /// <summary>
        /// Holds 6, the top of the 5.2.2 run from 4 to 6.
        /// </summary>
        [Description("TD 5.2.2 Test_MP_TX_COM_MOD_TC2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_2_2_Test_MP_TX_COM_MOD_TC2 = 6,
        /// <summary>
        /// Holds 7. Values 8 to 10 are held by no member, so the next member holds 11.
        /// </summary>
        [Description("TD 5.3.1 Object_Placed")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_1_Object_Placed = 7,
        [Description("TD 5.3.2.1 Test3a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_2_1_Test3a = 11,
        /// <summary>
        /// Holds 18 after the unheld 12 to 17. Test_5 and Test_5a take the adjacent values 18 and
        /// 19.
        /// </summary>
        [Description("TD 5.3.2.3 Test_5")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_2_3_Test_5 = 18,
        /// <summary>
        /// Holds 19, one above Test_5.
        /// </summary>
        [Description("TD 5.3.2.3 Test_5a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_2_3_Test_5a = 19,
        [Description("TD 5.3.2.4 Digital_Ping_termination")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_2_4_Digital_Ping_termination = 20,
        /// <summary>
        /// Holds 26 after the unheld 21 to 25. Its section number has three parts, so its text
        /// starts with "TD 5.3.2 ": a prefix search for "TD 5.3.2." matches the four-part 5.3.2.x
        /// members but not this one.
        /// </summary>
        [Description("TD 5.3.2 Transfer_In_Progress")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_2_Transfer_In_Progress = 26,
        /// <summary>
        /// Opens the run 27 to 30 for section 5.3.3.1. Test8d of the same section holds 1004,
        /// outside this run.
        /// </summary>
        [Description("TD 5.3.3.1 Identification_and_configuration_Packet_sequence")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_3_1_Identification_and_configuration_Packet_sequence = 27,
        /// <summary>
        /// Holds 28, one above the section's first member.
        /// </summary>
        [Description("TD 5.3.3.1 Test8a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_3_1_Test8a = 28,
        /// <summary>
        /// Holds 29.
        /// </summary>
        [Description("TD 5.3.3.1 Test8b")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_3_1_Test8b = 29,
        [Description("TD 5.3.3.1 Test8c")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_3_1_Test8c = 30,
        [Description("TD 5.3.3.2 Identification_and_configuration_Packet_timing")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_3_2_Identification_and_configuration_Packet_timing = 32,
        /// <summary>
        /// Holds 33.
        /// </summary>
        [Description("TD 5.3.3.2 Test_9")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_3_2_Test_9 = 33,
        /// <summary>
        /// Holds 34, closing 5.3.3.2.
        /// </summary>
        [Description("TD 5.3.3.2 Test_10")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_3_2_Test_10 = 34,
        [Description("TD 5.3.3.3 Identification_and_configuration_communication_error")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_3_3_Identification_and_configuration_communication_error = 35,
        /// <summary>
        /// Holds 36.
        /// </summary>
        [Description("TD 5.3.3.3 Test_11")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_3_3_Test_11 = 36,
        [Description("TD 5.3.3.4 Identification_and_configuration_Packet_content")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_3_4_Identification_and_configuration_Packet_content = 37,
        /// <summary>
        /// Holds 38.
        /// </summary>
        [Description("TD 5.3.3.4 Test_12")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_3_4_Test_12 = 38,
        /// <summary>
        /// Holds 39. Test_13 and Test_13a sit at 39 and 40.
        /// </summary>
        [Description("TD 5.3.3.4 Test_13")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_3_4_Test_13 = 39,
        /// <summary>
        /// Holds 40. Values 41 to 44 are held by no member.
        /// </summary>
        [Description("TD 5.3.3.4 Test_13a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_3_4_Test_13a = 40,
        /// <summary>
        /// Holds 45 after the unheld 41 to 44. TC0 and TC1 of this test take 45 and 46.
        /// </summary>
        [Description("TD 5.3.3.5 Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC0")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_3_5_Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC0 = 45,
        /// <summary>
        /// Holds 46.
        /// </summary>
        [Description("TD 5.3.3.5 Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_3_5_Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC1 = 46,
        [Description("TD 5.3.3.6 Identification_and_configuration_Power_Transfer_Contract")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_3_6_Identification_and_configuration_Power_Transfer_Contract = 47,
        /// <summary>
        /// Holds 48.
        /// </summary>
        [Description("TD 5.3.3.6 Test_15")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_3_6_Test_15 = 48,
        [Description("TD 5.3.4.1 Response_to_correctly_transmitted_Packets_MP_TX_SYSCTRL_NEG_RESPCOR")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_4_1_Response_to_correctly_transmitted_Packets_MP_TX_SYSCTRL_NEG_RESPCOR = 49,
        /// <summary>
        /// Holds 50.
        /// </summary>
        [Description("TD 5.3.4.1 Test_MP_TX_SYSCTRL_NEG_RESPCOR_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_4_1_Test_MP_TX_SYSCTRL_NEG_RESPCOR_TC1 = 50,
        /// <summary>
        /// Holds 51.
        /// </summary>
        [Description("TD 5.3.4.1 Test_MP_TX_SYSCTRL_NEG_RESPCOR_TC2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_4_1_Test_MP_TX_SYSCTRL_NEG_RESPCOR_TC2 = 51,
        [Description("TD 5.3.4.2 Negotiation_Packet_Response_Timing_MP_TX_SYSCTRL_NEG_RESPTIME")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_4_2_Negotiation_Packet_Response_Timing_MP_TX_SYSCTRL_NEG_RESPTIME = 52,
        /// <summary>
        /// Holds 53.
        /// </summary>
        [Description("TD 5.3.4.2 Test_MP_TX_SYSCTRL_NEG_RESPTIME_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_4_2_Test_MP_TX_SYSCTRL_NEG_RESPTIME_TC1 = 53,
        /// <summary>
        /// Holds 54, and 55 is unheld after it. TD_5_3_4_3_Test_MP_TX_SYSCTRL_NEG_RMPOW_TC2 of this
        /// section holds 1013.
        /// </summary>
        [Description("TD 5.3.4.3 Negotiation_Remove_Power_MP_TX_SYSCTRL_NEG_RMPOW")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_4_3_Negotiation_Remove_Power_MP_TX_SYSCTRL_NEG_RMPOW = 54,
        /// <summary>
        /// Holds 56 after the unheld 55, although its case number, TC3, is above the TC2 member at
        /// 1013.
        /// </summary>
        [Description("TD 5.3.4.3 Test_MP_TX_SYSCTRL_NEG_RMPOW_TC3")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_4_3_Test_MP_TX_SYSCTRL_NEG_RMPOW_TC3 = 56,
        [Description("TD 5.3.4.4 Negotiation_End_Negotiation_MP_TX_SYSCTRL_NEG_END")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_4_4_Negotiation_End_Negotiation_MP_TX_SYSCTRL_NEG_END = 57,
        /// <summary>
        /// Holds 58.
        /// </summary>
        [Description("TD 5.3.4.4 Test_MP_TX_SYSCTRL_NEG_END_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_4_4_Test_MP_TX_SYSCTRL_NEG_END_TC1 = 58,
        [Description("TD 5.3.4.5 Negotiation_Wireless_Power_ID_MP_TX_SYSCTRL_NEG_WPID")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_4_5_Negotiation_Wireless_Power_ID_MP_TX_SYSCTRL_NEG_WPID = 59,
        /// <summary>
        /// Holds 60.
        /// </summary>
        [Description("TD 5.3.4.5 Test_MP_TX_SYSCTRL_NEG_WPID_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_4_5_Test_MP_TX_SYSCTRL_NEG_WPID_TC1 = 60,
        /// <summary>
        /// Holds 61.
        /// </summary>
        [Description("TD 5.3.4.5 Test_MP_TX_SYSCTRL_NEG_WPID_TC2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_4_5_Test_MP_TX_SYSCTRL_NEG_WPID_TC2 = 61,
        /// <summary>
        /// Holds 62. Values 63 and 64 are unheld.
        /// </summary>
        [Description("TD 5.3.4.5 Test_MP_TX_SYSCTRL_NEG_WPID_TC3")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_4_5_Test_MP_TX_SYSCTRL_NEG_WPID_TC3 = 62,
        /// <summary>
        /// Holds 65 after the unheld 63 and 64. Like 5.3.2 above, its text carries a three-part
        /// section number, "TD 5.3.4 ".
        /// </summary>
        [Description("TD 5.3.4 Transfer_Complete")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_4_Transfer_Complete = 65,
        /// <summary>
        /// Holds 67, and 66 is unheld. Test_16 to Test_16b take 67 to 69.
        /// </summary>
        [Description("TD 5.3.5.1 Test_16")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_1_Test_16 = 67,
        /// <summary>
        /// Holds 68.
        /// </summary>
        [Description("TD 5.3.5.1 Test_16a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_1_Test_16a = 68,
        /// <summary>
        /// Holds 69.
        /// </summary>
        [Description("TD 5.3.5.1 Test_16b")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_1_Test_16b = 69,
        [Description("TD 5.3.5.2 Power_transfer_Packet_timing")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_2_Power_transfer_Packet_timing = 70,
        /// <summary>
        /// Holds 71.
        /// </summary>
        [Description("TD 5.3.5.2 Test_17a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_2_Test_17a = 71,
        /// <summary>
        /// Holds 72.
        /// </summary>
        [Description("TD 5.3.5.2 Test_17b")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_2_Test_17b = 72,
        /// <summary>
        /// Holds 73.
        /// </summary>
        [Description("TD 5.3.5.2 Test_18")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_2_Test_18 = 73,
        [Description("TD 5.3.5.3 Power_transfer_Packet_content")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_3_Power_transfer_Packet_content = 74,
        /// <summary>
        /// Holds 75. Values 76 and 77 are unheld.
        /// </summary>
        [Description("TD 5.3.5.3 Test_19")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_3_Test_19 = 75,
        /// <summary>
        /// Holds 78 after the unheld 76 and 77. Test_20a of this section holds 1024, so Test_20b
        /// sits far below it by value.
        /// </summary>
        [Description("TD 5.3.5.4 Test_20b")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_4_Test_20b = 78,
        /// <summary>
        /// Holds 79. Value 80 is unheld.
        /// </summary>
        [Description("TD 5.3.5.4 Test_21")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_4_Test_21 = 79,
        /// <summary>
        /// Holds 81 after the unheld 80. The TC2b case of this test holds 1023.
        /// </summary>
        [Description("TD 5.3.5.4 Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC1b")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_4_Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC1b = 81,
        /// <summary>
        /// Holds 82. Value 83 is unheld.
        /// </summary>
        [Description("TD 5.3.5.4 Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_4_Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2 = 82,
        [Description("TD 5.3.5.5 Power_transfer_termination")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_5_Power_transfer_termination = 84,
        /// <summary>
        /// Holds 85.
        /// </summary>
        [Description("TD 5.3.5.5 Test_22")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_5_Test_22 = 85,
        [Description("TD 5.3.5.6 Power_transfer_renegotiation_MP_TX_SYSCTRL_POWXFER_RENEG")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_6_Power_transfer_renegotiation_MP_TX_SYSCTRL_POWXFER_RENEG = 86,
        /// <summary>
        /// Holds 87.
        /// </summary>
        [Description("TD 5.3.5.6 Test_MP_TX_SYSCTRL_POWXFER_RENEG_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_6_Test_MP_TX_SYSCTRL_POWXFER_RENEG_TC1 = 87,
        /// <summary>
        /// Holds 88. Values 88 to 90 cover three three-part sections, 5.3.5, 5.3.6 and 5.3.7, with
        /// one member each.
        /// </summary>
        [Description("TD 5.3.5 Fault")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_Fault = 88,
        /// <summary>
        /// Holds 89.
        /// </summary>
        [Description("TD 5.3.6 Multiple_Devices")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_6_Multiple_Devices = 89,
        /// <summary>
        /// Holds 90. Values 91 and 92 are unheld.
        /// </summary>
        [Description("TD 5.3.7 Limited_Power")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_7_Limited_Power = 90,
        /// <summary>
        /// Holds 93 after the unheld 91 and 92. Test_23b and Test_23c take 93 and 94, and 95 is
        /// unheld.
        /// </summary>
        [Description("TD 5.4.1 Test_23b")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_1_Test_23b = 93,
        /// <summary>
        /// Holds 94.
        /// </summary>
        [Description("TD 5.4.1 Test_23c")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_1_Test_23c = 94,
        /// <summary>
        /// Holds 96 and is one of the four members whose profile is EPP_Only. TD_5_4_1_Test_23d at
        /// 993 has the same section but profile BPP_EPP_EPP5; the two differ by the "_EPP" ending
        /// of name and text.
        /// </summary>
        [Description("TD 5.4.1 Test_23d_EPP")]
        [DefaultValue(SupportedPowerProfile.EPP_Only)]
        TD_5_4_1_Test_23d_EPP = 96,
        /// <summary>
        /// Holds 100 after the unheld 97 to 99. The 12 W TC1 and 15 W TC2 members take 100 and 102,
        /// with 101 unheld between them.
        /// </summary>
        [Description("TD 5.4.1 Test_MP_TX_PERF_POWGUARANT_12W_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_1_Test_MP_TX_PERF_POWGUARANT_12W_TC1 = 100,
        /// <summary>
        /// Holds 102.
        /// </summary>
        [Description("TD 5.4.1 Test_MP_TX_PERF_POWGUARANT_15W_TC2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_1_Test_MP_TX_PERF_POWGUARANT_15W_TC2 = 102,
        /// <summary>
        /// Section 5.4.2 holds 103 and 104.
        /// </summary>
        [Description("TD 5.4.2 Test_24")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_2_Test_24 = 103,
        /// <summary>
        /// Holds 104 with profile EPP_Only. Value 105 is unheld.
        /// </summary>
        [Description("TD 5.4.2 Test_PTX_POW_TEMP_EPP")]
        [DefaultValue(SupportedPowerProfile.EPP_Only)]
        TD_5_4_2_Test_PTX_POW_TEMP_EPP = 104,
        [Description("TD 5.4.3.1 Object_heating_prevention")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_1_Object_heating_prevention = 106,
        /// <summary>
        /// Holds 107. Value 108 is unheld, and this section has no Test_25a_Second_Part member.
        /// </summary>
        [Description("TD 5.4.3.1 Test_25a_First_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_1_Test_25a_First_Part = 107,
        /// <summary>
        /// Holds 109 after the unheld 108.
        /// </summary>
        [Description("TD 5.4.3.1 Test_25a_Third_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_1_Test_25a_Third_Part = 109,
        /// <summary>
        /// The three Test_25b parts hold 110 to 112.
        /// </summary>
        [Description("TD 5.4.3.1 Test_25b_First_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_1_Test_25b_First_Part = 110,
        /// <summary>
        /// Holds 111.
        /// </summary>
        [Description("TD 5.4.3.1 Test_25b_Second_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_1_Test_25b_Second_Part = 111,
        /// <summary>
        /// Holds 112.
        /// </summary>
        [Description("TD 5.4.3.1 Test_25b_Third_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_1_Test_25b_Third_Part = 112,
        /// <summary>
        /// The Test_25c parts hold 113 and 114. This section has no Test_25c_Third_Part member.
        /// </summary>
        [Description("TD 5.4.3.1 Test_25c_First_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_1_Test_25c_First_Part = 113,
        /// <summary>
        /// Holds 114. Value 115 is unheld.
        /// </summary>
        [Description("TD 5.4.3.1 Test_25c_Second_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_1_Test_25c_Second_Part = 114,
        /// <summary>
        /// Holds 116 after the unheld 115. The three Test_25d parts take 116 to 118.
        /// </summary>
        [Description("TD 5.4.3.1 Test_25d_First_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_1_Test_25d_First_Part = 116,
        /// <summary>
        /// Holds 117.
        /// </summary>
        [Description("TD 5.4.3.1 Test_25d_Second_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_1_Test_25d_Second_Part = 117,
        /// <summary>
        /// Holds 118, the top of 5.4.3.1.
        /// </summary>
        [Description("TD 5.4.3.1 Test_25d_Third_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_1_Test_25d_Third_Part = 118,
        [Description("TD 5.4.3.2 Heating_prevention_MP_TX_PERF_FOD_MP")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_2_Heating_prevention_MP_TX_PERF_FOD_MP = 119,
        /// <summary>
        /// Holds 120.
        /// </summary>
        [Description("TD 5.4.3.2 Test_MP_TX_PERF_FOD_MP_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC1 = 120,
        /// <summary>
        /// Holds 121.
        /// </summary>
        [Description("TD 5.4.3.2 Test_MP_TX_PERF_FOD_MP_TC1a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC1a = 121,
        /// <summary>
        /// Holds 122.
        /// </summary>
        [Description("TD 5.4.3.2 Test_MP_TX_PERF_FOD_MP_TC2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC2 = 122,
        /// <summary>
        /// Holds 123. Value 124 is unheld.
        /// </summary>
        [Description("TD 5.4.3.2 Test_MP_TX_PERF_FOD_MP_TC2a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC2a = 123,
        /// <summary>
        /// Holds 125 after the unheld 124. This section has no TC3 member without the "a" ending.
        /// </summary>
        [Description("TD 5.4.3.2 Test_MP_TX_PERF_FOD_MP_TC3a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC3a = 125,
        /// <summary>
        /// Holds 126.
        /// </summary>
        [Description("TD 5.4.3.2 Test_MP_TX_PERF_FOD_MP_TC4")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC4 = 126,
        /// <summary>
        /// Holds 127.
        /// </summary>
        [Description("TD 5.4.3.2 Test_MP_TX_PERF_FOD_MP_TC4a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC4a = 127,
        /// <summary>
        /// Holds 128. Value 129 is unheld.
        /// </summary>
        [Description("TD 5.4.3.2 Test_MP_TX_PERF_FOD_MP_TC5")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC5 = 128,
        /// <summary>
        /// Holds 130 after the unheld 129.
        /// </summary>
        [Description("TD 5.4.3.2 Test_MP_TX_PERF_FOD_MP_TC6")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC6 = 130,
        /// <summary>
        /// Holds 131. Values 132 to 134 are unheld.
        /// </summary>
        [Description("TD 5.4.3.2 Test_MP_TX_PERF_FOD_MP_TC6a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC6a = 131,
        [Description("TD 5.4.3.3 Test_MP_TX_FOD_BEFOREPOWER_FO_CRITIC_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_CRITIC_TC1 = 135,
        /// <summary>
        /// Holds 136.
        /// </summary>
        [Description("TD 5.4.3.3 Test_MP_TX_FOD_BEFOREPOWER_FO_CRITIC_TC1a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_CRITIC_TC1a = 136,
        /// <summary>
        /// Holds 137.
        /// </summary>
        [Description("TD 5.4.3.3 Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC1 = 137,
        /// <summary>
        /// Holds 138.
        /// </summary>
        [Description("TD 5.4.3.3 Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC1a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC1a = 138,
        /// <summary>
        /// Holds 139.
        /// </summary>
        [Description("TD 5.4.3.3 Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC2 = 139,
        [Description("TD 5.4.3.3 Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC2a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC2a = 140,
        [Description("TD 5.4.3.4 FOD_calibration_MP_TX_FOD_CALIBRATE_FO_ABSENT")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_4_FOD_calibration_MP_TX_FOD_CALIBRATE_FO_ABSENT = 141,
        /// <summary>
        /// Holds 142.
        /// </summary>
        [Description("TD 5.4.3.4 Test_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_4_Test_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1 = 142,
        /// <summary>
        /// Holds 143.
        /// </summary>
        [Description("TD 5.4.3.4 Test_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_4_Test_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1a = 143,
        [Description("TD 5.4.3.5 FOD_during_power_transfer_MP_TX_FOD_OPERATE_FOD")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_5_FOD_during_power_transfer_MP_TX_FOD_OPERATE_FOD = 144,
        /// <summary>
        /// Holds 145. Value 146 is unheld.
        /// </summary>
        [Description("TD 5.4.3.5 Test_MP_TX_FOD_OPERATE_FOD_ENDPOW_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FOD_ENDPOW_TC1 = 145,
        /// <summary>
        /// Holds 147 after the unheld 146.
        /// </summary>
        [Description("TD 5.4.3.5 Test_MP_TX_FOD_OPERATE_FOD_REACT_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FOD_REACT_TC1 = 147,
        /// <summary>
        /// Holds 148.
        /// </summary>
        [Description("TD 5.4.3.5 Test_MP_TX_FOD_OPERATE_FOD_REACT_TC1a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FOD_REACT_TC1a = 148,
        /// <summary>
        /// Holds 149.
        /// </summary>
        [Description("TD 5.4.3.5 Test_MP_TX_FOD_OPERATE_FOD_RESPSUP_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FOD_RESPSUP_TC1 = 149,
        /// <summary>
        /// Holds 150.
        /// </summary>
        [Description("TD 5.4.3.5 Test_MP_TX_FOD_OPERATE_FOD_RESPSUP_TC1a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FOD_RESPSUP_TC1a = 150,
        /// <summary>
        /// Holds 151.
        /// </summary>
        [Description("TD 5.4.3.5 Test_MP_TX_FOD_OPERATE_FO_CRIT_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FO_CRIT_TC1 = 151,
        /// <summary>
        /// Holds 152, the top of 5.4.3.5.
        /// </summary>
        [Description("TD 5.4.3.5 Test_MP_TX_FOD_OPERATE_FO_CRIT_TC1a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FO_CRIT_TC1a = 152,
        /// <summary>
        /// Holds 153, and 154 is unheld. TD_5_4_4_User_interface_object_placed of the same section
        /// holds 1021.
        /// </summary>
        [Description("TD 5.4.4 Test_26")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_4_Test_26 = 153,
        /// <summary>
        /// Holds 155 after the unheld 154. The section's other member,
        /// TD_5_4_5_User_interface_transfer_in_progress, holds 1031.
        /// </summary>
        [Description("TD 5.4.5 Test_27")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_5_Test_27 = 155,
        /// <summary>
        /// Holds 157 after the unheld 156. TD_5_4_6_User_interface_transfer_complete holds 1032.
        /// </summary>
        [Description("TD 5.4.6 Test_28")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_6_Test_28 = 157,
        /// <summary>
        /// Holds 159 after the unheld 158. TD_5_4_7_User_interface_fault holds 1033.
        /// </summary>
        [Description("TD 5.4.7 Test_29")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_7_Test_29 = 159,
        /// <summary>
        /// Holds 161 after the unheld 160. Unlike sections 5.4.4 to 5.4.7, the user-interface
        /// member of 5.4.8 sits right after it, at 162.
        /// </summary>
        [Description("TD 5.4.8 Test_30")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_8_Test_30 = 161,
        /// <summary>
        /// Holds 162.
        /// </summary>
        [Description("TD 5.4.8 User_interface_multiple_devices")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_8_User_interface_multiple_devices = 162,
        /// <summary>
        /// Holds 163 and opens a block of four 7.2.x members, 163 to 166. By value they sit between
        /// the 5.4.8 and 5.4.9 members, not beside other section-7 members such as 7.1.1 at 208.
        /// </summary>
        [Description("TD 7.2.1 MP_TX_COM_MOD_TC1_Frequency_Modulation")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_7_2_1_MP_TX_COM_MOD_TC1_Frequency_Modulation = 163,
        /// <summary>
        /// Holds 164.
        /// </summary>
        [Description("TD 7.2.2 MP_TX_COM_MOD_TC1a_Frequency_Modulation")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_7_2_2_MP_TX_COM_MOD_TC1a_Frequency_Modulation = 164,
        /// <summary>
        /// Holds 165.
        /// </summary>
        [Description("TD 7.2.3 MP_TX_COM_MOD_TC2_Frequency_Modulation")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_7_2_3_MP_TX_COM_MOD_TC2_Frequency_Modulation = 165,
        /// <summary>
        /// Holds 166, the top of the 7.2.x block. The 5.4.x members resume at 167.
        /// </summary>
        [Description("TD 7.2.4 MP_TX_COM_MOD_TC2a_Frequency_Modulation")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_7_2_4_MP_TX_COM_MOD_TC2a_Frequency_Modulation = 166,
        /// <summary>
        /// Holds 167. Value 168 is unheld.
        /// </summary>
        [Description("TD 5.4.9 Test_31")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_9_Test_31 = 167,
        /// <summary>
        /// Holds 169 after the unheld 168.
        /// </summary>
        [Description("TD 5.4.10 Maximum_voltage")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_10_Maximum_voltage = 169,
        /// <summary>
        /// Holds 170 with profile EPP_Only. Values 171 to 174 are unheld after it.
        /// </summary>
        [Description("TD 5.4.10 Test_PTX_POW_OVP_EPP")]
        [DefaultValue(SupportedPowerProfile.EPP_Only)]
        TD_5_4_10_Test_PTX_POW_OVP_EPP = 170,
        /// <summary>
        /// Opens section 6.1.1 at 175. Test_3a to Test_3c take 175 to 177, and 178 is unheld.
        /// </summary>
        [Description("TD 6.1.1 Test_3a_Power_Signal_Characteristics")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_1_1_Test_3a_Power_Signal_Characteristics = 175,
        /// <summary>
        /// Holds 176.
        /// </summary>
        [Description("TD 6.1.1 Test_3b_Power_Signal_Characteristics")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_1_1_Test_3b_Power_Signal_Characteristics = 176,
        /// <summary>
        /// Holds 177.
        /// </summary>
        [Description("TD 6.1.1 Test_3c_Power_Signal_Characteristics")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_1_1_Test_3c_Power_Signal_Characteristics = 177,
        /// <summary>
        /// Holds 179 after the unheld 178. Its text and that of the next member differ only in
        /// section number, 6.1.2 against 6.1.3, so a match on the words after the number cannot
        /// tell them apart.
        /// </summary>
        [Description("TD 6.1.2 Signal_Strength")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_1_2_Signal_Strength = 179,
        /// <summary>
        /// Holds 180. Value 181 is unheld.
        /// </summary>
        [Description("TD 6.1.3 Signal_Strength")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_1_3_Signal_Strength = 180,
        /// <summary>
        /// Holds 182 after the unheld 181.
        /// </summary>
        [Description("TD 6.2.1 Selection_Phase")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_2_1_Selection_Phase = 182,
        /// <summary>
        /// Holds 183. As with 6.1.2 and 6.1.3, this member and the 6.2.3 member share the words
        /// "Power_Control" and differ only in section number.
        /// </summary>
        [Description("TD 6.2.2 Power_Control")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_2_2_Power_Control = 183,
        /// <summary>
        /// Holds 184. Values 185 and 186 are unheld.
        /// </summary>
        [Description("TD 6.2.3 Power_Control")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_2_3_Power_Control = 184,
        /// <summary>
        /// Holds 187 after the unheld 185 and 186. The code MP_TX_SYSCTRL_POWXFER_LDSTP_TC2b also
        /// appears in TD_5_3_5_4_Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2b, at 1023.
        /// </summary>
        [Description("TD 6.2.6 MP_TX_SYSCTRL_POWXFER_LDSTP_TC2b_Power_Control")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_2_6_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2b_Power_Control = 187,
        /// <summary>
        /// Holds 188. Value 189 is unheld, and there is no 6.2.8 member.
        /// </summary>
        [Description("TD 6.2.7 Guaranteed_Load_Power_23a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_2_7_Guaranteed_Load_Power_23a = 188,
        /// <summary>
        /// Holds 190 after the unheld 189. Sections 6.2.9 to 6.2.13 take 190 to 194, one value
        /// each.
        /// </summary>
        [Description("TD 6.2.9 Guaranteed_Load_Power_23c")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_2_9_Guaranteed_Load_Power_23c = 190,
        /// <summary>
        /// Holds 191.
        /// </summary>
        [Description("TD 6.2.10 Guaranteed_Load_Power_23d_1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_2_10_Guaranteed_Load_Power_23d_1 = 191,
        /// <summary>
        /// Holds 192.
        /// </summary>
        [Description("TD 6.2.11 Guaranteed_Load_Power_23d_2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_2_11_Guaranteed_Load_Power_23d_2 = 192,
        /// <summary>
        /// Holds 193.
        /// </summary>
        [Description("TD 6.2.12 Guaranteed_Load_Power_23e")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_2_12_Guaranteed_Load_Power_23e = 193,
        /// <summary>
        /// Holds 194. Values 195 to 197 are unheld.
        /// </summary>
        [Description("TD 6.2.13 Guaranteed_Load_Power_23f")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_2_13_Guaranteed_Load_Power_23f = 194,
        /// <summary>
        /// Holds 198 after the unheld 195 to 197. The 5.4.1 members at 100 and 102 use the same 12
        /// W and 15 W codes, but there the 15 W case is TC2 and here it is TC1.
        /// </summary>
        [Description("TD 6.2.15 MP_TX_PERF_POWGUARANT_15W_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_2_15_MP_TX_PERF_POWGUARANT_15W_TC1 = 198,
        /// <summary>
        /// Holds 199. Name and text read "MP_TXPERF" without the underscore that the 5.4.1 12 W
        /// member has, so a search for one spelling misses the other.
        /// </summary>
        [Description("TD 6.2.16 MP_TXPERF_POWGUARANT_12W_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_2_16_MP_TXPERF_POWGUARANT_12W_TC1 = 199,
        /// <summary>
        /// Holds 207 after the unheld 200 to 206, with profile EPP_Only. The 6.2.18 and 6.2.19 OVP
        /// members at 1001 and 1002 keep BPP_EPP_EPP5.
        /// </summary>
        [Description("TD 6.2.21 PTX_POW_OVP_EPP_3_OverVoltage_Protection")]
        [DefaultValue(SupportedPowerProfile.EPP_Only)]
        TD_6_2_21_PTX_POW_OVP_EPP_3_OverVoltage_Protection = 207,
        /// <summary>
        /// Holds 208. It is the only 7.1.x member and sits just above the 6.2.21 member.
        /// </summary>
        [Description("TD 7.1.1 Load_Modulation")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_7_1_1_Load_Modulation = 208,
        /// <summary>
        /// Holds 209. Its text has no "TD" prefix and no section number, unlike the test members
        /// around it.
        /// </summary>
        [Description("Mechanical Test 1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        Mechanical_Test_1 = 209,
        /// <summary>
        /// Holds 210. It shares "TD 5.1.1" with TD_5_1_1_Magnetic_presence at 1, and 211 is unheld.
        /// </summary>
        [Description("TD 5.1.1 Magnet_presence_check")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_1_1_Magnet_presence_check = 210,
        /// <summary>
        /// Holds 212 after the unheld 211, and 213 to 219 are unheld after it.
        /// TD_5_2_1_Thermal_Performance_of_5W holds 1025.
        /// </summary>
        [Description("TD 5.2.2 Thermal_Performance_of_15W")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_2_2_Thermal_Performance_of_15W = 212,
        /// <summary>
        /// Opens the 8.1.1 EPT run, where a value is 216 plus the EPT number (EPT_004 gives 220,
        /// EPT_012 gives 228). EPT_000 to EPT_003 hold 990 and 964 to 966 instead, outside this
        /// run.
        /// </summary>
        [Description("TD 8.1.1 TEST_PTX_CPX_PNG_S01_EPT_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_004 = 220,
        /// <summary>
        /// EPT_005 gives 216 + 5 = 221.
        /// </summary>
        [Description("TD 8.1.1 TEST_PTX_CPX_PNG_S01_EPT_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_005 = 221,
        /// <summary>
        /// EPT_006 gives 222.
        /// </summary>
        [Description("TD 8.1.1 TEST_PTX_CPX_PNG_S01_EPT_006")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_006 = 222,
        /// <summary>
        /// EPT_007 gives 223.
        /// </summary>
        [Description("TD 8.1.1 TEST_PTX_CPX_PNG_S01_EPT_007")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_007 = 223,
        /// <summary>
        /// EPT_008 gives 224.
        /// </summary>
        [Description("TD 8.1.1 TEST_PTX_CPX_PNG_S01_EPT_008")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_008 = 224,
        /// <summary>
        /// EPT_009 gives 225.
        /// </summary>
        [Description("TD 8.1.1 TEST_PTX_CPX_PNG_S01_EPT_009")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_009 = 225,
        /// <summary>
        /// EPT_010 gives 226.
        /// </summary>
        [Description("TD 8.1.1 TEST_PTX_CPX_PNG_S01_EPT_010")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_010 = 226,
        /// <summary>
        /// EPT_011 gives 227.
        /// </summary>
        [Description("TD 8.1.1 TEST_PTX_CPX_PNG_S01_EPT_011")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_011 = 227,
        /// <summary>
        /// EPT_012 gives 228, the last value that follows the 216-plus-number rule.
        /// </summary>
        [Description("TD 8.1.1 TEST_PTX_CPX_PNG_S01_EPT_012")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_012 = 228,
        /// <summary>
        /// Holds 229, not 216 + 301: the two 300-series EPT numbers take the next two values, 229
        /// and 230.
        /// </summary>
        [Description("TD 8.1.1 TEST_PTX_CPX_PNG_S01_EPT_301")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_301 = 229,
        /// <summary>
        /// Holds 230, one above EPT_301.
        /// </summary>
        [Description("TD 8.1.1 TEST_PTX_CPX_PNG_S01_EPT_302")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_302 = 230,
        /// <summary>
        /// Opens the 8.1.2 ILL run, where a value is 230 plus the ILL number (ILL_001 gives 231,
        /// ILL_047 gives 277). Values 232 to 236 are held by no member.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_001 = 231,
        /// <summary>
        /// ILL_007 gives 230 + 7 = 237, after the unheld 232 to 236.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_007")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_007 = 237,
        /// <summary>
        /// ILL_008 gives 238.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_008")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_008 = 238,
        /// <summary>
        /// ILL_009 gives 239.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_009")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_009 = 239,
        /// <summary>
        /// ILL_010 gives 240.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_010")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_010 = 240,
        /// <summary>
        /// ILL_011 gives 241.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_011")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_011 = 241,
        /// <summary>
        /// ILL_012 gives 242. Value 243 is unheld.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_012")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_012 = 242,
        /// <summary>
        /// ILL_014 gives 230 + 14 = 244, after the unheld 243.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_014")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_014 = 244,
        /// <summary>
        /// ILL_015 gives 245. Value 246 is unheld, while ILL_016 holds 991.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_015")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_015 = 245,
        /// <summary>
        /// ILL_017 gives 247, after the unheld 246.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_017")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_017 = 247,
        /// <summary>
        /// ILL_018 gives 248. Value 249 is unheld.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_018")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_018 = 248,
        /// <summary>
        /// ILL_020 gives 230 + 20 = 250, after the unheld 249. From here to ILL_047 at 277 every
        /// value is held.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_020")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_020 = 250,
        /// <summary>
        /// ILL_021 gives 251.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_021")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_021 = 251,
        /// <summary>
        /// ILL_022 gives 252.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_022")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_022 = 252,
        /// <summary>
        /// ILL_023 gives 253.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_023")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_023 = 253,
        /// <summary>
        /// ILL_024 gives 254.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_024")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_024 = 254,
        /// <summary>
        /// ILL_025 gives 255.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_025")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_025 = 255,
        /// <summary>
        /// ILL_026 gives 256.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_026")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_026 = 256,
        /// <summary>
        /// ILL_027 gives 257.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_027")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_027 = 257,
        /// <summary>
        /// ILL_028 gives 258.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_028")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_028 = 258,
        /// <summary>
        /// ILL_029 gives 259.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_029")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_029 = 259,
        /// <summary>
        /// ILL_030 gives 260.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_030")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_030 = 260,
        /// <summary>
        /// ILL_031 gives 261.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_031")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_031 = 261,
        /// <summary>
        /// ILL_032 gives 262.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_032")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_032 = 262,
        /// <summary>
        /// ILL_033 gives 263.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_033")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_033 = 263,
        /// <summary>
        /// ILL_034 gives 264.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_034")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_034 = 264,
        /// <summary>
        /// ILL_035 gives 265.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_035")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_035 = 265,
        /// <summary>
        /// ILL_036 gives 266.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_036")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_036 = 266,
        /// <summary>
        /// ILL_037 gives 267.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_037")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_037 = 267,
        /// <summary>
        /// ILL_038 gives 268.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_038")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_038 = 268,
        /// <summary>
        /// ILL_039 gives 269.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_039")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_039 = 269,
        /// <summary>
        /// ILL_040 gives 270.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_040")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_040 = 270,
        /// <summary>
        /// ILL_041 gives 271.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_041")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_041 = 271,
        /// <summary>
        /// ILL_042 gives 272.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_042")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_042 = 272,
        /// <summary>
        /// ILL_043 gives 273.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_043")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_043 = 273,
        /// <summary>
        /// ILL_044 gives 274.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_044")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_044 = 274,
        /// <summary>
        /// ILL_045 gives 275.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_045")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_045 = 275,
        /// <summary>
        /// ILL_046 gives 276.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_046")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_046 = 276,
        /// <summary>
        /// ILL_047 gives 230 + 47 = 277, the top of the 8.1.2 run. The next member follows at 278.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_047")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_047 = 277,
        /// <summary>
        /// Holds 278. Sections 8.1.3, 8.1.4 and 8.1.5 take 278 to 280, one value each.
        /// </summary>
        [Description("TD 8.1.3 TEST_PTX_CPX_PNG_S01_SIG_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_3_TEST_PTX_CPX_PNG_S01_SIG_001 = 278,
        /// <summary>
        /// Holds 279.
        /// </summary>
        [Description("TD 8.1.4 TEST_PTX_CPX_PNG_S01_TIM_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_4_TEST_PTX_CPX_PNG_S01_TIM_001 = 279,
        /// <summary>
        /// Holds 280.
        /// </summary>
        [Description("TD 8.1.5 TEST_PTX_CPX_PNG_S01_TIM_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_5_TEST_PTX_CPX_PNG_S01_TIM_002 = 280,
        /// <summary>
        /// Holds 281, so the 8.1.6 RST values are 280 plus the RST number (RST_004 gives 284).
        /// Values 282 and 283 are unheld, while RST_002 holds 1029.
        /// </summary>
        [Description("TD 8.1.6 TEST_PTX_CPX_PNG_SXF_RST_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_6_TEST_PTX_CPX_PNG_SXF_RST_001 = 281,
        /// <summary>
        /// RST_004 gives 284, after the unheld 282 and 283.
        /// </summary>
        [Description("TD 8.1.6 TEST_PTX_CPX_PNG_SXF_RST_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_6_TEST_PTX_CPX_PNG_SXF_RST_004 = 284,
        /// <summary>
        /// RST_005 gives 285. Values 286 to 289 are unheld.
        /// </summary>
        [Description("TD 8.1.6 TEST_PTX_CPX_PNG_SXF_RST_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_6_TEST_PTX_CPX_PNG_SXF_RST_005 = 285,
        /// <summary>
        /// Opens the 8.2.2 S02 ILL run, where a value is 286 plus the ILL number (ILL_004 gives
        /// 290, ILL_048 gives 334). ILL_008 to ILL_011 hold 1026 and 1018 to 1020, and 294 to 297
        /// are held by no member.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_004 = 290,
        /// <summary>
        /// ILL_005 gives 291.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_005 = 291,
        /// <summary>
        /// ILL_006 gives 292.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_006")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_006 = 292,
        /// <summary>
        /// ILL_007 gives 293. Values 294 to 297 are unheld.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_007")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_007 = 293,
        /// <summary>
        /// ILL_012 gives 286 + 12 = 298, after the unheld 294 to 297. From here to ILL_045 every
        /// value is held.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_012")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_012 = 298,
        /// <summary>
        /// ILL_013 gives 299.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_013")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_013 = 299,
        /// <summary>
        /// ILL_014 gives 300.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_014")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_014 = 300,
        /// <summary>
        /// ILL_015 gives 301.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_015")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_015 = 301,
        /// <summary>
        /// ILL_016 gives 302.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_016")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_016 = 302,
        /// <summary>
        /// ILL_017 gives 303.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_017")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_017 = 303,
        /// <summary>
        /// ILL_018 gives 304.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_018")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_018 = 304,
        /// <summary>
        /// ILL_019 gives 305.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_019")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_019 = 305,
        /// <summary>
        /// ILL_020 gives 306.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_020")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_020 = 306,
        /// <summary>
        /// ILL_021 gives 307.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_021")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_021 = 307,
        /// <summary>
        /// ILL_022 gives 308.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_022")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_022 = 308,
        /// <summary>
        /// ILL_023 gives 309.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_023")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_023 = 309,
        /// <summary>
        /// ILL_024 gives 310.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_024")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_024 = 310,
        /// <summary>
        /// ILL_025 gives 311.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_025")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_025 = 311,
        /// <summary>
        /// ILL_026 gives 312.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_026")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_026 = 312,
        /// <summary>
        /// ILL_027 gives 313.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_027")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_027 = 313,
        /// <summary>
        /// ILL_028 gives 314.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_028")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_028 = 314,
        /// <summary>
        /// ILL_029 gives 315.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_029")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_029 = 315,
        /// <summary>
        /// ILL_030 gives 316.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_030")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_030 = 316,
        /// <summary>
        /// ILL_031 gives 317.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_031")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_031 = 317,
        /// <summary>
        /// ILL_032 gives 318.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_032")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_032 = 318,
        /// <summary>
        /// ILL_033 gives 319.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_033")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_033 = 319,
        /// <summary>
        /// ILL_034 gives 320.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_034")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_034 = 320,
        /// <summary>
        /// ILL_035 gives 321.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_035")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_035 = 321,
        /// <summary>
        /// ILL_036 gives 322.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_036")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_036 = 322,
        /// <summary>
        /// ILL_037 gives 323.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_037")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_037 = 323,
        /// <summary>
        /// ILL_038 gives 324.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_038")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_038 = 324,
        /// <summary>
        /// ILL_039 gives 325.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_039")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_039 = 325,
        /// <summary>
        /// ILL_040 gives 326.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_040")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_040 = 326,
        /// <summary>
        /// ILL_041 gives 327.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_041")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_041 = 327,
        /// <summary>
        /// ILL_042 gives 328.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_042")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_042 = 328,
        /// <summary>
        /// ILL_043 gives 329.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_043")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_043 = 329,
        /// <summary>
        /// ILL_044 gives 330.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_044")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_044 = 330,
        /// <summary>
        /// ILL_045 gives 331. Value 332 is unheld, and there is no ILL_046 member in this section.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_045")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_045 = 331,
        /// <summary>
        /// ILL_047 gives 286 + 47 = 333, after the unheld 332.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_047")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_047 = 333,
        /// <summary>
        /// ILL_048 gives 334. Values 335 and 336 are unheld.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_048")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_048 = 334,
        /// <summary>
        /// Opens section 8.2.5 at 337, after the unheld 335 and 336. Here a value is 336 plus the
        /// VMC number, up to VMC_005 at 341.
        /// </summary>
        [Description("TD 8.2.5 TEST_PTX_CPX_CFG_S02_VMC_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_5_TEST_PTX_CPX_CFG_S02_VMC_001 = 337,
        /// <summary>
        /// VMC_002 gives 338.
        /// </summary>
        [Description("TD 8.2.5 TEST_PTX_CPX_CFG_S02_VMC_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_5_TEST_PTX_CPX_CFG_S02_VMC_002 = 338,
        /// <summary>
        /// VMC_003 gives 339.
        /// </summary>
        [Description("TD 8.2.5 TEST_PTX_CPX_CFG_S02_VMC_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_5_TEST_PTX_CPX_CFG_S02_VMC_003 = 339,
        /// <summary>
        /// VMC_004 gives 340.
        /// </summary>
        [Description("TD 8.2.5 TEST_PTX_CPX_CFG_S02_VMC_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_5_TEST_PTX_CPX_CFG_S02_VMC_004 = 340,
        /// <summary>
        /// VMC_005 gives 341. The 8.2.6 members start directly at 342.
        /// </summary>
        [Description("TD 8.2.5 TEST_PTX_CPX_CFG_S02_VMC_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_5_TEST_PTX_CPX_CFG_S02_VMC_005 = 341,
        /// <summary>
        /// Opens the 8.2.6 S03 ILL run, where a value is 341 plus the ILL number (ILL_001 gives
        /// 342, ILL_047 gives 388). ILL_017 and ILL_018 hold 959 and 960, outside this run.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_001 = 342,
        /// <summary>
        /// ILL_002 gives 343.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_002 = 343,
        /// <summary>
        /// ILL_003 gives 344.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_003 = 344,
        /// <summary>
        /// ILL_004 gives 345.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_004 = 345,
        /// <summary>
        /// ILL_005 gives 346.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_005 = 346,
        /// <summary>
        /// ILL_006 gives 347.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_006")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_006 = 347,
        /// <summary>
        /// ILL_007 gives 348. Values 349 to 356 are unheld.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_007")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_007 = 348,
        /// <summary>
        /// ILL_016 gives 341 + 16 = 357, after the unheld 349 to 356. Values 358 to 360 are unheld
        /// after it.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_016")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_016 = 357,
        /// <summary>
        /// ILL_020 gives 341 + 20 = 361, after the unheld 358 to 360. ILL_020 to ILL_039 then fill
        /// 361 to 380 without a gap.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_020")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_020 = 361,
        /// <summary>
        /// ILL_021 gives 362.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_021")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_021 = 362,
        /// <summary>
        /// ILL_022 gives 363.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_022")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_022 = 363,
        /// <summary>
        /// ILL_023 gives 364.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_023")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_023 = 364,
        /// <summary>
        /// ILL_024 gives 365.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_024")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_024 = 365,
        /// <summary>
        /// ILL_025 gives 366.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_025")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_025 = 366,
        /// <summary>
        /// ILL_026 gives 367.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_026")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_026 = 367,
        /// <summary>
        /// ILL_027 gives 368.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_027")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_027 = 368,
        /// <summary>
        /// ILL_028 gives 369.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_028")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_028 = 369,
        /// <summary>
        /// ILL_029 gives 370.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_029")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_029 = 370,
        /// <summary>
        /// ILL_030 gives 371.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_030")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_030 = 371,
        /// <summary>
        /// ILL_031 gives 372.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_031")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_031 = 372,
        /// <summary>
        /// ILL_032 gives 373.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_032")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_032 = 373,
        /// <summary>
        /// ILL_033 gives 374.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_033")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_033 = 374,
        /// <summary>
        /// ILL_034 gives 375.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_034")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_034 = 375,
        /// <summary>
        /// ILL_035 gives 376.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_035")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_035 = 376,
        /// <summary>
        /// ILL_036 gives 377.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_036")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_036 = 377,
        /// <summary>
        /// ILL_037 gives 378.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_037")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_037 = 378,
        /// <summary>
        /// ILL_038 gives 379.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_038")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_038 = 379,
        /// <summary>
        /// ILL_039 gives 380. Values 381 to 384 are unheld.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_039")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_039 = 380,
        /// <summary>
        /// ILL_044 gives 341 + 44 = 385, after the unheld 381 to 384.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_044")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_044 = 385,
        /// <summary>
        /// ILL_045 gives 386.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_045")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_045 = 386,
        /// <summary>
        /// ILL_046 gives 387.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_046")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_046 = 387,
        /// <summary>
        /// ILL_047 gives 388, the top of the 8.2.6 run. Value 389 is unheld.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_047")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_047 = 388,
        /// <summary>
        /// Holds 390 after the unheld 389, as the only member of section 8.2.7.
        /// </summary>
        [Description("TD 8.2.7 TEST_PTX_CPX_CFG_S03_XID_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_7_TEST_PTX_CPX_CFG_S03_XID_001 = 390,
        /// <summary>
        /// Opens the 8.2.8 S04 ILL run, where a value is 390 plus the ILL number (ILL_001 gives
        /// 391, ILL_030 gives 420). ILL_010 and ILL_018 to ILL_021 hold 982 and 986 to 989 instead.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_001 = 391,
        /// <summary>
        /// ILL_002 gives 392.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_002 = 392,
        /// <summary>
        /// ILL_003 gives 393.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_003 = 393,
        /// <summary>
        /// ILL_004 gives 394.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_004 = 394,
        /// <summary>
        /// ILL_005 gives 395.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_005 = 395,
        /// <summary>
        /// ILL_006 gives 396.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_006")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_006 = 396,
        /// <summary>
        /// ILL_007 gives 397.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_007")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_007 = 397,
        /// <summary>
        /// ILL_008 gives 398.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_008")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_008 = 398,
        /// <summary>
        /// ILL_009 gives 399. Value 400 is unheld.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_009")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_009 = 399,
        /// <summary>
        /// ILL_011 gives 390 + 11 = 401, after the unheld 400.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_011")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_011 = 401,
        /// <summary>
        /// ILL_012 gives 402.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_012")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_012 = 402,
        /// <summary>
        /// ILL_013 gives 403. Values 404 to 411 are unheld.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_013")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_013 = 403,
        /// <summary>
        /// ILL_022 gives 390 + 22 = 412, after the unheld 404 to 411.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_022")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_022 = 412,
        /// <summary>
        /// ILL_023 gives 413.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_023")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_023 = 413,
        /// <summary>
        /// ILL_024 gives 414.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_024")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_024 = 414,
        /// <summary>
        /// ILL_025 gives 415. Values 416 to 419 are unheld.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_025")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_025 = 415,
        /// <summary>
        /// ILL_030 gives 390 + 30 = 420, after the unheld 416 to 419. Value 421 is unheld.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_030")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_030 = 420,
        /// <summary>
        /// Holds 422 after the unheld 421. Sections 8.2.10, 8.2.11 and 8.2.12 take 422 to 424, and
        /// there is no 8.2.9 member.
        /// </summary>
        [Description("TD 8.2.10 TEST_PTX_CPX_CFG_S04_PCH_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_10_TEST_PTX_CPX_CFG_S04_PCH_001 = 422,
        /// <summary>
        /// Holds 423.
        /// </summary>
        [Description("TD 8.2.11 TEST_PTX_CPX_CFG_S04_PCH_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_11_TEST_PTX_CPX_CFG_S04_PCH_002 = 423,
        /// <summary>
        /// Holds 424. Value 425 is unheld, and there is no 8.2.13 member.
        /// </summary>
        [Description("TD 8.2.12 TEST_PTX_CPX_CFG_S04_RES_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_12_TEST_PTX_CPX_CFG_S04_RES_001 = 424,
        /// <summary>
        /// Holds 426 after the unheld 425.
        /// </summary>
        [Description("TD 8.2.14 TEST_PTX_CPX_CFG_S05_BPX_012")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_14_TEST_PTX_CPX_CFG_S05_BPX_012 = 426,
        /// <summary>
        /// Holds 427.
        /// </summary>
        [Description("TD 8.2.15 TEST_PTX_CPX_CFG_S05_CNT_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_15_TEST_PTX_CPX_CFG_S05_CNT_001 = 427,
        /// <summary>
        /// Holds 428. Value 429 is unheld.
        /// </summary>
        [Description("TD 8.2.16 TEST_PTX_CPX_CFG_S05_CNT_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_16_TEST_PTX_CPX_CFG_S05_CNT_002 = 428,
        /// <summary>
        /// Opens section 8.2.17 at 430, where a value is 427 plus the ILL number (ILL_003 gives
        /// 430, ILL_015 gives 442).
        /// </summary>
        [Description("TD 8.2.17 TEST_PTX_CPX_CFG_S05_ILL_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_003 = 430,
        /// <summary>
        /// ILL_004 gives 431.
        /// </summary>
        [Description("TD 8.2.17 TEST_PTX_CPX_CFG_S05_ILL_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_004 = 431,
        /// <summary>
        /// ILL_005 gives 432.
        /// </summary>
        [Description("TD 8.2.17 TEST_PTX_CPX_CFG_S05_ILL_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_005 = 432,
        /// <summary>
        /// ILL_006 gives 433.
        /// </summary>
        [Description("TD 8.2.17 TEST_PTX_CPX_CFG_S05_ILL_006")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_006 = 433,
        /// <summary>
        /// ILL_007 gives 434.
        /// </summary>
        [Description("TD 8.2.17 TEST_PTX_CPX_CFG_S05_ILL_007")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_007 = 434,
        /// <summary>
        /// ILL_008 gives 435.
        /// </summary>
        [Description("TD 8.2.17 TEST_PTX_CPX_CFG_S05_ILL_008")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_008 = 435,
        /// <summary>
        /// ILL_009 gives 436.
        /// </summary>
        [Description("TD 8.2.17 TEST_PTX_CPX_CFG_S05_ILL_009")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_009 = 436,
        /// <summary>
        /// ILL_010 gives 437.
        /// </summary>
        [Description("TD 8.2.17 TEST_PTX_CPX_CFG_S05_ILL_010")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_010 = 437,
        /// <summary>
        /// ILL_011 gives 438. Values 439 and 440 are unheld.
        /// </summary>
        [Description("TD 8.2.17 TEST_PTX_CPX_CFG_S05_ILL_011")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_011 = 438,
        /// <summary>
        /// ILL_014 gives 427 + 14 = 441, after the unheld 439 and 440.
        /// </summary>
        [Description("TD 8.2.17 TEST_PTX_CPX_CFG_S05_ILL_014")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_014 = 441,
        /// <summary>
        /// ILL_015 gives 442. Values 443 to 445 are unheld.
        /// </summary>
        [Description("TD 8.2.17 TEST_PTX_CPX_CFG_S05_ILL_015")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_015 = 442,
        /// <summary>
        /// Opens section 8.2.18 at 446, where a value is 428 plus the ILL number (ILL_018 gives
        /// 446, ILL_029 gives 457). The offset is one more than in 8.2.17, so the same ILL number
        /// does not give the same value across the two sections.
        /// </summary>
        [Description("TD 8.2.18 TEST_PTX_CPX_CFG_S05_ILL_018")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_018 = 446,
        /// <summary>
        /// ILL_019 gives 447.
        /// </summary>
        [Description("TD 8.2.18 TEST_PTX_CPX_CFG_S05_ILL_019")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_019 = 447,
        /// <summary>
        /// ILL_020 gives 448.
        /// </summary>
        [Description("TD 8.2.18 TEST_PTX_CPX_CFG_S05_ILL_020")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_020 = 448,
        /// <summary>
        /// ILL_021 gives 449.
        /// </summary>
        [Description("TD 8.2.18 TEST_PTX_CPX_CFG_S05_ILL_021")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_021 = 449,
        /// <summary>
        /// ILL_022 gives 450.
        /// </summary>
        [Description("TD 8.2.18 TEST_PTX_CPX_CFG_S05_ILL_022")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_022 = 450,
        /// <summary>
        /// ILL_023 gives 451.
        /// </summary>
        [Description("TD 8.2.18 TEST_PTX_CPX_CFG_S05_ILL_023")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_023 = 451,
        /// <summary>
        /// ILL_024 gives 452.
        /// </summary>
        [Description("TD 8.2.18 TEST_PTX_CPX_CFG_S05_ILL_024")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_024 = 452,
        /// <summary>
        /// ILL_025 gives 453.
        /// </summary>
        [Description("TD 8.2.18 TEST_PTX_CPX_CFG_S05_ILL_025")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_025 = 453,
        /// <summary>
        /// ILL_026 gives 454.
        /// </summary>
        [Description("TD 8.2.18 TEST_PTX_CPX_CFG_S05_ILL_026")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_026 = 454,
        /// <summary>
        /// ILL_027 gives 455.
        /// </summary>
        [Description("TD 8.2.18 TEST_PTX_CPX_CFG_S05_ILL_027")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_027 = 455,
        /// <summary>
        /// ILL_028 gives 456.
        /// </summary>
        [Description("TD 8.2.18 TEST_PTX_CPX_CFG_S05_ILL_028")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_028 = 456,
        /// <summary>
        /// ILL_029 gives 457, the top of 8.2.18. Value 458 is unheld.
        /// </summary>
        [Description("TD 8.2.18 TEST_PTX_CPX_CFG_S05_ILL_029")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_029 = 457,
        /// <summary>
        /// Holds 459 after the unheld 458. Sections 8.3.1 and 8.3.2 take 459 and 460.
        /// </summary>
        [Description("TD 8.3.1 TEST_PTX_CPX_NEG_S07_ABT_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_1_TEST_PTX_CPX_NEG_S07_ABT_001 = 459,
        /// <summary>
        /// Holds 460.
        /// </summary>
        [Description("TD 8.3.2 TEST_PTX_CPX_NEG_S07_ABT_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_2_TEST_PTX_CPX_NEG_S07_ABT_002 = 460,
        /// <summary>
        /// Opens the 8.3.3 S07 EPT run, where a value is 460 plus the EPT number (EPT_001 gives
        /// 461, EPT_012 gives 472).
        /// </summary>
        [Description("TD 8.3.3 TEST_PTX_CPX_NEG_S07_EPT_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_001 = 461,
        /// <summary>
        /// EPT_002 gives 462.
        /// </summary>
        [Description("TD 8.3.3 TEST_PTX_CPX_NEG_S07_EPT_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_002 = 462,
        /// <summary>
        /// EPT_003 gives 463. Value 464 is unheld, and there is no EPT_004 member.
        /// </summary>
        [Description("TD 8.3.3 TEST_PTX_CPX_NEG_S07_EPT_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_003 = 463,
        /// <summary>
        /// EPT_005 gives 460 + 5 = 465, after the unheld 464.
        /// </summary>
        [Description("TD 8.3.3 TEST_PTX_CPX_NEG_S07_EPT_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_005 = 465,
        /// <summary>
        /// EPT_006 gives 466.
        /// </summary>
        [Description("TD 8.3.3 TEST_PTX_CPX_NEG_S07_EPT_006")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_006 = 466,
        /// <summary>
        /// EPT_007 gives 467.
        /// </summary>
        [Description("TD 8.3.3 TEST_PTX_CPX_NEG_S07_EPT_007")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_007 = 467,
        /// <summary>
        /// EPT_008 gives 468.
        /// </summary>
        [Description("TD 8.3.3 TEST_PTX_CPX_NEG_S07_EPT_008")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_008 = 468,
        /// <summary>
        /// EPT_009 gives 469.
        /// </summary>
        [Description("TD 8.3.3 TEST_PTX_CPX_NEG_S07_EPT_009")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_009 = 469,
        /// <summary>
        /// EPT_010 gives 470.
        /// </summary>
        [Description("TD 8.3.3 TEST_PTX_CPX_NEG_S07_EPT_010")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_010 = 470,
        /// <summary>
        /// EPT_011 gives 471.
        /// </summary>
        [Description("TD 8.3.3 TEST_PTX_CPX_NEG_S07_EPT_011")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_011 = 471,
        /// <summary>
        /// EPT_012 gives 472. Values 473 and 474 are unheld.
        /// </summary>
        [Description("TD 8.3.3 TEST_PTX_CPX_NEG_S07_EPT_012")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_012 = 472,
        /// <summary>
        /// Holds 475 after the unheld 473 and 474.
        /// </summary>
        [Description("TD 8.3.4 TEST_PTX_CPX_NEG_S07_FOD_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_4_TEST_PTX_CPX_NEG_S07_FOD_001 = 475,
        /// <summary>
        /// Opens the 8.3.5 S07 ILL run, where a value is 475 plus the ILL number (ILL_001 gives
        /// 476, ILL_023 gives 498). ILL_015 and ILL_022 hold 1016 and 1017, and 490 and 497 are
        /// held by no member.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_001 = 476,
        /// <summary>
        /// ILL_002 gives 477.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_002 = 477,
        /// <summary>
        /// ILL_003 gives 478.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_003 = 478,
        /// <summary>
        /// ILL_004 gives 479.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_004 = 479,
        /// <summary>
        /// ILL_005 gives 480.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_005 = 480,
        /// <summary>
        /// ILL_006 gives 481.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_006")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_006 = 481,
        /// <summary>
        /// ILL_007 gives 482.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_007")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_007 = 482,
        /// <summary>
        /// ILL_008 gives 483.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_008")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_008 = 483,
        /// <summary>
        /// ILL_009 gives 484.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_009")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_009 = 484,
        /// <summary>
        /// ILL_010 gives 485.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_010")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_010 = 485,
        /// <summary>
        /// ILL_011 gives 486.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_011")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_011 = 486,
        /// <summary>
        /// ILL_012 gives 487.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_012")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_012 = 487,
        /// <summary>
        /// ILL_013 gives 488.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_013")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_013 = 488,
        /// <summary>
        /// ILL_014 gives 489. Value 490 is unheld.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_014")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_014 = 489,
        /// <summary>
        /// ILL_016 gives 475 + 16 = 491, after the unheld 490.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_016")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_016 = 491,
        /// <summary>
        /// ILL_017 gives 492.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_017")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_017 = 492,
        /// <summary>
        /// ILL_018 gives 493.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_018")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_018 = 493,
        /// <summary>
        /// ILL_019 gives 494.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_019")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_019 = 494,
        /// <summary>
        /// ILL_020 gives 495.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_020")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_020 = 495,
        /// <summary>
        /// ILL_021 gives 496. Value 497 is unheld.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_021")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_021 = 496,
        /// <summary>
        /// ILL_023 gives 475 + 23 = 498, after the unheld 497. Value 499 is unheld.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_023")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_023 = 498,
        /// <summary>
        /// Holds 500 after the unheld 499. Here and in 8.3.7 a value is 498 plus the RES number
        /// (RES_002 gives 500, RES_005 gives 503).
        /// </summary>
        [Description("TD 8.3.6 TEST_PTX_CPX_NEG_S07_RES_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_6_TEST_PTX_CPX_NEG_S07_RES_002 = 500,
        /// <summary>
        /// RES_005 gives 503, after the unheld 501 and 502.
        /// </summary>
        [Description("TD 8.3.7 TEST_PTX_CPX_NEG_S07_RES_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_005 = 503,
        /// <summary>
        /// RES_006 gives 504.
        /// </summary>
        [Description("TD 8.3.7 TEST_PTX_CPX_NEG_S07_RES_006")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_006 = 504,
        /// <summary>
        /// RES_007 gives 505.
        /// </summary>
        [Description("TD 8.3.7 TEST_PTX_CPX_NEG_S07_RES_007")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_007 = 505,
        /// <summary>
        /// RES_008 gives 506.
        /// </summary>
        [Description("TD 8.3.7 TEST_PTX_CPX_NEG_S07_RES_008")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_008 = 506,
        /// <summary>
        /// RES_009 gives 507. Value 508 is unheld, and there is no 8.3.8 member here; the 8.3.8
        /// member holds 976.
        /// </summary>
        [Description("TD 8.3.7 TEST_PTX_CPX_NEG_S07_RES_009")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_009 = 507,
        /// <summary>
        /// Opens the 8.3.9 S07 SQX run, where a value is 508 plus the SQX number (SQX_001 gives
        /// 509, SQX_046 gives 554). SQX_008 to SQX_010 hold 1005 to 1007, and SQX_024 to SQX_026
        /// hold 954 to 956.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_001 = 509,
        /// <summary>
        /// SQX_002 gives 510.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_002 = 510,
        /// <summary>
        /// SQX_003 gives 511. Value 512 is unheld, and there is no SQX_004 member.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_003 = 511,
        /// <summary>
        /// SQX_005 gives 508 + 5 = 513, after the unheld 512.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_005 = 513,
        /// <summary>
        /// SQX_006 gives 514.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_006")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_006 = 514,
        /// <summary>
        /// SQX_007 gives 515. Values 516 to 518 are unheld.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_007")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_007 = 515,
        /// <summary>
        /// SQX_011 gives 508 + 11 = 519, after the unheld 516 to 518.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_011")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_011 = 519,
        /// <summary>
        /// SQX_012 gives 520.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_012")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_012 = 520,
        /// <summary>
        /// SQX_013 gives 521.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_013")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_013 = 521,
        /// <summary>
        /// SQX_014 gives 522.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_014")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_014 = 522,
        /// <summary>
        /// SQX_015 gives 523.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_015")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_015 = 523,
        /// <summary>
        /// SQX_016 gives 524.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_016")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_016 = 524,
        /// <summary>
        /// SQX_017 gives 525.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_017")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_017 = 525,
        /// <summary>
        /// SQX_018 gives 526.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_018")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_018 = 526,
        /// <summary>
        /// SQX_019 gives 527.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_019")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_019 = 527,
        /// <summary>
        /// SQX_020 gives 528.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_020")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_020 = 528,
        /// <summary>
        /// SQX_021 gives 529.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_021")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_021 = 529,
        /// <summary>
        /// SQX_022 gives 530.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_022")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_022 = 530,
        /// <summary>
        /// SQX_023 gives 531. Values 532 to 534 are unheld.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_023")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_023 = 531,
        /// <summary>
        /// SQX_027 gives 508 + 27 = 535, after the unheld 532 to 534.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_027")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_027 = 535,
        /// <summary>
        /// SQX_028 gives 536.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_028")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_028 = 536,
        /// <summary>
        /// SQX_029 gives 537. Values 538 and 539 are unheld.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_029")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_029 = 537,
        /// <summary>
        /// SQX_032 gives 508 + 32 = 540, after the unheld 538 and 539. From here to SQX_046 every
        /// value is held.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_032")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_032 = 540,
        /// <summary>
        /// SQX_033 gives 541.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_033")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_033 = 541,
        /// <summary>
        /// SQX_034 gives 542.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_034")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_034 = 542,
        /// <summary>
        /// SQX_035 gives 543.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_035")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_035 = 543,
        /// <summary>
        /// SQX_036 gives 544.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_036")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_036 = 544,
        /// <summary>
        /// SQX_037 gives 545.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_037")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_037 = 545,
        /// <summary>
        /// SQX_038 gives 546.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_038")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_038 = 546,
        /// <summary>
        /// SQX_039 gives 547.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_039")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_039 = 547,
        /// <summary>
        /// SQX_040 gives 548.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_040")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_040 = 548,
        /// <summary>
        /// SQX_041 gives 549.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_041")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_041 = 549,
        /// <summary>
        /// SQX_042 gives 550.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_042")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_042 = 550,
        /// <summary>
        /// SQX_043 gives 551.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_043")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_043 = 551,
        /// <summary>
        /// SQX_044 gives 552.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_044")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_044 = 552,
        /// <summary>
        /// SQX_045 gives 553.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_045")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_045 = 553,
        /// <summary>
        /// SQX_046 gives 554, the top of the run. The next member follows at 555 without a gap.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_046")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_046 = 554,
        /// <summary>
        /// Holds 555. Sections 8.3.10 to 8.3.12 take 555 to 557, one TIM case each.
        /// </summary>
        [Description("TD 8.3.10 TEST_PTX_CPX_NEG_S07_TIM_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_10_TEST_PTX_CPX_NEG_S07_TIM_001 = 555,
        /// <summary>
        /// Holds 556.
        /// </summary>
        [Description("TD 8.3.11 TEST_PTX_CPX_NEG_S07_TIM_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_11_TEST_PTX_CPX_NEG_S07_TIM_002 = 556,
        /// <summary>
        /// Holds 557.
        /// </summary>
        [Description("TD 8.3.12 TEST_PTX_CPX_NEG_S07_TIM_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_12_TEST_PTX_CPX_NEG_S07_TIM_003 = 557,
        /// <summary>
        /// Holds 558. WID_001 to WID_004 take 558 to 561 across sections 8.3.13 and 8.3.14.
        /// </summary>
        [Description("TD 8.3.13 TEST_PTX_CPX_NEG_S07_WID_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_13_TEST_PTX_CPX_NEG_S07_WID_001 = 558,
        /// <summary>
        /// Holds 559.
        /// </summary>
        [Description("TD 8.3.13 TEST_PTX_CPX_NEG_S07_WID_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_13_TEST_PTX_CPX_NEG_S07_WID_002 = 559,
        /// <summary>
        /// Holds 560, though its section is 8.3.14.
        /// </summary>
        [Description("TD 8.3.14 TEST_PTX_CPX_NEG_S07_WID_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_14_TEST_PTX_CPX_NEG_S07_WID_003 = 560,
        /// <summary>
        /// Holds 561.
        /// </summary>
        [Description("TD 8.3.14 TEST_PTX_CPX_NEG_S07_WID_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_14_TEST_PTX_CPX_NEG_S07_WID_004 = 561,
        /// <summary>
        /// Holds 562.
        /// </summary>
        [Description("TD 8.3.15 TEST_PTX_CPX_NEG_S08_FOD_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_15_TEST_PTX_CPX_NEG_S08_FOD_001 = 562,
        /// <summary>
        /// Holds 563.
        /// </summary>
        [Description("TD 8.3.16 TEST_PTX_CPX_NEG_S08_FSK_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_16_TEST_PTX_CPX_NEG_S08_FSK_001 = 563,
        /// <summary>
        /// Holds 564. GPX_001 and GPX_002 take 564 and 565, GPX_004 takes 566, and GPX_005 of
        /// section 8.3.19 holds 985.
        /// </summary>
        [Description("TD 8.3.17 TEST_PTX_CPX_NEG_S08_GPX_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_17_TEST_PTX_CPX_NEG_S08_GPX_001 = 564,
        /// <summary>
        /// Holds 565.
        /// </summary>
        [Description("TD 8.3.17 TEST_PTX_CPX_NEG_S08_GPX_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_17_TEST_PTX_CPX_NEG_S08_GPX_002 = 565,
        /// <summary>
        /// Holds 566 although its GPX number is 4, so the GPX values do not follow the case number.
        /// Values 567 and 568 are unheld.
        /// </summary>
        [Description("TD 8.3.18 TEST_PTX_CPX_NEG_S08_GPX_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_18_TEST_PTX_CPX_NEG_S08_GPX_004 = 566,
        /// <summary>
        /// Holds 569 after the unheld 567 and 568.
        /// </summary>
        [Description("TD 8.3.21 TEST_PTX_CPX_NEG_S08_REP_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_21_TEST_PTX_CPX_NEG_S08_REP_001 = 569,
        /// <summary>
        /// Holds 570.
        /// </summary>
        [Description("TD 8.3.21 TEST_PTX_CPX_NEG_S08_REP_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_21_TEST_PTX_CPX_NEG_S08_REP_002 = 570,
        /// <summary>
        /// Holds 571. In 8.3.22 a value is 570 plus the RNP number (RNP_005 gives 575), and 573 and
        /// 574 are unheld.
        /// </summary>
        [Description("TD 8.3.22 TEST_PTX_CPX_NEG_S08_RNP_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_22_TEST_PTX_CPX_NEG_S08_RNP_001 = 571,
        /// <summary>
        /// RNP_002 gives 572.
        /// </summary>
        [Description("TD 8.3.22 TEST_PTX_CPX_NEG_S08_RNP_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_22_TEST_PTX_CPX_NEG_S08_RNP_002 = 572,
        /// <summary>
        /// RNP_005 gives 575, after the unheld 573 and 574. Value 576 is unheld.
        /// </summary>
        [Description("TD 8.3.22 TEST_PTX_CPX_NEG_S08_RNP_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_22_TEST_PTX_CPX_NEG_S08_RNP_005 = 575,
        /// <summary>
        /// Holds 577 after the unheld 576.
        /// </summary>
        [Description("TD 8.3.23 TEST_PTX_CPX_NEG_S08_RPR_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_23_TEST_PTX_CPX_NEG_S08_RPR_001 = 577,
        /// <summary>
        /// Holds 578. Value 579 is unheld.
        /// </summary>
        [Description("TD 8.3.24 TEST_PTX_CPX_NEG_S08_RPX_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_24_TEST_PTX_CPX_NEG_S08_RPX_001 = 578,
        /// <summary>
        /// Holds 580 after the unheld 579.
        /// </summary>
        [Description("TD 8.3.26 TEST_PTX_CPX_NEG_S08_TIM_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_26_TEST_PTX_CPX_NEG_S08_TIM_001 = 580,
        /// <summary>
        /// Opens the WID values 581 to 586 across sections 8.3.27 and 8.3.28, where a value is 580
        /// plus the WID number.
        /// </summary>
        [Description("TD 8.3.27 TEST_PTX_CPX_NEG_S08_WID_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_27_TEST_PTX_CPX_NEG_S08_WID_001 = 581,
        /// <summary>
        /// WID_002 gives 582.
        /// </summary>
        [Description("TD 8.3.27 TEST_PTX_CPX_NEG_S08_WID_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_27_TEST_PTX_CPX_NEG_S08_WID_002 = 582,
        /// <summary>
        /// WID_003 gives 583.
        /// </summary>
        [Description("TD 8.3.27 TEST_PTX_CPX_NEG_S08_WID_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_27_TEST_PTX_CPX_NEG_S08_WID_003 = 583,
        /// <summary>
        /// WID_004 gives 584.
        /// </summary>
        [Description("TD 8.3.27 TEST_PTX_CPX_NEG_S08_WID_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_27_TEST_PTX_CPX_NEG_S08_WID_004 = 584,
        /// <summary>
        /// WID_005 gives 585, though its section is 8.3.28.
        /// </summary>
        [Description("TD 8.3.28 TEST_PTX_CPX_NEG_S08_WID_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_28_TEST_PTX_CPX_NEG_S08_WID_005 = 585,
        /// <summary>
        /// WID_006 gives 586. Value 587 is unheld.
        /// </summary>
        [Description("TD 8.3.28 TEST_PTX_CPX_NEG_S08_WID_006")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_28_TEST_PTX_CPX_NEG_S08_WID_006 = 586,
        /// <summary>
        /// Opens the 8.3.30 GRQ run, where a value is 587 plus the GRQ number (GRQ_001 gives 588,
        /// GRQ_009 gives 596).
        /// </summary>
        [Description("TD 8.3.30 TEST_PTX_CPX_NEG_S09_GRQ_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_001 = 588,
        /// <summary>
        /// GRQ_002 gives 589.
        /// </summary>
        [Description("TD 8.3.30 TEST_PTX_CPX_NEG_S09_GRQ_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_002 = 589,
        /// <summary>
        /// GRQ_003 gives 590.
        /// </summary>
        [Description("TD 8.3.30 TEST_PTX_CPX_NEG_S09_GRQ_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_003 = 590,
        /// <summary>
        /// GRQ_004 gives 591.
        /// </summary>
        [Description("TD 8.3.30 TEST_PTX_CPX_NEG_S09_GRQ_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_004 = 591,
        /// <summary>
        /// GRQ_005 gives 592. Values 593 and 594 are unheld.
        /// </summary>
        [Description("TD 8.3.30 TEST_PTX_CPX_NEG_S09_GRQ_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_005 = 592,
        /// <summary>
        /// GRQ_008 gives 587 + 8 = 595, after the unheld 593 and 594.
        /// </summary>
        [Description("TD 8.3.30 TEST_PTX_CPX_NEG_S09_GRQ_008")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_008 = 595,
        /// <summary>
        /// GRQ_009 gives 596.
        /// </summary>
        [Description("TD 8.3.30 TEST_PTX_CPX_NEG_S09_GRQ_009")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_009 = 596,
        /// <summary>
        /// Holds 597.
        /// </summary>
        [Description("TD 8.3.31 TEST_PTX_CPX_NEG_S09_IDX_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_31_TEST_PTX_CPX_NEG_S09_IDX_001 = 597,
        /// <summary>
        /// Holds 598. Section 8.3.32 also holds TD_8_3_32_PTX_CPX_NEG_S09_NFC_001, at 906.
        /// </summary>
        [Description("TD 8.3.32 TEST_PTX_CPX_NEG_S09_RES_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_32_TEST_PTX_CPX_NEG_S09_RES_001 = 598,
        /// <summary>
        /// Holds 599. Section 8.3.33 also holds the NFC_002 member at 907, and 600 to 606 are
        /// unheld after this one.
        /// </summary>
        [Description("TD 8.3.33 TEST_PTX_CPX_NEG_S09_TIM_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_33_TEST_PTX_CPX_NEG_S09_TIM_001 = 599,
        /// <summary>
        /// Holds 607 after the unheld 600 to 606.
        /// </summary>
        [Description("TD 8.3.41 TEST_PTX_CPX_NEG_S10_NAK_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_41_TEST_PTX_CPX_NEG_S10_NAK_004 = 607,
        /// <summary>
        /// Holds 608.
        /// </summary>
        [Description("TD 8.3.42 TEST_PTX_CPX_NEG_S10_NAK_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_42_TEST_PTX_CPX_NEG_S10_NAK_005 = 608,
        /// <summary>
        /// Holds 609. Sections 8.4.1 and 8.4.2 take 609 and 610.
        /// </summary>
        [Description("TD 8.4.1 TEST_PTX_CPX_POW_S11_CEX_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_1_TEST_PTX_CPX_POW_S11_CEX_001 = 609,
        /// <summary>
        /// Holds 610.
        /// </summary>
        [Description("TD 8.4.2 TEST_PTX_CPX_POW_S11_CEX_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_2_TEST_PTX_CPX_POW_S11_CEX_002 = 610,
        /// <summary>
        /// Opens the 8.4.3 DTL run, where a value is 610 plus the DTL number (DTL_001 gives 611,
        /// DTL_035 gives 645).
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_001 = 611,
        /// <summary>
        /// DTL_002 gives 612.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_002 = 612,
        /// <summary>
        /// DTL_003 gives 613.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_003 = 613,
        /// <summary>
        /// DTL_004 gives 614.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_004 = 614,
        /// <summary>
        /// DTL_005 gives 615.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_005 = 615,
        /// <summary>
        /// DTL_006 gives 616.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_006")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_006 = 616,
        /// <summary>
        /// DTL_007 gives 617.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_007")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_007 = 617,
        /// <summary>
        /// DTL_008 gives 618.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_008")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_008 = 618,
        /// <summary>
        /// DTL_009 gives 619.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_009")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_009 = 619,
        /// <summary>
        /// DTL_010 gives 620.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_010")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_010 = 620,
        /// <summary>
        /// DTL_011 gives 621.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_011")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_011 = 621,
        /// <summary>
        /// DTL_012 gives 622.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_012")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_012 = 622,
        /// <summary>
        /// DTL_013 gives 623.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_013")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_013 = 623,
        /// <summary>
        /// DTL_014 gives 624.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_014")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_014 = 624,
        /// <summary>
        /// DTL_015 gives 625.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_015")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_015 = 625,
        /// <summary>
        /// DTL_016 gives 626.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_016")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_016 = 626,
        /// <summary>
        /// DTL_017 gives 627.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_017")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_017 = 627,
        /// <summary>
        /// DTL_018 gives 628.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_018")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_018 = 628,
        /// <summary>
        /// DTL_019 gives 629.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_019")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_019 = 629,
        /// <summary>
        /// DTL_020 gives 630.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_020")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_020 = 630,
        /// <summary>
        /// DTL_021 gives 631.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_021")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_021 = 631,
        /// <summary>
        /// DTL_022 gives 632.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_022")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_022 = 632,
        /// <summary>
        /// DTL_023 gives 633.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_023")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_023 = 633,
        /// <summary>
        /// DTL_024 gives 634.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_024")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_024 = 634,
        /// <summary>
        /// DTL_025 gives 635.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_025")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_025 = 635,
        /// <summary>
        /// DTL_026 gives 636.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_026")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_026 = 636,
        /// <summary>
        /// DTL_027 gives 637.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_027")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_027 = 637,
        /// <summary>
        /// DTL_028 gives 638. Values 639 and 640 are unheld.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_028")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_028 = 638,
        /// <summary>
        /// DTL_031 gives 610 + 31 = 641, after the unheld 639 and 640.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_031")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_031 = 641,
        /// <summary>
        /// DTL_032 gives 642.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_032")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_032 = 642,
        /// <summary>
        /// DTL_033 gives 643.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_033")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_033 = 643,
        /// <summary>
        /// DTL_034 gives 644.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_034")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_034 = 644,
        /// <summary>
        /// DTL_035 gives 645. Values 646 to 651 are unheld.
        /// </summary>
        [Description("TD 8.4.3 TEST_PTX_CPX_POW_S11_DTL_035")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_035 = 645,
        /// <summary>
        /// Opens the 8.4.4 EPT run at 652, after the unheld 646 to 651. Here a value is 645 plus
        /// the EPT number (EPT_007 gives 652, EPT_014 gives 659).
        /// </summary>
        [Description("TD 8.4.4 TEST_PTX_CPX_POW_S11_EPT_007")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_007 = 652,
        /// <summary>
        /// EPT_008 gives 653.
        /// </summary>
        [Description("TD 8.4.4 TEST_PTX_CPX_POW_S11_EPT_008")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_008 = 653,
        /// <summary>
        /// EPT_009 gives 654.
        /// </summary>
        [Description("TD 8.4.4 TEST_PTX_CPX_POW_S11_EPT_009")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_009 = 654,
        /// <summary>
        /// EPT_010 gives 655.
        /// </summary>
        [Description("TD 8.4.4 TEST_PTX_CPX_POW_S11_EPT_010")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_010 = 655,
        /// <summary>
        /// EPT_011 gives 656.
        /// </summary>
        [Description("TD 8.4.4 TEST_PTX_CPX_POW_S11_EPT_011")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_011 = 656,
        /// <summary>
        /// EPT_012 gives 657.
        /// </summary>
        [Description("TD 8.4.4 TEST_PTX_CPX_POW_S11_EPT_012")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_012 = 657,
        /// <summary>
        /// EPT_013 gives 658.
        /// </summary>
        [Description("TD 8.4.4 TEST_PTX_CPX_POW_S11_EPT_013")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_013 = 658,
        /// <summary>
        /// EPT_014 gives 659. The next section starts directly at 660.
        /// </summary>
        [Description("TD 8.4.4 TEST_PTX_CPX_POW_S11_EPT_014")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_014 = 659,
        /// <summary>
        /// Opens the 8.4.5 S11 ILL run, where a value is 659 plus the ILL number (ILL_001 gives
        /// 660, ILL_027 gives 686). ILL_005 and ILL_006 hold 1009 and 1010, and 664 and 665 are
        /// held by no member.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_001 = 660,
        /// <summary>
        /// ILL_002 gives 661.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_002 = 661,
        /// <summary>
        /// ILL_003 gives 662.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_003 = 662,
        /// <summary>
        /// ILL_004 gives 663. Values 664 and 665 are unheld.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_004 = 663,
        /// <summary>
        /// ILL_007 gives 659 + 7 = 666, after the unheld 664 and 665.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_007")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_007 = 666,
        /// <summary>
        /// ILL_008 gives 667.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_008")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_008 = 667,
        /// <summary>
        /// ILL_009 gives 668.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_009")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_009 = 668,
        /// <summary>
        /// ILL_010 gives 669.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_010")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_010 = 669,
        /// <summary>
        /// ILL_011 gives 670. Value 671 is unheld.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_011")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_011 = 670,
        /// <summary>
        /// ILL_013 gives 672, after the unheld 671. Values 673 to 676 are unheld after it.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_013")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_013 = 672,
        /// <summary>
        /// ILL_018 gives 659 + 18 = 677, after the unheld 673 to 676. Value 678 is unheld.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_018")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_018 = 677,
        /// <summary>
        /// ILL_020 gives 679, after the unheld 678.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_020")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_020 = 679,
        /// <summary>
        /// ILL_021 gives 680.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_021")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_021 = 680,
        /// <summary>
        /// ILL_022 gives 681.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_022")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_022 = 681,
        /// <summary>
        /// ILL_023 gives 682.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_023")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_023 = 682,
        /// <summary>
        /// ILL_024 gives 683. Value 684 is unheld.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_024")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_024 = 683,
        /// <summary>
        /// ILL_026 gives 685, after the unheld 684.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_026")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_026 = 685,
        /// <summary>
        /// ILL_027 gives 686. Value 687 is unheld.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_027")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_027 = 686,
        /// <summary>
        /// Opens the 8.4.6 OPT run, where a value is 687 plus the OPT number (OPT_001 gives 688,
        /// OPT_018 gives 705).
        /// </summary>
        [Description("TD 8.4.6 TEST_PTX_CPX_POW_S11_OPT_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_001 = 688,
        /// <summary>
        /// OPT_002 gives 689.
        /// </summary>
        [Description("TD 8.4.6 TEST_PTX_CPX_POW_S11_OPT_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_002 = 689,
        /// <summary>
        /// OPT_003 gives 690.
        /// </summary>
        [Description("TD 8.4.6 TEST_PTX_CPX_POW_S11_OPT_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_003 = 690,
        /// <summary>
        /// OPT_004 gives 691.
        /// </summary>
        [Description("TD 8.4.6 TEST_PTX_CPX_POW_S11_OPT_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_004 = 691,
        /// <summary>
        /// OPT_005 gives 692.
        /// </summary>
        [Description("TD 8.4.6 TEST_PTX_CPX_POW_S11_OPT_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_005 = 692,
        /// <summary>
        /// OPT_006 gives 693.
        /// </summary>
        [Description("TD 8.4.6 TEST_PTX_CPX_POW_S11_OPT_006")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_006 = 693,
        /// <summary>
        /// OPT_007 gives 694.
        /// </summary>
        [Description("TD 8.4.6 TEST_PTX_CPX_POW_S11_OPT_007")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_007 = 694,
        /// <summary>
        /// OPT_008 gives 695.
        /// </summary>
        [Description("TD 8.4.6 TEST_PTX_CPX_POW_S11_OPT_008")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_008 = 695,
        /// <summary>
        /// OPT_009 gives 696.
        /// </summary>
        [Description("TD 8.4.6 TEST_PTX_CPX_POW_S11_OPT_009")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_009 = 696,
        /// <summary>
        /// OPT_010 gives 697.
        /// </summary>
        [Description("TD 8.4.6 TEST_PTX_CPX_POW_S11_OPT_010")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_010 = 697,
        /// <summary>
        /// OPT_011 gives 698.
        /// </summary>
        [Description("TD 8.4.6 TEST_PTX_CPX_POW_S11_OPT_011")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_011 = 698,
        /// <summary>
        /// OPT_012 gives 699.
        /// </summary>
        [Description("TD 8.4.6 TEST_PTX_CPX_POW_S11_OPT_012")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_012 = 699,
        /// <summary>
        /// OPT_013 gives 700.
        /// </summary>
        [Description("TD 8.4.6 TEST_PTX_CPX_POW_S11_OPT_013")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_013 = 700,
        /// <summary>
        /// OPT_014 gives 701. Value 702 is unheld, and there is no OPT_015 member.
        /// </summary>
        [Description("TD 8.4.6 TEST_PTX_CPX_POW_S11_OPT_014")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_014 = 701,
        /// <summary>
        /// OPT_016 gives 687 + 16 = 703, after the unheld 702.
        /// </summary>
        [Description("TD 8.4.6 TEST_PTX_CPX_POW_S11_OPT_016")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_016 = 703,
        /// <summary>
        /// OPT_017 gives 704.
        /// </summary>
        [Description("TD 8.4.6 TEST_PTX_CPX_POW_S11_OPT_017")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_017 = 704,
        /// <summary>
        /// OPT_018 gives 705, the top of 8.4.6.
        /// </summary>
        [Description("TD 8.4.6 TEST_PTX_CPX_POW_S11_OPT_018")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_018 = 705,
        /// <summary>
        /// Holds 706. From 706 to 714 each value belongs to its own section, 8.4.7 to 8.4.15, one
        /// member each.
        /// </summary>
        [Description("TD 8.4.7 TEST_PTX_CPX_POW_S11_REP_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_7_TEST_PTX_CPX_POW_S11_REP_002 = 706,
        /// <summary>
        /// Holds 707.
        /// </summary>
        [Description("TD 8.4.8 TEST_PTX_CPX_POW_S11_REP_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_8_TEST_PTX_CPX_POW_S11_REP_003 = 707,
        /// <summary>
        /// Holds 708.
        /// </summary>
        [Description("TD 8.4.9 TEST_PTX_CPX_POW_S11_RP0_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_9_TEST_PTX_CPX_POW_S11_RP0_001 = 708,
        /// <summary>
        /// Holds 709.
        /// </summary>
        [Description("TD 8.4.10 TEST_PTX_CPX_POW_S11_RP0_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_10_TEST_PTX_CPX_POW_S11_RP0_002 = 709,
        /// <summary>
        /// Holds 710.
        /// </summary>
        [Description("TD 8.4.11 TEST_PTX_CPX_POW_S11_RP4_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_11_TEST_PTX_CPX_POW_S11_RP4_001 = 710,
        /// <summary>
        /// Holds 711.
        /// </summary>
        [Description("TD 8.4.12 TEST_PTX_CPX_POW_S11_RP4_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_12_TEST_PTX_CPX_POW_S11_RP4_003 = 711,
        /// <summary>
        /// Holds 712.
        /// </summary>
        [Description("TD 8.4.13 TEST_PTX_CPX_POW_S11_RP4_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_13_TEST_PTX_CPX_POW_S11_RP4_004 = 712,
        /// <summary>
        /// Holds 713.
        /// </summary>
        [Description("TD 8.4.14 TEST_PTX_CPX_POW_S11_RP8_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_14_TEST_PTX_CPX_POW_S11_RP8_001 = 713,
        /// <summary>
        /// Holds 714. Values 715 to 718 are unheld, and there are no 8.4.16 to 8.4.19 members.
        /// </summary>
        [Description("TD 8.4.15 TEST_PTX_CPX_POW_S11_RP8_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_15_TEST_PTX_CPX_POW_S11_RP8_002 = 714,
        /// <summary>
        /// Holds 719 after the unheld 715 to 718. The 8.4.21 and 8.4.22 members hold 1034 and 1035,
        /// and 720 and 721 are held by no member.
        /// </summary>
        [Description("TD 8.4.20 TEST_PTX_CPX_POW_S12_TELDENO_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_20_TEST_PTX_CPX_POW_S12_TELDENO_001 = 719,
        /// <summary>
        /// Holds 722. Value 723 is unheld, while ADT_001 of section 8.4.24 holds 967.
        /// </summary>
        [Description("TD 8.4.23 TEST_PTX_CPX_POW_S13_ADC_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_23_TEST_PTX_CPX_POW_S13_ADC_001 = 722,
        /// <summary>
        /// Opens 8.4.24 at 724 with ADT_002. Here a value is 722 plus the ADT number up to ADT_005
        /// at 727; ADT_001, 008, 009, 012, 013 and 014 hold 967, 1011, 1012, 969, 970 and 968, so
        /// ADT_014 sits below ADT_012 by value.
        /// </summary>
        [Description("TD 8.4.24 TEST_PTX_CPX_POW_S13_ADT_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_002 = 724,
        /// <summary>
        /// ADT_003 gives 725.
        /// </summary>
        [Description("TD 8.4.24 TEST_PTX_CPX_POW_S13_ADT_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_003 = 725,
        /// <summary>
        /// ADT_004 gives 726.
        /// </summary>
        [Description("TD 8.4.24 TEST_PTX_CPX_POW_S13_ADT_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_004 = 726,
        /// <summary>
        /// ADT_005 gives 727. Values 728 to 737 are unheld.
        /// </summary>
        [Description("TD 8.4.24 TEST_PTX_CPX_POW_S13_ADT_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_005 = 727,
        /// <summary>
        /// Holds 738 after the unheld 728 to 737. There is no 8.4.25 member, and sections 8.4.26 to
        /// 8.4.31 take 738 to 743, one value each.
        /// </summary>
        [Description("TD 8.4.26 TEST_PTX_CPX_POW_S13_CAL_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_26_TEST_PTX_CPX_POW_S13_CAL_002 = 738,
        /// <summary>
        /// Holds 739.
        /// </summary>
        [Description("TD 8.4.27 TEST_PTX_CPX_POW_S13_CAL_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_27_TEST_PTX_CPX_POW_S13_CAL_003 = 739,
        /// <summary>
        /// Holds 740.
        /// </summary>
        [Description("TD 8.4.28 TEST_PTX_CPX_POW_S13_RP0_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_28_TEST_PTX_CPX_POW_S13_RP0_001 = 740,
        /// <summary>
        /// Holds 741.
        /// </summary>
        [Description("TD 8.4.29 TEST_PTX_CPX_POW_S13_RP1_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_29_TEST_PTX_CPX_POW_S13_RP1_001 = 741,
        /// <summary>
        /// Holds 742.
        /// </summary>
        [Description("TD 8.4.30 TEST_PTX_CPX_POW_S13_RP2_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_30_TEST_PTX_CPX_POW_S13_RP2_001 = 742,
        /// <summary>
        /// Holds 743. Values 744 to 747 are unheld, while RPX_002 to RPX_004 of this section hold
        /// 961 to 963.
        /// </summary>
        [Description("TD 8.4.31 TEST_PTX_CPX_POW_S13_RPX_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_31_TEST_PTX_CPX_POW_S13_RPX_001 = 743,
        /// <summary>
        /// Opens 8.4.33 at 748 with TIM_002. Here a value is 746 plus the TIM number, up to TIM_016
        /// at 762 and TIM_017 of 8.4.34 at 763; TIM_001 belongs to section 8.4.32 and holds 971.
        /// </summary>
        [Description("TD 8.4.33 TEST_PTX_CPX_POW_S13_TIM_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_002 = 748,
        /// <summary>
        /// TIM_003 gives 749.
        /// </summary>
        [Description("TD 8.4.33 TEST_PTX_CPX_POW_S13_TIM_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_003 = 749,
        /// <summary>
        /// TIM_004 gives 750. Values 751 and 752 are unheld.
        /// </summary>
        [Description("TD 8.4.33 TEST_PTX_CPX_POW_S13_TIM_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_004 = 750,
        /// <summary>
        /// TIM_007 gives 746 + 7 = 753, after the unheld 751 and 752.
        /// </summary>
        [Description("TD 8.4.33 TEST_PTX_CPX_POW_S13_TIM_007")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_007 = 753,
        /// <summary>
        /// TIM_008 gives 754.
        /// </summary>
        [Description("TD 8.4.33 TEST_PTX_CPX_POW_S13_TIM_008")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_008 = 754,
        /// <summary>
        /// TIM_009 gives 755.
        /// </summary>
        [Description("TD 8.4.33 TEST_PTX_CPX_POW_S13_TIM_009")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_009 = 755,
        /// <summary>
        /// TIM_010 gives 756.
        /// </summary>
        [Description("TD 8.4.33 TEST_PTX_CPX_POW_S13_TIM_010")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_010 = 756,
        /// <summary>
        /// TIM_011 gives 757.
        /// </summary>
        [Description("TD 8.4.33 TEST_PTX_CPX_POW_S13_TIM_011")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_011 = 757,
        /// <summary>
        /// TIM_012 gives 758.
        /// </summary>
        [Description("TD 8.4.33 TEST_PTX_CPX_POW_S13_TIM_012")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_012 = 758,
        /// <summary>
        /// TIM_013 gives 759.
        /// </summary>
        [Description("TD 8.4.33 TEST_PTX_CPX_POW_S13_TIM_013")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_013 = 759,
        /// <summary>
        /// TIM_014 gives 760.
        /// </summary>
        [Description("TD 8.4.33 TEST_PTX_CPX_POW_S13_TIM_014")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_014 = 760,
        /// <summary>
        /// TIM_015 gives 761.
        /// </summary>
        [Description("TD 8.4.33 TEST_PTX_CPX_POW_S13_TIM_015")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_015 = 761,
        /// <summary>
        /// TIM_016 gives 762, the top of 8.4.33.
        /// </summary>
        [Description("TD 8.4.33 TEST_PTX_CPX_POW_S13_TIM_016")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_016 = 762,
        /// <summary>
        /// TIM_017 gives 746 + 17 = 763, though its section is 8.4.34.
        /// </summary>
        [Description("TD 8.4.34 TEST_PTX_CPX_POW_S13_TIM_017")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_34_TEST_PTX_CPX_POW_S13_TIM_017 = 763,
        /// <summary>
        /// Holds 764. Values 765 to 767 are unheld; the 8.4.36 member holds 1028, and 8.4.37 and
        /// 8.4.38 hold 983 and 984.
        /// </summary>
        [Description("TD 8.4.35 TEST_PTX_CPX_POW_S14_TIM_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_35_TEST_PTX_CPX_POW_S14_TIM_001 = 764,
        /// <summary>
        /// Holds 768 after the unheld 765 to 767.
        /// </summary>
        [Description("TD 8.4.39 TEST_PTX_CPX_POW_S15_ADT_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_39_TEST_PTX_CPX_POW_S15_ADT_002 = 768,
        /// <summary>
        /// Holds 769. Sections 8.4.40 to 8.4.43 follow at 769 to 772, one value each.
        /// </summary>
        [Description("TD 8.4.40 TEST_PTX_CPX_POW_S15_DSR_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_40_TEST_PTX_CPX_POW_S15_DSR_001 = 769,
        /// <summary>
        /// Holds 770.
        /// </summary>
        [Description("TD 8.4.41 TEST_PTX_CPX_POW_S15_OXE_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_41_TEST_PTX_CPX_POW_S15_OXE_001 = 770,
        /// <summary>
        /// Holds 771.
        /// </summary>
        [Description("TD 8.4.42 TEST_PTX_CPX_POW_S15_TIM_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_42_TEST_PTX_CPX_POW_S15_TIM_001 = 771,
        /// <summary>
        /// Holds 772.
        /// </summary>
        [Description("TD 8.4.43 TEST_PTX_CPX_POW_S15_TIM_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_43_TEST_PTX_CPX_POW_S15_TIM_002 = 772,
        /// <summary>
        /// Opens 8.4.44 at 773. For EPT_001 to EPT_005 a value is 772 plus the EPT number, 773 to
        /// 777.
        /// </summary>
        [Description("TD 8.4.44 TEST_PTX_CPX_POW_SXF_EPT_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_001 = 773,
        /// <summary>
        /// EPT_002 gives 774.
        /// </summary>
        [Description("TD 8.4.44 TEST_PTX_CPX_POW_SXF_EPT_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_002 = 774,
        /// <summary>
        /// EPT_003 gives 775.
        /// </summary>
        [Description("TD 8.4.44 TEST_PTX_CPX_POW_SXF_EPT_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_003 = 775,
        /// <summary>
        /// EPT_004 gives 776.
        /// </summary>
        [Description("TD 8.4.44 TEST_PTX_CPX_POW_SXF_EPT_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_004 = 776,
        /// <summary>
        /// EPT_005 gives 777.
        /// </summary>
        [Description("TD 8.4.44 TEST_PTX_CPX_POW_SXF_EPT_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_005 = 777,
        /// <summary>
        /// Holds 778, although 772 + 7 = 779, so the rule of the members above breaks here. Values
        /// 779 to 782 are unheld.
        /// </summary>
        [Description("TD 8.4.44 TEST_PTX_CPX_POW_SXF_EPT_007")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_007 = 778,
        /// <summary>
        /// EPT_013 holds 783, which is 770 + 13, after the unheld 779 to 782. EPT_008 to EPT_011
        /// hold 997 to 1000.
        /// </summary>
        [Description("TD 8.4.44 TEST_PTX_CPX_POW_SXF_EPT_013")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_013 = 783,
        /// <summary>
        /// Holds 784. Value 785 is unheld.
        /// </summary>
        [Description("TD 8.4.44 TEST_PTX_CPX_POW_SXF_EPT_014")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_014 = 784,
        /// <summary>
        /// Holds 786 after the unheld 785. Value 787 is unheld, and there is no ABT_002 member.
        /// </summary>
        [Description("TD 8.4.46 TEST_PTX_CPX_RNG_S07_ABT_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_46_TEST_PTX_CPX_RNG_S07_ABT_001 = 786,
        /// <summary>
        /// Holds 788 after the unheld 787.
        /// </summary>
        [Description("TD 8.4.46 TEST_PTX_CPX_RNG_S07_ABT_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_46_TEST_PTX_CPX_RNG_S07_ABT_003 = 788,
        /// <summary>
        /// Holds 789. TIM_001 to TIM_003 of 8.4.46 take 789 to 791.
        /// </summary>
        [Description("TD 8.4.46 TEST_PTX_CPX_RNG_S07_TIM_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_46_TEST_PTX_CPX_RNG_S07_TIM_001 = 789,
        /// <summary>
        /// Holds 790.
        /// </summary>
        [Description("TD 8.4.46 TEST_PTX_CPX_RNG_S07_TIM_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_46_TEST_PTX_CPX_RNG_S07_TIM_002 = 790,
        /// <summary>
        /// Holds 791.
        /// </summary>
        [Description("TD 8.4.46 TEST_PTX_CPX_RNG_S07_TIM_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_46_TEST_PTX_CPX_RNG_S07_TIM_003 = 791,
        /// <summary>
        /// Holds 792.
        /// </summary>
        [Description("TD 8.4.47 TEST_PTX_CPX_RNG_S08_RPR_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_47_TEST_PTX_CPX_RNG_S08_RPR_001 = 792,
        /// <summary>
        /// Holds 793. RNG_001 to RNG_004 take 793 to 796.
        /// </summary>
        [Description("TD 8.4.48 TEST_PTX_CPX_RNG_S11_RNG_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_48_TEST_PTX_CPX_RNG_S11_RNG_001 = 793,
        /// <summary>
        /// Holds 794.
        /// </summary>
        [Description("TD 8.4.48 TEST_PTX_CPX_RNG_S11_RNG_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_48_TEST_PTX_CPX_RNG_S11_RNG_002 = 794,
        /// <summary>
        /// Holds 795.
        /// </summary>
        [Description("TD 8.4.48 TEST_PTX_CPX_RNG_S11_RNG_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_48_TEST_PTX_CPX_RNG_S11_RNG_003 = 795,
        /// <summary>
        /// Holds 796. Value 797 is unheld.
        /// </summary>
        [Description("TD 8.4.48 TEST_PTX_CPX_RNG_S11_RNG_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_48_TEST_PTX_CPX_RNG_S11_RNG_004 = 796,
        /// <summary>
        /// Holds 798 after the unheld 797. Section 9.2.1 holds two members, at 798 and 799.
        /// </summary>
        [Description("TD 9.2.1 TEST_PTX_APX_FLW_FWC_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_9_2_1_TEST_PTX_APX_FLW_FWC_001 = 798,
        /// <summary>
        /// Holds 799.
        /// </summary>
        [Description("TD 9.2.1 TEST_PTX_APX_FLW_SFX_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_9_2_1_TEST_PTX_APX_FLW_SFX_001 = 799,
        /// <summary>
        /// Holds 800. Sections 9.2.2 to 9.2.7 take 800 to 805, one value each.
        /// </summary>
        [Description("TD 9.2.2 TEST_PTX_APX_DIG_APV_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_9_2_2_TEST_PTX_APX_DIG_APV_001 = 800,
        /// <summary>
        /// Holds 801.
        /// </summary>
        [Description("TD 9.2.3 TEST_PTX_APX_DIG_SRM_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_9_2_3_TEST_PTX_APX_DIG_SRM_001 = 801,
        /// <summary>
        /// Holds 802.
        /// </summary>
        [Description("TD 9.2.4 TEST_PTX_APX_DIG_SRM_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_9_2_4_TEST_PTX_APX_DIG_SRM_002 = 802,
        /// <summary>
        /// Holds 803.
        /// </summary>
        [Description("TD 9.2.5 TEST_PTX_APX_DIG_SRM_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_9_2_5_TEST_PTX_APX_DIG_SRM_003 = 803,
        /// <summary>
        /// Holds 804.
        /// </summary>
        [Description("TD 9.2.6 TEST_PTX_APX_DIG_DRX_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_9_2_6_TEST_PTX_APX_DIG_DRX_001 = 804,
        /// <summary>
        /// Holds 805. Value 806 is unheld, while the 10.1.1 member holds 1036.
        /// </summary>
        [Description("TD 9.2.7 TEST_PTX_APX_CHA_NDS_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_9_2_7_TEST_PTX_APX_CHA_NDS_001 = 805,
        /// <summary>
        /// Holds 807. The 10.1.x members shown here hold 805 plus the last section number (10.1.7
        /// gives 812); 10.1.1, 10.1.4 to 10.1.6 and 10.1.12 hold values from 979 up, and there are
        /// no 10.1.8 or 10.1.10 members.
        /// </summary>
        [Description("TD 10.1.2 MP_TX_FOD_BEFORE_POWER_FO_ABSCENT_TC1a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_1_2_MP_TX_FOD_BEFORE_POWER_FO_ABSCENT_TC1a = 807,
        /// <summary>
        /// 10.1.3 gives 805 + 3 = 808. Values 809 to 811 are unheld after it.
        /// </summary>
        [Description("TD 10.1.3 MP_TX_FOD_BEFORE_POWER_FO_PRESENT_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_1_3_MP_TX_FOD_BEFORE_POWER_FO_PRESENT_TC1 = 808,
        /// <summary>
        /// 10.1.7 gives 812, after the unheld 809 to 811. Value 813 is unheld.
        /// </summary>
        [Description("TD 10.1.7 MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_1_7_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC1 = 812,
        /// <summary>
        /// 10.1.9 gives 814, after the unheld 813. Value 815 is unheld.
        /// </summary>
        [Description("TD 10.1.9 MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC1b")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_1_9_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC1b = 814,
        /// <summary>
        /// 10.1.11 gives 816, after the unheld 815. Value 817 is unheld, while 10.1.12 holds 996.
        /// </summary>
        [Description("TD 10.1.11 MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_1_11_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC2 = 816,
        /// <summary>
        /// 10.1.13 gives 818, after the unheld 817.
        /// </summary>
        [Description("TD 10.1.13 MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC2b")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_1_13_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC2b = 818,
        /// <summary>
        /// 10.1.14 gives 819.
        /// </summary>
        [Description("TD 10.1.14 MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC2c")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_1_14_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC2c = 819,
        /// <summary>
        /// Holds 820, the only 10.2.1 member.
        /// </summary>
        [Description("TD 10.2.1 Test_25")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_1_Test_25 = 820,
        /// <summary>
        /// Opens the 10.2.2 group at 821. Value 822 is unheld.
        /// </summary>
        [Description("TD 10.2.2 Test_25a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_2_Test_25a = 821,
        /// <summary>
        /// Holds 823 after the unheld 822.
        /// </summary>
        [Description("TD 10.2.2 Test_25a2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_2_Test_25a2 = 823,
        /// <summary>
        /// Holds 824. The three Test_25a parts take 824 to 826.
        /// </summary>
        [Description("TD 10.2.2 Test_25a_First_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_2_Test_25a_First_Part = 824,
        /// <summary>
        /// Holds 825.
        /// </summary>
        [Description("TD 10.2.2 Test_25a_Second_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_2_Test_25a_Second_Part = 825,
        /// <summary>
        /// Holds 826.
        /// </summary>
        [Description("TD 10.2.2 Test_25a_Third_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_2_Test_25a_Third_Part = 826,
        /// <summary>
        /// Holds 827. Value 828 is unheld.
        /// </summary>
        [Description("TD 10.2.2 Test_25b")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_2_Test_25b = 827,
        /// <summary>
        /// Holds 829 after the unheld 828.
        /// </summary>
        [Description("TD 10.2.2 Test_25b2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_2_Test_25b2 = 829,
        /// <summary>
        /// Holds 830. Values 831 and 832 are unheld, while the second and third Test_25b parts hold
        /// 977 and 978.
        /// </summary>
        [Description("TD 10.2.2 Test_25b_First_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_2_Test_25b_First_Part = 830,
        /// <summary>
        /// Holds 833 after the unheld 831 and 832. Value 834 is unheld.
        /// </summary>
        [Description("TD 10.2.2 Test_25c")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_2_Test_25c = 833,
        /// <summary>
        /// Holds 835 after the unheld 834. Values 836 and 837 are unheld.
        /// </summary>
        [Description("TD 10.2.2 Test_25c2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_2_Test_25c2 = 835,
        /// <summary>
        /// Holds 838 after the unheld 836 and 837. This section has no first or second Test_25c
        /// part.
        /// </summary>
        [Description("TD 10.2.2 Test_25c_Third_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_2_Test_25c_Third_Part = 838,
        /// <summary>
        /// Holds 839. Test_25d, Test_25d1 and Test_25d2 take 839 to 841.
        /// </summary>
        [Description("TD 10.2.2 Test_25d")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_2_Test_25d = 839,
        /// <summary>
        /// Holds 840.
        /// </summary>
        [Description("TD 10.2.2 Test_25d1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_2_Test_25d1 = 840,
        /// <summary>
        /// Holds 841.
        /// </summary>
        [Description("TD 10.2.2 Test_25d2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_2_Test_25d2 = 841,
        /// <summary>
        /// Holds 842. The three Test_25d parts take 842 to 844.
        /// </summary>
        [Description("TD 10.2.2 Test_25d_First_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_2_Test_25d_First_Part = 842,
        /// <summary>
        /// Holds 843.
        /// </summary>
        [Description("TD 10.2.2 Test_25d_Second_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_2_Test_25d_Second_Part = 843,
        /// <summary>
        /// Holds 844, the top of the 10.2.2 group.
        /// </summary>
        [Description("TD 10.2.2 Test_25d_Third_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_2_Test_25d_Third_Part = 844,
        /// <summary>
        /// Opens 10.2.3 at 845. FOD_MP_TC1 to TC6 take 845 to 850.
        /// </summary>
        [Description("TD 10.2.3 MP_TX_PREF_FOD_MP_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_3_MP_TX_PREF_FOD_MP_TC1 = 845,
        /// <summary>
        /// Holds 846.
        /// </summary>
        [Description("TD 10.2.3 MP_TX_PREF_FOD_MP_TC2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_3_MP_TX_PREF_FOD_MP_TC2 = 846,
        /// <summary>
        /// Holds 847.
        /// </summary>
        [Description("TD 10.2.3 MP_TX_PREF_FOD_MP_TC3")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_3_MP_TX_PREF_FOD_MP_TC3 = 847,
        /// <summary>
        /// Holds 848.
        /// </summary>
        [Description("TD 10.2.3 MP_TX_PREF_FOD_MP_TC4")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_3_MP_TX_PREF_FOD_MP_TC4 = 848,
        /// <summary>
        /// Holds 849.
        /// </summary>
        [Description("TD 10.2.3 MP_TX_PREF_FOD_MP_TC5")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_3_MP_TX_PREF_FOD_MP_TC5 = 849,
        /// <summary>
        /// Holds 850.
        /// </summary>
        [Description("TD 10.2.3 MP_TX_PREF_FOD_MP_TC6")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_3_MP_TX_PREF_FOD_MP_TC6 = 850,
        /// <summary>
        /// Holds 851. Value 852 is unheld, while MOD_MP_TC2 of this section holds 1008.
        /// </summary>
        [Description("TD 10.2.3 MP_TX_PREF_MOD_MP_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_3_MP_TX_PREF_MOD_MP_TC1 = 851,
        /// <summary>
        /// Holds 853 after the unheld 852. MOD_MP_TC3 to TC6 take 853 to 856.
        /// </summary>
        [Description("TD 10.2.3 MP_TX_PREF_MOD_MP_TC3")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_3_MP_TX_PREF_MOD_MP_TC3 = 853,
        /// <summary>
        /// Holds 854.
        /// </summary>
        [Description("TD 10.2.3 MP_TX_PREF_MOD_MP_TC4")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_3_MP_TX_PREF_MOD_MP_TC4 = 854,
        /// <summary>
        /// Holds 855.
        /// </summary>
        [Description("TD 10.2.3 MP_TX_PREF_MOD_MP_TC5")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_3_MP_TX_PREF_MOD_MP_TC5 = 855,
        /// <summary>
        /// Holds 856.
        /// </summary>
        [Description("TD 10.2.3 MP_TX_PREF_MOD_MP_TC6")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_3_MP_TX_PREF_MOD_MP_TC6 = 856,
        /// <summary>
        /// Opens 10.2.4 at 857. The FOD TC1a to TC5a members take 857 to 861, and there is no FOD
        /// TC6a member.
        /// </summary>
        [Description("TD 10.2.4 MP_TX_PREF_FOD_MP_TC1a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_4_MP_TX_PREF_FOD_MP_TC1a = 857,
        /// <summary>
        /// Holds 858.
        /// </summary>
        [Description("TD 10.2.4 MP_TX_PREF_FOD_MP_TC2a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_4_MP_TX_PREF_FOD_MP_TC2a = 858,
        /// <summary>
        /// Holds 859.
        /// </summary>
        [Description("TD 10.2.4 MP_TX_PREF_FOD_MP_TC3a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_4_MP_TX_PREF_FOD_MP_TC3a = 859,
        /// <summary>
        /// Holds 860.
        /// </summary>
        [Description("TD 10.2.4 MP_TX_PREF_FOD_MP_TC4a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_4_MP_TX_PREF_FOD_MP_TC4a = 860,
        /// <summary>
        /// Holds 861. Value 862 is unheld.
        /// </summary>
        [Description("TD 10.2.4 MP_TX_PREF_FOD_MP_TC5a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_4_MP_TX_PREF_FOD_MP_TC5a = 861,
        /// <summary>
        /// Holds 863 after the unheld 862. Value 864 is unheld, while MOD_MP_TC2a holds 1038.
        /// </summary>
        [Description("TD 10.2.4 MP_TX_PREF_MOD_MP_TC1a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_4_MP_TX_PREF_MOD_MP_TC1a = 863,
        /// <summary>
        /// Holds 865 after the unheld 864.
        /// </summary>
        [Description("TD 10.2.4 MP_TX_PREF_MOD_MP_TC3a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_4_MP_TX_PREF_MOD_MP_TC3a = 865,
        /// <summary>
        /// Holds 866.
        /// </summary>
        [Description("TD 10.2.4 MP_TX_PREF_MOD_MP_TC4a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_4_MP_TX_PREF_MOD_MP_TC4a = 866,
        /// <summary>
        /// Holds 867.
        /// </summary>
        [Description("TD 10.2.4 MP_TX_PREF_MOD_MP_TC5a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_4_MP_TX_PREF_MOD_MP_TC5a = 867,
        /// <summary>
        /// Holds 868.
        /// </summary>
        [Description("TD 10.2.4 MP_TX_PREF_MOD_MP_TC6a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_4_MP_TX_PREF_MOD_MP_TC6a = 868,
        /// <summary>
        /// Section 10.2.5 holds 869 and 870.
        /// </summary>
        [Description("TD 10.2.5 MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_5_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1 = 869,
        /// <summary>
        /// Holds 870.
        /// </summary>
        [Description("TD 10.2.5 MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_5_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1a = 870,
        /// <summary>
        /// Holds 871. Sections 10.2.6 to 10.2.9 take 871 to 874, one value each.
        /// </summary>
        [Description("TD 10.2.6 MP_TX_FOD_OPERATE_FO_REACT_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_6_MP_TX_FOD_OPERATE_FO_REACT_TC1 = 871,
        /// <summary>
        /// Holds 872.
        /// </summary>
        [Description("TD 10.2.7 MP_TX_FOD_OPERATE_FO_REACT_TC1a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_7_MP_TX_FOD_OPERATE_FO_REACT_TC1a = 872,
        /// <summary>
        /// Holds 873.
        /// </summary>
        [Description("TD 10.2.8 MP_TX_FOD_OPERATE_FO_CRIT_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_8_MP_TX_FOD_OPERATE_FO_CRIT_TC1 = 873,
        /// <summary>
        /// Holds 874.
        /// </summary>
        [Description("TD 10.2.9 MP_TX_FOD_OPERATE_FO_CRIT_TC1a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_9_MP_TX_FOD_OPERATE_FO_CRIT_TC1a = 874,
        /// <summary>
        /// Holds 875. Like Mechanical_Test_1, its text has no "TD" prefix and no section number.
        /// </summary>
        [Description("TPR4")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TPR4 = 875,
        /// <summary>
        /// The two FFSK members hold 876 and 877, also without a "TD" prefix.
        /// </summary>
        [Description("FFSK Authentication Sequence")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        FFSK_Authentication_Sequence = 876,
        /// <summary>
        /// Holds 877.
        /// </summary>
        [Description("FFSK Normal Sequence")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        FFSK_Normal_Sequence = 877,
        /// <summary>
        /// Opens the 1.1.x members, which fill 878 to 905 without a gap across sections 1.1.1 to
        /// 1.1.10.
        /// </summary>
        [Description("TD 1.1.1 PTX_APX_CRT_APV_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_1_PTX_APX_CRT_APV_001 = 878,
        /// <summary>
        /// Holds 879.
        /// </summary>
        [Description("TD 1.1.1 PTX_APX_CRT_IRE_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_1_PTX_APX_CRT_IRE_001 = 879,
        /// <summary>
        /// Holds 880.
        /// </summary>
        [Description("TD 1.1.1 PTX_APX_DIG_SRM_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_1_PTX_APX_DIG_SRM_004 = 880,
        /// <summary>
        /// Holds 881.
        /// </summary>
        [Description("TD 1.1.1 PTX_AUT_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_1_PTX_AUT_001 = 881,
        /// <summary>
        /// Holds 882. TIM_001 to TIM_003 of 1.1.1 take 882 to 884.
        /// </summary>
        [Description("TD 1.1.1 PTX_AUT_TIM_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_1_PTX_AUT_TIM_001 = 882,
        /// <summary>
        /// Holds 883.
        /// </summary>
        [Description("TD 1.1.1 PTX_AUT_TIM_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_1_PTX_AUT_TIM_002 = 883,
        /// <summary>
        /// Holds 884.
        /// </summary>
        [Description("TD 1.1.1 PTX_AUT_TIM_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_1_PTX_AUT_TIM_003 = 884,
        /// <summary>
        /// Holds 885, the first 1.1.2 member.
        /// </summary>
        [Description("TD 1.1.2 PTX_APX_CRT_UPE_CHA_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_2_PTX_APX_CRT_UPE_CHA_003 = 885,
        /// <summary>
        /// Holds 886.
        /// </summary>
        [Description("TD 1.1.2 PTX_APX_CRT_UPE_CRT_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_2_PTX_APX_CRT_UPE_CRT_002 = 886,
        /// <summary>
        /// Holds 887.
        /// </summary>
        [Description("TD 1.1.2 PTX_APX_CRT_UPE_DIG_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_2_PTX_APX_CRT_UPE_DIG_001 = 887,
        /// <summary>
        /// Holds 888. Its text differs from the 1.1.3 member at 894 only in section number, so a
        /// match must use the whole text.
        /// </summary>
        [Description("TD 1.1.2 PTX_APX_CRT_xxx_xx2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_2_PTX_APX_CRT_xxx_xx2 = 888,
        /// <summary>
        /// Holds 889.
        /// </summary>
        [Description("TD 1.1.2 PTX_AUT_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_2_PTX_AUT_002 = 889,
        /// <summary>
        /// Holds 890. "PTX_XXX_YYY_ZZZ_002" appears in sections 1.1.2, 1.1.3 and 1.1.4, at 890, 896
        /// and 899.
        /// </summary>
        [Description("TD 1.1.2 PTX_XXX_YYY_ZZZ_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_2_PTX_XXX_YYY_ZZZ_002 = 890,
        /// <summary>
        /// Holds 891.
        /// </summary>
        [Description("TD 1.1.2 PTX_XXX_YYY_ZZZ_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_2_PTX_XXX_YYY_ZZZ_003 = 891,
        /// <summary>
        /// Holds 892, the first 1.1.3 member.
        /// </summary>
        [Description("TD 1.1.3 PTX_APX_CRT_IRE_CHA_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_3_PTX_APX_CRT_IRE_CHA_001 = 892,
        /// <summary>
        /// Holds 893.
        /// </summary>
        [Description("TD 1.1.3 PTX_APX_CRT_IRE_CHA_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_3_PTX_APX_CRT_IRE_CHA_002 = 893,
        /// <summary>
        /// Holds 894.
        /// </summary>
        [Description("TD 1.1.3 PTX_APX_CRT_xxx_xx2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_3_PTX_APX_CRT_xxx_xx2 = 894,
        /// <summary>
        /// Holds 895.
        /// </summary>
        [Description("TD 1.1.3 PTX_AUT_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_3_PTX_AUT_003 = 895,
        /// <summary>
        /// Holds 896.
        /// </summary>
        [Description("TD 1.1.3 PTX_XXX_YYY_ZZZ_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_3_PTX_XXX_YYY_ZZZ_002 = 896,
        /// <summary>
        /// Holds 897, the first 1.1.4 member.
        /// </summary>
        [Description("TD 1.1.4 PTX_APX_CRT_xxx_xx3")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_4_PTX_APX_CRT_xxx_xx3 = 897,
        /// <summary>
        /// Holds 898.
        /// </summary>
        [Description("TD 1.1.4 PTX_AUT_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_4_PTX_AUT_004 = 898,
        /// <summary>
        /// Holds 899.
        /// </summary>
        [Description("TD 1.1.4 PTX_XXX_YYY_ZZZ_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_4_PTX_XXX_YYY_ZZZ_002 = 899,
        /// <summary>
        /// Holds 900. Sections 1.1.5 to 1.1.10 take 900 to 905, one value each.
        /// </summary>
        [Description("TD 1.1.5 PTX_AUT_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_5_PTX_AUT_005 = 900,
        /// <summary>
        /// Holds 901.
        /// </summary>
        [Description("TD 1.1.6 PTX_AUT_006")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_6_PTX_AUT_006 = 901,
        /// <summary>
        /// Holds 902.
        /// </summary>
        [Description("TD 1.1.7 PTX_AUT_007")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_7_PTX_AUT_007 = 902,
        /// <summary>
        /// Holds 903.
        /// </summary>
        [Description("TD 1.1.8 PTX_AUT_008")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_8_PTX_AUT_008 = 903,
        /// <summary>
        /// Holds 904.
        /// </summary>
        [Description("TD 1.1.9 PTX_AUT_009")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_9_PTX_AUT_009 = 904,
        /// <summary>
        /// Holds 905, the top of the 1.1.x members.
        /// </summary>
        [Description("TD 1.1.10 PTX_AUT_010")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_1_1_10_PTX_AUT_010 = 905,
        /// <summary>
        /// Holds 906. NFC_001 to NFC_006 take 906 to 911 across sections 8.3.32 to 8.3.34; these
        /// names lack the "TEST_" part that the other 8.3.x names carry, and their sections repeat
        /// those of the S09 RES and TIM members at 598 and 599.
        /// </summary>
        [Description("TD 8.3.32 PTX_CPX_NEG_S09_NFC_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_32_PTX_CPX_NEG_S09_NFC_001 = 906,
        /// <summary>
        /// Holds 907.
        /// </summary>
        [Description("TD 8.3.33 PTX_CPX_NEG_S09_NFC_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_33_PTX_CPX_NEG_S09_NFC_002 = 907,
        /// <summary>
        /// Holds 908. Section 8.3.34 also holds TD_8_3_34_TEST_PTX_CPX_NEG_S10_ACK_001, at 974.
        /// </summary>
        [Description("TD 8.3.34 PTX_CPX_NEG_S09_NFC_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_34_PTX_CPX_NEG_S09_NFC_003 = 908,
        /// <summary>
        /// Holds 909.
        /// </summary>
        [Description("TD 8.3.34 PTX_CPX_NEG_S09_NFC_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_34_PTX_CPX_NEG_S09_NFC_004 = 909,
        /// <summary>
        /// Holds 910.
        /// </summary>
        [Description("TD 8.3.34 PTX_CPX_NEG_S09_NFC_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_34_PTX_CPX_NEG_S09_NFC_005 = 910,
        /// <summary>
        /// Holds 911. Values 912 and 913 are unheld.
        /// </summary>
        [Description("TD 8.3.34 PTX_CPX_NEG_S09_NFC_006")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_34_PTX_CPX_NEG_S09_NFC_006 = 911,
        /// <summary>
        /// Holds 914 after the unheld 912 and 913.
        /// </summary>
        [Description("TD 8.3.35 PTX_CPX_NEG_S09_NFC_009")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_35_PTX_CPX_NEG_S09_NFC_009 = 914,
        /// <summary>
        /// Holds 915. Values 916 and 917 are unheld.
        /// </summary>
        [Description("TD 8.3.35 PTX_CPX_NEG_S09_NFC_010")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_35_PTX_CPX_NEG_S09_NFC_010 = 915,
        /// <summary>
        /// Holds 918 after the unheld 916 and 917. Its text starts with "TD 5.1", so a prefix
        /// search for "TD 5.1" also matches the 5.1.1 members.
        /// </summary>
        [Description("TD 5.1 Frequency_Modulation_PP_TX_COM_MOD")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_1_Frequency_Modulation_PP_TX_COM_MOD = 918,
        /// <summary>
        /// Holds 921 after the unheld 919 and 920. The two "TD 5.2" members share their prefix with
        /// every 5.2.x member.
        /// </summary>
        [Description("TD 5.2 PP_TX_PT_PC_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_2_PP_TX_PT_PC_TC1 = 921,
        /// <summary>
        /// Holds 922.
        /// </summary>
        [Description("TD 5.2 PP_TX_PT_PT_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_2_PP_TX_PT_PT_TC1 = 922,
        /// <summary>
        /// Holds 923. TC1a to TC1d take 923 to 926, and their "TD 6.1" prefix is also the start of
        /// the 6.1.1 to 6.1.3 texts.
        /// </summary>
        [Description("TD 6.1 PP_TX_PREF_FOD_PP_TC1a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_1_PP_TX_PREF_FOD_PP_TC1a = 923,
        /// <summary>
        /// Holds 924.
        /// </summary>
        [Description("TD 6.1 PP_TX_PREF_FOD_PP_TC1b")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_1_PP_TX_PREF_FOD_PP_TC1b = 924,
        /// <summary>
        /// Holds 925.
        /// </summary>
        [Description("TD 6.1 PP_TX_PREF_FOD_PP_TC1c")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_1_PP_TX_PREF_FOD_PP_TC1c = 925,
        /// <summary>
        /// Holds 926. Values 927 and 928 are unheld.
        /// </summary>
        [Description("TD 6.1 PP_TX_PREF_FOD_PP_TC1d")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_1_PP_TX_PREF_FOD_PP_TC1d = 926,
        /// <summary>
        /// Holds 929 after the unheld 927 and 928.
        /// </summary>
        [Description("TD 6.3 PP_TX_POW_TEMP")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_3_PP_TX_POW_TEMP = 929,
        /// <summary>
        /// Holds 930. Its prefix "TD 10.1" is also the start of every 10.1.x text and of "TD 10.10"
        /// at 1039.
        /// </summary>
        [Description("TD 10.1 PPID_TX_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_1_PPID_TX_TC1 = 930,
        /// <summary>
        /// Holds 931. Value 932 is unheld.
        /// </summary>
        [Description("TD 10.2 Authentication_sequence_check_PP_TX_AUTH_FLOW")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_Authentication_sequence_check_PP_TX_AUTH_FLOW = 931,
        /// <summary>
        /// Holds 933 after the unheld 932.
        /// </summary>
        [Description("TD 10.4 ADC_Data_Packets_Check_PP_TC_AUTH_ADC")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_4_ADC_Data_Packets_Check_PP_TC_AUTH_ADC = 933,
        /// <summary>
        /// Holds 934. Values 935 and 936 are unheld.
        /// </summary>
        [Description("TD 10.5 Authentication_Packet_Sequence_Check_PP_TX_AUTH_DTS")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_5_Authentication_Packet_Sequence_Check_PP_TX_AUTH_DTS = 934,
        /// <summary>
        /// Holds 937 after the unheld 935 and 936.
        /// </summary>
        [Description("TD 10.8 Error_Check_TX_FOD_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_8_Error_Check_TX_FOD_TC1 = 937,
        /// <summary>
        /// Holds 938. Value 939 is unheld.
        /// </summary>
        [Description("TD 10.9 Error_Check_TX_OTP_TC2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_9_Error_Check_TX_OTP_TC2 = 938,
        /// <summary>
        /// Holds 940 after the unheld 939.
        /// </summary>
        [Description("TD 10.11 LED_Check_TX_Error_Mode_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_11_LED_Check_TX_Error_Mode_TC1 = 940,
        /// <summary>
        /// Holds 941 and is the first member since OTHERS with profile NONE. The members from 941
        /// to 953 all carry NONE.
        /// </summary>
        [Description("CustomQI MOI Display")]
        [DefaultValue(SupportedPowerProfile.NONE)]
        CustomQI_MOI_Display = 941,
        /// <summary>
        /// Holds 942, with profile NONE.
        /// </summary>
        [Description("TD 6.3.4 MP_TX_PERF_POWSTEERR_2W_PING_FREQ_TC1")]
        [DefaultValue(SupportedPowerProfile.NONE)]
        TD_6_3_4_MP_TX_PERF_POWSTEERR_2W_PING_FREQ_TC1 = 942,
        /// <summary>
        /// Holds 943, with profile NONE.
        /// </summary>
        [Description("TD 6.3.5 MP_TX_PERF_POWSTEERR_2W_DIODE_VOLTAGE_TC1")]
        [DefaultValue(SupportedPowerProfile.NONE)]
        TD_6_3_5_MP_TX_PERF_POWSTEERR_2W_DIODE_VOLTAGE_TC1 = 943,
        /// <summary>
        /// Holds 944, with profile NONE.
        /// </summary>
        [Description("TD 6.3.8 MP_TX_PERF_MFUNSOPER_2W_TC1")]
        [DefaultValue(SupportedPowerProfile.NONE)]
        TD_6_3_8_MP_TX_PERF_MFUNSOPER_2W_TC1 = 944,
        /// <summary>
        /// Holds 945, with profile NONE.
        /// </summary>
        [Description("TD 6.3.9 MP_TX_PERF_MFUNSOPER_TC1")]
        [DefaultValue(SupportedPowerProfile.NONE)]
        TD_6_3_9_MP_TX_PERF_MFUNSOPER_TC1 = 945,
        /// <summary>
        /// Holds 946. Its text differs from those at 948 and 949 only in section number, 6.3.18
        /// against 6.3.21 and 6.3.24.
        /// </summary>
        [Description("TD 6.3.18 MP_TX_PERF_POWSTEERR_TC1")]
        [DefaultValue(SupportedPowerProfile.NONE)]
        TD_6_3_18_MP_TX_PERF_POWSTEERR_TC1 = 946,
        /// <summary>
        /// Holds 947, with profile NONE.
        /// </summary>
        [Description("TD 6.3.19 MP_TX_PERF_POWSTEERR_4W_TC1")]
        [DefaultValue(SupportedPowerProfile.NONE)]
        TD_6_3_19_MP_TX_PERF_POWSTEERR_4W_TC1 = 947,
        /// <summary>
        /// Holds 948.
        /// </summary>
        [Description("TD 6.3.21 MP_TX_PERF_POWSTEERR_TC1")]
        [DefaultValue(SupportedPowerProfile.NONE)]
        TD_6_3_21_MP_TX_PERF_POWSTEERR_TC1 = 948,
        /// <summary>
        /// Holds 949.
        /// </summary>
        [Description("TD 6.3.24 MP_TX_PERF_POWSTEERR_TC1")]
        [DefaultValue(SupportedPowerProfile.NONE)]
        TD_6_3_24_MP_TX_PERF_POWSTEERR_TC1 = 949,
        /// <summary>
        /// Holds 950. Its text carries no section number, and profile NONE.
        /// </summary>
        [Description("TD EL TR Inductance")]
        [DefaultValue(SupportedPowerProfile.NONE)]
        TD_EL_TR_Inductance = 950,
        /// <summary>
        /// Holds 951, with profile NONE.
        /// </summary>
        [Description("TD EL TR Inductance Start End")]
        [DefaultValue(SupportedPowerProfile.NONE)]
        TD_EL_TR_Inductance_Start_End = 951,
        /// <summary>
        /// Holds 952. The text writes the section as "6 2 35" with spaces where the other members
        /// use dots, so a search for "TD 6.2.35" finds neither this member nor the next.
        /// </summary>
        [Description("TD 6 2 35 2W Neg Pwr Adj TC1")]
        [DefaultValue(SupportedPowerProfile.NONE)]
        TD_6_2_35_2W_Neg_Pwr_Adj_TC1 = 952,
        /// <summary>
        /// Holds 953, the last member with profile NONE.
        /// </summary>
        [Description("TD 6 2 35 2W Neg Pwr Adj TC2")]
        [DefaultValue(SupportedPowerProfile.NONE)]
        TD_6_2_35_2W_Neg_Pwr_Adj_TC2 = 953,
        /// <summary>
        /// Holds 954 with profile BPP_EPP_EPP5 again. SQX_024 to SQX_026 take 954 to 956, far from
        /// the other 8.3.9 members at 509 to 554.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_024")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_024 = 954,
        /// <summary>
        /// Holds 955.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_025")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_025 = 955,
        /// <summary>
        /// Holds 956.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_026")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_026 = 956,
        /// <summary>
        /// Sections 8.2.3 and 8.2.4 hold 957 and 958, although the surrounding 8.2.x members hold
        /// 290 to 457.
        /// </summary>
        [Description("TD 8.2.3 TEST_PTX_CPX_CFG_S02_TIM_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_3_TEST_PTX_CPX_CFG_S02_TIM_001 = 957,
        /// <summary>
        /// Holds 958.
        /// </summary>
        [Description("TD 8.2.4 TEST_PTX_CPX_CFG_S02_TIM_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_4_TEST_PTX_CPX_CFG_S02_TIM_002 = 958,
        /// <summary>
        /// ILL_017 and ILL_018 of 8.2.6 hold 959 and 960, outside the 342 to 388 span of the other
        /// S03 ILL members.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_017")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_017 = 959,
        /// <summary>
        /// Holds 960.
        /// </summary>
        [Description("TD 8.2.6 TEST_PTX_CPX_CFG_S03_ILL_018")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_018 = 960,
        /// <summary>
        /// RPX_002 to RPX_004 of 8.4.31 hold 961 to 963, while RPX_001 holds 743.
        /// </summary>
        [Description("TD 8.4.31 TEST_PTX_CPX_POW_S13_RPX_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_31_TEST_PTX_CPX_POW_S13_RPX_002 = 961,
        /// <summary>
        /// Holds 962.
        /// </summary>
        [Description("TD 8.4.31 TEST_PTX_CPX_POW_S13_RPX_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_31_TEST_PTX_CPX_POW_S13_RPX_003 = 962,
        /// <summary>
        /// Holds 963.
        /// </summary>
        [Description("TD 8.4.31 TEST_PTX_CPX_POW_S13_RPX_004")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_31_TEST_PTX_CPX_POW_S13_RPX_004 = 963,
        /// <summary>
        /// EPT_001 to EPT_003 of 8.1.1 hold 964 to 966, above EPT_004 to EPT_012 at 220 to 228;
        /// EPT_000 holds 990.
        /// </summary>
        [Description("TD 8.1.1 TEST_PTX_CPX_PNG_S01_EPT_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_001 = 964,
        /// <summary>
        /// Holds 965.
        /// </summary>
        [Description("TD 8.1.1 TEST_PTX_CPX_PNG_S01_EPT_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_002 = 965,
        /// <summary>
        /// Holds 966.
        /// </summary>
        [Description("TD 8.1.1 TEST_PTX_CPX_PNG_S01_EPT_003")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_003 = 966,
        /// <summary>
        /// ADT_001 holds 967, far above ADT_002 at 724.
        /// </summary>
        [Description("TD 8.4.24 TEST_PTX_CPX_POW_S13_ADT_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_001 = 967,
        /// <summary>
        /// ADT_014 holds 968, one below ADT_012 at 969, so value order and case order differ here.
        /// </summary>
        [Description("TD 8.4.24 TEST_PTX_CPX_POW_S13_ADT_014")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_014 = 968,
        /// <summary>
        /// Holds 969.
        /// </summary>
        [Description("TD 8.4.24 TEST_PTX_CPX_POW_S13_ADT_012")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_012 = 969,
        /// <summary>
        /// Holds 970.
        /// </summary>
        [Description("TD 8.4.24 TEST_PTX_CPX_POW_S13_ADT_013")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_013 = 970,
        /// <summary>
        /// TIM_001 of section 8.4.32 holds 971, above the 8.4.33 TIM members at 748 to 762.
        /// </summary>
        [Description("TD 8.4.32 TEST_PTX_CPX_POW_S13_TIM_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_32_TEST_PTX_CPX_POW_S13_TIM_001 = 971,
        /// <summary>
        /// Holds 972, the only 8.4.45 member.
        /// </summary>
        [Description("TD 8.4.45 TEST_PTX_CPX_POW_SXF_NR3_010")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_45_TEST_PTX_CPX_POW_SXF_NR3_010 = 972,
        /// <summary>
        /// Holds 973, the only 8.3.29 member.
        /// </summary>
        [Description("TD 8.3.29 TEST_PTX_CPX_NEG_S09_CAP_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_29_TEST_PTX_CPX_NEG_S09_CAP_001 = 973,
        /// <summary>
        /// Holds 974. It shares section 8.3.34 with NFC_003 to NFC_006 at 908 to 911.
        /// </summary>
        [Description("TD 8.3.34 TEST_PTX_CPX_NEG_S10_ACK_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_34_TEST_PTX_CPX_NEG_S10_ACK_001 = 974,
        /// <summary>
        /// Holds 975, the only 8.3.20 member.
        /// </summary>
        [Description("TD 8.3.20 TEST_PTX_CPX_NEG_S08_RCS_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_20_TEST_PTX_CPX_NEG_S08_RCS_001 = 975,
        /// <summary>
        /// Holds 976, the only 8.3.8 member.
        /// </summary>
        [Description("TD 8.3.8 TEST_PTX_CPX_NEG_S07_RPR_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_8_TEST_PTX_CPX_NEG_S07_RPR_001 = 976,
        /// <summary>
        /// The second and third Test_25b parts of 10.2.2 hold 977 and 978, while the first part
        /// holds 830.
        /// </summary>
        [Description("TD 10.2.2 Test_25b_Second_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_2_Test_25b_Second_Part = 977,
        /// <summary>
        /// Holds 978.
        /// </summary>
        [Description("TD 10.2.2 Test_25b_Third_Part")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_2_Test_25b_Third_Part = 978,
        /// <summary>
        /// Sections 10.1.4 and 10.1.5 hold 979 and 980, outside the 807 to 819 span of the other
        /// 10.1.x members.
        /// </summary>
        [Description("TD 10.1.4 MP_TX_FOD_BEFORE_POWER_FO_PRESENT_TC1a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_1_4_MP_TX_FOD_BEFORE_POWER_FO_PRESENT_TC1a = 979,
        /// <summary>
        /// Holds 980.
        /// </summary>
        [Description("TD 10.1.5 MP_TX_FOD_BEFORE_POWER_FO_PRESENT_TC2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_1_5_MP_TX_FOD_BEFORE_POWER_FO_PRESENT_TC2 = 980,
        /// <summary>
        /// Holds 981, the only 8.2.19 member.
        /// </summary>
        [Description("TD 8.2.19 TEST_PTX_CPX_CFG_S06_EPX_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_19_TEST_PTX_CPX_CFG_S06_EPX_001 = 981,
        /// <summary>
        /// ILL_010 of 8.2.8 holds 982, while ILL_009 and ILL_011 hold 399 and 401.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_010")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_010 = 982,
        /// <summary>
        /// Sections 8.4.37 and 8.4.38 hold 983 and 984, above the 8.4.39 member at 768.
        /// </summary>
        [Description("TD 8.4.37 TEST_PTX_CPX_POW_S15_ADC_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_37_TEST_PTX_CPX_POW_S15_ADC_001 = 983,
        /// <summary>
        /// Holds 984.
        /// </summary>
        [Description("TD 8.4.38 TEST_PTX_CPX_POW_S15_ADT_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_38_TEST_PTX_CPX_POW_S15_ADT_001 = 984,
        /// <summary>
        /// GPX_005 of section 8.3.19 holds 985, above GPX_004 at 566.
        /// </summary>
        [Description("TD 8.3.19 TEST_PTX_CPX_NEG_S08_GPX_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_19_TEST_PTX_CPX_NEG_S08_GPX_005 = 985,
        /// <summary>
        /// ILL_018 to ILL_021 of 8.2.8 take 986 to 989, between ILL_013 at 403 and ILL_022 at 412
        /// by case number only.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_018")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_018 = 986,
        /// <summary>
        /// Holds 987.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_019")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_019 = 987,
        /// <summary>
        /// Holds 988.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_020")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_020 = 988,
        /// <summary>
        /// Holds 989.
        /// </summary>
        [Description("TD 8.2.8 TEST_PTX_CPX_CFG_S04_ILL_021")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_021 = 989,
        /// <summary>
        /// EPT_000 holds 990, above EPT_001 to EPT_003 at 964 to 966.
        /// </summary>
        [Description("TD 8.1.1 TEST_PTX_CPX_PNG_S01_EPT_000")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_000 = 990,
        /// <summary>
        /// ILL_016 of 8.1.2 holds 991, while ILL_015 and ILL_017 hold 245 and 247.
        /// </summary>
        [Description("TD 8.1.2 TEST_PTX_CPX_PNG_S01_ILL_016")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_016 = 991,
        [Description("TD 5.4.3.3 FOD_before_power_transfer_MP_TX_FOD_BEFOREPOWER_FOD")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_3_3_FOD_before_power_transfer_MP_TX_FOD_BEFOREPOWER_FOD = 992,
        /// <summary>
        /// Holds 993 with profile BPP_EPP_EPP5, unlike Test_23d_EPP at 96, which is EPP_Only.
        /// </summary>
        [Description("TD 5.4.1 Test_23d")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_1_Test_23d = 993,
        /// <summary>
        /// Holds 994.
        /// </summary>
        [Description("TD 5.4.1 Test_23e")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_1_Test_23e = 994,
        /// <summary>
        /// Holds 995, the title member of 5.4.1, above that section's cases at 93 to 102.
        /// </summary>
        [Description("TD 5.4.1 Guaranteed_power")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_1_Guaranteed_power = 995,
        /// <summary>
        /// Section 10.1.12 holds 996, between 10.1.11 at 816 and 10.1.13 at 818 by section only.
        /// </summary>
        [Description("TD 10.1.12 MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC2a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_1_12_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC2a = 996,
        /// <summary>
        /// EPT_008 to EPT_011 of 8.4.44 take 997 to 1000, above EPT_013 at 783.
        /// </summary>
        [Description("TD 8.4.44 TEST_PTX_CPX_POW_SXF_EPT_008")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_008 = 997,
        /// <summary>
        /// Holds 998.
        /// </summary>
        [Description("TD 8.4.44 TEST_PTX_CPX_POW_SXF_EPT_009")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_009 = 998,
        /// <summary>
        /// Holds 999.
        /// </summary>
        [Description("TD 8.4.44 TEST_PTX_CPX_POW_SXF_EPT_010")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_010 = 999,
        /// <summary>
        /// Holds 1000.
        /// </summary>
        [Description("TD 8.4.44 TEST_PTX_CPX_POW_SXF_EPT_011")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_011 = 1000,
        /// <summary>
        /// The 6.2.18 and 6.2.19 OVP members take 1001 and 1002 with profile BPP_EPP_EPP5, while
        /// the 6.2.21 OVP member at 207 is EPP_Only.
        /// </summary>
        [Description("TD 6.2.18 PTX_POW_OVP_BPP_Maximum_Power")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_2_18_PTX_POW_OVP_BPP_Maximum_Power = 1001,
        /// <summary>
        /// Holds 1002.
        /// </summary>
        [Description("TD 6.2.19 PTX_POW_OVP_EPP_Maximum_Power")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_6_2_19_PTX_POW_OVP_EPP_Maximum_Power = 1002,
        [Description("TD 5.3.2.4 Test6")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_2_4_Test6 = 1003,
        /// <summary>
        /// Holds 1004. Test8a to Test8c of the same section hold 28 to 30.
        /// </summary>
        [Description("TD 5.3.3.1 Test8d")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_3_1_Test8d = 1004,
        /// <summary>
        /// SQX_008 to SQX_010 take 1005 to 1007, outside the 509 to 554 span of the other 8.3.9
        /// members.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_008")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_008 = 1005,
        /// <summary>
        /// Holds 1006.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_009")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_009 = 1006,
        /// <summary>
        /// Holds 1007.
        /// </summary>
        [Description("TD 8.3.9 TEST_PTX_CPX_NEG_S07_SQX_010")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_010 = 1007,
        /// <summary>
        /// Holds 1008, while MOD_MP_TC1 and TC3 of 10.2.3 hold 851 and 853.
        /// </summary>
        [Description("TD 10.2.3 MP_TX_PREF_MOD_MP_TC2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_3_MP_TX_PREF_MOD_MP_TC2 = 1008,
        /// <summary>
        /// ILL_005 and ILL_006 of 8.4.5 hold 1009 and 1010, while ILL_004 and ILL_007 hold 663 and
        /// 666.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_005")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_005 = 1009,
        /// <summary>
        /// Holds 1010.
        /// </summary>
        [Description("TD 8.4.5 TEST_PTX_CPX_POW_S11_ILL_006")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_006 = 1010,
        /// <summary>
        /// ADT_008 and ADT_009 of 8.4.24 hold 1011 and 1012.
        /// </summary>
        [Description("TD 8.4.24 TEST_PTX_CPX_POW_S13_ADT_008")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_008 = 1011,
        /// <summary>
        /// Holds 1012.
        /// </summary>
        [Description("TD 8.4.24 TEST_PTX_CPX_POW_S13_ADT_009")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_009 = 1012,
        /// <summary>
        /// Holds 1013, above the TC3 member of the same test at 56.
        /// </summary>
        [Description("TD 5.3.4.3 Test_MP_TX_SYSCTRL_NEG_RMPOW_TC2")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_4_3_Test_MP_TX_SYSCTRL_NEG_RMPOW_TC2 = 1013,
        [Description("TD 5.3.4.5 Test_MP_TX_SYSCTRL_NEG_WPID_TC4")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_4_5_Test_MP_TX_SYSCTRL_NEG_WPID_TC4 = 1014,
        /// <summary>
        /// Holds 1015.
        /// </summary>
        [Description("TD 5.3.4.5 Test_MP_TX_SYSCTRL_NEG_WPID_TC5")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_4_5_Test_MP_TX_SYSCTRL_NEG_WPID_TC5 = 1015,
        /// <summary>
        /// ILL_015 and ILL_022 of 8.3.5 hold 1016 and 1017.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_015")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_015 = 1016,
        /// <summary>
        /// Holds 1017.
        /// </summary>
        [Description("TD 8.3.5 TEST_PTX_CPX_NEG_S07_ILL_022")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_022 = 1017,
        /// <summary>
        /// ILL_009 to ILL_011 of 8.2.2 take 1018 to 1020, while ILL_008 holds 1026.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_009")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_009 = 1018,
        /// <summary>
        /// Holds 1019.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_010")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_010 = 1019,
        /// <summary>
        /// Holds 1020.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_011")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_011 = 1020,
        /// <summary>
        /// Holds 1021, the user-interface member of 5.4.4; Test_26 of that section holds 153.
        /// </summary>
        [Description("TD 5.4.4 User_interface_object_placed")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_4_User_interface_object_placed = 1021,
        [Description("TD 5.3.2.1 Digital_Ping_Power_Signal_characteristics")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_2_1_Digital_Ping_Power_Signal_characteristics = 1022,
        /// <summary>
        /// Holds 1023, the TC2b case beside TC1b and TC2 at 81 and 82.
        /// </summary>
        [Description("TD 5.3.5.4 Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2b")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_4_Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2b = 1023,
        /// <summary>
        /// Holds 1024, while Test_20b of the same section holds 78.
        /// </summary>
        [Description("TD 5.3.5.4 Test_20a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_3_5_4_Test_20a = 1024,
        /// <summary>
        /// Holds 1025, in section 5.2.1 with the members at 2 and 1030.
        /// </summary>
        [Description("TD 5.2.1 Thermal_Performance_of_5W")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_2_1_Thermal_Performance_of_5W = 1025,
        /// <summary>
        /// ILL_008 of 8.2.2 holds 1026, above ILL_009 to ILL_011 at 1018 to 1020.
        /// </summary>
        [Description("TD 8.2.2 TEST_PTX_CPX_CFG_S02_ILL_008")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_008 = 1026,
        /// <summary>
        /// Holds 1027, the only 8.3.25 member.
        /// </summary>
        [Description("TD 8.3.25 TEST_PTX_CPX_NEG_S08_SRP_007")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_3_25_TEST_PTX_CPX_NEG_S08_SRP_007 = 1027,
        /// <summary>
        /// Holds 1028, the only 8.4.36 member.
        /// </summary>
        [Description("TD 8.4.36 TEST_PTX_CPX_POW_S14_ACK_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_36_TEST_PTX_CPX_POW_S14_ACK_001 = 1028,
        /// <summary>
        /// RST_002 of 8.1.6 holds 1029, while RST_001 holds 281.
        /// </summary>
        [Description("TD 8.1.6 TEST_PTX_CPX_PNG_SXF_RST_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_1_6_TEST_PTX_CPX_PNG_SXF_RST_002 = 1029,
        /// <summary>
        /// Holds 1030, a third member of section 5.2.1.
        /// </summary>
        [Description("TD 5.2.1 Test_1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_2_1_Test_1 = 1030,
        /// <summary>
        /// The user-interface members of 5.4.5 to 5.4.7 take 1031 to 1033; their Test_27 to Test_29
        /// siblings hold 155, 157 and 159.
        /// </summary>
        [Description("TD 5.4.5 User_interface_transfer_in_progress")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_5_User_interface_transfer_in_progress = 1031,
        /// <summary>
        /// Holds 1032.
        /// </summary>
        [Description("TD 5.4.6 User_interface_transfer_complete")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_6_User_interface_transfer_complete = 1032,
        /// <summary>
        /// Holds 1033.
        /// </summary>
        [Description("TD 5.4.7 User_interface_fault")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_5_4_7_User_interface_fault = 1033,
        /// <summary>
        /// Sections 8.4.21 and 8.4.22 hold 1034 and 1035.
        /// </summary>
        [Description("TD 8.4.21 TEST_PTX_CPX_POW_S12_PCH_001")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_21_TEST_PTX_CPX_POW_S12_PCH_001 = 1034,
        /// <summary>
        /// Holds 1035.
        /// </summary>
        [Description("TD 8.4.22 TEST_PTX_CPX_POW_S12_PCH_002")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_8_4_22_TEST_PTX_CPX_POW_S12_PCH_002 = 1035,
        /// <summary>
        /// Section 10.1.1 holds 1036, far above 10.1.2 at 807.
        /// </summary>
        [Description("TD 10.1.1 MP_TX_FOD_BEFORE_POWER_FO_ABSCENT_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_1_1_MP_TX_FOD_BEFORE_POWER_FO_ABSCENT_TC1 = 1036,
        /// <summary>
        /// Section 10.1.6 holds 1037.
        /// </summary>
        [Description("TD 10.1.6 MP_TX_FOD_BEFORE_POWER_FO_PRESENT_TC2a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_1_6_MP_TX_FOD_BEFORE_POWER_FO_PRESENT_TC2a = 1037,
        /// <summary>
        /// Holds 1038, while MOD_MP_TC1a and TC3a of 10.2.4 hold 863 and 865.
        /// </summary>
        [Description("TD 10.2.4 MP_TX_PREF_MOD_MP_TC2a")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_2_4_MP_TX_PREF_MOD_MP_TC2a = 1038,
        /// <summary>
        /// Holds 1039, the highest value in the enum. Its text starts with "TD 10.10", which also
        /// begins with "TD 10.1", so a prefix search for 10.1 matches it too.
        /// </summary>
        [Description("TD 10.10 Thermal_Check_TX_POW_TEMP_TC1")]
        [DefaultValue(SupportedPowerProfile.BPP_EPP_EPP5)]
        TD_10_10_Thermal_Check_TX_POW_TEMP_TC1 = 1039,
    }
}
