/*
 * Drives a USB thermocouple logger through the USBTC08Imports native calls, using one static
 * device handle and channel list that every instance shares. ConnectMux opens the unit through
 * OpenThermoMux when no handle is held, ConfigureThermoMux then sets each configured channel to
 * type K, and ConfigureStreamValues starts streaming at the unit's minimum interval. The
 * GetTemperature methods read the buffered samples of each channel and return them as per-channel
 * lists, byte lists or tuples, while GetCurrentTempVales takes one reading of all channels. A
 * background worker starts WMI watchers for plug and unplug events, and an unplug closes the unit
 * and clears the handle unless an open is under way. The TemperatureDataEnabled and
 * TemperatureStreamEnable flags on FWAppObj.FWHost.RTDataManager follow these state changes.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using System.Windows.Forms;

namespace TelroTra
{
    public class ThermoMuxLogger
    {

        /// <summary>
        /// Static, so only the first constructed instance creates and starts it; later constructors
        /// see it non-null and skip it.
        /// </summary>
        public static System.ComponentModel.BackgroundWorker bgwDriveDetector = null;
        /// <summary>
        /// ConfigureStreamValues overwrites it with the unit's minimum sampling interval in
        /// milliseconds before streaming starts.
        /// </summary>
        static int minimunTimeinterval = 300;
        /// <summary>
        /// True only while OpenThermoMux runs; CloseThermoMux and DeviceRemovedEvent do nothing
        /// while it is set, so an unplug event during the open does not close the handle being
        /// obtained.
        /// </summary>
        static bool OpenThermomuxExtered = false;
        static bool Detacheventhit = false;
        /// <summary>
        /// The code treats only a positive value as an open unit; it is reset to 0 on close, on
        /// unplug, and by every constructor.
        /// </summary>
        static short _handle;
        /// <summary>
        /// Its order sets the order of the SetChannels calls and of the per-channel buffers in
        /// GetTemperatureValues and GetTemperatureByteValues.
        /// </summary>
        private static List<ThermoMuxChannel> _ConfiguredChannels = null;

        public const Char TC_TYPE_K = 'K';
        /// <summary>
        /// The result code that SetChannels and GetCurrentTempVales compare against as success.
        /// </summary>
        public const int PICO_OK = 1;
        /// <summary>
        /// Number of channels that GetTemperatureVals and GetCurrentTempVales read, regardless of
        /// the configured list.
        /// </summary>
        public const int USBTC08_MAX_CHANNELS = 8;

        /// <summary>
        /// Filled by GetThermoLoggerObject; the public constructor can still make more instances,
        /// and each one resets the shared channel list and handle.
        /// </summary>
        static ThermoMuxLogger ObjThermomux = null;

        #region Constructors
        public static ThermoMuxLogger GetThermoLoggerObject()
        {
            if (ObjThermomux == null)
                ObjThermomux = new ThermoMuxLogger();
            return ObjThermomux;
        }
        public ThermoMuxLogger()
        {
            // Resets the shared static state, so constructing a second instance clears a handle
            // that is already open.
            _ConfiguredChannels = new List<ThermoMuxChannel>() { ThermoMuxChannel.ThermoMuxChannel1, ThermoMuxChannel.ThermoMuxChannel2 };
            _handle = 0;
            if (bgwDriveDetector == null)
            {
                bgwDriveDetector = new System.ComponentModel.BackgroundWorker();
                bgwDriveDetector.DoWork += new System.ComponentModel.DoWorkEventHandler(bgwDriveDetector_DoWork);
                bgwDriveDetector.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Rebuilds the list instead of appending to it: passing a list of one channel gives three
        /// entries, channels 1 and 2 first, and passing channel 1 again gives it twice.
        /// </summary>
        public void UpdateThermoMuxChannels(List<ThermoMuxChannel> thermoMuxes)
        {
            _ConfiguredChannels = new List<ThermoMuxChannel>() { ThermoMuxChannel.ThermoMuxChannel1, ThermoMuxChannel.ThermoMuxChannel2 };
            // The unit's channels are set only on the next SetChannels call, not here.
            _ConfiguredChannels.AddRange(thermoMuxes);
        }

        #endregion

        #region Methods

        /// <summary>
        /// With a positive handle it reports success without reopening; otherwise success depends
        /// on OpenThermoMux, which blocks for about 5 s when it succeeds. TemperatureDataEnabled is
        /// set to match, and on an exception the result is false and the flag keeps its earlier
        /// value.
        /// </summary>
        public bool ConnectMux()
        {
            bool retVal = false;
            try
            {
                if (!(_handle > 0))
                {
                    if (OpenThermoMux())
                    {
                        FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;
                        retVal = true;
                    }
                    else
                    {
                        retVal = false;
                        FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;
                    }
                }
                else
                {
                    retVal = true;
                    FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;
                }
            }
            catch (Exception exc)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "ThermoMuxLogger-> ConnectMux()" + exc);
            }
            return retVal;
        }
        /// <summary>
        /// Stops streaming and clears both data flags but keeps the handle, so the unit stays open
        /// until CloseThermoMux. The result is false on every path.
        /// </summary>
        public bool CloseMux()
        {
            bool retVal = false;
            try
            {
                if (_handle > 0)
                {
                    // Blocks the calling thread for about 4 s in total around the stop call.
                    Thread.Sleep(3000);
                    Int16 result = USBTC08Imports.Imports.TC08Stop(_handle);
                    Thread.Sleep(1000);
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "ThermoMuxLogger Stopped");
                    FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;
                    FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
                }
            }
            catch (Exception exc)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "ThermoMuxLogger-> CloseMux()" + exc);
            }

            return retVal;
        }
        /// <summary>
        /// Sets each configured channel to thermocouple type K. retVal is set to true again at the
        /// start of each pass, so the result reflects only the last channel: if channel 1 fails and
        /// channel 2 succeeds, it returns true. An empty list returns false.
        /// </summary>
        public static bool SetChannels()
        {
            bool retVal = false;
            try
            {
                for (short c = 0; c < _ConfiguredChannels.Count; c++)
                {
                    retVal = true;
                    // The enum value, cast to Int16, is the channel number passed to the driver.
                    Int16 result = USBTC08Imports.Imports.TC08SetChannel(_handle, (Int16)_ConfiguredChannels[c], TC_TYPE_K);
                    if (!(result == PICO_OK))
                    {
                        // c is the position in the list, not the channel number.
                        FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "ThermoMuxLogger-> Unable to set Channels- " + c);
                        retVal = false;
                    }
                }
            }
            catch (Exception exc)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "ThermoMuxLogger-> SetChannels()" + exc);
            }
            return retVal;
        }
        public void GetThermoMuxDeviceInfo()
        {
            System.Text.StringBuilder description = new System.Text.StringBuilder(256);

            if (!(_handle < 0))
            {
                // The capacity passed, 256, matches the builder's size.
                USBTC08Imports.Imports.TC08GetFormattedInfo(_handle, description, 256);
            }
        }
        /// <summary>
        /// Connects, and then sets the channels only if the connection enabled temperature data.
        /// The result is false on every path.
        /// </summary>
        public bool ConfigureThermoMux(bool ismeasureCurrent)
        {
            bool retVal = false;
            try
            {
                ConnectMux();
                // Reads the flag that ConnectMux sets instead of its return value; if ConnectMux
                // threw, the flag keeps whatever value it had before.
                if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                {
                    SetChannels();
                    Thread.Sleep(200);
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "ThermoMuxLogger-> Configuration entered");
                }
            }
            catch (Exception exc)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "ThermoMuxLogger-> SetChannels()" + exc);
            }
            return retVal;
        }
        /// <summary>
        /// Meant to follow ConfigureThermoMux so the channels are set. It starts streaming at the
        /// shortest interval the unit reports and keeps that interval in minimunTimeinterval.
        /// </summary>
        public bool ConfigureStreamValues()
        {
            bool retVal = false;
            minimunTimeinterval = USBTC08Imports.Imports.TC08GetMinIntervalMS(_handle);
            int status = USBTC08Imports.Imports.TC08Run(_handle, minimunTimeinterval);
            return retVal;
        }

        /// <summary>
        /// Reads up to 1024 buffered samples for each configured channel, one channel at a time
        /// with a 10 ms pause between reads, and groups the samples by channel in a dictionary. On
        /// an exception it returns whatever was collected so far.
        /// </summary>
        public Dictionary<ThermoMuxChannel, List<MuxtemperatureData>> GetTemperatureValues()
        {
            Dictionary<ThermoMuxChannel, List<MuxtemperatureData>> _temperaturRawVals = new Dictionary<ThermoMuxChannel, List<MuxtemperatureData>>();
            try
            {
                int result = 0;
                Int16 u = 0;
                // One 1024-slot buffer per list position; the same times array is passed to every
                // read.
                float[][] temperature = new float[_ConfiguredChannels.Count][];
                int size = 1024;
                // Nine slots, indexed by list position.
                short[] overflow = new short[USBTC08_MAX_CHANNELS + 1];
                int[] times = new int[size];
                for (int c = 0; c < _ConfiguredChannels.Count; c++)
                {
                    temperature[c] = new float[size];
                }

                for (u = 0; u < _ConfiguredChannels.Count; u++)
                {
                    // u is the position in the list; the read uses the ThermoMuxChannel value held
                    // at that position.
                    result = USBTC08Imports.Imports.TC08GetTemp(_handle, temperature[u], times, size, out overflow[u], (Int16)_ConfiguredChannels[u], USBTC08Imports.Imports.TempUnit.USBTC08_UNITS_CENTIGRADE, 0);
                    Thread.Sleep(10);
                }

                for (int c = 0; c < _ConfiguredChannels.Count; c++)
                {
                    // The key already exists only when a channel appears more than once in the
                    // list; with [1, 2, 1], the samples from positions 0 and 2 both go into
                    // channel 1's list.
                    if (_temperaturRawVals.ContainsKey(_ConfiguredChannels[c]))
                    {
                        for (int r = 0; r < temperature[c].Length; r++)
                        {
                            // Buffer slots the driver did not fill stay 0 and are skipped; a
                            // reading of exactly 0 °C is skipped as well. Times are divided by
                            // 1000, so 2500 ms becomes 2.5 s.
                            if (times[r] != 0 && temperature[c][r] != 0)
                                _temperaturRawVals[_ConfiguredChannels[c]].Add(new MuxtemperatureData((double)times[r] / 1000, temperature[c][r]));
                        }
                    }
                    else
                    {
                        // Creates the channel's list, then adds the samples that pass the filter.
                        _temperaturRawVals.Add(_ConfiguredChannels[c], new List<MuxtemperatureData>());
                        for (int r = 0; r < temperature[c].Length; r++)
                        {
                            if (times[r] != 0 && temperature[c][r] != 0)
                                _temperaturRawVals[_ConfiguredChannels[c]].Add(new MuxtemperatureData((double)times[r] / 1000, temperature[c][r]));
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "ThermoMux-> GetTemperatureValues() " + exc);
            }
            return _temperaturRawVals;
        }
        /// <summary>
        /// Same read as GetTemperatureValues, but it returns one list per list position in list
        /// order, so a repeated channel gives separate lists.
        /// </summary>
        public List<List<byte>> GetTemperatureByteValues()
        {
            List<List<byte>> _temperaturRawValsInByteFormat = new List<List<byte>>();
            try
            {
                int result = 0;
                Int16 u = 0;
                float[][] temperature = new float[_ConfiguredChannels.Count][];
                int size = 1024;
                short[] overflow = new short[USBTC08_MAX_CHANNELS + 1];
                int[] times = new int[size];
                for (int c = 0; c < _ConfiguredChannels.Count; c++)
                {
                    temperature[c] = new float[size];
                }

                for (u = 0; u < _ConfiguredChannels.Count; u++)
                {
                    result = USBTC08Imports.Imports.TC08GetTemp(_handle, temperature[u], times, size, out overflow[u], (Int16)_ConfiguredChannels[u], USBTC08Imports.Imports.TempUnit.USBTC08_UNITS_CENTIGRADE, 0);
                    Thread.Sleep(10);
                }

                for (int c = 0; c < _ConfiguredChannels.Count; c++)
                {
                    List<byte> _tempSet = new List<byte>();
                    for (int r = 0; r < temperature[c].Length; r++)
                    {
                        if (times[r] != 0 && temperature[c][r] != 0)
                            _tempSet.Add((byte)temperature[c][r]);
                    }
                    _temperaturRawValsInByteFormat.Add(_tempSet);
                }
            }
            catch (Exception exc)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "ThermoMux-> GetTemperatureByteValues() " + exc);
            }
            return _temperaturRawValsInByteFormat;
        }
        /// <summary>
        /// Reads channel numbers 0 to 7 directly, ignoring the configured list, and pairs each
        /// channel number, stored as a float, with its readings rounded to two decimals: 21.456
        /// becomes 21.46. Pauses are 5 ms here.
        /// </summary>
        public List<System.Tuple<float, List<float>>> GetTemperatureVals ()
        {
            List<System.Tuple<float, List<float>>> tempVals = new List<System.Tuple<float, List<float>>>();
            try
            {
                int result = 0;
                Int16 u = 0;
                float[][] temperature = new float[USBTC08_MAX_CHANNELS][];
                int size = 1024;
                short[] overflow = new short[USBTC08_MAX_CHANNELS + 1];
                int[] times = new int[size];
                for (int c = 0; c < USBTC08_MAX_CHANNELS; c++)
                {
                    temperature[c] = new float[size];
                }

                for (u = 0; u < USBTC08_MAX_CHANNELS; u++)
                {
                    result = USBTC08Imports.Imports.TC08GetTemp(_handle, temperature[u], times, size, out overflow[u], u, USBTC08Imports.Imports.TempUnit.USBTC08_UNITS_CENTIGRADE, 0);
                    Thread.Sleep(5);
                }

                for (int c = 0; c < USBTC08_MAX_CHANNELS; c++)
                {
                    List<float> _tempVals = new List<float>();
                    // A channel whose first slot is 0 is left out entirely instead of getting an
                    // empty list, so fewer than eight tuples can come back.
                    if (temperature[c][0] != 0)
                    {
                        for (int r = 0; r < temperature[c].Length; r++)
                        {
                            if (times[r] != 0 && temperature[c][r] != 0)
                                _tempVals.Add((float)Math.Round(temperature[c][r],2));
                        }
                        Tuple<float, List<float>> _tempData = new Tuple<float, List<float>>(c, _tempVals);
                        tempVals.Add(_tempData);
                    }
                }
            }
            catch (Exception exc)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "ThermoMux-> GetTemperatureVals() " + exc);
            }
            return tempVals;
        }
        /// <summary>
        /// Takes one immediate reading of all channels; it is unsafe because overflow is passed by
        /// pointer. If the driver does not return PICO_OK, the list is empty.
        /// </summary>
        public unsafe List<float> GetCurrentTempVales()
        {
            List<float> _Vals = new List<float>();
            try
            {
                Int16 result;
                Int32 u;
                // Nine slots: index 0 plus channels 1 to 8.
                float[] _temp = new float[9];
                Int16 overflow;

                // Read the current value of all channels
                result = USBTC08Imports.Imports.TC08GetSingle(_handle, _temp, &overflow, USBTC08Imports.Imports.TempUnit.USBTC08_UNITS_CENTIGRADE);

                if (result == PICO_OK)
                {
                    // Takes indexes 1 to 8, so list position u - 1 always holds channel u.
                    for (u = 1; u <= USBTC08_MAX_CHANNELS; u++)
                    {
                        _Vals.Add((float)Math.Round(_temp[u] , 2));
                    }
                }
            }
            catch (Exception exc)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "ThermoMux-> GetCurrentTempVales() " + exc);
            }
            return _Vals;
        }
        /// <summary>
        /// Clears the handle, marks an open as under way, and opens a unit. On success it blocks
        /// for 5 s; on failure it disables temperature data and shows a message box. There is no
        /// try block, so an exception from the driver call leaves OpenThermomuxExtered true, and
        /// CloseThermoMux and the unplug handler then do nothing.
        /// </summary>
        public static bool OpenThermoMux()
        {
            bool retVal = false;

            _handle = 0;
            OpenThermomuxExtered = true;
            Detacheventhit = false;
            _handle = USBTC08Imports.Imports.TC08OpenUnit();
            if (_handle > 0)
            {
                Thread.Sleep(5000);
                retVal = true;
            }
            else
            {
                retVal = false;
                FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;
                FWAppObj.FWHost.ShowMessage("Error while opening Thermo-Mux device make sure to connect thermomux and try again, if still problem exits restart Application and try again.", null, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1,
                                                   MessageBoxOptions.DefaultDesktopOnly, true, null, false);
            }
            // Cleared on both paths, which lets close and unplug handling run again.
            OpenThermomuxExtered = false;
            return retVal;
        }
        /// <summary>
        /// Closes the unit, resets the handle and clears both data flags unless an open is under
        /// way. It calls the driver even when the handle is already 0, and returns false on every
        /// path.
        /// </summary>
        public static bool CloseThermoMux()
        {
            bool retVal = false;
            if (!OpenThermomuxExtered)
            {
                USBTC08Imports.Imports.TC08CloseUnit(_handle);
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "ThermoMux CloseThermoMux() Entered - " + _handle);
                _handle = 0;
                Thread.Sleep(100);
                FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            }
            return retVal;
        }
        #endregion

        #region Background Workers Methods
        /// <summary>
        /// Runs on the worker thread, and each query checks every second for a plug-and-play device
        /// with the given name being created or deleted. Start returns at once, so DoWork finishes
        /// while the watchers keep raising events.
        /// </summary>
        private void bgwDriveDetector_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            //For device Insert

            WqlEventQuery insertQuery = new WqlEventQuery("SELECT * FROM __instanceCreationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_PnPEntity' and TargetInstance.name = 'Pico USB TC-08'");
            ManagementEventWatcher insertWatcher = new ManagementEventWatcher(insertQuery);
            insertWatcher.EventArrived += new EventArrivedEventHandler(DeviceInsertedEvent);
            insertWatcher.Start();

            //For device Removal
            WqlEventQuery removeQuery = new WqlEventQuery("SELECT * FROM __instanceDeletionEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_PnPEntity' and TargetInstance.name = 'Pico USB TC-08'");
            ManagementEventWatcher removeWatcher = new ManagementEventWatcher(removeQuery);
            removeWatcher.EventArrived += new EventArrivedEventHandler(DeviceRemovedEvent);
            removeWatcher.Start();
        }
        /// <summary>
        /// Only logs; the unit is not reopened here, so a caller must call ConnectMux again.
        /// </summary>
        private void DeviceInsertedEvent(object sender, EventArrivedEventArgs e)
        {
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "ThermoMux DeviceInsertedEvent() Entered, handle: - " + _handle);
        }
        private void DeviceRemovedEvent(object sender, EventArrivedEventArgs e)
        {
            // Skipped while OpenThermoMux runs, so the handle it is obtaining is not closed.
            // Otherwise the handle becomes 0, and the next ConnectMux reopens the unit.
            if (!OpenThermomuxExtered)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "ThermoMux DeviceRemovedEvent() Entered, handle: - " + _handle);
                USBTC08Imports.Imports.TC08CloseUnit(_handle);
                _handle = 0;
                FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            }
        }
        #endregion
    }
}
