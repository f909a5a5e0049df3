/*
 * On Android only, loads the player's achievements once local data is available and the social
 * platform is authenticated. It then reports level-based progress from the best level reached each
 * time a level is gained in Levels mode. OnAchievementsLoaded stores the list and reports right
 * away, so progress catches up after loading.
 */
using Galbetro.Components.Managers;
using Galbetro.Factory;
using Galbetro.Helpers;
using static Galbetro.Helpers.Enums;
using Galbetro.Helpers.Pools;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Galbetro.Components.Manager
{
    public class AchievementManager : BaseComponent {
        private static int[] EventTypes = new[] {
            EventType.LevelUp,
            EventType.LocalDataLoaded};
        
        private IAchievement[] Achievements;
        
        public override void SubscribeEvents () 
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                EventManager.Global.Subscribe(this, EventTypes);
            }
        }

        public override void OnEvent(int eventName, object data)
        {
	        switch (eventName)
	        {
		        case EventType.LocalDataLoaded:
			        LoadAchievements();
			        break;
				case EventType.LevelUp:
					OnLevelUp();
					break;
	        }
        }

        private void OnLevelUp()
        {
	        // Until the asynchronous load completes, Achievements is null and level-ups report
	        // nothing.
	        if (LocalDataHelper.GameMode == GameMode.Levels && Achievements != null)
	        {
		        for (int i=0; i<Achievements.Length; i++)
		        {
			        switch (Achievements[i].id)
			        {
				        case "ACHIEVEMENT_ID_LEVEL_20":
					        // Progress is (TopLevel - 1) divided by the target, capped at 100. For
					        // example, a TopLevel of 11 gives 100 * 10 / 20 = 50 percent here.
					        Achievements[i].percentCompleted = Mathf.Min(100f, 100f * (LocalDataHelper.TopLevel - 1) / 20);
					        break;
				        case "ACHIEVEMENT_ID_LEVEL_40":
					        Achievements[i].percentCompleted = Mathf.Min(100f, 100f * (LocalDataHelper.TopLevel - 1) / 40);
					        break;
				        case "ACHIEVEMENT_ID_LEVEL_60":
					        Achievements[i].percentCompleted = Mathf.Min(100f, 100f * (LocalDataHelper.TopLevel - 1) / 60);
					        break;
				        case "ACHIEVEMENT_ID_LEVEL_80":
					        Achievements[i].percentCompleted = Mathf.Min(100f, 100f * (LocalDataHelper.TopLevel - 1) / 80);
					        break;
				        case "ACHIEVEMENT_ID_LEVEL_100":
					        Achievements[i].percentCompleted = Mathf.Min(100f, 100f * (LocalDataHelper.TopLevel - 1) / 100);
					        break;
			        }
			        // Every loaded achievement reports, including ones that match no case above
			        // and so keep their loaded percentage.
			        Achievements[i].ReportProgress(null);
		        }
	        }
        }

        private void LoadAchievements()
        {
            // Without authentication nothing is loaded, so later level-ups do nothing.
            if (SocialManager.Instance.Authenticated)
            {
                Social.LoadAchievements(OnAchievementsLoaded);
            }
        }
        
        private void OnAchievementsLoaded(IAchievement[] achievements)
        {
            Achievements = achievements;
            OnLevelUp();
        }
    }
}
