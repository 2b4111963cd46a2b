/*
 * Starts the sibling AudioSource on enable and stops it on disable.
 */
using UnityEngine;

public class AudioPlay : MonoBehaviour
{
    private void OnEnable()
    {
        this.GetComponent<AudioSource>().Play();
    }

    private void OnDisable()
    {
        this.GetComponent<AudioSource>().Stop();
    }
}
