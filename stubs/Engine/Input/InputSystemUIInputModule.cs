// Stand-in for UnityEngine.InputSystem.UI.InputSystemUIInputModule (com.unity.inputsystem): the UI input module that holds its actions asset.
namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : MonoBehaviour
    {
        [SerializeField] private InputActionAsset m_ActionsAsset;

        public InputActionAsset actionsAsset
        {
            get => m_ActionsAsset;
            set => m_ActionsAsset = value;
        }
    }
}
