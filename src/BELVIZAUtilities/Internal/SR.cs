using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace Calbevex.BELVIZA.Utilities
{
    /// <summary>
    /// String Resources
    /// </summary>
    internal class SR
    {
        /// <summary>
        /// Runs once, before the first use of SR. The first type in the executing assembly whose
        /// full name ends in "Strings" becomes the resource base name. If none matches, every later
        /// use of SR fails with a TypeInitializationException.
        /// </summary>
        static SR()
        {
            Assembly senderApplication = Assembly.GetExecutingAssembly();

            foreach (Type type in senderApplication.GetTypes())
            {
                // This is a suffix match and the loop stops at the first hit, so when several
                // types end in "Strings", the order returned by GetTypes decides which one is
                // used.
                if (type.FullName.EndsWith("Strings"))
                {
                    ResourceManager = new ResourceManager(type.FullName, senderApplication);
                    break;
                }
            }
            if (ResourceManager == null)
            {
                throw new Exception("No Resource found with Strings");
            }
        }

        /// <summary>
        /// The resource manager for this class.
        /// </summary>
        private static ResourceManager ResourceManager;

        /// <summary>
        ///  Gets the specified string from the current assembly resources.
        /// </summary>
        public static string GetString(string stringID)
        {
            // The lookup follows the calling thread's UI culture, so the same ID can give
            // different text on different threads.
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            string resourceText = ResourceManager.GetString(stringID, culture);
            // A missing or empty entry is only logged. The null or empty value is still returned
            // and no exception reaches the caller.
            if (string.IsNullOrEmpty(resourceText))
            {
                Log.WriteError(string.Format("Missing string resource: {0}.\nAssembly: {1}.", stringID, Assembly.GetExecutingAssembly().FullName));
            }

            return resourceText;
        }

        /// <summary>
        /// If the string is a resource string key, the string is retrieved as a resource, otherwise the string
        /// itself is returned.
        /// </summary>
        public static string GetOrReturnString(string text)
        {
            // Null, empty or whitespace text is returned unchanged, with no lookup.
            if (!string.IsNullOrWhiteSpace(text))
            {
                CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
                //Don't localize if string is already localized
                string resourceText = ResourceManager.GetString(text, culture);
                // Text that is not a key, or whose resource is empty, comes back exactly as given,
                // so strings that are already localized pass through.
                if (!string.IsNullOrEmpty(resourceText))
                {
                    text = resourceText;
                }
            }
            return text;
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false , Inherited = true)]
    internal class SRCategoryAttribute : CategoryAttribute
    {
        /// <summary>
        /// Sets in SR category
        /// </summary>
        public SRCategoryAttribute(string stringID) : base(stringID)
        {
        }

        /// <summary>
        /// Gets the localized string.
        /// </summary>
        protected override string GetLocalizedString(string stringID)
        {
            return SR.GetString(stringID);
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    internal class SRDefaultValueAttribute : DefaultValueAttribute
    {
        /// <summary>
        /// Sets in SR category
        /// </summary>
        public SRDefaultValueAttribute(string stringID) : base(SR.GetString(stringID))
        {
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    internal class SRDescriptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// True if the description has been localized.
        /// </summary>
        bool Localized;

        /// <summary>
        /// Sets in SR category
        /// </summary>
        public SRDescriptionAttribute(string stringID) : base(stringID)
        {
            Localized = false;
        }

        /// <summary>
        /// Gets the Description.
        /// </summary>
        public override string Description
        {
            get
            {
                // The key is resolved on the first read only. Later reads return the stored text,
                // so a later change of UI culture does not affect this instance.
                if (!Localized)
                {
                    Localized = true;
                    DescriptionValue = SR.GetString(DescriptionValue);
                }
                return base.Description;
            }
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    internal class SRDisplayNameAttribute : DisplayNameAttribute
    {
        /// <summary>
        /// True if the description has been localized.
        /// </summary>
        bool Localized;

        /// <summary>
        /// Sets in SR category
        /// </summary>
        public SRDisplayNameAttribute(string stringID) : base(stringID)
        {
            Localized = false;
        }

        /// <summary>
        /// Gets the DisplayName.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                // As with SRDescriptionAttribute, the key is resolved on the first read and the
                // result is kept.
                if (!Localized)
                {
                    Localized = true;
                    DisplayNameValue = SR.GetString(DisplayNameValue);
                }
                return base.DisplayName;
            }
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    internal class SRPropertyDescriptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// True if the description has been localized.
        /// </summary>
        bool Localized;

        /// <summary>
        /// The name of the GP property to which the description is associated
        /// </summary>
        string PropertyName;

        /// <summary>
        /// Sets in SR category
        /// </summary>
        public SRPropertyDescriptionAttribute(string stringID, string propertyName) : base(stringID)
        {
            Localized = false;
            PropertyName = propertyName;
        }

        /// <summary>
        /// Gets the Description.
        /// </summary>
        public override string Description
        {
            get
            {
                if (!Localized)
                {
                    Localized = true;
                    // For example, a key resolving to "Timeout in ms" with propertyName "Delay"
                    // gives "Timeout in ms (Property: Delay)". If the resource is missing, the
                    // null concatenates as empty and leaves " (Property: Delay)".
                    DescriptionValue = SR.GetString(DescriptionValue) + " (Property: " + PropertyName + ")";
                }
                return base.Description;
            }
        }
    }

}
