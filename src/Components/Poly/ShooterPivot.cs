namespace Galbetro.Components.Poly
{
    /// <summary>
    /// Holds the shooters: how many the game supports and how many are firing now.
    /// </summary>
    public class ShooterPivot : BaseComponent
    {
        public static ShooterPivot Instance { get; private set; }

        public int SupportedShooterCount = 1;
        public int ShooterCount = 1;

        protected override void Awake()
        {
            Instance = this;
            base.Awake();
        }
    }
}
