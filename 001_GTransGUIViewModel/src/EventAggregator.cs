/*
 * Routes published event objects to the handlers registered for that event type.
 */
using GTransGUI.ViewModel.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GTransGUI.ViewModel
{
    public class EventAggregator
    {
        private Dictionary<Type, List<Action<object>>> _eventSubscribers = new Dictionary<Type, List<Action<object>>>();

        public void PublishEvent(object e)
        {
            Type type = e.GetType();
            if (_eventSubscribers.ContainsKey(type))
            {
                // Matching uses the exact runtime type, so subscribers of a base type get nothing.
                // The ToList snapshot lets a handler add subscribers during a publish. A null
                // event throws on GetType.
                foreach (var eventDelegate in _eventSubscribers[type].ToList())
                {
                    eventDelegate.Invoke(e);
                }
            }
        }

        public void AddSubscriber<TEvent>(ISubscribeTo<TEvent> subscriber)
        {
            if (!_eventSubscribers.ContainsKey(typeof(TEvent)))
            {
                _eventSubscribers.Add(typeof(TEvent), new List<Action<object>>());
            }
            _eventSubscribers[typeof(TEvent)].Add(e => subscriber.Handle((TEvent)e));
        }
    }
}
