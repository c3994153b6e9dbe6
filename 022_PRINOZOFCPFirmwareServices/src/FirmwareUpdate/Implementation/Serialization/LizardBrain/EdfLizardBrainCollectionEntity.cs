/*
 * XML-serializable holder for a list of LizardBrain entries, mapped to the type name
 * LizardBrainCollection.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain
{
    [XmlType("LizardBrainCollection")]
    public class EdfLizardBrainCollectionEntity
    {
        public List<EdfLizardBrainEntity> LizardBrains;
    }
}
