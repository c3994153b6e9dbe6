using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.Common.EAModel
{
    /// <summary>
    /// The electro-acoustic model of one hearing aid: a container of the model calculations, stages,
    /// constants and inputs that the discovered model factories created.
    /// </summary>
    public interface IElectroAcousticModel : IComponentContainer
    {
    }
}
