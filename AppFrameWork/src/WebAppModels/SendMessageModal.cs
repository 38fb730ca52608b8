/*
 * Holds a SOP type, a message type and SVID text; SVID defaults to "FF001".
 */
namespace AppFrameWork.WebAppModels
{
  public class SendMessageModal
  {
    public int SOPType;
    public int MessageType;
    public string SVID;
    public SendMessageModal()
    {
        SOPType = 0;
        MessageType = 0;
        SVID = "FF001";
    }
    }
}
