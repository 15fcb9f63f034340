// Stand-in do mod VHVR: os controles e o osso da mão que ele expõe, preenchidos por quem faz o papel
// do VHVR. O plugin só lê isto por reflexão.
using UnityEngine;

namespace ValheimVRMod.VRCore
{
    public class VRPlayer
    {
        public static Component leftHand, rightHand;
        public static Transform leftHandBone;
    }
}
