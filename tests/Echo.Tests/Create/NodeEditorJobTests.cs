/*
 * Tests the Create node editor on the seed's draft, which holds a valve and a display joined by
 * one link. Edit opens the draft and Drop adds a node from a data entry; Link acts out a drag from
 * one connector that ends over another. The tests check the placed nodes and drawn link, the guard
 * against leaving with unsaved changes, moving, zooming, linking, unlinking and removing, links
 * the editor refuses, removals it refuses, and saving with and without a popup. Removals and saves
 * that ask first are answered with Confirm.
 */
using System.Linq;
using Echo.Create.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Echo.Tests
{
    public class NodeEditorJobTests : CreateScreens
    {
        private CreateNodeEditor _nodes;

        private CreateNodeBase Node(string identifier) => _nodes.GetNode(identifier);

        private CreateRelationConnector Connector(CreateNodeBase node, ConnectorSide side) => node.GetConnectorAtSide(side);

        /// <summary>The user drags a link from one connector and lets go over the other.</summary>
        private static void Link(CreateRelationConnector from, CreateRelationConnector to)
        {
            // Begin, drag and end must come in this order; the target is added to hovered before
            // OnDrag so the drop sees it under the pointer.
            PointerEventData pointer = Pointer();
            from.OnBeginDrag(pointer);
            pointer.hovered.Add(to.gameObject);
            from.OnDrag(pointer);
            from.OnEndDrag(pointer);
        }

        /// <summary>
        /// A spider node dropped from the scenario tool list; each call adds a new one.
        /// </summary>
        private CreateNodeBase Spider() => Drop(Editor.GetScenarioToolDataEntry(ScenarioTool.Spider));

        [Fact]
        public void EditingADraftPlacesItsNodesAndDrawsItsLinks()
        {
            _nodes = Edit();

            // The draft places the valve 200 to the left of the centre and the display 200 to the
            // right.
            Assert.Equal(new Vector2(-200, 0), Node(Kit.Valve).RectTransform.anchoredPosition);
            Assert.Equal(new Vector2(200, 0), Node(Kit.Display).RectTransform.anchoredPosition);
            Assert.Equal("Klep", AppTestUtility.Text(Node(Kit.Valve), "_header"));
            CreateRelationLine line = Connector(Node(Kit.Valve), ConnectorSide.RIGHT).connectedLines.Single();
            Assert.Equal(new[] { Node(Kit.Valve), Node(Kit.Display) }, line.connectedNodes);
            Assert.Same(line, Connector(Node(Kit.Display), ConnectorSide.LEFT).connectedLines.Single());
        }

        [Theory]
        [InlineData(true, "_unsavedChangesTitle: _unsavedChangesText")]
        [InlineData(false, "")]
        public void LeavingTheEditorWithUnsavedChangesIsRefused(bool change, string shown)
        {
            _nodes = Edit();
            if (change)
            {
                // Moving a node through the builder is enough to count as an unsaved change.
                _nodes.builder.UpdateNodePosition(Node(Kit.Valve).DataEntry, Vector2.zero);
            }

            // With a change the editor stays open and the warning is shown; without one the
            // browser opens and nothing is shown.
            Menu.PreviousPage();

            Assert.Equal(change, Editor.isActiveAndEnabled);
            Assert.Equal(!change, Browser.isActiveAndEnabled);
            Assert.Equal(shown, Shown());
        }

        [Fact]
        public void TheUserMovesZoomsLinksUnlinksAndRemovesNodes()
        {
            _nodes = Edit();
            CreateNodeBase pump = Drop(Editor.GetDataEntry(Kit.Pump));

            PointerEventData pointer = Pointer();
            // A drag delta of (30, -10) moves the valve from (-200, 0) to (-170, -10), the
            // position saved below.
            pointer.delta = new Vector2(30, -10);
            Node(Kit.Valve).OnBeginDrag(pointer);
            Node(Kit.Valve).OnDrag(pointer);
            Node(Kit.Valve).OnEndDrag(pointer);
            // Zooming after the move leaves the saved node position as it was; the grid's scale
            // ends at 1.2.
            _nodes.ZoomGrid(2);
            // From the pump's bottom to the valve's top makes the pump the parent and the valve
            // its child.
            Link(Connector(pump, ConnectorSide.BOTTOM), Connector(Node(Kit.Valve), ConnectorSide.TOP));
            Assert.Equal(Kit.Valve, _nodes.builder.GetRelationCreationDataForParent(Kit.Pump).Single().childIdentifier);
            // Removing the link and then the node each ask first, hence a Confirm after each.
            Connector(pump, ConnectorSide.BOTTOM).connectedLines.Single().Remove();
            Confirm();
            pump.RemoveNode();
            Confirm();

            Assert.Equal("-170,-10", _nodes.builder.Build().creationData.scenarioContent.interactables.First(i => i.interactableIdentifier == Kit.Valve).interactableContent.nodePosition);
            // Compared to three decimal places.
            Assert.Equal(1.2f, _nodes.NodeGridTransform.localScale.x, 3);
            Assert.Empty(_nodes.builder.GetRelationCreationData(Kit.Pump));
            Assert.False(_nodes.builder.HasInteractable(Kit.Pump));
            Assert.Null(Node(Kit.Pump));
        }

        [Theory]
        [InlineData("valve", "valve")]
        [InlineData("display", "valve")]
        [InlineData("spider", "spider")]
        public void ALinkToItselfASecondLinkOrASpiderToSpiderLinkIsNotMade(string from, string to)
        {
            _nodes = Edit();
            // Two spiders, so a spider to spider link joins two different nodes.
            CreateNodeBase[] spiders = { Spider(), Spider() };
            // Index 0 picks the start and 1 the end, so valve to valve uses one node, display to
            // valve adds a second link to the pair the seed already joins, and spider to spider
            // uses both spiders.
            CreateNodeBase Named(string name, int i) => name == "valve" ? Node(Kit.Valve) : name == "display" ? Node(Kit.Display) : spiders[i];

            Link(Connector(Named(from, 0), ConnectorSide.TOP), Connector(Named(to, 1), ConnectorSide.BOTTOM));
            Engine.Tick();

            // Only the seed's relation remains, the start connector gets no line and the grid
            // still draws just the seed's link.
            Assert.Single(_nodes.builder.GetRelationCreationData());
            Assert.Empty(Connector(Named(from, 0), ConnectorSide.TOP).connectedLines);
            Assert.Single(_nodes.NodeGridTransform.GetComponentsInChildren<CreateRelationLine>());
        }

        [Fact]
        public void ALinkThatARelationUsesIsKept()
        {
            _nodes = Edit();

            // The seed's link is used by a relation, so removing it only shows a warning.
            Connector(Node(Kit.Valve), ConnectorSide.RIGHT).connectedLines.Single().Remove();

            Assert.Equal("_popupWarningLinkTitle: _popupWarningLinkText", Shown());
            Assert.Single(_nodes.builder.GetRelationCreationData());
        }

        [Fact]
        public void ALinkedSpiderIsNotRemoved()
        {
            _nodes = Edit();
            CreateNodeBase spider = Spider();
            // The link ties the spider to the valve, which is what blocks its removal.
            Link(Connector(Node(Kit.Valve), ConnectorSide.BOTTOM), Connector(spider, ConnectorSide.TOP));

            // Refused with a pending relations warning; the same node stays under its identifier.
            spider.RemoveNode();

            Assert.Equal("_pendingRelationsTitle: _pendingRelationsText", Shown());
            Assert.Same(spider, _nodes.GetNode(spider.DataEntry.Identifier));
        }

        [Fact]
        public void SavingUploadsTheEditedScenarioAndItsCreationData()
        {
            _nodes = Edit();
            Drop(Editor.GetDataEntry(Kit.Pump));

            Editor.SaveScenario();
            Confirm();

            // Stored reads what the server saved for the draft; the new pump follows the seed's
            // two nodes.
            Assert.Equal(new[] { Kit.Valve, Kit.Display, Kit.Pump }, Stored("scenarios", Draft)["scenarioContent"]["interactables"].Select(i => (string)i["interactableIdentifier"]));
            Assert.Contains(Kit.Pump, Stored("scenarioCreationData", Draft)["scenarioContent"]["interactables"].Select(i => (string)i["interactableIdentifier"]));
            // The draft is set up for two players, and saving keeps that.
            Assert.Equal(2, (int)Stored("scenarios", Draft)["scenarioContent"]["players"]);
            Assert.False(_nodes.builder.HasChanges);
        }

        [Fact]
        public void SavingWithoutAPopupUploadsAtOnce()
        {
            _nodes = Edit();
            Drop(Editor.GetDataEntry(Kit.Pump));
            // With no default popup, saving skips the confirmation.
            Menu.defaultPopup = null;

            Editor.SaveScenario();
            // Waits for the requests the save sends before reading what was stored.
            RequestsUpToAReload();

            Assert.Contains(Kit.Pump, Stored("scenarioCreationData", Draft)["scenarioContent"]["interactables"].Select(i => (string)i["interactableIdentifier"]));
        }
    }
}
