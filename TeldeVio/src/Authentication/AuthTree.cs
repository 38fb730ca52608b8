using System.Collections.Generic;

namespace TeldeVio
{
    /// <summary>
    /// One DER element of a certificate and the elements inside it, as AuthASN1Decoder.UpdateAuthTree
    /// builds it. pOffset is the element's offset in the certificate bytes. The root node's
    /// RawData holds the whole certificate, and edits saved through the decoder are written there.
    /// </summary>
    public class AuthTree
    {
        public byte[] Header;
        public byte[] Payload;
        public byte[] RawData;
        public int pOffset;
        /// <summary>As the decoder reports it: true for a constructed element.</summary>
        public bool IsTreeEnd;
        public List<AuthTree> Children = new List<AuthTree>();
    }
}
