/*
 * Holds measurement helpers for decoded message captures: two constant lookup tables, searches
 * over message lists, and checks that pair message timestamps with Analog2 samples or averages
 * read from FWAppObj.FWHost.RTDataManager. When nothing fits, the searches return null, 0, -1 or
 * an empty list. The checks build on them: VerifyRectifiedVoltage and ValidateControlErrormsg call
 * GetQIdecodedElement to read the Rect_Voltage element of each rectifiedvoltage message. The
 * validate methods write PASS or WARNING, a description, and the packet index and timing into the
 * QITestResult they are given, and they catch and log exceptions. The two Update methods each
 * replace their table field with a freshly built dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using System.Diagnostics.Eventing.Reader;

namespace QiDataModel
{
  public partial class QI_Helper
    {
        /// <summary>
        /// Rebuilds TrasnmitterLookupTable from scratch: a new dictionary replaces the field, so
        /// anything added to the old one is lost on each call. Every row holds three values in
        /// ascending order, except the rows whose second value is -1.0. The values are stored as
        /// given and not interpreted here. Dictionary.Add throws ArgumentException on a repeated
        /// key, so each TransmitterType may appear only once. A type not listed here has no entry
        /// at all.
        /// </summary>
        public void UpdateTransmitterData()
        {
            TrasnmitterLookupTable = new Dictionary<TransmitterType, TransmitterData>();
            TrasnmitterLookupTable.Add(TransmitterType.TPP_Q081, new TransmitterData(172.0, 175.0, 178.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP_Q051, new TransmitterData(137.0, 140.0, 143.0));
            // This row and several others keep -1.0 in the second slot instead of a value between
            // the first and third, so any reader of that slot gets -1.0 for these types.
            TrasnmitterLookupTable.Add(TransmitterType.TPP2_0, new TransmitterData(102.0, -1.0, 143.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP3_0, new TransmitterData(127, -1.0, 133.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP4_0, new TransmitterData(172.0, 175.0, 178.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP4_1, new TransmitterData(170.0, 175.0, 180.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP5_0, new TransmitterData(102.0, -1.0, 143.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP6_0, new TransmitterData(120.0, -1.0, 140.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP7_0, new TransmitterData(105.0, 110.0, 115.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream_Series100, new TransmitterData(170.0, 175.0, 180.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream_Series300, new TransmitterData(170.0, 175.0, 180.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream_Series400, new TransmitterData(145.0, 146.0, 148.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream_Series500, new TransmitterData(160.0, 175.0, 180.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream_Series600, new TransmitterData(105.0, 110.0, 115.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream_Series700, new TransmitterData(132.0, 142.0, 152.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream_Series800, new TransmitterData(102.0, -1.0, 143.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream_Series900, new TransmitterData(170.0, 175.0, 180.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream_Series1100, new TransmitterData(110.0, 111.0, 116.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream_Others, new TransmitterData(102.0, -1.0, 143.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP8_0, new TransmitterData(170.0, 175.0, 180.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP9_0, new TransmitterData(88.0, 98.0, 108.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP10_0, new TransmitterData(170.0, 175.0, 180.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP11_0, new TransmitterData(115.0, 125.0, 135.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP12_0, new TransmitterData(103.0, 108.0, 113.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP13_0, new TransmitterData(140.0, 155.0, 170.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP14_0, new TransmitterData(140.0, 155.0, 170.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP15_0, new TransmitterData(170.0, 175.0, 180.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP16_0_ORTransmitter, new TransmitterData(110.0, 115.0, 120.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream_Series1200, new TransmitterData(170.0, 175.0, 180.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream21_Series1600B, new TransmitterData(145.0, 146.0, 148.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream23_Series1700B,new  TransmitterData(145.0, 146.0, 148.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream24_Series1900B,new  TransmitterData(126.1, 130.0, 133.9));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream25_Series3500B,new  TransmitterData(120.0, 130.0, 140.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream26_Series9500B, new TransmitterData(88.0,98.0,108.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream27_Series600B, new TransmitterData(105.0, 110.0, 115.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream28_Series1900B,new  TransmitterData(120.0, 125.0, 130.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream29series600c,new  TransmitterData(105.0, 110.0, 115.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream30series2000c,new  TransmitterData(120.0, 125.0, 130.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream31series1600d, new TransmitterData(145.0, 146.0, 148.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream32series1700c,new  TransmitterData(120.0, 125.0, 130.0));
            TrasnmitterLookupTable.Add(TransmitterType.Bitstream33series1700d, new TransmitterData(120.0, 125.0, 130.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP17seriesTransceiver,new  TransmitterData(105.0, 110.0, 113.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP17_0seriesMTPTransmitter,new  TransmitterData(105.0, 110.0, 113.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP18seriesTransceiver,new  TransmitterData(105.0, 110.0, 113.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP18_0seriesMTPTransmitter, new TransmitterData(105.0, 110.0, 113.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP19seriesTransceiver, new TransmitterData(94.0, 96.0, 98.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP20seriesTransceiver, new TransmitterData(125.0, 130.0, 135.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP21seriesTransceiver, new TransmitterData(110.0, 115.0, 120.0));
            TrasnmitterLookupTable.Add(TransmitterType.TPP22seriesTransceiver, new TransmitterData(110.0, 115.0, 120.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream36series1900G, new TransmitterData(170.0, 175.0, 180.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream37series2300G,new  TransmitterData(135.0, 140.0, 145.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream38series5700G, new TransmitterData(160.0, 170.0, 180.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream39series6000G, new TransmitterData(170.0, 175.0, 180.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream40series1900g, new TransmitterData(126.1, 130.0, 133.9));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream41series2300g, new TransmitterData(140.0, 145.0, 150.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream42series5700g,  new TransmitterData(170.0, 175.0, 180.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream43series6000g, new TransmitterData(170.0, 175.0, 180.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream44series1900g, new TransmitterData(120.0, 125.0, 130.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream45series2300g, new TransmitterData(155.0, 163.0, 171.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream46series1900g, new TransmitterData(120.0, 125.0, 130.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream47series2300g, new TransmitterData(108.0, 111.0, 114.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream48series5700g, new TransmitterData(108.0, 111.0, 115.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream49series6000g, new TransmitterData(112.0, 120.0, 128.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream50series1900b,new  TransmitterData(118.0, 128.0, 138.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream51series2300g, new TransmitterData(120.0, 128.0, 136.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream52series1900g,new  TransmitterData(145.5, 148.5, 150.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream53series2300g,new  TransmitterData(145.5, 148.5, 150.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream54series5700g,new  TransmitterData(142.2, 145.2, 148.2));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream55series6000g,new  TransmitterData(136.1, 139.1, 142.1));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream56series1900g, new TransmitterData(131.2, 134.2, 137.2));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream57series1900g,new  TransmitterData(129.0, 132.0, 135.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream58series2300g, new TransmitterData(123.0, 126.0, 129.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream59series5700g, new TransmitterData(116.2, 119.2, 122.2));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream60series1900b, new TransmitterData(120.0, 125.0, 130.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream61series1900b,new  TransmitterData(116.0, 128.0, 130.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream62series5700b, new TransmitterData(118.0, 128.0, 138.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream63series2300b,new  TransmitterData(120.0, 125.0, 130.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream64series2300b,new  TransmitterData(118.0, 128.0, 138.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream65series1600e,new  TransmitterData(144.0, 146.0, 148.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream66series1900b,new  TransmitterData(120.0, 125.0, 130.0));
            TrasnmitterLookupTable.Add(TransmitterType.BitStream67series1900h, new TransmitterData(110.0, 115.0, 120.0));
            // Undetermined is stored like any other key; its 100.0 to 200.0 span is the widest
            // first-to-third span in the table.
            TrasnmitterLookupTable.Add(TransmitterType.Undetermined,new  TransmitterData(100.0, 150.0, 200.0));
        }
        /// <summary>
        /// Rebuilds Qfactorelookuptable the same way, replacing the field with a new dictionary
        /// keyed by CoilType. Six coil types hold a non-zero integer: B3, C2, C4, C5, C8 and one
        /// other. Every other type, Undetermined included, is stored as 0, so those cannot be told
        /// apart by value. Add throws on a duplicate key, so each coil type can be listed once.
        /// </summary>
        public void UpdateCoilQfactor()
        {
            Qfactorelookuptable = new Dictionary<CoilType, int>();
            Qfactorelookuptable.Add(CoilType.AirCoreMediumCoreBSUT, 0);
            Qfactorelookuptable.Add(CoilType.AirCoreSmallCoreBSUT, 0);
            Qfactorelookuptable.Add(CoilType.A11, 0);
            Qfactorelookuptable.Add(CoilType.A13, 0);
            Qfactorelookuptable.Add(CoilType.B1, 0);
            Qfactorelookuptable.Add(CoilType.B3, 157);
            Qfactorelookuptable.Add(CoilType.B7, 0);
            Qfactorelookuptable.Add(CoilType.B9, 0);
            Qfactorelookuptable.Add(CoilType.Magnavox, 149);
            //Addded new coil types
            Qfactorelookuptable.Add(CoilType.Z43_2mm, 0);
            Qfactorelookuptable.Add(CoilType.Z43_4mm, 0);
            Qfactorelookuptable.Add(CoilType.Z43_6mm, 0);
            Qfactorelookuptable.Add(CoilType.C2, 164);
            Qfactorelookuptable.Add(CoilType.C4, 125);
            Qfactorelookuptable.Add(CoilType.C5, 116);
            Qfactorelookuptable.Add(CoilType.C7, 0);
            Qfactorelookuptable.Add(CoilType.C8, 121);
            Qfactorelookuptable.Add(CoilType.Undetermined, 0);
        }
        /// <summary>
        /// Picks one frequency message: a message qualifies when its category is GRLGenMsgCatogery,
        /// its type is GrlMagFrequency and its MsgDesc lacks "Fmod". With one or two matches, the
        /// first in list order is returned; with three or more, the last. For example, matches at
        /// list positions 4 and 9 give 4, while 4, 9 and 12 give 12. measuredfreqtime receives the
        /// chosen message's dStopTime. When nothing qualifies, the result is null and
        /// measuredfreqtime stays 0.
        /// </summary>
        public TeldeVio.AssersionMsg GetFrequencymsg(List<TeldeVio.AssersionMsg> imsglist, int istartindex, out double measuredfreqtime)
        {
            TeldeVio.AssersionMsg iFoundedAsserMsg = null;
            measuredfreqtime = 0;
            List<TeldeVio.AssersionMsg> foundItems = new List<TeldeVio.AssersionMsg>();
            for (int iind = 0; iind < imsglist.Count; iind++)
            {
                // Filters on each message's own iMsgInd value, not on its position in imsglist, so
                // the whole list is always scanned.
                if (imsglist[iind].iMsgInd < istartindex) {
                    
                    continue;
               
                }
                
                //apply filter for the msg Category
                if (imsglist[iind].msgCategory != MsgCategory.GRLGenMsgCatogery)
                {//msgtype =4077
                    continue;

                }
                if (imsglist[iind].msgType!=MsgType.GrlMagFrequency)
                {
                    continue;
                }
                // String.Contains is an ordinal, case-sensitive test, so a description holding
                // "fmod" in lower case still qualifies.
                if (imsglist[iind].MsgDesc.Contains("Fmod"))
                {
                    continue;
                }
                foundItems.Add(imsglist[iind]);
            }
            // The body returns on its first pass, so this loop only acts as a test that foundItems
            // is not empty.
            for (int i=0;i<foundItems.Count;i++)
            {
                if (foundItems.Count==1 || foundItems.Count==2)
                {
                    iFoundedAsserMsg = foundItems[0];
                    measuredfreqtime = foundItems[0].dStopTime;                 
                }
                else
                {
                    iFoundedAsserMsg = foundItems[foundItems.Count-1];
                    measuredfreqtime = foundItems[foundItems.Count - 1].dStopTime;
                }
                return iFoundedAsserMsg;
            }
            return iFoundedAsserMsg;
        }
        /// <summary>
        /// Returns the list position of the match numbered icount (zero-based) among messages whose
        /// category and type both equal the arguments. The first icount matches only raise the
        /// count, and the next match ends the search. Example: icount 1 with matches at positions
        /// 3, 7 and 9 counts 3 and returns 7. With fewer than icount+1 matches, the result is 0,
        /// the same value a match at position 0 gives. An icount of zero or below returns the first
        /// match.
        /// </summary>
        public int GetMsgindfromlist(List<TeldeVio.QIMsg> qIMsgs, MsgType msgType, MsgCategory msgCategory, int icount)
        {
            int imsgind = 0;
            int imsgCount = 0;
            for (int iind = 0; iind < qIMsgs.Count; iind++)
            {
                if(qIMsgs[iind].msgCategory==msgCategory)
                {

                    if (qIMsgs[iind].msgType == msgType)
                    {
                        if (imsgCount<icount)
                        {
                            imsgCount++;
                        }
                        else
                        {
                            imsgind = iind;
                            break;
                        }
                    }
                }
            }
            return imsgind;
        }
    /// <summary>
    /// Measures the time from the first Analog2 sample above half the peak after the start
    /// reference to the last sample above that level around the end of stopmsg. The start reference
    /// is Startmsg.dStartTime, or dStartheaderTime when isheaderStart is set, or dStopTime when
    /// isEndofPacket is set. The peak comes from the first window only and is reused as the
    /// threshold for the trailing window. If the first window returns no samples, the plain
    /// difference between stopmsg.dStopTime and the start reference is returned.
    /// </summary>
    public double Get50perStabletime(QIMsg Startmsg, QIMsg stopmsg,bool isheaderStart = false,bool isEndofPacket=false)
        {
            double ireturnTime = -1;
            double imsgStart = Startmsg.dStartTime;
            if (isheaderStart)
                imsgStart = Startmsg.dStartheaderTime;
            // Checked after the header flag, so isEndofPacket wins when both flags are true.
            if (isEndofPacket)//need to detect the end time of stop msg
            imsgStart = Startmsg.dStopTime;

            //Stabletime between Packet msgs. First need to find the very first sample that is greater than 50% of the maximum strength
            long ilastSmapleindex = 0;
            // The window starts 30 ms before imsgStart. The sample index below is converted as a
            // count of 10 ns clock ticks, so it adds only microseconds to imsgStart.
            List<double> srtrengths = FWAppObj.FWHost.RTDataManager.GetSamples((int)AppFrameWork.FieldSeries.Analog2, imsgStart-0.03, stopmsg.dStopTime - imsgStart);
            if (srtrengths.Count > 0)
            {
                // Half the largest sample is the threshold: for samples peaking at 8.0 it is 4.0,
                // and a sample must be strictly greater than 4.0 to end the scan.
                double itarget = srtrengths.Max() / 2;
                // Counts the leading samples at or below the threshold. If none exceeds it, as
                // when every sample is 0 and so is the threshold, the count reaches
                // srtrengths.Count.
                for (int iCount = 0; iCount < srtrengths.Count; iCount++)
                {
                    if (srtrengths[iCount] > itarget)
                        break;
                    else
                        ilastSmapleindex++;
                }


                // Despite its 90Per name, this holds the half-peak crossing time, built from the
                // converted sample count plus imsgStart.
                double iStartTime90Per = FWAppObj.FWHost.RTDataManager.GetTimeForTicks(ilastSmapleindex);
                iStartTime90Per = iStartTime90Per + imsgStart;

                //Need to detect the Time when it is getting average folling control error msg
                long ilastSmapleindex_last = 0;
                // The trailing window spans 100 ms before to 100 ms after stopmsg.dStopTime. Its
                // length does not depend on the first window.
                List<double> srtrengths_fromlast = FWAppObj.FWHost.RTDataManager.GetSamples((int)AppFrameWork.FieldSeries.Analog2, stopmsg.dStopTime - 0.1, 0.2);

                // Walks backward from the window's end, counting samples at or below the threshold
                // until it meets the last sample above it. An empty window leaves the count at 0.
                for (int iCount = srtrengths_fromlast.Count-1; iCount >=0 ; iCount--)
                {
                    if (srtrengths_fromlast[iCount] > itarget)
                        break;
                    else
                        ilastSmapleindex_last++;
                }
                double iStopTime90Per = FWAppObj.FWHost.RTDataManager.GetTimeForTicks(ilastSmapleindex_last);
                // The trailing sample count is converted the same way, so the result stays close
                // to the interval between the two messages, as when no samples are returned.
                iStopTime90Per = iStopTime90Per+stopmsg.dStopTime;

                // Math.Abs keeps this result non-negative even if the trailing crossing lands
                // before the leading one; the no-sample branch below returns the raw difference,
                // which can be negative.
                ireturnTime = Math.Abs(iStopTime90Per - iStartTime90Per);
            }
            else
                ireturnTime = stopmsg.dStopTime - imsgStart;

            return ireturnTime;


        }
        /// <summary>
        /// XORs every byte of rawdata except the last one, starting from 0. Example: 0x01, 0x02,
        /// 0x07 gives 0x01 ^ 0x02 = 0x03, with 0x07 left out. A list of zero or one byte returns
        /// 0x00, because the bound Count-1 leaves nothing to combine.
        /// </summary>
        public byte CalculateChecksum(List<byte> rawdata)
        {
            byte iCKSum=0x00,iprevCkSm=0x00;

            for (int i = 0; i < rawdata.Count-1; i++)
            {
                iCKSum = (byte)(iprevCkSm ^ rawdata[i]);
                iprevCkSm = iCKSum;
            }
            return iCKSum;
        }
        /// <summary>
        /// Linear search for the first element whose msgDecoded equals msgDecodedEnum, or null when
        /// none does. The callers in this class check for null before reading ParamValue or
        /// DecodedVal.
        /// </summary>
        public QIMsgElement GetQIdecodedElement(List<QIMsgElement> qIMsgElements,MsgDecodedEnum msgDecodedEnum)
        {
            QIMsgElement qimsgtelem = null;
            for (int iInd=0;iInd< qIMsgElements.Count;iInd++)
            {
                if (qIMsgElements[iInd].msgDecoded == msgDecodedEnum)
                {
                    qimsgtelem = qIMsgElements[iInd];
                    break;
                }
            }
            return qimsgtelem;
        }
        /// <summary>
        /// Looks for rectifiedvoltage messages starting at least time seconds after the first
        /// message in the list. For each, it averages Analog2 over 50 ms, beginning 50 ms after
        /// that message's start. The first average strictly inside desired ± tolerance is returned.
        /// Otherwise the last average taken is returned, in the same way as a match, so the caller
        /// must compare it again. -1 means no message qualified, and an empty list also gives -1.
        /// Example: with desired 5.0 and tolerance 0.1, 4.95 is returned at once, while 5.1 lets
        /// the search go on.
        /// </summary>
        public double VerifyRectifiedVoltageAtSpecificTime(List<QIMsg> qIMsgs, double time,double ddesiredRectVolt, double dtolerance = 0.1)
        {
            double irectVoltage = -1;
            for (int iInd = 0; iInd < qIMsgs.Count; iInd++)
            {
                if (qIMsgs[iInd].msgType == MsgType.rectifiedvoltage && qIMsgs[iInd].dStartTime >= qIMsgs[0].dStartTime + time)
                {
                    double imeasuredVoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AppFrameWork.FieldSeries.Analog2, qIMsgs[iInd].dStartTime + 0.05, 0.05); ;
                    if (imeasuredVoltage > ddesiredRectVolt - dtolerance && imeasuredVoltage < ddesiredRectVolt + dtolerance)
                    {
                        irectVoltage = imeasuredVoltage;
                        break;
                    }
                    else
                        irectVoltage = imeasuredVoltage; //set the measured voltage level
                }
            }
            return irectVoltage;
        }
        /// <summary>
        /// Same time-based search and 50 ms average as VerifyRectifiedVoltageAtSpecificTime, but
        /// over messages of any type. It returns the first message whose average lies strictly
        /// within tolerance, or null if none does.
        /// </summary>
        public QIMsg VerifyRectifiedVoltageAtSpecificTime_qimsg(List<QIMsg> qIMsgs, double time, double ddesiredRectVolt, double dtolerance = 0.1)
        {
            QIMsg irectVoltageMsg = null;
         double irectVoltage = -1;

            for (int iInd = 0; iInd < qIMsgs.Count; iInd++)
            {
                if ( qIMsgs[iInd].dStartTime >= qIMsgs[0].dStartTime + time)
                {
                    double imeasuredVoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AppFrameWork.FieldSeries.Analog2, qIMsgs[iInd].dStartTime + 0.05, 0.05); ;
                    if (imeasuredVoltage > ddesiredRectVolt - dtolerance && imeasuredVoltage < ddesiredRectVolt + dtolerance)
                    {
                        irectVoltageMsg = qIMsgs[iInd];
                        irectVoltage = imeasuredVoltage;
                        break;
                    }
                    else
                        irectVoltage = imeasuredVoltage; //set the measured voltage level
                }
            }
            return irectVoltageMsg;
        }
        /// <summary>
        /// Has no time offset: any rectifiedvoltage message is a candidate, but only when its
        /// Rect_Voltage value, after ConvertTwosComplementByteToInteger, lies outside -5 to 5. A
        /// value of 6 or -6 leads to a measurement, while 5 down to -5 skips the message. The
        /// result follows the same rules as the time-based variant: the first in-range average,
        /// otherwise the last average taken, otherwise -1.
        /// </summary>
        public double VerifyRectifiedVoltage(List<QIMsg> qIMsgs, double ddesiredRectVolt, double dtolerance = 0.1)
        {
            double irectVoltage = -1;
            for (int iInd = 0; iInd < qIMsgs.Count; iInd++)
            {
                if (qIMsgs[iInd].msgType == MsgType.rectifiedvoltage)
                {
                    QIMsgElement qimsgelement = GetQIdecodedElement(qIMsgs[iInd].iMsgElements, MsgDecodedEnum.Rect_Voltage);
                    if(qimsgelement!=null)
                    {
                    int icontrolError= QIHelper.ConvertTwosComplementByteToInteger((byte)qimsgelement.ParamValue);
                        if(icontrolError>5 || icontrolError<-5)
                        {
                            double imeasuredVoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AppFrameWork.FieldSeries.Analog2, qIMsgs[iInd].dStartTime + 0.05, 0.05); ;
                            if (imeasuredVoltage > ddesiredRectVolt - dtolerance && imeasuredVoltage < ddesiredRectVolt + dtolerance)
                            {
                                irectVoltage = imeasuredVoltage;
                                break;
                            }
                            else
                                irectVoltage = imeasuredVoltage; //set the measured voltage level
                        }
                    }
                }
            }
            return irectVoltage;
        }

        /// <summary>
        /// Finds the first rectifiedvoltage message from controlpacketInd onward whose converted
        /// Rect_Voltage value is 0, and checks the Analog2 voltage just before it against
        /// dRectifedVoltage. That first zero message alone decides the result: in range gives PASS
        /// and true, out of range gives WARNING and false. Later messages are not examined. If no
        /// message has a zero value, the result is a WARNING with the non-zero description. Any
        /// exception is logged and false is returned, with the test result left as far as it got.
        /// </summary>
        public bool ValidateControlErrormsg(QITestResult Qitestobj, List<QIMsg> qIMsgs, double dRectifedVoltage, int controlpacketInd = 0, double itolerancePercentage = 1,bool IsEPP=false)
        {
            bool bReturn = false;
            try
            {
                bool iretval = false;
                // The tolerance is itolerancePercentage percent of the target and never below 0.1
                // V. For example, 5 V at 1 % gives 0.05, which is raised to 0.1, while 20 V at 1 %
                // gives 0.2.
                double dtol = dRectifedVoltage * itolerancePercentage / 100;
                if(dtol<0.1)
                dtol = 0.1;//min 100mv tolerance

                //oddball case for TP448D001 need to find first valid voltage packet that rec w/o any error

                if (IsEPP)
                {
                    // For EPP, the scan start moves to the first epbstatus or epbstatus2 message,
                    // from controlpacketInd onward, whose Per_epp element has DecodedVal 2. If
                    // none is found, controlpacketInd keeps the value passed in.
                    for (int icInd = controlpacketInd; icInd < qIMsgs.Count; icInd++)
                    {
                        QIMsg msguseful = qIMsgs[icInd];
                        if (msguseful.msgType == MsgType.epbstatus || msguseful.msgType==MsgType.epbstatus2)
                        {
                            QIMsgElement qIMsgElementper =  GetQIdecodedElement(msguseful.iMsgElements, MsgDecodedEnum.Per_epp);
                            if(qIMsgElementper!=null && qIMsgElementper.DecodedVal==2) //pErm for EPP
                            {
                                controlpacketInd = icInd; //Read untill the first Full power indicator
                                break;
                            }
                            else
                            {
                                continue;
                            }

                        }
                    }

                }


                // Skips messages that are not rectifiedvoltage or have no Rect_Voltage element or
                // a non-zero value; every path through the first zero value breaks out.
                for (int i = controlpacketInd; i < qIMsgs.Count; i++)
                {
                    QIMsg qIMsgElements = qIMsgs[i];
                    if (qIMsgElements.msgType == MsgType.rectifiedvoltage)
                    {
                        QIMsgElement controlerro = GetQIdecodedElement(qIMsgElements.iMsgElements, MsgDecodedEnum.Rect_Voltage);
                        if(controlerro!=null)
                        {
                            int ictrlErrVal=QIHelper.ConvertTwosComplementByteToInteger((byte)controlerro.ParamValue);
                            if(ictrlErrVal==0)
                            {
                                // Set on the first zero value, whatever the voltage check then
                                // finds, so the fallback warning after the loop applies only when
                                // no zero value exists.
                                iretval = true;
                                //read before the ctrl err msg start
                                double imeasuredVoltage1 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AppFrameWork.FieldSeries.Analog2, qIMsgElements.dStartTime - 0.015, 0.010);
                                // The average just read spans from 15 ms to 5 ms before the
                                // message start. Both range bounds are strict, so a reading
                                // exactly at target ± dtol counts as out of range.
                                if (imeasuredVoltage1 > dRectifedVoltage - dtol && imeasuredVoltage1 < dRectifedVoltage + dtol)
                                {
                                    Qitestobj.UpdateTestResult(TestResult.PASS);
                                    Qitestobj.UpdateTestDesc("TPR Established a communciation with BSUT." +
                        "Measured regulated Voltage is " + ModuleHelper.FormatVolt(imeasuredVoltage1, Units.V) + ", measured at :" + ModuleHelper.FormatTime(qIMsgElements.dStopTime, Units.MS));
                                    ModuleHelper.Map_TestResult_Index_Timing(Qitestobj, qIMsgElements.GlobalPktIndex, qIMsgElements.dStopTime, qIMsgElements.dStopTime);
                                    bReturn = true;
                                    break;
                                }
                                else
                                {
                                    Qitestobj.UpdateTestResult(TestResult.WARNING);
                                    Qitestobj.UpdateTestDesc("TPR Control Error value of Control Error message is : " + controlerro.ParamValue.ToString() + ", TPR voltage is :" +
                                    ModuleHelper.FormatVolt(imeasuredVoltage1, Units.V) + " , desired Voltage is " + ModuleHelper.FormatVolt(dRectifedVoltage, Units.V) + ", measured at :" + ModuleHelper.FormatTime(qIMsgElements.dStopTime, Units.MS));
                                    ModuleHelper.Map_TestResult_Index_Timing(Qitestobj, qIMsgElements.GlobalPktIndex, qIMsgElements.dStopTime, qIMsgElements.dStopTime);
                                    bReturn = false;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (iretval == false)
                {
                    Qitestobj.UpdateTestResult(TestResult.WARNING);
                    Qitestobj.UpdateTestDesc("TPR Control Error value of Control Error message is non Zero");
                    bReturn = false;
                }
            }
            catch (Exception ex)
            {
                // bReturn is still false here, since true is assigned only as the last step before
                // the loop is left.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "QIHelper-> ValidateControlErrormsg()" + ex);
            }
            return bReturn;
        }
        /// <summary>
        /// Checks the gap between two messages against desiredval_sec ± tol, in seconds. By
        /// default, it measures from the end of startMsg to the start of stopMsg; with isTinterval,
        /// it measures start to start. bheaderstarttime, on by default, replaces each start time
        /// used with dStartheaderTime, while startMsg's end stays dStopTime. The gap is rounded to
        /// 4 decimals (0.1 ms) before an inclusive range check. With desired 0.005 and tol 0.00025,
        /// a gap of 0.00524 rounds to 0.0052 and passes, while 0.00526 rounds to 0.0053 and warns.
        /// </summary>
        public bool validateTimingbetweenMsgs(QITestResult Qitestobj, QIMsg startMsg, QIMsg stopMsg, double desiredval_sec, bool bheaderstarttime = true, double tol = 0.00025, bool isTinterval = false)
        {
            bool breturn = false;
            try
            {
                if (startMsg != null && stopMsg != null)
                {
                    double imsgInd_Anlysis = 0;
                    double istoptime = 0, dtime = 0;
                    if (isTinterval)
                    {
                        dtime = Math.Abs(stopMsg.dStartTime - startMsg.dStartTime);
                        imsgInd_Anlysis = startMsg.dStartTime;
                        istoptime = stopMsg.dStartTime;
                    }
                    else
                    {
                        dtime = Math.Abs(stopMsg.dStartTime - startMsg.dStopTime);
                        imsgInd_Anlysis = startMsg.dStopTime;
                        istoptime = stopMsg.dStartTime;
                    }
                    // Computed from the plain timestamps first, then recomputed from header times
                    // when bheaderstarttime is set; only the last value reaches the range check.
                    double dround = Math.Round(dtime, 4);
                    if (bheaderstarttime)
                    {
                        if (isTinterval)
                        {
                            dtime = Math.Abs(stopMsg.dStartheaderTime - startMsg.dStartheaderTime);
                            imsgInd_Anlysis = startMsg.dStartheaderTime;
                            istoptime = stopMsg.dStartheaderTime;
                        }
                        else
                        {
                            dtime = Math.Abs(stopMsg.dStartheaderTime - startMsg.dStopTime);
                            imsgInd_Anlysis = startMsg.dStopTime;
                            istoptime = stopMsg.dStartheaderTime;
                        }
                        dround = Math.Round(dtime, 4);
                    }

                    if (dround < desiredval_sec - tol || dround > desiredval_sec + tol)
                    {
                        Qitestobj.UpdateTestResult(TestResult.WARNING); ;
                    }
                    else
                    {
                        breturn = true;
                        Qitestobj.UpdateTestResult(TestResult.PASS);
                    }
                    // The description shows the unrounded gap and gives startMsg.dStartTime as the
                    // position, not necessarily the times the gap was measured between.
                    Qitestobj.UpdateTestDesc("TPR set timing in between " + startMsg.msgType.ToString() + " and " +
                         stopMsg.msgType.ToString() + " data packets is " + ModuleHelper.FormatTime(dtime, Units.MS) +
                        " at " + ModuleHelper.FormatTime(startMsg.dStartTime, Units.MS) + ", Limit: [" + ModuleHelper.FormatTime(desiredval_sec - tol, Units.MS) +
                        "~" + ModuleHelper.FormatTime(desiredval_sec + tol, Units.MS) + "]");
                    // The analysis span mapped into the result uses the same start and stop times
                    // the gap was measured between.
                    ModuleHelper.Map_TestResult_Index_Timing(Qitestobj, startMsg.GlobalPktIndex, imsgInd_Anlysis, istoptime);
                }
                else
                {
                    // A null message on either side skips the measurement and returns false with a
                    // warning.
                    Qitestobj.UpdateTestResult(TestResult.WARNING);
                    Qitestobj.UpdateTestDesc("TPR unable to send Expected messages, verify capture and re-run if required");
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "QIHelper-> validateTimingbetweenMsgs()" + ex);
            }
            return breturn;
        }
        /// <summary>
        /// Finds the occurrence numbered iOccur (zero-based) of Qimsgtype as consecutive messages,
        /// and returns those messages or an empty list. The search runs on a copy, so removing
        /// response-category messages when ignoreResponse is set leaves the caller's list
        /// unchanged. missingmsgTypes reports the pattern types that did not line up in the last
        /// window examined. Example: pattern A,B,C over A,X,A,B,C,A,B,C with iOccur 1 fails at
        /// position 0, skips the match at 2, and returns positions 5 to 7.
        /// </summary>
        public List<QIMsg> GetQImsgSequencefromList(List<QIMsg> qIMsgslist, List<MsgType> Qimsgtype, out List<MsgType> missingmsgTypes, int iOccur = 0, bool ignoreResponse = false)
        {
            List<QIMsg> foundSequence = new List<QIMsg>();
            missingmsgTypes = new List<MsgType>();
            List<QIMsg> searchMsgs = new List<QIMsg>();
            List<QIMsg> returnMsgs = new List<QIMsg>();
            try
            {
                searchMsgs.AddRange(qIMsgslist);
                if (Qimsgtype.Count > 0)
                {
                    if (ignoreResponse)
                        searchMsgs.RemoveAll(x => x.msgCategory == MsgCategory.ResponseMsgCategory);
                    int iOccurCount = 0;
                    int iSearchInd = 0;
                    while (iSearchInd < searchMsgs.Count)
                    {
                        // Each attempt refills missingmsgTypes with the whole pattern, so if the
                        // next find fails, the method ends with every pattern type listed as
                        // missing.
                        missingmsgTypes.AddRange(Qimsgtype);
                        // A candidate start must match the first pattern type. The search resumes
                        // from iSearchInd, so earlier candidates are not tried again.
                        int iStartInd = searchMsgs.FindIndex(iSearchInd, x => x.msgType == Qimsgtype[0]);
                        if (iStartInd < 0)
                            break;
                        // A list shorter than the pattern cannot hold it, and missingmsgTypes
                        // keeps the whole pattern.
                        if (searchMsgs.Count < Qimsgtype.Count)
                            break;
                        // The match starts too close to the end to hold the full sequence. Only
                        // the tail is compared, and the method returns right away. A partial tail
                        // is never returned as a result; it only updates missingmsgTypes.
                        if (searchMsgs.Count < iStartInd + Qimsgtype.Count)
                        {
                            //sequence is cut off at the end of the list
                            foundSequence = searchMsgs.GetRange(iStartInd, searchMsgs.Count - iStartInd);
                            bool bMatched = true;
                            for (int iInd = 0; iInd < foundSequence.Count; iInd++)
                            {
                                if (foundSequence[iInd].msgType == Qimsgtype[iInd])
                                    missingmsgTypes.Remove(Qimsgtype[iInd]);
                                else
                                    bMatched = false;
                            }
                            if (bMatched && foundSequence.Count == Qimsgtype.Count && iOccurCount == iOccur)
                                returnMsgs.AddRange(foundSequence);
                            // No further full sequence can fit, so the search ends here.
                            return returnMsgs;
                        }
                        // The window has exactly the pattern's length and fits in the list, since
                        // the tail case has already returned.
                        foundSequence = searchMsgs.GetRange(iStartInd, Qimsgtype.Count);
                        for (int iInd = 0; iInd < Qimsgtype.Count; iInd++)
                        {
                            // List.Remove drops one occurrence per matching position, so when a
                            // type repeats in the pattern, each of its positions must match before
                            // that type is fully gone from the list.
                            if (foundSequence[iInd].msgType == Qimsgtype[iInd])
                                missingmsgTypes.Remove(Qimsgtype[iInd]);
                        }
                        if (missingmsgTypes.Count == 0)
                        {
                            // After a full match, the search resumes past its end, so counted
                            // occurrences never overlap. Occurrences before number iOccur are
                            // counted and skipped with the missing list cleared. If the list ends
                            // right after one, the loop stops with missingmsgTypes empty and
                            // nothing returned.
                            iSearchInd = iStartInd + Qimsgtype.Count;
                            if (iOccurCount < iOccur)
                            {
                                iOccurCount++;
                                missingmsgTypes.Clear();
                                continue;
                            }
                            returnMsgs.AddRange(foundSequence);
                            break;
                        }
                        // A failed window moves the start only one place on, so the next find can
                        // choose a candidate inside the failed window.
                        iSearchInd++;
                        missingmsgTypes.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                // After logging, whatever returnMsgs holds is returned; it is filled only just
                // before the method leaves, so here it is normally empty.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "QIHelper-> GetQImsgSequencefromList()" + ex);
            }
            return returnMsgs;
        }
    }//class ends
}
