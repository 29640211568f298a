/*
 * Carries no data; only its presence on a class matters.
 */
namespace ScatterStudio
{
    using System;

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ScatterStudioDoNotLoadPlugInAttribute : Attribute
    {
    }
}
