// Stand-in for Unity's Android notifications (Unity.Notifications.Android): channels and notifications are
// kept in lists; nothing is shown.
using System;
using System.Collections.Generic;

namespace Unity.Notifications.Android
{
    public enum Importance
    {
        None, Low, Default, High
    }

    public struct AndroidNotificationChannel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Importance Importance { get; set; }
        public string Description { get; set; }
    }

    public struct AndroidNotification
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string LargeIcon { get; set; }
        public DateTime FireTime { get; set; }
    }

    public static class AndroidNotificationCenter
    {
        public static readonly List<AndroidNotificationChannel> Channels = new List<AndroidNotificationChannel>();
        public static readonly List<AndroidNotification> Sent = new List<AndroidNotification>();

        public static void RegisterNotificationChannel(AndroidNotificationChannel channel) => Channels.Add(channel);

        /// <summary>
        /// Nothing is posted and channelId is ignored, even if no channel with that id was
        /// registered; the returned number is only the running count of sent notifications.
        /// </summary>
        public static int SendNotification(AndroidNotification notification, string channelId)
        {
            Sent.Add(notification);
            return Sent.Count;
        }
    }
}
