/*
 * Data types for a scenario: stored data and content with deep copy, condition content with a
 * validity check, and an action type that runs parameter changes over time. ScenarioData holds
 * identifiers, a publish flag and a ScenarioContent. The content holds meta data, a player count,
 * interactables and relations. DeepCopy on ScenarioData goes down through the content into each
 * interactable and relation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Echo.Scenario
{
    public struct ConditionContent
    {
        public string interactableTitle;
        public string interactableIdentifier;
        public string parameterTitle;
        public string comparison;
        public Newtonsoft.Json.Linq.JValue fieldValue;
        
        /// <summary>
        /// Every string must be non-empty and fieldValue non-null. Any one missing makes the
        /// condition invalid.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(interactableTitle))
            {
                return false;
            }
            if (string.IsNullOrEmpty(interactableIdentifier))
            {
                return false;
            }
            if (string.IsNullOrEmpty(parameterTitle))
            {
                return false;
            }
            if (string.IsNullOrEmpty(comparison))
            {
                return false;
            }
            if (fieldValue == null)
            {
                return false;
            }

            return true;
        }
    }
    
    /// <summary>
    /// Same timing rules as ConditionAction. With delay 1.5 it stays delayed until currentDelayTime
    /// reaches 1.5. IsCanceled stays false as inherited from the base.
    /// </summary>
    public class ScenarioAction : ParameterAction
    {
        public ScenarioActionData data;
        public float currentDelayTime;
        
        public override bool IsFinished => currentActionTime >= data.duration;
        public override bool IsDelayed => currentDelayTime < data.delay;
        
        public override string ToString()
        {
            return string.Format("time:{0}, IsFinished:{1}", currentActionTime, IsFinished);
        }
    }
    
    [Serializable]
    public struct ScenarioData
    {
        /// <summary>
        /// Builds a new value on each access. Only the description, intro text, spectator location
        /// and players = 1 are set. The identifiers, lastUpdated, published, interactables and
        /// relations keep their defaults: null for references, false for published.
        /// </summary>
        public static ScenarioData Default => new ScenarioData
        {
            scenarioContent = new ScenarioContent
            {
                meta = new ScenarioMetaData
                {
                    description = "Dit is een tekstvlak voor de omschrijving van het scenario.",
                    introText = "Je staat op het punt om een scenario te beleven!",
                    spectatorLocation = "0.7,1.8,-0.8,270",
                },
                players = 1
            },
        };
        
        public string scenarioIdentifier;
        public string modelIdentifier;
        public string lastUpdated;

        public bool published;
        
        public ScenarioContent scenarioContent;
        
        /// <summary>
        /// The content is copied through ScenarioContent.DeepCopy, so the same non-null requirement
        /// applies to its collections.
        /// </summary>
        public ScenarioData DeepCopy()
        {
            return new ScenarioData
            {
                scenarioIdentifier = scenarioIdentifier,
                modelIdentifier = modelIdentifier,
                lastUpdated = lastUpdated,
                published = published,
                scenarioContent = scenarioContent.DeepCopy()
            };
        }            
    }

    [Serializable]
    public struct ScenarioContent
    {
        public ScenarioMetaData meta;
        public int players;
        public List<InteractableData> interactables;
        public RelationData[] relations;
        
        /// <summary>
        /// Builds new collections holding a DeepCopy of each interactable and relation. Select
        /// throws on a null source, so both collections must be set. meta is assigned as is.
        /// </summary>
        public ScenarioContent DeepCopy()
        {
            return new ScenarioContent()
            {
                meta = meta,
                players = players,
                interactables = interactables.Select(interactable => interactable.DeepCopy()).ToList(),
                relations = relations.Select(relation => relation.DeepCopy()).ToArray()
            };
        }
    }
    
    /// <summary>
    /// Start and end JSON values for one interactable parameter, with duration, delay and speed.
    /// </summary>
    public struct ScenarioActionData
    {
        public string interactableIdentifier;
        public string parameterTitle;
        public Newtonsoft.Json.Linq.JValue startValue;
        public Newtonsoft.Json.Linq.JValue endValue;
        public float duration;
        public float delay;
        public float speed;

        /// <summary>
        /// startValue and endValue use explicit JValue casts. A missing key gives null, and a token
        /// that is not a JValue, such as an object or array, throws InvalidCastException. The three
        /// numbers are read through ValueOrDefault.
        /// </summary>
        public static ScenarioActionData CreateFromInteractable(InteractableData interactableData, ParameterData parameter, Newtonsoft.Json.Linq.JObject fields)
        {
            return new ScenarioActionData
            {
                interactableIdentifier = interactableData.interactableIdentifier,
                parameterTitle = parameter.title,
                startValue = (Newtonsoft.Json.Linq.JValue)fields["startValue"],
                endValue = (Newtonsoft.Json.Linq.JValue)fields["endValue"],
                duration = fields.ValueOrDefault<float>("duration"),
                delay = fields.ValueOrDefault<float>("delay"),
                speed = fields.ValueOrDefault<float>("speed")
            };
        }
    }
}
