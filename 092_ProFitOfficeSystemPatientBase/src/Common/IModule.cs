
namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// A module as the module API lists it.
    /// </summary>
    public interface IModule : IEntity
    {
        int ModuleId { get; set; }
        string Name { get; set; }
        string Path { get; set; }
    }
}
