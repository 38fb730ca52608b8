/*
 * Drives one tester check on the CPX coil in section S4 with the tester set up to send an illegal
 * negotiation packet, then grades the capture. ExecuteTestcase starts the service, cycles the coil
 * once, waits for a NEGO packet and stores one QIvalidationhelper built from the captured
 * messages. ValidateTest grades the first stored helper into the TestResultObject of testCase. The
 * graded case picks the power-transfer phase type from the DUT profile, checks the NEGO payload
 * for zero, and measures T_terminate up to the COMMUNICATIONS packet of the following
 * illegal-packet phase. testCase must be assigned and ExecuteTestcase must run before
 * ValidateTest.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3
{



    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_007: iTestCase
    {
        #region Local Variables

        /// <summary>
        /// quikly attach then detach and then check packet
        /// </summary>
       
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Starts null; the testCase property must set it before either test method runs, because
        /// both read TestId and TestResultObject from it.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Receives one entry for each selected run of ExecuteTestcase; only index 0 is ever
        /// graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;




        #endregion
        public TestCaseDetails testCase
        { get { return testObj; } set { testObj = value; } }
        #region Constructors
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation = value;
            }
        }
        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_007()
        {
            // One tester communication object, fetched here, serves every call in both test
            // methods.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        

        #endregion



        public bool ExecuteTestcase()
        {
            bool bResult = false;
            // The service is started before the selection check, so the start and stop happen even
            // for an unselected test.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            // An unselected test leaves the helper list empty, which ValidateTest reports as
            // FAIL_EXECUTION in automatic mode.
            if (testCase.TestResultObject.m_IsSelected)
            {
              
                List<byte> payload = new List<byte>();
                // The tester payload comes from the Illegal_NEGO entry.
                payload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_NEGO);
                ObjComm.StartTestCase_V_1_3(8, CoilType.CPX, SectionID.S4, false, true, payload);
                // The coil is started, held for WaitFor(500) and stopped, giving one short power
                // cycle whose messages are gathered next.
                ObjComm.Pol_UserInteractions(TestAction.StartCoil, CoilType.CPX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.StopCoil, CoilType.CPX);
                // Waits using 10, the one-minute delay and the NEGO status entry from
                // AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Messages are read after the wait, so the helper stores whatever had been
                // captured by then.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.CPX));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            
            // bResult is never assigned, so false is returned; the outcome lives in the stored
            // helper.
            return bResult;
        }

        /// <summary>
        /// Grades the stored capture; in manual mode it writes nothing and returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool bResult = false;

            if (!ModuleHelper.IsManualMode)
            {
                // No entries means ExecuteTestcase captured nothing, for example when the test was
                // not selected.
                if (qIvalidationhelpers.Count > 0)
                {
                    bResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the object's own TestResult after the overload has added its
                    // sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL_EXECUTION);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }

            return bResult;
        }

        /// <summary>
        /// validates the test case
        /// 1. check correct sequence of packets
        /// 2.check command handling
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bResult = false;
            try
            {




                // The packet check and the T_terminate measurement each get a sub-result; each is
                // added to qITest only where it is filled.
                QITestResult testResult = new QITestResult("TD_8_2_8 : Verify Negotiation packet", 1);

               
                QITestResult qITestTerminate = new QITestResult("TD_8_2_8 : Measure T_terminate", 2);





                QIPhaseControl powerTransfer = new QIPhaseControl();
                Phase_Type type = Phase_Type.Power_Transfer_Phase;
                // For a TX_TYPE1 DUT profile the NEGO packet is looked for in
                // Power_Transfer_Phase; for any other profile the search uses
                // Power_Transfer_Req_Ext.
                if (TeldeVio.QIHelper._dutProfile != DutProfile.TX_TYPE1)
                {
                    type = Phase_Type.Power_Transfer_Req_Ext;
                }
                // A null phase sends grading to the illegal-packet termination check at the end,
                // using the NEGO message length.
                powerTransfer = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, type, 0);

                if (powerTransfer != null)//pass
                {

                    
                   
                    QIMsg expNEGO = ObjComm.objhelper.GetExpectedPacketfromPhase(powerTransfer, MsgType.NEGO);

                    if (expNEGO != null)
                    {
                        // Links the sub-result to the NEGO packet's global index and start and
                        // stop times.
                        ModuleHelper.Map_TestResult_Index_Timing(testResult, expNEGO.GlobalPktIndex, expNEGO.dStartTime, expNEGO.dStopTime);
                        
                        // The NEGO payload is read through the GENERAL_REQUEST_TEST_PAYLOAD
                        // element; if none is found and null comes back, the next line throws into
                        // the catch below.
                        QIMsgElement decodedElement =ObjComm.objhelper.GetQIdecodedElement(expNEGO.iMsgElements, MsgDecodedEnum.GENERAL_REQUEST_TEST_PAYLOAD);
                        // Pass requires DecodedVal to be zero, but the text prints ParamValue
                        // after a fixed "0x0"; for ParamValue 0 this reads "0x00", and for
                        // ParamValue 0x1A it reads "0x01A".
                        if (decodedElement.DecodedVal == 0)
                        {
                            testResult.UpdateTestResult(TestResult.PASS);
                            testResult.UpdateTestDesc(String.Format("Tester sent NEGO data packet with payload as 0x0" + decodedElement.ParamValue.ToString("X") + "at " + ModuleHelper.FormatTime(expNEGO.dStartTime, Units.MILLI_SEC)), -1);
                        }
                        else
                        {
                            testResult.UpdateTestResult(TestResult.FAIL_EXECUTION);
                            // The failing description, unlike the passing one, carries no packet
                            // time.
                            testResult.UpdateTestDesc(String.Format("Tester sent NEGO data packet with payload as 0x0" + decodedElement.ParamValue.ToString("X")), -1);
                        }

                        qITest.AddTest(testResult);

                        // The illegal-packet phase is searched through the index of the
                        // power-transfer phase found above, which ties it to that phase.
                        QIPhaseControl powerdisconnect = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ILLEGAL_PACKET, powerTransfer.index,1);
                        if (powerdisconnect != null)//pass
                        {
                            QIMsg expCOMM = ObjComm.objhelper.GetExpectedPacketfromPhase(powerdisconnect, MsgType.COMMUNICATIONS);
                            // Measures T_terminate into qITestTerminate from the illegal-packet
                            // phase's COMMUNICATIONS packet and the NEGO packet.
                            ObjComm.objhelper.GetT_terminate(qITestTerminate, expCOMM, expNEGO);
                            qITest.AddTest(qITestTerminate);
                        }
                        else//fail
                        {
                            // No illegal-packet phase means no end point, so T_terminate is
                            // recorded as FAIL with a fixed text.
                            qITestTerminate.UpdateTestDesc(String.Format("BSUT failed to detach, Tterminate > 28ms"), -1);
                            qITestTerminate.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qITestTerminate);
                        }

                    }
                    else
                    {

                        // Without a NEGO packet only the packet sub-result is added; T_terminate
                        // is not recorded.
                        testResult.UpdateTestResult(TestResult.FAIL_EXECUTION);
                        testResult.UpdateTestDesc(String.Format("Tester unable to send NEGO packet,Verify the setup and rerun"));
                        qITest.AddTest(testResult);
                    }
                }
                else
                {
                    // The NEGO message length, cast to double, is handed with testResult to the
                    // shared termination check.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(testResult, qIvalidationhelper,((double)EnumHelper.GetMsgLengthfromEnum(MsgType.NEGO)));

                    qITest.AddTest(testResult);
                }

            }
            catch (Exception err)
            {
                // Exceptions are logged with the test id and swallowed; sub-results already added
                // to qITest stay.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Information, testCase.TestId + " --> ValidateTest()" + err);
            }
            return bResult;
        }
        /// <summary>
        /// Builds the one status entry passed to waitforvalidMsgs: a single NEGO packet decoded as
        /// GRQ_GENERIC, with texts for the received and not-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMessages = new List<StatusMessageElement>();
            StatusMessageElement STD_NEGO = new StatusMessageElement(MsgType.NEGO, false, 1, MsgDecodedEnum.GRQ_GENERIC);
            STD_NEGO.strReceivedExpData = "Tester sent NEGO data packet.";
            STD_NEGO.strNotreceivedExpData = "Tester yet to send NEGO data packet, please adjust the coil!";
            StatusMessages.Add(STD_NEGO);
            return new StatusMessage(StatusMessages);
        }
    }
}
