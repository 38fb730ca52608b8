namespace QiDataModel
{
    /// <summary>
    /// Holder the authentication test cases create before they validate the authentication
    /// flow; they check the flow through QI_Helper (ValidateAuthExpectedMsgs and related), so the
    /// holder itself carries no members.
    /// </summary>
    public class AuthenticationHelper
    {
    }
}
