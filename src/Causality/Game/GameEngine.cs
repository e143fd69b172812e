using System;
using System.Collections.Generic;
using Causality.Model.Data;
using UnityEngine;

namespace Causality.Game
{
    using Elements;

    public sealed class GameEngine : MonoBehaviour
    {
        public delegate void GameEngineEvent(GameEngine sender);
        public event GameEngineEvent EventUpdated;
        public event GameEngineEvent EventAction;

        public bool UseTopTimeline {
	    get;
	    set;
	}

	public bool HasTeleporters {
	    get;
	    private set;
	}

	public int timeSlots {
	    get;
	    private set;
	}

	public int usedActions {
	    get;
	    private set;
	}

	public float timeTotal {
            // Slots are whole time steps, so four slots span 3 time units.
            get { return GameDefs.kSlotTime * (timeSlots - 1); }
	}

	public LevelDataVO levelData {
	    get;
	    private set;
	}

	public List<FloorTile> floor {
	    get;
	    private set;
	}

	public List<Vector2> struts {
	    get;
	    private set;
	}

	public List<AbstractElement> elements {
	    get;
	    private set;
	}

	public List<ConnectionVO> connections {
	    get;
	    private set;
	}

	public GameEngineObjectPool pool {
	    get;
	    private set;
	}

	public Timeline baseTimeline {
	    get;
	    private set;
	}

	public Timeline currentTimeline {
	    get;
	    private set;
	}

	private FloorTile _testTile;
	private int _currentTimelineDepth;

        /// <summary>
        /// Load can call this again through forceAwake when the component's Awake has not run.
        /// </summary>
        private void Awake()
        {
            floor = new List<FloorTile>();
            struts = new List<Vector2>();
            _testTile = new FloorTile();
            _currentTimelineDepth = 0;
            UseTopTimeline = true;
        }

        public void MoveToNextTimeline()
        {
            if (currentTimeline.next == null) return;
            currentTimeline = currentTimeline.next;
            _currentTimelineDepth = currentTimeline.depth;
            if (EventUpdated != null) EventUpdated(this);
        }

        public void MoveToPrevTimeline()
        {
            if (currentTimeline.prev == null) return;
            currentTimeline = currentTimeline.prev;
            _currentTimelineDepth = currentTimeline.depth;
            if (EventUpdated != null) EventUpdated(this);
        }

        public void Load(string xmlData, bool forceAwake = false)
        {
            if (forceAwake) Awake();
            LevelDataVO dataVO = LevelSerialiser.Decode(xmlData);
            Load(dataVO);
        }

        public void Load(LevelDataVO levelData)
        {
            // Every timeline has one slot per level time slot; the pool holds eight timelines and
            // GetTimeline returns null once all eight are in use.
            timeSlots = levelData.timeslots;
	    usedActions = 0;
	    HasTeleporters = false;
	    floor = levelData.floor;
	    struts = levelData.struts;
	    this.levelData = levelData;

            // set up object pool for timelines
            pool = new GameEngineObjectPool(8, timeSlots);

            elements = new List<AbstractElement>();

            // add dynamic elements to the list
            int i = 0;
            int n = levelData.elements.Count;
            for (; i < n; i++)
            {
                var element = levelData.elements[i];
                if (element.IsStatic == false)
                    elements.Add(element);
            }

            // sort the list
            elements.Sort(new AbstractElementSort());

            // get an old timeline for the base / start
            baseTimeline = pool.GetTimeline();
            baseTimeline.Setup(elements);
            currentTimeline = baseTimeline;
            _currentTimelineDepth = currentTimeline.depth;

            // setup floor tiles neighbour references
            n = floor.Count;
            for (i = 0; i < n; i++)
            {
                FloorTile ft = floor[i];
                int cx = ft.startX;
                int cz = ft.startZ;

                // check all connections and make sure they exist
                if (ft.HasConnectionAt(Direction.Up))
                {
                    // A neighbour is set only where the tile has a connection, and GetFloorAt
                    // gives null when no tile exists there.
                    ft.SetNeighbourAt(Direction.Up, GetFloorAt(cx, cz + 1));
                }
                if (ft.HasConnectionAt(Direction.Down))
                {
                    ft.SetNeighbourAt(Direction.Down, GetFloorAt(cx, cz - 1));
                }
                if (ft.HasConnectionAt(Direction.Forward))
                {
                    ft.SetNeighbourAt(Direction.Forward, GetFloorAt(cx + 1, cz));
                }
                if (ft.HasConnectionAt(Direction.Back))
                {
                    ft.SetNeighbourAt(Direction.Back, GetFloorAt(cx - 1, cz));
                }
            }

            // setup element connections
            connections = levelData.connections;
            n = connections.Count;
            for (i = 0; i < n; i++)
            {
                var conn = connections[i];
                // Connections whose ends are missing or not connectable are skipped.
                var fromElement = currentTimeline.GetElementForID(conn.from) as AbstractConnectableElement;
                var toElement = currentTimeline.GetElementForID(conn.to) as AbstractConnectableElement;

                if (fromElement != null && toElement != null)
                {
                    fromElement.AddOutgoing(toElement);
                    toElement.AddIncoming(fromElement);
                }
            }

            // call setup on all elements
            n = elements.Count;
            for (i = 0; i < n; i++)
            {
                var element = elements[i];

                // get floor tile
                var ft = this.GetFloorAt(element.startX, element.startZ);
                if (ft != null) ft.element = element;

                if (element is TeleportInElement) HasTeleporters = true;
                element.Setup(this);
            }

            // calculate new timeline
            CalculateTimeline();
        }

        public Timeline CalculateTimeline()
        {
            // clear all old timelines
            if (baseTimeline.next != null)
            {
                baseTimeline.next.Release();
                baseTimeline.next = null;
            }

            // calculate the new timeline
            Timeline newTimeline = baseTimeline.Calculate(this);

            // NOTE: If there is a timejump, the timeline can be seen twice
            //       so we can update our references to the newest if required
            if (UseTopTimeline == false)
            {
                // When not following the newest timeline, step back to the depth the player was
                // viewing.
                while (newTimeline.depth > _currentTimelineDepth && newTimeline.prev != null)
                    newTimeline = newTimeline.prev;
            }

            currentTimeline = newTimeline;
            _currentTimelineDepth = currentTimeline.depth;
            if (EventUpdated != null) EventUpdated(this);

            return newTimeline;
        }

        public void ResetActions(bool calculateTimeline = true)
        {
            // Clean up action history

            // Get base timeline
            currentTimeline = baseTimeline;

            // remove all actions from timeslots and return states to pool
            Timeslot it = currentTimeline.first;
            while (it != null)
            {
                it.RemoveAllActions();
                it = it.next;
            }

            // rebuild all future timeslots
            if (calculateTimeline) CalculateTimeline();

            // reset actions
            usedActions = 0;
            if (EventAction != null) EventAction(this);
        }

        /// <summary>
        /// Adds an action for an element to a slot in the baseTimeline. Optionally updates
        /// the timeline.
        /// </summary>
        public bool AddAction(AbstractElement element, int timeslot, AbstractElementState action, bool updateTimeline = true)
        {
            var slot = baseTimeline.GetSlotAt(timeslot);
            // usedActions only goes up when the slot accepts the action; the timeline is
            // recalculated either way.
            if (slot.AddAction(element, action))
            {
                usedActions++;
                if (EventAction != null) EventAction(this);
            }

            if (updateTimeline) CalculateTimeline();
            return true;
        }

        /// <summary>
        /// Removes an action from the engine.
        /// </summary>
        /// <param name="element">Element whos actions to remove from.</param>
        /// <param name="timeslot">Expected index to find action at.</param>
        /// <param name="clearHistory">Searches backwards from timeslot and removes actions from engine and element.</param>
        public bool RemoveAction(AbstractElement element, int timeslot, bool clearHistory = false)
        {
            Timeslot slot = baseTimeline.GetSlotAt(timeslot);

            // if current slot doesnt have action and clearHistory is false, dont bother checking
            if (slot.HasAction(element) || clearHistory)
            {
                // if clearing history, override slot with actual slot the action was on
                if (clearHistory) FindAction(element, timeslot, out slot);

                // remove the action
                if (slot != null)
                {
                    slot.RemoveAction(element);
                    CalculateTimeline();
                    usedActions--;
                    if (EventAction != null) EventAction(this);
                    return true;
                }
            }

            return false;
        }

        public bool FindAction(AbstractElement element, int startSlot, out Timeslot result)
        {
            Timeslot slot = baseTimeline.GetSlotAt(startSlot);

            // find nearest action before start 
            while (slot != null && !slot.HasAction(element))
            {
                // Steps back one slot at a time; GetSlotAt returns null below zero, which ends the
                // search.
                slot = baseTimeline.GetSlotAt(--startSlot);
            }

            if (slot != null)
            {
                result = slot;
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Returns a FloorTile at the specified coordinates.
        /// </summary>
        /// <returns>Null on failure.</returns>
        public Elements.FloorTile GetFloorAt(int x, int z)
        {
            _testTile.SetPosition(x, z);
            int index = floor.IndexOf(_testTile);
            return index < 0 ? null : floor[index];
        }

        public T[] GetElements<T>() where T : AbstractElement
        {
            var type = typeof(T);
            var list = new List<T>();
            for (int i = 0, n = elements.Count; i < n; i++)
            {
                var element = elements[i];
                var elementType = element.GetType();
                // Matches T and every subtype.
                if (elementType == type ||
                    type.IsAssignableFrom(elementType))
                    list.Add(element as T);
            }
            return list.ToArray();
        }

        public AbstractElement GetElementForID(int id)
        {
            for (int i = 0, n = elements.Count; i < n; i++)
            {
                var element = elements[i];
                if (element.id == id) return element;
            }
            return null;
        }
    }
}
