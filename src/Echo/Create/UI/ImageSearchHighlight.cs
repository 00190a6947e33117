using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Echo.Scenario;
using static Echo.Scenario.ParameterUtility;

namespace Echo.Create.UI
{
	/// <summary>
	/// Highlight drawn over a library image; dragging it spawns a thumbnail carrying the
	/// interactable's create data, and it can scroll the browser to that library entry.
	/// </summary>
	public class ImageSearchHighlight : MonoBehaviour, IBeginDragHandler, IDragHandler
	{
		[SerializeField] private GameObject _interactableThumbnailPrefab;

		private RectTransform _rectTransform;
		private CreateLibraryBrowser _libraryBrowser;
		private InteractableCreateDataEntry _createDataEntry;

		private void Awake()
		{
			_rectTransform = (RectTransform)transform;
		}

		public void Initialize(InteractableCreateDataEntry createDataEntry, CreateLibraryBrowser libraryBrowser)
		{
			// The stored rect string is read as x, y, width, height, the same order GenerateValues
			// writes back.
			Rect rect = ParameterUtility.StringToRect(createDataEntry.data.interactableContent.highlightRect);
			_rectTransform.sizeDelta = new Vector2(rect.width, rect.height);
			_rectTransform.anchoredPosition = new Vector2(rect.x, rect.y);
			_libraryBrowser = libraryBrowser;
			_createDataEntry = createDataEntry;
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			// The thumbnail is created under this highlight first and then moved to the canvas, so
			// it draws above the scroll content instead of being clipped by it.
			GameObject spawnedCell = Instantiate(_interactableThumbnailPrefab, transform);
			Transform parent = GetComponentInParent<Canvas>().transform;
			DraggableThumbnail dragObj = spawnedCell.GetComponent<DraggableThumbnail>();
			spawnedCell.transform.SetParent(parent);
			dragObj.SetCreateDataEntry(_createDataEntry);
			// Handing the new object to pointerDrag makes the event system route the rest of this
			// drag to the thumbnail rather than the highlight.
			eventData.pointerDrag = spawnedCell;
		}

		/// <summary>
		/// Left empty on purpose: Unity only calls OnBeginDrag on objects that also implement
		/// IDragHandler.
		/// </summary>
		public void OnDrag(PointerEventData eventData) { }

		public void SelectInteractable()
		{
			_libraryBrowser.ScrollTowardsInteractableLibraryEntry(_createDataEntry);
		}

		public string GenerateValues()
		{
			var ImageSearchHighlightRectTransform = GetComponent<RectTransform>();

			Vector2 posVec = ImageSearchHighlightRectTransform.anchoredPosition;
			Vector2 sizeVec = ImageSearchHighlightRectTransform.sizeDelta;

			// Rounds position and size to whole units, e.g. position (12.6, -4.2) and size (100,
			// 50) give "13,-4,100,50".
			return Mathf.RoundToInt(posVec.x).ToString() + "," + Mathf.RoundToInt(posVec.y).ToString() + "," + Mathf.RoundToInt(sizeVec.x).ToString() + "," + Mathf.RoundToInt(sizeVec.y).ToString();
		}
	}
}
