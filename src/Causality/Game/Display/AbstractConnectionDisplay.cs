/*
 * Base for connection displays, holding a connection's data and renderer and a mesh set by
 * subclasses. Subclasses update the drawn state either between two EnabledState values or from an
 * enabled flag plus several deltas.
 */
using UnityEngine;
using Causality.Game.States;
using Causality.Model.Data;

namespace Causality.Game.Display
{
	public abstract class AbstractConnectionDisplay
	{
	    /// <summary>
	    /// Only subclasses can assign this.
	    /// </summary>
	    public Mesh mesh {get; protected set;}
        public ConnectionVO vo {get; private set;}
        public ConnectionMeshRenderer renderer{get; private set;}
        public bool forceEnabled{get; set;}
		
		public AbstractConnectionDisplay(ConnectionVO vo, ConnectionMeshRenderer renderer)
		{
            this.vo = vo;
            this.renderer = renderer;
		}

        public abstract void UpdateState(EnabledState stateCurrent, EnabledState stateNext, float delta, float totalDelta);
		public abstract void UpdateState(bool enabled, float jumpDelta, float enabledDelta, float totalDelta, float slotDelta);
	}
}
