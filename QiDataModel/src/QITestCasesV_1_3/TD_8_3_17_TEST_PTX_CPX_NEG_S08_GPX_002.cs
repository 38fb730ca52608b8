/*
 * Defines three compliance test cases that each make the tester inject a chosen packet during
 * power transfer, capture the traffic, and then grade the capture. Every class uses the same call
 * order: ExecuteTestcase starts the service, loads the injected bytes and test number, prompts
 * coil moves, waits on the packets listed by AddStatusMsgs, stores the capture in
 * qIvalidationhelpers and stops the service; ValidateTest then grades the first stored capture.
 * The two-argument ValidateTest builds up to three numbered subtests in order (phase found,
 * injected packet right after its trigger request, and the response to it) and adds each to the
 * caller's QITestResult, stopping early when a step finds nothing. The two WPID classes first
 * decide whether the PTx supports WPID and, if it does, skip the capture and record PASS directly.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using QiDataModel;
namespace QiDataModel.QITestCasesV_1_3
{
    //--------------------------------------------------------------
    //GRQ packet : 07h – General Request, GP specific
    //--------------------------------------------------------------
    class TD_8_3_17_TEST_PTX_CPX_NEG_S08_GPX_002:iTestCase
    {
        #region Data Members

        /// <summary>
        /// Comm object taken from QI_TesterCommCfg.GetTesterCommCfgObject in the constructor; every
        /// service, capture and message lookup in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Test case descriptor that the caller assigns before ExecuteTestcase or ValidateTest,
        /// since both read TestId and TestResultObject from it.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures appended by ExecuteTestcase; only element 0 is ever validated, so a second run
        /// on the same instance adds a capture that ValidateTest never reads.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion

        #region Public Members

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
        /// <summary>
        /// Constructor
        /// </summary>
        public TD_8_3_17_TEST_PTX_CPX_NEG_S08_GPX_002()
        {
            // Must be set before ExecuteTestcase, which calls Start_Service and
            // StartTestCase_V_1_3 on it.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Starts empty so ValidateTest can use Count to tell whether a capture was stored.
            _qivalidation = new List<QIvalidationhelper>();
        }
        #region Methods

        /// <summary>
        /// TestCase Execution for TD_8_3_17_TEST_PTX_CPX_NEG_S08_GPX_002.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            // Stays false on every path; the outcome of this test is carried by
            // testCase.TestResultObject and the captured messages, not by the return value.
            bool result = false;

            // Opened before anything else and closed at the end whether or not the test case is
            // selected, so each Start_Service call is paired with one Stop_Service call.
            ObjComm.Start_Service(testCase.TestId, null, false);

            // Unselected test cases start and stop the service but store no capture, which later
            // makes ValidateTest record INVALID.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> PacketEnumData = new List<byte>();
                // The byte list returned for the SRQ enum entry replaces the empty list created
                // above, and the packet payload bytes are appended to it.
                PacketEnumData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                // The 0x01 appended here is the same value the validation later requires in the
                // REQUEST element of the SpecificRequest that must follow the GeneralRequest.
                PacketEnumData.Add(0x01);
                PacketEnumData.Add(0x06);             

                // The first argument, 17, matches the TD_8_3_17 prefix used in the subtest names;
                // the byte list built above is passed last.
                ObjComm.StartTestCase_V_1_3(17,CoilType.COIL_MID, SectionID.PROP,false, true, PacketEnumData);
                // The coil is removed, then after a 500 ms wait it is brought back, so the capture
                // covers a fresh session from the start.
                ObjComm.Pol_UserInteractions(TestAction.REMOVECOIL, CoilType.COIL_NOT_DEFINED, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.MOVECOILTORECTUNTILXFERPOWERREACTION,CoilType.COIL_MID, true, true);
                // The StatusMessage from AddStatusMsgs lists the three packet types tracked during
                // the wait, each with its own prompt for the received and not-yet-received cases.
                ObjComm.waitforvalidMsgs(10,180,ObjComm.iFWmsupdateCount,AddStatusMsgs());               
                // The updated messages are wrapped with COIL_MID, the same coil passed to
                // StartTestCase_V_1_3, and this entry is what ValidateTest reads as element 0.
                this.qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE,CoilType.COIL_MID));
               
            }

            ObjComm.Stop_Service(testCase.TestId, null);
            return result;
        }

        /// <summary>
        /// TestCase Validation for TD_8_3_17_TEST_PTX_CPX_NEG_S08_GPX_002.
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            // Also stays false in manual mode, where no automatic grading happens and the result
            // object is left as the operator set it.
            bool result = false;

            if (!ModuleHelper.IsManualMode)
            {
              // An empty list means ExecuteTestcase stored nothing, either because the case was
              // not selected or because it was never run on this instance.
              if (this.qIvalidationhelpers.Count > 0)
                    {
                        // The detailed checks add their subtests to TestResultObject; their own
                        // return value is always false and is passed straight back.
                        result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                        // Writes the current overall TestResult back through UpdateTestResult
                        // after the subtests have been added.
                        testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                    }
              else
                    {
                        // With no capture to inspect, the whole test is marked INVALID instead of
                        // FAIL, since nothing about the receiver was observed.
                        testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                    }
              }


            return result;
        }


        /// <summary>
        /// validate test
        /// </summary>
        /// <param name="qITest"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest,QIvalidationhelper qIvalidationhelper)
        {
            // Returned unchanged; the grading is reported only through the QITestResult subtests
            // added to qITest.
            bool result = false;
            try
            {

                #region 1) Verify Status of Negotiation Phase

                // The three subtests are numbered 1 to 3 and are added to qITest in that order. A
                // missing phase adds only subtest 1, a missing GeneralRequest adds subtests 1 and
                // 2, and every other path adds all three.
                QITestResult qIPhaseTestResult = new QITestResult("TD_8_3_17" + " : " + "Verify Negotiation Phase", 1);
                QITestResult qiSRQrtcTest = new QITestResult("TD_8_3_17" + " : " + "Verify inserted SRQ/GP packet", 2);
                QITestResult qiRspTest = new QITestResult("TD_8_3_17" + " : " + "Verify the Response of SRQ/GP packet", 3);

                // Searches the stored phases for the power transfer phase using the
                // SpecificRequest type, the value 3 and RECEIVED_POWER; a null result ends
                // validation with only the INVALID phase subtest.
                QIPhaseControl PhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.SpecificRequest, 3, MsgDecodedEnum.RECEIVED_POWER);
                if (PhaseControl != null)
                {                   
                    qIPhaseTestResult.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qIPhaseTestResult);

                    #region 2) Verify SRQ/GP Msg is sent
                    QIMsg SrqMsg = null;                   
                    // Finds the GeneralRequest whose REQUEST element decodes to 0x31 within the
                    // matched phase; this message is the anchor that the injected packet has to
                    // follow.
                    QIMsg RqMsg = ObjComm.objhelper.GetExpectedQIMessage(PhaseControl.qIMsgs, MsgType.GeneralRequest, MsgDecodedEnum.REQUEST, 0x31);
                    if (RqMsg != null)
                    {
                        // Takes the message immediately after the anchor; anything other than a
                        // SpecificRequest in that slot fails the ordering check below.
                        QIMsg rqMsg = ObjComm.objhelper.GetImmediateQImsg(PhaseControl.qIMsgs, RqMsg,true, MsgDecodedEnum.REQUEST);
                        if (rqMsg != null && rqMsg.msgType == MsgType.SpecificRequest)
                        {
                            QIMsgElement elementgp = ObjComm.objhelper.GetQIdecodedElement(rqMsg.iMsgElements, MsgDecodedEnum.REQUEST);
                            // The REQUEST element must equal 0x01, the byte appended in
                            // ExecuteTestcase. When it does, SrqMsg is set, and only a set SrqMsg
                            // lets the response check run.
                            if (elementgp.DecodedVal == 0x01)
                            {
                                SrqMsg = rqMsg;
                                QIMsgElement decodedReceivedPower = ObjComm.objhelper.GetQIdecodedElement(SrqMsg.iMsgElements, MsgDecodedEnum.RECEIVED_POWER);
                                // Both descriptions below are appended to the same subtest, so the
                                // report lists the received power value and the send time.
                                qiSRQrtcTest.UpdateTestDesc("Tester sent SRQ/gp data packet with Received power value is " + decodedReceivedPower.ParamValue.ToString() + " observed at " + ModuleHelper.FormatTime(SrqMsg.dStartTime, Units.MSEC), -1);
                                qiSRQrtcTest.UpdateTestDesc("Tester sent SRQ/gp data packet at " + ModuleHelper.FormatTime(SrqMsg.dStartTime, Units.MSEC)  , -1);
                                // Links the subtest to the packet's global index and start and
                                // stop times so the report can point at the packet in the capture.
                                ModuleHelper.Map_TestResult_Index_Timing(qiSRQrtcTest, rqMsg.GlobalPktIndex, rqMsg.dStartTime, rqMsg.dStopTime);
                                qiSRQrtcTest.UpdateTestResult(TestResult.PASS);
                                qiSRQrtcTest.UpdateTestDesc("SRQ/gp is sent next immediate to GRQ/cap packet", -1);
                            }
                            else
                            {
                               
                                qiSRQrtcTest.UpdateTestResult(TestResult.INVALID);
                                qiSRQrtcTest.UpdateTestDesc("SRQ/gp is not sent next immediate to GRQ/cap packet", -1);
                            }
                        }
                        else
                        {
                            qiSRQrtcTest.UpdateTestResult(TestResult.INVALID);
                            // Names the message type that actually followed the GeneralRequest, or
                            // reports that no packet followed it.
                            qiSRQrtcTest.UpdateTestDesc("Tester sent " + (rqMsg != null ? rqMsg.msgType.ToString() : "no packet") + " as next immediate to GRQ/cap packet", -1);
                        }
                        qITest.AddTest(qiSRQrtcTest);


                        #region 3) Check for Response

                        // SrqMsg stays null when either the ordering check or the REQUEST value
                        // check failed, and in that case the response subtest is set to INVALID
                        // without any lookup.
                        if (SrqMsg != null)
                        {
                            // Searches the whole capture in qIvalidationhelper.qIMsgs, not only
                            // the matched phase, for the reply to SrqMsg.
                            QIMsg RspMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, SrqMsg,
                                              MsgDecodedEnum.NOT_APPLICABLE);//only for Response
                            if (RspMsg != null)
                            {
                               // Compares the raw integer of the response type: 65511 gives PASS,
                               // and 65535, 65513 or 65512 give FAIL. Any other value leaves the
                               // subtest result untouched while the description below still
                               // records the type.
                               if((int)RspMsg.msgType == 65511) qiRspTest.UpdateTestResult(TestResult.PASS);
                                else
                                if((int)RspMsg.msgType == 65535 || (int)RspMsg.msgType == 65513 || (int)RspMsg.msgType == 65512) qiRspTest.UpdateTestResult(TestResult.FAIL);

                                // Recorded for every response found, whatever result the
                                // comparison above produced.
                                qiRspTest.UpdateTestDesc("Response for SRQ/GP packet is " + RspMsg.msgType.ToString(), -1);
                                ModuleHelper.Map_TestResult_Index_Timing(qiRspTest, RspMsg.GlobalPktIndex, RspMsg.dStartTime, RspMsg.dStopTime);
                            }
                            else
                            {
                                // A request with no reply is treated as a setup problem (INVALID),
                                // not as a receiver failure.
                                qiRspTest.UpdateTestResult(TestResult.INVALID);
                                qiRspTest.UpdateTestDesc("No response was generated for SRQ/GP packet, verify the setup and rerun", -1);
                            }
                        }
                        else
                        {
                            // Covers the case where the phase and the GeneralRequest were found
                            // but the injected SpecificRequest was missing or carried the wrong
                            // value.
                            qiRspTest.UpdateTestDesc("Tester unable to send SRQ/GP packet ,Verify the setup and rerun", -1);
                            qiRspTest.UpdateTestResult(TestResult.INVALID);
                        }
                        qITest.AddTest(qiRspTest);
                        #endregion

                        #endregion
                    }
                    else
                    {
                        // Without the anchoring GeneralRequest, neither the injected packet nor
                        // the response can be located, so only subtest 2 is added after the phase
                        // subtest.
                        qiSRQrtcTest.UpdateTestDesc("Tester unable to send General request packet,Verify the set up and rerun", -1);
                        qiSRQrtcTest.UpdateTestResult(TestResult.INVALID);
                        
                        qITest.AddTest(qiSRQrtcTest);
                    }
                }
                else
                {
                    // Only the phase subtest is added on this path; subtests 2 and 3 are never
                    // created in the report.
                    qIPhaseTestResult.UpdateTestDesc("BSUT could not enter into negotiation Phase with expected packets,Verify the setup and rerun", -1);
                    qIPhaseTestResult.UpdateTestResult(TestResult.INVALID);
                    qITest.AddTest(qIPhaseTestResult);
                
                }

                #endregion

            }

            catch (Exception e)
            {
                // Any exception is written to the debug log with the test id and the method name.
                // Subtests added before the exception stay in qITest, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AUTOMATIONDEBUG, testCase.TestId + " --> " + "ValidateTest()" + e


);
            }
            return result;
        }
        /// <summary>
        /// Adding stausmsgs
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // Builds the packet list that waitforvalidMsgs tracks during ExecuteTestcase, with the
            // prompts shown to the operator.
            List<StatusMessageElement> eleList = new List<StatusMessageElement>();

            // The numbers 1, 2 and 3 order the expected packets as EndPowerTransfer, then
            // GeneralRequest, then SpecificRequest, the same sequence the validation later looks
            // for.
            StatusMessageElement ts = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.NOT_APPLICABLE);
            ts.strReceivedExpData = "BSUT entered into Negotiation Phase.";
            ts.strNotreceivedExpData = "BSUT yet to enter into Negotiation Phase, please adjust the coil!";
            eleList.Add(ts);

            StatusMessageElement ts1 = new StatusMessageElement(MsgType.GeneralRequest, false, 2, MsgDecodedEnum.NOT_APPLICABLE);
            ts1.strReceivedExpData = "Tester sent GRQ data packet.";
            ts1.strNotreceivedExpData = "Tester yet to send GRQ data packet, please adjust the coil!";
            eleList.Add(ts1);

            StatusMessageElement ts2 = new StatusMessageElement(MsgType.SpecificRequest, false, 3, MsgDecodedEnum.NOT_APPLICABLE);
            ts2.strReceivedExpData = "Tester sent SRQ data packet.";
            ts2.strNotreceivedExpData = "Tester yet to send SRQ data packet, please adjust the coil!";
            eleList.Add(ts2);


            // The count passed here, 3, equals the number of elements added above and must change
            // together with the list.
            StatusMessage statusMsg = new StatusMessage(eleList, 3);
            return statusMsg;

        }
        #endregion
    }

    //--------------------------------------------------------------
    // 09h – WPID/lo, Specific
    //--------------------------------------------------------------
    /// <summary>
    /// TD_8_3_28_TEST_PTX_CPX_NEG_S08_WID_006
    /// </summary>
    class TD_8_3_28_TEST_PTX_CPX_NEG_S08_WID_006:iTestCase
    {
       #region Data members
       /// <summary>
       /// Comm object from GetTesterCommCfgObject, used for the capability-driven service run and
       /// for every message lookup.
       /// </summary>
       private QI_TesterCommCfg m_ObjComm = null;
       /// <summary>
       /// Descriptor assigned by the caller; ExecuteTestcase may write a PASS result to it directly
       /// without running a capture.
       /// </summary>
       private TestCaseDetails testObj = null;
       /// <summary>
       /// Stays empty when the WPID-supported branch skips the capture, and ValidateTest relies on
       /// this to keep the direct PASS.
       /// </summary>
       private List<QIvalidationhelper> _qivalidation = null;

       #endregion


       #region Public members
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
               _qivalidation = value;
           }
       }
       #endregion
       /// <summary>
       /// Constructor
       /// </summary>
       public TD_8_3_28_TEST_PTX_CPX_NEG_S08_WID_006()
       {
           // Set here because ExecuteTestcase may call Start_Service on it right after
           // construction.
           m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
           _qivalidation = new List<QIvalidationhelper>();

           
       }

       #region Methods
       /// <summary>
        /// TestCase Execution for TD_8_3_28_TEST_PTX_CPX_NEG_S08_WID_006.
        /// </summary>
        /// <returns></returns>
       public bool ExecuteTestcase()
       {
           // Left false on every path; the outcome lives in testCase.TestResultObject.
           bool result = false;

           // None is only a starting value; either the dialog or the stored capability flag
           // replaces it before it is compared.
           DialogResult IsPtxsupportswpid = DialogResult.None;
           // When the stored capability record has an empty manufacturer code, the operator is
           // asked through a Yes/No dialog; otherwise the record's wpid flag decides.
           if (QIHelper.objgetCap.manufacturerCode == "")
               IsPtxsupportswpid = FWAppObj.FWHost.ShowMessage("Does PTx supports WPID functionality?", FWAppObj.FWHost.AppDisplayName, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
           else
           {
               if (QIHelper.objgetCap.wpid)
                   IsPtxsupportswpid = DialogResult.Yes;
               else
                   IsPtxsupportswpid = DialogResult.No;      
           }

           // The capture runs only for a No answer, so the injected packet is tested against a PTx
           // that does not support WPID.
           if (IsPtxsupportswpid == DialogResult.No)
           {
               ObjComm.Start_Service(testCase.TestId, null, false);

               if (testCase.TestResultObject.m_IsSelected)
               {
                   List<byte> PacketEnumData = new List<byte>();
                   // The payload appended after the WPID_LO enum bytes is 0x4F, 0x72, 0x5C, then
                   // 0xD5, 0xD2. Validation expects the data field 0x4F725C (the first three
                   // bytes) and the CRC 0xD5D2 (the last two).
                   PacketEnumData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.WPID_LO);
                   PacketEnumData.Add(0x4f);
                   PacketEnumData.Add(0x72);
                   PacketEnumData.Add(0x5c);
                   PacketEnumData.Add(0xd5);
                   PacketEnumData.Add(0xd2);

                   // Test number 28 matches the TD_8_3_28 prefix of the subtest names, and the
                   // case shares that number with the WPID/hi class below.
                   ObjComm.StartTestCase_V_1_3(28, CoilType.COIL_MID, SectionID.PROP,false, true, PacketEnumData);
                   ObjComm.Pol_UserInteractions(TestAction.REMOVECOIL, CoilType.COIL_NOT_DEFINED, true, true);
                   ObjComm.WaitFor(500);
                   ObjComm.Pol_UserInteractions(TestAction.MOVECOILTORECTUNTILXFERPOWERREACTION, CoilType.COIL_MID, true, true);
                   // The wait tracks a single expected packet, the WPID/lo packet listed in
                   // AddStatusMsgs.
                   ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                   // Stored as element 0, the only capture ValidateTest grades.
                   this.qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_MID));

               }

               ObjComm.Stop_Service(testCase.TestId, null);
           }
           else
           {
               // A PTx that supports WPID is outside this case, so it is marked PASS with no
               // capture; qIvalidationhelpers stays empty and ValidateTest keeps this PASS.
               testCase.TestResultObject.UpdateTestDesc("Testcase is applicable to EPP5 & EPP PTx's not supporting WPID functionality");
               testCase.TestResultObject.UpdateTestResult(TestResult.PASS);  
            
           }
           return result;
       }
       /// <summary>
        /// TestCase Validation for TD_8_3_28_TEST_PTX_CPX_NEG_S08_WID_006.
        /// </summary>
        /// <returns></returns>
       public bool ValidateTest()
       {
           bool result = false;

           if (!ModuleHelper.IsManualMode)
           {
               // A non-empty list means the capture branch ran; an empty one means either the
               // direct PASS branch or an unselected case.
               if (this.qIvalidationhelpers.Count > 0)
               {
                   result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                   testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
               }
               else
               {
                   // Keeps the PASS written by ExecuteTestcase for WPID-supporting PTx; only a
                   // non-PASS empty case becomes INVALID.
                   if(testCase.TestResultObject.TestResult != TestResult.PASS)
                   {
                   testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                   testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                   }
               }
           }

           return result;
       }
       /// <summary>
       /// validate test
       /// </summary>
       /// <param name="qITest"></param>
       /// <param name="qIvalidationhelper"></param>
       /// <returns></returns>
       public bool ValidateTest(QITestResult qITest,QIvalidationhelper qIvalidationhelper)
       {
           bool result = false;
           try
           {

               #region 1) Verify Status of Negotiation Phase

             

               // Subtests are numbered 1 to 3 and are added in order, with the same early stops as
               // in the GP test: 1 subtest when the phase is missing, 2 when the SpecificRequest
               // is missing.
               QITestResult qIPhaseTestResult = new QITestResult("TD_8_3_28" + " : " + "Verify Negotiation Phase", 1);
               QITestResult WpidloTest = new QITestResult("TD_8_3_28" + " : " + "Verify inserted WPID/lo packet", 2);
               QITestResult WpidloRsp = new QITestResult("TD_8_3_28" + " : " + "Verify the Response of WPID/lo packet", 3);

               // Looks for the power transfer phase using the WirelessPowerIDPacketLSB type, the
               // value 0x4F725C and SRQ_INFO_FIELD, and passes an extra false argument that the
               // WID_005 call omits.
               QIPhaseControl PhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.WirelessPowerIDPacketLSB, 0x4F725C, MsgDecodedEnum.SRQ_INFO_FIELD,false);
               if (PhaseControl != null)
               {
                   qIPhaseTestResult.UpdateTestResult(TestResult.PASS);
                   qITest.AddTest(qIPhaseTestResult);

                   #region 2) Verify WPID/lo Msg is sent
                   QIMsg SrqMsg = null;
                   // The anchor is a SpecificRequest whose REQUEST element decodes to 0x02; the
                   // WPID/lo packet has to come immediately after it.
                   QIMsg WpidMsg = ObjComm.objhelper.GetExpectedQIMessage(PhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.REQUEST, 0x02);
                   if (WpidMsg != null)
                   {
                       QIMsg wpidMsg = ObjComm.objhelper.GetImmediateQImsg(PhaseControl.qIMsgs, WpidMsg,true, MsgDecodedEnum.REQUEST);
                       // Only a WirelessPowerIDPacketLSB in the next slot counts as the injected
                       // packet, and that message becomes SrqMsg.
                       if (wpidMsg != null && wpidMsg.msgType == MsgType.WirelessPowerIDPacketLSB)
                       {
                           SrqMsg = wpidMsg;
                           // The data and CRC elements are read back so the injected values can be
                           // compared with the bytes sent in ExecuteTestcase.
                           QIMsgElement elementData = ObjComm.objhelper.GetQIdecodedElement(SrqMsg.iMsgElements, MsgDecodedEnum.SRQ_INFO_FIELD);
                           QIMsgElement elementCRC = ObjComm.objhelper.GetQIdecodedElement(SrqMsg.iMsgElements, MsgDecodedEnum.CRC);

                           // Both values must match: the data field 0x4F725C and the CRC 0xD5D2. A
                           // mismatch in either makes the subtest INVALID while still printing the
                           // observed values in hex.
                           if (elementData.ParamValue == 0x4F725C && elementCRC.ParamValue == 0xD5D2)
                           {
                               WpidloTest.UpdateTestResult(TestResult.PASS);
                               WpidloTest.UpdateTestDesc("Tester sent WPID/lo data packet is 0x" + elementData.ParamValue.ToString("X") + " observed at " + ModuleHelper.FormatTime(SrqMsg.dStartTime, Units.MSEC), -1);
                               WpidloTest.UpdateTestDesc("Tester sent WPID/lo packet With CRC value 0x" + elementCRC.ParamValue.ToString("X"), -1);
                           }
                           else
                           {
                               // On this path the descriptions are added without the -1 argument
                               // used on the PASS path.
                               WpidloTest.UpdateTestResult(TestResult.INVALID);
                               WpidloTest.UpdateTestDesc("Tester sent WPID/lo data packet is 0x" + elementData.ParamValue.ToString("X") + " observed at " + ModuleHelper.FormatTime(SrqMsg.dStartTime, Units.MSEC));
                               WpidloTest.UpdateTestDesc("Tester sent WPID/lo packet With CRC value 0x" + elementCRC.ParamValue.ToString("X"));
                           }
                           // Packet timing is mapped on both the matching and the mismatching
                           // paths, so the report always locates the packet that was found.
                           ModuleHelper.Map_TestResult_Index_Timing(WpidloTest, SrqMsg.GlobalPktIndex, SrqMsg.dStartTime, SrqMsg.dStopTime);
                           WpidloTest.UpdateTestDesc("WPID/lo is sent next immediate to SRQ/rpr packet", -1);
                       }
                       else
                       {
                           WpidloTest.UpdateTestResult(TestResult.INVALID);
                           WpidloTest.UpdateTestDesc("WPID/lo is not sent next immediate to SRQ/rpr packet", -1);
                           WpidloTest.UpdateTestDesc("Tester sent " + (wpidMsg != null ? wpidMsg.msgType.ToString() : "no packet") + " as next immediate to SRQ/rpr packet", -1);
                       }
                       qITest.AddTest(WpidloTest);

                       #region 3) Check for Response

                       // A wrong type in the slot after the anchor leaves SrqMsg null, and the
                       // response check below is then skipped with INVALID.
                       if (SrqMsg != null)
                       {
                           // Searches the full capture for the reply to the WPID/lo packet, not
                           // only the matched phase.
                           QIMsg RspMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, SrqMsg,
                                             MsgDecodedEnum.NOT_APPLICABLE);//only for Response
                           if (RspMsg != null)
                           {
                              // Here the raw response value 65513 gives PASS and 65511 gives FAIL,
                              // the reverse of the GP test, with 65535 and 65512 also giving FAIL;
                              // other values leave the result untouched.
                              if((int)RspMsg.msgType == 65513) WpidloRsp.UpdateTestResult(TestResult.PASS);
                               else
                               if((int)RspMsg.msgType == 65535 || (int)RspMsg.msgType == 65511 || (int)RspMsg.msgType == 65512) WpidloRsp.UpdateTestResult(TestResult.FAIL);
                               WpidloRsp.UpdateTestDesc("Response for WPID/lo packet is " + RspMsg.msgType.ToString(), -1);
                               ModuleHelper.Map_TestResult_Index_Timing(WpidloRsp, RspMsg.GlobalPktIndex, RspMsg.dStartTime, RspMsg.dStopTime);
                           }
                           else
                           {
                               WpidloRsp.UpdateTestResult(TestResult.INVALID);
                               WpidloRsp.UpdateTestDesc("No response was generated for WPID/lo packet, verify the setup and rerun", -1);
                           }
                       }
                       else
                       {
                           // Reached when the packet after the anchor was missing or of the wrong
                           // type.
                           WpidloRsp.UpdateTestDesc("Tester unable to send WPID/lo packet ,Verify the setup and rerun", -1);
                           WpidloRsp.UpdateTestResult(TestResult.INVALID);
                       }
                       qITest.AddTest(WpidloRsp);
                       #endregion

                       #endregion
                   }
                   else
                   {
                       // Without the anchoring SpecificRequest, the report holds only the phase
                       // and WPID/lo subtests.
                       WpidloTest.UpdateTestDesc("Tester unable to send Specific request packet,Verify the set up and rerun", -1);
                       WpidloTest.UpdateTestResult(TestResult.INVALID);

                       qITest.AddTest(WpidloTest);
                   }
               }
               else
               {
                   // A null phase lookup is reported as a missing WPID/lo packet, because that
                   // packet type was one of the search arguments.
                   qIPhaseTestResult.UpdateTestDesc("Could not find WPID/lo packet", -1);
                   qIPhaseTestResult.UpdateTestResult(TestResult.INVALID);
                   qITest.AddTest(qIPhaseTestResult);

               }

               #endregion

           }

           catch (Exception e)
           {
               // Logs any exception with the test id; subtests already added stay in the report,
               // and false is returned.
               FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AUTOMATIONDEBUG, testCase.TestId + " --> " + "ValidateTest()" + e

   );
           }
           return result;
       }

       /// <summary>
        /// Get status Messages for TD_8_3_28_TEST_PTX_CPX_NEG_S08_WID_006.
        /// </summary>
        /// <returns></returns>
       public StatusMessage AddStatusMsgs()
       {
           // Used only by the capture branch of ExecuteTestcase to tell waitforvalidMsgs which
           // packet to watch for.
           List<StatusMessageElement> eleList = new List<StatusMessageElement>();

         
           // A single expected packet, with order number 1, so the wait completes on the WPID/lo
           // packet alone.
           StatusMessageElement ts3 = new StatusMessageElement(MsgType.WirelessPowerIDPacketLSB, false, 1, MsgDecodedEnum.NOT_APPLICABLE);
           ts3.strReceivedExpData = "Tester sent WPID/lo data packet.";
           ts3.strNotreceivedExpData = "Tester yet to send WPID/lo data packet, please adjust the coil!";
           eleList.Add(ts3);


           // The count 1 equals the number of elements in the list.
           StatusMessage statusMsg = new StatusMessage(eleList, 1);
           return statusMsg;

       }
        #endregion
     
    }

   //--------------------------------------------------------------
   // 08h – WPID/hi, Specific 
   //-------------------------------------------------------------- 
   /// <summary>
   /// TD_8_3_28_TEST_PTX_CPX_NEG_S08_WID_005
   /// </summary>
    class TD_8_3_28_TEST_PTX_CPX_NEG_S08_WID_005 : iTestCase
    {
        #region Data members
        /// <summary>
        /// Comm object from GetTesterCommCfgObject; this class differs from WID_006 only in the
        /// WPID/hi packet type and the enum entry it sends.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion


        #region Public members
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
                _qivalidation = value;
            }
        }
        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        public TD_8_3_28_TEST_PTX_CPX_NEG_S08_WID_005()
        {
            // Must be set before ExecuteTestcase, which may start the service right after
            // construction.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region Methods
        /// <summary>
        /// TestCase Execution for TD_8_3_28_TEST_PTX_CPX_NEG_S08_WID_005.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool result = false;

            DialogResult IsPtxsupportswpid = DialogResult.None;
            // An empty manufacturer code in the stored capability record triggers the Yes/No
            // prompt; otherwise the wpid flag gives the answer without a dialog.
            if (QIHelper.objgetCap.manufacturerCode == "")
                IsPtxsupportswpid = FWAppObj.FWHost.ShowMessage("Does PTx supports WPID functionality?", FWAppObj.FWHost.AppDisplayName, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            else
            {
                if (QIHelper.objgetCap.wpid)
                    IsPtxsupportswpid = DialogResult.Yes;
                else
                    IsPtxsupportswpid = DialogResult.No;
            }
           
            // The capture runs only for PTx reported as not supporting WPID; a Yes skips straight
            // to the direct PASS.
            if (IsPtxsupportswpid == DialogResult.No)
            { 
            ObjComm.Start_Service(testCase.TestId, null, false);

            if (testCase.TestResultObject.m_IsSelected)
            {               
                List<byte> PacketEnumData = new List<byte>();
                // Same payload as the WPID/lo case (0x4F, 0x72, 0x5C, 0xD5, 0xD2) but after the
                // WPID_HI enum bytes, so the validation expects the same 0x4F725C data and 0xD5D2
                // CRC.
                PacketEnumData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.WPID_HI);
                PacketEnumData.Add(0x4f);
                PacketEnumData.Add(0x72);
                PacketEnumData.Add(0x5c);
                PacketEnumData.Add(0xd5);
                PacketEnumData.Add(0xd2);

                // Test number 28 here is the same as in WID_006; the two cases are told apart by
                // the enum bytes in PacketEnumData.
                ObjComm.StartTestCase_V_1_3(28,CoilType.COIL_MID, SectionID.PROP,false, true, PacketEnumData);
                ObjComm.Pol_UserInteractions(TestAction.REMOVECOIL, CoilType.COIL_NOT_DEFINED, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.MOVECOILTORECTUNTILXFERPOWERREACTION, CoilType.COIL_MID, true, true);
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stored as element 0 for ValidateTest.
                this.qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_MID));

            }

            ObjComm.Stop_Service(testCase.TestId, null);
            }
            else
            {
                // This direct PASS leaves no capture, and ValidateTest preserves it through its
                // PASS check.
                testCase.TestResultObject.UpdateTestDesc("Testcase is applicable to EPP5 & EPP PTx's not supporting WPID functionality");
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
            }

            return result;
        }

        /// <summary>
        /// TestCase Validation for TD_8_3_28_TEST_PTX_CPX_NEG_S08_WID_005.
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool result = false;

            if (!ModuleHelper.IsManualMode)
            {
                if (this.qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Without this check, the PASS recorded for WPID-supporting PTx would be
                    // overwritten with INVALID.
                    if(testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                    }
                }
            }


            return result;
        }


        /// <summary>
        /// validate test
        /// </summary>
        /// <param name="qITest"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {

                #region 1) Verify Status of Negotiation Phase

               
                // Three numbered subtests, added in order with the same early-stop rules as the
                // WPID/lo case.
                QITestResult qIPhaseTestResult = new QITestResult("TD_8_3_28" + " : " + "Verify Negotiation Phase", 1);
                QITestResult WpidhiTest = new QITestResult("TD_8_3_28" + " : " + "Verify inserted WPID/hi packet", 2);
                QITestResult WpidhiRsp = new QITestResult("TD_8_3_28" + " : " + "Verify the Response of WPID/hi packet", 3);

                // Phase search keyed on WirelessPowerIDPacketMSB with data 0x4F725C in
                // SRQ_INFO_FIELD; null ends validation with only subtest 1.
                QIPhaseControl PhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.WirelessPowerIDPacketMSB, 0x4F725C, MsgDecodedEnum.SRQ_INFO_FIELD);
                if (PhaseControl != null)
                {
                    qIPhaseTestResult.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qIPhaseTestResult);

                    #region 2) Verify WPID/hi Msg is sent
                    QIMsg SrqMsg = null;
                    // Uses the same anchor as WID_006, a SpecificRequest with REQUEST decoded as
                    // 0x02, and the injected packet must follow it.
                    QIMsg WpidMsg = ObjComm.objhelper.GetExpectedQIMessage(PhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.REQUEST, 0x02);
                    if (WpidMsg != null)
                    {
                        QIMsg wpidMsg = ObjComm.objhelper.GetImmediateQImsg(PhaseControl.qIMsgs, WpidMsg,true, MsgDecodedEnum.REQUEST);
                        // Only a WirelessPowerIDPacketMSB directly after the anchor is accepted as
                        // the injected packet.
                        if (wpidMsg != null && wpidMsg.msgType == MsgType.WirelessPowerIDPacketMSB)
                        {
                            SrqMsg = wpidMsg;
                            QIMsgElement elementData = ObjComm.objhelper.GetQIdecodedElement(SrqMsg.iMsgElements, MsgDecodedEnum.SRQ_INFO_FIELD);
                            QIMsgElement elementCRC = ObjComm.objhelper.GetQIdecodedElement(SrqMsg.iMsgElements, MsgDecodedEnum.CRC);

                            // The data and CRC must both equal the injected bytes; for example, a
                            // CRC read back as 0xD5D3 makes the subtest INVALID while still
                            // printing both values.
                            if (elementData.ParamValue == 0x4F725C && elementCRC.ParamValue == 0xD5D2)
                            {
                                WpidhiTest.UpdateTestResult(TestResult.PASS);
                                WpidhiTest.UpdateTestDesc("Tester sent WPID/hi data packet is 0x" + elementData.ParamValue.ToString("X") + " observed at " + ModuleHelper.FormatTime(SrqMsg.dStartTime, Units.MSEC), -1);
                                WpidhiTest.UpdateTestDesc("Tester sent WPID/hi packet With CRC value 0x" + elementCRC.ParamValue.ToString("X"), -1);
                            }
                            else
                            {
                                // The mismatch descriptions omit the -1 argument that the PASS
                                // path passes.
                                WpidhiTest.UpdateTestResult(TestResult.INVALID);
                                WpidhiTest.UpdateTestDesc("Tester sent WPID/hi data packet is 0x" + elementData.ParamValue.ToString("X") + " observed at " + ModuleHelper.FormatTime(SrqMsg.dStartTime, Units.MSEC));
                                WpidhiTest.UpdateTestDesc("Tester sent WPID/hi packet With CRC value 0x" + elementCRC.ParamValue.ToString("X"));
                            }
                            WpidhiTest.UpdateTestDesc("WPID/hi is sent next immediate to SRQ/rpr packet", -1);
                            ModuleHelper.Map_TestResult_Index_Timing(WpidhiTest, SrqMsg.GlobalPktIndex, SrqMsg.dStartTime, SrqMsg.dStopTime);
                        }
                        else
                        {
                            WpidhiTest.UpdateTestResult(TestResult.INVALID);
                            WpidhiTest.UpdateTestDesc("WPID/hi is not sent next immediate to SRQ/rpr packet", -1);
                            WpidhiTest.UpdateTestDesc("Tester sent " + (wpidMsg != null ? wpidMsg.msgType.ToString() : "no packet") + " as next immediate to SRQ/rpr packet", -1);
                        }
                        qITest.AddTest(WpidhiTest);

                        #region 3) Check for Response

                        if (SrqMsg != null)
                        {
                            QIMsg RspMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, SrqMsg,
                                              MsgDecodedEnum.NOT_APPLICABLE);//only for Response
                            if (RspMsg != null)
                            {
                               // Response value 65513 gives PASS and 65535, 65511 or 65512 give
                               // FAIL, as in WID_006; other values leave the result unset while
                               // the type is still recorded.
                               if((int)RspMsg.msgType == 65513) WpidhiRsp.UpdateTestResult(TestResult.PASS);
                               else
                               if((int)RspMsg.msgType == 65535 || (int)RspMsg.msgType == 65511 || (int)RspMsg.msgType == 65512) WpidhiRsp.UpdateTestResult(TestResult.FAIL);
                               WpidhiRsp.UpdateTestDesc("Response for WPID/hi packet is " + RspMsg.msgType.ToString(), -1);
                               ModuleHelper.Map_TestResult_Index_Timing(WpidhiRsp, RspMsg.GlobalPktIndex, RspMsg.dStartTime, RspMsg.dStopTime);
                            }
                            else
                            {
                                WpidhiRsp.UpdateTestResult(TestResult.INVALID);
                                WpidhiRsp.UpdateTestDesc("No response was generated for WPID/hi packet, verify the setup and rerun", -1);
                            }
                        }
                        else
                        {
                            // Reached when the slot after the anchor held no packet or a packet of
                            // another type.
                            WpidhiRsp.UpdateTestDesc("Tester unable to send WPID/hi packet ,Verify the setup and rerun", -1);
                            WpidhiRsp.UpdateTestResult(TestResult.INVALID);
                        }
                        qITest.AddTest(WpidhiRsp);
                        #endregion

                        #endregion
                    }
                    else
                    {
                        // Without the anchor, only the phase and WPID/hi subtests appear in the
                        // report.
                        WpidhiTest.UpdateTestDesc("Tester unable to send Specific request packet,Verify the set up and rerun", -1);
                        WpidhiTest.UpdateTestResult(TestResult.INVALID);

                        qITest.AddTest(WpidhiTest);
                    }
                }
                else
                {
                    // The phase lookup includes the WPID/hi type, so a null result is reported as
                    // the packet not being found.
                    qIPhaseTestResult.UpdateTestDesc("Could not find WPID/hi packet", -1);
                    qIPhaseTestResult.UpdateTestResult(TestResult.INVALID);
                    qITest.AddTest(qIPhaseTestResult);

                }

                #endregion

            }

            catch (Exception e)
            {
                // Logs the exception with the test id; partial subtests remain in qITest, and
                // false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AUTOMATIONDEBUG, testCase.TestId + " --> " + "ValidateTest()" + e

    );
            }
            return result;
        }

        /// <summary>
        /// Get status Messages for TD_8_3_28_TEST_PTX_CPX_NEG_S08_WID_005.
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> eleList = new List<StatusMessageElement>();


            // A single WPID/hi element with order number 1 is all the wait in ExecuteTestcase
            // tracks.
            StatusMessageElement ts3 = new StatusMessageElement(MsgType.WirelessPowerIDPacketMSB, false, 1, MsgDecodedEnum.NOT_APPLICABLE);
            ts3.strReceivedExpData = "Tester sent WPID/hi data packet.";
            ts3.strNotreceivedExpData = "Tester yet to send WPID/hi data packet, please adjust the coil!";
            eleList.Add(ts3);


            // The count 1 matches the single element in the list.
            StatusMessage statusMsg = new StatusMessage(eleList, 1);
            return statusMsg;

        }
        #endregion

    }

    
}
