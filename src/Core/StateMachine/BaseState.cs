namespace _Project.Code.Core.StateMachine
{
    /// <summary>
    /// A state of a FiniteStateMachine: entered and exited on transitions, ticked while current.
    /// </summary>
    public abstract class BaseState
    {
        public abstract void Enter();

        public abstract void Exit();

        public virtual void Update()
        {
        }

        public virtual void FixedUpdate()
        {
        }
    }
}
