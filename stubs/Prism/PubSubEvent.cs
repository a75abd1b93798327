// Stand-in for Prism's Prism.Events.PubSubEvent<TPayload>: the program derives an event type from
// it and calls none of its members.
namespace Prism.Events
{
    public class PubSubEvent<TPayload>
    {
    }
}
