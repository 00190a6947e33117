using Echo.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// The visualisation of an interactable in the scenario tree.
    /// </summary>
    public class CreateInteractableNode : CreateNodeBase
    {
        [Header("Interactable UI")]
        [SerializeField] private TMP_Text _header;
        [SerializeField] private Image _thumbnail;
        
        [Header("Localization Strings")]
        [SerializeField] private LocalizedString _popupRemoveTitle;
        [SerializeField] private LocalizedString _popupRemoveText;
        
        protected override LocalizedString RemovalPopupTitle => _popupRemoveTitle;
        protected override LocalizedString RemovalPopupText => _popupRemoveText;
        
        /// <summary>
        /// Base initialization runs first so that shared node state is set up before the title and
        /// thumbnail are applied.
        /// </summary>
        public override void Initialize(CreateDataEntry entry, ScenarioEditorUIManager manager)
        {
            base.Initialize(entry, manager);
            _header.text = entry.title;
            SetThumbnailImage(entry.thumbnail);
        }

        /// <summary>
        /// A new sprite is made from the texture on each call; the previous sprite is replaced on
        /// the image.
        /// </summary>
        private void SetThumbnailImage(Texture2D texture)
        {
            var sprite = TextureUtility.TextureToSprite(texture);
            _thumbnail.sprite = sprite;
        }
    }
}
