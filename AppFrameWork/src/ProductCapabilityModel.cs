/*
 * Describes a product's capabilities as a VIF file name, an execution mode and a dictionary of
 * per-port PortModel entries, each holding port, device type, cable and label text.
 */
using System.Collections.Generic;

namespace AppFrameWork
{
    public class ProductCapabilityModel
    {
        public string VifFileName;
        public AppExecutionMode ExecutionMode;
        public int RerenderRandomNum;
        public Dictionary<string, PortModel> Ports;

        public ProductCapabilityModel()
        {
            // Holds prompt text rather than a file name until it is replaced.
            VifFileName = "Load XML VIF File";
            ExecutionMode = AppExecutionMode.InformationalMode;
            RerenderRandomNum = 0;
            // Starts with exactly two keys, PortA and PortB, each mapped to its own default
            // PortModel.
            Ports = new Dictionary<string, PortModel>
            {
                { "PortA", new PortModel() },
                { "PortB", new PortModel() }
            };
        }
    }

    public class PortModel
    {
        public string Port;
        public string DutType;
        public string CableType;
        public string PortLable;

        public PortModel()
        {
            Port = "";
            DutType = "Provider Only";
            CableType = "BRIVATRA-SPL Cable";
            PortLable = "";
        }
    }
}
