/*
 * Holds the bodies of the worker threads that StartDataRead starts, plus a blocking wait helper.
 * The AC, DC and temperature loops read only while TriggerADC is true, and the Qi loop only while
 * TriggerCClineMsgRead is true. Each loop keeps going until a stop is requested and the relevant
 * stream-empty flags are set, or until its reading-stopped flag is raised from outside. On a
 * normal exit the AC, DC and Qi threads set their reading-stopped flags, which StopStreamer and
 * InteruptLasdcRead poll before going on.
 */
using AppFrameWork;
using System;
using System.Threading;

namespace TelroTra
{
    public partial class DataStreamService
    {
        private void WorkerThread_DMA_AC_ADC()
        {
            try
            {
                FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.INFO, "C3Lib: WorkerThread_DMA_AC_ADC(): " + TeldeVio.HelperC2Lib.GetTime_CPU());
                // BUSY tells SafeAbortAllThreads to treat this thread as running even if IsAlive
                // is false.
                CoilADCState = StreamerThreadState.BUSY;
                // The loop ends only when both m_StopStreamer and m_IsDMA_AC_ADCStreamEmpty are
                // true; while either is false it keeps going.
                while (!(m_StopStreamer) | !m_IsDMA_AC_ADCStreamEmpty)
                {
                    if (TriggerADC)
                    {
                        Read_DMA_AC_ADCData();
                        // The flag can be raised from outside by StopStreamer's deadline or by
                        // InteruptLasdcRead, which breaks the loop even if the stream was never
                        // seen empty.
                        if (m_ADCDataReadingStopped)
                            break;
                    }
                }
                // Set only on a normal exit. If an exception ends the method, the flag keeps its
                // value and StopStreamer depends on its deadline.
                m_ADCDataReadingStopped = true;
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.INFO, "C3Lib : WorkerThread_DMA_AC_ADC() -> ", ex);
            }
        }


        private void WorkerThread_DMA2_DC_ADC()
        {
            try
            {
                FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.INFO, "C3Lib: WorkerThread_DMA2_DC_ADC(): " + TeldeVio.HelperC2Lib.GetTime_CPU());
                // Marks the DC thread as running for SafeAbortAllThreads.
                RectifiedADCState = StreamerThreadState.BUSY;
                while (!(m_StopStreamer) | !m_IsDMA2_DC_ADCStreamEmpty)
                {
                    if (TriggerADC)
                    {
                        Read_DMA2_DC_ADCData();
                        if (m_DCADCDataReadingStopped)
                            break;
                    }
                }
                m_DCADCDataReadingStopped = true;
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.INFO, "C3Lib : WorkerThread_DMA2_DC_ADC() -> ", ex);
            }
        }



        #region "Worker Thread for Temperature data"
        private void WorkerThread_DMA3_Temperature()
        {

            try
            {
                FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.INFO, "C3Lib: WorkerThreadTemperature(): " + TeldeVio.HelperC2Lib.GetTime_CPU());
                // The state is checked once at start; if temperature streaming is off then, the
                // thread ends at once.
                if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled && FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
                {
                    // The temperature thread has no flags of its own. It ends together with the AC
                    // reader, through the AC empty flag and the AC reading-stopped flag.
                    while (!(m_StopStreamer) | !m_IsDMA_AC_ADCStreamEmpty)
                    {
                        if (TriggerADC)
                        {
                            if (m_ADCDataReadingStopped)
                                break;
                            ReadTemoMuxSingleTemp();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.INFO, "C3Lib : WorkerThread_DMA3_Temperature() -> ", ex);
            }

        }


        #endregion

        #region "Qi message worker thread"
        private void WorkerThreadQimsg()
        {
            try
            {

                FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.INFO, "C3Lib: WorkerThreadCCline(): " + TeldeVio.HelperC2Lib.GetTime_CPU());
                QIMsgADCState = StreamerThreadState.BUSY;
                // A 200 ms periodic timer runs DecodeQIPacketsTimerElapse on pool threads. It is
                // stored in the field so that StopStreamer can stop it.
                QIpackettimer = new System.Timers.Timer(200);
                QIpackettimer.Elapsed += DecodeQIPacketsTimerElapse;
                QIpackettimer.Start();
                // Continues while the DC stream is not empty, or while either no stop is pending
                // or the AC stream is not empty. It exits only when the stop flag and both empty
                // flags are all true.
                while (!(m_StopStreamer & m_IsDMA_AC_ADCStreamEmpty) | !m_IsDMA2_DC_ADCStreamEmpty)
                {
                    if (TriggerCClineMsgRead)
                    {
                        ReadCCLineData();
                        if (m_QIDataReadStopped)
                            break;
                    }
                }
                // Lets StopStreamer's wait loop see that the Qi reader has finished.
                m_QIDataReadStopped = true;
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.INFO, "C3Lib : WorkerThread() -> ", ex);
            }
        }

        /// <summary>
        /// Blocks the calling thread until a one-shot timer fires; values of zero or less become 1
        /// ms. The thread keeps checking the local variable for the whole wait.
        /// </summary>
        private void WaitFor(int waitTimeMilli)
        {
            try
            {
                if (waitTimeMilli <= 0)
                    waitTimeMilli = 1;

                int triggerNext = 0;
                System.Timers.Timer timer = new System.Timers.Timer(waitTimeMilli);
                timer.AutoReset = false;
                // The handler runs on a pool thread and sets the captured local that the loop
                // below tests.
                timer.Elapsed += delegate (object s, System.Timers.ElapsedEventArgs args)
                {
                    triggerNext = 1;
                };
                timer.Start();
                while (triggerNext == 0)
                {
                }
            }

            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.INFO, "DataStreamService-> WaitFor()" + ex);
            }
        }

        #endregion
    }
}
