using System;
using Photon.Pun;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

public class SpectatorClient : MonoBehaviour
{
    [SerializeField] private Camera _camera;

    public Camera SpectatorCamera => _camera;
    public int ViewIndex { get; private set; }
    public int ActorNumber { get; private set; }

    public event Action<bool> OnSpeakingStateChanged;

    public Echo.Voice Voice { get; private set; }

    /// <summary>
    /// Subscribes in Awake, so ActorNumber should be set before the matching remote voice is added,
    /// or that voice is missed.
    /// </summary>
    private void Awake()
    {
        Echo.EchoGuide.voice.VoiceAdded += OnVoiceAdded;
    }

    private void OnDestroy()
    {
        if (Voice != null)
        {
            Voice.StartedSpeaking -= OnStartedSpeaking;
            Voice.StoppedSpeaking -= OnStoppedSpeaking;
        }

        Echo.EchoGuide.voice.VoiceAdded -= OnVoiceAdded;
    }

    public void SetActorNumber(int number)
    {
        ActorNumber = number;
    }

    public void SetViewIndex(int index)
    {
        ViewIndex = index;
    }

    /// <summary>
    /// Moves with the proxy's head; the negated head local position offsets the camera relative to
    /// the head.
    /// </summary>
    public void SetPlayerProxy(PlayerProxyBehaviour playerProxy)
    {
        // Movement
        transform.SetParent(playerProxy.Head);
        transform.localPosition = playerProxy.Head.localPosition * -1;
        transform.localRotation = playerProxy.Head.localRotation;
    }

    /// <summary>
    /// Each call makes a new 1920x1080 HDR target with a 24-bit depth buffer and assigns it to the
    /// camera; the earlier texture is not released.
    /// </summary>
    public RenderTexture GetRenderTexture()
    {
        var texture = new RenderTexture(1920, 1080, 24);
        texture.format = RenderTextureFormat.DefaultHDR;
        _camera.targetTexture = texture;

        return _camera.targetTexture;
    }

    private void OnVoiceAdded(Echo.Voice voice)
    {
        // Only a remote voice from this spectator's actor is tracked; local voices and other
        // players are ignored.
        if (!(voice is Echo.RemoteVoice) || voice.playerId != ActorNumber)
        {
            return;
        }

        // A later matching voice replaces the reference without unsubscribing from the earlier
        // one.
        Voice = voice;
        Voice.StartedSpeaking += OnStartedSpeaking;
        Voice.StoppedSpeaking += OnStoppedSpeaking;
    }

    private void OnStartedSpeaking()
    {
        OnSpeakingStateChanged?.Invoke(true);
    }

    private void OnStoppedSpeaking()
    {
        OnSpeakingStateChanged?.Invoke(false);
    }
}
