// Stand-in for UnityARCameraManager (Unity's ARKit plug-in): while enabled it runs the AR session with its camera, one session frame a game frame.
namespace UnityEngine.XR.iOS
{
	/// <summary>
	/// Runs the AR session for the camera in <see cref="m_camera"/>.
	/// </summary>
	public class UnityARCameraManager : MonoBehaviour
	{
		public Camera m_camera;

		private void Update()
		{
			UnityARSessionNativeInterface session = UnityARSessionNativeInterface.GetARSessionNativeInterface();
			session.m_camera = m_camera;
			session.UpdateFrame();
		}

		private void OnDisable()
		{
			UnityARSessionNativeInterface session = UnityARSessionNativeInterface.GetARSessionNativeInterface();
			if (session.m_camera == m_camera)
			{
				session.m_camera = null;
			}
		}
	}
}
