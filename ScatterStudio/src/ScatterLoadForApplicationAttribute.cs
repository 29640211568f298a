/*
 * Tags a class with an application string. AllowMultiple is true, so one class can carry several
 * of these tags, each holding its own string.
 */
namespace ScatterStudio
{
    using System;

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ScatterLoadForApplicationAttribute : Attribute
    {
        protected string applicationString;

        public string ApplicationString
        {
            get
            {
                return applicationString;
            }
        }

        public ScatterLoadForApplicationAttribute(string applicationString)
        {
            this.applicationString = applicationString;
        }
    }
}
