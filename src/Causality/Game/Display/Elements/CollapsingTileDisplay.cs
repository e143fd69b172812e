/*
 * Animates a floor tile that weakens, then collapses, under repeated touches, and schedules its
 * sounds. Either Setup overload calls Init, which caches the Animation and shows only the edge
 * pieces that border a neighbouring tile. The live overload also stores the element, notes whether
 * the theme needs a liquid splash, and places the tile. LerpState poses the tile from the touch
 * counts of the current and next states. SetupAudio loads the clips by name before
 * UpdateAudioEvents places them along the timeline.
 */
using Causality.Game.Audio;
using Causality.Game.Elements;
using Causality.Game.States;
using Causality.Model.Data;
using UnityEngine;

namespace Causality.Game.Display.Elements
{
    public sealed class CollapsingTileDisplay : AbstractElementDisplay, IAudioEventGenerator
    {
        private const string kClipReset = "AnimationWeakFloorTileReset";
        private const string kClipName1 = "AnimationWeakFloorTilePartial";
        private const string kClipName2 = "AnimationWeakFloorTileFull";
        
        private Animation _animation;
        /// <summary>
        /// Set only by the live Setup overload, for the LilyPond and Lava themes; otherwise it
        /// stays false and no dunk sound is scheduled.
        /// </summary>
        private bool _liquidSplash = false;

        public override void Setup(AbstractElement element, FloorTile tile, GameDisplay display)
        {
            Init(tile);
            this.element = element;
            _liquidSplash = (display.theme.name == ThemeName.LilyPond || display.theme.name == ThemeName.Lava);
            SetPosition(element.startX, element.startZ);
        }

        public override void Setup(AbstractElementState staticState, FloorTile tile, ElementTile element)
        {
            base.Setup(staticState, tile, element);
            Init(tile);
        }

        private void Init(FloorTile tile)
        {
            // LerpState samples this Animation, so Init has to run before any state is posed.
            _animation = GetComponent<Animation>();

            // first corners of tile segments (to be able to wrap the tile around 2 corners)
            var part1 = transform.Find("Part1");
            var part2 = transform.Find("Part2");
            var part3 = transform.Find("Part3");

            // second corners of tile segments
            var part4 = transform.Find("Part4");
            var part5 = transform.Find("Part5");

            // Each edge piece is active only when the tile has a neighbour on that side.
            part1.Find("WeakFloorTileDown2").gameObject.SetActive(tile.HasNeighbourAt(Direction.Down));
            part1.Find("WeakFloorTileForward2").gameObject.SetActive(tile.HasNeighbourAt(Direction.Forward));

            part2.Find("WeakFloorTileDown1").gameObject.SetActive(tile.HasNeighbourAt(Direction.Down));
            part2.Find("WeakFloorTileBack2").gameObject.SetActive(tile.HasNeighbourAt(Direction.Back));

            part3.Find("WeakFloorTileUp1").gameObject.SetActive(tile.HasNeighbourAt(Direction.Up));
            part3.Find("WeakFloorTileBack1").gameObject.SetActive(tile.HasNeighbourAt(Direction.Back));
            
            part4.Find("WeakFloorTileUp3").gameObject.SetActive(tile.HasNeighbourAt(Direction.Up));
            part4.Find("WeakFloorTileForward4").gameObject.SetActive(tile.HasNeighbourAt(Direction.Forward));

            part5.Find("WeakFloorTileUp2").gameObject.SetActive(tile.HasNeighbourAt(Direction.Up));
            part5.Find("WeakFloorTileForward1").gameObject.SetActive(tile.HasNeighbourAt(Direction.Forward));
            part5.Find("WeakFloorTileForward3").gameObject.SetActive(tile.HasNeighbourAt(Direction.Forward));
        }

        public override void LerpState(AbstractElementState current, AbstractElementState next, AbstractElementState prev, float delta, float totalDelta)
        {
            var currentcft = current as CollapsingTileState;
            var nextcft = next as CollapsingTileState;

            // The clip follows the next state: a second touch plays the full clip, any other
            // change the partial one.
            var animClipName = (nextcft.touchCount == 2) ? kClipName2 : kClipName1;

            if (nextcft.touchCount != currentcft.touchCount)
            {
                // During a change the clip runs 2.2 times faster than delta and then holds its
                // end: delta 0.25 samples 0.55, and from about 0.455 on it stays at 1.
                UtilsAnimation.SampleAndHold(_animation, animClipName, Mathf.Min(1f, delta * 2.2f));
            }
            else if (nextcft.touchCount == 0)
            {
                // With no change the pose is held still: zero touches show the reset clip at its
                // start, and one touch shows the full clip at time 0.
                UtilsAnimation.SampleAndHold(_animation, kClipReset, 0f);
            }
            
            else if (nextcft.touchCount == 1)
            {
                UtilsAnimation.SampleAndHold(_animation, kClipName2, 0f);
            }
            else
            {
                // Two or more touches hold the full clip at its last frame.
                UtilsAnimation.SampleAndHold(_animation, kClipName2, 1f);
            }
        }

        public void SetupAudio(AudioTimelineTrack track)
        {
            track.LoadClip("tileWeaken", "Game");
            track.LoadClip("tileCollapse", "Game");
            track.LoadClip("tileLiquidDunk", "Game");
        }

        public void UpdateAudioEvents(Timeline timeline, AudioTimelineTrack track)
        {
            // Starts null so the first slot is compared with itself and raises no sound.
            CollapsingTileState prev = null;

            for (int i = 0; i < timeline.Count; i++)
            {
                Timeslot slot = timeline.GetSlotAt(i);
                CollapsingTileState state = slot.GetStateForElement(this.element) as CollapsingTileState;

                if (prev == null)
                    prev = state;

                // Only the steps 0 to 1 and 1 to 2 between neighbouring slots raise events; any
                // other change, such as 0 straight to 2, adds none.
                if (state.touchCount == 1 && prev.touchCount == 0)
                {
                    // decrease by one due to collapse animation lasting "timeSlot" seconds
                    track.AddAudioEvent("tileWeaken", i - 1.05f);
                }
                else if (state.touchCount == 2 && prev.touchCount == 1)
                {
                    // For i = 4 the collapse sound lands at 2.85 and the optional splash at 3.5,
                    // so the splash follows the collapse.
                    track.AddAudioEvent("tileCollapse", i - 1.15f);

                    if (this._liquidSplash)
                    {
                        track.AddAudioEvent("tileLiquidDunk", i - 0.5f);
                    }
                }

                prev = state;
            }
        }
    }
}
