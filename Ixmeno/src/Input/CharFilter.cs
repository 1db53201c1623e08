namespace Ixmeno.Input
{
	/// <summary>
	/// Returns the typed character when it is accepted and '\0' when it is rejected; see
	/// CharFilters.
	/// </summary>
	public delegate char CharFilter(char typedChar);
}
