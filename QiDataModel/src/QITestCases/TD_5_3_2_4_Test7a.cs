/*
 * Runs and grades the Qi tester case in which the tester answers a Digital Ping with a proprietary
 * 0x18 packet in the Ping_Re2 phase that follows. ExecuteTestcase starts a PPING_3 performance run
 * and has the charging surface removed and placed. It then either prompts the operator and reads a
 * typed interval, or waits for the 0x18 message, and stores the capture as a QIvalidationhelper.
 * ValidateSubtest3 pairs a Ping_Re2 phase with the Digital Ping phase just before it and adds four
 * sub-results: 40 ms timing, 11-bit preamble, presence of the 0x18 packet and the Tpingterm2 AC
 * interval. Manual mode grades inside ExecuteTestcase with the typed value; automatic mode grades
 * in ValidateTest.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TeldeVio;
using AppFrameWork;
using System.Threading;
using Newtonsoft.Json;
namespace QiDataModel.QITestCases
{
    public class TD_5_3_2_4_Test7a : iTestCase
    {
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        public TD_5_3_2_4_Test7a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            try
            {
                // Stop_Service after the catch block runs whether or not the steps below throw,
                // since exceptions are only logged.
                ObjComm.Start_Service(testObj.TestId);
                var msg = "Monitor Picoscope application and measure Tpingterm1 Time interval from header byte of Proprietary packet 0x28 to 50% stable value of BSUT remove signal.," + Environment.NewLine + "Update Measured values." + Environment.NewLine;
                var xmsg = "Update Measured Tpingterm1 Time ";
                // In manual mode the time the operator types (in s, 0 if left empty) is passed
                // on as the measured time, and the Tpingterm2 check only passes if it is above zero.
                double DTpingterm1 = 0;
                // An unselected case adds no capture, which ValidateTest reports as an
                // OBSERVATION.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    msg = "Monitor Picoscope application and measure Tpingterm3 Time interval from header byte of Proprietary Packet to 50% stable value of BSUT remove signal.," + Environment.NewLine + "Update Measured values."; ;
                    xmsg = "Update Measured Tpingterm3 Time ";
                    
                    // An extra 500 ms pause comes before the run starts, followed by removal, a
                    // second 500 ms pause and placement, in that order.
                    ObjComm.WaitFor(500);

                    ObjComm.StartTestCase((int)TestMode.PERFORMANCE, (int)Compliance_Test.PPING_3, CoilType.PRIMARY, false, true, true);
                    ObjComm.Pol_UserInteractions(TestAction.REMOVE_CHARGING_SURFACE, CoilType.PRIMARY);
                    ObjComm.WaitFor(500);
                    bool dwait = ObjComm.Pol_UserInteractions(TestAction.PLACE_CHARGING_SURFACE, CoilType.PRIMARY);
                    if (dwait)
                    {
                        if (ModuleHelper.IsManualMode)
                        {
                            FWAppObj.FWHost.ShowMessage(msg + xmsg, testObj.TestCaseEnum.ToString(),
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, true);
                            // double.TryParse without format arguments reads the text using the
                            // current culture's number format; typing 0.025 gives 0.025 s, which
                            // is under the 29 ms limit and passes.
                            double.TryParse(FWAppObj.FWHost.UIMessageResponse.UserTextBoxInput, out DTpingterm1);
                        }
                        else ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs7a());
                        // A skip is stored as USER_SKIPPED so that ValidateTest turns it into
                        // SKIPPED instead of grading.
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.UpdateTestResult(TestResult.USER_SKIPPED);
                            testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                        }
                    }
                    // The capture is stored even when placement failed, so ValidateTest grades
                    // whatever was captured.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY));

                    if (ModuleHelper.IsManualMode && dwait)
                    {
                        QITestResult res = testCase.TestResultObject;
                        ValidateSubtest3(res, qIvalidationhelpers[0], DTpingterm1);
                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ExecuteTest()" + ex);
            }

            this.ObjComm.Stop_Service(testObj.TestId);
            return bRetVal;
        }

        public bool ValidateTest()
        {
            bool bRetVal = false;
            if (qIvalidationhelpers.Count > 0)
            {
                QITestResult res = testCase.TestResultObject;
                // Manual mode grades in ExecuteTestcase with the typed time, as Test6 does. Grading
                // again here would add a second Tpingterm2 result without a time (-1), which fails.
                if (res.TestResult == TestResult.USER_SKIPPED)
                    res.TestResult = TestResult.SKIPPED;
                else if (!ModuleHelper.IsManualMode)
                    ValidateSubtest3(res, qIvalidationhelpers[0]);
            }
            else
            {
                // An empty capture list becomes an OBSERVATION on the case result itself.
                testCase.TestResultObject.UpdateTestResult(TestResult.OBSERVATION);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", (int)QIEnum.CertificationReportDetail);
            }
            return bRetVal;
        }
        /// <summary>
        /// Results go to the passed QITestResult, which hides the TestCaseDetails field named
        /// testObj. dpingTerm3 is used only in manual mode, as the Tpingterm2 value in seconds.
        /// </summary>
        public bool ValidateSubtest3(QITestResult testObj, QIvalidationhelper ipktdata, double dpingTerm3 = -1)
        {
            bool bretval = false;
            double cTolarence = 0.00025;
            try
            {
                QITestResult res = new QITestResult("5.3.2.4(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping ", (int)_Spec_5_3_3.H);
                
                // First Ping_Re2 phase, searched from index 0; if there is none, only 1.a is
                // added, as an OBSERVATION, and the method returns false.
                QIPhaseControl nextQiphase = m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.Ping_Re2, 0, (int)ParameterValSet.QI_0_255, MsgType.NONE);
                if (nextQiphase != null)
                {
                    // The Digital Ping phase before that Ping_Re2 phase holds the 0x28 packet that
                    // the timing is measured from.
                    var PreviousQiphase = m_ObjComm.objhelper.GetPreviousQIPhase(ipktdata.QIPhaseControl, Phase_Type.Digital_Ping, nextQiphase.index);

                    var dQuresponse = ObjComm.objhelper.GetExpectedPacketfromPhase(PreviousQiphase, MsgType.Proprietary_0x28);



                    // Searched again from the Digital Ping phase's index, so the Ping_Re2 phase
                    // used below is the first one found from that Digital Ping.
                    nextQiphase = m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.Ping_Re2, PreviousQiphase.index, (int)ParameterValSet.QI_0_255, MsgType.NONE);


                    QITestResult res2 = new QITestResult("5.3.2.4(1.c): Verify Proprietary packet 0x18", (int)QIEnum.CertificationReport_SpecRequirement);


                    if (nextQiphase != null)
                    {
                        // Presence of 0x18 in this phase decides 1.c; when it is missing, 1.c is
                        // added as an OBSERVATION and nothing else is graded.
                        var proseriesLast = ObjComm.objhelper.GetExpectedPacketfromPhase(nextQiphase, MsgType.Proprietary_0x18);

                        if (proseriesLast != null)
                        {
                            res2.UpdateTestResult(TestResult.PASS);
                            ModuleHelper.Map_TestResult_Index_Timing(res2, proseriesLast.GlobalPktIndex, proseriesLast.dStartTime, proseriesLast.dStopTime);

                        }
                        else
                        {
                            res2.UpdateTestResult(TestResult.OBSERVATION);
                            res2.UpdateTestDesc("Tester could not send Proprietary packet 0x18.", (int)QIEnum.CertificationReportDetail);
                            testObj.AddTest(res2);
                            return false;
                        }

                        // Measured from the end of the 0x28 packet to the 0x18 header: 0.0399 s is
                        // inside the 0.03975 to 0.04025 s window and passes, while 0.0395 s gives
                        // an OBSERVATION.
                        double dtimediff = proseriesLast.dStartheaderTime - dQuresponse.dStopTime;
                        double timeexp = 40;
                        if (dtimediff < ((timeexp * 0.001) - cTolarence) || dtimediff > ((timeexp * 0.001) + cTolarence))
                        {
                            res.UpdateTestResult(TestResult.OBSERVATION);
                            res.UpdateTestDesc("Tester failed to send proprietary packet with in Tping time interval, measured time is  :" + ModuleHelper.FormatTime(dtimediff, Units.MS) + "Expected is :" + timeexp.ToString() + "ms.", (int)QIEnum.CertificationReportDetail);

                        }
                        else
                        {
                            res.UpdateTestResult(TestResult.PASS);
                            res.UpdateTestDesc("Tester sent proprietary packet in Tping time interval, measured time is  :" + ModuleHelper.FormatTime(dtimediff, Units.MS) + ", Limit :" + timeexp.ToString() + "ms.", (int)QIEnum.CertificationReportDetail);
                        }
                        ModuleHelper.Map_TestResult_Index_Timing(res, proseriesLast.GlobalPktIndex, dQuresponse.dStopTime, proseriesLast.dStartheaderTime);
                        testObj.AddTest(res);


                        /*Sub test 1.b: Preamble checking of 11 bits */

                        QITestResult res3 = new QITestResult("5.3.2.4(1.b): 11 bit Preamble checking", (int)QIEnum.CertificationReport);
                        m_ObjComm.objhelper.ValidatePreamble(res3, nextQiphase, 11);
                        // Sub-results are added in the order 1.a, 1.b, 1.c even though 1.c was
                        // graded first, so they appear in subtest order under the result.
                        testObj.AddTest(res3);
                        testObj.AddTest(res2);

                        QITestResult res4 = new QITestResult("5.3.2.4(3) : Measure Time interval (Tpingterm2) of AC signal ", (int)_Spec_5_3_3.H);
                        // The Final phase is searched from the Ping_Re2 phase's index; its 0x29
                        // packet ends the automatic Tpingterm2 measurement, which starts at the
                        // 0x18 packet.
                        var fphase = m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.Final, nextQiphase.index, (int)ParameterValSet.QI_0_255, MsgType.NONE);
                        if (fphase != null)
                        {
                            var finalphasesignalstrenthdetach = ObjComm.objhelper.GetExpectedPacketfromPhase(fphase, MsgType.Proprietary_0x29);
                            double pingterm2 = -1;
                            if (ModuleHelper.IsManualMode)
                                pingterm2 = dpingTerm3;
                            else pingterm2 = ObjComm.objhelper.Get50perStabletime(proseriesLast, finalphasesignalstrenthdetach, false, true);
                            // Passes only for 0 < t < 0.029 s: 0.020 s passes, while 0.030 s, 0 or
                            // -1 fails.
                            if (pingterm2 > 0 && pingterm2 < 29 * 0.001)
                                res4.UpdateTestResult(TestResult.PASS);
                            else res4.UpdateTestResult(TestResult.FAIL);
                            res4.UpdateTestDesc(" Time interval (Tpingterm2) of AC signal is " + ModuleHelper.FormatTime(pingterm2, Units.MS) + ", Limit : 29 ms.", (int)QIEnum.CertificationReportDetail);

                            // Stored in seconds, keyed by the 0x18 packet's start time as text.
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Tpingterm2", proseriesLast.dStartTime.ToString(), pingterm2.ToString(), Measurement_Unit.Seconds, "None"));
                            ModuleHelper.Map_TestResult_Index_Timing(res4, proseriesLast.GlobalPktIndex, proseriesLast.dStartTime, finalphasesignalstrenthdetach.dStartheaderTime);
                        }
                        else
                        {
                            // When no Final phase follows the Ping_Re2 phase, this sub-result is a
                            // FAIL.
                            res4.UpdateTestResult(TestResult.FAIL);
                            res4.UpdateTestDesc("BSUT could not terminated, verify capture and re-run if required.", (int)QIEnum.CertificationReportDetail);
                        }

                        testObj.AddTest(res4);

                    }
                    else
                    {
                        // Reached when the second Ping_Re2 search finds nothing; only 1.c is
                        // added, and the method returns false.
                        res2.UpdateTestResult(TestResult.OBSERVATION);
                        res2.UpdateTestDesc("Tester could not initiated Proprietary 0x18 packet, verify setup and re-run again.", (int)QIEnum.CertificationReportDetail);
                        testObj.AddTest(res2);
                        return false;
                    }
                }
                else
                {
                    res.UpdateTestResult(TestResult.OBSERVATION);
                    res.UpdateTestDesc("Tester could not initiated Digital Ping, verify setup and re-run again.", (int)QIEnum.CertificationReportDetail);
                    testObj.AddTest(res);
                    return false;
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown; sub-results added before the throw stay
                // on the result.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "5.3.2.4-> ValidateSubtest3 () : " + ex);
            }

            return bretval;
        }

        /// <summary>
        /// Describes the single message the automatic wait expects, a Proprietary 0x18 packet, with
        /// the texts for when it has and has not yet been received.
        /// </summary>
        public StatusMessage AddStatusMsgs7a()
        {

            var list = new List<StatusMessageElement>
            {

                new StatusMessageElement(MsgType.Proprietary_0x18, false, 1, (MsgDecodedEnum)HexEnum.TX_SIGNATURE_STATUS_PKT)
                {

                    strReceivedExpData ="Tester sent Proprietary 0x18 message.",
                    strNotreceivedExpData="Tester yet to send Proprietary 0x18 message, please adjust the coil !"

                },
            };
            var status = new StatusMessage(list, (int)QIEnum.CertificationReport_SpecRequirement);
            return status;
        }
    }

}
