/*
 * Maps each saved setting to a PlayerPrefs key, with a default used while that key was never
 * stored. Bools are kept as ints 1 and 0, enums as their ints, and the ad time as ticks. Setters
 * only mark values dirty until a flush writes them.
 */
using System;
using Galbetro.Data.Assets;
using Galbetro.Helpers;

namespace Galbetro.Components.Managers
{
    /// <summary>
    /// The player's saved data, kept in PlayerPrefs through CachedPlayerPrefs; callers flush it
    /// when they save.
    /// </summary>
    public static class LocalDataHelper
    {
        public static Enums.GameMode GameMode
        {
            // A new player starts in Levels; a stored int with no matching enum member is cast
            // through unchanged.
            get { return (Enums.GameMode)CachedPlayerPrefs.GetInt("GameMode", (int)Enums.GameMode.Levels); }
            set { CachedPlayerPrefs.SetInt("GameMode", (int)value); }
        }

        public static int TopLevel
        {
            // Defaults to 1, so the first level counts as reached, while TopScore starts at 0.
            get { return CachedPlayerPrefs.GetInt("TopLevel", 1); }
            set { CachedPlayerPrefs.SetInt("TopLevel", value); }
        }

        public static int TopScore
        {
            get { return CachedPlayerPrefs.GetInt("TopScore", 0); }
            set { CachedPlayerPrefs.SetInt("TopScore", value); }
        }

        public static int LosingStreak
        {
            get { return CachedPlayerPrefs.GetInt("LosingStreak", 0); }
            set { CachedPlayerPrefs.SetInt("LosingStreak", value); }
        }

        public static int PlayCount
        {
            get { return CachedPlayerPrefs.GetInt("PlayCount", 0); }
            set { CachedPlayerPrefs.SetInt("PlayCount", value); }
        }

        public static int LastLevelShared
        {
            get { return CachedPlayerPrefs.GetInt("LastLevelShared", 0); }
            set { CachedPlayerPrefs.SetInt("LastLevelShared", value); }
        }

        public static bool OfferReview
        {
            // True when the key is absent or holds 1, and false for any other stored int, so it
            // reads true for a new player.
            get { return CachedPlayerPrefs.GetInt("OfferReview", 1) == 1; }
            set { CachedPlayerPrefs.SetInt("OfferReview", value ? 1 : 0); }
        }

        public static bool NotifyEndless
        {
            get { return CachedPlayerPrefs.GetInt("NotifyEndless", 1) == 1; }
            set { CachedPlayerPrefs.SetInt("NotifyEndless", value ? 1 : 0); }
        }

        /// <summary>
        /// Set only by PurchaseManager, on a purchase or restore the store confirms.
        /// </summary>
        public static bool Premium
        {
            // Off until a confirmed purchase or restore stores 1; the setter is internal to this
            // assembly.
            get { return CachedPlayerPrefs.GetInt("Premium", 0) == 1; }
            internal set { CachedPlayerPrefs.SetInt("Premium", value ? 1 : 0); }
        }

        public static bool PremiumPrompted
        {
            get { return CachedPlayerPrefs.GetInt("PremiumPrompted", 0) == 1; }
            set { CachedPlayerPrefs.SetInt("PremiumPrompted", value ? 1 : 0); }
        }

        public static DateTime LastAd
        {
            // The long tick count is kept as a string, since an int pref cannot hold it. The
            // default "0" gives DateTime.MinValue, and a stored string that is not a number makes
            // long.Parse throw.
            get { return new DateTime(long.Parse(CachedPlayerPrefs.GetString("LastAd", "0"))); }
            set { CachedPlayerPrefs.SetString("LastAd", Convert.ToString(value.Ticks)); }
        }

        public static bool Sound
        {
            get { return CachedPlayerPrefs.GetInt("Sound", 1) == 1; }
            set { CachedPlayerPrefs.SetInt("Sound", value ? 1 : 0); }
        }

        public static bool Music
        {
            get { return CachedPlayerPrefs.GetInt("Music", 1) == 1; }
            set { CachedPlayerPrefs.SetInt("Music", value ? 1 : 0); }
        }

        public static Enums.Languages Localization
        {
            // Without a saved choice this is Localization's DefaultLanguage.
            get { return (Enums.Languages)CachedPlayerPrefs.GetInt("Localization", (int)Data.Assets.Localization.DefaultLanguage); }
            set { CachedPlayerPrefs.SetInt("Localization", (int)value); }
        }
    }
}
