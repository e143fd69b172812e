/*
 * Holds one particle's spawn and end times, its start and end positions, and the vertex slot it
 * uses.
 */
using UnityEngine;

namespace Causality.Game.Display.FX {
    /// <summary>
    /// A time-limited particle, for use in the time particles renderer.
    /// </summary>
    public class TimeParticle {
        public float startTime { get; private set; }
        public float endTime { get; private set; }

        /// <summary>
        /// Writable later, but endTime was computed from the constructor value and does not follow
        /// changes.
        /// </summary>
        public float lifeTime { get; set; }
        public Vector3 start { get; private set; }
        public Vector3 end { get; private set; }
        public int vertexIndex { get; private set; }
        public float min;
        /// <summary>
        /// Starts true; nothing in this class changes it.
        /// </summary>
        public bool cleared = true;

        public TimeParticle (float spawnTime, float lifeTime, Vector3 start, Vector3 end, int vertexIndex) {
            this.min = 0;
            this.startTime = spawnTime;
            this.endTime = this.startTime + lifeTime;
            this.lifeTime = lifeTime;
            this.start = start;
            this.end = end;
            this.vertexIndex = vertexIndex;
        }
    }
}
