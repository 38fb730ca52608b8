/*
 * Runs one Qi compliance case on the primary coil. ExecuteTestcase opens monitoring and has the
 * tester send an ADT/2o packet that starts with the byte 0x27, followed by the bytes UpdatePayload
 * returns. It then stores the captured messages in qIvalidationhelpers. ValidateTest reads the
 * first stored capture, passes the packet check when an ADT_2o message is present in the
 * calibration phase, and then measures T_terminate. The caller must set testCase before calling
 * either method, and ExecuteTestcase must run first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Each instance keeps its own capture list, so ValidateTest only sees captures that
    /// ExecuteTestcase made on the same object.
    /// </summary>
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_018 : iTestCase
    {

        /// <summary>
        /// The constructor leaves this null, so it must be assigned before ExecuteTestcase or
        /// ValidateTest, since both dereference it.
        /// </summary>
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
        /// <summary>
        /// Stores each coil from the test case execution
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Overwritten on each execution with UpdatePayload's result; the 0x27 header byte is kept
        /// only in the list sent to the tester.
        /// </summary>
        List<byte> payload = new List<byte>();      // Packet payload
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;

        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_018() // Constructor of the test case
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The returned value stays false; the pass or fail outcome is recorded by ValidateTest,
        /// not here.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRet = false;


            // Start_Service runs before the selection check and Stop_Service after it, so
            // monitoring is opened and closed even for an unselected case, which adds nothing to
            // qIvalidationhelpers.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false); // Starts monitoring after the coil detection
            if (testCase.TestResultObject.m_IsSelected)
            {
                payload = ObjComm.objhelper.UpdatePayload(0x27);
                // The header byte goes first and the payload after it, e.g. [0x27, p0, p1, ...].
                List<byte> tmp = new List<byte>() { 0X27 };
                tmp.AddRange(payload);
                ObjComm.StartTestCase_V_1_3((int)ForeignObjType.Calibration, CoilType.PRIMARY, SectionID.Power_Transfer, false, true, tmp);
                // The start and stop interactions bracket the WaitFor(500) window in which the
                // packet is exchanged.
                ObjComm.Pol_UserInteractions(TestAction.iStartTest, CoilType.PRIMARY, true, true);
                ObjComm.WaitFor(500);	// Waits until communication happens
                ObjComm.Pol_UserInteractions(TestAction.iStopTest, CoilType.PRIMARY, true, true);

                // Wait For FW to Finish Updating the Message
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // waitforvalidMsgs is given AddStatusMsgs, so the ADT/2o status text is shown
                // while it waits, and the capture is read only after it returns. Each run appends
                // one helper, but ValidateTest reads index 0 only.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY));// Copies the received messages to another variable
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);	// Stops monitoring the received messages
            return bRet;
        }

        public bool ValidateTest()
        {
            bool result = false;
            // In manual mode nothing is checked, the result object is left untouched and false is
            // returned.
            if (!ModuleHelper.IsManualMode)	// Auto mode
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // UpdateTestResult is called with the object's own TestResult after the
                    // overload has added its sub-results to it.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when ExecuteTestcase did not run, the case was not selected, or no
                    // capture was stored.
                    testCase.TestResultObject.UpdateTestResult(TestResult.eMSC_TEST_RESULT_FAILED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return result;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                QITestResult qiIllegalid = new QITestResult("TD_8_2_2 : Verify ADT/2o packet", 1);
                QITestResult qiTerminate = new QITestResult("TD_8_2_2 : Measure T_terminate");

                // Unlike the proprietary-packet cases, the packet is searched for in the
                // CALIBRATION phase; if that phase is missing, the check falls through to
                // ValidateIllegalPacketsTermination_ID.
                QIPhaseControl qiCalibrationpc = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.CALIBRATION, 0, 0, MsgType.ADT);
                if (qiCalibrationpc != null)
                {
                    QIMsg msg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiCalibrationpc, MsgType.ADT_2o, 0);
                    if (msg != null)
                    {
                        // No field of the packet is decoded: finding an ADT_2o message in the
                        // calibration phase is enough to pass.
                        ModuleHelper.Map_TestResult_Index_Timing(qiIllegalid, msg.GlobalPktIndex, msg.dStartTime, msg.dStopTime);
                        qiIllegalid.UpdateTestResult(TestResult.eMSC_TEST_RESULT_PASSED);
                        qiIllegalid.UpdateTestDesc("Tester sent ADT/2o packet at " + ModuleHelper.FormatTime(msg.dStartTime, Units.eMSC_UNITS_MICROSECONDS));
                        qITest.AddTest(qiIllegalid);

                        // The termination phase is looked up with the calibration phase's index;
                        // if it is missing, T_terminate is reported as an error rather than a
                        // failure.
                        QIPhaseControl qiCalibrationPhasectrl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.POWER_TRANSFER_TERMINATION, qiCalibrationpc.index, 1, MsgType.ADT);
                        if (qiCalibrationPhasectrl != null)
                        {
                            QIMsg qIMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiCalibrationPhasectrl, MsgType.EOC, 1);
                            // GetT_terminate fills qiTerminate from the EOC message of the
                            // termination phase together with the ADT_2o packet.
                            ObjComm.objhelper.GetT_terminate(qiTerminate, qIMsg, msg);
                            qITest.AddTest(qiTerminate);
                        }
                        else
                        {
                            qiTerminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms", -1);
                            qiTerminate.UpdateTestResult(TestResult.eMSC_TEST_RESULT_ERROR);
                            qITest.AddTest(qiTerminate);
                        }
                    }
                    else
                    {
                        qiIllegalid.UpdateTestResult(TestResult.eMSC_TEST_RESULT_FAILED);
                        qiIllegalid.UpdateTestDesc("Tester failed to send Auxiliary Data Transport packet,Verify the setup and rerun");
                        qITest.AddTest(qiIllegalid);
                    }
                }
                else
                {
                    // Without a calibration phase, the check is passed the ADT_2o message length
                    // from EnumHelper, and no T_terminate result is added.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(qiIllegalid, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_2o));
                    qITest.AddTest(qiIllegalid);
                }
            }
            catch (Exception e)
            {
                // Any exception is logged with the test ID; sub-results already added stay in
                // qITest, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + e?.ToString());
            }
            return result;
        }


        /// <summary>
        /// Function to add all the status messages of this particular test case
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // Builds a single status element for the primary coil; the returned StatusMessage only
            // supplies the operator text used during waitforvalidMsgs.
            List<StatusMessageElement> lstStatus = new List<StatusMessageElement>();

            StatusMessageElement qi01 = new StatusMessageElement(MsgType.ADT_2o, false, (int)CoilType.PRIMARY, MsgDecodedEnum.MSC_MESSAGE_INVALID_MESSAGE_CHECKSUM);// Not Defined
            qi01.strReceivedExpData = "Tester sent ADT/2o data packet.";
            qi01.strNotreceivedExpData = "Tester yet to send ADT/2o data packet, please adjust the coil!";
            lstStatus.Add(qi01);

            return new StatusMessage(lstStatus, (int)CoilType.PRIMARY);
        }

    }
}
