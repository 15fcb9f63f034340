namespace ValheimStreamHUD
{
    /// <summary>Uma mensagem de chat simples: usuário, cor e texto.</summary>
    public class ChatMessage
    {
        public string User;
        /// <summary>
        /// Null or empty means DefaultNameColor. The value is inserted raw into a color tag.
        /// </summary>
        public string Color;
        public string Text;

        /// <summary>Quando chegou (tempo não-escalado), para a mensagem sumir sozinha.</summary>
        public float Time;

        public ChatMessage(string user, string color, string text)
        {
            User = user;
            Color = color;
            Text = text;
        }
    }

    /// <summary>Um alerta de evento (estilo alert box do StreamLabs).</summary>
    public class StreamAlert
    {
        public string Type;     // follow, subscription, resub, bits, donation, giftsub, raid
        /// <summary>
        /// The empty defaults leave template placeholders blank when a field is unused.
        /// </summary>
        public string Name = ""; // quem
        public string Amount = ""; // valor (bits, doação)
        public string Count = "";  // contagem (meses do resub, presentes, viewers do raid)

        public string Message = ""; // mensagem digitada junto (opcional)
        public string Gifter = "";  // só do giftsub – quem mandou o sub de presente
    }
}
