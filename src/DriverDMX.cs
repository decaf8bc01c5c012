/*
 * Abstract base for DMX output drivers: each driver has a settable ID, provides a Gtk widget for
 * its settings and writes itself into XML, while the static Load rebuilds a driver by choosing the
 * concrete class from the element name.
 */
using Gtk;
using System;
using System.Collections.Generic;
using System.Xml;

namespace DMX2
{
    public abstract class DriverDMX:IDisposable
    {
        string id;
        static Dictionary<string,int> af;
        protected bool disposed = false;
        public DriverDMX(string _id)
        {
            id = _id;
        }
        public abstract Widget GetUI ();

        public string ID {
            get { return id; }
            set { id = value; }
        }        

        /// <summary>
        /// Any element name other than the three driver kinds yields null, so callers must check
        /// for it.
        /// </summary>
        public static DriverDMX Load (Conduite conduite, XmlElement el) {
            switch (el.Name) {
            case "DriverBoitierV1":
                return DriverBoitierV1.Load (conduite, el);
            case "DriverBoitierV2":
                return DriverBoitierV2.Load (conduite, el);
            case "DriverBoitierV3":
                return DriverBoitierV3.Load (conduite, el);
            }
            return null;
        }
        
        public abstract void Save (XmlElement parent);
        /// <summary>
        /// Subclasses override this to release their resources and should call the base method so
        /// the disposed flag gets set.
        /// </summary>
        protected virtual void Dispose (bool disposing) {
            disposed = true;
        }

        public void Dispose () {
            Dispose (true);
            GC.SuppressFinalize (this);
        }
    }
}
