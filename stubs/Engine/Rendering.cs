// Stand-in for the Unity engine (UnityEngine): textures (pixels kept, PNG through BigGustave),
// the animator (parameters, layer weights and per-layer state info kept), the camera, GUI,
// input, screen, resources (blank placeholders for missing art) and the compute types a GPU
// would serve. No rendering happens here.
using System;
using System.Collections.Generic;
using System.IO;
using BigGustave;

namespace UnityEngine
{
	public enum TextureFormat
	{
		RGBA32 = 4
	}

	public class Texture : Object
	{
		public virtual int width { get; protected set; }

		public virtual int height { get; protected set; }
	}

	public sealed class Texture2D : Texture
	{
		private Color[] pixels;

		public Texture2D(int _width, int _height)
		{
			Resize(_width, _height);
		}

		public Texture2D(int _width, int _height, TextureFormat _format, bool _mipChain) : this(_width, _height)
		{
		}

		private void Resize(int _width, int _height)
		{
			width = _width;
			height = _height;
			pixels = new Color[_width * _height];
		}

		public void SetPixel(int _x, int _y, Color _color)
		{
			if (_x >= 0 && _y >= 0 && _x < width && _y < height)
			{
				pixels[_y * width + _x] = _color;
			}
		}

		public Color GetPixel(int _x, int _y)
		{
			_x = Mathf.Clamp(_x, 0, width - 1);
			_y = Mathf.Clamp(_y, 0, height - 1);
			return pixels[_y * width + _x];
		}

		public Color[] GetPixels()
		{
			return (Color[])pixels.Clone();
		}

		/// <summary>
		/// Does nothing here, because the pixel array is read directly. In Unity, SetPixel changes
		/// reach the GPU copy only after Apply.
		/// </summary>
		public void Apply()
		{
		}

		/// <summary>PNG rows run top down; texture rows run bottom up, as in Unity.</summary>
		public byte[] EncodeToPNG()
		{
			PngBuilder builder = PngBuilder.Create(width, height, true);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					builder.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, height - 1 - y);
				}
			}
			using (MemoryStream stream = new MemoryStream())
			{
				builder.Save(stream);
				return stream.ToArray();
			}
		}

		public bool LoadImage(byte[] _data)
		{
			Png png;
			try
			{
				png = Png.Open(_data);
			}
			catch (Exception)
			{
				return false;
			}
			Resize(png.Width, png.Height);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Pixel p = png.GetPixel(x, height - 1 - y);
					pixels[y * width + x] = new Color32(p.R, p.G, p.B, p.A);
				}
			}
			return true;
		}
	}

	public struct AnimatorStateInfo
	{
		public int tagHash;

		public int fullPathHash;

		public AnimatorStateInfo(int _tagHash, int _fullPathHash)
		{
			tagHash = _tagHash;
			fullPathHash = _fullPathHash;
		}
	}

	public class Animator : Behaviour
	{
		private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

		private readonly float[] layerWeights = new float[8];

		private readonly AnimatorStateInfo[] stateInfos = new AnimatorStateInfo[8];

		private readonly bool[] inTransition = new bool[8];

		public int layerCount = 4;

		public Vector3 lookAtPosition;

		public float lookAtWeight;

		/// <summary>
		/// The hash values here are not Unity's, so they match only other hashes made by this stub;
		/// for example "A" gives 23 * 31 + 65 = 778.
		/// </summary>
		public static int StringToHash(string _name)
		{
			unchecked
			{
				int hash = 23;
				foreach (char c in _name)
				{
					hash = hash * 31 + c;
				}
				return hash;
			}
		}

		private T Get<T>(string _name)
		{
			object value;
			return parameters.TryGetValue(_name, out value) && value is T ? (T)value : default(T);
		}

		public int GetInteger(string _name) => Get<int>(_name);

		public bool GetBool(string _name) => Get<bool>(_name);

		public void SetInteger(string _name, int _value) => parameters[_name] = _value;

		public void SetFloat(string _name, float _value) => parameters[_name] = _value;

		public void SetBool(string _name, bool _value) => parameters[_name] = _value;

		/// <summary>
		/// The trigger stays true until ResetTrigger, since there is no state machine; in Unity a
		/// transition that uses a trigger consumes it.
		/// </summary>
		public void SetTrigger(string _name) => parameters[_name] = true;

		public void ResetTrigger(string _name) => parameters[_name] = false;

		public void SetLayerWeight(int _layerIndex, float _weight) => layerWeights[_layerIndex] = _weight;

		public float GetLayerWeight(int _layerIndex) => layerWeights[_layerIndex];

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int _layerIndex) => stateInfos[_layerIndex];

		/// <summary>Stands for the state machine moving a layer into a state.</summary>
		public void SetCurrentAnimatorStateInfo(int _layerIndex, AnimatorStateInfo _info, bool _inTransition = false)
		{
			stateInfos[_layerIndex] = _info;
			inTransition[_layerIndex] = _inTransition;
		}

		public bool IsInTransition(int _layerIndex) => inTransition[_layerIndex];

		/// <summary>
		/// Only the overall weight is kept; the body and head weights that Unity uses are ignored.
		/// </summary>
		public void SetLookAtWeight(float _weight, float _bodyWeight, float _headWeight) => lookAtWeight = _weight;

		public void SetLookAtPosition(Vector3 _lookAtPosition) => lookAtPosition = _lookAtPosition;

		public void Play(string _stateName, int _layer, float _normalizedTime)
		{
			// Stores only the hash of the bare state name and keeps the old tag hash, and the
			// normalized time is ignored; no state machine moves the layer as Unity's would.
			stateInfos[_layer] = new AnimatorStateInfo(stateInfos[_layer].tagHash, StringToHash(_stateName));
		}
	}

	public class Camera : Behaviour
	{
		public int pixelHeight = 1080;

		// A camera at the origin looking along +z: screen points are world points, as a flat UI sees them.
		public Vector3 ScreenToWorldPoint(Vector3 _position) => _position;

		public Vector3 WorldToScreenPoint(Vector3 _position) => _position;

		public Ray ScreenPointToRay(Vector3 _pos) => new Ray(transform.position + _pos, Vector3.forward);
	}

	public class CharacterJoint : Component
	{
	}

	public class Collider : Component
	{
	}

	public class Rigidbody : Component
	{
	}

	public class Renderer : Component
	{
		public bool enabled = true;
	}

	public sealed class ComputeBuffer : IDisposable
	{
		public ComputeBuffer(int _count, int _stride)
		{
		}

		public void SetData(Array _data)
		{
		}

		public void GetData(Array _data)
		{
		}

		public void Dispose()
		{
		}
	}

	/// <summary>No GPU here: SystemInfo.supportsComputeShaders is false, so nothing dispatches one.</summary>
	public sealed class ComputeShader : Object
	{
		public int FindKernel(string _name) => 0;

		public void SetBuffer(int _kernelIndex, string _name, ComputeBuffer _buffer)
		{
		}

		public void SetInt(string _name, int _val)
		{
		}

		public void SetFloat(string _name, float _val)
		{
		}

		public void GetKernelThreadGroupSizes(int _kernelIndex, out uint _x, out uint _y, out uint _z)
		{
			_x = _y = _z = 1;
		}

		public void Dispatch(int _kernelIndex, int _threadGroupsX, int _threadGroupsY, int _threadGroupsZ)
		{
			throw new NotSupportedException("no GPU");
		}
	}

	public static class SystemInfo
	{
		public static bool supportsComputeShaders => false;

		public static int graphicsMemorySize => 0;
	}

	public class Font : Object
	{
	}

	public enum FontStyle
	{
		Normal,
		Bold
	}

	public class GUIStyle
	{
		public Font font;

		public int fontSize;

		public FontStyle fontStyle;

		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle _other)
		{
			font = _other.font;
			fontSize = _other.fontSize;
			fontStyle = _other.fontStyle;
		}
	}

	public sealed class GUISkin : Object
	{
		public GUIStyle box = new GUIStyle();
	}

	/// <summary>Immediate-mode GUI: nothing is drawn; each call counts, so a caller can see that it drew.</summary>
	public static class GUI
	{
		public static Color color = Color.white;

		public static GUISkin skin = new GUISkin();

		public static int drawCalls;

		public static void Box(Rect _position, string _text) => drawCalls++;

		public static void Box(Rect _position, string _text, GUIStyle _style) => drawCalls++;

		public static void Label(Rect _position, string _text) => drawCalls++;

		public static bool Toggle(Rect _position, bool _value, string _text)
		{
			drawCalls++;
			return _value;
		}

		public static string TextField(Rect _position, string _text)
		{
			drawCalls++;
			return _text;
		}
	}

	public enum KeyCode
	{
		None = 0,
		LeftShift = 304
	}

	public static class Input
	{
		public static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();

		public static Vector3 mousePosition;

		public static bool GetKey(KeyCode _key) => keysHeld.Contains(_key);
	}

	public static class Screen
	{
		public static int width = 1920;

		public static int height = 1080;
	}

	/// <summary>No asset bundles here: every load gives a blank placeholder of the asked type.</summary>
	public static class Resources
	{
		public static Object Load(string _path)
		{
			// In this stub a path with no asset still gives an object, unlike Unity, where Load
			// returns null. The placeholder is taken out of the scene list, so the frame loop and
			// scene lookups never see it.
			GameObject placeholder = new GameObject(System.IO.Path.GetFileName(_path));
			GameObject.all.Remove(placeholder);
			return placeholder;
		}

		public static Object Load(string _path, Type _systemTypeInstance)
		{
			if (_systemTypeInstance == typeof(GameObject))
			{
				return Load(_path);
			}
			Object o = (Object)Activator.CreateInstance(_systemTypeInstance);
			o.name = System.IO.Path.GetFileName(_path);
			return o;
		}

		public static void UnloadAsset(Object _assetToUnload)
		{
		}
	}
}

namespace UnityEngine.Scripting
{
	[AttributeUsage(AttributeTargets.All, Inherited = false)]
	public class PreserveAttribute : Attribute
	{
	}
}

namespace UnityEngine.Assertions
{
	/// <summary>Imported by the stamp manager; a namespace from another assembly needs a type to exist.</summary>
	public static class Assert
	{
	}
}
