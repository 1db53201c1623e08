using System;
using System.Runtime.Serialization;
using System.Reflection;

namespace DorsaTor
{
	/// <summary>
	/// <para>An object cloning library, that implements a <see cref="Clone"/> method
	/// which allocates an object and copies over its elements from another
	/// specified instance.</para>
	/// <para>Beware that this will only clone fields and properties marked
	/// with the <see cref="CloneableAttribute"/> or <see cref="CopyableAttribute"/> attribute.</para>
	/// </summary>
	public static class AutoCloner
	{
		/// <summary>
		/// <para>Creates a clone of the specified object.  The clone is
		/// allocated without running any constructor, so all of its members
		/// start out as null-default/null-references.</para>
		/// <para>Members marked with <see cref="CloneableAttribute"/> or
		/// <see cref="CopyableAttribute"/> are then copied over from the
		/// specified object.</para>
		/// </summary>
		public static object Clone(object obj)
		{
			// No constructor runs, so unmarked members keep their zero or null defaults in the
			// clone.
			object toret = FormatterServices.GetSafeUninitializedObject(obj.GetType());

			CopyMembers(obj, toret);

			return toret;
		}

		/// <summary>
		/// <para>Copies all member-data from one object onto another of the exact
		/// same type.</para>
		/// <para>Beware that this will only copy fields and properties marked
		/// with the <see cref="CloneableAttribute"/> or <see cref="CopyableAttribute"/> attribute.</para>
		/// </summary>
		/// <param name="source">The source object from which to copy members.</param>
		/// <param name="dest">The destination object onto which to copy members.</param>
		/// <exception cref="ArgumentException">If <paramref name="source"/> is not of the same type as <paramref name="dest"/>.</exception>
		public static void CopyMembers(object source, object dest)
		{
			// Exact runtime types must match; a derived and a base instance are rejected even
			// though one is assignable to the other.
			if (source.GetType() != dest.GetType())
				throw new ArgumentException("The specified objects must be of the same type.");

			Type type = source.GetType();

			// Only fields declared on the runtime type and public ones inherited are returned, so
			// private fields of base classes are not copied.
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
			{
				// Passing false ignores attributes inherited through overrides; the array is empty
				// rather than null when the attribute is absent.
				CloneableAttribute[] cloneableAttr = field.GetCustomAttributes(typeof(CloneableAttribute), false) as CloneableAttribute[];
				CopyableAttribute[] copyableAttr = field.GetCustomAttributes(typeof(CopyableAttribute), false) as CopyableAttribute[];

				if (cloneableAttr.Length > 0)
				{
					// Marking a member with both attributes is rejected rather than letting one
					// win.
					if (copyableAttr.Length > 0)
						throw new InvalidOperationException("The field \"" + field.Name + "\" of type \"" + type.FullName + "\" has both Cloneable and Copyable attributes.");
					
					// Checked on the declared type, so a field typed as object holding an
					// ICloneable value is copied by reference, not cloned.
					if (typeof(ICloneable).IsAssignableFrom(field.FieldType))
					{
						ICloneable val = field.GetValue(source) as ICloneable;

						// A null source value stays null instead of calling Clone on it.
						field.SetValue(dest, val != null ? val.Clone() : null);
					}
					else
					{
						field.SetValue(dest, field.GetValue(source));
					}
				}
				else if (copyableAttr.Length > 0)
				{
					field.SetValue(dest, field.GetValue(source));
				}
			}

			// Fields are copied before properties, so a marked property whose setter writes a
			// marked field overwrites that field's copied value.
			foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
			{
				CloneableAttribute[] cloneableAttr = prop.GetCustomAttributes(typeof(CloneableAttribute), false) as CloneableAttribute[];
				CopyableAttribute[] copyableAttr = prop.GetCustomAttributes(typeof(CopyableAttribute), false) as CopyableAttribute[];

				if (cloneableAttr.Length > 0)
				{
					if (copyableAttr.Length > 0)
						throw new InvalidOperationException("The property \"" + prop.Name + "\" of type \"" + type.FullName + "\" has both Cloneable and Copyable attributes.");
					
					if (typeof(ICloneable).IsAssignableFrom(prop.PropertyType))
					{
						// Indexed properties would throw here, since GetValue is called with no
						// index arguments.
						ICloneable val = prop.GetValue(source, null) as ICloneable;

						// A marked property needs both a getter and a setter; otherwise GetValue
						// or SetValue throws.
						prop.SetValue(dest, val != null ? val.Clone() : null, null);
					}
					else
					{
						prop.SetValue(dest, prop.GetValue(source, null), null);
					}
				}
				else if (copyableAttr.Length > 0)
				{
					prop.SetValue(dest, prop.GetValue(source, null), null);
				}
			}
		}
	}

	/// <summary>
	/// <para>An attribute class that is used to mark fields and members that can
	/// be cloned by <see cref="AutoCloner"/>.  If the member's type implements
	/// <see cref="ICloneable"/>, its value is cloned; otherwise the value is
	/// copied as is.</para>
	/// <para>See <seealso cref="AutoCloner"/> for more information.</para>
	/// <para>A member marked with this attribute must not also be marked with
	/// <see cref="CopyableAttribute"/>.</para>
	/// </summary>
	/// <seealso cref="AutoCloner"/>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class CloneableAttribute : Attribute
	{
		/// <summary>
		/// Constructs a new <see cref="CloneableAttribute"/> instance.
		/// </summary>
		public CloneableAttribute()
		{
		}
	}

	/// <summary>
	/// <para>An attribute class that is used to mark fields and members that can
	/// be copied by <see cref="AutoCloner"/>.  The value of such a member is
	/// assigned to the other object as is, without being cloned.</para>
	/// <para>See <seealso cref="AutoCloner"/> for more information.</para>
	/// <para>A member marked with this attribute must not also be marked with
	/// <see cref="CloneableAttribute"/>.</para>
	/// </summary>
	/// <seealso cref="AutoCloner"/>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class CopyableAttribute : Attribute
	{
		/// <summary>
		/// Constructs a new <see cref="CopyableAttribute"/> instance.
		/// </summary>
		public CopyableAttribute()
		{
		}
	}
}
