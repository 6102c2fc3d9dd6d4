using RoR2;
using RoR2.Achievements;

namespace HashiramaMod.Modules.Achievements
{
    /// <summary>
    /// Granted when a run played as RequiredCharacterBody ends in a win or an obliteration, at a
    /// difficulty whose scaling value is at least RequiredDifficultyCoefficient.
    /// </summary>
    public abstract class BaseMasteryAchievement : BaseAchievement
    {
        public abstract string RequiredCharacterBody { get; }
        public abstract float RequiredDifficultyCoefficient { get; }

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex(RequiredCharacterBody);
        }

        // The run's end is watched only while the local body is the required one.
        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            Run.onClientGameOverGlobal += OnGameOver;
        }

        public override void OnBodyRequirementBroken()
        {
            Run.onClientGameOverGlobal -= OnGameOver;
            base.OnBodyRequirementBroken();
        }

        private void OnGameOver(Run run, RunReport report)
        {
            GameEndingDef ending = report != null ? report.gameEnding : null;
            if (!ending || !(ending.isWin || ending == RoR2Content.GameEndings.ObliterationEnding)) return;
            DifficultyDef difficulty = DifficultyCatalog.GetDifficultyDef(run.selectedDifficulty);
            if (difficulty != null && difficulty.scalingValue >= RequiredDifficultyCoefficient) Grant();
        }
    }
}
