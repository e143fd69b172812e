/*
 * Records one character passing through a teleport pair during a slot, with the destination slot
 * read from the entry teleport's static state at index 0. Equality uses only the character and
 * entry teleport, so Timeline treats a repeat of that pair as the same jump.
 */
using Causality.Game.States;
namespace Causality.Game
{
    using Elements;

    public sealed class TimeJump
    {
        public CharacterElement character {
	    get;
	    private set;
	}

	public TeleportInElement from {
	    get;
	    private set;
	}

	public TeleportOutElement to {
	    get;
	    private set;
	}

	public Timeslot slot {
	    get;
	    private set;
	}

	public Timeline timeline {
	    get;
	    private set;
	}

	public int jumpSlot {
	    get;
	    private set;
	}

        public TimeJump(Timeline timeline, Timeslot slot, CharacterElement character, TeleportInElement from, TeleportOutElement to)
        {
            this.character = character;
            this.from = from;
            this.to = to;
            this.timeline = timeline;
            this.slot = slot;
            this.jumpSlot = (from.GetStaticStateAt(0) as TeleportInState).jumpSlot;
        }

        public override int GetHashCode()
        {
            return character.GetHashCode() + from.GetHashCode();
        }

        /// <summary>
        /// Compares character and from with ==, ignoring slot, timeline and to.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is TimeJump)
            {
                var tj = obj as TimeJump;
                return tj.character == character && tj.from == from;
            }
            return false;
        }
    }
}
