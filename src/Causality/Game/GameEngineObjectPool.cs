/*
 * Keeps a queue of Timeline objects built up front with the level's slot count. GetTimeline hands
 * one out, or null once the queue is empty, and Release puts one back.
 */
namespace Causality.Game
{
    using System.Collections.Generic;
    using Elements;

    public sealed class GameEngineObjectPool
    {
        private Queue<Timeline> _poolTimelines;

        public GameEngineObjectPool(int timelines, int timeslots)
        {
            // init pools
            _poolTimelines = new Queue<Timeline>(timelines);

            // pre-populate pools
            int i = 0;
            for (i = 0; i < timelines; i++)
                _poolTimelines.Enqueue(new Timeline(this, timeslots));
        }

        public Timeline GetTimeline()
        {
            return _poolTimelines.Count > 0 ? _poolTimelines.Dequeue() : null;
        }

        public void Release(IGameEnginePoolObject obj)
        {
            // Other pooled object types are ignored.
            if (obj is Timeline)
                _poolTimelines.Enqueue(obj as Timeline);
        }
    }
}
