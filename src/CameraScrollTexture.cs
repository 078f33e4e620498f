/*
 * Offsets the material's texture by the object's world position divided by damper, plus a drift
 * that builds up from autoScroll every frame.
 */
using UnityEngine;

public class CameraScrollTexture : MonoBehaviour
{
    public float damper = 1;

    public Vector2 autoScroll;
    
    private Material sMaterial;
    private Vector2 scrollOffset;
    
    void OnEnable()
    {
        sMaterial = GetComponent<Renderer>().material;
    }

    // Update is called once per frame
    void Update()
    {
        // With damper 2, moving the object 4 units shifts the texture offset by 2.
        Vector2 position = transform.position / damper;
        scrollOffset += autoScroll * Time.deltaTime;
        sMaterial.mainTextureOffset = new Vector2(-position.x-scrollOffset.x, position.y+scrollOffset.y);
    }
}
