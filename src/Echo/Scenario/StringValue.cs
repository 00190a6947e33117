using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
  /// <summary>
  /// Text change record: the field name says whether it targets the default or the current value.
  /// </summary>
  public struct StringValue : IParameterValue<string>
  {
    public string fieldName { get; private set; }
    public string value { get; private set; }
    public ChangeType type { get; private set; }
    public int ownerActorNumber { get; private set; }

    /// <summary>
    /// Default records are always tagged as initialization values and owned by actor 1.
    /// </summary>
    public static StringValue Default(string value)
    => new()
    {
      fieldName = "defaultValue",
      value = value,
      type = ChangeType.INITIALIZATION_VALUE,
      ownerActorNumber = 1,
    };

    public static StringValue Current(
      string value,
      ChangeType type,
      int ownerActorNumber = 1)
    => new()
    {
      fieldName = "currentValue",
      value = value,
      type = type,
      ownerActorNumber = ownerActorNumber,
    };

    /// <summary>
    /// Shorthand for a current value tagged USER_VALUE.
    /// </summary>
    public static StringValue User(
      string value,
      int ownerActorNumber)
    => new()
    {
      fieldName = "currentValue",
      value = value,
      type = ChangeType.USER_VALUE,
      ownerActorNumber = ownerActorNumber,
    };
  }
}
