using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Echo.Create.UI
{
	[System.Serializable]
	public class MediaBrowserEntryData
	{
		public string title;
		public string type;
		public Texture2D texture;
	}
	
	public class MediaBrowserEntry : MonoBehaviour
	{
        [Header("Selection Components")]
        public Toggle toggle;
        [Header("Entry Components")]
        [SerializeField] private TMP_Text _mediaFileTitle;
        [SerializeField] private TMP_Text _mediaFileType;

        private MediaBrowserUIManager _manager;
        
        public MediaBrowserEntryData MediaBrowserEntryData { get; private set; }

        private void OnEnable()
        {
			// Re-fetched on every enable so an entry moved under another manager reports to that
			// one.
			_manager = GetComponentInParent<MediaBrowserUIManager>();
        }

		public void SetEntryData(MediaBrowserEntryData entryData)
        {
			_mediaFileTitle.text = entryData.title;
			_mediaFileType.text = entryData.type;
			MediaBrowserEntryData = entryData;
        }

		public void SetEntryHeight(float height)
		{
			GetComponent<LayoutElement>().preferredHeight = height;
		}

		/// <summary>
		/// Toggle callback: turning the toggle off clears the manager's selection whatever entry
		/// was chosen.
		/// </summary>
		public void SelectMediaFile(bool isSelected)
		{
			if (isSelected)
            {
				_manager.SelectMediaFile(MediaBrowserEntryData);
            }
            else
            {
				_manager.DeselectMediaFile();
            }
        }
    }
}
