using Galbetro.Components.Managers;
using Galbetro.Data.Assets;
using Galbetro.Helpers;

namespace Galbetro.Components.Manager
{
    /// <summary>
    /// Gives the texts of the player's language, and has every label take them when the game
    /// scene starts.
    /// </summary>
    public class LocalizationManager : BaseComponent
    {
        public static LocalizationManager Instance { get; private set; }

        public LocalizationPack Localizations;

        public Localization CurrentLocalization
        {
            get { return Localizations.GetByLocalizationId(LocalDataHelper.Localization); }
        }

        protected override void Awake()
        {
            Instance = this;
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
            EventManager.Global.Fire(Constants.EventTypes.LocalizationChanged);
        }
    }
}
