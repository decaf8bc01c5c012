/*
 * Wraps a delegate as an event target that skips events lying well away from a current value read
 * through a second delegate, and relays feedback bytes to every feedback info it was given, except
 * while its own action is running.
 */
using System.Collections.Generic;

namespace DMX2
{
    public class actionEventTargetEx : IEventTarget
    {
        public delegate bool EventAction(EventData data);
        public delegate int GetData();

        EventAction action;
        GetData getdata;
        bool canfeedback;
        bool nofeedback = false;

        readonly List<IFeedbackInfo> fbInfos = new List<IFeedbackInfo>();

        public actionEventTargetEx(EventAction _action, GetData _getdata, bool feedback)
        {
            action = _action;
            getdata = _getdata;
            canfeedback = feedback;
        }

        bool IEventTarget.FireEvent(EventData data)
        {
            int current = getdata.Invoke();
            // Ignores an event, reporting true, when both the previous and new value lie more than
            // 5 below, or both more than 5 above, the value getdata returns; with current 100,
            // values 90 then 94 are skipped, but 90 then 97 reach the action.
            if ((data.prev_value < (current - 5)) && (data.value < (current - 5)))
            {
                return true;
            }
            else if ((data.prev_value >(current + 5)) && (data.value >(current + 5)))
            {
                return true;
            }
            else
            {
                // The flag makes FeedBack return without relaying while the action runs, so
                // feedback arriving during the action is not passed to the feedback infos.
                nofeedback = true;
                bool s = action(data);
                nofeedback = false;
                return s;
            }
        }

        void IEventTarget.Bind(string id)
        {
            ;
        }

        void IEventTarget.Unbind(string id)
        {
            ;
        }

        bool IEventTarget.CanFeedback { get { return canfeedback; } }

        void IEventTarget.AddFeedback(IFeedbackInfo info)
        {
            fbInfos.Add(info);
        }

        public void FeedBack(byte data)
        {
            if (nofeedback)
            {
                return;
            }
            foreach (IFeedbackInfo info in fbInfos)
            {
                info.FeedBack(data);
            }
        }
    }
}
