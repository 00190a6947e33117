/*
 * Kinds of image content, numbered 0 to 4 in the order they are declared.
 */
namespace Echo {
    public enum ImageType {
        //creator
        InteractableImage,
        InteractableGroupImage,
        ModelImage,
        LogoImage,

        //explore
        UserUploadedImage,
     
    }
}
