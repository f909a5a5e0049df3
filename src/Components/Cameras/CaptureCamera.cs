/*
 * Renders the main camera off screen and saves the result as a PNG under the persistent data path.
 * The CaptureScreenshot event produces a one-off file with a timestamp in its name.
 * ShareScreenshot produces a share image and hands it to ShareFactory with a score or level
 * message. Both coroutines wait for end of frame, point Camera.main at a render texture, render,
 * then make that texture active so its pixels can be read into a Texture2D.
 */
using System.Collections;
using System.IO;
using System.Text;
using Galbetro.Components.Managers;
using Galbetro.Components.Poly;
using Galbetro.Factory;
using Galbetro.Helpers;
using static Galbetro.Helpers.Enums;
using Galbetro.Helpers.Pools;
using UnityEngine;

namespace Galbetro.Components.Cameras
{
	public class CaptureCamera : BaseComponent
	{
		private static int[] EventTypes = new[] {
			EventType.CaptureScreenshot};
		public static CaptureCamera Instance { get; private set; }
		
		protected RenderTexture renderTexture;
		protected Texture2D imageTexture;
		protected string ImagePath;
		/// <summary>
		/// True from ShareScreenshot until the share coroutine has written its file, so repeated
		/// taps start only one capture.
		/// </summary>
		protected bool Capturing;
		protected StringBuilder ShareMessage = new StringBuilder(100);
		
		public override void SubscribeEvents()
		{
			EventManager.Global.Subscribe(this, EventTypes);
		}

		public override void OnEvent(int eventName, object data)
		{
			switch (eventName)
			{
				case EventType.CaptureScreenshot:
					StartCoroutine(CaptureScreenshot());
					break;
			}
		}
		
		/// <summary>
		/// Created on first use at the screen size of that moment and kept for all later shares.
		/// </summary>
		protected RenderTexture RenderTexture
		{
			get
			{
				if (renderTexture == null)
				{
					renderTexture = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
				}
				return renderTexture;
			}
		}
		
		protected Texture2D ImageTexture
		{
			get
			{
				if (imageTexture == null)
				{
					imageTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
				}
				return imageTexture;
			}
		}
		
		protected override void Awake()
		{
			Instance = this;
			ImagePath = Application.persistentDataPath + "/share.png";
			base.Awake();
		}

		public void ShareScreenshot()
		{
			if (!Capturing)
			{
				Capturing = true;
				StartCoroutine(CaptureShareScreenshot());
			}
		}
		
		protected IEnumerator CaptureScreenshot()
		{
			yield return new WaitForEndOfFrame();

			// A fresh texture is made for each capture and destroyed at the end; this local hides
			// the field of the same name.
			RenderTexture renderTexture = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
			Camera.main.targetTexture = renderTexture;
			Camera.main.Render();  
			RenderTexture.active = null;
			Camera.main.targetTexture = null;
			yield return null;
     
			RenderTexture.active = renderTexture;
			Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);
			Rect captureRect = new Rect(0, 0, texture.width, texture.height);
			texture.ReadPixels (captureRect, 0, 0);
			texture.Apply(false);
			RenderTexture.active = null;
     
			byte[] bytes = texture.EncodeToPNG();
			// The file name is the current tick count, so each capture writes a new file rather
			// than overwriting one.
			File.WriteAllBytes(Application.persistentDataPath + "/" + System.DateTime.Now.Ticks + ".png", bytes);
			Destroy(renderTexture);
			Destroy(texture);
		}
		
		protected IEnumerator CaptureShareScreenshot()
		{
			yield return Constants.Wait.EndOfFrame;
			// Bit 32 of the culling mask is ORed in for this one render and toggled with XOR right
			// after it, so that layer takes part in the share image.
			Camera.main.cullingMask |= 32;
			Camera.main.targetTexture = RenderTexture;
			Camera.main.Render();
			Camera.main.cullingMask ^= 32;
			RenderTexture.active = null;
			Camera.main.targetTexture = null;

			RenderTexture.active = RenderTexture;
			Rect captureRect = new Rect(0, 0, ImageTexture.width, ImageTexture.height);
			ImageTexture.ReadPixels (captureRect, 0, 0);
			ImageTexture.Apply(false);
			RenderTexture.active = null;
			byte[] bytes = ImageTexture.EncodeToPNG();

			// ImagePath is fixed, so each share overwrites the previous share image.
			File.WriteAllBytes(ImagePath, bytes);

			// Setting Length to 0 empties the reused builder before composing this share's
			// message.
			ShareMessage.Length = 0;
			if (LocalDataHelper.GameMode == GameMode.Endless)
			{
				ShareMessage.Append("I got ");
				ShareMessage.Append(System.Convert.ToString(Polymaster.Instance.Score));
				ShareMessage.Append(" points");
			}
			else
			{
				ShareMessage.Append("I got to Level ");
				ShareMessage.Append(Polymaster.Instance.StartLevelText);
			}

			ShareMessage.Append(" in #Galbetro! www.puzzle-game.example");
			// Cleared before the share call, so a new share can start while the share sheet is
			// still open.
			Capturing = false;
			ShareFactory.ShareImage(ImagePath, ShareMessage.ToString());
		}
	}
}
