/// <summary>
/// The camera view choices.
/// </summary>
public enum CameraViewMode { Overwatch, Spectator };
