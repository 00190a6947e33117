/*
 * Whether the explore app runs on a desktop or in VR.
 */
namespace Echo {
    public enum ExploreMode {
        Desktop,
        VR,
    }
}
