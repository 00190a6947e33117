/*
 * Runs a fading panel that lists the user's uploaded images and videos, read from the EchoCreate
 * image and video caches. Each open fades the CanvasGroup in with LeanTween and rebuilds the rows:
 * it resets the preview, destroys the old rows, adds image entries and then video entries, and
 * pads with empty rows up to fullListCount. The sort handlers reorder the tracked entry list and
 * then copy that order into sibling indices. An upload goes from the file picker callback to an
 * upload routine and then a refresh routine, both handed to one popup, and ends in a list rebuild.
 * _uploadFailed carries the upload result from the routine's callback to the completion handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Echo.Shared;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    public class MediaBrowserUIManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake from this GameObject. Open and Close both fade it, so it must exist before
        /// they run.
        /// </summary>
        private CanvasGroup _canvasGroup;
        [Header("Visibility Settings")]
        [SerializeField] private float fadeDuration = 0.25f;
        /// <summary>
        /// Minimum number of visible rows. For example, 4 entries with a value of 6 add 2 empty
        /// rows, while 6 or more entries add none.
        /// </summary>
        [SerializeField] private int fullListCount = 6;

        // A list of the game objects associated with media browser entries
        private List<MediaBrowserEntry> _mediaBrowserEntryObjectsList = new List<MediaBrowserEntry>();
        // A list of the game objects associated with empty media browser entries
        private List<EmptyMediaBrowserEntry> _emptyMediaBrowserEntryObjectsList = 
            new List<EmptyMediaBrowserEntry>();
        
        [Header("Entry Prefabs")]
        [SerializeField] private GameObject _mediaBrowserEntry;
        [SerializeField] private GameObject _emptyMediaBrowserEntry;
        
        [Header("List Components")]
        [SerializeField] private ScrollRect _mediaBrowserScrollList;
        
        [Header("Preview Components")]
        [SerializeField] private TMPro.TMP_Text _previewText;
        [SerializeField] private Image _previewImage;
        [SerializeField] private LocalizedString _previewMessage;

        [Header("Popup")]
        [SerializeField] private Popup _uploadPopup;
        [SerializeField] private LocalizedString _popupErrorTitle;
        [SerializeField] private LocalizedString _popupErrorText;
        [SerializeField] private LocalizedString _popupUploadTitle;
        [SerializeField] private LocalizedString _popupUploadText;
        [SerializeField] private LocalizedString _popupRefreshTitle;
        [SerializeField] private LocalizedString _popupRefreshText;

        [Header("Development List")]
        [SerializeField] private List<MediaBrowserEntryData> _mediaBrowserEntries;

        private bool isOpen = false;
        private bool _uploadFailed;

        private static Action<Texture2D> _fileSelectionCallback;

        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        // Open/Close
        public void Open()
        {
            OpenPopup();
        }

        private void OpenPopup()
        {
            // Stops a running close fade so its completion callback, Disable, cannot deactivate
            // the panel after it has been reopened.
            LeanTween.cancel(gameObject);
            if (!isOpen)
            {
                // Alpha resets to 0 only when the panel was inactive, so reopening during a
                // fade-out fades in from the current alpha.
                if (!gameObject.activeInHierarchy)
                {
                    gameObject.SetActive(true);
                    _canvasGroup.alpha = 0;
                }
                LeanTween.alphaCanvas(_canvasGroup, 1, fadeDuration);
                isOpen = true;
            }
            // The list is rebuilt on every Open, even when the panel is already open.
            RefreshMediaBrowserList();
        }
        

        public void Close()
        {
            if (isOpen)
            {
                // isOpen is cleared at once rather than on completion, so an Open during the
                // fade-out starts a new fade-in.
                LeanTween.alphaCanvas(_canvasGroup, 0, fadeDuration)
                    .setOnComplete(Disable);
                isOpen = false;
            }
        }

        private void Disable()
        {
            gameObject.SetActive(false);
        }
        
        // Handle sorting (according to UI control selected)
        public void SortMediaBrowserByTitle(bool selected)
        {
            // Toggle callbacks fire when a toggle turns on and when it turns off, so only the
            // newly selected toggle sorts.
            if (!selected)
                return;
            
            // string.CompareTo is culture-sensitive, so the title order follows the current
            // culture.
            _mediaBrowserEntryObjectsList.Sort((a,b) =>
            {
                return a.MediaBrowserEntryData.title.CompareTo(b.MediaBrowserEntryData.title);
            });
            // Sort changes only the list, so the rows must also be moved in the hierarchy to
            // match.
            UpdateMediaBrowserList();
        }

        public void SortMediaBrowserByType(bool selected)
        {
            if (!selected)
                return;
            
            // Sorts by type first and breaks ties by title. For example, "JPG" rows come before
            // "MP4" rows, which come before "PNG" rows.
            _mediaBrowserEntryObjectsList.Sort((a,b) =>
            {
                int typeCompare = a.MediaBrowserEntryData.type.CompareTo(b.MediaBrowserEntryData.type);
                if (typeCompare == 0)
                {
                    return a.MediaBrowserEntryData.title.CompareTo(b.MediaBrowserEntryData.title);
                }
                return typeCompare;
            });
            UpdateMediaBrowserList();
        }
        // Fill media browser UI list
        private void FillMediaBrowserList()
        {
            // Images are added before videos, which sets the order until a sort control is used.
            List<MediaBrowserEntryData> entries = new List<MediaBrowserEntryData>();

            FillImageMediaEntries(entries);
            FillVideoMediaEntries(entries);

            CreateMediaBrowserListEntries(entries);
        }

        private void RefreshMediaBrowserList()
        {
            // Deselect resets the preview, then the old rows are destroyed before the new ones are
            // created.
            DeselectMediaFile();
            ClearMediaBrowserList();
            FillMediaBrowserList();
        }

        private void FillImageMediaEntries(List<MediaBrowserEntryData> entries)
        {
            // The switch compares the extension exactly, so "photo.PNG" gets the type "Unknown".
            string GetMediaTypeName(string imageName)
            {
                switch (Path.GetExtension(imageName))
                {
                    case ".png":
                        return "PNG";
                    case ".jpg":
                        return "JPG";
                    default:
                        return "Unknown";
                }
            }
            
            string[] imageNames = EchoCreate.images.GetCachedFileNames(ImageType.UserUploadedImage);
            foreach (var imageName in imageNames)
            {
                Texture2D texture = EchoCreate.images.GetTexture(imageName);
                MediaBrowserEntryData entry =
                    new MediaBrowserEntryData()
                    {
                        title = imageName,
                        type = GetMediaTypeName(imageName),
                        texture = texture
                    };
                
                entries.Add(entry);
            }
        }
        
        private void FillVideoMediaEntries(List<MediaBrowserEntryData> entries)
        {
            string[] videoNames = EchoCreate.videos.GetCachedFileNames(VideoType.UserUploadedVideo);
            foreach (var videoName in videoNames)
            {
                // Videos always get the type "MP4" and no texture, so selecting one shows its
                // title in place of an image.
                MediaBrowserEntryData entry =
                    new MediaBrowserEntryData()
                    {
                        title = videoName,
                        type = "MP4",
                        texture = null
                    };
                
                entries.Add(entry);
            }
        }
        private enum MediaType
        {
            PNG = 0,
            JPG = 1,
            MP4 = 2
        }
        private void CreateMediaBrowserListEntries(List<MediaBrowserEntryData> entries)
        {
            foreach (MediaBrowserEntryData entry in entries)
            {
                MediaBrowserEntry mediaBrowserEntry = Instantiate(_mediaBrowserEntry, 
                    _mediaBrowserScrollList.content).GetComponent<MediaBrowserEntry>();
                // All entries share this object's ToggleGroup, so selecting one entry turns the
                // others off.
                mediaBrowserEntry.toggle.group = GetComponent<ToggleGroup>();
                mediaBrowserEntry.SetEntryData(entry);
                _mediaBrowserEntryObjectsList.Add(mediaBrowserEntry);
            }

            CreateEmptyMediaBrowserListEntries(entries.Count);
        }
        
        private void CreateEmptyMediaBrowserListEntries(int mediaBrowserListEntryCount)
        {
            // If the entry count is at or above fullListCount, the loop bound is zero or negative
            // and no empty rows are made.
            for (int i = 0; i < fullListCount - mediaBrowserListEntryCount; i++)
            {
                EmptyMediaBrowserEntry emptyMediaBrowserEntryObject = 
                    Instantiate(_emptyMediaBrowserEntry, 
                        _mediaBrowserScrollList.content).GetComponent<EmptyMediaBrowserEntry>();
                // Each empty row receives both the real entry count and its own padding index.
                emptyMediaBrowserEntryObject.SetStyleFromListIndex(mediaBrowserListEntryCount, i);
                _emptyMediaBrowserEntryObjectsList.Add(emptyMediaBrowserEntryObject);
            }
        }
        
        private void UpdateMediaBrowserList()
        {
            // Empty rows are not in this list. They were created after the entries, so they stay
            // below them when the entries are renumbered 0 to n-1.
            for(int i = 0; i < _mediaBrowserEntryObjectsList.Count; i++)
            {
                _mediaBrowserEntryObjectsList[i].transform.SetSiblingIndex(i);
            }
        }
        
        private void ClearMediaBrowserList()
        {
            // Destroy takes effect at the end of the frame, so childCount does not shrink during
            // the loop and every child is visited.
            _mediaBrowserEntryObjectsList.Clear();
            _emptyMediaBrowserEntryObjectsList.Clear();
            for(int i = 0; i < _mediaBrowserScrollList.content.childCount; i++)
            {
                Destroy(_mediaBrowserScrollList.content.GetChild(i).gameObject);
            }
        }

        // Logic for adding a new media file to the media browser
        public void AddMediaFile()
        {
            // The picker calls OnFileSelected with the loaded texture.
            WebGLFileUploader.SelectFile(OnFileSelected);
        }

        public void SelectMediaFile(MediaBrowserEntryData data)
        {
            if (data.texture != null)
            {
                // Passes the texture as a bool through Unity's Object conversion, which is true
                // inside this branch.
                _previewImage.gameObject.SetActive(data.texture);
                _previewImage.sprite = data.texture.TextureToSprite();
                _previewText.text = string.Empty;
            }
            else
            {
                _previewImage.gameObject.SetActive(false);
                _previewText.text = data.title;
            }
        }

        public void DeselectMediaFile()
        {
            _previewImage.gameObject.SetActive(false);
            LocalizationUtility.SetLocalizedString(_previewText, _previewMessage);
        }

        private void OnFileSelected(Texture2D texture)
        {
            // A null texture ends the flow without any popup.
            if (texture == null)
            {
                return;
            }

            UserInOrganization currentUser = EchoCreate.authentication.currentUser;
            // The texture's name is used as the upload filename, and its extension decides the
            // encoding.
            string filename = texture.name;

            // A filename with a space shows the error popup before any encoding or upload.
            if (filename.Contains(" "))
            {
                _uploadPopup.OpenWithLocalizedText(_popupErrorTitle, _popupErrorText, false);
                return;
            }

            string extension = Path.GetExtension(filename);
            byte[] bytes;
            // The bytes are re-encoded from the texture's pixels. Any extension other than
            // lowercase ".png" or ".jpg" throws.
            switch (extension)
            {
                case ".png":
                    bytes = texture.EncodeToPNG();
                    break;
                case ".jpg":
                    bytes = texture.EncodeToJPG();
                    break;
                default:
                    throw new Exception("Unsupported file type");
            }

            // Reset before each upload. The routine's callback sets it when its result arrives,
            // and OnImageUploadComplete reads it.
            _uploadFailed = false;
            // Only creates the routine object. The popup receives it with OnImageUploadComplete as
            // its completion handler.
            IEnumerator uploadRoutine = EchoCreate.images.UploadUserImageRoutine(currentUser, filename, bytes, result => _uploadFailed = !result.success);
            _uploadPopup.OpenForRoutineLocalized(_popupUploadTitle, _popupUploadText, uploadRoutine, OnImageUploadComplete);
        }

        /// <summary>
        /// The same popup stays open and moves on to re-downloading user images, so the cache holds
        /// the new file before the list is rebuilt. A failed upload shows the error instead.
        /// </summary>
        private void OnImageUploadComplete(Popup popup)
        {
            if (_uploadFailed)
            {
                popup.OpenWithLocalizedText(_popupErrorTitle, _popupErrorText, false);
                return;
            }

            UserInOrganization currentUser = EchoCreate.authentication.currentUser;
            // The current user is read again here, after the upload has finished.
            var refreshRoutine = EchoCreate.images.DownloadRoutineParallel(currentUser, ImageType.UserUploadedImage, null);
            popup.OpenForRoutineLocalized(_popupRefreshTitle, _popupRefreshText, refreshRoutine, OnImageDownloadComplete);            
        }

        private void OnImageDownloadComplete(Popup popup)
        {
            // The popup closes before the rebuild, so the list is built from the refreshed cache
            // and includes the new image.
            popup.Close();
            RefreshMediaBrowserList();
        }
    }
}
