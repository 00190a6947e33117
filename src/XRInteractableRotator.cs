/*
 * Turns a linked dial in fixed steps as a grabbing hand twists. Select and SelectExit start and
 * stop tracking. While tracking, Update reads the Z Euler angle of the controller or interactor
 * and compares it with a stored baseline. Whenever the twist from that baseline exceeds
 * angleTolerance, the dial moves one snapRotationAmount step, optionally clamped, with haptic and
 * sound feedback, and the baseline moves to the current angle.
 */
using System;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

public class XRInteractableRotator : MonoBehaviour
{
    [SerializeField] private float angleTolerance;

    /// <summary>
    /// Degrees added to or taken from the dial per step; with 25, four steps from 0 reach 100
    /// before clamping.
    /// </summary>
    [SerializeField] private int snapRotationAmount = 25;

    [Header("Rotator Properties")]
    [Space]
    [SerializeField] private Transform linkedDial;

    [Header("Angle Clamping")]
    [Space]
    [SerializeField] private bool clampAngle = true;
    [SerializeField] private float minAngle = -90.0f;
    [SerializeField] private float maxAngle = 90.0f;

    [Header("Haptics")]
    [Space]
    [SerializeField] private bool useHapticOnRotate = true;
    [SerializeField, Range(0, 1)] private float hapticIntensity = 0.1f;
    [SerializeField, Range(0, 1)] private float hapticDuration = 0.1f;

    [Header("Sound")]
    [Space]
    [SerializeField] private bool playSoundOnRotate = true;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip audioClip;

    /// <summary>
    /// True at start and after SelectExit, so the first tracked frame records a baseline instead of
    /// rotating.
    /// </summary>
    private bool requiresStartAngle = true;
    
    private XRBaseController controller;

    private Transform interactorTransform;

    private float startAngle;
    /// <summary>
    /// Running dial angle, starting at 0 whatever the dial's initial rotation, and changed only in
    /// Rotate.
    /// </summary>
    private float newAngle;

    private bool shouldGetHandRotation;

    #region Listeners

    public void Select(SelectEnterEventArgs args)
    {
        // Only controller-based interactors supply a controller for haptics. Otherwise controller
        // keeps its previous value, and when it is null the interactor's own transform is read.
        if (args.interactorObject is XRBaseControllerInteractor interactor && interactor != null)
        {
            controller = interactor.xrController;
        }

        interactorTransform = args.interactorObject.transform;

        shouldGetHandRotation = true;

        // Overwritten on the first Update, because requiresStartAngle is still true then.
        startAngle = 0f;
    }

    public void SelectExit(SelectExitEventArgs args)
    {
        controller = null;
        shouldGetHandRotation = false;
        requiresStartAngle = true;
    }

    #endregion

    private void Update()
    {
        if (shouldGetHandRotation)
        {
            GetRotationDistance(GetInteractorRotation());
        }
    }

    private float GetInteractorRotation()
    {
        return controller != null ? controller.transform.eulerAngles.z : interactorTransform.eulerAngles.z;
    }

    private void GetRotationDistance(float currentAngle)
    {
        if (requiresStartAngle == false)
        {
            // Euler angles wrap at 360, so a difference above 270 degrees is treated as a crossing
            // of the 0/360 boundary.
            var difference = Mathf.Abs(startAngle - currentAngle);

            if (difference > angleTolerance)
            {
                if (difference > 270)
                {
                    // Baseline 10 and current 350 give a difference of 340. The true twist is
                    // CheckAngle(350, 10) = 20, a decrease, so the dial steps +1, as in the
                    // unwrapped case where the angle falls.
                    if (startAngle < currentAngle)
                    {
                        if (CheckAngle(currentAngle, startAngle) < angleTolerance)
                        {
                            return;
                        }

                        Rotate(1);

                        startAngle = currentAngle;
                    }
                    else if (startAngle > currentAngle)
                    {
                        // Baseline 350 and current 10 give CheckAngle(350, 10) = 20, an increase,
                        // so the dial steps -1.
                        if (CheckAngle(startAngle, currentAngle) < angleTolerance)
                        {
                            return;
                        }

                        Rotate(-1);

                        startAngle = currentAngle;
                    }
                }
                else
                {
                    // A rising controller angle turns the dial negative and a falling one
                    // positive. Only one step is taken, however far past the tolerance the twist
                    // went.
                    if (startAngle < currentAngle)
                    {
                        Rotate(-1);

                        startAngle = currentAngle;
                    }
                    else if (startAngle > currentAngle)
                    {
                        Rotate(1);

                        startAngle = currentAngle;
                    }
                }
            }
        }
        else
        {
            requiresStartAngle = false;

            startAngle = currentAngle;
        }
    }

    private float CheckAngle(float higherAngle, float lowerAngle)
    {
        return 360 - higherAngle + lowerAngle;
    }

    private void Rotate(int direction)
    {
        // Feedback is checked before clamping. With min -90, max 90 and steps of 25, going from 75
        // to 100 plays nothing and then clamps to 90, and further steps past the limit stay
        // silent.
        newAngle += snapRotationAmount * direction;

        CheckHapticOnRotate();
        CheckSoundOnRotate();

        if (clampAngle)
        {
            newAngle = Mathf.Clamp(newAngle, minAngle, maxAngle);
        }

        // Only the local Z angle is replaced; X and Y keep the dial's current values.
        linkedDial.localEulerAngles = new Vector3(linkedDial.localEulerAngles.x,
                                                    linkedDial.localEulerAngles.y,
                                                    newAngle);
    }

    private void CheckHapticOnRotate()
    {
        if (useHapticOnRotate)
        {
            if (clampAngle)
            {
                if (newAngle < minAngle || newAngle > maxAngle)
                {
                    return;
                }
            }

            TriggerHaptic(controller);
        }
    }

    private void CheckSoundOnRotate()
    {
        if (playSoundOnRotate)
        {
            if (clampAngle)
            {
                if (newAngle < minAngle || newAngle > maxAngle)
                {
                    return;
                }
            }

            TriggerSound();
        }
    }

    private void TriggerHaptic(XRBaseController controller)
    {
        // No haptic is sent when there is no controller, as with interactors that are not
        // controller-based.
        if (controller != null)
        {
            controller.SendHapticImpulse(hapticIntensity, hapticDuration);
        }
    }

    private void TriggerSound()
    {
        audioSource.PlayOneShot(audioClip);
    }
}
