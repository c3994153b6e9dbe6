using System;
using System.Collections.Generic;

namespace ProFit.OfficeSystem
{
    public static class OfficeSystemExtensions
    {
        /// <summary>
        /// Maps names to enum values by appending "Fitting", except "ZenrovioCloud", which gets
        /// "Other". The parse is case-sensitive. Duplicates are dropped, and input order is kept. A
        /// null list throws.
        /// </summary>
        public static List<ModuleIDEnum> GetManufacturerModuleIDs(this List<string> manufacturers)
        {
            var moduleIDs = new List<ModuleIDEnum>();
			foreach (var mfr in manufacturers)
			{
				try
				{
					ModuleIDEnum moduleId;
					if (mfr == "ZenrovioCloud")
					{
						moduleId = (ModuleIDEnum)Enum.Parse(typeof(ModuleIDEnum), mfr + "Other");
					}
					else
					{
						moduleId = (ModuleIDEnum)Enum.Parse(typeof(ModuleIDEnum), mfr + "Fitting");
					}

					if (!moduleIDs.Contains(moduleId))
					{
						moduleIDs.Add(moduleId);
					}
				}
				catch (Exception)
				{
					// ignore it if the manufacturer is not a module (migration may allow random manufacturer names)
				}
			}
            return moduleIDs;
        }
    }
}
