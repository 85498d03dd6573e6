using UnityEngine;

/// <summary>
/// Shifts where a camera's perspective lines meet, without moving the camera: the projection is sheared by the
/// offset, in viewport halves (0.5 moves the vanishing point a quarter of the view to the right).
/// </summary>
public static class OffsetVanishingPoint
{
	public static void SetVanishingPoint(Camera camera, Vector2 offset)
	{
		if (camera == null)
		{
			return;
		}

		camera.ResetProjectionMatrix();
		Matrix4x4 projection = camera.projectionMatrix;
		projection[0, 2] = offset.x;
		projection[1, 2] = offset.y;
		camera.projectionMatrix = projection;
	}
}
