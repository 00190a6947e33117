using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

namespace Echo.Shared.XR
{
    /// <summary>
    /// Shows one model from controllerModels and hands it to the XR controller as its model.
    /// </summary>
    public class XRControllerModelManager : MonoBehaviour
    {
        [SerializeField] private GameObject[] controllerModels;

        private XRBaseController _controller;
        
        private void Start()
        {
            _controller = GetComponent<XRBaseController>();
        }

        /// <summary>
        /// The enum value is used as the array index, so controllerModels must be ordered to match
        /// XRDeviceTypes and cover every value.
        /// </summary>
        public void SetControllerModelByType(XRDeviceTypes type)
        {
            foreach (var controller in controllerModels)
            {
                controller.SetActive(false);
            }

            controllerModels[(int)type].SetActive(true);

            // The model is still switched when no XRBaseController sits on this object; only the
            // controller's model reference is skipped.
            if (_controller)
            {
                _controller.model = controllerModels[(int)type].transform;
            }
        }
    }
}
