using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TimedElement : MonoBehaviour
{
    [SerializeField] private float duration = 5;
    [SerializeField] private Image bar;
    [SerializeField] private UnityEvent onComplete;

    /// <summary>
    /// Each call starts another tween; the bar drains from 1 to 0 over the duration, then
    /// onComplete fires.
    /// </summary>
    public void StartTimer()
    {
        LeanTween.value(gameObject, UpdateTimer, 1f, 0, duration).setOnComplete(OnComplete);
    }

    private void UpdateTimer(float value)
    {
        if (bar){
            bar.fillAmount = value;
        }
    }

    private void OnComplete()
    {
        onComplete?.Invoke();
    }
}
