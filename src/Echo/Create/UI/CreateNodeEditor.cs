using System;
using System.Collections.Generic;
using Echo.Scenario;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Echo.Create.UI {
    /// <summary>
    /// Grid editor for the selected scenario: keeps the on-grid node and relation-line lists in
    /// step with the builder, which owns the scenario data being edited.
    /// </summary>
    public class CreateNodeEditor : MonoBehaviour, IDropHandler {
        private List<CreateNodeBase> _nodesOnGrid = new List<CreateNodeBase>();
        private List<GameObject> _relationLinesOnGrid = new List<GameObject>();

        public GameObject RelationLinePrefab => _relationLinePrefab;
        public Transform NodeGridTransform => _nodeGrid;
        public ToggleGroup ToggleGroup { get; private set; }
        public CreateNodeBase SelectedNode { get; private set; }
        public readonly CreateScenarioBuilder builder = new CreateScenarioBuilder();

        [Header("Node Prefabs")]
        [SerializeField] private GameObject _interactableNodePrefab;
        [SerializeField] private GameObject _spiderNodePrefab;
        [SerializeField] private GameObject _relationLinePrefab;
        [Header("Grid")]
        [SerializeField] private Transform _nodeGrid;
        [Header("Manager References")]
        [SerializeField] private ScenarioEditorUIManager _scenarioEditorUIManager;
        [SerializeField] private CreateMenuManager _menuManager;
        [Header("Localization Strings")]
        [SerializeField] private LocalizedString _popupDuplicateInteractableTitle;
        [SerializeField] private LocalizedString _popupDuplicateInteractableText;
        [SerializeField] private LocalizedString _unsavedChangesTitle;
        [SerializeField] private LocalizedString _unsavedChangesText;

        private Image _nodeGridImage;

        private void Awake() {
            ToggleGroup = _scenarioEditorUIManager.ToggleGroup;
            _nodeGridImage = _nodeGrid.GetComponent<Image>();
        }

        private void OnEnable() {
            _menuManager.AddExitConditionCheck(OnPageExitConditionCheck);
        }

        private void OnDisable() {
            _menuManager.ResetExitConditionCheck();
        }

        public void ToggleWindow(bool selected) {
            gameObject.SetActive(selected);
        }

        /// <summary> Invert popup window active state (used by OnValueChanged)</summary>
        public void ToggleWindowInverted(bool selected) {
            gameObject.SetActive(!selected);
        }

        public void SetSelectedNode(CreateNodeBase node) {
            SelectedNode = node;
        }

        public void Initialize() {
            // Works on deep copies so edits stay in the builder until saved; the scenario and
            // creation data held by EchoCreate are not touched by the grid.
            ScenarioData selectedScenario = EchoCreate.scenarios.SelectedScenario;
            ScenarioCreationData creationData = EchoCreate.scenarios.GetCreationDataByIdentifier(selectedScenario.scenarioIdentifier);
            // A creation entry with an empty identifier means this scenario has no creation data;
            // the builder and grid are then left untouched.
            if(string.IsNullOrEmpty(creationData.scenarioIdentifier)) {
                Debug.LogError($"Opened scenario editor without creation data for scenario {selectedScenario.scenarioIdentifier}");
                return;
            }
            ScenarioData selectedScenarioCopy = selectedScenario.DeepCopy();
            ScenarioCreationData creationDataCopy = creationData.DeepCopy();
            builder.Initialize(selectedScenarioCopy, creationDataCopy);
            // Must run after builder.Initialize, because nodes read their data from the builder
            // when they draw relation lines.
            InitializeGrid(creationDataCopy);
        }

        /// <summary> Clear and destroy any data associated with the currently selected scenario</summary>
        public void Clear() {
            builder.Clear();
            ClearGrid();
        }

        public CreateNodeBase GetNode(string identifier) {
            foreach(CreateNodeBase node in _nodesOnGrid) {
                if(node.DataEntry.Identifier == identifier) {
                    return node;
                }
            }
            return null;
        }

        public bool HasNode(CreateDataEntry data) {
            foreach(CreateNodeBase node in _nodesOnGrid) {
                // interactables can't have duplicates, but spiders can
                if(node.DataEntry == data) {
                    return true;
                }
            }
            return false;
        }

        public void AddRelationLine(CreateRelationLine relationLine) {
            _relationLinesOnGrid.Add(relationLine.gameObject);
        }

        public void RemoveRelationLine(CreateRelationLine relationLine) {
            _relationLinesOnGrid.Remove(relationLine.gameObject);
        }

        /// <summary> Called when the drop happens over the node grid tiles, not the grid itself that also has the image component</summary>
        public void OnDrop(PointerEventData eventData) {
            // Drops of anything that is not a thumbnail, such as dragging an existing node, are
            // ignored here.
            if(!eventData.pointerDrag.TryGetComponent(out DraggableThumbnail thumbnail)) {
                return;
            }

            CreateDataEntry newDataEntry = thumbnail.DataEntry;
            // show popup if duplicating interactable node, allow multiples of spider node
            if(newDataEntry is InteractableCreateDataEntry && HasNode(newDataEntry)) {
                Popup popup = _scenarioEditorUIManager.MenuManager.defaultPopup;
                if(popup != null) {
                    popup.OpenWithLocalizedText(_popupDuplicateInteractableTitle, _popupDuplicateInteractableText);
                }
                return;
            }
            // spiders are created from a prototype and might have relation-links attached, we don't want to share that
            if(newDataEntry is SpiderCreateDataEntry spiderDataEntry) {
                // A fresh entry per drop keeps two spider nodes from sharing one data object and
                // its relation links.
                newDataEntry = SpiderCreateDataEntry.FromDefault(spiderDataEntry);
            }
            CreateNodeBase newNode = CreateNode(newDataEntry);
            if(newNode != null) {
                // pointer location is set as center
                newNode.transform.position = eventData.position;
                AddNodeFromDrop(newNode);
            }
        }

        private CreateNodeBase CreateNode(CreateDataEntry entryData) {
            GameObject prefab = GetNodePrefabFromCreateData(entryData);
            GameObject nodeGameObject = Instantiate(prefab, Vector3.zero, Quaternion.identity, _nodeGrid.transform);
            CreateNodeBase node = nodeGameObject.GetComponent<CreateNodeBase>();
            node.Initialize(entryData, _scenarioEditorUIManager);
            return node;
        }

        private void AddNodeFromDrop(CreateNodeBase node) {
            // position in node grid
            Vector2 nodePosition = node.RectTransform.anchoredPosition;
            if(node is CreateInteractableNode) {
                CreateDataEntry data = node.DataEntry;
                // The node's identifier is resolved to the interactable data because the builder
                // stores full interactable data, not just the entry.
                InteractableData interactableData = EchoCreate.interactables.GetInteractableByIdentifier(data.Identifier);
                builder.AddInteractable(interactableData);
                builder.AddInteractableCreationData(interactableData, nodePosition);
            } else if(node is CreateSpiderNode) {
                SpiderCreateDataEntry data = (SpiderCreateDataEntry)node.DataEntry;
                builder.AddSpiderCreationData(data.data, nodePosition);
            }
            _nodesOnGrid.Add(node);
        }

        /// <summary> Remove a node from the grid and associated data when not used anymore</summary>
        public void RemoveNode(CreateNodeBase node) {
            if(node is CreateInteractableNode) {
                string id = node.DataEntry.Identifier;
                builder.RemoveInteractable(id);
                builder.RemoveInteractableCreationData(id);
                // Relations owned by this node are removed before the relations of other nodes
                // that point at it, so no links are left pointing at a removed interactable.
                builder.RemoveOwnedRelations(id);
                builder.RemoveInteractableRelations(id);
            } else if(node is CreateSpiderNode) {
                string id = node.DataEntry.Identifier;
                // Spiders are only removed from creation data and their own relations; they have
                // no scenario interactable entry.
                builder.RemoveSpiderCreationData(id);
                builder.RemoveOwnedRelations(id);
            }
            // Only takes the node out of the list; destroying its GameObject is left to the
            // caller.
            _nodesOnGrid.Remove(node);
        }

        public void ZoomGrid(int step) {
            // Linear zoom of 0.1 per step from the current x scale, e.g. 1.0 with step -2 gives
            // 0.8. Nothing limits the scale, so it can reach zero or go negative.
            float scale = _nodeGrid.localScale.x + (0.1f * step);
            _nodeGrid.localScale = Vector3.one * scale;
            // Marks the grid image dirty so it redraws at the new scale.
            _nodeGridImage.SetAllDirty();
        }

        private void InitializeGrid(ScenarioCreationData creationData) {
            foreach(InteractableCreationData data in creationData.scenarioContent.interactables) {
                CreateInteractableNodeFromCreationData(data);
            }
            foreach(SpiderCreationData data in creationData.scenarioContent.spiders) {
                CreateSpiderNodeFromCreationData(data);
            }
            // Relation lines can only be built once every node exists, so this pass must run after
            // both creation loops.
            foreach(CreateNodeBase node in _nodesOnGrid) {
                // generate relation lines betwen nodes
                node.InitializeFromCreationData();
            }
        }

        private void CreateInteractableNodeFromCreationData(InteractableCreationData data) {
            CreateDataEntry entryData = _scenarioEditorUIManager.GetDataEntry(data.interactableIdentifier);
            if(entryData == null) {
                Debug.LogError($"Missing create data entry for interactable {data.interactableIdentifier}");
                return;
            }
            // The saved position is grid-local and goes straight to anchoredPosition, matching
            // what AddNodeFromDrop stored.
            Vector2 position = ParameterUtility.StringToVector2(data.interactableContent.nodePosition);
            CreateNodeBase node = CreateNode(entryData);
            // Loaded nodes are added to the list only and not to the builder, which already holds
            // their data from Initialize.
            node.RectTransform.anchoredPosition = position;
            _nodesOnGrid.Add(node);
        }

        private void CreateSpiderNodeFromCreationData(SpiderCreationData data) {
            CreateDataEntry entryData = _scenarioEditorUIManager.GetDataEntry(data.spiderIdentifier);
            if(entryData == null) {
                Debug.LogError($"Missing create data entry for spider");
                return;
            }
            Vector2 position = ParameterUtility.StringToVector2(data.spiderContent.nodePosition);
            CreateNodeBase node = CreateNode(entryData);
            node.RectTransform.anchoredPosition = position;
            _nodesOnGrid.Add(node);
        }

        private void ClearGrid() {
            // Relation lines are kept in their own list because they are not destroyed with their
            // nodes.
            foreach(CreateNodeBase node in _nodesOnGrid) {
                Destroy(node.gameObject);
            }
            _nodesOnGrid.Clear();
            foreach(GameObject relationLine in _relationLinesOnGrid) {
                Destroy(relationLine);
            }
            _relationLinesOnGrid.Clear();
        }

        private GameObject GetNodePrefabFromCreateData(CreateDataEntry data) {
            if(data is InteractableCreateDataEntry) {
                return _interactableNodePrefab;
            } else if(data is SpiderCreateDataEntry) {
                return _spiderNodePrefab;
            }
            // Any new entry type needs its own prefab here, or dropping or loading it throws.
            throw new NotImplementedException($"No prefab found for create data entry {data.GetType()}");
        }

        private MenuExitConditionData OnPageExitConditionCheck() {
            // Unsaved builder changes block leaving the page and raise the warning popup.
            if(builder.HasChanges) {
                return MenuExitConditionData.CreateExitNotOk(_unsavedChangesTitle, _unsavedChangesText);
            } else {
                return MenuExitConditionData.CreateExitOk();
            }
        }
    }
}
