/*
 * Builds a voltage mask as a one-entry list of coordinate points: a fixed lower point at voltage 1
 * and time 1, and an upper point at time 10 whose voltage is parsed from the text that EnumHelper
 * gives for the coil type held in QIHelper. MaskData is one voltage and time pair, and
 * CoordinatePoints keeps separate upper and lower lists of them. Any exception while building the
 * mask makes the method return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel
{
    public class SignalMask
    {
        public SignalMask()
        { }

        /// <summary>
        /// Builds the voltage mask from the coil voltage selected for offline packet updates
        /// </summary>
        public List<CoordinatePoints> UpdateVoltageMask()
        {
            MaskData _mask1 = null;

            CoordinatePoints _CP = new CoordinatePoints();
            List<CoordinatePoints> _coordinatePoints = new List<CoordinatePoints>();
            try
            {
                // The coil type is turned into text and parsed as a number, so text that is not a
                // number throws here and the catch returns null.
                double _Volatge = double.Parse(EnumHelper.GetCoilVoltageFromEnum((Enum)QIHelper.CoiltypeOfflinepacketupdate));

                _mask1 = new MaskData(1.0f, 1.0f);
                _CP.LowerCoordinate.Add(_mask1);
                // If the parsed voltage is 5.0, the upper list holds (5.0, 10.0) and the lower
                // list holds (1.0, 1.0).
                _mask1 = new MaskData(_Volatge, 10.0f);
                _CP.UpperCoordinate.Add(_mask1);

                double _offtimevariation = 0.05; // ± 50us
                double _ontimevariation = 0.1; // 100ms ± 10%
                _coordinatePoints.Add(_CP);
            }

            catch (Exception)
            {
                // Callers get null, not an empty list, when the voltage cannot be read.
                return null;
            }
            return _coordinatePoints;
        }

        public class MaskData
        {
            public double voltage;
            public double time = 0.0;

            public MaskData(double Voltage, double Time)
            {
                voltage = Voltage;
                time = Time;
            }
        }

        public class CoordinatePoints
        {
            public List<MaskData> UpperCoordinate = null;
            public List<MaskData> LowerCoordinate = null;

            /// <summary>
            /// The passed lists are stored as they are, and null is accepted.
            /// </summary>
            public CoordinatePoints(List<MaskData> upperCoordinate, List<MaskData> lowerCoordinate)
            {
                UpperCoordinate = upperCoordinate;
                LowerCoordinate = lowerCoordinate;
            }

            /// <summary>
            /// Starting with empty lists lets UpdateVoltageMask call Add straight away.
            /// </summary>
            public CoordinatePoints()
            {
                UpperCoordinate = new List<MaskData>();
                LowerCoordinate = new List<MaskData>();
            }
        };
    }
}
