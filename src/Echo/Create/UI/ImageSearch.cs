using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// Popup that shows an image in a zoomable scrollview with a highlight for each library entry.
    /// </summary>
    public class ImageSearch : MonoBehaviour
    {
        [Header("Interactable Group View")]
        [SerializeField] private ScrollRect _imageSearchScrollview;
        [SerializeField] private Image _imageSearchImage;

        // Zoom options.
        [Header("Zoom Options")]
        [SerializeField] private float _maxZoomLevel = 2.0f;
        private float _scaleToFitModifier = 1.0f;

        [Header("Highlights")]
        [SerializeField] private GameObject _highlightPrefab;
        List<GameObject> _interactableHighlights = new();
        
        [Header("Manager References")]
        [SerializeField] private CreateLibraryBrowser _libraryBrowser;

        /// <summary>
        /// Highlights are rebuilt on every open, so they always match the library's current
        /// entries.
        /// </summary>
        public void TogglePopup(bool selected)
        {
            gameObject.SetActive(selected);
            if (selected)
                ReloadHighlights();
            else
                ClearHighlights();
        }

        public void ReloadHighlights()
        {
            ClearHighlights();
            foreach (var interactableCreateDataEntry in _libraryBrowser.createDataEntries.OfType<InteractableCreateDataEntry>())
            {
                var highlight = Instantiate(_highlightPrefab, _imageSearchImage.transform);
                highlight.name = "Highlight - " + interactableCreateDataEntry.title;
                highlight.GetComponent<ImageSearchHighlight>().Initialize(interactableCreateDataEntry, _libraryBrowser);
                _interactableHighlights.Add(highlight);
            }
        }

        /// <summary>
        /// Each step is 0.1 scale. The range runs between the fit scale and _maxZoomLevel in either
        /// order, so a fit above the max still clamps properly.
        /// </summary>
        public void Zoom(int step)
        {
            var scaleModifier = _imageSearchImage.rectTransform.localScale.x + (0.1f * step);

            float minZoom = Mathf.Min(_maxZoomLevel, _scaleToFitModifier);
            float maxZoom = Mathf.Max(_maxZoomLevel, _scaleToFitModifier);

            scaleModifier = Mathf.Clamp(scaleModifier, minZoom, maxZoom);

            _imageSearchImage.rectTransform.localScale = Vector3.one * scaleModifier;
            _imageSearchImage.SetAllDirty();
        }

        private void ClearHighlights()
        {
            foreach (var highlight in _interactableHighlights)
            {
                Destroy(highlight);
            }
            _interactableHighlights.Clear();
        }

        public void LoadImage(Texture2D texture)
        {
            var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            _imageSearchImage.sprite = sprite;

            var imageSize = new Vector2(texture.width, texture.height);
            var scrollviewRect = _imageSearchScrollview.GetComponent<RectTransform>();

            // Scale down the image to fit the scrollview properly, no blurriness!
            if (texture.width > texture.height)
            {
                // The scale is taken from the shorter side so that side fills the view: a 2000 by
                // 1000 image in a 500 high view gets 0.5.
                _scaleToFitModifier = scrollviewRect.rect.height / texture.height;
            }
            else
            {
                _scaleToFitModifier = scrollviewRect.rect.width / texture.width;
            }

            // The rect is the texture's pixel size and only the scale changes, which keeps Zoom's
            // 0.1 steps relative to the fit scale.
            _imageSearchImage.rectTransform.sizeDelta = imageSize;
            _imageSearchImage.rectTransform.localScale = Vector3.one * _scaleToFitModifier;
            _imageSearchImage.SetAllDirty();

            // Set the scrollview to its original place so we don't accidentally start in the middle of nowhere
            _imageSearchScrollview.content.localPosition = Vector3.zero;
        }
    }
}
