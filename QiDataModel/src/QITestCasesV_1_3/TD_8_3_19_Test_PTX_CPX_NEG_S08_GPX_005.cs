/*
 * Runs and then grades a Qi tester case in which the tester opens with BPP negotiation, switches
 * to the EPP_PRMC coil and sends guaranteed-power specific requests. ExecuteTestcase drives the
 * tester through the comm configuration object, waits for the packets described by AddStatusMsgs
 * and stores the captured messages in qIvalidationhelpers. ValidateTest then reads the first
 * stored capture and finds the negotiation phase. It takes the guaranteed power from the PT_CAP
 * response and grades 63 specific requests against it, adding each sub-result to the case's result
 * object. ExecuteTestcase must run before ValidateTest, because validation only reads what
 * execution stored.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3

{
    /// <summary>
    /// Class which contains test case related functionality of Test_PTX_CPX_NEG_S08_GPX_005 test case
    /// </summary>
    class TD_8_3_19_TEST_PTX_CPX_NEG_S08_GPX_005 : iTestCase
    {
        /// <summary>
        /// Comm configuration obtained in the constructor; tester control and every packet search
        /// in the class go through it and its objhelper.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Each selected run appends one entry here; ValidateTest reads only index 0, so running
        /// again without clearing the list still validates the first capture.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        //Constructor
        public TD_8_3_19_TEST_PTX_CPX_NEG_S08_GPX_005()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Property to access TestcaseDetail class object
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set
            {
                testObj = value;
            }
        }

        /// <summary>
        /// Properity to access Communication configuration class object 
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
        /// The setter lets the list be replaced from outside; a null list would make the
        /// parameterless ValidateTest throw when it reads Count, since that method has no try
        /// block.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// Function to execute the Test_PTX_CPX_NEG_S08_GPX_005 Test Case
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            // The outcome is recorded in the test result object; the returned value stays false.
            bool ret = false;
            //Invoke QI_Tester_Comm_Configuration method to start the tester operation and tester command interface
            ObjComm.Start_Service(testCase.TestId);

            // An unselected case skips the tester sequence but still reaches Stop_Service, so the
            // service started above is stopped either way.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The BPP coil is used only to start negotiation; the EPP_PRMC coil is the one the
                // case is registered with, and the STOP action and the stored capture also use it.
                CoilType coilType1 = CoilType.BPP;
                // Captured messages are read only after waitforvalidMsgs returns, and are wrapped
                // with this coil type and ComplianceSubtestEnum.NONE into the helper that
                // ValidateTest later reads.
                CoilType coilType = CoilType.EPP_PRMC;
                //Start the test case under execution
                ObjComm.StartTestCase_V_1_3(19, coilType, SectionID.PT_I_GUARENTEED_POWER);
                //Invoke UserInteraction method to initiate BPP Negotiation
                ObjComm.Pol_UserInteractions(TestAction.START, coilType1);
                //Wait for FOD operation
                ObjComm.WaitFor(500);

                //Invoke UserInteraction method to initiate Power transfer phase
                ObjComm.Pol_UserInteractions(TestAction.STOP, coilType);

                //Wait for response messages
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                //Getting the Qi messages
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));

            }
            ObjComm.Stop_Service(testCase.TestId);
            return ret;
        }
        /// <summary>
        /// Function to validate the Test_PTX_CPX_NEG_S08_GPX_005 Test Case results
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool ret = false;
            // In manual mode nothing is graded and false is returned, leaving the result as
            // execution left it.
            if(!ModuleHelper.IsManualMode)
            {

            // Only the first capture is validated; with none, the case is marked WARNING with a
            // rerun hint.
            if (qIvalidationhelpers.Count > 0)
            {
                ret = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                // Re-applies the result that the sub-tests produced, passing the object's own
                // current TestResult back through UpdateTestResult.
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.WARNING); testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun"); }
            }
            return ret;
        }
        /// <summary>
        /// Grades one capture into qITest: a negotiation check, the guaranteed power read from the
        /// PT_CAP response, and 63 specific-request checks. Any exception is logged with the test
        /// id and ends grading early, keeping the sub-results already added.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool ret = false;

            try
            {
                const string teststr = "TD_8_3_19 : ";
                QITestResult nego = new QITestResult(teststr + "Verify Negotation Phase", 2);
                QITestResult SpecificSeq = new QITestResult(teststr + "Verify Inserted Packet sequence", 3);
                QITestResult SpecificValid = new QITestResult(teststr + "Verify Response of Inserted data packet Sequence", 4);
                // Looks for a negotiation phase holding a GeneralRequest that carries FOD_MODE,
                // with count argument 1; null means only the negotiation warning is reported.
                QIPhaseControl expctedPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.GeneralRequest, 1, MsgDecodedEnum.FOD_MODE);

                if (expctedPhase!=null)
                {
                    nego.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(nego);

                    List<QIMsg> srqmsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(expctedPhase.qIMsgs, MsgType.GeneralRequest); //Get the SRQ packets
                    List<QIMsg> cprqmsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(expctedPhase.qIMsgs, MsgType.CAP); // Ge the CAP packets
                    QIMsg eachcapmsg = null;
                    // Stays 0 when no CAP packet matches or none gets a contract response; then
                    // every i in the loop below exceeds it, and all 63 requests expect NAK.
                    double dPotentialPower = 0, dSrqPotentialPower = 0;
                    // If several CAP packets carry interface value 49, each later match overwrites
                    // SpecificSeq, and also dPotentialPower when it has a response.
                    foreach (QIMsg eachmsg in cprqmsgs) //Check for which power interface cap packet received from Tester
                    {
                        QIMsgElement element = ObjComm.objhelper.GetQIdecodedElement(eachmsg.iMsgElements, MsgDecodedEnum.POWER_CONTROL_INTERFACE);
                        if (element.DecodedVal == (double)49)
                        {
                            eachcapmsg = eachmsg;
                            // The contract response is searched within the negotiation phase; its
                            // GUARANTEED_POWER element becomes the limit for the request loop.
                            QIMsg response = ObjComm.objhelper.GetQImessageResponse(expctedPhase.qIMsgs, eachcapmsg, MsgDecodedEnum.POWER_TRANSFER_CONTRACT);
                            if (response != null)
                            {
                                element = ObjComm.objhelper.GetQIdecodedElement(response.iMsgElements, MsgDecodedEnum.GUARANTEED_POWER);
                                dPotentialPower = element.DecodedVal;
                                SpecificSeq.UpdateTestResult(TestResult.PASS);
                                SpecificSeq.UpdateTestDesc("Potential power obtained from PT_CAP data packet is " + dPotentialPower.ToString("0.##"));
                                ModuleHelper.Map_TestResult_Index_Timing(SpecificSeq, response.GlobalPktIndex, response.dStartTime, response.dStopTime);
                            }
                            else
                            {
                                SpecificSeq.UpdateTestResult(TestResult.WARNING);
                                SpecificSeq.UpdateTestDesc("No response is generated by GRQ_CAP, observed at" + ModuleHelper.FormatTime(eachcapmsg.dStartTime, Units.MSEC));
                            }
                        }
                    }
                    // Added even when no CAP packet matched, in which case it keeps its initial
                    // state.
                    qITest.AddTest(SpecificSeq);

                    #region SRQ/gp
                    List<QIMsg> specificsrq = new List<QIMsg>(); ;
                    foreach (QIMsg eachsrq in srqmsgs)
                    {
                        QIMsgElement element = ObjComm.objhelper.GetQIdecodedElement(eachsrq.iMsgElements, MsgDecodedEnum.POWER_CONTROL_INTERFACE);
                        if (element.DecodedVal == (double)_SRQ_BYTES._SRQ_GP) //Get the gp packets
                            specificsrq.Add(eachsrq);
                    }
                    MsgType alpha = MsgType.EN;
                    // Requests run from 63 down to 1; an i above dPotentialPower expects NAK,
                    // otherwise ACK. With dPotentialPower 10, i from 11 to 63 expect NAK and 1 to
                    // 10 expect ACK. The label shows i/2.0 watts, so i 63 reads 31.5W and i 1
                    // reads 0.5W.
                    for (int i = 63; i > 0; i--)
                    {
                        alpha = MsgType.ACK;
                        if (i > dPotentialPower)
                            alpha = MsgType.NAK;
                        QITestResult specificRequest = new QITestResult("Specific Request with Guaranteed Power " + 
                            (i / 2.0).ToString("#0.##") + "W");
                        // Each request is checked in the negotiation phase against a single
                        // expected response type, with FOD_MODE and the value i.
                        ObjComm.objhelper.ValidateSpecificRequest(expctedPhase, specificRequest, new List<MsgType>() { alpha }, 
                            MsgDecodedEnum.FOD_MODE, i);
                        qITest.AddTest(specificRequest);
                    }
                    #endregion
                }
                else
                {
                    nego.UpdateTestResult(TestResult.WARNING);
                    nego.UpdateTestDesc("BSUT could not enter into Negotiation phase with expected data packets, Verify the setup and rerun.");
                    qITest.AddTest(nego);
                }


            }
            catch (Exception e) { FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + e); }
            return ret;
        }

        /// <summary>
        /// Builds the wait condition for waitforvalidMsgs: one GeneralRequest element carrying
        /// POWER_TRANSFER_CONTRACT with count 1, plus operator texts for when the packets have or
        /// have not arrived.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> oStatusMsgElements = new List<StatusMessageElement>();
            StatusMessageElement oStatusMsgElement = null;
            oStatusMsgElement = new StatusMessageElement(MsgType.GeneralRequest, false, 1, MsgDecodedEnum.POWER_TRANSFER_CONTRACT);
            oStatusMsgElement.strReceivedExpData = "Tester sent SRQ data packets.";
            oStatusMsgElement.strNotreceivedExpData = "Tester yet to send SRQ data packets, please adjust the coil!";
            oStatusMsgElements.Add(oStatusMsgElement);
            StatusMessage oStatusMsg = new StatusMessage(oStatusMsgElements, 1);
            return oStatusMsg;
        }

    }
}
