/*
 * Describes a named terrain family built from ambiguous types and a list of names it blends with.
 * It is built either from supplied values or from an object-text node. In the node path, each
 * ambiguous type's sprite is cut from one shared texture by row and column. Both paths call
 * MakeUnambiguousTypes, which expands every ambiguous type into 256 buckets keyed by situation
 * code and throws if any bucket stays empty. FinishInitialization then exposes read-only views.
 * Lookups, random picks and BlendsWith all read that prepared state.
 */
namespace Halfling.Game.Maps.Terrain
{
	#region

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using Collections;
	using Graphics;
	using Geometry;
	using PortableHashing;
	using Random;
	using Serialization;
	using Serialization.ObjectText;
	using Serialization.XmlText;
	using ObjectText;

	#endregion

	#region GeneralTerrainType Class

	[ReflectivePortableHashable]
	[DeserializeOnceAndSave]
	public class GeneralType<TGeneral> : IEquatable<GeneralType<TGeneral>>
		where TGeneral : GeneralType<TGeneral>
	{
		[PortableHash]
		readonly List<AmbiguousType<TGeneral>> _ambiguousTypes;

		[PortableHash]
		readonly List<UnambiguousType<TGeneral>>[] _unambiguousTypes = new List<UnambiguousType<TGeneral>>[256];

		/// <summary>
		/// Holds names, not objects; BlendsWith matches against the other type's Name.
		/// </summary>
		readonly List<string> _blendList;

		#region Constructors

		public GeneralType(string name, IEnumerable<AmbiguousType<TGeneral>> ambiguousTypes, IEnumerable<string> blendableTypes)
		{
			// Check for argument enumerations.
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			if (ambiguousTypes == null)
			{
				throw new ArgumentNullException("ambiguousTypes");
			}

			// Set Name and Ambiguous.
			this.Name = name;
			// Copies the sequence into a new list, so later changes to the caller's collection do
			// not reach this type.
			this._ambiguousTypes = new List<AmbiguousType<TGeneral>>(ambiguousTypes);

			// Set unambiguous
			this.MakeUnambiguousTypes();

			// Set blendlist.
			this._blendList = blendableTypes != null ? new List<string>(blendableTypes) : new List<string>();

			// Runs last because it wraps the two lists, which must already be assigned.
			this.FinishInitialization();
		}

		public GeneralType(ObjectTextSerializer s, ObjectText.INode node)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s");
			}
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			// The name comes from the node itself, not from a serialized member.
			this.Name = node.Name;

			s.ReflectiveRead(node, this);

			if (node is Parent)
			{
				var parent = (Parent)node;

				// Stuff for ambiguous sprites.
				var tex = s.Read<Texture>(node, "Texture");
				var color = s.Read<Graphics.Color>(node, "Color");
				var sourceSize = s.Read<Vector2D>(node, "SourceSize");
				var sourceInitBuffer = s.Read<Vector2D>(node, "SourceInitBuffer");
				var sourceBuffer = s.Read<Vector2D>(node, "SourceBuffer");

				var at = parent["AmbiguousTypes"] as List;
				if (at != null)
				{
					this._ambiguousTypes = new List<AmbiguousType<TGeneral>>(at.Count);
					foreach (var nodeX in at)
					{
						var childNode = (Node)nodeX;

						var row = s.Read<int>(childNode, "Row");
						var col = s.Read<int> (childNode, "Col");

						// Each child gives only a row and column; the source rectangle is derived
						// in MakeAmbiguousSprite.
						var sprite = this.MakeAmbiguousSprite(tex, color, sourceSize, sourceInitBuffer, sourceBuffer, row, col);
						var sitCode = s.Read<string> (childNode, "SituationCode");
						var rotCode = s.Read<string> (childNode, "RotationCode");
						this._ambiguousTypes.Add(new AmbiguousType<TGeneral>((TGeneral)this, sprite, sitCode, rotCode));
					}
					// Bucketing runs only after every ambiguous type has been added, so the
					// coverage check sees the complete set.
					this.MakeUnambiguousTypes();
				}
				else
				{
					// A missing "AmbiguousTypes" entry, or one that is not a List, is treated as a
					// deserialization failure.
					throw new DeserializeException("Unable to deserialize a GeneralType from node at path \"" + node.FullPath + "\".");
				}

				this._blendList = s.Read<List<string>>(node, "BlendsWith");
			}
			else
			{
				// Only a Parent node can hold the children read above.
				throw new DeserializeException("Unable to deserialize a GeneralType from node at path \"" + node.FullPath + "\".");
			}

			this.FinishInitialization();
		}

		void FinishInitialization()
		{
			// AsReadOnly wraps the lists rather than copying them.
			this.AmbiguousTypes = this._ambiguousTypes.AsReadOnly();
			this.BlendableTypes = this._blendList.AsReadOnly();
		}

		#endregion

		#region Properties

		[PortableHash]
		public string Name
		{ get; private set; }

		public ReadOnlyCollection<AmbiguousType<TGeneral>> AmbiguousTypes
		{ get; private set; }

		public ReadOnlyCollection<string> BlendableTypes
		{ get; private set; }

		#endregion

		#region Methods

		#region Overrides

		#region Equality + Hashing

		public override bool Equals(object obj)
		{ return obj is GeneralType<TGeneral> && this.Equals((GeneralType<TGeneral>)obj); }

		public bool Equals(GeneralType<TGeneral> gType)
		{
			// Unambiguous buckets are not compared because they are derived from the ambiguous
			// types. The other two collections are compared without regard to order.
			return gType != null
				&& this.Name == gType.Name
				&& this._ambiguousTypes.UnorderedEqual(gType._ambiguousTypes)
				&& this._blendList.UnorderedEqual(gType._blendList);
		}

		public override int GetHashCode()
		{
			var ret = 17;
			ret = 23 * ret + this.Name.GetHashCode();
			ret = 23 * ret + this._ambiguousTypes.GetSequenceHashCode();
			ret = 23 * ret + this._blendList.GetSequenceHashCode();

			return ret;
		}

		#endregion

		#endregion

		/// <summary>
		/// Return a list of all terrain types possible with the specified situation code.
		/// </summary>
		public ReadOnlyCollection<UnambiguousType<TGeneral>> GetUnambiguousTypes(int situation)
		{
			// situation must be 0–255, or the array index throws. After construction, no bucket is
			// empty.
			return this._unambiguousTypes[situation].AsReadOnly();
		}

		/// <summary>
		/// Gets a random unambigous terrain type with the specified situation code.
		/// </summary>
		public UnambiguousType<TGeneral> GetRandomUnambiguousType(int situation, IRand rand)
		{
			if (rand == null)
			{
				throw new ArgumentNullException("rand");
			}

			var list = this._unambiguousTypes[situation];
			// After construction each bucket holds at least one entry, so Count - 1 is never
			// negative.
			return list[rand.Int32(0, list.Count - 1)];
		}

		/// <summary>
		/// Returns true if the terrain type name is contained in the blend list.
		/// </summary>
		public bool BlendsWith(TGeneral type)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}

			// A type never blends with itself, even if its own name is in its blend list.
			return !Equals(this, type) && this._blendList.Contains(type.Name);
		}

		protected virtual Sprite MakeAmbiguousSprite(Texture tex, Graphics.Color color, Vector2D sourceSize, Vector2D sourceInitBuffer, Vector2D sourceBuffer, int row, int col)
		{
			// Cells are laid out in a grid after an initial offset. Example: init buffer (2,2),
			// size (32,32), buffer (1,1), row 1, col 2 gives x = 2 + 2·33 = 68, y = 2 + 1·33 = 35,
			// with size 32×32.
			return new Sprite(tex, color, Vector2D.Zero, new Rect(sourceInitBuffer.X + (col * (sourceSize.X + sourceBuffer.X)), sourceInitBuffer.Y + (row * (sourceSize.Y + sourceBuffer.Y)), sourceSize.X, sourceSize.Y));
		}

		/// <summary>
		/// Specifies the draw depth for all tiles of this type.
		/// </summary>
		protected internal virtual float GetTileDepth()
		{ return 0f; }

		private void MakeUnambiguousTypes()
		{
			// Every bucket is reallocated, so the buckets start empty before filling.
			for (var i = 0; i < this._unambiguousTypes.Length; ++i)
			{
				this._unambiguousTypes[i] = new List<UnambiguousType<TGeneral>>();
			}

			foreach (var ambType in this._ambiguousTypes)
			{
				// Passing the virtual MakeUnambiguousType as the maker lets a derived class choose
				// the concrete type created.
				foreach (var uType in ambType.MakeUnambiguousTypes(this.MakeUnambiguousType))
				{
					this._unambiguousTypes[uType.SituationCodeInt].Add(uType);
				}
			}

			// Validate that all unambiguous types have been generated.
			for (var i = 0; i < 256; ++i)
			{
				if (this._unambiguousTypes[i].Count == 0)
				{
					throw new InvalidOperationException("No unambiguous types were generated for situation '" + UnambiguousType<TGeneral>.IntToSitCode(i) + "'.");
				}
			}
		}

		protected virtual UnambiguousType<TGeneral> MakeUnambiguousType(AmbiguousType<TGeneral> parent, string sitCode, TypeRotation rot)
		{
			return new UnambiguousType<TGeneral>(parent, sitCode, rot);
		}

		#endregion
	}

	#endregion
}
