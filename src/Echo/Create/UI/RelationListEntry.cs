using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Echo.Scenario;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// One relation row in the scenario editor. It keeps the condition and action entries on screen
    /// in step with a CreateRelationBuilder. After each add, remove or edit, it rebuilds the
    /// relation and passes it to the node editor's builder at this row's position in its relation
    /// list.
    /// </summary>
    public class RelationListEntry : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private TMP_Text _titleText;

        [Header("Condition Prefabs")]
        [SerializeField] private GameObject _conditionEntry;

        [Header("Action Prefabs")]
        [SerializeField] private GameObject _actionEntry;

        [Header("List Objects")]
        [SerializeField] private Transform _conditionsList;
        [SerializeField] private Transform _actionsList;

        /// <summary>
        /// Index 0 is the default entry found in Awake. Later entries are appended in the same
        /// order the builder receives them, so a list index is also the builder index used by
        /// UpdateCondition, RemoveCondition and UpdateConditionalOperator.
        /// </summary>
        private List<RelationConditionListEntry> _relationConditionEntries = new();
        /// <summary>
        /// Same alignment rule as the condition list. The entry at index 0 is the default action,
        /// and each list index matches the builder's action index.
        /// </summary>
        private List<RelationActionListEntry> _relationActionEntries = new();

        private LayoutElement _layoutElement;
        private float _defaultMinHeight;

        private ScenarioEditorUIManager _manager;

        private RelationConditionListEntry _defaultConditionEntry;
        private RelationActionListEntry _defaultActionEntry;

        /// <summary>
        /// Holds this relation's working data. Every change is followed by Build and
        /// UpdateRelation, so the node editor's copy never lags behind the UI.
        /// </summary>
        private readonly CreateRelationBuilder _builder = new CreateRelationBuilder();

        /// <summary>
        /// Resolved once in Initialize from the creation data given to this row.
        /// </summary>
        public InteractableData[] RelationalInteractableData { get; private set; }
        public string RelationIdentifier { get; private set; }

        /// <summary>
        /// Initialize subscribes to the default entries and calls methods on them, so Awake must
        /// have run first to find them. Awake also adds them as element 0 of each list.
        /// </summary>
        private void Awake()
        {
            _layoutElement = GetComponent<LayoutElement>();
            // Read in Awake, so the prefab's configured min height is captured before Initialize
            // first adjusts it.
            _defaultMinHeight = _layoutElement.minHeight;
            _defaultConditionEntry = GetComponentInChildren<RelationConditionListEntry>();
            _relationConditionEntries.Add(_defaultConditionEntry);
            _defaultActionEntry = GetComponentInChildren<RelationActionListEntry>();
            _relationActionEntries.Add(_defaultActionEntry);
        }

        private void Start()
        {
            // Runs after the row has been placed under its parent, so the sibling index reflects
            // its final position.
            SetRelationTitle();
        }
        public void RemoveRelation()
        {
            // Removal is handed to the relation editor, which owns the set of rows.
            _manager.RelationEditor.RemoveRelation(this);
        }

        /// <summary>
        /// Order matters here. The default entries are wired and initialized first, then filled
        /// from the stored data, and the builder is initialized from that same data last. This
        /// makes the builder start with exactly the entries the UI shows without a per-entry
        /// AddCondition or AddAction call.
        /// </summary>
        public void Initialize(ScenarioEditorUIManager manager, RelationCreationData[] creationData, RelationData relationData)
        {
            _manager = manager;
            RelationIdentifier = relationData.relationIdentifier;
            RelationalInteractableData = EchoCreate.interactables.GetInteractablesForRelation(creationData);

            _defaultConditionEntry.ContentChanged += OnConditionContentChanged;
            _defaultConditionEntry.OperatorChanged += OnConditionOperatorChanged;
            _defaultConditionEntry.Initialize(this);

            // First action entry.
            _defaultActionEntry.DataChanged += OnActionDataChanged;
            _defaultActionEntry.Initialize(this);

            InitializeFromRelationData(relationData);
        }

        /// <summary>
        /// Appends the default entries' current content to the builder and publishes the result.
        /// Builder entry 0 lines up with the default entries only if the builder held nothing
        /// before this call.
        /// </summary>
        public void AddDefaultEntryDataToBuilder()
        {
            _builder.AddCondition(_defaultConditionEntry.Content);
            _builder.AddAction(_defaultActionEntry.ActionData);
            var data = _builder.Build();
            // The position among relations in the same list is what UpdateRelation uses to pick
            // which relation to overwrite.
            int relationIndex = _manager.RelationEditor.GetNumberInSameRelationList(this);
            _manager.NodeEditor.builder.UpdateRelation(data, relationIndex);
        }

        /// <summary>
        /// A new, empty condition is appended to both the list and the builder in the same step,
        /// keeping their indices aligned, then the rebuilt relation is published.
        /// </summary>
        public void AddCondition()
        {
            var relation = CreateCondition();
            relation.ContentChanged += OnConditionContentChanged;
            relation.OperatorChanged += OnConditionOperatorChanged;
            relation.Initialize(this);
            AddListEntry(relation);
            _builder.AddCondition(relation.Content);
            var data = _builder.Build();
            int relationIndex = _manager.RelationEditor.GetNumberInSameRelationList(this);
            _manager.NodeEditor.builder.UpdateRelation(data, relationIndex);
        }

        private RelationConditionListEntry CreateCondition()
        {
            var listEntry = Instantiate(_conditionEntry, _conditionsList);
            // After Instantiate the new child is last. Moving it to childCount - 2 puts it just
            // before the child that was last before, so that child stays at the end. For example,
            // 3 children become 4, and the new one moves to index 2.
            listEntry.transform.SetSiblingIndex(_conditionsList.childCount - 2);
            return listEntry.GetComponent<RelationConditionListEntry>();
        }

        public void RemoveCondition(RelationConditionListEntry condition)
        {
            // The entry must be in the list. IndexOf returns -1 otherwise, and RemoveAt then
            // throws.
            int conditionIndex = _relationConditionEntries.IndexOf(condition);
            _relationConditionEntries.RemoveAt(conditionIndex);
            // Removing at the same index in the builder keeps the two sequences aligned after the
            // gap closes.
            _builder.RemoveCondition(conditionIndex);
            var data = _builder.Build();
            int relationIndex = _manager.RelationEditor.GetNumberInSameRelationList(this);
            _manager.NodeEditor.builder.UpdateRelation(data, relationIndex);

            // Unity destroys the object at the end of the frame, so it is still a child of
            // _conditionsList here. The height is therefore recalculated a frame later, once the
            // entry no longer counts.
            Destroy(condition.gameObject);
            _manager.RelationEditor.ScheduleTaskAfterFrame(AdjustEntryHeight);
        }

        public void AddAction()
        {
            // Mirrors AddCondition for actions: append to the list and to the builder, then
            // publish.
            var relation = CreateAction();
            relation.DataChanged += OnActionDataChanged;
            relation.Initialize(this);
            AddListEntry(relation);
            _builder.AddAction(relation.ActionData);
            var data = _builder.Build();
            int relationIndex = _manager.RelationEditor.GetNumberInSameRelationList(this);
            _manager.NodeEditor.builder.UpdateRelation(data, relationIndex);
        }

        private RelationActionListEntry CreateAction()
        {
            var listEntry = Instantiate(_actionEntry, _actionsList);
            // Same placement rule as CreateCondition: the child that was last before stays last.
            listEntry.transform.SetSiblingIndex(_actionsList.childCount - 2);
            return listEntry.GetComponent<RelationActionListEntry>();
        }

        public void RemoveAction(RelationActionListEntry action)
        {
            // Same rules as RemoveCondition. The list and builder are removed at one index, and
            // the height update is deferred past the Destroy.
            int actionIndex = _relationActionEntries.IndexOf(action);
            _relationActionEntries.RemoveAt(actionIndex);
            _builder.RemoveAction(actionIndex);
            var data = _builder.Build();
            int relationIndex = _manager.RelationEditor.GetNumberInSameRelationList(this);
            _manager.NodeEditor.builder.UpdateRelation(data, relationIndex);

            Destroy(action.gameObject);
            _manager.RelationEditor.ScheduleTaskAfterFrame(AdjustEntryHeight);
        }

        public void SetRelationTitle()
        {
            // Numbered from the sibling index plus one; a row at index 0 reads "Relatie 1".
            _titleText.text = $"Relatie {(transform.GetSiblingIndex() + 1)}";
        }

        /// <summary>
        /// The UI entries are built before the builder is initialized, and the builder reads the
        /// same data directly.
        /// </summary>
        private void InitializeFromRelationData(RelationData data)
        {
            InitializeConditionsFromRelationData(data);
            InitializeActionsFromRelationData(data);
            _builder.Initialize(data);
        }

        #region Initialize Conditions
        private void InitializeConditionsFromRelationData(RelationData data)
        {
            // Stored conditions come either as a flat array or as an object with a root operator.
            // Any other value, including null, matches no case, and the default entry is left as
            // Initialize set it.
            switch (data.conditions)
            {
                case JArray conditionsArray:
                    InitializeConditionsFromArray(conditionsArray);
                    break;
                case JObject conditionsObject:
                    InitializeConditionsFromObject(conditionsObject);
                    break;
            }
        }

        private void InitializeConditionsFromArray(JArray conditionsArray)
        {
            // An empty array leaves the default entry untouched. Element 0 fills the default entry
            // and each later element becomes a new entry. No operator toggle is set for flat
            // arrays.
            var count = conditionsArray.Count;
            if (count == 0) return;

            var defaultConditionToken = conditionsArray[0];
            var defaultContentEntry = defaultConditionToken.ToObject<ConditionContent>();
            _defaultConditionEntry.InitializeFromContent(defaultContentEntry);

            // Initialize from other conditions.
            for (int i = 1; i < count; i++)
            {
                var token = conditionsArray[i];
                var content = token.ToObject<ConditionContent>();
                AddConditionFromContent(content);
            }
        }

        /// <summary>
        /// Expected shape is an object with "conditional" and "conditions" keys. Element 0 of
        /// "conditions" is either a plain condition or a nested group with its own "conditional"
        /// and "conditions". The casts throw if those values are not an array or object.
        /// </summary>
        private void InitializeConditionsFromObject(JObject conditionsObject)
        {
            // The default conditional entry will be separate from the conditions because this one has the conditional value bound to the entire recipe.
            var defaultConditionalValue = conditionsObject["conditional"].Value<string>().ToConditionalOperator();

            var conditions = (JArray)conditionsObject["conditions"];
            var defaultEntry = (JObject)conditions[0];
            if (defaultEntry.TryGetValue("conditional", out var nestedConditionalValue) == false)
            {
                // the default entry has to be separately initialized because of how the objects look in the recipe file.
                var content = defaultEntry.ToObject<ConditionContent>();
                _defaultConditionEntry.InitializeFromContent(content);
                InitializeConditionsFromDefaultObject(conditions, defaultConditionalValue);
                return;
            }
            // Nested first group: its first inner condition fills the default entry. Its remaining
            // inner conditions, then the remaining root elements, are added after it.
            var nestedConditionalOperator = nestedConditionalValue.Value<string>().ToConditionalOperator();
            var nestedConditionsArray = (JArray)defaultEntry["conditions"];
            var nestedEntry = nestedConditionsArray[0];
            var nestedContentEntry = nestedEntry.ToObject<ConditionContent>();
            _defaultConditionEntry.InitializeFromContent(nestedContentEntry);

            InitializeConditionsFromDefaultConditionalObject(conditions, nestedConditionsArray, defaultConditionalValue, nestedConditionalOperator);
        }

        /// <summary>
        /// The inner group's later entries all take the inner operator. The rest of the root array
        /// is then handled with the root operator.
        /// </summary>
        private void InitializeConditionsFromDefaultConditionalObject(JArray conditionsArray, JArray innerConditionsArray, ConditionalOperator conditionalOperator, ConditionalOperator innerConditionalOperator)
        {
            // The first inner entry is used by the default condition entry, so we start at index 1.
            for (int i = 1; i < innerConditionsArray.Count; i++)
            {
                var conditionEntry = (JObject)innerConditionsArray[i];
                var content = conditionEntry.ToObject<ConditionContent>();
                var listEntry = AddConditionFromContent(content);
                listEntry.SetConditionalOperatorToggle(innerConditionalOperator);
            }
            InitializeConditionsFromDefaultObject(conditionsArray, conditionalOperator);
        }

        // Default conditional operator can't be part of this method because, sometimes, when you enter the method, the first conditional value is used for phases, not conditions.
        // The first conditioanl value can go into the method like this method inself.
        private void InitializeConditionsFromDefaultObject(JArray conditionsArray, ConditionalOperator conditionalOperator)
        {
            // Starts at 1 because the caller already used element 0. Plain elements take the root
            // operator. For example, with root "or" and conditions [A, {conditional "and",
            // conditions [B, C]}, D], A is handled by the caller, B gets "or", C gets "and", and D
            // gets "or".
            for (int i = 1; i < conditionsArray.Count; i++)
            {
                var condition = (JObject)conditionsArray[i];
                if (condition.TryGetValue("conditional", out var conditionalToken))
                {
                    var newConditionalOperator = conditionalToken.Value<string>().ToConditionalOperator();
                    var innerConditionsArray = (JArray)condition["conditions"];
                    for (int j = 0; j < innerConditionsArray.Count; j++)
                    {
                        var innerConditionEntry = (JObject)innerConditionsArray[j];
                        var content = innerConditionEntry.ToObject<ConditionContent>();
                        var listEntry = AddConditionFromContent(content);
                        // The first inner entry of each nested group takes the root operator that
                        // joins the group to what comes before it; every later inner entry uses the
                        // group's own operator.
                        var currentConditionalOperator = j == 0 ? conditionalOperator : newConditionalOperator;
                        listEntry.SetConditionalOperatorToggle(currentConditionalOperator);
                    }
                }
                else
                {
                    var content = condition.ToObject<ConditionContent>();
                    var listEntry = AddConditionFromContent(content);
                    listEntry.SetConditionalOperatorToggle(conditionalOperator);
                }
            }
        }
        #endregion

        #region initialize actions
        /// <summary>
        /// An empty action list leaves the default action entry as Initialize set it. Element 0
        /// fills it, and each later element is added as a new entry.
        /// </summary>
        private void InitializeActionsFromRelationData(RelationData data)
        {
            var actions = data.actions;
            int count = actions.Count;
            if (count == 0) return;

            var defaultActionData = actions[0];
            _defaultActionEntry.InitializeFromActionData(defaultActionData);

            // Initialize from other action.
            for (int i = 1; i < count; i++)
            {
                var action = actions[i];
                AddActionFromActionData(action);
            }
        }
        #endregion

        /// <summary>
        /// Does not touch the builder, because it is used only while loading and the builder is
        /// initialized from the same data afterwards. It returns the entry so callers can set its
        /// operator toggle.
        /// </summary>
        private RelationConditionListEntry AddConditionFromContent(ConditionContent content)
        {
            var relation = CreateCondition();
            relation.ContentChanged += OnConditionContentChanged;
            relation.OperatorChanged += OnConditionOperatorChanged;
            relation.Initialize(this);
            relation.InitializeFromContent(content);
            AddListEntry(relation);
            return relation;
        }

        /// <summary>
        /// Load-time counterpart of AddAction. It also leaves the builder alone.
        /// </summary>
        private void AddActionFromActionData(ConditionActionData actionData)
        {
            var action = CreateAction();
            action.DataChanged += OnActionDataChanged;
            action.Initialize(this);
            action.InitializeFromActionData(actionData);
            AddListEntry(action);
        }

        /// <summary>
        /// Appends, then resizes at once, since the new child already exists. This differs from
        /// removal, which must wait a frame.
        /// </summary>
        private void AddListEntry(RelationConditionListEntry entry)
        {
            _relationConditionEntries.Add(entry);
            AdjustEntryHeight();
        }

        private void AddListEntry(RelationActionListEntry entry)
        {
            _relationActionEntries.Add(entry);
            AdjustEntryHeight();
        }

        /// <summary>
        /// Sums the min heights of children carrying a LayoutElement in each column. It takes the
        /// taller column, keeps at least the prefab's default, then adds 64. For example,
        /// conditions 3 × 40 = 120, actions 2 × 50 = 100 and a default of 80 give max(80, 120) + 64
        /// = 184.
        /// </summary>
        private void AdjustEntryHeight()
        {
            float targetHeight = _defaultMinHeight;
            float conditionsMinHeight = 0;
            float actionsMinHeight = 0;

            foreach (RectTransform t in _conditionsList)
            {
                var layoutElement = t.GetComponent<LayoutElement>();
                if (layoutElement != null)
                {
                    conditionsMinHeight += layoutElement.minHeight;
                }
            }

            foreach (RectTransform t in _actionsList)
            {
                var layoutElement = t.GetComponent<LayoutElement>();
                if (layoutElement != null)
                {
                    actionsMinHeight += layoutElement.minHeight;
                }
            }

            float newHeight = Mathf.Max(conditionsMinHeight, actionsMinHeight);
            targetHeight = Mathf.Max(targetHeight, newHeight);

            _layoutElement.minHeight = targetHeight + 64;
        }

        #region Listeners
        /// <summary>
        /// The entry's list index picks the builder action to replace before the relation is
        /// rebuilt and published.
        /// </summary>
        private void OnActionDataChanged(RelationActionListEntry entry)
        {
            int actionIndex = _relationActionEntries.IndexOf(entry);
            ConditionActionData data = entry.ActionData;
            _builder.UpdateAction(data, actionIndex);
            var newData = _builder.Build();
            int relationIndex = _manager.RelationEditor.GetNumberInSameRelationList(this);
            _manager.NodeEditor.builder.UpdateRelation(newData, relationIndex);
        }

        /// <summary>
        /// Same lookup as the action listener. The condition's position in the list is its builder
        /// index.
        /// </summary>
        private void OnConditionContentChanged(RelationConditionListEntry entry)
        {
            int conditionIndex = _relationConditionEntries.IndexOf(entry);
            var content = entry.Content;
            _builder.UpdateCondition(content, conditionIndex);
            var newData = _builder.Build();
            int relationIndex = _manager.RelationEditor.GetNumberInSameRelationList(this);
            _manager.NodeEditor.builder.UpdateRelation(newData, relationIndex);
        }

        /// <summary>
        /// The operator is stored per condition at that condition's index, then the relation is
        /// rebuilt and published.
        /// </summary>
        private void OnConditionOperatorChanged(RelationConditionListEntry entry, ConditionalOperator conditionalOperator)
        {
            int conditionIndex = _relationConditionEntries.IndexOf(entry);
            _builder.UpdateConditionalOperator(conditionalOperator, conditionIndex);
            var newData = _builder.Build();
            int relationIndex = _manager.RelationEditor.GetNumberInSameRelationList(this);
            _manager.NodeEditor.builder.UpdateRelation(newData, relationIndex);
        }
        #endregion

        public void OnMediaBrowserExited()
        {
            // Inactive or disabled rows ignore the event.
            if (isActiveAndEnabled == false)
            {
                return;
            }

            // Forwarded to every entry, including the default ones at index 0.
            foreach (var cond in _relationConditionEntries)
            {
                cond.OnMediaBrowserExited();
            }

            foreach (var action in _relationActionEntries)
            {
                action.OnMediaBrowserExited();
            }
        }
    }
}
