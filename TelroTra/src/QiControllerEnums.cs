namespace TelroTra
{
    /// <summary>
    /// The controller's DMA streams; the value is the DMA number sent with READ_DMA / RESET_DMA.
    /// </summary>
    public enum DMAList
    {
        DMA0_QiPacketStream = 0,
        DMA1_AC_ADC = 1,
        DMA2_DC_ADC = 2,
        DMA3_USB_Power = 3,
    }

    public enum Config_QI_Timestamp
    {
        Start_Timer,
        Reset_Timstamp,
    }

    /// <summary>
    /// Packet timers of the controller; the register is Qi_Controller.REG_PACKET_TIMER + value.
    /// </summary>
    public enum Packet_Timers
    {
        Timer_SS_Val = 0,
        NegotiationPhase_Wait_ResTimeOut = 1,
        PTphase_ControlError_Timeout = 2,
    }

    public enum StreamerThreadState
    {
        NONE,
        BUSY,
        STOP,
        Started,
        Stopped,
        STM_In_Progress,
    }

    public enum FwMsgCfgType
    {
        Unknown,
        AfterPDC,
    }

    /// <summary>
    /// Samples per DMA chunk.
    /// </summary>
    public enum STREAMER_BUFFER_SIZE
    {
        Sample_1452 = 1452,
    }

    /// <summary>
    /// Controller configurations selected with SetControllerConfiguration.
    /// </summary>
    public enum ControllerConfigEnum
    {
        USBHOST = 1,
        USBCLIENT = 2,
        REBOOT = 3,
        Factory_Configuration = 4,
    }
}
