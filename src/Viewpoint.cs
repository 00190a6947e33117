using UnityEngine;

public class Viewpoint : MonoBehaviour
{
    public GameObject m_Arrow;
    public float m_BounceSpeed = 1f;

    // Start is called before the first frame update
    void Start() {
        // Ping-pongs the arrow between its starting local Y and 0.125 forever. m_BounceSpeed is
        // the time in seconds for one leg, so larger values bounce slower.
        LeanTween.moveLocalY(m_Arrow, 0.125f, m_BounceSpeed).setLoopPingPong().setEaseInOutQuad();
    }
}
