/*
 * Runs a single test case that has the tester send a null EPT packet, then grades the device's
 * response. ExecuteTestcase brackets the run with Start_Service and Stop_Service. When the test is
 * selected, it steps the tester through power control and data transfer, waits for the EPT status
 * message and stores the captured messages as a QIvalidationhelper. ValidateTest reads that stored
 * capture, so it must run after ExecuteTestcase has added an entry. It adds two sub-results: one
 * for whether the EPT code is null, and one for T-terminate, the time from the end of the EPT
 * packet to the next analog ping once the device has detached.
 */
using System;
using System.Collections.Generic;

using AppFrameWork;
using QiDataModel.QITestCases;
using TeldeVio;
using TelroTra;


namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_000 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds one helper per selected run of ExecuteTestcase; the validation entry point reads
        /// only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase
        {
            get
            {
                return testObj;
            }

            set
            {
                testObj = value;
            }
        }
        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return m_ObjComm;
            }

            set
            {
                m_ObjComm = value;
            }
        }
        public List<QIvalidationhelper> qIvalidationhelpers 
        { 
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation= value;
            }
        } 
        /// <summary>
        /// The list starts empty, so validating before a selected run has added a capture makes the
        /// index-0 read throw.
        /// </summary>
        public TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_000()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        
        public bool ExecuteTestcase()
        {
            bool retVal = false;

            // Stop_Service at the end pairs with this call and runs even when the test is not
            // selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null);

            // An unselected test skips the whole sequence and adds no validation helper.
            if(testCase.TestResultObject.m_IsSelected)
            {

                List<byte> _appextn = new List<byte>();
                // Builds the extension bytes for the EPT_NULL case. The list created on the line
                // above is replaced by this result.
                _appextn = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_NULL, -1);
                ObjComm.StartTestCase_V_1_3(1, CoilType.PTx_AFACoil, SectionID.LP_PTx_Analogping_FOD_Calibrate_OFFMeasureV103, false, true, _appextn);
               
                
                // Power control must be entered before data transfer. The WaitFor(500) between the
                // two calls separates the steps.
                ObjComm.Pol_UserInteractions(TestAction.EnterPowerControlPhase, CoilType.PTx_AFACoil);
                ObjComm.WaitFor(500, null);
                
                ObjComm.Pol_UserInteractions(TestAction.DataTransferPhase, CoilType.PTx_AFACoil);
                // Waits for the messages described by AddStatusMsgs, here only the tester's EPT
                // packet, before the capture is taken.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Snapshots the updated messages with ComplianceSubtestEnum.NONE for later
                // validation.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTx_AFACoil));
                
            }

            ObjComm.Stop_Service(testCase.TestId.ToString(), null);

            return retVal;
        }

        /// <summary>
        /// In manual mode no validation happens and false is returned. Otherwise the first stored
        /// capture is graded, and the overall result is re-applied through UpdateTestResult.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            return retVal;
        }
        /// <summary>
        /// Returns retVal, which no branch assigns, so results are reported only through the
        /// QITestResult objects added to qITest.
        /// </summary>
        public  bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            try
            {
                //Testresult
                QITestResult epttest = new QITestResult("TD_8_1_1 : Verify EPT packet", 1);
                //Testresult
                QITestResult tterminatetest = new QITestResult("TD_8_1_1 : Verify T-terminate", 2);
                // Compared against 28.0/1000.0 (0.028) in the same units as the message
                // timestamps; FormatTime renders it with Units.MS.
                double tterminate = 0;

                // Checks the field list rather than the parameter. If it is empty, only the
                // overall result becomes NOT_TESTED and the EPT sub-result is added without a
                // verdict.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Takes the first Power_Transfer_Phase found in the captured phases; the EPT
                    // packet is searched only there.
                    QIPhaseControl psqiphaseptx_one = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase,1);
                    if (psqiphaseptx_one != null)
                    {
                        QIMsg eptmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(psqiphaseptx_one, MsgType._EPT_PTx_);
                        if (eptmsg != null)
                        {
                            QIMsgElement ele = ObjComm.objhelper.GetQIdecodedElement(eptmsg.iMsgElements, MsgDecodedEnum.EPT_CODE);
                            // Passes only when the decoded EPT code equals EPT_Field._Null. Any
                            // other code fails, and its raw value goes into the description.
                            if (ele.ParamValue == (UInt32)EPT_Field._Null)
                            {
                                epttest.UpdateTestResult(TestResult.PASS);
                                epttest.UpdateTestDesc("Received EPT data packet is " + EPT_Field._Null.ToString());
                                qITest.AddTest(epttest);
                            }
                            else
                            {
                                epttest.UpdateTestResult(TestResult.FAIL);
                                epttest.UpdateTestDesc("Received EPT data packet is " + ele.ParamValue.ToString());
                                qITest.AddTest(epttest);
                            }

                            // Searches for the detach removal phase starting from the power
                            // transfer phase's index, so only a detach after the EPT counts.
                            QIPhaseControl psqiphaseptx_two = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type._DetachRemovalPhase_,psqiphaseptx_one.index,1);
                            if (psqiphaseptx_two != null)
                            {
                                // The first analog ping in the detach phase marks the end of power
                                // transfer for the T-terminate measurement.
                                QIMsg detachpingmsgpowtr = ObjComm.objhelper.GetExpectedPacketfromPhase(psqiphaseptx_two, MsgType._AnalogPing_, 1);
                                if (detachpingmsgpowtr != null)
                                {
                                    // Example: ping start 1.020, EPT stop 1.000 gives 0.020, which
                                    // is at most 0.028, so it passes. A value of 0.035 falls
                                    // through to the real-time data check below.
                                    tterminate = detachpingmsgpowtr.dStartTime - eptmsg.dStopTime;
                                    if (tterminate <= 28.0 / 1000.0)
                                    {
                                        tterminatetest.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(tterminate, Units.MS));
                                        tterminatetest.UpdateTestResult(TestResult.PASS);
                                        qITest.AddTest(tterminatetest);
                                    }
                                    else
                                    {

                                        double vrecAvg, TimeStamp;
                                        // Averages real-time data at the EPT stop time with
                                        // arguments 2 and 0.00001. Only its sign is used, to
                                        // choose between the crossover measurement and an
                                        // immediate pass.
                                        vrecAvg = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, eptmsg.dStopTime, 0.00001);
                                        //Get Vrect crosssover time within a window
                                        TimeStamp = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetpeaktoPeakCrossoverTime(0, eptmsg.dStopTime, 0.200, 1, false);
                                        // With a positive average, T-terminate is re-measured from
                                        // the crossover time. Example: crossover 1.030 minus stop
                                        // 1.000 gives 0.030, which exceeds 0.028, so it fails.
                                        if (vrecAvg > 0)
                                        {
                                            tterminate = TimeStamp - eptmsg.dStopTime;

                                            if (tterminate > 28.0 / 1000.0)
                                            {
                                                tterminatetest.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(tterminate, Units.MS));
                                                tterminatetest.UpdateTestResult(TestResult.FAIL);
                                                qITest.AddTest(tterminatetest);
                                            }
                                            else
                                            {
                                                tterminatetest.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(tterminate, Units.MS));
                                                tterminatetest.UpdateTestResult(TestResult.PASS);
                                                qITest.AddTest(tterminatetest);
                                            }
                                        }
                                        else
                                        {
                                            // A non-positive average is treated as the coil having
                                            // already dropped, so it passes with T-terminate reset
                                            // to zero.
                                            tterminate = 0;
                                            tterminatetest.UpdateTestDesc("Coil Voltage dropped < 200mW before transmitting illegal packet");
                                            tterminatetest.UpdateTestResult(TestResult.PASS);
                                            qITest.AddTest(tterminatetest);
                                        }
                                      

                                    }
                                }
                                else
                                {
                                    // A detach phase without an analog ping leaves nothing to
                                    // measure from, so it fails.
                                    tterminatetest.UpdateTestDesc("Unable to measure T_terminate, no analog ping found after detach");
                                    tterminatetest.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(tterminatetest);
                                }
                            }
                            else
                            {
                                //Not able to validate phase
                                tterminatetest.UpdateTestDesc("Unable to measure T_terminate, DUT failed to detach");
                                tterminatetest.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(tterminatetest);
                            }

                        }
                        else
                        {
                            //Not able to find the EPT packet
                            epttest.UpdateTestResult(TestResult.NOT_TESTED);
                            // Without an EPT packet, both sub-results are NOT_TESTED; the
                            // T-terminate one is added without a description.
                            epttest.UpdateTestDesc("Tester unable to send EPT/null packet,Verify the setup and re run");
                            qITest.AddTest(epttest);

                            tterminatetest.UpdateTestResult(TestResult.NOT_TESTED);
                            qITest.AddTest(tterminatetest);
                        }
                    }
                    else
                    {
                        // Without a power transfer phase, the outcome matches a missing EPT
                        // packet.
                        epttest.UpdateTestDesc("Tester unable to send EPT/null packet,Verify the setup and re run");
                        epttest.UpdateTestResult(TestResult.NOT_TESTED);
                        qITest.AddTest(epttest);

                        tterminatetest.UpdateTestResult(TestResult.NOT_TESTED);
                        qITest.AddTest(tterminatetest);
                    }
                }
                else
                {
                    qITest.UpdateTestResult(TestResult.NOT_TESTED);
                    qITest.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                    qITest.AddTest(epttest);
                }

            }
            catch (Exception e)
            {
                // Exceptions are logged, not rethrown. Sub-results added before the failure stay
                // in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " --> ValidateTest()" + e);
            }
            return retVal;
        }

        /// <summary>
        /// Builds the single expectation used by waitforvalidMsgs: a tester EPT packet, with texts
        /// for when it has and has not been seen yet.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMsgs = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType._EPT_PTx_);
            statusMessageElement.strReceivedExpData = "Tester sent EPT packet.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to send EPT packet!";
            statusMsgs.Add(statusMessageElement);

            StatusMessage addStatusMessage = new StatusMessage(statusMsgs);
            return addStatusMessage;
        }
    }
}
