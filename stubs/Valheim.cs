// Stand-in do Valheim: só o jogador local, que o jogo preenche ao entrar num mundo.
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
}
