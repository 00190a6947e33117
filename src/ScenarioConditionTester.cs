/*
 * Evaluates a fixed set of JSON condition trees against scene interactables and logs each result,
 * run from the component's context menu. Test first logs every entry of _conditionData, then
 * converts the serialized components to InteractableInstance values once. It then passes each
 * RelationData with that shared list to RelationUtility.EvaluateCondition and logs the boolean.
 * Leaf conditions come from ConditionContent, naming an interactable identifier, a parameter
 * title, a comparison keyword and a value. Groups are objects holding a "conditional" keyword and
 * a nested "conditions" array.
 */
using System.Collections.Generic;
using System.Linq;
using Echo.Scenario;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class ScenarioConditionTester : MonoBehaviour {
    /// <summary>
    /// Assigned in the Inspector; each Test call rebuilds the instance list from these components,
    /// so edits take effect on the next run.
    /// </summary>
    [SerializeField] List<InteractableComponent> _components;
    
    /// <summary>
    /// A single leaf with no surrounding group: conditions holds a bare array with one equality
    /// check against 3.
    /// </summary>
    readonly RelationData _singleValueEquals = new RelationData {
        conditions = new JArray {
            JObject.FromObject(new ConditionContent {
                interactableIdentifier = "064f2d8ba3a39874ab7dfdd4a14f6208",
                parameterTitle = "Parameter (1)",
                comparison = "equals",
                fieldValue = new JValue(3)
            }),
        }
    };
    /// <summary>
    /// Same single-leaf shape as the field above, using "less_than" 5; with a parameter value of 3,
    /// arithmetically 3 &lt; 5.
    /// </summary>
    readonly RelationData _singleValueSmallerThen = new RelationData {
        conditions = new JArray {
            JObject.FromObject(new ConditionContent {
                interactableIdentifier = "064f2d8ba3a39874ab7dfdd4a14f6208",
                parameterTitle = "Parameter (1)",
                comparison = "less_than",
                fieldValue = new JValue(5)
            }),
        }
    };
    /// <summary>
    /// Single leaf using "greater_than" 1; a value of 3 also satisfies this arithmetically.
    /// </summary>
    readonly RelationData _singleValueGreaterThen = new RelationData {
        conditions = new JArray {
            JObject.FromObject(new ConditionContent {
                interactableIdentifier = "064f2d8ba3a39874ab7dfdd4a14f6208",
                parameterTitle = "Parameter (1)",
                comparison = "greater_than",
                fieldValue = new JValue(1)
            }),
        }
    };
    /// <summary>
    /// Single leaf using "not_equals" 4, so a value of 3 arithmetically meets all four of these
    /// single-leaf comparisons.
    /// </summary>
    readonly RelationData _singleValueNotEquals = new RelationData {
        conditions = new JArray {
            JObject.FromObject(new ConditionContent {
                interactableIdentifier = "064f2d8ba3a39874ab7dfdd4a14f6208",
                parameterTitle = "Parameter (1)",
                comparison = "not_equals",
                fieldValue = new JValue(4)
            }),
        }
    };

    /// <summary>
    /// Cases evaluated by Test in array order, each a differently shaped tree built from leaves on
    /// interactables "1" and "2".
    /// </summary>
    readonly RelationData[] _conditionData = {
        new RelationData {
            // The first case gives conditions as a bare array with no "conditional" key. The next
            // case wraps the same two leaves in an explicit "and" group, so both shapes reach
            // EvaluateCondition with the same range (above 0 and below 5, e.g. 3).
            conditions = new JArray{
                JObject.FromObject(new ConditionContent { interactableIdentifier = "1", parameterTitle = "parameter1", comparison = "less_than", fieldValue = new JValue(5) }),
                JObject.FromObject(new ConditionContent { interactableIdentifier = "1", parameterTitle = "parameter1", comparison = "greater_than", fieldValue = new JValue(0) }),
            },
        },
        new RelationData {
            conditions = new JObject{
                ["conditional"] = "and",
                ["conditions"] = new JArray{
                    JObject.FromObject(new ConditionContent { interactableIdentifier = "1", parameterTitle = "parameter1", comparison = "less_than", fieldValue = new JValue(5) }),
                    JObject.FromObject(new ConditionContent { interactableIdentifier = "1", parameterTitle = "parameter1", comparison = "greater_than", fieldValue = new JValue(0) }),
                }
            },
        },
        new RelationData {
            conditions = new JObject{
                ["conditional"] = "and",
                ["conditions"] = new JArray{
                    JObject.FromObject(new ConditionContent { interactableIdentifier = "1", parameterTitle = "parameter1", comparison = "equals", fieldValue = new JValue(3)}),
                }
            },
        },
        new RelationData {
            conditions = new JObject{
                ["conditional"] = "or",
                ["conditions"] = new JArray{
                    JObject.FromObject(new ConditionContent { interactableIdentifier = "1", parameterTitle = "parameter1", comparison = "equals", fieldValue = new JValue(3)}),
                    JObject.FromObject(new ConditionContent { interactableIdentifier = "1", parameterTitle = "parameter1", comparison = "equals", fieldValue = new JValue(0)}),
                }
            },
        },
        new RelationData {
            conditions = new JObject{
                ["conditional"] = "and",
                ["conditions"] = new JArray{
                    new JObject {
                        // A group nested inside a group, with the same leaf repeated, so the tree
                        // has two levels and a duplicate condition.
                        ["conditional"] = "and",
                        ["conditions"] = new JArray {
                            JObject.FromObject(new ConditionContent { interactableIdentifier = "1", parameterTitle = "parameter1", comparison = "equals", fieldValue = new JValue(3)}),
                            JObject.FromObject(new ConditionContent { interactableIdentifier = "1", parameterTitle = "parameter1", comparison = "equals", fieldValue = new JValue(3)}),
                        }
                    }
                }
            },
        },
        new RelationData {
            conditions = new JObject{
                ["conditional"] = "and",
                ["conditions"] = new JArray{
                    JObject.FromObject(new ConditionContent { interactableIdentifier = "2", parameterTitle = "parameter2", comparison = "equals", fieldValue = new JValue(true)}),
                }
            },
        },
        new RelationData {
            conditions = new JObject{
                ["conditional"] = "and",
                ["conditions"] = new JArray{
                    new JObject {
                        // A nested "and" group sits beside a leaf on interactable "2" that
                        // compares against boolean true, so one tree mixes numeric and boolean
                        // comparisons across two interactables.
                        ["conditional"] = "and",
                        ["conditions"] = new JArray {
                            JObject.FromObject(new ConditionContent { interactableIdentifier = "1", parameterTitle = "parameter1", comparison = "equals", fieldValue = new JValue(3)}),
                            JObject.FromObject(new ConditionContent { interactableIdentifier = "1", parameterTitle = "parameter1", comparison = "equals", fieldValue = new JValue(3)}),
                        }
                    },
                    JObject.FromObject(new ConditionContent { interactableIdentifier = "2", parameterTitle = "parameter2", comparison = "equals", fieldValue = new JValue(true)}),
                }
            },
        },
    };
    
    /// <summary>
    /// Exposes Test in the component's Inspector context menu, so it can be run without a play-mode
    /// caller.
    /// </summary>
    [ContextMenu("Test")]
    public void Test() {
        // Logs all cases as indented JSON up front, so each tree's shape can be compared with the
        // per-case results logged below.
        Debug.Log(JsonConvert.SerializeObject(_conditionData, Formatting.Indented));
        
        
        // Built once before the loop, so every case is evaluated against the same instance list.
        var instances = _components.Select(InteractableInstance.FromComponent).ToList();
        
        foreach (RelationData relationData in _conditionData) {
            // Interpolating the JToken prints its JSON text, which labels each result with the
            // tree it came from.
            Debug.Log($"Testing condition: {relationData.conditions}");
            bool result = RelationUtility.EvaluateCondition(relationData, instances);
            Debug.Log($"result: {result}");
        }
    }
}
