using System.Collections.Generic;
using Halfling.PortableHashing;
using Halfling.Serialization;

namespace ZennoVik.Ships.Blueprints
{
	/// <summary>
	/// Manages information for blueprint part blend sprites.
	/// </summary>
	[ReflectiveSerializableAttribute(Explicit = true)]
	[ReflectivePortableHashableAttribute()]
	internal class BlueprintPartBlendSpriteRules :
		IAfterReflectiveDeserialize
	{
		[SerialAttribute]
		public Rendering.AmbiguousBlendSprite[]
		    AmbiguousSprites;

		[SerialAttribute]
		public Parts.PartCategory[]
		    BlendsWithCategories;

		Dictionary<byte, Rendering.UnambiguousBlendSprite> _unambiguousSprites;

		/// <summary>
		/// Retrieves an unambiguous sprite by blend sit code.
		/// </summary>
		public Rendering.UnambiguousBlendSprite GetUnambiguousSprite(byte sitCode)
		{
			return _unambiguousSprites[sitCode];
		}

		/// <summary>
		/// Retrieves all atlas sprites used by these blend sprites.
		/// </summary>
		public IEnumerable<Rendering.AtlasSprite> GetAtlasSprites()
		{
			foreach(Rendering.AmbiguousBlendSprite abs in AmbiguousSprites)
				foreach(Rendering.AtlasSprite sprite in abs.DamageLevels)
					yield return sprite;
		}


		void IAfterReflectiveDeserialize.AfterReflectiveDeserialize()
		{
			_unambiguousSprites = new Dictionary<byte, Rendering.UnambiguousBlendSprite>();

			Rendering.AmbiguousBlendSprite.CreateUnambiguousSprites(
				AmbiguousSprites, _unambiguousSprites);
		}
	}
}
