/*
 * Tests the scenario components that take a participant's input or show the guide's settings. Each
 * runs inside a small scene of explore clients built by ScenarioScene.Explore, given 2 as the
 * actor number the sent values carry. Inputs are checked through the values explore[0] raises on
 * ParameterChanged. Outputs get a change through OnParameterUpdateReceivedForExplore, and then
 * their visible state is read. Kit.Interactable runs a setup callback on each parameter component.
 * For inputs, Prepare wires the provider and returns what the participant does; for outputs, Show
 * sets the range and parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Echo.Scenario;
using Echo.Scenario.InputProviders;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Echo.Tests.ScenarioRuntime
{
    public class InputOutputTests : EngineTests
    {
        [Fact]
        public void AParticipantsButtonIsSentAsTheirValuesAndTheDisplayShowsTheGuidesAnswer()
        {
            InteractableComponent pump = Kit.Interactable(Kit.Pump, "Pomp", ("Knop", typeof(ParameterDeviceButton)));
            InteractableComponent display = Kit.Interactable(Kit.Display, "Scherm", ("Melding", typeof(ParameterText)));
            var explore = ScenarioScene.Explore(2, new RelationData[0], pump, display);
            var sent = new List<JObject>();
            // Each change is cloned as it is raised, so the list keeps the values as they were
            // sent.
            explore[0].ParameterChanged += change => sent.Add((JObject)change.DeepClone());
            // The button's input action is reached through its provider, so the press can be
            // performed directly.
            InputAction button = Kit.Get<InputAction>(Kit.Get<DeviceButtonInputProvider>(pump.ParameterComponents[0], "_inputProvider"), "_inputAction");

            // Running between press and release lets a held state be reported: perform, 0.1 s,
            // cancel, 0.1 s yields Pressed, Held, Released.
            button.Perform();
            explore.Run(0.1f);
            button.Cancel();
            explore.Run(0.1f);
            // The guide's scenario value for the display is passed to explore[1] and shown there
            // as text.
            explore[1].OnParameterUpdateReceivedForExplore(ScenarioScene.Change(Kit.Display, "Melding", ChangeType.SCENARIO_VALUE, "Pomp draait"));

            Assert.Equal(new[] { "Pressed", "Held", "Released" }, sent.Select(change => (string)change["value"]));
            // All three are user values owned by actor 2, the number passed to Explore.
            Assert.All(sent, change => Assert.Equal((ChangeType.USER_VALUE, 2), ((ChangeType)(int)change["changeType"], (int)change["ownerActorNumber"])));
            Assert.Equal("Pomp draait", Kit.Get<TMP_Text>(display.ParameterComponents[0], "_textMesh").text);
        }

        [Fact]
        public void AButtonDisabledWhilePressedFreesItsPriorityGroup()
        {
            // The group is created inactive so its providers can be set before it starts.
            ButtonInputPriorityGroup group = Kit.Add<ButtonInputPriorityGroup>(null, "Knoppen", false);
            var buttons = new[] { Kit.Add<DeviceButtonInputProvider>(group, "A"), Kit.Add<DeviceButtonInputProvider>(group, "B") };
            Kit.Set(group, "_inputProviders", buttons);
            group.gameObject.SetActive(true);

            Kit.Get<InputAction>(buttons[0], "_inputAction").Perform();
            Engine.Tick();
            // Button A is disabled while still pressed; pressing B afterwards gets through only if
            // A gave the group up.
            buttons[0].gameObject.SetActive(false);
            Kit.Get<InputAction>(buttons[1], "_inputAction").Perform();
            Engine.Tick();

            // A reads Released and B reads Held, so disabling A released it and freed the group.
            Assert.Equal(new[] { ButtonState.Released, ButtonState.Held }, buttons.Select(button => button.CurrentState));
        }

        /// <summary>Each kind of input, moved as a participant moves it, reports its state as the participant's value.</summary>
        [Theory]
        [InlineData(typeof(ParameterPhysicalHandle), "AtMax")]
        [InlineData(typeof(ParameterPhysicalToggleButtons), "On")]
        [InlineData(typeof(ParameterCollision), "Colliding")]
        [InlineData(typeof(ParameterUIButton), "Pressed")]
        [InlineData(typeof(ParameterElementNavigation), "Stap 2")]
        public void AnInputReportsItsStateAsTheParticipantsValue(Type input, string expected)
        {
            Action act = null;
            // The callback runs on the input component while the interactable is built and keeps
            // the participant's action that Prepare returns.
            InteractableComponent interactable = Kit.Interactable(Kit.Pump, "Pomp", component => act = Prepare(component), ("Invoer", input));
            var explore = ScenarioScene.Explore(2, new RelationData[0], interactable);
            var sent = new List<string>();
            explore[0].ParameterChanged += change => sent.Add((string)change["value"]);

            act();
            // The scene runs for 0.2 s, and only the last value sent is checked.
            explore.Run(0.2f);

            Assert.Equal(expected, sent.Last());
        }

        /// <summary>Builds the input's provider as the scene holds it; gives what a participant does to it.</summary>
        private static Action Prepare(ParameterComponentBase component)
        {
            GameObject Part(string name, params Type[] components)
            {
                // Each part becomes a child of the component; SetParent with false keeps the part
                // at its local origin.
                var part = new GameObject(name, components);
                part.transform.SetParent(component.transform, false);
                return part;
            }

            switch (component)
            {
                case ParameterPhysicalHandle _:
                    GameObject lever = Part("Hendel", typeof(HingeJoint));
                    // The hinge allows -45 to 45 degrees; turning the lever to 50 takes it past
                    // the top, which reports AtMax.
                    lever.GetComponent<HingeJoint>().limits = new JointLimits { min = -45, max = 45 };
                    Kit.Set(lever.AddComponent<PhysicsLever>(), "rotationAxis", Vector3.right);
                    Kit.Set(component, "_handle", lever.GetComponent<PhysicsLever>());
                    return () => lever.transform.localRotation = Quaternion.AngleAxis(50, Vector3.right);
                case ParameterPhysicalToggleButtons _:
                    var toggle = Part("Schakelaar").AddComponent<PhysicsToggleButtons>();
                    GameObject on = Part("Aan", typeof(Rigidbody));
                    Kit.Set(toggle, "toggleOnButton", on);
                    Kit.Set(toggle, "toggleOffButton", Part("Uit", typeof(Rigidbody)));
                    // The action moves the on button by exactly this press direction, (0, 0,
                    // -0.01), which reports On.
                    Kit.Set(toggle, "pressDirection", new Vector3(0, 0, -0.01f));
                    Kit.Set(component, "_toggleButtons", toggle);
                    return () => on.transform.localPosition = new Vector3(0, 0, -0.01f);
                case ParameterCollision _:
                    var sensor = Part("Sensor").AddComponent<RigidbodyCollisionStateProvider>();
                    Kit.Set(component, "_stateProviders", new CollisionStateProvider[] { sensor });
                    // The sensor is sent a trigger entry by an object carrying a
                    // CharacterController, which reports Colliding.
                    return () => sensor.gameObject.SendMessage("OnTriggerEnter", new GameObject("Deelnemer").AddComponent<CharacterController>());
                case ParameterUIButton _:
                    // Clicking the component's own button reports Pressed.
                    return () => Kit.Get<Button>(component, "_button").onClick.Invoke();
                default:
                    // Moving the selection between buttons needs an EventSystem in the scene.
                    new GameObject("EventSystem").AddComponent<EventSystem>();
                    Button first = Part("Stap 1").AddComponent<Button>();
                    GameObject second = Part("Stap 2", typeof(Button));
                    // Stap 2 sits one unit below Stap 1, so navigating down from the first
                    // selected button reaches it.
                    second.transform.localPosition = -Vector3.up;
                    var navigation = Part("Navigatie").AddComponent<UIElementNavigation>();
                    Kit.Set(navigation, "_firstSelectedGameObject", first.gameObject);
                    Kit.Set(component, "_inputProvider", navigation);
                    // Element is a non-public nested type, so the two entries are built by
                    // reflection, each pairing a title with its button.
                    Type element = typeof(ParameterElementNavigation).GetNestedType("Element", System.Reflection.BindingFlags.NonPublic);
                    Array elements = Array.CreateInstance(element, 2);
                    foreach (int i in new[] { 0, 1 })
                    {
                        object entry = Activator.CreateInstance(element);
                        element.GetField("title").SetValue(entry, $"Stap {i + 1}");
                        element.GetField("gameObject").SetValue(entry, i == 0 ? first.gameObject : second);
                        elements.SetValue(entry, i);
                    }

                    Kit.Set(component, "_elements", elements);
                    // Pressing the navigate-down key moves to Stap 2, whose title is then the
                    // value sent.
                    return () => Kit.Get<InputAction>(navigation, "_navigateDownKey").Perform();
            }
        }

        /// <summary>The Guide's relation sets a setting; the component of each kind shows it.</summary>
        [Theory]
        [InlineData(typeof(ParameterRotateTransform), "90")]
        [InlineData(typeof(ParameterSetFloatMaterialProperty), "0.5")]
        [InlineData(typeof(ParameterSoundVolume), "0.5")]
        [InlineData(typeof(ParameterFillImage), "0.5")]
        [InlineData(typeof(ParameterParticles), "1")]
        [InlineData(typeof(ParameterTrendLine), "0.5")]
        [InlineData(typeof(ParameterText), "Pomp draait")]
        [InlineData(typeof(ParameterSelectImageSprite), "pomp")]
        [InlineData(typeof(ParameterPlayVideo), "uitleg")]
        public void ASettingIsShownByItsComponent(Type output, string expected)
        {
            // Show sets each output's range and parts while the interactable is built.
            InteractableComponent interactable = Kit.Interactable(Kit.Display, "Scherm", Show, ("Uitvoer", output));
            var explore = ScenarioScene.Explore(2, new RelationData[0], interactable);
            ParameterComponentBase shown = interactable.ParameterComponents[0];
            // Float outputs receive 0.5, half of the 0-to-1 range that Show sets; the other
            // outputs receive the expected text itself.
            JValue value = shown.GetBaseInstance() is FloatInstance ? new JValue(0.5f) : new JValue(expected);

            explore[0].OnParameterUpdateReceivedForExplore(ScenarioScene.ActionChange(ChangeType.CONDITION_ACTION, ScenarioScene.Action(Kit.Display, "Uitvoer", value, 0)));
            // The scene runs for 1.1 s before the component's state is read.
            explore.Run(1.1f);

            // Reads what each kind of output shows. For rotation, 0.5 of the 180-degree maximum
            // gives a Y angle of 90. For particles, a start size of 2 at 0.5 gives 1. A video
            // counts only while it plays.
            object seen = shown switch
            {
                ParameterRotateTransform _ => Mathf.RoundToInt(Kit.Get<Transform>(shown, "_transformToRotate").localEulerAngles.y),
                ParameterSetFloatMaterialProperty _ => Kit.Get<Renderer[]>(shown, "_renderers")[0].material.GetFloat("_Glow"),
                ParameterSoundVolume _ => Kit.Get<AudioSource>(shown, "_audioSource").volume,
                ParameterFillImage _ => Kit.Get<Image>(shown, "_image").fillAmount,
                ParameterParticles _ => Kit.Get<ParticleSystem[]>(shown, "_particleSystems")[0].main.startSize.constant,
                ParameterTrendLine _ => Kit.Get<LineRenderer>(shown, "_lineRenderer").GetPosition(10).x,
                ParameterText _ => Kit.Get<TMP_Text>(shown, "_textMesh").text,
                ParameterSelectImageSprite _ => Kit.Get<Image>(shown, "_image").sprite.name,
                _ => Kit.Get<VideoPlayer>(shown, "_player") is VideoPlayer player && player.isPlaying ? player.clip.name : null
            };
            // The invariant culture writes 0.5 with a point, so it matches the expected text in
            // any locale.
            Assert.Equal(expected, Convert.ToString(seen, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>What the scene sets on an output: a float setting's range of 0 to 1, and the output's own parts.</summary>
        private static void Show(ParameterComponentBase component)
        {
            if (component.GetBaseInstance() is FloatInstance setting)
            {
                // Float settings span 0 to 1, so the 0.5 sent is half the range.
                setting.maxValue = 1;
            }

            switch (component)
            {
                case ParameterRotateTransform _:
                    Kit.Set(component, "_axis", TransformAxis.Y);
                    Kit.Set(component, "_maxAngle", 180f);
                    break;
                case ParameterSetFloatMaterialProperty _:
                    // The first renderer gets a new material whose _Glow value the test reads
                    // back.
                    Kit.Get<Renderer[]>(component, "_renderers")[0].material = new Material((Shader)null);
                    Kit.Set(component, "_materialProperty", "_Glow");
                    break;
                case ParameterParticles _:
                    ParticleSystem.MainModule main = Kit.Get<ParticleSystem[]>(component, "_particleSystems")[0].main;
                    main.startSize = new ParticleSystem.MinMaxCurve(2);
                    main.startLifetime = new ParticleSystem.MinMaxCurve(3);
                    break;
                case ParameterSelectImageSprite _:
                    Sprite pump = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
                    // The sprite is named pomp, the same text the test sends, so the image's
                    // sprite name can be compared with it.
                    pump.name = "pomp";
                    Kit.Set(component, "_sprites", new[] { pump });
                    break;
                case ParameterPlayVideo _:
                    // The one clip is named uitleg, the text sent, and it must be playing when
                    // read.
                    Kit.Set(component, "_videoClips", new[] { new VideoClip("uitleg", 10, 25) });
                    break;
            }
        }
    }
}
