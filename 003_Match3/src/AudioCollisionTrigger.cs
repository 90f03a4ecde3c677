/*
 * Plays an FMOD one-shot at the world origin when a trigger or collider with the configured tag
 * touches this object. A trigger needs only the tag, while a collision must also be hard enough.
 */
using UnityEngine;
using FMODUnity;

public class AudioCollisionTrigger : MonoBehaviour
{
    [SerializeField]
    private string checkTag = "";

    [SerializeField]
    [EventRef]
    private string audioEvent = "";

    [SerializeField]
    private float minimumInpactForce = 10;

    void OnTriggerEnter(Collider other)
    {
        CheckTrigger(other);
    }

    void OnCollisionEnter(Collision collision)
    {
        // Compares the squared relative speed, so a threshold of 10 passes at speeds of about 3.16
        // and up.
        if (collision.relativeVelocity.sqrMagnitude >= minimumInpactForce)
        {
            CheckTrigger(collision.collider);
        }
    }

    void CheckTrigger(Collider other)
    {
        if (other.tag == checkTag)
        {
            RuntimeManager.PlayOneShot(audioEvent, Vector3.zero);
        }
    }
}
