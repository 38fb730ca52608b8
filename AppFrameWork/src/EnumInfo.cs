/*
 * Declares the application's shared enumerations and one delegate type, UpdateStatus, which takes
 * a StatusObject and returns nothing. The using directive brings in DescriptionAttribute, which
 * many members carry so that a display text can differ from the identifier. Numbering follows
 * several patterns. Some enums count up from zero in declaration order. Others jump to explicit
 * values partway through, so that later unnumbered members continue from the jump. Modulation,
 * LicenseLock, K and SYNC instead pack bits or two small numbers into one value. Because enum
 * members compare and convert by their numbers, inserting or reordering members changes the
 * meaning of any value already held as an integer.
 */
using System.ComponentModel;

namespace AppFrameWork
{
    /// <summary>
    /// Mode_0 is 0, so a default RP_Mode is Mode_0. The numbers 1 to 3 belong to no member and can
    /// only appear through a cast from an integer.
    /// </summary>
    public enum RP_Mode
    {
        [Description("Mode 0")]
        Mode_0,
        /// <summary>
        /// Set to 4 so the number matches the mode it names, which means NONE takes 5
        /// automatically.
        /// </summary>
        [Description("Mode 4")]
        Mode_4 = 4,
        /// <summary>
        /// NONE has no written value, so it takes Mode_4 plus one. Changing Mode_4 to another
        /// number moves NONE with it.
        /// </summary>
        NONE
    }

    /// <summary>
    /// QI_Cert is 0 and All_Cert is 1, so a default MoiCertification is QI_Cert. Each member
    /// carries display text through its Description attribute.
    /// </summary>
    public enum MoiCertification
    {
        [Description("QI Certification")]
        QI_Cert,
        [Description("All Supported Certifications")]
        All_Cert
    }
    /// <summary>
    /// This enum contains all the parameters which would appear in the properties control
    /// </summary>
    public enum PropertyItem
    {
        /// <summary>
        /// From CS_LicenseList onward, members take implicit values 0 to 59 in declaration order,
        /// ending at BPP_124. The CS_, RG_, TC_ and other prefixes have no effect on the numbers.
        /// </summary>
        CS_LicenseList,
        CS_C3IpAddress,
        CS_C3PortNumber,
        CS_TesterStatus,
        CS_FirmwareVersion,
        CS_SerialNumber,
        CS_IPConfigType,
        CS_IPAddressHistory,
        RG_ReportSaveLocation,
        RG_Manufacturer,
        RG_Model_Number,
        RG_Serial_Number,
        RG_Test_Lab,
        RG_Test_Engineer,
        RG_Remarks,
        RG_LabLocation,
        RG_LabManager,
        RG_Lab_PhNo,
        RG_Lab_Email,
        TC_QI_Configuration,
        TC_MOI_Certification,
        P_TemperatureValues,
        C3_CalibrationData,
        C3TesterStatus,
        C3_CalibrationDueData,
        SOURCETYPE,
        LANE0_FILE,
        CC_LINE_CHANNEL,
        REPORT_DUT_MANUFACTURER,
        REPORT_DUT_MODEL_NUM,
        REPORT_DUT_SERIAL_NUM,
        REPORT_TEST_LAB,
        REPORT_TEST_ENGINEER,
        REPORT_TEST_REMARKS,
        UUT_TYPE,
        PROP_NOISEFLOOR_SELECTION,
        PROP_NOISEFLOOR_VALUE,
        ETHERNET_BUFFER_SIZE,
        DEBUG_LOG_READ_COMMAND,
        DEBUG_LOG_WRITE_COMMAND,
        DEBUG_LOG_RAW_LSADC_DATA,
        DEBUG_LOG_READ_COMMAND_QIPACKETS,
        COIL_Subsample,
        RECTIFIED_Subsample,
        DEBUG_LOG_RTDM_DATA_COIL,
        DEBUG_LOG_RTDM_DATA_RECT,
        IsValidCalibrationData,
        DEBUG_RTDM_SELFDIAGNOSIS,
        DEBUG_LOG_RTDM_DATA,
        DEBUG_LOG_CC_LINE_DATA,
        WRITE_TIME_DELAY,
        READ_TIME_DELAY,
        STREAM_BUFFER_SIZE,
        /// <summary>
        /// DUT_SerialNumber is 53. It is a different value from CS_SerialNumber (5),
        /// RG_Serial_Number (11), REPORT_DUT_SERIAL_NUM (30) and SERIAL_NO (193), so similar names
        /// never compare equal.
        /// </summary>
        DUT_SerialNumber,
        CUSTOM_MODE_ENABLE,
        ELoadFW_Version,
        DEBUG_PLOT_DATA_TO_BROWSER,
        DEBUG_SIGNALSTRENGTH_VALUE,
        DISABLE_POPUP,
        BPP_124,
        //Test options
        Enable_Load_CC_Mode,
        FOD_RPP_Disable,
        FOD_RPP_Start,
        FOD_RPP_Start_Positive_Negative,
        FOD_RPP_Stop,
        FOD_RPP_Stop_Positive_Negative,
        Enable_CustomMode_Retry,
        Enable_Masked_Packets,
        Enable_Delta_P,
        Enable_LoadinPTphase,
        Skip_Validation,
        InvalidTimeStampLogCompleteData,
        Enable_LossTable,
        Enable_Maximum_Power,
        Enable_Guaranteed_Power,
        Enable_AuthenticationMsg_Log,
        Enable_Calibration_Assertions,
        Enable_UnitTest_Data,
        /// <summary>
        /// Disable_CalibrationPhase_Timeout works out to 78, just below the explicit
        /// _performPowerOnReset = 79. One more unnumbered member anywhere above would push it to
        /// 79. C# accepts duplicate enum values without any error, so that clash would pass
        /// silently.
        /// </summary>
        Disable_CalibrationPhase_Timeout,
        /// <summary>
        /// From here every member has a written number, so these values do not move when members
        /// are added above. The run is contiguous from 79 up to QI_Config_Packet at 172.
        /// </summary>
        _performPowerOnReset = 79,
        Abort_Coil_Check = 80,
        Alt_PRMC = 81,
        Back_2_Ping_even_during_report = 82,
        BROKEN_LOAD2 = 83,
        BSUTName = 84,
        C2_Calibration = 85,
        C2_Calibrationdate = 86,
        C2_EloadFWVersion = 87,
        C2_FWVersion = 88,
        C2_HWIP = 89,
        C2_HWLicense = 90,
        C2_HWPort = 91,
        C2_HWStatus = 92,
        C2_NextCalibrationDate = 93,
        C2_Serial = 94,
        C2_TransmitterType = 95,
        C2_Version = 96,
        CalibrationDate = 97,
        ChangeLoadAsPerTestCase = 98,
        Coil_Stability = 99,
        Config_On_Null_Ramp = 100,
        DebugMode = 101,
        /// <summary>
        /// Disable_Calibration_Timeout (102) and Disable_CalibrationPhase_Timeout (78) are separate
        /// members and compare unequal despite their similar names.
        /// </summary>
        Disable_Calibration_Timeout = 102,
        DUT_DE_EN = 103,
        DutId = 104,
        DUTModelNo = 105,
        DynamicItem_60 = 106,
        Eload_calib_validity = 107,
        Eload_last_calib = 108,
        EloadCalibrationDate = 109,
        EloadCalibrationExpDate = 110,
        EloadFirmwareVersion = 111,
        ELoadSerialNumber = 112,
        EloadSN = 113,
        Email = 114,
        ENABLEPREQI15POWERSOURCE_IP1ET = 115,
        ExecutionLogFile = 116,
        Exlude_Non_main_coil = 117,
        Extended_Status = 118,
        FMTolerance = 119,
        FOD_test_enable = 120,
        FODLoadControl = 121,
        FODTC_AbortTestCases = 122,
        FODTestCaseLoad = 123,
        fodtestonliavailable = 124,
        FPOD = 125,
        Full_Load = 126,
        Full_Load_FOD_Resina = 127,
        Full_Ramp_30msPing = 128,
        Full_Ramp_Normal_MOI = 129,
        FullLoadResistance = 130,
        Holder_FSKEloadFirmwareVersion = 131,
        Images = 132,
        Initial_Coil = 133,
        /// <summary>
        /// IP_CONFIG_TYPE (134) and CS_IPConfigType (6) are distinct values. Code holding one will
        /// not match the other.
        /// </summary>
        IP_CONFIG_TYPE = 134,
        IS_EPP10 = 135,
        IsBRIVATRADoorOpen = 136,
        IsCalibScriptLoad = 137,
        IsFODLoadVariable = 138,
        IsFODSCSTest = 139,
        IsMultipleFODTempRunsEnabled = 140,
        IsStreamerEnabled = 141,
        IsThermoMUXConnected = 142,
        Kp_Ppp_Coil = 143,
        LaboratoryLocation = 144,
        LaboratoryManager = 145,
        LabSkuEnable = 146,
        Load_Handle_Enabled = 147,
        Location = 148,
        Long_FOD_End = 149,
        MaILIDMOI = 150,
        MANUFACTURE_NAME = 151,
        MODEL_NO = 152,
        Offsetvalue = 153,
        ON_CLICK_ON_DEBUG_LOG_TAB = 154,
        ON_CLICK_ON_REPORT_TAB = 155,
        ON_CLICK_ON_RUN = 156,
        ON_CLICK_ON_TEST_SELECT_TAB = 157,
        OnChkRun = 158,
        OnChkTestPage = 159,
        PCS_4W_01 = 160,
        PCS_4W_WA = 161,
        PhoneNumber = 162,
        Ping_Interval = 163,
        PLL_Calibration = 164,
        PMCF = 165,
        Power_limited_30w = 166,
        PROP_OFFLINE_MODE = 167,
        PropertyTab = 168,
        Qi14_Min_Current = 169,
        QI_APPSETTING_Hivalue = 170,
        QI_APPSETTING_IsForcedHivalueEnabled = 171,
        QI_Config_Packet = 172,
        /// <summary>
        /// The numbering skips from 172 to 175 and then skips 176, 178 and 180, so 173, 174, 176,
        /// 178 and 180 belong to no member. PropertyItem.QIAppMode is a member of this enum and has
        /// no numeric link to the QIAppMode enum type declared below.
        /// </summary>
        QIAppMode = 175,
        QIConfigurationData = 177,
        QiControllerBFW_Version = 179,
        QIThermoMuxCal = 181,
        RadioButton_NoFODTestNeededforBSUT = 182,
        Remarks = 183,
        REMARKS_DETAIL = 184,
        renarkMOI = 185,
        Retained_Ping = 186,
        ReturnToHomeScreen = 187,
        RGC_SYSTEM_CONFIG = 188,
        /// <summary>
        /// PropertyItem.RP_Mode (189) is a member, not the RP_Mode enum type. Outside this enum the
        /// bare name RP_Mode means the type, so the member always needs the PropertyItem prefix.
        /// </summary>
        RP_Mode = 189,
        SELECTED_CERTIFICATION = 190,
        SELECTED_THERMOCOUPLE = 191,
        SelectTestConditionsTab = 192,
        SERIAL_NO = 193,
        SIGNAL_SOURCE_CHANNELNO = 194,
        SIGNAL_SOURCE_FILE_NAME = 195,
        SIGNAL_SOURCE_TYPE = 196,
        Stepper = 197,
        STOP = 198,
        T_CheckBRIVATRASheild = 199,
        Technician_Location = 200,
        TechnicianName = 201,
        Test_Case_1037 = 202,
        TEST_LAB_DETAIL = 203,
        TestCaseFODCondition = 204,
        testenggMOI = 205,
        TESTENGINEER_NAME = 206,
        TesterSNCheck = 207,
        TestLabManager = 208,
        Testlaboratory = 209,
        TestLaboRATORYLoCATIONMOI = 210,
        TestLaboRATORYMANAGERMOI = 211,
        TestLaboRATORYNameMOI = 212,
        ThermoMux = 213,
        Ultra_Fast_Apping_Mode = 214,
        Use_FST_KP = 215,
        Wait_time = 216,
        /// <summary>
        /// TCPActiveclients = 217 is the highest value. An unnumbered member appended after it
        /// would become 218.
        /// </summary>
        TCPActiveclients = 217
    }

    /// <summary>
    /// This enum contains different types of properties which has to be defined for each parameter
    /// </summary>
    public enum PropertyType
    {
        /// <summary>
        /// INT is 0, so a default PropertyType is INT. The other kinds follow as 1 to 8, ending
        /// with CONTROL. ResultsTableField also has an INT member, but there it is 2, so the two
        /// cannot be swapped by cast.
        /// </summary>
        INT,
        BOOL,
        DOUBLE,
        FLOAT,
        STRING,
        OBJECT,
        DIRECTORY_PATH,
        FILE_PATH,
        CONTROL
    }
    /// <summary>
    /// This enum contains the valid types of QI and authentication spec versions
    /// </summary>
    public enum QiSpecVersion
    {
        /// <summary>
        /// These numbers are explicit codes, so keep them as they are when adding versions.
        /// </summary>
        [Description("V_1.2.4")]
        V_1_2_4 = 0x02,
        /// <summary>
        /// V_1_3 is 3 and Authentication is 6. The numbers 0, 1, 4 and 5 belong to no member, so a
        /// default QiSpecVersion, which is 0, matches none of the three.
        /// </summary>
        [Description("V_1.3")]
        V_1_3 = 0x03,
        [Description("Authentication")]
        Authentication = 0x06
    }

    /// <summary>
    /// Values 0 to 22 are implicit, and each of those members carries a Description. NONE follows
    /// as 23 without one. The members from LPP onward are numbered explicitly from 24 to 65 with no
    /// gaps.
    /// </summary>
    public enum QIAppMode
    {
        /// <summary>
        /// Has an empty description, so it shows as a blank entry wherever the description is
        /// displayed.
        /// </summary>
        [Description("")]
        PROTOCOL_DECODE,
        /// <summary>
        /// QIAppMode.V_1_2_4 is 1, while QiSpecVersion.V_1_2_4 is 0x02. A numeric cast from
        /// QiSpecVersion therefore lands on QIAppMode.V_1_3, which is 2, so converting between the
        /// two by name keeps them aligned.
        /// </summary>
        [Description("V_1.2.4")]
        V_1_2_4,
        [Description("V_1.3")]
        V_1_3,
        /// <summary>
        /// BPP_V1_2_4, EPP_V1_2_4 and BPP_and_EPP_V1_2_4 are 3, 4 and 5. They sit directly after
        /// the two version entries at 1 and 2.
        /// </summary>
        [Description("BPP Only V1.2.4")]
        BPP_V1_2_4,
        [Description("EPP Only V1.2.4")]
        EPP_V1_2_4,
        [Description("BPP and EPP V1.2.4")]
        BPP_and_EPP_V1_2_4,
        /// <summary>
        /// The V1.3 variants run from BPP_V1_3 = 6 to BPP_EPP_EPP5_V1_3 = 12, in the order BPP,
        /// EPP, BPP and EPP, BPP and EPP-5, EPP and EPP-5, EPP-5, and all three.
        /// </summary>
        [Description("BPP Only V1.3")]
        BPP_V1_3,
        [Description("EPP Only V1.3")]
        EPP_V1_3,
        [Description("BPP and EPP V1.3")]
        BPP_and_EPP_V1_3,
        [Description("BPP and EPP-5 V1.3")]
        BPP_and_EPP5_V1_3,
        [Description("EPP and EPP-5 V1.3")]
        EPP_and_EPP5_V1_3,
        [Description("EPP-5 Only V1.3")]
        EPP5_V1_3,
        [Description("BPP EPP and EPP-5 V1.3")]
        BPP_EPP_EPP5_V1_3,
        /// <summary>
        /// V_1_3_3 is 13 and the next two members are 14 and 15. The V1.3.3 variants then take 16
        /// to 22 in the same order as the V1.3 variants at 6 to 12, an offset of ten. For example,
        /// EPP_V1_3 is 7 and EPP_V1_3_3 is 17.
        /// </summary>
        [Description("V_1.3.3")]
        V_1_3_3,
        [Description("Quavilor PPDE V1.1")]
        Quavilor_PPDE,
        [Description("Quavilor PPDE V2.0")]
        Quavilor_PPDE_2_0,
        [Description("BPP Only V1.3.3")]
        BPP_V1_3_3,
        [Description("EPP Only V1.3.3")]
        EPP_V1_3_3,
        [Description("BPP and EPP V1.3.3")]
        BPP_and_EPP_V1_3_3,
        [Description("BPP and EPP-5 V1.3.3")]
        BPP_and_EPP5_V1_3_3,
        [Description("EPP and EPP-5 V1.3.3")]
        EPP_and_EPP5_V1_3_3,
        [Description("EPP-5 Only V1.3.3")]
        EPP5_V1_3_3,
        [Description("BPP EPP and EPP-5 V1.3.3")]
        BPP_EPP_EPP5_V1_3_3,
        /// <summary>
        /// Keep NONE last, because adding a member before it changes its number.
        /// </summary>
        NONE,
        /// <summary>
        /// Members below keep the ranges RunSelectedTestCases routes on: LPP..EPP (V1.2.4 groups), BrivatraMoi..Brivatra_1_3_COMMON
        /// (V1.3 groups), Brivatra_Main_Resonance..Brivatra_Hight_freq_disturb (V1.3.3 groups). The five top-level certifications
        /// are the members 1, 2, 13, 14 and 15 above.
        /// </summary>
        LPP = 24,
        APP_MOI_CERTIFIED_MODE = 25,
        APP_MOI_1_2_4_PTRX_BEACON_MODE = 26,
        APP_ALL_V1_2_Only_1F_TX = 27,
        BPP = 28,
        EPP = 29,
        /// <summary>
        /// BrivatraMoi is 30 and Brivatra_1_3_COMMON is 38, so the second range named above spans
        /// 30 to 38. APP_MOI_CUSTOMIZED at 37 is inside it.
        /// </summary>
        BrivatraMoi = 30,
        APP_PTC_1_3_ALL_MODE = 31,
        APP_PTC_1_3_HEADLESS_MODE = 32,
        APP_CTS_V1_3_BPP = 33,
        APP_CTS_V1_3_EPP = 34,
        APP_CTS_V1_3_HEADLESS = 35,
        APP_CTS_V1_3_COMMON = 36,
        APP_MOI_CUSTOMIZED = 37,
        Brivatra_1_3_COMMON = 38,
        /// <summary>
        /// Brivatra_1_3_PPDE_MOI is 39. That lies after the range ending at 38 and before the range
        /// starting at 40, so a check on those ranges places it in neither.
        /// </summary>
        Brivatra_1_3_PPDE_MOI = 39,
        Brivatra_Main_Resonance = 40,
        APP_STATIC_LD_1_3_ALL_MODE = 41,
        APP_STATIC_LD_1_3_BPP = 42,
        APP_STATIC_LD_1_3_EPP = 43,
        APP_STATIC_LD_1_3_HEADLESS = 44,
        APP_STATIC_LD_1_3_COMMON = 45,
        /// <summary>
        /// Brivatra_Hight_freq_disturb at 46 closes the range that starts at 40. Author = 47 and
        /// every member up to 65 fall outside all three ranges listed above.
        /// </summary>
        Brivatra_Hight_freq_disturb = 46,
        Author = 47,
        CustomMode = 48,
        MOBILE_CHARGING = 49,
        Qi13Extended = 50,
        Qi15 = 51,
        QiHybridV1_3_3 = 52,
        QIModePD3_0 = 53,
        QiV1 = 54,
        TC10A1 = 55,
        TC11A1 = 56,
        TC12A1 = 57,
        TC3A1 = 58,
        TC6A1 = 59,
        TC7A1 = 60,
        TC8A1 = 61,
        WPC = 62,
        WPC_QI1_3 = 63,
        WPC_QI1_3_FEP20 = 64,
        WPC_QI_1_1_2_LOW_POWER = 65
    }



    /// <summary>
    /// This enum contains valid signal measurement channel names
    /// </summary>
    public enum MeasurementChannels
    {
        /// <summary>
        /// Coil_Voltage is 0, so a default MeasurementChannels value is Coil_Voltage, not NONE,
        /// which is 20. Code that needs an unset marker has to assign NONE itself.
        /// </summary>
        Coil_Voltage,
        Coil_Current,
        Rectified_Voltage_UP,
        Rectified_Current_UP,
        /// <summary>
        /// Numbers are assigned out of order and skip 4 and 5, so any new member needs an explicit
        /// value that does not reuse one already taken.
        /// </summary>
        Temperature_Channel1 = 11,
        /// <summary>
        /// Temperature_Channel2 is 12. The numbers 13 to 18 belong to no member, in addition to 4
        /// and 5.
        /// </summary>
        Temperature_Channel2 = 12,
        /// <summary>
        /// Numbers 6 to 10 cover the external inputs, which fall between the temperature channels
        /// above.
        /// </summary>
        Ext_Coil_Voltage_Plus = 6,
        Ext_Coil_Voltage_Minus = 7,
        Ext_Coil_Current = 8,
        Ext_Rectified_Voltage = 9,
        Ext_Rectified_Current = 10,
        /// <summary>
        /// TekScope is 19 and NONE is 20. From AC_Input_Current = 21 the values rise by one per
        /// line, with no gaps, up to WEST_SOUTH_TEMPERATURE = 498.
        /// </summary>
        TekScope = 19,
        NONE = 20,
        AC_Input_Current = 21,
        AC_Input_Voltage = 22,
        actvstim = 23,
        ADC_CH1_RX_VOLTAGE = 24,
        ADC_CH2_RX_CURRENT = 25,
        ADC_CH3_RX_TEMPERATURE = 26,
        ADC_CH4_TX_VOLTAGE = 27,
        ADC_ILOAD = 28,
        ADCTemp1 = 29,
        ADCTemp10 = 30,
        ADCTemp2 = 31,
        ADCTemp3 = 32,
        ADCTemp4 = 33,
        ADCTemp9 = 34,
        ADCURRENT = 35,
        ADPOWER = 36,
        AfterPowerRectifier = 37,
        AfterTprRectifier = 38,
        Alpha1 = 39,
        Alpha2 = 40,
        Alpha3 = 41,
        /// <summary>
        /// Amb_Temp, Ambient, AMBIENT_TEMP, AMBIENT_TEMP_INDICATION, Ambient_Temperature,
        /// Ambient_Temperature_Probe and AmbientThermistor are separate members numbered 42 to 48.
        /// Enum.Parse is case-sensitive unless ignoreCase is passed, so the exact spelling decides
        /// which one a text maps to.
        /// </summary>
        Amb_Temp = 42,
        Ambient = 43,
        AMBIENT_TEMP = 44,
        AMBIENT_TEMP_INDICATION = 45,
        Ambient_Temperature = 46,
        Ambient_Temperature_Probe = 47,
        AmbientThermistor = 48,
        AmbTempillCh1 = 49,
        AmbTempillCh2 = 50,
        ApproxRPPValue = 51,
        AsserMessages = 52,
        BeforeTprRectifier = 53,
        BlackBody_temperature = 54,
        BRIDGE_MEAS = 55,
        Bridge_Temperature = 56,
        BsPrimaryCoilCurrent = 57,
        BsPrimaryCoilVoltage = 58,
        BSU_I = 59,
        BSU_IOUT = 60,
        BSU_V = 61,
        BSU_VOUT = 62,
        BSU_VRECT = 63,
        BSUT_Internal_Temperature = 64,
        Casing_Temp = 65,
        CH1 = 66,
        Ch11 = 67,
        Ch12 = 68,
        CH1_I_IN = 69,
        CH2 = 70,
        CH2_V_RECT = 71,
        CH3 = 72,
        CH3_V_COIL = 73,
        CH4 = 74,
        CH4_I_COIL = 75,
        CH8_COIL_TEMP = 76,
        CH9_BSUT_TEMP = 77,
        CH_RTDS_1 = 78,
        CH_RTDS_2 = 79,
        ChA_Inp_Current_Rx = 80,
        ChAmbientTemp = 81,
        Chan_1_mA_EloadDeviceVout_VDC = 82,
        Chan_2_mA_EloadDeviceVout_VDC = 83,
        ChanneCpToDevice = 84,
        ChanneCpToTpr = 85,
        Channel0 = 86,
        Channel1 = 87,
        Channel11 = 88,
        Channel12 = 89,
        Channel2 = 90,
        Channel3 = 91,
        CHANNEL_13 = 92,
        CHANNEL_4 = 93,
        Channel_T1_Base_Plate = 94,
        Channel_T2_Top_Surface = 95,
        Channel_T3_Foam_Channel1 = 96,
        Channel_T4_Foam_Channel2 = 97,
        Channel_TL1 = 98,
        Channel_TL2 = 99,
        ChannelT1 = 100,
        ChannelT11 = 101,
        ChannelT12 = 102,
        ChannelT2 = 103,
        ChannelT3 = 104,
        ChannelT4 = 105,
        ChB_Inp_Voltage_Rx = 106,
        ChC_Out_Voltage_Tx = 107,
        ChCoilCurrent = 108,
        ChCoilTemp = 109,
        ChCoilVoltage = 110,
        ChD_Inp_Power_Tx = 111,
        ChFODTemp = 112,
        ChInput = 113,
        ChL_Ambient_Temp_1 = 114,
        ChM_FOD_Temp_1 = 115,
        Coil = 116,
        Coil_Power = 117,
        CoilADC = 118,
        CoilBridgeCurrent = 119,
        CoilC = 120,
        CoilInputPower = 121,
        CoilOutputPower = 122,
        CoilTemp = 123,
        CoilVoltMinus = 124,
        CoilVoltPlus = 125,
        CoilX = 126,
        CoilY = 127,
        CoilZ = 128,
        ColdPlateDevice = 129,
        ColdPlateTPR = 130,
        COMDPacketsCount = 131,
        Controller_Input_Power = 132,
        Cooling_Temp = 133,
        Current = 134,
        CURRENT_A = 135,
        Current_out = 136,
        DCRCLOAD_OHMS = 137,
        Delta_Id = 138,
        DetailedRsens = 139,
        DieTemp = 140,
        DM = 141,
        DP = 142,
        DpDtStream = 143,
        DutyCycle = 144,
        E_DcIn_mA = 145,
        E_DcIn_mV = 146,
        E_IntA_mA = 147,
        E_IntA_mV = 148,
        E_IntB_mA = 149,
        E_IntB_mV = 150,
        Eff = 151,
        Efficiency = 152,
        eForeignObject = 153,
        eIinMeasured = 154,
        eIoutMeasured = 155,
        Eload = 156,
        EloadLoadRegulation = 157,
        ePowerdissipation = 158,
        eVoutMeasured = 159,
        eVrectMeasured = 160,
        EXT_TEMP2 = 161,
        EXTERNAL_TEMP1 = 162,
        EXTERNAL_TEMP2 = 163,
        EXTERNAL_TEMP3 = 164,
        EXTERNAL_TEMP4 = 165,
        ExternalThermistor = 166,
        EXTTEMP1 = 167,
        F_ICUR = 168,
        f_ping = 169,
        F_RECT = 170,
        FO = 171,
        FO_TEMP_SYNC_INDEX = 172,
        FOD = 173,
        FOD_Analog = 174,
        Fod_Analog_Channel_Stream = 175,
        FOD_DESIRED_TEMP = 176,
        FOD_Digital = 177,
        FOD_StatusPacket = 178,
        FOD_TEMP = 179,
        FOD_TEMP_STATUS_FLAG = 180,
        FOD_Temperature = 181,
        FODChannel1 = 182,
        FODChannel2 = 183,
        FOPower = 184,
        FORCV = 185,
        Free_space_acoustic_amux = 186,
        Free_Space_Magnetic_flux_photodiode_AMUX = 187,
        FREQUENCY_Hz = 188,
        FSK_COMM_CURRENT_RX = 189,
        FSK_TI = 190,
        Fsw = 191,
        HALLSENSOR_MAXPEAK = 192,
        HALLSENSOR_MAXPEAK2 = 193,
        HIGH_RES_ADC_INPUT_CH11 = 194,
        HIGH_RES_ADC_INPUT_CH12 = 195,
        HW_CalcLoad = 196,
        HW_ReportedLoad = 197,
        I_AMB = 198,
        I_COIL = 199,
        I_HB = 200,
        I_L_TAP1 = 201,
        I_LOAD = 202,
        Ibus = 203,
        Ich = 204,
        ID_A4WP_TX_ASYNC_VIN_CURRENT_MEASURED_VALUE = 205,
        ID_A4WP_TX_ASYNC_VIN_CURRENT_SET_VALUE = 206,
        ID_A4WP_TX_ASYNC_VIN_VOLTAGE_MEASURED_VALUE = 207,
        ID_A4WP_TX_ASYNC_VIN_VOLTAGE_SET_VALUE = 208,
        Idc = 209,
        IIN = 210,
        IinActual = 211,
        IinAfterLDO = 212,
        IinBefLDO = 213,
        ImeasInv = 214,
        ImeasRect = 215,
        InCurr = 216,
        InCurrent = 217,
        InputCurrent = 218,
        InputPower = 219,
        InputVoltage = 220,
        InVol = 221,
        InVoltage = 222,
        Iopout = 223,
        IOUT = 224,
        IoutA = 225,
        IoutActual = 226,
        IoutB = 227,
        IOUTOfTx = 228,
        IoutRx = 229,
        IPOUTAVG = 230,
        IPOUTMEAS = 231,
        IRECT = 232,
        IRectMax = 233,
        IrectMeasurementChannel = 234,
        IRECTOfTx = 235,
        ITX = 236,
        ItxMeasurementChannel = 237,
        LOAD_CURRENT = 238,
        LOAD_VOLTAGE = 239,
        LoadStream = 240,
        LV_WPCdc_VRECTaverage = 241,
        LV_WPCdc_VRECTmax = 242,
        LV_WPCdc_VRECTmin = 243,
        LV_WPCvin = 244,
        M_COIL_CUR = 245,
        M_COIL_TEMP_TB0 = 246,
        M_COIL_TEMP_TB1 = 247,
        M_COIL_TEMP_TC = 248,
        M_TS_TB0_TEMP = 249,
        M_TS_TB1_TEMP = 250,
        MeasuredClampVoltage = 251,
        MeasurementOutputRectVoltage = 252,
        MeasurementSignalCoil = 253,
        MeasurementSignalRectOutput = 254,
        MeasurementVoltageCoil = 255,
        METAL_OBJECT_DETECTED_CURRENT = 256,
        METAL_OBJECT_DETECTED_POWER_LOSS = 257,
        METAL_OBJECT_DETECTED_TEMPERATURE = 258,
        NOISE_TEST2_COMM_CURRENT_RX = 259,
        opFreq = 260,
        OutCurrent = 261,
        Output_Current = 262,
        Output_Voltage = 263,
        OutputPower = 264,
        OutVol = 265,
        OutVoltage = 266,
        P2_Current = 267,
        P2_VAA0 = 268,
        P_COIL = 269,
        P_LOAD = 270,
        P_LOST = 271,
        P_Rx = 272,
        Packet_Adc = 273,
        PacketErrors = 274,
        PART_EFF = 275,
        PART_RECT = 276,
        PIN = 277,
        PingFrequencyStream = 278,
        PinMeasurementChannel = 279,
        POUT = 280,
        PoutMeasurementChannel = 281,
        Power = 282,
        Power_15W_Pout = 283,
        Power_AMB = 284,
        Power_HB = 285,
        Power_Pin = 286,
        POWER_W = 287,
        PowerFactor = 288,
        PowerInIntValue = 289,
        PowerLoss_Shunt_Current = 290,
        PowerLoss_Shunt_Voltage = 291,
        PowerStream = 292,
        PowerTransfer = 293,
        PRECT = 294,
        PROP_LEVEL = 295,
        ProtocolMeasurements = 296,
        PRU_Iin = 297,
        PRU_Iout = 298,
        PRU_Vin = 299,
        PRU_Vout = 300,
        PT_COIL_1 = 301,
        PT_COIL_2 = 302,
        PT_COIL_3 = 303,
        PT_COIL_4 = 304,
        PT_PU_CURRENT_RUNNING = 305,
        PT_PU_VOLTAGE = 306,
        PTx_COIL_Amplitude = 307,
        PTx_COIL_Frequency = 308,
        PTx_HBRIDGE_Amplitude = 309,
        PTx_HBRIDGE_Frequency = 310,
        PWR = 311,
        PWRRCV = 312,
        QiMessages = 313,
        QiModelChamberTempInC = 314,
        RealTimeCoilTemp = 315,
        REC = 316,
        RectAMPMinus = 317,
        RectCurrent = 318,
        Rectified_voltage = 319,
        RectifiedADC = 320,
        RectifiedCurrent = 321,
        RectifiedPower = 322,
        Rectifier_Temp = 323,
        RectPotentialBasePwr = 324,
        RectPower = 325,
        RectTemp = 326,
        RectVoltage = 327,
        RectVoltPlus = 328,
        Release_Current_Channel_Stream = 329,
        ReportedClampVoltage = 330,
        ReportParsedText = 331,
        Resonance = 332,
        RMSCoilCurrent = 333,
        RMSCoilVoltage = 334,
        RP_1808_RPOWER = 335,
        RPP = 336,
        RPP_mA = 337,
        Setting_1 = 338,
        ShockSense = 339,
        StandaloneTester_IOUT = 340,
        StandaloneTester_VOUT = 341,
        Stream_Overall = 342,
        Surface_Temp = 343,
        SystemTemp = 344,
        Tcase = 345,
        tCoil_Temp = 346,
        TDC1000_T1 = 347,
        TDC1000_T2 = 348,
        TEMP1 = 349,
        TEMP2 = 350,
        Temp3 = 351,
        Temp4 = 352,
        TEMP_AMBIENT = 353,
        Temp_CH1 = 354,
        Temp_CH2 = 355,
        Temp_CH3 = 356,
        Temp_CH4 = 357,
        TEMP_MAX = 358,
        TEMP_MaximumFOD = 359,
        TEMP_SENSE_1_CONTINUOUS = 360,
        TEMP_SENSE_2_CONTINUOUS = 361,
        TEMPERATURE = 362,
        Temperature1 = 363,
        Temperature2 = 364,
        Temperature3 = 365,
        Temperature4 = 366,
        Temperature5Diff2Channel = 367,
        Temperature6Diff2Channel = 368,
        Temperature_Ambient = 369,
        TEMPERATURE_C = 370,
        Temperature_Coil = 371,
        Temperature_IC = 372,
        TEMPERATURE_LOG = 373,
        TEMPERATURE_TEMP0 = 374,
        TemperatureAmbientStream = 375,
        TemperatureCelcius = 376,
        TemperatureCh1 = 377,
        TemperatureCh2 = 378,
        TemperatureCh3 = 379,
        TemperatureCh4 = 380,
        TemperatureChannel = 381,
        TemperatureF1 = 382,
        TemperatureF2 = 383,
        TemperatureStream = 384,
        Tester_Input_Power = 385,
        Thermal_CHANNEL_AMBIENT = 386,
        Thermal_CHANNEL_FOD = 387,
        Thermo_Mux_OUT_1 = 388,
        Thermo_Mux_OUT_2 = 389,
        THERMO_MUX_TEMP_CHANNEL_1 = 390,
        THERMO_MUX_TEMP_CHANNEL_2 = 391,
        Thermocouple_1 = 392,
        Thermocouple_2 = 393,
        /// <summary>
        /// MeasurementChannels.ThermoMux is 394, while PropertyItem.ThermoMux is 213. The shared
        /// name links nothing, and a numeric cast between the two enums does not keep the meaning.
        /// </summary>
        ThermoMux = 394,
        ThermoMux1 = 395,
        ThermoMux2 = 396,
        THERMOMUX_CH1 = 397,
        THERMOMUX_CH2 = 398,
        Thermomux_Channel_1 = 399,
        Thermomux_Channel_2 = 400,
        Thermomux_Channel_3 = 401,
        ThermomuxMeasurementChannel1 = 402,
        ThermomuxMeasurementChannel2 = 403,
        Time = 404,
        TIME_ELAPSED = 405,
        TmeasAmbient = 406,
        TmeasBase = 407,
        Tmperature_Sensor_Ambient = 408,
        Tmperature_Sensor_Coil = 409,
        TMux_Channel1 = 410,
        TMux_Channel2 = 411,
        TMux_Channel3 = 412,
        TMux_Channel4 = 413,
        TMux_InternalTmp = 414,
        TMux_RTD_Tmp = 415,
        TppCoilBeforeCompensationCap = 416,
        Trace = 417,
        TS_Current = 418,
        TS_RectV = 419,
        TS_Voltage = 420,
        TSensors = 421,
        Tvin = 422,
        TX1 = 423,
        TX2 = 424,
        TX3 = 425,
        TX_ActivePower = 426,
        Tx_BuckConverter_Current = 427,
        Tx_BuckConverter_Temperature = 428,
        TX_Current = 429,
        TX_DUTY_CYCLE = 430,
        TX_I = 431,
        TX_IBuck = 432,
        TX_IN = 433,
        Tx_Input_Current_precise = 434,
        Tx_Input_Voltage_precise = 435,
        TX_InputCurrent = 436,
        TX_PING_FREQ = 437,
        TX_PING_PERIOD = 438,
        TX_Power_W = 439,
        TX_VBuck = 440,
        TX_Voltage = 441,
        TX_VOUT = 442,
        TxAvgCurr = 443,
        TxAvgVolt = 444,
        TxHighFreq = 445,
        TxInputPower = 446,
        TxLowFreq = 447,
        TxPower = 448,
        U1_TP_42A = 449,
        U2_TP_42A = 450,
        UI_1_CHANNEL_EPT = 451,
        UI_1_CHANNEL_OCP = 452,
        UI_1_CHANNEL_OVP = 453,
        UI_1_CHANNEL_Q = 454,
        UI_1_CHANNEL_SCP = 455,
        UI_1_CHANNEL_Thermomux = 456,
        Uncorrected_Die_Temp = 457,
        Uncorrected_ExtTemp1 = 458,
        UserTempCh1 = 459,
        UserTempCh2 = 460,
        V_AMB = 461,
        V_COIL = 462,
        V_HB = 463,
        V_TAP1 = 464,
        Vbridge = 465,
        Vbus = 466,
        Vdc = 467,
        VFOD_GAIN = 468,
        VIN = 469,
        VinCurrent = 470,
        VINVoltage = 471,
        Vload = 472,
        VmeasInv = 473,
        VmeasRect = 474,
        /// <summary>
        /// MeasurementChannels.Voltage is 475, while Units.Voltage is 74. Each must be named
        /// through its own enum type.
        /// </summary>
        Voltage = 475,
        Voltage_out = 476,
        VOLTAGE_V = 477,
        Voltage_Vout = 478,
        VOUT = 479,
        VoutActual = 480,
        VOUTOfTx = 481,
        Voututrim = 482,
        VPOUTAVG = 483,
        VPOUTMEAS = 484,
        VRECT = 485,
        VrectActual = 486,
        VRectMax = 487,
        VRECTOfTx = 488,
        Vrecttrim = 489,
        VRP_1809_VRECT = 490,
        VRP_mV = 491,
        VSET_PRIM_COIL = 492,
        WEST_NORTH_TEMPERATURE = 493,
        WEST_POWER_1_CURRENT_1 = 494,
        WEST_POWER_1_CURRENT_2 = 495,
        WEST_POWER_1_VOLTAGE_1 = 496,
        WEST_POWER_1_VOLTAGE_2 = 497,
        /// <summary>
        /// WEST_SOUTH_TEMPERATURE at 498 is the largest value. An unnumbered member added after it
        /// would become 499.
        /// </summary>
        WEST_SOUTH_TEMPERATURE = 498
    }

    /// <summary>
    /// No [Flags] attribute is applied, so Enum.IsDefined and ToString treat a combined value as a
    /// plain number. For example, _22nf | _10nf is 3, which matches no member; IsDefined returns
    /// false for it and ToString prints 3.
    /// </summary>
    public enum Modulation
    {
        /// <summary>
        /// Capacitor entries use single bits from 0x01 to 0x80. Resistor entries combine 0x40000
        /// with one bit from 0x100 upward, so the two groups never share a value.
        /// </summary>
        _22nf = 0x01,
        _10nf = 0x02,
        _100nf = 0x04,
        _47nf = 0x08,
        _4_7nf = 0x10,
        _2_2nf = 0x20,
        _1nf = 0x40,
        /// <summary>
        /// _0_4nf at 0x80 is the highest capacitor bit. Every resistor entry has a low byte of
        /// zero, so value &amp; 0xFF picks out only the capacitor bits.
        /// </summary>
        _0_4nf = 0x80,
        /// <summary>
        /// 0x40100 is 0x40000 plus 0x100. Each ohm entry sets its own bit above the shared 0x40000
        /// bit.
        /// </summary>
        _33ohms = 0x40100,
        _10ohms = 0x40200,
        _82ohms = 0x40400,
        _100ohms = 0x40800,
        _330ohms = 0x41000,
        _60ohms = 0x42000,
        _68ohms = 0x44000,
        _22ohms = 0x48000,
        /// <summary>
        /// _47ohms is 0x50000, which is 0x40000 plus 0x10000, and _220ohms is 0x60000, which is
        /// 0x40000 plus 0x20000. Every resistor entry keeps 0x40000 set, so (value &amp; 0x40000)
        /// != 0 separates them from the capacitor entries.
        /// </summary>
        _47ohms = 0x50000,
        _220ohms = 0x60000,
        /// <summary>
        /// Error is written in decimal. In hex 393217 is 0x60001, the same bits as _220ohms |
        /// _22nf. It therefore has 0x40000, 0x20000 and 0x01 set, and any bit test for those
        /// members or for the resistor group is also true for Error.
        /// </summary>
        Error = 393217
    }
    /// <summary>
    /// This enum contains the valid transmitter types.
    /// </summary>
    public enum TransmitterType
    {
        /// <summary>
        /// Others is 0, so a default TransmitterType is Others. The implicit numbers do not follow
        /// the A numbers in the names. A11a takes 12, so A12 is 13; with A28a and A28b added and no
        /// A35 member, A36 ends up as 38.
        /// </summary>
        [Description("Others")]
        Others,
        [Description("A1")]
        A1,
        [Description("A2")]
        A2,
        [Description("A3")]
        A3,
        [Description("A4")]
        A4,
        [Description("A5")]
        A5,
        [Description("A6")]
        A6,
        [Description("A7")]
        A7,
        [Description("A8")]
        A8,
        [Description("A9")]
        A9,
        [Description("A10")]
        A10,
        [Description("A11")]
        A11,
        [Description("A11a")]
        A11a,
        [Description("A12")]
        A12,
        [Description("A13")]
        A13,
        [Description("A14")]
        A14,
        [Description("A15")]
        A15,
        [Description("A16")]
        A16,
        [Description("A17")]
        A17,
        [Description("A18")]
        A18,
        [Description("A19")]
        A19,
        [Description("A20")]
        A20,
        [Description("A21")]
        A21,
        [Description("A22")]
        A22,
        [Description("A23")]
        A23,
        [Description("A24")]
        A24,
        [Description("A25")]
        A25,
        [Description("A26")]
        A26,
        [Description("A27")]
        A27,
        [Description("A28")]
        A28,
        [Description("A28a")]
        A28a,
        [Description("A28b")]
        A28b,
        [Description("A29")]
        A29,
        [Description("A30")]
        A30,
        [Description("A31")]
        A31,
        [Description("A32")]
        A32,
        [Description("A33")]
        A33,
        [Description("A34")]
        A34,
        [Description("A36")]
        A36,
        [Description("A37")]
        A37,
        [Description("A38")]
        A38,
        [Description("A39")]
        A39,
        /// <summary>
        /// MP_A1 is 42, directly after A39 at 41. The whole MP_ block, including MP_A12a, runs
        /// through MP_B1 at 73.
        /// </summary>
        [Description("MP-A1")]
        MP_A1,
        [Description("MP-A2")]
        MP_A2,
        [Description("MP-A3")]
        MP_A3,
        [Description("MP-A4")]
        MP_A4,
        [Description("MP-A5")]
        MP_A5,
        [Description("MP-A6")]
        MP_A6,
        [Description("MP-A7")]
        MP_A7,
        [Description("MP-A8")]
        MP_A8,
        [Description("MP-A9")]
        MP_A9,
        [Description("MP-A10")]
        MP_A10,
        [Description("MP-A11")]
        MP_A11,
        [Description("MP-A12")]
        MP_A12,
        [Description("MP-A12a")]
        MP_A12a,
        [Description("MP-A13")]
        MP_A13,
        [Description("MP-A14")]
        MP_A14,
        [Description("MP-A15")]
        MP_A15,
        /// <summary>
        /// The eight MP_A16 entries with millimetre suffixes take 58 to 65, one per size, before
        /// MP_A17 at 66.
        /// </summary>
        [Description("MP-A16-12.7mm")]
        MP_A16_12_7mm,
        [Description("MP-A16-15.2mm")]
        MP_A16_15_2mm,
        [Description("MP-A16-17.8mm")]
        MP_A16_17_8mm,
        [Description("MP-A16-20.3mm")]
        MP_A16_20_3mm,
        [Description("MP-A16-22.9mm")]
        MP_A16_22_9mm,
        [Description("MP-A16-25.4mm")]
        MP_A16_25_4mm,
        [Description("MP-A16-27.9mm")]
        MP_A16_27_9mm,
        [Description("MP-A16-30.5mm")]
        MP_A16_30_5mm,
        [Description("MP-A17")]
        MP_A17,
        [Description("MP-A18")]
        MP_A18,
        [Description("MP-A19")]
        MP_A19,
        [Description("MP-A20")]
        MP_A20,
        [Description("MP-A21")]
        MP_A21,
        [Description("MP-A22")]
        MP_A22,
        [Description("MP-A23")]
        MP_A23,
        [Description("MP-B1")]
        MP_B1,
        /// <summary>
        /// B1 to B8 are 74 to 81 and are the last members with a Description attribute.
        /// </summary>
        [Description("B1")]
        B1,
        [Description("B2")]
        B2,
        [Description("B3")]
        B3,
        [Description("B4")]
        B4,
        [Description("B5")]
        B5,
        [Description("B6")]
        B6,
        [Description("B7")]
        B7,
        [Description("B8")]
        B8,
        /// <summary>
        /// NONE works out to 82 and has no Description attribute, like every member after it. It
        /// sits one below the explicit Bitstream21_Series1600B = 83, so an unnumbered member
        /// inserted anywhere above would make NONE 83 and duplicate that value.
        /// </summary>
        NONE,
        /// <summary>
        /// From here the values are written explicitly and run from 83 to 165 with no gaps. They
        /// stay fixed however the implicit block above changes, as long as that block still ends at
        /// 82 or lower.
        /// </summary>
        Bitstream21_Series1600B = 83,
        Bitstream23_Series1700B = 84,
        Bitstream24_Series1900B = 85,
        Bitstream25_Series3500B = 86,
        Bitstream26_Series9500B = 87,
        Bitstream27_Series600B = 88,
        /// <summary>
        /// Several names repeat a series, such as Bitstream24_Series1900B (85) and
        /// Bitstream28_Series1900B (89). Each is its own value and compares unequal to the others.
        /// </summary>
        Bitstream28_Series1900B = 89,
        Bitstream29series600c = 90,
        Bitstream30series2000c = 91,
        Bitstream31series1600d = 92,
        Bitstream32series1700c = 93,
        Bitstream33series1700d = 94,
        BitStream36series1900G = 95,
        BitStream37series2300G = 96,
        BitStream38series5700G = 97,
        BitStream39series6000G = 98,
        BitStream40series1900g = 99,
        BitStream41series2300g = 100,
        BitStream42series5700g = 101,
        BitStream43series6000g = 102,
        BitStream44series1900g = 103,
        BitStream45series2300g = 104,
        BitStream46series1900g = 105,
        BitStream47series2300g = 106,
        BitStream48series5700g = 107,
        BitStream49series6000g = 108,
        BitStream50series1900b = 109,
        BitStream51series2300g = 110,
        BitStream52series1900g = 111,
        BitStream53series2300g = 112,
        BitStream54series5700g = 113,
        BitStream55series6000g = 114,
        BitStream56series1900g = 115,
        BitStream57series1900g = 116,
        BitStream58series2300g = 117,
        BitStream59series5700g = 118,
        BitStream60series1900b = 119,
        BitStream61series1900b = 120,
        BitStream62series5700b = 121,
        BitStream63series2300b = 122,
        BitStream64series2300b = 123,
        BitStream65series1600e = 124,
        BitStream66series1900b = 125,
        BitStream67series1900h = 126,
        Bitstream_Others = 127,
        Bitstream_Series100 = 128,
        Bitstream_Series1100 = 129,
        Bitstream_Series1200 = 130,
        Bitstream_Series300 = 131,
        Bitstream_Series400 = 132,
        Bitstream_Series500 = 133,
        Bitstream_Series600 = 134,
        Bitstream_Series700 = 135,
        Bitstream_Series800 = 136,
        Bitstream_Series900 = 137,
        /// <summary>
        /// The TPP entries follow alphabetical rather than version order. TPP2_0 is 153, after
        /// TPP22seriesTransceiver at 152, and TPP9_0 is 161.
        /// </summary>
        TPP10_0 = 138,
        TPP11_0 = 139,
        TPP12_0 = 140,
        TPP13_0 = 141,
        TPP14_0 = 142,
        TPP15_0 = 143,
        TPP16_0_ORTransmitter = 144,
        TPP17_0seriesMTPTransmitter = 145,
        TPP17seriesTransceiver = 146,
        TPP18_0seriesMTPTransmitter = 147,
        TPP18seriesTransceiver = 148,
        TPP19seriesTransceiver = 149,
        TPP20seriesTransceiver = 150,
        TPP21seriesTransceiver = 151,
        TPP22seriesTransceiver = 152,
        TPP2_0 = 153,
        TPP3_0 = 154,
        TPP4_0 = 155,
        TPP4_1 = 156,
        TPP5_0 = 157,
        TPP6_0 = 158,
        TPP7_0 = 159,
        TPP8_0 = 160,
        TPP9_0 = 161,
        TPP_Q051 = 162,
        TPP_Q081 = 163,
        /// <summary>
        /// Undefined (164) and Undetermined (165) are ordinary members. Neither is the default
        /// value, which is Others.
        /// </summary>
        Undefined = 164,
        Undetermined = 165
    }

    /// <summary>
    /// Any method with one StatusObject parameter and a void return can be assigned. As a delegate
    /// it can hold several handlers combined with +=, which run in the order they were added.
    /// Invoking a variable of this type while it is null throws NullReferenceException.
    /// </summary>
    public delegate void UpdateStatus(StatusObject statusObj);

    /// <summary>
    /// The values are 0 to 5 in declaration order, with Rectified_Voltage as the default.
    /// StatusUpdateEnum.Ambient_Temperature is 3, while MeasurementChannels.Ambient_Temperature is
    /// 46, so the two cannot be converted by numeric cast.
    /// </summary>
    public enum StatusUpdateEnum
    {
        Rectified_Voltage,
        Rectified_Current,
        Coil_Temperature,
        Ambient_Temperature,
        Status,
        SignalStrengthValue

    }

    /// <summary>
    /// This enum contains valid QI message byte numbers for OB, PC and CO packets.
    /// </summary>
    public enum K
    {
        /// <summary>
        /// Each value equals the first number plus 32 times the second; for example K28_1 is 28 +
        /// 32 = 60 and K23_7 is 23 + 224 = 247.
        /// </summary>
        K28_0 = 28,
        /// <summary>
        /// The first number fits in five bits (0 to 31) and the second in three (0 to 7). Each
        /// value therefore fits in one byte and splits back with value &amp; 0x1F and value
        /// &gt;&gt; 5. For K28_5, 188 &amp; 0x1F is 28 and 188 &gt;&gt; 5 is 5.
        /// </summary>
        K28_1 = 60,
        K28_2 = 92,
        K28_3 = 124,
        K28_4 = 156,
        K28_5 = 188,
        K28_6 = 220,
        K28_7 = 252,
        /// <summary>
        /// The last four members all have 7 as the second number, so they share the top three bits
        /// and differ only in the low five. K30_7 at 254 is the largest value. No member is 0, so a
        /// default K names nothing. Units has a separate member named K with value 26.
        /// </summary>
        K23_7 = 247,
        K27_7 = 251,
        K29_7 = 253,
        K30_7 = 254
    }
    /// <summary>
    /// This enum contains valid V 1.3 message byte numbers for OB packets.
    /// </summary>
    public enum V_1_3_Type
    {
        /// <summary>
        /// The values start at 1, so a default V_1_3_Type, which is 0, names no member. The values
        /// then run 1 to 14 without gaps, ending at Reserved.
        /// </summary>
        Mechanical = 1,
        Thermal = 2,
        User_Interface = 3,
        Disconnected_Load = 4,
        Connected_Load = 5,
        Load_Modulation = 6,
        Ping_Phase = 7,
        Configuration_Phase = 8,
        Negotiation_Phase = 9,
        Powertransfer_Phase = 10,
        /// <summary>
        /// V_1_3_Type.Authentication is 11, while QiSpecVersion.Authentication is 6. The two enums
        /// do not share numbers for the same name.
        /// </summary>
        Authentication = 11,
        Pre_Power_Transfer = 12,
        In_Power_Transfer = 13,
        Reserved = 14
    }
    /// <summary>
    /// This enum contains valid EPP-5 message byte numbers for PC packets.
    /// </summary>
    public enum SYNC
    {
        /// <summary>
        /// Values follow the same rule, the first number plus 32 times the second; for example
        /// S10_2 is 10 + 64 = 74 and S21_5 is 21 + 160 = 181.
        /// </summary>
        S10_2 = 74,
        S21_5 = 181,
        /// <summary>
        /// Members are not listed in numeric order: S2_2 is 66 and the next one, S4_2, is 68.
        /// Lookup and comparison by value do not depend on where a member is listed.
        /// </summary>
        S2_2 = 66,
        S4_2 = 68,
        /// <summary>
        /// When the second number is 0, the value equals the first number, as in S21_0 = 21 and
        /// S10_0 = 10.
        /// </summary>
        S21_0 = 21,
        S21_4 = 149,
        /// <summary>
        /// S31_2 is 31 + 64 = 95. Because the first number stays below 32, two different pairs
        /// never produce the same value, so no two members here share a number.
        /// </summary>
        S31_2 = 95,
        S5_2 = 69,
        S9_2 = 73,
        S10_5 = 170,
        S10_6 = 202,
        S21_1 = 53,
        S21_2 = 85,
        S22_5 = 182,
        S26_5 = 186,
        S1_2 = 65,
        S2_5 = 162,
        S2_6 = 194,
        S4_5 = 164,
        S4_6 = 196,
        S10_0 = 10,
        S10_4 = 138,
        S15_2 = 79,
        S16_2 = 80,
        /// <summary>
        /// S21_7 is 21 + 224 = 245, the largest value in this enum.
        /// </summary>
        S21_7 = 245,
        S22_0 = 22,
        S22_4 = 150,
        S23_5 = 183,
        S26_0 = 26,
        S26_4 = 154,
        S27_5 = 187,
        S29_5 = 189,
        S31_5 = 191,
        S31_6 = 223,
        /// <summary>
        /// S2_0 = 2 is the smallest value. No member is 0, so a default SYNC names no member.
        /// </summary>
        S2_0 = 2,
        S2_4 = 130,
        S4_0 = 4,
        S4_4 = 132,
        S5_5 = 165,
        S5_6 = 197,
        S6_2 = 70,
        S9_5 = 169,
        S9_6 = 201,
        S10_1 = 42,
        S11_5 = 171,
        S12_2 = 76,
        S13_5 = 173,
        S18_2 = 82,
        S19_5 = 179,
        S20_2 = 84,
        S21_3 = 117,
        S21_6 = 213,
        S22_1 = 54,
        S22_2 = 86,
        S25_5 = 185,
        S26_1 = 58,
        S26_2 = 90,
        S31_0 = 31,
        /// <summary>
        /// S31_4 is 31 + 128 = 159. The comma after this last member is allowed by C# and changes
        /// nothing.
        /// </summary>
        S31_4 = 159,
    }

    public enum RD
    {
        /// <summary>
        /// ERROR is 0, so a default RD is ERROR. RDN, RDP and NEUTRAL are 1, 2 and 3.
        /// </summary>
        ERROR,
        RDN,
        RDP,
        NEUTRAL
    }
    /// <summary>
    /// This enum contains valid units
    /// </summary>
    public enum Units
    {
        /// <summary>
        /// Magnitude prefixes and base units share this one list. Members are numbered in
        /// declaration order, so insert new ones only at the end.
        /// </summary>
        GIGA, MEGA, KILO, BASE_UNIT, SECONDS, VOLTS, MILLI, MICRO, NANO, PICO, FEMTO, THROUGPUT, AMPERE, WATT,
        /// <summary>
        /// _Second is the first explicit value, 14, exactly one past WATT at 13. One more
        /// unnumbered entry in the list above would push WATT to 14 and make it equal _Second.
        /// </summary>
        _Second = 14,
        _time = 15,
        Actual = 16,
        Auto = 17,
        Base = 18,
        Dimensionless = 19,
        e2DecimalPlaces = 20,
        eMSC_UNITS_MICROSECONDS = 21,
        Engineering = 22,
        GetOptimumUnits = 23,
        inMilliseconds = 24,
        INSECONDS = 25,
        /// <summary>
        /// Units.K is a member with value 26 and has no connection to the enum type K. Outside
        /// Units, the bare name K means the type.
        /// </summary>
        K = 26,
        kHz = 27,
        MICRO_S = 28,
        MICROSEC = 29,
        microsecond = 30,
        Microseconds = 31,
        Miiliseconds = 32,
        Miliseconds = 33,
        MILLI_SEC = 34,
        Milli_Seconds = 35,
        MILLI_SECS = 36,
        MILLISEC_HHMMSSFFF = 37,
        millisec_units = 38,
        MILLISECOND = 39,
        MilliSeconde = 40,
        MilliVoltage = 41,
        MS = 42,
        ms_milliSeconds = 43,
        MSEC = 44,
        mseconds_Text = 45,
        MSecP3 = 46,
        msTime = 47,
        mV = 48,
        mW = 49,
        NanoSeconds = 50,
        Null = 51,
        PcTimeStamp = 52,
        S = 53,
        SEC = 54,
        Sec6 = 55,
        SEC_MICRO = 56,
        sec_ms = 57,
        SecMilli = 58,
        SECS = 59,
        Si = 60,
        sTime = 61,
        time_SEC = 62,
        TIME_Seconds = 63,
        TimeUnits = 64,
        TimeUs = 65,
        Timing = 66,
        tms = 67,
        US = 68,
        uSEC = 69,
        uSecs = 70,
        UT_PARAM_INFO = 71,
        /// <summary>
        /// V, VOLT, Voltage, VOLTAGE_mili and VoltageUnits are five separate members, 72 to 76, and
        /// VOLTS is 5. None is an alias of another, so a comparison matches only the exact member.
        /// </summary>
        V = 72,
        VOLT = 73,
        Voltage = 74,
        VOLTAGE_mili = 75,
        VoltageUnits = 76,
        /// <summary>
        /// Watts at 77 is the highest value and is separate from WATT, which is 13.
        /// </summary>
        Watts = 77
    }
    /// <summary>
    /// This enum contains valid number formats used to display the packet values
    /// </summary>
    public enum NumberFormat
    {
        /// <summary>
        /// HEX is 0, so a default NumberFormat is HEX. Decimal, Binary, Octal and ASCII are 1 to 4.
        /// </summary>
        HEX, Decimal, Binary, Octal, ASCII
    }
    /// <summary>
    /// This enum contains valid values for sequence states
    /// </summary>
    public enum SequenceState
    {
        /// <summary>
        /// SINGLE is 0 and the default. SequenceState.STOP is 2 and is unrelated to
        /// PropertyItem.STOP (198) and TestResult.STOP (173).
        /// </summary>
        SINGLE,
        CONTINUOUS,
        STOP
    }
    /// <summary>
    /// This enum contains valid panel types of a sequence runtime display
    /// </summary>
    public enum PanelType
    {
        /// <summary>
        /// The values are 0 to 14 in declaration order. PRE_REQUISITE is the default and SEARCH is
        /// 14.
        /// </summary>
        PRE_REQUISITE,
        INSTRUMENT,
        TEST_CONDITION,
        TEST_SELECTION,
        CUSTOM,
        PROPERTIES,
        LIMITS,
        OPTIONS,
        TRIGGER,
        RUN,
        RESULT,
        EXPORT,
        REPORT,
        CUSTOM_RESULTS,
        SEARCH
    }
    /// <summary>
    /// This enum contains valid values for toast notification types
    /// </summary>
    public enum ToastNotificationType
    {
        /// <summary>
        /// Success is 0, so an unset ToastNotificationType reads as Success. Error is 1.
        /// </summary>
        Success,
        Error,
        Warning,
        Information
    }
    /// <summary>
    /// This enum contains valid logging types
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// Info is 0 and the default. None is 4, so an unset LogType is Info, not None.
        /// </summary>
        Info,
        Warning,
        Error,
        Wait,
        None
    }
    /// <summary>
    /// This enum contains valid response buttons to be displayed on the response dialog
    /// </summary>
    public enum ResponseButton
    {
        /// <summary>
        /// None is 0, so a default ResponseButton is None. The others are 1 to 7 in the order
        /// shown, and the comma after No changes nothing.
        /// </summary>
        None,
        OK,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No,
    }
    /// <summary>
    /// This enum contains valid debug modes for time stamp calculation algorithm accuracy calculation
    /// </summary>
    public enum TimeStampDebugMode
    {
        /// <summary>
        /// CreateFile is 0 and the default, and WriteDataInFile is 1.
        /// </summary>
        CreateFile,
        WriteDataInFile
    }
    /// <summary>
    /// This enum contains valid values for marker pair types
    /// </summary>
    public enum MarkerPair
    {
        /// <summary>
        /// SINGLE is 0 and the default, and PAIR is 1.
        /// </summary>
        SINGLE,
        PAIR
    }
    /// <summary>
    /// This enum contains valid values for marker types
    /// </summary>
    public enum MarkerType
    {
        /// <summary>
        /// HORIZONTAL is 0 and the default, and VERTICAL is 1.
        /// </summary>
        HORIZONTAL,
        VERTICAL
    }
    /// <summary>
    /// This enum contains valid signal activities which can be performed on signal plots
    /// </summary>
    public enum SignalActivity
    {
        /// <summary>
        /// ZOOM_IN is 0, so a default SignalActivity is ZOOM_IN, not NONE, which is 9.
        /// </summary>
        ZOOM_IN,
        ZOOM_OUT,
        PAN,
        FIT,
        UNDO,
        MOVE,
        SCREEN_SHOT,
        UpdateMarkerH,
        UpdateMarkerV,
        NONE
    }
    /// <summary>
    /// This enum contains valid signal plot zoom options
    /// </summary>
    public enum SignalPlotZoomOptions
    {
        /// <summary>
        /// Horizontal is 0 and the default, followed by Vert_Scale at 1 and Vert_Pan at 2.
        /// </summary>
        Horizontal,
        Vert_Scale,
        Vert_Pan
    }
    /// <summary>
    /// This enum contains valid references units
    /// </summary>
    public enum ReferenceType
    {
        /// <summary>
        /// ABSOLUTE is 0 and the default, and PERCENTAGE is 1.
        /// </summary>
        ABSOLUTE,
        PERCENTAGE
    }
    /// <summary>
    /// This enum contains valid edge reference types
    /// </summary>
    public enum RefType
    {
        /// <summary>
        /// Same members as ReferenceType but a separate type, so values need an explicit cast or
        /// mapping to pass between them.
        /// </summary>
        ABSOLUTE,
        /// <summary>
        /// PERCENTAGE is 1 here as in ReferenceType, so a numeric cast between the two types keeps
        /// ABSOLUTE and PERCENTAGE matched. Threshold is written as 2, the value it would receive
        /// anyway; cast to ReferenceType, it names no member.
        /// </summary>
        PERCENTAGE,
        Threshold = 2
    }
    /// <summary>
    /// This enum contains valid lock types of a license
    /// </summary>
    public enum LicenseLock
    {
        /// <summary>
        /// Single-bit values, so several lock kinds can be combined into one mask with bitwise OR.
        /// </summary>
        SYSTEM = 0x1,
        /// <summary>
        /// No [Flags] attribute is applied, so a combined mask such as SYSTEM | USB, which is 3,
        /// prints as 3 with ToString, and Enum.IsDefined returns false for it. A single kind is
        /// tested with (mask &amp; LicenseLock.USB) != 0. No member is 0, so an empty mask names
        /// nothing.
        /// </summary>
        USB = 0x2,
        INST = 0x4,
        VOLATILE = 0x8
    }
    /// <summary>
    /// This enum contains valid license types
    /// </summary>
    public enum LicenseType
    {
        /// <summary>
        /// DEMO is 0, so an unset LicenseType reads as Demo, not as UNLICENSED, which is 6.
        /// </summary>
        [Description("Demo")]
        DEMO,
        [Description("Evaluation")]
        EVAL,
        [Description("Permanent")]
        PERM,
        [Description("Expired")]
        EXPIRED,
        [Description("Developer Demo")]
        DEMO_DEVELOPER,
        [Description("Developer Permanent")]
        PERM_DEVELOPER,
        [Description("Unlicensed")]
        UNLICENSED,
    }
    /// <summary>
    /// This enum contains valid test results
    /// </summary>
    public enum TestResult
    {
        /// <summary>
        /// The codes are explicit and not in member order; PASS is 4 and NA is 5, and 3 and 10 are
        /// unused. Comparisons must use the names, not the ordering.
        /// </summary>
        FAIL = 0x00000000,
        /// <summary>
        /// FAIL is 0, so a default TestResult, such as a new field or a fresh array element, reads
        /// as FAIL rather than NOT_RUN or NONE.
        /// </summary>
        INCOMPLETE = 0x00000001,
        SKIPPED = 0x00000002,
        NA = 0x00000005,
        PASS = 0x00000004,
        RUNNING = 0x00000006,
        RESERVED = 0x00000007,
        NOT_RUN = 0x00000009,
        /// <summary>
        /// NOT_EXECUTED is 8 and NOT_RUN is 9, so these two are listed in reverse of their numeric
        /// order.
        /// </summary>
        NOT_EXECUTED = 0x00000008,
        INCONCLUSIVE = 0x0000000B,
        /// <summary>
        /// INCONCLUSIVE is 0x0B, which is 11. From ABORT the values are written in decimal and
        /// climb by one per line from 12 to VerificationFailed at 235.
        /// </summary>
        ABORT = 12,
        /// <summary>
        /// ABORT (12), ABORTED (13), TEST_ABORT (180) and TestAborted (200) differ in both spelling
        /// and value. A check for one matches none of the others.
        /// </summary>
        ABORTED = 13,
        AccTestError = 14,
        Action_Needed = 15,
        AlarmMsg = 16,
        BENIGN = 17,
        Blank = 18,
        BLANK_TEST = 19,
        BLOCKED = 20,
        BrivatraQuit = 21,
        CAN_BE_SKIPPED = 22,
        Canceled = 23,
        Cancelled = 24,
        Cannot_Determine = 25,
        Cant_evaluate = 26,
        COMERROR = 27,
        COMPLETE_INC = 28,
        Compliance = 29,
        CompliancyFail = 30,
        CompliancyNotapplicable = 31,
        CONDITION_FAIL = 32,
        Conditional_Pass = 33,
        CONDITIONALLY_PASSED = 34,
        Could_Not_Test = 35,
        CTT_Could_Not_Validate = 36,
        CTT_Fail = 37,
        CTT_Pass = 38,
        CUSTOM_1 = 39,
        DIGITAL_PING_RETRIES = 40,
        DONE = 41,
        DONTCARE = 42,
        DRIVER_SKIPPED_TEST = 43,
        DRIVER_TEST_ABORT = 44,
        DUT_NOT_RESPONDING = 45,
        E_Aborted = 46,
        E_UnexpectedBehavior = 47,
        eError = 48,
        eImplementationUnderTest = 49,
        eManual_Check_Point = 50,
        eMSC_TEST_RESULT_ERROR = 51,
        eMSC_TEST_RESULT_FAILED = 52,
        eMSC_TEST_RESULT_PASSED = 53,
        eNONE = 54,
        eNotTested = 55,
        ERR = 56,
        Err_MessageMissing = 57,
        ERROR = 58,
        eTbd = 59,
        eUntested = 60,
        Event_Time_Out = 61,
        Exception_Occured = 62,
        Exceptions = 63,
        F = 64,
        Fail_Acquisition = 65,
        FAIL_CRITICAL = 66,
        FAIL_CRITICAL_SysErr = 67,
        FAIL_EXECUTION = 68,
        FAIL_NONCRITICAL = 69,
        Fail_NoResponse = 70,
        FAIL_OVERRIDE = 71,
        FAIL_TestCouldNotExecute = 72,
        FAIL_To_Capture = 73,
        FAILED_OPERATORERROR = 74,
        FailedToExecute = 75,
        FailWithDebug = 76,
        FailWithNoDebug = 77,
        FAULT = 78,
        FinishedWithError = 79,
        FwAssertionsError = 80,
        FWFailed = 81,
        FWNotAvailable = 82,
        FWPassed = 83,
        GR_Not_Run = 84,
        iFormalAbort = 85,
        IGNORED = 86,
        InCompleteData = 87,
        Indeterminate = 88,
        INFO = 89,
        Information = 90,
        Informational = 91,
        INFORMATIVE = 92,
        InProcess = 93,
        InReview = 94,
        INV = 95,
        INVALID = 96,
        INVALID_TEST = 97,
        INVALID_TEST_RESULT = 98,
        INVESTIGATE = 99,
        Killed = 100,
        MANUAL = 101,
        MANUAL_ABORT = 102,
        MANUAL_CHECK = 103,
        ManualPass = 104,
        Marginal = 105,
        MESSAGE_IS_MISSING = 106,
        MixedResults = 107,
        MSG_FAIL = 108,
        MSG_SUCCESS = 109,
        MSG_SUCCESS_W_WARNING = 110,
        NA_WARNING = 111,
        NC = 112,
        NEEDS_REVIEW = 113,
        NeedsInspection = 114,
        NI = 115,
        No_Test_Result = 116,
        NOISE = 117,
        NON_CONFORMANCE = 118,
        /// <summary>
        /// NONE is 119. An unset TestResult is FAIL, not NONE.
        /// </summary>
        NONE = 119,
        NoPktFoundforValidation = 120,
        NoResponse = 121,
        NORESULT = 122,
        NORESULTS = 123,
        NOT_COMPLETED = 124,
        NOT_DONE = 125,
        Not_Empty = 126,
        NOT_PERFORMED = 127,
        NOT_SUPPORTED = 128,
        NOT_TESTED = 129,
        NotCaptured = 130,
        NotDefined = 131,
        NotDesignated = 132,
        NotExecutedFullRun = 133,
        NotInTest = 134,
        NotQualified = 135,
        NotRunning = 136,
        NotSelected = 137,
        NotSet = 138,
        NotTestedboundary = 139,
        NotTestedFRD = 140,
        NOTVERIFIED = 141,
        NoValidationData = 142,
        NR = 143,
        NT = 144,
        NT_CAPTURE_ERROR = 145,
        Null = 146,
        NullValue = 147,
        NYT = 148,
        OBSERVATION = 149,
        OPEN = 150,
        /// <summary>
        /// PASS_WITH_WARNING (151), PASSED_AND_COMPLETED (152) and PassedWithWarning (153) are
        /// distinct from PASS (4), so a check for == PASS does not include them.
        /// </summary>
        PASS_WITH_WARNING = 151,
        PASSED_AND_COMPLETED = 152,
        PassedWithWarning = 153,
        PENDING = 154,
        ProgressAdvisory = 155,
        QI_ERROR = 156,
        Qualified = 157,
        ReceiveData = 158,
        RESULT_ABORTED = 159,
        RESULT_ERROR = 160,
        RESULT_INVALID = 161,
        RESULT_PARTIALLY_COMPLETED = 162,
        Result_TestAborted = 163,
        RETEST = 164,
        RetryExecuteTest = 165,
        Review = 166,
        REVISE = 167,
        Safe = 168,
        ScriptError = 169,
        Selected = 170,
        SELECTIVEAUTOMATED = 171,
        Skip_Sanity = 172,
        STOP = 173,
        STS_ABORT = 174,
        SYS_ERR = 175,
        SystemError = 176,
        tAbort = 177,
        tAutoAbort = 178,
        TC_Warning = 179,
        TEST_ABORT = 180,
        TEST_COMPLIANT = 181,
        TEST_DONE_WITH_PRECAUTIONARY_ACTION = 182,
        TEST_ERROR = 183,
        TEST_EXECPTION = 184,
        TEST_INFORM_ONLY = 185,
        Test_InformationMsg = 186,
        TEST_KNOWN_UNDEF = 187,
        TEST_MANUAL_INPUT = 188,
        TEST_NOT_CHECKED = 189,
        TEST_RESULT_BLOCKER = 190,
        TEST_RESULT_ERROR = 191,
        TEST_RESULT_FW_ERR = 192,
        TEST_RESULT_MANUAL_CHECK = 193,
        TEST_RESULT_NOT_TESTED = 194,
        TEST_RESULT_PENDING = 195,
        TEST_RESULT_UNCERTAIN = 196,
        TEST_RESULT_UNDETERMINED = 197,
        TEST_SYS_FAILURE = 198,
        Test_Unknown = 199,
        TestAborted = 200,
        TESTCASE_NOT_STARTED = 201,
        TestCaseError = 202,
        TestCaseStopped = 203,
        TestComplete = 204,
        TESTER_ERROR = 205,
        Tester_Malfunction = 206,
        TestFailedToRun = 207,
        TestInvalid = 208,
        TestLogError = 209,
        TestNotDone = 210,
        TestRunIncomplete = 211,
        TIMEOUT = 212,
        TR_COMPLETE_FAIL = 213,
        TR_ERROR = 214,
        TR_MANUAL = 215,
        TR_NONE = 216,
        TST_NOT_TESTED = 217,
        TST_RESULT_WARNING = 218,
        tWARN = 219,
        TXTimedOut = 220,
        TYPE_1_11_TESTER_ERROR = 221,
        Unable_To_Measure = 222,
        UNABLE_TO_TEST = 223,
        UnableToVerify = 224,
        UNCERTAIN = 225,
        UNDEFINED = 226,
        UNKNOWN = 227,
        UNSUPPORTED = 228,
        USER_SKIPPED = 229,
        UserCancel = 230,
        UserCancelError = 231,
        UserDefined = 232,
        USRSTOP = 233,
        Validate = 234,
        VerificationFailed = 235,
        /// <summary>
        /// WARN is 237 because 236 is skipped. Along with 3 and 10, that is the third number below
        /// XFAILED's 240 that belongs to no member.
        /// </summary>
        WARN = 237,
        WARNING = 238,
        WRONG_SETUP = 239,
        XFAILED = 240
    }

    /// <summary>
    /// This enum contains valid results table variable types
    /// </summary>
    public enum ResultsTableField
    {
        /// <summary>
        /// STRING is 0 and the default. The four CUSTOM_ entries are 8 to 11, and INT here is 2,
        /// not the 0 used by PropertyType.INT.
        /// </summary>
        STRING,
        PASS_FAIL_ICON,
        INT,
        DOUBLE,
        BOOL,
        BYTE,
        INT16,
        SUB_TABLE,
        CUSTOM_BUTTON,
        CUSTOM_CHECKBOX,
        CUSTOM_COMBOBOX,
        CUSTOM_PROGRESSBAR,
    }

    public enum TestNotification
    {
        /// <summary>
        /// New is 0, so a default TestNotification is New rather than None, which is 3.
        /// </summary>
        New,
        BetaVersion,
        ScopeRequired,
        None,
    }
    /// <summary>
    /// This enum contains valid test run states
    /// </summary>
    public enum TestRunStatus
    {
        /// <summary>
        /// NOT_EXECUTING is 0 and the default, and EXECUTING and DONE are 1 and 2.
        /// </summary>
        NOT_EXECUTING,
        EXECUTING,
        DONE
    }
    /// <summary>
    /// This enum contains valid pacm port numbers
    /// </summary>
    public enum PortNumber
    {
        /// <summary>
        /// Numbering starts at 1, so a default, zero-filled PortNumber matches no member.
        /// </summary>
        [Description("PortA")]
        PortA = 1,
        /// <summary>
        /// PortB is 2. The Description text matches the member name for both ports.
        /// </summary>
        [Description("PortB")]
        PortB = 2
    }
}
