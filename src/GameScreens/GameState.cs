namespace Wizard.GameScreens
{
    /// <summary>
    /// What the game screen is doing: the base game, the gamble, the pay table, the menu, the
    /// steps of the free-games feature, and running out of credits and refilling.
    /// </summary>
    enum GameState
    {
        Normal,
        Choose,
        GambleCards,
        GambleCardsLoading,
        PayTable,
        PayTableLoading,
        Exiting,
        FeatureStartAnimation,
        FeatureStartSplash,
        FeatureStart,
        FeatureDialogSplash,
        FeatureEnd,
        FeatureEndAnimation,
        FeatureEndSplash,
        FeatureRetrigger,
        OutOfCredits,
        RefillStarted,
        Refilling,
        MenuLoading,
        Menu
    }
}
