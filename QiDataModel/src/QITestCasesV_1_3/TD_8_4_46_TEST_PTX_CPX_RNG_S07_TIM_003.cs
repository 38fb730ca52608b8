/*
 * Defines an iTestCase whose run step records only a "Not Integrated" placeholder and whose
 * parameterless validation does nothing but return false. The two-argument ValidateTest grades
 * captured traffic from the helper passed in. Once a power transfer phase is found, it tries
 * occurrence indexes 0 to 5 for a NEGO, SRQ/fsk, RP sequence, checks the SRQ and RP fields, and
 * counts a sequence only when the SRQ is answered with an ACK. The accepted count then decides
 * result3 and result5, and all five subresults go into qITest after the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

using AppFrameWork;
using QiDataModel.QITestCases;
using TeldeVio;
using TelroTra;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Same checks as TIM_002 and also reported as not integrated.
    /// </summary>
    class TD_8_4_46_TEST_PTX_CPX_RNG_S07_TIM_003 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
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
                _qivalidation = value;
            }
        }
        public TD_8_4_46_TEST_PTX_CPX_RNG_S07_TIM_003()
        {
            // The grading overload reaches the phase and message helpers only through this
            // object's objhelper.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Nothing in this class adds to the list, so grading passes its size check only if the
            // list is filled or replaced from outside.
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Appends a NONE placeholder to testCase.TestResultObject and returns false; no service is
        /// started and no tester action is sent.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            QITestResult test1 = new QITestResult("TD_8_4_46 : ",1);
            
           
            test1.UpdateTestDesc("Not Integrated");
            test1.UpdateTestResult(TestResult.NONE);

           
            testCase.TestResultObject.AddTest(test1);


            return retVal;
        }
        /// <summary>
        /// Returns false and grades nothing.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            return retVal;
        }
        /// <summary>
        /// Checks up to six NEGO, SRQ/fsk, RP/0 sequences, each with its SRQ fields, RP mode 0 and
        /// an ACK.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // retVal is never changed, so the overload reports only through qITest.
            bool retVal = false;
            try
            {
                //Testresult
                QITestResult result1 = new QITestResult("TD_8_4_46 : Verify Power Transfer Phase", 1);

                QITestResult result2 = new QITestResult("TD_8_4_46 : Verify SRQ/fsk and RP/0 data packet", 2);
                QITestResult result3 = new QITestResult("TD_8_4_46 : Verify Sequence of packets", 3);
                QITestResult result4 = new QITestResult("TD_8_4_46 : Response of SRQ/fsk", 4);
                QITestResult result5 = new QITestResult("TD_8_4_46 : Verify FSK modulation depth", 5);
                double uovTime = 0;

                // Only the list's size is checked; every phase and message below comes from
                // qIvalidationhelper.
                if (qIvalidationhelpers.Count > 0)
                {

                    // The phase found here is only a gate; the sequence search below runs over the
                    // whole message list.
                    QIPhaseControl psqiphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 1);
                    if (psqiphase != null)
                    {
                        // Added before the loop, so it is the first subresult listed.
                        result1.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(result1);
                        List<List<QIMsg>> qimsgSequences = new List<List<QIMsg>>();
                        List<MsgType> mesgs = new List<MsgType> { MsgType._NEGO_PTx_, MsgType._SRQ_fsk_PTx_, MsgType._RP_PTx_};
                        List<MsgType> foundmesgs = new List<MsgType>();
                       
                        QIMsg srq1 = null;
                        QIMsg rp2 = null;
                        QIMsg ack4 = null;
                        // i runs 0 through 5 and selects the occurrence, so at most six sequences
                        // can be accepted.
                        for (int i = 0; i <= 5; i++)
                        {
                            List<QIMsg> qimsgseq = ObjComm.objhelper.GetQImsgSequencefromList(qIvalidationhelper.qIMsgs, mesgs, out foundmesgs, i, true);

                            // A result with fewer than three entries is passed over and changes no
                            // subresult.
                            if (qimsgseq.Count < mesgs.Count)
                            {
                            }
                            else
                            {
                                // Index 1 is taken as SRQ/fsk and the last entry as RP, following
                                // the order in mesgs.
                                srq1 = qimsgseq[1];
                                rp2 = qimsgseq.Last();

                               

                                if (srq1 != null)
                                {
                                    QIMsgElement parameterdatainSRQ1 = ObjComm.objhelper.GetQIdecodedElement(srq1.iMsgElements, MsgDecodedEnum.SRQ_DATA);
                                    QIMsgElement fskmoduledata1 = ObjComm.objhelper.GetQIdecodedElement(srq1.iMsgElements, MsgDecodedEnum.FSKModulationDepth);
                                    QIMsgElement powerratiomodedata1 = ObjComm.objhelper.GetQIdecodedElement(srq1.iMsgElements, MsgDecodedEnum.PowerRatioMode);
                                    // Each of the three SRQ elements must be present, with values
                                    // 3, 0 and 3 required, so an SRQ with power ratio mode 2 fails
                                    // result2.
                                    if (parameterdatainSRQ1 != null && parameterdatainSRQ1.DecodedVal == 3 && fskmoduledata1 != null && fskmoduledata1.DecodedVal == 0x00 && powerratiomodedata1 != null && powerratiomodedata1.DecodedVal == 0x03)
                                    {
                                        // A null RP entry skips the mode and ACK checks, leaving
                                        // result2 and result4 as they were and the sequence
                                        // uncounted.
                                        if (rp2 != null)

                                        {

                                            QIMsgElement modeindata3 = ObjComm.objhelper.GetQIdecodedElement(rp2.iMsgElements, MsgDecodedEnum.RP_MODE);
                                            // Only RP mode 0 lets the sequence go on to the ACK
                                            // check.
                                            if (modeindata3 != null && modeindata3.DecodedVal == 0x00)
                                            {
                                                // result2 passes on field values alone; the ACK only
                                                // decides whether the sequence is counted and
                                                // whether result4 passes.
                                                result2.UpdateTestResult(TestResult.PASS);


                                                // The SRQ's response is looked up in the whole
                                                // captured message list, and only a _DET_ACK_PTx_
                                                // reply is accepted.
                                                ack4 = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, srq1);
                                                if (ack4 != null && ack4.msgType == MsgType._DET_ACK_PTx_)
                                                {
                                                    // A sequence counts only once its SRQ has an ACK.
                                                    qimsgSequences.Add(qimsgseq);
                                                    result4.UpdateTestResult(TestResult.PASS);
                                                    result4.UpdateTestDesc("Response generated for SRQ/fsk packet at " + ModuleHelper.FormatTime(ack4.dStartTime, Units.MS) + " is ACK.");
                                                }

                                            }
                                            else
                                            {
                                                // A failure here can be replaced by PASS from a
                                                // later sequence, since result2 keeps only the last
                                                // verdict.
                                                result2.UpdateTestResult(TestResult.FAIL);
                                                result2.UpdateTestDesc("Tester failed to set Mode field in RP packet as 0, Verify the setup and rerun.");
                                            }
                                        }

                                    }
                                    else
                                    {
                                        result2.UpdateTestResult(TestResult.FAIL);
                                        result2.UpdateTestDesc("Tester failed to set requred fields in SRQ/fsk, Verify the setup and rerun.");
                                    }
                                }
                            }
                        }
                        // More than three accepted sequences pass.
                        if (qimsgSequences.Count > 3)
                        {
                            // For example, four accepted sequences pass result3 but, being fewer
                            // than six, still mark result5 NOT_TESTED.
                            result3.UpdateTestResult(TestResult.PASS);
                            result3.UpdateTestDesc("Tester sent sequence of messages i.e, NEGO SRQ/Fsk RP/0 for " + qimsgSequences.Count + " times.");
                        }
                        else
                        {
                            result3.UpdateTestDesc("Tester sent sequence of messages i.e, NEGO SRQ/Fsk RP/0 for " + qimsgSequences.Count + " times.");
                            result3.UpdateTestResult(TestResult.FAIL);
                        }
                        // Six accepted sequences are needed before FSK depth is left untouched.
                        if (qimsgSequences.Count > 5)
                        {
                        }
                        else
                        {
                            // result5 is given no other status in this method, so with six
                            // accepted sequences it is added as constructed.
                            result5.UpdateTestResult(TestResult.NOT_TESTED);
                            result5.UpdateTestDesc("Tester failed to send Sequence of messages i.e, NEGO SRQ/Fsk RP/0 for atleast 5 times.");
                        }

                       

                        // Each subresult is added once, after the loop, and shows the last status
                        // it was given.
                        qITest.AddTest(result2);
                        qITest.AddTest(result3);
                        qITest.AddTest(result4);
						qITest.AddTest(result5);



                    }

                    else
                    {
                        // Without a power transfer phase, result2 to result5 are never added.
                        result1.UpdateTestDesc("BSUT could not able to enter into power transfer phase ,Verify the setup and re run.");
                        result1.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(result1);
                    }


                }
                else
                {
                    // The whole case becomes NOT_TESTED, and result1 is added with no status of
                    // its own.
                    qITest.UpdateTestResult(TestResult.NOT_TESTED);
                    qITest.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                    qITest.AddTest(result1);
                }

            }
            catch (Exception er)
            {
                // Any exception ends grading here; it is logged with the test id, and the method
                // still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " --> ValidateTest()" + er);
            }
            return retVal;
        }

    }
}
