using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Roda o plugin como o jogo rodaria, ~30 frames por segundo, até a entrada acabar. Uma linha
    /// com o nome de uma tecla (F7, F8, F9, F10) aperta essa tecla por uma frame; "chat" faz um
    /// espectador falar no stand-in da Twitch e "alert" emite um evento no do Streamlabs, que aceita
    /// o token passado como argumento.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var input = new ConcurrentQueue<string>();
            bool ended = false;
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) input.Enqueue(line.Trim());
                ended = true;
            }) { IsBackground = true }.Start();

            var twitch = Host.StartTwitchServer();
            Console.WriteLine("Stand-in do chat da Twitch ouvindo em 127.0.0.1:" + twitch.Port);
            var streamlabs = Host.StartStreamlabsServer(args.Length > 0 ? args[0] : "");
            Console.WriteLine("Stand-in do Streamlabs ouvindo em ws://127.0.0.1:" + streamlabs.Port);
            var plugin = Host.Start();
            var watcher = new PanelWatcher();
            var clock = Stopwatch.StartNew();
            double last = 0;
            int quietFrames = 0;
            // Depois do fim da entrada, espera os alertas da fila passarem (1 s sem alerta na tela).
            while (!(ended && input.IsEmpty && quietFrames >= 30))
            {
                while (input.TryDequeue(out var line)) Command(line, twitch, streamlabs);
                Thread.Sleep(33);
                double now = clock.Elapsed.TotalSeconds;
                Engine.Step((float)(now - last));
                last = now;
                watcher.Print();
                quietFrames = Host.Panel("Alert").alpha > 0f ? 0 : quietFrames + 1;
            }
            UnityEngine.Object.Destroy(plugin.gameObject);
        }

        static void Command(string line, TwitchChatServer twitch, StreamlabsServer streamlabs)
        {
            var parts = line.Split(' ', 4);
            if (Enum.TryParse(line, true, out KeyCode key) && key != KeyCode.None)
            {
                Input.Press(key);
            }
            else if (parts[0] == "chat" && parts.Length == 4 && parts[1].StartsWith("#"))
            {
                // chat #canal espectador[:#RRGGBB] texto
                var viewer = parts[2].Split(':', 2);
                twitch.Say(parts[1], viewer[0], viewer.Length > 1 ? viewer[1] : "", parts[3]);
            }
            else if (parts[0] == "alert" && parts.Length > 1)
            {
                streamlabs.Emit(line.Substring(6));
            }
            else if (line.Length > 0)
            {
                Console.WriteLine("Comandos: F7, F8, F9, F10, chat #canal espectador[:#RRGGBB] texto, alert <json do evento>.");
            }
        }
    }
}
