/*
 * Sets the camera's field of view from the aspect ratio, blending between the starting portrait
 * FoV and a narrower landscape FoV. On Windows players it also cycles through a configured list of
 * window resolutions. Awake records the starting FoV before the first resolution change uses it.
 */
using System.Collections.Generic;
using Galbetro.Components.Managers;
using Galbetro.Helpers.Pools;
using UnityEngine;

namespace Galbetro.Components.Cameras
{
	public class MainCamera : BaseCamera
	{
		private static int[] EventTypes = new[] {
			EventType.ZoomCamera,
			EventType.NextResolution};
		public List<Vector2> Resolutions;

		protected int ResolutionIndex = -1;

		protected float LandscapeAspect
		{
			get 
			{
				float aspect = (float)Screen.width / Screen.height;
				if (aspect < 1f)
				{
					aspect = 1f / aspect;
				}

				return aspect;
			}
		}
		protected float PortraitFoV, LandscapeFoV;
		
		protected override void Awake()
		{
			base.Awake();
			InitZoom();
			NextResolution();
		}
		
		protected void NextResolution()
		{
			if (Application.platform == RuntimePlatform.WindowsPlayer)
			{
				// ResolutionIndex starts at -1, so the first call selects index 0. Resolutions
				// must not be empty here, because the index wraps with modulo Count.
				ResolutionIndex = (ResolutionIndex + 1)%Resolutions.Count;
				Screen.SetResolution((int)Resolutions[ResolutionIndex].x, (int)Resolutions[ResolutionIndex].y, false);
				SetZoom(Resolutions[ResolutionIndex].x / Resolutions[ResolutionIndex].y);
			}
		}

		public override void SubscribeEvents()
		{
			EventManager.Global.Subscribe(this, EventTypes);
		}

		public override void OnEvent(int eventName, object data)
		{
			switch (eventName)
			{
				case EventType.ZoomCamera:
					SetZoom((float)data);
					break;
				case EventType.NextResolution:
					NextResolution();
					break;
			}
		}
		
		private void SetZoom(float aspect)
		{
			const float wideAspect = 16f / 9f;
			float currentAspect = LandscapeAspect;
			// Mathf.Lerp clamps t, so a 16:9 screen gives factor 1 and narrower screens give up to
			// 1.2; a 4:3 screen gives t = 0.57, a factor of about 1.11.
			float lerpFoV = Mathf.Lerp(1f, 1.2f, (wideAspect - currentAspect) / (wideAspect - 1f));
			// 0.5625 is 9:16, so aspect 0.5625 gives PortraitFoV and 16:9 gives LandscapeFoV. With
			// a PortraitFoV of 60, the landscape FoV is 33.75.
			float fov = Mathf.Lerp(PortraitFoV, LandscapeFoV, (aspect - 0.5625f) / (wideAspect - 0.5625f));
			Camera.fieldOfView = fov * lerpFoV;
		}

		private void InitZoom()
		{
			PortraitFoV = Camera.fieldOfView;
			LandscapeFoV = PortraitFoV * 0.5625f;
		}
	}
}
