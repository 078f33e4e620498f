using UnityEngine;
using Glade.Actors;

public class MixedRenderingRotator : MonoBehaviour
{
    public float Angle;
    private Actor actor;
    public Transform turnTransform;
    public Vector3 axis;
    // Start is called before the first frame update
    void Start()
    {
        actor=GetComponent<Actor>();
    }

    // Update is called once per frame
    void Update()
    {
        // Adds Angle degrees per frame around axis, so the turn speed follows the frame rate.
        turnTransform.Rotate(axis, Angle);
    }
}
