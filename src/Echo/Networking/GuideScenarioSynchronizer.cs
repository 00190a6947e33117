using System;
using System.Linq;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using UnityEngine;
using Echo.Scenario;
using Echo.Shared;

namespace Echo.Networking
{
    /// <summary>
    /// Runs on the leading device: it collects scenario changes and sends them to the others in
    /// batches at a fixed interval, and routes reload and state queries to the local scenario
    /// player.
    /// </summary>
    public class GuideScenarioSynchronizer : MonoBehaviour, IScenarioDataProvider
    {
        public event Action<SimulationType> ScenarioEvaluated;
        public event Action ScenarioReset;

        private PhotonView _photonView;

        private readonly ScenarioChangeCache _changeCache = new();
        private readonly float _synchronizationInterval = 0.1f;
        private float _currentSynchronizationTime;

        private bool _isSynchronizationReady;

        public void Initialize()
        {
            _photonView = GetComponent<PhotonView>();
            SharedCallbacks.AddCallbackProvider(this);
            EchoGuide.scenarioPlaying.ScenarioStateChanged += OnScenarioStateChanged;
            EchoGuide.scenarioPlaying.ScenarioEvaluated += OnScenarioEvaluated;
        }

        /// <summary>
        /// About every 0.1 s of fixed time, at most one batch of up to 50 changes is sent. Example:
        /// 120 queued changes take three sends, 50 + 50 + 20, roughly 0.3 s.
        /// </summary>
        private void FixedUpdate()
        {
            if (!_isSynchronizationReady)
            {
                return;
            }

            _currentSynchronizationTime += Time.fixedDeltaTime;

            if (_currentSynchronizationTime < _synchronizationInterval)
            {
                return;
            }

            if (!_changeCache.IsEmpty)
            {
                SendChangesToExplores();
            }

            // The timer resets even when nothing was sent, so changes that arrive later wait until
            // the next interval.
            _currentSynchronizationTime = 0.0f;
        }

        /// <summary>
        /// Only the state handler is removed here; the evaluation handler and the per-instance
        /// Changed handlers stay attached.
        /// </summary>
        private void OnDestroy()
        {
            EchoGuide.scenarioPlaying.ScenarioStateChanged -= OnScenarioStateChanged;
        }

        private void SendChangesToExplores()
        {
            var target = RpcTarget.Others;
            var changes = _changeCache.GetChangeBytes();
            // The target is Others, so the leading device never receives its own batches.
            _photonView.RPC(nameof(EchoNetwork.SynchronizeScenarioChangesForExplore), target, changes);
        }

        private void OnScenarioStateChanged(ScenarioState newScenarioState)
        {
            switch (newScenarioState)
            {
                case ScenarioState.INITIALIZING_DEFAULT_VALUES:
                    // Entered on a load and on a reload; a reload's instances keep one handler.
                    ListenForScenarioInstanceChanges();
                    break;

                case ScenarioState.STOPPED:
                    _isSynchronizationReady = false;
                    // Pending changes are dropped on stop so they are not sent after the scenario
                    // has ended.
                    _changeCache.Clear();
                    break;

                case ScenarioState.RELOADED:
                    ScenarioReset?.Invoke();
                    break;
            }
        }

        private void OnScenarioEvaluated(SimulationType type)
        {
            ScenarioEvaluated?.Invoke(type);
        }

        private void ListenForScenarioInstanceChanges()
        {
            foreach (var instance in EchoGuide.scenarioPlaying.LoadedInstances)
            {
                instance.Changed -= OnScenarioInstanceChangedForGuide;
                instance.Changed += OnScenarioInstanceChangedForGuide;
            }

            _isSynchronizationReady = true;
        }

        private void OnScenarioInstanceChangedForGuide(JObject change)
        {
            if (!PhotonNetwork.IsConnectedAndReady || !PhotonNetwork.InRoom)
            {
                return;
            }

            var changeType = (ChangeType)change["changeType"].Value<int>();
            if (ParameterUtility.IsLocalChange(changeType))
            {
                return;
            }

            // Each change is stored as compact single-line JSON; the receiving side turns every
            // string back into a ChangeInfo.
            var changeString = change.ToString(Formatting.None);
            _changeCache.Add(changeString);
        }

        public int GetControllerActorNumber()
        {
            return PhotonNetwork.LocalPlayer.ActorNumber;
        }

        public void RequestReload()
        {
            EchoGuide.scenarioPlaying.ReloadScenario();
        }

        public bool CanInteractWithScenario()
        {
            return EchoGuide.scenarioPlaying.CurrentState == ScenarioState.STARTED;
        }

        public bool CompareToScenarioValue(
            string interactableIdentifier,
            string parameterTitle,
            ComparisonOperator comparison,
            JValue value)
        {
            var parameter = GetParameter(interactableIdentifier, parameterTitle);
            if (parameter == null)
            {
                return false;
            }

            var currentValue = parameter.GetCurrentJValue();
            return JValueUtility.CompareValues(currentValue, value, comparison);
        }

        public ParameterInstance GetParameter(string interactableIdentifier, string parameterTitle)
        {
            var interactableInstance = InteractableUtility.FindInteractableInstance(
                EchoGuide.scenarioPlaying.ScenarioInteractableComponents
                    .Select(comp => comp.Instance).ToArray(), interactableIdentifier);

            if (interactableInstance == null)
            {
                return null;
            }

            var parameter = interactableInstance.GetParameter(parameterTitle);
            if (parameter == null)
            {
                Debug.LogError($"Parameter with title " +
                               $"{parameterTitle} not found on interactable with identifier " +
                               $"{interactableIdentifier}.");
                return null;
            }

            return parameter;
        }
    }
}
