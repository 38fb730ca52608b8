using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_045 : iTestCase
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
        /// This is the member variable that stores the list of random reserved packet from the library
        /// </summary>
        List<MsgType> randomPacket = new List<MsgType>();

        /// <summary>
        /// This is the constructor for the test case implementation
        /// </summary>
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_045()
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

            try
            {
                ObjComm.Start_Service(testCase.TestId.ToString(), null);

                if (testCase.TestResultObject.m_IsSelected)
                {
                    List<byte> RandomPacket_PayLoad = new List<byte>();

                    // A reserved type is chosen at random and stored so that the same type is used
                    // by ValidateTest and AddStatusMsgs.
                    randomPacket = ObjComm.objhelper.getRandomReservedPacket();
                    // The header byte is followed by the payload generated for it.
                    RandomPacket_PayLoad.Add((byte)randomPacket.First());
                    RandomPacket_PayLoad.AddRange(ObjComm.objhelper.UpdatePayload((byte)randomPacket.First()));

                    // Configuration is not sent and expected messages are collected, so the trace
                    // can be validated.
                    ObjComm.StartTestCase_V_1_3(
                      6,
                      CoilType.PTX,
                      SectionID.A7,
                      false, true,
                      RandomPacket_PayLoad);

                    // The order is near, a 500 ms wait, then close, so the packet is sent while
                    // the receiver identifies.
                    ObjComm.Pol_UserInteractions(TestAction.MoveNear, CoilType.PTX);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.MoveClose, CoilType.PTX);
                    // This waits for up to one minute for the reserved-type status message.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    // A single helper is stored, and validation reads only index zero.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
                }

            }
            catch (Exception ex)
            {

            }
            finally
            {
                // Stop_Service runs even when an exception occurs above.
                ObjComm.Stop_Service(testCase.TestId.ToString(), null);
            }

            // This always returns false; the result lives in TestResultObject.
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
            // Manual mode returns false without validating.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The sub-test outcome is propagated to the overall result.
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
                QITestResult Manual_Reserved_Packet = new QITestResult("TD_8_2_6 : Verify Reserved packet", 1);
                QITestResult Manual_Ext_BitField = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult Manual_T_Terminate = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);
                double T_terminate = 0;

                // A missing listen-for-ID phase sends the flow to the termination check in the
                // else branch.
                QIPhaseControl qipc = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ListenForIDTestPhase, 0, 2, MsgType.QI_COMM_MSG_TYPE_ID_LISTEN_FOR_ID_TERMINATE);
                if (qipc != null)
                {
                    // This requires randomPacket to have been filled by ExecuteTestcase; an empty
                    // list throws and the error is only logged.
                    QIMsg msg = ObjComm.objhelper.GetExpectedPacketfromPhase(qipc, randomPacket.First());
                    if (msg != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(Manual_Reserved_Packet, msg.GlobalPktIndex, msg.dStartTime, msg.dStopTime);
                        Manual_Reserved_Packet.UpdateTestResult(TestResult.PASS);
                        Manual_Reserved_Packet.UpdateTestDesc("Tester sent Reserved data packet at " + ModuleHelper.FormatTime(msg.dStartTime, Units.TimeUs));
                        qITest.AddTest(Manual_Reserved_Packet);

                        // extmsg is null when no ID packet was captured.
                        QIMsg extmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qipc, MsgType.Identification);
                        ObjComm.objhelper.VerifyIdentificationPacket(Manual_Ext_BitField, extmsg);
                        qITest.AddTest(Manual_Ext_BitField);

                        // The search starts at the index of the listen phase so that a termination
                        // before it is ignored.
                        QIPhaseControl qiTerminationPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TerminationPing, qipc.index, 1, MsgType.QI_COMM_MSG_TYPE_ID_LISTEN_FOR_ID_TERMINATE);
                        if (qiTerminationPhase != null)
                        {
                            QIMsg terminateMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiTerminationPhase, MsgType.TERMINATION);
                            // The time is measured from the reserved packet to the termination
                            // packet.
                            T_terminate = ObjComm.objhelper.GetT_terminate(Manual_T_Terminate, terminateMsg, msg);
                            qITest.AddTest(Manual_T_Terminate);
                        }
                        else
                        {
                            // No termination phase is counted as a failure to detach.
                            Manual_T_Terminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            Manual_T_Terminate.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(Manual_T_Terminate);
                        }
                    }
                    else
                    {
                        Manual_Reserved_Packet.UpdateTestResult(TestResult.UnableToVerify);
                        Manual_Reserved_Packet.UpdateTestDesc("Tester unable to send Reserved packet, Verify the setup and rerun");
                        qITest.AddTest(Manual_Reserved_Packet);
                    }
                }
                else
                {
                    // The length of the reserved type guides the helper's termination check.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(Manual_Reserved_Packet, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(randomPacket.First()));
                    qITest.AddTest(Manual_Reserved_Packet);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and sub-tests added before the exception remain.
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
            // The element expects INVALID_MSG, because the header is reserved.
            StatusMessageElement sme = new StatusMessageElement(randomPacket.First(), false, 1, MsgDecodedEnum.INVALID_MSG);

            sme.strReceivedExpData = "Tester sent Reserved data packet.";
            sme.strNotreceivedExpData = "Tester yet to send Reserved data packet, please adjust the coil!";
            ele.Add(sme);

            return new StatusMessage(ele, 1);
        }
    }
}
