using Echo.Scenario;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// Lists the relations of the node selected in the node editor, rebuilding the list on enable
    /// and destroying it on disable, and keeps the scenario builder in step on add and remove.
    /// </summary>
    public class RelationEditor : MonoBehaviour
    {
        //Prefabs
        [Header("Prefabs")]
        [SerializeField] private GameObject _relationListEntry;
        [SerializeField] private GameObject _emptyRelationListEntry;

        //Components
        [Header("Components")]
        [SerializeField] private ScrollRect _scrollRect;

        //Localization
        [Header("Localization Strings")]
        [SerializeField] private LocalizedString _popupDeleteTitle;
        [SerializeField] private LocalizedString _popupDeleteText;
        [SerializeField] private LocalizedString _popupNoRelationsTitle;
        [SerializeField] private LocalizedString _popupNoRelationsText;
        [SerializeField] private LocalizedString _popupNoRelationsSpiderText;

        //Manager References
        [Header("Manager References")]
        [SerializeField] private ScenarioEditorUIManager _scenarioEditorUIManager;

        private readonly List<RelationListEntry> _relations = new List<RelationListEntry>();
        private RelationListEntry _selectedRelationToRemove;

        private CreateDataEntry _dataEntry;


        /// <summary>
        /// Reads SelectedNode each time the panel opens, so reopening for another node shows that
        /// node's relations.
        /// </summary>
        private void OnEnable()
        {
            var nodeEditor = _scenarioEditorUIManager.NodeEditor;
            var currentNode = nodeEditor.SelectedNode;
            _dataEntry = currentNode.DataEntry;

            var creationData = nodeEditor.builder.GetRelationCreationData(_dataEntry.Identifier);
            InitializeRelations(creationData);
        }


        private void OnDisable()
        {
            ClearRelations();
        }


        public void ToggleWindow(bool selected)
        {
            gameObject.SetActive(selected);
        }


        /// <summary>
        /// Returns the 1-based position of the entry among entries sharing its relation identifier,
        /// counted in list order, or -1 if it is not listed. E.g. identifiers A, B, A: the third
        /// entry returns 2.
        /// </summary>
        public int GetNumberInSameRelationList(RelationListEntry relationToCheck)
        {
            int listNum = 0;
            string relationIdentifier = relationToCheck.RelationIdentifier;
            foreach (var relation in _relations)
            {
                //Check if relation identifier is the same
                if (relation.RelationIdentifier == relationIdentifier)
                {
                    listNum++;
                }

                //Check if game object is the same
                if (relation == relationToCheck)
                {
                    return listNum;
                }
            }
            return -1;
        }


        public void AddRelation()
        {
            var nodeEditor = _scenarioEditorUIManager.NodeEditor;
            var creationData = nodeEditor.builder.GetRelationCreationData(_dataEntry.Identifier);

            // Data entries of other types add nothing.
            switch (_dataEntry)
            {
                case InteractableCreateDataEntry:
                    AddRelationToInteractable(nodeEditor, creationData);
                    break;

                case SpiderCreateDataEntry:
                    AddRelationToSpider(nodeEditor, creationData);
                    break;
            }
        }


        private void AddRelationToInteractable(CreateNodeEditor nodeEditor, RelationCreationData[] creationData)
        {
            string identifier = _dataEntry.Identifier;

            //Only add new relation if other interactables are not referenced in existing relations
            if (!EchoCreate.interactables.ContainsRelationsWithOtherInteractables(identifier, creationData))
            {
                var popupManager = _scenarioEditorUIManager.MenuManager.defaultPopup;
                if (popupManager != null)
                    popupManager.OpenWithLocalizedText(_popupNoRelationsTitle, _popupNoRelationsText, false);

                return;
            }

            //Create new relation data
            var listEntry = Instantiate(_relationListEntry, _scrollRect.content).GetComponent<RelationListEntry>();
            AddRelationListEntry(listEntry);

            // New relations always use the first creation data's relation identifier.
            RelationData relationData = RelationData.CreateDefault(creationData[0].relationIdentifier, identifier);
            nodeEditor.builder.AddRelation(relationData);

            // The relation is added to the builder before the entry is initialized with it, and
            // default entry data is pushed to the builder afterwards.
            listEntry.Initialize(_scenarioEditorUIManager, creationData, relationData);
            listEntry.AddDefaultEntryDataToBuilder();
        }


        private void AddRelationToSpider(CreateNodeEditor nodeEditor, RelationCreationData[] creationData)
        {
            // A spider relation needs at least two creation data entries.
            if (creationData.Length < 2)
            {
                var popupManager = _scenarioEditorUIManager.MenuManager.defaultPopup;
                if (popupManager != null)
                    popupManager.OpenWithLocalizedText(_popupNoRelationsTitle, _popupNoRelationsSpiderText, false);

                return;
            }

            //Create new relation data
            var listEntry = Instantiate(_relationListEntry, _scrollRect.content).GetComponent<RelationListEntry>();
            AddRelationListEntry(listEntry);

            var firstCreationData = creationData[0];
            string identifier = _dataEntry.Identifier;
            RelationData relationData = RelationData.CreateDefault(firstCreationData.relationIdentifier, identifier);
            nodeEditor.builder.AddRelation(relationData);

            listEntry.Initialize(_scenarioEditorUIManager, creationData, relationData);
            listEntry.AddDefaultEntryDataToBuilder();
        }


        /// <summary>
        /// Deletion waits for popup confirmation; without a popup it proceeds at once.
        /// </summary>
        public void RemoveRelation(RelationListEntry relation)
        {
            _selectedRelationToRemove = relation;

            var popupManager = _scenarioEditorUIManager.MenuManager.defaultPopup;
            if (popupManager != null)
            {
                popupManager.OpenWithLocalizedText(_popupDeleteTitle, _popupDeleteText, true);
                // The handler is subscribed on each call; unsubscribing is left to the popup side.
                popupManager.onButtonConfirm += ConfirmRemoveRelation;
            }
            else
            {
                Debug.LogWarning("Popup not found");
                ConfirmRemoveRelation();
            }
        }


        public void ScheduleTaskAfterFrame(Action task)
        {
            StartCoroutine(TaskAfterFrameRoutine(task));
        }


        #region Unity Events


        /// <summary>
        /// Called when user has exited the media browser.
        /// </summary>
        public void OnMediaBrowserExited()
        {
            //Ignore event if component is disabled
            if (!isActiveAndEnabled) return;

            foreach (var relation in _relations)
                relation.OnMediaBrowserExited();
        }


        #endregion //Unity Events


        #region Helper


        private void InitializeRelations(RelationCreationData[] creationData)
        {
            var nodeEditor = _scenarioEditorUIManager.NodeEditor;
            string identifier = _dataEntry.Identifier;
            var relationData = nodeEditor.builder.GetRelationData(identifier);
            for (int i = 0; i < relationData.Length; i++)
                AddRelationFromData(relationData[i], creationData);
        }


        private void AddRelationFromData(RelationData relationData, RelationCreationData[] creationData)
        {
            var listEntry = Instantiate(_relationListEntry, _scrollRect.content).GetComponent<RelationListEntry>();
            // Entries built from saved data are initialized before being listed, unlike new ones,
            // and push no defaults to the builder.
            listEntry.Initialize(_scenarioEditorUIManager, creationData, relationData);
            AddRelationListEntry(listEntry);
        }


        private void ConfirmRemoveRelation()
        {
            string identifier = _selectedRelationToRemove.RelationIdentifier;
            ConfirmRemoveRelation(identifier);
            // Titling is deferred one frame so it runs after the Destroy of the removed entry has
            // taken effect.
            ScheduleTaskAfterFrame(ReTitleExistingRelations); // Wait for one frame to prevent title from being set before removal is complete
        }


        private void ConfirmRemoveRelation(string relationIdentifier)
        {
            int relationIndexToRemove = _relations.FindIndex(e => e.gameObject == _selectedRelationToRemove.gameObject);
            string interactableId = _dataEntry.Identifier;

            var scenarioBuilder = _scenarioEditorUIManager.NodeEditor.builder;
            // Maps the row's position among the rows of its relation identifier (zero-based) to the
            // builder's index, so _relations order must match the builder's order of relations.
            int builderIndexToRemove = RelationUtility.FindRelationIndex(scenarioBuilder.GetRelationData(), GetNumberInSameRelationList(_selectedRelationToRemove) - 1, relationIdentifier, interactableId);
            scenarioBuilder.RemoveRelation(builderIndexToRemove);

            // The builder entry is removed before the UI entry, keeping both indices valid while
            // computed.
            var relationToRemove = _relations[relationIndexToRemove].gameObject;
            _relations.RemoveAt(relationIndexToRemove);
            _selectedRelationToRemove = null;
            Destroy(relationToRemove);
        }


        private void AddRelationListEntry(RelationListEntry listEntry)
        {
            _relations.Add(listEntry);
            // Keeps hierarchy order equal to list order, which the numbering in
            // GetNumberInSameRelationList relies on.
            listEntry.transform.SetSiblingIndex(_relations.Count - 1);
            ReTitleExistingRelations();
        }


        private void ReTitleExistingRelations()
        {
            foreach (var relation in _relations)
                relation.SetRelationTitle();
        }


        private void ClearRelations()
        {
            foreach (var relation in _relations)
                Destroy(relation.gameObject);

            _relations.Clear();
        }


        private IEnumerator TaskAfterFrameRoutine(Action task)
        {
            // Waits one frame before running the task.
            yield return null;
            task();
        }


        #endregion //Helper
    }
}
