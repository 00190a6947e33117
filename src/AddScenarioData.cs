using System;
using Echo.Shared.Api;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Fields for a new scenario built from a model and a template.
/// </summary>
[Serializable]
public struct AddScenarioData
{
    public string modelIdentifier;
    public string templateIdentifier;
    public string scenarioTitle;
    public string scenarioDescription;
}
