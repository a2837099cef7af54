using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Halfling.PortableHashing.DefaultHashers;

namespace Halfling.PortableHashing
{
	/// <summary>
	/// Computes hash codes that are the same on every machine and every run (unlike <see cref="object.GetHashCode"/>),
	/// for checking that two sides hold the same data. Primitives, enums, arrays and collections are hashed
	/// built-in; <see cref="IPortableHashable"/> objects hash themselves; registered <see cref="IPortableHasher"/>s
	/// handle other types; types marked <see cref="ReflectivePortableHashableAttribute"/> or
	/// <see cref="ReflectivePortableHashingAttribute"/> hash their members marked <see cref="PortableHashAttribute"/>
	/// or <see cref="PortableAttribute"/>.
	/// </summary>
	public class PortableHasher
	{
		#region Fields

		private const int Seed = 17;
		private const int Multiplier = 23;

		private readonly List<IPortableHasher> _customHashers = new List<IPortableHasher>();
		private static readonly Dictionary<Type, MemberInfo[]> s_hashedMembers = new Dictionary<Type, MemberInfo[]>();

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a hasher with the default custom hashers (strings and System.Drawing colors, points and sizes).
		/// </summary>
		public PortableHasher()
			: this(true)
		{
		}

		private PortableHasher(bool withDefaults)
		{
			if (withDefaults)
			{
				RegisterCustomHasher(new StringHasher());
				RegisterCustomHasher(new ColorHasher());
				RegisterCustomHasher(new PointHasher());
				RegisterCustomHasher(new PointFHasher());
				RegisterCustomHasher(new SizeHasher());
				RegisterCustomHasher(new SizeFHasher());
			}
		}

		/// <summary>
		/// Creates a hasher with no custom hashers: only built-in and self-hashing types can be hashed
		/// (not even strings) until hashers are registered.
		/// </summary>
		public static PortableHasher MakeWithoutDefaults()
		{
			return new PortableHasher(false);
		}

		#endregion

		#region Registration

		/// <summary>
		/// Adds a custom hasher. Hashers registered later take precedence over earlier ones.
		/// </summary>
		public void RegisterCustomHasher(IPortableHasher hasher)
		{
			if (hasher == null)
				throw new ArgumentNullException(nameof(hasher));
			_customHashers.Insert(0, hasher);
		}

		#endregion

		#region Hashing

		/// <summary>
		/// Hashes <paramref name="value"/> by its static type (or its runtime type when that is more specific).
		/// </summary>
		public int GetPortableHash<T>(T value)
		{
			object obj = value;
			return GetPortableHash(obj, obj != null ? obj.GetType() : typeof(T));
		}

		/// <summary>
		/// Hashes <paramref name="obj"/> by its runtime type. Null hashes to 0.
		/// </summary>
		public int GetPortableHash(object obj)
		{
			return obj == null ? 0 : GetPortableHash(obj, obj.GetType());
		}

		/// <summary>
		/// Hashes <paramref name="obj"/> as a value of <paramref name="type"/>. Null hashes to 0.
		/// </summary>
		/// <exception cref="PortableHashException">The type can not be hashed portably.</exception>
		public int GetPortableHash(object obj, Type type)
		{
			if (obj == null)
				return 0;
			if (type == null)
				type = obj.GetType();

			int hash;
			if (TryHashPrimitive(obj, out hash))
				return hash;

			if (obj is IPortableHashable hashable)
				return hashable.GetPortableHash(this);

			foreach (IPortableHasher custom in _customHashers)
			{
				if (custom.CanPortableHash(this, type))
					return custom.GetPortableHash(this, obj, type);
			}

			if (IsReflectivelyHashable(type))
				return HashMembers(obj, type, GetHashedMembers(type));

			if (obj is IEnumerable sequence)
			{
				unchecked
				{
					hash = Seed;
					foreach (object element in sequence)
						hash = hash * Multiplier + GetPortableHash(element);
					return hash;
				}
			}

			throw new PortableHashException(String.Format("The type {0} can not be hashed portably.", type.FullName));
		}

		/// <summary>
		/// Hashes the public fields and properties of <paramref name="obj"/> (those marked for hashing if the type
		/// marks any), ignoring its own hashing. Used to fingerprint data objects such as game rules.
		/// </summary>
		public int AutoHash(object obj)
		{
			if (obj == null)
				return 0;
			Type type = obj.GetType();
			MemberInfo[] members = GetHashedMembers(type);
			if (members.Length == 0)
			{
				members = type.GetMembers(BindingFlags.Instance | BindingFlags.Public)
					.Where(m => m is FieldInfo || (m is PropertyInfo p && p.CanRead && p.GetIndexParameters().Length == 0))
					.OrderBy(m => m.MetadataToken)
					.ToArray();
			}
			return HashMembers(obj, type, members);
		}

		#endregion

		#region Helpers

		private int HashMembers(object obj, Type type, MemberInfo[] members)
		{
			unchecked
			{
				int hash = Seed;
				foreach (MemberInfo member in members)
				{
					object value;
					Type valueType;
					if (member is FieldInfo field)
					{
						value = field.GetValue(obj);
						valueType = field.FieldType;
					}
					else
					{
						PropertyInfo prop = (PropertyInfo)member;
						value = prop.GetValue(obj, null);
						valueType = prop.PropertyType;
					}
					hash = hash * Multiplier + GetPortableHash(value, value != null ? value.GetType() : valueType);
				}
				return hash;
			}
		}

		private static bool IsReflectivelyHashable(Type type)
		{
			return type.IsDefined(typeof(ReflectivePortableHashableAttribute), true)
				|| type.IsDefined(typeof(ReflectivePortableHashingAttribute), true);
		}

		private static MemberInfo[] GetHashedMembers(Type type)
		{
			lock (s_hashedMembers)
			{
				MemberInfo[] members;
				if (!s_hashedMembers.TryGetValue(type, out members))
				{
					var list = new List<MemberInfo>();
					for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					{
						list.AddRange(t.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
							.Where(m => (m is FieldInfo || m is PropertyInfo)
								&& (m.IsDefined(typeof(PortableHashAttribute), true) || m.IsDefined(typeof(PortableAttribute), true)))
							.OrderBy(m => m.MetadataToken));
					}
					members = list.ToArray();
					s_hashedMembers[type] = members;
				}
				return members;
			}
		}

		private static bool TryHashPrimitive(object obj, out int hash)
		{
			unchecked
			{
				switch (obj)
				{
					case bool b: hash = b ? 1 : 0; return true;
					case byte v: hash = v; return true;
					case sbyte v: hash = v; return true;
					case short v: hash = v; return true;
					case ushort v: hash = v; return true;
					case char v: hash = v; return true;
					case int v: hash = v; return true;
					case uint v: hash = (int)v; return true;
					case long v: hash = (int)v ^ (int)(v >> 32); return true;
					case ulong v: hash = (int)v ^ (int)(v >> 32); return true;
					case float v: hash = BitConverter.ToInt32(BitConverter.GetBytes(v), 0); return true;
					case double v: long bits = BitConverter.DoubleToInt64Bits(v); hash = (int)bits ^ (int)(bits >> 32); return true;
					case decimal v:
						int[] parts = Decimal.GetBits(v);
						hash = Seed;
						foreach (int p in parts)
							hash = hash * Multiplier + p;
						return true;
					case Enum e: return TryHashPrimitive(Convert.ChangeType(e, Enum.GetUnderlyingType(e.GetType())), out hash);
				}
			}
			hash = 0;
			return false;
		}

		#endregion
	}
}
