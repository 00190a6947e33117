using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
  /// <summary>
  /// True/false change record; Default always uses actor 1 and the initialization type.
  /// </summary>
  public struct BooleanValue : IParameterValue<bool>
  {
    public string fieldName { get; private set; }
    public bool value { get; private set; }
    public ChangeType type { get; private set; }
    public int ownerActorNumber { get; private set; }

    public static BooleanValue Default(bool value)
    => new()
    {
      fieldName = "defaultValue",
      value = value,
      type = ChangeType.INITIALIZATION_VALUE,
      ownerActorNumber = 1,
    };

    public static BooleanValue Current(
      bool value,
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
