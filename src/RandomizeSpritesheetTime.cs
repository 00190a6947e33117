using UnityEngine;

public class RandomizeSpritesheetTime : MonoBehaviour
{
    private Renderer _renderer;
    private const string TIME_OFFSET_PROPERTY = "_TimeOffset";

    private void Awake()
    {
        _renderer = GetComponent<Renderer>();
    }

    private void Start()
    {
        Randomize();
    }

    /// <summary>
    /// Gives this renderer a random phase in 0 to 1 so copies of the same sprite sheet don't
    /// animate in step.
    /// </summary>
    public void Randomize()
    {
        if (_renderer == null) return;
        var newOffset = Random.Range(0f, 1f);
        // Reading material makes a per-renderer material instance, so other users of the shared
        // material stay unchanged.
        _renderer.material.SetFloat(TIME_OFFSET_PROPERTY, newOffset);
    }
}
