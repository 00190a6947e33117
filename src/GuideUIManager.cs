/*
 * Reacts to two EchoGuide events while enabled. Returning to the lobby swaps the scenario player
 * controls for the loading panel with lobby feedback. A client leaving the room shows a one-button
 * popup through the parent GuideMenuManager, but only once scenario scenes have been loaded.
 */
using Echo;
using UnityEngine;
using UnityEngine.Localization;

public class GuideUIManager : MonoBehaviour
{
    [Header("Popup Texts")]
    [SerializeField] LocalizedString _guidePopupClientLeftTitle;
    [SerializeField] LocalizedString _guidePopupClientLeftText;

    [Header("References")]
    [SerializeField] ScenarioLoading _scenarioLoading;
    [SerializeField] ScenarioPlayerControls _scenarioPlayerControls;

    GuideMenuManager _menuManager;

    void Awake()
    {
        _menuManager = GetComponentInParent<GuideMenuManager>();
    }
    
    void OnEnable()
    {
        EchoGuide.multiplayer.ClientLeftRoom += OnClientLeftRoom;
        EchoGuide.ReturningToLobby += OnReturningToLobby;
    }
    
    void OnDisable()
    {
        EchoGuide.multiplayer.ClientLeftRoom -= OnClientLeftRoom;
        EchoGuide.ReturningToLobby -= OnReturningToLobby;
    }
    
    void OnReturningToLobby()
    {
        _scenarioLoading.gameObject.SetActive(true);
        _scenarioLoading.DisplayLobbyLoadingFeedback();
        
        _scenarioPlayerControls.gameObject.SetActive(false);
    }

    void OnClientLeftRoom(int client)
    {
        if (EchoGuide.HasLoadedScenarioScenes)
        {
            _menuManager.defaultPopup.OpenWithLocalizedText(_guidePopupClientLeftTitle, _guidePopupClientLeftText, false);
        }
    }
}
