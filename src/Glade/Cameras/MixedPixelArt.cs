/*
 * Sets up rendering with two cameras. In Start, PreCam writes colour into ThreeDSceneRendered and
 * depth into DepthRenderTexture, and FinalCamera gets two command buffers that run before its
 * forward opaque pass: first a blit through material on the active target, then a full-screen blit
 * through materialColor onto the camera target. After opaque geometry, OnRenderImage passes the
 * frame through ScreenspaceLight.
 */
using UnityEngine;

namespace Glade.Cameras
{
	public class MixedPixelArt : MonoBehaviour
	{
		public Camera PreCam;
		public Camera FinalCamera;
		
		public Material material;
		public Material materialColor;

		public RenderTexture ThreeDSceneRendered;
		public RenderTexture DepthRenderTexture;
		public bool Is3dCam = false;

		public Material ScreenspaceLight;

		void Start()
		{
			PreCam.depthTextureMode = DepthTextureMode.Depth;
			PreCam.SetTargetBuffers(ThreeDSceneRendered.colorBuffer,
				DepthRenderTexture.depthBuffer);
			FinalCamera.depthTextureMode = DepthTextureMode.Depth;
			
			UnityEngine.Rendering.CommandBuffer cmdBuffer = new UnityEngine.Rendering.CommandBuffer();
			cmdBuffer.name = "Copy 3D Scene Depth";
			cmdBuffer.Blit(UnityEngine.Rendering.BuiltinRenderTextureType.CurrentActive, UnityEngine.Rendering.BuiltinRenderTextureType.CurrentActive, material);
			// Both buffers hook the same camera event, and Unity runs them in the order they were
			// added, so the depth blit comes before the colour blit.
			FinalCamera.AddCommandBuffer(UnityEngine.Rendering.CameraEvent.BeforeForwardOpaque, cmdBuffer);

			UnityEngine.Rendering.CommandBuffer cmd = new UnityEngine.Rendering.CommandBuffer();
			cmd.name = "Copy 3D Scene Color";

			cmd.SetRenderTarget(UnityEngine.Rendering.BuiltinRenderTextureType.CameraTarget);
			cmd.Blit(UnityEngine.Rendering.BuiltinRenderTextureType.None,
				UnityEngine.Rendering.BuiltinRenderTextureType.CameraTarget, materialColor);
			
			FinalCamera.AddCommandBuffer(UnityEngine.Rendering.CameraEvent.BeforeForwardOpaque, cmd);
		}

		[ImageEffectOpaque]
		void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			Graphics.Blit(source, destination, ScreenspaceLight);
		}
	}
}
