/*
 * Waits a set number of real-time seconds after start, then logs a timeout and prints the test
 * overview if LeanTest has not finished.
 */
using UnityEngine;

public class LeanTester : MonoBehaviour{
    
    public float timeout = 15f;
    
    public void Start () {
        StartCoroutine(timeoutCheck());
    }
    
    System.Collections.IEnumerator timeoutCheck() {
        // Unscaled real time is used, so a Time.timeScale of zero cannot stall the timeout;
        // yielding 0 rechecks once per frame.
        float pauseEndTime = Time.realtimeSinceStartup + timeout;
        while (Time.realtimeSinceStartup < pauseEndTime)
        {
            yield return 0;
        }
        if(!LeanTest.testsFinished) {
            Debug.Log(LeanTest.formatB("Tests timed out!"));
            LeanTest.overview();
        }
    }
}
