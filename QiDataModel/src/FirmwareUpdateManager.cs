/*
 * Puts new firmware onto a controller in two stages and offers a reboot. UpdatedFWtoSDcard finds a
 * removable drive that is not ready and switches the controller to USB-host mode so that drive
 * becomes readable. It then wipes the drive, copies the files and subfolders of the application's
 * Firmware_Files folder onto it, and switches the controller back to USB-client mode.
 * UpdateEloadFw finds the eload serial port, either from its USB VID/PID through WMI or from a
 * dialog, and keeps it in _strEloadcomport. It then opens that port at 1200 baud for a second and
 * runs bossac.exe to flash a binary over it. The prompts shown lead the user from the SD card
 * stage to the eload stage and then to a power cycle.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows.Forms;

namespace QiDataModel
{
    public class FirmwareUpdateManager
    {
        private TelroTra.Qi_Controller _pdController = null;
        /// <summary>
        /// Set by UpdateEloadFw and read by EraseSAM and GetComportPort2, so those need it set
        /// first; an empty string means no port was found or chosen.
        /// </summary>
        private string _strEloadcomport = "";
        private bool _isEloadFWupdating = false;

        public FirmwareUpdateManager()
        {
            _pdController = new TelroTra.Qi_Controller();
        }

        /// <summary>
        /// Returns true only when every copy finished. A drive that never becomes ready, or an
        /// exception from any step, shows the manual procedure and returns false. Every path that
        /// gets past the first drive check ends with the controller in USB-client mode, even after
        /// an exception.
        /// </summary>
        public bool UpdatedFWtoSDcard()
        {
            bool isSuccess = false;
            // Manual steps appended to both failure messages below.
            string updatemsg = "\n" +
           @"Manual firmware update procedure:
1. Connect firmware update USB port of C3 to the test PC using standard USB Type-B cable where TestLab-WP-TPR-C3 Application is running
2. Press the reset button on the back-side of the C3 controller
3. Wait for the test PC to detect a new removable USB drive
4. Copy all the files from ""C:\TestLab\TestLab-WP-TPR-C3\Firmware_Files"" folder into newly detected removable USB drive
5. Power cycle the C3 controller using the push button on the left top corner in the front panel of C3 controller
Note1. If Step-4 fails, format the C3 SD card's removable drive that appears in the Test PC after connecting FW update USB cable
Note2. If the above step(Note1) Fails, remove the SD card, connect it to the Test PC, and format it";

            try
            {

                DriveInfo[] allDrives = DriveInfo.GetDrives();
                // The drive is looked for while it is not ready, that is listed but not readable
                // yet; if there is none, the user is asked to reconnect and the controller mode is
                // left untouched.
                DriveInfo drivinfo = allDrives.FirstOrDefault(x => x.DriveType == DriveType.Removable && x.IsReady == false);
                if (drivinfo == null)
                {
                    AppFrameWork.FWAppObj.FWHost.ShowMessage("Unable to access the controller. Please reconnect the USB cable and power cycle the C3 before retrying.");
                    return false;
                }
                // Host mode and the 3 s wait come before the second lookup, which requires a drive
                // with the same name to now be ready.
                _pdController.SetControllerConfiguration(TelroTra.ControllerConfigEnum.USBHOST);
                Thread.Sleep(3000);
                DriveInfo[] allDrives_new = DriveInfo.GetDrives();
                // Matching by name keeps the writes below on the drive found in the first lookup.
                DriveInfo drivinfo1 = allDrives.FirstOrDefault(x => (x.DriveType == DriveType.Removable) && (x.Name == drivinfo.Name) && (x.IsReady == true));
                if (drivinfo1 != null)
                {
                    // Errors while wiping are ignored (clearFolder also swallows its own), so old
                    // files can remain; the copies below overwrite files of the same name.
                    try
                    {
                        clearFolder(drivinfo1.Name);
                    }
                    catch (Exception ex)
                    {
                    }
                    string fileName;
                    string destFile;
                    // AppDataFolder is joined without a separator, so it has to end with one. The
                    // three top-level files are copied by fixed name; a missing source throws into
                    // the outer catch and counts as failure.
                    fileName = AppFrameWork.FWAppObj.FWHost.AppDataFolder + @"Firmware_Files" + "\\" + "BOOT.BIN";
                    destFile = drivinfo1.Name + "\\" + "BOOT.BIN";
                    File.Copy(fileName, destFile, true);
                    Thread.Sleep(200);
                    fileName = AppFrameWork.FWAppObj.FWHost.AppDataFolder + @"Firmware_Files" + "\\" + "image.ub";
                    destFile = drivinfo1.Name + "\\" + "image.ub";
                    File.Copy(fileName, destFile, true);
                    Thread.Sleep(200);
                    fileName = AppFrameWork.FWAppObj.FWHost.AppDataFolder + @"Firmware_Files" + "\\" + "start.sh";
                    destFile = drivinfo1.Name + "\\" + "start.sh";
                    File.Copy(fileName, destFile, true);
                    Thread.Sleep(200);
                    // Each subfolder one level below Firmware_Files is recreated on the drive root
                    // under its last path segment, and only its files are copied into it, not
                    // nested folders. Example: with drive name "E:\",
                    // "...\Firmware_Files\lib\a.bin" gives paths1 ending in "lib", creates
                    // "E:\lib" and copies to "E:\lib\a.bin".
                    string[] directories = System.IO.Directory.GetDirectories((AppFrameWork.FWAppObj.FWHost.AppDataFolder + @"Firmware_Files" + "\\"));
                    destFile = drivinfo1.Name;
                    foreach (string item in directories)
                    {
                        string[] files = Directory.GetFiles(item);
                        string[] paths1 = item.Split('\\');
                        if (!Directory.Exists(destFile + paths1[paths1.Length - 1]))
                            Directory.CreateDirectory((destFile + paths1[paths1.Length - 1]));
                        foreach (string item1 in files)
                        {
                            string[] paths = item1.Split('\\');
                            System.IO.File.Copy(item1, destFile + paths1[paths1.Length - 1] + "\\" + paths[paths.Length - 1], true);
                            Thread.Sleep(100);
                        }
                    }
                    isSuccess = true;
                }
                else
                {
                    // Reached when the drive did not become ready within the wait; isSuccess stays
                    // false.
                    AppFrameWork.FWAppObj.FWHost.ShowMessage("Firmware update failed! Please update the firmware manually. " + System.Environment.NewLine + updatemsg, ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information,
                                                                      MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                }

                _pdController.SetControllerConfiguration(TelroTra.ControllerConfigEnum.USBCLIENT);

            }
            catch (Exception ex)
            {
                AppFrameWork.FWAppObj.FWHost.ShowMessage("Firmware update failed ! Please update the firmware manually. " + System.Environment.NewLine + updatemsg,
                                                           ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information,
                                                                      MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
            }
            // The success prompt comes only after the switch back to client mode and a 3 s pause,
            // and it points the user to the eload stage next.
            if (isSuccess)
            {
                _pdController.SetControllerConfiguration(TelroTra.ControllerConfigEnum.USBCLIENT);
                Thread.Sleep(3000);
                AppFrameWork.FWAppObj.FWHost.ShowMessage("Firmware Updated Successfully, Click Ok to proceed Eload Firmware update.",
                                                            AppFrameWork.FWAppObj.FWHost.AppDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Information);

            }
            else
                _pdController.SetControllerConfiguration(TelroTra.ControllerConfigEnum.USBCLIENT);


            return isSuccess;

        }

        /// <summary>
        /// Returns true after a flash whose bossac exit code is 0. It also returns true when a
        /// failure dialog is closed with OK, so a true result means the user may go on to the power
        /// cycle, not that flashing worked. An exception is only logged, and the method then
        /// returns false with no dialog.
        /// </summary>
        public bool UpdateEloadFw()
        {
            bool isSuccess = false;
            try
            {
                // The port must be known before EraseSAM, which opens _strEloadcomport. An empty
                // result (detection failed and the user cancelled or picked nothing) skips the
                // flash.
                _strEloadcomport = GetC2Comport();
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.Details, "Selected Eload COM port -> " + _strEloadcomport);
                if (_strEloadcomport != "")
                {
                    // The controller selects its eload port first, then the port is held open at
                    // 1200 baud for a second, and a 2 s wait follows before the tool starts.
                    _pdController.SelectEloadComPort_Port1();
                    EraseSAM();
                    Thread.Sleep(2000);
                    System.Diagnostics.Process proc = new System.Diagnostics.Process();
                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                    startInfo.CreateNoWindow = true;
                    startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    startInfo.UseShellExecute = false;
                    startInfo.RedirectStandardInput = false;
                    startInfo.RedirectStandardOutput = true;
                    // bossac.exe and EloadFW.ino.bin both come from the Firmware_Files folder; the
                    // image path is quoted so a path with spaces stays one argument.
                    startInfo.FileName = AppFrameWork.FWAppObj.FWHost.AppDataFolder + "Firmware_Files" + "\\" + "bossac.exe";
                    startInfo.Arguments = "-i -d --port=" + _strEloadcomport + " -U false -e -w -b \"" + AppFrameWork.FWAppObj.FWHost.AppDataFolder + "Firmware_Files" + "\\" + "EloadFW.ino.bin\" -R ";
                    proc.StartInfo = startInfo;
                    proc.Start();
                    string consoleOut = "ELoad Fw update Status : " + System.Environment.NewLine;
                    consoleOut += System.Environment.NewLine + System.Environment.NewLine;
                    // Output is read to the end before WaitForExit, so the tool cannot block on a
                    // full output pipe while this thread waits for it.
                    consoleOut += proc.StandardOutput.ReadToEnd();
                    proc.WaitForExit();
                    Thread.Sleep(5000);
                    // The exit code is read after a further 5 s pause.
                    bool updatesucess = proc.ExitCode == 0;

                    AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.Details, "Console output_Port1: -> " + consoleOut);
                    // Success follows the tool's exit code; its output is only logged and not
                    // checked.
                    if (updatesucess)
                    {
                        isSuccess = true;
                        // Only a successful flash records ModuleHelper.EloadVersion as the stored
                        // eload firmware version.
                        AppFrameWork.FWAppObj.FWHost.PropertyBag.UpdateProperty(AppFrameWork.PropertyItem.Holder_FSKEloadFirmwareVersion, ModuleHelper.EloadVersion);
                        AppFrameWork.FWAppObj.FWHost.ShowMessage("Eload firmware updated successfully, Click Ok to power cycle the controller.",
                                                               AppFrameWork.FWAppObj.FWHost.AppDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        DialogResult failRes = AppFrameWork.FWAppObj.FWHost.ShowMessage("Eload firmware update failed, Click Ok to power cycle the controller.",
                                         "Load Firmware Update Failed", MessageBoxButtons.OK, MessageBoxIcon.Error,
                                                  MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                        isSuccess = failRes == DialogResult.OK;
                    }

                }
                else
                {
                    DialogResult res = AppFrameWork.FWAppObj.FWHost.ShowMessage("Eload firmware update failed, Click Ok to power cycle the controller.",
                                     "Load Firmware Update Failed", MessageBoxButtons.OK, MessageBoxIcon.Error,
                                              MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                    if (res == DialogResult.OK) isSuccess = true;
                    else isSuccess = false;
                }
            }
            catch (Exception ex)
            {
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.ERROR, "btnEloadfwupdate_Click()=>" + ex?.ToString());
            }


            return isSuccess;


        }
        /// <summary>
        /// Deletes every file at the top of FolderName and every subfolder recursively, but keeps
        /// the folder itself. The first error stops the remaining deletes and is swallowed.
        /// </summary>
        private void clearFolder(string FolderName)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(FolderName);

                foreach (FileInfo fi in dir.GetFiles())
                {
                    fi.Delete();
                }

                foreach (DirectoryInfo di in dir.GetDirectories())
                {
                    di.Delete(true);
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Opens _strEloadcomport at 1200 baud, holds it for one second and closes it without
        /// sending data. Any error, such as an empty or busy port name, is ignored and the update
        /// goes on.
        /// </summary>
        private void EraseSAM()
        {
            try
            {
                System.IO.Ports.SerialPort serialPort = new System.IO.Ports.SerialPort(_strEloadcomport, 1200);
                serialPort.Open();
                Thread.Sleep(1000);
                serialPort.Close();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Polls the system port list once a second, for at most 10 tries, until _strEloadcomport
        /// appears. It returns without telling the caller whether the port appeared.
        /// </summary>
        private void GetComportPort2()
        {
            int waiTimesec = 10; //waiting time from firmware to restart and avilable eload com port
            while (waiTimesec > 0)
            {
                string[] listpost = System.IO.Ports.SerialPort.GetPortNames();
                foreach (var item in listpost)
                {
                    if (item == _strEloadcomport) return;
                }
                Thread.Sleep(1000);
                waiTimesec--;
            }
        }
        private System.Collections.Generic.List<string> GetComports()
        {
            return System.IO.Ports.SerialPort.GetPortNames().ToList();
        }
        /// <summary>
        /// Tries WMI detection first. If that fails, it asks the user to unplug other USB cables,
        /// lists the current port names in a drop-down and returns the chosen value, or an empty
        /// string on Cancel. With no ports the text changes, but the dialog is still shown.
        /// </summary>
        private string GetC2Comport()
        {
            string res = "";
            string[] ports = System.IO.Ports.SerialPort.GetPortNames();
            string comport = "";
            if (GetComportfromVID(out comport))
                return res = comport;
            else {

                AppFrameWork.FWAppObj.FWHost.ShowMessage("Software could not detect eload COM port,\nplease remove all USB cables except the one used to connect to the C3's eload and click OK.",
                        ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);

                string message = "Please select eload's COM port in drop down menu and then click OK \nClick Cancel to stop eload FW update.";
                System.Collections.Generic.List<string> comportsList = GetComports();
                if (comportsList.Count == 0) message = "Could not detect eload's COM port. \nPlease verify the connection and try again.";
                var result = AppFrameWork.FWAppObj.FWHost.ShowMessage(message, "Select C3's eload COM Port", MessageBoxButtons.OKCancel, MessageBoxIcon.Information,
                                              MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, comportsList);
                if (result == DialogResult.OK)
                    res = AppFrameWork.FWAppObj.FWHost.UIMessageResponse.SelectedComboBoxValue;
                else res = "";
                return res;
            }



        }
        /// <summary>
        /// Sends the reboot configuration, waits 7 s in total and then shows a message; it does not
        /// check that the controller came back.
        /// </summary>
        public void RebootController()
        {
            _pdController.SetControllerConfiguration(TelroTra.ControllerConfigEnum.REBOOT);
            Thread.Sleep(2000);
            Thread.Sleep(5000);
            AppFrameWork.FWAppObj.FWHost.ShowMessage("Please wait for the controller to finish rebooting.");
        }
        /// <summary>
        /// Looks for a device whose VID and PID equal the fixed pair 0x2341/0x3D. The first pass
        /// scans PnP entities whose caption contains "(COM" and stops at the first match, returning
        /// the port name cut from the caption. The second pass runs only if the first found
        /// nothing, scans serial ports with the same test, and only sets the flag. An exception
        /// ends its pass and keeps what was found so far.
        /// </summary>
        private bool GetComportfromVID(out string strdata)
        {
            strdata = "";
            bool bstatus = false;
            ManagementObjectSearcher searcher = null;
            try
            {
                searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPEntity");
                if (searcher != null)
                {
                    foreach (ManagementObject serialPort in searcher.Get())
                    {
                        if (serialPort != null)
                        {
                            if (serialPort["Caption"].ToString().Contains("(COM"))
                            {
                                string data = serialPort["Caption"].ToString();
                                string data1 = serialPort["deviceid"].ToString();
                                if (data1.Contains("VID_"))
                                {
                                    // VID and PID are the four characters after "VID_" and "PID_",
                                    // read as hex: "USB\VID_1A2B&PID_0C3D\5" gives 0x1A2B and
                                    // 0xC3D.
                                    var n = data1.IndexOf("VID_");
                                    var substr = data1.Substring(n + 4);
                                    var substr1 = substr.Substring(0, 4);
                                    var VID = int.Parse(substr1, System.Globalization.NumberStyles.HexNumber);

                                    var m = data1.IndexOf("PID_");
                                    var substr2 = data1.Substring(m + 4);
                                    var substr3 = substr2.Substring(0, 4);
                                    var PID = int.Parse(substr3, System.Globalization.NumberStyles.HexNumber);
                                    if (VID == 0x2341 && PID == 0x3D)
                                    {
                                        // The port name is cut from the caption: "Serial Device
                                        // (COM7)" gives "(COM7)", and removing the brackets leaves
                                        // "COM7".
                                        var m1 = data.IndexOf("(COM");
                                        var substr5 = data.Substring(m1);
                                        substr5 = substr5.Replace("(", "");
                                        substr5 = substr5.Replace(")", "");
                                        strdata = substr5;
                                        bstatus = true;
                                        break;


                                    }

                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {

            }
            try
            {
                if (!bstatus)
                {
                    searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM WIN32_SerialPort");
                    foreach (ManagementObject serialPort in searcher.Get())
                    {
                        if (serialPort != null)
                        {
                            if (serialPort["Caption"].ToString().Contains("(COM"))
                            {
                                string data1 = serialPort["deviceid"].ToString();
                                if (data1.Contains("VID_"))
                                {
                                    var n = data1.IndexOf("VID_");
                                    var substr = data1.Substring(n + 4);
                                    var substr1 = substr.Substring(0, 4);
                                    var VID = int.Parse(substr1, System.Globalization.NumberStyles.HexNumber);

                                    var m = data1.IndexOf("PID_");
                                    var substr2 = data1.Substring(m + 4);
                                    var substr3 = substr2.Substring(0, 4);
                                    var PID = int.Parse(substr3, System.Globalization.NumberStyles.HexNumber);
                                    if (VID == 0x2341 && PID == 0x3D)
                                    {
                                        bstatus = true;
                                        break;


                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return bstatus;
        }
    }

}
