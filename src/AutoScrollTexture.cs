/*
 * Scrolls the renderer's own material instance by offsetSpeed units per second and restarts from
 * zero each time the component is enabled. The X axis moves in the negative direction.
 */
using UnityEngine;

public class AutoScrollTexture : MonoBehaviour
{
    public float offsetSpeed;
    public bool offsetX;
    public bool offsetY;

    private float offset;
    private Material sMaterial;

    private void OnEnable()
    {
        sMaterial = GetComponent<Renderer>().material;
        offset = 0;
    }

    private void Update()
    {
        offset += offsetSpeed * Time.deltaTime;
        sMaterial.mainTextureOffset = new Vector2(offsetX ? -offset : 0, offsetY ? offset : 0);
    }
}
