namespace TeldeVio
{
    /// <summary>
    /// Capabilities the transmitter under test reported (capability and identification packets),
    /// as last read by the application.
    /// </summary>
    public class GetDutCap
    {
        public string bsutName = "";
        public int majorVersion = 0;
        public int minorVersion = 0;
        public string manufacturerCode = "";
        public double guaranteedPower = 0;
        public double potentialPower = 0;
        public bool wpid = false;
        public bool AI = false;
        public bool OB = false;
        public bool dupSupport = false;
        public bool NRS = false;
        public int BufferSize = 0;
    }
}
