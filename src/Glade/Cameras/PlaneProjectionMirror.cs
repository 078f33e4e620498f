/*
 * Each frame, places each Projections entry from the viewport position of the Originals entry with
 * the same index, centred on 0.5, scaled, then shifted by the pivot's scaled offset. Viewport x
 * and y become local x and z, and local y is kept. Projections needs at least as many entries as
 * Originals.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Glade.Cameras
{
	public class PlaneProjectionMirror : MonoBehaviour
	{
		public List<Transform> Originals;
		public List<Transform> Projections;
		public Camera Camera;
		public Vector2 ViewportTransfformVector;
		public Vector3 OffsetVector;
		
		public Transform PivotTransform;

		private void Update()
		{
			Vector3 pivotOffset =
				(Vector3) Vector2.Scale(
					Camera.WorldToViewportPoint(PivotTransform.position) - new Vector3(0.5f, 0.5f, 0.5f) + OffsetVector,
					ViewportTransfformVector);
			
			for (int i = 0; i < Originals.Count; ++i)
			{
				// With a scale of (10, 10), an original at viewport (0.75, 0.5) maps to (2.5, 0)
				// before the pivot offset is added; Vector2.Scale drops z.
				Vector3 elementViewportPoint =
					(Vector3) Vector2.Scale(
						Camera.WorldToViewportPoint(Originals[i].position) -
						new Vector3(0.5f, 0.5f, 0.5f), ViewportTransfformVector);

				elementViewportPoint += pivotOffset;

				float currentY = Projections[i].localPosition.y;
				Projections[i].localPosition = new Vector3(elementViewportPoint.x, currentY, elementViewportPoint.y);
			}
		}
	}
}
