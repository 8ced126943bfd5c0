using Solrovio.Communication.Scpi;

namespace FlareNX.Objects.Base.Laser
{
    /// <summary>
    /// A reply of the laser: its data (or the raw reply where there is none), whether it is an
    /// error, and the three-digit error code.
    /// </summary>
    public class FlareNXResponse
    {
        public FlareNXResponse(ScpiResponse response)
        {
            Error = response.HasError;
            Code = response.HasError ? response.ErrorCode.ToString("000") : string.Empty;
            ResponseMessage = string.IsNullOrEmpty(response.Message) ? response.Raw.Trim() : response.Message;
        }

        public string ResponseMessage { get; }

        public bool Error { get; }

        public string Code { get; }
    }
}
