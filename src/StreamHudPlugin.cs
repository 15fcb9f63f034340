using BepInEx;
using UnityEngine;

namespace ValheimStreamHUD
{
    /// <summary>O plugin que o BepInEx carrega: liga a configuração, o HUD e as teclas.</summary>
    [BepInPlugin("valheim.streamhud", "StreamHUD", "1.0.0")]
    public class StreamHudPlugin : BaseUnityPlugin
    {
        HudConfig cfg;
        HudManager hud;
        TwitchChat twitch;
        StreamlabsClient streamlabs;
        float testHoldStart = -1f;
        bool testFired, comboDown;

        void Awake()
        {
            cfg = new HudConfig(Config);
            var go = new GameObject("StreamHUD");
            DontDestroyOnLoad(go);
            hud = go.AddComponent<HudManager>();
            hud.Init(cfg, Logger);
            StartClients();
        }

        /// <summary>(Re)inicia o cliente cujo canal ou token mudou no arquivo.</summary>
        void StartClients()
        {
            if (twitch == null || twitch.Channel != cfg.TwitchChannel.Value)
            {
                twitch?.Stop();
                twitch = new TwitchChat(cfg.TwitchChannel.Value);
                twitch.Start();
            }
            if (streamlabs == null || streamlabs.Token != cfg.StreamlabsSocketToken.Value)
            {
                streamlabs?.Stop();
                streamlabs = new StreamlabsClient(cfg.StreamlabsSocketToken.Value);
                streamlabs.Start();
            }
        }

        void OnDestroy()
        {
            twitch?.Stop();
            streamlabs?.Stop();
        }

        void Update()
        {
            // A escolha do F7 fica salva no arquivo.
            if (cfg.KeyToggleStatus.Value.IsDown()) cfg.ShowStatusBox.Value = !cfg.ShowStatusBox.Value;
            if (cfg.KeyToggleChat.Value.IsDown()) hud.ToggleChat();
            if (cfg.KeyTest.Value.IsDown()) hud.RunTest();
            if (cfg.KeyReload.Value.IsDown())
            {
                Config.Reload();
                hud.Rebuild();
                StartClients();
            }
            if (VRBridge.IsVRActive()) UpdateVRButtons();

            // O que chegou pela rede entra no HUD aqui, na thread principal.
            while (twitch.TryTake(out var message)) hud.AddChat(message);
            while (streamlabs.TryTake(out var alert)) hud.AddAlert(alert);
            hud.SetStatus(twitch.State, twitch.Ok, twitch.Count, streamlabs.State, streamlabs.Ok, streamlabs.Count);
        }

        /// <summary>No VR: segurar VRTestButton dispara o teste uma vez; os dois analógicos juntos mostram/ocultam o status.</summary>
        void UpdateVRButtons()
        {
            if (!VRBridge.IsPressed(cfg.VRTestButton.Value))
            {
                testHoldStart = -1f;
                testFired = false;
            }
            else if (testHoldStart < 0f)
            {
                testHoldStart = Time.unscaledTime;
            }
            else if (!testFired && Time.unscaledTime - testHoldStart >= cfg.VRTestHold.Value)
            {
                testFired = true;
                hud.RunTest();
            }

            bool both = VRBridge.IsPressed("LeftStickClick") && VRBridge.IsPressed("RightStickClick");
            if (both && !comboDown && cfg.VRStatusCombo.Value) cfg.ShowStatusBox.Value = !cfg.ShowStatusBox.Value;
            comboDown = both;
        }
    }
}
