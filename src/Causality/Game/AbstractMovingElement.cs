/*
 * Base for elements that walk across floor tiles and pick a direction each timeslot.
 * GetNextDirection tests candidate directions in a fixed order through CanMoveInDirection.
 * CanMoveInDirection refuses a neighbour tile where another character stands at the exit. It then
 * requires that the current tile lets the element leave and the neighbour lets it enter.
 */
using Causality.Game.Elements;
using Causality.Game.States;
using UnityEngine;

namespace Causality.Game
{
	public abstract class AbstractMovingElement : AbstractElement
	{
		//--------------------------------------
		//  CONSTRUCTOR
		//--------------------------------------

		public AbstractMovingElement (Causality.Model.Data.ElementVO vo)
			: base (vo)
		{
		}

		public AbstractMovingElement (bool isStatic, int sortOrder)
			: base (isStatic, sortOrder)
		{
		}

		/// <summary>
		/// Tries straight ahead, then a right turn, then a left turn, then back. The
		/// first passable direction wins. If none passes, it returns false and leaves nextDirection
		/// unchanged.
		/// </summary>
		protected bool GetNextDirection (Direction currentDirection, FloorTile tile, Timeline timeline, Timeslot timeSlot, ref Direction nextDirection)
		{
			if (CanMoveInDirection (tile, currentDirection, timeSlot, timeline)) {
				nextDirection = currentDirection;
			} else if (CanMoveInDirection (tile, GameDefs.GetRightTurnDirection (currentDirection), timeSlot, timeline)) {
				nextDirection = GameDefs.GetRightTurnDirection (currentDirection);
			} else if (CanMoveInDirection (tile, GameDefs.GetLeftTurnDirection (currentDirection), timeSlot, timeline)) {
				nextDirection = GameDefs.GetLeftTurnDirection (currentDirection);
			} else if (CanMoveInDirection (tile, GameDefs.GetOppositeDirection (currentDirection), timeSlot, timeline)) {
				nextDirection = GameDefs.GetOppositeDirection (currentDirection);
			} else {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Other characters are checked only when a neighbour exists; the tile rules at the end are
		/// applied in every case.
		/// </summary>
		protected bool CanMoveInDirection (FloorTile current, Direction direction, Timeslot slot, Timeline timeline)
		{
			FloorTile next = current.GetNeighbourAt (direction);
			if (next != null) {		
				Timeslot prevSlot = slot.prev;
				for (int i = 0, len = timeline.charactersCount; i < len; ++i) {
					CharacterElement element = timeline.characters [i];
					if (element == this)
						continue;

					// The element itself is skipped so it never blocks its own move.
					CharacterState state = slot.GetStateForElement (element) as CharacterState;
					// A character with no state in this slot falls back to its state from the
					// previous slot, if that slot exists.
					if (state == null && prevSlot != null) {
						state = prevSlot.GetStateForElement (element) as CharacterState;
					}

					// Blocks only a character that is at the exit and whose x and z equal the
					// neighbour's startX and startZ.
					if (state != null && state.IsAtExit && state.x == next.startX && state.z == next.startZ)
						return false;
				}
			}

			// CanMoveFrom runs first, and the null check stops next.CanMoveTo from running on a
			// missing neighbour.
			return current.CanMoveFrom (direction, slot) && next != null && next.CanMoveTo (direction, slot);
		}
	}
}
