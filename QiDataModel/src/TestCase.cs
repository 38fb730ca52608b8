/*
 * Base for test cases that pair a TestCaseDetails with a tester communication configuration.
 * Subclasses implement Configure and Validate. They use StartStreamer and StopStreamer to start
 * and stop a streaming service named after the case's DisplayName.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using TeldeVio;
namespace QiDataModel
{
    internal abstract class TestCase
    {
        protected TestCaseDetails ObjTestCaseDetails
        {
            get;
            set;
        }
        protected QI_TesterCommCfg ObjCommonConfi
        {
            get;
            set;
        }
        /// <summary>
        /// Null when no details object was given.
        /// </summary>
        public QITestResult ObjTestResults
        {
            get
            {
                if (ObjTestCaseDetails != null)
                    return ObjTestCaseDetails.TestResultObject;
                else
                    return null;
            }
        }

        public TestCase(TestCaseDetails objTestCaseDetails, QI_TesterCommCfg objCommonConfi)
        {
            ObjTestCaseDetails = objTestCaseDetails;
            ObjCommonConfi = objCommonConfi;
        }

        /// <summary>
        /// Leaves ObjCommonConfi null, so StartStreamer throws and StopStreamer returns false
        /// unless a subclass sets it.
        /// </summary>
        public TestCase(TestCaseDetails objTestCaseDetails)
        {
            ObjTestCaseDetails = objTestCaseDetails;
        }

        /// <summary>
        /// Logs the case's enum name and the time, then starts a service named after DisplayName.
        /// Exceptions are rethrown, so callers get either true or an exception.
        /// </summary>
        public bool StartStreamer(List<MeasurementChannels> channelList, bool bEnQD = false, bool bEnHSADC = false, bool bEnablePortB = false)
        {
            bool bRetVal = true;

            try
            {
                ObjCommonConfi.DebugLogging(ObjTestCaseDetails.TestCaseEnum.ToString(), true, DateTime.Now.ToLongTimeString(), ObjTestCaseDetails);

                ObjCommonConfi.Start_Service(ObjTestCaseDetails.DisplayName, channelList, false, 95);
            }
            catch (Exception)
            {
                bRetVal = false;
                throw;
            }

            return bRetVal;
        }
        /// <summary>
        /// Stops the service that StartStreamer started, matching it by DisplayName. Unlike
        /// StartStreamer, it swallows exceptions and returns false.
        /// </summary>
        public virtual bool StopStreamer()
        {
            bool bRetVal = true;

            try
            {
                ObjCommonConfi.Stop_Service(ObjTestCaseDetails.DisplayName, ObjTestCaseDetails, false);
            }
            catch (Exception)
            {
                bRetVal = false;
            }

            return bRetVal;
        }

 
        public abstract bool Configure();
        public abstract QITestResult Validate();
    }
}
