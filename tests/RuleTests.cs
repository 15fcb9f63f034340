/*
 * Checks the rules the tasks rest on: the chat's size and lifetime limits, the alert queue's order
 * and cap, the per-type alert texts, HudConfig's parsing fallbacks and the escaping of viewer
 * text. Most tests write their own cfg before Host.Start and then push ChatMessage and StreamAlert
 * values straight into Hud, with no network involved. WelcomeTest = false keeps the welcome
 * message at four seconds out of the texts being counted.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using Example;
using UnityEngine;
using ValheimStreamHUD;
using Xunit;

namespace Tests
{
    /// <summary>As regras em que as tarefas se apoiam.</summary>
    public class RuleTests : HostTest
    {
        [Fact]
        public void ChatKeepsTheNewestMessagesAndDropsThemAfterTheirLifetime()
        {
            WriteConfig("[Geral]\nWelcomeTest = false\n[Chat]\nMaxMessages = 2\nMessageLifetime = 5\n");
            Host.Start();
            Hud.AddChat(new ChatMessage("a", null, "um"));
            Hud.AddChat(new ChatMessage("b", null, "dois"));
            Hud.AddChat(new ChatMessage("c", null, "três"));
            // At 4.5 s the messages are still within their 5 s life; the tags around each body let
            // >um< match the message text only, and dois must come before três, oldest first.
            Run(4.5f);
            var text = Host.Text("Chat");
            Assert.DoesNotContain(">um<", text);
            Assert.True(text.IndexOf(">dois<") < text.IndexOf(">três<"));
            // At 5.5 s every message is past its lifetime, so the panel falls back to its
            // placeholder.
            Run(1f);
            Assert.Contains("Aguardando mensagens do chat", Host.Text("Chat"));
        }

        [Fact]
        public void AlertsPlayInOrderAndAtMostTwentyWait()
        {
            WriteConfig("[Geral]\nWelcomeTest = false\n[Alertas]\nDuration = 1\n");
            Host.Start();
            for (int i = 0; i < 25; i++) Hud.AddAlert(new StreamAlert { Type = "follow", Name = "A" + i });
            var seen = new List<string>();
            // 750 steps of 1/30 s cover 25 s; seen records the alert text each time it changes to
            // a new non-empty value, so each alert counts once as long as its text stays fixed
            // while shown.
            for (int frame = 0; frame < 30 * 25; frame++)
            {
                Engine.Step(1f / 30f);
                var text = Host.Text("Alert");
                if (text.Length > 0 && (seen.Count == 0 || seen[seen.Count - 1] != text)) seen.Add(text);
            }
            // Only A0 to A19 ever appear, in order, so of the 25 queued alerts the last five are
            // the ones left out.
            Assert.Equal(20, seen.Count);
            for (int i = 0; i < 20; i++) Assert.Contains("<noparse>A" + i + "</noparse>", seen[i]);
        }

        [Fact]
        public void AlertsEnabledOffKeepsAlertsOut()
        {
            WriteConfig("[Alertas]\nEnabled = false\n");
            Host.Start();
            Press(KeyCode.F9);
            Run(5f);
            // With alerts off, F9 still writes its test line to the chat, but the alert panel
            // stays empty for the whole 5 s.
            Assert.Equal("", Host.Text("Alert"));
            Assert.Contains("Teste: alerta de follow", Host.Text("Chat"));
        }

        [Fact]
        public void ParseVectorAndParseColorFallBackOnUnreadableText()
        {
            var fallback = new Vector3(9f, 9f, 9f);
            // The text is trimmed and read as comma-separated numbers, so padded values still
            // parse and y is -0.15; two parts, a non-number or null each give back the fallback
            // unchanged.
            Assert.Equal(-0.15f, HudConfig.ParseVector(" 0.17, -0.15, 0.60 ", fallback).y);
            Assert.Equal(fallback, HudConfig.ParseVector("1, 2", fallback));
            Assert.Equal(fallback, HudConfig.ParseVector("1, 2, x", fallback));
            Assert.Equal(fallback, HudConfig.ParseVector(null, fallback));

            var gold = new Color(1f, 0.84f, 0.25f);
            // Alpha comes from the last two hex digits: 0xD9 / 255 ≈ 0.85.
            Assert.Equal(0xD9 / 255f, HudConfig.ParseColor("#140B06D9", gold).a);
            // The spaces must be trimmed before TryParseHtmlString, which needs a leading #; six
            // digits get alpha FF.
            Assert.Equal(0x6A / 255f, HudConfig.ParseColor(" #E6C36A ", gold).b);
            // Without # or with five digits TryParseHtmlString returns false, and the fallback
            // comes back as is.
            Assert.Equal(gold, HudConfig.ParseColor("E6C36A", gold));
            Assert.Equal(gold, HudConfig.ParseColor("#E6C36", gold));
            Assert.Equal(gold, HudConfig.ParseColor(null, gold));
        }

        [Fact]
        public void EachAlertTypeHasItsTemplateAndLabel()
        {
            WriteConfig("[Geral]\nWelcomeTest = false\n[Alertas]\nDuration = 1\n");
            Host.Start();
            // Every alert carries Name N, Amount 5, Count 3 and Gifter G, so each body shows which
            // field its type reads: bits and donation use Amount, while resub, subMysteryGift,
            // raid and host use Count. Donation with a capital D gets the generic ALERTA label and
            // only the name, so type matching is case-sensitive.
            var expected = new[]
            {
                ("follow", "NOVO MEMBRO DO CLÃ", "N</noparse></b></color> se juntou ao clã!"),
                ("subscription", "JURAMENTO DE LEALDADE", "N</noparse></b></color> jurou lealdade (sub)!"),
                ("resub", "JURAMENTO DE LEALDADE", "renovou o juramento por <noparse>3</noparse> meses!"),
                ("giftsub", "JURAMENTO DE LEALDADE", "G</noparse></b></color> presenteou <color=#FF4A3D><b><noparse>N"),
                ("subMysteryGift", "JURAMENTO DE LEALDADE", "distribuiu <noparse>3</noparse> juramentos ao clã!"),
                ("bits", "OFERENDA DE BITS", "ofertou <noparse>5</noparse> bits!"),
                ("donation", "OFERENDA AO SAQUE", "ofertou <noparse>5</noparse> ao saque!"),
                ("raid", "INVASÃO!", "invadiu com <noparse>3</noparse> vikings!"),
                ("host", "INVASÃO!", "hospedou a live com <noparse>3</noparse> vikings!"),
                ("Donation", "ALERTA", "<noparse>N</noparse></b></color>"),
            };
            foreach (var (type, label, body) in expected)
            {
                Hud.AddAlert(new StreamAlert { Type = type, Name = "N", Amount = "5", Count = "3", Gifter = "G" });
                // With Duration = 1, an alert is on the panel at 0.2 s and gone after 1.2 s,
                // before the next one is added.
                Run(0.2f);
                Assert.Contains("<b>" + label + "</b>", Host.Text("Alert"));
                Assert.Contains(body, Host.Text("Alert"));
                Run(1f);
            }

            // ShowLabel = true must be the line Save wrote; after F10 reloads it, the raid's label
            // drops out.
            EditConfig("ShowLabel = true", "ShowLabel = false");
            Press(KeyCode.F10);
            Hud.AddAlert(new StreamAlert { Type = "raid", Name = "N", Count = "3" });
            Run(0.2f);
            Assert.DoesNotContain("INVASÃO!", Host.Text("Alert"));
        }

        [Fact]
        public void AnEmptyFontHintDoesNotRebuildTheHudEveryCheck()
        {
            WriteConfig("[Estilo]\nFontHint = \n");
            Host.Start();
            var chat = Host.Panel("Chat");
            Run(5f);
            // Assert.Same compares references, so a rebuilt HUD with a new chat panel fails even
            // if it looks the same; five seconds give the repeated check time to run.
            Assert.Same(chat, Host.Panel("Chat"));
        }

        [Fact]
        public void ViewerTextCannotInjectRichText()
        {
            Host.Start();
            // Name and message carry </noparse> and tags of their own, and each must come out
            // inside one <noparse> span; in the message case, the viewer's </noparse> cannot stay
            // right after the opening <noparse>, or the second assert would not match.
            Hud.AddChat(new ChatMessage("<b>x</noparse>", "#FF0000", "</noparse><size=300>oi"));
            Hud.AddAlert(new StreamAlert { Type = "donation", Name = "</noparse><i>n", Message = "</noparse><size=1>m" });
            Run(0.6f);
            Assert.Contains("<noparse><b>x</noparse>", Host.Text("Chat"));
            Assert.Contains("<noparse><size=300>oi</noparse>", Host.Text("Chat"));
            Assert.Contains("<noparse><i>n</noparse>", Host.Text("Alert"));
            Assert.Contains("<noparse><size=1>m</noparse>", Host.Text("Alert"));
        }
    }
}
