/*
 * Moves the editor camera: Zoom shifts its z within fixed bounds, Pan moves it in x and y faster
 * the farther out it is, and each frame a background plane is kept centred under it.
 */
using UnityEngine;

namespace Glade.Editor
{
	public class MapEditorCam : MonoBehaviour
	{
		public float panSpeed = 100f;
		public float cameraZ;
		public Transform bgPlane;
		public float minZ;
		public float maxZ;
		
		private void Awake()
		{
			cameraZ = transform.position.z;
			minZ = cameraZ;
		}
		
		public void Zoom(float z)
		{
			// Example: cameraZ -20, minZ -20, maxZ -50: Zoom(-5) gives -25 and is taken; Zoom(5)
			// gives -15, fails the strict check, and the camera keeps its z.
			z += cameraZ;

			if (z > maxZ && z < minZ)
			{
				cameraZ = z;
			}

			Vector3 pos = transform.position;
			pos.z = cameraZ;
			transform.position = pos;
		}

		public void Pan(Vector2 v)
		{
			// Pan scale stays 1 while |z| is 15 or less, then grows: at z -30 it is (30-10)/5 = 4.
			Vector3 d = (v / panSpeed) * Mathf.Max(1, (Mathf.Abs(cameraZ) - 10) / 5);
			d += transform.position;
			d.z = cameraZ;
			transform.position = d;
		}
		
		// Update is called once per frame
		void Update ()
		{
			bgPlane.position = new Vector3(transform.position.x, transform.position.y, bgPlane.position.z);
		}
	}
}
