/*
 * Lists the kinds of authentication message with fixed numeric values, so a kind stored or sent as
 * a number always maps back to the same member.
 */
namespace TeldeVio
{
    /// <summary>
    /// Kinds of authentication message (AuthMsg.AuthMsgType). D1, D3, D11 and D13 name the
    /// digests, certificate, challenge and challenge-auth messages.
    /// </summary>
    public enum AuthenticationMsgType
    {
        AUTH_FINAL_PKT_0xF3 = 0,
        AUTH_FINAL_RSP_PKT_0xF4 = 1,
        AUTH_KEY_REQ_PKT_0xF1 = 2,
        AUTH_KEY_RSP_PKT_0xF2 = 3,
        AUTHENTICATION = 4,
        AuthReq = 5,
        AuthResp = 6,
        Cert = 7,
        CERTIFICATE = 8,
        Certificate = 9,
        CERTIFICATE_CHAIN = 10,
        CertificateMsg = 11,
        CERTIFICATES = 12,
        CERTIFICATES_RSP = 13,
        /// <summary>
        /// Members that differ only in letter case, such as CHALLENGE and Challenge, are separate
        /// values, so each compares equal only to itself.
        /// </summary>
        CHALLENGE = 14,
        Challenge = 15,
        CHALLENGE_AUTH = 16,
        Challenge_Auth = 17,
        /// <summary>
        /// The numbering skips 18 to 21, so casting any of those numbers to this type gives a value
        /// with no name.
        /// </summary>
        DIGEST = 22,
        DIGESTS = 23,
        FINAL_AUTH_REQ = 24,
        FINAL_AUTH_RESP = 25,
        GET_CERTIFICATE = 26,
        GET_Certificate = 27,
        Get_Certificate = 28,
        GET_DIGEST = 29,
        Get_Digest = 30,
        GET_DIGESTS = 31,
        KEY_REQ = 32,
        KEY_RESP = 33,
        KeyResponse = 34,
        KeyRspPkt1 = 35,
        PermisionToState = 36,
        PRODCERT = 37,
        ProximityKeyResponse = 38,
        Pti_Authentication_msg = 39,
        PtxReply_Data_Cert = 40,
        REQ_FINAL_AUTH = 41,
        REQ_KEY = 42,
        RESP_FINAL_AUTH = 43,
        RESP_KEY = 44,
        RespChipSignature = 45,
        SELECT_CERTIFICATE_CHAIN = 46,
        SELECTED_SLOTS = 47,
        SendDigest = 48,
        Auth_Pkt_00 = 49
    }
}
