using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Echo.Shared;

namespace Echo.Create.UI
{
    /// <summary>
    /// Library item that on drag spawns a DraggableThumbnail and hands the drag over to it.
    /// </summary>
    public class DraggableLibraryListEntry : LibraryListEntry, IBeginDragHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("Entry Components")]
        [SerializeField] private TMP_Text _nameRenderer;
        [SerializeField] private Image _image;
        [SerializeField] private Toggle _toggle;
        [SerializeField] private GameObject _grabOverlay;
        [Header("Prefabs")]
        [SerializeField] private GameObject _thumbnailPrefab;

        public CreateDataEntry DataEntry { get; private set; }
        public bool Selected { get => _toggle.isOn; set => _toggle.isOn = value; }
        
        protected override void Awake()
        {
            base.Awake();
            // Shares the parent's ToggleGroup so only one library entry stays selected.
            _toggle.group = GetComponentInParent<ToggleGroup>();
        }
        
        public void SetTileData(CreateDataEntry entry)
        {
            DataEntry = entry;

            _nameRenderer.text = entry.title;
            
            var entrySprite = TextureUtility.TextureToSprite(entry.thumbnail);
            _image.sprite = entrySprite;
        }

        #region Drag Interfaces
        
        public void OnBeginDrag(PointerEventData eventData)
        {
            var draggableThumbnail = Instantiate(_thumbnailPrefab, transform);

            // Create a new object that is a child of the (the toplevel) canvas.
            // If it was created as a child of this object, this object's scrollview will interfere with its cursor
            var interactionCanvasTransform = GetComponentInParent<Canvas>().transform;
            
            var thumbnailDragScript = draggableThumbnail.GetComponent<DraggableThumbnail>();
            // Reparenting after creation moves the thumbnail out of the scrollview onto the top
            // canvas.
            draggableThumbnail.transform.SetParent(interactionCanvasTransform);
            thumbnailDragScript.SetCreateDataEntry(DataEntry);
            // From here on the event system sends OnDrag and OnEndDrag to the thumbnail, not to
            // this entry.
            eventData.pointerDrag = draggableThumbnail;
        }

        /// <summary>
        /// Kept empty on purpose: Unity sends begin drag only to objects that also handle drag.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _grabOverlay.SetActive(true);
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
            _grabOverlay.SetActive(false);
        }
        
        #endregion
        
    }
}
