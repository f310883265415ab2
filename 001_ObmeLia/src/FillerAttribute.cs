/*
 * Declares an empty, non-inherited attribute that may be applied to any target.
 */
using System;

[AttributeUsage (AttributeTargets.All, Inherited = false)]
sealed class FillerAttribute : Attribute 
{
    public FillerAttribute () {}
}
