/*
 * Keeps a stack of AI goals whose top entry is the current goal. Each Update pops and reports
 * every completed goal on top, then runs the action of the first unfinished goal it reaches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace VoidKingdoms.Game.Ai
{
    public class AiMind
    {
        private readonly Stack<Goal> goals = new Stack<Goal>();

        public IReadOnlyCollection<Goal> Goals => goals;
        public event Action<Goal> GoalCompleted;

        public Goal CurrentGoal => goals.Count == 0 ? null : goals.Peek();

        public void Update()
        {
            // Pop any completed goals
            while (CurrentGoal?.IsCompleted ?? false)
                GoalCompleted?.Invoke(goals.Pop());

            // Execute current goal
            CurrentGoal?.DirectAction();
        }
    }
}
