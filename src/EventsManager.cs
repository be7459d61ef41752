namespace LycansNewRoles
{
    /// <summary>The event of the current day, which changes the rules of the game for a while.</summary>
    public class EventsManager
    {
        public enum EventType
        {
            None,
            Fog,
            FullMoon,
            Eclipse,
            Haste,
            Vengeance
        }

        public EventType CurrentEvent = EventType.None;

        /// <summary>A flag the current event may use once, such as a vengeance already taken.</summary>
        public bool CurrentEventUniqueBool;
    }
}
