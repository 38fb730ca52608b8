/*
 * Turns captured packet data into a plain object for the web client, converting tick counts to
 * times through the host's data manager. One constructor takes a single packet. The other takes an
 * authentication packet and turns each of its contained packets into a subpacket, giving a tree
 * two levels deep.
 */
using System.Collections.Generic;
using AppFrameWork;
using System.Linq;

namespace C3WebApp.Models
{
	public class CClinePacket
	{
		public string Description;
		public HeaderElement Header_Payload;
		public int Index;
		public bool IsTesterPkt;
		public string PktType;

		public double StartTime;

		public double StopTime;
		public bool IsFWTestermessage;
		public string Value;
		public string PrevPktDif;
		public string NextpktDif;
		public List<CClinePacket> Subpackets;
		/// <summary>
		/// A default instance has empty strings, a new header and an empty subpacket list, so no
		/// field is null.
		/// </summary>
		public CClinePacket()
		{
			Index = 0;
			StartTime = 0;
			StopTime = 0;
			IsTesterPkt = false;
			PktType = "";
			Description = "";
			Header_Payload = new HeaderElement();
			IsFWTestermessage = false;
			Value = "";
			PrevPktDif = "";
			NextpktDif = "";
			Subpackets = new List<CClinePacket>();
		}

		public CClinePacket(QIPktData pktfullData)
		{
			Index = pktfullData.Index;
			StartTime = (FWAppObj.FWHost.RTDataManager.GetTimeForTicks(pktfullData.StartTick));
			StopTime = (FWAppObj.FWHost.RTDataManager.GetTimeForTicks(pktfullData.StopTick));
			IsTesterPkt = pktfullData.IsTesterPkt;
			PktType = pktfullData.PktType;
			Description = pktfullData.Description;
			Header_Payload = pktfullData.Header_Payload;
			IsFWTestermessage = pktfullData.IsFWassertionMsg;
			Value = pktfullData.Strvalue;
			Subpackets = new List<CClinePacket>();
			// Stored as "index,time" with the time multiplied by 1000, so neighbour 7 at 0.0025
			// gives "7,2.5".
			PrevPktDif = pktfullData.PrevQImsgDif.index + "," + (FWAppObj.FWHost.RTDataManager.GetTimeForTicks(pktfullData.PrevQImsgDif.TimeDifference) * 1000.0);
			NextpktDif = pktfullData.NextQImsgDif.index + "," + (FWAppObj.FWHost.RTDataManager.GetTimeForTicks(pktfullData.NextQImsgDif.TimeDifference) * 1000.0);
		}
		public CClinePacket(AuthenticationPacket pktfullData)
		{
			Index = pktfullData.Index;
			StartTime = (FWAppObj.FWHost.RTDataManager.GetTimeForTicks(pktfullData.startTick));
			StopTime = (FWAppObj.FWHost.RTDataManager.GetTimeForTicks(pktfullData.stopTick));
			IsTesterPkt = pktfullData.IsTesterPkt;
			PktType = pktfullData.Authmsgtye;
			Description = pktfullData.msgDesc;
			Header_Payload = pktfullData.Header_Payload;
			// These are not taken from the authentication packet: they are always false and empty
			// here.
			IsFWTestermessage = false;
			Value = "";
			PrevPktDif = pktfullData.m_PrevQImsgDif.index + "," + (FWAppObj.FWHost.RTDataManager.GetTimeForTicks(pktfullData.m_PrevQImsgDif.TimeDifference) * 1000.0);
			NextpktDif = pktfullData.m_NextQImsgDif.index + "," + (FWAppObj.FWHost.RTDataManager.GetTimeForTicks(pktfullData.m_NextQImsgDif.TimeDifference) * 1000.0);
			Subpackets = new List<CClinePacket>();
			// Each contained packet goes through the single-packet constructor, so subpackets have
			// no subpackets of their own.
			Subpackets = pktfullData.qIPkts.Select(pkt => new CClinePacket(pkt)).ToList();
		}
	}
}
