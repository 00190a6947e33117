/*
 * Plain serializable records for authoring a scenario: interactables with node positions and
 * parameter settings, spiders with node positions, and relations that link a parent and a child
 * identifier through numbered connectors. Each record has a DeepCopy that rebuilds its lists item
 * by item, so a copy can be edited without touching the source. ScenarioCreationData adds helpers
 * to start from empty lists or to reuse another scenario's content under a new identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Echo.Scenario
{
    [Serializable]
    public struct ParameterCreationData
    {
        public string title;
        /// <summary>
        /// Stored as an int; CreateDefault fills it from ParameterProgressType.
        /// </summary>
        public int progressType;
        public ParameterWildcardConfiguration wildcardConfiguration;
        
        public ParameterCreationData DeepCopy()
        {
            return new ParameterCreationData()
            {
                title = title,
                progressType = progressType,
                wildcardConfiguration = wildcardConfiguration,
            };
        }
    }
    
    [Serializable]
    public struct ScenarioCreationData
    {
        public string scenarioIdentifier;
        public ScenarioCreationContent scenarioContent;

        /// <summary>
        /// Only the identifier is checked; the content may still be empty or have null lists.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(scenarioIdentifier);
        }

        public ScenarioCreationData DeepCopy()
        {
            return new ScenarioCreationData()
            {
                scenarioIdentifier = scenarioIdentifier,
                scenarioContent = scenarioContent.DeepCopy(),
            };
        }
        
        public static ScenarioCreationData CreateEmpty(string scenarioIdentifier)
        {
            // The lists are created empty rather than null, so callers can add to them and
            // DeepCopy can run on the result.
            return new ScenarioCreationData()
            {
                scenarioIdentifier = scenarioIdentifier,
                scenarioContent = new ScenarioCreationContent()
                {
                    relations = new List<RelationCreationData>(),
                    spiders = new List<SpiderCreationData>(),
                    interactables = new List<InteractableCreationData>(),
                }
            };
        }

        /// <summary>
        /// The three outer lists are new, so adding or removing items leaves data untouched. The
        /// struct items are copied field by field, though, so each interactable's parameters list
        /// is still the same list object as in data; DeepCopy gives a full copy.
        /// </summary>
        public static ScenarioCreationData FromCreationData(string scenarioIdentifier, ScenarioCreationData data)
        {
            return new ScenarioCreationData()
            {
                scenarioIdentifier = scenarioIdentifier,
                scenarioContent = new ScenarioCreationContent()
                {
                    relations = new List<RelationCreationData>(data.scenarioContent.relations),
                    spiders = new List<SpiderCreationData>(data.scenarioContent.spiders),
                    interactables = new List<InteractableCreationData>(data.scenarioContent.interactables),
                }
            };
        }
    }

    [Serializable]
    public struct ScenarioCreationContent
    {
        public List<InteractableCreationData> interactables;
        public List<SpiderCreationData> spiders;
        public List<RelationCreationData> relations;

        public ScenarioCreationContent DeepCopy()
        {
            // Each list is projected through LINQ into a new list of deep-copied items; a null
            // list throws here.
            return new ScenarioCreationContent()
            {
                interactables = interactables.Select((interactable) => interactable.DeepCopy()).ToList(),
                spiders = spiders.Select((spider) => spider.DeepCopy()).ToList(),
                relations = relations.Select((relation) => relation.DeepCopy()).ToList(),
            };
        }
    }

    [Serializable]
    public struct InteractableCreationData
    {
        public string interactableIdentifier;
        public InteractableCreationContent interactableContent;
        
        public InteractableCreationData DeepCopy()
        {
            return new InteractableCreationData()
            {
                interactableIdentifier = interactableIdentifier,
                interactableContent = interactableContent.DeepCopy(),
            };
        }
    }
    
    [Serializable]
    public struct InteractableCreationContent
    {
        public string nodePosition;
        public List<ParameterCreationData> parameters;
        
        /// <summary>
        /// The node position string is reused as is; only the parameters list is rebuilt.
        /// </summary>
        public InteractableCreationContent DeepCopy()
        {
            return new InteractableCreationContent()
            {
                nodePosition = nodePosition,
                parameters = parameters.Select((parameter) => parameter.DeepCopy()).ToList(),
            };
        }

        /// <summary>
        /// Adds one duration-based entry per parameter in the given order, with start and end set to
        /// 1. For example, three parameters give three entries.
        /// </summary>
        public static InteractableCreationContent CreateDefault(string nodePosition, List<ParameterData> parameters)
        {
            InteractableCreationContent content = new InteractableCreationContent()
            {
                nodePosition = nodePosition,
                parameters = new List<ParameterCreationData>(),
            };
            
            // Only each parameter's title is read; its fields are not used here.
            for (int i = 0; i < parameters.Count; i++)
            {
                content.parameters.Add(new ParameterCreationData()
                {
                    title = parameters[i].title,
                    progressType = (int)ParameterProgressType.DURATION_BASED,
                    wildcardConfiguration = new ParameterWildcardConfiguration()
                    {
                        startValue = 1,
                        endValue = 1,
                    },
                });
            }

            return content;
        }
    }

    [Serializable]
    public struct SpiderCreationData
    {
        public string spiderIdentifier;
        public SpiderCreationContent spiderContent;
        
        public SpiderCreationData DeepCopy()
        {
            return new SpiderCreationData()
            {
                spiderIdentifier = spiderIdentifier,
                spiderContent = spiderContent.DeepCopy(),
            };
        }
    }

    [Serializable]
    public struct SpiderCreationContent
    {
        /// <summary>
        /// A spider carries only its node position, kept as a string.
        /// </summary>
        public string nodePosition;
        
        public SpiderCreationContent DeepCopy()
        {
            return new SpiderCreationContent()
            {
                nodePosition = nodePosition,
            };
        }
    }

    [Serializable]
    public struct RelationCreationData
    {
        public string relationIdentifier;
        public string parentIdentifier;
        public string childIdentifier;
        public int parentConnector;
        public int childConnector;
        
        /// <summary>
        /// Every field is a string or an int, so this field-by-field copy is already independent of
        /// the source.
        /// </summary>
        public RelationCreationData DeepCopy()
        {
            return new RelationCreationData()
            {
                relationIdentifier = relationIdentifier,
                parentIdentifier = parentIdentifier,
                childIdentifier = childIdentifier,
                parentConnector = parentConnector,
                childConnector = childConnector,
            };
        }
    }
}
