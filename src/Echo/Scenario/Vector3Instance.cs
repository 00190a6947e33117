using Echo.Shared;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
  /// <summary>
  /// Position parameter that is stored as a string and eased linearly over an action's duration.
  /// </summary>
  [System.Serializable]
  public class Vector3Instance : ParameterInstance
  {
    [Header("Create Values")]
    public Vector3 defaultValue;
    [Header("Explore Values")]
    public Vector3 currentValue;

    /// <summary>
    /// Start point for condition and fallback easing; it moves to the reached value each time an
    /// action finishes.
    /// </summary>
    Vector3 _interpolationStartValue;

    /// <summary>
    /// Every call stores the parsed value and requests a state change; there is no duplicate check,
    /// unlike the string parameters.
    /// </summary>
    public void SetValue(StringValue value, bool signalChange)
    {
      currentValue = ParameterUtility.StringToVector3(value.value);
      RequestStateChange();

      if (signalChange)
      {
        SignalChange(value);
      }
    }

    public override void InitializeDefaultValuesForGuide(ParameterData data, ScenarioLoadContext context)
    {
      base.InitializeDefaultValuesForGuide(data, context);

      string defaultData = ParameterUtility.GetFieldValue<string>(data, DEFAULT_VALUE_FIELD_NAME);
      defaultValue = ParameterUtility.StringToVector3(defaultData);
      // Easing starts from the default until the first action finishes.
      _interpolationStartValue = defaultValue;

      // Let potential visuals know the data
      SignalChange(StringValue.Default(defaultData));

      // Initialize the current to the default
      SetValue(StringValue.Current(defaultData, ChangeType.INITIALIZATION_VALUE, 1), true);
    }

    public override void InitializeScenarioValuesForGuide(ScenarioActionData data)
    {
      base.InitializeScenarioValuesForGuide(data);

      string startValue = ParameterUtility.GetStartValue<string>(data);
      defaultValue = ParameterUtility.StringToVector3(startValue);
      _interpolationStartValue = defaultValue;

      var newValue = StringValue.Current(startValue, ChangeType.INITIALIZATION_VALUE, 1);
      SetValue(newValue, true);
    }

    public override void OnScenarioStartForGuide(ScenarioActionData data)
    {
      base.OnScenarioStartForGuide(data);

      var value = StringValue.Current(ParameterUtility.Vector3ToString(currentValue), ChangeType.SCENARIO_VALUE, 1);
      SignalChange(value);
    }

    protected override void OnScenarioStarting(ScenarioAction action)
    {
      base.OnScenarioStarting(action);

      var startValue = ParameterUtility.StringToVector3(ParameterUtility.GetStartValue<string>(action.data));
      var endValue = ParameterUtility.StringToVector3(ParameterUtility.GetEndValue<string>(action.data));

      Vector3 newValue;
      // A zero duration jumps straight to the end value, which also avoids dividing by zero.
      if (action.data.duration != 0)
      {
        var duration = action.data.duration;
        // Example: at 1.5 of a 3 duration, the factor is 0.5, giving the midpoint between start
        // and end.
        var interpolationFactor = action.currentActionTime / duration;
        // Vector3.Lerp clamps the factor to 0..1, so a time beyond the duration stays at the end
        // value.
        newValue = Vector3.Lerp(startValue, endValue, interpolationFactor);
      }
      else
      {
        newValue = endValue;
      }

      var value = StringValue.Current(ParameterUtility.Vector3ToString(newValue), ChangeType.INTERPOLATION_VALUE, 1);
      SetValue(value, true);
    }

    protected override void OnUpdateFromCondition(ConditionAction action)
    {
      base.OnUpdateFromCondition(action);

      var endValue = ParameterUtility.StringToVector3(ParameterUtility.GetNewEndValue<string>(action.data));

      Vector3 newValue;
      if (action.data.duration != 0)
      {
        var duration = action.data.duration;
        var interpolationFactor = action.currentActionTime / duration;
        // Eases from the last value reached rather than from a value carried by the condition.
        newValue = Vector3.Lerp(_interpolationStartValue, endValue, interpolationFactor);
      }
      else
      {
        newValue = endValue;
      }

      StringValue value = StringValue.Current(
        ParameterUtility.Vector3ToString(newValue),
        ChangeType.INTERPOLATION_VALUE,
        action.ownerActorNumber);
      SetValue(value, true);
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
          defaultValue = ParameterUtility.StringToVector3(value);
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

      json[DEFAULT_VALUE_FIELD_NAME] = ParameterUtility.Vector3ToString(defaultValue);
      // The position is saved as a string, so its data type is recorded as STRING.
      json[DATA_TYPE_FIELD_NAME] = (int)ParameterDataType.STRING;
    }

    protected override void OnUpdateDefaultBehaviourForGuide(JValue newValue)
    {
      base.OnUpdateDefaultBehaviourForGuide(newValue);

      if (!JValueUtility.TryGetValue(newValue, out string stringValue))
      {
        Debug.LogWarning("Failed to get new value for " + title + " on updating default behaviour.");
        return;
      }

      defaultValue = ParameterUtility.StringToVector3(stringValue);
    }

    protected override void OnUpdateFromResetToDefaultValue(FallbackAction action)
    {
      base.OnUpdateFromResetToDefaultValue(action);

      var endValue = ParameterUtility.StringToVector3(ParameterUtility.GetNewEndValue<string>(action.data));
      Vector3 newValue;
      if (action.data.duration != 0)
      {
        var duration = action.data.duration;
        var interpolationFactor = action.currentActionTime / duration;
        // Same easing as for conditions, starting from the last value reached.
        newValue = Vector3.Lerp(_interpolationStartValue, endValue, interpolationFactor);
      }
      else
      {
        newValue = endValue;
      }

      var value = StringValue.Current(ParameterUtility.Vector3ToString(newValue), ChangeType.INTERPOLATION_VALUE, action.ownerActorNumber);
      SetValue(value, true);
    }

    public override void LoadValue(JValue value, ChangeType type)
    {
      base.LoadValue(value, type);

      if (!JValueUtility.TryGetValue(value, out string currentValue))
      {
        Debug.LogWarning("Failed to load local value for " + title);
        return;
      }

      var newValue = StringValue.Current(currentValue, type, ControllerActorNumber);
      SetValue(newValue, true);
    }

    protected override void OnResetFromConstraint(JValue previousValue)
    {
      base.OnResetFromConstraint(previousValue);

      if (!JValueUtility.TryGetValue(previousValue, out string value))
      {
        Debug.LogWarning("Failed to get previous value for " + title + " on reset from constraint.");
        return;
      }

      var newValue = StringValue.Current(value, ChangeType.USER_VALUE, ControllerActorNumber);
      SetValue(newValue, false);
    }

    public override JValue GetCurrentJValue()
      => new(ParameterUtility.Vector3ToString(currentValue));

    public override JValue GetCreateJValue(string fieldName)
    {
      if (fieldName == DEFAULT_VALUE_FIELD_NAME)
      {
        return new JValue(ParameterUtility.Vector3ToString(defaultValue));
      }

      return null;
    }

    /// <summary>
    /// Each finishing action stores the value it reached as the start point for the next easing.
    /// </summary>
    protected override void OnScenarioActionFinished(ScenarioAction action)
    {
      base.OnScenarioActionFinished(action);
      _interpolationStartValue = currentValue;
    }

    protected override void OnConditionActionFinished(ConditionAction action)
    {
      base.OnConditionActionFinished(action);
      _interpolationStartValue = currentValue;
    }

    protected override void OnFallbackActionFinished(FallbackAction action)
    {
      base.OnFallbackActionFinished(action);
      _interpolationStartValue = currentValue;
    }

    public override ParameterInstance Clone()
    {
      // The easing start point is not copied, so a clone starts it at zero until it is initialized
      // or an action finishes.
      var clone = new Vector3Instance()
      {
        title = title,
        defaultValue = defaultValue,
        currentValue = currentValue,
      };
      return clone;
    }
  }
}
