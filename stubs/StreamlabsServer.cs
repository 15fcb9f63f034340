// Stand-in do servidor de sockets do Streamlabs no loopback (HttpListener com WebSocket), falando
// socket.io 2 / Engine.IO 3: abre com 0{...} e 40, responde 3 a cada 2, e Emit manda
// 42["event",{...}] aos sockets do token. Outro token recebe o erro 44 e a conexão é fechada.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class StreamlabsServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly string token;
    readonly List<WebSocket> sockets = new List<WebSocket>();

    public int Port { get; }

    public StreamlabsServer(string token)
    {
        this.token = token;
        // O HttpListener não escolhe porta sozinho: pega uma livre com um TcpListener.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
        listener.Start();
        Task.Run(Accept);
    }

    async Task Accept()
    {
        try
        {
            while (true) _ = Serve(await listener.GetContextAsync());
        }
        catch (Exception) { }
    }

    async Task Serve(HttpListenerContext context)
    {
        if (!context.Request.IsWebSocketRequest || context.Request.Url.AbsolutePath != "/socket.io/")
        {
            context.Response.StatusCode = 400;
            context.Response.Close();
            return;
        }
        var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
        try
        {
            Send(socket, "0{\"sid\":\"" + Guid.NewGuid().ToString("N") + "\",\"upgrades\":[],\"pingInterval\":25000,\"pingTimeout\":60000}");
            if (context.Request.QueryString["token"] != token)
            {
                Send(socket, "44\"token inválido\"");
                await socket.CloseAsync(WebSocketCloseStatus.PolicyViolation, "token", CancellationToken.None);
                return;
            }
            Send(socket, "40");
            lock (sockets) sockets.Add(socket);
            var buffer = new byte[1024];
            while (true)
            {
                var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close) break;
                if (Encoding.UTF8.GetString(buffer, 0, result.Count) == "2") Send(socket, "3");
            }
        }
        catch (Exception) { }
        lock (sockets) sockets.Remove(socket);
        socket.Dispose();
    }

    static void Send(WebSocket socket, string text)
    {
        var bytes = new ArraySegment<byte>(Encoding.UTF8.GetBytes(text));
        lock (socket) socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None).Wait();
    }

    /// <summary>Manda o JSON de um evento (ex.: {"type":"donation","message":[...]}) aos sockets do token.</summary>
    public void Emit(string eventJson)
    {
        WebSocket[] open;
        lock (sockets) open = sockets.ToArray();
        foreach (var socket in open)
        {
            try { Send(socket, "42[\"event\"," + eventJson + "]"); }
            catch (Exception) { }
        }
    }

    public void Dispose()
    {
        listener.Close();
    }
}
