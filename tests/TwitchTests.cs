/*
 * Drives the plugin's Twitch chat against a local chat server, which the tests feed with
 * Say(channel, name, colour, text) and can cut with DropAll. Connect writes only the channel to
 * the cfg, starts the plugin and waits for the status line, so each test begins connected. The
 * asserts read the chat panel and the status box.
 */
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>O chat da Twitch, pelo plugin, contra o stand-in do servidor no loopback.</summary>
    public class TwitchTests : HostTest
    {
        readonly TwitchChatServer server = Host.StartTwitchServer();

        public override void Dispose()
        {
            base.Dispose();
            server.Dispose();
        }

        void Connect(string channel)
        {
            WriteConfig("[Twitch]\nChannel = " + channel + "\n");
            Host.Start();
            // The status always names #meucanal, so both #MeuCanal and meucanal in the cfg end up
            // as one lower-case name with a single #.
            Assert.True(RunUntil(() => Host.Text("Status").Contains("conectado a #meucanal")));
        }

        [Fact]
        public void MessagesSaidInTheChannelReachTheChatPanelInOrder()
        {
            Connect("#MeuCanal");
            server.Say("#meucanal", "Ragnar", "#FF0000", "Skål!");
            server.Say("#meucanal", "Bjorn", "#00FF00", "Por Odin");
            Assert.True(RunUntil(() => Host.Text("Chat").Contains("Por Odin")));
            var text = Host.Text("Chat");
            // Each line carries the sender's colour and a bold, unparsed name, and Ragnar's must
            // come first.
            Assert.True(text.IndexOf("<color=#FF0000><b><noparse>Ragnar") < text.IndexOf("<color=#00FF00><b><noparse>Bjorn"));
            Assert.True(RunUntil(() => Host.Text("Status").Contains("(2 msgs)")));

            // The edited line must match the one written with #MeuCanal; after F10 the client
            // joins #outro instead.
            EditConfig("Channel = #MeuCanal", "Channel = outro");
            Press(KeyCode.F10);
            Assert.True(RunUntil(() => Host.Text("Status").Contains("conectado a #outro")));
        }

        [Fact]
        public void OnlyTheConfiguredChannelIsShownAndNoColourTakesTheDefault()
        {
            Connect("meucanal");
            server.Say("#outro", "Floki", "#FF0000", "não");
            server.Say("#meucanal", "Ivar", "", "sim");
            Assert.True(RunUntil(() => Host.Text("Chat").Contains("sim")));
            Assert.DoesNotContain("Floki", Host.Text("Chat"));
            // An empty colour takes #E6C36A, and the message sent to #outro never shows.
            Assert.Contains("<color=#E6C36A><b><noparse>Ivar", Host.Text("Chat"));
        }

        [Fact]
        public void AnEmptyChannelConnectsNowhereAndSaysSo()
        {
            Host.Start();
            RunUntil(() => false, 1);
            // With no channel in the cfg, the status shows this text in #FF6A5A instead of
            // connecting.
            Assert.Contains("Twitch: <color=#FF6A5A><noparse>sem canal configurado", Host.Text("Status"));
        }

        [Fact]
        public void ADroppedConnectionComesBack()
        {
            Connect("meucanal");
            server.DropAll();
            // After DropAll the status must pass through reconectando and come back to connected,
            // with messages flowing again.
            Assert.True(RunUntil(() => Host.Text("Status").Contains("reconectando")));
            Assert.True(RunUntil(() => Host.Text("Status").Contains("conectado a #meucanal")));
            server.Say("#meucanal", "Ragnar", "", "voltei");
            Assert.True(RunUntil(() => Host.Text("Chat").Contains("voltei")));
        }
    }
}
