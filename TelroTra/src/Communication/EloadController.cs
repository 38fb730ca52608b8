/*
 * Drives an electronic load through one BRIVATRAVisaIO object by writing newline-terminated text
 * commands. Connect opens the session by resource name and accepts the instrument only if its
 * identification reply names a recognised maker. ConfigEload, the setters, the measurements and
 * TournOnOffLoad then write to that same object. Each write or read is followed by a fixed pause
 * of m_iConfigTimeout milliseconds, so a sequence of calls is paced by sleeps rather than by
 * acknowledgements. Every method catches its exceptions and logs them through the framework debug
 * logger, then reports the failure as false, zero or an empty string instead of throwing.
 */
using System;
using System.Globalization;
using System.Linq;

using AppFrameWork;
using System.Threading;

namespace TelroTra.Communication
{
    /// <summary>
    /// Module to control E-Load Set'n Get information.
    /// Connect, disconnect and configure E-Load.
    /// </summary>
    public class EloadController
    {
        /// <summary>
        /// Created once in the constructor; if that construction throws, it stays null and each
        /// later call fails inside its own try block, where the failure is logged.
        /// </summary>
        AppFrameWork.BRIVATRAVisaIO m_VisaObj = null;
        /// <summary>
        /// Timeout in milliseconds that Connect passes to Open; no other method reads it.
        /// </summary>
        private int TIME_OUT = 5000;

        /// <summary>
        /// Pause in milliseconds after each command. ConfigEload with a current or power setter
        /// makes ten such pauses, about 300 ms in all.
        /// </summary>
        private int m_iConfigTimeout = 30;

        /// <summary>
        /// Only builds the I/O object; no session is opened until Connect is called.
        /// </summary>
        public EloadController(string rscName)
        {
            try
            {
                m_VisaObj = new AppFrameWork.BRIVATRAVisaIO();
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR,
                    "EloadController() -> ", ex);
            }   
        }

        /// <summary>
        /// Returns true only when Open returns 0 and the identification reply contains one of the
        /// listed maker names, compared after ToUpper so case does not matter. A non-zero Open
        /// result, an empty reply after both tries, or an unlisted name gives false.
        /// </summary>
        public bool Connect(string rscName)
        {
            bool b_Status = false;
            string ssGetMsg = "";
            try
            {
                if (m_VisaObj.Open(rscName, AccessMode.NO_LOCK, TIME_OUT) == 0)
                {
                    m_VisaObj.SetTerminationEnabled(true);
                    //First try to get a response from the Eload. 
                    //It's quite possible for the first query to be lost.
                    m_VisaObj.WriteString("*idn?\n");
                    // Waits 100 ms so the instrument can answer before the read.
                    System.Threading.Thread.Sleep(100);
                    ssGetMsg = m_VisaObj.ReadString();
                    // An empty first reply triggers one more identification query; a second empty
                    // reply leaves the result false.
                    if (ssGetMsg == "")
                    {
                        m_VisaObj.WriteString("*idn?");
                        System.Threading.Thread.Sleep(100);
                        ssGetMsg = m_VisaObj.ReadString();
                    }
                    if (ssGetMsg != "")
                    {
                        // Every accepted branch sets the same true result, so the chain only
                        // decides whether the reply names an accepted maker.
                        if (ssGetMsg.ToUpper().Contains("CHROMA"))
                        {
                            b_Status = true;
                        }
                        else if (ssGetMsg.ToUpper().Contains("AGILENT") ||
                                 ssGetMsg.ToUpper().Contains("KEYSIGHT"))
                        {
                            b_Status = true;
                        }
                        else if (ssGetMsg.ToUpper().Contains("TEKTRONIX") ||
                                 ssGetMsg.ToUpper().Contains("KEITHLEY"))
                        {
                            b_Status = true;
                        }
                        else if(ssGetMsg.ToUpper().Contains("ITECH"))
                        {
                            b_Status = true;
                        }
                        else
                        {
                            b_Status = false;
                        }
                    }
                }
                else
                {
                    b_Status = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception from Open, write or read ends here as false; with a null I/O
                // object this is where the null dereference lands.
                b_Status = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR,
                    "Connect() -> ",  ex);
            }
            return b_Status;
        }

        /// <summary>
        /// The result follows the channel setter and stays false if an exception is thrown, so
        /// callers can use the return value to tell success from failure.
        /// </summary>
        public bool ConfigEload(double dVolt, double dCh1Data,double dCh2Data, EloadModeConfig Modeconfig = EloadModeConfig.ConstantCurrent)
        {
            // Stays false if an exception is thrown before the setter runs.
            bool b_Status = false;
            
            try
            {
                // Commands go in a fixed order: voltage range, on-voltage, mode, channel selection
                // and activation, then the L1 and L2 static levels, then rise and fall. The mode
                // written here must match the setter chosen below.
                m_VisaObj.WriteString("CONF:VOLT:RANG H\n");
                System.Threading.Thread.Sleep(m_iConfigTimeout);
                // The double is formatted with the invariant culture, so the instrument always
                // receives a dot as the decimal separator.
                m_VisaObj.WriteString("CONF:VOLT:ON " + dVolt.ToString(CultureInfo.InvariantCulture) + "\n");
                System.Threading.Thread.Sleep(m_iConfigTimeout);
                // Any mode other than ConstantPower, including the default ConstantCurrent,
                // selects the current mode.
                if (Modeconfig == EloadModeConfig.ConstantPower)
                    m_VisaObj.WriteString("MODE CPH\n");
                else
                    m_VisaObj.WriteString("MODE CCH\n");
                
                System.Threading.Thread.Sleep(m_iConfigTimeout);
                m_VisaObj.WriteString("Channel 1\n");
                System.Threading.Thread.Sleep(m_iConfigTimeout);
                m_VisaObj.WriteString("Channel:Active ON\n");
                System.Threading.Thread.Sleep(m_iConfigTimeout);

                // The setter's result becomes the method's result. The rise and fall writes after
                // it change the result only by throwing, which the catch turns into false.
                if (Modeconfig == EloadModeConfig.ConstantPower)
                    b_Status = SetPower(dCh1Data, dCh2Data);
                else
                    b_Status = SetCurrent(dCh1Data,dCh2Data);
                m_VisaObj.WriteString("Current:Static:Rise 0.100\n");
                System.Threading.Thread.Sleep(m_iConfigTimeout);
                m_VisaObj.WriteString("Current:Static:Fall 0.100\n");
                System.Threading.Thread.Sleep(m_iConfigTimeout);
            }
            catch (Exception ex)
            {
                b_Status = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR,
                    "ConfigEload() -> ", ex);
            }
            return b_Status;
        }

        /// <summary>
        /// Returns the parsed reply, for example 12.05 for a reply of "12.05\n". It returns NaN
        /// when the reply does not parse and 0 when an exception is thrown.
        /// </summary>
        public double GetVoltage()
        {
            double GetValue = 0;
            string GetResult = "";
            try
            {
                bool isTrue = true;
                m_VisaObj.WriteString("MEASURE:VOLTAGE?\n");
                if (isTrue)
                {
                    System.Threading.Thread.Sleep(m_iConfigTimeout);
                    string str = m_VisaObj.ReadString();

                    GetResult = str.Replace("\n","") + " V";
                    System.Threading.Thread.Sleep(m_iConfigTimeout);

                    double dTemp = double.NaN;
                    // Trim strips the trailing newline and spaces before parsing.
                    if (double.TryParse(str.Trim(), out dTemp))
                    {

                    }
                    else
                    {
                        dTemp = double.NaN;
                    }
                    GetValue = dTemp;
                }
            }
            catch (Exception ex)
            {
                GetResult = "";
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR,
                    "GetVoltage() -> ", ex);
            }
            return GetValue;
        }

        /// <summary>
        /// Returns the raw reply with newlines removed, leaving the caller to parse it; an empty
        /// reply or an exception yields "".
        /// </summary>
        public string GetCurrent()
        {
            string GetResult = "";
            try
            {
                bool isTrue = true;
                m_VisaObj.WriteString("MEASure:current?\n");
                if (isTrue)
                {
                    System.Threading.Thread.Sleep(m_iConfigTimeout);
                    GetResult = m_VisaObj.ReadString();
                    if (GetResult == "")
                    {
                        return GetResult;
                    }
                    GetResult = GetResult.Replace("\n", "");
                }
            }
            catch (Exception ex)
            {
                GetResult = "";
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR,
                    "GetCurrent() -> ", ex);
            }
            return GetResult;
        }

        /// <summary>
        /// The result is true when both writes succeed, like SetPower, and false on an exception.
        /// </summary>
        public bool SetCurrent(double dCh1Cur, double dCh2Cur)
        {
            bool b_Status = true;
            try
            {
                // The leading pause separates the first level write from any command sent just
                // before this call.
                System.Threading.Thread.Sleep(m_iConfigTimeout);
                m_VisaObj.WriteString("Current:Static:L1 " + dCh1Cur.ToString(CultureInfo.InvariantCulture) + "\n");
                System.Threading.Thread.Sleep(m_iConfigTimeout);
                m_VisaObj.WriteString("Current:Static:L2 " + dCh2Cur.ToString(CultureInfo.InvariantCulture) + "\n");
                System.Threading.Thread.Sleep(m_iConfigTimeout);
            }
            catch (Exception ex)
            {
                b_Status = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR,
                    "SetCurrent() -> ", ex);
            }
            return b_Status;
        }

        /// <summary>
        /// Mirrors SetCurrent with the power commands: true unless a write throws, and the values
        /// are formatted with the invariant culture.
        /// </summary>
        public bool SetPower(double dCh1Pwr, double dCh2Pwr)
        {
            bool b_Status = true;
            try
            {
                System.Threading.Thread.Sleep(m_iConfigTimeout);
                m_VisaObj.WriteString("POWer:Static:L1 " + dCh1Pwr.ToString(CultureInfo.InvariantCulture) + "\n");
                System.Threading.Thread.Sleep(m_iConfigTimeout);
                m_VisaObj.WriteString("POWer:Static:L2 " + dCh2Pwr.ToString(CultureInfo.InvariantCulture) + "\n");
                System.Threading.Thread.Sleep(m_iConfigTimeout);
            }
            catch (Exception ex)
            {
                b_Status = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR,
                    "EloadController -> SetPower() -> " , ex);
            }

            return b_Status;
        }

        /// <summary>
        /// The result is true when the command is sent and false on an exception, so the return
        /// value reports whether the load switched.
        /// </summary>
        public bool TournOnOffLoad(bool bOn)
        {
            // Starts true, so only an exception from the write turns the result false.
            bool b_Status = true;
            try
            {
                if (bOn)
                    m_VisaObj.WriteString("Load ON" + "\n");
                else
                    m_VisaObj.WriteString("Load OFF" + "\n"); 

                System.Threading.Thread.Sleep(m_iConfigTimeout);
            }
            catch (Exception ex)
            {
                b_Status = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR,
                    "TournOnOffLoad() -> ", ex);
            }
            return b_Status;
        }
    }
}
