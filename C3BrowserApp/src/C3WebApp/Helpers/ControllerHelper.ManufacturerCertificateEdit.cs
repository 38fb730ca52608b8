/*
 * Rewrites a manufacturer CA certificate from an edited web model. It first decodes the
 * certificate's raw bytes into an AuthTree, then walks a fixed sequence of fields, looking each
 * one up in certificateFields by its MsgDecodedEnum tag and comparing its stored DecodedData with
 * the matching model value. Only fields whose value differs are re-encoded with ConvertASN1Bytes
 * and written back through the same decoder into the tree, at the offset and length recorded by
 * the earlier decode. The tree's raw bytes after all writes are returned as the new certificate.
 */
using System.Collections.Generic;
using System.Linq;
using TeldeVio;

namespace C3WebApp.Helpers
{
	public partial class ControllerHelper
	{
		/// <summary>
		/// When no field differs, the result is the tree's raw data as built at the start. Every
		/// model property named below has its .Value read unconditionally, so each of those
		/// property holders must be non-null before this is called.
		/// </summary>
		public static List<byte> GetUpdatedManufacturereBytes(ManufacturerCACert manufacturerCA, C3WebApp.Models.AuthCertificate certificate)
		{
			List<byte> retVal;
			// A single converter serves every field: EncodeGeneric turns the submitted value into
			// content bytes according to the field's DataType. It produces content only, so the
			// tag and length are added separately below.
			ConvertASN1Bytes cvt = new ConvertASN1Bytes();
			AuthASN1Decoder decoder;

			// The decoder reads from offset 0 over a new array made by ToArray. That same decoder
			// instance is used for every later write, which ties it to the tree built here.
			decoder = new AuthASN1Decoder(manufacturerCA.m_RawData.ToArray(),0);
			AuthTree authTree = new AuthTree();		

			// The root node is filled by hand from the outermost element. UpdateAuthTree then
			// builds the rest of the tree from the same decoder, and every
			// SaveEditedCertificateChanges call below receives this tree.
			authTree.Header = decoder.GetHeader();
			authTree.Payload = decoder.GetPayload();
			authTree.RawData = decoder.GetRawData();
			authTree.pOffset = decoder.Offset;
			authTree.IsTreeEnd = decoder.IsConstructed;
			AuthASN1Decoder.UpdateAuthTree(decoder, authTree);

			CertificateFieldElement cert1;

			#region "Version"

			// cert1 is reused for each field in turn. Find returns the first element whose
			// FieldName matches, so if certificateFields held a tag twice, only its first
			// occurrence would be edited.
			cert1 = manufacturerCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.CertTag86);
			
            // The comparison is against the decoded value, not the bytes. A value submitted
            // unchanged therefore causes no write, and the field keeps its original encoding,
            // including its original header form.
            if (cert1.DecodedData != certificate.ManufacturerCertificate.Version.Value)
			{
				byte[] cvData;
				List<byte> dataBytes;
				cvData = cvt.EncodeGeneric(cert1.DataType, certificate.ManufacturerCertificate.Version.Value);
				// Only the first byte of the original tag header is reused, so the rebuilt field
				// is tag, DER length (short form below 128 bytes, long form above), then content,
				// and SaveEditedCertificateChanges receives the old TotalBytesLength to know how
				// many bytes it replaces.
				dataBytes = new List<byte>(AuthASN1Decoder.EncodeHeader(cert1.TagHeader[0], cvData.Length));
				dataBytes.AddRange(cvData);
				// OffSet and TotalBytesLength are passed exactly as stored by the original decode;
				// this method does not recompute them after an earlier field here has been
				// rewritten.
				decoder.SaveEditedCertificateChanges(authTree, cert1.DataType, dataBytes.ToArray(), cert1.OffSet, cert1.TotalBytesLength);
			}

			#endregion
			#region "Serial Number"

			cert1 = manufacturerCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.CertTag87);
			if (cert1.DecodedData != certificate.ManufacturerCertificate.SerialNumber.Value)
			{
				byte[] cvData;
				List<byte> dataBytes;
				cvData = cvt.EncodeGeneric(cert1.DataType, certificate.ManufacturerCertificate.SerialNumber.Value);
				// For example, a serial number whose content encodes to 9 bytes becomes the tag
				// byte, length byte 0x09, then the 9 content bytes, 11 bytes in all. These replace
				// however many bytes TotalBytesLength gives for the old field.
				dataBytes = new List<byte>(AuthASN1Decoder.EncodeHeader(cert1.TagHeader[0], cvData.Length));
				dataBytes.AddRange(cvData);
				decoder.SaveEditedCertificateChanges(authTree, cert1.DataType, dataBytes.ToArray(), cert1.OffSet, cert1.TotalBytesLength);
			}

			#endregion 
			#region "Signatures"
			cert1 = manufacturerCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.CertTag88);
			if (cert1.DecodedData != certificate.ManufacturerCertificate.Signature.Value)
			{
				byte[] cvData;
				List<byte> dataBytes;
				cvData = cvt.EncodeGeneric(cert1.DataType, certificate.ManufacturerCertificate.Signature.Value);
				// Longer content needs the long length form: 200 content bytes become the tag,
				// 0x81, 0xC8, then the 200 bytes, 203 bytes in all.
				dataBytes = new List<byte>(AuthASN1Decoder.EncodeHeader(cert1.TagHeader[0], cvData.Length));
				dataBytes.AddRange(cvData);
				decoder.SaveEditedCertificateChanges(authTree, cert1.DataType, dataBytes.ToArray(), cert1.OffSet, cert1.TotalBytesLength);
			}
			#endregion
			#region "Issuer"
			cert1 = manufacturerCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.CertTag89);
			if (cert1.DecodedData != certificate.ManufacturerCertificate.Issuer.Value)
			{
				byte[] cvData;
				List<byte> dataBytes;
				cvData = cvt.EncodeGeneric(cert1.DataType, certificate.ManufacturerCertificate.Issuer.Value);
				dataBytes = new List<byte>(AuthASN1Decoder.EncodeHeader(cert1.TagHeader[0], cvData.Length));
				dataBytes.AddRange(cvData);
				decoder.SaveEditedCertificateChanges(authTree, cert1.DataType, dataBytes.ToArray(), cert1.OffSet, cert1.TotalBytesLength);
			}
			#endregion
			#region "Validity NotBefore"
			cert1 = manufacturerCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.CertTag90);
			// NotBefore and NotAfter are separate elements with separate tags, so changing one
			// leaves the other's bytes untouched.
			if (cert1.DecodedData != certificate.ManufacturerCertificate.ValidityNotBefore.Value)
			{
				byte[] cvData;
				List<byte> dataBytes;
				cvData = cvt.EncodeGeneric(cert1.DataType, certificate.ManufacturerCertificate.ValidityNotBefore.Value);
				dataBytes = new List<byte>(AuthASN1Decoder.EncodeHeader(cert1.TagHeader[0], cvData.Length));
				dataBytes.AddRange(cvData);
				decoder.SaveEditedCertificateChanges(authTree, cert1.DataType, dataBytes.ToArray(), cert1.OffSet, cert1.TotalBytesLength);
			}

			#endregion
			#region "Validity NotAfter"
			cert1 = manufacturerCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.CertTag91);
			if (cert1.DecodedData != certificate.ManufacturerCertificate.ValidityNotAfter.Value)
			{
				byte[] cvData;
				List<byte> dataBytes;
				cvData = cvt.EncodeGeneric(cert1.DataType, certificate.ManufacturerCertificate.ValidityNotAfter.Value);
				dataBytes = new List<byte>(AuthASN1Decoder.EncodeHeader(cert1.TagHeader[0], cvData.Length));
				dataBytes.AddRange(cvData);
				decoder.SaveEditedCertificateChanges(authTree, cert1.DataType, dataBytes.ToArray(), cert1.OffSet, cert1.TotalBytesLength);
			}
			#endregion
			#region "Subject"
			// Lookup is by tag rather than by position in this method, so the Subject element is
			// found by CertTag100 even though it is handled between CertTag91 and CertTag95.
			cert1 = manufacturerCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.CertTag100);
			
			if (cert1.DecodedData != certificate.ManufacturerCertificate.Subject.Value)
			{
				byte[] cvData;
				List<byte> dataBytes;
				cvData = cvt.EncodeGeneric(cert1.DataType, certificate.ManufacturerCertificate.Subject.Value);
				dataBytes = new List<byte>(AuthASN1Decoder.EncodeHeader(cert1.TagHeader[0], cvData.Length));
				dataBytes.AddRange(cvData);
				decoder.SaveEditedCertificateChanges(authTree, cert1.DataType, dataBytes.ToArray(), cert1.OffSet, cert1.TotalBytesLength);
			}
		
			#endregion
			#region "SubjectPublicKeyInfo-Algo"
			cert1 = manufacturerCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.CertTag95);
			if (cert1.DecodedData != certificate.ManufacturerCertificate.SubjectPublicKeyInfoAlgorithm.Value)
			{
				byte[] cvData;
				List<byte> dataBytes;
				cvData = cvt.EncodeGeneric(cert1.DataType, certificate.ManufacturerCertificate.SubjectPublicKeyInfoAlgorithm.Value);
				dataBytes = new List<byte>(AuthASN1Decoder.EncodeHeader(cert1.TagHeader[0], cvData.Length));
				dataBytes.AddRange(cvData);
				decoder.SaveEditedCertificateChanges(authTree, cert1.DataType, dataBytes.ToArray(), cert1.OffSet, cert1.TotalBytesLength);
			}

			// A second element, tagged CertTag122, is compared with
			// SubjectPublicKeyInfoAlgorithm1. The two algorithm values in this region are
			// therefore checked and written independently.
			cert1 = manufacturerCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.CertTag122);
			if (cert1.DecodedData != certificate.ManufacturerCertificate.SubjectPublicKeyInfoAlgorithm1.Value)
			{
				byte[] cvData;
				List<byte> dataBytes;
				cvData = cvt.EncodeGeneric(cert1.DataType, certificate.ManufacturerCertificate.SubjectPublicKeyInfoAlgorithm1.Value);
				dataBytes = new List<byte>(AuthASN1Decoder.EncodeHeader(cert1.TagHeader[0], cvData.Length));
				dataBytes.AddRange(cvData);
				decoder.SaveEditedCertificateChanges(authTree, cert1.DataType, dataBytes.ToArray(), cert1.OffSet, cert1.TotalBytesLength);
			}
			#endregion
			#region "Subject-Public-Key"
			cert1 = manufacturerCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.CertTag96);
			if (cert1.DecodedData != certificate.ManufacturerCertificate.SubjectPublicKeyInfoSubjectPublicKey.Value)
			{
				byte[] cvData;
				List<byte> dataBytes;
				cvData = cvt.EncodeGeneric(cert1.DataType, certificate.ManufacturerCertificate.SubjectPublicKeyInfoSubjectPublicKey.Value);
				dataBytes = new List<byte>(AuthASN1Decoder.EncodeHeader(cert1.TagHeader[0], cvData.Length));
				dataBytes.AddRange(cvData);
				decoder.SaveEditedCertificateChanges(authTree, cert1.DataType, dataBytes.ToArray(), cert1.OffSet, cert1.TotalBytesLength);
			}
			#endregion
			#region "Extensions-1"
			// The first extension is split into four independent pieces: the extension itself
			// (CertTag97), its critical flag, its CA value and its path-length value. Each gets
			// its own lookup and write, so editing one does not re-encode the others.
			cert1 = manufacturerCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.CertTag97);
			if (cert1.DecodedData != certificate.ManufacturerCertificate.Extensions1.Value)
			{
				byte[] cvData;
				List<byte> dataBytes;
				cvData = cvt.EncodeGeneric(cert1.DataType, certificate.ManufacturerCertificate.Extensions1.Value);
				dataBytes = new List<byte>(AuthASN1Decoder.EncodeHeader(cert1.TagHeader[0], cvData.Length));
				dataBytes.AddRange(cvData);
				decoder.SaveEditedCertificateChanges(authTree, cert1.DataType, dataBytes.ToArray(), cert1.OffSet, cert1.TotalBytesLength);
			}
			#endregion
			#region "Extensions-1 Critical"

			cert1 = manufacturerCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.CertTag98);
			if (cert1.DecodedData != certificate.ManufacturerCertificate.Extensions1Critical.Value)
			{
				byte[] cvData;
				List<byte> dataBytes;
				cvData = cvt.EncodeGeneric(cert1.DataType, certificate.ManufacturerCertificate.Extensions1Critical.Value);
				dataBytes = new List<byte>(AuthASN1Decoder.EncodeHeader(cert1.TagHeader[0], cvData.Length));
				dataBytes.AddRange(cvData);
				decoder.SaveEditedCertificateChanges(authTree, cert1.DataType, dataBytes.ToArray(), cert1.OffSet, cert1.TotalBytesLength);
			}
			#endregion
			#region "Extensions-1 CA"
			cert1 = manufacturerCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.CertTag101);
			if (cert1.DecodedData != certificate.ManufacturerCertificate.Extensions1ExtnValueCA.Value)
			{
				byte[] cvData;
				List<byte> dataBytes;
				cvData = cvt.EncodeGeneric(cert1.DataType, certificate.ManufacturerCertificate.Extensions1ExtnValueCA.Value);
				dataBytes = new List<byte>(AuthASN1Decoder.EncodeHeader(cert1.TagHeader[0], cvData.Length));
				dataBytes.AddRange(cvData);
				decoder.SaveEditedCertificateChanges(authTree, cert1.DataType, dataBytes.ToArray(), cert1.OffSet, cert1.TotalBytesLength);
			}
			#endregion
			#region "Extensions-1 Path-Len Constraint"
			cert1 = manufacturerCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.CertTag102);
			if (cert1.DecodedData != certificate.ManufacturerCertificate.Extensions1ExtnValuePathLenConstraint.Value)
			{
				byte[] cvData;
				List<byte> dataBytes;
				cvData = cvt.EncodeGeneric(cert1.DataType, certificate.ManufacturerCertificate.Extensions1ExtnValuePathLenConstraint.Value);
				dataBytes = new List<byte>(AuthASN1Decoder.EncodeHeader(cert1.TagHeader[0], cvData.Length));
				dataBytes.AddRange(cvData);
				decoder.SaveEditedCertificateChanges(authTree, cert1.DataType, dataBytes.ToArray(), cert1.OffSet, cert1.TotalBytesLength);
			}
			#endregion
			#region "Extensions-2 "
			// The second extension follows the same pattern with CertTag103 to CertTag105. Its
			// value is the last field checked before the result is read.
			cert1 = manufacturerCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.CertTag103);
			if (cert1.DecodedData != certificate.ManufacturerCertificate.Extensions2.Value)
			{
				byte[] cvData;
				List<byte> dataBytes;
				cvData = cvt.EncodeGeneric(cert1.DataType, certificate.ManufacturerCertificate.Extensions2.Value);
				dataBytes = new List<byte>(AuthASN1Decoder.EncodeHeader(cert1.TagHeader[0], cvData.Length));
				dataBytes.AddRange(cvData);
				decoder.SaveEditedCertificateChanges(authTree, cert1.DataType, dataBytes.ToArray(), cert1.OffSet, cert1.TotalBytesLength);
			}
			#endregion
			#region "Extensions-2-Critical"
			cert1 = manufacturerCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.CertTag104);
			if (cert1.DecodedData != certificate.ManufacturerCertificate.Extensions2Critical.Value)
			{
				byte[] cvData;
				List<byte> dataBytes;
				cvData = cvt.EncodeGeneric(cert1.DataType, certificate.ManufacturerCertificate.Extensions2Critical.Value);
				dataBytes = new List<byte>(AuthASN1Decoder.EncodeHeader(cert1.TagHeader[0], cvData.Length));
				dataBytes.AddRange(cvData);
				decoder.SaveEditedCertificateChanges(authTree, cert1.DataType, dataBytes.ToArray(), cert1.OffSet, cert1.TotalBytesLength);
			}
			#endregion
			#region "Extensions-2 Ext-Value"
			cert1 = manufacturerCA.certificateFields.Find(s => s.FieldName == MsgDecodedEnum.CertTag105);
			if (cert1.DecodedData != certificate.ManufacturerCertificate.Extensions2ExtnValue.Value)
			{
				byte[] cvData;
				List<byte> dataBytes;
				cvData = cvt.EncodeGeneric(cert1.DataType, certificate.ManufacturerCertificate.Extensions2ExtnValue.Value);
				dataBytes = new List<byte>(AuthASN1Decoder.EncodeHeader(cert1.TagHeader[0], cvData.Length));
				dataBytes.AddRange(cvData);
				decoder.SaveEditedCertificateChanges(authTree, cert1.DataType, dataBytes.ToArray(), cert1.OffSet, cert1.TotalBytesLength);
			}
			#endregion

			// The result comes from authTree.RawData, so edits reach the caller only through what
			// SaveEditedCertificateChanges leaves in the tree. This method assigns nothing back to
			// manufacturerCA or its m_RawData.
			retVal = authTree.RawData.ToList<byte>();

			return retVal;
		}
	}
}
