/*
 * Holds a fixed chain of timeslots and plays the level through it. A base timeline is filled from
 * the level's elements. Whenever characters time-jump, a pooled timeline is set up from the
 * previous one with a cloned character per new jump and calculated in turn, building a prev/next
 * chain whose last link is returned. In each slot, character movement is resolved first, then each
 * element's state is computed, then each element updates against the finished states. A timeline
 * whose inherited jumps do not all happen again is a paradox; otherwise the first slot where every
 * remaining character has reached the exit is recorded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Causality.Game
{
    using Elements;

    public sealed class Timeline : IGameEnginePoolObject
    {
        public bool allocated { get; set; }

        /// <summary>
        /// prev and next link timelines derived from one another; Setup(Timeline) and Release
        /// maintain them.
        /// </summary>
        public Timeline prev { get; set; }

        public Timeline next { get; set; }

	/// <summary>
	/// 0 for the base timeline and one more for each derived timeline.
	/// </summary>
	public int depth {
	    get;
	    private set;
	}

	/// <summary>
	/// Number of slots, fixed at construction.
	/// </summary>
	public int Count {
	    get;
	    private set;
	}

	/// <summary>
	/// One past the highest element id, used as the id of the next cloned character.
	/// </summary>
	public int nextID {
	    get;
	    private set;
	}

	/// <summary>
	/// Index of the first slot where the level is complete, or -1.
	/// </summary>
	public int completeSlot {
	    get;
	    private set;
	}

	public bool IsComplete {
	    get;
	    private set;
	}

	public bool HasTimeJumps {
	    get;
	    private set;
	}

	public bool HasParadox {
	    get;
	    private set;
	}

	public Timeslot first {
	    get;
	    private set;
	}

	public Timeslot last {
	    get;
	    private set;
	}

	/// <summary>
	/// Jumps first seen during this calculation; each becomes a clone in the next timeline.
	/// </summary>
	public List<TimeJump> timejumpsCurrent {
	    get;
	    private set;
	}

	public int elementsCount {
	    get;
	    private set;
	}

	public int charactersCount {
	    get;
	    private set;
	}

	public int stalkersCount {
	    get;
	    private set;
	}

	public int timejumpCount {
	    get;
	    private set;
	}

	/// <summary>
	/// Arrays sized in the constructor and reused across Setup calls; only the first elementsCount
	/// or charactersCount entries are current.
	/// </summary>
	public AbstractElement[] elements {
	    get;
	    private set;
	}

	public CharacterElement[] characters {
	    get;
	    private set;
	}

	/// <summary>
	/// Jumps inherited from earlier timelines, timejumpCount of them in use; each has to happen
	/// again here or the timeline is a paradox.
	/// </summary>
	public TimeJump[] timejumps {
	    get;
	    private set;
	}

	/// <summary>
	/// _timejumpsRepeated records jumps that happened again during this calculation;
	/// _timejumpsRepeatedCount is its next free index.
	/// </summary>
	private int _timejumpsRepeatedCount;
	private Timeslot[] _slots;
	private TimeJump[] _timejumpsRepeated;
	private Dictionary<int, AbstractElement> _elementLookup;
	private GameEngineObjectPool _pool;

        public Timeline(GameEngineObjectPool pool, int slots)
        {
            _pool = pool;
            timejumpsCurrent = new List<TimeJump>(2);
            _timejumpsRepeated = new TimeJump[8];
            _elementLookup = new Dictionary<int, AbstractElement>(30);
            // Capacities are 30 elements, 8 characters and 8 jumps; writing past them throws
            // IndexOutOfRangeException.
            elements = new AbstractElement[30];
            characters = new CharacterElement[8];
            timejumps = new TimeJump[8];
            elementsCount = 0;
            charactersCount = 0;
            stalkersCount = 0;
            timejumpCount = 0;

            // setup timeslots
            Count = slots;
            Timeslot prev = null;
            _slots = new Timeslot[this.Count];
            // Slots are linked both ways and also kept in _slots for lookup by index.
            for (int i = 0; i < this.Count; i++)
            {
                Timeslot slot = new Timeslot();

                // mark start and end for rapid fire access of start and end times
                slot.prev = prev;
                if (prev != null) prev.next = slot;
                if (i == 0) first = slot;
                else if (i == (this.Count - 1)) last = slot;

                _slots[i] = slot;
                prev = slot;
            }
        }

        /// <summary>
        /// Releases every later timeline before itself, so releasing baseTimeline.next returns the
        /// whole derived chain to the pool; clearing the predecessor's next link is left to the
        /// caller.
        /// </summary>
        public void Release()
        {
            if (next != null)
            {
                next.Release();
            }

            prev = null;
            next = null;

            _pool.Release(this);
        }

        /// <summary>
        /// Prepares a base timeline: depth 0, elements taken in list order, characters and stalkers
        /// counted. Dictionary.Add throws on a duplicate id. Example: ids 3, 7 and 5 give nextID 8.
        /// </summary>
        public void Setup(List<AbstractElement> elementsList)
        {
            // reset
            depth = 0;
            nextID = 0;
            timejumpCount = 0;
            elementsCount = 0;
            charactersCount = 0;
            stalkersCount = 0;

            _elementLookup.Clear();

            int i = 0;
            for (int n = elementsList.Count; i < n; i++)
            {
                var element = elementsList[i];

                if (element is CharacterElement)
                {
                    characters[charactersCount] = element as CharacterElement;
                    charactersCount++;
                }
                else if (element is StalkerElement)
                {
                    stalkersCount++;
                }

                elements[elementsCount] = element;
                elementsCount++;
                _elementLookup.Add(element.id, element);
                nextID = Mathf.Max(nextID, element.id);
            }

            nextID++;

            // setup timeslots
            i = 0;
            Timeslot it = first;
            while (it != null)
            {
                it.Setup(i, this);

                it = it.next;
                i++;
            }
        }

        /// <summary>
        /// Prepares a timeline following timeline: it inherits that one's elements, characters and
        /// jumps, then adds one CharacterElement per jump first seen there, with ids counting up
        /// from nextID. Example: two new jumps with nextID 8 give clones 8 and 9 and nextID 10.
        /// </summary>
        public void Setup(Timeline timeline)
        {
            depth = timeline.depth + 1;
            nextID = timeline.nextID;
            prev = timeline;
            prev.next = this;
            next = null;

            timejumpCount = timeline.timejumpCount;
            charactersCount = timeline.charactersCount;
            stalkersCount = timeline.stalkersCount;
            elementsCount = timeline.elementsCount;
            _elementLookup.Clear();

            // Array.Copy leaves the earlier timeline's arrays untouched.
            Array.Copy(timeline.timejumps, timejumps, timejumpCount);
            Array.Copy(timeline.characters, characters, charactersCount);
            Array.Copy(timeline.elements, elements, elementsCount);

            // add elements from old timeline
            var elms = timeline.elements;
            int i = 0;
            int n = elementsCount;
            for (; i < n; i++)
            {
                var element = elms[i];
                _elementLookup.Add(element.id, element);
            }

            // introduce new elements caused by timejumps
            n = timeline.timejumpsCurrent.Count;
            for (i = 0; i < n; i++)
            {
                TimeJump timeJump = timeline.timejumpsCurrent[i];
                // clone the character with a new id
                var clone = new CharacterElement(nextID, timeJump);
                characters[charactersCount] = clone;
                elements[elementsCount] = clone;
                _elementLookup.Add(clone.id, clone);
                timejumps[timejumpCount] = timeJump;
                nextID++;
                charactersCount++;
                elementsCount++;
                timejumpCount++;
            }

            // Re-sorted so the clones take their place in the order elements are processed.
            Array.Sort(elements, 0, elementsCount, new AbstractElementSort());

            // setup timeslots
            Timeslot slot = first;
            Timeslot sourceSlot = timeline.first;
            // Each slot is set up from the slot at the same position in the source; both timelines
            // come from the engine's pool, built with one slot count, so the chains line up.
            while (slot != null)
            {
                slot.Setup(sourceSlot, this);

                slot = slot.next;
                sourceSlot = sourceSlot.next;
            }
        }

        /// <summary>
        /// Null for an index outside 0 to Count - 1, which GameEngine.FindAction relies on to stop
        /// searching.
        /// </summary>
        public Timeslot GetSlotAt(int index)
        {
            return index >= 0 && index < Count ? _slots[index] : null;
        }

        /// <summary>
        /// Plays every slot in order and returns the last timeline of the chain: this one on a
        /// paradox or when no new jump occurs, otherwise whatever its freshly set up successor
        /// returns.
        /// </summary>
        public Timeline Calculate(GameEngine engine)
        {
            IsComplete = false;
            completeSlot = -1;
            HasTimeJumps = false;

            timejumpsCurrent.Clear();
            // The array is nulled entirely because Array.IndexOf below scans all its entries, not
            // only the used ones.
            _timejumpsRepeatedCount = 0;

            int i = 0;
            for (int n = _timejumpsRepeated.Length; i < n; i++)
                _timejumpsRepeated[i] = null;

            Timeslot slot = first;
            while (slot != null)
            {
                slot.ResetStates();

                bool movementCheck = true;

                int j = 0;
                while (j < elementsCount)
                {
                    AbstractElement element = elements[j];

                    // Movement for all characters is resolved once, just before the first
                    // character's state is requested, so each character state sees resolved
                    // movements; a slot with no characters skips movement.
                    if (movementCheck && element is CharacterElement)
                    {
                        CharacterMovementMap.CheckMovement(engine, this, slot);
                        movementCheck = false;
                    }

                    AbstractElementState state = element.GetStateAt(this, slot);
                    slot.AddState(element, state);

                    j++;
                }

                // Runs only after every state of the slot exists, so an element can react to
                // states of elements processed after it.
                j = 0;
                while (j < elementsCount)
                {
                    AbstractElement element = elements[j];
                    AbstractElementState state = slot.GetStateForElement(element);
                    element.UpdateStateAt(state, this, slot);

                    j++;
                }

                slot.FinalPass();

                slot = slot.next;
            }

            // check for paradox
            HasParadox = false;
            i = 0;
            // An inherited jump that was not recorded again in this run makes a paradox. Example:
            // if the character of an inherited jump is not passed to AddTimeJump again during this
            // run, the search stops with HasParadox true.
            while (i < timejumpCount && HasParadox == false)
            {
                var tj = timejumps[i];
                if (Array.IndexOf(_timejumpsRepeated, tj) == -1)
                    HasParadox = true;
                i++;
            }

            if (HasParadox)
            {
                return this;
            }

            // if we have a timejump, calculate another timeline
            if (HasTimeJumps)
            {
                // The successor is calculated recursively, so the returned timeline is the deepest
                // one.
                Timeline result = engine.pool.GetTimeline();
                result.Setup(this);
                return result.Calculate(engine);
            }
            // otherwise check for completion
            else
            {
                var completeCheckSlot = first;
                int completeCheck = 0;
                // Scans slots from the start; a slot is complete when every character that has not
                // jumped is alive and at the exit. The loop stops at the first such slot, whose
                // index becomes completeSlot; with no characters slot 0 completes at once.
                while (completeCheckSlot != null && IsComplete == false)
                {
                    IsComplete = true;

                    i = 0;
                    while (i < charactersCount && IsComplete)
                    {
                        CharacterElement c = characters[i];
                        var state = completeCheckSlot.GetStateForElement(c) as Game.States.CharacterState;
                        // Characters that jumped are skipped, since their clone carries on in this
                        // timeline.
                        if (state.HasJumped == false)
                        {
                            if (state.IsDead || state.IsAtExit == false)
                                IsComplete = false;
                        }
                        i++;
                    }

                    if (IsComplete) completeSlot = completeCheck;
                    completeCheck++;
                    completeCheckSlot = completeCheckSlot.next;
                }
            }

            return this;
        }

        /// <summary>
        /// Called during a calculation: a jump neither inherited nor already seen in this run is
        /// new and triggers another timeline; any other is recorded as repeated, which is how
        /// inherited jumps are confirmed for the paradox check.
        /// </summary>
        public void AddTimeJump(Timeslot slot, CharacterElement character, TeleportInElement from, TeleportOutElement to)
        {
            var timeJump = new TimeJump(this, slot, character, from, to);
            if (Array.IndexOf(timejumps, timeJump) == -1 && timejumpsCurrent.Contains(timeJump) == false)
            {
                HasTimeJumps = true;
                timejumpsCurrent.Add(timeJump);
            }
            else
            {
                _timejumpsRepeated[_timejumpsRepeatedCount] = timeJump;
                _timejumpsRepeatedCount++;
            }
        }

        /// <summary>
        /// Null for an unknown id.
        /// </summary>
        public AbstractElement GetElementForID(int id)
        {
            return _elementLookup.ContainsKey(id) ? _elementLookup[id] : null;
        }

        /// <summary>
        /// Exact type match only, so subclasses of T are skipped; returns the first match in sorted
        /// order.
        /// </summary>
        public T GetElementOfType<T>() where T : AbstractElement
        {
            for (int i = 0; i < elementsCount; i++)
            {
                AbstractElement element = elements[i];
                if (element.GetType() == typeof(T)) return element as T;
            }
            return null;
        }

        /// <summary>
        /// Unlike GetElementOfType, subclasses of T are included.
        /// </summary>
        public IList<T> GetElementsOfType<T>() where T : AbstractElement
        {
            var type = typeof(T);
            var list = new List<T>();

            for (int i = 0; i < elementsCount; i++)
            {
                var element = elements[i];
                if (type.IsAssignableFrom(element.GetType()))
                    list.Add(element as T);
            }

            return list;
        }
    }
}
