/*
 * Holds a game mode, version string and rules hash that compare by value, and lets a local token
 * be tested against a server's token to decide whether a join is allowed and, if not, why.
 */
using System;
using Halfling.Serialization;
using ZennoVik.Game;
namespace ZennoVik.Networking {
	[ReflectiveSerializable(Explicit = true)]
	class JoinToken : IEquatable<JoinToken> {
		[Serial]
		public readonly GameMode GameMode;
		[Serial]
		public readonly string GameVersion;
		[Serial]
		public readonly int RulesHash;
		public JoinToken(GameMode gameMode, string gameVersion, int rulesHash) {
			// GameVersion must be non-null because GetHashCode calls GameVersion.GetHashCode
			// without a check.
			if (gameVersion == null) {
				throw new ArgumentNullException("gameVersion");
			}
			GameMode = gameMode;
			GameVersion = gameVersion;
			RulesHash = rulesHash;
		}
		public override bool Equals(object obj) {
			return (obj is JoinToken) && Equals((JoinToken)obj);
		}
		public bool Equals(JoinToken jt) {
			return GameMode == jt.GameMode && GameVersion == jt.GameVersion && RulesHash == jt.RulesHash;
		}
		public override int GetHashCode() {
			// Example: if all three field hashes were 0, the result would be 17*23*23*23 = 206839;
			// overflow wraps in the default unchecked context.
			int prime1 = 17, prime2 = 23;
			int result = prime1;
			result = result * prime2 + GameMode.GetHashCode();
			result = result * prime2 + GameVersion.GetHashCode();
			result = result * prime2 + RulesHash.GetHashCode();
			return result;
		}
		/// <summary>
		/// Tests a local join token to determine if it permits a player to join a given server.
		/// </summary>
		public bool TestToken(JoinToken serverJoinToken, out JoinDenyCause cause) {
			if (GameVersion != serverJoinToken.GameVersion) {
				cause = JoinDenyCause.InvalidGameVersion;
				return false;
			}
			// GameMode.Any on the local token matches any server mode, but Any on the server side
			// does not match a specific local mode.
			if (GameMode != GameMode.Any && GameMode != serverJoinToken.GameMode) {
				cause = JoinDenyCause.InvalidGameType;
				return false;
			}
			if (RulesHash != serverJoinToken.RulesHash) {
				cause = JoinDenyCause.InvalidRulesHash;
				return false;
			}
			cause = JoinDenyCause.None;
			return true;
		}
		public static bool operator ==(JoinToken jt1, JoinToken jt2) {
			// Object.Equals returns true for the same reference and false if either side is null,
			// so the overridden Equals only sees non-null operands.
			return Object.Equals(jt1, jt2);
		}
		public static bool operator !=(JoinToken jt1, JoinToken jt2) {
			return !(Object.Equals(jt1, jt2));
		}
	}
}
