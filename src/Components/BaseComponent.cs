using System.Collections.Generic;
using Galbetro.Components.Managers;
using UnityEngine;

namespace Galbetro.Components
{
    /// <summary>
    /// Base of the game's components: subscribes its events when it wakes and drops them when it
    /// is destroyed, so a reloaded scene leaves no dead listeners.
    /// </summary>
    public class BaseComponent : MonoBehaviour, IEventSubscriber
    {
        private readonly List<int> _subscribedEvents = new List<int>();
        private readonly List<int> _globalSubscribedEvents = new List<int>();

        public IList<int> SubscribedEvents { get { return _subscribedEvents; } }
        public IList<int> GlobalSubscribedEvents { get { return _globalSubscribedEvents; } }

        protected virtual void Awake()
        {
            SubscribeEvents();
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDestroy()
        {
            EventManager.Global.Unsubscribe(this);
        }

        /// <summary>
        /// Overrides subscribe to the codes they handle in OnEvent; the base has none.
        /// </summary>
        public virtual void SubscribeEvents()
        {
        }

        public virtual void OnEvent(int eventName, object data)
        {
        }
    }
}
