/*
 * Runs SynchroniseListener against the stub notification service, which ServiceFixture hosts in
 * process once for the class and aborts on dispose. Each test uses its own firm code, and the stub
 * keeps callbacks per firm, so a notice for one firm reaches only that test's subscriber. A test
 * waits on m_Notified, which is set by a listener's SynchroniseNowEvent or, when the class itself
 * subscribes, by its callback Notify().
 */
using System;
using System.ServiceModel;
using System.Threading;
using Xunit;
using Leap.Timesheet.Synchronisation.Receiver;
using Leap.Timesheet.Synchronisation.Receiver.ServerSyncNotificationService;
using SyncNotificationServiceStub;

public class ServiceFixture : IDisposable
{
    public readonly SyncNotificationService Service = new SyncNotificationService();
    private readonly ServiceHost m_Host;

    public ServiceFixture()
    {
        m_Host = SyncNotificationService.Open(Service);
    }

    public void Dispose()
    {
        m_Host.Abort();
    }
}

// One collection with NoServiceTests, so that nothing listens while those run
[Collection("Sync notification service")]
public class ServiceTests : IClassFixture<ServiceFixture>, ISyncNotificationServiceCallback
{
    private readonly SyncNotificationService m_Service;
    /// <summary>
    /// xUnit makes a new instance for each test, so the event starts unsignalled every time, and
    /// each successful WaitOne consumes the signal.
    /// </summary>
    private readonly AutoResetEvent m_Notified = new AutoResetEvent(false);

    public ServiceTests(ServiceFixture fixture)
    {
        m_Service = fixture.Service;
    }

    /// <summary>
    /// Used only when this instance is the callback context, as in AccountingSubscribeIsNotified.
    /// </summary>
    void ISyncNotificationServiceCallback.Notify()
    {
        m_Notified.Set();
    }

    private SynchroniseListener Listener(int firmCode)
    {
        SynchroniseListener listener = new SynchroniseListener(firmCode);
        listener.SynchroniseNowEvent += (sender, e) => m_Notified.Set();
        return listener;
    }

    [Fact]
    public void StartSubscribesAndNoticesRaiseTheEvent()
    {
        SynchroniseListener listener = Listener(1);
        Assert.True(listener.IsExpired);
        Assert.True(listener.Start(Guid.NewGuid()));
        Assert.False(listener.IsExpired);
        Assert.True(listener.Ping());

        // No one in this test subscribed for firm 2, so the one-second wait shows that a notice
        // for another firm doesn't raise the event.
        m_Service.Notify(2);
        Assert.False(m_Notified.WaitOne(1000));
        // A single Start must leave exactly one callback under firm 1 for the stub to reach.
        Assert.Equal(1, m_Service.Notify(1));
        Assert.True(m_Notified.WaitOne(5000));
    }

    [Fact]
    public void StopEndsTheNotices()
    {
        SynchroniseListener listener = Listener(3);
        Assert.True(listener.Start(Guid.NewGuid()));
        listener.Stop();
        m_Service.Notify(3);
        // After Stop, a notice for firm 3 must not raise the event within two seconds.
        Assert.False(m_Notified.WaitOne(2000));
    }

    [Fact]
    public void RenewKeepsTheNoticesComing()
    {
        SynchroniseListener listener = Listener(4);
        Assert.True(listener.Start(Guid.NewGuid()));
        // The renewal uses a different id from Start, and firm 4 must still be notified
        // afterwards.
        Assert.True(listener.Renew(Guid.NewGuid()));
        m_Service.Notify(4);
        Assert.True(m_Notified.WaitOne(5000));
    }

    [Fact]
    public void AccountingSubscribeIsNotified()
    {
        // "TcpBinding" is the endpoint name that SyncNotificationService.Open takes its address
        // from, so this client reaches the fixture's host.
        SyncNotificationServiceClient client = new SyncNotificationServiceClient(new InstanceContext(this), "TcpBinding");
        client.AccountingSubscribe(5, Guid.NewGuid());
        m_Service.Notify(5);
        Assert.True(m_Notified.WaitOne(5000));
    }
}
