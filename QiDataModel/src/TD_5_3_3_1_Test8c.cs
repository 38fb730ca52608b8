using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using System.Windows.Forms;

namespace QiDataModel
{
    namespace QITestCases
    {
        /// <summary>
        /// Driven through iTestCase; testCase must be assigned before ExecuteTestcase runs, since
        /// it supplies TestId and TestResultObject.
        /// </summary>
        public class TD_5_3_3_1_Test8c : iTestCase
        {
            #region protected members
            /// <summary>
            /// Tester connection obtained once in the constructor; the ObjComm property reads and
            /// writes this same field, so ExecuteTestcase and ValidateSubtest3 always share one
            /// object.
            /// </summary>
            private QI_TesterCommCfg m_ObjComm = null;
            /// <summary>
            /// Backing field for testCase; it stays null until set from outside, and every method
            /// here reads it.
            /// </summary>
            private TestCaseDetails testObj = null;
            /// <summary>
            /// Captured message sets; ExecuteTestcase appends one per run but only element 0 is
            /// ever graded, i.e. the first capture added since the list was created or replaced.
            /// </summary>
            private List<QIvalidationhelper> _qivalidation = null;
            #endregion protected members
            #region  publi Properties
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
            #endregion
            #region public members
            /// <summary>
            /// Starts with an empty capture list, so ValidateTest can check Count without a prior
            /// run and reports FAIL in that case.
            /// </summary>
            public TD_5_3_3_1_Test8c()
            {
                m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
                _qivalidation = new List<QIvalidationhelper>();
            }
            /// <summary>
            /// retval is never changed, so this returns false; the outcome is reported through
            /// testCase.TestResultObject instead.
            /// </summary>
            public bool ExecuteTestcase()
            {
                bool retval = false;
                // Any exception during setup, capture or manual grading is logged by the catch
                // below and not rethrown.
                try
                {
                    #region Test info
                    #region test description
                    //5.3.3.1_#8c(1.a) : Initiate Tester Mesage At 40mS after BSUT initiate Digital Ping
                    //5.3.3.1_#8c(1.b) : Verify Preamble
                    //5.3.3.1_#8c(01.c) : Verify Signal strength packet first packet
                    //5.3.3.1_#8c(01.d) : Verify identificaiton packet
                    //5.3.3.1_#8c(01.e) :  Verify proprietary packets
                    //5.3.3.1_#8c(01.f) : Verify configuration packet
                    //5.3.3.1_#8c(01.g) : Verify Time Tstart
                    //5.3.3.1_#8c(01.h) : Verify Power Transfer Phase
                    #endregion
                    #region Test setup
                    //1. All instruments as per test set up and BSUT placed on to test coil TA8 with 5W load.
                    #endregion
                    #region Test procedure
                    //a)	Monitor BSUT control error packets sent by Tester after Sending Configuration packet
                    #endregion
                    #region Test Result
                    //Test result can be verified based on Status message, Test instruction messages.
                    #endregion 
                     #endregion
                    #region Testcase loopup
                    ObjComm.Start_Service(testObj.TestId, null, false, SignalImgEnum.InitialDetectionImg_Emulator); //loop up
                    #endregion
                    #region Instructions string
                    // Default prompts; when the test is selected, instr is replaced below before
                    // it is shown to the user.
                    string instr = "Monitor Picoscope application and measure Rectified Voltages Vr1 and Vr2 after transmitting of stop bit of Signal strength and Configuration Packet respectively" + Environment.NewLine
                               + "Updated Measured Values" + Environment.NewLine;
                    string Vr1_msg = "Updated measured Rectified Voltages Vr1 " + Environment.NewLine;
                    string Vr2_msg = "Updated measured Rectified Voltages Vr2 " + Environment.NewLine;

                    double Vr1 = 0.0;
                    double Vr2 = 0.0;
                    #endregion

                    // An unselected test runs nothing and captures nothing, leaving
                    // qIvalidationhelpers empty, which ValidateTest in automatic mode turns into
                    // FAIL.
                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        instr = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase with Control Error Packets having value 0 ," + Environment.NewLine
                                + "Update FAIL Either if not entered into Power Transfer Phase or Control Error Value's are 0's else PASS";
                        Vr1_msg = "FAIL if BSUT not entered into Power Transfer Phase with Atlest 3 Control Error Packets having value 0's else Pass";
                        #region StartTestCase
                        //Put validation coil 
                        ObjComm.WaitFor(500);
                        // Starts the run on the validation coil; the select and ping prompts that
                        // follow are each preceded by a half-second wait.
                        ObjComm.StartTestCase(10, 3, CoilType.VALIDATION_COIL, false, true, true);
                        ObjComm.Pol_UserInteractions(TestAction.SELECT, CoilType.VALIDATION_COIL,true,true);
                        ObjComm.WaitFor(500);
                        // v records whether the ping interaction succeeded; it gates the
                        // instruction or message wait and manual grading, but not the capture
                        // below.
                        bool v = ObjComm.Pol_UserInteractions(TestAction.PING, CoilType.VALIDATION_COIL,true,true);
                        if (v)
                        {
                            if (ModuleHelper.IsManualMode)
                            {
                                // Manual mode shows the instruction and records a power transfer
                                // note in the first entry of TestList, so that list must already
                                // hold at least one entry.
                                FWAppObj.FWHost.ShowMessage(instr, testObj.TestCaseEnum.ToString());
                                QITestResult testcpy = new QITestResult("5.3.3.1_#8c(1.g) : Verify Power Transfer phase",1);
                                testcpy.UpdateTestDesc("BSUT entered into Power Transfer phase.",-1);
                                testCase.TestResultObject.TestList[0].AddTest(testcpy);
                            }
                            else
                                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs8c());
                            #region test skipped
                            //if test skipped 
                            if (ModuleHelper.IsSkip_testCase)
                            {
                                // A skip request marks the result UNABLE_TO_TEST, which
                                // ValidateTest later turns into SKIPPED instead of grading.
                                testCase.TestResultObject.UpdateTestResult(TestResult.UNABLE_TO_TEST);
                                testCase.TestResultObject.UpdateTestDesc("Testcase is skipped",1);
                            }
                            #endregion
                        }
                        // The capture is stored even when the ping step failed, so automatic
                        // validation still grades whatever messages were collected.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.VALIDATION_COIL));                        
                        //user input values
                        if (ModuleHelper.IsManualMode && v)
                        {
                            QITestResult qITest = testCase.TestResultObject; //get individial testresult
                            // Manual mode grades here at once, because ValidateTest does nothing
                            // in that mode.
                            ValidateSubtest3(qITest, qIvalidationhelpers[0]);
                        }
                        #endregion                        
                    }
                }
                catch (Exception ex)
                {
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, testCase.TestId + " -> ExecutetestCase" + ex);
                }
                #region TestCase LoopDown
                // Placed after the try/catch, so the service started at the beginning is stopped
                // even when an exception was logged.
                ObjComm.Stop_Service(testObj.TestId, null);
                #endregion
                return retval;
            }
            /// <summary>
            /// Grades only in automatic mode; in manual mode grading already happened in
            /// ExecuteTestcase, and this returns false without touching the result.
            /// </summary>
            public bool ValidateTest()
            {
                bool retval = false;
                #region manual/auto validation
                if (!ModuleHelper.IsManualMode)
                {
                    #region validate
                    //validate msg array and fill result
                    if (qIvalidationhelpers.Count > 0)
                    {
                        QITestResult testObjcopy = testCase.TestResultObject;
                        // A run skipped in ExecuteTestcase is relabelled SKIPPED rather than
                        // graded.
                        if (testObjcopy.TestResult == TestResult.UNABLE_TO_TEST)
                            testObjcopy.TestResult = TestResult.SKIPPED;
                        else
                            ValidateSubtest3(testObjcopy, qIvalidationhelpers[0]);
                    }
                    else
                    {
                        // An empty list means ExecuteTestcase captured nothing, for example
                        // because the test was not selected.
                        testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run",-1);
                    }
                    #endregion
                }
                #endregion

                return retval;
            }
            /// <summary>
            /// Passes only when every decoded element has ParamValue 0: for values 0, 0, 5 the
            /// third element sets FAIL and adds the description. A message with no elements leaves
            /// ret true and passes.
            /// </summary>
            public void ValidateProprietaryPacket(QIMsg qIMsg, QITestResult qITest)
            {
                bool ret = true;
                for (int i = 0; i < qIMsg.iMsgElements.Count; i++)
                {
                    if (qIMsg.iMsgElements[i].ParamValue != 0)
                        ret = false;
                }
                if (ret)
                {
                    qITest.UpdateTestResult(TestResult.PASS);
                }
                else
                {
                    qITest.UpdateTestResult(TestResult.FAIL);
                    qITest.UpdateTestDesc("Tester failed to set Proprietary Packets message bytes to 0x00.",-1);
                }
            }

            /// <summary>
            /// Builds eight sub-results but adds to testobj only those reached; each phase lookup
            /// starts from the index of the phase found before it, so the search moves forward
            /// through the capture. ret is never set, so this returns false.
            /// </summary>
            public bool ValidateSubtest3(QITestResult testobj, QIvalidationhelper qiPktdata)
            {
                bool ret = false;

                QITestResult qiTetsobj1 = new QITestResult("5.3.3.1_#8c(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping",1);//Verify Initiate Tester Mesage  after 40ms - Ping to identification
                QITestResult qiTetsobj2 = new QITestResult("5.3.3.1_#8c(1.b): 11 bit Preamble checking",2);//Preamble
                QITestResult qiTetsobj3 = new QITestResult("5.3.3.1_#8c(1.c): Signal strength packet as first packet",3);//First packet after identification
                QITestResult qiTetsobj4 = new QITestResult("5.3.3.1_#8c(1.d) : Verify identification packet",4); //Identification packet
                QITestResult qiTetsobj5 = new QITestResult("5.3.3.1_#8c(1.e) : Verify Proprietary packets",5); //Proprietary Packuets
                QITestResult qiTetsobj6 = new QITestResult("5.3.3.1_#8c(1.f) : Verify Configuration Packet",6);//Configuration Packet
                QITestResult qiTetsobj7 = new QITestResult("5.3.3.1_#8c(1.g) : Verify Time Tstart",7);//Verify Tstart
                QITestResult qiTetsobj8 = new QITestResult("5.3.3.1_#8c(1.h) : Verify Power Transfer phase",8);//Verify pwr transfer phase

                QIMsg SignalStrngthpkt = null;                               
                //Get Expcted QI Phase
                QIPhaseControl Idphase = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.PHASE_PP, 0, 3, MsgType.BitRate_2kHzFilter);
                // Everything hinges on finding a power transfer phase searched from index 0;
                // without it only qiTetsobj1 is added, as FAIL.
                if (Idphase != null)
                {
                    // Steps back from that power transfer phase to the ping phase before it, which
                    // anchors the 40 ms timing check and the signal strength search.
                    Idphase = m_ObjComm.objhelper.GetPreviousQIPhase(qiPktdata.QIPhaseControl, Phase_Type.PHASE_PING, Idphase.index); // get ping 
                    m_ObjComm.objhelper.ValidatepingPhase(qiTetsobj1, Idphase, 40);//TA : 40ms +/-0.25
                    testobj.AddTest(qiTetsobj1);

                    // The signal strength packet is looked up in the ping phase; on success its
                    // packet index and start/stop times are mapped onto qiTetsobj3.
                    SignalStrngthpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(Idphase, MsgType.SignalStrength, 1);
                    
                    if (SignalStrngthpkt != null)
                    {
                        qiTetsobj3.UpdateTestResult(TestResult.PASS);                        
                        ModuleHelper.Map_TestResult_Index_Timing(qiTetsobj3, SignalStrngthpkt.GlobalPktIndex, SignalStrngthpkt.dStartTime, SignalStrngthpkt.dStopTime);
                    }
                    else
                    {
                        qiTetsobj3.UpdateTestResult(TestResult.FAIL);
                        qiTetsobj3.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.",-1);
                    }
                    //get next ID phase = > config phase                    
                    Idphase =m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.PHASE_ID, Idphase.index, 9, MsgType.BitRate_2kHzFilter);
                    // The ID phase is searched after the ping phase; if none is found, the
                    // preamble and signal strength results are added with the preamble marked
                    // FAIL.
                    if (Idphase != null)
                    {
                        m_ObjComm.objhelper.ValidatePreamble(qiTetsobj2, Idphase, 11);//TA : 11bits
                        testobj.AddTest(qiTetsobj2);
                        // Added after qiTetsobj2 so the sub-results appear in numbered order.
                        testobj.AddTest(qiTetsobj3);
                        //5.3.3.1_#8c(1)In ID Phase TESTER shall transmit‘Identification packet’ following the ‘signal strength packet’ 
                        List<MsgType> expectedpktarray = new List<MsgType>()
                        {
                            MsgType.Identification,MsgType.Proprietary_0x18,MsgType.Proprietary_0x19,MsgType.Proprietary_0x28,MsgType.Proprietary_0x29,MsgType.Proprietary_0x38,MsgType.Proprietary_0x48,MsgType.Proprietary_0x58,MsgType.Configuration
                        };
                        // Expected order: Identification, seven proprietary packets, then
                        // Configuration. The sequence check reports into qiTetsobj7, the Tstart
                        // result; the packet checks below run only when it returns true, otherwise
                        // only qiTetsobj7 is added.
                        if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(qiTetsobj7, Idphase, expectedpktarray, 19, false))
                        {
                            m_ObjComm.objhelper.VerifyIdentificationPacket(qiTetsobj4, ObjComm.objhelper.GetExpectedPacketfromPhase(Idphase, MsgType.Identification, 1)
                                , 0, -1, -1, 0);//5.3.3.1_#8c(1d)
                            // All seven proprietary checks write into the same qiTetsobj5, each
                            // looking up the first packet of its type in the ID phase with an
                            // expected value of 0.
                            m_ObjComm.objhelper.VerifyProprietaryPacket(qiTetsobj5, ObjComm.objhelper.GetExpectedPacketfromPhase(Idphase, MsgType.Proprietary_0x18, 1), 0);//5.3.3.1_#8c(1e)
                            m_ObjComm.objhelper.VerifyProprietaryPacket(qiTetsobj5, ObjComm.objhelper.GetExpectedPacketfromPhase(Idphase, MsgType.Proprietary_0x19, 1), 0);
                            m_ObjComm.objhelper.VerifyProprietaryPacket(qiTetsobj5, ObjComm.objhelper.GetExpectedPacketfromPhase(Idphase, MsgType.Proprietary_0x28, 1), 0);
                            m_ObjComm.objhelper.VerifyProprietaryPacket(qiTetsobj5, ObjComm.objhelper.GetExpectedPacketfromPhase(Idphase, MsgType.Proprietary_0x29, 1), 0);
                            m_ObjComm.objhelper.VerifyProprietaryPacket(qiTetsobj5, ObjComm.objhelper.GetExpectedPacketfromPhase(Idphase, MsgType.Proprietary_0x38, 1), 0);
                            m_ObjComm.objhelper.VerifyProprietaryPacket(qiTetsobj5, ObjComm.objhelper.GetExpectedPacketfromPhase(Idphase, MsgType.Proprietary_0x48, 1), 0);
                            m_ObjComm.objhelper.VerifyProprietaryPacket(qiTetsobj5, ObjComm.objhelper.GetExpectedPacketfromPhase(Idphase, MsgType.Proprietary_0x58, 1), 0);
                            m_ObjComm.objhelper.VerifyConfigurationPacket(qiTetsobj6, ObjComm.objhelper.GetExpectedPacketfromPhase(Idphase, MsgType.Configuration, 1), 0x07, 0, -1, -1, -1, -1, -1, -1);//5.3.3.1_#8c(1.f)

                            // Added here in numbered order, after every check that writes to these
                            // results has run.
                            testobj.AddTest(qiTetsobj4);
                            testobj.AddTest(qiTetsobj5);
                            testobj.AddTest(qiTetsobj6);
                            testobj.AddTest(qiTetsobj7);

                        //5.3.3.1_#8c(1h)Verify Power transfer phase(minimum control error packets)
                        Idphase = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.PHASE_PP, Idphase.index, 3, MsgType.BitRate_2kHzFilter);
                        // The power transfer phase is searched after the ID phase; if it is
                        // missing, qiTetsobj8 goes straight to the failure handling.
                        if (Idphase != null)
                        {
                            //Control error packet is 0x03 packet
                            for (int k = 0; k < Idphase.qIMsgs.Count; k++)
                            {
                                // Scans the phase in capture order and stops at the first
                                // ControlError packet whose decoded c_Error_value is 0, mapping
                                // that packet's timing onto qiTetsobj8.
                                QIMsg currMsg = Idphase.qIMsgs[k];
                                if (currMsg.msgType == MsgType.ControlError)
                                {
                                    // When no c_Error_value element is returned the packet is
                                    // skipped, so only decoded zero values count.
                                    QIMsgElement element = m_ObjComm.objhelper.GetQIdecodedElement(currMsg.iMsgElements, MsgDecodedEnum.c_Error_value);
                                    if (element != null && element.ParamValue == 0)
                                    {
                                        qiTetsobj8.UpdateTestResult(TestResult.PASS);
                                        ModuleHelper.Map_TestResult_Index_Timing(qiTetsobj8, currMsg.GlobalPktIndex, currMsg.dStartTime, currMsg.dStopTime);
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // This INCOMPLETE is not final: the check below replaces it with FAIL
                            // and a second description.
                            qiTetsobj8.UpdateTestResult(TestResult.INCOMPLETE);
                            qiTetsobj8.UpdateTestDesc("BSUT not allowed to power transfer phase with minimum control Error packets with Value 0.",-1);
                        }
                        // Any result other than PASS ends as FAIL; for example a phase whose
                        // ControlError values are only 2 and -1 never hits the break and fails
                        // here.
                        if (qiTetsobj8.TestResult != TestResult.PASS)
                        {
                            qiTetsobj8.UpdateTestResult(TestResult.FAIL);
                            qiTetsobj8.UpdateTestDesc("BSUT not allowed to power transfer phase with control Error Value 0.",-1);
                        }
                        // qiTetsobj8 is added whether it passed or failed.
                        testobj.AddTest(qiTetsobj8);
                    }
                    else
                        testobj.AddTest(qiTetsobj7);
                }
                else
                {
                    // Reached when no ID phase follows the ping phase.
                    qiTetsobj2.UpdateTestResult(TestResult.FAIL);
                    qiTetsobj2.UpdateTestDesc("BSUT could not enter into Identification Phase with required sequence of packets, verify setup and re-run",-1);
                    testobj.AddTest(qiTetsobj2); testobj.AddTest(qiTetsobj3);
                }
                }
                else
                {
                    // Reached when no power transfer phase was found at all, so nothing after the
                    // ping check is graded.
                    qiTetsobj1.UpdateTestResult(TestResult.FAIL);
                    qiTetsobj1.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with atleast 3 control error packets, verify setup and re-run",-1);
                    testobj.AddTest(qiTetsobj1);
                    return ret;
                }
                return ret;
            }
            
            /// <summary>
            /// Builds the status that waitforvalidMsgs watches in automatic mode: one element keyed
            /// on ControlError, with the texts shown once that packet has, or has not yet, been
            /// received.
            /// </summary>
            public StatusMessage AddStatusMsgs8c()
            {
                List<StatusMessageElement> objStatusList = new List<StatusMessageElement>();
                StatusMessageElement obj2 = new StatusMessageElement(MsgType.ControlError);
                obj2.strReceivedExpData = "Tester entered Power transfer phase.";
                obj2.strNotreceivedExpData = "Tester yet to enter Power transfer phase, please adjust the coil !";
                objStatusList.Add(obj2);
                return new StatusMessage(objStatusList, 3);
            }
            #endregion
        }
    }
}
