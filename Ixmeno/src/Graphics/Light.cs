using System;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// Represents an effect of lighting on an object.
	/// </summary>
	public abstract class Light
	{
		/// <summary>
		/// The private constructor stops types outside Light from deriving it; only the nested
		/// light kinds can be made.
		/// </summary>
		private Light()
		{
		}
		/// <summary>
		/// The diffuse color that this light produces.
		/// </summary>
		public IntColor Color { get; protected set; }
		/// <summary>
		/// A light which shines in one direction.
		/// </summary>
		public class Directional : Light
		{
			/// <summary>
			/// Constructs a Light.Directional.
			/// </summary>
			/// <param name="color"></param>
			/// <param name="direction"></param>
			public Directional(IntColor color, Vec3 direction)
			{
				// Color has a protected setter, so only the nested kinds set it, and only in their
				// constructors.
				Color = color;
				Direction = direction;
			}
			/// <summary>
			/// The direction that this light shines.
			/// </summary>
			public Vec3 Direction { get; private set; }
		}
		/// <summary>
		/// A light which shines in all directions.
		/// </summary>
		public class Point : Light
		{
			/// <summary>
			/// Constructs a Light.Point.
			/// </summary>
			/// <param name="color"></param>
			/// <param name="pos"></param>
			/// <param name="range"></param>
			/// <param name="att1"></param>
			/// <param name="att2"></param>
			/// <param name="att3"></param>
			public Point(IntColor color, Vec3 pos, float range, float att1, float att2, float att3)
			{
				Color = color;
				Position = pos;
				Range = range;
				// The three attenuation values are stored as given, in this order; none is checked
				// or scaled.
				Attenuation1 = att1;
				Attenuation2 = att2;
				Attenuation3 = att3;
			}
			/// <summary>
			/// The position of this light.
			/// </summary>
			public Vec3 Position { get; private set; }
			/// <summary>
			/// The max distance that this light shines.
			/// </summary>
			public float Range;
			/// <summary>
			/// The first attentuation value.
			/// </summary>
			public float Attenuation1 { get; private set; }
			/// <summary>
			/// The second attentuation value.
			/// </summary>
			public float Attenuation2 { get; private set; }
			/// <summary>
			/// The third attentuation value.
			/// </summary>
			public float Attenuation3 { get; private set; }
		}
		/// <summary>
		/// A light which shines in a specified direction in a cone.
		/// </summary>
		public class Spot : Light
		{
			/// <summary>
			/// Constructs a Light.Spot.
			/// </summary>
			/// <param name="color"></param>
			/// <param name="pos"></param>
			/// <param name="dir"></param>
			/// <param name="range"></param>
			/// <param name="att1"></param>
			/// <param name="att2"></param>
			/// <param name="att3"></param>
			/// <param name="innerConeAngle"></param>
			/// <param name="outerConeAngle"></param>
			/// <param name="falloff"></param>
			public Spot(IntColor color, Vec3 pos, Vec3 dir, float range, float att1, float att2, float att3, float innerConeAngle, float outerConeAngle, float falloff)
			{
				Color = color;
				Position = pos;
				Direction = dir;
				Range = range;
				Attenuation1 = att1;
				Attenuation2 = att2;
				Attenuation3 = att3;
				// The cone angles and falloff are stored as given; nothing checks that the inner
				// angle is at most the outer one.
				InnerConeAngle = innerConeAngle;
				OuterConeAngle = outerConeAngle;
				Falloff = falloff;
			}
			/// <summary>
			/// The position of this light.
			/// </summary>
			public Vec3 Position { get; private set; }
			/// <summary>
			/// The direction that this light shines.
			/// </summary>
			public Vec3 Direction { get; private set; }
			/// <summary>
			/// The max distance that this light shines.
			/// </summary>
			public float Range;
			/// <summary>
			/// The first attentuation value.
			/// </summary>
			public float Attenuation1 { get; private set; }
			/// <summary>
			/// The second attentuation value.
			/// </summary>
			public float Attenuation2 { get; private set; }
			/// <summary>
			/// The third attentuation value.
			/// </summary>
			public float Attenuation3 { get; private set; }
			/// <summary>
			/// The angle of the inner cone of this light.
			/// </summary>
			public float InnerConeAngle { get; private set; }
			/// <summary>
			/// The angle of the outer cone of this light.
			/// </summary>
			public float OuterConeAngle { get; private set; }
			/// <summary>
			/// The falloff value of this light.
			/// </summary>
			public float Falloff { get; private set; }
		}
	}
}
