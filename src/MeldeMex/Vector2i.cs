/*
 * Integer 2D vector with component-wise arithmetic, rotation, and value equality that makes it
 * usable as a dictionary key.
 */
using UnityEngine;


namespace MeldeMex
{
	public struct Vector2i {

		public static readonly Vector2i Zero = new Vector2i (0, 0);
		
		public Vector2i(int x, int y) {
			this.x = x;
			this.y = y;
		}
		
		public int x, y;
		
		public static Vector2i operator+(Vector2i v1, Vector2i v2) {
			return new Vector2i(v1.x + v2.x, v1.y + v2.y);
		}
		public static Vector2i operator-(Vector2i v1, Vector2i v2) {
			return new Vector2i(v1.x - v2.x, v1.y - v2.y);
		}
		public static Vector2i operator -(Vector2i v1) {
			return new Vector2i(-v1.x, -v1.y);
		}
		/// <summary>
		/// Integer division truncates toward zero: (-3,5)/2 gives (-1,2).
		/// </summary>
		public static Vector2i operator/(Vector2i v1, int i) {
			return new Vector2i(v1.x / i, v1.y / i);
		}
		public static Vector2i operator*(Vector2i v1, int i) {
			return new Vector2i(v1.x * i, v1.y * i);
		}
		
		/// <summary>
		/// Computed in int and returned as float.
		/// </summary>
		public static float Dot(Vector2i v1, Vector2i v2) {
			return v1.x * v2.x + v1.y * v2.y;
		}
		
		/// <summary>
		/// Rotates counter-clockwise in floating point and rounds each component to the nearest
		/// integer. (2,0) rotated 90 degrees gives (0,2), even though cos 90 is not exactly zero in
		/// floats.
		/// </summary>
		public static Vector2i Rotate(Vector2i iv, float degrees) {
	        Vector2 vec = new Vector2((float)iv.x, (float)iv.y);
	        float sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
	        float cos = Mathf.Cos(degrees * Mathf.Deg2Rad);
	        float tx = vec.x;
	        float ty = vec.y;
	        vec.x = (cos * tx) - (sin * ty);
	        vec.y = (sin * tx) + (cos * ty);
	        return new Vector2i(Mathf.RoundToInt(vec.x), Mathf.RoundToInt(vec.y));
		}
		
		/// <summary>
		/// Truncates like the division operator: the average of (1,0) and (2,3) is (1,1).
		/// </summary>
		public static Vector2i average(Vector2i v1, Vector2i v2) {
			return new Vector2i((v1.x + v2.x)/2, (v1.y + v2.y)/2);
		}
		
		public float magnitude() {
			return Mathf.Sqrt (x * x + y * y);	
		}
		
		public float magnitudeSquared() {
			return x * x + y * y;	
		}
		
		public Vector2 toFloat() {
			return new Vector2 (x, y);
		}
		
		public override bool Equals (object obj)
		{
			if (!(obj is Vector2i)) {
				return false;
			}
			Vector2i vec = (Vector2i)obj;
			return x == vec.x && y == vec.y;
		}
		
		/// <summary>
		/// Equal vectors hash alike, but different vectors can collide: (1,2) and (2,1) both give
		/// 3, and Equals then tells them apart.
		/// </summary>
		public override int GetHashCode ()
		{
			return x + y;
		}
		
		public static bool operator ==(Vector2i a, Vector2i b)
		{
			return (a.x == b.x && a.y == b.y);
		}

		public static bool operator !=(Vector2i a, Vector2i b)
		{
			return (a.x != b.x || a.y != b.y);
		}
		
		public override string ToString ()
		{
			return x + "," + y;
		}

	}
}
