using Echo.Scenario;
using UnityEngine;

/// <summary>
/// Holds data for one interactable tile; SetTileData stores this object itself, so later edits show
/// through Entry.
/// </summary>
public class InteractableEntry
{
    public string title;
    public string interactableIdentifier;
    public InteractableData scenarioData;
    public InteractableComponent interactableComponent;
    public Texture2D thumbnail;
}
