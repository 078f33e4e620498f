/*
 * Makes a light flicker by jittering its local x and y by up to 0.025 around the starting position
 * on each physics step, with z held at 0.25.
 */
using UnityEngine;

public class LightTorchBehaviour : MonoBehaviour
{
    private Vector3 defaultPosition;
    private float z;

    private void Awake()
    {
        defaultPosition = transform.localPosition;
        z = 0.25f;
    }

    private void FixedUpdate()
    {
        transform.localPosition = new Vector3(defaultPosition.x + Random.Range(-0.025f, 0.025f), defaultPosition.y + Random.Range(-0.025f, 0.025f), z);
    }
}
