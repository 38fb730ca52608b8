/*
 * Finds an Arduino among the Windows serial ports with a WMI query of Win32_SerialPort, opens it
 * at 115200 baud and reads text from it. Open must run before ReadLine or ReadExisting, because
 * both use the single static port that Open creates. IsArdunioOpen records whether the last Open
 * succeeded. GetPortNames runs its own WMI query to list the serial ports by description. Most
 * failures are logged through the framework debug logger instead of thrown, so callers get empty
 * strings, false or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using AppFrameWork;
using System.IO.Ports;

namespace TelroTra.Communication
{
    public static class Ardunio
    {
        /// <summary>
        /// The one port every method uses. It stays null until Open runs, so a read before that
        /// fails and is logged.
        /// </summary>
        private static SerialPort myPort;

        /// <summary>
        /// Filled only by DetectSerialPort, with the port description as key and the device ID,
        /// such as COM3, as value. It is null until GetPortNames first runs.
        /// </summary>
        public static Dictionary<string, string> SerialComports
        {
            get;
            set;
        }
        /// <summary>
        /// Set only by Open: true after the port opened without an exception, false on every other
        /// path through Open.
        /// </summary>
        public static bool IsArdunioOpen
        {
            get;
            set;
        } = false;
        /// <summary>
        /// The returned string keeps its initial empty value on every path, so callers learn the
        /// outcome from IsArdunioOpen, not from this result.
        /// </summary>
        public static string Open()
        {
            string CompOpen = "";

            try
            {
                // Closes the port from an earlier call before replacing it, so a repeated Open
                // does not leave the old handle open.
                if (myPort != null)
                    myPort.Close();

                myPort = new SerialPort();
                // Must match the rate the connected device sends at. The other line settings keep
                // the SerialPort defaults.
                myPort.BaudRate = 115200;
                string PortID = AutodetectArduinoPort();

                // No matching port was found, so the method stops before opening anything and
                // reports closed.
                if (PortID == null)
                {
                    IsArdunioOpen = false;
                    return CompOpen;
                }

                myPort.PortName = PortID;
                myPort.Open();
                IsArdunioOpen = true;
            }
            catch (Exception ex)
            {
                IsArdunioOpen = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugError, "Ardunio : Open() - " + "\nComport ID -" + CompOpen.ToString() , ex);
            }
            return CompOpen;
        }

        /// <summary>
        /// Blocks until a newline arrives or the port's ReadTimeout passes. Trim then removes
        /// surrounding whitespace, including a carriage return left before the newline. Any
        /// failure, including a call before Open, is logged and gives an empty string.
        /// </summary>
        public static String ReadLine()
        {
            string Line = "";

            try
            {
                Line = myPort.ReadLine().Trim();
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugError, "Ardunio : ReadLine() - ", ex);
            }
            return Line;
        }

        /// <summary>
        /// Returns whatever is already buffered, trimmed, without waiting. An empty result can mean
        /// either no data or a logged failure.
        /// </summary>
        public static String ReadExisting()
        {
            string Line = "";
            try
            {
                Line = myPort.ReadExisting().Trim();
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugError, "Ardunio : ReadLine() - ", ex);
            }
            return Line;
        }

        public static Dictionary<string, string> GetPortNames()
        {
            // Requeries the ports on each call, replacing SerialComports. DetectSerialPort's
            // true/false result is ignored here.
            DetectSerialPort();
            return SerialComports;
        }

        //Auto-detect
        private static string AutodetectArduinoPort()
        {
            // Returns the device ID of the first port whose description contains "Arduino"
            // (case-sensitive), in the order WMI lists the ports. Returns null when none matches
            // or when the query throws a ManagementException. Other exception types reach the
            // caller.
            ManagementScope connectionScope = new ManagementScope();
            SelectQuery serialQuery = new SelectQuery("SELECT * FROM Win32_SerialPort");
            ManagementObjectSearcher bjectSearcher = new ManagementObjectSearcher(connectionScope, serialQuery);

            try
            {
                foreach (ManagementObject item in bjectSearcher.Get())
                {
                    string desc = item["Description"].ToString();
                    string deviceId = item["DeviceID"].ToString();

                    if (desc.Contains("Arduino"))
                    {
                        return deviceId;
                    }
                }
            }
            catch (ManagementException ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugError, "Ardino : AutodetectArduinoPort() " + ex);
            }
            return null;
        }

        /// <summary>
        /// Rebuilds SerialComports keyed by description; a repeated description gets its device ID
        /// appended to keep keys distinct. Returns true only when
        /// more than one port is found.
        /// </summary>
        private static Boolean DetectSerialPort()
        {
            // A new dictionary on each call, so ports removed since the last call disappear from
            // the list.
            SerialComports = new Dictionary<string, string>();

            ManagementScope connectionScope = new ManagementScope();
            SelectQuery serialQuery = new SelectQuery("SELECT * FROM Win32_SerialPort");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(connectionScope, serialQuery);

            try
            {
                foreach (ManagementObject item in searcher.Get())
                {
                    string desc = item["Description"].ToString();
                    string deviceId = item["DeviceID"].ToString();

                    // Example: two ports both described "USB Serial" on COM3 and COM4 give the
                    // keys "USB Serial" and "USB Serial (COM4)".
                    if (SerialComports.ContainsKey(desc))
                        desc = desc + " (" + deviceId + ")";
                    SerialComports.Add(desc, deviceId);
                }

                if (SerialComports.Count > 1)
                    return true;
            }
            catch (ManagementException ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugError, "Ardunio : DetectSerialPort() - ", ex);
            }
            return false;
        }
    }
}
