// Stand-in for UnityARSessionNativeInterface (Unity's ARKit plug-in: the AR session): the device has no camera, so no frame comes and a hit test misses, unless a test sets the plane that the camera sees; then frames come and a hit test answers where the ray meets that plane.
using System.Collections.Generic;

namespace UnityEngine.XR.iOS
{
	public delegate void ARFrameUpdate(UnityARCamera camera);

	/// <summary>
	/// The AR session. The world that the device's camera sees is <see cref="Plane"/>, set by a test; the
	/// camera is the one that the running UnityARCameraManager drives.
	/// </summary>
	public class UnityARSessionNativeInterface
	{
		private static UnityARSessionNativeInterface s_session;

		/// <summary>
		/// The flat surface in front of the device's camera, in world space: a point on it and its normal.
		/// Null (the default): no camera, so no frame comes and every hit test misses.
		/// </summary>
		public static (Vector3 point, Vector3 normal)? Plane;

		/// <summary>
		/// A camera frame has been tracked (once a frame while the session runs and a camera sees).
		/// </summary>
		public static event ARFrameUpdate ARFrameUpdatedEvent;

		/// <summary>
		/// The camera that the running camera manager drives; null while none runs.
		/// </summary>
		internal Camera m_camera;

		public static UnityARSessionNativeInterface GetARSessionNativeInterface()
		{
			if (s_session == null)
			{
				s_session = new UnityARSessionNativeInterface();
			}
			return s_session;
		}

		/// <summary>
		/// The session draws no camera image, so its clip planes change nothing here.
		/// </summary>
		public void SetCameraClipPlanes(float nearZ, float farZ)
		{
		}

		/// <summary>
		/// Casts the ray of the camera through the point (in viewport coordinates, 0 to 1) and answers
		/// where it meets the plane, in ARKit's right-handed space; no plane, no camera or no meeting
		/// in front of the camera gives no hit.
		/// </summary>
		public List<ARHitTestResult> HitTest(ARPoint point, ARHitTestResultType types)
		{
			List<ARHitTestResult> hits = new List<ARHitTestResult>();
			if (Plane == null || m_camera == null)
			{
				return hits;
			}
			Vector3 origin = m_camera.transform.position;
			Vector3 direction = m_camera.ViewportToWorldPoint(new Vector3((float)point.x, (float)point.y, 1f)) - origin;
			Vector3 planePoint = Plane.Value.point;
			Vector3 normal = Plane.Value.normal;
			float facing = Vector3.Dot(direction, normal);
			if (Mathf.Approximately(facing, 0f))
			{
				return hits;
			}
			float distance = Vector3.Dot(planePoint - origin, normal) / facing;
			if (distance < 0f)
			{
				return hits;
			}
			Vector3 hit = origin + direction * distance;
			Matrix4x4 worldTransform = Matrix4x4.identity;
			worldTransform.m03 = hit.x;
			worldTransform.m13 = hit.y;
			worldTransform.m23 = -hit.z;
			hits.Add(new ARHitTestResult { worldTransform = worldTransform });
			return hits;
		}

		/// <summary>
		/// A frame of the running session: tracked only while a camera sees the plane.
		/// </summary>
		internal void UpdateFrame()
		{
			if (Plane != null && ARFrameUpdatedEvent != null)
			{
				ARFrameUpdatedEvent(new UnityARCamera());
			}
		}
	}
}
