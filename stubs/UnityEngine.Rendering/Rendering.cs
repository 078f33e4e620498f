// Stand-in for Unity's UnityEngine.Rendering types: command buffers and render enums, stored only.
namespace UnityEngine.Rendering
{
    public enum BuiltinRenderTextureType { None = 0, CurrentActive = 1, CameraTarget = 2 }

    public enum CameraEvent { BeforeForwardOpaque = 10 }

    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

    public enum GraphicsDeviceType { Null = 4, OpenGLCore = 17 }

    public struct RenderTargetIdentifier
    {
        public BuiltinRenderTextureType type;

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            return new RenderTargetIdentifier { type = type };
        }
    }

    public class CommandBuffer
    {
        public string name { get; set; }

        /// <summary>
        /// These record nothing, unlike Unity, where they add commands that run when the buffer
        /// executes.
        /// </summary>
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat)
        {
        }

        public void SetRenderTarget(RenderTargetIdentifier rt)
        {
        }
    }
}
