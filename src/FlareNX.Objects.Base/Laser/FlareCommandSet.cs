/*
 * Renders each FlareCommand as command, space, value; an empty value leaves a trailing space, and
 * a null list gives null.
 */
using System.Collections.Generic;
using System.Linq;

namespace FlareNX.Objects.Base.Laser
{
    public class FlareCommandSet
    {
        public FlareCommandSet(List<FlareCommand> commands)
        {
            Commands = commands;
        }
        
        public List<FlareCommand> Commands { get; }

        public List<string> CommandsWithValues => Commands?.Select( c => c.Command + " " + c.Value ).ToList();
    }
}
