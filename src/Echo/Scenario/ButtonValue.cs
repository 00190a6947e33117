using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
  public struct ButtonValue : IParameterValue<string>
  {
    public string fieldName { get; private set; }
    public string value { get; private set; }
    public ChangeType type { get; private set; }
    public int ownerActorNumber { get; private set; }
    /// <summary>
    /// Only User records set this true; Default and Current never allow the change to be cancelled.
    /// </summary>
    public bool canCancelValueChange;

    public static ButtonValue Default(string value)
    => new()
    {
      fieldName = "defaultValue",
      value = value,
      type = ChangeType.INITIALIZATION_VALUE,
      ownerActorNumber = 1,
      canCancelValueChange = false,
    };

    public static ButtonValue Current(
      string value,
      ChangeType type,
      int ownerActorNumber)
    => new()
    {
      fieldName = "currentValue",
      value = value,
      type = type,
      ownerActorNumber = ownerActorNumber,
      canCancelValueChange = false,
    };

    /// <summary>
    /// User changes are the only kind built as cancellable.
    /// </summary>
    public static ButtonValue User(
      string value,
      int ownerActorNumber)
    => new()
    {
      fieldName = "currentValue",
      value = value,
      type = ChangeType.USER_VALUE,
      ownerActorNumber = ownerActorNumber,
      canCancelValueChange = true,
    };
  }
}
