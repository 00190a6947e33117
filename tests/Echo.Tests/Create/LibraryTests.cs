/*
 * Drives the Create editor's library browser as a user would. The constructor uses Kit to set the
 * browser's named fields to row prefabs and a scroll view, and wires the image search toggle to
 * the image search popup. It then calls Edit and opens the browser page. Rows ticks before reading
 * the scroll view's content, and Drag starts a drag on a titled row, drops it on the node editor
 * and ends the drag on the dragged thumbnail. The tests check group and item rows, image search
 * highlights, where dropped nodes land and are stored, and that a duplicate drop is refused.
 */
using System.Linq;
using Echo.Create.UI;
using Echo.Scenario;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests
{
    public class LibraryTests : CreateScreens
    {
        private readonly CreateLibraryBrowser _library;
        private readonly ImageSearch _search;

        /// <summary>The library's row prefabs; its image search toggle opens the image search, as in the scene.</summary>
        public LibraryTests()
        {
            _library = Library.Browser;
            _search = Kit.Get<ImageSearch>(Editor, "_imageSearch");
            Kit.Set(_library, "_fullListCount", 0);
            Kit.Set(_library, "_interactableGroupListEntryPrefab", Kit.Prefab<InteractableGroupListEntry>(typeof(LayoutElement)).gameObject);
            DraggableLibraryListEntry item = Kit.Prefab<DraggableLibraryListEntry>(typeof(LayoutElement));
            Kit.Set(item, "_thumbnailPrefab", Thumbnail());
            Kit.Set(_library, "_interactableLibraryListEntryPrefab", item.gameObject);
            Kit.Scroll(Kit.Get<ScrollRect>(_library, "_scrollView"));
            Kit.Get<Toggle>(_library, "_imageSearchToggle").onValueChanged.AddListener(_search.TogglePopup);
            Kit.Set(_search, "_highlightPrefab", Kit.Prefab<ImageSearchHighlight>().gameObject);
            Edit();
            Editor.OpenBrowserPage(true);
        }

        private T[] Rows<T>() where T : Component
        {
            // Ticks one frame before reading, so the rows returned follow the last call.
            Engine.Tick();
            return Kit.Get<ScrollRect>(_library, "_scrollView").content.GetComponentsInChildren<T>();
        }

        /// <summary>The user drags the library row of that title onto the grid.</summary>
        private void Drag(string title)
        {
            // First throws if no row shown has that title, so the group holding it must be
            // selected beforehand.
            DraggableLibraryListEntry row = Rows<DraggableLibraryListEntry>().First(r => r.DataEntry.title == title);
            PointerEventData pointer = Pointer();
            // The drop point is fixed at (300, 200). The first test expects the dropped node there
            // and derives its stored position from it.
            pointer.position = new Vector2(300, 200);
            row.OnBeginDrag(pointer);
            Editor.NodeEditor.OnDrop(pointer);
            // The drag is ended on the DraggableThumbnail that pointerDrag holds after the begin
            // and drop calls, not on the row itself.
            pointer.pointerDrag.GetComponent<DraggableThumbnail>().OnEndDrag(pointer);
        }

        [Fact]
        public void TheUserBrowsesGroupsSearchesTheImageAndDragsOntoTheGrid()
        {
            // Group rows come in display order, so index 1 below is Machines and index 0 is
            // Scenario Tools.
            Assert.Equal(new[] { "Scenario Tools", "Machines", "Schermen" }, Rows<InteractableGroupListEntry>().Select(r => AppTestUtility.Text(r, "_title")));
            Rows<InteractableGroupListEntry>()[1].SelectInteractableGroup();
            Assert.Equal(new[] { "Klep", "Pomp" }, Rows<DraggableLibraryListEntry>().Select(r => AppTestUtility.Text(r, "_nameRenderer")));

            // Setting isOn raises onValueChanged, which the constructor wired to TogglePopup, so
            // this opens the image search.
            Kit.Get<Toggle>(_library, "_imageSearchToggle").isOn = true;
            Assert.NotNull(Kit.Get<Image>(_search, "_imageSearchImage").sprite);
            Assert.Equal(new[] { new Vector2(220, 80), new Vector2(120, 80) }, _search.GetComponentsInChildren<ImageSearchHighlight>().Select(h => ((RectTransform)h.transform).anchoredPosition));
            // The grid is moved to (100, 50) so the stored position differs from the drop point:
            // 300 - 100 = 200 and 200 - 50 = 150 give "200,150".
            Editor.NodeEditor.NodeGridTransform.position = new Vector3(100, 50, 0);
            Drag("Pomp");
            // Goes back to the group list so that group 0 can be opened for the spider.
            _library.NavigateBack();
            Rows<InteractableGroupListEntry>()[0].SelectInteractableGroup();
            Drag("Spider");

            // The pump sits at the drop point, and the spider, dropped at the same point, stores
            // the same grid-relative position.
            Assert.True(Editor.NodeEditor.builder.HasInteractable(Kit.Pump));
            Assert.Equal(new Vector2(300, 200), (Vector2)Editor.NodeEditor.GetNode(Kit.Pump).transform.position);
            ScenarioCreationContent stored = Editor.NodeEditor.builder.Build().creationData.scenarioContent;
            Assert.Equal("200,150", stored.interactables.Single(i => i.interactableIdentifier == Kit.Pump).interactableContent.nodePosition);
            Assert.Equal("200,150", stored.spiders.Single().spiderContent.nodePosition);
            // After saving and confirming, the test leaves and calls Edit again and finds the pump
            // in the same place, so the stored position survives the round trip.
            Editor.SaveScenario();
            Confirm();
            Menu.PreviousPage();
            Assert.Equal(new Vector2(300, 200), (Vector2)Edit().GetNode(Kit.Pump).transform.position);
        }

        [Fact]
        public void AnInteractableAlreadyOnTheGridIsNotPlacedTwice()
        {
            // The draft already holds the valve (Klep), one of its two interactables.
            Rows<InteractableGroupListEntry>()[1].SelectInteractableGroup();

            Drag("Klep");

            Assert.Equal("_popupDuplicateInteractableTitle: _popupDuplicateInteractableText", Shown());
            // The count stays at the draft's two interactables, so the second valve was not added.
            Assert.Equal(2, Editor.NodeEditor.builder.Build().scenarioData.scenarioContent.interactables.Count);
        }
    }
}
