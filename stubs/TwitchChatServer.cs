// Stand-in do servidor de chat da Twitch (IRC) no loopback. Fala CAP, NICK, JOIN, PING e PONG o
// bastante para o cliente; Say manda uma PRIVMSG, com as tags do espectador, só a quem entrou no
// canal. A cada 30 s manda PING e derruba quem não respondeu o anterior.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class TwitchChatServer : IDisposable
{
    class Client
    {
        public TcpClient Tcp;
        public StreamWriter Writer;
        public string Nick = "", Channel = "";
        public bool WaitingPong;
    }

    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    readonly List<Client> clients = new List<Client>();
    readonly Timer pinger;

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public TwitchChatServer()
    {
        listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
        pinger = new Timer(_ => Ping(), null, 30000, 30000);
    }

    void Accept()
    {
        try
        {
            while (true)
            {
                var tcp = listener.AcceptTcpClient();
                var c = new Client { Tcp = tcp, Writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true } };
                lock (clients) clients.Add(c);
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }
        catch (SocketException) { }
    }

    void Serve(Client c)
    {
        try
        {
            var reader = new StreamReader(c.Tcp.GetStream(), Encoding.UTF8);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var parts = line.Split(new[] { ' ' }, 2);
                var arg = parts.Length > 1 ? parts[1] : "";
                switch (parts[0])
                {
                    case "CAP": Send(c, ":tmi.twitch.tv CAP * ACK :" + arg.Substring(arg.IndexOf(':') + 1)); break;
                    case "NICK": c.Nick = arg; Send(c, ":tmi.twitch.tv 001 " + arg + " :Welcome, GLHF!"); break;
                    case "JOIN": c.Channel = arg; Send(c, ":" + c.Nick + "!" + c.Nick + "@" + c.Nick + ".tmi.twitch.tv JOIN " + arg); break;
                    case "PING": Send(c, ":tmi.twitch.tv PONG tmi.twitch.tv " + arg); break;
                    case "PONG": c.WaitingPong = false; break;
                }
            }
        }
        catch (Exception) { }
        lock (clients) clients.Remove(c);
        c.Tcp.Close();
    }

    static void Send(Client c, string line)
    {
        try { lock (c) c.Writer.WriteLine(line); }
        catch (Exception) { }
    }

    Client[] Snapshot()
    {
        lock (clients) return clients.ToArray();
    }

    void Ping()
    {
        foreach (var c in Snapshot())
        {
            if (c.WaitingPong)
            {
                c.Tcp.Close();
                continue;
            }
            c.WaitingPong = true;
            Send(c, "PING :tmi.twitch.tv");
        }
    }

    /// <summary>O espectador diz o texto no canal (ex.: "#canal"); cor vazia = sem cor escolhida.</summary>
    public void Say(string channel, string viewer, string color, string text)
    {
        var nick = viewer.ToLowerInvariant();
        var line = "@color=" + color + ";display-name=" + viewer + " :" + nick + "!" + nick + "@" + nick +
            ".tmi.twitch.tv PRIVMSG " + channel.ToLowerInvariant() + " :" + text;
        foreach (var c in Snapshot().Where(c => string.Equals(c.Channel, channel, StringComparison.OrdinalIgnoreCase)))
            Send(c, line);
    }

    /// <summary>Derruba todas as conexões, como uma queda de rede.</summary>
    public void DropAll()
    {
        foreach (var c in Snapshot()) c.Tcp.Close();
    }

    public void Dispose()
    {
        pinger.Dispose();
        listener.Stop();
        DropAll();
    }
}
