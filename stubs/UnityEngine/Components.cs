// Stand-in for the engine's rendering, audio, camera and animation components and assets. Nothing is
// rendered or played: textures, meshes, sprites and clips are data holders, and the animator stores
// its parameters and the state last played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; set; } = 2;
		public int height { get; set; } = 2;
	}
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public class Texture2D : Texture
	{
		internal byte[] data = new byte[0];
		public static Texture2D whiteTexture { get; } = new Texture2D(4, 4);
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
		public bool LoadImage(byte[] bytes)
		{
			data = bytes ?? new byte[0];
			// A PNG keeps its size in the IHDR chunk, big-endian, at bytes 16-23.
			if (data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
				height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
			}
			// Any non-empty bytes count as loaded here and only a PNG's size is read, unlike
			// Unity, which decodes PNG or JPG data and returns false for bytes it cannot decode.
			return data.Length > 0;
		}
		/// <summary>Lays the textures side by side in one row; each rect is in 0-1 atlas units.</summary>
		public Rect[] PackTextures(Texture2D[] textures, int padding)
		{
			// Padding is ignored and this texture keeps its size and pixels, unlike Unity, which
			// resizes this texture and fills it as the atlas.
			var rects = new Rect[textures.Length];
			float total = 0;
			foreach (Texture2D t in textures) total += t != null ? t.width : 0;
			float x = 0;
			for (int i = 0; i < textures.Length; i++)
			{
				float w = total > 0 && textures[i] != null ? textures[i].width / total : 0;
				rects[i] = new Rect(x, 0, w, 1);
				x += w;
			}
			return rects;
		}
		/// <summary>
		/// Fills zeros, ignoring the rect and offset, and EncodeToPNG then returns these bytes
		/// unencoded, unlike Unity, which copies the render target's pixels and encodes a PNG.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { data = new byte[width * height * 3]; }
		public void Apply() { }
		public byte[] EncodeToPNG() { return data; }
	}
	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		public static RenderTexture active { get; set; }
	}
	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" }; }
	}
	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}
	public class Material : Object
	{
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public Color color { get; set; } = Color.white;
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; color = source.color; name = source.name; }
	}
	public struct BoneWeight { public int boneIndex0, boneIndex1, boneIndex2, boneIndex3; public float weight0, weight1, weight2, weight3; }
	public struct Matrix4x4 { public static Matrix4x4 identity { get { return new Matrix4x4(); } } public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) { return a; } }
	public struct CombineInstance { public Mesh mesh { get; set; } public int subMeshIndex { get; set; } public Matrix4x4 transform { get; set; } }
	public class Mesh : Object
	{
		public Vector2[] uv { get; set; } = new Vector2[0];
		public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
		public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
		public int vertexCount { get; set; }
		public int subMeshCount { get; set; } = 1;
		public void RecalculateBounds() { }
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			var uvs = new List<Vector2>();
			var weights = new List<BoneWeight>();
			foreach (CombineInstance c in combine)
				if (c.mesh != null) { uvs.AddRange(c.mesh.uv); weights.AddRange(c.mesh.boneWeights); vertexCount += c.mesh.vertexCount; }
			uv = uvs.ToArray();
			boneWeights = weights.ToArray();
		}
	}
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material((Shader)null);
		[SerializeField] Material[] more = new Material[0]; // the materials after the first, one per further sub-mesh
		/// <summary>
		/// material and sharedMaterial are the same object here, unlike Unity, where reading
		/// material makes an instance for this renderer.
		/// </summary>
		public Material sharedMaterial { get { return material; } set { material = value; } }
		public Material[] materials { get { var all = new Material[more.Length + 1]; all[0] = material; more.CopyTo(all, 1); return all; } set { material = value.Length > 0 ? value[0] : null; more = value.Length > 1 ? value[1..] : new Material[0]; } }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public Transform[] bones = new Transform[0];
		public Transform rootBone;
	}
	public class MeshFilter : Component { public Mesh mesh { get; set; } public Mesh sharedMesh { get; set; } }

	public class AudioClip : Object { public float length { get; set; } = 1f; }
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop, mute, playOnAwake;
		float playedAt = float.NegativeInfinity;
		/// <summary>A clip plays for its length in real time, at its pitch, unless it loops.</summary>
		public bool isPlaying { get { return clip != null && (loop ? playedAt > float.NegativeInfinity : Time.realtimeSinceStartup < playedAt + clip.length / Mathf.Max(pitch, 0.01f)); } }
		public void Play() { playedAt = Time.realtimeSinceStartup; }
		public void Stop() { playedAt = float.NegativeInfinity; }
		public void Pause() { Stop(); }
		public void PlayOneShot(AudioClip c) { }
		public void PlayOneShot(AudioClip c, float volumeScale) { }
	}
	public class AudioListener : Behaviour { public static float volume { get; set; } = 1f; }

	public class Camera : Behaviour
	{
		public static Camera main { get { return GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>(); } }
		public float fieldOfView = 60f;
		/// <summary>A plain mapping: one world unit is one pixel, the camera's position at the screen's centre.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position) { return new Vector3(Screen.width / 2f + position.x - transform.position.x, Screen.height / 2f + position.y - transform.position.y, position.z - transform.position.z); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return new Vector3(position.x - Screen.width / 2f + transform.position.x, position.y - Screen.height / 2f + transform.position.y, position.z + transform.position.z); }
		public Vector3 WorldToViewportPoint(Vector3 position) { return ScreenToViewportPoint(WorldToScreenPoint(position)); }
		public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z); }
		public RenderTexture targetTexture { get; set; }
		public void Render() { }
	}
	public class Light : Behaviour { public float intensity = 1f; public Color color = Color.white; }
	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Emit(int count) { }
	}
	public class ParticleRenderer : Renderer { }
	public static class StaticBatchingUtility { public static void Combine(GameObject staticBatchRoot) { } }
	public static class RenderSettings { public static Material skybox { get; set; } }

	public class RuntimeAnimatorController : Object { }
	public class AnimatorOverrideController : RuntimeAnimatorController { public RuntimeAnimatorController runtimeAnimatorController { get; set; } }
	public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
	public struct AnimatorStateInfo
	{
		internal string state;
		internal float time;
		public bool IsName(string name) { return state == name || (state != null && state.EndsWith("." + name)); }
		/// <summary>
		/// This is seconds since the state began times speed, not a fraction of the clip's length
		/// as in Unity.
		/// </summary>
		public float normalizedTime { get { return time; } }
		public int fullPathHash { get { return state == null ? 0 : state.GetHashCode(); } }
		public int shortNameHash { get { return fullPathHash; } }
	}
	/// <summary>Stores parameters and reads them back; the current state is the one last played or set by the host.</summary>
	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		string state;
		float stateStart;
		public float speed { get; set; } = 1f;
		public AnimatorUpdateMode updateMode { get; set; }
		public RuntimeAnimatorController runtimeAnimatorController;
		public bool applyRootMotion;
		/// <summary>Raised for every trigger set, so the host can play the clip events it leads to.</summary>
		public static event Action<Animator, string> TriggerSet;

		public void SetBool(string name, bool value) { parameters[name] = value; }
		public bool GetBool(string name) { return parameters.TryGetValue(name, out object v) && v is bool b && b; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public float GetFloat(string name) { return parameters.TryGetValue(name, out object v) && v is float f ? f : 0f; }
		public void SetInteger(string name, int value) { parameters[name] = value; }
		public int GetInteger(string name) { return parameters.TryGetValue(name, out object v) && v is int i ? i : 0; }
		/// <summary>
		/// The trigger stays set until ResetTrigger, since no transition consumes it here as one
		/// would in Unity.
		/// </summary>
		public void SetTrigger(string name) { parameters[name] = true; TriggerSet?.Invoke(this, name); }

		[SerializeField] List<(string state, float time, string function, object arg)> events = new List<(string, float, string, object)>();
		float clock;
		/// <summary>Host side: a clip event, sent to this object that many seconds into the state (null: the first state).</summary>
		public void AddEvent(string state, float time, string function, object arg = null) { events.Add((state, time, function, arg)); }
		internal void Tick()
		{
			float before = clock;
			clock += (updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * speed;
			foreach (var e in events.ToArray())
				if (e.state == state && before < e.time && clock >= e.time)
					gameObject.SendMessage(e.function, e.arg, SendMessageOptions.DontRequireReceiver);
		}
		public void ResetTrigger(string name) { parameters.Remove(name); }
		public void Play(string stateName) { Play(stateName, -1, 0f); }
		public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
		public void Play(string stateName, int layer, float normalizedTime) { state = stateName; stateStart = Time.time - normalizedTime; clock = 0; }
		/// <summary>
		/// The state is left as it was here and only its start time moves, unlike Unity, which
		/// plays the state the hash names.
		/// </summary>
		public void Play(int stateNameHash, int layer, float normalizedTime) { stateStart = Time.time - normalizedTime; }
		public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }
		public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { state = state, time = (Time.time - stateStart) * speed }; }
		public void Rebind() { }
	}
	public class Animation : Behaviour
	{
		public bool isPlaying { get; private set; }
		public bool Play() { isPlaying = true; return true; }
		public bool Play(string name) { isPlaying = true; return true; }
		public void Stop() { isPlaying = false; }
	}
}
