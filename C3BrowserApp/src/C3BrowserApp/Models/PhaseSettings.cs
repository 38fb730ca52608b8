/*
 * Groups negotiation, power-transfer, calibration and ID-phase settings into one object, with
 * every part built fresh with empty strings, false flags and an empty list. Most numeric-looking
 * settings are held as strings, so Equals compares their text rather than their numbers. Equality
 * covers only selected fields of three of the four parts, so some settings can differ between two
 * instances that Equals treats as the same.
 */
using System.Collections.Generic;

namespace C3BrowserApp.Models
{
    public class PhaseSettings
    {
        /// <summary>
        /// Each part is created with the instance, and Equals reads them without null checks;
        /// setting one to null makes Equals throw.
        /// </summary>
        public NegotiationPhaseSettings NegotiationPhaseSetting = new NegotiationPhaseSettings();
        public PowerTransferPhaseSettings PowerTransferPhaseSetting = new PowerTransferPhaseSettings();
        public CalibrationPhaseSettings CalibrationPhaseSetting = new CalibrationPhaseSettings();
        public IdPhaseSettings IdPhaseSetting = new IdPhaseSettings();

        /// <summary>
        /// Returns true only when the argument is a PhaseSettings and all nineteen listed fields
        /// match. maximumPowerEqualToPotentialPower, Replaced_RPMode, RP_Position and the whole
        /// IdPhaseSetting take no part, so instances differing only there compare equal.
        /// </summary>
        public override bool Equals(object objSettings)
        {
            bool status = false;

            PhaseSettings PS = objSettings as PhaseSettings;

            // The as-cast yields null for a null argument or another type, so those cases return
            // false instead of throwing.
            if (PS != null )
            {
                // The string fields compare by exact text, so "5" and "05", or "5" and "", count
                // as different values.
                if (NegotiationPhaseSetting.DisableNegotiationPhase == PS.NegotiationPhaseSetting.DisableNegotiationPhase &&
                    NegotiationPhaseSetting.ForceNegotiationPhase == PS.NegotiationPhaseSetting.ForceNegotiationPhase &&
                    NegotiationPhaseSetting.PacketRetryCount == PS.NegotiationPhaseSetting.PacketRetryCount &&
                    NegotiationPhaseSetting.TRetry == PS.NegotiationPhaseSetting.TRetry &&
                    NegotiationPhaseSetting.GuaranteedPowerEqualToPotentialPower == PS.NegotiationPhaseSetting.GuaranteedPowerEqualToPotentialPower &&
                    CalibrationPhaseSetting.CalibrationPhaseRetries == PS.CalibrationPhaseSetting.CalibrationPhaseRetries &&
                    CalibrationPhaseSetting.ConfigureCeTimer == PS.CalibrationPhaseSetting.ConfigureCeTimer &&
                    CalibrationPhaseSetting.ConfigureRpMode1Timer == PS.CalibrationPhaseSetting.ConfigureRpMode1Timer &&
                    CalibrationPhaseSetting.ConfigureRpMode4Timer == PS.CalibrationPhaseSetting.ConfigureRpMode4Timer &&
                    CalibrationPhaseSetting.EnableCalibrationPhase == PS.CalibrationPhaseSetting.EnableCalibrationPhase &&
                    CalibrationPhaseSetting.FullLoad == PS.CalibrationPhaseSetting.FullLoad &&
                    CalibrationPhaseSetting.LightLoad == PS.CalibrationPhaseSetting.LightLoad &&
                    PowerTransferPhaseSetting.ControlErrorInvert == PS.PowerTransferPhaseSetting.ControlErrorInvert &&
                    PowerTransferPhaseSetting.ForceReceivedPower == PS.PowerTransferPhaseSetting.ForceReceivedPower &&
                    PowerTransferPhaseSetting.ReceivedPowerOffset == PS.PowerTransferPhaseSetting.ReceivedPowerOffset &&
                    PowerTransferPhaseSetting.ReceivedPowerOffset1 == PS.PowerTransferPhaseSetting.ReceivedPowerOffset1 &&
                    PowerTransferPhaseSetting.ReceivedPowerOffset2 == PS.PowerTransferPhaseSetting.ReceivedPowerOffset2 &&
                    PowerTransferPhaseSetting.TControl == PS.PowerTransferPhaseSetting.TControl &&
                    PowerTransferPhaseSetting.SelectedRPIndex == PS.PowerTransferPhaseSetting.SelectedRPIndex)
                    status = true;
            }

            return status;
        }
    }
    public class NegotiationPhaseSettings
    {
        public bool ForceNegotiationPhase = false;
        public bool DisableNegotiationPhase = false;
        public string PacketRetryCount = "";
        public string TRetry = "";
        public bool GuaranteedPowerEqualToPotentialPower = false;
        public bool maximumPowerEqualToPotentialPower = false;
        
    }

    public class PowerTransferPhaseSettings
    {
        public bool ForceReceivedPower = false;
        public bool ControlErrorInvert = false;
        public string ReceivedPowerOffset = "";
        public string ReceivedPowerOffset1 = "";
        public string ReceivedPowerOffset2 = "";
        /// <summary>
        /// Replaced_RPMode starts as an empty list rather than null, so callers can add to it at
        /// once.
        /// </summary>
        public List<string> Replaced_RPMode = new List<string>();
        public string RP_Position = "";
        public string SelectedRPIndex = "";
        public string TControl = "";
    }

    public class IdPhaseSettings
    {
        public string TRetryIDPhase = "";
    }

    public class CalibrationPhaseSettings
    {
        public bool EnableCalibrationPhase = false;
        public string CalibrationPhaseRetries = "";
        public string LightLoad = "";
        public string FullLoad = "";
        public string ConfigureCeTimer = "";
        public string ConfigureRpMode1Timer = "";
        public string ConfigureRpMode4Timer = "";
    }
}
