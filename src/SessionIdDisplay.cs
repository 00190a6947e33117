using UnityEngine;
using TMPro;

/// <summary>
/// Shows the session id as one instantiated prefab per character.
/// </summary>
public class SessionIdDisplay : MonoBehaviour
{
    [SerializeField] private GameObject sessionIdFieldPrefab;

    private void Start()
    {
        Echo.EchoGuide.multiplayer.CreatedRoom += SetSessionIdDisplay;
    }

    private void OnDestroy()
    {
        Echo.EchoGuide.multiplayer.CreatedRoom -= SetSessionIdDisplay;
    }
    
    /// <summary>
    /// It only rebuilds when empty, since OnDisable clears the children; an id that arrives while
    /// disabled comes from CreatedRoom.
    /// </summary>
    private void OnEnable()
    {
        if (transform.childCount == 0)
        {
            SetSessionIdDisplay(Echo.EchoGuide.multiplayer.SessionId);
        }
    }
    
    private void OnDisable()
    {
        ClearCharacters();
    }
    
    private void SetSessionIdDisplay(string sessionId)
    {
        ClearCharacters();
        
        foreach (var character in sessionId)
        {
            var sessionIdField = Instantiate(sessionIdFieldPrefab, transform);
            var characterText = sessionIdField.GetComponentInChildren<TMP_Text>();
            characterText.text = character.ToString();
        }
    }
    
    private void ClearCharacters()
    {
        foreach (Transform character in transform)
        {
            // Destroy is deferred to the end of the frame, so the old children still count in
            // childCount until then.
            Destroy(character.gameObject);
        }
    }
}
