using System;

namespace Caves.Editor
{
	/// <summary>
	/// Marks the public property for automatic display in the <see cref="EditorGui"/>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	class EditableAttribute : Attribute
	{
		/// <summary>
		/// Defaults leave a property unnamed, ungrouped and unbounded, with whole-unit steps; each
		/// attribute argument overrides only its own default.
		/// </summary>
		public EditableAttribute()
		{
			this.Name = null;
			this.Tooltip = null;
			this.Group = PropertyGroup.None;
			this.MinValue = double.MinValue;
			this.MaxValue = double.MaxValue;
			this.Fraction = 1.0;
		}
		
		public string Name { get; set; }
		public string Tooltip { get; set; }
		public PropertyGroup Group { get; set; }
		public double MinValue { get; set; }
		public double MaxValue { get; set; }
		public double Fraction { get; set; }
	}
}
