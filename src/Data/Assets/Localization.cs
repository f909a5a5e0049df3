/*
 * One language's UI strings stored as an asset, plus DefaultLanguage, which picks a language from
 * the device's system language.
 */
using UnityEngine;
using Galbetro.Helpers;

namespace Galbetro.Data.Assets
{
    public class Localization : ScriptableObject
    {
        /// <summary>
        /// The key that LocalizationPack.GetByLocalizationId matches against.
        /// </summary>
        public Enums.Languages LocalizationId;

        public string LocalizationName;

        /// <summary>
        /// Multiline only enlarges the inspector's editing box; the values are plain strings.
        /// </summary>
        [Multiline]
        public string PremiumPrompt;

        [Multiline]
        public string RestorePurchases;

        [Multiline]
        public string Restoring;

        [Multiline]
        public string RestoreFailed;
        
        [Multiline]
        public string Purchasing;
        
        [Multiline]
        public string PurchaseFailed;
        
        [Multiline]
        public string EnableSound;
        
        [Multiline]
        public string DisableSound;
        
        [Multiline]
        public string EnableMusic;
        
        [Multiline]
        public string DisableMusic;
        
        /// <summary>
        /// Used as a format string with the level caption as {0}, so any literal braces must be
        /// doubled.
        /// </summary>
        [Multiline]
        public string Level;
        
        [Multiline]
        public string Endless;
        
        [Multiline]
        public string Perfect;
        
        [Multiline]
        public string Streak;
        
        [Multiline]
        public string SecondChance;
        
        [Multiline]
        public string PremiumSecondChance;
        
        [Multiline]
        public string TryEndless;
        
        [Multiline]
        public string Rate;
        
        [Multiline]
        public string NewTopScore;

        [Multiline]
        public string PlayAgain;
        
        [Multiline]
        public string ChallengeFriends;

        [Multiline]
        public string Options;
        
        [Multiline]
        public string LevelSelect;
        
        [Multiline]
        public string LanguageSelect;
        
        [Multiline]
        public string Save;
        
        [Multiline]
        public string Sure;
        
        [Multiline]
        public string NoThanks;
        
        /// <summary>
        /// Formatted with the share value as {0} when a share is offered, so any literal braces
        /// must be doubled.
        /// </summary>
        [Multiline]
        public string SharePrompt;
        
        [Multiline]
        public string Share;
        
        [Multiline]
        public string Continue;

        [Multiline]
        public string Headphones;

        [Multiline]
        public string Me;

        [Multiline]
        public string PrivacyPolicy;

        public static Enums.Languages DefaultLanguage
        {
            get
            {
                // System languages not listed here fall back to English.
                switch(Application.systemLanguage)
                {
                    case SystemLanguage.Russian:
                        return Enums.Languages.Russian;
                    case SystemLanguage.German:
                        return Enums.Languages.German;
                    case SystemLanguage.Spanish:
                        return Enums.Languages.Spanish;
                    case SystemLanguage.Portuguese:
                        return Enums.Languages.Portugese;
                    case SystemLanguage.French:
                        return Enums.Languages.French;
                    case SystemLanguage.Italian:
                        return Enums.Languages.Italian;
                    // The generic Chinese value maps to Traditional Chinese; only
                    // ChineseSimplified selects Simplified Chinese.
                    case SystemLanguage.Chinese:
                    case SystemLanguage.ChineseTraditional:
                        return Enums.Languages.TraditionalChinese;
                    case SystemLanguage.ChineseSimplified:
                        return Enums.Languages.SimplifiedChinese;
                    case SystemLanguage.Korean:
                        return Enums.Languages.Korean;
                    case SystemLanguage.Japanese:
                        return Enums.Languages.Japanese;
                    default:
                        return Enums.Languages.English;
                }
            }
        }
    }
}
