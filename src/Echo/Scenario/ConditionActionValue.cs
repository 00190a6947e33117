namespace Echo.Scenario
{
  /// <summary>
  /// Condition-action change; its field name is always "currentValue" and its type is chosen by the
  /// caller.
  /// </summary>
  public struct ConditionActionValue : IParameterValue<ConditionActionData>
  {
    public string fieldName { get; private set; }
    public ConditionActionData value { get; private set; }
    public ChangeType type { get; private set; }
    public int ownerActorNumber { get; private set; }

    public static ConditionActionValue Current(
      ConditionActionData value,
      ChangeType type,
      int ownerActorNumber)
    => new()
    {
      fieldName = "currentValue",
      value = value,
      type = type,
      ownerActorNumber = ownerActorNumber,
    };
  }
}
