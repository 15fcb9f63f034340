using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BepInEx.Logging;
using TMPro;
using UnityEngine;

namespace ValheimStreamHUD
{
    /// <summary>Recebe chat e alertas e os mostra no HUD (no pulso/na frente da cabeça no VR, nos cantos da tela no monitor).</summary>
    public class HudManager : MonoBehaviour
    {
        HudConfig cfg;
        ManualLogSource log;

        public void Init(HudConfig config, ManualLogSource logger)
        {
            cfg = config;
            log = logger;
            // Também roda logo antes de renderizar, pra pose do VR desta frame não atrasar.
            Application.onBeforeRender += UpdatePoses;
            Rebuild();
        }

        void OnDestroy()
        {
            Application.onBeforeRender -= UpdatePoses;
        }

        /// <summary>Mensagens visíveis no chat (as mais antigas saem primeiro).</summary>
        readonly List<ChatMessage> lines = new List<ChatMessage>();
        readonly Queue<StreamAlert> alertQueue = new Queue<StreamAlert>();
        bool chatVisible = true;
        float chatViewAlpha = 1f;  // o quanto aparece do chat SÓ pela posição do punho
        float anchorMissingSince = -1f;
        bool warnedAnchor;

        public void AddChat(ChatMessage m)
        {
            // Any time the caller set is overwritten, so ChatMessageLifetime counts from arrival
            // in the HUD.
            m.Time = Time.unscaledTime;
            lines.Add(m);
            // The cap is at least 1 even when ChatMaxMessages is zero or negative. With a max of
            // 8, the ninth message drops the oldest.
            while (lines.Count > Mathf.Max(1, cfg.ChatMaxMessages.Value))
                lines.RemoveAt(0);
            chatDirty = true;
        }

        public void AddAlert(StreamAlert a)
        {
            // At most 20 alerts wait. Further ones are dropped, and queued ones are never
            // replaced. With AlertsEnabled off, none enter.
            if (cfg.AlertsEnabled.Value && alertQueue.Count < 20) alertQueue.Enqueue(a);
        }

        /// <summary>Alertas de mentira, um por tipo, pra prévia da estilização.</summary>
        static readonly StreamAlert[] TestAlerts =
        {
            new StreamAlert { Type = "follow", Name = "Ragnar" },
            new StreamAlert { Type = "subscription", Name = "Lagertha" },
            new StreamAlert { Type = "resub", Name = "Bjorn", Count = "6", Message = "Pelo trono de Odin!" },
            new StreamAlert { Type = "giftsub", Name = "Ivar", Gifter = "Floki" },
            new StreamAlert { Type = "subMysteryGift", Name = "Rollo", Count = "5" },
            new StreamAlert { Type = "bits", Name = "Ubbe", Amount = "500" },
            new StreamAlert { Type = "donation", Name = "Torvi", Amount = "R$ 10,00", Message = "Hidromel pra todos!" },
            new StreamAlert { Type = "raid", Name = "Harald", Count = "42" }
        };
        int testIndex;

        /// <summary>Manda uma mensagem e um alerta de mentira, pra ver se está tudo no lugar.</summary>
        public void RunTest()
        {
            // The modulo cycles through every type in order, one per call.
            var a = TestAlerts[testIndex % TestAlerts.Length];
            testIndex++;
            AddChat(new ChatMessage("Odin", "#E6C36A", "Teste: alerta de " + a.Type));
            AddAlert(a);
            log.LogInfo("Teste disparado: " + a.Type);
        }

        /// <summary>Nome e cor dos cabeçalhos dos alertas.</summary>
        static (string Label, Color Color) StyleFor(string type)
        {
            // Unknown or null types fall back to the generic label with the gold color.
            switch (type)
            {
                case "follow": return ("NOVO MEMBRO DO CLÃ", new Color(0.9f, 0.76f, 0.42f));
                case "subscription":
                case "resub":
                case "giftsub":
                case "subMysteryGift": return ("JURAMENTO DE LEALDADE", new Color(0.62f, 0.42f, 0.95f));
                case "bits": return ("OFERENDA DE BITS", new Color(0.35f, 0.85f, 0.95f));
                case "donation": return ("OFERENDA AO SAQUE", new Color(1f, 0.84f, 0.25f));
                case "raid":
                case "host": return ("INVASÃO!", new Color(0.92f, 0.25f, 0.2f));
                default: return ("ALERTA", new Color(0.9f, 0.76f, 0.42f));
            }
        }

        /// <summary>Esconde/mostra o chat.</summary>
        public void ToggleChat()
        {
            chatVisible = !chatVisible;
        }

        // Estado dos streams (preenchido de fora a cada atualização).
        string twitchState = "", slState = "";
        bool twitchOk, slOk;
        int twitchCount, slCount;

        public void SetStatus(string tState, bool tOk, int tCount, string sState, bool sOk, int sCount)
        {
            twitchState = tState; twitchOk = tOk; twitchCount = tCount;
            slState = sState; slOk = sOk; slCount = sCount;
        }

        public void Rebuild()
        {
            // The mode is decided before the old panels are destroyed, so the new ones are built
            // for the current mode.
            worldMode = WantWorldMode();
            FindFont();
            // Destroy takes effect at the end of the frame, so old and new panels coexist until
            // then.
            if (chatPanel != null) Destroy(chatPanel.Root);
            if (alertPanel != null) Destroy(alertPanel.Root);
            if (statusPanel != null) Destroy(statusPanel.Root);

            // A negative Layer means automatic: 30 when the VR mod is installed, 0 otherwise.
            // Screen mode ignores it and uses layer 5.
            int layer = cfg.Layer.Value >= 0 ? cfg.Layer.Value : (VRBridge.VRModInstalled ? 30 : 0);
            var bg = HudConfig.ParseColor(cfg.PanelColor.Value, new Color(0.08f, 0.04f, 0.02f, 0.85f));
            var accent = HudConfig.ParseColor(cfg.AccentColor.Value, new Color(0.9f, 0.76f, 0.42f));
            var text = HudConfig.ParseColor(cfg.TextColor.Value, new Color(0.94f, 0.89f, 0.77f));

            chatPanel = HudPanel.Create("Chat", transform, worldMode, layer, cfg.ChatWidth.Value, cfg.ChatHeight.Value,
                font, cfg.ChatFontSize.Value, bg, accent, text,
                TextAlignmentOptions.BottomLeft, withSlash: false, solid: true);
            chatPanel.SetScreenPlacement(new Vector2(0f, 0f), new Vector2(30f, 30f));

            alertPanel = HudPanel.Create("Alert", transform, worldMode, layer, cfg.AlertWidth.Value, cfg.AlertHeight.Value,
                font, cfg.AlertFontSize.Value, bg, accent, text,
                TextAlignmentOptions.Left, withSlash: true, solid: true);
            alertPanel.SetScreenPlacement(new Vector2(0f, 1f), new Vector2(40, -40));
            alertPanel.Group.alpha = 0f;
            // An alert in progress keeps its text, so a rebuild mid-alert doesn't show an empty
            // box.
            if (currentAlert != null) alertPanel.Text.text = BuildAlertText(currentAlert);

            statusPanel = HudPanel.Create("Status", transform, worldMode, layer, 440f, 150f, font, 21f,
                new Color(0.05f, 0.03f, 0.02f, 0.92f), accent, text,
                TextAlignmentOptions.TopLeft, withSlash: false, solid: true);
            statusPanel.SetScreenPlacement(new Vector2(1f, 0f), new Vector2(-30, 30));
            // The new chat panel starts with empty text. This forces it to be filled on the next
            // UpdateChat.
            chatDirty = true;
            log.LogInfo(string.Format("HUD montado em modo {0}, layer {1}, fonte: {2}.",
                worldMode ? "VR (mundo)" : "tela", layer, font != null ? font.name : "nenhuma ainda"));
        }

        float nextCheck, nextStatusRefresh;
        bool wasInWorld;
        float enteredAt;
        bool welcomed;

        void Update()
        {
            if (Time.unscaledTime >= nextCheck)
            {
                // The font scan and mode check run at most every 2 seconds instead of every frame.
                nextCheck = Time.unscaledTime + 2f;
                // Mudou o modo (VR ligou/desligou), ou a fonte preferida apareceu depois
                // do canvas ter nascido na fonte de reserva: remonta na hora.
                if (WantWorldMode() != worldMode || (!fontIsPreferred && HasPreferredFont()))
                    Rebuild();
            }

            // Ao entrar no jogo: solta uma mensagem e um alerta de aviso, pra ver na hora
            // no punho se está tudo funcionando (desligável com WelcomeTest = false).
            bool inGame = Player.m_localPlayer != null;
            // This resets on every entry into a world, so the welcome test repeats each time, 4
            // seconds after entering.
            if (inGame && !wasInWorld) { enteredAt = Time.unscaledTime; welcomed = false; }
            wasInWorld = inGame;
            if (inGame && !welcomed && cfg.WelcomeTest.Value && Time.unscaledTime - enteredAt > 4f)
            {
                welcomed = true;
                AddChat(new ChatMessage("StreamHUD", null, "Chat no pulso funcionando. Vire a palma para ver."));
                AddAlert(new StreamAlert { Type = "follow", Name = "Ragnar (teste)" });
            }

            // When hidden in menus, chat fades out and queued alerts wait. An alert already
            // showing keeps playing.
            bool show = cfg.ShowInMenus.Value || inGame;
            UpdateChat(show);
            UpdateAlert(show);
            UpdateStatus();
        }

        void LateUpdate()
        {
            // Pega a pose do VR depois que a cabeça/punhos desta frame foram calculados,
            // aí o chat acompanha o punho sem atraso.
            UpdatePoses();
        }

        /// <summary>Buffer/fade do chat e visibilidade pelo pulso (ChatVisibility).</summary>
        void UpdateChat(bool show)
        {
            if (chatPanel == null) return;
            float life = cfg.ChatMessageLifetime.Value;
            // A lifetime of zero or less turns expiry off, and messages leave only through the
            // count cap.
            if (life > 0f && lines.RemoveAll(l => Time.unscaledTime - l.Time > life) > 0)
                chatDirty = true;
            if (chatDirty)
            {
                chatDirty = false;
                chatPanel.Text.text = BuildChatText();
            }

            bool hasContent = lines.Count > 0 || cfg.ChatPlaceholder.Value;
            // On screen, or with "Always", the wrist angle has no effect on visibility.
            float viewAlpha = !worldMode || cfg.ChatVisibility.Value == "Always" ? 1f : chatViewAlpha;
            float target = chatVisible && show && hasContent && cfg.ChatEnabled.Value
                ? Mathf.Clamp01(cfg.ChatOpacity.Value) * viewAlpha : 0f;
            // Fading runs at 5 units per second, so going from 0 to full takes 0.2 s.
            chatPanel.Group.alpha = Mathf.MoveTowards(chatPanel.Group.alpha, target, Time.unscaledDeltaTime * 5f);
        }

        /// <summary>Alerta: entra deslizando, o risco corta o painel e some no fim.</summary>
        void UpdateAlert(bool show)
        {
            if (alertPanel == null) return;
            // A new alert only starts after the current one ends, and never while hidden.
            if (currentAlert == null && alertQueue.Count > 0 && show)
            {
                currentAlert = alertQueue.Dequeue();
                alertStart = Time.unscaledTime;
                alertPanel.Text.text = BuildAlertText(currentAlert);
                // A barra lateral fica na cor do tipo do alerta.
                alertPanel.AccentBar.color = StyleFor(currentAlert.Type).Color;
            }
            if (currentAlert == null)
            {
                alertPanel.Group.alpha = 0f;
                return;
            }

            float t = Time.unscaledTime - alertStart;
            // The duration is at least 1 s, so fade-in and fade-out fit even with a tiny
            // AlertDuration.
            float dur = Mathf.Max(1f, cfg.AlertDuration.Value);
            // The fade-in lasts 0.35 s with a cubic ease-out, and the fade-out covers the last 0.6
            // s. With dur 6 at t = 0.175, fin = 0.5 and ease = 0.875, so the content sits at x =
            // -7.5. At t = 5.7, alpha is 0.5 and the content has risen 9 units.
            float fin = Mathf.Clamp01(t / 0.35f);
            float fout = Mathf.Clamp01((dur - t) / 0.6f);
            float ease = 1f - Mathf.Pow(1f - fin, 3f);
            alertPanel.Group.alpha = Mathf.Min(fin, fout);
            alertPanel.Content.anchoredPosition = new Vector2(
                Mathf.Lerp(-60f, 0f, ease), (1f - fout) * 18f);

            // O risco cresce pela largura do painel logo depois da entrada e depois apaga.
            float s = (t - 0.25f) / 0.35f;
            var slashColor = alertPanel.Slash.color;
            if (s > 0f && s < 1.6f)
            {
                alertPanel.Slash.rectTransform.sizeDelta = new Vector2(alertPanel.Width * Mathf.Clamp01(s), 4f);
                slashColor.a = 1f - Mathf.Clamp01((s - 1f) / 0.6f);
            }
            else
            {
                slashColor.a = 0f;
            }
            alertPanel.Slash.color = slashColor;

            if (t >= dur)
            {
                // The next queued alert starts on the following frame.
                currentAlert = null;
            }
        }

        void UpdateStatus()
        {
            if (statusPanel == null) return;
            // Visibility is applied every frame, but the text is rebuilt only every 0.5 s.
            statusPanel.Group.alpha = cfg.ShowStatusBox.Value ? 1f : 0f;
            if (!cfg.ShowStatusBox.Value || Time.unscaledTime < nextStatusRefresh) return;
            nextStatusRefresh = Time.unscaledTime + 0.5f;
            string mode, color;
            if (!worldMode) { mode = "modo tela (sem VR)"; color = "#FFD25A"; }
            else if (VRBridge.IsFound(cfg.ChatAnchor.Value)) { mode = "preso no pulso"; color = "#7CFC7C"; }
            else { mode = "procurando o pulso..."; color = "#FF6A5A"; }
            // Connection states come from outside, so they go through Esc and can't inject rich
            // text tags.
            statusPanel.Text.text =
                "<b><color=#E6C36A>STREAMHUD VR</color></b>\n" +
                "Twitch: <color=" + (twitchOk ? "#7CFC7C" : "#FF6A5A") + ">" + Esc(twitchState) +
                "</color>  <alpha=#99>(" + twitchCount + " msgs)<alpha=#FF>\n" +
                "Streamlabs: <color=" + (slOk ? "#7CFC7C" : "#FF6A5A") + ">" + Esc(slState) +
                "</color>  <alpha=#99>(" + slCount + " alertas)<alpha=#FF>\n" +
                "Chat: <color=" + color + ">" + mode + "</color>";
        }

        // ---------------- poses no VR ----------------

        /// <summary>Posiciona os painéis no VR: chat no pulso, alerta e status na frente da cabeça.</summary>
        void UpdatePoses()
        {
            // In screen mode the panels stay where SetScreenPlacement put them.
            if (!worldMode) return;
            var head = VRBridge.GetHead();
            if (chatPanel != null)
            {
                var anchor = VRBridge.GetAnchor(cfg.ChatAnchor.Value);
                PlaceChat(anchor, head);
                if (anchor != null)
                {
                    // The warning timer restarts whenever the anchor comes back.
                    anchorMissingSince = -1f;
                }
                else if (anchorMissingSince < 0f)
                {
                    anchorMissingSince = Time.unscaledTime;
                }
                else if (!warnedAnchor && Player.m_localPlayer != null && Time.unscaledTime - anchorMissingSince > 10f)
                {
                    warnedAnchor = true;
                    log.LogWarning("VR: não encontrei a âncora '" + cfg.ChatAnchor.Value + "' para o chat. Teste [Chat] AttachTo = LeftHand.");
                }
            }
            if (alertPanel != null)
                PlaceOnHead(alertPanel, head, cfg.AlertOffset.Value, cfg.AlertRotation.Value, cfg.AlertScale.Value);
            if (statusPanel != null)
                PlaceOnHead(statusPanel, head, cfg.StatusOffset.Value, cfg.StatusRotation.Value, 0.00032f);
        }

        /// <summary>
        /// Prende o chat no pulso e calcula o quanto ele aparece: pelo olhar (LookAt) ou
        /// pelo ângulo entre a palma e a cabeça (PalmFullAngle/PalmZeroAngle).
        /// </summary>
        void PlaceChat(Transform anchor, Transform head)
        {
            var go = chatPanel.Root;
            if (anchor == null)
            {
                // Without an anchor the chat is hidden, and chatViewAlpha is 0 so it fades back in
                // when the wrist reappears.
                go.SetActive(false);
                chatViewAlpha = 0f;
                return;
            }
            if (!go.activeSelf) go.SetActive(true);
            var off = HudConfig.ParseVector(cfg.ChatOffset.Value, new Vector3(0f, 0.085f, -0.005f));
            var rot = HudConfig.ParseVector(cfg.ChatRotation.Value, Vector3.zero);
            // The palm angle below uses baseRot, not the rotation shown, so ChatFaceHead doesn't
            // change visibility.
            var baseRot = anchor.rotation * Quaternion.Euler(rot);
            var t = go.transform;
            t.position = anchor.position + anchor.rotation * off;
            // Opcional: o texto vira de frente pra cabeça do jogador.
            t.rotation = cfg.ChatFaceHead.Value && head != null
                ? Quaternion.LookRotation(t.position - head.position, head.up)
                : baseRot;
            t.localScale = Vector3.one * cfg.ChatScale.Value;

            // Without a head pose there is nothing to measure, so the chat counts as fully
            // visible.
            if (head == null) { chatViewAlpha = 1f; return; }
            if (cfg.ChatVisibility.Value == "LookAt")
            {
                // Olhar para o chat: aparece quando o ângulo entre o olhar e o chat é pequeno.
                float lookAngle = Vector3.Angle(head.forward, t.position - head.position);
                // This is a hard on/off switch; the fade in UpdateChat smooths it.
                chatViewAlpha = lookAngle < cfg.ChatLookAngle.Value ? 1f : 0f;
                return;
            }

            // Palma: chat aparece conforme a palma vira pra cabeça.
            float angle = Quaternion.Angle(head.rotation, baseRot);
            // zero is at least full + 1, so the division never hits zero. With full 30, zero 70
            // and angle 50, the result is 0.5.
            float full = cfg.PalmFullAngle.Value, zero = Mathf.Max(full + 1f, cfg.PalmZeroAngle.Value);
            chatViewAlpha = 1f - Mathf.Clamp01((angle - full) / (zero - full));
        }

        /// <summary>Painel preso na frente da cabeça, com deslocamento e rotação do INI.</summary>
        static void PlaceOnHead(HudPanel p, Transform head, string offsetText, string rotText, float scale)
        {
            // Without a head pose, the panel is hidden rather than left at a stale position.
            if (head == null) { p.Root.SetActive(false); return; }
            if (!p.Root.activeSelf) p.Root.SetActive(true);
            var t = p.Root.transform;
            t.position = head.position + head.rotation * HudConfig.ParseVector(offsetText, new Vector3(0f, 0f, 0.6f));
            t.rotation = head.rotation * Quaternion.Euler(HudConfig.ParseVector(rotText, Vector3.zero));
            t.localScale = Vector3.one * scale;
        }

        // ---------------- textos ----------------

        string BuildChatText()
        {
            if (lines.Count == 0 && cfg.ChatPlaceholder.Value) return "<alpha=#99><i>Aguardando mensagens do chat...</i>";
            // The separator takes the accent color, with yellow if AccentColor doesn't parse.
            string sepColor = "#" + ColorUtility.ToHtmlStringRGB(HudConfig.ParseColor(cfg.AccentColor.Value, Color.yellow));
            var nameColor = cfg.DefaultNameColor.Value;
            var sb = new StringBuilder();
            for (int i = 0; i < lines.Count; i++)
            {
                var m = lines[i];
                if (i > 0) sb.Append('\n');
                // A null or empty color uses DefaultNameColor. The value goes into the tag as is.
                var col = string.IsNullOrEmpty(m.Color) ? nameColor : m.Color;
                sb.Append("<color=").Append(col).Append("><b>").Append(NoParse(m.User)).Append("</b></color>");
                sb.Append("<color=").Append(sepColor).Append("> » </color>");
                sb.Append(NoParse(m.Text));
            }
            return sb.ToString();
        }

        StreamAlert currentAlert;
        float alertStart;

        string BuildAlertText(StreamAlert a)
        {
            var big = "<color=" + cfg.AlertNameColor.Value + "><b>" + NoParse(a.Name) + "</b></color>";
            var gift = "<color=" + cfg.AlertNameColor.Value + "><b>" + NoParse(a.Gifter) + "</b></color>";
            // Name and gifter are inserted already wrapped in noparse and colored. Amount and
            // count are only wrapped.
            string body = cfg.TemplateFor(a.Type)
                .Replace("{name}", big)
                .Replace("{gifter}", gift)
                .Replace("{amount}", NoParse(a.Amount))
                .Replace("{count}", NoParse(a.Count));
            if (cfg.AlertShowLabel.Value)
            {
                var style = StyleFor(a.Type);
                var labelColor = "#" + ColorUtility.ToHtmlStringRGB(style.Color);
                // The type label goes above the body, at 58% size.
                body = "<size=58%><color=" + labelColor + "><b>" + style.Label + "</b></color></size>\n" + body;
            }
            if (!string.IsNullOrWhiteSpace(a.Message))
                body += "\n<size=65%><i>" + NoParse(Trim(a.Message, 120)) + "</i></size>";
            return body;
        }

        /// <summary>Protege o texto vindo de fora contra tags de rich text.</summary>
        static string NoParse(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // Removing closing tags keeps the input from ending the noparse block early.
            return "<noparse>" + s.Replace("</noparse>", "") + "</noparse>";
        }

        static string Esc(string s)
        {
            // This also accepts null, turning it into an empty string.
            return NoParse(s ?? "");
        }

        static string Trim(string s, int max)
        {
            // Callers must pass a non-null string. The only caller checks with IsNullOrWhiteSpace
            // first.
            if (s.Length > max) return s.Substring(0, max) + "...";
            return s;
        }

        // ---------------- infraestrutura ----------------

        bool WantWorldMode()
        {
            switch (cfg.Mode.Value)
            {
                case "VR": return true;
                case "Flat": return false;
                // Any Mode other than "VR" or "Flat" detects VR at runtime.
                default: return VRBridge.IsVRActive();
            }
        }

        /// <summary>A fonte preferida já apareceu entre as do jogo?</summary>
        bool HasPreferredFont()
        {
            var hint = (cfg.FontHint.Value ?? "").ToLowerInvariant();
            // As in FindFont, an empty FontHint never counts as a preferred font.
            return hint.Length > 0 && Resources.FindObjectsOfTypeAll<TMP_FontAsset>().Any(
                f => f != null && f.name.ToLowerInvariant().Contains(hint));
        }

        bool fontIsPreferred;
        bool fontsLogged;

        /// <summary>
        /// Acha a fonte: a preferida (FontHint no nome), senão a padrão do TMP,
        /// senão qualquer uma carregada pelo jogo.
        /// </summary>
        void FindFont()
        {
            var all = Resources.FindObjectsOfTypeAll<TMP_FontAsset>().Where(f => f != null).ToArray();
            // The font list is logged once, on the first call that finds any loaded font.
            if (!fontsLogged && all.Length > 0)
            {
                fontsLogged = true;
                log.LogInfo("Fontes do jogo disponíveis: " + string.Join(", ", all.Select(f => f.name).Distinct().ToArray()));
            }
            var hint = (cfg.FontHint.Value ?? "").ToLowerInvariant();
            // An empty FontHint never selects a preferred font.
            var preferred = all.FirstOrDefault(f => hint.Length > 0 && f.name.ToLowerInvariant().Contains(hint));
            fontIsPreferred = preferred != null;
            TMP_FontAsset dflt = null;
            // Any exception reading the TMP default counts as no default.
            try { dflt = TMP_Settings.defaultFontAsset; }
            catch (Exception) { }
            // font can still be null. The panels then keep TextMeshPro's own font and get no
            // outline.
            font = preferred ?? dflt ?? all.FirstOrDefault();
        }

        TMP_FontAsset font;

        HudPanel chatPanel, alertPanel, statusPanel;
        bool chatDirty;
        bool worldMode;
    }
}
