/*
 * Gives a class one plug-in name, set once through the constructor and exposed read-only via
 * PlugInName. AllowMultiple is false, so a class can carry only one.
 */
namespace ScatterStudio
{
    using System;

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ScatterStudioPlugInNameAttribute : Attribute
    {
        protected string plugInName;

        public string PlugInName
        {
            get
            {
                return (plugInName);
            }
        }

        public ScatterStudioPlugInNameAttribute(string plugInName)
        {
            this.plugInName = plugInName;
        }
    }
}
