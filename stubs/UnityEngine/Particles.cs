// Stands in for UnityEngine.ParticleSystem (with its Particle struct and main module) and ParticleSystemRenderer: a holder of the particles set on it; it does not simulate.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position, axisOfRotation;
			public float rotation, remainingLifetime, startLifetime, startSize;
			public Color32 startColor;
			/// <summary>
			/// Colour and size stay at their start values here because no modules run, whereas
			/// Unity applies the system's over-lifetime modules.
			/// </summary>
			public Color32 GetCurrentColor(ParticleSystem system) { return startColor; }
			public float GetCurrentSize(ParticleSystem system) { return startSize; }
		}

		// Writes through to its system, as Unity's module structs do.
		public struct MainModule
		{
			readonly ParticleSystem system;
			internal MainModule(ParticleSystem s) { system = s; }
			public float simulationSpeed { get { return system.simulationSpeed; } set { system.simulationSpeed = value; } }
			public bool loop { get { return system.loop; } set { system.loop = value; } }
			public bool playOnAwake { get { return system.playOnAwake; } set { system.playOnAwake = value; } }
			public int maxParticles { get { return system.maxParticles; } set { system.maxParticles = value; } }
		}

		public float simulationSpeed = 1f;
		public bool loop = true, playOnAwake = true;
		public int maxParticles = 1000;
		public float time;
		Particle[] particles = new Particle[0];

		public MainModule main { get { return new MainModule(this); } }

		/// <summary>
		/// Play, Stop and Pause do nothing here and time never advances, unlike Unity.
		/// </summary>
		public void Play(bool withChildren) { }
		public void Stop() { }
		public void Pause() { }
		public void Clear() { particles = new Particle[0]; }

		public void SetParticles(Particle[] source, int size)
		{
			particles = new Particle[Mathf.Min(Mathf.Min(size, source.Length), maxParticles)];
			System.Array.Copy(source, particles, particles.Length);
		}
		public int GetParticles(Particle[] dest)
		{
			int n = Mathf.Min(dest.Length, particles.Length);
			System.Array.Copy(particles, dest, n);
			return n;
		}
	}

	public class ParticleSystemRenderer : Renderer { }
}
