using UnityEngine;

/// <summary>
/// A timer: start(seconds) is true once each time that many seconds of Time.time have passed.
/// </summary>
public class Repeat
{
    float last = Time.time;

    public bool start(float seconds)
    {
        if (Time.time - last >= seconds)
        {
            last = Time.time;
            return true;
        }
        return false;
    }
}
