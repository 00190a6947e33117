using Echo.Networking;
using ExitGames.Client.Photon;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Echo.Scenario.ModelUtility;

namespace Echo
{
    /// <summary>
    /// Tracks one SpectatorClient per connected participant, keeps the focused participant in step
    /// with the view grid, and places the overwatch camera from a "posX,posY,posZ,rotY" string.
    /// </summary>
    public class SpectatorSystem : EchoSystem
    {
        [Header("Assets")]
        [SerializeField] private GameObject _spectatorPrefab = null;

        [Header("Parenting")]
        [SerializeField] private Transform _spectatorParent = null;

        [Header("Overwatch")]
        [SerializeField] private Transform _spectatorOverwatch;

        [Header("Views")]
        [SerializeField] private SpectatorViewGrid _viewGrid = null;
        [SerializeField] private RawImage _overwatchCameraTexture = null;
        [SerializeField] private CameraViewModeToggle _cameraViewModeToggle = null;

        public const int NO_FOCUSED_CLIENT = -1;

        /// <summary>
        /// Actor 1 is treated as the instructor and never gets a spectator entry; enter and leave
        /// events for it are ignored.
        /// </summary>
        private const int GUIDE_ACTOR_NUMBER = 1;

        /// <summary>
        /// Photon event code whose custom data is the view ID of a participant's PhotonView that
        /// carries a PlayerProxyBehaviour.
        /// </summary>
        private const byte PLAYER_PROXY_EVENT_CODE = 11;

        /// <summary>
        /// Holds NO_FOCUSED_CLIENT (-1) while nobody is focused; otherwise it holds an actor
        /// number, not a view index.
        /// </summary>
        public int FocusedClientNr { get; private set; } = NO_FOCUSED_CLIENT;

        public SpectatorViewGrid ViewGrid => _viewGrid;

        private readonly List<SpectatorClient> _spectators = new List<SpectatorClient>();

        private Camera _overwatchCamera;

        public event Action<SpectatorClient> OnSpectatorAdded;

        public event Action<SpectatorClient> OnSpectatorRemoval;

        public event Action<int> FocusedClientChanged;

        private void Awake()
        {
            _overwatchCamera = GetComponentInChildren<Camera>();
        }

        /// <summary>
        /// Subscriptions are made here and never removed in the code shown.
        /// </summary>
        private void Start()
        {
            EchoGuide.multiplayer.ClientEnteredRoom += OnClientEnteredRoom;
            EchoGuide.multiplayer.ClientLeftRoom += OnClientLeftRoom;
            EchoGuide.multiplayer.SessionUpdate += OnSessionUpdate;
            EchoGuide.LoadedScenarioScenes += OnLoadedScenarioScenes;
            EchoGuide.ReturningToLobby += ResetSpectatorOverwatchLocation;

            PhotonNetwork.NetworkingClient.EventReceived += OnEvent;

            _viewGrid.SpectatorSelected += OnSpectatorSelected;

            // Places the overwatch camera at its default pose before any scenario supplies one.
            ResetSpectatorOverwatchLocation();
        }

        /// <summary>
        /// Only the images picked by GetRenderImagesToFade are faded: cleared grid views plus the
        /// overwatch or maximized image. The returned operation wraps the same images. All fades
        /// use the screen fader's default time.
        /// </summary>
        public RawImageFadeOperation FadeViewGrid(bool fadeIn)
        {
            var fader = EchoGuide.screen.Fade;
            RawImage[] allViews = GetRenderImagesToFade();
            var op = new RawImageFadeOperation(allViews, fadeIn);
            float fadeTime = fader.DefaultFadeTime;
            foreach (RawImage view in allViews)
            {
                FadeViewImage(fadeIn, fadeTime, view);
            }

            return op;
        }

        /// <summary>
        /// Linear search; returns null when the actor has no spectator entry.
        /// </summary>
        public SpectatorClient GetSpectatorClient(int actorNumber)
        {
            foreach (SpectatorClient spectatorClient in _spectators)
            {
                if (spectatorClient.ActorNumber == actorNumber)
                {
                    return spectatorClient;
                }
            }

            return null;
        }

        /// <summary>
        /// Throws when every view is empty, so only call this once at least one spectator has been
        /// added.
        /// </summary>
        public int GetActorOfFirstOccupiedView()
        {
            SpectatorView view = _viewGrid.GetFirstOccupiedView();
            if (view == null)
            {
                throw new InvalidOperationException("No occupied view found.");
            }

            return view.ActorNumber;
        }

        /// <summary>
        /// The grid reports a view number, which is turned into an index and then into the actor
        /// shown in that view.
        /// </summary>
        private void OnSpectatorSelected(int viewNumber)
        {
            int index = _viewGrid.ViewNumberToIndex(viewNumber);
            int selectedActorNr = _viewGrid.GetViewAt(index).ActorNumber;

            SetFocusedClientNumber(selectedActorNr);

            Scenario.ScenarioPlayer player = EchoGuide.scenarioPlaying;
            // In individual play mode the linked scenario instance follows the focus, but only
            // once the player is initialized.
            if (player.CurrentPlayMode == Scenario.ScenarioPlayMode.INDIVIDUAL && player.Initialized)
            {
                EchoGuide.scenarioNetwork.SetLinkedScenarioInstance(FocusedClientNr);
            }
        }

        private void OnEvent(EventData data)
        {
            if (data.Code != PLAYER_PROXY_EVENT_CODE) { return; }

            // CustomData must be a boxed int view ID. PhotonView.Find returns null for an unknown
            // ID, which this line does not check for.
            PhotonView view = PhotonView.Find((int)data.CustomData);
            if (!view.TryGetComponent(out PlayerProxyBehaviour playerProxy))
            {
                return;
            }

            // Sender is the actor that raised the event, so the proxy goes to that participant's
            // spectator entry.
            SetPlayerProxyForSpectatorClient(data.Sender, playerProxy);
        }

        private void OnSessionUpdate(GuideSessionUpdate sessionEvent)
        {
            if (sessionEvent == GuideSessionUpdate.GUIDE_LEFT_ROOM)
            {
                // The instructor left the room, so every spectator is dropped. Removal events are
                // not raised on this path, unlike RemoveSpectator.
                ClearSpectators();
                SetFocusedClientNumber(NO_FOCUSED_CLIENT);
            }
        }

        private void OnClientEnteredRoom(int actorNumber)
        {
            if (actorNumber == GUIDE_ACTOR_NUMBER)
            {
                return;
            }

            // The spectator is added before the first occupied view is looked up, which keeps
            // GetActorOfFirstOccupiedView from throwing for the first participant.
            AddSpectator(actorNumber);

            int currentFocusedClientNr = FocusedClientNr;
            if (currentFocusedClientNr == NO_FOCUSED_CLIENT)
            {
                currentFocusedClientNr = GetActorOfFirstOccupiedView();
                SetFocusedClientNumber(currentFocusedClientNr);
            }

            // The current focus is selected again after every join, so the grid highlight survives
            // the view grid being rebuilt.
            _viewGrid.SetSelectedSpectatorView(currentFocusedClientNr);
        }

        private void OnClientLeftRoom(int actorNumber)
        {
            if (actorNumber == GUIDE_ACTOR_NUMBER)
            {
                return;
            }

            RemoveSpectator(actorNumber);
            bool hasSpectators = _spectators.Count > 0;

            if (hasSpectators)
            {
                // Focus moves only when the participant who left was the focused one.
                if (actorNumber == FocusedClientNr)
                {
                    UpdateFocusToFirstOccupiedView();
                }
            }
            else
            {
                SetFocusedClientNumber(NO_FOCUSED_CLIENT);
            }
        }

        private void RemoveSpectator(int actorNumber)
        {
            // Expects the actor to be present; FindIndex returning -1 would make the indexing
            // below throw.
            int index = _spectators.FindIndex(spectator => spectator.ActorNumber == actorNumber);

            // Listeners get the removal event while the GameObject still exists, and only then is
            // it destroyed.
            OnSpectatorRemoval?.Invoke(_spectators[index]);
            Destroy(_spectators[index].gameObject);
            _spectators.RemoveAt(index);
        }

        private void AddSpectator(int actorNumber)
        {
            // The prefab must carry a SpectatorClient component.
            SpectatorClient spectatorClient = Instantiate(_spectatorPrefab, _spectatorParent).GetComponent<SpectatorClient>();

            _spectators.Add(spectatorClient);
            spectatorClient.transform.SetParent(_spectatorParent);
            spectatorClient.SetActorNumber(actorNumber);

            OnSpectatorAdded?.Invoke(spectatorClient);
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries that have not been visited yet.
        /// </summary>
        private void ClearSpectators()
        {
            for (int i = _spectators.Count - 1; i >= 0; i--)
            {
                Destroy(_spectators[i].gameObject);
                _spectators.RemoveAt(i);
            }
        }

        private void SetPlayerProxyForSpectatorClient(int actorNumber, PlayerProxyBehaviour playerProxy)
        {
            // First throws if the proxy event arrives before the sender's spectator entry exists.
            SpectatorClient client = _spectators.First((spectator) => spectator.ActorNumber == actorNumber);
            client.SetPlayerProxy(playerProxy);
        }

        private void OnLoadedScenarioScenes()
        {
            Scenario.ScenarioData selectedScenario = EchoGuide.scenarios.SelectedScenario;

            string modelOverwatchLocation = FindModelOfScenario(EchoGuide.models.loadedModels, selectedScenario).GetSpectatorLocation();
            string scenarioOverwatchLocation = selectedScenario.scenarioContent.meta.spectatorLocation;

            // A location set on the scenario wins over one set on the model; an empty or null
            // scenario value falls back to the model.
            string overwatchLocation = string.IsNullOrEmpty(scenarioOverwatchLocation) ? modelOverwatchLocation : scenarioOverwatchLocation;

            SetSpectatorOverwatchLocation(overwatchLocation);
        }

        private void ResetSpectatorOverwatchLocation()
        {
            // Default pose: position (0,3,-3) facing yaw 0.
            SetSpectatorOverwatchLocation("0,3,-3,0");
        }

        private void UpdateFocusToFirstOccupiedView()
        {
            SpectatorView view = _viewGrid.GetFirstOccupiedView();
            if (view == null)
            {
                return;
            }

            int client = view.ActorNumber;

            SetFocusedClientNumber(client);
            _viewGrid.SetSelectedSpectatorView(client);

            Scenario.ScenarioPlayer player = EchoGuide.scenarioPlaying;
            if (player.CurrentPlayMode == Scenario.ScenarioPlayMode.INDIVIDUAL && player.Initialized)
            {
                EchoGuide.scenarioNetwork.SetLinkedScenarioInstance(FocusedClientNr);
            }
        }

        private void SetSpectatorOverwatchLocation(string input)
        {
            Vector3 position = ConvertSpectatorOverwatchStringToVector3(input);
            // The yaw is parsed separately from the position. A string with more than four parts
            // is rejected for position (which becomes zero) but still gives a yaw from part 3. A
            // failed parse leaves yaw at 0.
            string[] parts = string.IsNullOrEmpty(input) ? new string[0] : input.Split(',');
            string yRotationString = parts.Length > 3 ? parts[3] : "0";
            ParseFloat(yRotationString, out float yValue);
            Quaternion rotation = Quaternion.Euler(0, yValue, 0);

            _spectatorOverwatch.SetPositionAndRotation(position, rotation);
            // The camera is reset to the rig origin with a fixed 15° downward pitch, so only the
            // parent carries the scenario pose.
            _overwatchCamera.transform.localPosition = Vector3.zero;
            _overwatchCamera.transform.localEulerAngles = new Vector3(15f, 0f, 0f);
        }

        private void SetFocusedClientNumber(int newFocusedClientNr)
        {
            FocusedClientNr = newFocusedClientNr;
            FocusedClientChanged?.Invoke(newFocusedClientNr);
        }

        private RawImage[] GetRenderImagesToFade()
        {
            // The grid's list is extended in place and then copied to an array.
            List<RawImage> images = _viewGrid.GetRenderImagesOfOccupiedSpectatorViews();

            switch (_cameraViewModeToggle.CurrentViewMode)
            {
                case CameraViewMode.Overwatch:
                    images.Add(_overwatchCameraTexture);
                    break;

                case CameraViewMode.Spectator:
                    images.Add(_viewGrid.GetRenderImageOfMaximizedSpectatorView());
                    break;
            }

            return images.ToArray();
        }

        private void FadeViewImage(
            bool fadeIn,
            float fadeTime,
            RawImage viewImage)
        {
            Color color = viewImage.color;

            // The image snaps to the start alpha right away so that a fade-in begins fully
            // transparent.
            float initialAlpha = fadeIn ? 0 : 1;
            float targetAlpha = fadeIn ? 1 : 0;

            color.a = initialAlpha;
            viewImage.color = color;

            StartCoroutine(FadeViewImageEnumerator(viewImage, targetAlpha, fadeTime));
        }

        private System.Collections.IEnumerator FadeViewImageEnumerator(
            RawImage image,
            float targetAlpha,
            float time)
        {
            var color = image.color;
            var startAlpha = color.a;
            var elapsedTime = 0.0f;

            // A time of zero or less skips the loop and sets the target alpha at once, so nothing
            // is divided by zero.
            while (elapsedTime < time)
            {
                elapsedTime += Time.deltaTime;
                color.a = Mathf.Lerp(startAlpha, targetAlpha, elapsedTime / time);
                image.color = color;
                yield return null;
            }

            // Sets the exact target after the loop, because the last Lerp step can overshoot the
            // time.
            color.a = targetAlpha;
            image.color = color;
        }

        private static Vector3 ConvertSpectatorOverwatchStringToVector3(string input)
        {
            if (string.IsNullOrEmpty(input)) { return Vector3.zero; }

            string[] parts = input.Split(',');

            // Exactly four comma-separated values are required, e.g. "0,3,-3,0" gives position
            // (0,3,-3) and yaw 0.
            if (parts.Length != 4)
            {
                Debug.LogError("Spectator Overwatch invalid input format. Expected format: posX, posY, posZ, rotY");
                return Vector3.zero;
            }

            if (!ParseFloat(parts[0], out float x) ||
                !ParseFloat(parts[1], out float y) ||
                !ParseFloat(parts[2], out float z) ||
                !ParseFloat(parts[3], out _))
            {
                Debug.LogError("Spectator Overwatch invalid input values. Expected numerical values.");
                return Vector3.zero;
            }

            return new Vector3(x, y, z);
        }

        private static bool ParseFloat(string floatString, out float result)
        {
            NumberStyles anyStyle = NumberStyles.Any;
            // Invariant culture keeps "1.5" from being read with a comma as the decimal separator.
            return float.TryParse(floatString, anyStyle, CultureInfo.InvariantCulture, out result);
        }
    }
}
