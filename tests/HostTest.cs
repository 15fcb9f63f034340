using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using ValheimStreamHUD;
using ValheimVRMod.VRCore;
using Xunit;

// Os stand-ins guardam estado em estáticos, então os testes rodam um por vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Cada teste começa do zero: sem objetos, sem arquivo de configuração, sem VR.</summary>
    public abstract class HostTest : IDisposable
    {
        protected const string ConfigPath = "BepInEx/config/valheim.streamhud.cfg";

        protected HostTest()
        {
            Engine.Reset();
            Player.m_localPlayer = null;
            VRPlayer.leftHand = VRPlayer.rightHand = null;
            VRPlayer.leftHandBone = null;
            if (Directory.Exists("BepInEx")) Directory.Delete("BepInEx", true);
        }

        public virtual void Dispose()
        {
            Engine.Reset();
        }

        protected static HudManager Hud => Resources.FindObjectsOfTypeAll<HudManager>()[0];

        /// <summary>Grava o arquivo de configuração, como o usuário que o editou.</summary>
        protected static void WriteConfig(string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, text);
        }

        protected static void EditConfig(string from, string to)
        {
            var text = File.ReadAllText(ConfigPath);
            Assert.Contains(from, text);
            File.WriteAllText(ConfigPath, text.Replace(from, to));
        }

        protected static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds * 30); i++) Engine.Step(1f / 30f);
        }

        protected static void Press(KeyCode key)
        {
            Input.Press(key);
            Engine.Step(1f / 30f);
        }

        /// <summary>Roda frames em tempo real até a condição valer (para o que chega pela rede).</summary>
        protected static bool RunUntil(Func<bool> done, double seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                Engine.Step(1f / 30f);
                if (done()) return true;
                Thread.Sleep(10);
            }
            return false;
        }
    }
}
