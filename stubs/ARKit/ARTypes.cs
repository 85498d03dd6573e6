// Stand-in for the ARKit plug-in's data types (Unity's ARKit plug-in: UnityARCamera, ARPoint, ARHitTestResultType, ARHitTestResult, UnityARMatrixOps): what the hit test and the frame event carry.
namespace UnityEngine.XR.iOS
{
	/// <summary>
	/// The camera of a tracked frame.
	/// </summary>
	public struct UnityARCamera
	{
	}

	/// <summary>
	/// A point of the camera's view, in viewport coordinates (0 to 1).
	/// </summary>
	public struct ARPoint
	{
		public double x;
		public double y;
	}

	public enum ARHitTestResultType : long
	{
		ARHitTestResultTypeFeaturePoint = 1
	}

	public struct ARHitTestResult
	{
		/// <summary>
		/// Where the hit is, in ARKit's right-handed space.
		/// </summary>
		public Matrix4x4 worldTransform;
	}

	public static class UnityARMatrixOps
	{
		/// <summary>
		/// The position of an ARKit transform in Unity's left-handed space (z flipped).
		/// </summary>
		public static Vector3 GetPosition(Matrix4x4 matrix)
		{
			return new Vector3(matrix.m03, matrix.m13, -matrix.m23);
		}
	}
}
