/*
 * Numeric codes for tester settings and test case selection: an acquisition mode and a long-valued
 * set of test case codes, most of them built by packing bytes.
 */
namespace QiDataModel
{
    public enum AcqMode : int
    {
        SAMPLE_RTIME = 0,
        PEAK_DETECT = 1,
        HIGH_RES = 2,
    }

    /// <summary>
    /// Most values pack a leading byte shifted left by 8 with a low byte, e.g. EPT_CC = 2 &lt;&lt;
    /// 8 | 1 = 0x201 = 513; the type is long because the widest values need up to eight bytes.
    /// </summary>
    public enum AdditionalTestcasesEnum_V_1_3 : long
    {
        /// <summary>
        /// 1 &lt;&lt; 9 equals 2 &lt;&lt; 8, so EPT_NULL is 0x200: the same leading byte as the
        /// EPT_ values below, with a low byte of 0.
        /// </summary>
        EPT_NULL = 1 << 9,
        EPT_CC = 2 << 8 | 1,
        EPT_IF = 2 << 8 | 2,
        EPT_OT = 2 << 8 | 3,
        EPT_OV = 2 << 8 | 4,
        EPT_OC = 2 << 8 | 5,
        EPT_BF = 2 << 8 | 6,
        EPT_NR = 2 << 8 | 8,
        EPT_AN = 2 << 8 | 10,
        EPT_RST = 2 << 8 | 11,
        EPT_REP = 2 << 8 | 12,
        EPT_NFC = 2 << 8 | 13,
        EPT_PTX_NFC = 2 << 8 | 14,
        EPT_RANDOM = 2 << 8 | 15,

        //QI2.2 Error Cases for CM,PM and MP
        Illegal_CE = 3 << 8 | 100,
        Illegal_RP8 = 4 << 8 | 99,
        Illegal_CHS = 5 << 8 | 82,
        Illegal_PCH = 6 << 8 | 10,
        Illegal_GRQ_CAP = 7 << 8 | 49,
        Illegal_NEGO = 9 << 8,
        Illegal_DSR_ACK = 21 << 8 | 255,
        Illegal_ADT_1e = 22 << 8 | 34,
        Illegal_ADT_1o = 23 << 8 | 17,
        Illegal_PROP_1e = 24 << 8 | 34,
        Illegal_PROP_1o = 25 << 8 | 17,

        /// <summary>
        /// From here the values are written in hex and grow by one byte per group: 0x20010C has
        /// three bytes, 0x31007463 four, and so on up to eight for Illegal_ID.
        /// </summary>
        Illegal_SRQ_GP = 0x20010C,
        Illegal_FOD_QF = 0x220039,
        Illegal_ADC_AUTH = 0x251010,
        Illegal_ADT_2e = 0x262244,
        Illegal_ADT_2o = 0x271133,
        Illegal_PROP_2e = 0x282244,
        Illegal_PROP_2o = 0x291133,

        Illegal_RP = 0x31007463,
        Illegal_ADT_3e = 0x36224466,
        Illegal_ADT_3o = 0x37113355,
        Illegal_PROP_3 = 0x38113355,

        Illegal_ADT_4e = 0x4622446688,
        Illegal_ADT_4o = 0x4711335577,
        Illegal_PROP_4 = 0x4822446688,

        Illegal_CFG_BP = 0x510A00002400,
        Illegal_WPID_HI = 0x54238EA153C6,
        Illegal_WPID_LO = 0x55238EA153C6,
        Illegal_ADT_5e = 0x562244668822,
        Illegal_ADT_5o = 0x571133557799,
        Illegal_PROP_5 = 0x581122334455,

        Illegal_ADT_6e = 0x66224466882244,
        Illegal_ADT_6o = 0x67113355779911,
        Illegal_PROP_6 = 0x68112233445566,

        /// <summary>
        /// 0x7113010E11223344 has a leading byte below 0x80, so it still fits a signed long as a
        /// positive value.
        /// </summary>
        Illegal_ID = 0x7113010E11223344,
        Illegal_ADT_7e = 0x7622446688224466,
        Illegal_ADT_7o = 0x7711335577991133,
        Illegal_PROP_7 = 0x7811223344556677,

        //QI2.2 Error Cases for PM
        Illegal_SIG = 1 << 8 | 226,
        Illegal_SRQ_RPR = 0x200277,
        ADC = 37,
        ADC_END = 32 << 8,//01 << 13 (xAFU_STAT<AC_Fault_BP-HB>)
        ADC_AUTH = 0x201020,//01 << 21 (xAFU_STAT<AC_Fault_QF>)
        ADC_RST = 0x202800,
        ADC_PROP = 37 << 8 | 16,
        Illegal_FOD_RF = 34 << 8 | 1,


        //PM 
        CHS = 5,
        GRQ = 7,
        SRQ = 32,
        FOD = 34,
        /// <summary>
        /// 84 is 0x54 and 85 is 0x55, the leading bytes of Illegal_WPID_HI and Illegal_WPID_LO;
        /// likewise CHS = 5 leads Illegal_CHS = 5 &lt;&lt; 8 | 82.
        /// </summary>
        WPID_HI = 84,
        WPID_LO = 85,
        XID = 129,
        PROP_8 = 132,
        PROP_12 = 164,
        PROP_16 = 196,
        PROP_20 = 226,
        Reserved1 = 228, //used for next testcase
        Reserved2 = 229, //used for next testcase        
        Reserved3 = 230, //used as dummy packet
        Reserved4 = 231, //used as dummy packet
        Reserved5 = 232, //For T20 resp to opcode as fs

        //Above 32 Opcodes are employed specifically for BCH_PANEL Testcases
        //Below Opcodes are employed for MSG SignalStrengths Testcases
        RP = 49,
        ADT_1e = 22,
        DSR = 21
    }
}
