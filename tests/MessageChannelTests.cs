using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Xunit;

public class MessageChannelTests
{
    [Fact]
    public void MessagesArriveWholeBothWaysAndConnectingToNoServiceGivesUp()
    {
        string name = "EvriVanTest" + Guid.NewGuid().ToString("N");
        MessageChannel.ServedPipe = name;
        MessageChannel service = new MessageChannel();
        MessageChannel client = new MessageChannel(false);
        List<string> atService = new List<string>();
        List<string> atClient = new List<string>();
        service.DataReceived += data => { lock (atService) atService.Add(Encoding.UTF8.GetString(data)); };
        client.DataReceived += data => { lock (atClient) atClient.Add(Encoding.UTF8.GetString(data)); };
        service.Connect(name);
        client.Connect(name);

        // two short messages back to back, then one of 600 KB
        string[] messages = { "first.......", "second......é", "large......." + new string('x', 600000) };
        foreach (string message in messages) client.Send(Encoding.UTF8.GetBytes(message));
        WaitFor(atService, messages.Length);
        foreach (string message in messages) service.Send(Encoding.UTF8.GetBytes(message));
        WaitFor(atClient, messages.Length);

        Assert.Equal(messages, atService);
        Assert.Equal(messages, atClient);
        Assert.True(client.IsConnected);
        Assert.Throws<TimeoutException>(() => new MessageChannel(false).Connect(name + "none"));
    }

    private static void WaitFor(List<string> received, int count)
    {
        for (int i = 0; i < 200 && received.Count < count; i++) Thread.Sleep(50);
    }
}
