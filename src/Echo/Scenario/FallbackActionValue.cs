namespace Echo.Scenario
{
  /// <summary>
  /// Fallback-action change; its field name is always "currentValue" and its type is always
  /// FALLBACK_ACTION.
  /// </summary>
  public struct FallbackActionValue : IParameterValue<FallbackActionData>
  {
    public string fieldName { get; private set; }
    public FallbackActionData value { get; private set; }
    public ChangeType type { get; private set; }
    public int ownerActorNumber { get; private set; }

    public static FallbackActionValue Current(
      FallbackActionData value,
      int ownerActorNumber)
    => new()
    {
      fieldName = "currentValue",
      value = value,
      type = ChangeType.FALLBACK_ACTION,
      ownerActorNumber = ownerActorNumber,
    };
  }
}
