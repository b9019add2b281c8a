using System;
using System.Collections.Generic;

namespace RoboCritters
{
	/// <summary>
	/// This is a set built on a dictionary, with the keys as members and null values. Add throws if
	/// the value is already present.
	/// </summary>
	public class HashSetHack<T>
	{
		private readonly Dictionary<T, Object> dict = new Dictionary<T, Object>();
		public void Add(T value)
		{
			dict.Add(value, null);
		}
		public Boolean Contains(T value)
		{
			return dict.ContainsKey(value);
		}
		public void Clear()
		{
			dict.Clear();
		}
	}

    /// <summary>
    /// Used to compare pairs of sprites of unknown order, like with collisions
    /// </summary>
	public struct CollisionPair : IEquatable<CollisionPair>
	{
        /// <summary>
        /// Equality ignores order, so (a, b) equals (b, a). GetHashCode is not overridden, which
        /// should be kept in mind before using this struct as a dictionary or set key.
        /// </summary>
        private Sprite gameOb1;
        private Sprite gameOb2;
		public Sprite GameOb1 { get { return gameOb1; } set { gameOb1=value;} }
		public Sprite GameOb2 { get { return gameOb2; } set { gameOb2=value;} }
		
		/// <summary>
		/// Constructs a new collision pair
		/// </summary>
		/// <param name="gameOb1">any sprite</param>
		/// <param name="gameOb2">any other sprite</param>
		public CollisionPair(Sprite gameOb1, Sprite gameOb2)
		{
			this.gameOb1 = gameOb1;
			this.gameOb2 = gameOb2;
		}
		
		/// <summary>
		/// Determines if this collisionpair is the same thing as another
		/// </summary>
		/// <param name="other">other collisionpair</param>
		/// <returns>true if this collision pair is the same as that one</returns>
		public bool Equals(CollisionPair other)
		{
			return (this.GameOb1 == other.GameOb1 && this.GameOb2 == other.GameOb2)
			|| (this.GameOb1 == other.GameOb2 && this.GameOb2 == other.GameOb1);
		}

	}

    /// <summary>
    /// Used to compare which types of Sprites were involved in a collision
    /// </summary>
	public struct CollideTypePair : IEquatable<CollideTypePair>
	{
        /// <summary>
        /// Equality ignores order, like CollisionPair. GetHashCode is not overridden, which should
        /// be kept in mind before using this struct as a dictionary or set key.
        /// </summary>
        private System.Type gameOb1;
        private System.Type gameOb2;
		public System.Type GameOb1 { get { return gameOb1; } set { gameOb1=value;} }
		public System.Type GameOb2 { get { return gameOb2; } set { gameOb2=value;} }
		public CollideTypePair(System.Type gameOb1, System.Type gameOb2)
		{
			this.gameOb1 = gameOb1;
			this.gameOb2 = gameOb2;
		}

		/// <summary>
		/// Determines if this collisionpair is the same thing as another
		/// </summary>
		/// <param name="other">other collisionpair</param>
		/// <returns>true if this collision pair is the same as that one</returns>
		public bool Equals(CollideTypePair other)
		{
			return (this.GameOb1 == other.GameOb1 && this.GameOb2 == other.GameOb2)
			|| (this.GameOb1 == other.GameOb2 && this.GameOb2 == other.GameOb1);
		}
	}
}
