using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using ValheimStreamHUD;

namespace Example
{
    /// <summary>
    /// O papel do jogo e do BepInEx: câmera principal, fonte do jogo, jogador num mundo e o
    /// plugin num GameObject, como o chainloader faz.
    /// </summary>
    public static class Host
    {
        public static StreamHudPlugin Start()
        {
            new GameObject("Main Camera").AddComponent<Camera>();
            new TMP_FontAsset { name = "AveriaSerifLibre-Bold" };
            Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
            return new GameObject("BepInEx_Manager").AddComponent<StreamHudPlugin>();
        }

        /// <summary>Sobe o stand-in do chat da Twitch no loopback e aponta o cliente para ele.</summary>
        public static TwitchChatServer StartTwitchServer()
        {
            var server = new TwitchChatServer();
            TwitchChat.Host = "127.0.0.1";
            TwitchChat.Port = server.Port;
            return server;
        }

        /// <summary>Sobe o stand-in do Streamlabs com esse token e aponta o cliente para ele.</summary>
        public static StreamlabsServer StartStreamlabsServer(string token)
        {
            var server = new StreamlabsServer(token);
            StreamlabsClient.Url = "ws://127.0.0.1:" + server.Port;
            return server;
        }

        /// <summary>O painel vivo com esse nome (Chat, Alert ou Status).</summary>
        public static CanvasGroup Panel(string name)
        {
            return Array.FindLast(Resources.FindObjectsOfTypeAll<CanvasGroup>(), g => g.gameObject.name == "StreamHUD_" + name);
        }

        public static string Text(string name)
        {
            return Panel(name).GetComponentInChildren<TextMeshProUGUI>().text;
        }
    }

    /// <summary>Imprime o texto de cada painel quando muda, e quando ele aparece ou some.</summary>
    public class PanelWatcher
    {
        readonly Dictionary<string, string> texts = new Dictionary<string, string>();
        readonly Dictionary<string, bool> shown = new Dictionary<string, bool>();

        public void Print()
        {
            foreach (var name in new[] { "Status", "Chat", "Alert" })
            {
                var panel = Host.Panel(name);
                if (panel == null) continue;
                var text = Regex.Replace(Host.Text(name), "<[^>]*>", "");
                if (text.Length > 0 && (!texts.TryGetValue(name, out var was) || was != text))
                {
                    texts[name] = text;
                    Console.WriteLine("[" + name + "] " + text.Replace("\n", "\n    "));
                }
                bool visible = panel.alpha > 0f;
                if (visible != shown.GetValueOrDefault(name))
                {
                    shown[name] = visible;
                    Console.WriteLine("[" + name + "] " + (visible ? "apareceu" : "sumiu"));
                }
            }
        }
    }
}
