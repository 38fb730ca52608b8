using System.Collections.Generic;
using TelroTra;

namespace C3WebApp.Models
{
    /// <summary>
    /// The temperatures read from the ThermoMux in one poll, one entry per channel.
    /// </summary>
    public class TemperatureValue
    {
        public List<ChannelValue> Tvalues = new List<ChannelValue>();
    }

    /// <summary>
    /// One ThermoMux channel and the temperature read on it (degrees Celsius).
    /// </summary>
    public class ChannelValue
    {
        public ThermoMuxChannel Chnl;
        public float ChnlVal;
    }

    /// <summary>
    /// The two temperatures of a poll by meaning: Channel1 ambient, Channel2 coil.
    /// </summary>
    public class Channels
    {
        public float Channel1;
        public float Channel2;
    }
}
