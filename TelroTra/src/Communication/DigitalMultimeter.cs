/*
 * Drives a digital multimeter through one static BRIVATRAVisaIO object, sending SCPI text commands
 * to read DC voltage or DC current. Open must run first: it creates the IO object and sets IsOpen
 * from the session result. GetVoltage and GetCurrent do nothing while IsOpen is false. Each
 * command is followed by a fixed pause before the next command or read. Errors are logged or
 * swallowed and come back as NaN, -1 or 0, except in ConfigureDMM, which catches nothing.
 */
using System;
using System.Threading;
using AppFrameWork;

namespace TelroTra.Communication
{
    public static class DigitalMultimeter
    {
        /// <summary>
        /// Holds the value returned by the IO layer's Open. Zero is treated as success.
        /// </summary>
        private static int m_Session = 0;
        public static bool IsOpen { get; private set; } = false;
        /// <summary>
        /// Replaced by each Open call and null before the first one. Until Open has run, Close
        /// returns -1 and ConfigureDMM throws.
        /// </summary>
        static BRIVATRAVisaIO mBRIVATRAVisaIODM = null;

        public static int Open(string ioAddress)
        {
            mBRIVATRAVisaIODM = new BRIVATRAVisaIO();

            try
            {
                // AccessMode.NO_LOCK and 10000 are passed straight to the IO layer. If this call
                // throws, m_Session and IsOpen keep their earlier values, so a first failed Open
                // returns 0 while IsOpen stays false.
                m_Session = mBRIVATRAVisaIODM.Open(ioAddress, AccessMode.NO_LOCK, 10000);
                if (m_Session == 0)
                    IsOpen = true;
                else
                    IsOpen = false;
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugError, "OpenConnection : OpenConnection() " + ex);
            }
            return m_Session;
        }

        /// <summary>
        /// Returns the IO layer's close result, or -1 on any exception, including a call before
        /// Open. IsOpen is not reset here.
        /// </summary>
        public static int Close()
        {
            try
            {
                return mBRIVATRAVisaIODM.Close();
            }
            catch (Exception ex)
            {
                ex.ToString();
                return -1;
            }
        }


        /// <summary>
        /// Passed to Thread.Sleep, so each command is followed by a 30 ms pause. GetVoltage and
        /// GetCurrent each spend at least 90 ms in these pauses per reading.
        /// </summary>
        private static int m_iConfigTimeout = 30;

        /// <summary>
        /// Puts the meter in DC voltage mode and returns WriteString's result unchecked. There is
        /// no IsOpen check and no exception handling here.
        /// </summary>
        public static int ConfigureDMM()
        {
            int errValue = mBRIVATRAVisaIODM.WriteString("CONFigure:VOLTage:DC \n");
            Thread.Sleep(m_iConfigTimeout);
            return errValue;
        }

        /// <summary>
        /// Returns 0 when the meter is not open or when the reply does not parse. That is
        /// indistinguishable from a true 0 V reading. A failed read or write is logged and gives NaN.
        /// </summary>
        public static double GetVoltage()
        {

            double value = 0;
            try
            {
                if (IsOpen)
                {
                    string strvalue = "";

                    // Sets voltage mode again on every call, so a previous GetCurrent cannot leave
                    // the meter in current mode. The write result is not checked.
                    int ESRvalue = mBRIVATRAVisaIODM.WriteString("CONFigure:VOLTage:DC \n");
                    Thread.Sleep(m_iConfigTimeout);

                    mBRIVATRAVisaIODM.WriteString("MEASure:VOLTage:DC? \n");
                    Thread.Sleep(m_iConfigTimeout);

                    strvalue = mBRIVATRAVisaIODM.ReadString();
                    Thread.Sleep(m_iConfigTimeout);

                    // TryParse uses the current culture. Where '.' is the decimal separator, a
                    // reply of 1.25E+00 gives 1.25. A failed parse sets value to 0.
                    Double.TryParse(strvalue, out value);
                }
            }
            catch (Exception ex)
            {
                value = double.NaN;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugError, "DigitalMultimeter : GetVoltage() " + ex);
            }
            return value;
        }

        /// <summary>
        /// Same sequence as GetVoltage, but in DC current mode; an unparsed reply also gives 0 and
        /// a failed read or write is logged and gives NaN.
        /// </summary>
        public static double GetCurrent()
        {

            double value = 0;
            try
            {
                if (IsOpen)
                {
                    string strvalue = "";
                    // Same order as GetVoltage, in DC current mode: configure, query, then read,
                    // with the pause after each step.
                    int ESRvalue = mBRIVATRAVisaIODM.WriteString("CONFigure:CURRent:DC \n");
                    Thread.Sleep(m_iConfigTimeout);

                    ESRvalue = mBRIVATRAVisaIODM.WriteString("MEASure:CURRent:DC? \n");
                    Thread.Sleep(m_iConfigTimeout);

                    strvalue = mBRIVATRAVisaIODM.ReadString();
                    Thread.Sleep(m_iConfigTimeout);

                    Double.TryParse(strvalue, out value);
                }
            }
            catch (Exception ex)
            {
                value = double.NaN;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugError, "DigitalMultimeter : GetCurrent() " + ex);
            }
            return value;
        }

        /// <summary>
        /// Only true sends anything: it selects DC voltage mode, sets the trigger source to
        /// external and sends INIT. false sends nothing. The result is false on every path, and
        /// exceptions are swallowed.
        /// </summary>
        public static bool TurnONOFF(bool IsTurnON)
        {
            bool errValue = false;
            try
            {
                if (IsTurnON)
                {
                    mBRIVATRAVisaIODM.WriteString("CONFigure:VOLTage:DC \n");
                    Thread.Sleep(m_iConfigTimeout);

                    mBRIVATRAVisaIODM.WriteString("TRIG:SOUR:EXT \n");
                    Thread.Sleep(m_iConfigTimeout);

                    mBRIVATRAVisaIODM.WriteString("INIT");
                    Thread.Sleep(m_iConfigTimeout);
                }

            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            return errValue;
        }

    }
}
