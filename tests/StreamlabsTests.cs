/*
 * Runs the Streamlabs client against a local socket server started with the token tok, which the
 * tests feed with JSON events through Emit. Connect builds and starts a client and waits for its
 * State to reach the expected text, and Take drains TryTake until enough alerts arrive or the wait
 * ends. One test goes through the whole plugin and reads the panels; the others check the client's
 * alerts, count and state directly. Dispose stops every client before the server goes down.
 */
using System.Collections.Generic;
using Example;
using ValheimStreamHUD;
using Xunit;

namespace Tests
{
    /// <summary>Os alertas do Streamlabs, contra o stand-in do servidor de sockets no loopback.</summary>
    public class StreamlabsTests : HostTest
    {
        /// <summary>
        /// Field initializers of a derived class run before the base constructor, so the server is
        /// already up when HostTest's setup runs.
        /// </summary>
        readonly StreamlabsServer server = Host.StartStreamlabsServer("tok");
        readonly List<StreamlabsClient> clients = new List<StreamlabsClient>();

        public override void Dispose()
        {
            base.Dispose();
            clients.ForEach(c => c.Stop());
            server.Dispose();
        }

        StreamlabsClient Connect(string token, string state = "conectado")
        {
            var client = new StreamlabsClient(token);
            clients.Add(client);
            client.Start();
            // RunUntil reports whether the condition came true, so a client stuck in another state
            // fails here.
            Assert.True(RunUntil(() => client.State == state));
            return client;
        }

        static List<StreamAlert> Take(StreamlabsClient client, int count)
        {
            var alerts = new List<StreamAlert>();
            // Alerts gather across calls; the list can exceed count if several arrive together, or
            // fall short if the wait ends first, so callers check Count.
            RunUntil(() =>
            {
                while (client.TryTake(out var a)) alerts.Add(a);
                return alerts.Count >= count;
            }, 5);
            return alerts;
        }

        [Fact]
        public void EmittedAlertsReachTheAlertPanel()
        {
            WriteConfig("[Streamlabs]\nSocketToken = tok\n[Alertas]\nDuration = 1\n");
            Host.Start();
            // The status says conectado once the plugin's client has joined with the token from
            // the cfg, and events are emitted only after that.
            Assert.True(RunUntil(() => Host.Text("Status").Contains("conectado")));
            server.Emit("{\"type\":\"donation\",\"message\":[{\"name\":\"Torvi\",\"amount\":10,\"formatted_amount\":\"R$ 10,00\",\"message\":\"Hidromel!\"}]}");
            server.Emit("{\"type\":\"resub\",\"message\":[{\"name\":\"Bjorn\",\"months\":6}]}");
            // Duration = 1 keeps the first alert short so the resub shows within the wait; the
            // donation body shows formatted_amount, not amount.
            Assert.True(RunUntil(() => Host.Text("Alert").Contains("ofertou <noparse>R$ 10,00</noparse> ao saque!")));
            Assert.Contains("<noparse>Hidromel!</noparse>", Host.Text("Alert"));
            Assert.True(RunUntil(() => Host.Text("Alert").Contains("renovou o juramento por <noparse>6</noparse> meses!")));
            // (2 alertas) counts both emitted events.
            Assert.Contains("(2 alertas)", Host.Text("Status"));
        }

        [Fact]
        public void EachTypeTakesItsFields()
        {
            var client = Connect("tok");
            // A subscription with a gifter comes out as type giftsub, with Gifter set.
            server.Emit("{\"type\":\"subscription\",\"message\":[{\"name\":\"Ivar\",\"gifter\":\"Floki\"}]}");
            server.Emit("{\"type\":\"resub\",\"message\":[{\"name\":\"Bjorn\",\"months\":6,\"message\":\"Skål\"}]}");
            server.Emit("{\"type\":\"raid\",\"message\":[{\"name\":\"Harald\",\"raiders\":42}]}");
            server.Emit("{\"type\":\"host\",\"message\":[{\"name\":\"Ubbe\",\"viewers\":7}]}");
            server.Emit("{\"type\":\"subMysteryGift\",\"message\":[{\"name\":\"Rollo\",\"amount\":5}]}");
            // months, raiders, viewers and the mystery gift's amount all go to Count, while bits
            // keep amount in Amount (a JSON string here) and leave Count empty.
            server.Emit("{\"type\":\"bits\",\"message\":[{\"name\":\"Torvi\",\"amount\":\"500\"}]}");
            var a = Take(client, 6);
            Assert.Equal(6, a.Count);
            Assert.Equal(("giftsub", "Ivar", "Floki"), (a[0].Type, a[0].Name, a[0].Gifter));
            Assert.Equal(("resub", "6", "Skål"), (a[1].Type, a[1].Count, a[1].Message));
            Assert.Equal(("raid", "42"), (a[2].Type, a[2].Count));
            Assert.Equal(("host", "7"), (a[3].Type, a[3].Count));
            Assert.Equal(("subMysteryGift", "5"), (a[4].Type, a[4].Count));
            Assert.Equal(("bits", "500", ""), (a[5].Type, a[5].Amount, a[5].Count));
        }

        [Fact]
        public void EveryEntryIsAnAlertAndBookkeepingEventsAreSkipped()
        {
            var client = Connect("tok");
            // streamlabels carries an object rather than an array and alertPlaying is bookkeeping;
            // neither yields an alert, while follow's two entries give two, and Count counts only
            // those.
            server.Emit("{\"type\":\"streamlabels\",\"message\":{\"name\":\"x\"}}");
            server.Emit("{\"type\":\"alertPlaying\",\"message\":[{\"name\":\"y\"}]}");
            server.Emit("{\"type\":\"follow\",\"message\":[{\"name\":\"A\"},{\"name\":\"B\"}]}");
            var a = Take(client, 2);
            Assert.Equal(new[] { "A", "B" }, a.ConvertAll(x => x.Name));
            Assert.Equal(2, client.Count);
        }

        [Fact]
        public void ARefusedTokenSaysSoAndStaysOff()
        {
            // A token the server refuses leaves State at token recusado; the further wait shows it
            // moves to no other state, and Ok stays false.
            var client = Connect("outro", "token recusado");
            RunUntil(() => false, 3);
            Assert.Equal("token recusado", client.State);
            Assert.False(client.Ok);
        }
    }
}
