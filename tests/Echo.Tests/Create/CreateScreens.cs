using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Echo.Create.UI;
using Echo.Networking;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Echo.Tests
{
    /// <summary>
    /// Echo Create behind its licence check: create.demo logged in, the organisation's content loaded as the content screen
    /// loads it, and the Create menu as its scene holds it: the scenario browser on the start page, the scenario editor on
    /// the next (the browser's edit event opens it). Texts read as their field names.
    /// </summary>
    public abstract class CreateScreens : EngineTests
    {
        // The seed's draft (valve and display, linked by one relation) and template.
        protected const string Draft = "968101ac-d494-4fd9-a002-c2e4aa0d6eee", Template = "63bacb21-4fe7-4e44-91ae-bd74aa7d3207";

        protected readonly CreateMenuManager Menu;
        protected readonly Popup Popup;
        protected readonly ScenarioBrowserManager Browser;
        protected readonly CreateScenarioList ScenarioList;
        protected readonly ScenarioEditorUIManager Editor;
        protected readonly CreateLibraryUIManager Library;
        private readonly ConcurrentQueue<string> _requests = new ConcurrentQueue<string>();

        protected CreateScreens()
        {
            Server.Log = _requests.Enqueue;
            StartApp("create");
            AppTestUtility.LogIn("create.demo", "create-demo-1");
            LoadContent();

            Kit.Add<EventSystem>(null);
            CreateMenuPage page = Kit.Menu<CreateMenuManager, CreateMenuPage>(out Menu);
            Menu.gameObject.AddComponent<Canvas>();
            Popup = Menu.defaultPopup;
            // Its buttons close it.
            foreach (string button in new[] { "onConfirmEvent", "onCancelEvent" })
            {
                var close = new UnityEvent();
                close.AddListener(Popup.Close);
                Kit.Set(Popup, button, close);
            }

            Browser = Kit.Add<ScenarioBrowserManager>(page, active: false);
            ScenarioList = Kit.Get<CreateScenarioList>(Browser, "_scenarioList");
            BuildBrowser();
            CreateMenuPage editorPage = Kit.Add<CreateMenuPage>(Menu, "EditorPage", false);
            Kit.Get<List<CreateMenuPage>>(Menu, "_pages").Add(editorPage);
            Editor = Kit.Add<ScenarioEditorUIManager>(editorPage, active: false);
            Library = Kit.Get<CreateLibraryUIManager>(Editor, "_libraryUIManager");
            BuildEditor();
            foreach (MonoBehaviour screen in Menu.GetComponentsInChildren<MonoBehaviour>(true))
            {
                AppTestUtility.Keys(screen);
            }

            Menu.gameObject.SetActive(true);
            Engine.Tick();
        }

        /// <summary>The organisation's content loaded as the content screen loads it.</summary>
        private static void LoadContent()
        {
            ContentLoadOperation load = EchoCreate.content.DownloadContentForCreate(EchoCreate.authentication.currentUser);
            load.Localize(new LocalizedStringTable());
            load.Start();
            RunUntil(() => load.IsDone);
        }

        /// <summary>
        /// The requests the server has handled ("POST host/path -> status") once the app has loaded its content again: one sent
        /// before, as an upload, is in by then.
        /// </summary>
        protected string[] RequestsUpToAReload()
        {
            LoadContent();
            return _requests.ToArray();
        }

        /// <summary>The list with its row prefab and no padding rows; the info panel on its summary tab.</summary>
        private void BuildBrowser()
        {
            Kit.Set(ScenarioList, "fullListCount", 0);
            ScenarioList.gameObject.AddComponent<ToggleGroup>();
            Kit.Set(ScenarioList, "scenarioListEntryObject", Row());
            Kit.Scroll(Kit.Get<ScrollRect>(ScenarioList, "scenarioScrollview"));
            Browser.scenarioInfo.scenarioInteractablesList.gameObject.SetActive(false);
            Kit.Wire(Kit.Get<GameObject>(Browser.scenarioInfo, "_conceptButtons").AddComponent<ScenarioConceptButtonLayout>());
            // The filter tabs, one on at a time, each filtering the list as it turns on.
            ToggleGroup tabs = Browser.gameObject.AddComponent<ToggleGroup>();
            Tab("_conceptToggle", ScenarioList.FilterScenarioListByConcept).SetIsOnWithoutNotify(true);
            Tab("_templateToggle", ScenarioList.FilterScenarioListByTemplate);
            Tab("_liveToggle", ScenarioList.FilterScenarioListByLive);
            Toggle Tab(string field, UnityAction<bool> filter)
            {
                Toggle tab = Kit.Get<Toggle>(Browser, field);
                tab.group = tabs;
                tab.onValueChanged.AddListener(filter);
                return tab;
            }

            var edit = new UnityEvent();
            edit.AddListener(() => Menu.OpenPage(1));
            Kit.Set(Browser, "_onEditScenario", edit);
            Kit.Set(Browser, "_onAddScenario", new UnityEvent());
            Browser.gameObject.SetActive(true);
        }

        /// <summary>Node and line prefabs, a grid image, the image search joined to the library; side panels closed.</summary>
        private void BuildEditor()
        {
            Editor.gameObject.AddComponent<ToggleGroup>().allowSwitchOff = true;
            Kit.Set(Editor.RelationEditor, "_relationListEntry", Kit.RelationRow().gameObject);
            Kit.Scroll(Kit.Get<ScrollRect>(Editor.RelationEditor, "_scrollRect"));
            Editor.RelationEditor.gameObject.SetActive(false);
            Library.Information.gameObject.SetActive(false);
            Library.Browser.gameObject.SetActive(false);
            // The image search and the library refer to each other (each got one of its own).
            ImageSearch search = Kit.Get<ImageSearch>(Editor, "_imageSearch");
            Object.DestroyImmediate(Kit.Get<CreateLibraryBrowser>(search, "_libraryBrowser").gameObject);
            Object.DestroyImmediate(Kit.Get<ImageSearch>(Library.Browser, "_imageSearch").gameObject);
            Kit.Set(search, "_libraryBrowser", Library.Browser);
            Kit.Set(Library.Browser, "_imageSearch", search);
            Kit.Scroll(Kit.Get<ScrollRect>(search, "_imageSearchScrollview"));
            search.gameObject.SetActive(false);
            // The information panel's fields hand their edits to it; its relation toggle opens the relation editor.
            CreateLibraryInformation info = Library.Information;
            Kit.Get<CreateDynamicInputField>(info, "_inputStartValue").onValueEdited.AddListener(info.UpdateStartValue);
            Kit.Get<CreateDynamicInputField>(info, "_inputEndValue").onValueEdited.AddListener(info.UpdateEndValue);
            TMP_InputField progress = Kit.Get<TMP_InputField>(info, "_inputDurationOrSpeedValue");
            progress.placeholder = Kit.Add<TextMeshProUGUI>(progress);
            progress.onEndEdit.AddListener(info.UpdateDurationOrSpeed);
            Kit.Get<TMP_InputField>(info, "_inputDelayValue").onEndEdit.AddListener(info.UpdateDelayValue);
            Kit.Get<TMP_Dropdown>(info, "_dropdownProgressType").AddOptions(new List<string> { "Duur", "Snelheid" });
            Kit.Get<Toggle>(info, "_relationEditorToggle").onValueChanged.AddListener(Editor.RelationEditor.ToggleWindow);
            Editor.MediaBrowser.gameObject.AddComponent<CanvasGroup>();
            Editor.MediaBrowser.gameObject.AddComponent<ToggleGroup>();
            Editor.MediaBrowser.gameObject.SetActive(false);
            CreateNodeEditor nodes = Editor.NodeEditor;
            Kit.Get<Transform>(nodes, "_nodeGrid").gameObject.AddComponent<Image>();
            Kit.Set(nodes, "_interactableNodePrefab", Node<CreateInteractableNode>());
            Kit.Set(nodes, "_spiderNodePrefab", Node<CreateSpiderNode>());
            CreateRelationLine line = AppTestUtility.Keys(Kit.Prefab<CreateRelationLine>());
            Kit.Wire(Kit.Get<GameObject>(line, "_createdLine").AddComponent<SetColorPresetToggle>());
            Kit.Set(nodes, "_relationLinePrefab", line.gameObject);
            Editor.gameObject.SetActive(true);
        }

        /// <summary>The scenario row prefab.</summary>
        protected static GameObject Row()
        {
            ScenarioListEntry row = Kit.Prefab<ScenarioListEntry>();
            row.gameObject.AddComponent<LayoutElement>();
            return row.gameObject;
        }

        /// <summary>A node prefab with a connector on each side.</summary>
        private static GameObject Node<T>() where T : CreateNodeBase
        {
            T node = AppTestUtility.Keys(Kit.Prefab<T>());
            foreach (ConnectorSide side in new[] { ConnectorSide.TOP, ConnectorSide.BOTTOM, ConnectorSide.LEFT, ConnectorSide.RIGHT })
            {
                Kit.Set(Kit.Add<CreateRelationConnector>(node, side.ToString()), "_side", side);
            }

            return node.gameObject;
        }

        /// <summary>The browser lists the loaded content, as the menu does when the content is loaded.</summary>
        protected void ListScenarios()
        {
            Browser.InitializeScenarioList();
            Engine.Tick();
        }

        /// <summary>The rows the list shows, top down.</summary>
        protected ScenarioListEntry[] Rows()
        {
            Engine.Tick();
            Transform content = Kit.Get<ScrollRect>(ScenarioList, "scenarioScrollview").content;
            return Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).GetComponent<ScenarioListEntry>()).ToArray();
        }

        protected string[] Titles() => Rows().Select(row => AppTestUtility.Text(row, "_scenarioTitle")).ToArray();

        /// <summary>The user clicks the row of that title.</summary>
        protected void Select(string title) => Rows().First(row => AppTestUtility.Text(row, "_scenarioTitle") == title).SelectScenario(true);

        /// <summary>The user opens the draft from the browser in the editor, which places its nodes.</summary>
        protected CreateNodeEditor Edit()
        {
            ListScenarios();
            Select("Klep afstellen");
            Browser.EditScenario();
            Confirm();
            return Editor.NodeEditor;
        }

        protected static PointerEventData Pointer() => new PointerEventData(EventSystem.current);

        /// <summary>The thumbnail prefab a drag from the library carries.</summary>
        protected static GameObject Thumbnail()
        {
            GameObject thumbnail = Engine.CreatePrefab("Thumbnail");
            thumbnail.AddComponent<RectTransform>();
            thumbnail.AddComponent<CanvasGroup>();
            thumbnail.AddComponent<Image>();
            thumbnail.AddComponent<DraggableThumbnail>();
            return thumbnail;
        }

        /// <summary>The user drops a thumbnail of the entry on the grid; the node it placed.</summary>
        protected CreateNodeBase Drop(CreateDataEntry entry)
        {
            PointerEventData pointer = Pointer();
            pointer.pointerDrag = Object.Instantiate(Thumbnail(), Menu.transform);
            pointer.pointerDrag.GetComponent<DraggableThumbnail>().SetCreateDataEntry(entry);
            Editor.NodeEditor.OnDrop(pointer);
            pointer.pointerDrag.GetComponent<DraggableThumbnail>().OnEndDrag(pointer);
            Engine.Tick();
            return Kit.Get<List<CreateNodeBase>>(Editor.NodeEditor, "_nodesOnGrid").Last();
        }

        /// <summary>The user clicks the node: it is selected and the information panel shows it.</summary>
        protected static void Click(CreateNodeBase node) => Kit.Get<Toggle>(node, "_toggle").isOn = true;

        /// <summary>The user types the text into the field and presses Enter.</summary>
        protected static void Type(TMP_InputField field, string text)
        {
            field.text = "";
            field.TypeText(text);
            field.PressEnter();
        }

        /// <summary>The user confirms the popup; the routines it starts run to their end.</summary>
        protected void Confirm()
        {
            Popup.Confirm();
            RunUntil(() => !Popup.IsOpened);
            Engine.Tick();
        }

        /// <summary>The open popup's title and text ("" when closed).</summary>
        protected string Shown()
        {
            Engine.Tick();
            return Popup.IsOpened ? AppTestUtility.Text(Popup, "titleText") + ": " + AppTestUtility.Text(Popup, "popupText") : "";
        }

        /// <summary>The rows of the organisation's table as the server stores them.</summary>
        protected JObject[] StoredRows(string table) =>
            JObject.Parse(File.ReadAllText(Path.Combine(Server.DataFolder, "databases", "echo_demo.json")))[table].Children<JObject>().ToArray();

        /// <summary>The stored row under the identifier (null when none).</summary>
        protected JObject Stored(string table, string identifier) => StoredRows(table).FirstOrDefault(row => (string)row["scenarioIdentifier"] == identifier);

        protected static string Title(JObject row) => (string)row["scenarioContent"]["meta"]["title"];
    }
}
