// Replacement for NuclearWinter (the maker's engine) written from stenciL's calls: actions fired once each at set times.
using System;
using System.Collections.Generic;

namespace NuclearWinter.Animation
{
    public class TimelineEvent
    {
        internal readonly float Time;
        internal readonly Action Action;

        public TimelineEvent(float _fTime, Action _action)
        {
            Time = _fTime;
            Action = _action;
        }
    }

    public class Timeline
    {
        float mfTime;
        List<TimelineEvent> mlPendingEvents = new List<TimelineEvent>();

        public void AddEvent(TimelineEvent _event)
        {
            // kept in time order; events at the same time keep the order they were added in
            int iIndex = mlPendingEvents.FindIndex(_pending => _pending.Time > _event.Time);
            mlPendingEvents.Insert(iIndex < 0 ? mlPendingEvents.Count : iIndex, _event);
        }

        public void Update(float _fElapsedTime)
        {
            mfTime += _fElapsedTime;

            while (mlPendingEvents.Count > 0 && mlPendingEvents[0].Time <= mfTime)
            {
                TimelineEvent dueEvent = mlPendingEvents[0];
                mlPendingEvents.RemoveAt(0);
                dueEvent.Action();
            }
        }
    }
}
