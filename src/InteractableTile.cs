using Echo;
using Echo.Scenario;
using Echo.Shared;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows an interactable with its parameter rows and keeps their values in sync with the live
/// instance.
/// </summary>
public class InteractableTile : MonoBehaviour
{
    [SerializeField] private TMP_Text interactableName;
    [SerializeField] private Image interactableThumbnail;
    [SerializeField] private Transform parameterEntriesParent;
    [SerializeField] private GameObject parameterEntryPrefab;
    public InteractableEntry Entry { get; private set; }

    private readonly List<ParameterEntry> _parameterEntries = new List<ParameterEntry>();

    private LayoutElement _layout = default;

    private void Awake()
    {
        _layout = GetComponent<LayoutElement>();
    }

    private void OnDestroy()
    {
        // Destroy Entry
        if(Entry != null && Entry.interactableComponent != null)
        {
            Entry.interactableComponent.InstanceChanged -= OnInteractableInstanceChange;
            // The handler is removed from the current instance; earlier instances were already
            // unsubscribed in OnInteractableInstanceChange.
            Entry.interactableComponent.Instance.ParameterChanged -= OnParameterChanged;
        }
        Entry = null;

        _parameterEntries.Clear();
    }

    /// <summary>
    /// Requires SetTileData first, because Entry is dereferenced here.
    /// </summary>
    public void SetInteractableData(InteractableData data, InteractableComponent component)
    {
        Entry.scenarioData = data;
        if (Entry.interactableComponent != null)
        {
            Entry.interactableComponent.InstanceChanged -= OnInteractableInstanceChange;
            Entry.interactableComponent.Instance.ParameterChanged -= OnParameterChanged;
        }
        Entry.interactableComponent = component;
        Entry.interactableComponent.InstanceChanged += OnInteractableInstanceChange;
        Entry.interactableComponent.Instance.ParameterChanged += OnParameterChanged;
        SetParameterData();
    }

    private void SetParameterData()
    {
        foreach (var entry in _parameterEntries)
        {
            var parameter = Entry.interactableComponent.Instance.GetParameter(entry.ParameterName);
            if (parameter != null)
            {
                var value = parameter.GetCurrentJValue();
                entry.SetFieldValue(value);
            }
        }
    }

    /// <summary>
    /// The handler moves to the new instance so old instance changes no longer update this tile.
    /// </summary>
    private void OnInteractableInstanceChange(InteractableInstance oldInstance, InteractableInstance newInstance)
    {
        oldInstance.ParameterChanged -= OnParameterChanged;
        newInstance.ParameterChanged += OnParameterChanged;
        
        SetParameterData();
    }

    private void OnParameterChanged(JObject changeJson)
    {
        ChangeInfo changeInfo = changeJson.ToObject<ChangeInfo>();
        string parameterName = changeInfo.parameterTitle;
        // Rows are matched by GameObject name, which SetTileData sets to the parameter title.
        ParameterEntry entry = _parameterEntries.Find(entry => entry.name == parameterName);

        if (entry == null)
        {
            return;
        }

        // Changes other than value changes leave the displayed fields unchanged.
        if(!ParameterUtility.IsValueChangeType(changeInfo.changeType))
        {
            return;
        }

        var value = (JValue)changeInfo.value;
        entry.SetFieldValue(value);
    }

    public void SetTileData(InteractableEntry entry)
    {
        Entry = entry;
        // Clearing the list does not destroy row objects already under the parent.
        _parameterEntries.Clear();
        
        interactableName.text = entry.title;
        interactableThumbnail.sprite = TextureUtility.TextureToSprite(entry.thumbnail);

        foreach (var parameter in entry.scenarioData.interactableContent.parameters)
        {
            GameObject obj = Instantiate(parameterEntryPrefab, parameterEntriesParent);
            obj.name = parameter.title;
            ParameterEntry parameterEntry = obj.GetComponent<ParameterEntry>();
            parameterEntry.SetParameterEntryData(parameter.title, parameter.fields);
            _parameterEntries.Add(parameterEntry);
        }
        // Height is 96 for the first parameter plus 32 per further one, e.g. 3 parameters gives
        // 160; with none it gives 64.
        _layout.preferredHeight = 96 + (entry.scenarioData.interactableContent.parameters.Count - 1) * 32;
    }
}
