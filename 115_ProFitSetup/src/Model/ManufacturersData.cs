/*
 * Builds the manufacturer list by reading every Manufacturer element of Manufacturers.config in
 * the current directory. When a manufacturer override argument is present, the list is cut down to
 * its first entry, and that entry's name and skin are set to the override value, with one override
 * name kept on a different skin. DoAnyManufacturersHavePatientBaseSupport reports whether any
 * loaded entry sets that flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ProFit.Setup.InstallProcess;

namespace ProFit.Setup.Model
{
    public class ManufacturersData
    {
        public List<Manufacturer> Manufacturers { get; }

        public ManufacturersData()
        {
            Manufacturers = new List<Manufacturer>();

            String manufacturerOverride = ProgramArgumentMode.Instance.ManufacturerOverrideArgument();

            LoadManufacturersFromFile();

            if (!String.IsNullOrEmpty(manufacturerOverride))
            {
                // First throws when the file has no Manufacturer element, so an override needs at
                // least one entry; every other entry is dropped below.
                Manufacturer m = Manufacturers.First();
                m.Name = manufacturerOverride;
                m.Skin = manufacturerOverride;

                SpecialConditions(manufacturerOverride, m);

                Manufacturers.Clear();
                Manufacturers.Add(m);
            }
        }

        private void SpecialConditions(String manufacturerOverride, Manufacturer m)
        {
            // This override name keeps the Zenrovio skin rather than a skin with its own name.
            if (manufacturerOverride.Equals("LanraVel Prinovan Group"))
            {
                m.Skin = "Zenrovio";
            }
        }

        private void LoadManufacturersFromFile()
        {
            // Element returns null for a missing child, so an entry without Name, Skin,
            // TargetAudience or HasPatientBaseSupport fails with NullReferenceException on Value.
            foreach (XElement el in XDocument.Load(Path.Combine(Environment.CurrentDirectory, "Manufacturers.config")).Descendants("Manufacturer"))
            {
                Manufacturer m = new Manufacturer
                {
                    Name = el.Element("Name").Value,
                    Skin = el.Element("Skin").Value,
                    TargetAudience = el.Element("TargetAudience").Value
                };

                Boolean hasPbSupport;
                // TryParse accepts True or False in any letter case; any other text, such as yes,
                // leaves the flag at false.
                if (Boolean.TryParse(el.Element("HasPatientBaseSupport").Value, out hasPbSupport))
                {
                    m.HasPatientBaseSupport = hasPbSupport;
                }

                Manufacturers.Add(m);
            }
        }

        public Boolean DoAnyManufacturersHavePatientBaseSupport
        {
            get
            {
                if (Manufacturers == null)
                {
                    return false;
                }
                return Manufacturers.Any(f => f.HasPatientBaseSupport);
            }
        }
    }
}
