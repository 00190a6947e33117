using TMPro;
using UnityEngine;

public class DateToText : MonoBehaviour
{
    [SerializeField] private TMP_Text _time;
    [SerializeField] private TMP_Text _day;
    [SerializeField] private TMP_Text _date;
    
    private void Start()
    {
        UpdateDateTime();
        // Refreshes every 60 seconds from start-up, so the minute shown can trail the real clock
        // by up to a minute.
        InvokeRepeating(nameof(UpdateDateTime), 0, 60);
    }

    private void UpdateDateTime()
    {
        var now = System.DateTime.Now;

        var time = now.ToString("HH:mm");
        if (_time != null)
        {
            _time.text = time;
        }

        // Day and date use the current culture, so names and digits follow the machine's locale.
        var day = now.ToString("ddd").ToUpper();
        if (_day != null)
        {
            _day.text = day;
        }
        
        var date = now.ToString("dd-MM-yy");
        if (_date != null)
        {
            _date.text = date;
        }
    }
}
