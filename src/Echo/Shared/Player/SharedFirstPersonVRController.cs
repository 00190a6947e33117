namespace Echo.Shared.Player
{
    /// <summary>
    /// A shared first person controller for VR.
    /// </summary>
    public class SharedFirstPersonVRController : SharedPlayerController
    {

    }
}
