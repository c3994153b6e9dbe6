using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    /// <summary>
    /// String-backed enumeration: each brand is a shared static instance identified by the string
    /// passed to the base constructor, not by the property name.
    /// </summary>
    public class Brand : StringEnumerationBase<Brand>
    {
        static public Brand Zenrovio { get; } = new Brand("Zenrovio");
        static public Brand Torrefen { get; } = new Brand("Torrefen");
        static public Brand Telriria { get; } = new Brand("Telriria");
        static public Brand Brarilio { get; } = new Brand("Brarilio");
        static public Brand PrinovanGroup { get; } = new Brand("Prinovan Group");
        static public Brand KIND { get; } = new Brand("KIND");
        static public Brand Norsato { get; } = new Brand("Norsato");
        static public Brand SyleVo { get; } = new Brand("SyleVo");
        static public Brand TaldaVan { get; } = new Brand("TaldaVan");
        /// <summary>
        /// The property name and its string value differ here, so anything matching on the string
        /// sees "GarsaRex", not "Dravenia".
        /// </summary>
        static public Brand Dravenia { get; } = new Brand("GarsaRex");
        static public Brand GallaVik { get; } = new Brand("GallaVik");
        static public Brand Mivenix { get; } = new Brand("Mivenix");

        // Required for serialization
        public Brand() { }

        /// <summary>
        /// Anything outside the static list above can still be built through this constructor.
        /// </summary>
        public Brand(string brand) : base(brand) { }
    }

}
