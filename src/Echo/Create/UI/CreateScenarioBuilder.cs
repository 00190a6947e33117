using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Echo.Scenario;

namespace Echo.Create.UI
{
    /*
        Holds a reference to the scenario that currently open and any changes made to it.
    */

    public class ScenarioBuildResult
    {
        /// <summary>
        /// The runtime scenario, which the build result pairs with the editor-only layout data.
        /// </summary>
        public ScenarioData scenarioData;
        public ScenarioCreationData creationData;
    }

    /// <summary>
    /// Keeps editable copies of a scenario's interactables, relations and node layout. Every
    /// mutation marks HasChanges so the user can be offered a save.
    /// </summary>
    public class CreateScenarioBuilder
    {
        private string _scenarioIdentifier;
        private string _modelIdentifier;
        private ScenarioMetaData _metaData;
        private int _players;
        private List<InteractableData> _interactableData;
        private List<RelationData> _relationData;
        private List<InteractableCreationData> _interactableCreationData;
        private List<SpiderCreationData> _spiderCreationData;
        private List<RelationCreationData> _relationCreationData;
        
        /// <summary>
        /// Set by every add or remove. Clear resets it; the builder never resets it after Build.
        /// </summary>
        public bool HasChanges { get; private set; }

        public void Initialize(ScenarioData scenarioData, ScenarioCreationData creationData)
        {
            _scenarioIdentifier = scenarioData.scenarioIdentifier;
            _modelIdentifier = scenarioData.modelIdentifier;
            _metaData = scenarioData.scenarioContent.meta;
            // The player count is taken from the loaded scenario.
            _players = scenarioData.scenarioContent.players;
            // New lists are made so adding or removing entries here does not change the source
            // collections. The entries themselves are the same objects.
            _interactableData = new List<InteractableData>(scenarioData.scenarioContent.interactables);
            _relationData = new List<RelationData>(scenarioData.scenarioContent.relations);
            _interactableCreationData = new List<InteractableCreationData>(creationData.scenarioContent.interactables);
            _spiderCreationData = new List<SpiderCreationData>(creationData.scenarioContent.spiders);
            _relationCreationData = new List<RelationCreationData>(creationData.scenarioContent.relations);
        }

        public InteractableData GetInteractable(string interactableIdentifier)
        {
            int dataIndex = _interactableData.FindIndex(data => data.interactableIdentifier == interactableIdentifier);
            
            if (dataIndex == -1)
            {
                Debug.LogError($"Missing interactable with id {interactableIdentifier} in scenario.");
                // Callers must handle the default value that comes back when the identifier is
                // unknown.
                return default;
            }
            
            return _interactableData[dataIndex];
        }

        public ParameterProgressType GetParameterProgressType(string interactableIdentifier, string parameterTitle)
        {
            int creationDataIndex = 
                _interactableCreationData.FindIndex(data => data.interactableIdentifier == interactableIdentifier);
            
            if (creationDataIndex == -1)
            {
                Debug.LogError($"Missing interactable with id {interactableIdentifier} in scenario.");
                // DURATION_BASED is the fallback whenever the interactable or parameter is
                // missing, so the caller always gets a usable type.
                return ParameterProgressType.DURATION_BASED;
            }
            
            InteractableCreationContent content = _interactableCreationData[creationDataIndex].interactableContent;
            
            int parameterIndex = content.parameters.FindIndex(parameter => parameter.title == parameterTitle);

            if (parameterIndex == -1)
            {
                Debug.LogError($"Missing parameter {parameterTitle} in interactable with id {interactableIdentifier}.");
                return ParameterProgressType.DURATION_BASED;
            }

            // The progress type is stored as an int, so it is cast back to the enum here.
            return (ParameterProgressType)content.parameters[parameterIndex].progressType;
        }

        public ParameterWildcardConfiguration GetParameterWildcardConfiguration(string interactableIdentifier, string parameterTitle)
        {
            int creationDataIndex = 
                _interactableCreationData.FindIndex(data => data.interactableIdentifier == interactableIdentifier);
            
            if (creationDataIndex == -1)
            {
                Debug.LogError($"Missing interactable with id {interactableIdentifier} in scenario.");
                return default;
            }

            InteractableCreationContent content = _interactableCreationData[creationDataIndex].interactableContent;

            int parameterIndex = content.parameters.FindIndex(parameter => parameter.title == parameterTitle);

            if (parameterIndex == -1)
            {
                Debug.LogError($"Missing parameter {parameterTitle} in interactable with id {interactableIdentifier}.");
                return default;
            }

            return content.parameters[parameterIndex].wildcardConfiguration;
        }

        // Gets a list of all relation creation data for identifier
        public RelationCreationData[] GetRelationCreationData()
        {
            return _relationCreationData.ToArray();
        }

        public RelationCreationData[] GetRelationCreationData(string identifier)
        {
            // Returns a shared empty array instead of allocating when there are no relations.
            if (_relationCreationData.Count == 0)
                return Array.Empty<RelationCreationData>();

            List<RelationCreationData> filteredCreationData = new ();

            foreach (RelationCreationData creationData in _relationCreationData)
            {
                // This matches the identifier on either side of a link, so it returns links both
                // into and out of a node.
                if (creationData.parentIdentifier == identifier || creationData.childIdentifier == identifier)
                    filteredCreationData.Add(creationData);
            }

            return filteredCreationData.ToArray();
        }

        public RelationCreationData[] GetRelationCreationDataForParent(string parentInteractableIdentifier)
        {
            if (_relationCreationData.Count == 0)
                return Array.Empty<RelationCreationData>();

            List<RelationCreationData> filteredCreationData = new ();

            foreach (RelationCreationData creationData in _relationCreationData)
            {
                // Unlike the overload above, this matches only links where the node is the parent.
                if (creationData.parentIdentifier == parentInteractableIdentifier)
                    filteredCreationData.Add(creationData);
            }

            return filteredCreationData.ToArray();
        }

        // Gets a list of all relation data for identifier
        public RelationData[] GetRelationData()
        {
            // The copy lets callers loop over it while the builder's list is being changed.
            return _relationData.ToArray();
        }

        public RelationData[] GetRelationData(string ownerIdentifier)
        {
            List<RelationData> filteredData = new ();

            foreach (RelationData data in _relationData)
            {
                if (data.ownerIdentifier == ownerIdentifier)
                    filteredData.Add(data);
            }
            
            return filteredData.ToArray();
        }

        // Checks if this Scenario has a reference to an interactable with the provided interactableUID *NOTE* it is a little slow, don't check too often
        public bool HasInteractable(string interactableIdentifier)
        {
            // This is a linear scan over all interactables, so the cost grows with scenario size.
            foreach (InteractableData data in _interactableData)
            {
                if (data.interactableIdentifier == interactableIdentifier)
                    return true;
            }

            return false;
        }

        public bool HasInteractableCreationData(string interactableIdentifier)
        {
            foreach (InteractableCreationData data in _interactableCreationData)
            {
                if (data.interactableIdentifier == interactableIdentifier)
                    return true;
            }

            return false;
        }

        public bool HasRelationCreationData(RelationCreationData creationData)
        {
            foreach (RelationCreationData data in _relationCreationData)
            {
                // Links are unique by their parent and child pair. The reverse pair counts as a
                // different link.
                if (data.parentIdentifier == creationData.parentIdentifier
                    && data.childIdentifier == creationData.childIdentifier)
                    return true;
            }

            return false;
        }

        // Add a Interactable to this Scenario. *NOTE* it checks if the interactable doesn't already exist, so don't overdo it
        public void AddInteractable(InteractableData defaultInteractableData)
        {
            string interactableIdentifier = defaultInteractableData.interactableIdentifier;
            
            // Check if this interactable is already in the Scenario
            if (HasInteractable(interactableIdentifier))
            {
                Debug.LogError($"Tried to add interactable {defaultInteractableData.interactableContent.title} to scenario twice.");
                return;
            }

            // Create the scenario version of the interactable data
            InteractableData scenarioData = InteractableData.CreateScenarioData(defaultInteractableData);

            // Set all parameters from Default to Scenario values
            foreach (ParameterData parameter in defaultInteractableData.interactableContent.parameters)
            {
                // Each parameter is converted and added to the scenario copy. The default data
                // passed in is only read.
                ParameterData scenarioParameter = ParameterData.CreateScenarioData(parameter);
                scenarioData.interactableContent.parameters.Add(scenarioParameter);
            }

            // Add to the Scenario
            _interactableData.Add(scenarioData);
            
            // Signal that something has been changed, so the user may save
            SetHasChanges(true);
        }

        /// <summary>
        /// Remove an interactable data reference from this Scenario.
        /// NOTE: if you are looping over all interactables, do it back to front, otherwise it gets messy
        /// </summary>
        /// <param name="interactableIdentifier">Identifier of the interactable to remove</param>
        public void RemoveInteractable(string interactableIdentifier)
        {
            int dataIndex = _interactableData.FindIndex(data => data.interactableIdentifier == interactableIdentifier);
            
            if (dataIndex == -1)
            {
                Debug.LogError($"Missing interactable with id {interactableIdentifier} in scenario.");
                return;
            }
            
            // Only the interactable entry is removed. Its relations and creation data have their
            // own remove methods.
            _interactableData.RemoveAt(dataIndex);
            
            SetHasChanges(true);
        }

        public void AddInteractableCreationData(InteractableData defaultInteractableData, Vector2 anchoredPosition)
        {
            string interactableIdentifier = defaultInteractableData.interactableIdentifier;
            
            // Check if this interactable is already in the Scenario
            if (HasInteractableCreationData(interactableIdentifier))
            {
                Debug.LogError($"Tried to add interactable creation data with id {interactableIdentifier} to scenario twice.");
                return;
            }
            
            // The position is stored as a string produced by ParameterUtility, in the same form
            // the update methods use.
            string nodePositionString = ParameterUtility.Vector2ToString(anchoredPosition);

            List<ParameterData> parameters = defaultInteractableData.interactableContent.parameters;

            InteractableCreationData creationData = new ()
            {
                interactableIdentifier = interactableIdentifier,
                interactableContent = InteractableCreationContent.CreateDefault(nodePositionString, parameters)
            };
            
            _interactableCreationData.Add(creationData);
            
            // Signal that something has been changed, so the user may save
            SetHasChanges(true);
        }

        public void RemoveInteractableCreationData(string interactableIdentifier)
        {
            int dataIndex = _interactableCreationData.FindIndex(data => data.interactableIdentifier == interactableIdentifier);
            
            if (dataIndex == -1)
            {
                Debug.LogError($"Missing interactable creation data with id {interactableIdentifier} in scenario.");
                return;
            }
            
            _interactableCreationData.RemoveAt(dataIndex);

            SetHasChanges(true);
        }

        public void AddSpiderCreationData(SpiderCreateData data, Vector2 anchoredPosition)
        {
            string nodePositionString = ParameterUtility.Vector2ToString(anchoredPosition);

            SpiderCreationData creationData = new ()
            {
                spiderIdentifier = data.spiderIdentifier,
                spiderContent = new () { nodePosition = nodePositionString }
            };
            
            _spiderCreationData.Add(creationData);

            // Signal that something has been changed, so the user may save
            SetHasChanges(true);
        }

        public void RemoveSpiderCreationData(string spiderIdentifier)
        {
            int dataIndex = _spiderCreationData.FindIndex(data => data.spiderIdentifier == spiderIdentifier);

            if (dataIndex == -1)
            {
                Debug.LogError($"Missing spider creation data with id {spiderIdentifier} in scenario.");
                return;
            }

            _spiderCreationData.RemoveAt(dataIndex);

            SetHasChanges(true);
        }

        public void AddRelationCreationData(RelationCreationData creationData)
        {
            // A second link between the same parent and child is rejected with an error.
            if (HasRelationCreationData(creationData))
            {
                Debug.LogError($"Tried to add relation creation data with parent id {creationData.parentIdentifier} to scenario twice.");
                return;
            }

            _relationCreationData.Add(creationData);

            SetHasChanges(true);
        }

        public void RemoveRelationCreationData(string parentInteractableIdentifier, string childInteractableIdentifier)
        {
            int FindIndex()
            {
                for (int index = 0; index < _relationCreationData.Count; index++)
                {
                    RelationCreationData data = _relationCreationData[index];
                    
                    // Only the first match is removed; the duplicate check on add means there
                    // should be only one.
                    if (data.parentIdentifier == parentInteractableIdentifier 
                        && data.childIdentifier == childInteractableIdentifier)
                        return index;
                }
                
                return -1;
            }
            
            int dataIndex = FindIndex();
            
            if (dataIndex == -1)
            {
                Debug.LogError($"Missing relation creation data with parent id {parentInteractableIdentifier} in scenario.");
                return;
            }

            _relationCreationData.RemoveAt(dataIndex);

            SetHasChanges(true);
        }

        public void AddRelation(RelationData relationData)
        {
            // Relations are added without any duplicate check. Several entries with the same owner
            // and relation identifier can exist, and UpdateRelation tells them apart by count.
            _relationData.Add(relationData);
            
            // Signal that something has been changed, so the user may save
            SetHasChanges(true);
        }

        public void RemoveInteractableRelations(string interactableIdentifier)
        {
            // Loop in reversed order and remove all relation items that have the interactable id
            for (int index = _relationData.Count - 1; index >= 0; index--)
            {
                if (_relationData[index].IsInteractablePartOfRelation(interactableIdentifier))
                    _relationData.RemoveAt(index);
            }

            SetHasChanges(true);
        }

        public void RemoveOwnedRelations(string ownerIdentifier)
        {
            // Loop in reversed order and remove all relation items that have the same ownerIdentifier
            for (int index = _relationData.Count - 1; index >= 0; index--)
            {
                if (_relationData[index].ownerIdentifier == ownerIdentifier)
                    _relationData.RemoveAt(index);
            }

            SetHasChanges(true);
        }

        public void RemoveRelation(int index)
        {
            // The index must be valid for the current relation list, or RemoveAt throws.
            _relationData.RemoveAt(index);
            
            SetHasChanges(true);
        }

        public void UpdateStartOrEndValue<T>(InteractableData defaultInteractableData, string parameterTitle, string fieldName, T value)
        {
            string interactableIdentifier = defaultInteractableData.interactableIdentifier;
            
            int dataIndex = _interactableData.FindIndex(data => data.interactableIdentifier == interactableIdentifier);
            
            if (dataIndex == -1)
            {
                Debug.LogError($"Missing interactable {defaultInteractableData.interactableContent.title} in scenario.");
                return;
            }
            
            InteractableData interactableData = _interactableData[dataIndex];

            int parameterIndex = interactableData.interactableContent.parameters.FindIndex(parameter => parameter.title == parameterTitle);

            if (parameterIndex == -1)
            {
                Debug.LogError($"Missing parameter {parameterTitle} in interactable {defaultInteractableData.interactableContent.title}.");
                return;
            }

            // The field is set by name, so fieldName must match a field on the parameter type
            // exactly.
            ParameterUtility.SetFieldValue(interactableData.interactableContent.parameters[parameterIndex], fieldName, value);

            SetHasChanges(true);
        }

        public void UpdateDuration(InteractableData defaultInteractableData, string parameterTitle, decimal duration)
        {
            // These three wrappers fix the field name, so callers cannot mistype it.
            UpdateDecimalFieldValue(defaultInteractableData, parameterTitle, "duration", duration);
        }

        public void UpdateSpeed(InteractableData defaultInteractableData, string parameterTitle, decimal speed)
        {
            UpdateDecimalFieldValue(defaultInteractableData, parameterTitle, "speed", speed);
        }

        public void UpdateDelay(InteractableData defaultInteractableData, string parameterTitle, decimal delay)
        {
            UpdateDecimalFieldValue(defaultInteractableData, parameterTitle, "delay", delay);
        }

        public void UpdateNodePosition(CreateDataEntry data, Vector2 anchoredPosition)
        {
            // Other entry types match no case and are silently ignored.
            switch (data)
            {
                case InteractableCreateDataEntry: 
                    UpdateInteractableNodePosition(data.Identifier, anchoredPosition);
                    break;
                case SpiderCreateDataEntry: 
                    UpdateSpiderNodePosition(data.Identifier, anchoredPosition);
                    break;
            }
        }

        private void UpdateInteractableNodePosition(string interactableIdentifier, Vector2 anchoredPosition)
        {
            int dataIndex = _interactableCreationData.FindIndex(data => data.interactableIdentifier == interactableIdentifier);
            
            if (dataIndex == -1)
            {
                Debug.LogError($"Missing interactable with id {interactableIdentifier} in scenario.");
                return;
            }

            // The entry is read out, changed and written back, so the stored list item holds the
            // new position.
            InteractableCreationData creationData = _interactableCreationData[dataIndex];
            InteractableCreationContent content = creationData.interactableContent;
            content.nodePosition = ParameterUtility.Vector2ToString(anchoredPosition);
            creationData.interactableContent = content;
            _interactableCreationData[dataIndex] = creationData;

            SetHasChanges(true);
        }

        private void UpdateSpiderNodePosition(string spiderIdentifier, Vector2 anchoredPosition)
        {
            int dataIndex = _spiderCreationData.FindIndex(data => data.spiderIdentifier == spiderIdentifier);

            if (dataIndex == -1)
            {
                Debug.LogError($"Missing spider with id {spiderIdentifier} in scenario.");
                return;
            }

            // This follows the same read, change and write back pattern for spider entries.
            SpiderCreationData creationData = _spiderCreationData[dataIndex];
            SpiderCreationContent content = creationData.spiderContent;
            content.nodePosition = ParameterUtility.Vector2ToString(anchoredPosition);
            creationData.spiderContent = content;
            _spiderCreationData[dataIndex] = creationData;

            SetHasChanges(true);
        }

        public void UpdateProgressType(string interactableIdentifier, string parameterTitle, ParameterProgressType type)
        {
            int dataIndex = _interactableCreationData.FindIndex(data => data.interactableIdentifier == interactableIdentifier);
            
            if (dataIndex == -1)
            {
                Debug.LogError($"Missing interactable with id {interactableIdentifier} in scenario.");
                return;
            }
            
            InteractableCreationData creationData = _interactableCreationData[dataIndex];
            InteractableCreationContent content = creationData.interactableContent;
            
            int parameterIndex = content.parameters.FindIndex(parameter => parameter.title == parameterTitle);
            
            if (parameterIndex == -1)
            {
                Debug.LogError($"Missing parameter {parameterTitle} in interactable {interactableIdentifier}.");
                return;
            }

            ParameterCreationData parameterData = content.parameters[parameterIndex];
            // The enum is stored as its int value, matching the cast when it is read back.
            parameterData.progressType = (int)type;
            content.parameters[parameterIndex] = parameterData;
            _interactableCreationData[dataIndex] = creationData;

            SetHasChanges(true);
        }

        public void UpdateWildcardConfiguration(string interactableIdentifier, string parameterTitle, ParameterWildcardConfiguration configuration)
        {
            int dataIndex = _interactableCreationData.FindIndex(data => data.interactableIdentifier == interactableIdentifier);
            
            if (dataIndex == -1)
            {
                Debug.LogError($"Missing interactable with id {interactableIdentifier} in scenario.");
                return;
            }
            
            InteractableCreationData creationData = _interactableCreationData[dataIndex];
            InteractableCreationContent content = creationData.interactableContent;

            int parameterIndex = content.parameters.FindIndex(parameter => parameter.title == parameterTitle);
            
            if (parameterIndex == -1)
            {
                Debug.LogError($"Missing parameter {parameterTitle} in interactable {interactableIdentifier}.");
                return;
            }

            ParameterCreationData parameterData = content.parameters[parameterIndex];
            parameterData.wildcardConfiguration = configuration;
            content.parameters[parameterIndex] = parameterData;
            _interactableCreationData[dataIndex] = creationData;

            SetHasChanges(true);
        }

        /// <summary>
        /// numberInSameRelationList is 1-based among entries with the same relation and owner
        /// identifiers. 1 selects the first match, 2 the second, and 0 never matches.
        /// </summary>
        public void UpdateRelation(RelationData relation, int numberInSameRelationList)
        {
            int FindIndex()
            {
                int identifierCount = 0;
                
                for (int index = 0; index < _relationData.Count; index++)
                {
                    RelationData data = _relationData[index];
                    
                    if (data.relationIdentifier != relation.relationIdentifier
                        || data.ownerIdentifier != relation.ownerIdentifier)
                        continue;
                    
                    // The count goes up before the comparison, which is what makes the numbering
                    // start at 1.
                    identifierCount++;
                    
                    if (identifierCount == numberInSameRelationList)
                        return index;
                }

                return -1;
            }

            int dataIndex = FindIndex();
            
            if (dataIndex == -1)
            {
                Debug.LogError($"Missing relation with id {relation.relationIdentifier} at count {numberInSameRelationList} in scenario.");
                return;
            }

            // Set the new data
            _relationData[dataIndex] = relation;

            SetHasChanges(true);
        }

        // Changes the decimal field with the provided name on the given parameter of the interactable
        private void UpdateDecimalFieldValue(
            InteractableData defaultInteractableData,
            string parameterTitle,
            string fieldName,
            decimal value)
        {
            string interactableIdentifier = defaultInteractableData.interactableIdentifier;
            
            int dataIndex = _interactableData.FindIndex(data => data.interactableIdentifier == interactableIdentifier);

            if (dataIndex == -1)
            {
                Debug.LogError($"Missing interactable {defaultInteractableData.interactableContent.title} in scenario.");
                return;
            }
            
            InteractableData interactableData = _interactableData[dataIndex];

            int parameterIndex = interactableData.interactableContent.parameters.FindIndex(parameter => parameter.title == parameterTitle);

            if (parameterIndex == -1)
            {
                Debug.LogError($"Missing parameter {parameterTitle} in interactable {defaultInteractableData.interactableContent.title}.");
                return;
            }

            ParameterUtility.SetFieldValue(interactableData.interactableContent.parameters[parameterIndex], fieldName, value);

            SetHasChanges(true);
        }

        // Remove all the Scenario's data
        public void Clear()
        {
            _scenarioIdentifier = null;
            _modelIdentifier = null;
            _metaData = default;
            _players = 0;
            _interactableData = null;
            _interactableCreationData = null;
            
            SetHasChanges(false);
        }

        public void SetHasChanges(bool value)
        {
            HasChanges = value;
        }

        // Collects all the data in the builder into scenario data and scenario creation data
        public ScenarioBuildResult Build()
        {
            // Relations are copied into a new array. The other lists are passed on as they are, so
            // later builder edits to them show up in a result that was built earlier.
            ScenarioData scenarioData = new ()
            {
                scenarioIdentifier = _scenarioIdentifier,
                modelIdentifier = _modelIdentifier,
                scenarioContent = new ()
                {
                    meta = _metaData,
                    players = _players,
                    interactables = _interactableData,
                    relations = _relationData.ToArray()
                }
            };
            
            // The creation data carries only layout and editor settings, under the same scenario
            // identifier as the runtime data.
            ScenarioCreationData creationData = new()
            {
                scenarioIdentifier = _scenarioIdentifier,
                scenarioContent = new ()
                {
                    interactables =  _interactableCreationData,
                    spiders = _spiderCreationData,
                    relations = _relationCreationData,
                }
            };

            return new ()
            {
                scenarioData = scenarioData,
                creationData = creationData
            };
        }
    }
}
