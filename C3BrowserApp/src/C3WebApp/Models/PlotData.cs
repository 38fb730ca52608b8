/*
 * Holds plotted points per channel number. The second constructor keeps the caller's dictionary
 * itself, so later changes to it show here.
 */
using PelvoTec.DataPoints;
using System.Collections.Generic;

namespace C3WebApp.Models
{
    public class PlotData
    {

        public Dictionary<int, List<BasePoint>> ChannelPoints;

        public PlotData()
        {
            ChannelPoints = new Dictionary<int, List<BasePoint>>();
        }

        public PlotData(Dictionary<int, List<BasePoint>> channelPoints)
        {
            ChannelPoints = channelPoints;
        }
    }
}
