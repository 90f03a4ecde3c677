/*
 * Renders a camera once into the given render texture and copies the result into a new Texture2D
 * that the caller owns. It then restores the active texture and the camera's target.
 */
using UnityEngine;

public static class ScreenshotUtil
{	
	public static Texture2D TakeScreenshot(Camera camera, RenderTexture targetTexture)
	{
		RenderTexture originalRenderTexture = RenderTexture.active;
		
		RenderTexture originalTargetTexture = camera.targetTexture;
		camera.targetTexture = targetTexture;
		RenderTexture.active = camera.targetTexture;
		camera.Render();

		Texture2D output = new Texture2D (targetTexture.width, targetTexture.height);
		// ReadPixels copies from RenderTexture.active, which is why that was set before rendering.
		output.ReadPixels (new Rect (0, 0, targetTexture.width, targetTexture.height), 0, 0);
		output.Apply ();

		RenderTexture.active = originalRenderTexture;
		camera.targetTexture = originalTargetTexture;
		
		return output;
	}
}
