/*
 * Holds one static connection to a bench power supply and wraps it with text commands. Open
 * creates a new BRIVATRAVisaIO, opens the address and records success in IsOpen, and each command
 * method returns 0 or "" without writing while IsOpen is false. ResourceName selects the command
 * form: one supply type uses plain queries, and the other appends a channel suffix built from the
 * RigolChannels value. SetVerifyVoltage chains SetVoltage with VerifyVoltage, which reads the
 * output back and accepts it within ten percent. Because all state is static, every caller shares
 * one session, and calling Open again replaces the object.
 */
using System;

using AppFrameWork;

using TelroTra.SysData;
using TeldeVio;

namespace TelroTra.Communication
{
    /// <summary>
    /// Module to connect and perform PowerSupply operations.
    /// </summary>
    public static class PowerSupply
    {
        /// <summary>
        /// Raw result of Open; 0 is the value that Open treats as opened.
        /// </summary>
        static int m_Session;
        /// <summary>
        /// Wait in milliseconds between some measurement queries and their reads.
        /// </summary>
        private static int TIME_OUT = 500;
        private static BRIVATRAVisaIO mBRIVATRAVisaIOPS;

        /// <summary>
        /// Set only by Open and Close; the command methods check it before writing.
        /// </summary>
        public static bool IsOpen { get; private set; }

        /// <summary>
        /// Only selects the command form; changing it does not touch the connection.
        /// </summary>
        public static PowerSupplyType ResourceName { get; set; }
        
        /// <summary>
        /// Returns Open's result. If Open throws, m_Session and IsOpen keep their earlier values
        /// even though the I/O object was already replaced.
        /// </summary>
        public static int Open(string ioAddress)
        {
            mBRIVATRAVisaIOPS = new BRIVATRAVisaIO();
            try
            {
                m_Session = mBRIVATRAVisaIOPS.Open(ioAddress, AccessMode.NO_LOCK, 10000);
                if (m_Session == 0)
                    IsOpen = true;
                else
                    IsOpen = false;


            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, 
                    "OpenConnection : " + "OpenConnection() " + ex);
            }
            return m_Session;
        }

        /// <summary>
        /// Must follow Open, because mBRIVATRAVisaIOPS is only created there. IsOpen is cleared
        /// before the close result is known.
        /// </summary>
        public static int Close()
        {
            IsOpen = false;
            return mBRIVATRAVisaIOPS.Close();
        }

        /// <summary>
        /// Writes only for the plain-query supply type. Other types, and a closed session, return 0
        /// without sending anything.
        /// </summary>
        public static int PowerSupplyONOFF(bool turnOnOff)
        {
            if (!IsOpen)
                return 0;

            int retStr = 0;
            if ((ResourceName == PowerSupplyType.RigolDP800) && IsOpen)
            {
                if (turnOnOff)
                    retStr = mBRIVATRAVisaIOPS.WriteString("OUTP ON");
                else
                    retStr = mBRIVATRAVisaIOPS.WriteString("OUTP OFF");
            }
            return retStr;
        }

        /// <summary>
        /// The limit text is sent as given, so the caller chooses its number format.
        /// </summary>
        public static int SetCurrentLimit(string currLimit)
        {
            if (!IsOpen) 
                return 0;

            return mBRIVATRAVisaIOPS.WriteString("CURR " + currLimit);
        }

        /// <summary>
        /// The channel-suffixed form appends (int)ch after "CH"; only the plain branch waits before
        /// reading.
        /// </summary>
        public static string MeasureCurrent(RigolChannels ch = RigolChannels.Channel1)
        {
            if (!IsOpen) 
                return "";

            string strRetVal = "";
            if ((ResourceName == PowerSupplyType.RigolDP800) && IsOpen)
            {
                mBRIVATRAVisaIOPS.WriteString("MEAS:CURR?");
                HelperModule.Sleep(TIME_OUT);
                strRetVal = mBRIVATRAVisaIOPS.ReadString();
            }
            else if (ResourceName == PowerSupplyType.RigolDP811)
            {
                mBRIVATRAVisaIOPS.WriteString("MEAS:CURR? CH" + ((int)ch).ToString());
                strRetVal = mBRIVATRAVisaIOPS.ReadString();
            }
            return strRetVal;
        }

        public static int SetVoltage(string voltage)
        {
            if (!IsOpen) 
                return 0;

            return mBRIVATRAVisaIOPS.WriteString("VOLT " + voltage);
        }

        /// <summary>
        /// Only the channel-suffixed type is queried for power; other types get "".
        /// </summary>
        public static string MeasurePower(RigolChannels ch = RigolChannels.Channel1)
        {
            if (!IsOpen) 
                return "";

            if (ResourceName == PowerSupplyType.RigolDP811)
            {
                mBRIVATRAVisaIOPS.WriteString("MEAS:POWE? CH" + ((int)ch).ToString());
                return mBRIVATRAVisaIOPS.ReadString();
            }
            return "";
        }

        /// <summary>
        /// Here the pause is used only in the channel-suffixed branch.
        /// </summary>
        public static string MeasureVoltage(RigolChannels ch = RigolChannels.Channel1)
        {
            if (!IsOpen)
                return "";

          if (ResourceName == PowerSupplyType.RigolDP800)
            {
                mBRIVATRAVisaIOPS.WriteString("MEAS:VOLT?");
                return mBRIVATRAVisaIOPS.ReadString();
            }
            else if (ResourceName == PowerSupplyType.RigolDP811)
            {
                mBRIVATRAVisaIOPS.WriteString("MEAS:VOLT? CH" + ((int)ch).ToString());
                HelperModule.Sleep(TIME_OUT);
                return mBRIVATRAVisaIOPS.ReadString();
            }
            return "";
        }

        /// <summary>
        /// Sends the same voltage queries as MeasureVoltage but pauses in both branches.
        /// </summary>
        public static string MeasureAll(RigolChannels ch = RigolChannels.Channel1)
        {
            if (!IsOpen) 
                return "";

            string strRetVal = "";
            if ((ResourceName == PowerSupplyType.RigolDP800) && IsOpen)
            {
                mBRIVATRAVisaIOPS.WriteString("MEAS:VOLT?");
                HelperModule.Sleep(TIME_OUT);
                strRetVal = mBRIVATRAVisaIOPS.ReadString();
            }
            else if (ResourceName == PowerSupplyType.RigolDP811)
            {
                mBRIVATRAVisaIOPS.WriteString("MEAS:VOLT? CH" + ((int)ch).ToString());
                HelperModule.Sleep(TIME_OUT);
                strRetVal = mBRIVATRAVisaIOPS.ReadString();
            }
            return strRetVal;
        }
        
        /// <summary>
        /// With "5" requested, the bounds are 5.5 and 4.5, so a reading of 5.2 passes and 4.4
        /// fails. A reply that fails TryParse counts as 0.
        /// </summary>
        public static bool VerifyVoltage(string voltage)
        {
            bool retStatus = true;
            try
            {
                if (IsOpen)
                {
                    string measuredVal = MeasureVoltage();
                    double measuredDblVal;
                    Double.TryParse(measuredVal, out measuredDblVal);

                    double setVoltage;
                    Double.TryParse(voltage, out setVoltage);

                    double tenPrUp = setVoltage * 0.10 + setVoltage;
                    double tenPrDwn = setVoltage - setVoltage * 0.10;

                    if (measuredDblVal > tenPrUp || measuredDblVal < tenPrDwn)
                        retStatus = false;
                }
                else
                {
                    retStatus = false;
                }
            }
            catch (Exception ex)
            {
                retStatus = false;
                HelperModule.Debug("PowerSupply -> SetAndVerifyVoltage() : ", ex);
            }
            return retStatus;
        }

        /// <summary>
        /// A 0 from SetVoltage counts as a successful write. When the session is closed, SetVoltage
        /// also returns 0, and VerifyVoltage then returns false because IsOpen is false.
        /// </summary>
        public static bool SetVerifyVoltage(string voltage)
        {
            int retStatus = SetVoltage(voltage);

            if (retStatus == 0)
                return VerifyVoltage(voltage);
            else
                return false;
        }
    }
}
