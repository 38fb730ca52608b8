/*
 * Drives a networked oscilloscope over a VISA session by sending text commands and parsing the
 * text replies. A caller first fills the device list with GetAllScopeDevices, then calls Connect,
 * which picks a resource name, possibly by asking the user, and opens the session. After that, the
 * setting, acquisition, measurement and file methods all go through the same session object. Many
 * methods pause with fixed sleeps or with Wait, a plain five-second sleep, to let the instrument
 * finish before the next command. Waveforms and images are saved on the instrument first and then
 * read back into local files.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using AppFrameWork;

namespace QiDataModel
{
    /// <summary>
    /// All instances share the static connection flag and chosen resource name, but each instance
    /// owns its own session and device list.
    /// </summary>
    public class ScopeControl
    {
        #region Members
        /// <summary>
        /// Static, so its value is shared by every instance in the process.
        /// </summary>
        public static string ScopeIpAddress = "";
        /// <summary>
        /// Set only by Connect, and read through ScopeConnectionStatus; it keeps its last value
        /// when Connect throws.
        /// </summary>
        private static bool IsScopeConnected = false;
        /// <summary>
        /// Holds the name chosen by the most recent GetscopeVisaName call, which Connect uses to
        /// open the session.
        /// </summary>
        public static string ScopeVisaName = "";
        public static bool ScopeConnectionStatus
        {
            get { return ScopeControl.IsScopeConnected; }
            set { ScopeControl.IsScopeConnected = value; }
        }
        #endregion

        #region Protected Member variables
        protected string m_ResourceName = "TCPIP::INSTR";
        /// <summary>
        /// Folder on the instrument's own disk where SaveSignal asks the scope to write waveform
        /// files.
        /// </summary>
        public string ScopeWaveformloc = @"C:\grl\grlqiC3\";
        public string DefaultPCLoc = FWAppObj.FWHost.AppDataFolder + "SignalFiles\\";
        GRLVisaIO m_VisaObject = null;
        /// <summary>
        /// Timeout in milliseconds that CopyFile and CaptureAllScreenShots restore after lowering
        /// the timeout for a short read.
        /// </summary>
        int TIME_OUT = 5000;

        /// <summary>
        /// Filled by GetAllScopeDevices; GetscopeVisaName takes its first entry by default.
        /// </summary>
        public List<TestEquipmentInfo> m_ListOfEquipments = null;



        #endregion

        #region Constructor
        public ScopeControl()
        {
            // The session object exists from construction, but no instrument is open until Connect
            // succeeds.
            m_VisaObject = new GRLVisaIO();
            m_ListOfEquipments = new List<TestEquipmentInfo>();
        }
        #endregion


        #region Public methods

        public bool InitilizeScope()
        {
            bool functionReturnValue = false;
            // Clears the shared resource name, so a later read of ScopeVisaName sees an empty
            // string until GetscopeVisaName runs.
            ScopeVisaName = "";

            return functionReturnValue;
        }

        public void GetAllScopeDevices()
        {
            // The list is passed by ref, so the session object fills or replaces it; call this
            // before Connect, otherwise the list is empty and an empty name is used.
            m_VisaObject.GetAllVISAInstruments(ref m_ListOfEquipments);
        }

        public string GetscopeVisaName()
        {
            // With no devices the result is an empty string, and with exactly one it is that
            // device's name and no dialog appears.
            string visaName = m_ListOfEquipments.Count > 0 ? m_ListOfEquipments[0].VisaName : "";
            if (m_ListOfEquipments.Count > 1)
            {
                // The first item is a marker; choosing it tells the method to take the free-text
                // box instead of a listed device.
                List<string> ListOfItems = new List<string>() { "Enter Scope Details above" };
                System.Windows.Forms.DialogResult r;
                for (int i = 0; i < m_ListOfEquipments.Count; i++)
                    ListOfItems.Add(m_ListOfEquipments[i].VisaName);

                r = FWAppObj.FWHost.ShowMessage("Multiple scope's were detected, please select right one connected to C3!",
                                      "Select Scope connected to C3",
                                      System.Windows.Forms.MessageBoxButtons.OKCancel,
                                      System.Windows.Forms.MessageBoxIcon.Asterisk,
                                      System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                      System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly,
                                      true,
                                      ListOfItems,
                                      true);
                if (r == System.Windows.Forms.DialogResult.OK)
                {
                    // Two devices A and B, user picks B and presses OK: visaName becomes B's name;
                    // picking the marker instead uses whatever the user typed.
                    visaName = FWAppObj.FWHost.UIMessageResponse.SelectedComboBoxValue;
                    if (visaName == "Enter Scope Details above")
                    {
                        visaName = FWAppObj.FWHost.UIMessageResponse.UserTextBoxInput;
                    }
                }
                else visaName = m_ListOfEquipments[0].VisaName;
            }

            // Written to the static field, so every instance now sees this choice.
            ScopeVisaName = visaName;
            return visaName;
        }

        public bool Connect()
        {
            try
            {
                string visaName = GetscopeVisaName();

                // Open is given a 10-second timeout and reports success by returning 0.
                if (m_VisaObject.Open(visaName,                                 //string resource,
                                      AccessMode.NO_LOCK,                       //AccessMode  mode,
                                                               10000) == 0)     //int timeout
                {
                    // After opening, each later I/O call on this session waits at most 5 seconds.
                    m_VisaObject.SetTimeOut(5000);
                    // A zero handle after a successful open still counts as not connected.
                    if (m_VisaObject.VI != 0)
                        IsScopeConnected = true;
                    else
                        IsScopeConnected = false;
                }
                else
                {
                    IsScopeConnected = false;
                }
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "SCopeCOntrol()->Connect()" + e);
            }


            return IsScopeConnected;
        }

        public bool Disconnect()
        {
            bool functionReturnValue = false;
            // The handle and session fields are zeroed after Close, so the session object no
            // longer holds stale values.
            m_VisaObject.Close();
            m_VisaObject.VI = 0;
            m_VisaObject.Sesssion = 0;



            return functionReturnValue;
        }
        /// <summary>
        /// To set the oscilloscope to automatically acquire waveforms.This default setting enables 
        /// acquisitions whenever the time base is running and the Single Sequence acquisition mode 
        /// is inactive.
        /// </summary>
        /// <returns></returns>
        public virtual bool Run()
        {
            try
            {
                FWAppObj.FWHost.StatusMessage = "Oscilloscope acquisition is started..";
                // Run-stop mode keeps acquiring until told to stop, unlike the sequence mode that
                // RunSingle uses.
                m_VisaObject.WriteString("ACQUIRE:STOPAFTER RUNSTOP");
                m_VisaObject.WriteString("ACQUIRE:STATE 1");
                // The call returns as soon as the commands are sent, and it returns true even when
                // a write threw and was logged.
                FWAppObj.FWHost.StatusMessage = "Oscilloscope acquisition is started, waiting for acquisition complete.. ";
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "SCopeCOntrol()->Run()" + ex);
            }
            return true;
        }
        /// <summary>
        ///This command stops the oscilloscope acquisition system. However,the instrument continues to use 
        ///the waveform data in internal memory. This means that you can request multiple 
        ///measurements of the same waveform. This command is equivalent to pressing Stop on the front panel.
        /// </summary>
        /// <returns></returns>
        public virtual bool Stop()
        {
            try
            {
                FWAppObj.FWHost.StatusMessage = "Oscilloscope acquisition is getting stoped..";
                m_VisaObject.WriteString("ACQUIRE:STATE OFF");

                // The reply is discarded; the query makes this method block until the instrument
                // answers or the session timeout passes.
                m_VisaObject.QueryString("ACQUIRE:STATE?");

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "SCopeCOntrol()->Stop()" + ex);
            }
            return true;
        }
        /// <summary>
        /// To clear clears all waveforms, measurements, and results from the display.
        /// </summary>
        /// <returns></returns>
        public virtual bool Clear()
        {
            try
            {
                m_VisaObject.WriteString("CLEAR");
                // As in Stop, the reply is ignored, and the read-back only holds the call until
                // the instrument responds.
                m_VisaObject.QueryString("ACQUIRE:STATE?");
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "SCopeCOntrol()->clear()" + ex);
            }
            return true;
        }

        public virtual bool RunSingle()
        {
            try
            {
                FWAppObj.FWHost.StatusMessage = "Oscilloscope acquisition is started..";
                // Resetting persistence first keeps traces from earlier acquisitions off the
                // display before the new single capture.
                m_VisaObject.WriteString("DISPLAY:PERSISTENCE:RESET");
                System.Threading.Thread.Sleep(100);
                System.Threading.Thread.Sleep(500);
                // Sequence mode stops after one acquisition, so the scope holds that capture for
                // saving or measuring.
                m_VisaObject.WriteString("ACQUIRE:STOPAFTER SEQUENCE");
                System.Threading.Thread.Sleep(1000);
                m_VisaObject.WriteString("ACQUIRE:STATE 1");
                FWAppObj.FWHost.StatusMessage = "Oscilloscope acquisition is started, waiting for the acquisition to complete ";
                System.Threading.Thread.Sleep(100);
                // Blocks a fixed 5 seconds and does not poll for completion, so a longer capture
                // may still be running when this returns.
                Wait();
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "SCopeCOntrol()->runSingle()" + ex);
            }
            return true;
        }

        /// <summary>
        /// Same command order as RunSingle, with shorter pauses and no final Wait, so it returns
        /// about one second after the first write.
        /// </summary>
        public virtual bool RunSingleWithoutWait()
        {
            m_VisaObject.WriteString("DISPLAY:PERSISTENCE:RESET");
            System.Threading.Thread.Sleep(500);
            m_VisaObject.WriteString("ACQUIRE:STOPAFTER SEQUENCE");
            System.Threading.Thread.Sleep(500);
            m_VisaObject.WriteString("ACQUIRE:STATE 1");
            return true;
        }

        public virtual int SetRecordLength(long recLength)
        {
            // Returns whatever status code WriteString gives back; the value is appended as its
            // plain decimal text.
            return m_VisaObject.WriteString("HORizontal:MODE:RECOrdlength " + recLength);
        }

        public int SetAcqMode(AcqMode mode)
        {
            // Any mode other than the three handled ones leaves the result at -1 and sends
            // nothing.
            int icommand = -1;
            try
            {
                if (mode == AcqMode.SAMPLE_RTIME)
                    icommand = m_VisaObject.WriteString("ACQuire:MODE SAMple");
                else if (mode == AcqMode.PEAK_DETECT)
                    icommand = m_VisaObject.WriteString("ACQuire:MODE PEAKdetect");
                else if (mode == AcqMode.HIGH_RES)
                    icommand = m_VisaObject.WriteString("ACQuire:MODE HIRes");
            }
            catch (Exception)
            {
                icommand = -1;
            }
            return icommand;
        }

        public virtual long GetRecordLength()
        {
            string requestedValue = m_VisaObject.QueryString("HORizontal:MODE:RECOrdlength?");
            long iTemp = 0;
            // A reply that does not parse yields 0 instead of throwing.
            long.TryParse(requestedValue, out iTemp);
            return iTemp;
        }

        public virtual int SetTriggerPosition(double triggerPos)
        {
            return m_VisaObject.WriteString("HORizontal:POSition " + triggerPos);
        }

        public double GetTriggerPosition()
        {
            string requestedValue = m_VisaObject.QueryString("HORizontal:POSition?");
            double dTemp = 0.00;
            // An unparseable reply gives 0.0, which the caller cannot tell apart from a real
            // position of zero.
            double.TryParse(requestedValue, out dTemp);
            return dTemp;
        }

        public bool SetTriggerMode(bool isAuto)
        {
            //True - AUTO, False - NORMAL
            if (isAuto)
            {
                // Auto mode also turns roll mode to automatic, and normal mode turns roll off, so
                // horizontal mode changes along with the trigger mode.
                m_VisaObject.WriteString("HORIZONTAL:ROLL AUTO");
                m_VisaObject.WriteString("TRIGGER:A:MODE AUTO");
            }
            else
            {
                m_VisaObject.WriteString("HORIZONTAL:ROLL OFF");
                m_VisaObject.WriteString("TRIGGER:A:MODE NORMAL");
            }

            return true;
        }

        public double GetVerticalScalePerDiv(int channelNo)
        {
            // Uses Parse rather than TryParse, so a non-numeric reply throws to the caller.
            return Double.Parse(m_VisaObject.QueryString("CH" + channelNo + ":SCALE?"));

        }

        public void SetVerticalScalePerDiv(int channelNo, double vertScale)
        {
            m_VisaObject.WriteString("CH" + channelNo + ":SCALE " + vertScale);

        }

        public void SetOffset(int channelNo, double dOffset)
        {
            // Position is forced to 0 first, so only the offset moves the trace;
            // ReadScopesettingsfor65mswith2ns later expects both to read 0.
            m_VisaObject.WriteString(":CH" + channelNo + ":POSition 0");
            m_VisaObject.WriteString(":CH" + channelNo + ":OFFSET " + dOffset);
        }

        public double GetOffset(int channelNo)
        {
            double offset = 0;
            try
            {
                // A parse or I/O failure is logged, and the method returns 0.
                offset = Double.Parse(m_VisaObject.QueryString(":CH" + channelNo + ":OFFSET?"));
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "SCopeCOntrol()->GetOffset()" + ex);
            }
            return offset;
        }

        public double GetPosition(int channel)
        {
            double position = 0;
            try
            {
                // As in GetOffset, a failure is logged and 0 is returned.
                position = Double.Parse(m_VisaObject.QueryString(":CH" + channel + ":POSition?"));
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "SCopeCOntrol()->Getposition()" + ex);
            }
            return position;
        }

        /// <summary>
        /// Runs the single-channel routine on channels 1 to 4 in turn; each call takes many seconds
        /// because of its Waits and polls.
        /// </summary>
        public virtual void AutoSet()
        {
            for (int i = 1; i <= 4; i++)
            {
                AutoSet(i);
            }
        }

        /// <summary>
        /// Sets the vertical scale from measured peaks in up to two passes: a rough pass with 40%
        /// headroom, then, if that scale is at least 5 mV/div, a finer pass with 15% headroom. It
        /// restores the cursor bars and record length afterward, and any failure is logged at error
        /// level and not rethrown.
        /// </summary>
        public virtual void AutoSet(int channel)
        {
            try
            {
                // Starts from a known 1.5 V/div so the first capture has a predictable range
                // before measuring.
                m_VisaObject.WriteString("CH" + channel.ToString() + ":SCALE 1.5");
                string sRead = m_VisaObject.QueryString(":HORIZONTAL:Mode?");
                // Constant or auto horizontal mode is switched to manual, because record length
                // can only be set directly in manual mode.
                if (sRead.ToUpper().Contains("CONS") || sRead.ToUpper().Contains("AUTO"))
                {
                    m_VisaObject.WriteString(":HORIZONTAL:Mode MANUAL");
                }
                // The current record length is saved here and written back at each exit path that
                // completes, so the caller's setting survives.
                double iNoOfPoints = double.Parse(m_VisaObject.QueryString(":HORIZONTAL:MODE:RECORD?"));
                m_VisaObject.WriteString(":HORIZONTAL:MODE:RECORD  10000");

                Stop();
                Clear();
                m_VisaObject.WriteString("ACQUIRE:STOPAFTER SEQUENCe");

                Wait();

                m_VisaObject.WriteString("ACQUIRE:STATE 1");

                Wait();

                System.Threading.Thread.Sleep(100);

                // Polls up to 20 times at 100 ms, about 2 seconds, for a reply containing REA or
                // TRIG; it may send the query twice per pass.
                for (int cnt = 0; cnt < 20; cnt++)
                {
                    if (m_VisaObject.QueryString("TRIGGER:STATE?").ToUpper().Contains("REA"))
                    {
                        break;
                    }
                    else if (m_VisaObject.QueryString("TRIGGER:STATE?").ToUpper().Contains("TRIG"))
                    {
                        break;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }

                // Forces a trigger so a capture exists even when the signal never crosses the
                // trigger level.
                m_VisaObject.WriteString("TRIGGER FORCE");

                // Cursor positions are saved here so they can be restored after the measurement
                // pass moves them.
                double cursor1Pos = double.Parse(m_VisaObject.QueryString("CURSor:VBArs:POSITION1?"));
                double cursor2Pos = double.Parse(m_VisaObject.QueryString("CURSor:VBArs:POSITION2?"));
                double hScale = double.Parse(m_VisaObject.QueryString("HORizontal:MODE:SCAle?"));
                double hDelayTime = double.Parse(m_VisaObject.QueryString("HORizontal:DELay:TIMe?"));

                // Places the bars 5 divisions either side of the horizontal delay, covering the
                // 10-division screen; with delay 0 and 1 ms/div they go to -5 ms and +5 ms.
                m_VisaObject.WriteString("CURSor:VBArs:POSITION1 " + (hDelayTime - (5.0 * hScale)).ToString());
                m_VisaObject.WriteString("CURSor:VBArs:POSITION2 " + (hDelayTime + (5.0 * hScale)).ToString());
                int iOnOff = 1;
                int toff = 2;
                // Finds the first of measurement slots 1 to 8 whose state reads OFF or contains 0,
                // and uses it and the next slot; if none is off, slots 1 and 2 are used.
                for (int i = 1; i <= 8; i++)
                {
                    string s = m_VisaObject.QueryString("MEASUrement:MEAS" + i + ":STATE?").ToUpper();
                    if (s.Contains("OFF") || s.Contains("0"))
                    {
                        iOnOff = i;
                        toff = i + 1;
                        break;
                    }
                }
                // One slot measures the maximum and the other the minimum of the same channel.
                m_VisaObject.WriteString("MEASUrement:MEAS" + iOnOff + ":SOURCE1 CH" + channel);

                m_VisaObject.WriteString("MEASUrement:MEAS" + toff + ":SOURCE1 CH" + channel);

                m_VisaObject.WriteString("MEASUrement:MEAS" + iOnOff + ":Type MAXIMUM");

                m_VisaObject.WriteString("MEASUrement:MEAS" + toff + ":Type MINI");

                m_VisaObject.WriteString("MEASUrement:MEAS" + iOnOff + ":STATE ON");

                m_VisaObject.WriteString("MEASUrement:MEAS" + toff + ":STATE ON");

                Stop();
                Clear();
                m_VisaObject.WriteString("ACQUIRE:STOPAFTER SEQUENCE");
                m_VisaObject.WriteString("ACQUIRE:STATE 1");
                System.Threading.Thread.Sleep(100);

                Wait();

                for (int cnt = 0; cnt < 20; cnt++)
                {
                    if (m_VisaObject.QueryString("TRIGGER:STATE?").ToUpper().Contains("REA"))
                    {
                        break;
                    }
                    else if (m_VisaObject.QueryString("TRIGGER:STATE?").ToUpper().Contains("TRIG"))
                    {
                        break;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }

                m_VisaObject.WriteString("TRIGGER FORCE");

                System.Threading.Thread.Sleep(400);

                double maxVal = ReadMeasurement("MEASUrement:MEAS" + iOnOff + ":MAXIMUM?");
                double minVal = ReadMeasurement("MEASUrement:MEAS" + toff + ":MINI?");

                // Replies above 9E+35 are treated as no valid result; the exception is caught by
                // this method's own handler and logged.
                if ((maxVal > 9E+35) || (minVal > 9E+35))
                {
                    throw new AppFrameworkException("Error in autoscaling.");
                }
                // Spreads the peak-to-peak over 10 divisions with 40% headroom: max 2.0 V and min
                // -0.5 V give 2.5 × 1.4 / 10 = 0.35 V/div.
                double newScale = (maxVal - minVal) * 1.4 / 10.0;
                double topPos = (maxVal + minVal) / 2;

                // Below 5 mV/div the scale is clamped to 0.005, the measurements are turned off
                // and settings are restored without a second pass.
                if (newScale < 0.005)
                {
                    newScale = 0.005;
                    SetVerticalScalePerDiv(channel, newScale);

                    //stop meas
                    m_VisaObject.WriteString("MEASUrement:MEAS" + iOnOff + ":STATE OFF");
                    m_VisaObject.WriteString("MEASUrement:MEAS" + toff + ":STATE OFF");
                    // Polls the second slot up to 5 times at 100 ms until it reads back as off.
                    for (int i = 0; i < 5; i++)
                    {
                        string s = m_VisaObject.QueryString("MEASUrement:MEAS" + toff + ":STATE?").ToUpper();

                        if (s.Contains("OFF") || s.Contains("0"))
                        {
                            break;
                        }
                        else
                            System.Threading.Thread.Sleep(100);
                    }

                    m_VisaObject.WriteString("CURSor:VBArs:POSITION1 " + cursor1Pos.ToString());
                    m_VisaObject.WriteString("CURSor:VBArs:POSITION2 " + cursor2Pos.ToString());
                    m_VisaObject.WriteString(":HORIZONTAL:MODE:RECORD " + iNoOfPoints.ToString());

                    return;
                }
                else
                {
                    // The rough scale is applied and a fresh single capture is taken so the finer
                    // pass measures a trace at the new scale.
                    SetVerticalScalePerDiv(channel, newScale);
                    Stop();

                    Clear();
                    System.Threading.Thread.Sleep(100);

                    m_VisaObject.WriteString("ACQUIRE:STOPAFTER SEQUENCE");
                    m_VisaObject.WriteString("ACQUIRE:STATE 1");
                    System.Threading.Thread.Sleep(100);
                    Wait();

                    for (int cnt = 0; cnt < 20; cnt++)
                    {
                        if (m_VisaObject.QueryString("TRIGGER:STATE?").ToUpper().Contains("REA"))
                        {
                            break;
                        }
                        else if (m_VisaObject.QueryString("TRIGGER:STATE?").ToUpper().Contains("TRIG"))
                        {
                            break;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                    }

                    m_VisaObject.WriteString("TRIGGER FORCE");
                    Wait();

                    System.Threading.Thread.Sleep(400);

                    maxVal = ReadMeasurement("MEASUrement:MEAS" + iOnOff + ":MAXIMUM?");
                    minVal = ReadMeasurement("MEASUrement:MEAS" + toff + ":MINI?");

                    // The second pass uses only 15% headroom: peaks of 2.0 V and -0.5 V now give
                    // 2.5 × 1.15 / 10 = 0.2875 V/div.
                    newScale = (maxVal - minVal) * 1.15 / 10.0;
                    topPos = (maxVal + minVal) / 2;

                    if ((maxVal > 9E+35) || (minVal > 9E+35))
                    {
                        throw new AppFrameworkException("Error in autoscaling.");
                    }



                    // The same 5 mV/div clamp applies after the finer pass; this branch then
                    // cleans up and returns without the final Wait.
                    if (newScale < 0.005)
                    {
                        newScale = 0.005;
                        SetVerticalScalePerDiv(channel, newScale);

                        //stop meas
                        m_VisaObject.WriteString("MEASUrement:MEAS" + iOnOff + ":STATE OFF");
                        m_VisaObject.WriteString("MEASUrement:MEAS" + toff + ":STATE OFF");

                        for (int cnt = 0; cnt < 5; cnt++)
                        {
                            string s = m_VisaObject.QueryString("MEASUrement:MEAS" + toff + ":STATE?").ToUpper();

                            if (s.Contains("OFF") || s.Contains("0"))
                            {
                                break;
                            }
                            else
                                System.Threading.Thread.Sleep(500);
                        }


                        m_VisaObject.WriteString("CURSor:VBArs:POSITION1 " + cursor1Pos.ToString());
                        m_VisaObject.WriteString("CURSor:VBArs:POSITION2 " + cursor2Pos.ToString());
                        m_VisaObject.WriteString(":HORIZONTAL:MODE:RECORD " + iNoOfPoints.ToString());
                        return;
                    }
                    else
                    {
                        // Normal exit: the fine scale is applied, both measurement slots are
                        // switched off, and the cursors and record length are put back.
                        SetVerticalScalePerDiv(channel, newScale);
                        //stop meas
                        m_VisaObject.WriteString("MEASUrement:MEAS" + iOnOff + ":STATE OFF");
                        m_VisaObject.WriteString("MEASUrement:MEAS" + toff + ":STATE OFF");

                        for (int ic = 0; ic < 5; ic++)
                        {
                            string s = m_VisaObject.QueryString("MEASUrement:MEAS" + toff + ":STATE?").ToUpper();

                            if (s.Contains("OFF") || s.Contains("0"))
                            {
                                break;
                            }
                            else
                                System.Threading.Thread.Sleep(500);
                        }


                        m_VisaObject.WriteString("CURSor:VBArs:POSITION1 " + cursor1Pos.ToString());
                        m_VisaObject.WriteString("CURSor:VBArs:POSITION2 " + cursor2Pos.ToString());
                        m_VisaObject.WriteString(":HORIZONTAL:MODE:RECORD " + iNoOfPoints.ToString());
                    }
                    Wait();
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "ScopeControl:" + ex);

            }
        }


        /// <summary>
        /// Queries a measurement up to 50 times, about 500 to 600 ms apart, and returns the first
        /// reply that parses and is below 9E+35; if every attempt fails it throws, so a full
        /// failure costs roughly 25 to 30 seconds.
        /// </summary>
        public virtual double ReadMeasurement(string strQuery)
        {
            int trycount = 0;
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    trycount += 1;

                    double dTemp1 = Double.Parse(m_VisaObject.QueryString(strQuery));
                    if (dTemp1 < 9E+35)
                    {
                        return dTemp1;
                    }
                    else
                        System.Threading.Thread.Sleep(100);
                }
                catch (Exception)
                {
                }
                System.Threading.Thread.Sleep(500);
            }
            if (trycount > 19)
            {
                throw new AppFrameworkException("Error in reading result of " + strQuery);
            }
            else
                return 9E+37;


        }
        /// <summary>
        /// Switch on all channels
        /// </summary>
        public virtual void SwitchOnAllChannel()
        {
            for (int i = 1; i <= 4; i++)
            {
                SwitchOn(i.ToString());
            }
        }
        /// <summary>
        /// Switch on particular TestChannel
        /// </summary>
        /// <param name="channel"></param>
        public virtual void SwitchOn(string channel)
        {
            // Names holding MATH or FUNC select a math trace, names holding CHAN select an analog
            // channel, and anything else is taken as a bare channel number; for the first two only
            // the last character is kept, so "MATH2" gives MATH2 and "CHAN3" gives CH3.
            if (channel.ToUpper().Contains("MATH") || channel.ToUpper().Contains("FUNC"))
            {
                m_VisaObject.WriteString("SELECT:MATH" + channel.Substring(channel.Length - 1) + " ON");
            }
            else if (channel.ToUpper().Contains("CHAN"))
            {
                m_VisaObject.WriteString("SELECT:CH" + channel.Substring(channel.Length - 1) + " ON");
            }
            else
            {
                m_VisaObject.WriteString("SELECT:CH" + channel + " ON");
            }
        }

        public virtual void SwitchOff(string channel)
        {
            // Uses the same name rules as SwitchOn, but sends OFF.
            if (channel.ToUpper().Contains("MATH") || channel.ToUpper().Contains("FUNC"))
            {
                m_VisaObject.WriteString("SELECT:MATH" + channel.Substring(channel.Length - 1) + " OFF");
            }
            else if (channel.ToUpper().Contains("CHAN"))
            {
                m_VisaObject.WriteString("SELECT:CH" + channel.Substring(channel.Length - 1) + " OFF");
            }
            else
            {
                m_VisaObject.WriteString("SELECT:CH" + channel + " OFF");
            }
        }

        public bool SaveAllChannel(string absLocation)
        {
            // Each channel's index is appended to the path: "X:\run\sig" becomes sig1.wfm to
            // sig4.wfm on the instrument.
            for (int i = 1; i <= 4; i++)
            {
                SaveChannel(i.ToString(), absLocation + i.ToString());
            }


            return true;
        }

        public bool SaveChannel(string channel, string absLocation)
        {
            bool _retVal = true;
            try
            {
                // The extension is added here, so callers pass the path without ".wfm".
                absLocation += ".wfm";
                // Creates the instrument-side folder before saving, in case it is missing.
                m_VisaObject.WriteString("FILESYSTEM:MKDIR \"C:\\GRL\\grlqic3\"");
                FWAppObj.FWHost.StatusMessage = "Oscilloscope acquisition complete, saving the  CH" + channel + " data to hard disk, please wait";
                m_VisaObject.WriteString("SAVe:WAVEform:FILEFormat INTERNal");
                // A start of 0 and a stop of 1E10 cover the whole record, whatever its length.
                m_VisaObject.WriteString("DATa:STARt 0");
                m_VisaObject.WriteString("DATa:STOP 1E10");
                m_VisaObject.WriteString("SAVe:WAVEform CH" + channel + ",\"" + absLocation + "\"");
                // Waits a fixed 10 seconds for the instrument to finish writing; a missing or
                // failed file on the scope is not detected here.
                System.Threading.Thread.Sleep(10000);
            }
            catch (Exception)
            {
                _retVal = false;
            }
            return _retVal;
        }

        public bool SaveSetup(string absLocation)
        {
            // The path is wrapped in single quotes, and the command ends in a newline.
            m_VisaObject.WriteString("SAVe:SETUp '" + absLocation + "'\n");
            // No completion check is made; the fixed 5-second Wait is assumed to be enough for the
            // instrument to finish.
            Wait();
            return true;
        }

        public bool RecallSetup(string absLocation)
        {
            m_VisaObject.WriteString("RECAll:SETUp '" + absLocation + "'\n");
            Wait();

            return true;
        }

        public double GetSampleRate()
        {
            string requestedValue = m_VisaObject.QueryString("HORizontal:MODE:SAMPLERate?");
            double dTemp = 0.00;
            // Returns 0 when the reply cannot be parsed.
            double.TryParse(requestedValue, out dTemp);
            return dTemp;
        }

        public int SetSampleRate(double sampleRate)
        {
            return m_VisaObject.WriteString("HORizontal:MODE:SAMPLERate " + sampleRate);
        }

        public virtual bool SetHorizondalScalePerDiv(double hscale)
        {
            // Besides the scale, this forces manual horizontal mode and high-resolution
            // acquisition, so it also overrides any earlier SetAcqMode choice.
            m_VisaObject.WriteString("HORizontal:MODE:SCAle " + hscale);
            m_VisaObject.WriteString("HORizontal:MODE MANUAL");
            m_VisaObject.WriteString("ACQuire:MODE HiRes");
            return true;
        }

        public double GetHorizondalScalePerDiv()
        {
            string requestedValue = "";
            double dTemp = 0.00;
            try
            {
                requestedValue = m_VisaObject.QueryString("HORizontal:MODE:SCAle?");
                double.TryParse(requestedValue, out dTemp);
                return dTemp;
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "SCopeCOntrol()->GetHorizontalscaleperDiv()" + ex);
            }
            return dTemp;
        }

        public bool SetTriggerLevel(int iChannel, double dTriggeLevel)
        {
            m_VisaObject.WriteString("TRIGGER:A:LEVEL:CH" + iChannel.ToString() + " " + dTriggeLevel.ToString());
            return true;
        }

        public bool SetTriggerLevel(int iChannel, double dTriggeLevel, TriggerSlope trgSlope)
        {
            // Any slope value other than RISE or FALL results in triggering on either edge.
            string edgeSlopeType = "EITHER";
            if (trgSlope == TriggerSlope.RISE) edgeSlopeType = "RISE";
            if (trgSlope == TriggerSlope.FALL) edgeSlopeType = "FALL";

            // The edge source is set before the slope and level, so both commands apply to the
            // same channel; the 10 ms pauses space out the writes.
            m_VisaObject.WriteString("TRIGGER:A:EDGE:SOURCE CH" + iChannel.ToString());
            System.Threading.Thread.Sleep(10);

            m_VisaObject.WriteString("TRIGGER:A:EDGE:SLOPE:CH" + iChannel.ToString() + " " + edgeSlopeType);

            System.Threading.Thread.Sleep(10);
            m_VisaObject.WriteString("TRIGGER:A:LEVEL:CH" + iChannel.ToString() + " " + dTriggeLevel.ToString());
            return true;
        }

        public string CopyFile(string strRemoteFileName, string LocalFileName)
        {
            // The query waits for earlier commands to complete before the file transfer begins.
            m_VisaObject.QueryString("*OPC?");
            m_VisaObject.WriteString("FILESYSTEM:READFILE \"" + strRemoteFileName + "\"");
            // With termination off and a 100 ms timeout, the read does not stop at a newline byte
            // inside binary data and ends when the instrument stops sending.
            m_VisaObject.SetTerminationEnabled(false);
            m_VisaObject.SetTimeOut(100);
            List<byte> MemStream = m_VisaObject.ReadEndOfLine();
            m_VisaObject.SetTerminationEnabled(true);
            // Afterwards the timeout is TIME_OUT (5000), whatever value was set before the call.
            m_VisaObject.SetTimeOut(TIME_OUT);

            // A null or empty read yields an empty string and no local file is written.
            if (MemStream == null)
            {
                return "";
            }
            else
            {
                if (MemStream.Count == 0)
                {
                    return "";
                }
                else
                {

                    // Creates the local folder if needed; FileMode.Create overwrites any existing
                    // file of the same name.
                    if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(LocalFileName)))
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(LocalFileName));
                    }

                    System.IO.FileStream oFileStream = new System.IO.FileStream(LocalFileName, System.IO.FileMode.Create);
                    System.IO.BinaryWriter oBinaryWriter = new System.IO.BinaryWriter(oFileStream);
                    oBinaryWriter.Write(MemStream.ToArray());
                    oBinaryWriter.Close();
                    oFileStream.Close();
                    return LocalFileName;
                }
            }
        }

        public string[] CaptureAllScreenShots(string strFilePreFix)
        {
            List<string> strFolder = new List<string>();
            // Checks each of four plots; a plot counts as present only if its type query answers
            // with non-empty text within 50 ms.
            for (int i = 1; i <= 4; i++)
            {
                bool _retVal = false;
                m_VisaObject.SetTimeOut(50);
                try
                {
                    string sRead = m_VisaObject.QueryString("DPOJET:PLOT" + i + ":TYPE?").Trim().Replace("\n", "").Replace("\r", "");
                    if (!string.IsNullOrEmpty(sRead))
                    {
                        _retVal = true;
                    }
                }
                catch (Exception) { }
                // Restores the normal timeout after the short probe, whether the query succeeded
                // or threw.
                m_VisaObject.SetTimeOut(TIME_OUT);
                if (_retVal)
                {
                    string strFileName = "TekDPOJETG3LR1VeL4bsTempImage" + i + ".png";
                    m_VisaObject.WriteString("FILESYSTEM:MKDIR \"C:\\Temp\"");
                    // Deletes any earlier image of the same name on the instrument before the
                    // export writes a new one.
                    m_VisaObject.WriteString("FILESYSTEM:DELETE \"C:\\Temp\\" + strFileName + "\"");
                    m_VisaObject.WriteString("DPOJET:EXPORT PLOT" + i + ", \"C:\\Temp\\" + strFileName + "\"");
                    string _strFullFile = strFilePreFix;
                    // A prefix with a drive or path separator is used as a full path:
                    // "C:\out\shot.png" becomes "C:\OUT\SHOT1.png", since that prefix is
                    // uppercased.
                    if (strFilePreFix.Contains(":") || strFilePreFix.Contains("/") || strFilePreFix.Contains("\\"))
                    {
                        _strFullFile = ((strFilePreFix.ToUpper().Replace(".PNG", "")) + i.ToString() + ".png");
                    }
                    else
                    {
                        if (strFilePreFix.ToUpper().EndsWith(".PNG"))
                        {
                            _strFullFile = FWAppObj.FWHost.AppDataFolder + "\\Image\\" + ((strFilePreFix.ToUpper().Replace(".PNG", "")) + i.ToString() + ".png");
                        }
                        else
                        {
                            // A bare prefix goes under the app data Image folder: "run" for plot 2
                            // becomes ...\Image\run2.png.
                            _strFullFile = FWAppObj.FWHost.AppDataFolder + "\\Image\\" + (strFilePreFix + i.ToString() + ".png");
                        }
                    }
                    string _strCopyFile = CopyFile("C:\\Temp\\" + strFileName, _strFullFile);
                    // Only images that were copied to a local file are returned, so the array can
                    // be shorter than four.
                    if (!string.IsNullOrEmpty(_strCopyFile))
                    {
                        strFolder.Add(_strCopyFile);
                    }
                }
            }
            return strFolder.ToArray();
        }

        public void ScopeAutoSet()
        {
            try
            {
                // Runs the instrument's own autoset, then locks horizontal mode to manual so later
                // record-length settings stay in effect.
                m_VisaObject.WriteString("AUTOSet EXECute");
                m_VisaObject.WriteString(":HORIZONTAL:Mode MANUAL");
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TekScope: ScopeSetup -> ", ex);
            }
        }

        public void SetProbeSetting(string channel)
        {
            // Manual probe control comes first so the range and termination settings that follow
            // are accepted.
            m_VisaObject.WriteString("CH" + channel + ":ProbeControl Manual");
            System.Threading.Thread.Sleep(50);
            m_VisaObject.WriteString("CH" + channel + ":PROBE:Range ATTEN12_5X");
            m_VisaObject.WriteString("CH" + channel + ":VTERM:MODE Internal");
            System.Threading.Thread.Sleep(50);
            m_VisaObject.WriteString("CH" + channel + ":VTERM:BIAS 3.3");
        }

        public bool Wait()
        {
            bool bWait = false;
            try
            {
                // A fixed 5-second pause with no query to the instrument; every caller depends on
                // that time being long enough.
                System.Threading.Thread.Sleep(5000);
            }

            catch (Exception ex)
            {
                bWait = false;
                throw new AppFrameworkException("Wait Command Error: " + ex.Message);
            }
            return bWait;
        }

        public void SetScopeSettingsTocapture65mswith2ns(double dhorizontalscale = 0.01)
        {
            try
            {
                SwitchOn("1");
                SwitchOn("4");
                Wait();
                // Record length over sample rate sets the capture time: 50,000,000 / 500,000,000 =
                // 0.1 s, which is 10 divisions at 0.01 s/div; for scales of 0.005 or less the
                // length is 25,000,000, giving 0.05 s.
                long lRecordlength = 50000000;
                if (dhorizontalscale <= 0.005)
                    lRecordlength = 25000000;
                SetRecordLength(lRecordlength);
                Wait();
                // 500 MS/s means one sample every 2 ns.
                SetSampleRate(500000000);
                Wait();
                // Channel 1 gets 8 V/div, with offset 0 set next; channel 4 gets 1 V/div and later
                // serves as the trigger source.
                SetVerticalScalePerDiv(1, 0.8 * 10);
                Wait();
                SetOffset(1, 0);
                Wait();
                SetVerticalScalePerDiv(4, 1);
                Wait();
                SetHorizondalScalePerDiv(dhorizontalscale);
                Wait();
                // Normal mode waits for a real trigger: a rising edge on channel 4 at 1 V, with
                // the trigger position at 0.
                SetTriggerMode(false);
                Wait();
                SetTriggerLevel(4, 1, TriggerSlope.RISE);
                Wait();
                SetTriggerPosition(0);
                Wait();
                // Together with the ten 5-second Waits above, this call takes roughly a minute
                // before it returns.
                RunSingle();
            }
            catch (Exception ex)
            {

                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "SCopeCOntrol()->SetScopeSettingsTocapture65mswith2ns()" + ex);
            }
        }

        public bool ReadScopesettingsfor65mswith2ns(double dhorizontalscale = 0.01)
        {
            bool bvalue = false;
            try
            {
                double dhScale = GetHorizondalScalePerDiv();
                Wait();
                double lRecordlength = 50000000;
                // Unlike the setter, which uses 25,000,000 for any scale of 0.005 or less, this
                // expects the shorter length only for exactly 0.005.
                if (dhorizontalscale == 0.005)
                    lRecordlength = 25000000;

                long iRecordlength = GetRecordLength();
                Wait();

                double dMyOffset = GetOffset(1);
                // The pauses between reads are fixed sleeps of 3 or 5 seconds, so the check takes
                // more than 20 seconds.
                System.Threading.Thread.Sleep(3000);

                double dPosition = GetPosition(1);
                Wait();

                double dSampleRate = GetSampleRate();
                System.Threading.Thread.Sleep(3000);

                double dtriggerPosition = GetTriggerPosition();
                Wait();

                // True only when all six read-backs match exactly; a failed parse reads as 0, and
                // that counts as a match only for position, offset and trigger position.
                if ((dhScale == dhorizontalscale) && (dPosition == 0) && (dMyOffset == 0) && (iRecordlength == lRecordlength) && (dSampleRate == 500000000) && (dtriggerPosition == 0))
                    bvalue = true;
            }
            catch (Exception ex)
            {

                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "SCopeCOntrol()->ReadScopesettingsfor65mswith2ns()" + ex);
            }
            return bvalue;
        }


        #endregion

        #region C1/C2/C3 Common functions

        /// <summary>
        /// Save wfm to Scope and copy and load to quickinsig
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="_Filename"></param>
        /// <param name="LocalLocation"></param>
        /// <returns></returns>
        public bool SaveSignal(string ch, string _Filename, out string LocalLocation)
        {
            bool retVal = false;
            LocalLocation = "";
            try
            {
                // The waveform is saved on the instrument under ScopeWaveformloc; SaveChannel adds
                // the .wfm extension itself.
                SaveChannel(ch, ScopeWaveformloc + _Filename);
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "Waveform Saved successfully:");
                Wait();
                _Filename += ".wfm";
                // LocalLocation is filled before the copy, so the caller gets this path even when
                // the copy fails and the result is false.
                LocalLocation = ModuleHelper.DirSignalPath + _Filename;

                ModuleHelper.CopySignalFileFromScope("c\\GRL\\grlqic3\\" + _Filename, LocalLocation);
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "Waveform out Location: " + LocalLocation);
                // Success is judged only by the local file existing after the copy.
                if (File.Exists(LocalLocation))
                {
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "ScopeConnection : SaveSignal() -> ", ex);
            }
            return retVal;
        }

        #endregion

    }
}
