/*
 * Base for touch-input states; subclasses override only the down, move or up handlers they need,
 * because each default ignores the event.
 */
using UnityEngine;

namespace Assets.Scripts.Runtime
{
    public abstract class InputState
    {
        /// <summary>
        /// Fixed at construction so each subclass can act through the same controller.
        /// </summary>
        protected readonly InputController controller;

        protected InputState(InputController controller)
        {
            this.controller = controller;
        }

        public virtual void OnTouchDown(Vector3 pos, int finger)
        {
         
        }

        public virtual void OnTouchMove(Vector3 pos, int finger)
        {
         
        }

        public virtual void OnTouchUp(Vector3 pos, int finger)
        {
          
        }
    }
}
