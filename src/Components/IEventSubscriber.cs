/*
 * Contract for receivers of integer event codes with untyped payloads, listing wanted codes.
 */
using System.Collections.Generic;

namespace Galbetro.Components
{
    public interface IEventSubscriber
    {
        void OnEvent(int eventName, object data);
        IList<int> SubscribedEvents { get; }
        IList<int> GlobalSubscribedEvents { get; }
    }
}
