/*
 * Helpers on QI_Helper that check a captured phase's message list for a request the tester sent
 * and judge the device's reply. Each Validate method scans qIPhase.qIMsgs in order for a matching
 * request, asks GetQImessageResponse for the message that answers it, and then writes a PASS, FAIL
 * or NORESULT result, a description and usually the packet index and timing into the given
 * test-result object. The Get*Msgs methods use the same search but return the request and, when
 * found, its response as a list, which ValidateNegotiationresponsetime then times. The shared
 * icount argument skips the first icount matching requests, so icount = 1 selects the second
 * occurrence. The Validate methods return a flag that stays false on every path, so callers read
 * the outcome from the test-result object.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Linq;
using System.Collections.Generic;


namespace QiDataModel
{
    public partial class QI_Helper
    {
        /// <summary>
        /// Walks forward from qIMsg's position in qIMsgs, found by matching iMsgInd, and skips
        /// repeats of the request until it reaches a different message, which is returned only if
        /// its msgCategory is ResponseType_2; otherwise the result is null. With msgDecodedEnum
        /// None, a following message counts as a repeat when it has the same msgType and every
        /// element's ParamValue equals the previous message's. With a decoded field, it counts as a
        /// repeat when it has the same msgType and that field's DecodedVal equals the request's.
        /// Example: [SR a, SR a, X] starting at 0 skips index 1 and returns X if X is
        /// ResponseType_2.
        /// </summary>
        public QIMsg GetQImessageResponse(List<QIMsg> qIMsgs, QIMsg qIMsg, MsgDecodedEnum msgDecodedEnum= MsgDecodedEnum.None)
        {
            QIMsg retmsg = null;

            // The request's decoded element is computed once, and every later message is compared
            // against this value rather than against its immediate predecessor.
            QIMsgElement reqdecodedValue = GetQIdecodedElement(qIMsg.iMsgElements, msgDecodedEnum);
            // The position of the request in the list is located by its iMsgInd, so the caller
            // must pass a message that is in qIMsgs.
            int iindex = qIMsgs.FindIndex(x => x.iMsgInd == qIMsg.iMsgInd);
            int i = iindex;
            // The loop stops one short of the end because each pass inspects i+1. A request that
            // is the last message therefore yields null.
            while (i < qIMsgs.Count - 1)
            {
                if (msgDecodedEnum == MsgDecodedEnum.None)
                {
                    // A message of the same type may be a retransmission of the request. It is
                    // skipped only when it matches the previous message element for element.
                    if(qIMsgs[i+1].msgType == qIMsgs[i].msgType)
                    {
                        if(qIMsgs[i+1].iMsgElements.Count == qIMsgs[i].iMsgElements.Count)
                        {
                            // Despite its name, this flag turns true when some ParamValue differs.
                            // A same-type message with different content ends the search with no
                            // response.
                            bool same = false;
                            for(int k =0; k < qIMsgs[i+1].iMsgElements.Count ;k++)
                            {

                                if(qIMsgs[i + 1].iMsgElements[k].ParamValue != qIMsgs[i].iMsgElements[k].ParamValue)
                                {
                                    same = true;
                                    break;
                                }
                            }

                            // A differing same-type message means the request changed, so the
                            // search stops and null is returned.
                            if(same)
                            {
                                break;
                            }
                        }
                        else
                        {
                            // A same-type message with a different element count is not treated as
                            // a repeat, so the search also ends here.
                            break;
                        }
                    }
                    else if (qIMsgs[i + 1].msgCategory == MsgCategory.ResponseType_2)
                    {
                        // The first message of another type is accepted only as a ResponseType_2
                        // message. Any other category leaves retmsg null.
                        retmsg = qIMsgs[i + 1];
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    // In decoded mode, the next message's value for the chosen field is compared
                    // with the request's own value. If both lookups return null, the
                    // null-conditional comparison treats them as equal.
                    QIMsgElement decodeDValue = GetQIdecodedElement(qIMsgs[i + 1].iMsgElements, msgDecodedEnum);
                    // A same-type message carrying the same field value is a repeat of the
                    // request, and the empty branch lets i advance past it.
                    if (qIMsgs[i + 1].msgType == qIMsgs[i].msgType
                    && decodeDValue?.DecodedVal == reqdecodedValue?.DecodedVal)
                    {

                    }
                    else
                    {
                        // This branch is reached both for a message of another type and for a
                        // same-type message with a different field value. Either one is returned
                        // when it is ResponseType_2.
                        if (qIMsgs[i + 1].msgCategory == MsgCategory.ResponseType_2)
                        {
                            retmsg = qIMsgs[i + 1];
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
               
                i++;
            }

            return retmsg;
        }



        /// <summary>
        /// Confirms that the tester applied the startload resistance and, when stopload is
        /// positive, also the stopload resistance. Results are written into qITest, and the
        /// start-load message is returned, or null if none was found.
        /// </summary>
        public AssersionMsg ValidateLoad(QITestResult qITest, List<iMsg> QiPktData, double startload, double stopload = -1, CoilType coil = CoilType.A11)
        {
            AssersionMsg retVal = null;
            // Both loads are looked up in RESISTANCE mode. The timing recorded on qITest is taken
            // from the start-load message only.
            AssersionMsg startloadmsg = GetloadMessage(QiPktData, startload, EloadMode.RESISTANCE);
            if (startloadmsg != null)
            {
                retVal = startloadmsg;
                qITest.UpdateTestResult(TestResult.PASS);
                ModuleHelper.Map_TestResult_Index_Timing(qITest, startloadmsg.GlobalPktIndex, startloadmsg.dStartTime, startloadmsg.dStopTime);
                qITest.UpdateTestDesc("Tester sent " + startload.ToString() + " Ohms, at " + ModuleHelper.FormatTime(startloadmsg.dStartTime), -1);
                // The default of -1 skips the second check, and a stopload of 0 skips it as well.
                // When the stop load is missing, FAIL is recorded after the earlier PASS.
                if (stopload > 0)
                {
                    AssersionMsg stopload_msg = GetloadMessage(QiPktData, stopload, EloadMode.RESISTANCE);
                    if (stopload_msg != null)
                    {
                        qITest.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        qITest.UpdateTestResult(TestResult.FAIL);
                        qITest.UpdateTestDesc("Tester failed to send " + stopload.ToString() + " Ohms", -1);
                    }

                }
                else
                {
                }
            }
            else
            {
                // Without a start-load message, the stop load is never checked, and the method
                // records FAIL and returns null.
                qITest.UpdateTestResult(TestResult.FAIL);
                qITest.UpdateTestDesc("Tester failed to send " + startload.ToString() + " Ohms", -1);
            }

            return retVal;
        }


        /// <summary>
        /// Finds a GeneralRequest whose RequestedField1 equals iRequestField and checks that the
        /// response has type expectedresp. IsGPValidate adds a check that compares two power fields
        /// of a UserDefined response. Nothing is recorded when qIPhase is null.
        /// </summary>
        public bool ValidateGeneralRequest(QIPhaseControl qIPhase, QITestResult testobj, MsgType expectedresp, int iRequestField, int icount = 0, bool IsGPValidate = false)
        {
            bool retVal = false;
            int iFailCounter = 0;
            if (qIPhase != null)
            {
                QIMsg retmsg = null;
                QIMsg requestmsg = null;
                // A GeneralRequest is considered only if its response, found here first, is
                // SignalStrength, UserDefined or Empty. Requests with any other response, or with
                // none, are passed over.
                for (int i = 0; i < qIPhase.qIMsgs.Count; i++)
                {
                    if (qIPhase.qIMsgs[i].msgType == MsgType.GeneralRequest)
                    {
                        retmsg = GetQImessageResponse(qIPhase.qIMsgs, qIPhase.qIMsgs[i]);
                        // The three branches below are identical apart from the Empty branch,
                        // which has no continue. Since no code follows in the loop body, that
                        // branch behaves the same way.
                        if (retmsg?.msgType == MsgType.SignalStrength)
                        {
                            QIMsgElement BitsReq = GetQIdecodedElement(qIPhase.qIMsgs[i].iMsgElements, MsgDecodedEnum.RequestedField1);
                            if (BitsReq != null)
                            {
                                if (BitsReq.ParamValue == iRequestField)
                                {
                                    requestmsg = qIPhase.qIMsgs[i];
                                    if (i + 1 < qIPhase.qIMsgs.Count)
                                    {
                                        // The first icount matching requests are skipped.
                                        // requestmsg is still set before the counter check, so if
                                        // the loop ends without a break, the last matching request
                                        // is used.
                                        if (iFailCounter < icount)
                                        {
                                            iFailCounter++;
                                            continue;
                                        }
                                        else
                                        {
                                            retmsg = GetQImessageResponse(qIPhase.qIMsgs, requestmsg, MsgDecodedEnum.None);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else if (retmsg?.msgType == MsgType.UserDefined)
                        {
                            // Same selection as the SignalStrength branch, applied to requests
                            // whose response is UserDefined.
                            QIMsgElement BitsReq = GetQIdecodedElement(qIPhase.qIMsgs[i].iMsgElements, MsgDecodedEnum.RequestedField1);
                            if (BitsReq != null)
                            {
                                if (BitsReq.ParamValue == iRequestField)
                                {
                                    requestmsg = qIPhase.qIMsgs[i];
                                    if (i + 1 < qIPhase.qIMsgs.Count)
                                    {
                                        if (iFailCounter < icount)
                                        {
                                            iFailCounter++;
                                            continue;
                                        }
                                        else
                                        {
                                            retmsg = GetQImessageResponse(qIPhase.qIMsgs, requestmsg, MsgDecodedEnum.None);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else if (retmsg?.msgType == MsgType.Empty)
                        {
                            // Same selection for requests whose response is Empty.
                            QIMsgElement BitsReq = GetQIdecodedElement(qIPhase.qIMsgs[i].iMsgElements, MsgDecodedEnum.RequestedField1);
                            if (BitsReq != null)
                            {
                                if (BitsReq.ParamValue == iRequestField)
                                {
                                    requestmsg = qIPhase.qIMsgs[i];
                                    if (i + 1 < qIPhase.qIMsgs.Count)
                                    {
                                        if (iFailCounter < icount)
                                        {
                                            // Without a continue, this path simply falls to the
                                            // end of the loop body, so it matches the other
                                            // branches.
                                            iFailCounter++;
                                        }
                                        else
                                        {
                                            retmsg = GetQImessageResponse(qIPhase.qIMsgs, requestmsg, MsgDecodedEnum.None);
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                    }
                }

                // The response is looked up again here so that it also exists when the loop ended
                // without a break. Example: icount = 2 with only one matching request still
                // evaluates that request.
                if (requestmsg != null)
                {
                    // This search uses element-for-element repeat detection (None) rather than a
                    // decoded field.
                    retmsg = GetQImessageResponse(qIPhase.qIMsgs, requestmsg, MsgDecodedEnum.None);
                    if (retmsg != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(testobj, retmsg.GlobalPktIndex, retmsg.dStartTime, retmsg.dStopTime);
                        if (retmsg.msgType == expectedresp)
                        {
                            testobj.UpdateTestResult(TestResult.PASS);
                            testobj.UpdateTestDesc("Received expected message, Sent message : " + requestmsg.msgType.ToString() + " at " + ModuleHelper.FormatTime(requestmsg.dStartTime) + ", received message : " + expectedresp.ToString(), -1);
                        }
                        else
                        {
                            testobj.UpdateTestResult(TestResult.FAIL);
                            testobj.UpdateTestDesc("Received un-expected message for " + requestmsg.msgType.ToString() + " at " + ModuleHelper.FormatTime(requestmsg.dStartTime) + ", received response is " + retmsg.msgType.ToString() + " not matches with Expected Response as per spec: " + expectedresp.ToString(), -1);
                        }
                        // The power check runs only for a UserDefined response and adds a second
                        // result after the type comparison above.
                        if (retmsg.msgType == MsgType.UserDefined && IsGPValidate)
                        {
                            // GPL receives the potential power field and PPL the guaranteed power
                            // field. The code reads both as non-null.
                            QIMsgElement GPL = GetQIdecodedElement(retmsg.iMsgElements, MsgDecodedEnum.PotentailPowerDelivery);
                            QIMsgElement PPL = GetQIdecodedElement(retmsg.iMsgElements, MsgDecodedEnum.GuaranteedPowerDelivery);
                            // Both raw values are halved before they are compared and reported in
                            // W. Example: potential 30 and guaranteed 20 give 15 W >= 10 W, which
                            // records PASS. Equal values also pass.
                            if (GPL.ParamValue / 2 >= PPL.ParamValue / 2)
                            {
                                testobj.UpdateTestResult(TestResult.PASS);
                                testobj.UpdateTestDesc("Potential Power Value : " + (GPL.ParamValue / 2).ToString() + " W, greater than Guaranteed power value: " + (PPL.ParamValue / 2).ToString() + "W");
                            }
                            else
                            {
                                testobj.UpdateTestResult(TestResult.FAIL);
                                testobj.UpdateTestDesc("Potential Power Value : " + (GPL.ParamValue / 2).ToString() + " W, lesser than Guaranteed power value: " + (PPL.ParamValue / 2).ToString() + "W");
                            }
                        }

                    }
                    else
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(testobj, requestmsg.GlobalPktIndex, requestmsg.dStartTime, requestmsg.dStopTime);
                        testobj.UpdateTestResult(TestResult.FAIL);
                        testobj.UpdateTestDesc("BSUT could not sent the response for " + requestmsg.msgType.ToString() + " message at " + ModuleHelper.FormatTime(requestmsg.dStartTime), -1);
                    }

                }
                else
                {
                    // No GeneralRequest with a qualifying response and the requested field was
                    // found in the phase.
                    testobj.UpdateTestResult(TestResult.FAIL);
                    testobj.UpdateTestDesc("Tester could not initiate General Request message with " + iRequestField.ToString(), -1);
                }

            }

            // The outcome is carried by testobj, and this flag is returned unchanged as false.
            return retVal;
        }

        /// <summary>
        /// Finds a SpecificRequest whose requestField equals iRequestVal and checks that its
        /// response type is in expectedresps. isnorespPass decides whether a missing response
        /// counts as PASS.
        /// </summary>
        public bool ValidateSpecificRequest(QIPhaseControl qIPhase, QITestResult testobj, List<MsgType> expectedresps, MsgDecodedEnum requestField, int iRequestVal,  bool isnorespPass =false,  int icount = 0)
        {
            bool retVal = false;
            int iFailCounter = 0;
            if (qIPhase != null)
            {
                QIMsg retmsg = null;
                QIMsg requestmsg = null;
                for (int i = 0; i < qIPhase.qIMsgs.Count; i++)
                {
                    if (qIPhase.qIMsgs[i].msgType == MsgType.SpecificRequest)
                    {
                        // In a run of back-to-back SpecificRequests with the same value, every one
                        // but the last is skipped. Example: [SR 5, SR 5, resp] skips index 0 and
                        // takes index 1, which is adjacent to the response.
                        if (i+1 < qIPhase.qIMsgs.Count)
                        {
                            if(qIPhase.qIMsgs[i + 1].msgType == MsgType.SpecificRequest)
                            {
                                QIMsgElement tmp = GetQIdecodedElement(qIPhase.qIMsgs[i + 1].iMsgElements, requestField);
                                if (tmp != null && tmp.ParamValue == iRequestVal)
                                {
                                    continue;
                                }
                            }
                        }

                        // Each remaining SpecificRequest is matched on the decoded requestField
                        // against iRequestVal.
                        QIMsgElement BitsReq = GetQIdecodedElement(qIPhase.qIMsgs[i].iMsgElements, requestField);
                        if (BitsReq != null)
                        {
                            if (BitsReq.ParamValue == iRequestVal)
                            {
                                requestmsg = qIPhase.qIMsgs[i];
                                if (i + 1 < qIPhase.qIMsgs.Count)
                                {
                                    // The first icount matches are skipped. Unlike
                                    // ValidateGeneralRequest, no lookup happens after the loop, so
                                    // if it ends without a break, retmsg stays null and the
                                    // no-response branch runs.
                                    if (iFailCounter < icount)
                                    {
                                        iFailCounter++;
                                        continue;
                                    }
                                    else
                                    {
                                        // The response search skips repeats by comparing the
                                        // decoded requestField, not every element.
                                        retmsg = GetQImessageResponse(qIPhase.qIMsgs, requestmsg, requestField);
                                        break;
                                    }
                                }
                            }
                        }
                    }


                }

                if (requestmsg != null)
                {
                    // Timing is mapped only when a response exists. The no-response branches leave
                    // the index and timing untouched.
                    if (retmsg != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(testobj, retmsg.GlobalPktIndex, retmsg.dStartTime, retmsg.dStopTime);
                        if (expectedresps.Contains(retmsg.msgType))
                        {
                            testobj.UpdateTestResult(TestResult.PASS);
                            testobj.UpdateTestDesc("Received expected message, Sent message : " + requestmsg.msgType.ToString() + " at " + ModuleHelper.FormatTime(requestmsg.dStartTime) + ", received Response is : " + retmsg.msgType.ToString());
                        }
                        else
                        {
                            // An empty expectedresps list turns any received response into PASS,
                            // using the no-response wording.
                            if (expectedresps.Count == 0)
                            {
                                testobj.UpdateTestResult(TestResult.PASS);
                                testobj.UpdateTestDesc("No Response for Sent message : " + requestmsg.msgType.ToString() + " at " + ModuleHelper.FormatTime(requestmsg.dStartTime));
                            }
                            else
                            {
                                testobj.UpdateTestResult(TestResult.FAIL);
                                testobj.UpdateTestDesc("Received un-expected message for " + requestmsg.msgType.ToString() + " at " + ModuleHelper.FormatTime(requestmsg.dStartTime) + ", received response is " + retmsg.msgType.ToString() + " not matches with Expected Response as per spec: " + string.Join(" or ", expectedresps), -1);

                            }
                        }
                            

                    }
                    else
                    {
                        // Both outcomes carry the same description, and only the recorded result
                        // differs.
                        if (!isnorespPass)
                        {
                            testobj.UpdateTestResult(TestResult.FAIL);
                            testobj.UpdateTestDesc("BSUT could not sent the response for " + requestmsg.msgType.ToString() + " message at " + ModuleHelper.FormatTime(requestmsg.dStartTime), -1);
                        }
                        else
                        {
                            testobj.UpdateTestResult(TestResult.PASS);
                            testobj.UpdateTestDesc("BSUT could not sent the response for " + requestmsg.msgType.ToString() + " message at " + ModuleHelper.FormatTime(requestmsg.dStartTime), -1);
                        }
                    }


                }
                else
                {
                    testobj.UpdateTestResult(TestResult.FAIL);
                    testobj.UpdateTestDesc("Tester could not initiate Specific Request message with " + requestField.ToString(), -1);
                }

            }

            return retVal;
        }

        /// <summary>
        /// Checks the response to an FODStatus message. When imode and irefQualityFactor are both
        /// given, the message must carry that ReportedFODValue and ReferenceQualityFactor, and
        /// icount skips earlier matches. Otherwise the first FODStatus that has both elements is
        /// taken.
        /// </summary>
        public bool ValidateFODStatus(QIPhaseControl qIPhase, QITestResult testobj, List<MsgType> expectedresps, bool isnoResponsePASS,int imode=-1, int irefQualityFactor=-1, int icount = 0)
        {
            bool retVal = false;
            int iFailCounter = 0;
            if (qIPhase != null)
            {
                QIMsg retmsg = null;
                QIMsg requestmsg = null;
                for (int i = 0; i < qIPhase.qIMsgs.Count; i++)
                {
                    if (qIPhase.qIMsgs[i].msgType == MsgType.FODStatus)
                    {
                        QIMsgElement BitsReq = GetQIdecodedElement(qIPhase.qIMsgs[i].iMsgElements, MsgDecodedEnum.ReportedFODValue);
                        QIMsgElement BitsReq1 = GetQIdecodedElement(qIPhase.qIMsgs[i].iMsgElements, MsgDecodedEnum.ReferenceQualityFactor);
                        if (BitsReq != null && BitsReq1 != null)
                        {
                            // If either value is left at -1, the else branch picks the first
                            // FODStatus that has both elements, without comparing values.
                            if (imode != -1 && irefQualityFactor != -1)
                            {
                                if (BitsReq.ParamValue == imode && BitsReq1.ParamValue == irefQualityFactor)
                                {
                                    requestmsg = qIPhase.qIMsgs[i];
                                    if (i + 1 < qIPhase.qIMsgs.Count)
                                    {
                                        if (iFailCounter < icount)
                                        {
                                            iFailCounter++;
                                            continue;
                                        }
                                        else
                                        {
                                            retmsg = GetQImessageResponse(qIPhase.qIMsgs, qIPhase.qIMsgs[i], MsgDecodedEnum.None);
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // In this mode icount is ignored, and the first qualifying
                                // FODStatus is used even when it is the last message, in which
                                // case no response can follow.
                                requestmsg = qIPhase.qIMsgs[i];
                                retmsg = GetQImessageResponse(qIPhase.qIMsgs, requestmsg, MsgDecodedEnum.None);
                                break;
                            }
                        }
                    }

                }

                if (requestmsg != null)
                {
                    if (retmsg != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(testobj, retmsg.GlobalPktIndex, retmsg.dStartTime, retmsg.dStopTime);
                        if (expectedresps.Contains(retmsg.msgType))
                        {
                            testobj.UpdateTestResult(TestResult.PASS);
                            testobj.UpdateTestDesc("Received expected message, Sent message : " + requestmsg.msgType.ToString() + " at " + ModuleHelper.FormatTime(requestmsg.dStartTime) + ", received message : " + retmsg.msgType.ToString());
                        }
                        else
                        {
                            testobj.UpdateTestResult(TestResult.FAIL);
                            testobj.UpdateTestDesc("Received un-expected message for " + requestmsg.msgType.ToString() + " at " + ModuleHelper.FormatTime(requestmsg.dStartTime) + ", received response is " + retmsg.msgType.ToString() + " not matches with Expected Response as per spec: " + string.Join(" or ", expectedresps), -1);
                        }
                            

                    }
                    else
                    {
                        // Only the failing path maps the request's index and timing. A PASS here
                        // records no description.
                        if(!isnoResponsePASS)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(testobj, requestmsg.GlobalPktIndex, requestmsg.dStartTime, requestmsg.dStopTime);
                            testobj.UpdateTestResult(TestResult.FAIL);
                            testobj.UpdateTestDesc("BSUT could not sent the response for " + requestmsg.msgType.ToString() + " message at " + ModuleHelper.FormatTime(requestmsg.dStartTime), -1);
                        }
                        else
                        {
                            testobj.UpdateTestResult(TestResult.PASS);
                        }
                    }


                }
                else
                {
                    // The description depends on whether both filters were left at -1. A partial
                    // filter falls through to the value-specific text.
                    if (imode == -1 && irefQualityFactor == -1)
                    {
                        testobj.UpdateTestResult(TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester could not initiate FOD packet", -1);
                    }
                    else
                    {
                        testobj.UpdateTestResult(TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester could not initiate FOD message with " + imode.ToString() + " Reference Quality factor is: " + irefQualityFactor.ToString(), -1);
                    }
                }

            }

            return retVal;
        }

        /// <summary>
        /// A lighter FODStatus check with a single expected type. It takes the first FODStatus and
        /// reports a mismatch, or a missing response that is not allowed, as NORESULT rather than
        /// FAIL. No index or timing is mapped.
        /// </summary>
        public bool ValidateFODStatus(QIPhaseControl qIPhase, QITestResult testobj, MsgType expectedresps, bool isnoResponsePASS)
        {
            bool retVal = false;
            int iFailCounter = 0;
            if (qIPhase != null)
            {
                QIMsg retmsg = null;
                QIMsg requestmsg = null;
                // The loop stops before the last message, so an FODStatus that ends the list is
                // never chosen.
                for (int i = 0; i < qIPhase.qIMsgs.Count-1; i++)
                {
                    if (qIPhase.qIMsgs[i].msgType == MsgType.FODStatus)
                    {
                        requestmsg = qIPhase.qIMsgs[i];
                        retmsg = GetQImessageResponse(qIPhase.qIMsgs, qIPhase.qIMsgs[i], MsgDecodedEnum.None);
                        break;

                    }

                }

                if (requestmsg != null)
                {
                    if (retmsg != null)
                    {
                        if (expectedresps == retmsg.msgType)
                        {
                            testobj.UpdateTestResult(TestResult.PASS);
                            testobj.UpdateTestDesc("Received expected message, Sent message : " + requestmsg.msgType.ToString() + ", received message : " + retmsg.msgType.ToString());
                        }
                        else
                        {
                            // string.Join with a single enum argument yields just that type's
                            // name.
                            testobj.UpdateTestResult(TestResult.NORESULT);
                            testobj.UpdateTestDesc("Received un-expected message for " + requestmsg.msgType.ToString() + ", received response is " + retmsg.msgType.ToString() + " not matches with Expected Response as per spec: " + string.Join(" or ", expectedresps));
                        }
                            

                    }
                    else
                    {
                        if (!isnoResponsePASS)
                        {
                            testobj.UpdateTestResult(TestResult.NORESULT);
                            testobj.UpdateTestDesc("BSUT could not sent the response for " + requestmsg.msgType.ToString() + " message");
                        }
                        else
                        {
                            testobj.UpdateTestResult(TestResult.PASS);
                            testobj.UpdateTestDesc("BSUT could not sent the response for " + requestmsg.msgType.ToString() + " message");
                        }
                    }


                }
                else
                {
                    testobj.UpdateTestResult(TestResult.FAIL);
                    testobj.UpdateTestDesc("Tester could not initiate FOD message ", -1);
                }

            }

            return retVal;
        }

        /// <summary>
        /// Returns true when qIMsg's ReportedFODValue equals imode. The element must be present.
        /// </summary>
        public bool VerifyRPP(QIMsg qIMsg, int imode)
        {
            bool retval = false;
            QIMsgElement BitsReq = GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.ReportedFODValue);
            if(BitsReq.ParamValue == imode)
                retval = true;
            return retval;
        }

        /// <summary>
        /// Finds the request by message type iRequestField instead of by a decoded field, skips the
        /// first icount occurrences, and checks that the reply type equals expectedresp.
        /// </summary>
        public bool ValidateWPID(QIPhaseControl qIPhase, QITestResult testobj, MsgType expectedresp, MsgType iRequestField, int icount = 0)
        {
            bool retVal = false;
            int iFailCounter = 0;
            if (qIPhase != null)
            {
                QIMsg retmsg = null;
                QIMsg requestmsg = null;
                for (int i = 0; i < qIPhase.qIMsgs.Count; i++)
                {
                    // requestmsg tracks the latest occurrence. If the loop ends without a break,
                    // retmsg stays null and the method reports a missing response for that
                    // occurrence.
                    if (qIPhase.qIMsgs[i].msgType == iRequestField)
                    {
                        requestmsg = qIPhase.qIMsgs[i];
                        if (i + 1 < qIPhase.qIMsgs.Count)
                        {
                            if (iFailCounter < icount)
                            {
                                iFailCounter++;
                                continue;
                            }
                            else
                            {
                                retmsg = GetQImessageResponse(qIPhase.qIMsgs, qIPhase.qIMsgs[i], MsgDecodedEnum.None);
                                break;
                            }
                        }
                    }


                }

                if (requestmsg != null)
                {
                    // The response timing is mapped when a response exists. Otherwise the
                    // request's own index and timing are mapped before FAIL is recorded.
                    if (retmsg != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(testobj, retmsg.GlobalPktIndex, retmsg.dStartTime, retmsg.dStopTime);
                        if (retmsg.msgType == expectedresp)
                        {
                            testobj.UpdateTestResult(TestResult.PASS);
                            testobj.UpdateTestDesc("Received expected message, Sent message : " + requestmsg.msgType.ToString() + ", received message : " + expectedresp.ToString(), -1);
                        }
                        else
                        {
                            testobj.UpdateTestResult(TestResult.FAIL);
                            testobj.UpdateTestDesc("Received un-expected message for " + requestmsg.msgType.ToString() + ", received response is " + retmsg.msgType.ToString() + " not matches with Expected Response as per spec: " + expectedresp.ToString(), -1);
                        }
                            

                    }
                    else
                    {
                        // Without a response, the result points at the request packet so that the
                        // failure can be located.
                        ModuleHelper.Map_TestResult_Index_Timing(testobj, requestmsg.GlobalPktIndex, requestmsg.dStartTime, requestmsg.dStopTime);
                        testobj.UpdateTestResult(TestResult.FAIL);
                        testobj.UpdateTestDesc("BSUT could not sent the response for " + requestmsg.msgType.ToString() + " message", -1);

                    }


                }
                else
                {
                    testobj.UpdateTestResult(TestResult.FAIL);
                    testobj.UpdateTestDesc("Tester could not initiate General Request message with " + iRequestField.ToString(), -1);

                }

            }

            return retVal;
        }

        /// <summary>
        /// Returns the chosen GeneralRequest whose RequestedField1 equals iRequestField, followed
        /// by its response if one is found. Unlike ValidateGeneralRequest, this does not filter
        /// requests by their response type.
        /// </summary>
        public List<QIMsg> GetGeneralRequestmsgs(QIPhaseControl qIPhase, int iRequestField, int icount = 0)
        {
            List<QIMsg> qimessages = new List<QIMsg>();
            int iFailCounter = 0;
            if (qIPhase != null)
            {
                for (int i = 0; i < qIPhase.qIMsgs.Count; i++)
                {
                    
                        if (qIPhase.qIMsgs[i].msgType == MsgType.GeneralRequest)
                        {
                            QIMsgElement BitsReq = GetQIdecodedElement(qIPhase.qIMsgs[i].iMsgElements, MsgDecodedEnum.RequestedField1);
                            if (BitsReq != null)
                            {
                                if (BitsReq.ParamValue == iRequestField)
                                {
                                    // Skipped earlier requests are removed again, so the list
                                    // holds only the chosen request and, when found, its
                                    // response.
                                    qimessages.Add(qIPhase.qIMsgs[i]);
                                    if (i + 1 < qIPhase.qIMsgs.Count)
                                    {
                                        // Example: icount = 1 with matches at indices 2 and 5 of
                                        // 10 messages. Index 2 is added and cleared, and index 5
                                        // is kept with its response. If the counter is never used
                                        // up, the list ends empty, except when a match is the
                                        // final message, which stays alone in the list.
                                        if (iFailCounter < icount)
                                        {
                                            qimessages.Clear();
                                            iFailCounter++;
                                        }
                                        else
                                        {
                                            QIMsg retmsg = GetQImessageResponse(qIPhase.qIMsgs, qIPhase.qIMsgs[i]);
                                            if (retmsg != null)
                                                qimessages.Add(retmsg);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    
                }
            }

            return qimessages;
        }

        /// <summary>
        /// Same pattern for a SpecificRequest whose requestField equals iRequestVal, returning the
        /// request and optionally its response.
        /// </summary>
        public List<QIMsg> GetSpecificRequestMsgs(QIPhaseControl qIPhase, MsgDecodedEnum requestField, int iRequestVal, int icount = 0)
        {
            List<QIMsg> qimessages = new List<QIMsg>();
            int iFailCounter = 0;
            if (qIPhase != null)
            {
                for (int i = 0; i < qIPhase.qIMsgs.Count; i++)
                {
                    
                        if (qIPhase.qIMsgs[i].msgType == MsgType.SpecificRequest)
                        {
                            QIMsgElement BitsReq = GetQIdecodedElement(qIPhase.qIMsgs[i].iMsgElements, requestField);
                            if (BitsReq != null)
                            {
                                if (BitsReq.ParamValue == iRequestVal)
                                {
                                    qimessages.Add(qIPhase.qIMsgs[i]);
                                    if (i + 1 < qIPhase.qIMsgs.Count)
                                    {
                                        if (iFailCounter < icount)
                                        {
                                            qimessages.Clear();
                                            iFailCounter++;
                                        }
                                        else
                                        {
                                            // Unlike ValidateSpecificRequest, repeats are skipped
                                            // only when all element values match (None), and
                                            // adjacent same-value requests are not collapsed
                                            // beforehand.
                                            QIMsg retmsg = GetQImessageResponse(qIPhase.qIMsgs, qIPhase.qIMsgs[i], MsgDecodedEnum.None);
                                            if (retmsg != null)
                                                qimessages.Add(retmsg);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    
                }
            }

            return qimessages;
        }

        /// <summary>
        /// Same pattern for an FODStatus whose ReportedFODValue and ReferenceQualityFactor both
        /// match. There is no -1 wildcard here, so both values must be real.
        /// </summary>
        public List<QIMsg> GetFODStatustMsgs(QIPhaseControl qIPhase, int imode, int irefQualityFactor, int icount = 0)
        {
            List<QIMsg> qimessages = new List<QIMsg>();
            int iFailCounter = 0;
            if (qIPhase != null)
            {
                for (int i = 0; i < qIPhase.qIMsgs.Count; i++)
                {
                    
                        if (qIPhase.qIMsgs[i].msgType == MsgType.FODStatus)
                        {
                            QIMsgElement BitsReq = GetQIdecodedElement(qIPhase.qIMsgs[i].iMsgElements, MsgDecodedEnum.ReportedFODValue);
                            QIMsgElement BitsReq1 = GetQIdecodedElement(qIPhase.qIMsgs[i].iMsgElements, MsgDecodedEnum.ReferenceQualityFactor);
                            if (BitsReq != null && BitsReq1 != null)
                            {
                                // A message missing either element is never selected.
                                if (BitsReq.ParamValue == imode && BitsReq1.ParamValue == irefQualityFactor)
                                {
                                    qimessages.Add(qIPhase.qIMsgs[i]);
                                    if (i + 1 < qIPhase.qIMsgs.Count)
                                    {
                                        if (iFailCounter < icount)
                                        {
                                            qimessages.Clear();
                                            iFailCounter++;
                                        }
                                        else
                                        {
                                            QIMsg retmsg = GetQImessageResponse(qIPhase.qIMsgs, qIPhase.qIMsgs[i], MsgDecodedEnum.None);
                                            if (retmsg != null)
                                                qimessages.Add(retmsg);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    
                }
            }

            return qimessages;
        }

        /// <summary>
        /// Times the gap between a request and its response, expecting a list shaped like the
        /// output of the Get*Msgs methods: request at index 0 and response at index 1. Entries
        /// beyond the first two are ignored.
        /// </summary>
        public bool ValidateNegotiationresponsetime(List<QIMsg> qIMsgs, QITestResult qITestResult, double dTimeMin, double dtimemax)
        {
            bool retVal = false;
            if (qIMsgs.Count > 1)
            {
                
                // The gap runs from the end of the request to the start of the response, and the
                // absolute value keeps it non-negative. Example: a stop of 1.000 and a start of
                // 1.012 give 0.012.
                double stimeDiff = Math.Abs(qIMsgs[1].dStartTime - qIMsgs[0].dStopTime);

                // Both bounds are inclusive. A gap outside them is recorded as NORESULT, not FAIL.
                if (stimeDiff < dTimeMin || stimeDiff > dtimemax)
                    qITestResult.UpdateTestResult(TestResult.NORESULT);
                else
                    qITestResult.UpdateTestResult(TestResult.PASS);

               
                qITestResult.UpdateTestDesc("TPR set timing in between " + qIMsgs[0].msgType.ToString() + " and " + qIMsgs[1].msgType.ToString() + " message type is" + ModuleHelper.FormatTime(stimeDiff)+ ", Limit: [" + ModuleHelper.FormatTime(dTimeMin) + "~" + ModuleHelper.FormatTime(dtimemax) + "]", -1);
                // The recorded span runs from the request's stop to the response's start, matching
                // the measured gap.
                ModuleHelper.Map_TestResult_Index_Timing(qITestResult, qIMsgs[0].GlobalPktIndex, qIMsgs[0].dStopTime, qIMsgs[1].dStartTime);
            }
            else if (qIMsgs.Count > 0)
            {
                // A single entry means a request was found but no response was found.
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc("BSUT not responded for " + qIMsgs[0].msgType.ToString(), -1);
                ModuleHelper.Map_TestResult_Index_Timing(qITestResult, qIMsgs[0].GlobalPktIndex, qIMsgs[0].dStartTime, qIMsgs[0].dStopTime);
            }
            else
            {
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc("Tester Could not initiate message", -1);
            }

            return retVal;
        }
    }
}
