using Echo.Scenario;
using UnityEngine;

/// <summary>
/// Container class which stores information of an available scenario.
/// </summary>
[System.Serializable]
public class ScenarioEntry
{
    /// <summary>
    /// Identifier of the placeholder entry for choosing no template; keep it distinct from real
    /// scenario identifiers.
    /// </summary>
    public const string NO_TEMPLATE_IDENTIFIER = "[NO TEMPLATE]";
    public const string NO_TEMPLATE_TITLE = "Geen template gebruiken";
    public static ScenarioEntry EmptyTemplateEntry;

    static ScenarioEntry()
    {
        // A single shared instance is created once per app domain, so changes to its fields are
        // seen by every user of it.
        EmptyTemplateEntry = new ScenarioEntry
        {
            modelName = string.Empty,
            data = new ScenarioData
            {
                scenarioIdentifier = NO_TEMPLATE_IDENTIFIER,
                scenarioContent = new ()
                {
                    meta = new ()
                    {
                        title = NO_TEMPLATE_TITLE
                    }
                }
            },
            thumbnail = null,
            date = string.Empty
        };
    }

    public string modelName;
    public ScenarioData data;
    public Texture2D thumbnail;
    public string date;
} // End of Class ScenarioEntry
