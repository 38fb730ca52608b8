/*
 * Drives one tester check on the CPX coil in section S4 with the tester set up to send an illegal
 * GRQ/cap payload, then grades what was captured. ExecuteTestcase starts the service, runs the
 * coil through one start/stop, waits for the expected packet and stores one QIvalidationhelper
 * built from the captured messages. ValidateTest takes the first stored helper and writes
 * sub-results into the TestResultObject of testCase. The graded case looks for a standard phase,
 * checks the General Request payload, and measures T_terminate up to the COMMUNICATIONS packet of
 * the following illegal-packet phase. testCase must be assigned and ExecuteTestcase must run
 * before ValidateTest.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3
{



    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_006: iTestCase
    {
        #region Local Variables

        /// <summary>
        /// quikly attach then detach and then check packet
        /// </summary>
       
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Starts null; the testCase property must set it before ExecuteTestcase or ValidateTest,
        /// since both read TestId and TestResultObject from it.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase adds one entry for each selected run, but ValidateTest only reads index
        /// 0, so a second run on the same instance is never graded.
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
        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_006()
        {
            // The tester communication object is fetched once here and reused by every call in
            // ExecuteTestcase and ValidateTest.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        

        #endregion



        public bool ExecuteTestcase()
        {
            bool bResult = false;
            // The service is started before the selection check, so it is started and stopped
            // again even when the test is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            // When the test is not selected nothing is captured, and the helper list stays empty;
            // in automatic mode ValidateTest then reports FAIL_EXECUTION.
            if (testCase.TestResultObject.m_IsSelected)
            {
              
                List<byte> payload = new List<byte>();
                // The payload handed to the tester comes from the Illegal_GRQ_CAP entry.
                payload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_GRQ_CAP);
                ObjComm.StartTestCase_V_1_3(8, CoilType.CPX, SectionID.S4, false, true, payload);
                // Starting the coil, waiting with WaitFor(500) and stopping it gives one short
                // power cycle; the messages it produces are collected next.
                ObjComm.Pol_UserInteractions(TestAction.StartCoil, CoilType.CPX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.StopCoil, CoilType.CPX);
                // The wait is given 10, the one-minute delay from QITimingParameters and the
                // status entries from AddStatusMsgs, so it watches for the GRQ packet defined
                // there.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Messages are read only after the wait returns, so the helper holds whatever had
                // been captured by then, complete or not.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.CPX));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            
            // bResult is never set, so this returns false; the run's outcome travels through the
            // stored helper instead.
            return bResult;
        }

        /// <summary>
        /// Grades the capture stored by ExecuteTestcase; in manual mode nothing is written and
        /// false is returned.
        /// </summary>
        public bool ValidateTest()
        {
            bool bResult = false;

            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means ExecuteTestcase captured nothing, for example because the
                // test was not selected.
                if (qIvalidationhelpers.Count > 0)
                {
                    bResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Feeds the object's own TestResult back into UpdateTestResult once the
                    // overload has added its sub-results.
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


                // Two sub-results are prepared up front, one for the packet check and one for the
                // T_terminate measurement; each reaches qITest only on a branch that fills it.
                QITestResult testResult = new QITestResult("TD_8_2_8 : Verify General Request packet", 1);

               
                QITestResult qITestTerminate = new QITestResult("TD_8_2_8 : Measure T_terminate", 3);



           

                // Searches the captured phases for an STD_Phase; a null result hands grading to
                // the illegal-packet termination check at the end.
                QIPhaseControl powerTransfer = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.STD_Phase,0);

                if (powerTransfer != null)//pass
                {

                    
                   
                    QIMsg expGRQ = ObjComm.objhelper.GetExpectedPacketfromPhase(powerTransfer, MsgType.GeneralRequest);

                    if (expGRQ != null)
                    {
                        // Copies the packet's global index and start and stop times into the
                        // sub-result so the report points at this GRQ packet.
                        ModuleHelper.Map_TestResult_Index_Timing(testResult, expGRQ.GlobalPktIndex, expGRQ.dStartTime, expGRQ.dStopTime);
                        
                        // If this returns null the next line throws; the catch below logs it, and
                        // nothing added to qITest so far is removed.
                        QIMsgElement decodedElement =ObjComm.objhelper.GetQIdecodedElement(expGRQ.iMsgElements, MsgDecodedEnum.GENERAL_REQUEST_TEST_PAYLOAD);
                        // Pass depends on DecodedVal being 0x31, while the description prints
                        // ParamValue; for ParamValue 0x31 the "X" format gives "31", so the text
                        // reads "payload as 0x31" followed by the time.
                        if (decodedElement.DecodedVal == 0x31)
                        {
                            testResult.UpdateTestResult(TestResult.PASS);
                            testResult.UpdateTestDesc(String.Format("Tester sent GRQ data packet with payload as 0x" + decodedElement.ParamValue.ToString("X") + "at " + ModuleHelper.FormatTime(expGRQ.dStartTime, Units.MILLI_SEC)), -1);
                        }
                        else
                        {
                            testResult.UpdateTestResult(TestResult.FAIL_EXECUTION);
                            testResult.UpdateTestDesc(String.Format("Tester sent GRQ data packet with payload as 0x" + decodedElement.ParamValue.ToString("X") + "at " + ModuleHelper.FormatTime(expGRQ.dStartTime, Units.MILLI_SEC)), -1);
                        }

                        qITest.AddTest(testResult);

                        // The illegal-packet phase is looked up using the index of the standard
                        // phase found above, which ties it to that phase.
                        QIPhaseControl powerdisconnect = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ILLEGAL_PACKET, powerTransfer.index,1);
                        if (powerdisconnect != null)//pass
                        {
                            QIMsg expCOMM = ObjComm.objhelper.GetExpectedPacketfromPhase(powerdisconnect, MsgType.COMMUNICATIONS);
                            // GetT_terminate fills qITestTerminate from the COMMUNICATIONS packet
                            // of the illegal-packet phase and the GRQ packet.
                            ObjComm.objhelper.GetT_terminate(qITestTerminate, expCOMM, expGRQ);
                            qITest.AddTest(qITestTerminate);
                        }
                        else//fail
                        {
                            // Without an illegal-packet phase there is no end point to measure, so
                            // T_terminate is recorded as FAIL with a fixed description.
                            qITestTerminate.UpdateTestDesc(String.Format("BSUT failed to detach, Tterminate > 28ms"), -1);
                            qITestTerminate.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qITestTerminate);
                        }

                    }
                    else
                    {

                        // Without a GRQ packet neither the payload nor T_terminate can be judged,
                        // so only the packet sub-result is added.
                        testResult.UpdateTestResult(TestResult.FAIL_EXECUTION);
                        testResult.UpdateTestDesc(String.Format("Tester unable to send GRQ packet,Verify the setup and rerun"));
                        qITest.AddTest(testResult);
                    }
                }
                else
                {
                    // With no standard phase, the GRQ message length, cast to double, goes with
                    // testResult to the shared termination check.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(testResult, qIvalidationhelper,((double)EnumHelper.GetMsgLengthfromEnum(MsgType.GeneralRequest)));

                    qITest.AddTest(testResult);
                }

            }
            catch (Exception err)
            {
                // Errors are only logged with the test id; the method still returns normally and
                // keeps the sub-results added before the failure.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Information, testCase.TestId + " --> ValidateTest()" + err);
            }
            return bResult;
        }
        /// <summary>
        /// Builds the single status entry passed to waitforvalidMsgs: one General Request packet
        /// decoded as GRQ_GENERIC, with texts for the received and not-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMessages = new List<StatusMessageElement>();
            StatusMessageElement STD_GRQ = new StatusMessageElement(MsgType.GeneralRequest, false, 1, MsgDecodedEnum.GRQ_GENERIC);
            STD_GRQ.strReceivedExpData = "Tester sent GRQ/cap data packet.";
            STD_GRQ.strNotreceivedExpData = "Tester yet to send GRQ/cap data packet, please adjust the coil!";
            StatusMessages.Add(STD_GRQ);
            return new StatusMessage(StatusMessages);
        }
    }
}
