/*
 * Binds every HUD setting to a BepInEx ConfigFile and keeps each resulting ConfigEntry in a public
 * field, so other code reads the current Value. The constructor must run once per ConfigFile
 * before any field is used. Each entry's place in the file comes from its section and key strings,
 * not from the field name. Positions, rotations and colors are stored as text, so readers turn
 * them into Unity values with the static ParseVector and ParseColor helpers, which fall back to a
 * given default on bad input. TemplateFor picks the alert template that matches a Streamlabs event
 * type.
 */
using System;
using System.Globalization;
using BepInEx.Configuration;
using UnityEngine;

namespace ValheimStreamHUD
{
    /// <summary>
    /// Todas as opções, divididas por assunto.
    /// </summary>
    public class HudConfig
    {
        public ConfigEntry<string> TwitchChannel;
        public ConfigEntry<string> StreamlabsSocketToken;
        /// <summary>
        /// Holds one of "Auto", "VR" or "Flat", as limited by the AcceptableValueList in the
        /// constructor.
        /// </summary>
        public ConfigEntry<string> Mode;
        public ConfigEntry<bool> ShowInMenus;
        /// <summary>
        /// An int layer index; the bound default of -1 is described as automatic, so any code
        /// reading this field has to treat -1 as a special value.
        /// </summary>
        public ConfigEntry<int> Layer;
        public ConfigEntry<bool> ShowStatusBox;
        public ConfigEntry<KeyboardShortcut> KeyToggleStatus;
        public ConfigEntry<bool> VRStatusCombo;
        /// <summary>
        /// Stored as "x, y, z" text, so it has to go through ParseVector before use, as
        /// StatusRotation, ChatOffset, ChatRotation, AlertOffset and AlertRotation do.
        /// </summary>
        public ConfigEntry<string> StatusOffset;
        public ConfigEntry<string> StatusRotation;
        public ConfigEntry<KeyboardShortcut> KeyToggleChat;
        public ConfigEntry<KeyboardShortcut> KeyTest;
        public ConfigEntry<KeyboardShortcut> KeyReload;
        /// <summary>
        /// A button name kept as a string, limited to the five names listed in the constructor,
        /// including "None".
        /// </summary>
        public ConfigEntry<string> VRTestButton;
        public ConfigEntry<float> VRTestHold;
        public ConfigEntry<bool> WelcomeTest;
        public ConfigEntry<string> FontHint;
        /// <summary>
        /// Colors are kept as HTML hex strings and turned into Unity Color values only through
        /// ParseColor.
        /// </summary>
        public ConfigEntry<string> PanelColor, AccentColor, TextColor,
            DefaultNameColor, AlertNameColor;

        // Chat.
        public ConfigEntry<bool> ChatEnabled;
        /// <summary>
        /// A string limited to six attach-point names. Its key is "AttachTo", which differs from
        /// the field name.
        /// </summary>
        public ConfigEntry<string> ChatAnchor;
        public ConfigEntry<string> ChatOffset, ChatRotation;
        public ConfigEntry<bool> ChatFaceHead;
        public ConfigEntry<string> ChatVisibility;
        public ConfigEntry<float> ChatLookAngle;
        /// <summary>
        /// A pair of angles in degrees. The defaults of 10 and 90 mark where the chat is described
        /// as fully shown and where it is gone.
        /// </summary>
        public ConfigEntry<float> PalmFullAngle, PalmZeroAngle;
        public ConfigEntry<bool> ChatPlaceholder;
        public ConfigEntry<float> ChatScale;
        /// <summary>
        /// Panel size in pixels. It becomes a size in metres only when multiplied by ChatScale.
        /// </summary>
        public ConfigEntry<int> ChatWidth, ChatHeight;
        public ConfigEntry<float> ChatFontSize;
        public ConfigEntry<int> ChatMaxMessages;
        /// <summary>
        /// Seconds a message stays shown. The description gives 0 the meaning of never expiring.
        /// </summary>
        public ConfigEntry<float> ChatMessageLifetime;
        public ConfigEntry<float> ChatOpacity;

        // Alertas.
        public ConfigEntry<bool> AlertsEnabled;
        public ConfigEntry<string> AlertOffset, AlertRotation;
        public ConfigEntry<float> AlertScale;
        public ConfigEntry<int> AlertWidth, AlertHeight;
        public ConfigEntry<float> AlertFontSize;
        public ConfigEntry<float> AlertDuration;

        /// <summary>
        /// Alert text templates with {name}, {amount} and {count} placeholders, plus {gifter} for
        /// gift subs. Nothing in this class fills them in.
        /// </summary>
        public ConfigEntry<string> TextFollow, TextSubscription, TextResub, TextBits,
            TextDonation, TextRaid, TextHost, TextGiftSub, TextMysteryGift;
        public ConfigEntry<bool> AlertShowLabel;

        /// <summary>
        /// Each Bind call registers a section and key on the given ConfigFile. When the file
        /// already has that key, the saved value is loaded; otherwise the default shown here is
        /// used. Changing a section or key string therefore makes that setting start over from its
        /// default.
        /// </summary>
        public HudConfig(ConfigFile c)
        {
            // Integrações.
            TwitchChannel = c.Bind("Twitch", "Channel", "",
                "Nome do seu canal na Twitch (só o nome, sem link). O chat é lido de forma anônima, sem login.");
            StreamlabsSocketToken = c.Bind("Streamlabs", "SocketToken", "",
                "Socket API Token do Streamlabs: Dashboard > Settings > API Settings > API Tokens > Your Socket API Token. NÃO compartilhe esse token nem suba este arquivo no GitHub.");

            // Geral.
            Mode = c.Bind("Geral", "Mode", "Auto",
                new ConfigDescription("Auto detecta o VR. VR força painéis no mundo; Flat força painéis na tela (para testar sem headset).",
                    new AcceptableValueList<string>("Auto", "VR", "Flat")));
            ShowInMenus = c.Bind("Geral", "ShowInMenus", false, "Mostrar os painéis também no menu principal.");
            Layer = c.Bind("Geral", "LayerOverride", -1,
                "Layer da Unity dos painéis em VR. -1 = automático (30, a mesma layer de UI do VHVR).");
            ShowStatusBox = c.Bind("Geral", "ShowStatusBox", true,
                "Caixa presa na visão mostrando se Twitch, Streamlabs e o pulso estão funcionando.");
            // The four keyboard shortcuts default to F7, F8, F9 and F10 and are kept as BepInEx
            // KeyboardShortcut values.
            KeyToggleStatus = c.Bind("Geral", "KeyToggleStatus",
                new KeyboardShortcut(KeyCode.F7), "Mostra/oculta a caixa de status.");
            VRStatusCombo = c.Bind("Geral", "VRStatusCombo", true,
                "Clicar os dois analógicos juntos mostra/oculta a caixa de status (a escolha fica salva).");
            StatusOffset = c.Bind("Geral", "StatusOffset", "0.17, -0.15, 0.60",
                "Posição da caixa de status em relação à cabeça (x, y, z).");
            StatusRotation = c.Bind("Geral", "StatusRotation", "12, 15, 0",
                "Rotação da caixa de status (graus).");
            KeyToggleChat = c.Bind("Geral", "KeyToggleChat",
                new KeyboardShortcut(KeyCode.F8), "Mostra/oculta o chat.");
            KeyTest = c.Bind("Geral", "KeyTest",
                new KeyboardShortcut(KeyCode.F9), "Envia uma mensagem e um alerta de teste.");
            KeyReload = c.Bind("Geral", "KeyReload",
                new KeyboardShortcut(KeyCode.F10), "Recarrega este arquivo sem reiniciar o jogo.");
            VRTestButton = c.Bind("Geral", "VRTestButton", "LeftStickClick",
                new ConfigDescription("Botão do controle que, segurado, dispara o teste no VR.",
                    new AcceptableValueList<string>("None", "LeftStickClick", "RightStickClick",
                        "LeftPrimary", "LeftSecondary")));
            // How long, in seconds, the VR test button must be held. The default is 1.5.
            VRTestHold = c.Bind("Geral", "VRTestHold", 1.5f, "Segundos segurando o botão para disparar o teste.");
            WelcomeTest = c.Bind("Geral", "WelcomeTest", true,
                "Ao entrar no mundo, manda uma mensagem e um alerta de teste.");
            FontHint = c.Bind("Estilo", "FontHint", "AveriaSerif",
                "Parte do nome da fonte do jogo a usar (ex.: AveriaSerif, Norse). Veja os nomes disponíveis no LogOutput.log.");
            // The eight-digit form is RRGGBBAA, so this default carries its own alpha. The
            // six-digit colors below parse as fully opaque.
            PanelColor = c.Bind("Estilo", "PanelColor", "#140B06D9", "Cor do painel (RRGGBBAA).");
            AccentColor = c.Bind("Estilo", "AccentColor", "#E6C36A", "Cor dourada da barra e do separador.");
            TextColor = c.Bind("Estilo", "TextColor", "#F0E4C4", "Cor do texto das mensagens.");
            DefaultNameColor = c.Bind("Estilo", "DefaultNameColor", "#E6C36A",
                "Cor do nome quando o usuário não definiu uma cor na Twitch.");
            AlertNameColor = c.Bind("Estilo", "AlertNameColor", "#FF4A3D", "Cor do nome nos alertas.");

            // Chat.
            ChatEnabled = c.Bind("Chat", "Enabled", true, "Ativa o chat.");
            ChatAnchor = c.Bind("Chat", "AttachTo", "LeftWristHud", new ConfigDescription(
                "Onde prender o chat em VR. LeftWristHud = junto da barra de vida do VHVR no pulso esquerdo.",
                new AcceptableValueList<string>(
                    "LeftWristHud", "RightWristHud", "LeftHand", "LeftHandBone", "RightHand", "Head")));
            // The key "PalmOffset" differs from the field name ChatOffset. The default is three
            // comma-separated numbers in metres, read with ParseVector.
            ChatOffset = c.Bind("Chat", "PalmOffset", "0.00, 0.085, -0.005",
                "Posição em metros, no plano do painel do pulso: x = lado, y = acima/abaixo da barra de vida, z = para perto (-) ou longe (+) do braço.");
            ChatRotation = c.Bind("Chat", "PalmRotation", "0, 0, 0",
                "Rotação extra (graus) em relação ao painel do pulso.");
            ChatFaceHead = c.Bind("Chat", "AlwaysFaceHead", false,
                "Força o painel a virar de frente para os olhos (ignora a rotação do pulso).");
            ChatVisibility = c.Bind("Chat", "ShowWhen", "Palm", new ConfigDescription(
                "Palm: aparece quando você vira o pulso para os olhos, igual à barra de vida do VHVR. LookAt: quando olha para o braço. Always: sempre.",
                new AcceptableValueList<string>("Palm", "LookAt", "Always")));
            PalmFullAngle = c.Bind("Chat", "PalmFullAngle", 10f,
                "Até este ângulo (graus) entre o pulso e a visão, o chat fica totalmente visível.");
            PalmZeroAngle = c.Bind("Chat", "PalmZeroAngle", 90f,
                "A partir deste ângulo o chat some.");
            ChatLookAngle = c.Bind("Chat", "LookAngle", 28f,
                "Quão perto do centro da visão o braço precisa estar para mostrar o chat (graus).");
            ChatPlaceholder = c.Bind("Chat", "Placeholder", true, "Mostra 'aguardando mensagens' quando o chat está vazio.");
            // Worked example from the defaults: 460 px × 0.0003 m/px = 0.138 m wide and 300 px ×
            // 0.0003 = 0.09 m tall.
            ChatScale = c.Bind("Chat", "PanelScale", 0.0003f, "Metros por pixel. 0.0003 com largura 460 = painel de ~14 cm.");
            ChatWidth = c.Bind("Chat", "PanelWidth", 460, "Largura do painel em pixels.");
            ChatHeight = c.Bind("Chat", "PanelHeight", 300, "Altura do painel em pixels.");
            ChatFontSize = c.Bind("Chat", "PanelFontSize", 24f, "Tamanho da fonte.");
            ChatMaxMessages = c.Bind("Chat", "MaxMessages", 8, "Quantas mensagens ficam visíveis.");
            ChatMessageLifetime = c.Bind("Chat", "MessageLifetime", 45f,
                "Segundos até a mensagem sumir (0 = nunca).");
            ChatOpacity = c.Bind("Chat", "Opacity", 1f, "Opacidade geral do chat (0 a 1).");

            // Alertas.
            AlertsEnabled = c.Bind("Alertas", "Enabled", true, "Ativa os alertas.");
            AlertOffset = c.Bind("Alertas", "BoxOffset", "-0.09, 0.11, 0.65",
                "Posição em relação à cabeça, em metros: x (- esquerda / + direita), y (+ cima), z (distância).");
            AlertRotation = c.Bind("Alertas", "BoxRotation", "-10, -8, 0",
                "Rotação em relação à cabeça (inclina a caixa para você).");
            // With the defaults, the alert box is 620 × 0.0004 = 0.248 m wide and 175 × 0.0004 =
            // 0.07 m tall.
            AlertScale = c.Bind("Alertas", "Scale", 0.0004f, "Metros por pixel.");
            AlertWidth = c.Bind("Alertas", "BoxWidth", 620, "Largura da caixa de alerta em pixels.");
            AlertHeight = c.Bind("Alertas", "BoxHeight", 175, "Altura da caixa de alerta em pixels.");
            AlertFontSize = c.Bind("Alertas", "BoxFontSize", 32f, "Tamanho da fonte.");
            AlertDuration = c.Bind("Alertas", "Duration", 6f, "Segundos na tela.");

            TextFollow = c.Bind("Textos", "Follow", "{name} se juntou ao clã!", "Variáveis: {name}, {amount}, {count}.");
            TextSubscription = c.Bind("Textos", "Subscription", "{name} jurou lealdade (sub)!", "Variáveis: {name}, {amount}, {count}.");
            TextResub = c.Bind("Textos", "Resub", "{name} renovou o juramento por {count} meses!", "Variáveis: {name}, {amount}, {count}.");
            TextBits = c.Bind("Textos", "Bits", "{name} ofertou {amount} bits!", "Variáveis: {name}, {amount}, {count}.");
            TextDonation = c.Bind("Textos", "Donation", "{name} ofertou {amount} ao saque!", "Variáveis: {name}, {amount}, {count}.");
            TextRaid = c.Bind("Textos", "Raid", "{name} invadiu com {count} vikings!", "Variáveis: {name}, {amount}, {count}.");
            TextHost = c.Bind("Textos", "Host", "{name} hospedou a live com {count} vikings!", "Variáveis: {name}, {amount}, {count}.");
            TextGiftSub = c.Bind("Textos", "GiftSub", "{gifter} presenteou {name} com um juramento!",
                "Variáveis: {name}, {amount}, {count}. {gifter} = quem deu o sub.");
            TextMysteryGift = c.Bind("Textos", "MysteryGift", "{name} distribuiu {count} juramentos ao clã!",
                "Variáveis: {name}, {amount}, {count}.");
            // Although it is bound after the templates, this entry sits in the "Alertas" section,
            // because the section string, not the order of binding, decides where it goes.
            AlertShowLabel = c.Bind("Alertas", "ShowLabel", true,
                "Mostra o título do tipo de alerta (NOVO MEMBRO, OFERENDA...).");
        }

        /// <summary>Qual texto usar para cada tipo de evento do Streamlabs.</summary>
        public string TemplateFor(string type)
        {
            // Matching is exact and case-sensitive: "raid" returns TextRaid.Value, while "Raid"
            // falls through to "{name}". "subMysteryGift" is the only camel-case key. A null type
            // also reaches the default branch, since no case matches it.
            switch (type)
            {
                case "follow": return TextFollow.Value;
                case "subscription": return TextSubscription.Value;
                case "resub": return TextResub.Value;
                case "bits": return TextBits.Value;
                case "donation": return TextDonation.Value;
                case "raid": return TextRaid.Value;
                case "host": return TextHost.Value;
                case "giftsub": return TextGiftSub.Value;
                case "subMysteryGift": return TextMysteryGift.Value;
                default: return "{name}";
            }
        }

        /// <summary>
        /// Splits on commas, so every number must use a dot as its decimal mark. The invariant
        /// culture keeps that true on any system locale.
        /// </summary>
        public static Vector3 ParseVector(string s, Vector3 fallback)
        {
            try
            {
                string[] p = s.Split(',');
                // Only exactly three parts are accepted: "1, 2" or "1, 2, 3, 4" returns fallback
                // without trying to parse.
                if (p.Length != 3) return fallback;
                // Each part is trimmed before parsing. For example, "0.17, -0.15, 0.60" becomes
                // (0.17, -0.15, 0.60).
                return new Vector3(
                    float.Parse(p[0].Trim(), CultureInfo.InvariantCulture),
                    float.Parse(p[1].Trim(), CultureInfo.InvariantCulture),
                    float.Parse(p[2].Trim(), CultureInfo.InvariantCulture));
            }
            catch (Exception) { return fallback; }
        }

        public static Color ParseColor(string s, Color fallback)
        {
            // Null is turned into an empty string and the text is trimmed, so " #E6C36A " still
            // parses. TryParseHtmlString accepts #RGB, #RGBA, #RRGGBB and #RRGGBBAA forms and
            // Unity color names; any other text returns fallback.
            return ColorUtility.TryParseHtmlString((s ?? "").Trim(), out Color col) ? col : fallback;
        }
    }
}
