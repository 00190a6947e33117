/*
 * Group of interactables tied to a model, with a reserved group for scenario tools.
 */
using System;

namespace Echo.Scenario
{
    [Serializable]
    public struct InteractableGroup
    {
        /// <summary>
        /// Reserved id of the tools group. The editor's spider entries use it as their groupId.
        /// </summary>
        public const int SCENARIO_TOOLS_ID = -1;
        public const string SCENARIO_TOOLS_NAME = "Scenario Tools";
        
        public int id;
        public string modelIdentifier;
        public InteractableGroupContent groupContent;

        public bool IsValid()
        {
            return groupContent.IsValid();
        }
        
        /// <summary>
        /// Creates a new value on each access. Because its imageFileName is empty, IsValid returns
        /// false for this group.
        /// </summary>
        public static InteractableGroup ScenarioToolsGroup
        {
            get => new InteractableGroup
            {
                id = SCENARIO_TOOLS_ID,
                modelIdentifier = string.Empty,
                groupContent = new InteractableGroupContent
                {
                    usesGroupImage = false,
                    name = SCENARIO_TOOLS_NAME,
                    imageFileName = string.Empty
                }
            };
        }
    }
    
    [Serializable]
    public struct InteractableGroupContent
    {
        public string name;
        public bool usesGroupImage;
        public string imageFileName;

        /// <summary>
        /// Both name and imageFileName must be non-empty. usesGroupImage does not affect the
        /// result.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(imageFileName);
        }
    }
}
