// Stands in for UnityEngine's engine components (Renderer, Collider, Rigidbody, Animator, ParticleSystem, AudioSource, Camera, LineRenderer): they keep the values set on them and raise nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public Material material = new Material();
	}

	public class LineRenderer : Renderer
	{
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public float drag;
		public RigidbodyConstraints constraints;
	}

	public class Animator : Behaviour
	{
		public float speed = 1f;
		Dictionary<string, bool> bools;
		Dictionary<string, int> ints;

		public void SetBool(string name, bool value)
		{
			if (bools == null) bools = new Dictionary<string, bool>();
			bools[name] = value;
		}

		public bool GetBool(string name)
		{
			bool value;
			return bools != null && bools.TryGetValue(name, out value) && value;
		}

		public void SetInteger(string name, int value)
		{
			if (ints == null) ints = new Dictionary<string, int>();
			ints[name] = value;
		}

		public int GetInteger(string name)
		{
			int value;
			if (ints != null && ints.TryGetValue(name, out value)) return value;
			return 0;
		}
	}

	public class ParticleSystem : Component
	{
		public float startSize = 1f;
		bool playing;

		public bool isPlaying { get { return playing; } }

		public void Play() { playing = true; }
		public void Stop() { playing = false; }
		public void Clear() { }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		bool playing;

		// As in Unity, a source with no clip does not play.
		public bool isPlaying { get { return playing && clip != null; } }

		public void Play() { playing = true; }
		public void Stop() { playing = false; }
		public void Pause() { playing = false; }
	}

	// An orthographic camera (the game's cameras use orthographicSize) over the whole Screen.
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;

		// The object tagged MainCamera, with its Camera.
		public static Camera main
		{
			get
			{
				GameObject go = GameObject.FindWithTag("MainCamera");
				if (go == null) return null;
				return go.GetComponent<Camera>();
			}
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Rotate(Quaternion.Inverse(transform.rotation), position - transform.position);
			float pixels = Screen.height / (2f * orthographicSize);
			return new Vector3(Screen.width * 0.5f + local.x * pixels, Screen.height * 0.5f + local.y * pixels, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float units = 2f * orthographicSize / Screen.height;
			Vector3 local = new Vector3((position.x - Screen.width * 0.5f) * units, (position.y - Screen.height * 0.5f) * units, position.z);
			return transform.position + Quaternion.Rotate(transform.rotation, local);
		}
	}
}
