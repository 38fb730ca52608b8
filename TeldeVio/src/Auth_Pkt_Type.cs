/*
 * Gives each kind of authentication packet the controller reports an explicit value, running from
 * 0 to 16 without gaps, so a new kind needs 17 or above to stay distinct.
 */
namespace TeldeVio
{
    /// <summary>
    /// Kinds of authentication packet the controller reports (AssersionMsg.AuthPktType).
    /// </summary>
    public enum Auth_Pkt_Type
    {
        Auth_Pkt_00 = 0,
        Auth_Pkt_10 = 1,
        AUTH_REQ = 2,
        AUTH_STATUS = 3,
        AUTH_TYPE_RESPONSE = 4,
        Challenge_1 = 5,
        CHALLENGE_AUTH = 6,
        /// <summary>
        /// Differs from CHALLENGE_AUTH (6) only in letter case, but it is a separate value.
        /// </summary>
        Challenge_Auth = 7,
        Challenge_Auth_Digitalsignature = 8,
        Challenge_Response = 9,
        Control_Rsp = 10,
        Digital_Signature = 11,
        eTimeout = 12,
        FINAL_AUTH_RESP = 13,
        KeyResponse = 14,
        RESP_FINAL_AUTH = 15,
        TestSignature = 16
    }
}
