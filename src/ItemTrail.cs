/*
 * Moves a trail-rendered object toward a target once SetTarget has been called. Each frame it
 * blends a rising sine arc and a small rightward drift with the target position. After 0.5 s the
 * component disables itself. Until SetTarget runs, Update does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemTrail : MonoBehaviour
{
    public float frequency = 1f; //Speed of sine movement
    public float magnitude = 1f; //Size of sine movement
    public float speedLeftRight = 1f; //Y Left right movement
    private float width = 0.2f; //size of trail start
    public float startWidth = 1f;
    public float endWidth = 1f;
    public float widthMultiplier = 1f;
    private float progress;
    private bool finished;
    public Transform target;
    private bool setupComplete;
    private TrailRenderer tr;

    private void Awake()
    {
        tr = GetComponent<TrailRenderer>();
        // The trail widths are copied from the fields once, in Awake, so later changes to the
        // fields are not applied.
        tr.startWidth = startWidth;
        tr.endWidth = endWidth;
        tr.widthMultiplier = widthMultiplier;
    }

    private void OnEnable()
    {
    }

    public void SetTarget(Transform target)
    {
        this.target = target;
        setupComplete = true;
    }

    // Update is called once per frame
    private void Update()
    {
        if (!setupComplete) return;

        progress += Time.deltaTime;
        // On the frame that passes 0.5 s, Move is skipped and no more Updates follow.
        if (progress > 0.5f)
        {
            finished = true;
            enabled = false;
        }

        if (!finished)
            Move();
    }

    private void Move()
    {
        //Set sine position
        var newPosZ = Mathf.Sin(frequency * progress);
        // Negative sine values are clamped to zero, so the arc only rises or stays level.
        if (newPosZ < 0) newPosZ = 0;

        //Left right position
        speedLeftRight = progress / 10f;
        var newPosX = transform.position.x + speedLeftRight;

        //Set new position
        var pos = new Vector3(newPosX, transform.position.y + newPosZ * magnitude, 0);
        // At progress 0.25, each frame moves a quarter of the way from the arced point to the
        // target.
        pos = Vector3.Lerp(pos, target.position, progress);
        transform.position = pos;
    }
}
