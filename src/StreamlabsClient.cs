/*
 * Turns Streamlabs socket events into StreamAlert items for the main thread. Start runs Run on the
 * thread pool, which connects a WebSocket, hands it to Receive and waits two seconds before each
 * retry after a drop. Receive starts the ping loop on the open packet, sets State and Ok on "40"
 * or "44", and passes "42" events to Parse, which fills the received queue and bumps count. Other
 * threads drain that queue with TryTake and read State, Ok and Count, which is why those are
 * volatile or interlocked. Stop cancels the one token shared by every wait, ending the receive,
 * the pings and the retry delay.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ValheimStreamHUD
{
    /// <summary>
    /// Recebe os eventos do Socket API do Streamlabs (socket.io 2 / Engine.IO 3 sobre WebSocket)
    /// e os transforma em alertas; reconecta depois de uma queda.
    /// </summary>
    public class StreamlabsClient
    {
        /// <summary>
        /// Read when Run builds the URI, so changing it only affects clients started afterwards.
        /// </summary>
        public static string Url = "wss://sockets.streamlabs.com";

        /// <summary>Os tipos que viram alerta (os de TemplateFor); o resto é controle do Streamlabs.</summary>
        static readonly HashSet<string> AlertTypes = new HashSet<string>
        {
            "follow", "subscription", "resub", "giftsub", "subMysteryGift", "bits", "donation", "raid", "host"
        };

        /// <summary>O token como está no arquivo, para saber se mudou no F10.</summary>
        public readonly string Token;
        /// <summary>
        /// Keeps this starting text when Start skips an empty token, because Run never executes.
        /// </summary>
        public volatile string State = "sem token configurado";
        public volatile bool Ok;
        int count;
        public int Count => count;

        readonly ConcurrentQueue<StreamAlert> received = new ConcurrentQueue<StreamAlert>();
        /// <summary>
        /// One source for the connect, receive, ping and retry waits, so the single Cancel in Stop
        /// ends all of them.
        /// </summary>
        readonly CancellationTokenSource stopping = new CancellationTokenSource();
        Task task;

        public StreamlabsClient(string token)
        {
            Token = token ?? "";
        }

        /// <summary>Token vazio: não conecta, e o estado diz isso.</summary>
        public void Start()
        {
            // A whitespace-only token counts as empty; task stays null, so Stop only cancels.
            if (Token.Trim().Length == 0) return;
            task = Task.Run(Run);
        }

        public void Stop()
        {
            stopping.Cancel();
            // Waits at most one second; Run may still be unwinding after Stop returns.
            task?.Wait(1000);
        }

        public bool TryTake(out StreamAlert alert)
        {
            return received.TryDequeue(out alert);
        }

        async Task Run()
        {
            var uri = new Uri(Url + "/socket.io/?EIO=3&transport=websocket&token=" + Uri.EscapeDataString(Token.Trim()));
            while (true)
            {
                State = "conectando...";
                try
                {
                    using (var socket = new ClientWebSocket())
                    {
                        await socket.ConnectAsync(uri, stopping.Token);
                        // Only a refused token returns false, which ends Run with no retry and
                        // keeps its "token recusado" state; a normal close returns true and falls
                        // through to the reconnect wait.
                        if (!await Receive(socket)) return;
                    }
                }
                catch (Exception) { }
                // Reached after a close or any exception, including cancellation during connect or
                // receive; in that case the delay below throws at once and Run returns.
                Ok = false;
                State = "reconectando...";
                // Uma pausa antes de tentar de novo; Stop acorda daqui na hora.
                try { await Task.Delay(2000, stopping.Token); }
                catch (OperationCanceledException) { return; }
            }
        }

        /// <summary>Lê os pacotes até a conexão cair; false quando o servidor recusou o token.</summary>
        async Task<bool> Receive(ClientWebSocket socket)
        {
            var buffer = new byte[8192];
            while (true)
            {
                var packet = await ReadMessage(socket, buffer);
                if (packet == null) return true;
                if (packet.StartsWith("0{"))
                {
                    // Substring(1) drops the leading "0", leaving the JSON whose pingInterval, in
                    // milliseconds, sets the ping period; the task is not awaited so reading
                    // continues.
                    _ = Ping(socket, (int)JObject.Parse(packet.Substring(1))["pingInterval"]);
                }
                else if (packet == "40")
                {
                    State = "conectado";
                    Ok = true;
                }
                else if (packet.StartsWith("44"))
                {
                    // A "44" error packet is the server's answer to a bad token.
                    State = "token recusado";
                    Ok = false;
                    return false;
                }
                else if (packet.StartsWith("42"))
                {
                    // Dropping "42" leaves the JSON array, e.g. ["event",{...}].
                    Parse(packet.Substring(2));
                }
            }
        }

        async Task<string> ReadMessage(ClientWebSocket socket, byte[] buffer)
        {
            using (var data = new MemoryStream())
            {
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), stopping.Token);
                    // Null tells Receive the server closed the socket, which counts as a drop.
                    if (result.MessageType == WebSocketMessageType.Close) return null;
                    // Fragments are appended until EndOfMessage, so a message larger than the
                    // 8192-byte buffer is joined before decoding.
                    data.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);
                return Encoding.UTF8.GetString(data.ToArray());
            }
        }

        /// <summary>No Engine.IO 3 quem pinga é o cliente: "2" a cada pingInterval, o servidor responde "3".</summary>
        async Task Ping(ClientWebSocket socket, int interval)
        {
            var ping = new ArraySegment<byte>(Encoding.UTF8.GetBytes("2"));
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    // The delay comes first, so the first "2" goes out one full interval after the
                    // open packet.
                    await Task.Delay(interval, stopping.Token);
                    await socket.SendAsync(ping, WebSocketMessageType.Text, true, stopping.Token);
                }
            }
            catch (Exception) { }
        }

        /// <summary>["event",{"type":...,"message":[...]}]: um alerta por item da lista message.</summary>
        void Parse(string json)
        {
            // Element 0 is the event name; element 1 holds type and message.
            var ev = JArray.Parse(json)[1];
            var type = (string)ev["type"] ?? "";
            // Unknown types and payloads whose message is not a list yield no alert.
            if (!AlertTypes.Contains(type) || !(ev["message"] is JArray entries)) return;
            foreach (var entry in entries)
            {
                var gifter = Field(entry, "gifter");
                var amount = Field(entry, "formatted_amount");
                received.Enqueue(new StreamAlert
                {
                    // Um sub que diz quem deu de presente é um giftsub.
                    Type = type == "subscription" && gifter.Length > 0 ? "giftsub" : type,
                    Name = Field(entry, "name"),
                    Amount = amount.Length > 0 ? amount : Field(entry, "amount"),
                    Count = Field(entry, CountField(type)),
                    Message = Field(entry, "message"),
                    Gifter = gifter
                });
                // Counted per queued alert, so one event with three entries adds three.
                Interlocked.Increment(ref count);
            }
        }

        /// <summary>
        /// Example: a resub entry with "months":"5" gives Count "5"; types not listed use an empty
        /// key, which leaves Count empty.
        /// </summary>
        static string CountField(string type)
        {
            switch (type)
            {
                case "resub": return "months";
                case "raid": return "raiders";
                case "host": return "viewers";
                case "subMysteryGift": return "amount";
                default: return "";
            }
        }

        static string Field(JToken entry, string key)
        {
            // A missing key or JSON null becomes "", and a number is converted to its text, e.g. 5
            // gives "5".
            return (string)entry[key] ?? "";
        }
    }
}
