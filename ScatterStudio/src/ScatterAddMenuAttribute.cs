/*
 * Marks a class with a single menu string, passed once to the constructor and read back unchanged
 * through the read-only Menu property.
 */
namespace ScatterStudio
{
    using System;

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ScatterAddMenuAttribute : Attribute
    {
        protected string menuString;

        public string Menu
        {
            get
            {
                return menuString;
            }
        }

        public ScatterAddMenuAttribute(string menuString)
        {
            this.menuString = menuString;
        }
    }
}
