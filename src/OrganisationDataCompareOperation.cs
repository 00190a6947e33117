/*
 * Attaching this component has no effect, since Start and Update are empty.
 */
using UnityEngine;

public class OrganisationDataCompareOperation : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
