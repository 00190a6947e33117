using Echo.Shared.Api;

namespace Echo.Networking
{
    /// <summary>
    /// The Create app's media set: four kinds of images, then user videos.
    /// </summary>
    public class CreateMediaDownloadOperation : MediaDownloadOperation
    {
        public CreateMediaDownloadOperation(UserInOrganization user) : base(user)
        {
        }

        /// <summary>
        /// Each localized name becomes a dictionary key, so these five labels must differ in every
        /// language.
        /// </summary>
        protected override void LoadSubOperations()
        {
            AddSubOperation(GetLocalizedString(DOWNLOADING_USER_UPLOADED_IMAGES_KEY),
                DownloadUserUploadedImages);
            AddSubOperation(GetLocalizedString(DOWNLOADING_INTERACTABLE_IMAGES_KEY),
                DownloadInteractableImages);
            AddSubOperation(GetLocalizedString(DOWNLOADING_INTERACTABLE_GROUP_IMAGES_KEY),
                DownloadInteractableGroupImages);
            AddSubOperation(GetLocalizedString(DOWNLOADING_MODEL_IMAGES_KEY),
                DownloadModelImages);

            AddSubOperation(GetLocalizedString(DOWNLOADING_USER_UPLOADED_VIDEOS_KEY),
                DownloadUserUploadedVideos);
        }
    }
}
