using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ValheimStreamHUD
{
    /// <summary>
    /// Lê o chat de um canal da Twitch de forma anônima (IRC, sem login) numa thread própria e
    /// reconecta depois de uma queda.
    /// </summary>
    public class TwitchChat
    {
        public static string Host = "irc.chat.twitch.tv";
        public static int Port = 6667;

        /// <summary>O canal como o usuário escreveu, para saber se mudou no F10.</summary>
        public readonly string Channel;
        public volatile string State = "sem canal configurado";
        public volatile bool Ok;
        int count;
        public int Count => count;

        readonly ConcurrentQueue<ChatMessage> received = new ConcurrentQueue<ChatMessage>();
        readonly ManualResetEvent stopping = new ManualResetEvent(false);
        Thread thread;
        TcpClient client;

        public TwitchChat(string channel)
        {
            Channel = channel ?? "";
        }

        /// <summary>Canal vazio: não conecta, e o estado diz isso.</summary>
        public void Start()
        {
            var channel = Channel.Trim().TrimStart('#').ToLowerInvariant();
            if (channel.Length == 0) return;
            thread = new Thread(() => Run(channel)) { IsBackground = true, Name = "TwitchChat" };
            thread.Start();
        }

        public void Stop()
        {
            lock (stopping)
            {
                stopping.Set();
                client?.Close();
            }
            thread?.Join(1000);
        }

        public bool TryTake(out ChatMessage message)
        {
            return received.TryDequeue(out message);
        }

        void Run(string channel)
        {
            while (true)
            {
                State = "conectando...";
                var tcp = new TcpClient();
                lock (stopping)
                {
                    if (stopping.WaitOne(0)) return;
                    client = tcp;
                }
                try
                {
                    tcp.Connect(Host, Port);
                    var stream = tcp.GetStream();
                    var reader = new StreamReader(stream, new UTF8Encoding(false));
                    var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                    // Anônimo: justinfan + números, sem senha.
                    writer.WriteLine("CAP REQ :twitch.tv/tags");
                    writer.WriteLine("NICK justinfan" + new Random().Next(10000, 100000));
                    writer.WriteLine("JOIN #" + channel);
                    string line;
                    while ((line = reader.ReadLine()) != null) Handle(line, writer, channel);
                }
                catch (Exception) { }
                finally { tcp.Close(); }
                Ok = false;
                State = "reconectando...";
                // Uma pausa antes de tentar de novo; Stop acorda daqui na hora.
                if (stopping.WaitOne(2000)) return;
            }
        }

        /// <summary>Uma linha do IRC: [@tags] [:prefixo] COMANDO parâmetros [:texto].</summary>
        void Handle(string line, TextWriter writer, string channel)
        {
            if (line.StartsWith("PING"))
            {
                writer.WriteLine("PONG" + line.Substring(4));
                return;
            }
            string tags = "";
            if (line.StartsWith("@"))
            {
                int space = line.IndexOf(' ');
                tags = line.Substring(1, space - 1);
                line = line.Substring(space + 1);
            }
            var parts = line.Split(new[] { ' ' }, 4);
            if (parts.Length < 3) return;
            if (parts[1] == "JOIN")
            {
                State = "conectado a #" + channel;
                Ok = true;
            }
            else if (parts[1] == "PRIVMSG" && parts.Length == 4)
            {
                var nick = parts[0].TrimStart(':').Split('!')[0];
                var name = Tag(tags, "display-name");
                // Sem cor escolhida pelo espectador, a tag vem vazia e vale o DefaultNameColor.
                received.Enqueue(new ChatMessage(name.Length > 0 ? name : nick, Tag(tags, "color"), parts[3].Substring(1)));
                Interlocked.Increment(ref count);
            }
        }

        static string Tag(string tags, string key)
        {
            foreach (var pair in tags.Split(';'))
                if (pair.StartsWith(key + "=")) return pair.Substring(key.Length + 1);
            return "";
        }
    }
}
