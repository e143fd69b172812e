/*
 * Base for tutorial overlays. Setup stores the engine and display and subscribes to the display's
 * reset event, which calls the overridable OnReset hook. OnDestroy unsubscribes, so Setup must
 * have run before the object is destroyed, or `display` is null.
 */
using UnityEngine;

namespace Causality.Game.Display
{
	public abstract class AbstractTutorialDisplay : MonoBehaviour
	{
		#region public properties


        public GameEngine engine{get; private set;}
        public GameDisplay display{get; private set;}

		#endregion


		#region public methods

        public virtual void Setup(GameEngine engine, GameDisplay display)
        {
            this.engine = engine;
            this.display = display;

            display.EventReset += HandleEventReset;
        }
	
		#endregion


		#region MonoBehaviour

        protected virtual void OnDestroy()
        {
            display.EventReset -= HandleEventReset;
        }
		
		#endregion


		#region private methods

        protected virtual void OnReset()
        {

        }
		
		#endregion


		#region event handlers


        void HandleEventReset (GameDisplay sender)
        {
            OnReset();
        }
		
		#endregion

	}
}
