// Stand-in for the OneSignal push SDK for Unity: initialisation chain only; no notification is ever opened here.
public class OneSignal
{
    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public static UnityBuilder StartInit(string appID, string googleProjectNumber = null) => new UnityBuilder();

    public class UnityBuilder
    {
        public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate) => this;
        public void EndInit() { }
    }
}

public class OSNotificationOpenedResult
{
}
