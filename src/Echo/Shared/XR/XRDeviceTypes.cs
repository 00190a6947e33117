/*
 * Kinds of XR device, with None as value 0 and the default.
 */
namespace Echo.Shared.XR {
    public enum XRDeviceTypes {
        None,
        ValveIndex,
        MetaQuest,
        Hands
    }
}
