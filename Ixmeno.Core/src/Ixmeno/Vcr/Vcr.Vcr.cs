using Ixmeno.Collections;
using Ixmeno.Serialization;

namespace Ixmeno.Vcr {
	/// <summary>
	/// Represents the cause of a Vcr.Value's Value Changing.
	/// </summary>
	public enum ValueChangedCause {
		/// <summary>
		/// The value changed as a result of being set explicitly.
		/// </summary>
		PropertySet,
		/// <summary>
		/// The value changed as a result of triggering the Undo method.
		/// </summary>
		VcrUndo,
		/// <summary>
		/// The value changed as a result of triggering the Redo method.
		/// </summary>
		VcrRedo
	}
	/// <summary>
	/// Represents a function which accepts a Vcr object and has a void return type.
	/// </summary>
	public delegate void VcrAction(Vcr vcr);
}
