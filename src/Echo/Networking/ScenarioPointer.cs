using Photon.Pun;
using Photon.Realtime;
using Newtonsoft.Json;
using UnityEngine;

namespace Echo.Networking
{
    /// <summary>
    /// Pointer state exchanged as JSON through a guide player property. Vectors are encoded as
    /// strings through ParameterUtility.
    /// </summary>
    public struct ScenarioPointerEventData
    {
        public Vector3 position;
        public Vector3 normal;
        public bool enable;
        
        /// <summary>
        /// The default value, with zero vectors and enable false. It is used to hide the pointer.
        /// </summary>
        public static ScenarioPointerEventData Disabled;

        public string ToJson()
        {
            var data = new Newtonsoft.Json.Linq.JObject();
            data["position"] = Scenario.ParameterUtility.Vector3ToString(position);
            data["normal"] = Scenario.ParameterUtility.Vector3ToString(normal);
            data["enable"] = enable;
            return data.ToString(Formatting.None);
        }

        /// <summary>
        /// Throws if any key is missing or enable is not a valid bool string.
        /// </summary>
        public static ScenarioPointerEventData Deserialize(string jsonString)
        {
            var obj = Newtonsoft.Json.Linq.JObject.Parse(jsonString);
            
            var position = obj["position"].ToString();
            var normal = obj["normal"].ToString();
            var enable = obj["enable"].ToString();

            return new ScenarioPointerEventData
            {
                position = Scenario.ParameterUtility.StringToVector3(position),
                normal = Scenario.ParameterUtility.StringToVector3(normal),
                enable = bool.Parse(enable),
            };
        }
    }
    
    /// <summary>
    /// Shared pointer object. On the guide it stays hidden, and on explores it follows the guide's
    /// "ScenarioPointerPosition" property.
    /// </summary>
    public class ScenarioPointer : MonoBehaviour, IInRoomCallbacks
    {
        public bool IsActive => gameObject.activeSelf;

        private void Awake()
        {
            PhotonNetwork.AddCallbackTarget(this);
        }

        /// <summary>
        /// The guide never shows its own instance. Only explores render the pointer.
        /// </summary>
        private void Start()
        {
            switch (EchoApp.Type)
            {
                case EchoAppType.GUIDE:
                    gameObject.SetActive(false);
                    break;
                case EchoAppType.EXPLORE:
                    InitializeStateForExplore();
                    break;
            }
        }

        private void OnDestroy()
        {
            PhotonNetwork.RemoveCallbackTarget(this);
        }

        private void InitializeStateForExplore()
        {
            EchoExplore.MoveGameObjectToScene(gameObject);
            
            // An explore that joins late adopts the current pointer state from the existing
            // property. Without that property, the pointer starts hidden.
            if (GuidePUNSession.TryGetGuideProperty("ScenarioPointerPosition", out string json))
            {
                var data = ScenarioPointerEventData.Deserialize(json);
                Toggle(data);
                return;
            }
            
            gameObject.SetActive(false);
        }
        
        private void Toggle(ScenarioPointerEventData data)
        {
            if (data.enable)
            {
                transform.position = data.position;
                // Aligns the pointer's up axis with the surface normal at the clicked point.
                transform.up = data.normal;
                gameObject.SetActive(true);
            }
            else
            {
                transform.position = Vector3.zero;
                transform.rotation = Quaternion.identity;
                gameObject.SetActive(false);
            }
        }
        
        
        #region Photon Callbacks
        
        public void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
        {
            // Only property changes from actor 1 are applied.
            if (targetPlayer.ActorNumber != 1) return;
            if (!changedProps.TryGetValue("ScenarioPointerPosition", out object obj)) return;

            string json = (string) obj;
            var data = ScenarioPointerEventData.Deserialize(json);
            Toggle(data);
        }

        public void OnPlayerEnteredRoom(Player newPlayer) { }

        public void OnPlayerLeftRoom(Player otherPlayer) { }

        public void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged) { }
        public void OnMasterClientSwitched(Player newMasterClient) { }
        
        #endregion
    }
}
