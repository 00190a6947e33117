using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.OpenXR.Features.Interactions;

namespace Echo.Shared.XR
{
    /// <summary>
    /// Chooses which controller models both hands show, either by scanning input devices or by
    /// forcing hands.
    /// </summary>
    public class XRDeviceDetection : MonoBehaviour
    {
        private enum XRDeviceDetectionMode
        {
            AutoDetect,
            ForceHands,
        }
        
        [SerializeField] private XRDeviceDetectionMode detectionMode;
        [SerializeField] private XRControllerModelManager leftControllerModelManager;
        [SerializeField] private XRControllerModelManager rightControllerModelManager;

        private bool _deviceDetected;
        
        /// <summary>
        /// Runs as a coroutine so auto detection can keep scanning across frames without blocking
        /// startup.
        /// </summary>
        private IEnumerator Start()
        {
            switch (detectionMode)
            {
                case XRDeviceDetectionMode.AutoDetect:
                    yield return DetectDeviceRoutine();
                    break;

                case XRDeviceDetectionMode.ForceHands:
                    SetControllerModelsForXRDevice(XRDeviceTypes.Hands);
                    break;
            }
        }

        private IEnumerator DetectDeviceRoutine()
        {
            // Scans once per second until a known controller appears; with no Quest or Index
            // device attached it keeps scanning forever.
            while (!_deviceDetected)
            {
                Debug.Log("No XR Devices found, scanning...");

                foreach (var device in InputSystem.devices)
                {
                    if (device is OculusTouchControllerProfile.OculusTouchController)
                    {
                        SetControllerModelsForXRDevice(XRDeviceTypes.MetaQuest);
                        Debug.Log("Meta Quest Controllers found");
                        _deviceDetected = true;
                        // Scanning continues through the remaining devices, so if both kinds are
                        // present the last one listed decides the models.
                        continue;
                    }
                    
                    if (device is ValveIndexControllerProfile.ValveIndexController)
                    {
                        SetControllerModelsForXRDevice(XRDeviceTypes.ValveIndex);
                        Debug.Log("Valve Index Controllers found");
                        _deviceDetected = true;
                        continue;
                    }
                }

                yield return new WaitForSeconds(1.0f);
            }
        }

        /// <summary>
        /// Both managers must be assigned in the inspector, since they are called without a null
        /// check.
        /// </summary>
        private void SetControllerModelsForXRDevice(XRDeviceTypes type)
        {
            leftControllerModelManager.SetControllerModelByType(type);
            rightControllerModelManager.SetControllerModelByType(type);
        }
    }
}
