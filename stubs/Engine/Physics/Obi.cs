// Stand-in for Obi (Virtual Method's particle physics): actors that join and leave a solver; nothing is simulated.
using UnityEngine;

namespace Obi
{
    public class ObiActor : MonoBehaviour
    {
        public bool isLoaded { get; private set; }

        public void AddToSolver() => isLoaded = true;

        public void RemoveFromSolver() => isLoaded = false;

        /// <summary>There are no particles whose state could be cleared.</summary>
        public virtual void ClearState()
        {
        }
    }

    public class ObiRod : ObiActor
    {
    }
}
