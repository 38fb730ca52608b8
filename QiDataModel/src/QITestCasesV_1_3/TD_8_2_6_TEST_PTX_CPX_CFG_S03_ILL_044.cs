using System;
using System.Collections.Generic;
using System.Windows.Forms;

using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_044 : iTestCase
    {
        /// <summary>
        /// This is the lifetime of the object
        /// Gor QI test cases use the enhanced test case object
        /// </summary>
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

        /// <summary>
        /// This the lifetime of the object.
        /// All the QI test cases use the enhanced comm object. This is just a getter method
        /// </summary>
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

        /// <summary>
        /// These are the list of messages that we got during the execution of the test case. In this case we have only one test
        /// case that we target to run for the QIbase. we do not run for any other case
        /// so we will have only one entry here always 
        /// </summary>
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

        //============================================================

        #region "Global Variables for current test case"

        /// <summary>
        /// This is the member pointing to the enhanced comm object
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;

        /// <summary>
        /// This is the testcase determined to run using the test suite and test profile selected
        /// this object will be provided by AppFWK and it will have information regarding command
        /// and instructions for the current test execution
        /// </summary>
        TestCaseDetails testObj = null;

        /// <summary>
        /// This is the member object that stores the list of packets that we receive during the 
        /// test case run. In this case only one test run will be executed, hence an entry of 
        /// message per test case
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;

        #endregion

        //============================================================

        /// <summary>
        /// This is the member variable that stores the payload for the proprietary packet
        /// </summary>
        List<byte> payload = new List<byte>();

        /// <summary>
        /// This the constructor for the test case implementation
        /// </summary>
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_044()
            : base()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// This is the method that will be called by the Testcase manager of the app FWK to execute the 
        /// testcase. The testcase manager will call this method on the object. 
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool retVal = false;

            ObjComm.Start_Service(testCase.TestId.ToString(), null);

            if (testCase.TestResultObject.m_IsSelected)
            {
                // The payload is generated for the fixed proprietary header, so unlike the
                // reserved-packet cases nothing random needs to be kept for validation.
                payload = ObjComm.objhelper.UpdatePayload((byte)MsgType.QI_COMM_MSG_TYPE_POP);
                // The header byte is placed ahead of the payload to form the board data.
                List<byte> prop = new List<byte>() { (byte)MsgType.QI_COMM_MSG_TYPE_POP };
                prop.AddRange(payload);

                // Configuration is not sent and expected messages are collected for validation.
                ObjComm.StartTestCase_V_1_3(
                    6,
                    CoilType.PTX,
                    SectionID.A7,
                    false, true,
                    prop);

                // The order is near, a 500 ms wait, then close, so the packet goes out during
                // identification.
                ObjComm.Pol_UserInteractions(TestAction.MoveNear, CoilType.PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.MoveClose, CoilType.PTX);
                // This waits for up to one minute for the status message of the proprietary
                // packet.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Only one helper is stored; validation reads index zero.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }

            // There is no try block here, so an exception stops Stop_Service from running and
            // propagates to the caller.
            ObjComm.Stop_Service(testCase.TestId.ToString(), null);

            // This always returns false; the outcome is held in TestResultObject.
            return retVal;
        }

        /// <summary>
        /// This is the method that validates the test once the test execution is completed
        /// This method will be called by the Test case manager to validate the properties after
        /// the functional test call is completed.
        /// No action required unless some additional assertion is required based on information that the test 
        /// suite can not provide. 
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool retVal = false;
            // Nothing is validated in manual mode.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The aggregated sub-test result is copied into the overall result.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.UnableToVerify);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retVal;
        }

        /// <summary>
        /// This the method that finally validates the entire testcase. This is the method that has to be 
        /// implemented by the test case implmentation for the test to be self certified. This method will 
        /// be called by the Validate test method
        /// </summary>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;

            try
            {
                QITestResult Manual_Prop_20 = new QITestResult("TD_8_2_6 : Verify Prop/20 packet", 1);
                QITestResult Manual_Ext_BitField = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult Manual_T_Terminate = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);
                double T_terminate = 0;

                // If the listen-for-ID phase is absent, the else branch checks whether the
                // proprietary packet caused termination.
                QIPhaseControl qipc = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ListenForIDTestPhase, 0, 2, MsgType.QI_COMM_MSG_TYPE_ID_LISTEN_FOR_ID_TERMINATE);
                if (qipc != null)
                {
                    QIMsg msg = ObjComm.objhelper.GetExpectedPacketfromPhase(qipc, MsgType.QI_COMM_MSG_TYPE_POP);
                    if (msg != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(Manual_Prop_20, msg.GlobalPktIndex, msg.dStartTime, msg.dStopTime);
                        Manual_Prop_20.UpdateTestResult(TestResult.PASS);
                        Manual_Prop_20.UpdateTestDesc("Tester sent Prop/20 data packet at " + ModuleHelper.FormatTime(msg.dStartTime, Units.TimeUs));
                        qITest.AddTest(Manual_Prop_20);

                        // No ID packet leaves extmsg null, and it is passed on unchanged.
                        QIMsg extmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qipc, MsgType.Identification);
                        ObjComm.objhelper.VerifyIdentificationPacket(Manual_Ext_BitField, extmsg);
                        qITest.AddTest(Manual_Ext_BitField);

                        // The search begins at the index of the listen phase so that only a later
                        // termination ping matches.
                        QIPhaseControl qiTerminationPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TerminationPing, qipc.index, 1, MsgType.QI_COMM_MSG_TYPE_ID_LISTEN_FOR_ID_TERMINATE);
                        if (qiTerminationPhase != null)
                        {
                            QIMsg terminateMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiTerminationPhase, MsgType.TERMINATION);
                            // T_terminate is measured from the proprietary packet to the
                            // termination packet.
                            T_terminate = ObjComm.objhelper.GetT_terminate(Manual_T_Terminate, terminateMsg, msg);
                            qITest.AddTest(Manual_T_Terminate);

                        }
                        else
                        {
                            // A missing termination phase is reported as a failure to detach.
                            Manual_T_Terminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            Manual_T_Terminate.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(Manual_T_Terminate);
                        }
                    }
                    else
                    {
                        Manual_Prop_20.UpdateTestResult(TestResult.UnableToVerify);
                        Manual_Prop_20.UpdateTestDesc("Tester unable to send Prop/20 packet, Verify the setup and rerun");
                        qITest.AddTest(Manual_Prop_20);
                    }
                }
                else
                {
                    // The length of the proprietary message type is passed so that the helper can
                    // evaluate termination.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(Manual_Prop_20, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.QI_COMM_MSG_TYPE_POP));
                    qITest.AddTest(Manual_Prop_20);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged; partial sub-test results remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return retVal;
        }

        /// <summary>
        /// This is the method that adds the status message with disired result to be updated in the UI
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()

        {
            List<StatusMessageElement> ele = new List<StatusMessageElement>();
            // The element expects INVALID_MSG for the proprietary header.
            StatusMessageElement sme = new StatusMessageElement(MsgType.QI_COMM_MSG_TYPE_POP, false, 1, MsgDecodedEnum.INVALID_MSG);

            sme.strReceivedExpData = "Tester sent Prop/20 data packet.";
            sme.strNotreceivedExpData = "Tester yet to send Prop/20 data packet, please adjust the coil!";
            ele.Add(sme);

            return new StatusMessage(ele, 1);
        }
    }
}
