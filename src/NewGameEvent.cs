/*
 * Holds the Event enum of game events, whose single value is NaturalCycle.
 */
namespace LycansNewRoles
{
    public class NewGameEvent
    {
        public enum Event
        {
            NaturalCycle
        }
    }
}
