using Echo.Scenario;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Echo.Create.UI
{
	/// <summary>
	/// Base for canvas nodes. It handles selection through a shared toggle group, dragging, removal
	/// with confirmation, and connectors found at Awake.
	/// </summary>
	public abstract class CreateNodeBase : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler
	{
		#region Rect Transform Field and Getter

		private RectTransform _rectTransform = null;

		#endregion

		public CreateRelationConnector[] Connectors { get; private set; }
		protected ScenarioEditorUIManager ScenarioEditorUIManager { get; private set; }

		public CreateDataEntry DataEntry { get; private set; }

		public RectTransform RectTransform => _rectTransform;
		public bool          IsMoving      { get; private set; }

		private Canvas           _canvas;
		private CreateMenuManager _createMenuManager;

		#region Serialize Fields

		[Header("Base UI")]

		[SerializeField] private GameObject _removeButton = null;

		[SerializeField] private Toggle _toggle = null;

		[Header("Base Localization")]
		[SerializeField]
		private LocalizedString _pendingRelationsTitle;
		[SerializeField]
		private LocalizedString _pendingRelationsText;
		
		#endregion

		#region Remove Popup Fields

		/// <summary>
		/// Defines how the remove popup title is defined for this node type...
		/// </summary>
		protected abstract LocalizedString RemovalPopupTitle { get; }
		
		/// <summary>
		/// Defines how the remove popup text is defined for this node type...
		/// </summary>
		protected abstract LocalizedString RemovalPopupText { get; }
		
		#endregion

		#region Unity Event Methods

		protected virtual void Awake()
		{
			_rectTransform = (RectTransform) transform;
			_canvas = GetComponentInParent<Canvas>();
			_createMenuManager = GetComponentInParent<CreateMenuManager>();

			// Connectors are collected once. Connectors added to the hierarchy later are not
			// found.
			Connectors = GetComponentsInChildren<CreateRelationConnector>();
		}

		protected virtual void Start()
		{
			_toggle.onValueChanged.AddListener(SelectNode);
			_removeButton.SetActive(false);
		}
		
		#endregion

		#region Text Methods

		public virtual void Initialize(CreateDataEntry entry, ScenarioEditorUIManager manager)
		{
			DataEntry = entry;
			ScenarioEditorUIManager = manager;
			_toggle.group = ScenarioEditorUIManager.ToggleGroup;

			foreach (CreateRelationConnector connector in Connectors)
			{
				connector.Initialize(manager);
			}
		}

		/// <summary>
		/// Initializes the (relation) data of this node from the scenario editor data.
		/// </summary>
		public void InitializeFromCreationData()
		{
			RelationCreationData[] data = ScenarioEditorUIManager.NodeEditor.builder.GetRelationCreationDataForParent(DataEntry.Identifier);
			foreach (RelationCreationData creationData in data)
			{
				// Get the correct connector, and fill it with the right data...
				GetConnectorAtSide((ConnectorSide) creationData.parentConnector).InitializeFromCreationData(creationData);
			}
		}

		/// <summary>
		/// Gets the connector that is located at the provided side of the node.
		/// </summary>
		/// <param name="side">The position of the node connector that needs to be acquired.</param>
		public CreateRelationConnector GetConnectorAtSide(ConnectorSide side)
		{
			foreach (CreateRelationConnector connector in Connectors)
			{
				if (connector.Side == side)
				{
					return connector;
				}
			}

			return null;
		}

		#endregion

		public void SelectNode(bool selected)
		{
			// Don't trigger if this node is being moved.
			if (IsMoving)
			{
				return;
			}

			if (selected)
			{
				ScenarioEditorUIManager.NodeEditor.SetSelectedNode(this);
			}

			_removeButton.SetActive(selected);
			ScenarioEditorUIManager.OpenInformationPage(selected);
		}

		#region Remove Node Methods

		/// <summary>
		/// Removes this node from the scenario editor.
		/// </summary>
		public void RemoveNode()
		{
			switch (DataEntry)
			{
				case InteractableCreateDataEntry _:
					OnRemoveNode();
					break;
				
				// A DataEntry of any other type is never removed by this method.
				case SpiderCreateDataEntry _:
					OnRemoveSpiderNode();
					break;
			}
		}

		/// <summary>
		/// Removes any regular node, if confirmed from the popup... 
		/// </summary>
		private void OnRemoveNode()
		{
			Popup popup = _createMenuManager.defaultPopup;
			if (popup != null)
			{
				popup.OpenWithLocalizedText(RemovalPopupTitle, RemovalPopupText, true);
				// The handler is added on every open. Repeated opens before a confirm may run
				// ConfirmRemoveNode more than once.
				popup.onButtonConfirm += ConfirmRemoveNode;
			}
			else
			{
				Debug.Log("Popup not found");
				ConfirmRemoveNode();
			}
		}
		
		/// <summary>
		/// Removes any off-route node, check and show warning if route has relations...
		/// </summary>
		private void OnRemoveSpiderNode()
		{
			// Some sanity checks...
			RelationCreationData[] relations = ScenarioEditorUIManager.NodeEditor.builder.GetRelationCreationData(DataEntry.Identifier);
			// A spider node with relations cannot be removed until those relations are gone. The
			// popup has no confirm option.
			if (relations.Length != 0)
			{
				// Show a popup message that indicates that this spider node has unremoved relations...
				Popup popup = _createMenuManager.defaultPopup;
				if (popup != null)
				{
					popup.OpenWithLocalizedText(_pendingRelationsTitle, _pendingRelationsText, false);
				}

				return;
			}

			OnRemoveNode();
		}

		private void ConfirmRemoveNode()
		{
			// The node is removed from the editor before its relations are cleared and the object
			// is destroyed.
			ScenarioEditorUIManager.NodeEditor.RemoveNode(this);

			// Remove relations attached to this node...
			foreach (CreateRelationConnector connector in Connectors)
			{
				connector.ClearRelations();
			}
			
			// Deselecting closes the information page so it does not point at a destroyed node.
			SelectNode(false);
			Destroy(gameObject);
		}

		#endregion

		#region Pointer Event Methods

		public void OnPointerDown(PointerEventData eventData)
		{
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			IsMoving = true;
		}

		public void OnDrag(PointerEventData eventData)
		{
			// Dividing by the canvas scale factor turns the screen-space delta into anchored
			// units, so the node follows the pointer at any scale.
			_rectTransform.anchoredPosition += eventData.delta / _canvas.scaleFactor;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			IsMoving = false;
			// The position is saved only when the drag ends, not on every frame.
			ScenarioEditorUIManager.NodeEditor.builder.UpdateNodePosition(DataEntry, _rectTransform.anchoredPosition);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
		}

		public void OnPointerExit(PointerEventData eventData)
		{
		}

		#endregion
	}
}
