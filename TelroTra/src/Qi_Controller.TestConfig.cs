using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelroTra
{
    /// <summary>
    /// Test configuration members of the controller API: each writes its register (WRITE_REG)
    /// or, when it carries packets or several values, its block register (WRITE_BLOCK; packets
    /// as count u8, then per packet: header u8, payload length u8, payload, time f64, packet
    /// count u8, preamble count u8, checksum mode u8 (CustomChucksumMode), checksum value u8,
    /// index u16, phase u16 (Phase_Type), flags u8: bit0 random payload, bit1 random reserved
    /// payload, bit2 retry disabled).
    /// </summary>
    public partial class Qi_Controller
    {
        #region Register numbers of the test configuration
        /// <summary>Lets the controller count the SRQ end-negotiation packets itself.</summary>
        public const ushort REG_SRQ_ENDNEG_AUTOCOUNT = 0x0100;
        /// <summary>Control error answered with fixed slow increments (bit0), in fixed steps (bit1).</summary>
        public const ushort REG_CE_SLOW_INCREMENT = 0x0101;
        /// <summary>Controller assertion messages during the calibration phase.</summary>
        public const ushort REG_CALIBRATION_ASSERTIONS = 0x0102;
        /// <summary>Slot mask of the tester's packets.</summary>
        public const ushort REG_SLOT_MASK = 0x0103;
        /// <summary>Modulation of the selected coil.</summary>
        public const ushort REG_COIL_MODULATION = 0x0104;
        /// <summary>Guaranteed power request (SRQ/gp) with its value.</summary>
        public const ushort REG_SRQ_GP = 0x0105;
        /// <summary>Maximum power request (SRQ/mp) with its value.</summary>
        public const ushort REG_SRQ_MP = 0x0106;
        /// <summary>Time between the tester's packets, ms.</summary>
        public const ushort REG_PACKET_TO_PACKET_MS = 0x0107;
        /// <summary>Number of GET_CERTIFICATE requests in the authentication sequence.</summary>
        public const ushort REG_AUTH_GETCERT_COUNT = 0x0108;
        /// <summary>Cable length compensation.</summary>
        public const ushort REG_CABLE_LENGTH = 0x0109;
        /// <summary>Manufacturer code sent in the identification packet.</summary>
        public const ushort REG_PRMC_CODE = 0x010A;
        /// <summary>Reference power of the received power packets, mW.</summary>
        public const ushort REG_RPP = 0x010B;
        /// <summary>Rectified voltage target, mV.</summary>
        public const ushort REG_RECTIFIED_VOLT = 0x010C;
        /// <summary>Reference Q factor (x10).</summary>
        public const ushort REG_REF_Q_FACTOR = 0x010D;
        /// <summary>Resonance frequency setting.</summary>
        public const ushort REG_RESONANCE_FREQ = 0x010E;
        /// <summary>Fixed load in custom mode.</summary>
        public const ushort REG_CUSTOM_FIXED_LOAD = 0x010F;
        /// <summary>Calibration phase in custom mode.</summary>
        public const ushort REG_CUSTOM_CALIBRATION_PHASE = 0x0110;
        /// <summary>Retries of the received power packet in custom mode.</summary>
        public const ushort REG_CUSTOM_RP_RETRY = 0x0111;
        /// <summary>Retries of a packet without response in custom mode.</summary>
        public const ushort REG_CUSTOM_RESPONSE_RETRY = 0x0112;
        /// <summary>Sends packets without preamble and checksum.</summary>
        public const ushort REG_DISABLE_PREAMBLE_CHECKSUM = 0x0113;
        /// <summary>Caching of packets in the controller.</summary>
        public const ushort REG_CACHING = 0x0114;
        /// <summary>Authentication starts with the challenge.</summary>
        public const ushort REG_CHALLENGE_FIRST = 0x0115;
        /// <summary>Coil selected by the external input.</summary>
        public const ushort REG_EXTERNAL_COIL_SELECTION = 0x0116;
        /// <summary>Over voltage protection.</summary>
        public const ushort REG_OVER_VOLTAGE = 0x0117;
        /// <summary>Full load resistance, mOhm.</summary>
        public const ushort REG_FULL_LOAD_RESISTANCE = 0x0118;
        /// <summary>Sends control errors with inverted sign.</summary>
        public const ushort REG_INVERT_CONTROL_ERROR = 0x0119;
        /// <summary>Load ramp mode.</summary>
        public const ushort REG_LOAD_RAMP_MODE = 0x011A;
        /// <summary>Reference protocol of the power calibrator.</summary>
        public const ushort REG_REFERENCE_PROTOCOL = 0x011B;
        /// <summary>Switches the resistive load.</summary>
        public const ushort REG_RESISTIVE_LOAD_SWITCHING = 0x011C;
        /// <summary>Assertion message when FOD stops power.</summary>
        public const ushort REG_FOD_STOP_ASSERTION = 0x011D;
        /// <summary>Over voltage threshold, mV.</summary>
        public const ushort REG_OVER_VOLTAGE_THRESHOLD = 0x011E;
        /// <summary>Ping detection threshold, mV.</summary>
        public const ushort REG_PING_THRESHOLD = 0x011F;
        /// <summary>Under voltage threshold, mV.</summary>
        public const ushort REG_UNDER_VOLTAGE_THRESHOLD = 0x0120;
        /// <summary>Potential power of the configuration packet (0.5 W steps).</summary>
        public const ushort REG_POTENTIAL_POWER = 0x0121;
        /// <summary>Basic device identifier of the identification packet.</summary>
        public const ushort REG_BASIC_DEVICE_IDENTIFIER = 0x0122;
        /// <summary>Version of the custom mode.</summary>
        public const ushort REG_CUSTOM_MODE_VERSION = 0x0123;
        /// <summary>Scope trigger output.</summary>
        public const ushort REG_SCOPE_TRIGGER = 0x0124;
        /// <summary>Power profile: PPDE decoding (bit0), profile update (bit1).</summary>
        public const ushort REG_POWER_PROFILE = 0x0125;
        /// <summary>User Q factor.</summary>
        public const ushort REG_USER_QF = 0x0126;
        /// <summary>User resonance frequency.</summary>
        public const ushort REG_USER_RF = 0x0127;
        /// <summary>Disables the calibration phase timeout.</summary>
        public const ushort REG_CALIBRATION_TIMEOUT_DISABLE = 0x0128;
        /// <summary>Specification version of the identification packet.</summary>
        public const ushort REG_ID_VERSION = 0x0129;
        /// <summary>Negotiates the guaranteed power from the potential power.</summary>
        public const ushort REG_NEGOTIATE_GP_FROM_PP = 0x012A;
        /// <summary>Forces the mode field of the received power packets.</summary>
        public const ushort REG_FORCE_RPP_MODE = 0x012B;
        /// <summary>Received power timer after a packet count, per mode.</summary>
        public const ushort REG_RP_TIMER_COUNT = 0x012C;
        /// <summary>Replaces received power packets (mode, position) by other packets.</summary>
        public const ushort REG_REPLACE_RP = 0x012D;
        /// <summary>Load applied in power transfer after a detach and attach, mOhm.</summary>
        public const ushort REG_CUSTOM_LOAD_PT_REATTACH = 0x012E;
        /// <summary>Rectified voltage, mV.</summary>
        public const ushort REG_SET_RECTIFIED_VOLTAGE = 0x012F;
        /// <summary>Minimum load: current (mA, bits 0-15) and receiver power (0.1 W, bits 16-30).</summary>
        public const ushort REG_MINIMUM_LOAD = 0x0130;
        /// <summary>Maximum load: current (mA, bits 0-15) and receiver power (0.1 W, bits 16-30).</summary>
        public const ushort REG_MAXIMUM_LOAD = 0x0131;
        /// <summary>Duty cycle (0.01 %) and PWM frequency of the power calibrator.</summary>
        public const ushort REG_REF_CAL_FREQ = 0x0132;
        /// <summary>USB host/client role, reboot or factory configuration.</summary>
        public const ushort REG_CONTROLLER_CONFIGURATION = 0x0133;
        /// <summary>Restores the default request codes.</summary>
        public const ushort REG_DEFAULT_REQ_CODE = 0x0134;
        /// <summary>Sends the next packets without payload.</summary>
        public const ushort REG_DISABLE_PAYLOAD = 0x0135;
        /// <summary>Updates the reference received power of the power calibrator.</summary>
        public const ushort REG_REF_RPP_UPDATE = 0x0136;
        /// <summary>Routes the e-load serial port to port 1.</summary>
        public const ushort REG_ELOAD_COMPORT_PORT1 = 0x0137;
        /// <summary>Custom mode settings back to their defaults.</summary>
        public const ushort REG_DEFAULT_CUSTOM_MODE = 0x0138;
        /// <summary>Tester runs compliance test sections.</summary>
        public const ushort REG_TESTER_MODE_CTS = 0x0139;
        /// <summary>Tester runs custom packet sequences.</summary>
        public const ushort REG_TESTER_MODE_CUSTOM = 0x013A;
        /// <summary>Simulates removing the receiver.</summary>
        public const ushort REG_SIMULATE_DETACH = 0x013B;
        /// <summary>Runs the TPR4 sequence.</summary>
        public const ushort REG_TPR4_SEQUENCE = 0x013C;
        /// <summary>Tells the controller the operator answered its prompt.</summary>
        public const ushort REG_USER_EVENT_HANDLED = 0x013D;
        public const ushort REG_AUTH_FIELDS = 0x013E;
        public const ushort REG_CALIBRATION_TIMER = 0x013F;
        public const ushort REG_CUSTOM_PACKET_SEQUENCE = 0x0140;
        public const ushort REG_FAST_FSK_CYCLE = 0x0141;
        public const ushort REG_INSERT_AFTER_RP_CE = 0x0142;
        public const ushort REG_LOOP_PACKETS = 0x0143;
        public const ushort REG_NEG_PHASE_SEQUENCE = 0x0144;
        public const ushort REG_PACKET_CONFIGURATION = 0x0145;
        public const ushort REG_SCOPE_PACKET_TRIGGER = 0x0146;
        public const ushort REG_CUSTOM_CHECKSUM = 0x0147;
        public const ushort REG_CUSTOM_PREAMBLE = 0x0148;
        public const ushort REG_RPP_ADJUSTMENT = 0x0149;
        public const ushort REG_RESTRICT_PACKET = 0x014A;
        public const ushort REG_RUNTIME_PACKETS = 0x014B;
        public const ushort REG_SET_ELOAD = 0x014C;
        public const ushort REG_REF_CAL_CONFIG = 0x014D;
        public const ushort REG_CUSTOM_BYTES = 0x014E;
        public const ushort REG_RP_MULTI_RANGE_OFFSET = 0x014F;
        public const ushort REG_RECEIVED_POWER_OFFSET = 0x0150;
        public const ushort REG_FOD_LOAD_CONTROL = 0x0151;
        public const ushort REG_COIL_SELECTION = 0x0152;
        #endregion

        #region Block encoding
        static void AddU16(List<byte> bytes, int value)
        {
            bytes.Add((byte)(value & 0xFF));
            bytes.Add((byte)((value >> 8) & 0xFF));
        }

        static void AddU32(List<byte> bytes, long value)
        {
            bytes.AddRange(BitConverter.GetBytes((uint)value));
        }

        static void AddPackets(List<byte> bytes, List<QiPacket> packets)
        {
            if (packets == null)
                packets = new List<QiPacket>();
            bytes.Add((byte)packets.Count);
            foreach (QiPacket packet in packets)
            {
                bytes.Add(packet.Header);
                bytes.Add((byte)packet.payload.Count);
                bytes.AddRange(packet.payload);
                bytes.AddRange(BitConverter.GetBytes(packet.Time));
                bytes.Add(packet.PacketCount);
                bytes.Add((byte)packet.PreambleCount);
                bytes.Add((byte)packet.ChucksumMode);
                bytes.Add(packet.Chucksumvalue);
                AddU16(bytes, packet.packetInd);
                AddU16(bytes, (int)packet.Phase_Type);
                bytes.Add((byte)((packet.enableRandomPayload ? 1 : 0) | (packet.enableRandomReservedPayload ? 2 : 0) | (packet.IsRetryDisabled ? 4 : 0)));
            }
        }
        #endregion

        #region Simple settings
        /// <summary>Lets the controller count the SRQ end-negotiation packets itself.</summary>
        public bool AutoUpdate_SRQ_EndNeg_Cnt(bool enable)
        {
            return EthernetCommunication.WriteReg(REG_SRQ_ENDNEG_AUTOCOUNT, Pack(enable, 0));
        }

        /// <summary>Control error answered with fixed slow increments (bit0), in fixed steps (bit1).</summary>
        public bool CEFixedSlowIncreamenetEnable(bool enable, bool fixedStep = false)
        {
            return EthernetCommunication.WriteReg(REG_CE_SLOW_INCREMENT, (enable ? 1u : 0u) | (fixedStep ? 2u : 0u));
        }

        /// <summary>Controller assertion messages during the calibration phase.</summary>
        public bool Calibration_Assertions(bool enable)
        {
            return EthernetCommunication.WriteReg(REG_CALIBRATION_ASSERTIONS, Pack(enable, 0));
        }

        /// <summary>Slot mask of the tester's packets.</summary>
        public bool ChangeSlotMask(int slotMask)
        {
            return EthernetCommunication.WriteReg(REG_SLOT_MASK, (uint)slotMask);
        }

        /// <summary>Modulation of the selected coil.</summary>
        public bool CoilModulationSelection(Modulation modulation)
        {
            return EthernetCommunication.WriteReg(REG_COIL_MODULATION, (uint)(int)modulation);
        }

        /// <summary>Guaranteed power request (SRQ/gp) with its value.</summary>
        public bool ConfigSRQGP(bool enable, int potentialPower)
        {
            return EthernetCommunication.WriteReg(REG_SRQ_GP, Pack(enable, potentialPower));
        }

        /// <summary>Maximum power request (SRQ/mp) with its value.</summary>
        public bool ConfigSRQMP(bool enable, int potentialPower)
        {
            return EthernetCommunication.WriteReg(REG_SRQ_MP, Pack(enable, potentialPower));
        }

        /// <summary>Time between the tester's packets, ms.</summary>
        public bool Configurable_PacketTOPacket_timing(int testsetp_ms)
        {
            return EthernetCommunication.WriteReg(REG_PACKET_TO_PACKET_MS, (uint)testsetp_ms);
        }

        /// <summary>Number of GET_CERTIFICATE requests in the authentication sequence.</summary>
        public bool ConfigureAuthGetCertSequence_count(int count)
        {
            return EthernetCommunication.WriteReg(REG_AUTH_GETCERT_COUNT, (uint)count);
        }

        /// <summary>Cable length compensation.</summary>
        public bool ConfigureCableLength(bool enable)
        {
            return EthernetCommunication.WriteReg(REG_CABLE_LENGTH, Pack(enable, 0));
        }

        /// <summary>Manufacturer code sent in the identification packet.</summary>
        public bool ConfigurePRMCCode(ushort prmcCode)
        {
            return EthernetCommunication.WriteReg(REG_PRMC_CODE, prmcCode);
        }

        /// <summary>Reference power of the received power packets, mW.</summary>
        public bool ConfigureRPP(bool enable, int value_mW)
        {
            return EthernetCommunication.WriteReg(REG_RPP, Pack(enable, value_mW));
        }

        /// <summary>Rectified voltage target, mV.</summary>
        public bool ConfigureRectifiedVolt(double voltage_mV)
        {
            return EthernetCommunication.WriteReg(REG_RECTIFIED_VOLT, (uint)Math.Round(voltage_mV));
        }

        /// <summary>Reference Q factor (x10).</summary>
        public bool ConfigureRefQ_Factor(bool enable = true, int refQfactor = 10)
        {
            return EthernetCommunication.WriteReg(REG_REF_Q_FACTOR, Pack(enable, refQfactor));
        }

        /// <summary>Resonance frequency setting.</summary>
        public bool ConfigureResonanse_Freq(bool enable, int freq_delta)
        {
            return EthernetCommunication.WriteReg(REG_RESONANCE_FREQ, Pack(enable, freq_delta));
        }

        /// <summary>Fixed load in custom mode.</summary>
        public bool CustomFixedLoadHandling(bool enable)
        {
            return EthernetCommunication.WriteReg(REG_CUSTOM_FIXED_LOAD, Pack(enable, 0));
        }

        /// <summary>Calibration phase in custom mode.</summary>
        public bool Custom_CalibrationPhase_EnableDisable(bool enable)
        {
            return EthernetCommunication.WriteReg(REG_CUSTOM_CALIBRATION_PHASE, Pack(enable, 0));
        }

        /// <summary>Retries of the received power packet in custom mode.</summary>
        public bool Custom_RPModeRetryCount(int count)
        {
            return EthernetCommunication.WriteReg(REG_CUSTOM_RP_RETRY, (uint)count);
        }

        /// <summary>Retries of a packet without response in custom mode.</summary>
        public bool Custom_ResponseRetryCount(int count)
        {
            return EthernetCommunication.WriteReg(REG_CUSTOM_RESPONSE_RETRY, (uint)count);
        }

        /// <summary>Sends packets without preamble and checksum.</summary>
        public bool Disable_Preamble_Checksum(bool disable)
        {
            return EthernetCommunication.WriteReg(REG_DISABLE_PREAMBLE_CHECKSUM, Pack(disable, 0));
        }

        /// <summary>Caching of packets in the controller.</summary>
        public bool EnableCaching(bool enable)
        {
            return EthernetCommunication.WriteReg(REG_CACHING, Pack(enable, 0));
        }

        /// <summary>Authentication starts with the challenge.</summary>
        public bool EnableChallangeFirst(bool enable)
        {
            return EthernetCommunication.WriteReg(REG_CHALLENGE_FIRST, Pack(enable, 0));
        }

        /// <summary>Coil selected by the external input.</summary>
        public bool EnableExternalCoilSelection(bool enable)
        {
            return EthernetCommunication.WriteReg(REG_EXTERNAL_COIL_SELECTION, Pack(enable, 0));
        }

        /// <summary>Over voltage protection.</summary>
        public bool EnableOverVoltage(bool enable)
        {
            return EthernetCommunication.WriteReg(REG_OVER_VOLTAGE, Pack(enable, 0));
        }

        /// <summary>Full load resistance, mOhm.</summary>
        public bool FullLoadResistance(bool enable, double resistance_mOhm)
        {
            return EthernetCommunication.WriteReg(REG_FULL_LOAD_RESISTANCE, Pack(enable, (int)Math.Round(resistance_mOhm)));
        }

        /// <summary>Sends control errors with inverted sign.</summary>
        public bool Invert_ControlError_Pkt(bool enable)
        {
            return EthernetCommunication.WriteReg(REG_INVERT_CONTROL_ERROR, Pack(enable, 0));
        }

        /// <summary>Load ramp mode.</summary>
        public bool LoadRampMode(bool enable)
        {
            return EthernetCommunication.WriteReg(REG_LOAD_RAMP_MODE, Pack(enable, 0));
        }

        /// <summary>Reference protocol of the power calibrator.</summary>
        public bool ReferenceProtocolConfig(bool enable)
        {
            return EthernetCommunication.WriteReg(REG_REFERENCE_PROTOCOL, Pack(enable, 0));
        }

        /// <summary>Switches the resistive load.</summary>
        public bool ResistiveLoadSwitching(bool enable)
        {
            return EthernetCommunication.WriteReg(REG_RESISTIVE_LOAD_SWITCHING, Pack(enable, 0));
        }

        /// <summary>Assertion message when FOD stops power.</summary>
        public bool Set_FOD_STOP_AssertionMessage(bool enable)
        {
            return EthernetCommunication.WriteReg(REG_FOD_STOP_ASSERTION, Pack(enable, 0));
        }

        /// <summary>Over voltage threshold, mV.</summary>
        public bool SetOverVoltageThreshold(int voltage_mV)
        {
            return EthernetCommunication.WriteReg(REG_OVER_VOLTAGE_THRESHOLD, (uint)voltage_mV);
        }

        /// <summary>Ping detection threshold, mV.</summary>
        public bool SetPingThreshold(int voltage_mV)
        {
            return EthernetCommunication.WriteReg(REG_PING_THRESHOLD, (uint)voltage_mV);
        }

        /// <summary>Under voltage threshold, mV.</summary>
        public bool SetUnderVoltageThreshold(int voltage_mV)
        {
            return EthernetCommunication.WriteReg(REG_UNDER_VOLTAGE_THRESHOLD, (uint)voltage_mV);
        }

        /// <summary>Potential power of the configuration packet (0.5 W steps).</summary>
        public bool SetPotentialPower(int potentialPower)
        {
            return EthernetCommunication.WriteReg(REG_POTENTIAL_POWER, (uint)potentialPower);
        }

        /// <summary>Basic device identifier of the identification packet.</summary>
        public bool SetBasicDeviceIdentifier(uint bdi)
        {
            return EthernetCommunication.WriteReg(REG_BASIC_DEVICE_IDENTIFIER, bdi);
        }

        /// <summary>Version of the custom mode.</summary>
        public bool SetCustomModeVersion(CustomModeVersion version)
        {
            return EthernetCommunication.WriteReg(REG_CUSTOM_MODE_VERSION, (uint)(int)version);
        }

        /// <summary>Scope trigger output.</summary>
        public bool TriggerPicoScope(bool enable)
        {
            return EthernetCommunication.WriteReg(REG_SCOPE_TRIGGER, Pack(enable, 0));
        }

        /// <summary>Power profile: PPDE decoding (bit0), profile update (bit1).</summary>
        public bool UpdatepowerProfile(bool ppdeDecode, bool enable)
        {
            return EthernetCommunication.WriteReg(REG_POWER_PROFILE, (ppdeDecode ? 1u : 0u) | (enable ? 2u : 0u));
        }

        /// <summary>User Q factor.</summary>
        public bool UserDef_QFValue(bool enable, int qFactor)
        {
            return EthernetCommunication.WriteReg(REG_USER_QF, Pack(enable, qFactor));
        }

        /// <summary>User resonance frequency.</summary>
        public bool UserDef_RFValue(bool enable, int resonanceFreq)
        {
            return EthernetCommunication.WriteReg(REG_USER_RF, Pack(enable, resonanceFreq));
        }

        /// <summary>Disables the calibration phase timeout.</summary>
        public bool calibrationPhaseTimeoutControl(bool disable)
        {
            return EthernetCommunication.WriteReg(REG_CALIBRATION_TIMEOUT_DISABLE, Pack(disable, 0));
        }

        /// <summary>Specification version of the identification packet.</summary>
        public bool idMinorVersion(QISpecVersion version)
        {
            return EthernetCommunication.WriteReg(REG_ID_VERSION, (uint)(int)version);
        }

        /// <summary>Negotiates the guaranteed power from the potential power.</summary>
        public bool negotiateGuarenteedPowerbasedonPotentialPower(bool enable = true)
        {
            return EthernetCommunication.WriteReg(REG_NEGOTIATE_GP_FROM_PP, Pack(enable, 0));
        }

        /// <summary>Forces the mode field of the received power packets.</summary>
        public bool ForceRPPMode(bool enable, int mode = 0)
        {
            return EthernetCommunication.WriteReg(REG_FORCE_RPP_MODE, Pack(enable, mode));
        }

        /// <summary>Received power timer after a packet count, per mode.</summary>
        public bool RP_TimerConfiguration_based_on_Count(int mode, int count)
        {
            return EthernetCommunication.WriteReg(REG_RP_TIMER_COUNT, Pack(true, mode, count));
        }

        /// <summary>Replaces received power packets (mode, position) by other packets.</summary>
        public bool ReplaceRPpacket(int mode, int replacePacket, int position = 0)
        {
            return EthernetCommunication.WriteReg(REG_REPLACE_RP, Pack(true, mode | (position << 8), replacePacket));
        }

        /// <summary>Load applied in power transfer after a detach and attach, mOhm.</summary>
        public bool CustomLoadinPTphaseEventAfterdetachAttach(bool enable, double load_Ohm)
        {
            return EthernetCommunication.WriteReg(REG_CUSTOM_LOAD_PT_REATTACH, Pack(enable, (int)Math.Round(load_Ohm * 1000)));
        }

        /// <summary>Rectified voltage, mV.</summary>
        public bool SetRectifiedVoltage(double voltage_V, bool enable)
        {
            return EthernetCommunication.WriteReg(REG_SET_RECTIFIED_VOLTAGE, Pack(enable, (int)Math.Round(voltage_V * 1000)));
        }

        /// <summary>Minimum load: current (mA, bits 0-15) and receiver power (0.1 W, bits 16-30).</summary>
        public bool ConfigureMinimumLoad(double I_init_mA = 50, double P_rx_init_W = 1)
        {
            return EthernetCommunication.WriteReg(REG_MINIMUM_LOAD, Pack(true, (int)Math.Round(I_init_mA), (int)Math.Round(P_rx_init_W * 10)));
        }

        /// <summary>Maximum load: current (mA, bits 0-15) and receiver power (0.1 W, bits 16-30).</summary>
        public bool ConfigureMaximumLoad(double minsendpocurrent, double minsendpowver = 1)
        {
            return EthernetCommunication.WriteReg(REG_MAXIMUM_LOAD, Pack(true, (int)Math.Round(minsendpocurrent), (int)Math.Round(minsendpowver * 10)));
        }

        /// <summary>Duty cycle (0.01 %) and PWM frequency of the power calibrator.</summary>
        public bool ReferenceCalibratorFreqData(double dutyCycle, double pwmFreq)
        {
            return EthernetCommunication.WriteReg(REG_REF_CAL_FREQ, Pack(true, (int)Math.Round(dutyCycle * 100), (int)Math.Round(pwmFreq)));
        }

        /// <summary>USB host/client role, reboot or factory configuration.</summary>
        public bool SetControllerConfiguration(ControllerConfigEnum config)
        {
            return EthernetCommunication.WriteReg(REG_CONTROLLER_CONFIGURATION, (uint)config);
        }

        /// <summary>Restores the default request codes.</summary>
        public bool DefaultReqCode()
        {
            return EthernetCommunication.WriteReg(REG_DEFAULT_REQ_CODE, 1);
        }

        /// <summary>Sends the next packets without payload.</summary>
        public bool Disable_Payload()
        {
            return EthernetCommunication.WriteReg(REG_DISABLE_PAYLOAD, 1);
        }

        /// <summary>Updates the reference received power of the power calibrator.</summary>
        public bool ReferenceRPPTeraTermUpdate()
        {
            return EthernetCommunication.WriteReg(REG_REF_RPP_UPDATE, 1);
        }

        /// <summary>Routes the e-load serial port to port 1.</summary>
        public bool SelectEloadComPort_Port1()
        {
            return EthernetCommunication.WriteReg(REG_ELOAD_COMPORT_PORT1, 1);
        }

        /// <summary>Custom mode settings back to their defaults.</summary>
        public bool SetDefaultCustomModeState()
        {
            return EthernetCommunication.WriteReg(REG_DEFAULT_CUSTOM_MODE, 1);
        }

        /// <summary>Tester runs compliance test sections.</summary>
        public bool SetTester_CTS_Mode()
        {
            return EthernetCommunication.WriteReg(REG_TESTER_MODE_CTS, 1);
        }

        /// <summary>Tester runs custom packet sequences.</summary>
        public bool SetTester_CustomMode()
        {
            return EthernetCommunication.WriteReg(REG_TESTER_MODE_CUSTOM, 1);
        }

        /// <summary>Simulates removing the receiver.</summary>
        public bool SimulateDetach()
        {
            return EthernetCommunication.WriteReg(REG_SIMULATE_DETACH, 1);
        }

        /// <summary>Runs the TPR4 sequence.</summary>
        public bool TPR4_Sequence()
        {
            return EthernetCommunication.WriteReg(REG_TPR4_SEQUENCE, 1);
        }

        /// <summary>Tells the controller the operator answered its prompt.</summary>
        public bool TestControlUserEventhandled()
        {
            return EthernetCommunication.WriteReg(REG_USER_EVENT_HANDLED, 1);
        }
        #endregion

        #region Settings with several values or packets
        /// <summary>Value of one field of the authentication messages the tester sends.</summary>
        public bool AuthenticationFieldsConfiguration(MsgDecodedEnum field, int value)
        {
            List<byte> bytes = new List<byte>();
            AddU32(bytes, (int)field);
            AddU32(bytes, value);
            return EthernetCommunication.WriteBlock(REG_AUTH_FIELDS, bytes);
        }

        /// <summary>
        /// Calibration phase timers: mode, seven enable flags (bit0 first), five timer values and
        /// the tone times of modes 0 and 4 (ms).
        /// </summary>
        public bool CalibrationconfigurableTimer(int mode, bool enable1, bool enable2, bool enable3, bool enable4, bool enable5, bool enable6, bool enable7,
            double timer1, double timer2, double timer3, double timer4, double timer5, double toneTimeMode0 = 0, double toneTimeMode4 = 0)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)mode);
            bool[] flags = { enable1, enable2, enable3, enable4, enable5, enable6, enable7 };
            byte flagByte = 0;
            for (int i = 0; i < flags.Length; i++)
                if (flags[i]) flagByte |= (byte)(1 << i);
            bytes.Add(flagByte);
            foreach (double timer in new double[] { timer1, timer2, timer3, timer4, timer5, toneTimeMode0, toneTimeMode4 })
                AddU32(bytes, (long)Math.Round(timer));
            return EthernetCommunication.WriteBlock(REG_CALIBRATION_TIMER, bytes);
        }

        /// <summary>
        /// Selects the coil in the controller (bit 31: select the coil's accessory type too); the
        /// selected coil type is also appended to the controller's assertion records by the
        /// stream reader.
        /// </summary>
        public bool CoilSelection(CoilType coil, bool selectaccessorytype = true)
        {
            QIHelper.SelectedcoilTypeinFW = coil;
            return EthernetCommunication.WriteReg(REG_COIL_SELECTION, Pack(selectaccessorytype, (int)coil));
        }

        /// <summary>
        /// Received power offset (mW); the second pair sets a second offset.
        /// </summary>
        public bool ConfigureReceivedPowerOffsetVal(bool enable, int offset_mW, bool enable2 = false, int offset2_mW = 0)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)((enable ? 1 : 0) | (enable2 ? 2 : 0)));
            AddU32(bytes, offset_mW);
            AddU32(bytes, offset2_mW);
            return EthernetCommunication.WriteBlock(REG_RECEIVED_POWER_OFFSET, bytes);
        }

        /// <summary>
        /// Load control of the FOD test: the e-load mode with the ramp step (mFODStepSize_mA)
        /// and the step duration (mConfigFODtesttimeDuration_mS).
        /// </summary>
        public bool ControlFODtestCaseLoad(EloadMode mode)
        {
            List<byte> bytes = new List<byte>();
            AddU16(bytes, (int)mode);
            AddU32(bytes, mFODStepSize_mA);
            AddU32(bytes, mConfigFODtesttimeDuration_mS);
            return EthernetCommunication.WriteBlock(REG_FOD_LOAD_CONTROL, bytes);
        }

        public bool CustomPacketSequenceConfiguration(bool enable, Phase_Type phase, List<QiPacket> packets)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)(enable ? 1 : 0));
            AddU16(bytes, (int)phase);
            AddPackets(bytes, packets);
            return EthernetCommunication.WriteBlock(REG_CUSTOM_PACKET_SEQUENCE, bytes);
        }

        public bool FastFSKCycleConfiguration(CycleConfiguration cycle, bool enable)
        {
            return EthernetCommunication.WriteBlock(REG_FAST_FSK_CYCLE, new byte[] { (byte)(enable ? 1 : 0), (byte)cycle });
        }

        /// <summary>Packet inserted after the received power or control error packet of a mode.</summary>
        public bool InsertPacketAfter_RP_CE(bool enable, int mode, MsgType msgType, byte[] payload)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)(enable ? 1 : 0));
            bytes.Add((byte)mode);
            bytes.Add((byte)(int)msgType);
            if (payload != null)
                bytes.AddRange(payload);
            return EthernetCommunication.WriteBlock(REG_INSERT_AFTER_RP_CE, bytes);
        }

        public bool LoopPacketwithTimer(bool repeat, ModeFieldValues mode, List<QiPacket> packets)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)(repeat ? 1 : 0));
            bytes.Add((byte)(int)mode);
            AddPackets(bytes, packets);
            return EthernetCommunication.WriteBlock(REG_LOOP_PACKETS, bytes);
        }

        public bool NegPhasePacketSeqConfiguration(List<QiPacket> packets)
        {
            List<byte> bytes = new List<byte>();
            AddPackets(bytes, packets);
            return EthernetCommunication.WriteBlock(REG_NEG_PHASE_SEQUENCE, bytes);
        }

        public bool PacketConfiguration(bool enable, List<QiPacket> packets)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)(enable ? 1 : 0));
            AddPackets(bytes, packets);
            return EthernetCommunication.WriteBlock(REG_PACKET_CONFIGURATION, bytes);
        }

        /// <summary>
        /// Scope trigger on a packet: its type, the request codes for general and specific
        /// requests, and the packet count before triggering.
        /// </summary>
        public bool PicoScopepacketTrigger(bool enable, MsgType msgType, bool sendPacket = false, GeneralRequest generalRequest = GeneralRequest._Null,
            SpecificRequest specificRequest = SpecificRequest._Null, int packetCount = 0, int value = 0)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)((enable ? 1 : 0) | (sendPacket ? 2 : 0)));
            AddU16(bytes, (int)msgType);
            AddU16(bytes, (int)generalRequest);
            AddU16(bytes, (int)specificRequest);
            AddU16(bytes, packetCount);
            AddU16(bytes, value);
            return EthernetCommunication.WriteBlock(REG_SCOPE_PACKET_TRIGGER, bytes);
        }

        public bool PutCustomChecksum(bool enable, List<QiPacket> packets)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)(enable ? 1 : 0));
            AddPackets(bytes, packets);
            return EthernetCommunication.WriteBlock(REG_CUSTOM_CHECKSUM, bytes);
        }

        public bool PutCustomPreamble(bool enable, List<QiPacket> packets)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)(enable ? 1 : 0));
            AddPackets(bytes, packets);
            return EthernetCommunication.WriteBlock(REG_CUSTOM_PREAMBLE, bytes);
        }

        public bool RPP_Adjustment(bool enable, bool startNegative, int startMin_mW, bool stopNegative, int stopMax_mW)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)((enable ? 1 : 0) | (startNegative ? 2 : 0) | (stopNegative ? 4 : 0)));
            AddU32(bytes, startMin_mW);
            AddU32(bytes, stopMax_mW);
            return EthernetCommunication.WriteBlock(REG_RPP_ADJUSTMENT, bytes);
        }

        /// <summary>Keeps a packet type out of the tester's packet flow.</summary>
        public bool RestrictPacketfromFlow(bool restrict, MsgType msgType = MsgType.NONE)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)(restrict ? 1 : 0));
            AddU16(bytes, (int)msgType);
            return EthernetCommunication.WriteBlock(REG_RESTRICT_PACKET, bytes);
        }

        public bool RunTimePacketConfiguration(bool enable, List<QiPacket> packets, bool retryControl)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)((enable ? 1 : 0) | (retryControl ? 2 : 0)));
            AddPackets(bytes, packets);
            return EthernetCommunication.WriteBlock(REG_RUNTIME_PACKETS, bytes);
        }

        public bool SetEload(int value, Eload eload, EloadMode mode)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)eload);
            AddU16(bytes, (int)mode);
            AddU32(bytes, value);
            return EthernetCommunication.WriteBlock(REG_SET_ELOAD, bytes);
        }

        /// <summary>Dead times and bridge/PWM settings of the power calibrator.</summary>
        public bool ReferenceCalibratorConfig(int deadTime, int deadTime1, bool halfBridge, bool pwmStart, bool pwmReload)
        {
            List<byte> bytes = new List<byte>();
            AddU32(bytes, deadTime);
            AddU32(bytes, deadTime1);
            bytes.Add((byte)((halfBridge ? 1 : 0) | (pwmStart ? 2 : 0) | (pwmReload ? 4 : 0)));
            return EthernetCommunication.WriteBlock(REG_REF_CAL_CONFIG, bytes);
        }

        /// <summary>Raw bytes for the controller; the caption names them in the debug log.</summary>
        public bool WriteReg(byte[] bytes, string caption)
        {
            if (EthernetCommunication.m_DebugWrite && FWAppObj.FWHost != null)
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "Qi_Controller : " + caption + " : " + BitConverter.ToString(bytes ?? new byte[0]));
            return EthernetCommunication.WriteBlock(REG_CUSTOM_BYTES, bytes);
        }

        /// <summary>Received power offsets (mW) and factors per power range.</summary>
        public bool rPMultiRangeOffset(bool enable, List<int> offsets_mW, List<double> factors)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)(enable ? 1 : 0));
            bytes.Add((byte)offsets_mW.Count);
            foreach (int offset in offsets_mW)
                AddU32(bytes, offset);
            foreach (double factor in factors)
                AddU32(bytes, (int)Math.Round(factor * 1000));
            return EthernetCommunication.WriteBlock(REG_RP_MULTI_RANGE_OFFSET, bytes);
        }
        #endregion

        #region Readings
        /// <summary>Coil type the controller detected; also kept in QIHelper.connectedCoilType.</summary>
        public CoilType ReadConnectedCoilType()
        {
            uint value;
            if (EthernetCommunication.ReadReg(REG_CONNECTED_COIL, out value))
                QIHelper.connectedCoilType = (CoilType)value;
            return QIHelper.connectedCoilType;
        }

        /// <summary>
        /// The ADC registers of the channels; each register holds the value in thousandths of
        /// the channel's unit.
        /// </summary>
        public List<LSADC_DataRead> ReadLSADCregisters(List<MeasurementChannels> channels)
        {
            List<LSADC_DataRead> values = new List<LSADC_DataRead>();
            foreach (MeasurementChannels channel in channels)
            {
                uint value;
                if (EthernetCommunication.ReadReg((ushort)(REG_LSADC_BASE + (int)channel), out value))
                    values.Add(new LSADC_DataRead(channel, (int)value / 1000.0));
            }
            return values;
        }

        public int ReadReceivedPowervalue()
        {
            uint value;
            EthernetCommunication.ReadReg(REG_RECEIVED_POWER, out value);
            return (int)value;
        }

        public int ReadSignalStrengthValue()
        {
            uint value;
            EthernetCommunication.ReadReg(REG_SIGNAL_STRENGTH, out value);
            QIHelper.SignalStrengthvalue = (int)value;
            if (mDebugSSvalue && FWAppObj.FWHost != null)
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "Qi_Controller : Signal strength " + value);
            return (int)value;
        }
        #endregion

        #region Test start
        void PrepareTest(CoilType coilType, bool setPotentialPower, bool clearTestBeforeStart, bool enableCoilSelection)
        {
            if (clearTestBeforeStart)
                ClearPrevTestCase();
            if (enableCoilSelection)
                CoilSelection(coilType, true);
            if (setPotentialPower)
                SetPotentialPower((int)QIHelper.PotentialPowerValue);
        }

        /// <summary>Starts section testId with the sub test number as its argument.</summary>
        public bool StartTestCase(int testId, int subTestId, CoilType coilType, bool setPotentialPower = false, bool clearTestBeforeStart = true, bool enableCoilSelection = true)
        {
            PrepareTest(coilType, setPotentialPower, clearTestBeforeStart, enableCoilSelection);
            return StartSection(testId, new byte[] { (byte)subTestId });
        }

        /// <summary>
        /// Starts a V1.3 section. Arguments: test id (u16), sub test id (i16), flags (bit0 more
        /// than one packet, bit1 random data payload, bit2 fast FSK), packet count (i16), stop
        /// timer (u16), then the additional bytes.
        /// </summary>
        public bool StartTestCase_V_1_3(int testId, CoilType coilType, SectionID section, bool setPotentialPower = false, bool clearTestBeforeStart = true,
            List<byte> additionalBytes = null, bool configMoreThan1Packet = false, int packetCount = -1, bool enableCoilSelection = true, int testStopTimer = 0,
            bool enableRandomDataPayload = false, bool fastFSK = false, int subTestId = -1)
        {
            PrepareTest(coilType, setPotentialPower, clearTestBeforeStart, enableCoilSelection);
            List<byte> args = new List<byte>();
            AddU16(args, testId);
            AddU16(args, subTestId);
            args.Add((byte)((configMoreThan1Packet ? 1 : 0) | (enableRandomDataPayload ? 2 : 0) | (fastFSK ? 4 : 0)));
            AddU16(args, packetCount);
            AddU16(args, testStopTimer);
            if (additionalBytes != null)
                args.AddRange(additionalBytes);
            return StartSection((int)section, args);
        }

        /// <summary>Starts a PPDE 1.1 section with the test id (u16) as its argument.</summary>
        public bool startTestCaseQuavilorPpdeV110(int testId, CoilType coilType, SectionID_PPDE_1_0 section, bool setPotentialPower = false, bool clearTestBeforeStart = true, bool enableCoilSelection = true)
        {
            PrepareTest(coilType, setPotentialPower, clearTestBeforeStart, enableCoilSelection);
            List<byte> args = new List<byte>();
            AddU16(args, testId);
            return StartSection((int)section, args);
        }

        /// <summary>
        /// Starts a PPDE 2.0 section: test id (u16), flags (bit0 more than one packet), packet
        /// count (i16), then the additional bytes.
        /// </summary>
        public bool startTestCaseQuavilorPpdeV2_0(int testId, CoilType coilType, SectionID_PPDE_2_0 section, bool setPotentialPower = false, bool clearTestBeforeStart = true,
            bool enableCoilSelection = true, List<byte> additionalBytes = null, bool configMoreThan1Packet = false, int packetCount = -1)
        {
            PrepareTest(coilType, setPotentialPower, clearTestBeforeStart, enableCoilSelection);
            List<byte> args = new List<byte>();
            AddU16(args, testId);
            args.Add((byte)(configMoreThan1Packet ? 1 : 0));
            AddU16(args, packetCount);
            if (additionalBytes != null)
                args.AddRange(additionalBytes);
            return StartSection((int)section, args);
        }
        #endregion
    }

    /// <summary>One ADC register reading: channel and value in the channel's unit.</summary>
    public class LSADC_DataRead
    {
        public MeasurementChannels m_Channel;
        public double dValue;

        public LSADC_DataRead(MeasurementChannels channel, double value)
        {
            m_Channel = channel;
            dValue = value;
        }
    }

    /// <summary>Fast FSK cycle settings of FastFSKCycleConfiguration.</summary>
    public enum CycleConfiguration
    {
        Default = 0,
    }

    /// <summary>The loads of the controller's e-load (SetEload).</summary>
    public enum Eload
    {
        Eload_0 = 0,
        PTX_LOAD_1 = 1,
    }
}
