using Echo;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One cell of the trainee camera grid: it binds a client and its render texture, and shows the
/// selection, speaking and mute state.
/// </summary>
public class SpectatorView : MonoBehaviour
{
    [SerializeField] private int _viewNumber;
    [SerializeField] private TMP_Text playerIdText;
    [SerializeField] private GameObject enabledView;
    [SerializeField] private GameObject selectedView;
    public RawImage playerCameraTexture;
    [SerializeField] private SpectatorViewGrid spectatorViewGrid;

    [Header("Voice Components")]
    [SerializeField] private GameObject voiceOverlay;
    [SerializeField] private GameObject voiceActivity;
    [SerializeField] private GameObject voiceMute;

    private SpectatorClient _spectatorClient;

    /// <summary>
    /// A view number of 0 marks the cell as free; occupied cells use 1-based numbers.
    /// </summary>
    public bool IsCleared => _viewNumber == 0;
    public bool IsSelected { get; private set; }
    
    /// <summary>
    /// A free cell reports actor 0, so searching the grid for actor 0 matches free cells.
    /// </summary>
    public int ActorNumber => _spectatorClient != null ? _spectatorClient.ActorNumber : 0;
    public SpectatorClient Client => _spectatorClient;
    public int ViewNumber => _viewNumber;
    
    public void SetPlayer(int viewNumber, SpectatorClient spectatorClient, RenderTexture cameraTexture)
    {
        _viewNumber = viewNumber;
        _spectatorClient = spectatorClient;
        // The speaking handler is removed only in ClearPlayer, so a cell must be cleared before
        // SetPlayer runs on it again, or the old client keeps driving this cell.
        _spectatorClient.OnSpeakingStateChanged += TogglePlayerVoiceActivity;

        if (playerIdText != null)
            playerIdText.text = viewNumber.ToString();

        if(playerCameraTexture != null)
            playerCameraTexture.texture = cameraTexture;

        if(enabledView != null)
            enabledView.SetActive(true);

        if (voiceOverlay != null)
            voiceOverlay.SetActive(true);
    }
    
    public void SetSelectedState(bool value)
    {
        IsSelected = value;
        selectedView.SetActive(value);
    }

    public void ClearPlayer()
    {
        _viewNumber = 0;

        playerCameraTexture.texture = null;
        
        if (_spectatorClient != null)
        {
            _spectatorClient.OnSpeakingStateChanged -= TogglePlayerVoiceActivity;
            _spectatorClient = null;
        }

        if (IsSelected)
        {
            SetSelectedState(false);
        }
        
        if(enabledView)
            enabledView.SetActive(false);

        if(voiceOverlay)
            voiceOverlay.SetActive(false);
    }
    
    public void OnSelect()
    {
        if (spectatorViewGrid != null)
        {
            spectatorViewGrid.SelectSpectatorView(_viewNumber);
        }
    }

    public void TogglePlayerVoice(bool isMuted)
    {
        if (voiceMute == null)
            return;
  
        if (_spectatorClient == null || _spectatorClient.Voice == null)
            return;

        // The speaking indicator is hidden when mute changes; TogglePlayerVoiceActivity then
        // ignores updates while the mute overlay is on.
        if(voiceActivity.activeSelf)
            voiceActivity.SetActive(false);
        
        voiceMute.SetActive(isMuted);
        
        int playerId = _spectatorClient.Voice.playerId;
        
        // Muting is applied through the voice player id, not the actor number.
        EchoGuide.voice.MuteVoice(playerId, isMuted);
    }

    private void TogglePlayerVoiceActivity(bool value)
    {
        if (voiceActivity == null)
            return;

        if (voiceMute.activeSelf)
            return;
        
        voiceActivity.SetActive(value);
    }
}
