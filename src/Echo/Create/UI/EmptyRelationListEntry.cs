using UnityEngine;

namespace Echo.Create.UI
{
    /// <summary>
    /// Holds no behaviour of its own; its Start and Update are empty.
    /// </summary>
    public class EmptyRelationListEntry : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            
        }
    }
}
