/*
 * Adapts a delegate into an event target: each fired event is handed to the delegate and its
 * result returned, while binding, unbinding and feedback requests are ignored.
 */
namespace DMX2
{
    public class actionEventTarget : IEventTarget
    {
        public delegate bool EventAction(EventData data);

        EventAction action;

        public actionEventTarget(EventAction _action)
        {
            action = _action;
        }

        bool IEventTarget.FireEvent(EventData data)
        {
            return action(data);
        }

        void IEventTarget.Bind(string id)
        {
            ;
        }

        void IEventTarget.Unbind(string id)
        {
            ;
        }

        bool IEventTarget.CanFeedback { get { return false; } }

        void IEventTarget.AddFeedback(IFeedbackInfo info)
        {
            ;
        }
    }
}
