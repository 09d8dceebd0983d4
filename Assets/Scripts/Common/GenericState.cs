/*
 * Base for state objects with lifecycle hooks, plus helpers that swap the state stored in a
 * caller's field.
 */
namespace Assets.Scripts.Common
{
    public abstract class GenericState
    {
        protected GenericState() {}

        public static readonly GenericState Idle = new IdleSubState();

        // PLUG-INS

        public virtual void Initialize()
        {
        }

        public virtual void PostInitialize()
        {
        }

        public virtual void Update(float deltaTime)
        {
        }

        public virtual void Destroy()
        {
        }

        // OTHER METHODS

        public static void SwitchState<T>(ref T stateField, T newState) where T : GenericState
        {
            // The field is updated first. The new state then initializes before the old one is
            // destroyed, and PostInitialize runs last, so the old state is still alive during
            // Initialize and already gone by PostInitialize. Either state may be null.
            T oldState = stateField;
            stateField = newState;

            if (newState != null)
            {
                newState.Initialize();
            }
            if (oldState != null)
            {
                oldState.Destroy();
            }
            if (newState != null)
            {
                newState.PostInitialize();
            }
        }

        public static void ReturnToState<T>(ref T stateField, T newState) where T : GenericState
        {
            // Unlike SwitchState, no hooks run on the new state; only the old state is destroyed.
            T oldState = stateField;
            stateField = newState;
            if (oldState != null)
            {
                oldState.Destroy();
            }
        }

        private class IdleSubState : GenericState
        {
        }
    }
}
