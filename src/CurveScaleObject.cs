using System.Collections;
using UnityEngine;

public class CurveScaleObject : MonoBehaviour
{
    [SerializeField]
    private float _initialDelay;

    [SerializeField]
    private AnimationCurve _curve;
    
    private float _timer = 0.0f;
    private Vector3 _startScale;

    /// <summary>
    /// Captures the scale once, so the curve's value is always a multiplier of the starting scale,
    /// never compounding frame to frame.
    /// </summary>
    private IEnumerator Start()
    {
        _startScale = transform.localScale;

        yield return new WaitForSeconds(_initialDelay);
        
        while(true)
        {
            // The timer is unbounded, so the curve's wrap mode decides what happens after its last
            // key.
            transform.localScale = _startScale * _curve.Evaluate(_timer);
            _timer += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }
    }
}
