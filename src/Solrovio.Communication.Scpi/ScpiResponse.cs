/*
 * Parses one raw device reply into either an error with its code or a success with an optional
 * message. It tries the error form first, then data followed by OK, then a bare OK, and throws if
 * none of them match.
 */
using System;
using System.Text.RegularExpressions;

namespace Solrovio.Communication.Scpi
{
    public class ScpiResponse
    {
        private const string OkToken = "OK";
        private const string ErrToken = "ERR";

        private readonly Regex _patternErr = new Regex(@"^ERR-(\d{3})\r\n", RegexOptions.Compiled);
        private readonly Regex _patternOkWithData = new Regex(@"^(.*)\r\nOK\r\n", RegexOptions.Compiled);
        private readonly Regex _patternOkWithoutData = new Regex(@"^OK\r\n", RegexOptions.Compiled);

        public string Raw { get; }

        public bool HasError { get; }
        public int ErrorCode { get; }

        public string Message { get; }

        public ScpiResponse(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                throw new ArgumentNullException(nameof(raw), "Response was null, empty or whitespace only");
            }

            // Text that holds neither token fails here, before any pattern is tried, and gets its
            // own message.
            if (!raw.Contains(OkToken) && !raw.Contains(ErrToken))
            {
                throw new ArgumentException("Response does not contain the expected tokens (OK, ERR)");
            }

            Raw = raw;
            HasError = false;
            ErrorCode = 0;
            Message = string.Empty;

            // For "ERR-042\r\n" this yields HasError true and ErrorCode 42, and Message stays
            // empty.
            var match = _patternErr.Match(raw);
            if (match.Success)
            {
                HasError = true;
                ErrorCode = int.Parse(match.Groups[1].Value);
                return;
            }

            // The captured data cannot span a line break, so "12.5\r\nOK\r\n" gives Message "12.5"
            // and "\r\nOK\r\n" gives an empty Message. A reply with two data lines, such as
            // "a\r\nb\r\nOK\r\n", falls through to the final throw.
            match = _patternOkWithData.Match(raw);
            if (match.Success)
            {
                Message = match.Groups[1].Value;
                return;
            }

            match = _patternOkWithoutData.Match(raw);
            if (match.Success)
            {
                return;
            }

            throw new ArgumentException("Response could not be parsed correctly", nameof(raw));
        }
    }
}
