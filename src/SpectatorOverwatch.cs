using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Turns the overview camera by pointer drags, and can hold the pitch and yaw within bounds around
/// the starting rotation.
/// </summary>
public class SpectatorOverwatch : MonoBehaviour, IDragHandler
{
    [SerializeField] private float sensitivity = 0.1f;
    [SerializeField] private bool clampVerticalRotation = true;
    [SerializeField] private float minimumVerticalRotation = -45f;
    [SerializeField] private float maximumVerticalRotation = 45f;
    [SerializeField] private bool clampHorizontalRotation = true;
    [SerializeField] private float minimumHorizontalRotation = -90f;
    [SerializeField] private float maximumHorizontalRotation = 90f;
    [SerializeField] private Transform cameraTransform;

    private float currentRotationX;
    private float currentRotationY;
    private Quaternion initialRotation;

    private void Start()
    {
        // eulerAngles gives values in 0..360, so a camera pitched slightly up starts near 350
        // rather than -10.
        currentRotationX = cameraTransform.localRotation.eulerAngles.x;
        currentRotationY = cameraTransform.localRotation.eulerAngles.y;

        initialRotation = cameraTransform.localRotation;
    }

    public void OnDrag(PointerEventData eventData)
    {
        float deltaX = eventData.delta.x;
        float deltaY = eventData.delta.y;

        // Dragging upward lowers pitch, so the camera looks up; with sensitivity 0.1, a 50 px drag
        // turns it 5 degrees.
        float newRotationX = currentRotationX - deltaY * sensitivity;
        float newRotationY = currentRotationY + deltaX * sensitivity;

        // The bounds are offsets from the start rotation; a start yaw of 30 with -90..90 gives
        // -60..120.
        float minVerticalAngle = initialRotation.eulerAngles.x + minimumVerticalRotation;
        float maxVerticalAngle = initialRotation.eulerAngles.x + maximumVerticalRotation;

        float minHorizontalAngle = initialRotation.eulerAngles.y + minimumHorizontalRotation;
        float maxHorizontalAngle = initialRotation.eulerAngles.y + maximumHorizontalRotation;


        if (clampVerticalRotation)
        {
            newRotationX = ClampAngle(newRotationX, minVerticalAngle, maxVerticalAngle);
        }

        if (clampHorizontalRotation)
        {
            newRotationY = ClampAngle(newRotationY, minHorizontalAngle, maxHorizontalAngle);
        }

        currentRotationX = newRotationX;
        currentRotationY = newRotationY;

        cameraTransform.localRotation = Quaternion.Euler(currentRotationX, currentRotationY, 0f);
    }

    private float ClampAngle(float angle, float min, float max)
    {
        // The value is first wrapped to within 180 of the middle of min..max, so it is compared
        // in the same range as the bounds before the min/max check.
        float center = (min + max) * 0.5f;
        angle = center + Mathf.DeltaAngle(center, angle);

        if (angle < min)
        {
            angle = min;
        }
        else if (angle > max)
        {
            angle = max;
        }

        return angle;
    }
}
