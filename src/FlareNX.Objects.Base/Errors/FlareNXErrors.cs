/*
 * Maps numeric error codes, held as strings, to symbolic SCPI error names, and provides the
 * extension lookup that DeviceError uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FlareNX.Objects.Base.Errors
{
    public static class FlareNXErrors
    {
        /// <summary>
        /// Expression-bodied, so every access builds a new dictionary: callers can't change a
        /// shared table, but each lookup allocates one.
        /// </summary>
        public static Dictionary<string, string> Errors => new Dictionary<string, string>()
        {
            { "600", "SCPI_ERROR_TIMEOUT" },
            { "610", "SCPI_ERROR_EXECUTION_TIMEOUT" },
            { "500", "SCPI_ERROR_NO_ANSWER_WANTED" },
            { "400", "SCPI_ERROR_QUERY_UNAVAILABLE" },
            { "350", "SCPI_ERROR_QUEUE_OVERFLOW" },
            { "321", "SCPI_ERROR_OUT_OF_MEMORY" },
            { "310", "SCPI_ERROR_SYSTEM_ERROR" },
            { "257", "SCPI_ERROR_FILE_NOT_NAMED" },
            { "256", "SCPI_ERROR_FILE_DOES_NOT_EXIST" },
            { "250", "SCPI_ERROR_BYTE_ORDER_ERROR" },
            { "241", "SCPI_ERROR_DEVICE_UNAVAILABLE" },
            { "221", "SCPI_ERROR_SETTINGS_CONFLICT" },
            { "220", "SCPI_ERROR_INVALID_PARAMETER" },
            { "203", "SCPI_ERROR_COMMAND_PROTECTED" },
            { "200", "SCPI_ERROR_EXECUTION_ERROR" },
            { "109", "SCPI_ERROR_PARAMETER_MISSING" },
            { "100", "SCPI_ERROR_COMMAND_ERROR" },
            { "-0", "SCPI_ERROR_NONE" },
        };

        /// <summary>
        /// Scans the pairs with FirstOrDefault instead of indexing. A missing code returns a
        /// default pair whose null Value becomes empty. For example, "220" gives
        /// SCPI_ERROR_INVALID_PARAMETER, while "999" or null gives empty. Matching is exact and
        /// ordinal, so "0" doesn't match "-0".
        /// </summary>
        public static string GetError(this string code)
        {
            return Errors.FirstOrDefault(e => e.Key == code).Value ?? String.Empty;
        }
    }
}
