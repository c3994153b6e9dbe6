/*
 * Office-system user that calls Initialize and then Fetch when it is constructed.
 */
namespace ProFit.OfficeSystem.Noah4
{
    class Noah4User : OfficeSystemUser
    {
        public Noah4User()
            : base()
        {
            this.Initialize();
            this.Fetch();
        }
    }
}
