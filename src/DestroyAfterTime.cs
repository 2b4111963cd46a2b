using UnityEngine;
using UnityEngine.Events;

public class DestroyAfterTime : MonoBehaviour
{
    public float seconds;

    public UnityEvent triggerEvent;

    public void DoIt()
    { }

    // Use this for initialization
    void Start()
    {
        // Zero or negative seconds means the object is never destroyed.
        if (seconds > 0)
        {
            // Destroys the whole GameObject, counting from Start.
            Destroy(this.gameObject, seconds);
        }
    }

    // Update is called once per frame
    void Update()
    {
    }
}
