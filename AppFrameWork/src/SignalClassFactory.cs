using System;
using System.IO;
using System.Text;

namespace AppFrameWork
{
    /// <summary>
    /// Opens a waveform file as an ISignal, choosing the reader by the file's format signature.
    /// The one format held here is the BRIVATRA waveform (.gwfm, header starting "##BRIVATRA").
    /// </summary>
    public class SignalClassFactory
    {
        public ISignal GetSignalObject(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("File Not Found", path);
            byte[] signature = new byte[BRIVATRAWfmHeader.FMT_VERSION_LENGTH];
            int read;
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                read = fs.Read(signature, 0, signature.Length);
            if (Encoding.ASCII.GetString(signature, 0, read).StartsWith("##BRIVATRA"))
                return new BRIVATRAWfm(path);
            throw new NotSupportedException(path + " is not a supported waveform file format");
        }
    }
}
