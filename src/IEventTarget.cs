/*
 * Declares the contract between event sources and receivers: a provider accepts ids in Bind,
 * offers them in a menu and passes each received EventData to a callback in ProcessEvents, while a
 * target gets events in FireEvent and, when CanFeedback, takes IFeedbackInfo objects for sending
 * values back.
 */
namespace DMX2
{
    public struct EventData
    {
        public string id;
        public int value;
        public int prev_value;
    }

    public delegate void EventManagerCallback(EventData data);

    public delegate void EventManagerMenuCallBack(object state, string eventId);

    public interface IFeedbackInfo
    {
        void FeedBack(byte data);
    }

    public interface IEventTarget
    {
        bool FireEvent(EventData data);
        void Bind(string id);
        void Unbind(string id);
        bool CanFeedback { get; }
        void AddFeedback(IFeedbackInfo info);
    }

    public interface IEventProvider
    {
        bool Bind(string eventId);
        void Unbind(string eventId);
        Gtk.Menu GetProviderSubMenu(EventManager.EventMenuData state, Gtk.ButtonPressEventHandler handler);
        void ProcessEvents(EventManagerCallback callback);
        string MenuName { get; }
        IFeedbackInfo GetFeedbackInfo(string eventId);
    }
}
