/*
 * Writes edits from a submitted certificate model back into the encoded bytes of a stored product
 * certificate. GetUpdatedProductBytes decodes the stored raw bytes into an AuthTree. It then walks
 * a fixed sequence of certificate fields, and for each one whose decoded value differs from the
 * edited value, it encodes the new value by the field's data type and prefixes a tag-and-length
 * header. Those bytes go to SaveEditedCertificateChanges with the field's recorded offset and
 * length. The result is the tree's raw data once every field has been checked.
 */
using C3WebApp.Models;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using Newtonsoft.Json;

namespace C3WebApp.Helpers
{
    public partial class ControllerHelper
    {
        /// <summary>
        /// Takes the stored certificate and the edited model, whose ProductCertificate supplies one
        /// Value per editable field. Offsets from certificateFields are applied to a decoder built
        /// over m_RawData, so both must describe the same certificate bytes. Fields are checked in
        /// a fixed order, from the version through the first extension's value. Fields that match
        /// are not re-encoded.
        /// </summary>
        public static List<byte> GetUpdatedProductBytes(ProductCACert ProductCA, AuthCertificate certificate)
        {
            // One encoder serves every field; what EncodeGeneric produces is chosen by the
            // DataType stored with each field entry, not by which field is being edited.
            var Encode = new ConvertASN1Bytes();
            // Decoding starts at offset 0 of the stored bytes; the field offsets used below are
            // passed exactly as recorded in certificateFields.
            var dCert = new AuthASN1Decoder(ProductCA.m_RawData.ToArray(), 0);
            // The root node copies the decoder's header, payload, raw bytes and offset, and
            // IsTreeEnd takes the decoder's IsConstructed flag as it stands.
            var tree = new AuthTree()
            {
                Header = dCert.GetHeader(),
                Payload = dCert.GetPayload(),
                RawData = dCert.GetRawData(),
                pOffset = dCert.Offset,
                IsTreeEnd = dCert.IsConstructed
            };
            // The tree is filled in from the decoder before any field is compared. Every
            // SaveEditedCertificateChanges call below receives this same tree, so all edits go to
            // one tree, and the returned bytes are read from it.
            AuthASN1Decoder.UpdateAuthTree(dCert, tree);
            // Each lookup takes the first entry with the given FieldName; its DecodedData, the
            // value decoded from the stored bytes, is compared with the matching Value on the
            // edited model.
            var decodedField = ProductCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.tbsCertVersion);
            // The version and serial checks use null-conditional access, so a missing field entry
            // or a missing ProductCertificate gives null on that side of the comparison rather
            // than throwing inside the test itself.
            if (decodedField?.DecodedData != certificate.ProductCertificate?.Version.Value)
            {
                // The replacement content is encoded with the data type recorded for the original
                // field, so the edited value keeps the encoding type the field was decoded with.
                byte[] encodedBytes = Encode.EncodeGeneric(decodedField.DataType, certificate.ProductCertificate.Version.Value);
                // Only the first tag byte is kept, so the rebuilt field has a one-byte tag, then
                // the DER length (one byte below 128, long form above), then the encoded content.
                var byteList = new List<byte>(AuthASN1Decoder.EncodeHeader(decodedField.TagHeader[0], encodedBytes.Length));
                byteList.AddRange(encodedBytes);
                // The replacement passed here is the header followed by the content. The span it
                // replaces starts at the field's recorded OffSet and runs for its
                // TotalBytesLength, which measures the original field. A new value of a different
                // length therefore gives a replacement of a different size from that span.
                dCert.SaveEditedCertificateChanges(tree, decodedField.DataType, byteList.ToArray(), decodedField.OffSet, decodedField.TotalBytesLength);
            }
            // The serial number goes through the same steps as the version: find the entry,
            // compare, encode with the entry's type, prefix the header, save.
            decodedField = ProductCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.tbsCertSerialNumber);
            if (decodedField?.DecodedData != certificate.ProductCertificate?.SerialNumber.Value)
            {
                byte[] encodedBytes = Encode.EncodeGeneric(decodedField.DataType, certificate.ProductCertificate.SerialNumber.Value);
                var byteList = new List<byte>(AuthASN1Decoder.EncodeHeader(decodedField.TagHeader[0], encodedBytes.Length));
                byteList.AddRange(encodedBytes);
                dCert.SaveEditedCertificateChanges(tree, decodedField.DataType, byteList.ToArray(), decodedField.OffSet, decodedField.TotalBytesLength);
            }
            // From here on, the field entry and the edited property are read without null checks,
            // so each of these names must be present in certificateFields and each property on
            // ProductCertificate must be set.
            decodedField = ProductCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.tbsCertSignatureAlgName);
            if (decodedField.DecodedData != certificate.ProductCertificate.Signature.Value)
            {
                byte[] encodedBytes = Encode.EncodeGeneric(decodedField.DataType, certificate.ProductCertificate.Signature.Value);
                var byteList = new List<byte>(AuthASN1Decoder.EncodeHeader(decodedField.TagHeader[0], encodedBytes.Length));
                byteList.AddRange(encodedBytes);
                dCert.SaveEditedCertificateChanges(tree, decodedField.DataType, byteList.ToArray(), decodedField.OffSet, decodedField.TotalBytesLength);
            }
            // The edited Issuer value is compared with, and written to, the entry named for the
            // issuer country, at that entry's offset.
            decodedField = ProductCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.tbsCertIssuerCountryName);
            if (decodedField.DecodedData != certificate.ProductCertificate.Issuer.Value)
            {
                byte[] encodedBytes = Encode.EncodeGeneric(decodedField.DataType, certificate.ProductCertificate.Issuer.Value);
                var byteList = new List<byte>(AuthASN1Decoder.EncodeHeader(decodedField.TagHeader[0], encodedBytes.Length));
                byteList.AddRange(encodedBytes);
                dCert.SaveEditedCertificateChanges(tree, decodedField.DataType, byteList.ToArray(), decodedField.OffSet, decodedField.TotalBytesLength);
            }
            // The two validity bounds are separate fields with their own recorded offsets, handled
            // in the order NotBefore then NotAfter.
            decodedField = ProductCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.tbsCertValidityNotBeforeUTCTime);
            if (decodedField.DecodedData != certificate.ProductCertificate.ValidityNotBefore.Value)
            {
                byte[] encodedBytes = Encode.EncodeGeneric(decodedField.DataType, certificate.ProductCertificate.ValidityNotBefore.Value);
                var byteList = new List<byte>(AuthASN1Decoder.EncodeHeader(decodedField.TagHeader[0], encodedBytes.Length));
                byteList.AddRange(encodedBytes);
                dCert.SaveEditedCertificateChanges(tree, decodedField.DataType, byteList.ToArray(), decodedField.OffSet, decodedField.TotalBytesLength);
            }
            decodedField = ProductCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.tbsCertValidityNotAfterUTCTime);
            if (decodedField.DecodedData != certificate.ProductCertificate.ValidityNotAfter.Value)
            {
                byte[] encodedBytes = Encode.EncodeGeneric(decodedField.DataType, certificate.ProductCertificate.ValidityNotAfter.Value);
                var byteList = new List<byte>(AuthASN1Decoder.EncodeHeader(decodedField.TagHeader[0], encodedBytes.Length));
                byteList.AddRange(encodedBytes);
                dCert.SaveEditedCertificateChanges(tree, decodedField.DataType, byteList.ToArray(), decodedField.OffSet, decodedField.TotalBytesLength);
            }
            // SubjectAttribute1 is compared with and written to the first subject country entry,
            // with no check on that entry's Value list, unlike the next two.
            decodedField = ProductCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.tbsCertSubjectCountryName);
            if (decodedField.DecodedData != certificate.ProductCertificate.SubjectAttribute1.Value)
            {
                byte[] encodedBytes = Encode.EncodeGeneric(decodedField.DataType, certificate.ProductCertificate.SubjectAttribute1.Value);
                var byteList = new List<byte>(AuthASN1Decoder.EncodeHeader(decodedField.TagHeader[0], encodedBytes.Length));
                byteList.AddRange(encodedBytes);
                dCert.SaveEditedCertificateChanges(tree, decodedField.DataType, byteList.ToArray(), decodedField.OffSet, decodedField.TotalBytesLength);
            }
            decodedField = ProductCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.tbsCertSubjectCountryName2);
            // The second and third subject attributes are rewritten only when the stored entry's
            // Value list is non-empty. With an empty list the edited value is skipped even if it
            // differs, so such an attribute cannot be added through this method.
            if (decodedField.Value.Count > 0 && decodedField.DecodedData != certificate.ProductCertificate.SubjectAttribute2.Value)
            {
                byte[] encodedBytes = Encode.EncodeGeneric(decodedField.DataType, certificate.ProductCertificate.SubjectAttribute2.Value);
                var byteList = new List<byte>(AuthASN1Decoder.EncodeHeader(decodedField.TagHeader[0], encodedBytes.Length));
                byteList.AddRange(encodedBytes);
                dCert.SaveEditedCertificateChanges(tree, decodedField.DataType, byteList.ToArray(), decodedField.OffSet, decodedField.TotalBytesLength);
            }
            decodedField = ProductCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.tbsCertSubjectCountryName3);
            if (decodedField.Value.Count > 0 && decodedField.DecodedData != certificate.ProductCertificate.SubjectAttribute3.Value)
            {
                byte[] encodedBytes = Encode.EncodeGeneric(decodedField.DataType, certificate.ProductCertificate.SubjectAttribute3.Value);
                var byteList = new List<byte>(AuthASN1Decoder.EncodeHeader(decodedField.TagHeader[0], encodedBytes.Length));
                byteList.AddRange(encodedBytes);
                dCert.SaveEditedCertificateChanges(tree, decodedField.DataType, byteList.ToArray(), decodedField.OffSet, decodedField.TotalBytesLength);
            }
            // The public key information is handled as three independent fields, the algorithm
            // entry, a second algorithm entry and the key itself, each compared and written on its
            // own.
            decodedField = ProductCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.tbsCertSubjectPublicKeyInfoAlg);
            if (decodedField.DecodedData != certificate.ProductCertificate.SubjectPublicKeyInfoAlgorithm.Value)
            {
                byte[] encodedBytes = Encode.EncodeGeneric(decodedField.DataType, certificate.ProductCertificate.SubjectPublicKeyInfoAlgorithm.Value);
                var byteList = new List<byte>(AuthASN1Decoder.EncodeHeader(decodedField.TagHeader[0], encodedBytes.Length));
                byteList.AddRange(encodedBytes);
                dCert.SaveEditedCertificateChanges(tree, decodedField.DataType, byteList.ToArray(), decodedField.OffSet, decodedField.TotalBytesLength);
            }
            decodedField = ProductCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.tbsCertSubjectPublicKeyInfoAlg1);
            if (decodedField.DecodedData != certificate.ProductCertificate.SubjectPublicKeyInfoAlgorithm1.Value)
            {
                byte[] encodedBytes = Encode.EncodeGeneric(decodedField.DataType, certificate.ProductCertificate.SubjectPublicKeyInfoAlgorithm1.Value);
                var byteList = new List<byte>(AuthASN1Decoder.EncodeHeader(decodedField.TagHeader[0], encodedBytes.Length));
                byteList.AddRange(encodedBytes);
                dCert.SaveEditedCertificateChanges(tree, decodedField.DataType, byteList.ToArray(), decodedField.OffSet, decodedField.TotalBytesLength);
            }
            // The subject public key is re-encoded with the DataType recorded for its entry, the
            // same as every other field.
            decodedField = ProductCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.tbsCertSubjectPublicKeyInfoSubjectPublicKey);
            if (decodedField.DecodedData != certificate.ProductCertificate.SubjectPublicKeyInfoSubjectPublicKey.Value)
            {
                byte[] encodedBytes = Encode.EncodeGeneric(decodedField.DataType, certificate.ProductCertificate.SubjectPublicKeyInfoSubjectPublicKey.Value);
                var byteList = new List<byte>(AuthASN1Decoder.EncodeHeader(decodedField.TagHeader[0], encodedBytes.Length));
                byteList.AddRange(encodedBytes);
                dCert.SaveEditedCertificateChanges(tree, decodedField.DataType, byteList.ToArray(), decodedField.OffSet, decodedField.TotalBytesLength);
            }
            // The three extension entries map ExtensionID to Extensions1, ExtensionID1 to
            // Extensions1Critical, and ExtensionID1ExtnValue to Extensions1ExtnValue. No other
            // extension entries are looked up here.
            decodedField = ProductCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.tbsCertExtensionID);
            if (decodedField.DecodedData != certificate.ProductCertificate.Extensions1.Value)
            {
                byte[] encodedBytes = Encode.EncodeGeneric(decodedField.DataType, certificate.ProductCertificate.Extensions1.Value);
                var byteList = new List<byte>(AuthASN1Decoder.EncodeHeader(decodedField.TagHeader[0], encodedBytes.Length));
                byteList.AddRange(encodedBytes);
                dCert.SaveEditedCertificateChanges(tree, decodedField.DataType, byteList.ToArray(), decodedField.OffSet, decodedField.TotalBytesLength);
            }
            // The critical flag is compared and encoded through the same generic path as the other
            // fields, using its entry's recorded DataType.
            decodedField = ProductCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.tbsCertExtensionID1);
            if (decodedField.DecodedData != certificate.ProductCertificate.Extensions1Critical.Value)
            {
                byte[] encodedBytes = Encode.EncodeGeneric(decodedField.DataType, certificate.ProductCertificate.Extensions1Critical.Value);
                var byteList = new List<byte>(AuthASN1Decoder.EncodeHeader(decodedField.TagHeader[0], encodedBytes.Length));
                byteList.AddRange(encodedBytes);
                dCert.SaveEditedCertificateChanges(tree, decodedField.DataType, byteList.ToArray(), decodedField.OffSet, decodedField.TotalBytesLength);
            }
            // The extension value is the last field checked, so its save call is the last edit
            // applied to the tree before the bytes are read back.
            decodedField = ProductCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.tbsCertExtensionID1ExtnValue);
            if (decodedField.DecodedData != certificate.ProductCertificate.Extensions1ExtnValue.Value)
            {
                byte[] encodedBytes = Encode.EncodeGeneric(decodedField.DataType, certificate.ProductCertificate.Extensions1ExtnValue.Value);
                var byteList = new List<byte>(AuthASN1Decoder.EncodeHeader(decodedField.TagHeader[0], encodedBytes.Length));
                byteList.AddRange(encodedBytes);
                dCert.SaveEditedCertificateChanges(tree, decodedField.DataType, byteList.ToArray(), decodedField.OffSet, decodedField.TotalBytesLength);
            }

            // The result is read from the tree's raw data rather than from ProductCA.m_RawData,
            // and ToList gives the caller a new list.
            return tree.RawData.ToList();
        }
    }
}
