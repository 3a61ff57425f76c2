// Stands in for WMI's System.Management (Mono's throws NotImplementedException): the classes,
// related objects and events that 003 asks for, answered from a device inventory XML file whose
// path is the AppSettings key "DeviceInventory" (relative to the application folder). Each
// element is an instance of the WMI class it is named after, its attributes are the properties,
// its child elements the related instances. A change of the file raises the instance creation
// and deletion events, and a new extrinsic event element (Win32_PowerManagementEvent) is raised.
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace System.Management
{
    internal static class Inventory
    {
        private static string mPath;

        /// <summary>
        /// The inventory path; also given to the drive adapter stand-in in GARTELIX_DEVICE_INVENTORY.
        /// </summary>
        internal static string Path
        {
            get
            {
                if (mPath == null)
                {
                    mPath = IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                        ConfigurationManager.AppSettings["DeviceInventory"] ?? "devices.xml");
                    Environment.SetEnvironmentVariable("GARTELIX_DEVICE_INVENTORY", mPath);
                }
                return mPath;
            }
        }

        /// <summary>
        /// Top-level instances of a class (none without a file); a file caught mid-write is read again.
        /// </summary>
        internal static List<XElement> Instances(string className)
        {
            for (int i = 0; IO.File.Exists(Path); i++)
            {
                try
                {
                    return XDocument.Load(Path).Root.Elements().Where(e => Is(e, className)).ToList();
                }
                catch (Xml.XmlException)
                {
                    if (i == 5) throw;
                    Thread.Sleep(100);
                }
            }
            return new List<XElement>();
        }

        internal static bool Is(XElement e, string className)
        {
            return string.Compare(e.Name.LocalName, className, true) == 0;
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        internal readonly XElement mElement;
        private readonly Dictionary<string, object> mValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementBaseObject(XElement element)
        {
            mElement = element;
            foreach (XAttribute a in element.Attributes()) mValues[a.Name.LocalName] = a.Value;
        }

        internal ManagementBaseObject(string name, object value)
        {
            mValues[name] = value;
        }

        public object this[string propertyName]
        {
            get { object v; return mValues.TryGetValue(propertyName, out v) ? v : null; }
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(mValues); }
        }

        public void Dispose() { }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(XElement element) : base(element) { }

        public ManagementObjectCollection GetRelated(string relatedClass)
        {
            return new ManagementObjectCollection(mElement.Elements().Where(e => Inventory.Is(e, relatedClass)));
        }
    }

    public class ManagementClass : IDisposable
    {
        private readonly string mClassName;

        public ManagementClass(string path)
        {
            mClassName = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Inventory.Instances(mClassName));
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> mObjects;

        internal ManagementObjectCollection(IEnumerable<XElement> elements)
        {
            mObjects = elements.Select(e => new ManagementObject(e)).ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return mObjects.GetEnumerator();
        }

        public void Dispose() { }
    }

    public class PropertyData
    {
        private readonly object mValue;

        internal PropertyData(object value)
        {
            mValue = value;
        }

        public object Value
        {
            get { return mValue; }
        }
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly Dictionary<string, object> mValues;

        internal PropertyDataCollection(Dictionary<string, object> values)
        {
            mValues = values;
        }

        /// <summary>
        /// A property the instance does not carry has a null Value, as in WMI.
        /// </summary>
        public PropertyData this[string propertyName]
        {
            get { object v; mValues.TryGetValue(propertyName, out v); return new PropertyData(v); }
        }

        public IEnumerator GetEnumerator()
        {
            return mValues.Values.Select(v => new PropertyData(v)).GetEnumerator();
        }
    }

    public class ConnectionOptions
    {
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementScope
    {
        private readonly ConnectionOptions mOptions = new ConnectionOptions();

        public ManagementScope(string path) { }

        public ConnectionOptions Options
        {
            get { return mOptions; }
        }
    }

    public class WqlEventQuery
    {
        public WqlEventQuery() { }

        public WqlEventQuery(string eventClassName)
        {
            EventClassName = eventClassName;
        }

        public string EventClassName { get; set; }
        public TimeSpan WithinInterval { get; set; }
        public string Condition { get; set; }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        private readonly ManagementBaseObject mNewEvent;

        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            mNewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent
        {
            get { return mNewEvent; }
        }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    /// <summary>
    /// Polls the inventory (every WithinInterval, else each second) and compares the instances
    /// with the last look: "__InstanceCreationEvent"/"__InstanceDeletionEvent" with the condition
    /// "TargetInstance ISA 'Class'" report the instances (by DeviceID) that came or went, any other
    /// event class reports each element of that class that was added to the file.
    /// </summary>
    public class ManagementEventWatcher : IDisposable
    {
        private readonly WqlEventQuery mQuery;
        private Timer mTimer;
        private Dictionary<string, XElement> mSeen;
        private int mBusy;

        public event EventArrivedEventHandler EventArrived;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            mQuery = query;
        }

        public ManagementEventWatcher(ManagementScope scope, WqlEventQuery query) : this(query) { }

        public void Start()
        {
            mSeen = Look();
            int ms = mQuery.WithinInterval > TimeSpan.Zero ? (int)mQuery.WithinInterval.TotalMilliseconds : 1000;
            mTimer = new Timer(Poll, null, ms, ms);
        }

        public void Stop()
        {
            if (mTimer != null) mTimer.Dispose();
            mTimer = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private string TargetClass
        {
            get
            {
                string c = mQuery.Condition ?? "";
                int i = c.IndexOf("ISA '", StringComparison.OrdinalIgnoreCase);
                return i < 0 ? null : c.Substring(i + 5).TrimEnd('\'', ' ');
            }
        }

        /// <summary>
        /// Instances now in the file, keyed by DeviceID (else by their text; repeats counted).
        /// </summary>
        private Dictionary<string, XElement> Look()
        {
            Dictionary<string, XElement> found = new Dictionary<string, XElement>();
            foreach (XElement e in Inventory.Instances(TargetClass ?? mQuery.EventClassName))
            {
                string key = (string)e.Attribute("DeviceID") ?? e.ToString(SaveOptions.DisableFormatting);
                int n = 0;
                while (found.ContainsKey(key + "#" + n)) n++;
                found.Add(key + "#" + n, e);
            }
            return found;
        }

        private void Poll(object state)
        {
            if (Interlocked.Exchange(ref mBusy, 1) == 1) return;
            try
            {
                Dictionary<string, XElement> now = Look(), before = mSeen;
                mSeen = now;
                List<XElement> changed = string.Compare(mQuery.EventClassName, "__InstanceDeletionEvent", true) == 0
                    ? before.Where(p => !now.ContainsKey(p.Key)).Select(p => p.Value).ToList()
                    : now.Where(p => !before.ContainsKey(p.Key)).Select(p => p.Value).ToList();
                foreach (XElement e in changed)
                {
                    ManagementBaseObject ev = TargetClass == null ? new ManagementBaseObject(e)
                        : new ManagementBaseObject("TargetInstance", new ManagementBaseObject(e));
                    if (EventArrived != null) EventArrived(this, new EventArrivedEventArgs(ev));
                }
            }
            catch (Exception)
            {
                // A file that cannot be read now is looked at again on the next poll.
            }
            finally
            {
                mBusy = 0;
            }
        }
    }
}
