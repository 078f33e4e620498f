using UnityEngine;

namespace Glade.Actors
{
    /// <summary>
    /// Sits under an actor's model and puts the actor's sprite sheet on the model's material.
    /// </summary>
    public class SwappedTextures : MonoBehaviour
    {
        public Texture2D texture;

        public void SwapTexture(Texture2D texture)
        {
            this.texture = texture;
            Renderer modelRenderer = GetComponent<Renderer>();
            if (modelRenderer != null && modelRenderer.material != null)
                modelRenderer.material.mainTexture = texture;
        }
    }
}
