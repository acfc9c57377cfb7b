// Stand-in for the vendor's managed streaming SDK (namespace PeerMedia), which this project does
// not hold. Only the members that PeerMediaManager uses are here. Notifications are dispatched for
// real; sign-in is not rebuilt (every login succeeds), and the player streams nothing: it writes
// what it would play to standard output and posts the playing checkpoint.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PeerMedia
{
    public delegate void NotificationHandler(Dictionary<string, Object> theData);

    public enum PMDomainStatus
    {
        PMDomainStatus_SuccessLogIn,
        PMDomainStatus_FailureLogIn,
        PMDomainStatus_DomainIsStop
    }

    public enum PMCheckPointType
    {
        PMCheckPointType_PMPlayerPlaying
    }

    public enum PMFeedbackReason
    {
        PMFeedbackReason_CannotConnectA = 1
    }

    public enum DiscoveryWay
    {
    }

    public enum BelongingsState
    {
    }

    public static class PMTable
    {
        public const int DISCOVERY_STATIC_LAN = 1;
        public const int DISCOVERING_FOUND = 1;
    }

    public class NotificationManagerManaged
    {
        private static readonly NotificationManagerManaged instance = new NotificationManagerManaged();
        private readonly Dictionary<string, List<NotificationHandler>> handlers = new Dictionary<string, List<NotificationHandler>>();

        public static NotificationManagerManaged defaultNotificationManager()
        {
            return instance;
        }

        public void AddNotification(string name, NotificationHandler handler)
        {
            lock (handlers)
            {
                if (!handlers.ContainsKey(name))
                {
                    handlers[name] = new List<NotificationHandler>();
                }
                handlers[name].Add(handler);
            }
        }

        /// <summary>
        /// Writes the notification as one line, then calls its handlers on the caller's thread.
        /// </summary>
        public void PostNotification(string name, Dictionary<string, Object> theData)
        {
            Console.WriteLine(name + " " + string.Join(", ", theData.Select(item => item.Key + "=" + item.Value)));
            Dispatch(name, theData);
        }

        internal void Dispatch(string name, Dictionary<string, Object> theData)
        {
            List<NotificationHandler> called;
            lock (handlers)
            {
                if (!handlers.ContainsKey(name))
                {
                    return;
                }
                called = new List<NotificationHandler>(handlers[name]);
            }
            foreach (NotificationHandler handler in called)
            {
                handler(theData);
            }
        }
    }

    public class PropertyManagerManaged
    {
        private static readonly PropertyManagerManaged instance = new PropertyManagerManaged();

        public static PropertyManagerManaged defaultPropertyManager()
        {
            return instance;
        }
    }

    public class CommandManagerManaged
    {
    }

    public class BelongingsManagerManaged
    {
        public void StartScanBelongings()
        {
            Console.WriteLine("PMPlayer: start scan belongings");
        }

        public void StopScanBelongings()
        {
            Console.WriteLine("PMPlayer: stop scan belongings");
        }
    }

    public class BelongingsRecordManaged
    {
        public IntPtr DomainHandle;
        public string m_Address;
        public bool m_bValid;
        public DiscoveryWay m_CommWay;
        public int m_DeviceType;
        public BelongingsState m_DiscoveringState;
        public int m_FeatureOptions;
        public string m_Name;
        public int m_Port;
        public int m_WantedFeature;
    }

    public class PMPlayerManaged
    {
        private static int domainCount = 0;
        private BelongingsManagerManaged belongingsManager;
        private CommandManagerManaged commandManager;

        public void Init()
        {
            belongingsManager = new BelongingsManagerManaged();
            commandManager = new CommandManagerManaged();
        }

        public BelongingsManagerManaged GetBelongingsManager()
        {
            return belongingsManager;
        }

        public CommandManagerManaged GetCommandManager()
        {
            return commandManager;
        }

        /// <summary>
        /// Accepts any credentials. The domain then reports a successful login shortly after the
        /// call and again about once a second, its status heartbeat, for as long as the process runs.
        /// </summary>
        public void LoginDomain(string domain, string user, string password, string notification)
        {
            IntPtr domainHandle = new IntPtr(Interlocked.Increment(ref domainCount));
            Thread heartbeat = new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(1000);
                    Dictionary<string, Object> theData = new Dictionary<string, Object>();
                    theData.Add("STATE", PMDomainStatus.PMDomainStatus_SuccessLogIn);
                    theData.Add("DOMAINHANDLE", domainHandle);
                    NotificationManagerManaged.defaultNotificationManager().Dispatch(notification, theData);
                }
            });
            heartbeat.IsBackground = true;
            heartbeat.Start();
        }

        public void PlayMedia(BelongingsRecordManaged record)
        {
            Console.WriteLine("PMPlayer: playing to " + record.m_Address + ":" + record.m_Port
                + ", wanted feature " + record.m_WantedFeature + ", feature options " + record.m_FeatureOptions);
            Thread checkPoint = new Thread(() =>
            {
                Dictionary<string, Object> theData = new Dictionary<string, Object>();
                theData.Add("CHECKPOINT", PMCheckPointType.PMCheckPointType_PMPlayerPlaying);
                NotificationManagerManaged.defaultNotificationManager().Dispatch("Notification_CheckPoints", theData);
            });
            checkPoint.IsBackground = true;
            checkPoint.Start();
        }

        public void StopMedia()
        {
            Console.WriteLine("PMPlayer: stopped");
        }
    }
}
