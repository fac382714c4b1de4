// Stand-in for the engine's UnityEngine.Camera: an orthographic view whose maps between screen and world are real; it renders nothing.
namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		float? m_Aspect;

		public float orthographicSize { get; set; } = 5f;
		public RenderTexture targetTexture { get; set; }

		// The first enabled camera tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (Camera camera in FindObjectsOfType<Camera>())
				{
					if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
					{
						return camera;
					}
				}
				return null;
			}
		}

		public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
		public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

		// Width over height of the target unless set.
		public float aspect
		{
			get => m_Aspect ?? pixelWidth / (float)pixelHeight;
			set => m_Aspect = value;
		}

		// Screen pixels (z: distance in front of the camera) to world space.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 local = new Vector3(
				(position.x / pixelWidth * 2f - 1f) * orthographicSize * aspect,
				(position.y / pixelHeight * 2f - 1f) * orthographicSize,
				position.z);
			return transform.position + transform.rotation * local;
		}

		// World space to screen pixels, z being the distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3(
				(local.x / (orthographicSize * aspect) + 1f) * 0.5f * pixelWidth,
				(local.y / orthographicSize + 1f) * 0.5f * pixelHeight,
				local.z);
		}

		public void RenderWithShader(Shader shader, string replacementTag)
		{
		}
	}
}
