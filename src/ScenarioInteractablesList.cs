using System.Collections.Generic;
using Echo.Scenario;
using UnityEngine;

/// <summary>
/// Contains lists for scenario interactables.
/// The lists can be filled, cleared or get tiles (aka instantiated objects).
/// </summary>
public class ScenarioInteractablesList : MonoBehaviour
{
    /// <summary>
    /// Protected so subclasses can match tiles against these entries. Duplicate identifiers are
    /// allowed, and lookups return the first match.
    /// </summary>
    protected List<InteractableEntry> _entries = new ();

    /// <summary>
    /// Clears the entries in the interactable list
    /// </summary>
    public void ClearCachedEntries()
    {
        _entries.Clear();
    }
    
    /// <summary>
    /// Adds an interactable to the list
    /// </summary>
    /// <param name="data">The data file to add to the interactables</param>
    /// <param name="texture">The thumbnail texture connected to the model</param>
    public void AddTileEntry(InteractableData data, Texture2D texture)
    {
        _entries.Add(new InteractableEntry
        {
            title = data.interactableContent.title,
            interactableIdentifier = data.interactableIdentifier,
            thumbnail = texture
        });
    }

    protected static InteractableEntry FindEntryByIdentifier(List<InteractableEntry> entries, string identifier)
    {
        foreach (InteractableEntry entry in entries)
        {
            // The match is ordinal and case-sensitive. A null identifier matches only entries
            // whose identifier is also null.
            if (entry.interactableIdentifier == identifier)
            {
                return entry;
            }
        }

        // Callers must handle null when no entry matches, including for an empty list.
        return null;
    }

    protected static InteractableTile FindTileByIdentifier(InteractableTile[] tiles, string identifier)
    {
        foreach (InteractableTile tile in tiles)
        {
            // Every tile needs a non-null Entry, or this comparison throws.
            if (tile.Entry.interactableIdentifier == identifier)
            {
                return tile;
            }
        }

        return null;
    }
} // End of Class ScenarioInteractablesList
