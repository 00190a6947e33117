using System.Collections.Generic;
using Echo.Scenario;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Echo.Create.UI
{
    public class CreateRelationConnector : UnityEngine.MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler,
        IPointerEnterHandler, IPointerExitHandler
    {
        public CreateNodeBase ParentNode { get; private set; }

        public ConnectorSide Side => this._side;

        [SerializeField]
        private ConnectorSide _side;

        public readonly List<CreateRelationLine> connectedLines = new List<CreateRelationLine>();

        private ScenarioEditorUIManager _manager;
        private CreateRelationLine _relationLineToConnect;
        private CreateRelationConnector _hoveredConnector;
        private Vector3 _connectionStartPosition;

        private void Awake()
        {
            // Awake sets this, so the connector has to sit under a CreateNodeBase before any
            // relation check reads ParentNode.
            this.ParentNode = this.GetComponentInParent<CreateNodeBase>();
        }

        public void Initialize(ScenarioEditorUIManager manager)
        {
            this._manager = manager;
        }

        /// <summary>
        /// Rebuilds a saved relation with this connector as the parent end. A missing child node or
        /// side is logged and skipped without creating a line, and nothing is added to the builder
        /// again.
        /// </summary>
        public void InitializeFromCreationData(RelationCreationData creationData)
        {
            var child = this._manager.NodeEditor.GetNode(creationData.childIdentifier);
            if (child == null)
            {
                Debug.LogError("Could not find node with identifier " + creationData.childIdentifier);
                return;
            }

            // The saved side is stored as an int and cast back to ConnectorSide, so the enum
            // values must stay the same for saved data to load.
            var connectorAtSide = child.GetConnectorAtSide((ConnectorSide)creationData.childConnector);
            if (connectorAtSide == null)
            {
                Debug.LogError($"Could not find connector with side {creationData.childConnector}");
                return;
            }

            var line = this.CreateLine();
            line.SetPosition(this.transform.position, connectorAtSide.transform.position);
            this.CreateRelation(line, connectorAtSide);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            this._relationLineToConnect = this.CreateLine();
            this._relationLineToConnect.SetDraggable();
            this._relationLineToConnect.SetPosition(this.transform.position, eventData.position);

            // Stored once so later drag updates keep the line anchored at the start point.
            this._connectionStartPosition = this.transform.position;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!this._relationLineToConnect)
            {
                return;
            }

            this._hoveredConnector = this.GetConnectorHoveredOver(eventData);

            if (this._hoveredConnector)
            {
                this._relationLineToConnect.SetPosition(this._connectionStartPosition,
                    this._hoveredConnector.transform.position);
            }
            else
            {
                this._relationLineToConnect.SetPosition(this._connectionStartPosition, eventData.position);
            }
        }

        private CreateRelationConnector GetConnectorHoveredOver(PointerEventData pointerEventData)
        {
            // Returns the first connector in the hovered list, which can be this connector or
            // another one on the same node; CanCreateRelationWithConnector refuses those.
            foreach (var gameObject in pointerEventData.hovered)
            {
                if (gameObject.TryGetComponent(out CreateRelationConnector connector))
                {
                    return connector;
                }
            }

            return null;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!this._relationLineToConnect)
            {
                return;
            }

            // _hoveredConnector holds whatever the last OnDrag saw; if the drop is not over a
            // connector, the check fails and the line is destroyed.
            if (this.CanCreateRelationWithConnector(this._hoveredConnector))
            {
                this.CreateRelationFromDrop(this._relationLineToConnect, this._hoveredConnector);
            }
            else
            {
                // remove
                Destroy(this._relationLineToConnect.gameObject);
            }
        }

        public void ClearRelations()
        {
            // Walks backwards, presumably because ConfirmRemove takes the line out of
            // connectedLines while the loop is still running; a forward index would then skip
            // entries.
            for (int i = connectedLines.Count - 1; i >= 0; i--)
            {
                connectedLines[i].ConfirmRemove();
            }
        }

        private bool CanCreateRelationWithConnector(CreateRelationConnector connectorToCheck)
        {
            if (!connectorToCheck)
            {
                return false;
            }

            var otherNode = connectorToCheck.ParentNode;

            if (otherNode == this.ParentNode)
            {
                return false;
            }

            // The duplicate check runs over every connector on this node, not only this one, so
            // two nodes can share at most one line whatever sides were used.
            foreach (var connector in this.ParentNode.Connectors)
            {
                foreach (var line in connector.connectedLines)
                {
                    foreach (var connectedNode in line.connectedNodes)
                    {
                        if (connectedNode == otherNode)
                        {
                            return false;
                        }
                    }
                }
            }

            // Exact type comparison, so a class derived from CreateSpiderNode is not treated as a
            // spider node by this rule.
            if (otherNode.GetType() == typeof(CreateSpiderNode) && this.ParentNode.GetType() == typeof(CreateSpiderNode))
            {
                return false;
            }

            return true;
        }

        private CreateRelationLine CreateLine()
        {
            var nodeEditor = this._manager.NodeEditor;
            var line = Instantiate(nodeEditor.RelationLinePrefab, nodeEditor.NodeGridTransform)
                .GetComponent<CreateRelationLine>();
            // Making the line the first sibling draws it behind the nodes in the grid.
            line.transform.SetAsFirstSibling();
            line.Initialize(this._manager);
            return line;
        }

        private void CreateRelationFromDrop(CreateRelationLine line, CreateRelationConnector connector)
        {
            // Built before the line is wired up, from this connector as parent and the drop target
            // as child, so the drag direction sets which end is the parent.
            var relationData = CreateRelationDataFromConnection(this, connector);

            CreateRelation(line, connector);

            this._manager.NodeEditor.builder.AddRelationCreationData(relationData);
        }

        private void CreateRelation(CreateRelationLine line, CreateRelationConnector connector)
        {
            line.CreateRelation(this, connector);

            this.connectedLines.Add(line);
            connector.connectedLines.Add(line);

            this._manager.NodeEditor.AddRelationLine(line);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
        }

        public void OnPointerExit(PointerEventData eventData)
        {
        }

        private static RelationCreationData CreateRelationDataFromConnection(CreateRelationConnector start,
            CreateRelationConnector end)
        {
            // A new GUID is generated for each drop, so every saved relation gets its own
            // identifier.
            return new RelationCreationData()
            {
                relationIdentifier = System.Guid.NewGuid().ToString(),
                parentIdentifier = start.ParentNode.DataEntry.Identifier,
                childIdentifier = end.ParentNode.DataEntry.Identifier,
                parentConnector = (int)start.Side,
                childConnector = (int)end.Side
            };
        }
    }
}
