using Obi;
using UnityEngine;

namespace Echo.Shared.ThirdParty
{
    /// <summary>
    /// Restarts the rod from a fresh state each time the object is enabled.
    /// </summary>
    public class ObiRodResetOnEnable : MonoBehaviour
    {
        [SerializeField] private ObiRod _rod;
        
        private void OnEnable()
        {
            // The rod leaves the solver before its state is cleared and rejoins afterwards, so the
            // solver reloads the cleared state.
            _rod.RemoveFromSolver();
            _rod.ClearState();
            _rod.AddToSolver();
        }
    }
}
