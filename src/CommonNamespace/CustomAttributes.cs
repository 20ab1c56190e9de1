using System;
using System.ComponentModel;

namespace CommonNamespace
{
    /// <summary>
    /// Property grid name taken from StringProvider by key, looked up each time it is shown.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Event)]
    public class CustomDisplayName : DisplayNameAttribute
    {
        public CustomDisplayName(string key) : base(key) {}

        public override string DisplayName
        {
            get { return StringProvider.GetString(DisplayNameValue); }
        }
    }

    /// <summary>
    /// Property grid description taken from StringProvider by key, looked up each time it is shown.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class CustomDescription : DescriptionAttribute
    {
        public CustomDescription(string key) : base(key) {}

        public override string Description
        {
            get { return StringProvider.GetString(DescriptionValue); }
        }
    }

    /// <summary>
    /// Property grid category taken from StringProvider by key. CategoryAttribute translates it
    /// once, on first use.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class CustomCategory : CategoryAttribute
    {
        public CustomCategory(string key) : base(key) {}

        protected override string GetLocalizedString(string value)
        {
            return StringProvider.GetString(value);
        }
    }
}
