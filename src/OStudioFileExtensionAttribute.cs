/*
 * Attributes placed on classes to describe plugin types: a file extension, a file dialog filter, a
 * plugin-info marker, a feature value and a feature-provider marker. Each one is limited to
 * classes and is inherited by subclasses.
 */
using System;
using Concept.Model;

namespace OStudioFramework
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class OStudioFileExtensionAttribute : Attribute
    {
        public OStudioFileExtensionAttribute(String extension)
        {
            Extension = extension;
        }

        public String Extension { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class OStudioFileFilterAttribute : Attribute
    {
        public OStudioFileFilterAttribute(String filter)
        {
            Filter = filter;
        }

        public String Filter { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class OStudioPluginInfosAttribute : Attribute
    {
        public OStudioPluginInfosAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class OStudioFeatureAttribute : Attribute
    {
        /// <summary>
        /// The parameter is typed object because an attribute argument can't be declared as the
        /// general Enum type. Any non-enum value throws NotSupportedException when the attribute is
        /// instantiated, typically when it is read by reflection.
        /// </summary>
        public OStudioFeatureAttribute(object featureEnum)
        {
            if (featureEnum is Enum)
                Feature = (Enum)featureEnum;
            else
                throw new NotSupportedException("OStudioFeatureAttribute only supports an Enum parameter!");
        }

        public Enum Feature { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class OStudioFeatureProviderAttribute : Attribute
    {
        public OStudioFeatureProviderAttribute()
        {
        }
    }
}
