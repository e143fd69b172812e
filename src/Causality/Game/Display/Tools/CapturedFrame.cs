/*
 * Captures a particle system's live particles as serializable snapshots and rebuilds particle
 * arrays from them. A frame can be copied as-is, recoloured, or blended with another frame index
 * by index. Each rebuild fills the whole array the caller passes in and pads the slots past the
 * captured count with default particles.
 */
using System.Collections.Generic;

using System;
using UnityEngine;

namespace Causality.Game.Display.Tools
{
    [Serializable]
    public class CapturedFrame
    {
        public enum ColorOverrideMode
        {
            None,
            Alpha,
            Multiply,
            Additive,
            Tint,
        }

        public CapturedParticle[] particles;

        public CapturedFrame(ParticleSystem target, int maxParticles)
        {
            ParticleSystem.Particle[] parts = new ParticleSystem.Particle[maxParticles];
            // GetParticles returns how many live particles it copied, never more than
            // maxParticles, so the frame stores only those.
            int liveParticles = target.GetParticles(parts);
            particles = new CapturedParticle[liveParticles];
            int index = 0;

            while (index < liveParticles)
            {
                particles[index] = new CapturedParticle(parts[index], target);
                index++;
            }
        }

        public void Merge(CapturedFrame frame)
        {
            List<CapturedParticle> list = new List<CapturedParticle>(particles);
            list.AddRange(frame.particles);
            // Appends the other frame's particles after this frame's own, keeping both orders.
            particles = list.ToArray(); 
        }

        public static ParticleSystem.Particle[] GetParticles(CapturedFrame frame, ParticleSystem.Particle[] particles)
        {
            CapturedParticle[] cache = frame.particles;
            int index = 0;
            int c = particles.Length;
            int cc = cache.Length;
            // Every slot of the caller's array is written, so particles left over from a fuller
            // frame cannot linger past a smaller one.
            while (index < c)
            {
                if (index < cc)
                {
                    // ToParticle returns a struct copy, so the caller's array never shares state
                    // with the snapshot.
                    particles[index] = cache[index].ToParticle();
                }
                else
                {
                    particles[index] = new ParticleSystem.Particle();
                }
                index++;
            }
            return particles;
        }

        public static ParticleSystem.Particle[] GetParticles(CapturedFrame frame, ParticleSystem.Particle[] particles, Color32 colorOverride, ColorOverrideMode overrideMode)
        {
            CapturedParticle[] cache = frame.particles;
            // Read before the loop because the Tint case overwrites colorOverride.a on every
            // particle.
            float a = colorOverride.a / 255.0f;
            int index = 0;
            int c = particles.Length;
            int cc = cache.Length;
            while (index < c)
            {
                if (index < cc)
                {
                    var p = cache[index].ToParticle();

                    // None, or any unlisted mode, leaves the captured colour unchanged.
                    switch (overrideMode)
                    {
                        case ColorOverrideMode.Alpha:
                            p.startColor = UtilsColor.SetAlpha(p.startColor, colorOverride.a);
                            break;
                        case ColorOverrideMode.Multiply:
                            p.startColor = UtilsColor.Multiply(p.startColor, colorOverride);
                            break;
                        case ColorOverrideMode.Tint:
                            // Tint moves the colour toward the override colour, weighted by the
                            // override's alpha, and keeps the particle's own alpha. Example: an
                            // override of (255,0,0,128) on a white particle with alpha 200 gives
                            // about (255,127,127,200).
                            colorOverride.a = p.startColor.a;
                            p.startColor = Color32.Lerp(p.startColor, colorOverride, a);
                            break;
                        case ColorOverrideMode.Additive:
                            p.startColor = UtilsColor.Add(p.startColor, colorOverride);
                            break;
                    }

                    particles[index] = p;
                }
                else
                {
                    particles[index] = new ParticleSystem.Particle();
                }
                index++;
            }
            return particles;
        }

        public static ParticleSystem.Particle[] LerpParticles(CapturedFrame frame1, CapturedFrame frame2, float delta, ParticleSystem.Particle[] particles)
        {
            CapturedParticle[] cache1 = frame1.particles;
            CapturedParticle[] cache2 = frame2.particles;
            int index = 0;
            int c = particles.Length;
            int cc = cache1.Length;
            while (index < c)
            {
                if (index < cc)
                {
                    // Pairs particles by index, so frame2 must hold at least as many particles as
                    // frame1.
                    particles[index] = CapturedParticle.Lerp(cache1[index], cache2[index], delta);
                }
                else
                {
                    particles[index] = new ParticleSystem.Particle();
                }
                index++;
            }
            return particles;
        }
    }

    [Serializable]
    public class CapturedParticle
    {
        /// <summary>
        /// Stores the colour and size as evaluated at capture time, so replaying them as start
        /// values reproduces the look without the system's over-lifetime modules.
        /// </summary>
        public Vector3 axisOfRotation;
        public Color32 color;
        public float lifetime;
        public Vector3 position;
        public float rotation;
        public float size;
        public float startLifetime;

        public CapturedParticle(ParticleSystem.Particle particle, ParticleSystem system)
        {
            axisOfRotation = particle.axisOfRotation;
            // Evaluates the colour through the system's modules at the particle's current age.
            color = particle.GetCurrentColor(system);
            lifetime = particle.remainingLifetime;
            position = particle.position;
            rotation = particle.rotation;
            size = particle.GetCurrentSize(system);
            startLifetime = particle.startLifetime;
        }

        /// <summary>
        /// The cached particle is built once and not serialized; fields changed after the first
        /// ToParticle call are not reflected in it.
        /// </summary>
        private bool _cacheSet;
        private ParticleSystem.Particle _cache;
        public ParticleSystem.Particle ToParticle()
        {
            if (_cacheSet)
            {
                return _cache;
            }
            _cache = new ParticleSystem.Particle();
            _cache.axisOfRotation = axisOfRotation;
            _cache.startColor = color;
            _cache.remainingLifetime = lifetime;
            _cache.position = position;
            _cache.rotation = rotation;
            _cache.startSize = size;
            _cache.startLifetime = startLifetime;
            _cacheSet = true;
            return _cache;
        }

        public static ParticleSystem.Particle Lerp(CapturedParticle p1, CapturedParticle p2, float delta)
        {
            // Builds a fresh particle each call, so nothing here touches either snapshot's cache.
            return new ParticleSystem.Particle
            {
                axisOfRotation=Vector3.Lerp(p1.axisOfRotation,p2.axisOfRotation,delta),
                startColor=Color32.Lerp(p1.color,p2.color,delta),
                remainingLifetime=Mathf.Lerp(p1.lifetime,p2.lifetime,delta),
                position=Vector3.Lerp(p1.position,p2.position,delta),
                rotation=Mathf.LerpAngle(p1.rotation,p2.rotation,delta),
                startSize=Mathf.Lerp(p1.size,p2.size,delta),
                startLifetime=p1.startLifetime,
            };
        }
    }
}
