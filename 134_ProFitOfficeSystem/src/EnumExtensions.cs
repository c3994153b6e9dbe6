/*
 * Converts between office-system values and external enums: manufacturer names become a
 * de-duplicated list of ModuleIDEnum values, and an OfficeSystemSide becomes the framework Side.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ProFit.OfficeSystem
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Each name gets a suffix and is parsed as an enum member name. A name with no matching
        /// member throws; it is printed to debug output and skipped. Duplicates are dropped in
        /// first-seen order, so ["A","B","A"] yields [AFitting, BFitting] when both members exist.
        /// </summary>
        public static List<ModuleIDEnum> GetManufacturerModuleIDs(List<string> manufacturers)
        {
            List<ModuleIDEnum> moduleIds = new List<ModuleIDEnum>();
            foreach (string m in manufacturers)
            {
                try
                {
                    ModuleIDEnum e;
                    // One manufacturer name takes the Other suffix instead of Fitting.
                    if (m == "ZenrovioCloud")
                    {
                        e = (ModuleIDEnum)Enum.Parse(typeof(ModuleIDEnum), m + "Other");
                    }
                    else
                    {
                        e = (ModuleIDEnum)Enum.Parse(typeof(ModuleIDEnum), m + "Fitting");
                    }

                    if (!moduleIds.Contains(e))
                    {
                        moduleIds.Add(e);
                    }
                }
                catch (Exception exception)
                {
                    // Whatever this manufacturer is, it can't be converted to a module.
                    Debug.Print(exception.ToString());
                }
            }
            return moduleIds;
        }
        
        public static PRINOZO.Common.ComponentFramework.Data.Side ToSide(this OfficeSystemSide officeSystemSide)
        {
            switch (officeSystemSide)
            {
                case OfficeSystemSide.Left:
                    return PRINOZO.Common.ComponentFramework.Data.Side.Left;
                case OfficeSystemSide.Right:
                    return PRINOZO.Common.ComponentFramework.Data.Side.Right;
                // Every side other than Left and Right, including Unknown, maps to Both.
                default:
                    return PRINOZO.Common.ComponentFramework.Data.Side.Both;
            }
        }
    }
}
