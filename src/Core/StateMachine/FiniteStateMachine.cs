using System;
using System.Collections.Generic;

namespace _Project.Code.Core.StateMachine
{
    /// <summary>
    /// Holds one state per concrete type. Transitions always exit the current state and enter the
    /// target, even when the target is the current state.
    /// </summary>
    public class FiniteStateMachine<TState> where TState : BaseState
    {
        private readonly Dictionary<Type, TState> _states = new();

        public TState CurrentState { get; private set; }

        /// <summary>
        /// Registers the initial state and enters it.
        /// </summary>
        public FiniteStateMachine(TState initialState)
        {
            AddState(initialState);
            CurrentState = initialState;
            CurrentState.Enter();
        }

        public void AddState(TState state)
        {
            _states[state.GetType()] = state;
        }

        public void TransitionTo<T>() where T : TState
        {
            var next = _states[typeof(T)];
            CurrentState.Exit();
            // Set before Enter, so a transition started inside Enter exits this state.
            CurrentState = next;
            CurrentState.Enter();
        }

        public T GetState<T>() where T : TState
        {
            return _states.TryGetValue(typeof(T), out var state) ? (T)state : null;
        }

        public void Update()
        {
            CurrentState.Update();
        }

        public void FixedUpdate()
        {
            CurrentState.FixedUpdate();
        }
    }
}
