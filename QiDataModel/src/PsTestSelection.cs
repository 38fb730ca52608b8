/*
 * Holds the settings chosen for one power supply: its index, a 5 V flag, voltages, current and a
 * power-limited flag. VoltageAmp and CurrentAmp simply return Voltage and Current.
 */
namespace QiDataModel
{
    public class PsTestSelection
    {
        public int PsIndex = 0;
        public bool Is5VSupply = true;
        public double Voltage = 0;
        public double MinVoltage = 0;
        public double Current = 0;
        public bool m_PPS_PowerLimited = false;

        public double VoltageAmp { get { return Voltage; } }
        public double CurrentAmp { get { return Current; } }

        public PsTestSelection(int ind, bool is5V)
        {
            PsIndex = ind;
            Is5VSupply = is5V;
            Voltage = 0;
            Current = 0;
            MinVoltage = 0;
            m_PPS_PowerLimited = false;
        }
    }

}
