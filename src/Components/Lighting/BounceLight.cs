using Galbetro.Components.Managers;
using static Galbetro.Helpers.Enums;
using Galbetro.Helpers.Pools;
using UnityEngine;

namespace Galbetro.Components.Lighting
{
	/// <summary>
	/// Moves this light to a fixed local position when the poly collapses or the retry is unlocked.
	/// </summary>
	public class BounceLight : BaseComponent
	{
		private static int[] EventTypes = new[] {
			EventType.PolyCollapse,
			EventType.UnlockedRetry};
		public override void OnEvent(int eventName, object data)
		{
			switch (eventName)
			{
				case EventType.PolyCollapse:
					transform.localPosition = new Vector3(4.6f, 3.6f, -2.9f);
					break;
				case EventType.UnlockedRetry:
					transform.localPosition = new Vector3(2f, -0.2f, -6f);
					break;
			}
		}

		public override void SubscribeEvents()
		{
			EventManager.Global.Subscribe(this, EventTypes);
		}
	}
}
