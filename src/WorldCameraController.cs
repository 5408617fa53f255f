using UnityEngine;

/// <summary>
/// The world map camera. LoadAnimation zooms it in, the transition shown while the portal menu
/// loads.
/// </summary>
public class WorldCameraController : MonoBehaviour
{
	public static WorldCameraController shared;

	public float zoomedSize = 0.5f;
	public float zoomSpeed = 6f;

	Camera mCamera;
	bool mZooming = false;

	void Awake()
	{
		shared = this;
		mCamera = GetComponent<Camera>();
	}

	public void LoadAnimation()
	{
		mZooming = true;
	}

	void Update()
	{
		if (mZooming)
		{
			mCamera.orthographicSize = MyMath.Lerp(mCamera.orthographicSize, zoomedSize, DeltaTime.time * zoomSpeed);
		}
	}
}
