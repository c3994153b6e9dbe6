using System.Xml;

namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// The logged-on user as the module API hands it on, with the module's setup data.
    /// </summary>
    public interface IUser : IEntity
    {
        string Name { get; }

        byte[] GetSetupData();
        void SetSetupData(XmlDocument preferencesDocument);
    }
}
