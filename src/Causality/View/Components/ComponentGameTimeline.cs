/*
 * Draws a horizontal timeline bar with one marker per time slot, warp icons, death-zone icons and
 * up to six time-jump arcs, and turns pointer presses into a selected slot. Setup must run first:
 * it finds the child sprites, instantiates prefabs under the full bar, colours them and calls
 * Layout, which spreads everything across _width. Show refreshes the markers and jump arcs from a
 * Timeline, then SetJumpRows moves overlapping changed jumps onto higher rows. UpdatePlayhead
 * moves the playhead and fills the bar for a 0–1 progress. TimelineDown and TimelineUp form a
 * press/release pair that shares _mouseDown and _wasHit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Causality.Game;
using Causality.Game.Elements;
using Causality.Game.States;
using Causality.Model;
using Causality.Model.Data;
using DG.Tweening;
using UnityEngine;

namespace Causality.View.Components {

	public sealed class ComponentGameTimeline : MonoBehaviour {
		public delegate void ComponentTimelineEvent(ComponentGameTimeline sender);
		/// <summary>
		/// Raised once per press, on the first TimelineDown call that lands on a slot.
		/// </summary>
		public event ComponentTimelineEvent EventTimelineDown;
		/// <summary>
		/// Raised by TimelineUp only when the press being released had hit a slot.
		/// </summary>
		public event ComponentTimelineEvent EventTimelineUp;

		const float kMargin = 40;
		/// <summary>
		/// Extra world units left, right and below the bar that still count as a hit in
		/// HitTestTimeline.
		/// </summary>
		const float kHitMargin = 40;
		/// <summary>
		/// Subtracted from the GUI width in Layout to get the bar width.
		/// </summary>
		const float kActionsSpacing = 80f;

		/// <summary>
		/// One marker per engine time slot, indexed by slot; Layout places index i at i/(count-1)
		/// of _width.
		/// </summary>
		ComponentTimelineFrame[] _increments;
		/// <summary>
		/// A fixed pool of six jump views; Show fills them in order and hides the rest.
		/// </summary>
		ComponentTimelineWarp[] _timeJumps;
		ComponentTimelineWarpIcon[] _teleportIcons;
		ComponentTimelineDeathZone[] _deathZoneIcons;

		tk2dSlicedSprite _spriteBarFull;
		tk2dSlicedSprite _spriteBarEmpty;
		tk2dSlicedSprite _spriteBarBg;
		tk2dSprite _spritePlayhead;

		OverlayGameGUI _gui;

		public bool IsLocked { get; set; }
		/// <summary>
		/// Slot picked by the latest TimelineDown, or -1 after a miss or after TimelineUp.
		/// </summary>
		public int timeSlot { get; private set; }

		/// <summary>
		/// Bar width in GUI units, set by Layout; every x position on the bar derives from it.
		/// </summary>
		float _width;
		/// <summary>
		/// True once the current press has hit a slot; later calls then skip the vertical check.
		/// </summary>
		bool _wasHit;
		bool _mouseDown;

		public void SetColor(Color main, Color bg) {
			_spritePlayhead.color = main;
			
			_spriteBarFull.color = main;
			
			// The empty part uses the main colour at 30% of its alpha, so alpha 1 becomes 0.3.
			_spriteBarEmpty.color = UtilsColor.SetAlpha(main, 0.3f * main.a);
			
			_spriteBarBg.color = bg;

			// The icon arrays are built by Setup, so Setup must have run before this is called.
			int i, max;
			for(i = 0, max = _increments.Length; i < max; ++i) {
				_increments[i].SetColor(main, bg);
			}
			for(i = 0, max = _teleportIcons.Length; i < max; ++i) {
				_teleportIcons[i].color = main;
			}
			for(i = 0, max = _deathZoneIcons.Length; i < max; ++i) {
				_deathZoneIcons[i].SetColor(main, bg);
			}
			for(i = 0, max = _timeJumps.Length; i < max; ++i) {
				_timeJumps[i].SetColor(main, bg);
			}
		}

		public void Setup(OverlayGameGUI gui, GameEngine engine, ThemeVO theme) {
			_gui = gui;

			_spriteBarBg = transform.FindChild("SpriteBarBg").GetComponent<tk2dSlicedSprite>();
			_spriteBarFull = transform.FindChild("SpriteBarFull").GetComponent<tk2dSlicedSprite>();
			_spriteBarEmpty = transform.FindChild("SpriteBarEmpty").GetComponent<tk2dSlicedSprite>();
			_spritePlayhead = transform.FindChild("SpritePlayhead").GetComponent<tk2dSprite>();

			int i, max;
			
			// Increments
			max = engine.timeSlots;
			_increments = new ComponentTimelineFrame[max];

			// Both bars start at local x 0 so Layout's slot positions line up with the bar's left
			// edge.
			Vector3 barPos = _spriteBarFull.transform.localPosition;
			barPos.x = 0;
			_spriteBarFull.transform.localPosition = barPos;
			_spriteBarEmpty.transform.localPosition = barPos;
			// Shifted 2 units left; Layout makes it 4 units wider, leaving a 2-unit border on each
			// side.
			_spriteBarBg.transform.localPosition = new Vector3(barPos.x - 2, barPos.y, barPos.z);
			_spriteBarBg.gameObject.SetActive(Singleton<DisplayController>.instance.GetScaleGameCamera());

			for(i = 0; i < max; ++i) {
				// Markers are parented to the full bar so they move with it; Layout sets their
				// positions.
				ComponentTimelineFrame inc = UtilsGeneric.InstantiateFromResource<ComponentTimelineFrame>(ResourceDefs.kPrefabsViewComponents + "PrefabTimelineIncrement", _spriteBarFull.transform, true);
				inc.Setup();
				_increments[i] = inc;
			}

			// Time-jumps
			_timeJumps = new ComponentTimelineWarp[6];

			// Exactly six jump views are made and hidden, so Show can display at most six jumps.
			for(i = 0; i < 6; ++i) {
				ComponentTimelineWarp jump = UtilsGeneric.InstantiateFromResource<ComponentTimelineWarp>(ResourceDefs.kPrefabsViewComponents + "PrefabTeleportLine", _spriteBarFull.transform, true);
				jump.Setup();
				jump.gameObject.SetActive(false);
				_timeJumps[i] = jump;
			}

			// Teleport icons
			TeleportInElement[] warps = engine.GetElements<TeleportInElement>();
			max = warps.Length;
			_teleportIcons = new ComponentTimelineWarpIcon[max];
			for(i = 0; i < max; ++i) {
				TeleportInElement teleport = warps[i];
				// Each icon's slot comes from the teleport's state in slot 0 of the current
				// timeline.
				TeleportInState teleportState = engine.currentTimeline.GetSlotAt(0).GetStateForElement(teleport) as TeleportInState;
				
				ComponentTimelineWarpIcon timelineTeleport = UtilsGeneric.InstantiateFromResource<ComponentTimelineWarpIcon>(ResourceDefs.kPrefabsViewComponents + "PrefabTimelineWarp", _spriteBarFull.transform, true);
				timelineTeleport.Setup(teleportState.jumpSlot, theme.colorGUI);
				_teleportIcons[i] = timelineTeleport;
			}

			// Death Zone icons
			DeathZoneElement[] deathZones = engine.GetElements<DeathZoneElement>();
			max = deathZones.Length;
			_deathZoneIcons = new ComponentTimelineDeathZone[max];

			for(i = 0; i < max; ++i) {
				DeathZoneElement deathZone = deathZones[i];
				DeathZoneState deathZoneState = engine.currentTimeline.GetSlotAt(0).GetStateForElement(deathZone) as DeathZoneState;

				ComponentTimelineDeathZone timelineDeathZone = UtilsGeneric.InstantiateFromResource<ComponentTimelineDeathZone>(ResourceDefs.kPrefabsViewComponents + "PrefabTimelineDeathZone", _spriteBarFull.transform, true);
				timelineDeathZone.Setup(deathZoneState.enabledSlot);
				_deathZoneIcons[i] = timelineDeathZone;
			}

			// Colour and layout come last because they walk every array built above.
			SetColor(theme.colorGUI, theme.colorBG);
			Layout();
		}

		public void Layout(){
			// Converts the camera's pixel width into GUI units by dividing by the UI scale.
			float guiWidth = _gui.cameraGameGUI.pixelWidth / _gui.uiScale;

			// This MUST be a multiple of number of timeSlots or the timeline will have rounding issues
			_width = guiWidth - kActionsSpacing;

			Vector2 barDims = _spriteBarEmpty.dimensions;
			barDims.x = _width;
			_spriteBarEmpty.dimensions = barDims;
			_spriteBarBg.dimensions = new Vector2(barDims.x + 4, 6);

			int i;
			int max;

			max = _increments.Length;
			for(i = 0; i < max; ++i) {
				// With 5 slots and a width of 400, markers land at 0, 100, 200, 300 and 400.
				float t = i / (float)(max - 1);
				_increments[i].transform.localPosition = UtilsGeneric.SnapToPixel(new Vector3(t * _width, 0, 0));
			}

			max = _teleportIcons.Length;
			for(i = 0; i < max; ++i) {
				ComponentTimelineWarpIcon warpIcon = _teleportIcons[i];
				float t = warpIcon.slot / (float)(_increments.Length - 1);
				// Non-high-DPI assets are shifted half a unit after rounding.
				float offset = ApplicationController.IsHighDPIAssets ? 0 : 0.5f;
				warpIcon.transform.localPosition = new Vector3(Mathf.RoundToInt(t * _width) - offset, 0, 0);
			}

			max = _deathZoneIcons.Length;
			for(i = 0; i < max; ++i) {
				ComponentTimelineDeathZone deathZone = _deathZoneIcons[i];
				// Death-zone icons sit one slot before their slot and 25 units above the bar.
				float t = (deathZone.slot - 1) / (float)(_increments.Length - 1);
				deathZone.transform.localPosition = new Vector3(Mathf.RoundToInt(t * _width), 25f, 0);
			}

			max = _timeJumps.Length;
			for(i = 0; i < max; ++i) {
				ComponentTimelineWarp jump = _timeJumps[i];
				if(jump.IsShowing) {
					// Show hands jump.Show the lower index first and marks backward jumps with x
					// scale -1, so this swap recovers the original start and end.
					bool isPast = jump.transform.localScale.x < 0;
					int posStart = isPast ? jump.end : jump.start;
					int posEnd = isPast ? jump.start : jump.end;
					float leftSide = _increments[posEnd].transform.localPosition.x;
					float rightSide = _increments[posStart].transform.localPosition.x;

					// A jump that starts and ends on the same slot gets a 30-unit arc centred on
					// that marker.
					if(leftSide == rightSide) {
						leftSide += 15f;
						rightSide -= 15f;
					}

					float newSize = Mathf.Abs(leftSide - rightSide);
					// Backward, start slot 3 (x 300) to slot 1 (x 100): size 200, placed at 300
					// with scale -1. Forward, slot 1 to slot 3: placed at 300 - 200 = 100 with
					// scale 1.
					float newPos = posEnd < posStart ? rightSide : leftSide - newSize;

					jump.transform.parent = _spriteBarFull.transform;
					jump.transform.localPosition = new Vector3(newPos, 0, 0);
					jump.transform.localScale = new Vector3(posEnd < posStart ? -1 : 1, 1, 1);
					jump.width = newSize;
				}
			}
		}

		void OnDestroy() {
		    // Stops any tween still running on this transform, such as the one started by Hide.
		    transform.DOKill();
		}

		public bool TimelineDown() {
			if(IsLocked || ApplicationController.viewController.IsOverlayOpen<OverlayFade>()) {
				return false;
			}

			// A press that began off the bar keeps failing until TimelineUp, so sliding onto the
			// bar cannot grab it.
			if(_mouseDown && !_wasHit) {
				return false;
			}

			// Snapshot of the previous hit state, used below to detect the first hit of this
			// press.
			bool wasHit = _wasHit;
			_mouseDown = true;

			// Uses the first touch when there is one, otherwise the mouse.
			Vector3 pos = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
			Vector3 wp = _gui.cameraGameGUI.ScreenToWorldPoint(pos);

			// If this is the first time grabbing the scrubber, check the area at the end for y values
			timeSlot = HitTestTimeline(wp, !_wasHit);

			// Once hit, the press stays grabbed; later misses only set timeSlot to -1.
			if(timeSlot != -1){
				_wasHit = true;
			}

			if(_wasHit && !wasHit) {
				Singleton<AudioController>.instance.PlayRandom("Level Select Glitches");

				if(EventTimelineDown != null) {
					EventTimelineDown(this);
				}
			}
			
			return !(timeSlot == -1);
		}

		public void TimelineUp() {
			timeSlot = -1;
			if(_wasHit && _mouseDown && EventTimelineUp != null) {
				EventTimelineUp(this);
			}

			_wasHit = false;
			_mouseDown = false;
		}

		public Vector3 GetWorldPosForSlot(int slot) {
			return _increments[slot].transform.position;
		}

		/// <summary>
		/// Accepts x within the bar plus kHitMargin on each side, and y from kHitMargin below to 15
		/// above the bar when checkY is set. The clamped scalar is scaled by slot count minus one
		/// and rounded: 0.325 with 5 slots gives 1.3, which is slot 1.
		/// </summary>
		int HitTestTimeline(Vector3 wp, bool checkY) {
			Vector3 barPos = transform.position;

		    float x = barPos.x;
		    float y = barPos.y;

		    if (wp.x < x - kHitMargin || wp.x > x + _width + kHitMargin)
		    {
		        return -1;
		    }

		    if (checkY && (wp.y < y - kHitMargin || wp.y > y + 15f)){
		    	return -1;
			}
		   
		    float delta = Mathf.Clamp01(UtilsMath.GetScalarBetween(wp.x, (x), (x + _width)));
		    return Mathf.RoundToInt((_increments.Length - 1) * delta);
		}

		public void Show(Timeline timeline) {
			int i, max;

			for(i = 0, max = _increments.Length; i < max; ++i) {
				ComponentTimelineFrame inc = _increments[i];
				inc.UpdateAction(timeline.GetSlotAt(i));
			}

			TimeJump[] timeJumps = timeline.timejumps;
			List<ComponentTimelineWarp> changedJumps = new List<ComponentTimelineWarp>();
			int tjMax = _timeJumps.Length;
			int jumpCount = timeline.timejumpCount;

			int activeJumpCount = 0;
			// activeJumpCount walks the timeline's jumps and advances only when a view is placed.
			for(i = 0; i < tjMax; ++i) {


				ComponentTimelineWarp jump = _timeJumps[i];
				// If we have a TimeJump for this index
				if(activeJumpCount < jumpCount) {
					TimeJump tj = timeJumps[activeJumpCount];
					int startIndex = (tj.from.GetStaticStateAt(0) as TeleportInState).jumpSlot;
					// The arc ends one slot before the slot the jump lands in.
					int endIndex = tj.slot.slot - 1;

					// if the current jump on the timeline isn't showing this case, then
					// it needs to be changed.
					bool changed = !jump.IsShowing || startIndex != jump.start || endIndex != jump.end;

					// A showing view that holds a different jump is hidden and skipped without
					// advancing, so the same TimeJump is tried on the next view.
					if(jump.IsShowing && changed) {
						jump.Hide();
						continue;
					} else {
						float leftSide = _increments[endIndex].transform.localPosition.x;
						float rightSide = _increments[startIndex].transform.localPosition.x;
			
						if(leftSide == rightSide) {
							leftSide += 15f;
							rightSide -= 15f;
						}
			
						float newSize = Mathf.Abs(leftSide - rightSide);
						float newPos = endIndex < startIndex ? rightSide : leftSide - newSize;

						jump.transform.parent = _spriteBarFull.transform;
						jump.transform.localPosition = new Vector3(newPos, 0, 0);
						jump.transform.localScale = new Vector3(endIndex < startIndex ? -1 : 1, 1, 1);
						jump.width = newSize;

						// Row sorting should be handled after, so just give it an init state
						if(endIndex < startIndex) {
							jump.Show(endIndex, startIndex, changed);
						} else {
							jump.Show(startIndex, endIndex, changed);
						}

						// Only newly shown or moved jumps are passed to row sorting.
						if(changed) {
							changedJumps.Add(jump);
						}

						++activeJumpCount;
					}
				} else {
					jump.Hide();
				}
			}

			SetJumpRows(changedJumps);
		}

		public ComponentTimelineWarp ShowTimeJump(int start, int end){
			// Reuses the first pooled view as a preview, placed at the lower x; unlike Show, it
			// neither flips the scale nor calls jump.Show.
			ComponentTimelineWarp jump = _timeJumps[0];
			float endPoint = _increments[end].transform.localPosition.x;
			float startPoint = _increments[start].transform.localPosition.x;
			float newSize = Mathf.Abs(endPoint - startPoint);
			jump.transform.parent = _spriteBarFull.transform;
			jump.transform.localPosition = new Vector3(Mathf.Min(startPoint, endPoint), 0, 0);
			jump.width = newSize;
			return jump;
		}

		/// <summary>
		/// When a visible jump overlaps a changed one, raises the changed one's row and restarts
		/// the whole scan. It stops once no visible jump overlaps any changed jump.
		/// </summary>
		void SetJumpRows(List<ComponentTimelineWarp> changedJumps) {
			int i, max;
			int k, changedJumpSize;

			for(i = 0, max = _timeJumps.Length; i < max; ++i) {
				ComponentTimelineWarp warp = _timeJumps[i];
				if(!warp.IsShowing) {
					continue;
				}

				for(k = 0, changedJumpSize = changedJumps.Count; k < changedJumpSize; ++k) {
					ComponentTimelineWarp other = changedJumps[k];
					if(!other.IsShowing || warp == other) {
						continue;
					}

					if(other.Overlaps(warp) || warp.Overlaps(other)) {
						other.SetRow(other.row + 1);
						SetJumpRows(changedJumps);
						return;
					}
				}
			}
		}

		/// <summary>
		/// delta is progress from 0 to 1. With 5 slots, width 400 and delta 0.5, the playhead and
		/// fill sit at 200, and markers 0 to 2 are active because 4 × 0.5 = 2. The playhead snaps
		/// to pixels only when not dragging.
		/// </summary>
		public void UpdatePlayhead(float delta, bool mouseDown) {
			Vector3 playheadPos = _spritePlayhead.transform.localPosition;
			playheadPos.x = Mathf.Lerp(0, _width, delta);
			_spritePlayhead.transform.localPosition = mouseDown ? playheadPos : UtilsGeneric.SnapToPixel(playheadPos);

			Vector3 barDims = _spriteBarFull.dimensions;
			float barWidth = Mathf.Lerp(0, _width, delta);
			// Resizes the sliced sprite only when the width really changed.
			if(Mathf.Abs(barWidth - barDims.x) > Mathf.Epsilon) {
				barDims.x = barWidth;
				_spriteBarFull.dimensions = barDims;
			}

			int i, max;
			for(i = 0, max = _increments.Length; i < max; ++i) {
				ComponentTimelineFrame inc = _increments[i];
				inc.ToggleActive(((((max - 1) * delta) + Mathf.Epsilon) >= i));
			}

			int tjMax = _timeJumps.Length;
			for(i = 0; i < tjMax; ++i) {
				ComponentTimelineWarp warpJump = _timeJumps[i];
				if(warpJump.IsShowing) {
					// Jumps receive the playhead in slot units rather than as a fraction.
					warpJump.SetPlayhead((max - 1) * delta);
				}
				
			}
		}

		public void Hide() {
			// The anchor is disabled so it cannot pull the timeline back while it slides 100 units
			// down over 0.3 s; earlier tweens are killed first.
			GetComponent<tk2dCameraAnchor>().enabled = false;

			Vector3 pos = transform.localPosition;
			pos.y -= 100;
			transform.DOKill();
			transform.DOLocalMove(pos, 0.3f).SetEase(Ease.InQuad);
		}
	}
}
