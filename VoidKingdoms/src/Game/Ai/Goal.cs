/*
 * Base for AI goals: subclasses report completion and perform their action per call, optionally
 * keeping an original goal given at construction.
 */
namespace VoidKingdoms.Game.Ai
{
    public abstract class Goal
    {
        private readonly Goal originalGoal;

        protected Goal(Goal originalGoal = null)
        {
            this.originalGoal = originalGoal;
        }

        public abstract bool IsCompleted { get; }
        public Goal OriginalGoal => originalGoal;

        public abstract void DirectAction();
    }
}
