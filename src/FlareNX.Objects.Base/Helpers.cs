using System;
using System.Collections.Generic;
using System.Globalization;
using FlareNX.Objects.Base.Contracts;
using FlareNX.Objects.Base.Laser;

namespace FlareNX.Objects.Base
{
    /// <summary>
    /// Parses the data of laser replies and formats the values sent to it. Numbers on the line
    /// use the invariant culture; the frequency travels in kHz while the program keeps Hz.
    /// </summary>
    public static class Helpers
    {
        private static readonly CultureInfo Line = CultureInfo.InvariantCulture;

        private static string Data(FlareNXResponse response) => response?.ResponseMessage?.Trim();

        public static bool TryParseScpiIntResponse(FlareNXResponse response, out int value)
        {
            return int.TryParse(Data(response), NumberStyles.Integer, Line, out value);
        }

        public static bool TryParseScpiPulseResponse(FlareNXResponse response, out PulseMode mode)
        {
            mode = PulseMode.Undetermined;
            if (!TryParseScpiIntResponse(response, out var number) || !Enum.IsDefined(typeof(PulseMode), number))
            {
                return false;
            }

            mode = (PulseMode)number;
            return true;
        }

        /// <summary>
        /// Reads a kHz value and gives it in whole Hz, e.g. "1.500" gives 1500.
        /// </summary>
        public static bool TryParseScpiFloatResponseWithMultiply(FlareNXResponse response, out int value)
        {
            value = 0;
            if (!double.TryParse(Data(response), NumberStyles.Float, Line, out var kHz)) return false;

            var hz = Math.Round(kHz * 1000);
            if (hz < int.MinValue || hz > int.MaxValue) return false;

            value = (int)hz;
            return true;
        }

        public static bool TryParsePulseCounterResponse(FlareNXResponse response, out double value)
        {
            return double.TryParse(Data(response), NumberStyles.Float, Line, out value);
        }

        public static bool TryParseScpiStringResponse(FlareNXResponse response, out string value)
        {
            value = Data(response);
            return !string.IsNullOrEmpty(value);
        }

        public static bool TryParseScpiSwitchResponse(FlareNXResponse response, out SwitchState state)
        {
            switch (Data(response)?.ToUpperInvariant())
            {
                case "ON":
                    state = SwitchState.On;
                    return true;
                case "OFF":
                    state = SwitchState.Off;
                    return true;
                default:
                    state = SwitchState.Undetermined;
                    return false;
            }
        }

        /// <summary>
        /// Reads a status word given as hex digits, e.g. "00080000".
        /// </summary>
        public static bool TryParseScpiHexResponse(FlareNXResponse response, out long word)
        {
            return long.TryParse(Data(response), NumberStyles.AllowHexSpecifier, Line, out word);
        }

        /// <summary>
        /// Formats Hz as kHz with three decimals, e.g. 1000 gives "1.000".
        /// </summary>
        public static bool ConvertIntToDividedFloatString(int value, out string formatted)
        {
            formatted = string.Empty;
            if (value < 0) return false;

            formatted = (value / 1000.0).ToString("0.000", Line);
            return true;
        }

        /// <summary>
        /// Module temperature = a x frequency in Hz + b, rounded to one decimal; false when that
        /// is not a positive finite number.
        /// </summary>
        public static bool CalculateLmtFromTyp(KeyValuePair<double, int> typ, int freq, out string rounded)
        {
            var temperature = Math.Round(typ.Key * freq + typ.Value, 1);
            rounded = temperature.ToString("0.0", Line);
            return double.IsFinite(temperature) && temperature > 0;
        }

        /// <summary>
        /// Reads a TYP reply of the form "a|b", a a number and b a whole number.
        /// </summary>
        public static bool TryParseTypResponseParameters(this FlareNXResponse response,
                                                         out KeyValuePair<double, int> parameters)
        {
            parameters = new KeyValuePair<double, int>();
            var parts = Data(response)?.Split('|');
            if (parts == null || parts.Length != 2 ||
                !double.TryParse(parts[0], NumberStyles.Float, Line, out var a) ||
                !int.TryParse(parts[1], NumberStyles.Integer, Line, out var b))
            {
                return false;
            }

            parameters = new KeyValuePair<double, int>(a, b);
            return true;
        }
    }
}
