/*
 * Carries a waveform file path, which is null until set.
 */
using TeldeVio;

namespace C3WebApp.Models
{
    public class WaveformFile
    {
        public string FilePath;
    }
}
