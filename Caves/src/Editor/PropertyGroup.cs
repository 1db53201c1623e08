/*
 * Seven group values; None comes first, so it is the zero default.
 */
using System;

namespace Caves.Editor
{
    enum PropertyGroup
    {
        None,
        Basic,
        Resources,
        Flags,
        Physics,
        Light,
        Info
    }
}
