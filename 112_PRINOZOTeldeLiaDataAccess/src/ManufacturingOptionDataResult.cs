/*
 * Holds an option's ID, code and string key, together with its group's ID and string key.
 */
namespace PRINOZO.TeldeLia.DataAccess
{
    public class ManufacturingOptionDataResult
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string StringKey { get; set; }

        public int GroupId { get; set; }

        public string GroupStringKey { get; set; }
    }
}
