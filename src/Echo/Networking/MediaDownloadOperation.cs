namespace Echo.Networking
{
    /// <summary>
    /// Each media kind runs as a sub-operation that reports count progress and ends with OnSuccess
    /// or OnFailed.
    /// </summary>
    public abstract class MediaDownloadOperation : OperationBase
    {
        /// <summary>
        /// These keys index the localized string table. The trailing comments give the English
        /// text.
        /// </summary>
        private const string OPERATION_NAME_KEY = "echo_operation_media"; // Media
        protected const string DOWNLOADING_USER_UPLOADED_IMAGES_KEY = "echo_operation_media_userimages"; // User-uploaded images
        protected const string DOWNLOADING_INTERACTABLE_IMAGES_KEY = "echo_operation_media_interactableimages"; // Interactable images
        protected const string DOWNLOADING_INTERACTABLE_GROUP_IMAGES_KEY = "echo_operation_media_interactablegroupimages"; // Interactable group images
        protected const string DOWNLOADING_MODEL_IMAGES_KEY = "echo_operation_media_modelimages"; // Model images
        protected const string DOWNLOADING_USER_UPLOADED_VIDEOS_KEY = "echo_operation_media_uservideos"; // User-uploaded videos
        
        protected const string DOWNLOADING_USER_UPLOADED_IMAGES_ERROR_KEY = "echo_operation_media_userimages_error"; // Failed to download user-uploaded images
        protected const string DOWNLOADING_INTERACTABLE_IMAGES_ERROR_KEY = "echo_operation_media_interactableimages_error"; // Failed to download interactable images
        protected const string DOWNLOADING_INTERACTABLE_GROUP_IMAGES_ERROR_KEY = "echo_operation_media_interactablegroupimages_error"; // Failed to download interactable group images
        protected const string DOWNLOADING_MODEL_IMAGES_ERROR_KEY = "echo_operation_media_modelimages_error"; // Failed to download model images
        protected const string DOWNLOADING_USER_UPLOADED_VIDEOS_ERROR_KEY = "echo_operation_media_uservideos_error"; // Failed to download user-uploaded videos
        /// <summary>
        /// Needs a loaded table, like every GetLocalizedString call.
        /// </summary>
        public override string OperationName => GetLocalizedString(OPERATION_NAME_KEY);

        protected MediaDownloadOperation(UserInOrganization user) : base(user)
        {
        }

        /// <summary>
        /// If the image system is not registered, the sub-operation fails at once, which also
        /// clears the remaining sub-operations.
        /// </summary>
        protected void DownloadUserUploadedImages()
        {
            ImageFileSystem imageFileSystem = EchoApp.GetSharedSystem<ImageFileSystem>();
            if (imageFileSystem != null)
            {
                imageFileSystem.DownloadImages(
                    _user,
                    ImageType.UserUploadedImage,
                    (status =>
                    {
                        // Only a finished status decides success or failure. Intermediate updates
                        // carry a success result and are shown as progress.
                        if (status.isDone)
                        {
                            if (status.result.success)
                            {
                                OnSuccess();
                            }
                            else
                            {
                                OnFailed(GetLocalizedString(DOWNLOADING_USER_UPLOADED_IMAGES_ERROR_KEY));
                            }
                        }
                        else
                        {
                            // Shown after the sub-operation name, e.g. "<name> 3/10" when 3 of 10
                            // files are done.
                            SignalSubOperationUpdate($"{status.resultCount}/{status.totalCount}");
                        }
                    }));
            }
            else
            {
                OnFailed(GetLocalizedString(DOWNLOADING_USER_UPLOADED_IMAGES_ERROR_KEY));
            }
        }

        /// <summary>
        /// Same flow as DownloadUserUploadedImages, for interactable images.
        /// </summary>
        protected void DownloadInteractableImages()
        {
            ImageFileSystem imageFileSystem = EchoApp.GetSharedSystem<ImageFileSystem>();
            if (imageFileSystem != null)
            {
                imageFileSystem.DownloadImages(
                    _user,
                    ImageType.InteractableImage,
                    (status =>
                    {
                        if (status.isDone)
                        {
                            if (status.result.success)
                            {
                                OnSuccess();
                            }
                            else
                            {
                                OnFailed(GetLocalizedString(DOWNLOADING_INTERACTABLE_IMAGES_ERROR_KEY));
                            }
                        }
                        else
                        {
                            SignalSubOperationUpdate($"{status.resultCount}/{status.totalCount}");
                        }
                    }));
            }
            else
            {
                OnFailed(GetLocalizedString(DOWNLOADING_INTERACTABLE_IMAGES_ERROR_KEY));
            }
        }

        /// <summary>
        /// Same flow as DownloadUserUploadedImages, for interactable group images.
        /// </summary>
        protected void DownloadInteractableGroupImages()
        {
            ImageFileSystem imageFileSystem = EchoApp.GetSharedSystem<ImageFileSystem>();
            if (imageFileSystem != null)
            {
                imageFileSystem.DownloadImages(
                    _user,
                    ImageType.InteractableGroupImage,
                    (status =>
                    {
                        if (status.isDone)
                        {
                            if (status.result.success)
                            {
                                OnSuccess();
                            }
                            else
                            {
                                OnFailed(GetLocalizedString(DOWNLOADING_INTERACTABLE_GROUP_IMAGES_ERROR_KEY));
                            }
                        }
                        else
                        {
                            SignalSubOperationUpdate($"{status.resultCount}/{status.totalCount}");
                        }
                    }));
            }
            else
            {
                OnFailed(GetLocalizedString(DOWNLOADING_INTERACTABLE_GROUP_IMAGES_ERROR_KEY));
            }
        }

        /// <summary>
        /// Same flow as DownloadUserUploadedImages, for model images.
        /// </summary>
        protected void DownloadModelImages()
        {
            ImageFileSystem imageFileSystem = EchoApp.GetSharedSystem<ImageFileSystem>();
            if (imageFileSystem != null)
            {
                imageFileSystem.DownloadImages(
                    _user,
                    ImageType.ModelImage,
                    (status =>
                    {
                        if (status.isDone)
                        {
                            if (status.result.success)
                            {
                                OnSuccess();
                            }
                            else
                            {
                                OnFailed(GetLocalizedString(DOWNLOADING_MODEL_IMAGES_ERROR_KEY));
                            }
                        }
                        else
                        {
                            SignalSubOperationUpdate($"{status.resultCount}/{status.totalCount}");
                        }
                    }));
            }
            else
            {
                OnFailed(GetLocalizedString(DOWNLOADING_MODEL_IMAGES_ERROR_KEY));
            }
        }

        /// <summary>
        /// Same flow using the video system. A missing VideoFileSystem fails the sub-operation.
        /// </summary>
        protected void DownloadUserUploadedVideos()
        {
            VideoFileSystem imageFileSystem = EchoApp.GetSharedSystem<VideoFileSystem>();
            if (imageFileSystem != null)
            {
                imageFileSystem.DownloadVideos(
                    _user,
                    VideoType.UserUploadedVideo,
                    (status =>
                    {
                        if (status.isDone)
                        {
                            if (status.result.success)
                            {
                                OnSuccess();
                            }
                            else
                            {
                                OnFailed(GetLocalizedString(DOWNLOADING_USER_UPLOADED_VIDEOS_ERROR_KEY));
                            }
                        }
                        else
                        {
                            SignalSubOperationUpdate($"{status.resultCount}/{status.totalCount}");
                        }
                    }));
            }
            else
            {
                OnFailed(GetLocalizedString(DOWNLOADING_USER_UPLOADED_VIDEOS_ERROR_KEY));
            }
        }
    }
}
