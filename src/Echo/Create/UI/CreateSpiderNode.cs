using UnityEngine.Localization;

namespace Echo.Create.UI
{
    /// <summary>
    /// Supplies only the localized removal popup texts; all other behaviour comes from
    /// CreateNodeBase.
    /// </summary>
    public class CreateSpiderNode : CreateNodeBase
    {
        [UnityEngine.Header("Localization Strings")]
        [UnityEngine.SerializeField] private LocalizedString _popupRemoveTitle;
        [UnityEngine.SerializeField] private LocalizedString _popupRemoveText;
        
        protected override LocalizedString RemovalPopupTitle => _popupRemoveTitle;
        protected override LocalizedString RemovalPopupText => _popupRemoveText;
    }
}
