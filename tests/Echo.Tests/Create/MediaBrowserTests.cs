/*
 * Tests the media browser Create opens from a display's image parameter. The constructor wires the
 * browser's entry prefab, scroll list and upload popup, then clicks through to it. Pick copies the
 * seed's sample image under a new name and points the host's file picker at it through an
 * environment variable, returning where the server keeps the uploaded file. The tests upload, sort
 * and select media, refuse a name with a space and show an error when the backend is gone; Dispose
 * clears the variable so no later test picks the file.
 */
using System;
using System.IO;
using System.Linq;
using Echo.Create.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests
{
    public class MediaBrowserTests : CreateScreens
    {
        private readonly MediaBrowserUIManager _media;

        /// <summary>The user opens the draft, clicks the display and its image parameter's media button.</summary>
        public MediaBrowserTests()
        {
            _media = Editor.MediaBrowser;
            // Private fields of the browser are set through Kit so it can build its list under
            // test.
            Kit.Set(_media, "fullListCount", 0);
            Kit.Set(_media, "_mediaBrowserEntry", Kit.Prefab<MediaBrowserEntry>().gameObject);
            Kit.Scroll(Kit.Get<ScrollRect>(_media, "_mediaBrowserScrollList"));
            Kit.Set(_media, "_uploadPopup", Popup);
            Click(Edit().GetNode(Kit.Display));
            // Value 1 of the parameter dropdown is the display's image parameter, the one whose
            // input field has the media button.
            Kit.Get<TMP_Dropdown>(Library.Information, "_parameterDropdown").value = 1;
            Kit.Get<Button>(Kit.Get<CreateDynamicInputField>(Library.Information, "_inputStartValue"), "_mediaBrowserButton").onClick.Invoke();
        }

        private MediaBrowserEntry[] Entries()
        {
            // A tick first, so entries added or re-sorted by the last call exist before they are
            // read.
            Engine.Tick();
            return _media.GetComponentsInChildren<MediaBrowserEntry>();
        }

        private string[] Files() => Entries().Select(e => AppTestUtility.Text(e, "_mediaFileTitle")).ToArray();

        /// <summary>The file the user picks in the host's file dialog: a copy of the seed's image under that name.</summary>
        private string Pick(string name)
        {
            // The picked file lives in the test's data path, outside the server folder, so an
            // upload has to copy it there.
            string file = Path.Combine(DataPath, name);
            File.Copy(Path.Combine(Server.DataFolder, "blob", "demo-organisation", "user-uploads", "images", "sample.png"), file);
            Environment.SetEnvironmentVariable(Host.FilePicker.PICK_FILE_SETTING, file);
            // The returned path is only where an upload would land; nothing is there until
            // AddMediaFile succeeds.
            return Path.Combine(Server.DataFolder, "blob", "demo-organisation", "user-uploads", "images", name);
        }

        public override void Dispose()
        {
            // Cleared before the base disposal so the next test starts with no picked file.
            Environment.SetEnvironmentVariable(Host.FilePicker.PICK_FILE_SETTING, null);
            base.Dispose();
        }

        [Fact]
        public void TheUserBrowsesSortsSelectsAndUploadsMedia()
        {
            // The seed holds these two files, in this order.
            Assert.Equal(new[] { "sample.png", "sample.mp4" }, Files());
            string uploaded = Pick("kaart.png");

            _media.AddMediaFile();
            Engine.Tick();
            // The upload is over once its popup closes again.
            RunUntil(() => !Popup.IsOpened);
            Assert.True(File.Exists(uploaded));
            // By type the video comes first, and the two images keep kaart.png ahead of
            // sample.png.
            _media.SortMediaBrowserByType(true);
            Assert.Equal(new[] { "sample.mp4", "kaart.png", "sample.png" }, Files());
            // By title the order is alphabetical: kaart.png, sample.mp4, sample.png.
            _media.SortMediaBrowserByTitle(true);
            Assert.Equal(new[] { "kaart.png", "sample.mp4", "sample.png" }, Files());
            // After the title sort entry 0 is kaart.png, so the preview shows the texture just
            // uploaded.
            Entries()[0].SelectMediaFile(true);
            Assert.True(Kit.Get<Image>(_media, "_previewImage").gameObject.activeSelf);
            Assert.Equal(EchoCreate.images.GetTexture("kaart.png"), Kit.Get<Image>(_media, "_previewImage").sprite.texture);
            // Entry 1 is sample.mp4; a video shows its name as text and hides the image preview.
            Entries()[1].SelectMediaFile(true);

            Assert.Equal("sample.mp4", AppTestUtility.Text(_media, "_previewText"));
            Assert.False(Kit.Get<Image>(_media, "_previewImage").gameObject.activeSelf);
        }

        [Fact]
        public void AFileNameWithASpaceIsNotUploaded()
        {
            // The space in the name is what gets the file refused.
            string uploaded = Pick("mijn kaart.png");

            _media.AddMediaFile();

            Engine.Tick();
            Assert.Equal("_popupErrorTitle: _popupErrorText", Shown());
            // No upload request reaches the server and no file appears there.
            Assert.DoesNotContain(RequestsUpToAReload(), request => request.Contains("/UploadFile "));
            Assert.False(File.Exists(uploaded));
        }

        [Fact]
        public void AFailedUploadShowsTheError()
        {
            Pick("kaart.png");
            // The backend cannot be reached.
            Server.Stop();

            _media.AddMediaFile();
            RunUntil(() => Popup.IsOpened);
            // The error popup closes by itself; the wait is bounded at 3, and Shown still reports
            // what was shown.
            Engine.RunUntil(() => !Popup.IsOpened, 3);

            Assert.Equal("_popupErrorTitle: _popupErrorText", Shown());
        }
    }
}
