using Galbetro.Data.Assets;

namespace Galbetro.Components.Manager
{
    /// <summary>
    /// The colour scheme of this run: the one the loader picked for the loading screen.
    /// </summary>
    public class ColorSchemeManager : BaseComponent
    {
        public static ColorScheme LoadingColorScheme;

        public static ColorSchemeManager Instance { get; private set; }

        public ColorScheme CurrentColorScheme { get; private set; }

        protected override void Awake()
        {
            Instance = this;
            CurrentColorScheme = LoadingColorScheme;
            base.Awake();
        }
    }
}
