/*
 * Holds four integer settings for a C2 configuration; the constructor sets PortType to 1 and the
 * other three to 0.
 */
namespace AppFrameWork
{
  public class C2ConfigurationModel
{
    public int PortType;
    public int ControllerMode;
    public int CableType;
    public int PDSpecType;

    public C2ConfigurationModel()
    {
        PortType = 1;
        ControllerMode = 0;
        CableType = 0;
        PDSpecType = 0;
    }
    }
}
