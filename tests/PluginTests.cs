/*
 * Runs each user-facing task of the plugin end to end. Host.Start brings the plugin up, Run and
 * Press feed it time and keys, and the asserts read panel text and alpha through Host and the cfg
 * text through ConfigPath. The config file written by one Host.Start is what a later Start or an
 * F10 reload reads, so the steps inside a test depend on their order. The VR cases turn
 * XRSettings.isDeviceActive on and drive the wrist object and the hand devices directly.
 */
using System.IO;
using System.Text.RegularExpressions;
using Example;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using Xunit;

namespace Tests
{
    /// <summary>Um teste por tarefa do plugin, ligado como o exemplo liga.</summary>
    public class PluginTests : HostTest
    {
        [Fact]
        public void StartBuildsTheHudInScreenMode()
        {
            Host.Start();
            Run(0.5f);
            Assert.Equal(RenderMode.ScreenSpaceOverlay, Host.Panel("Chat").gameObject.GetComponent<Canvas>().renderMode);
            Assert.Contains("Aguardando mensagens do chat", Host.Text("Chat"));
            Assert.Contains("modo tela (sem VR)", Host.Text("Status"));
            Assert.Equal(1f, Host.Panel("Chat").alpha);
            // The file already exists right after start because ConfigFile.Bind saves whenever a
            // key is not yet in the file, so a fresh run writes every bound setting, the [Chat]
            // section among them.
            Assert.Contains("[Chat]", File.ReadAllText(ConfigPath));
        }

        [Fact]
        public void F7TogglesTheStatusBoxAndTheChoiceIsSaved()
        {
            Host.Start();
            Run(0.1f);
            Assert.Equal(1f, Host.Panel("Status").alpha);
            Press(KeyCode.F7);
            Assert.Equal(0f, Host.Panel("Status").alpha);
            // ConfigEntry.Value's setter calls ConfigFile.Save, so the toggle is on disk at once;
            // Save writes booleans as lower-case true or false, which is the text matched here.
            Assert.Contains("ShowStatusBox = false", File.ReadAllText(ConfigPath));

            // A second Host.Start after Engine.Reset builds the plugin again from the file, so the
            // box staying hidden shows the setting was read back rather than defaulted.
            Engine.Reset();
            Host.Start();
            Run(0.1f);
            Assert.Equal(0f, Host.Panel("Status").alpha);
        }

        [Fact]
        public void F8TogglesTheChat()
        {
            Host.Start();
            Run(0.5f);
            // Each press is followed by half a second before alpha is read, so a hide or show that
            // finishes within that time passes; the second press must bring the chat back to full.
            Press(KeyCode.F8);
            Run(0.5f);
            Assert.Equal(0f, Host.Panel("Chat").alpha);
            Press(KeyCode.F8);
            Run(0.5f);
            Assert.Equal(1f, Host.Panel("Chat").alpha);
        }

        [Fact]
        public void F9SendsATestMessageAndCyclesTheAlertTypes()
        {
            Host.Start();
            Press(KeyCode.F9);
            Run(0.5f);
            Assert.Contains("Teste: alerta de follow", Host.Text("Chat"));
            // Viewer names sit inside a <noparse> span within bold and colour tags, so the asserts
            // match the closing tags right after the name.
            Assert.Contains("Ragnar</noparse></b></color> se juntou ao clã!", Host.Text("Alert"));
            Press(KeyCode.F9);
            // The second press moves to the next alert type; the long run gives the first alert
            // time to leave the panel, since alerts are shown one at a time.
            Run(6.5f);
            Assert.Contains("Teste: alerta de subscription", Host.Text("Chat"));
            Assert.Contains("Lagertha</noparse></b></color> jurou lealdade (sub)!", Host.Text("Alert"));
        }

        [Fact]
        public void F10PicksUpTheEditedConfigFile()
        {
            Host.Start();
            Run(0.1f);
            // Both search strings must equal the key = value lines Save wrote with the plugin's
            // defaults for the edit to reach the setting.
            EditConfig("Follow = {name} se juntou ao clã!", "Follow = {name} chegou!");
            EditConfig("PanelWidth = 460", "PanelWidth = 300");
            // F10 makes ConfigFile.Reload read the file again and Load each bound entry, so the
            // new template and width apply without a restart; F9 then fires a follow alert that
            // uses the edited template.
            Press(KeyCode.F10);
            Press(KeyCode.F9);
            Run(0.5f);
            Assert.Contains("Ragnar</noparse></b></color> chegou!", Host.Text("Alert"));
            Assert.Equal(300f, Host.Panel("Chat").GetComponentInChildren<RawImage>().rectTransform.sizeDelta.x);
        }

        [Fact]
        public void WelcomeTestFourSecondsAfterEnteringTheWorld()
        {
            Host.Start();
            // 3.9 s is just before the welcome test and 4.4 s just after, so it must fire between
            // those two times.
            Run(3.9f);
            Assert.DoesNotContain("Chat no pulso funcionando", Host.Text("Chat"));
            Run(0.5f);
            Assert.Contains("Chat no pulso funcionando", Host.Text("Chat"));
            Assert.Contains("Ragnar (teste)", Host.Text("Alert"));
        }

        [Fact]
        public void VRModePutsTheChatOnTheWristAndShowsItByPalmOrLook()
        {
            XRSettings.isDeviceActive = true;
            // The chat is expected to attach to an object with this name; with the wrist at height
            // 0, the asserted chat height of 0.085 is the offset the panel keeps above it.
            var wrist = new GameObject("VRHudCanvasParent").transform;
            wrist.position = new Vector3(0f, 0f, 0.4f);
            Host.Start();
            Run(1f);
            Assert.Equal(RenderMode.WorldSpace, Host.Panel("Chat").gameObject.GetComponent<Canvas>().renderMode);
            Assert.Contains("preso no pulso", Host.Text("Status"));
            Assert.Equal(0.085f, Host.Panel("Chat").transform.position.y, 3);
            Assert.Equal(1f, Host.Panel("Chat").alpha);

            // Palm: com a palma virada para longe dos olhos, o chat some.
            wrist.rotation = Quaternion.Euler(0f, 180f, 0f);
            // The Euler(0, 180, 0) set above is AngleAxis(180°, up) = (0, 1, 0, 0), which turns
            // forward (0, 0, 1) into (0, 0, -1), so the wrist now faces the other way.
            Run(0.5f);
            Assert.Equal(0f, Host.Panel("Chat").alpha);

            // LookAt: aparece enquanto o braço está perto do centro da visão.
            EditConfig("ShowWhen = Palm", "ShowWhen = LookAt");
            // The ShowWhen line must still read Palm, the default, for this edit to switch it; F10
            // then reloads it.
            Press(KeyCode.F10);
            Run(0.5f);
            Assert.Equal(1f, Host.Panel("Chat").alpha);
            // Seen from the origin looking along +z, the first wrist position (0, 0, 0.4) lies at
            // 0° and this one at acos(0.1 / √0.17) ≈ 76°, far enough off centre to hide the chat.
            wrist.position = new Vector3(0.4f, 0f, 0.1f);
            Run(0.5f);
            Assert.Equal(0f, Host.Panel("Chat").alpha);
        }

        [Fact]
        public void VRTestButtonHeldFiresOnceAndBothSticksToggleTheStatusBox()
        {
            XRSettings.isDeviceActive = true;
            var left = InputDevices.GetDeviceAtXRNode(XRNode.LeftHand);
            var right = InputDevices.GetDeviceAtXRNode(XRNode.RightHand);
            Host.Start();
            left.SetFeatureValue(CommonUsages.primary2DAxisClick, true);
            // Holding the left stick 1.4 s fires nothing, while after the second press 1.6 s is
            // enough, so the hold needed lies between those times; 3 s more of holding must still
            // yield only one message.
            Run(1.4f);
            Assert.DoesNotContain("Teste:", Host.Text("Chat"));
            Run(3f);
            Assert.Single(Regex.Matches(Host.Text("Chat"), "Teste:"));
            left.SetFeatureValue(CommonUsages.primary2DAxisClick, false);
            Run(0.1f);
            left.SetFeatureValue(CommonUsages.primary2DAxisClick, true);
            Run(1.6f);
            Assert.Contains("Teste: alerta de subscription", Host.Text("Chat"));

            // The left stick is still held from above, so this makes both sticks clicked together,
            // which must hide the status box and save the choice within 0.1 s.
            right.SetFeatureValue(CommonUsages.primary2DAxisClick, true);
            Run(0.1f);
            Assert.Equal(0f, Host.Panel("Status").alpha);
            Assert.Contains("ShowStatusBox = false", File.ReadAllText(ConfigPath));
        }
    }
}
