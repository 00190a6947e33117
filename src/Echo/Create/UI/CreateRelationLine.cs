using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Echo.Scenario;

namespace Echo.Create.UI
{
    /*
        Represents a relation line in the node editor that connects two relation connectors together.
    */
    public class CreateRelationLine : MonoBehaviour
    {
        [Header("Line Components")]
        [SerializeField]
        private GameObject _temporaryLine;
        [SerializeField]
        private GameObject _createdLine;
        [SerializeField]
        private GameObject _removeButton;
        [SerializeField]
        private Toggle _toggle;

        [Header("Localization Strings")]
        [SerializeField]
        private LocalizedString _popupDeleteLinkTitle;
        [SerializeField]
        private LocalizedString _popupDeleteLinkText;
        [SerializeField]
        private LocalizedString _popupWarningLinkTitle;
        [SerializeField]
        private LocalizedString _popupWarningLinkText;

        private CreateRelationConnector _startConnector;
        private CreateRelationConnector _endConnector;
        private RectTransform _rectTransform;
        private ScenarioEditorUIManager _manager;
        private Canvas _canvas;
        private SetColorPresetToggle _relationsToggle;

        private bool IsLineCreated => _createdLine.activeSelf;

        public readonly List<CreateNodeBase> connectedNodes = new ();

        private void Awake()
        {
            // The cast holds because a UI element under a Canvas carries a RectTransform;
            // SetPosition resizes the line through it.
            _rectTransform = (RectTransform)base.transform;

            _canvas = GetComponentInParent<Canvas>();
            // The color toggle sits on the created line, so it only shows when the line has been
            // created rather than while it is being dragged.
            _relationsToggle = _createdLine.GetComponent<SetColorPresetToggle>();
        }

        private void OnEnable()
        {
            // This runs again whenever the object is re-enabled, so the color matches the current
            // relation data. It returns early while the connectors are still unset.
            UpdateRelationToggleState();
        }

        private void Update()
        {
            // A line that is still being dragged has no connectors yet, so the check below would
            // dereference null without this guard.
            if (!IsLineCreated)
                return;

            // Position is recalculated only while one of the two end nodes is moving, not on every
            // frame.
            if (_startConnector.ParentNode.IsMoving || _endConnector.ParentNode.IsMoving)
                RefreshPosition();
        }

        // Sets the reference to the ScenarioEditorUIManager for easier access to public fields and methods
        public void Initialize(ScenarioEditorUIManager manager)
        {
            _manager = manager;
        }

        // Toggles the draggable line
        public void SetDraggable()
        {
            _temporaryLine.SetActive(true);
            _createdLine.SetActive(false);
            _removeButton.SetActive(false);
        }

        /// <summary>
        /// Selection only shows or hides the remove button; the line itself stays as it is.
        /// </summary>
        public void Select(bool selected)
        {
            _removeButton.SetActive(selected);
        }

        public void Remove()
        {
            // A link that is still used by a relation of either end node cannot be deleted. Such a
            // link only gets a warning without a confirm button.
            bool hasActiveRelations = GetHasActiveRelations();

            Popup popup = _manager.MenuManager.defaultPopup;

            if (hasActiveRelations)
            {
                popup.OpenWithLocalizedText(_popupWarningLinkTitle, _popupWarningLinkText, false);
                return;
            }

            popup.OpenWithLocalizedText(_popupDeleteLinkTitle, _popupDeleteLinkText, true);
            // ConfirmRemove runs only when the popup confirm button is pressed, not when this
            // method returns.
            popup.onButtonConfirm += ConfirmRemove;
        }

        // Removes this line from the two connector's references, as well as the NodeEditor builder, NodeEditor line reference, and finally itself
        public void ConfirmRemove()
        {
            // The line is detached from both connectors before it is destroyed, so neither
            // connector keeps a reference to a destroyed object.
            _startConnector.connectedLines.Remove(this);
            _endConnector.connectedLines.Remove(this);

            // Identifiers are read here, while the connectors' parent nodes are still reachable.
            string startNodeIdentifier = _startConnector.ParentNode.DataEntry.Identifier;
            string endNodeIdentifier = _endConnector.ParentNode.DataEntry.Identifier;

            // The start node is the parent and the end node is the child. The builder looks up the
            // entry by that exact order.
            _manager.NodeEditor.builder.RemoveRelationCreationData(startNodeIdentifier, endNodeIdentifier);

            _manager.NodeEditor.RemoveRelationLine(this);
            
            // Destroy is applied at the end of the frame, so the calls above still run on a live
            // object.
            Destroy(gameObject);
        }

        /*
            Connects the line to two interactables.
        */
        public void CreateRelation(CreateRelationConnector start, CreateRelationConnector end)
        {
            _startConnector = start;
            _endConnector = end;

            // Cleared first, so reconnecting a line never leaves more than the two current end
            // nodes in the list.
            connectedNodes.Clear();
            connectedNodes.Add(start.ParentNode);
            connectedNodes.Add(end.ParentNode);

            _temporaryLine.SetActive(false);
            _createdLine.SetActive(true);
            _removeButton.SetActive(false);

            // Putting the toggle in the shared group means only one line can be selected at a
            // time.
            _toggle.group = _manager.ToggleGroup;

            // Called after the connectors are set, because the state check needs both of them.
            UpdateRelationToggleState();
        }

        /*
            Sets the position and rotation of the relation line between its two connectors.
        */
        public void RefreshPosition()
        {
            SetPosition(_startConnector.transform.position, _endConnector.transform.position);
        }

        public void SetPosition(Vector2 start, Vector2 end)
        {
            // The line is centered between the two points. For example, start (100,0) and end
            // (0,0) place it at (50,0).
            transform.position = (start + end) / 2;

            // The angle is measured from end to start. Start (0,0) and end (0,100) give difference
            // (0,-100), which is -90 degrees.
            Vector2 difference = start - end;
            float rotationZ = Mathf.Atan2(difference.y, difference.x) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.Euler(0, 0, rotationZ);

            // The world distance is divided by the grid scale because sizeDelta is in local units.
            // A distance of 100 on a grid scaled by 2 gives a width of 50.
            float distance = Vector2.Distance(start, end) / _manager.NodeEditor.NodeGridTransform.localScale.x;
            _rectTransform.sizeDelta = new Vector2(distance, _rectTransform.sizeDelta.y);

            // Resetting the world rotation keeps the remove button upright however the line is
            // rotated.
            _removeButton.transform.eulerAngles = Vector3.zero; // Slight rotation fix for count
        }

        // Updates the color of the toggle button, depending on the state of the **connector parents**
        private void UpdateRelationToggleState()
        {
            // Before CreateRelation runs there are no connectors, so there is nothing to evaluate
            // yet.
            if (_startConnector == null || _endConnector == null)
                return;

            bool isRelationActive = GetHasActiveRelations();
            _relationsToggle.Toggle(isRelationActive);
        }

        // Get the active status of this relation line
        private bool GetHasActiveRelations()
        {
            // The relation data is fetched once and shared by both checks below.
            RelationData[] relations = _manager.NodeEditor.builder.GetRelationData();

            CreateNodeBase startNode = _startConnector.ParentNode;
            CreateNodeBase endNode = _endConnector.ParentNode;

            string startNodeIdentifier = startNode.DataEntry.Identifier;
            string endNodeIdentifier = endNode.DataEntry.Identifier;

            // Goes through the relation list and checks if a specific node identifier exists in any of the relations
            bool IsPartOfRelation(CreateNodeBase node, string nodeIdentifier)
            {
                // An interactable counts only if it appears in a relation owned by one of this
                // line's two end nodes.
                if (node is CreateInteractableNode)
                {
                    foreach (RelationData relation in relations)
                    {
                        if (relation.IsInteractablePartOfRelation(nodeIdentifier))
                        {
                            // Check if this relation is from either the start node or end node
                            if (relation.ownerIdentifier == startNodeIdentifier || relation.ownerIdentifier == endNodeIdentifier)
                                return true;
                        }
                    }
                }
                else if (node is CreateSpiderNode)
                {
                    return true; // Spider can never be at the start of an relation, so if this is a spider, it already has an active relation
                }

                return false;
            }

            // Check both the start and end nodes to see if they are used in an active relation
            return IsPartOfRelation(startNode, startNodeIdentifier) && IsPartOfRelation(endNode, endNodeIdentifier);
        }
    }
}
