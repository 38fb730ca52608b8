// Stand-in for the C3 test controller device: builds its FRAM image in the documented block
// layout (header 0A 0A + u16 total length; blocks "0A 0A <id> fields ;"; little-endian). The
// licence fields (License, Usage, the temporary licence block) are always 0: the stand-in grants
// no licence, and nothing can set them. The base board image carries one ADC calibration block
// per ADC channel it streams and per external probe input (bank, channel, 'V' or 'A', then
// (measured u16, ADC u16) points, ';', 30 reserved bytes, ';'): the scenario's adc level and the
// channel's zero level, measured in mV or mA at the gains of the program's default calibration.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace C3ControllerStandIn
{
    internal static class Fram
    {
        // Block ids as the program's FRAM decoder numbers them.
        private const byte SYSTEM_DETAILS = 0, MANUFACTURING_DETAILS = 1, CALIBRATION_DETAILS = 2,
            ADC_BANK1_CALIBRATION = 3, TEMPORARY_LICENSE = 11, QI_TPR_REWORK_INFORMATION = 12,
            CABLE_IR_DROP_CALIBRATION = 13, END = 0xFF;
        private const int RESERVED = 10;

        public static byte[] Build(Scenario s, bool baseBoard)
        {
            List<byte> f = new List<byte> { 0x0A, 0x0A, 0, 0 };
            ushort serial = NumericSerial(s.Serial);

            Block(f, SYSTEM_DETAILS);
            f.Add(1);                                   // FRAM revision
            U16(f, serial);
            Text(f, s.Idn, 50);
            U16(f, serial); f.Add((byte)s.SomRev);      // SOM
            U16(f, serial); f.Add((byte)s.BaseRev);     // base board
            U16(f, serial); f.Add((byte)s.EloadRev);    // e-load
            U16(f, serial); f.Add((byte)s.NoiseRev);    // noise board
            U16(f, 0);                                  // License: always 0
            U16(f, 0);                                  // Usage: always 0
            f.Add((byte)';');

            Block(f, MANUFACTURING_DETAILS);
            f.Add((byte)s.MfgMonth);
            U16(f, (ushort)s.MfgYear);
            f.Add((byte)s.MfgLocation);
            f.Add((byte)';');

            Block(f, CALIBRATION_DETAILS);
            f.Add((byte)s.CalDate.Day); f.Add((byte)s.CalDate.Month); U16(f, (ushort)s.CalDate.Year);
            f.Add((byte)s.CalDue.Day); f.Add((byte)s.CalDue.Month); U16(f, (ushort)s.CalDue.Year);
            Text(f, s.CalName, 20);
            f.Add((byte)';');

            if (baseBoard)
            {
                // Bank, ADC channel (the decoder's numbering), type, level, zero level, ADC counts
                // per mV or mA; the external probe inputs (bank 6) read as the ADC's own inputs.
                AdcCalibration(f, 1, 0, 'V', s.CoilVMid + s.CoilVAmp, 2038, 112 / 2498.0);   // coil voltage
                AdcCalibration(f, 2, 1, 'A', s.CoilIMid + s.CoilIAmp, 2051, 143 / 250.0);    // coil current
                AdcCalibration(f, 3, 2, 'V', s.RectV, 0, 741 / 2498.0);                      // rectified voltage
                AdcCalibration(f, 4, 7, 'A', s.RectI, 358, 450 / 248.0);                     // rectified current
                AdcCalibration(f, 6, 18, 'V', s.CoilVMid + s.CoilVAmp, 2038, 112 / 2498.0);  // external: coil voltage plus
                AdcCalibration(f, 6, 19, 'V', s.CoilVMid + s.CoilVAmp, 2038, 112 / 2498.0);  // coil voltage minus
                AdcCalibration(f, 6, 21, 'A', s.CoilIMid + s.CoilIAmp, 2051, 143 / 250.0);   // coil current
                AdcCalibration(f, 6, 22, 'V', s.RectV, 0, 741 / 2498.0);                     // rectified voltage
                AdcCalibration(f, 6, 23, 'A', s.RectI, 358, 450 / 248.0);                    // rectified current

                Block(f, TEMPORARY_LICENSE);
                f.AddRange(new byte[2 + 3 * 4]);        // licence word and start/end/last-run dates: 0
                f.AddRange(new byte[RESERVED * 2]);
                f.Add((byte)';');

                Block(f, QI_TPR_REWORK_INFORMATION);
                f.AddRange(new byte[10]);
                f.AddRange(new byte[RESERVED * 2]);
                f.Add((byte)';');

                Block(f, CABLE_IR_DROP_CALIBRATION);
                f.AddRange(new byte[6 * 2]);
                f.AddRange(new byte[RESERVED * 2]);
                f.Add((byte)';');
            }

            Block(f, END);
            f[2] = (byte)(f.Count & 0xFF);
            f[3] = (byte)(f.Count >> 8);
            return f.ToArray();
        }

        /// <summary>One bank block with one channel record: the level (full scale when it is not
        /// above the zero level) and the zero level.</summary>
        private static void AdcCalibration(List<byte> f, int bank, int channel, char type, int level, int zero, double countsPerUnit)
        {
            if (level <= zero)
                level = 4095;
            Block(f, (byte)(ADC_BANK1_CALIBRATION + bank - 1));
            f.Add((byte)bank);
            f.Add((byte)channel);
            f.Add((byte)type);
            U16(f, (ushort)Math.Max(0, Math.Min(65535, Math.Round((level - zero) / countsPerUnit))));
            U16(f, (ushort)level);
            U16(f, 0);                                  // zero point last: a ';' byte can only end the record
            U16(f, (ushort)zero);
            f.Add((byte)';');
            f.AddRange(new byte[RESERVED * 3]);
            f.Add((byte)';');
        }

        /// <summary>The leading digits of the serial as a number (0 when there are none or it exceeds 16 bits).</summary>
        private static ushort NumericSerial(string serial)
        {
            string digits = new string(serial.TakeWhile(char.IsDigit).ToArray());
            return ushort.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out ushort v) ? v : (ushort)0;
        }

        private static void Block(List<byte> f, byte id)
        {
            f.Add(0x0A);
            f.Add(0x0A);
            f.Add(id);
        }

        private static void U16(List<byte> f, ushort v)
        {
            f.Add((byte)(v & 0xFF));
            f.Add((byte)(v >> 8));
        }

        private static void Text(List<byte> f, string text, int length)
        {
            byte[] b = Encoding.ASCII.GetBytes(text ?? "");
            for (int i = 0; i < length; i++)
                f.Add(i < b.Length ? b[i] : (byte)0);
        }
    }
}
