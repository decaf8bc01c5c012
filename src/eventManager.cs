/*
 * Routes events from registered providers to targets bound by event id. Bind records a target
 * under an id and asks providers, in registration order, to bind it, attaching that provider's
 * feedback info to targets that accept feedback; RegisterProvider replays existing bindings for a
 * newly added provider. ProcessEvents polls each provider with EventCallBack, which forwards an
 * event to every target bound to its id. GetMenu builds a Gtk menu of provider submenus plus an
 * "Aucun" item carrying an empty id. SaveBindings and LoadBindings store bound ids as XML
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Gtk;

namespace DMX2
{
    public class EventManager
    {

        //Local data stores

        class eventBinding
        {
            /// <summary>
            /// Each target appears at most once per id, since AddTarget skips duplicates.
            /// </summary>
            private List<IEventTarget> targets = new List<IEventTarget>();

            public eventBinding()
            {

            }

            public void AddTarget(IEventTarget target)
            {
                if (targets.Contains(target) == false)
                {
                    targets.Add(target);
                }
            }

            public void RemoveTarget(IEventTarget target)
            {
                targets.Remove(target);
            }

            public ICollection<IEventTarget> Targets { get { return targets; } }
        }

        /// <summary>
        /// An entry exists only while it has at least one target, because Unbind removes entries
        /// that become empty.
        /// </summary>
        Dictionary<string, eventBinding> bindings = new Dictionary<string, eventBinding>();

        List<IEventProvider> providers = new List<IEventProvider>();

        //Constructor

        public EventManager()
        {

        }

        //Exported Keys

        public static object StateKey = new object();
        /// <summary>
        /// Keys into a menu item's Data: StateKey holds the shared EventMenuData, EventIdKey the
        /// event id the item selects.
        /// </summary>
        public static object EventIdKey = new object(); 

        //EventProviders management

        public void RegisterProvider(IEventProvider prov)
        {
            providers.Add(prov);
            //Bind for those that are already waiting for this event
            foreach (KeyValuePair<string, eventBinding> bin in bindings)
            {
                // Every known id is offered to the new provider; feedback info goes only to
                // targets reporting CanFeedback, and only when the provider returns one.
                if (prov.Bind(bin.Key))
                {
                    IFeedbackInfo fb = prov.GetFeedbackInfo(bin.Key);
                    if (fb != null)
                    {                        
                        foreach (IEventTarget t in bin.Value.Targets)
                        {
                            if (t.CanFeedback)
                                t.AddFeedback(fb);
                        }
                    }
                }
            }
        }

        public Menu GetMenu(object state, EventManagerMenuCallBack callback)
        {
            Menu m = new Menu();
            EventMenuData d = new EventMenuData();
            d.CallBack = callback;
            d.state = state;
            // One handler instance serves every item, reading the state and event id from each
            // item's Data under StateKey and EventIdKey.
            ButtonPressEventHandler handler = new ButtonPressEventHandler(HandleButtonPressEvent);
            foreach (IEventProvider prov in providers)
            {
                MenuItem im = new MenuItem(prov.MenuName);
                im.Submenu = prov.GetProviderSubMenu(d, handler);
                // Providers that return no submenu get no entry.
                if (im.Submenu != null)
                    m.Add(im);
            }
            MenuItem none = new MenuItem("Aucun");
            none.Data[StateKey] = d;
            // An empty id signals that no event is chosen; BindOrUnbind treats it as unbinding the
            // target.
            none.Data[EventIdKey] = string.Empty;
            none.ButtonPressEvent += handler;
            m.Add(none);
            return m;
        }

        void HandleButtonPressEvent(object o, ButtonPressEventArgs args)
        {
            MenuItem item = o as MenuItem;
            EventMenuData dta = item.Data[StateKey] as EventMenuData;
            string eventId = item.Data[EventIdKey] as string;
            dta.CallBack(dta.state, eventId);
        }

        public class EventMenuData
        {
            public EventManagerMenuCallBack CallBack;
            public object state;
        }

        //Polling
        public void ProcessEvents()
        {
            foreach (IEventProvider prov in providers)
            {
                prov.ProcessEvents(new EventManagerCallback(EventCallBack));
            }
        }

        #region Use (MidiManagerWindow and configEditor)

        public void UnregisterProvider(IEventProvider prov)
        {
            providers.Remove(prov);
        }

        //Add an event
        public bool Bind(string eventId, IEventTarget target)
        {
            if (bindings.ContainsKey(eventId) == false)
            {
                // The target is recorded even if no provider accepts the id, so RegisterProvider
                // can bind it when a matching provider is added later.
                bindings.Add(eventId, new eventBinding());
            }
            bindings[eventId].AddTarget(target);
            target.Bind(eventId);
            foreach (IEventProvider prov in providers)
            {
                if (prov.Bind(eventId))
                {
                    if (target.CanFeedback)
                    {
                        IFeedbackInfo info = prov.GetFeedbackInfo(eventId);
                        if (info != null)
                        {
                            target.AddFeedback(info);
                        }
                    }
                    // Stops at the first provider that accepts the id, so later providers are not
                    // asked and only that provider's feedback info is attached; false means no
                    // provider accepted.
                    return true;
                }
            }
            return false;
        }

        //Bind, or drop all bindings of this target when eventId is empty (the menus' "Aucun")
        public void BindOrUnbind(string eventId, IEventTarget target)
        {
            if (eventId.Length == 0)
                Unbind(target);
            else
                Bind(eventId, target);
        }

        //Drop all binding using this target
        public void Unbind(IEventTarget target)
        {
            IEnumerable<string> ids = bindings.Where(bind => bind.Value.Targets.Contains(target)).Select(bind => bind.Key);
            // ToArray copies the ids first, because Unbind(string, target) can remove dictionary
            // entries, which would disturb the lazy query while it is enumerated.
            foreach (string id in ids.ToArray())
            {
                Unbind(id, target);
            }
        }

        //Drop this particular binding
        public void Unbind(string eventId, IEventTarget target)
        {
            if (bindings.ContainsKey(eventId) == false)
            {
                return; //Not previously bound... this is a programmation bug
            }
            bindings[eventId].RemoveTarget(target);
            // Providers drop an id only when its last target leaves; the target's own Unbind is
            // called either way.
            if (bindings[eventId].Targets.Count == 0)
            {
                bindings.Remove(eventId);
                foreach (IEventProvider prov in providers)
                {
                    prov.Unbind(eventId);
                }
            }
            target.Unbind(eventId);
        }

        #endregion


        public void EventCallBack(EventData data)
        {
            if (bindings.ContainsKey(data.id))
            {
                // Every target bound to the id receives the event; their return values are not
                // used, and ids without a binding are dropped.
                foreach (IEventTarget target in bindings[data.id].Targets)
                {
                    target.FireEvent(data);
                }
            }
        }


    #region Storage
        
        public bool SaveBindings(XmlElement xmlParent, IEventTarget target)
        {
            bool ret = false;
            // Adds one EventBinding element with an id attribute per id the target is bound to, so
            // a target bound to two ids adds two elements and returns true; with none it returns
            // false.
            foreach (string k in bindings.Where(bind => bind.Value.Targets.Contains(target)).Select(bind => bind.Key))
            {                
                ret = true;
                XmlElement e;
                xmlParent.AppendChild(e = xmlParent.OwnerDocument.CreateElement("EventBinding"));
                e.SetAttribute("id", k);
            }
            return ret;
        }

        public static string[] LoadBindings(XmlElement xmlParent)
        {
            // GetElementsByTagName matches all descendants, not only direct children, so nested
            // EventBinding elements are read too.
            XmlNodeList list = xmlParent.GetElementsByTagName("EventBinding");
            string[] ids = new string[list.Count];
            int i = 0;
            foreach (object o in list)
            {
                // An element without an id attribute yields an empty string here.
                ids[i++] = (o as XmlElement).GetAttribute("id");
            }
            return ids;
        }
    #endregion
    }
}
