using Echo.Scenario;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// Library tile for an interactable group, shown as a folder or a platform icon.
    /// </summary>
    public class InteractableGroupListEntry : LibraryListEntry
    {
        [Header("Components")]
        [SerializeField] private TMP_Text _title;
        [SerializeField] private Image _image;

        [Header("Icons")]
        [SerializeField] private Sprite _folderIcon;
        [SerializeField] private Sprite _platformIcon;

        private CreateLibraryBrowser _libraryBrowser;
        private InteractableGroupEntry _entry;
        
        protected override void Awake()
        {
            base.Awake();

            // Looked up once here, so the entry must already sit under a CreateLibraryBrowser when
            // it wakes.
            _libraryBrowser = GetComponentInParent<CreateLibraryBrowser>();
        }

        public void SetEntryData(InteractableGroupEntry entry)
        {
            _title.text = entry.data.groupContent.name;
            _entry = entry;
            // Folders and platforms share this tile and differ only in icon.
            _image.sprite = entry.isFolder ? _folderIcon : _platformIcon;
        }

        public void SelectInteractableGroup()
        {
            _libraryBrowser.NavigateToGroup(_entry.data.id);
        }
    }
}
