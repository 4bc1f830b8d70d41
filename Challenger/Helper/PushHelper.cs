/*
 * Static handlers for the push-notification plugin's events. A refreshed token is stored in
 * SettingsHelper.UserToken. Received and opened notifications both hand their payload to
 * showPushNotification, which shows the message text in a PushPopupPage on the main thread.
 */
using Challenger.Resources;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Plugin.PushNotification;
using Plugin.PushNotification.Abstractions;

namespace Challenger.Helper
{
    public class PushHelper
    {
        public static void TokenRefreshed(object s,PushNotificationTokenEventArgs p)
        {
            // A null or empty token is ignored, so the token already stored is kept.
            if (p != null && !string.IsNullOrEmpty(p.Token))
            {
                SettingsHelper.UserToken = p.Token;
            }
        }

        public static void NotificationReceived(object s, PushNotificationDataEventArgs p)
        {
            showPushNotification(p.Data);
        }

        public static void NotificationOpened(object s, PushNotificationResponseEventArgs p)
        {
            showPushNotification(p.Data);
        }

        private static void showPushNotification(IDictionary<string, object> data)
        {
            if (data != null && data.Count > 0)
            {
                object message;
                // The "aps.alert" key is tried first, then "body"; if neither is present, nothing
                // is shown.
                if (data.TryGetValue("aps.alert", out message) || data.TryGetValue("body", out message))
                {

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PopupNavigation.PushAsync(new PushPopupPage(message.ToString()));
                    });
                }
            }
        }
    }
}
