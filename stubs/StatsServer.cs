// Stand-in for the stats server the mod posts its end-of-game stats to: an HTTP listener on
// 127.0.0.1 that keeps each JSON body it receives.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

public sealed class StatsServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();

    public StatsServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Address = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(Address);
        listener.Start();
        Task.Run(Serve);
    }

    public string Address { get; }

    /// <summary>The bodies posted so far, in the order they came.</summary>
    public BlockingCollection<string> Received { get; } = new BlockingCollection<string>();

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (!listener.IsListening)
            {
                return;
            }
            using (var reader = new StreamReader(context.Request.InputStream))
                Received.Add(await reader.ReadToEndAsync());
            context.Response.StatusCode = 200;
            context.Response.Close();
        }
    }

    public void Dispose() => listener.Close();
}
