/*
 * Video kinds; user-uploaded video, value 0, is the only member.
 */
namespace Echo {
    public enum VideoType {
        //explore
        UserUploadedVideo,

    }
}
