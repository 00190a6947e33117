using Echo.Shared;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
  /// <summary>
  /// Parameter for an on-screen button whose state is kept as a string, starting at "Released".
  /// </summary>
  [System.Serializable]
  public class UIButtonInstance : ParameterInstance
  {
    [Header("Create Values")]
    public string defaultValue = "Released";
    [Header("Explore Values")]
    public string currentValue;

    public void SetValue(StringValue value, bool signalChange)
    {
      string newState = value.value;
      // Do not change state if the state is the same
      if (newState == currentValue)
      {
        return;
      }

      // Do not change state if the new state is the held state
      if (newState == "Held")
      {
        Debug.LogWarning("Trying to set the UI button parameter to the held state. This is not supported.");
        return;
      }

      currentValue = value.value;
      if (signalChange)
      {
        SignalChange(value);
      }

      // A press is signalled as "Pressed" and then falls straight back to "Released", so the next
      // press counts as a change again.
      if (newState == "Pressed")
      {
        currentValue = "Released";
      }
    }

    public override void InitializeDefaultValuesForGuide(ParameterData data, ScenarioLoadContext context)
    {
      base.InitializeDefaultValuesForGuide(data, context);

      defaultValue = ParameterUtility.GetFieldValue<string>(data, DEFAULT_VALUE_FIELD_NAME);

      // Assigned directly, bypassing the "Held" and "Pressed" rules in SetValue.
      currentValue = defaultValue;
      // Let potential visuals know the data
      SignalChange(StringValue.Default(defaultValue));
      SignalChange(StringValue.Current(currentValue, ChangeType.INITIALIZATION_VALUE, 1));
    }

    public override void InitializeScenarioValuesForGuide(ScenarioActionData data)
    {
      base.InitializeScenarioValuesForGuide(data);

      // Unlike the other parameters, the start value here leaves the default unchanged.
      string startValue = ParameterUtility.GetStartValue<string>(data);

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
        Debug.LogWarning("Failed to get new value for " + title + " on updating default behaviour.");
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
      // The base call still runs before the error, so only the value itself is never loaded here.
      Debug.LogError("Loading local values is not supported for ui button parameters.");
    }

    protected override void OnResetFromConstraint(JValue previousValue)
    {
      base.OnResetFromConstraint(previousValue);
      Debug.LogError("Resetting from constraint is not supported for ui button parameters.");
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
      var clone = new UIButtonInstance()
      {
        title = title,
        defaultValue = defaultValue,
        currentValue = currentValue,
      };
      return clone;
    }
  }
}
