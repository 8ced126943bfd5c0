/*
 * Pairs a command with an optional value; Value reads as an empty string, never null.
 */
namespace FlareNX.Objects.Base.Laser
{
    public class FlareCommand
    {
        private string _value;

        public string Command { get; set; }

        public string Value { get
        {
            if ( !string.IsNullOrEmpty(_value) ) return _value;
            return string.Empty;
        } set => _value = value; }
        
    }
}
