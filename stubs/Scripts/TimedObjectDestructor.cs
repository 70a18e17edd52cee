// Stand-in for an outside script: destroys its object timeOut seconds after it wakes, unless the
// component is removed first.
using UnityEngine;

public class TimedObjectDestructor : MonoBehaviour
{
    public float timeOut = 1;
    float destroyTime;

    void Awake()
    {
        destroyTime = Time.time + timeOut;
    }

    void Update()
    {
        if (Time.time >= destroyTime) Destroy(gameObject);
    }
}
