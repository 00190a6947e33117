/*
 * Scene component that exposes a model's identifier, title, image and catalog file names and
 * spectator location, all set in the Inspector and read-only at runtime.
 */
using UnityEngine;

namespace Echo.Scenario
{
    public class ModelComponent : MonoBehaviour
    {
        /// <summary>
        /// GeneratableGuid and SpectatorLocation are attribute classes declared in ModelUtility.cs
        /// with no members of their own.
        /// </summary>
        [SerializeField]
        [GeneratableGuid]
        private string _modelIdentifier;
        [SerializeField]
        private string _title;
        [SerializeField]
        private string _imageFileName;
        [SerializeField]
        private string _catalogFileName;
        [SerializeField]
        [SpectatorLocation]
        private string _spectatorLocation;

        public string ModelIdentifier => _modelIdentifier;

        public string Title => _title;

        public string ImageFileName => _imageFileName;

        public string CatalogFileName => _catalogFileName;

        public string SpecatorLocation => _spectatorLocation;
    }
}
