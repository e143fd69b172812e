/*
 * Shows a floor tile whose tentacle grabs characters as its enabled slot nears, timing its clips
 * against progress through the whole timeline. Both Setup overloads run Init to show edge pieces
 * by neighbour and to cache the main tentacle and the Animation. Only the live overload spawns the
 * separate grab tentacle and takes the slot count from the engine. The static overload leaves
 * _animationGrab null and uses 10 slots. LerpState maps totalDelta into a window around the
 * enabled slot and drives both clips through SetAnimation.
 */
using Causality.Game.Elements;
using Causality.Game.States;
using UnityEngine;

namespace Causality.Game.Display.Elements
{
    public sealed class DeathZoneDisplay : AbstractElementDisplay
    {
        private const string kClipName = "AnimationDeathBlock";
        private const string kClipGrabName = "TentacleGrab";

        private Transform _tentacleMain;
        private Animation _animationGrab;
        private Animation _animation;
        /// <summary>
        /// Divisor that turns slot indices into fractions of the timeline, for comparison with
        /// totalDelta.
        /// </summary>
        private float _totalSlots;

        private void Init(FloorTile tile)
        {
            transform.FindChild("TilePivot/FloorTileSet/FloorTileBack").gameObject.SetActive(tile.HasNeighbourAt(Direction.Back));
            transform.FindChild("TilePivot/FloorTileSet/FloorTileDown").gameObject.SetActive(tile.HasNeighbourAt(Direction.Down));
            transform.FindChild("TilePivot/FloorTileSet/FloorTileUp").gameObject.SetActive(tile.HasNeighbourAt(Direction.Up));
            transform.FindChild("TilePivot/FloorTileSet/FloorTileForward").gameObject.SetActive(tile.HasNeighbourAt(Direction.Forward));

            _tentacleMain = transform.FindChild("Tentacle_0002:TentacleMesh");
            _animation = GetComponent<Animation>();
        }

        public override void Setup(AbstractElementState staticState, FloorTile tile, ElementTile element)
        {
            base.Setup(staticState, tile, element);
            _totalSlots = 10;
            Init(tile);
        }

        public override void Setup(AbstractElement element, FloorTile tile, GameDisplay display)
        {
            Init(tile);
            this.element = element;
            _totalSlots = (element.engine.timeSlots - 1);

            const string kGrabTentacleResource = ResourceDefs.kPrefabsGameDisplay + "PrefabGrabTentacle";
            _animationGrab = UtilsGeneric.InstantiateFromResource<Animation>(kGrabTentacleResource, transform, true);
            _animationGrab.transform.localPosition = new Vector3(0, 0, 0);

            SetPosition(element.startX, element.startZ);
        }

        public override void LerpState(AbstractElementState current, AbstractElementState next, AbstractElementState prev, float delta, float totalDelta)
        {
            var currentDez = current as DeathZoneState;

            // The window opens two slots before the enabled slot and closes one after it: with 10
            // slots and enabledSlot 5 it spans 0.3 to 0.6.
            float trigger = (currentDez.enabledSlot - 2) / _totalSlots;
            float endOfAnim = (currentDez.enabledSlot + 1) / _totalSlots;

            float lerpedDelta = Mathf.Clamp01(UtilsMath.GetScalarBetween(totalDelta, trigger, endOfAnim));

            // With enabledSlot -1 the else branch poses the block at time 0 and hides any grab
            // tentacle.
            if (lerpedDelta >= 0 && lerpedDelta <= 1 && currentDez.enabledSlot != -1)
            {
                if (_animationGrab != null)
                {
                    // Characters come from the state at the enabled slot, not the current one, so
                    // the grab keeps one facing for the whole window.
                    SetupCharacters(current.slot.timeline.GetSlotAt(currentDez.enabledSlot).GetStateForElement(current.element) as DeathZoneState, lerpedDelta);
                }
                SetAnimation(true, lerpedDelta);
            }
            else
            {
                SetAnimation(false, 0f);

                if (_animationGrab != null)
                {
                    _animationGrab.gameObject.SetActive(false);
                }
            }
        }

        private void SetAnimation(bool enabled, float delta)
        {
            UtilsAnimation.SampleAndHold(_animation, kClipName, delta);
            if (_animationGrab != null)
            {
                UtilsAnimation.SampleAndHold(_animationGrab, kClipGrabName, delta);
            }
        }

        private void SetupCharacters(DeathZoneState state, float delta)
        {
            // When any character is present, the grab tentacle takes the place of the main one.
            bool hasCharacters = (state.characters.Length > 0);

            _animationGrab.gameObject.SetActive(hasCharacters);
            _tentacleMain.gameObject.SetActive(!hasCharacters);

            if (hasCharacters)
            {
                var character = state.characters[0];
                var charstate = state.slot.GetStateForElement(character) as CharacterState;
                // Only the first character sets the facing, turned 180 degrees from that
                // character's direction.
                _animationGrab.transform.localEulerAngles = new Vector3(0, GameDefs.GetRotation(charstate.direction) - 180, 0);
            }
        }
    }
}
