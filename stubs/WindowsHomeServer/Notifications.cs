// Stand-in for the Windows Home Server SDK: the server's data is the XML file named by WHS_STANDIN_DATA (see README.md)
namespace Microsoft.HomeServer.Notifications
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Xml;
    using System.Xml.Linq;
    using Microsoft.HomeServer.SDK.Interop.v1;

    /// <summary>
    /// What happened to the object that a notification is about
    /// </summary>
    public enum NotificationEventType
    {
        Added = 0,
        PropertiesChanged = 1,
        Removed = 2
    }

    /// <summary>
    /// One notification of the server: its class and its properties
    /// </summary>
    public class Notification
    {
        private readonly XElement element;

        public Notification(XElement element)
        {
            this.element = element;
        }

        public string GetClass()
        {
            return (string)this.element.Attribute("class");
        }

        public Guid GetGuidProperty(string name)
        {
            return XmlConvert.ToGuid(this.GetProperty(name));
        }

        public string GetStringProperty(string name)
        {
            return this.GetProperty(name);
        }

        public bool GetBoolProperty(string name)
        {
            return XmlConvert.ToBoolean(this.GetProperty(name));
        }

        public DateTime GetDateTimeProperty(string name)
        {
            return XmlConvert.ToDateTime(this.GetProperty(name), XmlDateTimeSerializationMode.RoundtripKind);
        }

        public uint GetUIntProperty(string name)
        {
            return XmlConvert.ToUInt32(this.GetProperty(name));
        }

        public long GetLongProperty(string name)
        {
            return XmlConvert.ToInt64(this.GetProperty(name));
        }

        private string GetProperty(string name)
        {
            XAttribute property = this.element.Attribute(name);
            if (property == null)
            {
                throw new KeyNotFoundException(string.Format("The notification has no property {0}", name));
            }

            return property.Value;
        }
    }

    /// <summary>
    /// A notification and what it tells of
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        public Notification Notification { get; set; }

        public NotificationEventType EventType { get; set; }
    }

    /// <summary>
    /// Receives the server's notifications, in the data file's order, on a background thread
    /// once a handler has subscribed, until it is disposed
    /// </summary>
    public class EventSink : IDisposable
    {
        private readonly List<XElement> notifications;
        private NotificationHandler handlers;
        private Thread delivery;
        private volatile bool disposed;

        public EventSink()
        {
            this.notifications = StandInServer.Load().Descendants("notification").ToList();
        }

        public delegate void NotificationHandler(object sender, NotificationEventArgs args);

        public event NotificationHandler NotificationEvent
        {
            add
            {
                this.handlers += value;
                if (this.delivery == null)
                {
                    this.delivery = new Thread(this.Deliver) { IsBackground = true };
                    this.delivery.Start();
                }
            }

            remove
            {
                this.handlers -= value;
            }
        }

        public void Dispose()
        {
            this.disposed = true;
        }

        private void Deliver()
        {
            foreach (XElement element in this.notifications)
            {
                if (this.disposed)
                {
                    return;
                }

                this.handlers(this, new NotificationEventArgs()
                {
                    Notification = new Notification(element),
                    EventType = (NotificationEventType)Enum.Parse(typeof(NotificationEventType), (string)element.Attribute("event"))
                });
            }
        }
    }
}
