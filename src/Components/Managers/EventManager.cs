using System.Collections.Generic;

namespace Galbetro.Components.Managers
{
    /// <summary>
    /// Delivers event codes to their subscribers at once, in subscription order. Global is the
    /// game-wide instance; what a subscriber holds there is listed in its GlobalSubscribedEvents.
    /// </summary>
    public class EventManager
    {
        public static readonly EventManager Global = new EventManager();

        private readonly Dictionary<int, List<IEventSubscriber>> _subscribers = new Dictionary<int, List<IEventSubscriber>>();

        private IList<int> Held(IEventSubscriber subscriber)
        {
            return this == Global ? subscriber.GlobalSubscribedEvents : subscriber.SubscribedEvents;
        }

        public void Subscribe(IEventSubscriber subscriber, IList<int> eventNames)
        {
            for (var i = 0; i < eventNames.Count; i++)
            {
                List<IEventSubscriber> list;
                if (!_subscribers.TryGetValue(eventNames[i], out list))
                {
                    list = new List<IEventSubscriber>();
                    _subscribers.Add(eventNames[i], list);
                }

                if (!list.Contains(subscriber))
                {
                    list.Add(subscriber);
                    Held(subscriber).Add(eventNames[i]);
                }
            }
        }

        /// <summary>
        /// Drops every code the subscriber holds here.
        /// </summary>
        public void Unsubscribe(IEventSubscriber subscriber)
        {
            var held = Held(subscriber);
            for (var i = 0; i < held.Count; i++)
            {
                List<IEventSubscriber> list;
                if (_subscribers.TryGetValue(held[i], out list))
                    list.Remove(subscriber);
            }
            held.Clear();
        }

        public void Fire(int eventName)
        {
            Fire(eventName, null);
        }

        /// <summary>
        /// Handlers run on a copy of the list, so one that subscribes or unsubscribes during
        /// delivery does not change who gets this event; one that unsubscribed is skipped.
        /// </summary>
        public void Fire(int eventName, object data)
        {
            List<IEventSubscriber> list;
            if (!_subscribers.TryGetValue(eventName, out list) || list.Count == 0)
                return;

            var receivers = list.ToArray();
            for (var i = 0; i < receivers.Length; i++)
            {
                if (list.Contains(receivers[i]))
                    receivers[i].OnEvent(eventName, data);
            }
        }
    }
}
