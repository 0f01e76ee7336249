/*
 * Record of a scheduled event with its name, timing, type and data payload.
 */
using System;

namespace PrileTia.Endgods.Domain
{
    public class EventEntry
    {
        public long uid;
        public string eventName;
        public string eventDesc;
        public DateTime startTime;
        public DateTime endTime;
        public DateTime lastTime;
        public string cronText;
        public EventType eventType;
        public string eventData;

        /// <summary>
        /// lastTime starts at the current UTC time rather than DateTime's default minimum.
        /// </summary>
        public EventEntry()
        {
            lastTime = DateTime.UtcNow;
        }
    }
}
