/*
 * Declares two enums: a choice between Baseboard and Eload, and ADC data-log states including DMA
 * error codes.
 */
namespace TelroTra
{
    public enum FRAMEnum
    {
        Baseboard,
        Eload
    }

    public enum LSADC_DataLogStatus
    {
        RUNNING = 0,
        STOPPED = 1,
        INVALID_DMA_ReadBuffer = 2,
        INVALID_DMA_BufferCnt = 3,
        INVALID_DMA_ChIndex = 4,
        NONE = 5
    }
}
