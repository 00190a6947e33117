/*
 * Media a parameter uses, if any: none, an image or a video.
 */
namespace Echo {
    public enum ParameterMediaUsage {
        NONE,
        IMAGE,
        VIDEO
    }
}
