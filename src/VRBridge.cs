using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.XR;

namespace ValheimStreamHUD
{
    /// <summary>
    /// Lê o VHVR por reflexão (o plugin carrega sem ele) e o XR da Unity: cabeça, âncoras do
    /// chat e botões dos controles.
    /// </summary>
    public static class VRBridge
    {
        static Type vrPlayer;

        /// <summary>O tipo VRPlayer do VHVR, procurado de novo até aparecer num assembly carregado.</summary>
        static Type VRPlayer => vrPlayer ?? (vrPlayer = AppDomain.CurrentDomain.GetAssemblies()
            .Select(a => a.GetType("ValheimVRMod.VRCore.VRPlayer", false))
            .FirstOrDefault(t => t != null));

        public static bool VRModInstalled => VRPlayer != null;

        public static bool IsVRActive()
        {
            return XRSettings.isDeviceActive;
        }

        public static Transform GetHead()
        {
            return Camera.main?.transform;
        }

        public static bool IsFound(string anchor)
        {
            return GetAnchor(anchor) != null;
        }

        /// <summary>O transform de cada valor de [Chat] AttachTo, ou null enquanto não existe.</summary>
        public static Transform GetAnchor(string anchor)
        {
            switch (anchor)
            {
                case "Head": return GetHead();
                case "LeftHand": return (VRStatic("leftHand") as Component)?.transform;
                case "RightHand": return (VRStatic("rightHand") as Component)?.transform;
                case "LeftHandBone": return VRStatic("leftHandBone") as Transform;
                // O VHVR pendura o canvas do HUD no pulso que a configuração dele escolhe.
                case "LeftWristHud":
                case "RightWristHud": return GameObject.Find("VRHudCanvasParent")?.transform;
                default: return null;
            }
        }

        /// <summary>Um membro estático do VRPlayer (campo ou propriedade), ou null sem o VHVR.</summary>
        static object VRStatic(string name)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
            var type = VRPlayer;
            if (type == null) return null;
            return type.GetField(name, flags)?.GetValue(null) ?? type.GetProperty(name, flags)?.GetValue(null);
        }

        /// <summary>Se o botão de VRTestButton está apertado; None nunca dispara.</summary>
        public static bool IsPressed(string button)
        {
            switch (button)
            {
                case "LeftStickClick": return Read(XRNode.LeftHand, CommonUsages.primary2DAxisClick);
                case "RightStickClick": return Read(XRNode.RightHand, CommonUsages.primary2DAxisClick);
                case "LeftPrimary": return Read(XRNode.LeftHand, CommonUsages.primaryButton);
                case "LeftSecondary": return Read(XRNode.LeftHand, CommonUsages.secondaryButton);
                default: return false;
            }
        }

        static bool Read(XRNode node, InputFeatureUsage<bool> usage)
        {
            return InputDevices.GetDeviceAtXRNode(node).TryGetFeatureValue(usage, out bool pressed) && pressed;
        }
    }
}
