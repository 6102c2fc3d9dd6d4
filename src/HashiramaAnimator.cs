namespace HashiramaMod.Survivors.Hashirama
{
    /// <summary>
    /// Animator state names on the "FullBody, Override" layer, one per combo step. Each table is
    /// as long as the combo that indexes it.
    /// </summary>
    public static class HashiramaAnimator
    {
        public static readonly string[] SwingStates = { "WoodSwing0", "WoodSwing1", "WoodSwing2", "WoodSwing3" };
        public static readonly string[] AirSwingStates = { "WoodAirSwing0", "WoodAirSwing1" };
        public static readonly string[] SageStates = { "SageSwing0", "SageSwing1", "SageSwing2", "SageSwing3" };
        public static readonly string[] SageAirStates = { "SageAirSwing0", "SageAirSwing1", "SageAirSwing2" };
        public static readonly string[] GolemStates = { "GolSwing0", "GolSwing1", "GolSwing2", "GolSwing3" };
    }
}
