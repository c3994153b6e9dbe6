// Stand-in for the outside code-analysis justification constants that a SuppressMessage
// attribute of the repository names (category and check ids; only the members it names).

/// <summary>Category and check names for <see cref="System.Diagnostics.CodeAnalysis.SuppressMessageAttribute"/>.</summary>
public static class Justifications
{
    /// <summary>Rule categories.</summary>
    public static class Category
    {
        /// <summary>StyleCop rule categories.</summary>
        public static class StyleCop
        {
            /// <summary>StyleCop's naming rules.</summary>
            public const string Naming = "StyleCop.CSharp.NamingRules";
        }
    }

    /// <summary>StyleCop checks.</summary>
    public static class StyleCop
    {
        /// <summary>StyleCop check ids.</summary>
        public static class Check
        {
            /// <summary>Check V3122.</summary>
            public const string V3122 = "V3122";
        }
    }
}
