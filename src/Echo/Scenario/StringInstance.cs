using Echo.Shared;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
  /// <summary>
  /// Text parameter whose duplicate handling can be set per instance in the inspector.
  /// </summary>
  [System.Serializable]
  public class StringInstance : ParameterInstance
  {
    /// <summary>
    /// Reports the inspector setting so callers can tell whether repeating the same value counts as
    /// a change.
    /// </summary>
    public override bool AcceptsDuplicateValueAssignment => _allowDuplicateValueAssignment;

    [Header("Create Values")]
    public string defaultValue;
    [Header("Explore Values")]
    public string currentValue;
    [Header("Settings")]
    [SerializeField]
    [Tooltip("Whether the instance can be assigned the same value multiple times.")]
    bool _allowDuplicateValueAssignment = false;

    /// <summary>
    /// With duplicates disabled, an equal value returns early and neither requests a state change
    /// nor signals.
    /// </summary>
    public void SetValue(StringValue value, bool signalChange)
    {
      if (!_allowDuplicateValueAssignment && value.value == currentValue)
      {
        return;
      }

      currentValue = value.value;
      // The state change is requested before signalling, and happens even when signalChange is
      // false.
      RequestStateChange();

      if (signalChange)
      {
        SignalChange(value);
      }
    }

    public override void InitializeDefaultValuesForGuide(ParameterData data, ScenarioLoadContext context)
    {
      base.InitializeDefaultValuesForGuide(data, context);

      defaultValue = ParameterUtility.GetFieldValue<string>(data, DEFAULT_VALUE_FIELD_NAME);

      // Let potential visuals know the data
      SignalChange(StringValue.Default(defaultValue));

      // Initialize the current to the default
      SetValue(StringValue.Current(defaultValue, ChangeType.INITIALIZATION_VALUE, 1), true);
    }

    public override void InitializeScenarioValuesForGuide(ScenarioActionData data)
    {
      base.InitializeScenarioValuesForGuide(data);

      string startValue = ParameterUtility.GetStartValue<string>(data);
      // The start value becomes the new default, so a later reset to default returns to it.
      defaultValue = startValue;

      var newValue = StringValue.Current(startValue, ChangeType.INITIALIZATION_VALUE, 1);
      SetValue(newValue, true);
    }

    public override void OnScenarioStartForGuide(ScenarioActionData data)
    {
      base.OnScenarioStartForGuide(data);

      var value = StringValue.Current(currentValue, ChangeType.SCENARIO_VALUE, 1);
      SignalChange(value);
    }

    protected override void OnScenarioStarting(ScenarioAction action)
    {
      base.OnScenarioStarting(action);

      var ending = ParameterUtility.GetEndValue<string>(action.data);
      // The scenario's end value replaces the default before being applied as the current value.
      defaultValue = ending;

      var value = StringValue.Current(ending, ChangeType.SCENARIO_VALUE, 1);
      SetValue(value, true);
    }

    protected override void OnUpdateFromCondition(ConditionAction action)
    {
      base.OnUpdateFromCondition(action);

      string ending = ParameterUtility.GetNewEndValue<string>(action.data);
      // A local condition is tagged LOCAL_CONDITION_VALUE; any other condition is tagged
      // CONDITION_VALUE.
      var type = action.isLocal ? ChangeType.LOCAL_CONDITION_VALUE : ChangeType.CONDITION_VALUE;

      StringValue newValue = StringValue.Current(ending, type, action.ownerActorNumber);
      SetValue(newValue, true);
    }

    public override void OnValueUpdateReceivedForGuide(ChangeInfo change)
    {
      base.OnValueUpdateReceivedForGuide(change);

      if (!JValueUtility.TryGetValue(change.value, out string value))
      {
        Debug.LogWarning("Failed to get new value for " + title + " on value update received.");
        return;
      }

      var newValue = StringValue.Current(value, change.changeType, change.ownerActorNumber);
      SetValue(newValue, true);
    }

    public override void OnValueUpdateReceivedForExplore(ChangeInfo change)
    {
      base.OnValueUpdateReceivedForExplore(change);

      if (!JValueUtility.TryGetValue(change.value, out string value))
      {
        Debug.LogWarning("Failed to get new value for " + title + " on value update received.");
        return;
      }

      switch (change.fieldName)
      {
        case DEFAULT_VALUE_FIELD_NAME:
          defaultValue = value;
          break;
        case CURRENT_VALUE_FIELD_NAME:
          var newValue = StringValue.Current(value, change.changeType, change.ownerActorNumber);
          // Explore side applies the update without signalling, so a received value is not sent
          // back out.
          SetValue(newValue, false);
          break;
      }
    }

    public override void AddFieldsToJson(JObject json)
    {
      base.AddFieldsToJson(json);

      json[DEFAULT_VALUE_FIELD_NAME] = defaultValue;
      json[DATA_TYPE_FIELD_NAME] = (int)ParameterDataType.STRING;
    }

    protected override void OnUpdateDefaultBehaviourForGuide(JValue newValue)
    {
      base.OnUpdateDefaultBehaviourForGuide(newValue);

      if (!JValueUtility.TryGetValue(newValue, out string value))
      {
        Debug.LogError("Failed to get new value for " + title + " on default behaviour update.");
        return;
      }

      defaultValue = value;
    }

    protected override void OnUpdateFromResetToDefaultValue(FallbackAction action)
    {
      base.OnUpdateFromResetToDefaultValue(action);

      string endValue = ParameterUtility.GetNewEndValue<string>(action.data);
      var newValue = StringValue.Current(endValue, ChangeType.SCENARIO_VALUE, action.ownerActorNumber);

      SetValue(newValue, true);
    }

    public override void LoadValue(JValue value, ChangeType type)
    {
      base.LoadValue(value, type);

      // The local currentValue shadows the field; the field is only set inside SetValue.
      if (!JValueUtility.TryGetValue(value, out string currentValue))
      {
        Debug.LogError("Failed to load new local value for " + title + ".");
        return;
      }

      // Loaded values are owned by the controlling actor, not the actor that sent them.
      var newValue = StringValue.Current(currentValue, type, ControllerActorNumber);
      SetValue(newValue, true);
    }

    protected override void OnResetFromConstraint(JValue previousValue)
    {
      base.OnResetFromConstraint(previousValue);

      if (!JValueUtility.TryGetValue(previousValue, out string value))
      {
        Debug.LogError("Failed to get previous value for " + title + " on reset from constraint.");
        return;
      }

      var newValue = StringValue.Current(value, ChangeType.USER_VALUE, ControllerActorNumber);
      // Restores the value held before the constraint, tagged as a user value, without signalling
      // it.
      SetValue(newValue, false);
    }

    public override JValue GetCurrentJValue()
      => new(currentValue);

    public override JValue GetCreateJValue(string fieldName)
    {
      if (fieldName == DEFAULT_VALUE_FIELD_NAME)
      {
        return new JValue(defaultValue);
      }

      return null;
    }

    public override ParameterInstance Clone()
    {
      // The duplicate-assignment setting is copied too, so a clone filters repeats the same way.
      var clone = new StringInstance()
      {
        title = title,
        defaultValue = defaultValue,
        currentValue = currentValue,
        _allowDuplicateValueAssignment = _allowDuplicateValueAssignment
      };
      return clone;
    }
  }
}
