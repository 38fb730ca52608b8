/*
 * Holds the fields used to build a request message: supply and PDO indexes, capability and USB
 * flags, and current and power values.
 */
namespace AppFrameWork.WebAppModels
{
  public class RequestMessageModal
  {
    public int SupplyIndex;
    public int PDOIndex;
    public bool CapsMismatchFlag;
    public bool UsbSupport;
    public bool UnchunckedSupply;
    public bool USBCable;
    public bool GiveBackFlag;
    public bool CapabilityMismatch;
    public bool USBCommunicationsCableMismatch;
    public bool USBSuspend;
    public bool UnchunckedExtendMessageSupport;
    public int OperatingCurrent;
    public int MaximumCurrent;
    public int MinimumCurrent;
    public int OperatingPower;
    public int MaximumPower;
    public int MinimumPower;
    /// <summary>
    /// Every flag starts false and both indexes start at 0, while all six current and power values
    /// start at 1 rather than 0.
    /// </summary>
    public RequestMessageModal()
    {
        SupplyIndex = 0;
        PDOIndex = 0;
        CapsMismatchFlag = false;
        UsbSupport = false;
        UnchunckedSupply = false;
        USBCable = false;
        GiveBackFlag = false;
        CapabilityMismatch = false;
        USBCommunicationsCableMismatch = false;
        USBSuspend = false;
        UnchunckedExtendMessageSupport = false;
        OperatingCurrent = 1;
        MaximumCurrent = 1;
        MinimumCurrent = 1;
        OperatingPower = 1;
        MaximumPower = 1;
        MinimumPower = 1;
    }

    }
}
