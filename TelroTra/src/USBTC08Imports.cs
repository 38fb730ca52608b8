/*
 * Declares native exports of the usbtc08 library as static extern methods, each bound to its
 * export by EntryPoint. TC08OpenUnit yields the short handle that every other declaration takes as
 * its first argument, so a unit must be opened before any other call.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TelroTra
{
    /// <summary>
    /// Calls into the TC-08 thermocouple logger driver (usbtc08). Only the functions
    /// ThermoMuxLogger uses are declared.
    /// </summary>
    public static class USBTC08Imports
    {
        public static class Imports
        {
            /// <summary>
            /// The library is loaded by name on the first call; if it cannot be found, that call
            /// throws DllNotFoundException.
            /// </summary>
            const string DRIVER = "usbtc08.dll";

            public enum TempUnit : int
            {
                USBTC08_UNITS_CENTIGRADE = 0,
                USBTC08_UNITS_FAHRENHEIT = 1,
                USBTC08_UNITS_KELVIN = 2,
                USBTC08_UNITS_RANKINE = 3,
            }

            /// <summary>Handle of the opened unit; 0 = no unit found, negative = error.</summary>
            [DllImport(DRIVER, EntryPoint = "usb_tc08_open_unit")]
            public static extern short TC08OpenUnit();

            [DllImport(DRIVER, EntryPoint = "usb_tc08_close_unit")]
            public static extern short TC08CloseUnit(short handle);

            [DllImport(DRIVER, EntryPoint = "usb_tc08_stop")]
            public static extern short TC08Stop(short handle);

            /// <summary>
            /// With the default ANSI marshalling, tc_type is passed as a single byte.
            /// </summary>
            [DllImport(DRIVER, EntryPoint = "usb_tc08_set_channel")]
            public static extern short TC08SetChannel(short handle, short channel, char tc_type);

            /// <summary>
            /// string_length should not exceed the StringBuilder's capacity, because the driver
            /// writes into that buffer.
            /// </summary>
            [DllImport(DRIVER, EntryPoint = "usb_tc08_get_formatted_info")]
            public static extern short TC08GetFormattedInfo(short handle, StringBuilder unit_info, short string_length);

            [DllImport(DRIVER, EntryPoint = "usb_tc08_get_minimum_interval_ms")]
            public static extern int TC08GetMinIntervalMS(short handle);

            [DllImport(DRIVER, EntryPoint = "usb_tc08_run")]
            public static extern int TC08Run(short handle, int interval_ms);

            [DllImport(DRIVER, EntryPoint = "usb_tc08_get_temp")]
            public static extern int TC08GetTemp(short handle, float[] temp_buffer, int[] times_ms_buffer, int buffer_length, out short overflow, short channel, TempUnit units, short fill_missing);

            /// <summary>
            /// The pointer parameter makes this unsafe: callers need an unsafe context and a fixed
            /// or stack-allocated short.
            /// </summary>
            [DllImport(DRIVER, EntryPoint = "usb_tc08_get_single")]
            public static extern unsafe short TC08GetSingle(short handle, float[] temp, short* overflow_flags, TempUnit units);
        }
    }
}
