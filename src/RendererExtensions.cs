using UnityEngine;

public static class RendererExtensions
{
	/// <summary>
	/// True while the renderer's position lies inside the camera's view.
	/// </summary>
	public static bool IsVisibleFrom(this Renderer renderer, Camera camera)
	{
		Vector3 point = camera.WorldToViewportPoint(renderer.transform.position);
		return point.x >= 0 && point.x <= 1 && point.y >= 0 && point.y <= 1;
	}
}
