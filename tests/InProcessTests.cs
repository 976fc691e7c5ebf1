using StackExchange.Redis;
using Xunit;

/// <summary>
/// The service started inside the test host as Program starts it; it keeps its ports, so this
/// collection runs after "program".
/// </summary>
[Collection("z in-process")]
public class InProcessTests
{
    [Fact]
    public void RedisEventsArePublishedAndSet()
    {
        // Relative paths that the service opens resolve against the test output folder.
        Environment.CurrentDirectory = AppContext.BaseDirectory;
        ServiceManager.Instance.Init();
        ServiceManager.Instance.Run();

        using var redis = ConnectionMultiplexer.Connect("127.0.0.1:6379");
        var received = new TaskCompletionSource<string>();
        // The subscription is made before PostEvent, so the message cannot arrive unheard;
        // TrySetResult keeps only the first value.
        redis.GetSubscriber().Subscribe(RedisChannel.Literal("adapter_events"), (channel, value) => received.TrySetResult(value));

        var publish = new ToGateSvr_RedisPublishEvent();
        publish.channel_name = "adapter_events";
        publish.data = "robot 3 online";
        AdapterSvr.CurrInstance.PostEvent(-1, publish);
        Assert.True(received.Task.Wait(5000));
        Assert.Equal("robot 3 online", received.Task.Result);

        var set = new ToGateSvr_RedisSetEvent();
        set.key = "adapter_robot_3";
        set.val = "online";
        AdapterSvr.CurrInstance.PostEvent(-1, set);
        Assert.True(ProgramHost.WaitFor(() => redis.GetDatabase().StringGet("adapter_robot_3") == "online", 5000));
    }
}
