using System;
using Newtonsoft.Json;
using Photon.Pun;
using UnityEngine;

namespace Echo.Networking
{
    /// <summary>
    /// Manages the synchronization of scenario changes across the connected Guide and Explore applications.
    /// This component has a different implementation for the Guide and Explore applications.
    /// </summary>
    public class ScenarioSynchronizer : MonoBehaviour
    {
        private ExploreScenarioSynchronizer _exploreSynchronizer;
        
        private void Start()
        {
            switch (EchoApp.Type)
            {
                case EchoAppType.GUIDE:
                    var guideSynchronizer = gameObject.AddComponent<GuideScenarioSynchronizer>();
                    guideSynchronizer.Initialize();
                    break;
                case EchoAppType.EXPLORE:
                    _exploreSynchronizer = gameObject.AddComponent<ExploreScenarioSynchronizer>();
                    _exploreSynchronizer.Initialize();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            EchoNetwork.RaiseSynchronizationReady();
        }
        
        /// <summary>
        /// Only explores create _exploreSynchronizer, so this RPC assumes it runs on an explore.
        /// </summary>
        [PunRPC]
        private void SynchronizeScenarioChangesForExplore(byte[] changeBytes)
        {
            _exploreSynchronizer.SynchronizeChanges(changeBytes);
        }
    }
}
