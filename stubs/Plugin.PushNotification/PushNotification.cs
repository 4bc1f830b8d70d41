// Stand-in for the Plugin.PushNotification package: hands out a push token at start (OnTokenRefresh,
// raised once, when the first handler subscribes; kept in the personal folder, as a phone keeps its token) and a notification arrives only when the host is
// told to deliver one (text-screen command "push TEXT" -> CrossPushNotification.Deliver(TEXT)); it
// prints "[push] <text>" and raises OnNotificationReceived with the text under the key "body".
// Events are raised through the SynchronizationContext of the thread the handlers subscribed on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Plugin.PushNotification.Abstractions;

namespace Plugin.PushNotification
{
    public static class CrossPushNotification
    {
        static readonly PushService _Current = new PushService();

        public static IPushNotification Current
        {
            get { return _Current; }
        }

        /// <summary>A push message arrives on the phone (called by the host stand-in).</summary>
        public static void Deliver(string text)
        {
            _Current.Deliver(text);
        }
    }

    class PushService : IPushNotification
    {
        EventHandler<PushNotificationTokenEventArgs> _TokenRefresh;
        EventHandler<PushNotificationDataEventArgs> _NotificationReceived;
        SynchronizationContext _Context;
        string _Token;

        public event EventHandler<PushNotificationTokenEventArgs> OnTokenRefresh
        {
            add
            {
                _TokenRefresh += value;
                _Context = SynchronizationContext.Current ?? _Context;
                if (_Token == null)
                {
                    string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".push-token");
                    _Token = File.Exists(file) ? File.ReadAllText(file) : Guid.NewGuid().ToString("N");
                    File.WriteAllText(file, _Token);
                    var args = new PushNotificationTokenEventArgs(_Token);
                    raise(() => _TokenRefresh?.Invoke(this, args));
                }
            }
            remove
            {
                _TokenRefresh -= value;
            }
        }

        public event EventHandler<PushNotificationDataEventArgs> OnNotificationReceived
        {
            add
            {
                _NotificationReceived += value;
                _Context = SynchronizationContext.Current ?? _Context;
            }
            remove
            {
                _NotificationReceived -= value;
            }
        }

        public event EventHandler<PushNotificationResponseEventArgs> OnNotificationOpened;

        public void Deliver(string text)
        {
            Console.WriteLine("[push] " + text);
            var args = new PushNotificationDataEventArgs(new Dictionary<string, object> { { "body", text } });
            raise(() => _NotificationReceived?.Invoke(this, args));
        }

        void raise(Action action)
        {
            var context = _Context;
            if (context != null)
            {
                context.Post(s => action(), null);
            }
            else
            {
                action();
            }
        }
    }
}

namespace Plugin.PushNotification.Abstractions
{
    public interface IPushNotification
    {
        event EventHandler<PushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<PushNotificationDataEventArgs> OnNotificationReceived;
        event EventHandler<PushNotificationResponseEventArgs> OnNotificationOpened;
    }

    public class PushNotificationTokenEventArgs : EventArgs
    {
        public PushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public class PushNotificationDataEventArgs : EventArgs
    {
        public PushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public class PushNotificationResponseEventArgs : EventArgs
    {
        public PushNotificationResponseEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }
}
