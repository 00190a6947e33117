using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;

public class XRHandAnimatorController : MonoBehaviour
{
    [SerializeField] private InputActionProperty pointAction; // Trigger-Wert für "Point"
    [SerializeField] private InputActionProperty grabAction;  // Grip-Wert für "Grab"

    private Animator _animator;

    void Start()
    {
        // The Animator must be on this same GameObject, or Update fails every frame.
        _animator = GetComponent<Animator>();
    }

    void Update()
    {
        // Both actions must produce float values.
        float pointValue = pointAction.action.ReadValue<float>();
        float gripValue = grabAction.action.ReadValue<float>();

        // Übergabe an den Animator (blendet Point-Geste weich ein)
        _animator.SetFloat("Point", pointValue);
        // Names must match the Animator's float parameters exactly.
        _animator.SetFloat("Grab", gripValue);
    }
}
