using System.Collections.Generic;
using Echo.Scenario;
using Echo.Shared;
using UnityEngine;

namespace Echo.Create.UI
{
	/// <summary>
	/// Switches between the no-selection page, the information page and the library browser.
	/// </summary>
	public class CreateLibraryUIManager : MonoBehaviour
	{
		public readonly List<InteractableGroupEntry> interactableGroupEntries = new List<InteractableGroupEntry>();

		[Header("Pages")] [SerializeField] private GameObject _noSelectionPage = null;

		[SerializeField] public CreateLibraryBrowser     _browser     = null;
		[SerializeField] public CreateLibraryInformation _information = null;

		public CreateLibraryBrowser       Browser     => _browser;
		public CreateLibraryInformation   Information => _information;

		public void OpenInformationPage(bool selected)
		{
			_noSelectionPage.SetActive(!selected);
			_information.gameObject.SetActive(selected);

			if (selected)
			{
				_information.Initialize();
			}

			// A non-short-circuit &. Both sides are cheap and free of side effects, so the result
			// is the same as with &&.
			if (_browser.gameObject.activeInHierarchy & selected)
			{
				_browser.gameObject.SetActive(false);
			}
		}

		public void OpenBrowserPage(bool selected)
		{
			_noSelectionPage.SetActive(!selected);
			// Deselecting never hides the information page here; only selecting does.
			if (_information.gameObject.activeInHierarchy & selected)
			{
				_information.gameObject.SetActive(false);
			}

			_browser.gameObject.SetActive(selected);
			// The entries must be rebuilt before the browser reads them in
			// InitializeInteractableGroupEntries.
			ReloadInteractableGroupEntries();

			_browser.InitializeInteractableGroupEntries();
		}

		private void ReloadInteractableGroupEntries()
		{
			// A full rebuild. Each loaded group becomes one folder entry, so groups removed since
			// the last load disappear.
			interactableGroupEntries.Clear();

			foreach (InteractableGroup group in EchoCreate.interactables.loadedInteractableGroups)
			{
				interactableGroupEntries.Add(new InteractableGroupEntry
				{
					name = group.groupContent.name,
					isFolder = true,
					data = group
				});
			}
		}
	}
}
