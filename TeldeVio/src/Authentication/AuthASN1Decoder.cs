using System;
using System.Collections.Generic;
using System.Linq;

namespace TeldeVio
{
    /// <summary>
    /// Reads one DER element (tag, length, content) at an offset of a byte buffer, as the Qi
    /// authentication certificates (X.509, DER) are encoded. Tags are one byte (low tag numbers);
    /// lengths are short or long form. Content of an OCTET STRING or BIT STRING that is itself
    /// DER (extension values, for example) is decoded as the element's children.
    /// </summary>
    public class AuthASN1Decoder
    {
        private readonly byte[] m_Data;
        // Edits saved so far: offset in the unedited bytes and the certificate's change of size.
        private readonly List<KeyValuePair<int, int>> m_Edits = new List<KeyValuePair<int, int>>();

        public int Offset { get; private set; }
        public byte Tag { get; private set; }
        public int HeaderLength { get; private set; }
        public int PayloadLength { get; private set; }
        public int TotalLength { get { return HeaderLength + PayloadLength; } }
        public bool IsConstructed { get { return (Tag & 0x20) != 0; } }

        /// <summary>
        /// Reads the element starting at iOffset. A truncated or malformed header, or content
        /// running past the end of the buffer, throws FormatException.
        /// </summary>
        public AuthASN1Decoder(byte[] iData, int iOffset)
        {
            m_Data = iData;
            Offset = iOffset;
            if (iOffset < 0 || iOffset + 2 > iData.Length)
                throw new FormatException("ASN.1: no element at offset " + iOffset);
            Tag = iData[iOffset];
            if ((Tag & 0x1F) == 0x1F)
                throw new FormatException("ASN.1: multi-byte tag at offset " + iOffset);
            int lenByte = iData[iOffset + 1];
            int length;
            int header = 2;
            if (lenByte < 0x80)
                length = lenByte;
            else
            {
                int count = lenByte & 0x7F;
                if (count == 0 || count > 3 || iOffset + 2 + count > iData.Length)
                    throw new FormatException("ASN.1: bad length at offset " + iOffset);
                length = 0;
                for (int i = 0; i < count; i++)
                    length = (length << 8) | iData[iOffset + 2 + i];
                header += count;
            }
            if (iOffset + header + length > iData.Length)
                throw new FormatException("ASN.1: element at offset " + iOffset + " runs past the end of the data");
            HeaderLength = header;
            PayloadLength = length;
        }

        public byte[] GetHeader()
        {
            return m_Data.Skip(Offset).Take(HeaderLength).ToArray();
        }

        public byte[] GetPayload()
        {
            return m_Data.Skip(Offset + HeaderLength).Take(PayloadLength).ToArray();
        }

        public byte[] GetRawData()
        {
            return m_Data.Skip(Offset).Take(TotalLength).ToArray();
        }

        /// <summary>
        /// The elements inside this one: those of a constructed element, or the DER content of
        /// an OCTET STRING (or of a BIT STRING after its unused-bits byte) when all of it decodes.
        /// An element without such content has none.
        /// </summary>
        public List<AuthASN1Decoder> GetChildren()
        {
            int start = Offset + HeaderLength;
            if (IsConstructed)
                return ReadSequence(m_Data, start, PayloadLength) ?? new List<AuthASN1Decoder>();
            if (Tag == (byte)ASN1DataType.OCTET_STRING)
                return ReadSequence(m_Data, start, PayloadLength) ?? new List<AuthASN1Decoder>();
            if (Tag == (byte)ASN1DataType.BIT_STRING && PayloadLength > 1 && m_Data[start] == 0)
                return ReadSequence(m_Data, start + 1, PayloadLength - 1) ?? new List<AuthASN1Decoder>();
            return new List<AuthASN1Decoder>();
        }

        // The elements that exactly fill iLength bytes from iStart, or null when they do not.
        private static List<AuthASN1Decoder> ReadSequence(byte[] iData, int iStart, int iLength)
        {
            var list = new List<AuthASN1Decoder>();
            int pos = iStart;
            int end = iStart + iLength;
            try
            {
                while (pos < end)
                {
                    var child = new AuthASN1Decoder(iData, pos);
                    if (pos + child.TotalLength > end)
                        return null;
                    list.Add(child);
                    pos += child.TotalLength;
                }
            }
            catch (FormatException)
            {
                return null;
            }
            return list.Count > 0 ? list : null;
        }

        /// <summary>
        /// Fills the tree's children (and theirs) from the decoder's element.
        /// </summary>
        public static void UpdateAuthTree(AuthASN1Decoder decoder, AuthTree tree)
        {
            tree.Children.Clear();
            foreach (var child in decoder.GetChildren())
            {
                var node = new AuthTree()
                {
                    Header = child.GetHeader(),
                    Payload = child.GetPayload(),
                    RawData = child.GetRawData(),
                    pOffset = child.Offset,
                    IsTreeEnd = child.IsConstructed
                };
                tree.Children.Add(node);
                UpdateAuthTree(child, node);
            }
        }

        /// <summary>
        /// Replaces the element that started at iOffset (iOldTotalLength bytes, header included)
        /// in the unedited certificate by iNewElement (a whole element, header included), sets
        /// the lengths of every element around it to match, and rebuilds the tree from the result.
        /// Offsets of the unedited certificate stay valid for later calls: the size changes of
        /// earlier edits before an offset (the element's and its enclosing length headers') are
        /// added to it. iDataType is the field's type; the new bytes already carry it.
        /// </summary>
        public void SaveEditedCertificateChanges(AuthTree tree, ASN1DataType iDataType, byte[] iNewElement, int iOffset, int iOldTotalLength)
        {
            int shift = m_Edits.Where(e => e.Key < iOffset).Sum(e => e.Value);
            int current = iOffset + shift - tree.pOffset;
            byte[] edited = Replace(tree.RawData, current, iOldTotalLength, iNewElement);
            m_Edits.Add(new KeyValuePair<int, int>(iOffset, edited.Length - tree.RawData.Length));

            var root = new AuthASN1Decoder(edited, 0);
            tree.Header = root.GetHeader();
            tree.Payload = root.GetPayload();
            tree.RawData = edited;
            UpdateAuthTree(root, tree);
            // Children are numbered from the tree's own start again.
            ShiftOffsets(tree, tree.pOffset);
        }

        private static void ShiftOffsets(AuthTree node, int iBy)
        {
            foreach (var child in node.Children)
            {
                child.pOffset += iBy;
                ShiftOffsets(child, iBy);
            }
        }

        // iElement is one whole element; iTarget is relative to its first byte.
        private static byte[] Replace(byte[] iElement, int iTarget, int iOldLength, byte[] iNew)
        {
            if (iTarget == 0 && iOldLength == iElement.Length)
                return iNew;
            var dec = new AuthASN1Decoder(iElement, 0);
            int contentStart = dec.HeaderLength;
            bool bitString = !dec.IsConstructed && dec.Tag == (byte)ASN1DataType.BIT_STRING;
            foreach (var child in dec.GetChildren())
            {
                if (iTarget >= child.Offset && iTarget + iOldLength <= child.Offset + child.TotalLength)
                {
                    byte[] newChild = Replace(child.GetRawData(), iTarget - child.Offset, iOldLength, iNew);
                    var content = new List<byte>();
                    content.AddRange(iElement.Skip(contentStart).Take(child.Offset - contentStart));
                    content.AddRange(newChild);
                    content.AddRange(iElement.Skip(child.Offset + child.TotalLength).Take(dec.TotalLength - child.Offset - child.TotalLength));
                    var result = new List<byte>(EncodeHeader(dec.Tag, content.Count));
                    result.AddRange(content);
                    return result.ToArray();
                }
            }
            throw new ArgumentException("ASN.1: no element of " + iOldLength + " bytes at offset " + iTarget + (bitString ? " (bit string)" : ""));
        }

        /// <summary>Tag and DER length (short form below 128, long form above).</summary>
        public static byte[] EncodeHeader(byte iTag, int iLength)
        {
            var header = new List<byte> { iTag };
            if (iLength < 0x80)
                header.Add((byte)iLength);
            else
            {
                var len = new List<byte>();
                for (int v = iLength; v > 0; v >>= 8)
                    len.Insert(0, (byte)(v & 0xFF));
                header.Add((byte)(0x80 | len.Count));
                header.AddRange(len);
            }
            return header.ToArray();
        }
    }
}
