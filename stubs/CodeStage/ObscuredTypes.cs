// Stand-in for the Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes): the obscured value types
// are plain value holders that convert to and from their plain types, and ObscuredPrefs keeps its
// typed key/values in the PlayerPrefs stand-in under the same keys (bools as 1/0 ints).
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	/// <summary>
	/// None of these types encrypt their value or check it for tampering. The toolkit's obscured
	/// types keep their values encrypted in memory under a random key and can report outside
	/// changes.
	/// </summary>
	[Serializable]
	public struct ObscuredInt
	{
		[SerializeField] int value;
		ObscuredInt(int value) { this.value = value; }
		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt o) { return o.value; }
		public static bool operator ==(ObscuredInt a, ObscuredInt b) { return a.value == b.value; }
		public static bool operator !=(ObscuredInt a, ObscuredInt b) { return a.value != b.value; }
		public override bool Equals(object o) { return o is ObscuredInt other && value == other.value; }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return value.ToString(); }
	}

	[Serializable]
	public struct ObscuredFloat
	{
		[SerializeField] float value;
		ObscuredFloat(float value) { this.value = value; }
		public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
		public static implicit operator float(ObscuredFloat o) { return o.value; }
		public static bool operator ==(ObscuredFloat a, ObscuredFloat b) { return a.value == b.value; }
		public static bool operator !=(ObscuredFloat a, ObscuredFloat b) { return a.value != b.value; }
		public override bool Equals(object o) { return o is ObscuredFloat other && value.Equals(other.value); }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return value.ToString(); }
		public string ToString(string format) { return value.ToString(format); }
	}

	[Serializable]
	public struct ObscuredBool
	{
		[SerializeField] bool value;
		ObscuredBool(bool value) { this.value = value; }
		public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
		public static implicit operator bool(ObscuredBool o) { return o.value; }
		public static bool operator ==(ObscuredBool a, ObscuredBool b) { return a.value == b.value; }
		public static bool operator !=(ObscuredBool a, ObscuredBool b) { return a.value != b.value; }
		public override bool Equals(object o) { return o is ObscuredBool other && value == other.value; }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return value.ToString(); }
	}

	[Serializable]
	public struct ObscuredVector3
	{
		[SerializeField] Vector3 value;
		ObscuredVector3(Vector3 value) { this.value = value; }
		public ObscuredVector3(float x, float y, float z) { value = new Vector3(x, y, z); }
		public float x { get { return value.x; } set { this.value.x = value; } }
		public float y { get { return value.y; } set { this.value.y = value; } }
		public float z { get { return value.z; } set { this.value.z = value; } }
		public static implicit operator ObscuredVector3(Vector3 value) { return new ObscuredVector3(value); }
		public static implicit operator Vector3(ObscuredVector3 o) { return o.value; }
		public static bool operator ==(ObscuredVector3 a, ObscuredVector3 b) { return a.value == b.value; }
		public static bool operator !=(ObscuredVector3 a, ObscuredVector3 b) { return a.value != b.value; }
		public override bool Equals(object o) { return o is ObscuredVector3 other && value.Equals(other.value); }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return value.ToString(); }
	}

	/// <summary>A string holder; null converts to null both ways.</summary>
	[Serializable]
	public sealed class ObscuredString
	{
		[SerializeField] string value;
		ObscuredString() { }
		ObscuredString(string value) { this.value = value; }
		public static implicit operator ObscuredString(string value) { return value == null ? null : new ObscuredString(value); }
		public static implicit operator string(ObscuredString o) { return o?.value; }
		public static bool operator ==(ObscuredString a, ObscuredString b) { return ReferenceEquals(a, b) || (a is object && b is object && a.value == b.value); }
		public static bool operator !=(ObscuredString a, ObscuredString b) { return !(a == b); }
		public override bool Equals(object o) { return o is ObscuredString other && value == other.value; }
		public bool Equals(ObscuredString other) { return other is object && value == other.value; }
		public override int GetHashCode() { return value == null ? 0 : value.GetHashCode(); }
		public override string ToString() { return value; }
	}

	/// <summary>Typed key/values kept in PlayerPrefs, so PlayerPrefs.DeleteAll and PlayerPrefs.Save cover them.</summary>
	public static class ObscuredPrefs
	{
		public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }
		public static int GetInt(string key, int defaultValue = 0) { return PlayerPrefs.GetInt(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue = 0f) { return PlayerPrefs.GetFloat(key, defaultValue); }
		public static void SetString(string key, string value) { PlayerPrefs.SetString(key, value ?? ""); }
		public static string GetString(string key, string defaultValue = "") { return PlayerPrefs.GetString(key, defaultValue); }
		public static void SetBool(string key, bool value) { PlayerPrefs.SetInt(key, value ? 1 : 0); }
		public static bool GetBool(string key, bool defaultValue = false) { return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0; }
		public static bool HasKey(string key) { return PlayerPrefs.HasKey(key); }
		public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(key); }
		public static void DeleteAll() { PlayerPrefs.DeleteAll(); }
		public static void Save() { PlayerPrefs.Save(); }
	}
}
