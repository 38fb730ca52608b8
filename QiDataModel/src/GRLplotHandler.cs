/*
 * Wraps a sniffer object that plots measurement channels, and runs its Initialize on a separate
 * thread. ShowPlot picks a channel list (four default channels, a copy of the last list, or the
 * caller's), hands it to the sniffer and restarts the plot thread. ClosePlotThread tells the
 * sniffer to stop and aborts the thread 100 ms later from a timer callback, which also clears
 * m_ThreadPlot. InitializePlotThread waits for that cleared field before starting a new thread.
 * Reset, save and reload calls are passed on to the sniffer, and their exceptions are logged.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using System.Threading;

using System.Windows.Forms;

namespace QiDataModel
{
    public class GRLplotHandler
    {
        /// <summary>
        /// The same list instance is handed to the sniffer, at construction and again by ShowPlot.
        /// </summary>
        private List<MeasurementChannels> m_PlotDisplayChannel;
        public TeldeVio.C2SnifferNew m_objSniffer = null;
        /// <summary>
        /// Set by InitializePlotThread and cleared only by the AbortSnifferThread timer callback.
        /// </summary>
        private Thread m_ThreadPlot = null;
        private TimeSpan tStartTime = DateTime.Now.TimeOfDay;
        bool m_plotvisibility = true;
        public GRLplotHandler()
        {
            m_PlotDisplayChannel = new List<MeasurementChannels>();
            m_objSniffer = new TeldeVio.C2SnifferNew(m_PlotDisplayChannel);
        }

        public List<MeasurementChannels> GetSignalList
        {
            // Returns the sniffer's own channel list, which may differ from the list kept by this
            // handler once ResetPlot has given the sniffer another list.
            get { return m_objSniffer._measurementChannels; }
        }

        /// <summary>
        /// Returns 0 once the plot thread has been started, or 2 if any step threw, after logging
        /// the exception.
        /// </summary>
        public int ShowPlot(List<MeasurementChannels> channelList = null, string name = "", bool plotvisibility = true)
        {
            int iRet = 0;
            try
            {
                bool doshowplot = true;
                if (doshowplot)
                {
                    // With no list given, the four default channels are used when no channels were
                    // shown before.
                    if (channelList == null)
                    {
                        if (m_PlotDisplayChannel == null || m_PlotDisplayChannel.Count == 0)
                        {
                            channelList = new List<MeasurementChannels>();
                            channelList.Add(MeasurementChannels.actvstim);
                            channelList.Add(MeasurementChannels.Delta_Id);
                            channelList.Add(MeasurementChannels.Rectified_voltage);
                            channelList.Add(MeasurementChannels.TX_Current);
                        }
                        else
                        {
                            channelList = new List<MeasurementChannels>();
                            // A copy of the last used channels becomes the new list.
                            channelList.AddRange(m_PlotDisplayChannel);

                        }
                    }
                    // From here on the handler and the sniffer share this list instance.
                    m_PlotDisplayChannel = channelList;
                    m_objSniffer._measurementChannels = m_PlotDisplayChannel;
                    m_plotvisibility = plotvisibility;
                    InitializePlotThread();
                }
                iRet = 0;
            }
            catch (Exception ex)
            {
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "pnlproperties : buttonX3_Click() - " + ex.ToString());
                iRet = 2;
            }
            return iRet;
        }

        /// <summary>
        /// When a plot thread exists, it asks for the close and then waits through up to six
        /// one-second delays for the timer callback to clear m_ThreadPlot. The new thread starts
        /// after that even if the field was never cleared.
        /// </summary>
        private void InitializePlotThread()
        {
            if (m_ThreadPlot != null)
            {
                ClosePlotThread();
                int iRetryCount = 5;
                int iRetry = 0;
                while (m_ThreadPlot != null)
                {
                    TeldeVio.QIHelper.TimerDelay(1000);

                    iRetry++;
                    if (iRetry > iRetryCount)
                    {
                        break;
                    }
                }
            }
            m_ThreadPlot = new System.Threading.Thread(CreateNewSnifferObject);
            m_ThreadPlot.Start();
        }

        private void CreateNewSnifferObject()
        {
            m_objSniffer.Initialize();
        }

        public void ClosePlotThread()
        {
            if (m_objSniffer != null)
            {
                // ForceStop is set before the timer is armed, so the sniffer is told to stop 100
                // ms before its thread is aborted.
                m_objSniffer.ForceStop = true;
            }
            if (m_ThreadPlot != null)
            {
                // A one-shot 100 ms timer runs the abort on a timer thread, so this method returns
                // at once.
                System.Timers.Timer objTimer = new System.Timers.Timer();
                objTimer.Interval = 100;
                objTimer.Elapsed += new System.Timers.ElapsedEventHandler(AbortSnifferThread);
                objTimer.Enabled = true;
                objTimer.AutoReset = false;
            }
        }

        private void AbortSnifferThread(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (m_ThreadPlot != null)
                m_ThreadPlot.Abort();
            m_ThreadPlot = null;
        }

        /// <summary>
        /// Spins without sleeping until the time of day passes the start time plus DelayInMilliSec.
        /// </summary>
        private void TimerDelay(int DelayInMilliSec)
        {
            tStartTime = DateTime.Now.TimeOfDay;
            var endTime = tStartTime.Add(new TimeSpan(0, 0, 0, 0, DelayInMilliSec));
            while (true)
            {
                if (DateTime.Now.TimeOfDay > endTime)
                    break;
            }
        }

        /// <summary>
        /// Gives the list to the sniffer only; m_PlotDisplayChannel is not updated. Errors are
        /// logged and not rethrown.
        /// </summary>
        public void ResetPlot(List<MeasurementChannels> channelList)
        {
            try
            {
                if (m_objSniffer != null)
                {
                    m_objSniffer.ResetPlot(channelList);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "GRLplotHandler-> ResetPlot()" + ex?.ToString());
            }
        }
        /// <summary>
        /// Passes all three arguments on unchanged; it does nothing when the sniffer is null, and
        /// errors are only logged.
        /// </summary>
        public void SaveTrace(string strDir, string strflename, string strCopyfiles = "")
        {
            try
            {
                if (m_objSniffer != null)
                {
                    m_objSniffer.SaveTrace(strDir, strflename, strCopyfiles);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "GRLplotHandler-> SaveTrace()"+ ex?.ToString());
            }
        }

        public void reloadSavedTrace(string strflename)
        {
            try
            {
                if (m_objSniffer != null)
                {
                    m_objSniffer.ReloadSavedTrace(strflename);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "GRLplotHandler-> reloadSavedTrace()" + ex?.ToString());
            }
        }

        public void UpdatedCustomeMarkerposition(int iMarkerIndex, double dCustomTimestamp)
        {
        }


    }
}
