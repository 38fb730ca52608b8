/*
 * Declares what a pattern generator or BERT scope instrument offers on top of IGenericIO: loading
 * pattern, command and preset files, setting and reading jitter, amplitude, offset, data rate, SSC
 * and equalization, error injection, and switching clock and data outputs. Most members carry an
 * RxCalParam attribute with a key, a display label, a unit and "Set" or "Get", so a setter and its
 * getter are paired through the shared key. Every member except QueryStatus is marked
 * RunScript(true). The interface fixes only signatures and this metadata.
 */
namespace AppFrameWork
{
    /// <summary>
    /// Pattern generator / bert scope instrument.
    /// </summary>
    public interface IBertScope : IGenericIO
    {
        /// <summary>
        /// LoadPatternFile and LoadGPIBCommandFromFile each take a file path string and carry only
        /// RunScript, with no RxCalParam key.
        /// </summary>
        [RunScript(true)]
        void LoadPatternFile(string strFile);

        [RunScript(true)]
        void LoadGPIBCommandFromFile(string strFile);

        /// <summary>
        /// QueryStatus is the only member with no attribute at all, so a selection of members by
        /// RunScript or RxCalParam leaves it out.
        /// </summary>
        string QueryStatus();

        /// <summary>
        /// The first argument is the key shared by a setter and its getter. The third gives the
        /// unit, and the last is "Set" or "Get".
        /// </summary>
        [RxCalParam("SjFrequency", "SJ Frequency", "Hz", "Set"), RunScript(true)]
        void SetSjFrequency(double dSjFrequency);

        [RxCalParam("SjFrequency", "SJ2 Frequency", "Hz", "Set"), RunScript(true)]
        void SetSj2Frequency(double dSjFrequency);

        [RxCalParam("SjFrequency", "SJ Frequency", "Hz", "Get"), RunScript(true)]
        double GetCurrentSjFrequency();

        /// <summary>
        /// The PM setters and getters use keys beginning with LF, LFSjFrequency and LFSj, and
        /// labels reading LFSJ, not PM.
        /// </summary>
        [RxCalParam("LFSjFrequency", "LFSJ Frequency", "Hz", "Set"), RunScript(true)]
        void SetPMSjFrequency(double dSjFrequency);

        [RxCalParam("LFSjFrequency", "LFSJ Frequency", "Hz", "Get"), RunScript(true)]
        double GetCurrentPMSjFrequency();

        /// <summary>
        /// LFSj is keyed in UI, while Sj is in percent.
        /// </summary>
        [RxCalParam("LFSj", "LFSJ", "UI", "Set"), RunScript(true)]
        void SetPMSj(double dSjUI);

        [RxCalParam("LFSj", "LFSJ", "UI", "Get"), RunScript(true)]
        double GetCurrentPMSj();

        /// <summary>
        /// SJ has separate percent and UI keys, Sj and SjInUI, each with its own setter and getter.
        /// </summary>
        [RxCalParam("Sj", "SJ(%)", "%", "Set"), RunScript(true)]
        void SetSj(double dSj);

        [RxCalParam("Sj", "SJ(%)", "%", "Get"), RunScript(true)]
        double GetCurrentSj();

        [RxCalParam("SjInUI", "SJ(UI)", "UI", "Set"), RunScript(true)]
        void SetSjInUI(double dSj);

        [RxCalParam("SjInUI", "SJ(UI)", "UI", "Get"), RunScript(true)]
        double GetCurrentSjInUI();

        [RxCalParam("Sj2", "SJ2(%)", "%", "Set"), RunScript(true)]
        void SetSj2(double dSj);

        [RxCalParam("Sj2", "SJ2(%)", "%", "Get"), RunScript(true)]
        double GetCurrentSj2();

        [RxCalParam("Sj2InUI", "SJ2(UI)", "UI", "Set"), RunScript(true)]
        void SetSj2InUI(double dSj);

        [RxCalParam("Sj2InUI", "SJ2(UI)", "UI", "Get"), RunScript(true)]
        double GetCurrentSj2InUI();

        /// <summary>
        /// Rj likewise has a percent key (Rj) and a UI key (RjInUI).
        /// </summary>
        [RxCalParam("Rj", "Rj", "%", "Set"), RunScript(true)]
        void SetRj(double dRj);

        [RxCalParam("Rj", "Rj", "%", "Get"), RunScript(true)]
        double GetCurrentRj();

        [RxCalParam("RjInUI", "Rj(UI)", "UI", "Set"), RunScript(true)]
        void SetRjInUI(double dRj);

        [RxCalParam("RjInUI", "Rj(UI)", "UI", "Get"), RunScript(true)]
        double GetCurrentRjInUI();

        /// <summary>
        /// ExtSj has an empty unit string, as do SjInterferenceFreq, SjInterference, Preshoot and
        /// DeEmphasis.
        /// </summary>
        [RxCalParam("ExtSj", "Ext Sj", "", "Set"), RunScript(true)]
        void SetExtSj(double dSj);

        [RxCalParam("ExtSj", "Ext Sj", "", "Get"), RunScript(true)]
        double GetCurrentExtSj();

        /// <summary>
        /// SjInterferenceFreq has only a Set entry; no getter shares its key.
        /// </summary>
        [RxCalParam("SjInterferenceFreq", "Sj Interference Frequency", "", "Set"), RunScript(true)]
        void SetSjInterferenceFrequency(double dFrequency);

        [RxCalParam("SjInterference", "Sj Interference", "", "Set"), RunScript(true)]
        void SetSjInterference(double dInterference);

        [RxCalParam("SjInterference", "Sj Interference", "", "Get"), RunScript(true)]
        double GetCurrentSjInterference();

        /// <summary>
        /// Amplitude is keyed in mV and AmplitudeInV in V. For example, 400 mV here corresponds to
        /// 0.4 V through SetOutputLevelInVolt.
        /// </summary>
        [RxCalParam("Amplitude", "Amplitude", "mV", "Set"), RunScript(true)]
        void SetOutputLevel(double dLevel);

        [RxCalParam("Amplitude", "Amplitude", "mV", "Get"), RunScript(true)]
        double GetCurrentOutputLevel();

        [RxCalParam("AmplitudeInV", "Amplitude", "V", "Set"), RunScript(true)]
        void SetOutputLevelInVolt(double dLevel);

        [RxCalParam("AmplitudeInV", "Amplitude", "V", "Get"), RunScript(true)]
        double GetCurrentOutputLevelInVolt();

        [RxCalParam("ClockAmplitude", "Clock Amplitude", "mV", "Set"), RunScript(true)]
        void SetClockOutputLevel(double dLevel);

        [RxCalParam("ClockAmplitude", "Clock Amplitude", "mV", "Get"), RunScript(true)]
        double GetCurrentClockOutputLevel();

        /// <summary>
        /// The "b/s" unit means the rate is in bits per second.
        /// </summary>
        [RxCalParam("DataRate", "Data Rate", "b/s", "Set"), RunScript(true)]
        void SetDataRate(double dDataRate);

        [RxCalParam("DataRate", "Data Rate", "b/s", "Get"), RunScript(true)]
        double GetDataRate();

        /// <summary>
        /// This carries only RunScript, so it has no RxCalParam key.
        /// </summary>
        [RunScript(true)]
        void SetPPM(double dPPM);

        /// <summary>
        /// Offset and ClockOffset are in mV, like Amplitude.
        /// </summary>
        [RxCalParam("Offset", "Offset", "mV", "Set"), RunScript(true)]
        void SetCommonModeOffset(double dOffset);

        [RxCalParam("Offset", "Offset", "mV", "Get"), RunScript(true)]
        double GetCurrentCommonModeOffset();

        [RunScript(true)]
        void FinalizeSetting();

        /// <summary>
        /// The SSC settings carry only RunScript, with no RxCalParam key.
        /// </summary>
        [RunScript(true)]
        void EnableSSC(bool bEnable);

        [RunScript(true)]
        void SetSSCFrequency(double dFrequency);

        /// <summary>
        /// The deviation is passed in a parameter named dPPM, the same name SetPPM uses.
        /// </summary>
        [RunScript(true)]
        void SetSSCDeviation(double dPPM);

        [RunScript(true)]
        void SetSSCShape(string strShape);

        [RunScript(true)]
        void SavePreset(string strFile);

        [RunScript(true)]
        void LoadPreset(string strFile);

        [RunScript(true)]
        void SetSavedFilePath(string strPath);

        [RunScript(true)]
        string GetSavedFilePath();

        [RunScript(true)]
        void DefaultSetup();

        /// <summary>
        /// InjectError takes an int count, where the other setters take doubles.
        /// </summary>
        [RunScript(true)]
        void InjectError(int iErrorCount);

        /// <summary>
        /// For the four equalization keys the Get is declared before the Set; the shared key alone
        /// links each pair.
        /// </summary>
        [RxCalParam("Preshoot", "Pre-shoot", "", "Get"), RunScript(true)]
        double GetCurrentPreShoot();

        [RxCalParam("Preshoot", "Pre-shoot", "", "Set"), RunScript(true)]
        void SetPreShoot(double dPreshootInPercent);

        [RxCalParam("DeEmphasis", "De-emphasis", "", "Get"), RunScript(true)]
        double GetCurrentDeEmphasis();

        [RxCalParam("DeEmphasis", "De-emphasis", "", "Set"), RunScript(true)]
        void SetDeEmphasis(double deEmpinPercent);

        /// <summary>
        /// Pre-shoot is exposed in percent (Preshoot) and in dB (PreshootInDB) under separate keys.
        /// </summary>
        [RxCalParam("PreshootInDB", "Pre-shoot(dB)", "dB", "Get"), RunScript(true)]
        double GetCurrentPreShootInDB();

        [RxCalParam("PreshootInDB", "Pre-shoot(dB)", "dB", "Set"), RunScript(true)]
        void SetPreShootInDB(double dPreshootInDB);

        [RxCalParam("DeEmphasisInDB", "De-emphasis(dB)", "", "Get"), RunScript(true)]
        double GetCurrentDeEmphasisInDB();

        [RxCalParam("DeEmphasisInDB", "De-emphasis(dB)", "", "Set"), RunScript(true)]
        void SetDeEmphasisInDB(double deEmpinInDB);

        [RxCalParam("ClockOffset", "ClockOffset", "mV", "Set"), RunScript(true)]
        void SetClockCommonModeOffset(double dLevel);

        [RxCalParam("ClockOffset", "ClockOffset", "mV", "Get"), RunScript(true)]
        double GetCurrentClockCommonModeOffset(double dLevel);

        /// <summary>
        /// TrackEDPattern, TurnOnClock and TurnOnData each take a single bool and carry only
        /// RunScript.
        /// </summary>
        [RunScript(true)]
        void TrackEDPattern(bool bTrack);

        [RunScript(true)]
        void TurnOnClock(bool bOn);

        [RunScript(true)]
        void TurnOnData(bool bOn);
    }
}
