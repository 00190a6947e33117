using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Echo.Shared;

namespace Echo.Create.UI
{
    /// <summary>
    /// Temporary drag image that follows the pointer and destroys itself when the drag ends.
    /// </summary>
    public class DraggableThumbnail : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public CreateDataEntry DataEntry { get; private set; }
        
        RectTransform _rectTransform;
        Canvas _canvas;
        CanvasGroup _canvasGroup;
        
        //Image to display the thumbnail
        Image _image;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _canvas = GetComponentInParent<Canvas>();
            _canvasGroup = GetComponent<CanvasGroup>();
            _image = GetComponent<Image>();
        }
        
        private void OnEnable()
        {
            _canvasGroup.alpha = 1;
            // Blocking no raycasts lets drop targets below the thumbnail receive the pointer.
            _canvasGroup.blocksRaycasts = false;
        }

        public void SetCreateDataEntry(CreateDataEntry entry)
        {
            DataEntry = entry;
            SetThumbnailImage(DataEntry.thumbnail);
        }
        
        void SetThumbnailImage(Texture2D texture)
        {
            var entrySprite = TextureUtility.TextureToSprite(texture);
            _image.sprite = entrySprite;
        }

        public void OnPointerDown(PointerEventData eventData) { }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _canvasGroup.alpha = 0.6f;
            _canvasGroup.blocksRaycasts = false;
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Pointer delta is in screen pixels, so dividing by the canvas scale keeps the image
            // under the cursor; at a scale of 2 a 10 pixel move is 5 units.
            _rectTransform.anchoredPosition += eventData.delta / _canvas.scaleFactor;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Destroy(gameObject);
        }

    }
}
