using Echo.Shared;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
  /// <summary>
  /// Parameter for a physical toggle; its state is kept as a string, starting from "Off" until data
  /// overrides it.
  /// </summary>
  [System.Serializable]
  public class PhysicalToggleButtonsInstance : ParameterInstance
  {
    [Header("Create Values")]
    public string defaultValue = "Off";
    [Header("Explore Values")]
    public string currentValue;

    /// <summary>
    /// Raised with the incoming state before SetValue runs, so listeners hear it even when the
    /// state is unchanged.
    /// </summary>
    public delegate void ToggleButtonsStateManuallyChangedHandler(string newState);
    public event ToggleButtonsStateManuallyChangedHandler ManuallyChanged;

    /// <summary>
    /// Equal states are dropped here, so a repeated assignment never signals a change.
    /// </summary>
    public void SetValue(StringValue value, bool signalChange)
    {
      if (value.value == currentValue)
      {
        return;
      }

      currentValue = value.value;
      if (signalChange)
      {
        SignalChange(value);
      }
    }

    public override void InitializeDefaultValuesForGuide(ParameterData data, ScenarioLoadContext context)
    {
      base.InitializeDefaultValuesForGuide(data, context);

      defaultValue = ParameterUtility.GetFieldValue<string>(data, DEFAULT_VALUE_FIELD_NAME);

      // Assigned directly rather than through SetValue, so both signals below always fire even
      // when the value already matched.
      currentValue = defaultValue;
      // Let potential visuals know the data
      SignalChange(StringValue.Default(defaultValue));
      // The default is signalled first, then the current value, so visuals receive both fields in
      // that order.
      SignalChange(StringValue.Current(currentValue, ChangeType.INITIALIZATION_VALUE, 1));
    }

    public override void InitializeScenarioValuesForGuide(ScenarioActionData data)
    {
      base.InitializeScenarioValuesForGuide(data);

      string startValue = ParameterUtility.GetStartValue<string>(data);
      defaultValue = startValue;
      // Listeners are told the start state before it is applied, so SetValue may still skip it as
      // a duplicate.
      ManuallyChanged?.Invoke(startValue);

      var newValue = StringValue.Current(startValue, ChangeType.INITIALIZATION_VALUE, 1);
      SetValue(newValue, true);
    }

    public override void OnScenarioStartForGuide(ScenarioActionData data)
    {
      base.OnScenarioStartForGuide(data);

      var value = StringValue.Current(currentValue, ChangeType.SCENARIO_VALUE, 1);
      SignalChange(value);
    }

    protected override void OnUpdateFromCondition(ConditionAction action)
    {
      base.OnUpdateFromCondition(action);

      string ending = ParameterUtility.GetNewEndValue<string>(action.data);
      var type = action.isLocal ? ChangeType.LOCAL_CONDITION_VALUE : ChangeType.CONDITION_VALUE;
      // A local condition is tagged LOCAL_CONDITION_VALUE; any other condition is tagged
      // CONDITION_VALUE.
      ManuallyChanged?.Invoke(ending);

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

      // Guide side: the received value is applied and signalled again, unlike the Explore path
      // below.
      ManuallyChanged?.Invoke(value);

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

      // Only the default and current fields are handled; any other field name is ignored.
      switch (change.fieldName)
      {
        case DEFAULT_VALUE_FIELD_NAME:
          defaultValue = value;
          break;
        case CURRENT_VALUE_FIELD_NAME:
          ManuallyChanged?.Invoke(value);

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
        Debug.LogWarning("Failed to get new value for " + title + " on updating default behaviour.");
        return;
      }

      defaultValue = value;
    }

    protected override void OnUpdateFromResetToDefaultValue(FallbackAction action)
    {
      base.OnUpdateFromResetToDefaultValue(action);

      string value = ParameterUtility.GetNewEndValue<string>(action.data);
      ManuallyChanged?.Invoke(value);

      var newValue = StringValue.Current(value, ChangeType.SCENARIO_VALUE, action.ownerActorNumber);
      SetValue(newValue, true);
    }

    public override void LoadValue(JValue value, ChangeType type)
    {
      base.LoadValue(value, type);
      // The base call still runs before the error, so only the value itself is never loaded here.
      Debug.LogError("Loading local values is not supported for physical toggle button parameters.");
    }

    protected override void OnResetFromConstraint(JValue previousValue)
    {
      base.OnResetFromConstraint(previousValue);
      Debug.LogError("Resetting from constraint is not supported for physical toggle button parameters.");
    }

    /// <summary>
    /// Only the default field has a create value; every other field name yields null.
    /// </summary>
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

    /// <summary>
    /// The clone copies title and both values only; event subscribers are not carried over.
    /// </summary>
    public override ParameterInstance Clone()
    {
      var clone = new PhysicalToggleButtonsInstance()
      {
        title = title,
        defaultValue = defaultValue,
        currentValue = currentValue,
      };
      return clone;
    }
  }
}
