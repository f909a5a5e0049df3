using Galbetro.Components.Managers;
using static Galbetro.Helpers.Enums;
using Galbetro.Helpers.Pools;
using UnityEngine;

namespace Galbetro.Components.Lighting
{
	/// <summary>
	/// Moves this light to a fixed local position when the poly collapses or the retry is unlocked.
	/// </summary>
	public class PrimaryLight : BaseComponent
	{
		private static int[] EventTypes = new[] {
			EventType.PolyCollapse,
			EventType.UnlockedRetry};
		public override void OnEvent(int eventName, object data)
		{
			switch (eventName)
			{
				case EventType.PolyCollapse:
					transform.localPosition = new Vector3(0.57f, -0.47f, -2.74f);
					break;
				case EventType.UnlockedRetry:
					transform.localPosition = new Vector3(0f, 2f, -2f);
					break;
			}
		}

		public override void SubscribeEvents()
		{
			EventManager.Global.Subscribe(this, EventTypes);
		}
	}
}
