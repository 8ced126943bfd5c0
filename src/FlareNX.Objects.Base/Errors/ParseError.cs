/*
 * Error for an unparseable response; it appends the raw response text to the resource message.
 */
using FlareNX.Objects.Base.Properties;

namespace FlareNX.Objects.Base.Errors
{
    public class ParseError : Error
    {
        public ParseError(string response)
        {
            Message = Resources.CouldNotParseResponse + " : " + response;
        }
    }
}
