// Stand-in do XR da Unity (UnityEngine.XR): quem faz o papel do headset liga isDeviceActive e
// aperta os botões dos controles com SetFeatureValue.
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool isDeviceActive;
    }

    public enum XRNode { LeftHand, RightHand }

    public struct InputFeatureUsage<T>
    {
        public string name;

        public InputFeatureUsage(string name)
        {
            this.name = name;
        }
    }

    public static class CommonUsages
    {
        public static readonly InputFeatureUsage<bool> primary2DAxisClick = new InputFeatureUsage<bool>("Primary2DAxisClick");
        public static readonly InputFeatureUsage<bool> primaryButton = new InputFeatureUsage<bool>("PrimaryButton");
        public static readonly InputFeatureUsage<bool> secondaryButton = new InputFeatureUsage<bool>("SecondaryButton");
    }

    public struct InputDevice
    {
        readonly XRNode node;

        internal InputDevice(XRNode node)
        {
            this.node = node;
        }

        /// <summary>Sem headset ativo não há controle para ler.</summary>
        public bool TryGetFeatureValue(InputFeatureUsage<bool> usage, out bool value)
        {
            InputDevices.buttons.TryGetValue((node, usage.name), out value);
            return XRSettings.isDeviceActive;
        }

        /// <summary>Quem faz o papel do controle aperta (true) ou solta (false) um botão.</summary>
        public void SetFeatureValue(InputFeatureUsage<bool> usage, bool value)
        {
            InputDevices.buttons[(node, usage.name)] = value;
        }
    }

    public static class InputDevices
    {
        internal static readonly Dictionary<(XRNode, string), bool> buttons = new Dictionary<(XRNode, string), bool>();

        public static InputDevice GetDeviceAtXRNode(XRNode node)
        {
            return new InputDevice(node);
        }
    }
}
