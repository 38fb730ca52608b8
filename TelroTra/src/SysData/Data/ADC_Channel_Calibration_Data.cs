/*
 * Calibration record for one ADC channel that starts unassigned, with type and channel both NONE
 * and empty calibration data.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TelroTra.SysData.Data
{
    public class ADC_Channel_Calibration_Data : ChannelBaseClass
    {
        public ADC_Channel ADC_Channel { get; set; }

        public ADC_Channel_Calibration_Data()
        {
            Type = CalibrationDataType.NONE;
            ADC_Channel = ADC_Channel.NONE;
            // A non-generic SortedList keeps its keys ordered, and the keys it holds must be
            // comparable with one another.
            CalData = new SortedList();
        }
    }
}
