// Stand-in for OneSignal's push SDK: no push service here; starting it prints a line.
using System;

public class OSNotificationOpenedResult
{
}

public class OneSignal
{
    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public enum OSInFocusDisplayOption
    {
        Notification
    }

    public static OSInFocusDisplayOption inFocusDisplayType;

    public static Builder StartInit(string appId) => new Builder { appId = appId };

    public class Builder
    {
        public string appId;

        public Builder HandleNotificationOpened(NotificationOpened handler) => this;

        public void EndInit() => Console.WriteLine("Push: OneSignal started for " + appId);
    }
}
