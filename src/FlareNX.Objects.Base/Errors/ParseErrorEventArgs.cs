/*
 * Event args that wrap a ParseError for the response that failed to parse.
 */
namespace FlareNX.Objects.Base.Errors
{
    public class ParseErrorEventArgs : ErrorOccuredEventArgs
    {
        public ParseErrorEventArgs(string response) : base(new ParseError(response))
        {

        }
    }
}
