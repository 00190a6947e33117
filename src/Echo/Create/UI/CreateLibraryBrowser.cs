/*
 * Drives a two-level library browser inside a scroll view. The top level lists interactable
 * groups, sorted by name, with a scenario-tools entry pinned first. Choosing a group replaces
 * those rows with that group's create-data entries. Every view switch destroys the spawned rows,
 * builds new ones from a sorted list, pads with empty placeholder rows up to a fixed slot count,
 * and scrolls back to the top. Row height is shared state: it is recomputed from the scroll view's
 * height when the rect changes and applied to existing rows and to rows created later. The opened
 * group is remembered so the image-search toggle can load that group's image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Echo.Scenario;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// Contains the current library hierarchy entries that are to be displayed/created in-world.
    /// </summary>
    [Serializable]
    public class InteractableGroupEntry
    {
        /// <summary>
        /// Shown as the row's name and used as the sort key when the top-level list is built.
        /// </summary>
        public string name;
        public bool isFolder; // Otherwise it's a file.
        /// <summary>
        /// Its id is what NavigateToGroup matches against to find the group to open.
        /// </summary>
        public InteractableGroup data;
    }
    
    /// <summary>
    /// Loads library entries based on a hierarchical structure accessed through <see cref="CreateLibraryUIManager"/>.
    /// This manager also automatically uses data from the <see cref="ScenarioEditorUIManager"/> to populate library data.
    /// </summary>
    public class CreateLibraryBrowser : MonoBehaviour
    {
        [Header("Browser Prefabs")]
        [SerializeField] private GameObject _interactableGroupListEntryPrefab;
        [SerializeField] private GameObject _interactableLibraryListEntryPrefab;
        [SerializeField] private GameObject _emptyLibraryListEntryPrefab;
        
        [Header("Browser Components")]
        [SerializeField] private GameObject _navigationSection;
        [SerializeField] private TMP_Text _selectedInteractableGroupTitle;
        [SerializeField] private ScrollRect _scrollView;
        [SerializeField] private GameObject _optionsSection;
        [SerializeField] private Toggle _imageSearchToggle;

        [Header("Settings"), SerializeField]
        private int _fullListCount = 11;

        [SerializeField] private float _autoScrollTime = 0.25f;
        
        [Header("Manager references")]
        [SerializeField] private CreateLibraryUIManager _libraryUIManager;
        [SerializeField] private ScenarioEditorUIManager _scenarioEditorUIManager;
        [SerializeField] private ImageSearch _imageSearch;
        
        private readonly List<GameObject> _interactableListEntryObjects = new();
        private readonly List<GameObject> _emptyListEntryObjects = new();

        /// <summary>
        /// Refilled from scratch each time a group is opened. Its order is the order of the spawned
        /// rows.
        /// </summary>
        public readonly List<CreateDataEntry> createDataEntries = new();
        
        // For filtering particular files belonging to a library
        private InteractableGroup _selectedGroup;
        /// <summary>
        /// Top-level entries in display order. NavigateToGroup searches this list, so it must be
        /// refreshed before a group id can be resolved.
        /// </summary>
        private readonly List<InteractableGroupEntry> _displayedGroupEntries = new();
        /// <summary>
        /// Used until CalculateScenarioTileSize first runs.
        /// </summary>
        private float _listEntryHeight = 70f;

        private void OnEnable()
        {
            // Paired with the removal in OnDisable, so a disabled browser does not react to the
            // toggle.
            _imageSearchToggle.onValueChanged.AddListener(OnImageSearchToggled);
        }

        private void OnDisable()
        {
            _imageSearchToggle.onValueChanged.RemoveListener(OnImageSearchToggled);
        }

        /// <summary>
        /// Builds the top-level group view. Navigation, options and the image toggle are turned off
        /// because no group is open in this view.
        /// </summary>
        public void InitializeInteractableGroupEntries()
        {
            ClearBrowser();
            
            RefreshDisplayedGroupEntries();
            CreateListEntries(_displayedGroupEntries);
            ResetScrollPosition();

            // Update the view
            _navigationSection.SetActive(false);
            _optionsSection.SetActive(false);
            _imageSearchToggle.interactable = false;
        }

        /// <summary>
        /// Finds the spawned row whose DataEntry is the given entry and marks it selected. It then
        /// tweens the content so that row lines up with the viewport. For example, with the
        /// viewport at y 0 and the row at y -280, the content moves to y 280 over _autoScrollTime
        /// seconds.
        /// </summary>
        public void ScrollTowardsInteractableLibraryEntry(InteractableCreateDataEntry createDataEntry)
        {
            DraggableLibraryListEntry FindListEntry()
            {
                foreach (var entry in _interactableListEntryObjects.Select(go => go.GetComponent<DraggableLibraryListEntry>()).ToArray())
                    if (entry.DataEntry == createDataEntry) 
                        return entry;
                
                return null;
            }

            var entryInstance = FindListEntry();
            entryInstance.Selected = true;
            // Layout must be rebuilt before positions are read, or freshly spawned rows can report
            // stale positions.
            Canvas.ForceUpdateCanvases();
            
            var viewPos = _scrollView.viewport.localPosition;
            var entryPos = entryInstance.transform.localPosition;
            var contentPos = _scrollView.content.localPosition;
            
            // Negating the row's offset moves the content up by that amount. The x position is
            // kept, so only vertical scrolling occurs.
            var targetPos = new Vector2(contentPos.x, -(viewPos.y + entryPos.y));
            LeanTween.moveLocal(_scrollView.content.gameObject, targetPos, _autoScrollTime);
        }

        /// <summary>
        /// Opens one group: sets the header, spawns its entries, then shows the navigation and
        /// options sections.
        /// </summary>
        private void InitializeInteractableLibraryEntries(InteractableGroup group)
        {
            ClearBrowser();

            // Set the current library header
            _selectedInteractableGroupTitle.text = group.groupContent.name;
            
            // Load interactables for library
            LoadLibraryEntriesForGroup(group);
            
            // Reset & update the UI
            ResetScrollPosition();
            _navigationSection.SetActive(true);
            _optionsSection.SetActive(true);
            // The image search is only available for groups whose content uses a group image.
            _imageSearchToggle.interactable = group.groupContent.usesGroupImage;
        }

        private void LoadLibraryEntriesForGroup(InteractableGroup group)
        {
            // An id of -1 selects the scenario-tools list instead of filtering loaded
            // interactables by group.
            if (group.id == -1)
            {
                InitializeLibraryEntriesForScenarioTools();
            }
            else
            {
                InitializeLibraryEntriesForInteractableGroup(group);
            }
            
            CreateListEntries(createDataEntries);
        }

        private void InitializeLibraryEntriesForScenarioTools()
        {
            createDataEntries.Clear();

            // The scenario-tools view holds exactly one entry, the Spider tool.
            var createData = _scenarioEditorUIManager.GetScenarioToolDataEntry(ScenarioTool.Spider);
            createDataEntries.Add(createData);
        }

        private void InitializeLibraryEntriesForInteractableGroup(InteractableGroup group)
        {
            // Picks every loaded interactable whose content names this group's id.
            var interactables = EchoCreate.interactables.loadedCreationData.Where(data => data.interactableContent.groupId == group.id).ToArray();

            createDataEntries.Clear();
            foreach (var createData in interactables)
            {
                var createDataEntry = _scenarioEditorUIManager.GetDataEntry(createData.interactableIdentifier);
                // An identifier with no matching entry is logged and skipped, so the remaining
                // entries still appear.
                if (createDataEntry == null)
                {
                    Debug.LogError("Failed to find interactable data for " + createData.interactableIdentifier);
                    continue;
                }
                
                createDataEntries.Add(createDataEntry);
            }

            // Sorted alphabetically by title with string.CompareTo before rows are spawned.
            if (createDataEntries.Count is not 0)
                createDataEntries.Sort((a, b) => a.title.CompareTo(b.title));
        }
        
        /// <summary>
        /// Removes every row from the previous view: first the tracked rows, then any other
        /// children left under the content.
        /// </summary>
        private void ClearBrowser()
        {
            // Entry prefabs
            foreach (var obj in _interactableListEntryObjects) Destroy(obj);
            _interactableListEntryObjects.Clear();
            // Placeholder rows are tracked separately because they carry a different component
            // when resized.
            foreach (var obj in _emptyListEntryObjects) Destroy(obj);
            _emptyListEntryObjects.Clear();
            // Scroll view content
            for (var i = 0; i < _scrollView.content.childCount; i++)
                Destroy(_scrollView.content.GetChild(i).gameObject);
        }
        
        /// <summary>
        /// Instantiates new list entry objects for interactables.
        /// </summary>
        private void CreateListEntries(List<CreateDataEntry> createDataEntries)
        {
            // Spawns one draggable row per entry, in list order, at the current tile height.
            for (var i = 0; i < createDataEntries.Count; i++)
            {
                // Create entry
                var entryObject = Instantiate(_interactableLibraryListEntryPrefab, _scrollView.content);
                entryObject.name = createDataEntries[i].title;
                // Update stuff
                entryObject.GetComponent<DraggableLibraryListEntry>().SetTileData(createDataEntries[i]);
                entryObject.GetComponent<LibraryListEntry>().SetTileSize(_listEntryHeight);
                // Keep track
                _interactableListEntryObjects.Add(entryObject);
            }

            // Pads up to _fullListCount. When there are as many entries as slots or more, this
            // loop does not run.
            for (var i = 0; i < _fullListCount - createDataEntries.Count; i++)
            {
                var entryObject = Instantiate(_emptyLibraryListEntryPrefab, _scrollView.content);
                entryObject.GetComponent<EmptyLibraryListEntry>().SetTileSize(_listEntryHeight);
                _emptyListEntryObjects.Add(entryObject);           
            }
        }

        /// <summary>
        /// Same pattern as the create-data overload, but spawns group rows that open a group when
        /// chosen.
        /// </summary>
        private void CreateListEntries(List<InteractableGroupEntry> interactableGroupEntries)
        {
            for (var i = 0; i < interactableGroupEntries.Count; i++)
            {
                var fileEntry = interactableGroupEntries[i];
                
                // Create entry
                var entryObject = Instantiate(_interactableGroupListEntryPrefab, _scrollView.content);
                entryObject.name = fileEntry.name;
                // Update stuff
                entryObject.GetComponent<InteractableGroupListEntry>().SetEntryData(fileEntry);
                entryObject.GetComponent<LibraryListEntry>().SetTileSize(_listEntryHeight);
                // Keep track
                _interactableListEntryObjects.Add(entryObject);
            }

            // The padding count comes from the tracked row list. ClearBrowser empties that list
            // first, so it holds only this view's group rows.
            for (var i = 0;  i < _fullListCount - _interactableListEntryObjects.Count; i++)
            {
                var entryObject = Instantiate(_emptyLibraryListEntryPrefab, _scrollView.content);
                entryObject.GetComponent<EmptyLibraryListEntry>().SetTileSize(_listEntryHeight);
                _emptyListEntryObjects.Add(entryObject);           
            }
        }

        /// <summary>
        /// A view update function called by a UnityEvent triggered in the UI.
        /// </summary>
        public void NavigateToGroup(int groupId)
        {
            // First throws InvalidOperationException if no displayed entry has this id.
            var group = _displayedGroupEntries.First(entry => entry.data.id == groupId);
            _selectedGroup = group.data;
            
            InitializeInteractableLibraryEntries(_selectedGroup);
        }

        /// <summary>
        /// A view update function called by a UnityEvent triggered in the UI.
        /// </summary>
        public void NavigateBack()
        {
            // Rebuilds the top-level list from the manager, so groups added since the last visit
            // appear.
            InitializeInteractableGroupEntries();
        }

        /// <summary>
        /// Resets the browser UI.
        /// </summary>
        public void ResetInterface()
        {
            // Turning the toggle off fires onValueChanged with false, which OnImageSearchToggled
            // ignores.
            _imageSearchToggle.isOn = false;
        }

        private void OnImageSearchToggled(bool selected)
        {
            // Only switching the toggle on loads an image. Switching it off does nothing here.
            if (!selected) return;
            
            // Relies on _selectedGroup, which is set by NavigateToGroup. The toggle is only
            // interactable once a group is open.
            var imageFileName = _selectedGroup.groupContent.imageFileName;
            var texture = EchoCreate.images.GetTexture(imageFileName);
            
            _imageSearch.LoadImage(texture);
        }

        private void CalculateScenarioTileSize()
        {
            // Account for the height of the scroll view, as well as the spacing used by the entry layout prefab.
            var height = _scrollView.GetComponent<RectTransform>().rect.height;
            
            // Divides the visible height, minus the gaps between rows, into equal slots. For
            // example, with height 800, spacing 10 and 11 slots, the tile height is (800 - 10 *
            // 10) / 11 ≈ 63.6.
            _listEntryHeight = (height - ((_scrollView.content.GetComponent<VerticalLayoutGroup>().spacing) * (_fullListCount - 1))) / _fullListCount;
            
            // Rows that already exist are resized here. Rows created later take the stored height
            // when they are created.
            foreach (var obj in _interactableListEntryObjects) 
                obj.GetComponent<LibraryListEntry>().SetTileSize(_listEntryHeight);
            
            // Placeholder rows are resized through their own component type.
            foreach (var obj in _emptyListEntryObjects)
                obj.GetComponent<EmptyLibraryListEntry>().SetTileSize(_listEntryHeight);
        }

        private void OnRectTransformDimensionsChange()
        {
            // Unity calls this whenever this object's RectTransform changes size, so tiles keep
            // filling the visible area.
            CalculateScenarioTileSize();
        }

        private void ResetScrollPosition()
        {
            // A normalized position of (0, 1) is the top-left of the scrollable content.
            _scrollView.normalizedPosition = new Vector2(0, 1);
        
            // Update the scrolling state before terminating, if called from a function enabling the caller object afterwards.
            Canvas.ForceUpdateCanvases();
        }
        
        private void RefreshDisplayedGroupEntries()
        {
            // Update collection

            _displayedGroupEntries.Clear();
            // Copies the manager's entries into a local list, so the sort below reorders only this
            // browser's list.
            _displayedGroupEntries.AddRange(_libraryUIManager.interactableGroupEntries); // Add interactable library entries
            
            if (_displayedGroupEntries.Count is not 0)
                _displayedGroupEntries.Sort((a, b) => a.name.CompareTo(b.name));
            
            var scenarioToolsGroupEntry = CreateScenarioToolsGroupEntry();
            // Inserted after sorting so the scenario-tools entry always stays at the top.
            _displayedGroupEntries.Insert(0, scenarioToolsGroupEntry);
        }

        /// <summary>
        /// The library entry representing the [Scenario Tools] folder.
        /// </summary>
        private static InteractableGroupEntry CreateScenarioToolsGroupEntry()
        {
            // Marked as not a folder. Its data is the shared scenario-tools group, whose id routes
            // LoadLibraryEntriesForGroup to the tools list.
            var scenarioToolsGroup = InteractableGroup.ScenarioToolsGroup;
            return new InteractableGroupEntry
            {
                name = scenarioToolsGroup.groupContent.name,
                isFolder = false,
                data = scenarioToolsGroup
            };
        }
    }
}
