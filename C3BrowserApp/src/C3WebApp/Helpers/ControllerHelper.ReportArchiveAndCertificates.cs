/*
 * Gathers test artifacts into a new timestamped folder under the application's Report directory,
 * thins the shared waveform buffer into min/max pairs for plotting, and turns a decoded
 * certificate chain into display models or back into a length-prefixed byte string. Both archiving
 * methods overwrite ModuleHelper.DirTempreport, copy log, trace and debug files, and end by
 * calling DeletePacketLogFile, swallowing any exception on the way. GetDisplaySeries reads only
 * the static TekScopewfmFIle buffer and sample rate, so those must be loaded before it is called.
 * The certificate mappers share one pattern: a non-empty raw byte list means each field is looked
 * up by its decoded enum name, otherwise only an error message is filled in.
 */
using System;
using C3WebApp.Models;
using System.Collections.Generic;
using System.IO;
using AppFrameWork;
using System.Linq;
using TeldeVio;
using QiDataModel;
using System.Drawing;
using static QiDataModel.ModuleHelper;

namespace C3WebApp.Helpers
{
    public partial class ControllerHelper
    {

        #region Private Helper Functions

        /// <summary>
        /// Copies the packet log, the matching signal capture files, the temporary JSON and the
        /// debug log of an EM test into a folder named EM_ followed by the config name and a
        /// timestamp, and returns that folder's path through StrSaefileDir.
        /// </summary>
        public static void UpdateDatatoFolder(out string StrSaefileDir)
        {
            // Assigned first so the out parameter is still empty if any step below throws; the
            // catch swallows the exception, so an empty string is how the caller learns the
            // archive was not completed.
            StrSaefileDir = "";
            try
            {
                // The shared ModuleHelper.DirTempreport is overwritten here, so any later reader
                // of it sees this Report folder.
                ModuleHelper.DirTempreport = FWAppObj.FWHost.AppDataFolder + "Report";
                if ((!Directory.Exists(ModuleHelper.DirTempreport)))
                {
                    Directory.CreateDirectory(ModuleHelper.DirTempreport);
                }

                // The timestamp keeps successive runs apart; if two calls produce the same
                // timestamp the folder is reused, and File.Copy onto an existing file throws,
                // which ends the method in the catch.
                string dirname = ModuleHelper.DirTempreport + "\\EM_" + QIHelper.LoadConfigJSON_FileName + "_" + ModuleHelper.GetCurrentDateAndTime();
                if ((!Directory.Exists(dirname)))
                {
                    Directory.CreateDirectory(dirname);
                }

                string sourcePath = FWAppObj.FWHost.AppDataFolder + "LogFiles" + "\\packetData.log";
                string destPath = dirname + "\\" + QIHelper.LoadConfigJSON_FileName + ".log";

                if (System.IO.File.Exists(sourcePath))
                {
                    System.IO.File.Copy(sourcePath, destPath);
                }

                //---- Copy Trace file and datafiles)

                DirectoryInfo dirctw = new DirectoryInfo(ModuleHelper.DirSignalPath);

                // Only files in DirSignalPath whose names contain this text, with case-sensitive
                // matching anywhere in the name, are copied; all others are ignored.
                string fname = "QiSignalCapture";

                var files = dirctw.GetFiles();
                // Numbers the copied captures; it advances only for matching files, so names run
                // Capture0, Capture1 and so on without gaps, in the order GetFiles returns the
                // files.
                int i = 0;

                foreach (var file in files)
                {
                    if ((file.Name).Contains(fname))
                    {
                        // For a config named Cfg, the third matching file becomes
                        // Cfg_Capture2.grltrace, whatever its original name or extension was.
                        destPath = dirname + "\\" + QIHelper.LoadConfigJSON_FileName + "_" + "Capture" + i.ToString() + ".grltrace";

                        // GetFiles listed the file a moment earlier; this check covers one removed
                        // since then.
                        if (System.IO.File.Exists(file.FullName))
                        {
                            System.IO.File.Copy(file.FullName, destPath);
                        }
                        i = i + 1;
                    }
                }

                //----- For EM test
                sourcePath = FWAppObj.FWHost.AppDataFolder + "\\LogFiles" + "\\TempFile.json";
                // The EM test JSON takes the config name too, so it sits beside the log of the
                // same base name.
                destPath = dirname + "\\" + QIHelper.LoadConfigJSON_FileName + ".json";

                if (System.IO.File.Exists(sourcePath))
                {
                    System.IO.File.Copy(sourcePath, destPath);
                }

                //----- For Debug Logger file
                sourcePath = ModuleHelper.DirDebugFilePath;
                destPath = dirname + "\\" + "DebugLogger.log";

                if (System.IO.File.Exists(sourcePath))
                {
                    System.IO.File.Copy(sourcePath, destPath);
                }
                // Reached only when every copy above has succeeded; an exception in any earlier
                // step skips it.
                DeletePacketLogFile();

                if (dirname != "")
                    StrSaefileDir = dirname;
                else
                    StrSaefileDir = "File location not found";
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Archives a FOD test: copies the packet log and the manual-execution trace, saves the
        /// optional base64 screenshot under a .png name, copies the debug log, then calls
        /// DeletePacketLogFile, all into a folder named FOD_ followed directly by testID and the
        /// timestamp.
        /// </summary>
        public static void UpdateFODTestDatatoFolder(string imgFile, string testID)
        {
            try
            {
                ModuleHelper.DirTempreport = FWAppObj.FWHost.AppDataFolder + "Report";

                if ((!Directory.Exists(ModuleHelper.DirTempreport)))
                {
                    Directory.CreateDirectory(ModuleHelper.DirTempreport);
                }

                // There is no separator between testID and the timestamp, so testID T1 gives
                // FOD_T1 followed immediately by the date text.
                string dirname = ModuleHelper.DirTempreport + "\\FOD_" + testID + ModuleHelper.GetCurrentDateAndTime();
                if ((!Directory.Exists(dirname)))
                {
                    Directory.CreateDirectory(dirname);
                }

                //---- Copy Log file
                string sourcePath = FWAppObj.FWHost.AppDataFolder + "LogFiles" + "\\packetData.log";
                // Unlike the EM archive, the log name here is fixed and does not depend on the
                // loaded configuration.
                string destPath = dirname + "\\" + "FODTestData.log";

                if (System.IO.File.Exists(sourcePath))
                {
                    System.IO.File.Copy(sourcePath, destPath);
                }

                //---- Copy Trace file
                sourcePath = FWAppObj.FWHost.AppDataFolder + "\\SignalFiles" + "\\FODtestCaseManualExecution.grltrace";
                destPath = dirname + "\\" + testID + "_Capture" + ".grltrace";

                if (System.IO.File.Exists(sourcePath))
                {
                    System.IO.File.Copy(sourcePath, destPath);
                }

                // An empty string skips the image; a null value passes this test and makes
                // FromBase64String throw, which, like malformed base64, ends the method in the
                // catch before the debug log is copied.
                if (imgFile != "")
                {
                    Image Img;
                    byte[] imageBytes = Convert.FromBase64String(imgFile);
                    using (MemoryStream ms = new MemoryStream(imageBytes))
                    {
                        // The image is saved inside the using block because an Image created from
                        // a stream needs that stream to stay open while it is used.
                        Img = Image.FromStream(ms);
                        Img.Save(dirname + "\\" + testID + "FODTestConfiguration.png");
                    }
                }

                //----- For Debug Logger file
                destPath = dirname + "\\" + "FOD_debuglogger.log";

                if (System.IO.File.Exists(ModuleHelper.DirDebugFilePath))
                {
                    System.IO.File.Copy(ModuleHelper.DirDebugFilePath, destPath);
                }
                // Reached only when every earlier step succeeded, including the image decode.
                DeletePacketLogFile();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a decimated view of TekScopewfmFIle.DataChunkBuffer between two times: the
        /// samples are cut into equal chunks and each full chunk contributes its minimum and
        /// maximum, so peaks survive while the list stays near 2000 values. The result holds y
        /// values only, two per chunk, in time order.
        /// </summary>
        public static List<double> GetDisplaySeries(double newStartTime, double newEndTime)
        {
            List<double> plusXYPoints = new List<double>();

            // Each time is divided by TekScopewfmFIle.SampleRate and truncated to a sample index;
            // with a SampleRate of 0.001 a start of 2 maps to index 2000.
            long startIndex = (long)(newStartTime / TekScopewfmFIle.SampleRate);
            long endIndex = (long)(newEndTime / TekScopewfmFIle.SampleRate);

            // Both times zero or negative selects the whole buffer, which is how a caller asks for
            // the full trace.
            if (newStartTime <= 0 && newEndTime <= 0)
            {
                startIndex = 0;
                endIndex = TekScopewfmFIle.DataChunkBuffer.Length;
            }
            // Only the end is clamped to the buffer length; a negative start with a positive end
            // fails the sIndex check below and yields an empty list.
            if (endIndex > TekScopewfmFIle.DataChunkBuffer.Length)
                endIndex = TekScopewfmFIle.DataChunkBuffer.Length;

            long startI = startIndex;
            long endI = endIndex;
            long oldCount = endI;
            int maxPoints = 2000;
            // oldCount equals endI, so for any non-empty range the ratio is 1 and maxPoints stays
            // 2000.
            double ratio = (endI - startI) / (double)(oldCount - startI);
            maxPoints = (int)(maxPoints * ratio);

            // A start beyond the end returns the empty list.
            if (startI > endI)
                return plusXYPoints;

            // A buffer holding fewer than maxPoints samples returns an empty list rather than the
            // raw samples.
            if (TekScopewfmFIle.DataChunkBuffer.Length >= maxPoints)
            {
                int sIndex = (int)startIndex;
                int eIndex = (int)endIndex;

                if (sIndex >= 0 && eIndex <= TekScopewfmFIle.DataChunkBuffer.Length)
                {
                    // Samples per output point; ranges shorter than maxPoints get a step of 1.
                    double step = (eIndex - sIndex) / (double)maxPoints;
                    if (step < 1)
                        step = 1;

                    // Samples per chunk; each chunk yields two values, so twice the step keeps the
                    // total near maxPoints. For 10,000 samples the step is 5, a chunk is 10
                    // samples and the result holds 1000 pairs, 2000 values.
                    int along = (int)Math.Floor((double)step) * 2;
                    double chunkMin = 0;
                    double chunkMax = 0;
                    chunkMin = TekScopewfmFIle.DataChunkBuffer[sIndex];
                    chunkMax = TekScopewfmFIle.DataChunkBuffer[sIndex];
                    int minIndex = sIndex;
                    int maxIndex = sIndex;
                    int yCount = 0;

                    for (int i = sIndex; i < eIndex; ++i)
                    {
                        double y = 0;
                        y = TekScopewfmFIle.DataChunkBuffer[i];
                        // A yCount of 0 marks the first sample of a new chunk, which resets both
                        // extremes so values from the previous chunk never carry over; ties keep
                        // the earlier index because only strict comparisons replace them.
                        if (y < chunkMin || yCount == 0)
                        {
                            chunkMin = y;
                            minIndex = i;
                        }
                        if (y > chunkMax || yCount == 0)
                        {
                            chunkMax = y;
                            maxIndex = i;
                        }
                        yCount++;

                        // Samples after the last full chunk never reach this count and are
                        // dropped, so up to along minus one trailing samples are not shown.
                        if (yCount == along)
                        {
                            // The extreme that occurred first is emitted first, keeping the drawn
                            // line in time order; with along at 2 this reproduces the two samples
                            // in their original order.
                            if (minIndex > maxIndex)
                            {
                                plusXYPoints.Add(chunkMax);
                                plusXYPoints.Add(chunkMin);
                            }
                            else
                            {
                                plusXYPoints.Add(chunkMin);
                                plusXYPoints.Add(chunkMax);
                            }
                            yCount = 0;
                        }
                    }
                }
            }
            return plusXYPoints;
        }

        /// <summary>
        /// Maps the manufacturer certificate of a decoded chain to its display model: raw bytes as
        /// spaced hex, hash bytes as a 0x list, and each decoded field copied by its MsgDecodedEnum
        /// name.
        /// </summary>
        public static ManufacturerCertificate GetManufaturereCertificate(TeldeVio.CertificateChainObject certificateChain)
        {
            ManufacturerCertificate manufacturercertificate = new ManufacturerCertificate();

            // An empty raw byte list is treated as a decode failure: only RawBytes is set,
            // carrying a fixed error message, and every other property keeps the model's default.
            if (certificateChain.ManufacturerCertificate.m_RawData.Count > 0)
            {
                CertificateField field = new CertificateField();
                // Bytes 0x30 0x82 become "30 82" because BitConverter joins hex pairs with dashes,
                // which are swapped for spaces; the hash below uses the same conversion but turns
                // each dash into ", 0x", giving "0x30, 0x82".
                field.Value = BitConverter.ToString(certificateChain.ManufacturerCertificate.m_RawData.ToArray(), 0).Replace("-", " ");
                field.ErrorMessage = certificateChain.ManufacturerCertificate.ErrorMessage;

                manufacturercertificate.RawBytes = field;

                //  Hash Bytes
                manufacturercertificate.ManufacturerCertificateHashBytes = "0x"
                    + BitConverter.ToString((certificateChain.ManufacturerCertificate.m_HashData).ToArray()).Replace("-", ", 0x");

                // Find returns the first field whose FieldName matches, or the default value when
                // none does, so a repeated field contributes only its first entry.
                manufacturercertificate.Version = new CertificateField(certificateChain.ManufacturerCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateVersion)));

                manufacturercertificate.SerialNumber = new CertificateField(certificateChain.ManufacturerCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateSerialNumber)));

                manufacturercertificate.Signature = new CertificateField(certificateChain.ManufacturerCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateSignature)));

                manufacturercertificate.Issuer = new CertificateField(certificateChain.ManufacturerCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateIssuer)));

                manufacturercertificate.ValidityNotBefore = new CertificateField(certificateChain.ManufacturerCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateValidityNotBefore)));

                manufacturercertificate.ValidityNotAfter = new CertificateField(certificateChain.ManufacturerCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateValidityNotAfter)));

                manufacturercertificate.Subject = new CertificateField(certificateChain.ManufacturerCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateSubject)));

                manufacturercertificate.SubjectPublicKeyInfoAlgorithm = new CertificateField(certificateChain.ManufacturerCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateSubjectPublicKeyInfoAlgorithm)));

                // This property takes the EC parameter field, CertificateECParameterenarno, not a
                // second algorithm entry.
                manufacturercertificate.SubjectPublicKeyInfoAlgorithm1 = new CertificateField(certificateChain.ManufacturerCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateECParameterenarno)));

                manufacturercertificate.SubjectPublicKeyInfoSubjectPublicKey = new CertificateField(certificateChain.ManufacturerCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateSubjectPublicKey)));
                // The manufacturer model carries two extensions, the first split into its critical
                // flag, CA value and path length constraint.
                manufacturercertificate.Extensions1 = new CertificateField(certificateChain.ManufacturerCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateExtn1)));

                manufacturercertificate.Extensions1Critical = new CertificateField(certificateChain.ManufacturerCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateExtn1Critical)));

                manufacturercertificate.Extensions1ExtnValueCA = new CertificateField(certificateChain.ManufacturerCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateExtn1ExtnValueCA)));

                manufacturercertificate.Extensions1ExtnValuePathLenConstraint = new CertificateField(certificateChain.ManufacturerCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateExtn1ExtnValuePathLenConstraint)));

                manufacturercertificate.Extensions2 = new CertificateField(certificateChain.ManufacturerCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateExtn2)));

                manufacturercertificate.Extensions2Critical = new CertificateField(certificateChain.ManufacturerCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateExtn2Critical)));

                manufacturercertificate.Extensions2ExtnValue = new CertificateField(certificateChain.ManufacturerCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateExtn2ExtnValue)));

                manufacturercertificate.SignatureAlgorithm = new CertificateField(certificateChain.ManufacturerCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateSignatureAlgorithm)));

                manufacturercertificate.SignatureValue = new CertificateField(certificateChain.ManufacturerCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateSignatureValue)));

            }
            else
            {
                CertificateField field = new CertificateField();
                field.ErrorMessage = "Failed to decode ManufacturerCertificate";

                manufacturercertificate.RawBytes = field;
            }
            return manufacturercertificate;
        }

        /// <summary>
        /// Same mapping as GetManufaturereCertificate, applied to the product certificate, whose
        /// fields differ: three subject attributes replace the single subject, and there is one
        /// extension with a single value.
        /// </summary>
        public static ProductCertificate GetProductCertificate(TeldeVio.CertificateChainObject certificateChain)
        {
            ProductCertificate productCertificate = new ProductCertificate();

            // Same empty-list rule as for the manufacturer certificate: only RawBytes with an
            // error message is set.
            if (certificateChain.ProductCertificate.m_RawData.Count > 0)
            {
                CertificateField field = new CertificateField();
                field.Value = BitConverter.ToString(certificateChain.ProductCertificate.m_RawData.ToArray(), 0).Replace("-", " ");
                field.ErrorMessage = certificateChain.ProductCertificate.ErrorMessage;
                productCertificate.RawBytes = field;

                //  Hash Bytes
                productCertificate.ProductCertificateHashBytes = "0x"
                    + BitConverter.ToString((certificateChain.ProductCertificate.m_HashData).ToArray()).Replace("-", ", 0x");

                productCertificate.Version = new CertificateField(certificateChain.ProductCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateVersion)));

                productCertificate.SerialNumber = new CertificateField(certificateChain.ProductCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateSerialNumber)));

                productCertificate.Signature = new CertificateField(certificateChain.ProductCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateSignature)));

                productCertificate.Issuer = new CertificateField(certificateChain.ProductCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateIssuer)));

                productCertificate.ValidityNotBefore = new CertificateField(certificateChain.ProductCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateValidityNotBefore)));

                productCertificate.ValidityNotAfter = new CertificateField(certificateChain.ProductCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateValidityNotAfter)));

                productCertificate.SubjectAttribute1 = new CertificateField(certificateChain.ProductCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateSubjectAttribute1)));

                productCertificate.SubjectAttribute2 = new CertificateField(certificateChain.ProductCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateSubjectAttribute2)));

                productCertificate.SubjectAttribute3 = new CertificateField(certificateChain.ProductCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateSubjectAttribute3)));

                productCertificate.SubjectPublicKeyInfoAlgorithm = new CertificateField(certificateChain.ProductCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateSubjectPublicKeyInfoAlgorithm)));

                productCertificate.SubjectPublicKeyInfoAlgorithm1 = new CertificateField(certificateChain.ProductCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateECParameterenarno)));

                productCertificate.SubjectPublicKeyInfoSubjectPublicKey = new CertificateField(certificateChain.ProductCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateSubjectPublicKey)));
                productCertificate.Extensions1 = new CertificateField(certificateChain.ProductCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateExtn1)));

                productCertificate.Extensions1Critical = new CertificateField(certificateChain.ProductCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateExtn1Critical)));

                productCertificate.Extensions1ExtnValue = new CertificateField(certificateChain.ProductCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateExtn1ExtnValue)));

                productCertificate.SignatureAlgorithm = new CertificateField(certificateChain.ProductCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateSignatureAlgorithm)));

                productCertificate.SignatureValue = new CertificateField(certificateChain.ProductCertificate.certificateFields.Find(s => (s.FieldName == TeldeVio.MsgDecodedEnum.CertificateSignatureValue)));

            }
            else
            {
                CertificateField field = new CertificateField();
                field.ErrorMessage = "Failed to decode ProductCertificate";

                productCertificate.RawBytes = field;
            }

            return productCertificate;
        }

        /// <summary>
        /// Rebuilds a certificate chain from its string form: the string is turned into bytes and
        /// decoded, GetUpdatedManufacturereBytes and GetUpdatedProductBytes regenerate both
        /// certificates from the decoded parts and the passed AuthCertificate, and the pieces are
        /// joined behind a two-byte length and converted back to a string.
        /// </summary>
        public static string GetCertificateChainbytes(AuthCertificate certificate)
        {
            List<byte> certificates = new List<byte>();

            // 1. Decode Nibble to readable
            List<byte> decodedCertificateChain = GetbytesFromString(certificate.CertificateChainRawbytes);

            //---- DecodeCertificateChainBytes
            TeldeVio.CertificateChainObject certificateChain = Authcontroller.DecodeCertificateChainBytes(decodedCertificateChain);

            // Any decode error leaves the list empty, so the method returns whatever
            // GetStringFromBytes produces for zero bytes.
            if (certificateChain.Error == "")
            {
                //Update Manufaturer cert
                List<byte> manufacturer = GetUpdatedManufacturereBytes(certificateChain.ManufacturerCertificate, certificate);

                //Update product cert
                List<byte> product = GetUpdatedProductBytes(certificateChain.ProductCertificate, certificate);

                // The extra 2 counts the length field itself; a 32-byte root hash with
                // certificates of 400 and 350 bytes gives a total of 784.
                int totlength = certificateChain.RootCertificateHash.Count + manufacturer.Count + product.Count + 2;

                // The length is written big-endian: 784 is 0x0310, stored as 0x03 then 0x10.
                // Totals above 65535 lose their high bits to the mask.
                certificates.Add((byte)((totlength >> 8) & 0xFF));
                certificates.Add((byte)(totlength & 0xFF));

                // After the length, the order is the root certificate hash, then the manufacturer
                // certificate, then the product certificate.
                certificates.AddRange(certificateChain.RootCertificateHash);
                certificates.AddRange(manufacturer);
                certificates.AddRange(product);
            }

            return GetStringFromBytes(certificates);
        }


        #endregion
    }
}
